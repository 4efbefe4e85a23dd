using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// This game object controls the animations and logic for all cutscenes in the game
/// This intro/beginning of level 1, the final cutscene, level 2 intro and stone transition
/// </summary>
public class Cutscene : MonoBehaviour
{
	public bool IsCutscene;
	public Animator anim;
	[Header("Savant Stuff")]
	public Savant savant;
	public SpriteRenderer renderSavantIntro;
	public Animator animSavantIntro;
	public GameManager manager;
	public GameObject hud;
	public GameObject cutsceneBarTop;
	public GameObject cutsceneBarBot;
	public FocusPoint focus;

	private float cutsceneFactor;
	[SerializeField]
	private float barMin = 4.4f;
	[SerializeField]
	private float barMax = 6f;
	[SerializeField]
	private float camZoom = 5.4f;
	
	[SerializeField]
	private bool StartWithBars;
	[SerializeField]
	private bool useCamZoom;
	[SerializeField]
	private bool useCamOffset;
	[SerializeField]
	private float camOffsetX;
	[SerializeField]
	private float camOffsetY;

	[HideInInspector]
	public float savantFlash;
	private float savantFlashPrev;
	[HideInInspector]
	public float timescale = 1f;
	[HideInInspector]
	public float timescaleTarget = 1f;
	[HideInInspector]
	public float timescaleStep = 0.015f;
	public SpriteRenderer renderTimeFreeze;

	public GameObject FocusCutscene;
	private bool FocusOnCutsceneCam;
    [SerializeField]
    private LevelManagerBase level;

	[Header("Level One Stuff")]
	public GlassPiece preGlass;
	public GlassPiece preFloorDebris;
	public SpriteRenderer hole;
	public SpriteRenderer holeFrontA;
	public SpriteRenderer holeFrontB;
	public SpriteRenderer elevatorOverlayA;
	public SpriteRenderer elevatorOverlayB;
	public ClockCog cogA;
	public ClockCog cogB;
	public ClockChain cogChainA;
	public ClockChain cogChainB;
	public SpriteRenderer elevatorA;
	public SpriteRenderer elevatorB;
	public bool IsElevatorBurst;
	public PlayerShadow shadowPlayer;
	public SpriteRenderer renderFenceA;
	public SpriteRenderer renderFenceB;
	public SpriteRenderer[] clockRenders;
	[SerializeField]
	private AudioClip ostIntro;
	[SerializeField]
	private AudioClip ostLevel;
	[SerializeField]
	private AudioClip ostLevel2Intro;
	[SerializeField]
	private AudioClip ostLevel2;
	[SerializeField]
	private AudioClip sfxElevatorBustA;
	[SerializeField]
	private AudioClip sfxElevatorBustB;

	[Header("Level Two Stuff")]
	public Elevator elevatorLeft;
	public Elevator elevatorRight;
	[SerializeField]
	private AudioClip sfxElevatorRoof;

	[Header("Vario Boss Stuff")]
	[SerializeField]
	private BossStone stone;
	[SerializeField]
	private AudioClip ostStoneIntro;
	[SerializeField]
	private AudioClip ostStoneLoop;

	void Start()
	{
		if (StartWithBars)
		{
			cutsceneFactor = 1f;
			// The factor is set to 1 first so the bars start fully shown on the first frame
			// instead of sliding in.
			float barOffset = barMax + (barMin - barMax) * Tween.EaseOut(cutsceneFactor);
			cutsceneFactor = cutsceneFactor.StepTowards(0.05f, 1f);
			cutsceneBarTop.transform.localPosition = new Vector3(0f, barOffset, 0f);
			cutsceneBarBot.transform.localPosition = new Vector3(0f, -barOffset, 0f);
		}
		if (GameInfo.IsFilming)
		{
			hud.SetActive(false);
		}
	}

	private string nextScene;
	private bool isAsyncDone;
	private bool canContinueToNextScene;

	/// <summary>
	/// Loads the next scene in an async operation while the cutscene is playing
	/// </summary>
	/// <param name="sceneName">Name of the scene we are loading</param>
	public void LoadNextScene(string sceneName)
	{
		nextScene = sceneName;
		StartCoroutine(LoadSceneAsync());
	}

