/*
 * Displays one disc in the trophy room as a clickable record that lifts, drops its shadow and
 * spins while playing. Init loads its translated title, ability and description under the key "cd"
 * plus cdIndex. Update turns a click on a hovered disc into either a play request to the
 * TrophyManager or a stop, and StopPlaying stops the music.
 */
using TMPro;
using UnityEngine;

public class CDTrophy : MonoBehaviour
{
	private void Start()
	{
		// The rest position is stored so the lift can be added to it each frame. The disc
		// currently selected in GameInfo starts already playing at full speed.
		this.pos = base.transform.localPosition;
		if (GameInfo.CurrentCDIndex == this.cdIndex)
		{
			this.isplaying = true;
			this.playFactor = 1f;
			this.cdRotationSpeed = 15f;
		}
	}

	public void Init()
	{
		this.IsUnlocked = true;
		float alpha = 0.25f;
		if (this.IsUnlocked)
		{
			alpha = 1f;
		}
		this.renderOverlay.color = new Color(1f, 1f, 1f, alpha);
		this.renderShine.color = new Color(1f, 1f, 1f, alpha);
		this.renderWhole.color = new Color(1f, 1f, 1f, alpha);
		this.cdTitle = this.manager.translation.GetText("cd" + this.cdIndex.ToString(), "title");
		this.cdAbility = this.manager.translation.GetText("cd" + this.cdIndex.ToString(), "ability");
		this.cdDescription = this.manager.translation.GetText("cd" + this.cdIndex.ToString(), "descPC");
	}

	private void Update()
	{
		// hover is cleared at the end of every Update, so a click only counts when hover has been
		// set again since the previous Update.
		if (this.hover && this.IsUnlocked && Input.GetMouseButtonDown(0))
		{
			if (!this.isplaying)
			{
				this.manager.ClickCD(this);
				this.isplaying = true;
			}
			else
			{
				this.StopPlaying();
			}
		}
		if (this.isplaying)
		{
			// These values change by fixed amounts per frame, not per second: rotation approaches
			// 15 degrees per frame while playing and winds down to 0 otherwise.
			this.cdRotationSpeed.Step(0.25f, 15f);
			this.playFactor.Step(0.05f, 1f);
		}
		else
		{
			this.cdRotationSpeed.Step(0.5f, 0f);
			this.playFactor.Step(0.05f, 0f);
		}
		float lift = 0.12f * Tween.EaseOut(this.playFactor);
		base.transform.localPosition = this.pos + new Vector2(0f, lift);
		this.cdRotation += this.cdRotationSpeed;
		this.renderWhole.transform.localEulerAngles = new Vector3(0f, 0f, this.cdRotation);
		this.renderOverlay.transform.localEulerAngles = new Vector3(0f, 0f, this.cdRotation);
		// The shadow drops from 0.08 to 0.20 below the disc as the disc lifts by up to 0.12.
		this.renderShadow.transform.localPosition = new Vector3(0f, -(0.08f + 0.12f * Tween.EaseOut(this.playFactor)), 0f);
		this.hover = false;
	}

	private void OnMouseOver()
	{
		this.manager.HoverCD(this);
	}

	public void StopPlaying()
	{
		// Music is stopped only if this disc was playing.
		if (this.isplaying)
		{
			this.isplaying = false;
			GameInfo.music.StopMusic(true);
		}
	}

	public int cdIndex;

	public bool IsUnlocked;

	public AudioClip ost;

	public TrophyManager manager;

	public SpriteRenderer renderWhole;

	public SpriteRenderer renderShine;

	public SpriteRenderer renderOverlay;

	public SpriteRenderer renderShadow;

	[HideInInspector]
	public string cdTitle;

	[HideInInspector]
	public string cdAbility;

	[HideInInspector]
	public string cdDescription;

	public bool hover;

	private bool isplaying;

	private float playFactor;

	private float cdRotation;

	private float cdRotationSpeed;

	private UnityEngine.Vector2 pos;
}
