/*
 * Runs one gameplay scene as a single component that other objects query and call into. Update
 * combines five time multipliers into one factor and derives scaled deltas, ticks and beats from
 * it. Each frame it also drives the HUD animations, timers, music dips, the death sequence and
 * pause input, while LateUpdate places the camera, parallax layers and post-camera objects. Pooled
 * explosion, hit and debris objects are handed out by the effect methods and returned to their
 * pools in later frames. It also keeps lives, score and multiplier text, CD piece and ability
 * unlocks in GameInfo, and per-cluster hit combos for classic mode. Awake must build the hit
 * dictionaries and lists, and Start must create the pools and fetch GameInfo.gamemaster, before
 * Update or any effect call runs.
 */
using Shapes;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Time.timeScale is set to this value by QuitToMenu, RestartGame and RetryStage just before a
    /// scene loads. A value below 1 therefore carries slow motion into the next scene.
    /// </summary>
    [Range(0f, 1f)]
    public float DEBUGTimeScale = 1f;
    /// <summary>
    /// These flags are only read where this class checks them. DEBUGCam turns on free-camera mouse
    /// and keyboard controls in Update, DEBUGHideHud is polled each frame to hide or show the HUD,
    /// DEBUGHideTitles makes ShowStageTitle return at once, and DEBUGGodMode makes LoseLife ignore
    /// hits. Awake and Start both force DEBUGGodMode to false, and in debug builds Start then
    /// copies GameInfo.godMode into it.
    /// </summary>
    [Header("DEBUG STUFF")]
    public float DEBUGWaveTime;
    public bool Debugging;
    public bool DEBUGIsFilming = false;
    public bool DEBUGCam;
    public bool DEBUGDance;
    public bool DEBUGHideHud;
    public bool DEBUGHidePopups;
    public bool DEBUGHideTitles;
    public bool DEBUGNoSpawn;
    public bool DEBUGCenterFocus;
    public bool DEBUGUnlockAll;
    public bool DEBUGUnlockStone;
    public bool DEBUGHideAim;
    [HideInInspector]
    public int DEBUG_MAXHit;
    public int DEBUGCDsUnlocked;
    public int DEBUGBonusEXP = 0;
    public CharMode DEBUGCharacterMode;
    /// <summary>
    /// When set, UpdateCam adds a slow eased drift to the camera position on top of camPos and
    /// DEBUGCamOffset.
    /// </summary>
    [SerializeField]
    private bool DEBUGCamSway;
    public bool DEBUGGodMode;
    public Vector2 DEBUGCamOffset;
    public Vector2 DEBUGCamSpeed;
    public SpellType DEBUGSpecialOverride;
    public CheckPointID DEBUGCheckpointOverride;
    /// <summary>
    /// A single builder reused for the timer, best-time and clear-screen strings, cleared before
    /// each use. It is only created in Start, so it must not be used earlier.
    /// </summary>
    public System.Text.StringBuilder stringBuilder;
    /// <summary>
    /// Copied from GameInfo.TimeAttackAll in Start, and only in TimeAttack mode. When true, the
    /// on-screen timer shows master.sessionTime, the whole run, instead of master.stageTime.
    /// </summary>
    bool timeAttackAll;

    /// <summary>
    /// Each frame Update sets Camera.orthographicSize to CamSize × CamScale, unless DEBUGDance is
    /// on. The debug scroll controls change CamSize directly.
    /// </summary>
    [Header("CAM STUFF")]
    [Range(3.6f, 5.4f)]
    public float CamSize = 3.6f;
    public float CamScale = 1f;
    public Camera Camera;
    public FocusPoint FocusPoint;
    public float FocusLength = 2f;
    protected int magnificentBeastNumber = 42;
    /// <summary>
    /// The beat timers copy beatInterval in Awake and add it again each time a beat fires, so a
    /// change made by SetBeatInterval takes effect from the next beat.
    /// </summary>
    [Header("BEAT STUFF")]
    [SerializeField]
    private float beatInterval = 0.5f;
    protected int beatDelay = 0;
    protected bool beatFade;
    private float beatTime;
    private float beatTimeHalf;

    /// <summary>
    /// UpdateBeat clears this flag at the start of every unpaused frame and sets it only on a frame
    /// where the beat timer ran out. Readers therefore see a one-frame pulse per beat.
    /// </summary>
    [HideInInspector]
    public bool Beat;
    /// <summary>
    /// Counts beats fired since the scene started. It is never reset in this class.
    /// </summary>
    [HideInInspector]
    public int NumberOfBeats;
    /// <summary>
    /// Moves between 0 and 1 by 0.1 per scaled frame, changing direction on every beat. At full
    /// speed it crosses its range in about ten frames.
    /// </summary>
    [HideInInspector]
    public float BeatFactor { get; private set; }

    /// <summary>
    /// One of the five multipliers that make up timefactorTotal. Once TimeFactorDelay has run down,
    /// Update steps it toward TimeFactorTarget by TimeFactorStep each frame. SetTimeFactor writes
    /// all four values at once.
    /// </summary>
    [Range(0f, 1f)]
    public float TimeFactor = 1f;
    public float TimeFactorTarget = 1f;
    public float TimeFactorStep = 0.05f;
    public float TimeFactorDelay;

    /// <summary>
    /// A fifth multiplier of the total time factor. After CDPauseDelay runs out, it steps toward
    /// CDPauseFactorTarget by 0.05 per frame.
    /// </summary>
    [HideInInspector]
    public float CDPauseFactor = 1f;
    [HideInInspector]
    public float CDPauseFactorTarget = 1f;
    [HideInInspector]
    public float CDPauseDelay;
    /// <summary>
    /// Both fall to 0 on a beat (camBeat) or halfway between beats (camBeatMini), then climb back
    /// to 1 in DEBUGDance mode. This makes the orthographic size pulse.
    /// </summary>
    private float camBeat = 1f;
    private float camBeatMini = 1f;

    private bool popupHUD = true;
    public int CurrentLives = 3;

    /// <summary>
    /// Running totals of scaled and unscaled frame steps. UpdateTicks compares their floor values
    /// with the last whole number seen to decide whether a new tick happened.
    /// </summary>
    protected int tickLast;
    protected int tickLastUnscaled;
    protected float tickDecimal;
    protected float tickDecimalUnscaled;
    /// <summary>
    /// Accumulate frame steps so that GameInfo.isShakeTick and isShakeTickUnscaled come on once
    /// every three frames' worth of time.
    /// </summary>
    private float shakeTick;
    private float shakeTickUnscaled;
    public SFX sfx;
    public PlayerBase P1;
    private float camSwayFactor;
    /// <summary>
    /// A debounce time in real seconds, lowered every frame. Pause and UnPause both set it to 0.15
    /// so one press cannot close and reopen the menu.
    /// </summary>
    private float pausePressDelay;
    public float MaxCamX = 9.6f;
    /// <summary>
    /// After each trick shot it is set to 1 and then lowered by the scaled deltatime. When it
    /// reaches 0, numTrickshots goes back to 0 and the chain bonus restarts.
    /// </summary>
    private float trickshotDelay;
    private int numTrickshots;

    [Header("Enemy Prefabs")]
    public EnemyFodder Pre_Fodder;
    public EnemyFodder PreFodderLV2;
    public EnemySwooper Pre_Swooper;
    public EnemyMedusa Pre_Medusa;
    public EnemyWyrm Pre_Wyrm;
    public ClusterChester PreChesterCluster;
    public Chester PreChester;
    public EnemyFodder PreFodderGuard;
    [SerializeField]
    private GameObject PreDeadwhite;
    public Sprite[] SuperBoltSprites;

    /// <summary>
    /// It is 0 while Pause, PauseForCD or PauseForTutorial is in effect and 1 after UnPause or
    /// UnPauseTutorial. Because it is multiplied into timefactorTotal, anything using tStep or
    /// deltatime stops during a pause.
    /// </summary>
    float PauseTimeFactor = 1;
    [HideInInspector]
    public float FilmTimeFactor = 1;
    float HurtTimeFactor = 1;
    public bool startTimer;
    /// <summary>
    /// DipMusic sets both values. Update then moves musicVolume toward the target and passes each
    /// new value to the music player.
    /// </summary>
    float musicVolumeDipTarget = 1;
    float musicVolume = 1;

    [Header("HUD STUFF")]
    public Powerbar Powerbar;
    public GrabChainBar Chainbar;
    public DeadMenu deadmenu;
    [SerializeField]
    private GameObject ScoreAnchor;
    [SerializeField]
    private GameObject HeartAnchor;
    /// <summary>
    /// Moves between 0 and 1 while popupHUD says whether the heart and score anchors should slide
    /// in (toward y 0) or out (toward y 3).
    /// </summary>
    float popupFactor;
    [SerializeField]
    private GameObject HeartsParent;

    /// <summary>
    /// Last score and multiplier written to the HUD. The text is only rebuilt when master's value
    /// differs, which avoids formatting a string every frame.
    /// </summary>
    [HideInInspector]
    int pointsPrev;
    [Header("SCORE STUFF")]
    [SerializeField]
    private TextMeshPro txtScore;
    [SerializeField]
    private TextMeshPro txtMultiplyer;
    [SerializeField]
    private TextMeshPro txtTimer;
    [SerializeField]
    private TextMeshPro txtBestTime;
    [SerializeField]
    private SpriteRenderer renderMultiplyerShine;
    [SerializeField]
    private ScoreFX PreScoreFX;
    [SerializeField]
    private MultiplyerFX PreMultiplyer;
    public Material fontMaterialLVL;
    public Material fontMaterialRainbow;
    /// <summary>
    /// Reset to 0 by AddMultiplyer and stepped back up to 1 by 0.1 per frame. That plays a
    /// ten-frame squash and shine on the multiplier text.
    /// </summary>
    int multiplyerPrev;
    float multiplyerFXFactor = 1;
    public TextMeshPro HUDHits;
    private float hudHitsFactor;
    private float hudHitsFXFactor;
    private float hudHitsDelay;

    [HideInInspector]
    public bool IsUnlockScreen;

    private bool isHudHidden;

    /// <summary>
    /// Set from GameInfo.isClassic in Start. It decides the multiplier HUD, which unlock path
    /// CheckUnlocks takes, the CD piece lists and the points formula.
    /// </summary>
    public bool isClassic { get; private set; }
    public int classicHits; // the current cumulative hit count

    /// <summary>
    /// Full-screen white sprite, created in Start and hidden. On game over it is centred on the
    /// camera and deaddelay runs the fade-in.
    /// </summary>
    private SpriteRenderer deadwhite;
    private float deadwhiteAlpha;
    private float deaddelay;
    public Crosshair crosshair;
    public AutoAim autoaim;
    [HideInInspector]
    public List<Aimable> aimables { get; private set; }
    private float aimAlpha;
    public SpriteRenderer renderAim;
    /// <summary>
    /// Alpha of the black time-freeze overlay. UpdateTimeFreeze moves it toward 0.75 while time is
    /// frozen, toward the target when one is set, and toward 0 otherwise.
    /// </summary>
    public float timeFreezeAlpha;
    public float timeFreezeAlphaTarget = 0;
    public SpriteRenderer renderTimeFreeze;
    private bool isFadeBackground;
    public float spellFadeDelay;
    public FlashEffect flash;
    public GameObject hud;
    public BossHUD bossHUD;
    public bool LevelComplete;
    public Cutscene cutscene;
    public TutorialManager tutorial;
    public CDMenu cdMenu;
    public PauseMenu pauseMenu;
    public bool IsPause;
    public bool IsSpecialPause;
    float pauseFade;
    [SerializeField]
    private SpriteRenderer renderPauseFade;
    [SerializeField]
    private SpriteRenderer renderFadeFX;

    [SerializeField]
    private LevelManagerBase level;
    public LevelManagerBase Level
    {
        get { return level; }
    }
    public Debris PreDebris;
    /// <summary>
    /// Debris starts with no pooled objects. Pieces are made on demand by CreateDebris, and
    /// UpdateDebris moves them from the active list back to the free list once they become
    /// inactive.
    /// </summary>
    private List<Debris> debrisPool;
    private List<Debris> debrisPoolActive;
    public EffectAnim PreSplode;
    /// <summary>
    /// Free and in-use explosion effects. Start fills the free list with 150 objects, and GetSplode
    /// adds more when asked to spawn and none are free. Those extra objects join the free list
    /// later, so the pool can grow.
    /// </summary>
    private List<EffectAnim> explodePool;
    private List<EffectAnim> explodePoolActive;
    [SerializeField]
    private EffectAnim PreHitSplode;
    /// <summary>
    /// A separate pool of five hit-explosion effects. HitSplodeFX never spawns more, so at most
    /// five can play at once.
    /// </summary>
    private List<EffectAnim> hitsplodePool;
    private List<EffectAnim> hitsplodePoolActive;
    public RippleEffect PreRipple;
    [SerializeField]
    private TrickShotFX PreTrickshot;
    [SerializeField]
    private LevelUpFX PreLevelUp;
    public Color[] boltColors;
    public Color colorHurt;

    int gatherDelay;

    float HurtTimeDelay = 0;
    float musicDipDelay;
    float musicDipStep;
    float timeScaleLast;
    float prevTimeScale;
    float scrollDelay;
    int camZoomIndex;
    int checkpointFXDelay;
    float camZoomFactor = 1;
    [SerializeField]
    private GameObject checkpointMarker;
    [SerializeField]
    private TextMeshPro txtPrompt;
    bool showPrompt;
    float promptFactor;
    float promptDelay;
    bool unlockStone;

    [HideInInspector]
    public Vector2 camPos;
    int camFilmPressDelay = 0;
    int filmTimeIndex = 0;
    public TouchControlManager touch;

    [HideInInspector]
    public GameMaster master;
    /// <summary>
    /// Product of the five time multipliers, worked out at the top of Update. timefactorComplete is
    /// the same product also multiplied by Time.timeScale.
    /// </summary>
    float timefactorTotal = 1;
    float timefactorComplete = 1;
    /// <summary>
    /// The checkpoint marker slides in as this moves from below 1 up to 1.
    /// </summary>
    float checkpointFactor = 1;
    /// <summary>
    /// Cycles 1, 2, 3 so that consecutive smoke effects play the animations smoke1, smoke2 and
    /// smoke3 in turn.
    /// </summary>
    int smokeIndex = 1;
    /// <summary>
    /// 1 means the fail menu is at rest. The death sequence sets it to 0 when the menu opens, and
    /// Update slides the menu in and darkens the screen as it climbs.
    /// </summary>
    float failMenuFactor = 1f;
    List<ParaMove> parallax;
    [SerializeField]
    List<PostCamObject> PostUpdateList;
    [SerializeField]
    private ClearScreen clearscreen;
    [SerializeField]
    private ScoreTable scoretable;
    [SerializeField]
    private CDPopup cdPopup;
    [SerializeField]
    private TimeAttackClearMenu FailMenu;

    [SerializeField]
    private StageTitle stageTitle;
    string title;
    float titleDelay;
    /// <summary>
    /// DELTA TIME
    /// </summary>
    public float deltatime { get; private set; }
    /// <summary>
    /// Real seconds since the last frame, unaffected by Time.timeScale and by the game's own time
    /// multipliers.
    /// </summary>
    public float deltatimeUnscaled { get; private set; }
    public float deltastepUnscaled { get; private set; }
    /// <summary>
    /// Time.deltaTime × 60, so 1.0 equals one frame at 60 fps. It still follows Time.timeScale but
    /// ignores the game's multipliers.
    /// </summary>
    public float deltastep { get; private set; }
    /// <summary>
    /// deltastep × timefactorTotal, the step most gameplay code should use. At 60 fps with
    /// TimeFactor 0.5 and the other multipliers at 1, it is 0.5.
    /// </summary>
    public float tStep { get; private set; }
    /// <summary>
    /// timefactorTotal itself. It does not include Time.timeScale.
    /// </summary>
    public float TimeFactorTotal { get { return timefactorTotal; } }
    /// <summary>
    /// Same as TimeFactorTotal - but made for endings
    /// </summary>
    public float tg { get { return timefactorTotal; } }
    /// <summary>
    /// timefactorTotal × Time.timeScale, the factor used for the HUD hit delay and the stage
    /// timers.
    /// </summary>
    public float TimeFactorComplete { get { return timefactorComplete; } }
    /// <summary>
    /// Same as TimeFactorComplete - but made for endings
    /// </summary>
    public float t { get { return timefactorComplete; } }

    public bool iscutscene { get; protected set; }
    /// <summary>
    /// Set by LoseLife or LoseAllLives. While it is true, each unpaused Update runs the death
    /// sequence through deaddelay.
    /// </summary>
    public bool gameover { get; protected set; }
    /// <summary>
    /// Rises by one on each frame where a new whole tick was crossed. A single frame that crosses
    /// several ticks still adds only one.
    /// </summary>
    public int tickTotal { get; private set; }
    /// <summary>
    /// Holds the new whole-tick number on frames where one was crossed and -1 on every other frame,
    /// which is what TimeHasPassed checks.
    /// </summary>
    public int tick { get; private set; }
    public bool IsBossFight;
    public Material flashMaterial;
    public Material hueMaterial;

    /// <summary>
    /// Runs before Start. It builds the collections that the classic-hit and aim methods need and
    /// sets starting lives and beat timers. It reads Camera, so Camera must be set in the
    /// inspector.
    /// </summary>
    private void Awake()
    {
        GameInfo.Init();
        classicHitList = new Dictionary<int, HitsFX>();
        maxHitsClassic = new Dictionary<int, HitInfo>();
        hitlistFail = new List<int>();
        aimables = new List<Aimable>();
        colorHurt = new Color(1f, 0.15f, 0f);
        camPos = Camera.transform.position;
        // Lives carry over from GameInfo in Hardcore mode, or when earlier gains raised them above
        // 3. Otherwise CurrentLives keeps its serialized starting value.
        if (GameInfo.gameplaymode == GamePlayMode.Hardcore || GameInfo.CurrentLives > 3)
        {
            CurrentLives = GameInfo.CurrentLives;
        }
        Cursor.visible = false;
        DEBUGGodMode = false;
        DEBUGHideAim = false;
        // Starting the half timer at half the interval makes the small camera pulse fire midway
        // between full beats. With an interval of 0.5 s, the mini pulse comes at 0.25 s and the
        // beat at 0.5 s.
        beatTime = beatInterval;
        beatTimeHalf = beatInterval / 2;

        // All three curves run from (0,0) to (1,1), and their middle control points set the shape.
        // The Get...Point methods pass these four points and a factor to Bezier.GetCurvePoint.
        bezierHop = new BezierInfo(Vector2.zero, new Vector2(0.13f, 0.62f), new Vector2(0.58f, 1.48f), Vector2.one);
        bezierHopInOut = new BezierInfo(Vector2.zero, new Vector2(0.4f, -0.51f), new Vector2(0.64f, 1.4f), Vector2.one);
        bezierHopIn = new BezierInfo(Vector2.zero, new Vector2(1f, -0.57f), new Vector2(0.71f, 0.57f), Vector2.one);
    }
    /// <summary>
    /// Holds the four control points of one cubic curve so that the three curves can be built once
    /// in Awake and reused.
    /// </summary>
    private struct BezierInfo
    {
        public Vector2 a;
        public Vector2 b;
        public Vector2 c;
        public Vector2 d;
        public BezierInfo(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }
    }
    private BezierInfo bezierHop;
    private BezierInfo bezierHopInOut;
    private BezierInfo bezierHopIn;

    /// <summary>
    /// Takes a factor and returns the matching point on the hop curve. The two methods below do the
    /// same for the in-out and in curves.
    /// </summary>
    public Vector2 GetBezierHopPoint(float factor)
    {
        return Bezier.GetCurvePoint(bezierHop.a, bezierHop.b, bezierHop.c, bezierHop.d, factor);
    }
    public Vector2 GetBezierHopInOutPoint(float factor)
    {
        return Bezier.GetCurvePoint(bezierHopInOut.a, bezierHopInOut.b, bezierHopInOut.c, bezierHopInOut.d, factor);
    }
    public Vector2 GetBezierHopInPoint(float factor)
    {
        return Bezier.GetCurvePoint(bezierHopIn.a, bezierHopIn.b, bezierHopIn.c, bezierHopIn.d, factor);
    }
    public void SetHUDPopUp(bool popup)
    {
        popupHUD = popup;
    }
    /// <summary>
    /// Shows the text and restarts its slide-in. promptDelay is real seconds, counted down in
    /// Update with unscaled time, after which the prompt slides out and is deactivated.
    /// </summary>
    public void ShowPrompt(string txt, float delay)
    {
        txtPrompt.gameObject.SetActive(true);
        txtPrompt.SetText(txt);
        promptFactor = 0;
        promptDelay = delay;
        showPrompt = true;
    }
    /// <summary>
    /// Requires GameInfo.gamemaster to exist. It builds the effect pools, sets up the HUD for the
    /// mode and the control type, then readies the player: the gunner characters in Ralradex mode,
    /// otherwise PlayerSavant and CheckUnlocks.
    /// </summary>
    private void Start()
    {
        master = GameInfo.gamemaster;
        master.input.ResetButtonPushes();
        DEBUGGodMode = false;
        DEBUGHidePopups = false;
        if (!DEBUGGodMode && Debug.isDebugBuild)
        {
            DEBUGGodMode = GameInfo.godMode;
        }
        AutosplitData.isDead = false;
        debrisPool = new List<Debris>();
        debrisPoolActive = new List<Debris>();
        explodePool = new List<EffectAnim>();
        explodePoolActive = new List<EffectAnim>();
        hitsplodePool = new List<EffectAnim>();
        hitsplodePoolActive = new List<EffectAnim>();
        stringBuilder = new System.Text.StringBuilder();

        // pool EXPLOSIONS
        for (int i = 0; i < 150; i++)
        {
            // Pooled effects are created inactive and parked at y -100 so that nothing shows
            // before GetSplode hands them out from the front of the list.
            EffectAnim anim = Instantiate(PreSplode, new Vector3(0f, -100f), Quaternion.identity);
            anim.manager = this;
            anim.IsPooled = true;
            anim.AutoDestroy = false;
            anim.gameObject.SetActive(false);
            explodePool.Add(anim);
        }
        // The hit-explosion pool is filled once with five objects, and HitSplodeFX draws from it
        // without spawning more.
        for (int i = 0; i < 5; i++)
        {
            EffectAnim anim = Instantiate(PreHitSplode, new Vector3(0f, -100f), Quaternion.identity);
            anim.Init(this);
            anim.IsPooled = true;
            anim.AutoDestroy = false;
            anim.gameObject.SetActive(false);
            hitsplodePool.Add(anim);
        }
        // Created once and hidden. LoseLife and LoseAllLives turn it on and move it to the camera.
        GameObject dw = Instantiate(PreDeadwhite, transform.position, Quaternion.identity);
        deadwhite = dw.GetComponent<SpriteRenderer>();
        deadwhite.enabled = false;
        // Parenting to the main camera at local z 10 keeps the pause darkening in front of the
        // camera wherever it moves.
        renderPauseFade.transform.parent = UnityEngine.Camera.main.transform;
        renderPauseFade.transform.localPosition = new Vector3(0f, 0f, 10f);
        cdMenu.Init(this);
        cdMenu.gameObject.SetActive(false);
        pauseMenu.Init(this);
        pauseMenu.gameObject.SetActive(false);
        master.stageTime = 0;
        // Only classic mode shows the multiplier text. The chain bar is hidden in both branches.
        if (GameInfo.isClassic)
        {
            isClassic = true;
            txtMultiplyer.gameObject.SetActive(true);
            UpdateMultiplyer();
            Chainbar.gameObject.SetActive(false);
        }
        else
        {
            Chainbar.gameObject.SetActive(false);
            txtMultiplyer.gameObject.SetActive(false);
        }
        // On touch controls the hearts move to a fixed spot and the aim sprite is hidden.
        // Otherwise the touch overlay is switched off.
        if (GameInfo.IsTouchControls)
        {
            HeartsParent.transform.localPosition = new Vector3(-9.6f, 4.4f, 0f);
            renderAim.gameObject.SetActive(false);
        }
        else
        {
            touch.gameObject.SetActive(false);
        }
        // In Survival the power is refilled and the timer runs from the first frame, rather than
        // waiting for SetTimerActive.
        if (GameInfo.gameplaymode == GamePlayMode.Survival)
        {
            GameInfo.CurrentPower = 1f;
            txtTimer.gameObject.SetActive(true);
            SetTimerActive(true);
        }
        // TimeAttack shows the timer. In an all-stages run it first shows the session time carried
        // over from earlier stages, formatted as minutes:seconds:hundredths, so 83.45 s reads
        // 01:23:45.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            txtTimer.gameObject.SetActive(true);
            if (GameInfo.TimeAttackAll)
            {
                timeAttackAll = GameInfo.TimeAttackAll;
                System.TimeSpan t = System.TimeSpan.FromSeconds(master.sessionTime);
                string answer = t.ToString(@"mm\:ss\:ff");
                txtTimer.SetText(answer);
            }
        }
        UpdateScoreText();

        // SPECIAL CHAR MODE
        if (GameInfo.charmode == CharMode.Ralradex)
        {
            // Ralradex mode clears every ability unlock and hides PlayerSavant. It then readies
            // all three gunners and turns on only the current one.
            GameInfo.UnlockPowerBarLV = 0;
            GameInfo.UnlockedJumps = 0;
            GameInfo.UnlockAirShot = false;
            GameInfo.UnlockBulletGrab = false;
            GameInfo.UnlockChains = false;
            GameInfo.UnlockSpinDash = false;
            GameInfo.UnlockUltraShot = false;
            unlockStone = false;
            level.PlayerSavant.gameObject.SetActive(false);
            level.PlayerGeddy.Init(this);
            level.PlayerAlphonse.Init(this);
            level.PlayerTwig.Init(this);
            // With no gunner chosen, Geddy is picked and stored back in GameInfo so the next scene
            // keeps the same choice.
            if (GameInfo.currentGunner == Gunner.None)
            {
                P1 = level.PlayerGeddy;
                level.PlayerGeddy.gameObject.SetActive(true);
                GameInfo.currentGunner = Gunner.Geddy;
            }
            else
            {
                switch (GameInfo.currentGunner)
                {
                    case Gunner.Geddy:
                        P1 = level.PlayerGeddy;
                        level.PlayerGeddy.gameObject.SetActive(true);
                        break;
                    case Gunner.Alphonse:
                        P1 = level.PlayerAlphonse;
                        level.PlayerAlphonse.gameObject.SetActive(true);
                        break;
                    case Gunner.Twig:
                        P1 = level.PlayerTwig;
                        level.PlayerTwig.gameObject.SetActive(true);
                        break;
                }
            }
            level.otus.Init();
            level.otus.gameObject.SetActive(true);
        }
        else
        {
            level.PlayerSavant.Init(this);
            CheckUnlocks();
        }
    }
    /// <summary>
    /// Clears all unlocks, then grants them again from scratch. Outside classic mode every ability
    /// is granted. In classic mode each CD unlock flag is checked in turn. Powerbar levels are
    /// applied 1, then 2, then 3, so the highest one unlocked wins.
    /// </summary>
    void CheckUnlocks()
    {
        GameInfo.UnlockPowerBarLV = 0;
        GameInfo.UnlockedJumps = 0;
        GameInfo.UnlockAirShot = false;
        GameInfo.UnlockBulletGrab = false;
        GameInfo.UnlockChains = false;
        GameInfo.UnlockSpinDash = false;
        GameInfo.UnlockUltraShot = false;
        unlockStone = false;
        // Non-classic play starts with the full powerbar, three jumps, spin dash, air shot and
        // ultra shot.
        if (!isClassic)
        {
            UnlockPowerbarLV(3);
            UnlockDoubleJump(3);
            UnlockSpinDash();
            UnlockAirshot();
            UnlockUltraShot();
        }
        else
        {
            // Without the first powerbar unlock the bar is hidden. A later Powerbar2 or Powerbar3
            // check in this method can still turn it back on through UnlockPowerbarLV.
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.Powerbar1])
            {
                UnlockPowerbarLV(1);
            }
            else
            {
                Powerbar.gameObject.SetActive(false);
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.DoubleJump])
            {
                UnlockDoubleJump(3);
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.UltraShot])
            {
                UnlockUltraShot();
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.SpinKick])
            {
                UnlockSpinDash();
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.Chain])
            {
                UnlockChains();
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.Powerbar2])
            {
                UnlockPowerbarLV(2);
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.Bullet])
            {
                UnlockBulletGrab();
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.AirShot])
            {
                UnlockAirshot();
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.Powerbar3])
            {
                UnlockPowerbarLV(3);
            }
            if (GameInfo.CDUnlockListClassic[(int)UnlockID.AutoFill])
            {
                UnlockAutoFill();
            }
            if (GameInfo.UnlockStone)
            {
                UnlockStone();
            }
        }
    }
    public float GetTimeFactor()
    {
        return timefactorTotal;
    }
    /// <summary>
    /// Sets beatInterval to 120 / bpm seconds. At 120 bpm a beat fires every 1 s, and at 150 bpm
    /// every 0.8 s.
    /// </summary>
    public void SetBeatInterval(float bpm)
    {
        beatInterval = 120f / bpm;
    }
    /// <summary>
    /// Passes the shake on to FocusPoint and does nothing if there is none. WildShake below follows
    /// the same pattern.
    /// </summary>
    public void ShakeCam(float x = 0f, float y = 0f, bool randomize = true, float xPerStep = 0.01f, float yPerStep = 0.01f)
    {
        if (FocusPoint != null)
        {
            FocusPoint.SetShake(x, y, randomize, xPerStep, yPerStep);
        }
    }
    public void WildShake(float length, float decay = 0.01f, int interval = 3)
    {
        if (FocusPoint != null)
        {
            FocusPoint.WildShake(length, decay, interval);
        }
    }
    /// <summary>
    /// The camera moves after every Update has run, so objects placed this frame are seen where
    /// they ended up. The manager then follows the camera's x and y, which keeps any child HUD in
    /// view.
    /// </summary>
    public virtual void LateUpdate()
    {
        UpdateCam();
        transform.position = new Vector3(Camera.transform.position.x, Camera.transform.position.y, 0f);
    }
    private void FixedUpdate()
    {
    }
    /// <summary>
    /// Places the camera at camPos plus the debug offset and optional sway, at z -10. It then
    /// updates parallax layers and post-camera objects, so they read the camera's final position
    /// for this frame.
    /// </summary>
    void UpdateCam()
    {
        float x = camPos.x + DEBUGCamOffset.x;
        float y = camPos.y + DEBUGCamOffset.y;
        Vector2 sway = Vector2.zero;
        if (DEBUGCamSway)
        {
            // The sway factor grows with scaled time. Each axis eases across a fixed span around
            // its centre: 0.48 units wide on x and 0.24 units tall on y.
            camSwayFactor += (0.0035f * tStep);
            sway = new Vector2(0.24f + -0.48f * Tween.EaseInOut(camSwayFactor), 0.12f + -0.24f * Tween.EaseInOut((camSwayFactor + 0.5f) * 0.5f));
        }
        Camera.transform.position = new Vector3(x + sway.x, y + sway.y, -10);
        // Destroyed parallax objects compare equal to null. At most one such entry is removed per
        // frame, because the list cannot change while it is being looped over.
        ParaMove removePara = null;
        if (parallax != null && parallax.Count > 0)
        {
            foreach (ParaMove p in parallax)
            {
                if (p != null)
                {
                    p.UpdatePosition();
                }
                else
                {
                    removePara = p;
                }
            }
            if (removePara != null)
            {
                parallax.Remove(removePara);
            }
        }
        // Only objects active in the hierarchy get PostUpdate. Inactive ones stay in the list and
        // are skipped.
        if (PostUpdateList != null)
        {
            foreach (PostCamObject p in PostUpdateList)
            {
                if (p.gameObject.activeInHierarchy)
                {
                    p.PostUpdate(this);
                }
            }
        }
    }
    public void SetFadeBackground(bool fade)
    {
        isFadeBackground = fade;
    }
    /// <summary>
    /// The list is created on first use, so parallax layers can register before or after Start.
    /// </summary>
    public void RegisterParallax(ParaMove para)
    {
        if (parallax == null)
        {
            parallax = new List<ParaMove>();
        }
        parallax.Add(para);
    }
    /// <summary>
    /// Sets the hurt multiplier at once. Update holds it for the delay and then steps it back
    /// toward 1 by 0.1 per frame.
    /// </summary>
    public void SetHurtTime(float value, float delay)
    {
        HurtTimeFactor = value;
        HurtTimeDelay = delay;
    }
    /// <summary>
    /// Example: SetTimeFactor(0.2, 1, 0.05, 0.5) slows time to 0.2 straight away, holds it for half
    /// a second, then climbs by 0.05 per frame and reaches 1 after 16 frames.
    /// </summary>
    public void SetTimeFactor(float factor, float target, float step, float delay)
    {
        TimeFactor = factor;
        TimeFactorTarget = target;
        TimeFactorStep = step;
        TimeFactorDelay = delay;
    }
    public float GetPauseTime()
    {
        return PauseTimeFactor;
    }
    /// <summary>
    /// Order matters here. The time factors and deltas are worked out first because everything
    /// later in this method, and every other object this frame, reads them. Most gameplay work only
    /// runs when not paused; a paused frame only redraws the pause darkening.
    /// </summary>
    void Update()
    {
        // Any multiplier at 0 freezes gameplay time. Example: TimeFactor 0.5 with HurtTimeFactor
        // 0.2 and the rest at 1 gives a total of 0.1.
        timefactorTotal = TimeFactor * PauseTimeFactor * HurtTimeFactor * FilmTimeFactor * CDPauseFactor;
        timefactorComplete = timefactorTotal * Time.timeScale;
        deltatime = Time.deltaTime * timefactorTotal;
        // deltastep is measured in 60 fps frames, so a 30 fps frame gives 2. tStep then scales it
        // by the game's time factor.
        deltastep = Time.deltaTime * 60f;
        tStep = deltastep * timefactorTotal;
        deltatimeUnscaled = Time.unscaledDeltaTime;
        deltastepUnscaled = Time.unscaledDeltaTime * 60f;
        pausePressDelay -= Time.unscaledDeltaTime;
        // The flags are cleared each frame and set only when the accumulator passes 3. Subtracting
        // 3 rather than resetting keeps any leftover, so the rhythm holds at uneven frame rates.
        GameInfo.isShakeTick = false;
        {
            shakeTick += tStep;
            if (shakeTick >= 3)
            {
                GameInfo.isShakeTick = true;
                shakeTick -= 3;
            }
        }
        GameInfo.isShakeTickUnscaled = false;
        {
            shakeTickUnscaled += deltastepUnscaled;
            if (shakeTickUnscaled >= 3)
            {
                GameInfo.isShakeTickUnscaled = true;
                shakeTickUnscaled -= 3;
            }
        }
        bool muteMusic = false;
        bool skipTrackPushed = false;
        bool skipBackTrackPushed = false;
        // While paused, and unless the playlist screen is open, the music cutoff is set back to
        // 1000 every frame.
        if (IsPause)
        {
            if (!pauseMenu.isPlaylist)
            {
                GameInfo.gamemaster.music.AdjustMusicCutoff(1000); // make sure to reset cutoff
            }
        }
        // The K key reading goes into muteMusic. The period and comma keys skip forward or back in
        // the playlist further down.
        if (Keyboard.current != null)
        {
            var keyboard = Keyboard.current;
            muteMusic = keyboard.kKey.wasPressedThisFrame;
            skipTrackPushed = keyboard.periodKey.wasPressedThisFrame; // PlaylistNextTrack
            skipBackTrackPushed = keyboard.commaKey.wasPressedThisFrame; // PlaylistPrevTrack
            bool hidePopups = keyboard.uKey.wasPressedThisFrame;
            bool hideHUD = keyboard.lKey.wasPressedThisFrame;
        }
        // Free-camera debug controls. The mouse wheel zooms, Space or P freezes and resumes time,
        // Ctrl with Space or P toggles the focus lock, and WASD pans while time is frozen.
        if (DEBUGCam)
        {
            var mouse = Mouse.current;
            var keyboard = Keyboard.current;
            var scroll = mouse.scroll.ReadValue();
            bool scrolledUp = scroll.y >= 0.01f;
            bool scrolledDown = scroll.y <= -0.01f;
            bool pause = keyboard.spaceKey.wasPressedThisFrame || keyboard.pKey.wasPressedThisFrame;
            bool ctrl = keyboard.leftCtrlKey.isPressed;
            bool enableFilm = keyboard.deleteKey.wasPressedThisFrame;
            bool moveLeft = keyboard.aKey.isPressed;
            bool moveRight = keyboard.dKey.isPressed;
            bool moveUp = keyboard.wKey.isPressed;
            bool moveDown = keyboard.sKey.isPressed;

            scrollDelay -= Time.unscaledDeltaTime;
            // A short cooldown in real seconds stops one wheel flick from stepping through several
            // zoom levels. It is 0.035 s with Ctrl, where CamSize moves by 0.1 between 1.8 and
            // 5.4, and 0.1 s without.
            if (scrollDelay <= 0)
            {
                if (scrolledUp || scrolledDown)
                {
                    if (ctrl)
                    {
                        scrollDelay = 0.035f;
                        if (scrolledUp)
                        {
                            NumExtensions.Step(ref CamSize, 0.1f, 1.8f);
                        }
                        if (scrolledDown)
                        {
                            NumExtensions.Step(ref CamSize, 0.1f, 5.4f);
                        }
                    }
                    else
                    {
                        scrollDelay = 0.1f;
                        if (scrolledUp)
                        {
                            NumExtensions.Step(ref camZoomIndex, 1, 4);
                        }
                        if (scrolledDown)
                        {
                            NumExtensions.Step(ref camZoomIndex, 1, 0);
                        }
                        // Wheel steps move camZoomIndex between 0 and 4, and each of the first
                        // four indexes picks a fixed size. Index 4 has no case, so CamSize keeps
                        // the value it had.
                        switch (camZoomIndex)
                        {
                            case 0:
                                CamSize = 5.4f;
                                break;
                            case 1:
                                CamSize = 3.6f;
                                break;
                            case 2:
                                CamSize = 2.7f;
                                break;
                            case 3:
                                CamSize = 1.8f;
                                break;
                        }
                    }
                }
            }
            // The freeze toggle sets both Time.timeScale and FilmTimeFactor, so Unity's scaled
            // time and the game's own factor stop together.
            if (pause)
            {
                if (!ctrl)
                {
                    if (filmTimeIndex == 0)
                    {
                        FilmTimeFactor = 0f;
                        Time.timeScale = 0;
                        filmTimeIndex = 1;
                    }
                    else
                    {
                        Time.timeScale = 1;
                        FilmTimeFactor = 1f;
                        filmTimeIndex = 0;
                    }
                }
                else
                {
                    FocusPoint.ToggleLock();
                }
            }
            // DEBUGCamSpeed gives a constant drift in real time, which keeps moving even while
            // time is frozen.
            DEBUGCamOffset = DEBUGCamOffset + (DEBUGCamSpeed * Time.unscaledDeltaTime);
            // Holding a key nudges the camera 0.01 once, waits about 20 frames, then pans 0.05 per
            // frame. Trace: the delay is 20 on release; the first held frame nudges and drops it
            // to 19; it counts down to -1 by the 21st frame; from the 22nd frame on, movement is
            // continuous.
            if (filmTimeIndex != 0)
            {
                if (camFilmPressDelay < 0)
                {
                    if (moveLeft)
                    {
                        DEBUGCamOffset.x -= 0.05f;
                    }
                    if (moveRight)
                    {
                        DEBUGCamOffset.x += 0.05f;
                    }
                    if (moveDown)
                    {
                        DEBUGCamOffset.y -= 0.05f;
                    }
                    if (moveUp)
                    {
                        DEBUGCamOffset.y += 0.05f;
                    }
                }
                if (!moveDown && !moveLeft && !moveUp && !moveRight)
                {
                    camFilmPressDelay = 20;
                }
                else
                {
                    if (camFilmPressDelay < 20)
                    {
                        camFilmPressDelay--;
                    }
                    else
                    {
                        if (moveLeft)
                        {
                            DEBUGCamOffset.x -= 0.01f;
                        }
                        if (moveRight)
                        {
                            DEBUGCamOffset.x += 0.01f;
                        }
                        if (moveDown)
                        {
                            DEBUGCamOffset.y -= 0.01f;
                        }
                        if (moveUp)
                        {
                            DEBUGCamOffset.y += 0.01f;
                        }
                        camFilmPressDelay--;
                    }
                }
            }
        }
        // isHudHidden remembers the last state applied, so HideHUD and ShowHUD are only called
        // when the debug flag changes.
        if (DEBUGHideHud)
        {
            if (!isHudHidden)
            {
                isHudHidden = true;
                HideHUD();
            }
        }
        else
        {
            if (isHudHidden)
            {
                isHudHidden = false;
                ShowHUD();
            }
        }
        // Moves to the next track when the current song ends or the period key is pressed, and
        // back one track on the comma key.
        if (master.music.playlistActive)
        {
            if (master.music.CheckSongEnd() || skipTrackPushed)
            {
                pauseMenu.playlistMenu.PlayNextSong();
            }
            if (skipBackTrackPushed)
            {
                pauseMenu.playlistMenu.PlayPrevSong();
            }
        }

        // The checkpoint marker eases down from y 6 to y 4.7 while the factor climbs to 1.
        if (checkpointFactor < 1)
        {
            NumExtensions.Step(ref checkpointFactor, (0.1f * tStep), 1);
            checkpointMarker.transform.localPosition = new Vector3(0, 6f - 1.3f * Tween.EaseOut(checkpointFactor));
        }
        // A frame counter. It flips the marker on or off every 15 frames and hides it when it
        // reaches 0.
        if (checkpointFXDelay > 0)
        {
            checkpointFXDelay--;
            if (checkpointFXDelay <= 0)
            {
                checkpointMarker.gameObject.SetActive(false);
            }
            else
            {
                if (checkpointFXDelay % 15 == 0)
                {
                    checkpointMarker.gameObject.SetActive(!checkpointMarker.gameObject.activeSelf);
                }
            }
        }
        // While shown, the prompt slides in over about 20 scaled frames. Its real-time delay
        // counts down separately. Once that ends, showPrompt goes false, the next frames slide it
        // back out, and it is deactivated when the factor reaches 0.
        if (showPrompt)
        {
            if (promptFactor < 1)
            {
                NumExtensions.Step(ref promptFactor, (0.05f * tStep), 1);
                txtPrompt.transform.localPosition = new Vector3(TweenPos.EaseOut(-2f, 3.05f, promptFactor), 4f);
            }
            promptDelay -= Time.unscaledDeltaTime;
            if (promptDelay <= 0f)
            {
                showPrompt = false;
            }
        }
        else
        {
            if (promptFactor > 0f)
            {
                NumExtensions.Step(ref promptFactor, (0.05f * tStep), 0);
                txtPrompt.transform.localPosition = new Vector3(TweenPos.EaseOut(-2f, 3.05f, promptFactor), 4f);
                if (promptFactor <= 0)
                {
                    txtPrompt.gameObject.SetActive(false);
                }
            }
        }
        // Heart and score anchors sit at y 3 minus 3 × the eased factor, so they slide between 3
        // and 0 depending on popupHUD.
        if (popupHUD)
        {
            if (popupFactor < 1)
            {
                NumExtensions.Step(ref popupFactor, (0.05f * tStep), 1);
                HeartAnchor.transform.localPosition = new Vector3(0, 3f - 3f * Tween.EaseOut(popupFactor));
                ScoreAnchor.transform.localPosition = new Vector3(0, 3f - 3f * Tween.EaseOut(popupFactor));
            }
        }
        else
        {
            if (popupFactor > 0)
            {
                NumExtensions.Step(ref popupFactor, (0.05f * tStep), 0);
                HeartAnchor.transform.localPosition = new Vector3(0, 3f - 3f * Tween.EaseOut(popupFactor));
                ScoreAnchor.transform.localPosition = new Vector3(0, 3f - 3f * Tween.EaseOut(popupFactor));
            }
        }
        bool hudHitsUpdate = false;
        // While hudHitsDelay is positive the hit counter grows toward factor 1, otherwise it
        // shrinks toward 0. The transform is only rewritten on frames where Step reports a change.
        hudHitsDelay -= Time.deltaTime * timefactorComplete;
        if (hudHitsDelay > 0f)
        {
            hudHitsUpdate = NumExtensions.Step(ref hudHitsFactor, 0.05f, 1);
        }
        else
        {
            hudHitsUpdate = NumExtensions.Step(ref hudHitsFactor, 0.05f, 0);
        }
        if (hudHitsUpdate)
        {
            HUDHits.transform.localPosition = new Vector3(-3.2f + -2f * Tween.EaseOut(hudHitsFactor), -0.95f);
            float scale = 0.75f + -0.25f * Tween.EaseOut(hudHitsFactor);
            HUDHits.transform.localScale = new Vector3(scale, scale, 1f);
        }
        // The extra squash only plays once the counter has fully grown in.
        if (hudHitsFXFactor > 0f && hudHitsFactor >= 1f)
        {
            NumExtensions.Step(ref hudHitsFXFactor, 0.1f, 0f);
            float scale = 0.5f + 0.5f * Tween.EaseOut(hudHitsFXFactor);
            HUDHits.transform.localScale = new Vector3(0.5f, scale, 1f);
        }
        // Dance mode builds the size from a base of 4, takes up to 0.5 off after each beat and up
        // to 0.1 off at each half-beat, and multiplies by CamScale.
        if (DEBUGDance)
        {
            NumExtensions.Step(ref camBeatMini, 0.15f, 1);
            NumExtensions.Step(ref camBeat, 0.1f, 1);
            float to = 4f - 0.5f * Tween.EaseOut(camBeat * 2f);
            float smallTo = -0.1f * Tween.EaseOut(camBeatMini * 2f);
            Camera.orthographicSize = (to + smallTo) * CamScale;
        }
        else
        {
            Camera.orthographicSize = CamSize * CamScale;
        }
        // small db dips
        // controls music volume
        if (musicVolume != musicVolumeDipTarget)
        {
            NumExtensions.Step(ref musicVolume, musicDipStep, musicVolumeDipTarget);
            level.master.music.SetVolume(musicVolume);
        }
        // During the dip delay the volume sits at the dip target. When the delay ends the target
        // returns to 1, and the block above raises the volume by musicDipStep each frame until it
        // gets there.
        if (musicDipDelay > 0)
        {
            musicDipDelay -= Time.deltaTime;
            if (musicDipDelay <= 0f)
            {
                musicVolumeDipTarget = 1f;
            }
        }
        // Ticks, beats, score text, effect pools, timers and the death sequence all only advance
        // while not paused.
        if (!IsPause)
        {
            UpdateTicks();
            UpdateBeat();
            UpdateScoreText();
            UpdateMultiplyer();
            // Each trick shot sets this to 1 second of scaled time. Letting it run out ends the
            // chain.
            if (trickshotDelay > 0)
            {
                trickshotDelay -= deltatime;
                if (trickshotDelay <= 0)
                {
                    numTrickshots = 0;
                }
            }
            // Over ten frames the multiplier text shrinks in height from 1.5 to 0.5. Over the
            // first quarter of that the shine brightens to half alpha and grows, and over the rest
            // it fades and flattens.
            if (multiplyerFXFactor < 1f)
            {
                NumExtensions.Step(ref multiplyerFXFactor, 0.1f, 1);
                float multiplyerfxFactorT = Tween.EaseOut(multiplyerFXFactor);
                float scale = 1.5f + -1f * multiplyerfxFactorT;
                txtMultiplyer.transform.localScale = new Vector3(0.5f, scale, 1f);
                // do shine!
                if (multiplyerFXFactor < 0.25f)
                {
                    // brighten
                    float fi = NumExtensions.FindMidFactor(multiplyerFXFactor, 0, 0.25f);
                    renderMultiplyerShine.color = new Color(1f, 1f, 1f, fi * 0.5f);
                    renderMultiplyerShine.transform.localScale = new Vector3(0.75f * Tween.EaseOut(fi), 1.25f * Tween.EaseOut(fi), 1f);
                }
                else
                {
                    // fade
                    float fi = NumExtensions.FindMidFactor(multiplyerFXFactor, 0.25f, 1);
                    float fo = 1 - 1f * fi;
                    renderMultiplyerShine.color = new Color(1f, 1f, 1f, fo * 0.5f);
                    renderMultiplyerShine.transform.localScale = new Vector3(0.75f, 1.25f - 1.25f * fi, 1f);
                }
            }

            UpdateTimeFreeze();
            UpdatePools();

            // Both clocks advance by scaled time, so they slow and stop with the game. Monospaced
            // TextMeshPro text keeps the digits from shifting as they change.
            if (startTimer)
            {
                master.sessionTime += Time.deltaTime * timefactorComplete;
                master.stageTime += Time.deltaTime * timefactorComplete;
                if (timeAttackAll)
                {
                    System.TimeSpan t = System.TimeSpan.FromSeconds(master.sessionTime);
                    string answer = t.ToString(@"mm\:ss\:ff");
                    stringBuilder.Clear();
                    stringBuilder.Append("<mspace=0.4em>");
                    stringBuilder.Append(answer);
                    stringBuilder.Append("</mspace>");
                    txtTimer.SetText(stringBuilder.ToString());
                }
                else
                {
                    System.TimeSpan t = System.TimeSpan.FromSeconds(master.stageTime);
                    string answer = t.ToString(@"mm\:ss\:ff");
                    stringBuilder.Clear();
                    stringBuilder.Append("<mspace=0.4em>");
                    stringBuilder.Append(answer);
                    stringBuilder.Append("</mspace>");
                    txtTimer.SetText(stringBuilder.ToString());
                }
            }
            // These countdowns use Time.deltaTime, so they run in Unity-scaled seconds. They are
            // not slowed by the game's own multipliers.
            TimeFactorDelay -= Time.deltaTime;
            if (TimeFactorDelay < 0f)
            {
                NumExtensions.Step(ref TimeFactor, TimeFactorStep, TimeFactorTarget);
            }
            // Once the CD delay ends, CDPauseFactor steps toward its target by 0.05 per frame.
            CDPauseDelay -= Time.deltaTime;
            if (CDPauseDelay <= 0f)
            {
                NumExtensions.Step(ref CDPauseFactor, 0.05f, CDPauseFactorTarget);
            }
            // HurtTimeFactor only recovers after HurtTimeDelay has counted down.
            if (HurtTimeFactor < 1f)
            {
                HurtTimeDelay -= Time.fixedUnscaledDeltaTime;
                if (HurtTimeDelay <= 0)
                {
                    NumExtensions.Step(ref HurtTimeFactor, 0.1f, 1);
                }
            }
            // Death sequence. deaddelay starts at 2 (or the value given to LoseAllLives) and falls
            // in real time. The white overlay fades in once it reaches 1, any confirm-type button
            // jumps it to -2, and crossing -2 triggers the next screen once.
            if (gameover)
            {
                float lastDeadDelay = deaddelay;
                if (!IsPause)
                {
                    deaddelay -= Time.unscaledDeltaTime;
                }
                var keyboard = Keyboard.current;
                if (keyboard != null)
                {
                    // In TimeAttack, pressing R on the death screen restarts at once: the whole
                    // run in an all-stages attempt, otherwise just this stage.
                    if (keyboard.rKey.wasPressedThisFrame && GameInfo.gameplaymode == GamePlayMode.TimeAttack)
                    {
                        if (GameInfo.TimeAttackAll)
                        {
                            RestartGame();
                        }
                        else
                        {
                            RetryStage();
                        }
                    }
                }
                // Jumping to -2 skips the wait. The -2 check below still fires, because the value
                // held before this frame was above -2.
                if (deaddelay > -2f)
                {
                    if (master.input.btnConfirm.press || master.input.btnBack.press || master.input.btnShoot.press || master.input.btnStart.press)
                    {
                        deaddelay = -2f;
                    }
                }
                // The white overlay gains 0.01 alpha per 60 fps frame, so it needs about 100
                // frames to become opaque.
                if (deaddelay <= 1f)
                {
                    deadwhiteAlpha = NumExtensions.StepTowards(deadwhiteAlpha, (0.01f * deltastepUnscaled), 1);
                    deadwhite.color = new Color(1f, 1f, 1f, deadwhiteAlpha);
                }
                // Comparing with the previous value makes this run only on the frame where
                // deaddelay crosses -2. TimeAttack shows the fail menu with the best time; other
                // modes load the game-over scene.
                if (deaddelay <= -2f && lastDeadDelay > -2f)
                {
                    if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
                    {
                        FailMenu.gameObject.SetActive(true);
                        FailMenu.InitMenuTexts();
                        failMenuFactor = 0;
                        float time = 0;
                        if (GameInfo.TimeAttackAll)
                        {
                            // Slot 9 of the stage-time arrays holds the all-stages run. Single
                            // stages use AutosplitData.levelIndex, and classic mode reads its own
                            // array.
                            time = GameInfo.stageTimes[9];
                            if (GameInfo.isClassic)
                            {
                                time = GameInfo.stageTimesClassic[9];
                            }
                        }
                        else
                        {
                            time = GameInfo.stageTimes[AutosplitData.levelIndex];
                            if (GameInfo.isClassic)
                            {
                                time = GameInfo.stageTimesClassic[AutosplitData.levelIndex];
                            }
                        }
                        // A stored time of 0 or less means no record yet, so the best-time line is
                        // left unchanged.
                        if (time > 0)
                        {
                            System.TimeSpan bestSpan = System.TimeSpan.FromSeconds(time);
                            string bestAnswer = bestSpan.ToString(@"mm\:ss\:ff");
                            stringBuilder.Clear();
                            stringBuilder.Append("BEST TIME ");
                            stringBuilder.Append("<color=#FFCC00>");
                            stringBuilder.Append(bestAnswer);
                            stringBuilder.Append("</color>");
                            txtBestTime.SetText(stringBuilder.ToString());
                        }
                    }
                    else
                    {
                        SceneManager.LoadScene("GameOverV2");
                    }
                }
                // Slides the fail menu in from x -35 and darkens the screen to 0.9 alpha, taking
                // about 20 real-time frames.
                if (failMenuFactor < 1)
                {
                    NumExtensions.Step(ref failMenuFactor, (0.05f * deltastepUnscaled), 1);
                    renderFadeFX.color = new Color(0, 0, 0, 0.9f * failMenuFactor);
                    FailMenu.transform.localPosition = new Vector3(-35f + 35f * Tween.EaseOut(failMenuFactor), 0);
                }
            }
            // Gamepad Start always counts. If a keyboard is present, Pause, Escape and Backspace
            // also count. Pausing can only start here; closing the pause goes through UnPause.
            var _keyboard = Keyboard.current;
            bool pausebtn = level.master.input.btnStart.press;
            if (_keyboard != null)
            {
                pausebtn = _keyboard.pauseKey.wasPressedThisFrame || _keyboard.escapeKey.wasPressedThisFrame || _keyboard.backspaceKey.wasPressedThisFrame || level.master.input.btnStart.press;
            }
            if (pausebtn && pausePressDelay <= 0)
            {
                pausePressDelay = 0.15f;
                Pause();
            }
            // After an unpause the darkening fades by 0.05 per frame, about 20 frames, from the
            // 0.95 alpha UpdatePause keeps it at.
            if (pauseFade > 0)
            {
                NumExtensions.Step(ref pauseFade, (0.05f), 0);
                float alpha = 0.95f * pauseFade;
                renderPauseFade.color = new Color(0, 0, 0, alpha);
            }
        }
        else
        {
            UpdatePause();
        }
    }
    /// <summary>
    /// Runs on every paused frame and holds the pause darkening at full strength.
    /// </summary>
    private void UpdatePause()
    {
        pauseFade = 1f;
        float alpha = 0.95f * pauseFade;
        renderPauseFade.color = new Color(0, 0, 0, alpha);
        var keyboard = Keyboard.current;
        if (keyboard != null)
        {
            bool pausebtn = keyboard.pauseKey.wasPressedThisFrame || keyboard.escapeKey.wasPressedThisFrame || keyboard.backspaceKey.wasPressedThisFrame;
        }
    }

    /// <summary>
    /// Stores Time.timeScale before setting it to 0, so UnPause can bring back a slowed or debug
    /// scale rather than always 1. Sound effects are paused too, and the music as well during
    /// cutscenes.
    /// </summary>
    public void Pause()
    {
        IsPause = true;
        PauseTimeFactor = 0;
        prevTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        GameInfo.IsPaused = true;
        crosshair.gameObject.SetActive(false);
        renderAim.gameObject.SetActive(false);
        pauseMenu.gameObject.SetActive(true);
        pauseMenu.OpenMenu();
        sfx.PauseAll();
        if (cutscene.IsCutscene)
        {
            GameInfo.gamemaster.music.PauseMusic();
        }
        Cursor.visible = true;
    }
    /// <summary>
    /// Undoes Pause. Aim visuals come back only if DEBUGHideAim is off, and the debounce stops the
    /// same button press from pausing again straight away.
    /// </summary>
    public void UnPause()
    {
        IsPause = false;
        PauseTimeFactor = 1;
        Time.timeScale = prevTimeScale;
        pausePressDelay = 0.15f;
        GameInfo.IsPaused = false;
        if (cutscene.IsCutscene)
        {
            master.music.ResumeMusic();
        }
        if (!DEBUGHideAim)
        {
            crosshair.gameObject.SetActive(true);
            renderAim.gameObject.SetActive(true);
        }
        pauseMenu.gameObject.SetActive(false);
        sfx.ResumeAll();
        Cursor.visible = false;
    }
    /// <summary>
    /// Stops time the same way Pause does, but opens no menu and leaves the sound running.
    /// </summary>
    public void PauseForCD()
    {
        IsSpecialPause = true;
        IsPause = true;
        PauseTimeFactor = 0;
        prevTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        crosshair.gameObject.SetActive(false);
        renderAim.gameObject.SetActive(false);
    }
    /// <summary>
    /// Clears the pause flags, shows the aim, continues the CD popup, lets the player move again
    /// and closes the CD menu.
    /// </summary>
    public void UnPauseForCD()
    {
        IsPause = false;
        IsUnlockScreen = false;
        if (!DEBUGHideAim)
        {
            crosshair.gameObject.SetActive(true);
            renderAim.gameObject.SetActive(true);
        }
        cdPopup.Continue();
        P1.SetCanMove(true);
        cdMenu.Close();
        cdMenu.gameObject.SetActive(false);
    }
    /// <summary>
    /// Freezes time like Pause, then shows and starts the tutorial.
    /// </summary>
    public void PauseForTutorial()
    {
        IsSpecialPause = true;
        IsPause = true;
        PauseTimeFactor = 0;
        prevTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        crosshair.gameObject.SetActive(false);
        renderAim.gameObject.SetActive(false);
        tutorial.gameObject.SetActive(true);
        tutorial.Init();
        tutorial.StartTutorial();
    }
    /// <summary>
    /// Restores the time factor and the Time.timeScale stored by PauseForTutorial, and brings back
    /// the aim unless it is hidden for debugging.
    /// </summary>
    public void UnPauseTutorial()
    {
        IsSpecialPause = false;
        IsPause = false;
        PauseTimeFactor = 1;
        Time.timeScale = prevTimeScale;
        if (!DEBUGHideAim)
        {
            crosshair.gameObject.SetActive(true);
            renderAim.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// The tutorial is shown once per session. The flag is set right after pausing, so calling this
    /// again does nothing.
    /// </summary>
    public void CheckTutorial()
    {
        if (GameInfo.TutorialShown == false)
        {
            PauseForTutorial();
            GameInfo.TutorialShown = true;
        }
    }

    /// <summary>
    /// Restores Time.timeScale and stops music and ambience before loading the menu.
    /// </summary>
    public void QuitToMenu()
    {
        Time.timeScale = DEBUGTimeScale;
        level.master.music.StopMusic();
        level.master.music.StopAmbience();
        SceneManager.LoadScene("Menu");
    }
    /// <summary>
    /// Calls SetScore only when master.points has changed since the last write.
    /// </summary>
    void UpdateScoreText()
    {
        if (master.points != pointsPrev)
        {
            SetScore();
        }
    }
    /// <summary>
    /// Formats with group separators taken from GameInfo.cultInfo, for example 1234567 as 1,234,567
    /// in a culture that groups with commas.
    /// </summary>
    private void SetScore()
    {
        txtScore.text = master.points.ToString("N0", GameInfo.cultInfo);
        pointsPrev = master.points;
    }
    /// <summary>
    /// Caps the shared multiplier at 9999 and redraws "x" plus the value only when it has changed.
    /// </summary>
    private void UpdateMultiplyer()
    {
        if (master.multiplyer != multiplyerPrev)
        {
            if (master.multiplyer > 9999)
            {
                master.multiplyer = 9999;
            }
            txtMultiplyer.SetText("x" + master.multiplyer);
            multiplyerPrev = master.multiplyer;
        }
    }
    /// <summary>
    /// Halves the multiplier with integer division, so 7 becomes 3 and 1 becomes 0.
    /// </summary>
    public void DecreaseMultiplyer()
    {
        master.multiplyer = master.multiplyer / 2;
        if (master.multiplyer <= 0)
        {
            txtMultiplyer.SetText("");
        }
        UpdateMultiplyer();
    }
    /// <summary>
    /// tick and the GameInfo tick values are reset to -1 at the start of each frame and hold a
    /// number only on frames that cross a whole step. At a total time factor of 0.5 and 60 fps,
    /// tickDecimal rises by 0.5 per frame, so a tick lands every other frame.
    /// </summary>
    void UpdateTicks()
    {
        this.tick = -1;
        GameInfo.ticks = -1;
        GameInfo.ticksUnscaled = -1;
        tickDecimal += tStep;
        int tickFloor = (int)Mathf.Floor(this.tickDecimal);
        if (tickFloor > this.tickLast)
        {
            this.tick = tickFloor;
            this.tickLast = tickFloor;
            GameInfo.ticks = tick;
            this.tickTotal++;
        }
        tickDecimalUnscaled += deltastepUnscaled;
        int tickFloorUnscale = (int)Mathf.Floor(this.tickDecimalUnscaled);
        if (tickFloorUnscale > this.tickLastUnscaled)
        {
            GameInfo.ticksUnscaled = tickFloorUnscale;
            this.tickLastUnscaled = tickFloorUnscale;
        }
    }
    /// <summary>
    /// Time that is almost frozen (total at or below 0.01), a background fade or a running spell
    /// delay darkens the overlay toward 0.75. The colour is only rewritten when the alpha changed.
    /// spellFadeDelay keeps falling below 0, which counts as no delay.
    /// </summary>
    void UpdateTimeFreeze()
    {
        var before = timeFreezeAlpha;
        if (timefactorTotal <= 0.01f || isFadeBackground || spellFadeDelay > 0f)
        {
            timeFreezeAlpha = NumExtensions.StepTowards(timeFreezeAlpha, 0.05f, 0.75f);
        }
        else if (timeFreezeAlphaTarget > 0)
        {
            NumExtensions.Ease(ref timeFreezeAlpha, 0.05f, timeFreezeAlphaTarget);
        }
        else
        {
            timeFreezeAlpha = NumExtensions.StepTowards(timeFreezeAlpha, 0.05f, 0f);
        }
        if (before != timeFreezeAlpha)
        {
            renderTimeFreeze.color = new Color(0, 0, 0, timeFreezeAlpha);
        }
        spellFadeDelay -= Time.deltaTime;
    }
    /// <summary>
    /// True on frames where UpdateTicks crossed a new whole tick. Code can gate per-tick logic on
    /// it.
    /// </summary>
    public bool TimeHasPassed
    {
        get
        {
            return this.tick != -1;
        }
    }
    /// <summary>
    /// The beat timer uses Time.deltaTime, so beats follow the music's tempo in Unity time and
    /// ignore the game's own slow-downs. Adding the interval rather than resetting it keeps beats
    /// from drifting when frames overshoot.
    /// </summary>
    void UpdateBeat()
    {
        this.Beat = false;
        beatTime -= Time.deltaTime;
        if (beatTime <= 0f)
        {
            beatTime += beatInterval;
            beatTimeHalf += beatInterval / 2f;
            beatFade = !beatFade;
            this.Beat = true;
            NumberOfBeats++;
            // this camera beat amount
            camBeat = 0;
        }
        if (beatTimeHalf > 0)
        {
            beatTimeHalf -= Time.deltaTime;
            if (beatTimeHalf <= 0)
            {
                camBeatMini = 0;
            }
        }
        if (this.beatFade)
        {
            BeatFactor -= 0.1f * tStep;
        }
        else
        {
            BeatFactor += 0.1f * tStep;
        }
        BeatFactor = Mathf.Clamp(BeatFactor, 0f, 1f);
    }
    public void UpdateAim(Vector2 aimpos, float aimangle)
    {
        renderAim.transform.position = aimpos;
        renderAim.transform.localEulerAngles = new Vector3(0f, 0f, aimangle);
    }
    public void UpdateCrosshair(GameObject aimobject)
    {
        crosshair.SetActive(aimobject);
    }
    /// <summary>
    /// Marks the piece as collected, counts every collected piece across all CDs, and unlocks the
    /// next CD in order each time the count reaches the next multiple of four. Example: with
    /// nextUnlockPiece 8 and cdsUnlocked 2, collecting the 8th piece unlocks CD slot 2 and sets the
    /// next threshold to 12.
    /// </summary>
    public bool ObtainPlatePiece(int cdindex, int pieceindex)
    {
        bool cdUnlocked = false;
        cdPopup.UnlockNext();
        if (isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
        {
            GameInfo.CDPieceListClassic[cdindex, pieceindex] = true;
            int complete = 0;
            // The count is rebuilt from the whole grid on each call, so collecting the same piece
            // twice does not count twice.
            for (int c = 0; c < GameInfo.CDUnlockListClassic.Length; c++)
            {
                for (int z = 0; z < 4; z++)
                {
                    if (GameInfo.CDPieceListClassic[c, z])
                    {
                        complete++;
                    }
                }
            }
            // if new CD is reached
            if (complete >= GameInfo.nextUnlockPieceClassic)
            {
                // The slot unlocked is the next one in sequence, which need not be the CD the
                // piece came from. At most one CD unlocks per call.
                GameInfo.CDUnlockListClassic[GameInfo.cdsUnlockedClassic] = true;
                InitPlaylist();
                GameInfo.cdsUnlockedClassic++;
                GameInfo.nextUnlockPieceClassic += 4;
                cdUnlocked = true;
            }
        }
        else
        {
            GameInfo.CDPieceList[cdindex, pieceindex] = true;
            int complete = 0;
            for (int c = 0; c < GameInfo.CDUnlockList.Length; c++)
            {
                for (int z = 0; z < 4; z++)
                {
                    if (GameInfo.CDPieceList[c, z])
                    {
                        complete++;
                    }
                }
            }
            // if new CD is reached
            if (complete >= GameInfo.nextUnlockPiece)
            {
                GameInfo.CDUnlockList[GameInfo.cdsUnlocked] = true;
                InitPlaylist();
                GameInfo.cdsUnlocked++;
                GameInfo.nextUnlockPiece += 4;
                cdUnlocked = true;
                // The achievement is checked whenever any CD unlocks and is sent if the Ultimate
                // slot is set.
                if (GameInfo.CDUnlockList[(int)CDUnlockEnum.Ultimate])
                {
                    UnlockAchievement("ultimate");
                }
            }
        }
        // Progress is saved on every call, whether or not a CD was unlocked.
        GameInfo.SaveProgress();
        return cdUnlocked;
    }
    /// <summary>
    /// A secret CD is complete only when all four of its own pieces are held. Once complete it
    /// returns true on every later call, and each such call rebuilds the playlist again.
    /// </summary>
    public bool ObtainPlatePieceSecret(int cdindex, int pieceindex)
    {
        cdPopup.UnlockSecretCD(cdindex, pieceindex);
        GameInfo.CDPieceListSecret[cdindex, pieceindex] = true;
        //now check
        bool complete = true;
        for (int z = 0; z < 4; z++)
        {
            if (!GameInfo.CDPieceListSecret[cdindex, z])
            {
                complete = false;
            }
        }
        if (complete)
        {
            InitPlaylist();
        }
        GameInfo.SaveProgress();
        return complete;
    }
    public void InitPlaylist()
    {
        pauseMenu.playlistMenu.InitPlaylist(true);
    }
    public void UnlockAchievement(string id)
    {
        GameInfo.gamemaster.steamScript.UnlockAchievement(id);
    }
    /// <summary>
    /// Does nothing in god mode. Otherwise it removes a life and copies the count into GameInfo so
    /// the next scene keeps it. At 0 or fewer it starts the game-over state that Update's death
    /// sequence then plays out.
    /// </summary>
    public void LoseLife()
    {
        if (DEBUGGodMode)
        {
            return;
        }
        CurrentLives--;
        GameInfo.CurrentLives = CurrentLives;
        if (CurrentLives <= 0)
        {
            gameover = true;
            TimeFactor = 0;
            TimeFactorTarget = 0;
            ShakeCam(0f, 0.1f, true, 0.0075f, 0.0075f);
            P1.Defeat();
            deadwhite.enabled = true;
            deadwhite.color = new Color(1f, 1f, 1f, 0f);
            Vector3 camPos = UnityEngine.Camera.main.transform.position;
            deadwhite.transform.position = new Vector3(camPos.x, camPos.y, 0f);
            deaddelay = 2f;
            HideHUD();
        }
    }
    /// <summary>
    /// Starts game over whatever the life count or god mode. deadDelay sets how many real seconds
    /// pass before the white fade, since the fade starts once the delay reaches 1.
    /// </summary>
    public void LoseAllLives(float deadDelay = 2f)
    {
        CurrentLives = 0;
        GameInfo.CurrentLives = CurrentLives;
        gameover = true;
        TimeFactor = 0;
        TimeFactorTarget = 0;
        ShakeCam(0f, 0.1f, true, 0.0075f, 0.0075f);
        Vector3 camPos = UnityEngine.Camera.main.transform.position;
        deadwhite.enabled = true;
        deadwhite.color = new Color(1f, 1f, 1f, 0f);
        deadwhite.transform.position = new Vector3(camPos.x, camPos.y, 0f);
        deaddelay = deadDelay;
        HideHUD();
    }
    /// <summary>
    /// Adds to the aim alpha and keeps it between 0 and 1. The sprite colour is only updated when
    /// the value actually changed.
    /// </summary>
    public void FadeAim(float a)
    {
        float before = aimAlpha;
        aimAlpha += a;
        aimAlpha = NumExtensions.Clamp(aimAlpha, 0, 1f);
        if (before != aimAlpha)
        {
            renderAim.color = new Color(1f, 1f, 1f, aimAlpha);
        }
    }
    public void SetAimAlpha(float a)
    {
        aimAlpha = a;
        renderAim.color = new Color(1f, 1f, 1f, aimAlpha);
    }
    /// <summary>
    /// Gains are copied into GameInfo, and Awake reads lives back from GameInfo when they are above
    /// 3, so extra lives survive a scene load.
    /// </summary>
    public void GainLife()
    {
        // Lives cap at 5 in Normal and TimeAttack and at 7 in Easy. In other modes lives are
        // never gained.
        if (GameInfo.gameplaymode == GamePlayMode.Normal || GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            if (CurrentLives < 5)
            {
                CurrentLives++;
                GameInfo.CurrentLives = CurrentLives;
            }
        }
        if (GameInfo.gameplaymode == GamePlayMode.Easy)
        {
            if (CurrentLives < 7)
            {
                CurrentLives++;
                GameInfo.CurrentLives = CurrentLives;
            }
        }
    }
    /// <summary>
    /// Hides the main HUD and, if there is one, the boss HUD. ShowHUD brings back only the main
    /// HUD.
    /// </summary>
    public void HideHUD()
    {
        hud.SetActive(false);
        if (bossHUD != null)
        {
            bossHUD.Hide();
        }
    }
    public void SetHUDVisible(bool visible)
    {
        if (visible)
        {
            hud.SetActive(true);
        }
        else
        {
            hud.SetActive(false);
        }
    }
    public ScoreFX ScoreFX(Vector2 p, int scoreAmount)
    {
        return null;
    }
    /// <summary>
    /// Only shows popups when PopUpMode is OnScreen and returns null otherwise, so callers must
    /// check the result.
    /// </summary>
    public ScoreFX ScoreFXImportant(Vector2 p, int scoreAmount)
    {
        if (GameInfo.PopUpMode == PopUpMode.OnScreen)
        {
            // try to find an anchor right away
            ScoreFX scorefx = GameObject.Instantiate(PreScoreFX, p, Quaternion.identity);
            scorefx.SetText(scoreAmount.ToString("N0", GameInfo.cultInfo));
            return scorefx;
        }
        return null;
    }
    public void SetHUDHits(int hits)
    {
    }
    /// <summary>
    /// Refuses to show the HUD while filming is on.
    /// </summary>
    public void ShowHUD()
    {
        if (GameInfo.IsFilming)
        {
            return;
        }
        hud.SetActive(true);
    }
    public void SetFlash(Color color, float amount, float fadePerStep = 0.01f, float fadeDelay = 0f, string sortID = "FlashLayer", int sortOrder = 0)
    {
        flash.Flash(color, amount, fadePerStep, fadeDelay);
        flash.SetLayer(sortID, sortOrder);
    }
    /// <summary>
    /// Power is ignored until some powerbar level has been unlocked.
    /// </summary>
    public void AddPower(float pwr, bool instafill = false)
    {
        if (GameInfo.UnlockPowerBarLV > 0)
        {
            Powerbar.AddCharge(pwr, instafill);
        }
    }
    public void AddGlow(float glow)
    {
        level.PlayerSavant.AddGlow(glow);
    }
    public void AddGlowOnEnemyDestroy()
    {
        level.PlayerSavant.AddGlow(0.025f);
    }
    /// <summary>
    /// Any level above 0 refills power and sets up and shows the bar at that level. Level 0 only
    /// records the value.
    /// </summary>
    public void UnlockPowerbarLV(int lvl)
    {
        GameInfo.UnlockPowerBarLV = lvl;
        if (lvl > 0)
        {
            GameInfo.CurrentPower = 1f;
            Powerbar.gameObject.SetActive(true);
            Powerbar.Init(this);
            Powerbar.SetLevel(lvl);
        }
    }
    public void UnlockChains()
    {
        GameInfo.UnlockChains = true;
        level.PlayerSavant.UnlockPowerChains();
    }
    public void UnlockSpinDash()
    {
        GameInfo.UnlockSpinDash = true;
        level.PlayerSavant.UnlockSpinDash = true;
    }
    public void UnlockUltraShot()
    {
        GameInfo.UnlockUltraShot = true;
    }
    public void UnlockDoubleJump(int num)
    {
        GameInfo.UnlockedJumps = num;
    }
    public void UnlockBarrage()
    {
        GameInfo.UnlockBarrage = true;
    }
    public void UnlockAirshot()
    {
        GameInfo.UnlockAirShot = true;
    }
    public void UnlockAutoFill()
    {
        GameInfo.UnlockAutoFill = true;
        if (P1 != null)
        {
            level.PlayerSavant.AutoFillFactor = 1;
        }
    }
    public void UnlockBulletGrab()
    {
        GameInfo.UnlockBulletGrab = true;
        Powerbar.ShowSpellBar();
    }
    public void UnlockOvercharge()
    {
        GameInfo.UnlockOvercharge = true;
    }
    public void UnlockSupercharge()
    {
        GameInfo.UnlockSupercharge = true;
    }
    public void UnlockStone()
    {
        GameInfo.UnlockStone = true;
        unlockStone = true;
    }
    /// <summary>
    /// Only changes the multiplier in classic mode. Each gain replays the multiplier animation in
    /// Update.
    /// </summary>
    public void AddMultiplyer(int amount)
    {
        if (!isClassic)
        {
            return;
        }
        else
        {
            master.multiplyer += amount;
            multiplyerFXFactor = 0f;
        }
    }
    /// <summary>
    /// Reuses the oldest free piece if there is one. Otherwise it makes a new one only while fewer
    /// than 200 are active, and returns null once that cap is reached. The stone option also makes
    /// the piece magnetic and shows the player's stone, but only when the stone is unlocked.
    /// </summary>
    public Debris CreateDebris(Vector2 p, Sprite sprite, bool showstone = true, bool smoketrail = true, int exp = 10)
    {
        if (debrisPool.Count > 0)
        {
            Debris _debris = debrisPool[0];
            debrisPool.RemoveAt(0);
            _debris.gameObject.SetActive(true);
            _debris.transform.position = p;
            _debris.SetSprite(sprite);
            _debris.Launch(this);
            _debris.exp = exp;
            if (!smoketrail)
            {
                _debris.SetSmokes(0);
            }
            if (unlockStone && showstone)
            {
                level.PlayerSavant.ShowStone();
                _debris.SetMagnetic();
            }
            debrisPoolActive.Add(_debris);
            return _debris;
        }
        else
        {
            // Newly made pieces go straight onto the active list. They reach the free list the
            // first time they are found inactive.
            if (debrisPoolActive.Count < 200)
            {
                Debris _debris = Instantiate(PreDebris, p, Quaternion.identity);
                _debris.SetSprite(sprite);
                _debris.Launch(this);
                _debris.exp = exp;
                if (!smoketrail)
                {
                    _debris.SetSmokes(0);
                }
                if (unlockStone && showstone)
                {
                    level.PlayerSavant.ShowStone();
                    _debris.SetMagnetic();
                }
                debrisPoolActive.Add(_debris);
                return _debris;
            }
        }
        return null;
    }
    public void CollectDebris(Debris debris)
    {
        level.PlayerSavant.CollectDebris(debris);
    }
    /// <summary>
    /// Returns at most one inactive piece to the free list per frame. It stops right after changing
    /// the list, because a list cannot be changed while it is being looped over.
    /// </summary>
    void UpdateDebris()
    {
        foreach (Debris _debris in debrisPoolActive)
        {
            if (!_debris.gameObject.activeSelf)
            {
                debrisPoolActive.Remove(_debris);
                debrisPool.Add(_debris);
                return;
            }
        }
    }
    /// <summary>
    /// Takes from the front of the free list and records the effect as active. When none are free
    /// it makes a new one only if mustSpawn is true; otherwise it returns null.
    /// </summary>
    EffectAnim GetSplode(bool mustSpawn = true)
    {
        EffectAnim anim = null;
        if (explodePool.Count > 0)
        {
            anim = explodePool[0];
            explodePool.RemoveAt(0);
            explodePoolActive.Add(anim);
        }
        else
        {
            if (mustSpawn)
            {
                anim = Instantiate(PreSplode, new Vector3(0f, -100f), Quaternion.identity);
                anim.manager = this;
                anim.IsPooled = true;
                anim.AutoDestroy = false;
                anim.SetOrder(1000 - NumExtensions.Random(100));
                explodePoolActive.Add(anim);
            }
        }
        return anim;
    }
    /// <summary>
    /// Deactivates every active explosion. UpdateSplode then moves them back to the free list, one
    /// per frame.
    /// </summary>
    public void HideSplodes()
    {
        foreach (EffectAnim anim in explodePoolActive)
        {
            anim.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Draws from the five-object hit pool and returns null when it is empty, unless mustSpawn is
    /// true.
    /// </summary>
    EffectAnim GetHitSplode(bool mustSpawn = false)
    {
        EffectAnim anim = null;
        if (hitsplodePool.Count > 0)
        {
            anim = hitsplodePool[0];
            hitsplodePool.RemoveAt(0);
            hitsplodePoolActive.Add(anim);
        }
        else
        {
            if (mustSpawn)
            {
                anim = Instantiate(PreSplode, new Vector3(0f, -100f), Quaternion.identity);
                anim.manager = this;
                anim.IsPooled = true;
                anim.AutoDestroy = false;
                anim.SetOrder(1000 - NumExtensions.Random(100));
                hitsplodePoolActive.Add(anim);
            }
        }
        return anim;
    }
    #region POOLED EFFECTS
    /// <summary>
    /// Calls GetSplode with spawning on, so it never returns null. DoReset clears whatever the
    /// effect's last use left behind before the new sort order, flip, speed and scale are set.
    /// </summary>
    public EffectAnim SplodeFXBig(Vector2 pos, float scaleMin = 0.6f, float scaleMax = 0.8f)
    {

        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.SetOrder(1000 + NumExtensions.Random(200));
        anim.Flip(NumExtensions.Random(100f) < 50);
        float scale = Random.Range(scaleMin, scaleMax);
        anim.Play("explodeMedium", 0, 2 + NumExtensions.Random(0.5f));
        anim.SetScale(scale);
        return anim;
    }
    public EffectAnim SplodeRing(Vector2 pos)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.SetOrder(1000 + NumExtensions.Random(200));
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("splodeRing", 0, 1 + NumExtensions.Random(0.25f));
        anim.SetScale(0.25f + NumExtensions.Random(0.1f));
        return anim;
    }

    /// <summary>
    /// Passes false, so this returns null when all five hit effects are playing and nothing is
    /// shown.
    /// </summary>
    public EffectAnim HitSplodeFX(Vector2 pos, string animID = "hitsplode")
    {
        EffectAnim anim = GetHitSplode(false);
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.transform.position = pos;
            anim.Play(animID, 0, 1f);
        }
        return anim;
    }

    /// <summary>
    /// Places the effect on the given layer at order 40 with a small random start delay, so flames
    /// spawned together do not play in sync.
    /// </summary>
    public EffectAnim RocketFlameFX(Vector2 pos, float angle, string layer)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.SetAngle(angle);
        float scale = Random.Range(0.4f, 0.55f);
        float delay = 0.1f + NumExtensions.Random(0.15f);
        anim.Play("explodeMedium", delay, 2 + NumExtensions.Random(0.5f));
        anim.SetScale(scale);
        anim.SetLayer(layer);
        anim.SetOrder(40);
        return anim;
    }
    public EffectAnim SplodeFXSmall(Vector2 pos)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("animExplode", 0, 1.25f + NumExtensions.Random(0.75f));
        anim.SetScale(1f);
        return anim;
    }
    public EffectAnim BombFlashFX(Vector2 pos)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("bombflash", 0, 1f);
        anim.SetScale(1f);
        return anim;
    }
    public EffectAnim DoubleJumpFX(Vector2 pos, float rot = 0f)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.transform.localEulerAngles = new Vector3(0f, 0f, rot);
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("bombflash", 0, 2f);
        anim.SetScale(1f);
        return anim;
    }
    public EffectAnim SparkFX(Vector2 pos)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("spark", 0, 1 + NumExtensions.Random(0.25f));
        anim.SetScale(1f);
        anim.SetOrder(-100);
        return anim;
    }
    public EffectAnim GlowFX(Vector2 pos)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        anim.DoReset();
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("glow", 0, 1 + NumExtensions.Random(0.25f));
        anim.SetScale(2f);
        anim.SetOrder(1000);
        return anim;
    }
    public EffectAnim HitFX(Vector2 pos)
    {
        EffectAnim anim = GetSplode();
        anim.gameObject.SetActive(true);
        anim.transform.position = pos;
        // make sure no values are still set
        anim.DoReset();
        anim.Flip(NumExtensions.Random(100f) < 50);
        anim.Play("hit", 0, 1 + NumExtensions.Random(0.5f));
        anim.SetScale(1 + NumExtensions.Random(0.15f));
        // Picks a random right-angle rotation so repeated hits look different.
        anim.SetAngle(90 * NumExtensions.Random(4));
        return anim;
    }
    /// <summary>
    /// Uses GetSplode without spawning and returns null once the pool is empty, so heavy smoke is
    /// dropped rather than growing the pool.
    /// </summary>
    public EffectAnim SplodeSmokeFX(Vector2 pos, float scale = 1f)
    {
        EffectAnim anim = GetSplode(false);
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.transform.position = pos;
            // make sure no values are still set
            anim.DoReset();
            anim.Flip(NumExtensions.Random(100f) < 50);
            anim.Play("smoke" + smokeIndex, 0, 0.75f + NumExtensions.Random(0.25f));
            // Larger smoke draws on top. With the scale mapped into 0..1 by FindMidFactor, a scale
            // of 1 gives order 900 and a scale of 0 gives 700.
            int order = 900 - (int)(200f * (1 - (NumExtensions.FindMidFactor(scale, 0f, 1f))));
            anim.SetOrder(order);
            anim.SetScale(scale);
            smokeIndex++;
            if (smokeIndex >= 4)
            {
                smokeIndex = 1;
            }
        }
        return anim;
    }
    /// <summary>
    /// Like the other effects that pass false, this returns null when the explosion pool is empty,
    /// and the caller must allow for that.
    /// </summary>
    public EffectAnim FXSawSpark(Vector2 pos)
    {
        EffectAnim anim = GetSplode(false);
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.transform.position = pos;
            // make sure no values are still set
            anim.DoReset();
            anim.Flip(false);
            anim.Play("sawspark", 0, 1f + NumExtensions.Random(0.35f));
            anim.SetOrder(-100);
            anim.SetScale(1f + NumExtensions.Random(0.25f));
        }
        return anim;
    }
    public EffectAnim FXGlitchHit(Vector2 pos)
    {
        EffectAnim anim = GetSplode(false);
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.transform.position = pos;
            // make sure no values are still set
            anim.DoReset();
            anim.Flip(NumExtensions.Chance(100f));
            anim.Play("glitchHit", 0, 1 + NumExtensions.Random(0.25f));
            anim.SetScale(1f);
            anim.SetOrder(1000);
        }
        return anim;
    }
    public EffectAnim FXGhost(Vector2 pos)
    {
        EffectAnim anim = GetSplode(false);
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.transform.position = pos;
            // make sure no values are still set
            anim.DoReset();
            anim.Flip(NumExtensions.Chance(100f));
            if (NumExtensions.Random(100f) < 50)
            {
                anim.Play("fxGhostA", 0, 1 + NumExtensions.Random(0.15f));
            }
            else
            {
                anim.Play("fxGhostB", 0, 1 + NumExtensions.Random(0.15f));
            }
            anim.SetScale(1f + NumExtensions.Random(0.5f));
            anim.SetOrder(-1000);
        }
        return anim;
    }
    /// <summary>
    /// Moves at most one inactive explosion and one inactive hit effect back to their free lists
    /// each frame, for the same reason as UpdateDebris: the list can't change inside its own loop.
    /// </summary>
    void UpdateSplode()
    {
        foreach (EffectAnim anim in explodePoolActive)
        {
            if (!anim.gameObject.activeSelf)
            {
                explodePoolActive.Remove(anim);
                explodePool.Add(anim);
                break;
            }
        }

        foreach (EffectAnim anim in hitsplodePoolActive)
        {
            if (!anim.gameObject.activeSelf)
            {
                hitsplodePoolActive.Remove(anim);
                hitsplodePool.Add(anim);
                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// Called once per unpaused frame, so recycling stops while the game is paused.
    /// </summary>
    void UpdatePools()
    {
        UpdateDebris();
        UpdateSplode();
    }
    /// <summary>
    /// Drops the volume to the target at once. After the delay, Update raises it by step per frame
    /// back to 1. Example: DipMusic(0.3, 0.02, 0.5) holds 0.3 for half a second, then takes 35
    /// frames to return to full volume.
    /// </summary>
    public void DipMusic(float volumeTarget, float step, float delay)
    {
        musicVolumeDipTarget = volumeTarget;
        musicDipStep = step;
        musicDipDelay = delay;
        musicVolume = volumeTarget;
        level.master.music.SetVolume(volumeTarget);
    }
    /// <summary>
    /// Turns an x position into a stereo pan between -1 and 1: x 4 gives 0.4, and x -15 gives -1.
    /// </summary>
    public float FindPan(float x)
    {
        return NumExtensions.Clamp(x / 10, -1, 1);
    }

    /// <summary>
    /// Ends a stage. Time slows to 0.01 with step 0 and a delay of 10000, so it stays there. Combo
    /// is saved outside classic mode, the stage timer stops, and a clear screen matching the mode
    /// is shown. A single-stage TimeAttack run also records and uploads its time.
    /// </summary>
    public void ClearScreen(System.Action actionOnCleared = null, bool isBoss = false)
    {
        SetTimeFactor(0.01f, 0.01f, 0, 10000);
        P1.HideScorePopUps();
        if (!GameInfo.isClassic)
        {
            level.PlayerSavant.SaveCombo();
        }
        clearscreen.gameObject.SetActive(true);
        clearscreen.InitMenuTexts();
        SetTimerActive(false);
        // Single-stage TimeAttack freezes time completely, stops the player and compares
        // master.stageTime with the stored best and the world time.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack && !GameInfo.TimeAttackAll)
        {
            SetTimeFactor(0f, 0f, 0f, 10000f);
            P1.canmove = false;
            System.TimeSpan t = System.TimeSpan.FromSeconds(master.stageTime);
            string answer = t.ToString(@"mm\:ss\:ff");
            float previousRecord = GameInfo.stageTimes[AutosplitData.levelIndex];
            if (GameInfo.isClassic)
            {
                previousRecord = GameInfo.stageTimesClassic[AutosplitData.levelIndex];
            }
            // Personal best is decided before SaveStageTime overwrites the record. A stored value
            // of 0 or less means there is no record, so any finish counts. Example: a previous
            // 95.20 s and a run of 90.10 s gives a personal best.
            bool isPersonalBest = previousRecord > master.stageTime || previousRecord <= 0;
            GameInfo.SaveStageTime(AutosplitData.levelIndex, master.stageTime);
            float thisTime = GameInfo.stageTimes[AutosplitData.levelIndex];
            if (GameInfo.isClassic)
            {
                thisTime = GameInfo.stageTimesClassic[AutosplitData.levelIndex];
            }
            System.TimeSpan bestSpan = System.TimeSpan.FromSeconds(thisTime);
            string bestAnswer = bestSpan.ToString(@"mm\:ss\:ff");
            // A world record means beating steamScript.currentWorldTime, and it swaps in a
            // different clear screen and sound.
            bool record = master.stageTime < master.steamScript.currentWorldTime;
            if (record)
            {
                clearscreen.Show("clearStageWorldRecord", actionOnCleared);
                sfx.PlayStrong(sfx.sfxClearWorldRecord, 1f, 1f, 0f, 1000);
            }
            else
            {
                clearscreen.Show("clearStageTimeAttack", actionOnCleared);
                sfx.PlayStrong(level.ostClear, 1f, 1f, 0f, 1000);
            }
            stringBuilder.Clear();
            stringBuilder.Append("TIME ");
            stringBuilder.Append("<color=#FFCC00>");
            stringBuilder.Append(answer);
            stringBuilder.Append("</color>");
            var timeText = stringBuilder.ToString();
            stringBuilder.Clear();
            stringBuilder.Append("BEST TIME ");
            stringBuilder.Append("<color=#FFCC00>");
            stringBuilder.Append(bestAnswer);
            stringBuilder.Append("</color>");
            var bestText = stringBuilder.ToString();
            clearscreen.SetTimeText(timeText, bestText, record, isPersonalBest);
            master.steamScript.UploadTime(master.stageTime);
        }
        else
        {
            sfx.PlayStrong(level.ostClear, 1f, 1f, 0f, 1000);
            if (isBoss)
            {
                clearscreen.Show("clearBoss", actionOnCleared);
            }
            else
            {
                clearscreen.Show("clearStage", actionOnCleared);
            }
        }
        AutosplitData.canMove = false;
        SetFlash(Color.white, 0.1f, 0.01f, 0);
    }
    /// <summary>
    /// Same flow as the TimeAttack branch of ClearScreen, but for an all-stages run. It uses
    /// master.sessionTime and record slot 9.
    /// </summary>
    public void ClearScreenTimeAttack()
    {
        P1.HideScorePopUps();
        if (!GameInfo.isClassic)
        {
            level.PlayerSavant.SaveCombo();
        }
        clearscreen.gameObject.SetActive(true);
        SetTimerActive(false);
        SetTimeFactor(0f, 0f, 0f, 10000f);
        P1.canmove = false;
        System.TimeSpan t = System.TimeSpan.FromSeconds(master.sessionTime);
        string answer = t.ToString(@"mm\:ss\:ff");
        float previousRecord = GameInfo.stageTimes[9];
        if (GameInfo.isClassic)
        {
            previousRecord = GameInfo.stageTimesClassic[9];
        }
        bool isPersonalBest = previousRecord > master.sessionTime || previousRecord <= 0;
        GameInfo.SaveStageTime(9, master.sessionTime);
        float thisTime = GameInfo.stageTimes[9];
        if (GameInfo.isClassic)
        {
            thisTime = GameInfo.stageTimesClassic[9];
        }
        System.TimeSpan bestSpan = System.TimeSpan.FromSeconds(thisTime);
        string bestAnswer = bestSpan.ToString(@"mm\:ss\:ff");
        bool record = master.sessionTime < master.steamScript.currentWorldTime;
        if (record)
        {
            clearscreen.Show("clearStageWorldRecord");
            sfx.PlayStrong(sfx.sfxClearWorldRecord, 1f, 1f, 0f, 1000);
        }
        else
        {
            clearscreen.Show("clearStageTimeAttack");
            sfx.PlayStrong(level.ostClear, 1f, 1f, 0f, 1000);
        }
        clearscreen.InitMenuTexts();
        stringBuilder.Clear();
        stringBuilder.Append("TIME ");
        stringBuilder.Append("<color=#FFCC00>");
        stringBuilder.Append(answer);
        stringBuilder.Append("</color>");
        var timeText = stringBuilder.ToString();
        stringBuilder.Clear();
        stringBuilder.Append("BEST TIME ");
        stringBuilder.Append("<color=#FFCC00>");
        stringBuilder.Append(bestAnswer);
        stringBuilder.Append("</color>");
        var bestText = stringBuilder.ToString();
        clearscreen.SetTimeText(timeText, bestText, record, isPersonalBest);
        master.steamScript.UploadTime(master.sessionTime);
        AutosplitData.canMove = false;
        SetFlash(Color.white, 0.1f, 0.01f, 0);
    }
    /// <summary>
    /// Only Normal and Easy store checkpoints. TimeAttack returns at once, and every other mode
    /// leaves GameInfo.checkpointID unchanged. The "Checkpoint" prompt appears only when the
    /// checkpoint is new and showMarker is true.
    /// </summary>
    public void SetCheckpoint(CheckPointID checkpointID, bool showMarker = false)
    {
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            return;
        }
        switch (GameInfo.gameplaymode)
        {
            case GamePlayMode.Normal:
            case GamePlayMode.Easy:
                if (GameInfo.checkpointID != checkpointID)
                {
                    if (showMarker)
                    {
                        ShowPrompt("Checkpoint", 2f);
                    }
                }
                GameInfo.checkpointID = checkpointID;
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Looks up the title in the "stageNames" translation table and shows it with the font the
    /// translation provides, after the given delay.
    /// </summary>
    public void ShowStageTitle(string titleID, float delay = 0f)
    {
        if (DEBUGHideTitles)
        {
            return;
        }
        title = GameInfo.translation.GetText("stageNames", titleID);
        stageTitle.gameObject.SetActive(true);
        stageTitle.ShowTitle(title, delay);
        stageTitle.SetFont(GameInfo.translation.GetFontPirata());
    }
    /// <summary>
    /// The Contains check keeps each aim target in the list only once.
    /// </summary>
    public void AddAimable(Aimable aimable)
    {
        if (!aimables.Contains(aimable))
        {
            aimables.Add(aimable);
        }
    }
    public void RemoveAimable(Aimable aimable)
    {
        if (aimables.Contains(aimable))
        {
            aimables.Remove(aimable);
        }
    }
    /// <summary>
    /// Opens the CD menu and sets IsPause, which stops Update's gameplay work, but leaves
    /// Time.timeScale and the time factors unchanged.
    /// </summary>
    public void OpenCDMenu(int cdUnlocked)
    {
        IsPause = true;
        cdMenu.gameObject.SetActive(true);
        cdMenu.Init(this);
        cdMenu.UnlockCD(cdUnlocked);
    }
    /// <summary>
    /// Classic mode adds 10% per multiplier point plus hit, rounded down: 100 points with
    /// multiplier 5 and 3 hits gives 100 + 80 = 180. Otherwise points are multiplied by superbolt
    /// hits + 1, so 100 with 2 hits gives 300.
    /// </summary>
    public int CalculatePoints(int points)
    {
        int ans = 0;
        if (isClassic)
        {
            ans = points + (int)(points * (master.multiplyer + classicHits) * 0.1f);
        }
        else
        {
            ans = points * (level.P1.superboltHits + 1);
        }
        return ans;
    }

    /// <summary>
    /// Each call makes a new ripple; ripples are not pooled. bonusHitID is passed through
    /// unchanged.
    /// </summary>
    public RippleEffect CreateRipple(Vector2 p, bool obliterateEnemies, bool obliterateBullets, bool awardPoints, int bonusHitID = 1000000)
    {
        RippleEffect ripple = Instantiate(PreRipple, p, Quaternion.identity);
        ripple.manager = this;
        ripple.ObliterateEnemies = obliterateEnemies;
        ripple.ObliterateDangerbullets = obliterateBullets;
        ripple.AwardPoints = awardPoints;
        ripple.hitBonusID = bonusHitID;
        return ripple;
    }
    /// <summary>
    /// Trick shots chained within a second of each other score 100000 × the chain count and rise in
    /// pitch. The third in a chain gives 300,000 points at pitch 1.8.
    /// </summary>
    public void SetTrickShot(Vector2 p)
    {
        TrickShotFX trickshot = Instantiate(PreTrickshot, p, Quaternion.identity);
        trickshotDelay = 1f;
        numTrickshots++;
        int points = 100000 * numTrickshots;
        sfx.PlayStrong(sfx.sfxTrickshot, 0.85f, 1.5f + 0.1f * numTrickshots);
        trickshot.Init(this, points.ToString("N0", GameInfo.cultInfo));
        master.AddPoints(points);
    }
    public void ShowLevelUp(Vector2 p, int lvl, Material material, Color colorBot, Color colorTop)
    {
        LevelUpFX lvlup = Instantiate(PreLevelUp, p, Quaternion.identity);
        lvlup.Init(this, "LEVEL UP", material, colorBot, colorTop);
    }
    /// <summary>
    /// Looks up every object tagged "Enemy" on each call, skipping the instigator and anything
    /// outside the radius. Only the first matching component type is acted on. Big enemies are
    /// skipped when ignoreBigEnemies is true, and bombs are defeated with no points.
    /// </summary>
    public void SplodeEnemies(Vector2 centerPos, float radius, bool ignoreBigEnemies = true, GameObject instigator = null)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject en in enemies)
        {
            if (Vector2.Distance(centerPos, en.transform.position) < radius && en != instigator)
            {
                if (en.TryGetComponent(out EnemyBase em))
                {
                    if (!ignoreBigEnemies || !em.isBig)
                    {
                        em.HitBySplode(centerPos, true);
                    }
                }
                else if (en.TryGetComponent(out EnemyVarioBlock evb))
                {
                    evb.Defeat(true);
                }
                else if (en.TryGetComponent(out SamuraiOmniBody omni1))
                {
                    omni1.Vanish();
                }
                else if (en.TryGetComponent(out SamuraiOmniBodySurvival omni2))
                {
                    omni2.Vanish();
                }
                else if (en.TryGetComponent(out SamuraiBomb bomb))
                {
                    // don't award points
                    bomb.NoPoints = true;
                    bomb.Defeat(true);
                }
            }
        }
    }

	/// <summary>
	/// Same as SplodeEnemies, but only enemies inside a cone are hit.
	/// </summary>
	public void SplodeEnemiesAngle(Vector2 centerPos, float radius, float direction, float directionDelta, bool ignoreBigEnemies = true, GameObject instigator = null)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject en in enemies)
        {
            if (en != instigator && Vector2.Distance(centerPos, en.transform.position) < radius)
            {
                float angle = Geom.DegAngle(centerPos, en.transform.position);
                // DeltaAngle gives the shortest signed difference, which handles wrap-around. With
                // direction 0 and a delta of 45, enemies at 30° or 350° are hit and one at 90° is
                // not.
                if (Mathf.Abs(Mathf.DeltaAngle(direction, angle)) < directionDelta)
                {
                    if (en.TryGetComponent(out EnemyBase em))
                    {
                        if (!ignoreBigEnemies || !em.isBig)
                        {
                            em.HitBySplode(centerPos, true);
                        }
                    }
                    else if (en.TryGetComponent(out EnemyVarioBlock evb))
                    {
                        evb.Defeat(true);
                    }
                    else if (en.TryGetComponent(out SamuraiOmniBody omni1))
                    {
                        omni1.Vanish();
                    }
                    else if (en.TryGetComponent(out SamuraiOmniBodySurvival omni2))
                    {
                        omni2.Vanish();
                    }
                    else if (en.TryGetComponent(out SamuraiBomb bomb))
                    {
                        // don't award points
                        bomb.NoPoints = true;
                        bomb.Defeat(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must be set before SplodeEnemiesAndBubbles runs, because it loops over this list without a
    /// null check.
    /// </summary>
    public List<ClusterBubble> bubbleClusters;
    /// <summary>
    /// Like SplodeEnemies, but an EnemyBase is only hit when its HP is at or below hpCheck. The
    /// other enemy types are cleared whatever their health.
    /// </summary>
    public void SplodeEnemiesHPCheck(Vector2 centerPos, float radius, bool ignoreBigEnemies = true, GameObject instigator = null, int hpCheck = 3)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject en in enemies)
        {
            if (Vector2.Distance(centerPos, en.transform.position) < radius && en != instigator)
            {
                if (en.TryGetComponent(out EnemyBase em))
                {
                    if ((!ignoreBigEnemies || !em.isBig) && em.HP <= hpCheck)
                    {
                        em.HitBySplode(centerPos, true);
                    }
                }
                else if (en.TryGetComponent(out EnemyVarioBlock evb))
                {
                    evb.Defeat(true);
                }
                else if (en.TryGetComponent(out SamuraiOmniBody omni1))
                {
                    omni1.Vanish();
                }
                else if (en.TryGetComponent(out SamuraiOmniBodySurvival omni2))
                {
                    omni2.Vanish();
                }
                else if (en.TryGetComponent(out SamuraiBomb bomb))
                {
                    // don't award points
                    bomb.NoPoints = true;
                    bomb.Defeat(true);
                }
            }
        }
    }
    /// <summary>
    /// Adds a Hurtable requirement on top of the HP check, then hits every bubble cluster within
    /// the radius.
    /// </summary>
    public void SplodeEnemiesAndBubbles(Vector2 centerPos, float radius, bool ignoreBigEnemies = true, GameObject instigator = null, int hpCheck = 3)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject en in enemies)
        {
            if (Vector2.Distance(centerPos, en.transform.position) < radius && en != instigator)
            {
                if (en.TryGetComponent(out EnemyBase em))
                {
                    if ((!ignoreBigEnemies || !em.isBig) && em.HP <= hpCheck && em.Hurtable)
                    {
                        em.HitBySplode(centerPos, true);
                    }
                }
                else if (en.TryGetComponent(out EnemyVarioBlock evb))
                {
                    evb.Defeat(true);
                }
                else if (en.TryGetComponent(out SamuraiOmniBody omni1))
                {
                    omni1.Vanish();
                }
                else if (en.TryGetComponent(out SamuraiOmniBodySurvival omni2))
                {
                    omni2.Vanish();
                }
                else if (en.TryGetComponent(out SamuraiBomb bomb))
                {
                    // don't award points
                    bomb.NoPoints = true;
                    bomb.Defeat(true);
                }
            }
        }
        foreach (ClusterBubble bubbleCluster in bubbleClusters)
        {
            if (Vector2.Distance(centerPos, bubbleCluster.transform.position) < radius)
            {
                // Each bubble cluster hit gets a random integer as its second argument.
                bubbleCluster.HitByExplosion(null, NumExtensions.Random(System.Int32.MaxValue));
            }
        }
    }
    /// <summary>
    /// Classic mode saves experience and other modes save the combo, mirroring what ClearScreen
    /// does with the combo.
    /// </summary>
    public void OnLevelComplete()
    {
        if (GameInfo.isClassic)
        {
            level.P1.SaveEXP();
        }
        else
        {
            level.P1.SaveCombo();
        }
    }
    public void SetTimerActive(bool start)
    {
        startTimer = start;
    }
    public void SetDeadWhiteOrder(int o)
    {
        deadwhite.sortingOrder = o;
    }

    /// <summary>
    /// Resets lives to 3, power and score, returns music to a default state, saves, and loads the
    /// first level.
    /// </summary>
    public void RestartGame()
    {
        sfx.PlayHUDA(sfx.sfxQuit, 1f, 1f, 0f);
        GameInfo.CurrentLives = 3;
        GameInfo.CurrentPower = 1f;
        GameInfo.gamemaster.ResetScore();
        Time.timeScale = DEBUGTimeScale;
        GameInfo.gamemaster.music.StopMusic(false);
        GameInfo.gamemaster.music.StopAmbience();
        GameInfo.gamemaster.music.Unmute();
        GameInfo.gamemaster.music.SetPitchA(1f);
        GameInfo.gamemaster.music.SetPitchB(1f);
        GameInfo.SaveProgress();
        SceneManager.LoadScene("Level01");
    }
    /// <summary>
    /// Lives and power are refilled only in Easy and Normal. Other modes keep their current values
    /// across a retry.
    /// </summary>
    public void RetryStage()
    {
        sfx.PlayHUDA(sfx.sfxQuit, 1f, 1f, 0f);
        if (GameInfo.gameplaymode == GamePlayMode.Easy)
        {
            GameInfo.CurrentLives = 5;
            GameInfo.CurrentPower = 1f;
        }
        if (GameInfo.gameplaymode == GamePlayMode.Normal)
        {
            GameInfo.CurrentLives = 3;
            GameInfo.CurrentPower = 1f;
        }
        GameInfo.gamemaster.ResetScore();
        Time.timeScale = DEBUGTimeScale;
        // In Survival the music keeps playing through the reload. Every mode still has its
        // ambience stopped and its pitch reset.
        if (GameInfo.gameplaymode != GamePlayMode.Survival)
        {
            GameInfo.gamemaster.music.StopMusic(false);
        }
        GameInfo.gamemaster.music.StopAmbience();
        GameInfo.gamemaster.music.Unmute();
        GameInfo.gamemaster.music.SetPitchA(1f);
        GameInfo.gamemaster.music.SetPitchB(1f);
        GameInfo.SaveProgress();
        SceneManager.LoadScene(GameInfo.CurrentStageName);
    }

    /// <summary>
    /// Resets the score and saves before going back to the menu. ReturnToStageSelect also sets the
    /// flag that sends the menu to stage select.
    /// </summary>
    public void QuitGame()
    {
        sfx.PlayHUDA(sfx.sfxQuit, 1f, 1f, 0f);
        pauseMenu.gameObject.SetActive(false);
        GameInfo.gamemaster.ResetScore();
        GameInfo.SaveProgress();
        QuitToMenu();
    }
    public void ReturnToStageSelect()
    {
        sfx.PlayHUDA(sfx.sfxQuit, 1f, 1f, 0f);
        pauseMenu.gameObject.SetActive(false);
        GameInfo.gamemaster.ResetScore();
        GameInfo.ReturnToStageSelect = true;
        GameInfo.SaveProgress();
        QuitToMenu();
    }
    /// <summary>
    /// Shows a standalone multiplier popup with cluster ID -1. It is marked clear at once and is
    /// not stored in the cluster list.
    /// </summary>
    public void AddMultiplyerBonus(Vector2 pos, int multiplyers)
    {
        HitsFX hit = Instantiate(PreHitClassic, pos, Quaternion.identity);
        hit.Init(this, -1, multiplyers, pos, true, true);
        hit.SetClear();
    }
    /// <summary>
    /// Hits for failed clusters are ignored until WipeClassicHits. A cluster's first hit creates
    /// its popup, and later hits add to it. The cluster must already have an entry from AddMaxHit
    /// or SetMaxHit, because the dictionary lookup throws otherwise.
    /// </summary>
    public void AddClassicHit(Vector2 pos, int clusterID, int hits = 1, bool forcePosition = false)
    {
        if (hitlistFail.Contains(clusterID))
        {
            return;
        }
        if (classicHitList.ContainsKey(clusterID))
        {
            HitsFX hit = classicHitList[clusterID];
            hit.AddHit(hits, pos, forcePosition);
            classicHits += hits;
            // A cluster is cleared once its hit count reaches the maximum recorded for it.
            if (hit.hits >= maxHitsClassic[clusterID].maxHits)
            {
                hit.SetClear();
            }
        }
        else
        {
            HitsFX hit = Instantiate(PreHitClassic, pos, Quaternion.identity);
            hit.Init(this, clusterID, hits, pos, forcePosition);
            classicHits += hits;
            classicHitList.Add(clusterID, hit);
            if (hit.hits >= maxHitsClassic[clusterID].maxHits)
            {
                hit.SetClear();
            }
        }
    }
    /// <summary>
    /// Only clusters that already have a popup and have not failed are refreshed.
    /// </summary>
    public void ReplenishClassicHit(Vector2 pos, int clusterID, bool forcePosition = false)
    {
        if (hitlistFail.Contains(clusterID))
        {
            return;
        }
        if (classicHitList.ContainsKey(clusterID))
        {
            classicHitList[clusterID].Replenish(pos, forcePosition);
        }
    }
    /// <summary>
    /// Marks the cluster as failed and takes its hits off the running total. The cluster must have
    /// a popup, because the dictionary indexer throws otherwise.
    /// </summary>
    public void DepleteClassicHits(int clusterID)
    {
        hitlistFail.Add(clusterID);
        HitsFX hit = classicHitList[clusterID];
        classicHits -= hit.hits;
        classicHitList.Remove(hit.clusterID);
    }
    /// <summary>
    /// Each call raises a cluster's maximum by one, except when SetMaxHit has fixed the value. A
    /// new cluster starts at 1.
    /// </summary>
    public void AddMaxHit(int clusterID)
    {
        if (maxHitsClassic.ContainsKey(clusterID))
        {
            if (!maxHitsClassic[clusterID].isSet)
            {
                maxHitsClassic[clusterID].AddHit();
            }
        }
        else
        {
            HitInfo h = new HitInfo();
            h.AddHit();
            maxHitsClassic.Add(clusterID, h);
        }
    }
    /// <summary>
    /// Fixes a cluster's maximum for good. A second call for the same ID only logs an error and
    /// keeps the first value.
    /// </summary>
    public void SetMaxHit(int clusterID, int maxHits)
    {
        if (!maxHitsClassic.ContainsKey(clusterID))
        {
            HitInfo h = new HitInfo();
            h.SetMaxHits(maxHits);
            maxHitsClassic.Add(clusterID, h);
        }
        else
        {
            Debug.LogError("Cluster ID already added - something is wrong!");
        }
    }
    /// <summary>
    /// Destroys every popup and replaces all three collections, which also clears the failed list,
    /// so clusters can score again.
    /// </summary>
    public void WipeClassicHits()
    {
        foreach (HitsFX hit in classicHitList.Values)
        {
            hit.Destroy();
        }
        classicHitList = new Dictionary<int, HitsFX>();
        maxHitsClassic = new Dictionary<int, HitInfo>();
        hitlistFail = new List<int>();
    }
    /// <summary>
    /// Like DepleteClassicHits, but it also plays the popup's fail effect, and unknown cluster IDs
    /// are ignored.
    /// </summary>
    public void FailHitComboClassic(int clusterID)
    {
        if (classicHitList.ContainsKey(clusterID))
        {
            hitlistFail.Add(clusterID);
            HitsFX hit = classicHitList[clusterID];
            classicHits -= hit.hits;
            hit.Fail();
            classicHitList.Remove(hit.clusterID);
        }
    }
    /// <summary>
    /// Clear runs after the loop because a dictionary can't have entries removed while its Values
    /// are being looped over.
    /// </summary>
    public void FailHitComboClassicAll()
    {
        foreach (HitsFX hit in classicHitList.Values)
        {
            hitlistFail.Add(hit.clusterID);
            classicHits -= hit.hits;
            hit.Fail();
        }
        classicHitList.Clear();
    }
    /// <summary>
    /// The three collections are created in Awake and replaced by WipeClassicHits. classicHits must
    /// always equal the sum of the hits of the popups still in classicHitList.
    /// </summary>
    Dictionary<int, HitInfo> maxHitsClassic;
    Dictionary<int, HitsFX> classicHitList;
    List<int> hitlistFail;
    [SerializeField]
    HitsFX PreHitClassic;
    /// <summary>
    /// Holds a cluster's hit maximum. It counts up through AddHit until SetMaxHits fixes the value,
    /// and from then on isSet stops further counting.
    /// </summary>
    private class HitInfo
    {
        public int maxHits;
        public bool isSet;
        public void AddHit()
        {
            maxHits++;
        }
        public void SetMaxHits(int hits)
        {
            isSet = true;
            maxHits = hits;
        }
    }
    public void DebugPause()
    {
    }
}