	private IEnumerator LoadSceneAsync()
	{
		AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(this.nextScene);
		// With activation held back, Unity stops progress at 0.9 and isDone stays false, so the
		// loop keeps running until activation is allowed.
		asyncOperation.allowSceneActivation = false;
		while (!asyncOperation.isDone)
		{
			// Loading progress goes from 0.0 to 0.9, and then once it reaches 0.9 it loads the remaining 0.1
			float progress = Mathf.Clamp01(asyncOperation.progress / 0.9f);

			if (progress >= 1f)
			{
				// Next scene is loaded

				if (!this.isAsyncDone)
				{
					this.isAsyncDone = true;
					Debug.Log("Next scene is fully loaded");
				}

				// Activation is switched on only once. After that the loop waits for Unity to
				// finish the swap.
				if (this.canContinueToNextScene && !asyncOperation.allowSceneActivation)
				{
					// New scene is loaded, you can finally switch the scene


					asyncOperation.allowSceneActivation = true;
				}
			}

			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Plays a cutscene that is controlled by a single animation, which would have events referencing the animation that needs to be played in the beginning
	/// </summary>
	/// <param name="id">Animation Name</param>
	public void StartSceneAnimation(string id)
	{
		this.anim.enabled = true;
		this.anim.Play(id, 0, 0f);
	}

	// Camera zoom controls the main camera size
	// Time Scale controls the actual time speed (to speed up or slow down the cutscene)
	// Focus point controls the position of the camera during the cutscene
	private void Update()
	{
		if (useCamZoom && !manager.DEBUGCam)
		{
			level.manager.CamSize = camZoom;
		}
		if (useCamOffset)
		{
			level.manager.FocusPoint.focusOffset = new Vector2(camOffsetX, camOffsetY);
		}

		// Time scale logic
		if (Time.timeScale > 0f && (timescale - timescaleTarget).Abs() > timescaleStep)
		{
			timescale = timescale.StepTowards(timescaleStep, timescaleTarget);
			Time.timeScale = timescale;

			// Adjust the speed of savant's cutscene animation if the time scale is changed
			animSavantIntro.speed = 25f + -24f * Tween.EaseOut(Tween.EaseOut(timescale));

			if ((timescale - timescaleTarget).Abs() <= timescaleStep)
			{
				timescale = timescaleTarget;
				Time.timeScale = timescale;
			}
		}

		// logic for how much the cutscene bars pop out during the intro
		if (showBarDelay > 0f)
		{
			showBarDelay -= Time.deltaTime;

			// The HUD returns only after the delay runs out, and never while the debug option
			// hides it.
			if (showBarDelay <= 0f && !manager.DEBUGHideHud)
			{
				this.manager.SetHUDVisible(true);
			}
		}

		// Frame-rate correction. At 60 fps this is 1, so the 0.05 step moves the bars fully in or
		// out in 20 frames.
		float frameScale = Time.deltaTime * 60f;
		// Bars also stay shown while the HUD delay counts down. When filming, the bars are never
		// pushed in.
		if ((IsCutscene || showBarDelay > 0f) && !GameInfo.IsFilming)
		{
			// The offset moves from barMax toward barMin as cutsceneFactor eases from 0 to 1. With
			// the defaults that is 6 down to 4.4.
			float barOffset = barMax + (barMin - barMax) * Tween.EaseOut(cutsceneFactor);
			// Scales the bars with the camera size so they stay at the screen edge. CamSize 5.4
			// gives 1, and 10.8 places them twice as far out.
			float camScale = this.manager.CamSize / 5.4f;
			cutsceneFactor = cutsceneFactor.StepTowards(0.05f * frameScale, 1f);
			cutsceneBarTop.transform.localPosition = new Vector3(0f, barOffset * camScale, 0f);
			cutsceneBarBot.transform.localPosition = new Vector3(0f, -barOffset * camScale, 0f);
		}
		else if (cutsceneFactor > 0f)
		{
			float barOffset = barMax + (barMin - barMax) * Tween.EaseOut(cutsceneFactor);
			float camScale = this.manager.CamSize / 5.4f;
			cutsceneFactor = cutsceneFactor.StepTowards(0.05f * frameScale, 0f);
			cutsceneBarTop.transform.localPosition = new Vector3(0f, barOffset * camScale, 0f);
			cutsceneBarBot.transform.localPosition = new Vector3(0f, -barOffset * camScale, 0f);
		}
		if (FocusOnCutsceneCam)
		{
			// The -10 z keeps the camera in front of the 2D scene while it follows the cutscene
			// focus object.
			manager.camPos = FocusCutscene.transform.position + new Vector3(0f, 0f, -10f);
		}
	}

	public void SetSavantAnimation(string name)
	{
		this.animSavantIntro.speed = 1f;
		this.animSavantIntro.Play(name, 0, 0f);
	}

	public void ShowSavantOrb()
	{
	}

	public void SetPlayerAnimation(string name)
	{
		this.level.P1.SetAnim(name);
	}

	public void SetTimeScale(float t)
	{
		timescale = t;
		timescaleTarget = t;
		Time.timeScale = t;
		// Linear form of the speed rule used in Update. For example, t = 0.025 gives 25 - 0.6 =
		// 24.4.
		animSavantIntro.speed = 25f + -24f * timescale;
	}

	public void SetTimeScaleTarget(float t)
	{
		timescaleTarget = t;
		// Resets the ramp speed to the default in case the step was changed elsewhere.
		timescaleStep = 0.015f;
	}

	public void StartCutscene()
	{
		IsCutscene = true;
		savant.SetCanMove(false);
		AutosplitData.canMove = false;
		manager.SetTimerActive(false);
		hud.SetActive(false);
	}

	public void EndCutscene()
	{
		GameInfo.gamemaster.input.CheckControlScheme();
		IsCutscene = false;
		savant.SetCanMove(true);
		AutosplitData.canMove = true;

		if (!GameInfo.IsFilming)
		{
			hud.SetActive(true);
		}

		anim.enabled = false;
		// Resets the focus to the current camera spot so the camera does not jump back to an
		// earlier target when it takes control again.
		focus.focusPos = Camera.main.transform.position;
		focus.focusPosTarget = Camera.main.transform.position;
	}

	private float showBarDelay;

	public void SetShowBarDelay(float delay)
	{
		showBarDelay = delay;
		manager.SetHUDVisible(false);
	}

	// Starts the intro sequence for level 1
	public void IntroLevelOne()
	{
		StartSceneAnimation("introLevel1");
		// Note: savant does not start the level in a standard "cutscene" mode.
		// He will start using his cutscene animations (thus the 2 bools), and we will
		// play the savant cutscene animation during this coroutine. But we want to swap
		// back to the default level movement sprites as soon as the level starts
		savant.SetCutscene(true, true);

		level.master.music.PlayMusicB(ostIntro, 0f, false);
		// The loop is delayed by the intro clip's length so it starts just as the intro ends.
		level.master.music.PlayMusicA(ostLevel, ostIntro.length, true);
	}

	// This is called when the player starts the level with the tutorial disabled
	// We want savant to be frozen in time for a short bit after the level starts
	// This is done by setting the timefreeze layer's sorting layer to the time freeze layer
	// so the graphic appears in front of savant
	public void SkipIntroLevelOne()
	{
		renderTimeFreeze.sortingLayerName = "TimeFreezeLayer";
		StartSceneAnimation("introLevel1Skip");

		level.master.music.PlayMusicA(ostLevel, 0f, true);
	}

	// Initiates the beginning of the level one to vario transition
	public void IntroVarioBoss()
	{
		StartCutscene();
		StartSceneAnimation("introVarioBoss");
		savant.SetCutscene(true, true);
		FocusOnCutsceneCam = true;
		focus.SetEnable(false);
	}

	// Called during the cutscene to start playing the stone music
	public void StartMusicVarioIntro()
	{
		GameInfo.gamemaster.music.SetVolume(0.8f);
		GameInfo.gamemaster.music.PlayMusicB(ostStoneIntro, 0f, false);
		GameInfo.gamemaster.music.PlayMusicA(ostStoneLoop, ostStoneIntro.length, true);
	}

	// correct the sorting layers of the window fence in the intro cutscene
	private void FenceCorrection()
	{
		renderFenceA.sortingLayerName = "SpriteLayer";
		renderFenceB.sortingLayerName = "SpriteLayer";
		renderTimeFreeze.sortingLayerName = "TimeFreezeLayer";
	}

	public void IntroVarioBossEnd()
	{
		savant.SetCutscene(false, true);
		EndCutscene();
		FocusOnCutsceneCam = false;
		focus.SetEnable(true);
		focus.focusPos = Camera.main.transform.position;
		// Focus eases from the current camera spot toward the origin for the battle.
		focus.focusPosTarget = Vector2.zero;
		stone.StartBattle();
	}

	// Called (from the vario intro pause menu) when the player starts the stone level with the tutorial level disabled
	public void SkipVarioBossIntro()
	{
		StartMusicVarioIntro();
		stone.StartBattle();
	}

    public void CrashThroughWindow()
    {
        SetTimeScale(0.025f);
        PutSavantOnSpriteLayer();
        manager.WildShake(0.1f, 0.02f, 3);
        // Slow motion is set first, so the 50 glass shards spawn into an almost frozen scene.
        for (int i = 0; i < 50; i++)
        {
            float xPos = -4.2f + NumExtensions.Random(1.5f);
            float yPos = 1.75f + NumExtensions.Slingr(1.28f);
            Instantiate(preGlass, new Vector3(xPos, yPos, 0f), Quaternion.identity);
        }
    }

	public void EndLevel1()
	{
        this.manager.UnlockAchievement("goingup");

		savant.DodgeToSpot(0);
		shadowPlayer.gameObject.SetActive(false);
		StartCutscene();
		level.master.music.StopMusic(true);
		StartSceneAnimation("endLevel1");
	}

	public void EndLevel2()
	{
        this.manager.UnlockAchievement("tothetop");

		StartCutscene();
		StartSceneAnimation("endLevel2");
		focus.SetFocusTarget(new Vector2(0f, 0f), 0.1f);
		BreakRoof();
	}

	public void PutSavantOnBackLayer()
	{
		this.renderSavantIntro.sortingLayerName = "CastleLayer";
	}

	public void PutSavantOnSpriteLayer()
	{
		this.renderSavantIntro.sortingLayerName = "SpriteLayer";
	}

	// Called at the end of the intro cutscene so that the normal level begins and the game can proceed as normal
	public void StartLevel1()
	{
		renderSavantIntro.enabled = false;
		savant.render.enabled = true;
		shadowPlayer.SetFollower(savant.gameObject);
		savant.SetCutscene(false, true);
		EndCutscene();
	}

    public void CheckTutorial()
    {
        if (!GameInfo.IsFilming && GameInfo.IsTouchControls)
        {
            
        }
    }
	

	// Called in level 2 when the player nudges the first clock
	public void NudgeClockA()
	{
		manager.sfx.PlayOneShot(sfxElevatorBustA, 1f);
		focus.SetFocusTarget(new Vector2(0f, 0f), 0.1f);
		cogChainA.shake.SetShake(0.05f, 0.05f, randomize: true, 0.01f, 0.01f);
		cogChainB.shake.SetShake(0.05f, 0.05f, randomize: true, 0.01f, 0.01f);
		cogA.angleSpeed = 8f;
		cogB.angleSpeed = 8f;
		cogA.anglePerStep = 0f;
		cogB.anglePerStep = 0f;
		cogA.shake.SetShake(0.03f, 0.03f, randomize: true, 0.01f, 0.01f);
		cogB.shake.SetShake(0.03f, 0.03f, randomize: true, 0.01f, 0.01f);
		focus.SetShake(0.05f, 0f, randomize: true, 0.01f, 0.01f);
	}

	public void NudgeClockB()
	{
	}

	public void NudgeClockFinal()
	{
	}

	// Called several times throughout the level 2 intro as the clock pieces are broken, then when the elevator is finally broken
	public void ElevatorBust()
	{
		manager.sfx.PlayOneShot(sfxElevatorBustB, 1f);
		elevatorA.enabled = true;
		SetTimeScale(0.03f);
		hole.gameObject.SetActive(true);
		holeFrontA.gameObject.SetActive(true);
		holeFrontB.gameObject.SetActive(true);
		elevatorOverlayA.gameObject.SetActive(true);
		elevatorOverlayB.gameObject.SetActive(true);
		foreach (SpriteRenderer spriteRenderer in clockRenders)
		{
			// Pushes the clock sprites 5000 orders forward so they draw above the opened hole and
			// overlays. Each call adds another 5000.
			spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 5000;
		}

		focus.SetEnable(false);
		FocusOnCutsceneCam = true;
		savant.PlaceAtDodgeSpot();
		savant.SetCutscene(iscutscene: true, false);
		savant.SetAnim("land");
		savant.HideOrb();
		// Parenting to the dodge spot makes the savant move with it while the elevator breaks.
		savant.transform.parent = savant.DodgeSpotCurrent.transform;
		renderTimeFreeze.sortingLayerName = "FrontLayer";
		for (int j = 0; j < 75; j++)
		{
			float xPos = NumExtensions.Slingr(2.6f);
			float yPos = -0.5f + NumExtensions.Random(0.96f);
			GlassPiece glassPiece = Instantiate(preFloorDebris, new Vector3(xPos, yPos, 0f), Quaternion.identity);
			glassPiece.transform.localScale = Vector3.one;
			// Debris flies outward in the direction of its spawn side, faster the farther it
			// spawns from the center.
			glassPiece.velocity.x = xPos / 25f;
			glassPiece.velocity.y = 0.04f + NumExtensions.Random(0.08f);
		}
	}

	private void StartLevelTwoMusic()
	{
		GameInfo.gamemaster.music.StopMusic(stopPlaylist: true);
		GameInfo.gamemaster.music.PlayMusicA(ostLevel2, ostLevel2Intro.length, true);
		GameInfo.gamemaster.music.PlayMusicB(ostLevel2Intro, 0f, false);
		// Lets the level 2 music keep playing across the scene change.
		GameInfo.CarryOverMusic = true;
	}

	public void GoToLevelTwo()
	{
		canContinueToNextScene = true;
	}

	/// <summary>
	/// Lets the asynchronous scene load happen so the game can proceed as intended
	/// </summary>
	public void SignalNextScene()
	{
		canContinueToNextScene = true;
	}

	public void BreakRoof()
	{
		GameInfo.gamemaster.music.PlayMusicA(sfxElevatorRoof, 0f, false);
	}
}
