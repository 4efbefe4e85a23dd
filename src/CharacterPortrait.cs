/*
 * Animates one selectable portrait in a character menu. CheckHover tells the menu when the mouse
 * is over the body, while SetHover and Click connect it to the menu's hover and click handling.
 * Update eases scale, brightness and text alpha each frame. Two one-shot effects start by
 * resetting a factor to 0: LockedFX plays a red warning pulse, and SelectFX grows and fades the
 * portrait and then hides it. Show restores the idle state and cancels a running select effect.
 */
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPortrait : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (this.warningFactor < 1f)
		{
			// The warning pulse takes about 10 steps at tstep 1. The header shrinks from 1.5 to 1,
			// and its green and blue rise from 0.25 to 1, so it goes from red to white; the
			// portrait and name copy that tint.
			this.warningFactor.Step(0.1f * this.menu.tstep, 1f);
			float headerScale = 1.5f - 0.5f * Tween.EaseOut(this.warningFactor);
			this.txtHeader.transform.localScale = new Vector3(headerScale, headerScale, 1f);
			float tint = 0.25f + 0.75f * this.warningFactor;
			this.txtHeader.color = new Color(1f, tint, tint, 1f);
			float portraitScale = 1.05f - 0.05f * Tween.EaseOut(this.warningFactor);
			this.renderPortrait.transform.localScale = new Vector3(portraitScale, portraitScale, 1f);
			this.renderPortrait.color = this.txtHeader.color;
			this.txtCharacter.color = this.txtHeader.color;
		}
		if (this.selectFXFactor < 1f)
		{
			// The select effect takes about 5 steps: the portrait fades out while the whole object
			// grows from 1.05 to 2.05, then everything is hidden.
			this.selectFXFactor.Step(0.2f * this.menu.tstep, 1f);
			this.renderPortrait.color = new Color(1f, 1f, 1f, 1f - this.selectFXFactor);
			this.scale = 1.05f + 1f * this.selectFXFactor;
			base.transform.localScale = new Vector3(this.scale, this.scale, 1f);
			if (this.selectFXFactor >= 1f)
			{
				this.Hide();
				return;
			}
		}
		else
		{
			// selectFactor drives brightness and text alpha: 0 gives a brightness of 0.35, and 1
			// gives full brightness.
			if (this.hover)
			{
				this.selectFactor.Step(0.1f * this.menu.tstep, 1f);
				this.scale.Ease(0.2f * this.menu.tstep, 1.05f);
			}
			else
			{
				this.scale.Ease(0.2f * this.menu.tstep, 0.9f);
				this.selectFactor.Step(0.1f * this.menu.tstep, 0f);
			}
			base.transform.localScale = new Vector3(this.scale, this.scale, 1f);
			// Header alpha is taken over only after the warning pulse ends, so the red tint stays
			// visible during it.
			if (this.warningFactor >= 1f)
			{
				this.txtHeader.color = new Color(1f, 1f, 1f, 0.05f + 0.95f * this.selectFactor);
			}
			float brightness = 0.35f + 0.65f * this.selectFactor;
			// Locked portraits are dimmed and half transparent when not hovered. During a warning
			// neither branch runs, so the pulse tint is kept.
			if (this.isLocked && this.warningFactor >= 1f)
			{
				this.renderPortrait.color = new Color(brightness, brightness, brightness, 0.5f + 0.5f * this.selectFactor);
				this.txtCharacter.color = new Color(1f, 1f, 1f, 0.05f + 0.95f * this.selectFactor);
				return;
			}
			if (!this.isLocked)
			{
				this.renderPortrait.color = new Color(brightness, brightness, brightness, 1f);
				this.txtCharacter.color = new Color(1f, 1f, 1f, 0.35f + 0.65f * this.selectFactor);
			}
		}
	}

	public void CheckHover(Vector2 mousePos)
	{
		if (this.body.OverlapPoint(mousePos))
		{
			this.menu.HoverChar(this);
		}
	}

	public void SetHover(bool hover)
	{
		this.hover = hover;
		if (hover)
		{
			this.txtCharacter.enabled = true;
			this.txtHeader.enabled = true;
			return;
		}
		this.txtCharacter.enabled = false;
		this.txtHeader.enabled = false;
	}

	public void Click()
	{
		this.menu.ClickCharacter(this);
	}

	public void LockedFX()
	{
		this.warningFactor = 0f;
	}

	public void Hide()
	{
		this.renderPortrait.enabled = false;
		this.txtCharacter.enabled = false;
		this.txtHeader.enabled = false;
		this.gradientDisc.enabled = false;
	}

	public void Show()
	{
		// Setting selectFXFactor to 1 stops any select effect in progress.
		this.selectFXFactor = 1f;
		this.scale = 1f;
		base.transform.localScale = Vector3.one;
		this.selectFactor = 0f;
		this.renderPortrait.enabled = true;
		this.txtCharacter.enabled = true;
		this.txtHeader.enabled = true;
		this.gradientDisc.enabled = true;
	}

	public void SelectFX()
	{
		this.selectFXFactor = 0f;
		this.txtCharacter.enabled = false;
		this.txtHeader.enabled = false;
		this.gradientDisc.enabled = false;
	}

	public int charId;

	[SerializeField]
	private MenuManager menu;

	[SerializeField]
	private SpriteRenderer renderPortrait;

	[SerializeField]
	private TextMeshPro txtCharacter;

	[SerializeField]
	private TextMeshPro txtHeader;

	[SerializeField]
	private Disc gradientDisc;

	[SerializeField]
	private Rigidbody2D body;

	[SerializeField]
	private CapsuleCollider2D collish;

	public CharMode characterType;

	public bool isLocked;

	private bool hover;

	private float selectFactor;

	private float selectFXFactor = 1f;

	private float scale;

	private float warningFactor = 1f;
}
