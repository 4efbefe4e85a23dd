/*
 * A selectable stage tile in a menu. CheckUnlocked refreshes it from game state: lock status
 * against the stage flags, translated title, CD piece indicators for the current mode, and the
 * best time in TimeAttack. The menu drives it through CheckHover, SetSelect and Click. Each Update
 * eases scale, title alpha and portrait brightness toward targets set by hover and selection.
 * Enter switches Update to a grow-and-fade animation. Special tiles also animate a ring of haze
 * sprites.
 */
using TMPro;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StagePortrait : MonoBehaviour
{
	/// <summary>
	/// Holds one drifting haze sprite. Each cycle it fades in and out while slowly rotating, then
	/// pauses briefly and restarts at a new random angle. The outer Update positions it from
	/// hazeFactor and angleBase.
	/// </summary>
	internal class Haze
	{
		public Haze(SpriteRenderer render)
		{
			this.render = render;
			// Random starting phase and angle keep the hazes out of step.
			this.hazeFactor = 1f.Random();
			this.angleBase = 360f.Random();
			this.render.transform.localEulerAngles = new Vector3(0f, 0f, this.angleBase);
		}

		public void Update()
		{
			this.delay -= Time.deltaTime;
			if (this.delay <= 0f)
			{
				// hazeFactor gains 0.005 per 60th of a second, so one cycle lasts about 3.3
				// seconds.
				this.hazeFactor += 0.005f * Time.deltaTime * 60f;
				this.angleBase -= 0.05f * Time.deltaTime * 60f;
				this.render.transform.localEulerAngles = new Vector3(0f, 0f, this.angleBase);
				Color color = this.render.color;
				// The EaseInOut input is twice hazeFactor, so it spans 0 to 2 over one cycle.
				color.a = Tween.EaseInOut(this.hazeFactor * 2f);
				this.render.color = color;
				if (this.hazeFactor >= 1f)
				{
                    // Subtracting 1 keeps any overshoot. The new angle and a 0.1 to 0.2 second
                    // pause start the next cycle, and nothing moves during the pause.
                    this.hazeFactor -= 1f;
                    this.angleBase = 360f.Random();
					this.render.transform.localEulerAngles = new Vector3(0f, 0f, this.angleBase);
					this.delay = 0.1f + 0.1f.Random();
				}
			}
		}

		public SpriteRenderer render;

		public float hazeFactor;

		public float angleBase;

		private float delay;
	}

	private void OnEnable()
	{
		// The haze list is built only on the first enable of a special tile, and later enables
		// keep it. Update relies on this list whenever isSpecial is set.
		if (this.isSpecial && this.hazeList == null)
		{
			this.specialParent.SetActive(true);
			this.hazeList = new StagePortrait.Haze[this.hazes.Length];
			for (int i = 0; i < this.hazes.Length; i++)
			{
				this.hazeList[i] = new StagePortrait.Haze(this.hazes[i]);
			}
		}
	}

	public string GetTitle()
	{
		return title.text;
	}
	
	public void InitTranslation()
	{
		this.title.font = GameInfo.translation.GetFontPirata();
		// The tutorial tile shows the all-stages name in TimeAttack and the tutorial header
		// otherwise. Other tiles look up stageTranslationID under stageNames.
		if (this.checkpointID == CheckPointID.Tutorial)
		{
			if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
			{
				this.title.SetText(GameInfo.translation.GetText("stageNames", "all"));
				return;
			}
			this.title.SetText(GameInfo.translation.GetText("tutorial", "headerPlay"));
			return;
		}
		else
		{
			this.title.SetText(GameInfo.translation.GetText("stageNames", this.stageTranslationID));
		}
	}

	/// <summary>
	/// CheckUnlocked calls InitTranslation first, so a locked tile can overwrite the title with the
	/// ??? text.
	/// </summary>
	public void CheckUnlocked()
	{
		string flag = this.stageFlag;
		if (GameInfo.isClassic)
		{
			// Classic mode checks its own flag, e.g. flag F becomes FClassic.
			flag += "Classic";
		}
		InitTranslation();
		if (GameInfo.StageFlags.Contains(flag))
		{
			this.render.enabled = true;
			this.renderLocked.enabled = false;
			this.isLocked = false;
		}
		else
		{
			this.render.enabled = false;
			this.renderLocked.enabled = true;
			this.isLocked = true;
			this.title.SetText(GameInfo.translation.GetText("main_new", "???"));
		}
		// All CD groups and pieces are hidden first so only those for the current mode show. Each
		// piece array needs at least four entries.
		this.cdRemix.gameObject.SetActive(false);
		this.cdClassicA.gameObject.SetActive(false);
		this.cdClassicB.gameObject.SetActive(false);
		this.cdPartsA[0].gameObject.SetActive(false);
		this.cdPartsA[1].gameObject.SetActive(false);
		this.cdPartsA[2].gameObject.SetActive(false);
		this.cdPartsA[3].gameObject.SetActive(false);
		this.cdPartsClassicA[0].gameObject.SetActive(false);
		this.cdPartsClassicA[1].gameObject.SetActive(false);
		this.cdPartsClassicA[2].gameObject.SetActive(false);
		this.cdPartsClassicA[3].gameObject.SetActive(false);
		this.cdPartsClassicB[0].gameObject.SetActive(false);
		this.cdPartsClassicB[1].gameObject.SetActive(false);
		this.cdPartsClassicB[2].gameObject.SetActive(false);
		this.cdPartsClassicB[3].gameObject.SetActive(false);
		if (!GameInfo.isClassic)
		{
			// An index of -1 means the stage has no such CD. Otherwise each of the four pieces is
			// visible exactly when its flag in row cdIndexREMIX of CDPieceList is set.
			if (this.cdIndexREMIX != -1)
			{
				this.cdRemix.gameObject.SetActive(true);
				this.cdPartsA[0].gameObject.SetActive(GameInfo.CDPieceList[this.cdIndexREMIX, 0]);
				this.cdPartsA[1].gameObject.SetActive(GameInfo.CDPieceList[this.cdIndexREMIX, 1]);
				this.cdPartsA[2].gameObject.SetActive(GameInfo.CDPieceList[this.cdIndexREMIX, 2]);
				this.cdPartsA[3].gameObject.SetActive(GameInfo.CDPieceList[this.cdIndexREMIX, 3]);
			}
		}
		else
		{
			// Classic mode can show two CDs, A and B, both read from CDPieceListClassic.
			if (this.cdIndexClassicA != -1)
			{
				this.cdClassicA.gameObject.SetActive(true);
				this.cdPartsClassicA[0].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicA, 0]);
				this.cdPartsClassicA[1].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicA, 1]);
				this.cdPartsClassicA[2].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicA, 2]);
				this.cdPartsClassicA[3].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicA, 3]);
			}
			if (this.cdIndexClassicB != -1)
			{
				this.cdClassicB.gameObject.SetActive(true);
				this.cdPartsClassicB[0].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicB, 0]);
				this.cdPartsClassicB[1].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicB, 1]);
				this.cdPartsClassicB[2].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicB, 2]);
				this.cdPartsClassicB[3].gameObject.SetActive(GameInfo.CDPieceListClassic[this.cdIndexClassicB, 3]);
			}
		}
		// Outside TimeAttack the time label is hidden. In TimeAttack with a stageIndex of -1 or
		// below, the label is left unchanged.
		if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
		{
			if (this.stageIndex > -1)
			{
				this.time.gameObject.SetActive(true);
				float bestTime = GameInfo.stageTimes[this.stageIndex];
				if (GameInfo.isClassic)
				{
					bestTime = GameInfo.stageTimesClassic[this.stageIndex];
				}
				if (bestTime > 0f)
				{
					// Seconds are formatted as minutes, seconds and hundredths, e.g. 83.456 gives
					// 01:23:45. A zero or negative time shows ---.
					TimeSpan timeSpan = TimeSpan.FromSeconds((double)bestTime);
					this.time.SetText(timeSpan.ToString("mm\\:ss\\:ff"));
					return;
				}
				this.time.SetText("---");
				return;
			}
		}
		else
		{
			this.time.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		// Rates below are per 60th of a second, so the animation speed does not depend on frame
		// rate.
		float frameStep = Time.deltaTime * 60f;
		if (this.entering)
		{
			// While entering, the tile eases toward scale 2 and fades out by the scale's
			// FindMidFactor between 0.7 and 1.4. The rest of Update is skipped.
			this.scale.Ease(0.1f * frameStep, 2f);
			this.render.color = new Color(1f, 1f, 1f, 1f - this.scale.FindMidFactor(0.7f, 1.4f));
			base.transform.localScale = new Vector3(this.scale, this.scale, 1f);
			return;
		}
		if (this.isSpecial)
		{
			foreach (StagePortrait.Haze haze in this.hazeList)
			{
				haze.Update();
				// Each haze sits 3 to 5 units out along its angle, and the vertical component is
				// squeezed to 15 percent, giving an ellipse.
				Vector2 hazePos = Geom.ToVectorDeg(3f + 2f * haze.hazeFactor, haze.angleBase);
				hazePos.y *= 0.15f;
				haze.render.transform.localPosition = hazePos;
			}
		}
		// The previous values let the code below skip writing colours and scale when nothing
		// changed.
		float prevScale = this.scale;
		float targetScale = 0.6f;
		float prevTitleAlpha = this.titleAlpha;
		Color prevTxtColor = this.txtColor;
		float prevRenderColor = this.renderColor;
		// Target scale 0.6 grows by 0.05 each for selected and hover, giving 0.7 with both.
		// Selected alone dims the title toward 0.1 and brightens the portrait. Hover brings the
		// title to full alpha. Hover plus selected uses the menu's select colour. With neither,
		// the title dims to 0.1 and the portrait to 0.35 grey.
		if (this.selected)
		{
			targetScale += 0.05f;
			this.titleAlpha.Step(0.1f * frameStep, 0.1f);
			this.renderColor.Step(0.1f * frameStep, 1f);
			this.txtColor = Color.white;
		}
		if (this.hover)
		{
			targetScale += 0.05f;
			this.titleAlpha.Step(0.1f * frameStep, 1f);
			this.renderColor.Step(0.1f * frameStep, 1f);
			this.txtColor = Color.white;
		}
		if (this.hover && this.selected)
		{
			this.txtColor = this.menu.colorSelect;
			this.titleAlpha.Step(0.1f * frameStep, 1f);
		}
		if (!this.hover && !this.selected)
		{
			this.titleAlpha.Step(0.1f * frameStep, 0.1f);
			this.renderColor.Step(0.1f * frameStep, 0.35f);
			this.txtColor = Color.white;
		}
		if (this.titleAlpha != prevTitleAlpha || prevTxtColor != this.txtColor)
		{
			// The title and the time label share titleAlpha, while the time label keeps its own
			// RGB.
			this.title.color = new Color(this.txtColor.r, this.txtColor.g, this.txtColor.b, this.titleAlpha);
			this.time.color = new Color(this.time.color.r, this.time.color.g, this.time.color.b, this.titleAlpha);
		}
		if (this.renderColor != prevRenderColor)
		{
			// The same grey level is applied to both the portrait and the locked sprite.
			this.render.color = new Color(this.renderColor, this.renderColor, this.renderColor, 1f);
			this.renderLocked.color = this.render.color;
		}
		this.scale.Ease(0.1f * frameStep, targetScale);
		if (prevScale != this.scale)
		{
			base.transform.localScale = new Vector3(this.scale, this.scale, 1f);
		}
	}

	public void SetHover(bool hover)
	{
		this.hover = hover;
	}

	public void Click()
	{
		this.menu.ClickStage(this);
	}

	public void Enter()
	{
		// Detaching keeps the world placement while Update scales the tile up.
		base.gameObject.transform.parent = null;
		this.title.enabled = false;
		this.entering = true;
	}

	public void SetSelect(bool select)
	{
		this.selected = select;
		if (this.selected)
		{
			// Selecting tells the menu about this stage. In online TimeAttack it also requests
			// leaderboard times, unless the menu is already waiting for them.
			this.menu.SetStageIndex(this, this.stageIndex);
			if (GameInfo.gameplaymode == GamePlayMode.TimeAttack && GameInfo.isOnline && !menu.WaitForTimeScores)
			{
				this.LoadStageTime();
			}
		}
	}
	
	public void LoadStageTime()
	{
		// In Classic mode the leaderboard ID gets the Classic suffix. Either way, the menu is told
		// which stage index to load times for.
		if (GameInfo.isClassic)
		{
			GameInfo.gamemaster.steamScript.GetLeaderTimeAttack(this.timeattackLeaderboardID + "Classic");
		}
		else
		{
			GameInfo.gamemaster.steamScript.GetLeaderTimeAttack(this.timeattackLeaderboardID);
		}

		menu.LoadStageTime(stageIndex);
	}

	public void CheckHover(Vector2 mousePos)
	{
		this.hover = false;
		Vector3 position = base.transform.position;
		// The hit box is 12.9 by 7.2 units at scale 1 and shrinks with scale, e.g. 7.74 by 4.32 at
		// 0.6. This method only clears hover, and hover is set again through the menu's
		// HoverStage.
		if (mousePos.x < position.x + 6.45f * this.scale && mousePos.x > position.x - 6.45f * this.scale && mousePos.y < position.y + 3.6f * this.scale && mousePos.y > position.y - 3.6f * this.scale)
		{
			this.menu.HoverStage(this);
		}
	}

    public float GetTextWidth()
    {
        // Adds 0.5 of padding and scales by the tile scale, e.g. a width of 4 at scale 0.6 gives
        // 2.7.
        return (title.textBounds.size.x + 0.5f) * scale;
    }

	public Vector2 GetTitlePos()
	{
		return this.title.transform.position;
	}

	public void SetPortrait(Sprite sprite)
	{
		this.render.sprite = sprite;
	}

	[SerializeField]
	private TextMeshPro title;

	[SerializeField]
	private TextMeshPro time;

	[SerializeField]
	private SpriteRenderer render;

	[SerializeField]
	private SpriteRenderer renderLocked;

	[SerializeField]
	private bool isSpecial;

	[SerializeField]
	private GameObject specialParent;

	[SerializeField]
	private SpriteRenderer[] hazes;

	private StagePortrait.Haze[] hazeList;

	public string stageGoto;

	public string stageTranslationID;

	public string stageFlag;

	public CheckPointID checkpointID;

	public string timeattackLeaderboardID;

	public int nintendoLeaderboardID;

	[SerializeField]
	private MenuManager menu;

	[HideInInspector]
	public int index;

	/// <summary>
	/// Indexes the best-time arrays and is passed to the menu; -1 skips the best-time display.
	/// </summary>
	public int stageIndex;

    /// <summary>
    /// Starting above the resting 0.6 target makes the first frames ease the tile down.
    /// </summary>
    private float scale = 0.7f;

    private bool selected;

	private bool hover;

	private bool entering;

	private float titleAlpha;

	private float renderColor = 1f;

	public bool isLocked;

	private Color txtColor;

	[SerializeField]
	private GameObject cdRemix;

	[SerializeField]
	private GameObject cdClassicA;

	[SerializeField]
	private GameObject cdClassicB;

	[SerializeField]
	private SpriteRenderer[] cdPartsA;

	[SerializeField]
	private SpriteRenderer[] cdPartsClassicA;

	[SerializeField]
	private SpriteRenderer[] cdPartsClassicB;

	/// <summary>
	/// -1 means the stage has no CD of this kind; otherwise it is a row in the piece table.
	/// </summary>
	[SerializeField]
	private int cdIndexREMIX = -1;

	[SerializeField]
	private int cdIndexClassicA = -1;

	[SerializeField]
	private int cdIndexClassicB = -1;
}
