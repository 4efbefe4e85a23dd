/*
 * Shows a four-piece disc popup that hovers above player one and animates newly gained pieces into
 * place. Once all four are present, it swaps to a whole disc that spins up to a fixed spot near
 * the top of the camera view with an obtained label. UnlockNext and UnlockSecretCD choose the
 * sprite set and which pieces are owned, CheckPieces reads the owned count from GameInfo, and
 * LateUpdate drives every animation from shared progress factors. When the spin ends, either
 * UnlockPower opens the disc menu on the pause sorting layer or a short countdown returns the
 * player to gameplay; Continue restores the HUD layer afterwards.
 */
using TMPro;
using UnityEngine;

public class CDPopup : MonoBehaviour
{
	/// <summary>
	/// The arrays are allocated here rather than at declaration, so CheckPieces and LateUpdate
	/// depend on Start having run. Classic mode outside Survival swaps in the classic sprite set.
	/// All pieces start fully transparent, so nothing shows until a show phase fades them in.
	/// </summary>
	private void Start()
	{
		this.unlocked = new bool[4];
		this.factors = new float[4];
		this.shake = new Shake();
		if (GameInfo.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
		{
			this.pieces[0].sprite = this.piecesClassic[0];
			this.pieces[1].sprite = this.piecesClassic[1];
			this.pieces[2].sprite = this.piecesClassic[2];
			this.pieces[3].sprite = this.piecesClassic[3];
			this.renderOverlay.sprite = this.overlayClassic;
			this.cdFullRender.sprite = this.wholeClassic;
		}
		foreach (SpriteRenderer spriteRenderer in this.pieces)
		{
			spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
		}
		this.fullBounce = new Bounce();
		this.CheckPieces();
	}

	public void Init()
	{
	}

	public void CheckPieces()
	{
		// Classic and normal modes keep separate piece tables and unlocked counts; otherwise the
		// two branches compute the same thing.
		if (GameInfo.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
		{
			int collectedClassic = 0;
			for (int i = 0; i < GameInfo.CDUnlockListClassic.Length; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					if (GameInfo.CDPieceListClassic[i, j])
					{
						collectedClassic++;
					}
				}
			}
			int inProgressClassic;
			int k;
			// Every fully unlocked disc accounts for four collected pieces, so the remainder is
			// the pieces of the disc in progress. Example: 10 pieces collected with 2 discs
			// unlocked gives 10 - 8 = 2, which marks slots 0 and 1 and snaps them to the centre.
			for (inProgressClassic = collectedClassic - GameInfo.cdsUnlockedClassic * 4, k = 0; k < inProgressClassic; k++)
			{
				this.unlocked[k] = true;
				this.pieces[k].transform.localPosition = Vector3.zero;
			}
			return;
		}
		int collected = 0;
		for (int l = 0; l < GameInfo.CDUnlockList.Length; l++)
		{
			for (int m = 0; m < 4; m++)
			{
				if (GameInfo.CDPieceList[l, m])
				{
					collected++;
				}
			}
		}
		// Same remainder as the classic branch, taken from the normal tables.
		int inProgress = collected - GameInfo.cdsUnlocked * 4;
		for (int n = 0; n < inProgress; n++)
		{
			this.unlocked[n] = true;
			this.pieces[n].transform.localPosition = Vector3.zero;
		}
	}

	public void UnlockPower(int cdindex)
	{
		// This very large delay keeps the LateUpdate countdown from reaching its
		// return-to-gameplay threshold, so play stays paused until Continue is called.
		this.continueDelay = 100000f;
		this.manager.FocusPoint.SetFocusTarget(Camera.main.transform.position, 0.1f);
		this.manager.OpenCDMenu(cdindex);
		// Moves the pieces, disc, shine and label onto the named pause sorting layer while the
		// menu is open; Continue moves them back to the HUD layer.
		int pauseLayer = SortingLayer.NameToID("PauseLayer");
		this.pieces[0].sortingLayerID = pauseLayer;
		this.pieces[1].sortingLayerID = pauseLayer;
		this.pieces[2].sortingLayerID = pauseLayer;
		this.pieces[3].sortingLayerID = pauseLayer;
		this.tObtained.sortingLayerID = pauseLayer;
		this.cdFullRender.sortingLayerID = pauseLayer;
		this.renderShine.sortingLayerID = pauseLayer;
	}

	private void LateUpdate()
	{
		this.fullBounce.Update();
		// fullshineFactor is reset to 0 when the spin finishes and climbs back to 1, fading the
		// shine and the white flash on the whole disc from full to none. At 1 the shine is
		// recentred on the popup.
		if (this.fullshineFactor < 1f)
		{
			this.fullshineFactor.Step(0.065f * this.manager.deltastepUnscaled, 1f);
			this.renderShine.color = new Color(1f, 1f, 1f, 1f - this.fullshineFactor);
			this.cdFullRender.material.SetFloat("_FlashAmount", 1f - this.fullshineFactor);
			this.cdFullRender.material.SetColor("_FlashColor", Color.white);
			if (this.fullshineFactor >= 1f)
			{
				this.renderShine.transform.localPosition = Vector3.zero;
			}
		}
		if (this.continueDelay > 0f)
		{
			// The previous value is kept so that ReturnToGameplay fires only on the update that
			// crosses 1. With the 1.5 set after a spin, it fires once the countdown passes 1, and
			// isFull clears when the countdown reaches 0, which starts the exit animation below.
			float previousDelay = this.continueDelay;
			this.continueDelay.Countdown(1f);
			if (previousDelay > 1f && this.continueDelay <= 1f)
			{
				this.ReturnToGameplay();
			}
			if (this.continueDelay <= 0f)
			{
				this.isFull = false;
			}
		}
		// While the whole disc is shown, this branch returns early, so the show phase, the shine
		// fade and the follow-the-player positioning at the end are all skipped.
		if (this.isFull)
		{
			if (this.cdFactor < 1f)
			{
				// cdFactor runs from 0 to 1 at 0.015 per unscaled step. Over that span the disc
				// turns 1080 degrees (three full turns) about its Y axis while easing from the
				// popup's position to a point 2.2 left of the camera centre and discY above it.
				this.cdFactor.Step(0.015f * this.manager.deltastepUnscaled, 1f);
				float spinAngle = 1080f * Tween.EaseIn(this.cdFactor);
				this.cdFull.transform.localEulerAngles = new Vector3(0f, spinAngle, 0f);
				Vector2 cameraPos = Camera.main.transform.position.XY();
				// Secret discs settle one unit lower, at 3.7 instead of 4.7.
				float discY = 4.7f;
				if (this.isSecret)
				{
					discY = 3.7f;
				}
				Vector2 startPos = base.transform.position.XY();
				Vector2 targetPos = cameraPos + new Vector2(-2.2f, discY);
				this.cdFull.transform.position = startPos + (targetPos - startPos) * Tween.EaseInOut(this.cdFactor);
				this.cdFullRender.material.SetFloat("_FlashAmount", Tween.EaseOut(this.cdFactor * 2f) * 0.5f);
				this.cdFullRender.material.SetColor("_FlashColor", Color.white);
				// Scale rises from 1 to 1.5 over the first half of cdFactor and falls to 0.75 over
				// the second half; each half is remapped to 0..1 by doubling.
				if (this.cdFactor < 0.5f)
				{
					float scale = 1f + 0.5f * Tween.EaseIn(this.cdFactor * 2f);
					this.cdFull.transform.localScale = new Vector3(scale, scale, 1f);
				}
				else
				{
					float scaleFrom = 1.5f;
					float scaleTo = 0.75f;
					float scale = scaleFrom + (scaleTo - scaleFrom) * Tween.EaseOut((this.cdFactor - 0.5f) * 2f);
					this.cdFull.transform.localScale = new Vector3(scale, scale, 1f);
				}
				if (this.cdFactor > 0.75f)
				{
					// The label only moves in the last quarter. cdFactor 0.75..1 is mapped onto
					// textFactor, which slides the label down from 7 above the camera centre to
					// discY while it shrinks from 1.5 toward 0.8.
					float textFactor = this.cdFactor.FindMidFactor(0.75f, 1f);
					Vector2 textStart = cameraPos + new Vector2(0f, 7f);
					Vector2 textEnd = cameraPos + new Vector2(0f, discY);
					this.tObtained.transform.position = textStart + (textEnd - textStart) * Tween.EaseOut(textFactor);
					float textScale = 1.5f - 0.7f * Tween.EaseOut(textFactor);
					this.tObtained.transform.localScale = new Vector3(textScale, textScale, 1f);
				}
				this.renderShine.transform.position = this.cdFull.transform.position;
				// On arrival the shine restarts, the disc bounces and the popup shakes. Classic
				// mode outside Survival opens the menu for the newest classic disc, whose index is
				// the unlocked count minus one; otherwise the 1.5 countdown handles the return to
				// gameplay.
				if (this.cdFactor >= 1f)
				{
					this.fullshineFactor = 0f;
					this.fullBounce.SetBounce(BounceType.Mini);
					this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
					this.cdFactor = 1f;
					if (this.manager.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
					{
						this.UnlockPower(GameInfo.cdsUnlockedClassic - 1);
						return;
					}
					this.continueDelay = 1.5f;
					return;
				}
			}
			else
			{
				// After the spin, the disc stays pinned to the camera-relative spot. The bounce is
				// applied at the 0.75 resting scale, and only vertically on the label.
				this.cdFull.transform.localScale = new Vector3(this.fullBounce.x * 0.75f, this.fullBounce.y * 0.75f, 1f);
				this.tObtained.transform.localScale = new Vector3(0.8f, this.fullBounce.y * 0.8f, 1f);
				float discY = 4.7f;
				if (this.isSecret)
				{
					discY = 3.7f;
				}
				Vector2 cameraPos = Camera.main.transform.position.XY();
				this.cdFull.transform.position = cameraPos + new Vector2(-2.2f, discY);
				this.tObtained.transform.position = cameraPos + new Vector2(0f, discY);
				this.renderShine.transform.position = this.cdFull.transform.position;
			}
			return;
		}
		else if (this.cdFactor > 0f)
		{
			float y = 4.7f;
			if (this.isSecret)
			{
				y = 3.7f;
			}
			// Once isFull clears, cdFactor runs back from 1 to 0 at 0.05 per step while the disc
			// and label rise by up to 3 units. At 0 the disc is deactivated and the label is
			// parked far back at z -100.
			this.cdFactor.Step(0.05f * this.manager.deltastepUnscaled, 0f);
			Vector2 cameraPos = Camera.main.transform.position.XY();
			float rise = 3f * Tween.EaseIn(1f - this.cdFactor);
			this.cdFull.transform.position = cameraPos + new Vector2(-2.2f, y + rise);
			this.tObtained.transform.position = cameraPos + new Vector2(0f, y + rise);
			if (this.cdFactor <= 0f)
			{
				this.cdFull.SetActive(false);
				this.tObtained.transform.position = new Vector3(0f, 0f, -100f);
			}
		}
		// showDelay counts down in scaled seconds from Time.deltaTime, while the fades use the
		// manager's unscaled step, so the show phase lasts 2 scaled seconds.
		if (this.showDelay > 0f)
		{
			this.showDelay -= Time.deltaTime;
			this.showFactor.Step(0.15f * this.manager.deltastepUnscaled, 1f);
			for (int i = 0; i < 4; i++)
			{
				if (this.unlocked[i])
				{
					if (this.factors[i] < 1f)
					{
						this.pieces[i].enabled = true;
						this.factors[i].Step(0.075f * this.manager.deltastepUnscaled, 1f);
						// Each newly unlocked piece flies in from unit distance at 135, 45, -45
						// and -135 degrees for slots 0 to 3. As its factor climbs at 0.075 per
						// step, it fades in and loses its white flash.
						Vector2 startOffset = Geom.ToVectorDeg(1f, 135f - i * 90f);
						this.pieces[i].transform.localPosition = startOffset + (Vector2.zero - startOffset) * Tween.EaseOut(this.factors[i]);
						this.pieces[i].color = new Color(1f, 1f, 1f, this.factors[i]);
						this.pieces[i].material.SetFloat("_FlashAmount", 1f - this.factors[i]);
						this.pieces[i].material.SetColor("_FlashColor", Color.white);
						// Landing a piece shakes the popup and restarts the shine. If that leaves
						// all four slots unlocked, the popup switches to the whole-disc sequence.
						if (this.factors[i] >= 1f)
						{
							this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
							this.shineFactor = 0f;
							bool allUnlocked = true;
							for (int j = 0; j < 4; j++)
							{
								if (!this.unlocked[j])
								{
									allUnlocked = false;
								}
							}
							if (allUnlocked)
							{
								this.CDUnlock();
							}
							else
							{
								this.renderShine.transform.localPosition = Vector3.zero;
							}
						}
					}
					else
					{
						this.pieces[i].color = new Color(1f, 1f, 1f, 1f * this.showFactor);
					}
				}
				else
				{
					// Pieces not yet owned show as black silhouettes at up to 75% opacity.
					this.pieces[i].color = new Color(0f, 0f, 0f, 0.75f * this.showFactor);
				}
			}
		}
		else if (this.showFactor > 0f)
		{
			// After the delay, the popup fades out at 0.035 per step and drifts upward by showY,
			// which grows toward 0.35 as showFactor falls.
			this.showFactor.Step(0.035f * this.manager.deltastepUnscaled, 0f);
			this.showY = 0.35f - 0.35f * Tween.EaseOut(this.showFactor);
			for (int k = 0; k < 4; k++)
			{
				if (this.unlocked[k])
				{
					this.pieces[k].color = new Color(1f, 1f, 1f, this.showFactor);
				}
				else
				{
					this.pieces[k].color = new Color(0f, 0f, 0f, 0.75f * this.showFactor);
				}
			}
		}
		// shineFactor is set to 0 when a piece lands and climbs to 1, fading the shine from opaque
		// to transparent.
		if (this.shineFactor < 1f)
		{
			this.shineFactor.Step(0.1f * this.manager.deltastepUnscaled, 1f);
			this.renderShine.color = new Color(1f, 1f, 1f, 1f - this.shineFactor);
		}
		// The popup sits 2.25 units above player one, offset by the shake and the fade-out drift.
		base.transform.position = this.manager.P1.transform.position + new Vector3(this.shake.offset.x, 2.25f + this.shake.offset.y + this.showY, 0f);
		this.shake.Update();
	}

	public void UnlockNext()
	{
		// Unlike Start, this sets the sprites in both cases, because UnlockSecretCD may have left
		// the secret set in place.
		if (GameInfo.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
		{
			this.pieces[0].sprite = this.piecesClassic[0];
			this.pieces[1].sprite = this.piecesClassic[1];
			this.pieces[2].sprite = this.piecesClassic[2];
			this.pieces[3].sprite = this.piecesClassic[3];
			this.renderOverlay.sprite = this.overlayClassic;
			this.cdFullRender.sprite = this.wholeClassic;
		}
		else
		{
			this.pieces[0].sprite = this.piecesNormal[0];
			this.pieces[1].sprite = this.piecesNormal[1];
			this.pieces[2].sprite = this.piecesNormal[2];
			this.pieces[3].sprite = this.piecesNormal[3];
			this.renderOverlay.sprite = this.overlayNormal;
			this.cdFullRender.sprite = this.wholeNormal;
		}
		this.CheckPieces();
		this.isSecret = false;
		this.showDelay = 2f;
		this.showY = 0f;
		// After CheckPieces marks the pieces already counted, the first slot still locked is
		// marked too; since its factor is still 0, the show phase animates it in. Nothing changes
		// if all four are already marked.
		for (int i = 0; i < 4; i++)
		{
			if (!this.unlocked[i])
			{
				this.unlocked[i] = true;
				break;
			}
		}
	}

	/// <summary>
	/// Resumes play directly, ends the whole-disc display and moves every popup renderer from the
	/// pause layer back to the HUD layer, undoing UnlockPower.
	/// </summary>
	public void Continue()
	{
		this.ReturnToGameplay();
		this.isFull = false;
		int hudLayer = SortingLayer.NameToID("HUDLayer");
		this.pieces[0].sortingLayerID = hudLayer;
		this.pieces[1].sortingLayerID = hudLayer;
		this.pieces[2].sortingLayerID = hudLayer;
		this.pieces[3].sortingLayerID = hudLayer;
		this.tObtained.sortingLayerID = hudLayer;
		this.cdFullRender.sortingLayerID = hudLayer;
		this.renderShine.sortingLayerID = hudLayer;
	}

	/// <summary>
	/// Switches from pieces to the whole disc. The spin starts from cdFactor 0, the show phase and
	/// shine end immediately, and every slot is cleared so the next disc starts empty.
	/// </summary>
	private void CDUnlock()
	{
		this.cdFull.gameObject.SetActive(true);
		this.cdFactor = 0f;
		this.isFull = true;
		this.showFactor = 0f;
		this.showDelay = 0f;
		this.showY = 0f;
		this.shineFactor = 1f;
		for (int i = 0; i < 4; i++)
		{
			this.pieces[i].color = new Color(1f, 1f, 1f, 0f);
			this.pieces[i].enabled = false;
			this.unlocked[i] = false;
			this.factors[i] = 0f;
		}
	}

	private void ReturnToGameplay()
	{
		this.manager.P1.ReturnToGameplayState();
		this.manager.CDPauseFactor = 1f;
		this.manager.CDPauseFactorTarget = 1f;
	}

	/// <summary>
	/// Shows one piece of a secret disc. Pieces already recorded in the secret table for cdIndex
	/// appear at once, fully opaque and centred, and the rest are hidden. pieceIndex is then marked
	/// unlocked with factor 0, so only that piece flies in; if it completes the set, the whole-disc
	/// sequence follows.
	/// </summary>
	public void UnlockSecretCD(int cdIndex, int pieceIndex)
	{
		this.pieces[0].sprite = this.piecesSecret[0];
		this.pieces[1].sprite = this.piecesSecret[1];
		this.pieces[2].sprite = this.piecesSecret[2];
		this.pieces[3].sprite = this.piecesSecret[3];
		this.renderOverlay.sprite = this.overlaySecret;
		this.cdFullRender.sprite = this.wholeSecret;
		this.showDelay = 2f;
		this.showY = 0f;
		this.isSecret = true;
		for (int i = 0; i < 4; i++)
		{
			if (GameInfo.CDPieceListSecret[cdIndex, i])
			{
				this.unlocked[i] = true;
				this.factors[i] = 1f;
				this.pieces[i].enabled = true;
				this.pieces[i].color = new Color(1f, 1f, 1f, 1f);
				this.pieces[i].transform.localPosition = Vector3.zero;
				this.pieces[i].material.SetFloat("_FlashAmount", 0f);
				this.pieces[i].material.SetColor("_FlashColor", Color.white);
			}
			else
			{
				this.unlocked[i] = false;
				this.pieces[i].enabled = false;
			}
		}
		this.unlocked[pieceIndex] = true;
		this.factors[pieceIndex] = 0f;
	}

	[SerializeField]
	private GameManager manager;

	[SerializeField]
	private SpriteRenderer[] pieces;

	[SerializeField]
	private SpriteRenderer renderShine;

	[SerializeField]
	private SpriteRenderer renderOverlay;

	[SerializeField]
	private GameObject cdFull;

	[SerializeField]
	private SpriteRenderer cdFullRender;

	[SerializeField]
	private TextMeshPro tObtained;

	[SerializeField]
	private Sprite[] piecesNormal;

	[SerializeField]
	private Sprite[] piecesClassic;

	[SerializeField]
	private Sprite[] piecesSecret;

	[SerializeField]
	private Sprite wholeNormal;

	[SerializeField]
	private Sprite wholeClassic;

	[SerializeField]
	private Sprite wholeSecret;

	[SerializeField]
	private Sprite overlayNormal;

	[SerializeField]
	private Sprite overlayClassic;

	[SerializeField]
	private Sprite overlaySecret;

	/// <summary>
	/// Per-slot fly-in progress from 0 to 1; a slot at 1 is treated as landed.
	/// </summary>
	private float[] factors;

	/// <summary>
	/// Which of the four slots count as owned for the disc being shown.
	/// </summary>
	private bool[] unlocked;

	private bool isSecret;

	private Shake shake;

	private float showFactor;

	/// <summary>
	/// Scaled seconds left before the popup starts fading out.
	/// </summary>
	private float showDelay;

	private float showY;

	/// <summary>
	/// True from CDUnlock until the post-spin countdown reaches 0 or Continue is called.
	/// </summary>
	private bool isFull;

	/// <summary>
	/// Progress of the whole-disc spin; counts up while isFull and back down to 0 afterwards for
	/// the exit.
	/// </summary>
	private float cdFactor;

	/// <summary>
	/// Countdown after the spin: crossing 1 returns to gameplay, and reaching 0 ends isFull.
	/// </summary>
	private float continueDelay;

	private Bounce fullBounce;

	/// <summary>
	/// Starts at 1 so no shine shows until a piece lands.
	/// </summary>
	private float shineFactor = 1f;

	private float fullshineFactor = 1f;
}
