/*
 * Plays a pop-in effect for the slot. ObtainFX zeroes obtainFactor and lights the glow and the
 * icon flash. Each Update then eases the slot and icon scales down to 1 and the flash to 0,
 * turning the glow off when done.
 */
using UnityEngine;

public class SpellSlot : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (this.obtainFactor < 1f)
		{
			this.obtainFactor.Step(0.05f * this.manager.tStep, 1f);
			// The slot scale goes from 5 to 1 and the icon from 4 to 1, so the icon's combined
			// scale starts at 20.
			float slotScale = 5f - 4f * Tween.EaseOut(this.obtainFactor);
			base.transform.localScale = new Vector3(slotScale, slotScale, 1f);
			float flashAmount = Tween.EaseIn(1f - this.obtainFactor);
			this.renderIcon.material.SetFloat("_FlashAmount", flashAmount);
			float iconScale = 4f - 3f * Tween.EaseOut(this.obtainFactor);
			this.renderIcon.transform.localScale = new Vector3(iconScale, iconScale, 1f);
			if (this.obtainFactor >= 1f)
			{
				this.renderGlow.enabled = false;
			}
		}
	}

	/// <summary>
	/// Starting at 1 makes Update do nothing until ObtainFX.
	/// </summary>
	private float obtainFactor = 1f;

	public void ObtainFX()
	{
		this.obtainFactor = 0f;
		// This sets a first scale from a 3-to-1 curve, which the next Update replaces using the
		// 5-to-1 curve.
		float slotScale = 3f - 2f * Tween.EaseOut(this.obtainFactor);
		base.transform.localScale = new Vector3(slotScale, slotScale, 1f);
		this.renderGlow.enabled = true;
		this.renderGlow.material.SetFloat("_FlashAmount", 1f);
		this.renderIcon.material.SetFloat("_FlashAmount", 1f);
	}

	[SerializeField]
	private SpriteRenderer renderGlow;

	[SerializeField]
	private SpriteRenderer renderIcon;

	[SerializeField]
	private SpriteRenderer renderFrame;

	[SerializeField]
	private SpriteRenderer renderRainbow;

	[SerializeField]
	private GameManager manager;

	private bool isUltimate;
}
