/*
 * A HUD life icon that is shown while the life count exceeds its Index. Its scale pulses with
 * Manager.BeatFactor, from 0.4 to 0.5, or reversed when IsReverse is set. When lives fall to Index
 * or below, it hides and throws three HeartDebris shards. When lives rise above Index again, it
 * reappears with a gain animation. The scale drops from up to 4 extra, alpha rises, and the white
 * flash fades as gainFactor steps 0.075 toward 1, about 14 frames. Start reads
 * GameInfo.CurrentLives, while Update reads Manager.CurrentLives.
 */
using System;
using UnityEngine;

public class HudHeart : MonoBehaviour
{
	private void Start()
	{
		this.render = base.GetComponent<SpriteRenderer>();
		if (GameInfo.CurrentLives > this.Index)
		{
			this.render.enabled = true;
		}
	}

	private void Update()
	{
		float baseScale = 0.4f + 0.1f * this.Manager.BeatFactor;
		if (this.IsReverse)
		{
			baseScale = 0.5f - 0.1f * this.Manager.BeatFactor;
		}
		if (this.gainFactor < 1f)
		{
			NumExtensions.Step(ref this.gainFactor, 0.075f, 1f);
			// Example: gainFactor 0.5 with baseScale 0.45 gives 2.45.
			float gainScale = baseScale + 4f * (1f - this.gainFactor);
			base.transform.localScale = new Vector3(gainScale, gainScale, 1f);
			this.render.color = new Color(1f, 1f, 1f, this.gainFactor);
			this.render.material.SetColor("_FlashColor", Color.white);
			this.render.material.SetFloat("_FlashAmount", 1f - this.gainFactor);
		}
		else
		{
			base.transform.localScale = new Vector3(baseScale, baseScale, 1f);
		}
		if (this.Manager.CurrentLives <= this.Index)
		{
			if (this.render.enabled)
			{
				this.render.enabled = false;
				// The shards go out near 60°, 190° and 290°, each ±10°, spreading them around the
				// heart. Returning skips the restore branch in this frame.
				this.CreateDebris(0, 60f);
				this.CreateDebris(1, 190f);
				this.CreateDebris(2, 290f);
				return;
			}
		}
		else if (!this.render.enabled)
		{
			this.render.enabled = true;
			// Restarting gainFactor at 0 starts the gain animation from fully transparent and
			// fully flashed.
			this.gainFactor = 0f;
			this.render.material.SetColor("_FlashColor", Color.white);
			this.render.material.SetFloat("_FlashAmount", 1f);
			this.render.color = new Color(1f, 1f, 1f, 0f);
		}
	}

	private void CreateDebris(int debrisSpriteIndex, float angleOffset)
	{
		// Shards are parented to the heart and keep local coordinates, so they move with the HUD.
		HeartDebris component = UnityEngine.Object.Instantiate<GameObject>(this.Prefab_HeartDebris, base.transform, false).GetComponent<HeartDebris>();
		component.SetDebrisSprite(debrisSpriteIndex);
		component.Launch(UnityEngine.Random.Range(0.03f, 0.04f), angleOffset + UnityEngine.Random.Range(-10f, 10f));
	}

	public bool IsReverse;

	public GameManager Manager;

	public int Index;

	public GameObject Prefab_HeartDebris;

	private SpriteRenderer render;

	private float gainFactor = 1f;
}
