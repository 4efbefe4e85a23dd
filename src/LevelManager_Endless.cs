/*
 * Runs the Assembly, Catacombs and Space stages and their boss fights as one elevator level driven
 * by a timeline of EnemyWave objects measured against waveTime. Start maps the saved checkpoint to
 * a stage, sets backgrounds and music, and calls a Prep method that fills the waves list through
 * Wave* builders; each builder wraps a Create* spawner in a lambda, so nothing spawns until
 * CheckEnemySpawn, called from Update, reaches that time. PurgeSkip removes waves earlier than a
 * resumed waveTime, and a completed wave can arm a fast-forward that fires once tagged enemies are
 * gone. Stage changes go through transition flags, the transition arc and SignalTransition, which
 * swap background objects and save section checkpoints. Goats come from a pool shared by all goat
 * spawners; the other enemies are instantiated from the prefab fields.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Relies on its base classes for waves, waveTime, the fast-forward fields, the elevator state,
/// dodgespots and the manager used throughout.
/// </summary>
public class LevelManager_Endless : LevelManager_Elevator {

    float timePassed = 0;
    [Header("Clusters")]
    public EnemyClusterMove PreClusterMove;
    public EnemyClusterSerpent PreClusterSerpent;
    public ClusterGoatBox PreClusterGoatBox;
    public EnemyClusterEncrouch PreClusterEncrouch;
    public EnemyClusterSquare PreClusterSquare;
    public EnemyClusterCircle PreClusterCircle;
    public EnemyClusterInvader PreClusterInvader;
    public EnemyClusterInvaderV2 PreClusterInvaderV2;
    public EnemyClusterInvaderBox PreClusterInvaderBox;
    public EnemyClusterNinja PreClusterNinja;
    public EnemyClusterBat PreClusterBat;

    [Header("Enemies")]
    public EnemyFodderFree PreFodderYellow;
    public EnemyFodderFree PreFodderBlue;
    public EnemyFodderFree PreFodderGreen;
    public EnemyFodderFree PreFodderRed;
    public EnemyNinja PreNinja;
    public EnemyGrinder PreGrinder;
    public EnemyFlailer PreFlailer;
    public EnemyFlailer PreFlailerLV2;
    public CrystalBat PreBat;
    public CrystalBatSingle PreDarkBat;
    public EnemyTotem PreTotem;
    public ChainARang PreChainaRang;
    public Asteroid PreAsteroidLarge;
    public Asteroid PreAsteroidMedium;
    public Asteroid[] PreAsteroidsSmall;
    public EnemyInvader PreInvaderLV0;
    public EnemyInvader PreInvaderLV1;
    public EnemyInvader PreInvaderLV2;
    public EnemyScarecrow PreScarecrow;

    [Header("Custom Animators")]
    [SerializeField] private RuntimeAnimatorController animFodderGhost;
    [SerializeField] private RuntimeAnimatorController animGoatGhost;

    /// <summary>
    /// Goat pool shared by every goat spawner here. It is created in Awake and advanced once per
    /// unpaused frame in Update; callers take a goat with Get and then set its position, HP and
    /// cluster themselves.
    /// </summary>
    MonoPoolEnemy<EnemyGoat> poolGoat;

    public SpaceManager space;

    [Header("Bosses")]
    public BossVarioEndless PreVario;
    public BossSamuraiEndless PreSamurai;
    public LaserSharkManager PreSharkManager;
    public BossAntiAlchemist PreAntiAlchemist;

    /// <summary>
    /// Glow attached to the Prince of Flails and the Scarecrow King when they spawn.
    /// </summary>
    [SerializeField] private MinibossGlow bossGlow;

    [Header("CUTSCENES")]
    public LaserSharksIntro lasersharkIntro;

    [Header("Background Stuff (Castle)")]
    public SpriteRenderer renderSky;
    public SpriteRenderer renderGorgoyles;

    /// <summary>
    /// Background roots. Start, SignalTransition, ShowSpace and the checkpoint resumes in the Prep
    /// methods switch these on and off, so the visible stage is whichever of them is active.
    /// </summary>
    public GameObject BGSpace;
    public GameObject BGLevel3;
    public GameObject BGDarkness;
    public GameObject BGClockwork;
    public GameObject BGCatacombsUpper;

    bool FadeCastle = false;
    float castleFadeFactor = 1;

    /// <summary>
    /// Pending transitions: the Transition methods set them and SignalTransition applies and clears
    /// them.
    /// </summary>
    bool transitionToDarkness;
    bool transitionToClockwork;
    bool transitionToUpperCatacombs;

    /// <summary>
    /// Seconds left before Update starts the delayed catacombs arc; 0 means nothing is pending.
    /// </summary>
    float transitionArcDelay = 0;

    [SerializeField] EnterArc enterArc;

    /// <summary>
    /// Passed to every boss through InitBoss and hidden at once at the end of Start.
    /// </summary>
    [SerializeField] BossHUD bosshud;
    /// <summary>
    /// Runs before Start, so the asteroid list and the goat pool exist before any Prep method
    /// schedules waves and before Update walks the list. asteroidDirection starts at a random angle
    /// that CreateAsteroidRandom and CreateAsteroidOffcenter then advance, so asteroids enter from
    /// a different side on each run.
    /// </summary>
    private void Awake()
    {
        asteroids = new List<Asteroid>();
        asteroidDirection = NumExtensions.Random(360f);
        PrepBullets();

        poolGoat = new MonoPoolEnemy<EnemyGoat>(manager, PreGoat);
    }

    bool sharkIntro = false;
    float sharkCamDelay = 1;
    float sharkCamFactor = 1;
    float sharkFightDelay = 25;

    /// <summary>
    /// Camera height stored when a boss intro begins; the focus point is then aimed at (0,
    /// camOrigY) so the camera holds the height it already has.
    /// </summary>
    float camOrigY;


    [Header("SOUNDTRACK")]
    [SerializeField] AudioClip ostAssemblyIntro;
    [SerializeField] AudioClip ostAssemblyLoop;
    [SerializeField] AudioClip ostCatacombs;
    [SerializeField] AudioClip ostCatacombsIntro;
    [SerializeField] AudioClip ostSpaceIntro;
    [SerializeField] AudioClip ostSpaceLoop;
    public AudioClip ostValchemistIntro;
    public AudioClip ostValchemist;
    public AudioClip ostValchemistOutro;


    [Header("SFX")]
    [SerializeField] AudioClip sfxSpawnDarkBats;

    /// <summary>
    /// Picks the stage to build from the saved checkpoint and sets it up. The waves list is created
    /// first because every Prep method and wave builder appends to it, and GetMaster runs before
    /// any use of master.music. Each stage branch sets backgrounds, elevator state and either a
    /// full schedule or only a boss wave.
    /// </summary>
    public override void Start()
    {
        GameInfo.CurrentStageName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        GetMaster();
        waves = new List<EnemyWave>();

        GetMaster();

        // Default stage. With no checkpoint, or with one the switch has no case for, the Assembly
        // stage is built from its beginning.
        GameInfo.gotostage = GotoStage.Assembly;

        if (GameInfo.checkpointID != CheckPointID.None)
        {
            // Several checkpoints lead to the same stage. Section and part checkpoints still build
            // the whole stage, and the Prep methods then read GameInfo.checkpointID again to move
            // waveTime forward to the right point.
            switch (GameInfo.checkpointID)
            {
                case CheckPointID.Assembly:
                    GameInfo.gotostage = GotoStage.Assembly;
                    break;
                case CheckPointID.AssemblySectionB:
                    GameInfo.gotostage = GotoStage.Assembly;
                    break;
                case CheckPointID.AssemblyA:
                    GameInfo.gotostage = GotoStage.Assembly;
                    break;
                case CheckPointID.AssemblyB:
                    GameInfo.gotostage = GotoStage.Assembly;
                    break;
                case CheckPointID.BossLasersharks:
                    GameInfo.gotostage = GotoStage.LaserSharkBoss;
                    break;
                case CheckPointID.Catacombs:
                    GameInfo.gotostage = GotoStage.Catacombs;
                    break;
                case CheckPointID.CatacombsSectionB:
                    GameInfo.gotostage = GotoStage.Catacombs;
                    break;
                case CheckPointID.CatacombsPart1:
                    GameInfo.gotostage = GotoStage.Catacombs;
                    break;
                case CheckPointID.CatacombsPart2:
                    GameInfo.gotostage = GotoStage.Catacombs;
                    break;
                case CheckPointID.BossValchemist:
                    GameInfo.gotostage = GotoStage.ValchemistBoss;
                    break;
                case CheckPointID.Space:
                    GameInfo.gotostage = GotoStage.Space;
                    break;
                case CheckPointID.BossSamurai:
                    GameInfo.gotostage = GotoStage.SamuraiBoss;
                    break;
            }
        }

        if (GameInfo.gotostage == GotoStage.Assembly)
        {
            // The loop is queued on channel A with a delay equal to the intro clip's length while
            // the intro plays once on B, so the loop follows the intro. The elevator is aimed at
            // angle 0, and the 100000 delay keeps the random swing in Update from picking a new
            // target for a very long time.
            master.music.PlayMusicA(ostAssemblyLoop, ostAssemblyIntro.length, true);
            master.music.PlayMusicB(ostAssemblyIntro, 0, false);
            elevatorDirectionTarget = 0;
            elevatorDirectionDelay = 100000;
        }


        if(GameInfo.gotostage == GotoStage.Assembly) {
            PrepAssemblyStage();
        }
        // A laser shark resume skips every Assembly wave: only the boss wave is scheduled, at 0.01
        // so it fires on the first spawn check, and the clockwork background is shown directly
        // instead of through the transition.
        if (GameInfo.gotostage == GotoStage.LaserSharkBoss)
        {
            BGLevel3.SetActive(false);
            BGClockwork.SetActive(true);
            CreateWaveLaserSharks(0.01f, 1000000);
        }
        if (GameInfo.gotostage == GotoStage.Catacombs) {
            // CatacombsSectionB resumes in the upper catacombs, so the schedule is built here.
            // Every other catacombs checkpoint replays the entry transition, and Update calls
            // PrepCatacombsStage when the arc starts one second later.
            if (GameInfo.checkpointID == CheckPointID.CatacombsSectionB) {
                PrepCatacombsStage();
            } else {
                BGLevel3.SetActive(false);
                BGClockwork.SetActive(true);
                TransitionToCatacombs(1);
            }
        }
        if(GameInfo.gotostage == GotoStage.CatacombsEmpty) {
            BGLevel3.gameObject.SetActive(false);
            BGDarkness.gameObject.SetActive(true);
        }
        // The Valchemist checkpoint builds no Catacombs waves; only the boss wave is scheduled,
        // with the upper catacombs background already showing.
        if (GameInfo.gotostage == GotoStage.ValchemistBoss)
        {
            BGLevel3.SetActive(false);
            BGDarkness.SetActive(false);
            BGCatacombsUpper.SetActive(true);
            WaveAntiAlchemist(0.01f, 30000);
            
        }
        if (GameInfo.gotostage == GotoStage.Space)
        {
            // Both elevators turn to stone before PrepSpaceStage, the same step ShowSpace takes.
            BGLevel3.gameObject.SetActive(false);
            BGSpace.gameObject.SetActive(true);
            elevatorL.TurnToStone();
            elevatorR.TurnToStone();
            PrepSpaceStage();

        }
        // The samurai checkpoint sets up the space look without PrepSpaceStage. The boss wave
        // fires at 0.01, the elevator slows to 0.02 of its speed, and the elevator stays aimed at
        // 0.
        if (GameInfo.gotostage == GotoStage.SamuraiBoss)
        {
            WaveSamurai(0.01f, 300);
            ElevatorSpeedFactor = 0.02f;
            elevatorDirectionTarget = 0;
            elevatorDirectionDelay = 100000;
            elevatorL.TurnToStone();
            elevatorR.TurnToStone();
            BGLevel3.gameObject.SetActive(false);
            BGDarkness.gameObject.SetActive(false);
            BGCatacombsUpper.gameObject.SetActive(false);
            BGSpace.gameObject.SetActive(true);
        }

        // The HUD starts hidden; each boss receives it through InitBoss when it spawns.
        bosshud.HideInstant();

        // Acts only when waveTime is above 0; for a fresh Assembly run it removes nothing.
        PurgeSkip();
    }

    /// <summary>
    /// Per-frame driver. The early return while paused freezes every timer below, including the
    /// wave clock in CheckEnemySpawn and the elevator swing.
    /// </summary>
    public override void Update()
    {
        if (manager.IsPause) return;

        poolGoat.Update();

        // Delayed transition started by TransitionToCatacombs. This countdown uses Time.deltaTime
        // rather than manager.deltatime. When it crosses zero the arc is shown and started, and
        // for the darkness transition the Catacombs schedule is built in the same frame; the flag
        // stays set until SignalTransition applies the background and clears it.
        if (transitionArcDelay > 0)
        {
            transitionArcDelay -= Time.deltaTime;
            if (transitionArcDelay <= 0)
            {
                transitionArc.gameObject.SetActive(true);
                transitionArc.StartTransition();
                if (transitionToDarkness) PrepCatacombsStage();
            }
        }
        // While inside the asteroid field, Step is applied to the field speed with 0.01 and 5
        // every unpaused frame. CreateInvaderSurround clears the flag and sets the speed to 0,
        // which stops this.
        if (space.EnteredAsteroidField)
        {
            space.asteroidfieldspeed.Step(0.01f, 5);
        }

        // Space speed starts at 0 and is held for 3 seconds, set in PrepSpaceStage. After that it
        // grows by 0.0025 per frame, not per second, until it is no longer below 2. Starting from
        // 0 this takes 800 frames.
        if (isSpace)
        {
            if (spacespeedDelay > 0)
            {
                spacespeedDelay -= manager.deltatime;
            }
            else if (space.spacespeed < 2)
            {
                space.spacespeed += 0.0025f;
            }
        }

        if (asteroids != null)
        {
            // Removes destroyed asteroids, which Unity reports as null, from the list. The loop
            // breaks right after Remove because changing a list during foreach invalidates the
            // enumerator. So only one entry is removed per frame, and several destroyed in the
            // same frame are cleared over the following frames.
            foreach (Asteroid a in asteroids)
            {
                if (a == null)
                {
                    asteroids.Remove(a);
                    break;
                }
            }
        }

        UpdateLommelykt();

        // DEBUGNoSpawn stops the whole wave clock, not only spawning, because waveTime advances
        // only inside CheckEnemySpawn.
        if (!manager.DEBUGNoSpawn)
        {
            CheckEnemySpawn();
        }

        // The chain and background offsets scroll only while time runs. The chain offset moves
        // down and wraps by 3.36, and the background moves up and wraps by 7.2, so each stays
        // within one tile period. Example: a chain offset of -3.30 with time factor 1 and
        // ElevatorSpeedFactor 1 goes to -3.55, then to -0.19 after the wrap. With the 0.02 factor
        // used in space it moves only 0.005 per frame.
        if (manager.GetTimeFactor() > 0)
        {
            ChainOffsetY -= 0.25f * manager.GetTimeFactor() * ElevatorSpeedFactor;
            if (ChainOffsetY <= -3.36f)
            {
                ChainOffsetY += 3.36f;
            }

            BackgroundOffsetY += 0.3f * manager.GetTimeFactor() * ElevatorSpeedFactor;
            if (BackgroundOffsetY >= 7.2f)
            {
                BackgroundOffsetY -= 7.2f;
            }
        }
        // Elevator swing. While the tween factor is below 1, the angle eases from
        // elevatorDirectionOrig to the target with EaseInOut. Once the factor reaches 1, a free
        // elevator counts down its delay; at zero it picks a target from Slingr(40f) and a new
        // delay of 10 plus Random(5f). MoveTowardsAngle then turns the shorter way round, by at
        // most elevatorRotateSpeed * tStep degrees per frame.
        if (elevatorDirectionFactor < 1)
        {
            elevatorDirectionFactor.Step(elevatorStep * manager.tStep, 1);
            elevatorDirection = elevatorDirectionOrig + (elevatorDirectionTarget - elevatorDirectionOrig) * Tween.EaseInOut(elevatorDirectionFactor);
        }
        else
        {
            if (elevatorIsFree)
            {
                // Debug filming freezes the countdown, so the elevator keeps its current target.
                if (!manager.DEBUGIsFilming)
                {
                    elevatorDirectionDelay -= manager.deltatime;
                }
                if (elevatorDirectionDelay <= 0)
                {
                    elevatorDirectionDelay = 10 + NumExtensions.Random(5f);
                    elevatorDirectionTarget = NumExtensions.Slingr(40f);
                }
            }

            elevatorDirection = Mathf.MoveTowardsAngle(elevatorDirection, elevatorDirectionTarget, elevatorRotateSpeed * manager.tStep);
        }

        UpdateBulletPool();
    }

    ///////////// PREP LEVEL STAGES /////////////
    void PrepAssemblyStage()
    {
        // Entry point for Assembly. The title shows when arriving from stage select, and that flag
        // is consumed here so later checks in this run read false. It also shows when the
        // checkpoint is not one of Assembly's own, which is a fresh entry that also clears
        // IsBossFight. The Assembly checkpoint is saved unless the run resumes at SectionB, so a
        // SectionB save is kept. Classic or REMIX then builds the waves.
        GameInfo.AddStageFlag("level3");
        AutosplitData.SetStageInfo(3, "Assembly");

        bool showTitle = false;
        if (GameInfo.comingFromStageSelect)
        {
            showTitle = true;
            GameInfo.comingFromStageSelect = false;
        }

        if (GameInfo.checkpointID != CheckPointID.Assembly && GameInfo.checkpointID != CheckPointID.AssemblySectionB)
        {
            showTitle = true;
            manager.IsBossFight = false;
        }

        if (showTitle)
        {
            manager.ShowStageTitle("stage03", 0.5f);
        }

        if (GameInfo.checkpointID != CheckPointID.AssemblySectionB)
        {
            manager.SetCheckpoint(CheckPointID.Assembly, false);
        }
        enterArc.gameObject.SetActive(true);

        if (GameInfo.isClassic)
        {
            PrepAssemblyClassic();
        }
        else
        {
            PrepAssemblyREMIX();
        }
    }
    void PrepAssemblyREMIX()
    {
        // introPadding delays only the opening grinder sequence. For example, WaveGrinder(1 + 3, 4
        // + 3, ...) starts at 4 with a fast-forward value of 7. Later waves use absolute times.
        float introPadding = 3f;
        // Chester cdIndex for this stage: 2 normally and 7 in Hardcore. Every Chester wave below
        // passes it, with pieceIndex counting 0 to 3 across the stage.
        int chesterCDIndex = 2;
        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
        {
            chesterCDIndex = 7;
        }
        WaveStartTimer(1 + introPadding);
        WaveGrinder(1 + introPadding, 4 + introPadding, new Vector2(5, 2.25f), 4);
        WaveGrinder(4 + introPadding, 7 + introPadding, new Vector2(-5, 2.5f), 4);
        WaveGrinder(7 + introPadding, 10 + introPadding, new Vector2(5, -2), 3.5f);
        WaveGrinder(10 + introPadding, 30 + introPadding, new Vector2(-5, -2), 3.5f);
        // A fast-forward of -1 marks a wave that only opens part of a group; the wave that closes
        // the group carries the real value. AddWave hands the value to FinalizeWave, and
        // CheckEnemySpawn arms a jump only for a wave whose fastforwardTime is above zero.
        WaveGrinder(30 + introPadding, -1, new Vector2(5, -2), 3.5f);
        WaveGrinder(30 + introPadding, 60 + introPadding, new Vector2(-5, 2.5f), 4);
        WaveGrinderQuad(60 + introPadding, 63 + introPadding);
        WaveGoatSerpent(63 + introPadding, 100, 4, 5);
        WaveGoatSerpentPos(100, -1, new Vector2(12, 0), 5);
        WaveGoatSerpentPos(100, -1, new Vector2(-12, 0), 5);
        WaveGrinder(101, -1, new Vector2(-5, 2), 3.5f);
        WaveGrinder(101.25f, -1, new Vector2(-5, 2.75f), 4.25f);
        WaveGrinder(101.5f, 110, new Vector2(-5, 3.5f), 5);
        WaveGoatSerpentPos(110, -1, new Vector2(12, 0), 5);
        WaveGoatSerpentPos(110, -1, new Vector2(-12, 0), 5);
        WaveGrinder(111, -1, new Vector2(5, -2.5f), 5);
        WaveGrinder(111.25f, -1, new Vector2(5, -1.75f), 4.25f);
        WaveGrinder(111.5f, 149.5f, new Vector2(5, -1), 3.5f);
        // Section start times jump in large steps (150, 500, 1000, 2000 ...). Each group's closing
        // wave names a fast-forward just below the next section, such as 499.5 before 500, and
        // FastForward receives that value once the group is cleared.
        WaveChesterLoopDuLoop(150, 499.5f, new Vector2(0, -100), chesterCDIndex, 0, false, 5);
        WaveGoatBox(500, 515, new Vector2(2.75f, -1), 4, 4, new Vector2(1, 0.85f), 3, 0, GoatAttackType.Column, 180, 0.5f, 1.5f);
        WaveGoatBox(515, 1000, new Vector2(-2.75f, -1), 4, 4, new Vector2(1, 0.85f), 3, 180, GoatAttackType.Column, 0, 0.5f, 1.5f);
        WaveTotem(1000, 1999, 1);
        WaveTotem(2000, 2003, 0);
        WaveGoatBox(2003, -1, new Vector2(2.75f, -0.25f), 3, 3, new Vector2(1, 1), 3, 0, GoatAttackType.Randomize, 180, 2, 1.5f);
        WaveGoatBox(2003, 2999, new Vector2(-2.75f, -0.25f), 3, 3, new Vector2(1, 1), 3, 180, GoatAttackType.Randomize, 0, 2.75f, 1.5f);
        WaveTotemGrinder(3000, 4000, 1);
        WaveGoatSpiral(4000, -1, 60);

        // Time Attack ends this Chester wave and starts the clockwork transition at 19998 instead
        // of 19997. The SectionB resume point, 19997.1, falls between the two.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            WaveChesterLoopDuLoop(4005, 19998, new Vector2(0, -100), chesterCDIndex, 1, true, 6.5f);
        }
        else
        {
            WaveChesterLoopDuLoop(4005, 19997, new Vector2(0, -100), chesterCDIndex, 1, true, 6.5f);
        }

        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
             WaveTransitionToClockwork(19998, -1);
        }
        else
        {
             WaveTransitionToClockwork(19997, -1);
        }

        // Resuming at AssemblySectionB sets the clock to 19997.1, after the transition wave at
        // 19997, so PurgeSkip drops that wave along with everything earlier. The background swap
        // that SignalTransition would have made is applied here instead.
        if (GameInfo.checkpointID == CheckPointID.AssemblySectionB)
        {
            waveTime = 19997.1f;
            BGLevel3.SetActive(false);
            BGClockwork.SetActive(true);
        }

        // Clockwork section, with times from 20000. The opposite = true call at 30000 reads
        // chainarangKillPos when this schedule is built, not when the wave fires.
        WaveChainaRang(20000, 21000, 0);
        WaveChainaRangDouble(21001, 22000);
        WaveChainaRangWheels(22000, 30000);
        WaveChainaRang(30000, -1, 0, true);
        WaveChesterVertical(30001, 31000, new Vector2(-5, -0), chesterCDIndex, 2, false);
        WaveGoatPhallanx(31001, 32000, new Vector2(0.85f, 0.85f));
        WaveGoatBox(32000, -1, new Vector2(3, -0.5f), 5, 5, new Vector2(0.85f, 0.85f), 3, 0, GoatAttackType.Randomize, 180, 3, 1);
        WaveChainaRang(32000.5f, 33000, 0, false, 0.1f);
        WaveGrinder(33000, -1, new Vector2(-5.5f, 0.75f), 0.75f);
        WaveGrinder(33000.25f, -1, new Vector2(-5.5f, 1.5f), 1.5f);
        WaveGrinder(33000.5f, -1, new Vector2(-5.5f, 2.25f), 2.25f);
        WaveChainaRang(33001, 34000, 1, false, 0.5f);
        WaveGrinder(34000, -1, new Vector2(-5.5f, -3), 3);
        WaveGrinder(34000, -1, new Vector2(5.5f, -3), 3);
        WaveGrinder(34000.25f, -1, new Vector2(-5.5f, -3.75f), 3.75f);
        WaveGrinder(34000.25f, -1, new Vector2(5.5f, -3.75f), 3.75f);
        WaveGrinder(34000.5f, -1, new Vector2(-5.5f, -4.5f), 4.5f);
        WaveGrinder(34000.5f, -1, new Vector2(5.5f, -4.5f), 4.5f);
        WaveChainaRangDouble(34001.5f, -1);
        WaveGoatSerpentPos(34005, -1, new Vector2(12, 0), 5);
        WaveGoatSerpentPos(34007, -1, new Vector2(-12, 0), 5);
        WaveGoatSerpentPos(34009, -1, new Vector2(0, -10), 5);
        WaveGoatSerpentPos(34011, -1, new Vector2(0, 10), 5);
        WaveChesterLoopDuLoop(34013, 50000, new Vector2(0, -100), chesterCDIndex, 3, true, 6.5f);
        // Close of Assembly: three goat squares at 50000, the clear screen at 99997.5, and the
        // laser shark boss at 99999, which receives 1000000 as its fast-forward time.
        CreateGoatSquare(50000f, 99997.5f);
        WaveClearScreen(99997.5f, -1);
        CreateWaveLaserSharks(99999f, 1000000);

        master.music.PlayOSTWithIntro(ostAssemblyLoop, ostAssemblyIntro);

        // Runs last so that a waveTime set above, as for SectionB, removes every wave already
        // passed.
        PurgeSkip();
    }

    /// <summary>
    /// Classic Assembly. Classic hit records are wiped first. Almost every wave carries a cluster
    /// ID, and SetClusterHits gets an ID and a count before the waves that share that ID. Unlike
    /// REMIX, this variant has mid-stage checkpoints AssemblyA and AssemblyB, each paired with a
    /// waveTime a few seconds before its WaveCheckpoint so the purge keeps that checkpoint wave.
    /// </summary>
    void PrepAssemblyClassic()
    {
        manager.WipeClassicHits();

        SetClusterHits(10001, 15);
        WaveStartTimer(4);
        WaveGrinder(4, 7, new Vector2(5, 2.25f), 4, 10001);
        WaveGrinder(7, 10, new Vector2(-5, 2.5f), 4, 10001);
        WaveGrinder(10, 13, new Vector2(5, -2), 3.5f, 10001);
        WaveGrinder(13, 30, new Vector2(-5, -2), 3.5f, 10001);
        WaveGrinder(30, -1, new Vector2(5, -2), 3.5f, 10001);
        WaveGrinder(30, 60, new Vector2(-5, 2.5f), 4, 10001);
        WaveGrinderQuad(60, 65, 10001);
        WaveChesterLoopDuLoop(65, 79.5f, new Vector2(0, -100), 4, 0, true, 5, 100, 10001);
        WaveGoatSerpent(80, 100, 4, 5, 10003);
        WaveGoatSerpentPos(100, -1f, new Vector2(12, 0), 5, 10004);
        WaveGoatSerpentPos(100, -1f, new Vector2(-12, 0), 5, 10004);
        WaveGrinder(101, -1, new Vector2(-5, 2), 3.5f, 10005);
        WaveGrinder(101.25f, -1, new Vector2(-5, 2.75f), 4.25f, 10005);
        WaveGrinder(101.5f, 110, new Vector2(-5, 3.5f), 5, 10005);
        WaveGoatSerpentPos(110, -1f, new Vector2(12, 0), 5, 10006);
        WaveGoatSerpentPos(110, -1f, new Vector2(-12, 0), 5, 10006);
        WaveGrinder(111, -1, new Vector2(5, -2.5f), 5, 10007);
        WaveGrinder(111.25f, -1, new Vector2(5, -1.75f), 4.25f, 10007);
        WaveGrinder(111.5f, 149.5f, new Vector2(5, -1), 3.5f, 10007);
        WaveChesterLoopDuLoop(150, 199.5f, new Vector2(0, -100), 4, 1, false, 5, 100, 10008);

        // Resume at AssemblyA: a clock of 197 makes PurgeSkip drop every wave before 197,
        // including the Chester wave at 150, and keep the checkpoint wave at 200 and everything
        // after it. The assignment happens before later waves are added, but the purge runs at the
        // end, so the order does not matter.
        if (GameInfo.checkpointID == CheckPointID.AssemblyA) waveTime = 197;
        WaveCheckpoint(200, CheckPointID.AssemblyA);
        WaveBubbleGoatSerpent(200, -1, new Vector2(12, 0.1f), 5, 10100);
        WaveBubbleGoatSerpent(200, 249.5f, new Vector2(-12, -0.1f), 5, 10100);
        WaveBubbleGoatSerpent(250, -1, new Vector2(12, -0.1f), 5, 10200);
        WaveBubbleGoatSerpent(250, -1, new Vector2(-12, 0.1f), 5, 10200);
        WaveBubbleGoatSerpent(250, -1, new Vector2(-0.1f, 8), 5, 10200);
        WaveBubbleGoatSerpent(250, 499.5f, new Vector2(0.1f, -8), 5, 10200);
        SetClusterHits(10300, 37);
        WaveGoatBox(500, 515, new Vector2(2.75f, -1), 4, 4, new Vector2(1, 0.85f), 3, 0, GoatAttackType.Column, 180, 0.5f, 1.5f, false, 10300);
        WaveGoatBox(515, 515.5f, new Vector2(-2.75f, -1), 4, 4, new Vector2(1, 0.85f), 3, 180, GoatAttackType.Column, 0, 0.5f, 1.5f, false, 10300);
        WaveChesterVertical(515.5f, 999.5f, new Vector2(-8.5f, -1), 4, 2, false, 10000, 10300);
        WaveTotem(1000, 1999, 1, 10400);
        
        SetClusterHits(10500, 28);
        WaveTotem(2000, 2003, 0, 10500);
        WaveGoatBox(2003, -1, new Vector2(2.75f, -0.25f), 3, 3, new Vector2(1, 1), 3, 0, GoatAttackType.Randomize, 180, 2, 1.5f, false, 10500);
        WaveGoatBox(2003, 2999, new Vector2(-2.75f, -0.25f), 3, 3, new Vector2(1, 1), 3, 180, GoatAttackType.Randomize, 0, 2.75f, 1.5f, false, 10500);

        SetClusterHits(10600, 14);
        WaveTotemGrinder(3000, 4000, 1, 10600);
        SetClusterHits(10700, 65);
        WaveGoatSpiral(4000, -1, 60, 10700);
        WaveChesterLoopDuLoop(4005, 5000, new Vector2(0, -100), 4, 3, true, 6.5f, 100, 10700);
        WaveGoatWheelTarget(5000, -1, 5, 7.5f, 0, 0.75f, 10, false, 0.005f, 10800);
        WaveGoatWheelTarget(5000, 5100, 10, 7.5f, 0, 1.5f, 10, true, 0.005f, 10800);
        WaveGoatWheelTarget(5100, -1, 5, 7.5f, 180, 0.75f, 10, false, 0.005f, 10900);
        WaveGoatWheelTarget(5100, 5199.5f, 10, 7.5f, 180, 1.5f, 10, true, 0.005f, 10900);
        WaveGoatWheelTarget(5200, -1, 5, 6.5f, 15, 1f, 10, false, 0.005f, 11000);
        WaveGoatWheelTarget(5200, -1, 5, 6.5f, -15, 1f, 11, false, 0.005f, 11000);
        WaveGoatWheelTarget(5200, -1, 5, 6.5f, 195, 1f, 12, true, 0.005f, 11000);

        // Time Attack runs the last wheel group to 19998 and starts the transition at 19998.
        // Otherwise the wheels end at 19995 and the transition sits at 19997, just before the
        // SectionB resume point of 19997.1.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            WaveGoatWheelTarget(5200, 19998, 5, 6.5f, 165, 1f, 13, true, 0.005f, 11000);
            WaveTransitionToClockwork(19998, -1);
        } else
        {
            WaveGoatWheelTarget(5200, 19995, 5, 6.5f, 165, 1f, 13, true, 0.005f, 11000);
            WaveTransitionToClockwork(19997, -1);
        }

        if (GameInfo.checkpointID == CheckPointID.AssemblySectionB)
        {
            waveTime = 19997.1f;
            BGLevel3.SetActive(false);
            BGClockwork.SetActive(true);
        }

        WaveChainaRang(20000, 20999.5f, 0, false, 1, 11100);
        SetClusterHits(11200, 10);
        WaveChainaRangDouble(21000, 21999.5f, 11200);
        SetClusterHits(11300, 30);
        WaveChainaRangWheels(22000, 29999.5f, 11300);
        SetClusterHits(11400, 10);
        WaveChainaRang(30000, -1, 0, true, 1, 11400);
        WaveChesterVertical(30001, 31000, new Vector2(-5, 0), 5, 0, false, 10000, 11400);
        SetClusterHits(11500, 20);
        WaveGoatPhallanx(31001, 32000, new Vector2(0.85f, 0.85f), 11500);
        SetClusterHits(11600, 30);
        WaveGoatBox(32000, -1, new Vector2(3, -0.5f), 5, 5, new Vector2(0.85f, 0.85f), 3, 0, GoatAttackType.Randomize, 180, 3, 1, false, 11600);
        WaveChainaRang(32000.5f, 32500, 0, false, 0.1f, 11600);
        SetClusterHits(11700, 29);
        WaveGoatBox(32500.5f, -1, new Vector2(-3, 1.3f), 5, 2, new Vector2(1, 1), 3, 180, GoatAttackType.Column, 0, 3, 1, false, 11700);
        WaveGoatBox(32500.5f, -1, new Vector2(-1.5f, -0.2f), 2, 1, new Vector2(1, 1), 3, 180, GoatAttackType.Column, 0, 3, 1, false, 11700);
        WaveGoatBox(32500.5f, -1, new Vector2(-4.5f, -0.2f), 2, 1, new Vector2(1, 1), 3, 180, GoatAttackType.Column, 0, 6, 1, false, 11700);
        WaveGoatBox(32500.5f, -1, new Vector2(-3, -1.7f), 5, 2, new Vector2(1, 1), 3, 180, GoatAttackType.Column, 0, 3, 1, false, 11700);
        WaveChester(32500.65f, 32999.5f, 5, 1, 6, 180, false, 11700);
        // Resume at AssemblyB: 32997 drops everything earlier, including the goat boxes and
        // Chester at 32500, and keeps the checkpoint wave at 33000.
        if (GameInfo.checkpointID == CheckPointID.AssemblyB) waveTime = 32997;
        SetClusterHits(11800, 8);
        WaveCheckpoint(33000, CheckPointID.AssemblyB);
        WaveGrinder(33000, -1, new Vector2(-5.5f, 0.75f), 0.75f, 11800);
        WaveGrinder(33000.25f, -1, new Vector2(-5.5f, 1.5f), 1.5f, 11800);
        WaveGrinder(33000.5f, -1, new Vector2(-5.5f, 2.25f), 2.25f, 11800);
        WaveChainaRang(33001, 33999.5f, 1, false, 0.5f, 11800);
        SetClusterHits(11900, 41);
        WaveGrinder(34000, -1, new Vector2(-5.5f, -3), 3, 11900);
        WaveGrinder(34000, -1, new Vector2(5.5f, -3), 3, 11900);
        WaveGrinder(34000.25f, -1, new Vector2(-5.5f, -3.75f), 3.75f, 11900);
        WaveGrinder(34000.25f, -1, new Vector2(5.5f, -3.75f), 3.75f, 11900);
        WaveGrinder(34000.5f, -1, new Vector2(-5.5f, -4.5f), 4.5f, 11900);
        WaveGrinder(34000.5f, 34001f, new Vector2(5.5f, -4.5f), 4.5f, 11900);
        WaveChainaRangDouble(34001.5f, 34005, 11900);
        WaveGoatSerpentPos(34005, 34006, new Vector2(12, 0), 5, 11900);
        WaveGoatSerpentPos(34006, 34007, new Vector2(-12, 0), 5, 11900);
        WaveGoatSerpentPos(34007, 34008, new Vector2(0, -10), 5, 11900);
        WaveGoatSerpentPos(34008, 34012.5f, new Vector2(0, 10), 5, 11900);
        WaveChesterLoopDuLoop(34013, 39999.5f, new Vector2(0, -100), 5, 2, true, 6.5f, 10000, 11900);
        SetClusterHits(12000, 10);
        // WaveChainARangStationary uses the CreateChainaRang overload that takes a position
        // offset, with hasBubble true, so each Chain-A-Rang comes inside a ClusterBubble.
        WaveChainARangStationary(40000, -1, 0, 1f, new Vector2(1.5f, 2.65f), true, 12000);
        WaveChainARangStationary(40000, 40399.5f, 0, 2f, new Vector2(1.5f, 0), true, 12000);
        SetClusterHits(13000, 15);
        WaveChainARangStationary(40400, -1, 1, 1f, new Vector2(-2f, 3.5f), true, 13000);
        WaveChainARangStationary(40400, -1, 0, 2f, new Vector2(2, 1.5f), true, 13000);
        WaveChainARangStationary(40400, 40499.5f, 1, 3f, new Vector2(-2, -0.5f), true, 13000);
        SetClusterHits(13100, 30);
        WaveGoatWheelTarget(40500, -1, 5, 6.5f, 0, 0.75f, 0, false, 0.005f, 13100);
        WaveGoatWheelTarget(40501, -1, 5, 6.5f, 180, 0.75f, 0, true, 0.005f, 13100);
        WaveGoatWheelTarget(40502, -1, 5, 6.5f, 45, 0.75f, 0, false, 0.005f, 13100);
        WaveGoatWheelTarget(40503, -1, 5, 6.5f, -45, 0.75f, 0, true, 0.005f, 13100);
        WaveGoatWheelTarget(40504, -1, 5, 6.5f, 135, 0.75f, 0, false, 0.005f, 13100);
        WaveGoatWheelTarget(40505, -1, 5, 6.5f, 225, 0.75f, 0, true, 0.005f, 13100);
        

        WaveGoatWheelTarget(40506, -1, 5, 6.5f, 0, 0.75f, 0, true, 0.005f, 13200);
        WaveGoatWheelTarget(40506, -1, 5, 9.5f, 10, 0.75f, 0, true, 0.005f, 13200);
        WaveGoatWheelTarget(40506, 40508, 5, 9.5f, -10, 0.75f, 0, true, 0.005f, 13200);
        WaveGoatWheelTarget(40508, -1, 5, 6.5f, 180, 0.75f, 0, false, 0.005f, 13300);
        WaveGoatWheelTarget(40508, -1, 5, 9.5f, 190, 0.75f, 0, false, 0.005f, 13300);
        WaveGoatWheelTarget(40508, 40999.5f, 5, 9.5f, 170, 0.75f, 0, false, 0.005f, 13300);

        // The three WaveGoatWheelCircle calls under this ID each spawn 8 wheels of 3 goats, 72
        // goats in all. The Chester wave at 41001.5 shares the same ID.
        SetClusterHits(13400, 77);
        WaveGoatWheelCircle(41000, -1, 3, 7.5f, 0, 0.5f, 0, true, 0.0005f, 13400);
        WaveGoatWheelCircle(41000, -1, 3, 8.5f, 15, 0.5f, 0, true, 0.0005f, 13400);
        WaveGoatWheelCircle(41000, -1, 3, 9.5f, 30, 0.5f, 0, true, 0.0005f, 13400);
        WaveChesterLoopDuLoop(41001.5f, 50000, new Vector2(0, -100), 5, 3, true, 4.5f, 10000, 13400);
        // The Classic goat squares share cluster 13500; the shark boss wave matches REMIX.
        CreateGoatSquare(50000f, 99997.5f, 13500);
        WaveClearScreen(99997.5f, -1);
        CreateWaveLaserSharks(99999f, 1000000);


        master.music.PlayOSTWithIntro(ostAssemblyLoop, ostAssemblyIntro);

        PurgeSkip();
    }

    /// <summary>
    /// Entry point for Catacombs, reached from Start or from Update once the darkness transition's
    /// delay runs out. The title and checkpoint rules follow PrepAssemblyStage. ClearWaves and the
    /// zeroed clock matter because this can run in the middle of a run: leftover Assembly waves and
    /// any pending fast-forward are dropped, and the Catacombs times start from 0 before a
    /// checkpoint moves them forward.
    /// </summary>
    void PrepCatacombsStage()
    {
        GameInfo.AddStageFlag("level4");
        AutosplitData.SetStageInfo(5, "Catacombs");
        bool showTitle = false;
        if (GameInfo.comingFromStageSelect)
        {
            showTitle = true;
            GameInfo.comingFromStageSelect = false;
        }

        if (GameInfo.checkpointID != CheckPointID.Catacombs && GameInfo.checkpointID != CheckPointID.CatacombsSectionB)
        {
            showTitle = true;
            manager.IsBossFight = false;
        }

        if (showTitle)
        {
            manager.ShowStageTitle("stage04", 1);
        }

        if (GameInfo.checkpointID != CheckPointID.CatacombsSectionB)
        {
            manager.SetCheckpoint(CheckPointID.Catacombs, false);
        }
        ClearWaves();

        waveTime = 0;

        if (GameInfo.isClassic)
        {
            PrepCatacombsClassic();
        }
        else
        {
            PrepCatacombsREMIX();
        }
    }
    /// <summary>
    /// Classic Catacombs, with checkpoints CatacombsPart1 at 1700, CatacombsSectionB saved by the
    /// upper-catacombs transition, and CatacombsPart2 at 4000. Each resume sets waveTime just
    /// before its point, switches the flashlight on and shows that point's background, because the
    /// transitions that normally do this are purged.
    /// </summary>
    void PrepCatacombsClassic()
    {
        manager.WipeClassicHits();

        WaveStartTimer(0.5f);
        // With a bool third argument, this call uses the random-side WaveFlailer overload. A
        // numeric third argument, as at 900, selects the overload that takes an x position
        // instead.
        WaveFlailer(0.5f, 299, true, 10000);
        WaveBats(300, 399, 3, 0, 10001);
        WaveBatsDouble(400, 700, 45, 10002);
        WaveChesterCircle(700, 900, 6, 0, 11000, 7.5f);
        SetClusterHits(12000, 30);
        WaveFlailer(900, -1, 15, false, 12000);
        WaveBatsDir(902.5f, -1, 0, 135, 12000);
        WaveBatsDir(905, -1, 0, 225, 12000);
        WaveBatsDir(907.5f, -1, 0, 45, 12000);
        WaveBatsDir(910, 1000, 0, 315, 12000);
        WaveChesterCircle(1000, 1099.25f, 6, 1, 13000, 7.5f);
        WaveBubbleBats(1100, 1299.5f, 5, 6.5f, 0, 3.5f, 14000);

        SetClusterHits(16000, 25);
        WaveBubbleBatsPos(1300, -1, 5, new Vector2(-5.5f, 0), 3, 7, 16000);
        WaveBubbleBatsPos(1300.25f, -1, 5, new Vector2(-7.5f, 2.5f), 6, 7, 16000);
        WaveBubbleBatsPos(1300.5f, -1, 5, new Vector2(-7.5f, -2.5f), 9, 7, 16000);
        // Stationary flailer at x = -9. CreateFlailer keeps the given y of 0 only for stationary
        // flailers; the others get a random y.
        WaveFlailer(1300.75f, 1399, -9, true, 16000);

        SetClusterHits(17000, 20);
        WaveBubbleBatsPos(1400, -1, 5, new Vector2(5.5f, 0), 3, 7, 17000);
        WaveBubbleBatsPos(1400.25f, -1, 5, new Vector2(7.5f, 2.5f), 6, 7, 17000);
        WaveBubbleBatsPos(1400.5f, -1, 5, new Vector2(7.5f, -2.5f), 9, 7, 17000);
        WaveChesterBubble(1400.75f, 1699, 6, 2, new Vector2(9, 0), false, 17000);

        // Part1 comes after the darkness transition, so a resume here shows the darkness
        // background and switches the flashlight on directly.
        if (GameInfo.checkpointID == CheckPointID.CatacombsPart1)
        {
            waveTime = 1697;
            TurnOnFlashlight();
            BGLevel3.SetActive(false);
            BGDarkness.SetActive(true);
            BGCatacombsUpper.SetActive(false);
        }

        WaveCheckpoint(1700, CheckPointID.CatacombsPart1);

        SetClusterHits(19000, 50);
        WaveFlailerPrince(1700, 1705, new Vector2(7, 0), 6, 3, 19000);
        WaveBatsDir(1705, -1, 3, 45, 19000);
        WaveBatsDir(1705, -1, 4, 135, 19000);
        WaveBatsDir(1705, -1, 5, 225, 19000);

        // In Time Attack the last bat wave runs to 1798 instead of 1797. The upper-catacombs
        // transition is at 1798 either way, so a SectionB resume at 1799 purges it.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            WaveBatsDir(1705, 1798, 3, 315, 19000);
            WaveTransitionToUpperCatacombs(1798, -1);
        }
        else
        {
            WaveBatsDir(1705, 1797, 3, 315, 19000);
            WaveTransitionToUpperCatacombs(1798, -1);
        }
        if (GameInfo.checkpointID == CheckPointID.CatacombsSectionB)
        {
            waveTime = 1799;
            TurnOnFlashlight();
            BGLevel3.SetActive(false);
            BGDarkness.SetActive(false);
            BGCatacombsUpper.SetActive(true);
        }

        WaveFireBats(1800, 1849.5f, 3, new Vector2(7, 0.5f), 1.5f, 3, 20000);
        WaveFireBats(1850, -1, 3, new Vector2(-7, -1), 1.5f, 3, 21000);
        WaveFireBats(1850, 1899.5f, 3, new Vector2(-7, 1.5f), 3, 3, 21000);
        WaveFireBats(1900, -1, 3, new Vector2(7, -1), 1.5f, 3, 22000);
        WaveFireBats(1900, 1949.5f, 3, new Vector2(-7, 1), 3, 3, 22000);
        WaveFireBats(1950, -1, 3, new Vector2(-7, -2), 1.5f, 3, 23000);
        WaveFireBats(1950, -1, 3, new Vector2(-7, 0.5f), 1.75f, 3, 23000);
        WaveFireBats(1950, 1999.5f, 3, new Vector2(-7, 3), 2, 3, 23000);

        SetClusterHits(24000, 17);
        // Four firebat circles of three bats each; CreateFireBatsCircle explains how their shots
        // are staggered.
        WaveFireBatsCircle(2000, -1, 3, 4, new Vector2(6.5f, 0), 1, 2, 1.75f, -0.35f, 0, 24000);
        WaveChesterBubble(2000, 2099.5f, 7, 0, new Vector2(6.5f, 0), false, 24000);

        WaveScarecrow(2100, 2299, new Vector2(-7, 0), 0.0001f, 25000);

        SetClusterHits(27000, 20);
        WaveScarecrow(2300, -1, new Vector2(7, 0), 0.0001f, 27000);
        WaveFireBats(2300.5f, -1, 5, new Vector2(7, -2), 2, 3, 27000);
        WaveFireBats(2300.5f, 2349.5f, 5, new Vector2(7, 2), 3.5f, 3, 27000);

        SetClusterHits(28000, 9);
        WaveFireBatsBubble(2350, -1, 3, new Vector2(7, 2.5f), 1.5f, 4.5f, 28000);
        WaveFireBatsBubble(2351.5f, -1, 3, new Vector2(-7, 0), 1.5f, 4.5f, 28000);
        WaveFireBatsBubble(2353, 2399.5f, 3, new Vector2(7, -2.5f), 1.5f, 4.5f, 28000);

        SetClusterHits(29000, 32);
        WaveScarecrow(2400, -1, new Vector2(7, 0), 0.0001f, 29000);
        WaveScarecrow(2400, -1, new Vector2(-7, 0), 2, 29000);
        WaveFireBatsBubble(2400.5f, -1, 3, new Vector2(-7, -2.5f), 3, 12, 29000);
        WaveFireBatsBubble(2400.5f, -1, 3, new Vector2(7, 2.5f), 6, 12, 29000);
        WaveFireBatsBubble(2400.5f, -1, 3, new Vector2(7, -2.5f), 9, 12, 29000);
        WaveFireBatsBubble(2400.5f, 2499.5f, 3, new Vector2(-7, 2.5f), 12, 12, 29000);

        SetClusterHits(30000, 17);
        WaveFireBatsCircle(2500, -1, 3, 4, new Vector2(0, 0.5f), 0.75f, 1.5f, 5.5f, -0.25f, -45, 30000);
        WaveChesterCircle(2501.5f, 2599.5f, 7, 1, 30000, 7.5f);
        WaveGoatBox(2600, -1, new Vector2(-4.5f, -0.5f), 5, 5, new Vector2(1, 1), 3, 180, GoatAttackType.Randomize, 0, 3, 1, true, 31000);
        WaveGoatBox(2600, 2699.5f, new Vector2(4.5f, -0.5f), 5, 5, new Vector2(1, 1), 3, 0, GoatAttackType.Randomize, 180, 3, 1, true, 32000);

        // Ghost fodder fans 4.75 from (0, 0.5), three per row in three rows, aimed in turn at 45,
        // 225 and 315 degrees, each with its own cluster ID.
        WaveFodderGhosts(2700, 2725, 3, 3, new Vector2(0, 0.5f), 4.75f, 45, 33001);
        WaveFodderGhosts(2725, 2750, 3, 3, new Vector2(0, 0.5f), 4.75f, 225, 33002);
        WaveFodderGhosts(2750, 2799.5f, 3, 3, new Vector2(0, 0.5f), 4.75f, 315, 33003);

        SetClusterHits(33005, 65);
        WaveFodderGhosts(2800, -1, 5, 3, new Vector2(0, 0.5f), 4.75f, 45, 33005);
        WaveFodderGhosts(2800, -1, 5, 3, new Vector2(0, 0.5f), 4.75f, 225, 33005);
        WaveFodderGhosts(2800, -1, 5, 3, new Vector2(0, 0.5f), 4.75f, 315, 33005);
        WaveFodderGhosts(2800, -1, 5, 3, new Vector2(0, 0.5f), 4.75f, 135, 33005);
        WaveChesterCircle(2801, 3999.5f, 7, 2, 33005, 4.5f);

        // Part2 resumes at 3997, just before the checkpoint and the Scarecrow King at 4000; the
        // upper background is shown directly.
        if (GameInfo.checkpointID == CheckPointID.CatacombsPart2)
        {
            waveTime = 3997;
            TurnOnFlashlight();
            BGLevel3.SetActive(false);
            BGDarkness.SetActive(false);
            BGCatacombsUpper.SetActive(true);
        }

        WaveCheckpoint(4000, CheckPointID.CatacombsPart2);
        // The king's fast-forward of 49998.5 lands on the clear screen, which leads into the
        // Valchemist wave at 50000.
        WaveScarecrowKing(4000, 49998.5f, new Vector2(7, 0), 7, 3, 34000);
        WaveClearScreen(49998.5f, -1);
        WaveAntiAlchemist(50000, -1);

        // waveTime is above 0 here only when a checkpoint moved it, because PrepCatacombsStage set
        // it to 0. A resumed run therefore starts on the main track, and a fresh run starts on the
        // intro clip.
        if (waveTime > 0)
        {
            master.music.PlayMusicA(ostCatacombs, 0);
        }
        else
        {
            master.music.PlayMusicA(ostCatacombsIntro, 0);
        }

        PurgeSkip();
    }
    /// <summary>
    /// REMIX Catacombs. Chester cdIndex is 3, or 8 in Hardcore. The only resume point is
    /// CatacombsSectionB, at 1997, just after the transition at 1996.
    /// </summary>
    void PrepCatacombsREMIX()
    {
        int chesterCDIndex = 3;

        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
        {
            chesterCDIndex = 8;
        }
        WaveStartTimer(0.5f);
        // isFirstWave true selects the random-side overload; -1 is the cluster ID.
        WaveFlailer(0.5f, 299, true, -1);
        WaveBats(300, 399, 3, 0);
        WaveBatsDouble(400, 499, 45);
        WaveBatsTripple(500, 599);
        WaveBatsQuadruple(600, 700);
        WaveChesterCircle(700, 800, chesterCDIndex, 0);
        // The int 15 converts to float, not bool, so this call uses the x-position overload: a
        // flailer at x = 15 with a random y. The call at 900 uses -15 for the other side.
        WaveFlailer(800, -1, 15);
        WaveBatsDir(802.5f, -1, 0, 45);
        WaveBatsDir(805, 900, 0, 225);
        WaveFlailer(900, -1, - 15);
        WaveBatsDir(902.5f, -1, 0, 135);
        WaveBatsDir(905, -1, 0, 225);
        WaveBatsDir(907.5f, -1, 0, 45);
        WaveBatsDir(910, 1000, 0, 315);
        WaveChesterCircle(1000, 1100, chesterCDIndex, 1); 
        WaveFlailerDouble(1100, -1);
        WaveBatsDir(1102.5f, -1, 0, 90);
        WaveBatsDir(1105, -1, 0, 270);
        WaveBatsDir(1107.5f, -1, 0, 0);

        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            WaveBatsDir(1110, 1996, 0, 180);
            WaveTransitionToUpperCatacombs(1996, -1);
        }
        else
        {
            WaveBatsDir(1110, 1995, 0, 180);
            WaveTransitionToUpperCatacombs(1996, -1);
        }
        if (GameInfo.checkpointID == CheckPointID.CatacombsSectionB)
        {
            waveTime = 1997;
            TurnOnFlashlight();
            BGLevel3.SetActive(false);
            BGDarkness.SetActive(false);
            BGCatacombsUpper.SetActive(true);
        }

        // Upper catacombs: scarecrows alternate sides at x = ±7, and dark bat clusters come from
        // the listed directions in degrees.
        WaveScarecrow(1998, 2049, new Vector2(7, 0));
        WaveScarecrow(2050, -1, new Vector2(-7, 0));
        WaveScarecrow(2052, 2099, new Vector2(7, 0));
        WaveDarkBatsDir(2100, -1, 1, 315);
        WaveScarecrow(2102.5f, -1, new Vector2(-7, 0));
        WaveDarkBatsDir(2105f, -1, 1, 225);
        WaveDarkBatsDir(2110f, 2117.5f, 1, 45);
        WaveDarkBatsDir(2117.5f, -1, 1, 90);
        WaveDarkBatsDir(2117.5f, 2200, 1, 270);
        WaveChesterCircle(2200, 2327f, chesterCDIndex, 2);
        WaveScarecrow(2327.5f, -1, new Vector2(7, 0));
        WaveDarkBatsDir(2330f, -1, 2, 45);
        WaveDarkBatsDir(2332.5f, -1, 2, 225);
        WaveDarkBatsDir(2335f, -1, 2, 135);
        WaveDarkBatsDir(2337.5f, 3000, 2, 315);
        WaveDarkBatsDir(3000, -1, 2, 45);
        WaveDarkBatsDir(3000.5f, -1, 3, 225);
        WaveDarkBatsDir(3001, -1, 4, 135);
        WaveDarkBatsDir(3001.5f, -1, 5, 315);
        WaveScarecrow(3003, -1, new Vector2(-7, 0));
        WaveScarecrow(3005, -1, new Vector2(7, 0));
        WaveDarkBatsDir(3010, -1, 2, 45);
        WaveDarkBatsDir(3011, -1, 2, 225);
        WaveDarkBatsDir(3012, -1, 2, 135);
        WaveDarkBatsDir(3013, 3020, 2, 315);
        // The last Chester wave runs until 49998.5 and hands over to the clear screen and the
        // Valchemist wave at 50000, as in Classic.
        WaveChesterLoopDuLoop(3020, 49998.5f, new Vector2(0, -100), chesterCDIndex, 3, true, 5.5f);
        WaveClearScreen(49998.5f, -1);
        WaveAntiAlchemist(50000, -1);

        if (waveTime > 0)
        {
            master.music.PlayMusicA(ostCatacombs, 0);
        }
        else
        {
            master.music.PlayMusicA(ostCatacombsIntro, 0);
        }

        PurgeSkip();
    }
    /// <summary>
    /// Builds the Space (Ascension) schedule, reached from Start or TransitionToSpace. Unlike the
    /// other stages it saves the Space checkpoint every time and wipes classic hits in both modes.
    /// A Space checkpoint counts as a resume: no title, a clock starting at 8 and the loop track
    /// started at once.
    /// </summary>
    void PrepSpaceStage()
    {
        manager.WipeClassicHits();
        GameInfo.AddStageFlag("level5");
        AutosplitData.SetStageInfo(7, "Ascension");
        bool showTitle = false;
        bool skipIntro = false;
        if (GameInfo.comingFromStageSelect)
        {
            showTitle = true;
            GameInfo.comingFromStageSelect = false;
        }

        // Any other checkpoint means space is entered fresh, so the title shows and IsBossFight is
        // cleared.
        if (GameInfo.checkpointID != CheckPointID.Space)
        {
            showTitle = true;
            manager.IsBossFight = false;
        }
        else
        {
            skipIntro = true;
        }

        if (showTitle)
        {
            manager.ShowStageTitle("stage05", 1);
        }
        manager.SetCheckpoint(CheckPointID.Space, false);
        // Waves and clock are reset here as in PrepCatacombsStage, because TransitionToSpace can
        // call this while the previous schedule is still loaded.
        ClearWaves();

        waveTime = 0;

        // cdIndex is 4 normally and 9 in Hardcore. The Classic check comes last, so Classic uses 8
        // even in Hardcore.
        int chesterCDIndex = 4;

        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
        {
            chesterCDIndex = 9;
        }

        if (GameInfo.isClassic)
            chesterCDIndex = 8;

        // A resume starts the clock at 8, one second before the start-timer wave at 9. No wave
        // lies before 8, so the purge removes nothing and only the opening wait is skipped.
        if (skipIntro)
        {
            waveTime = 8;
        }

        // Turns on the space-speed ramp in Update: speed 0, held for 3 seconds of
        // manager.deltatime.
        isSpace = true;
        space.spacespeed = 0;
        spacespeedDelay = 3;

        // The elevator creeps at 0.02 of its speed and stays aimed at 0, because the 100000 delay
        // keeps the random swing from starting.
        ElevatorSpeedFactor = 0.02f;
        elevatorDirectionTarget = 0;
        elevatorDirectionDelay = 100000;
        WaveStartTimer(9);
        WaveInvader(9, 15, new Vector2(0, 5), InvaderMovePattern.Top, 11, true, false, false, 10001);
        WaveInvader(15, 99.75f, new Vector2(0, -3.5f), InvaderMovePattern.Bottom, 11, false, true, false, 10002);
        WaveAsteroidRandom(99.75f, -1, 6, 0.01f, false, false, -1f, 10003);
        WaveInvader(100, -1, new Vector2(-6.5f, 0), InvaderMovePattern.Left, 9, true, true, true, 10003);
        WaveInvader(100, 199.75f, new Vector2(6.5f, 0), InvaderMovePattern.Right, 9, false, false, true, 10003);
        WaveAsteroidRandom(199.75f, -1, 6, 0.01f, false, false, -1f, 10004);
        WaveInvader(200, -1, new Vector2(0, 5), InvaderMovePattern.Top, 11, true, true, false, 10004);
        WaveInvader(200, -1, new Vector2(0, 6.25f), InvaderMovePattern.Top, 11, false, true, false, 10004);
        WaveInvader(200, -1, new Vector2(0, -5), InvaderMovePattern.Bottom, 11, false, false, false, 10004);
        WaveInvader(200, 249.75f, new Vector2(0, -6.25f), InvaderMovePattern.Bottom, 11, true, false, false, 10004);
        WaveAsteroidRandom(249.75f, -1, 6, 0.01f, false, false, -1f, 10005);
        // 107 invaders in the Square pattern. CreateInvader forces LV0 for Square and then
        // switches to LV1 from index 65, so this wave has 65 LV0 and 42 LV1 invaders.
        WaveInvader(250, 299.75f, new Vector2(0, 0), InvaderMovePattern.Square, 107, false, false, true, 10005);
        WaveChesterSquare(300, 319.5f, new Vector2(0, 0), chesterCDIndex, 0, false, 10006);
        WaveAsteroidRandom(320, -1, 6, 0.01f, false, false, -1f, 10007);
        WaveInvaderSpiral(320, 340, 75, false, 0.75f, 10007);
        WaveAsteroidRandom(340, -1, 6, 0.01f, false, false, -1f, 10008);
        WaveInvaderBox(340, -1, PreInvaderLV0, new Vector2(10.5f, 0), 180, 4, 12, 0.75f, 0.75f, true, false, 1.25f, 10008);
        WaveInvaderBox(340, 360, PreInvaderLV1, new Vector2(15.5f, 0), 180, 3, 12, 0.75f, 0.75f, true, false, 1.25f, 10008);
        WaveInvaderSpiral(360, 400, 75, true, 0.75f, 10009);
        WaveAsteroidRandom(400, -1, 6, 0.01f, false, false, -1f, 11000);
        WaveInvaderCyclone(400, -1, PreInvaderLV0, 25, false, 1.5f, 180, 0, 11000);
        WaveInvaderCyclone(400, -1, PreInvaderLV0, 25, false, 1.5f, 180, 1.5f, 11000);
        WaveInvaderCyclone(400, 450, PreInvaderLV1, 25, false, 1.5f, 180, 3, 11000);


        // Eight LineRot waves of 7 invaders, alternating LV0 and LV1, at 45-degree steps from 0 to
        // 315. Their move delays rise by 0.75 per wave, from 0.75 to 6.
        SetClusterHits(12000, 56);
        WaveInvaderLineRot(450, -1, PreInvaderLV0, 7, 0, true, false, false, 0.75f, 12000);
        WaveInvaderLineRot(450, -1, PreInvaderLV1, 7, 45, true, false, false, 1.5f, 12000);
        WaveInvaderLineRot(450, -1, PreInvaderLV0, 7, 90, true, false, false, 2.25f, 12000);
        WaveInvaderLineRot(450, -1, PreInvaderLV1, 7, 135, true, true, false, 3, 12000);
        WaveInvaderLineRot(450, -1, PreInvaderLV0, 7, 180, true, true, false, 3.75f, 12000);
        WaveInvaderLineRot(450, -1, PreInvaderLV1, 7, 225, true, true, false, 4.5f, 12000);
        WaveInvaderLineRot(450, -1, PreInvaderLV0, 7, 270, true, true, false, 5.25f, 12000);
        WaveInvaderLineRot(450, 499.5f, PreInvaderLV1, 7, 315, true, false, false, 6, 12000);

        SetClusterHits(13000, 10);
        // Each drill spawns ninjas 15 units out along rot and centres their teleport length units
        // along rot from pos, which is the origin in every call here. The last argument switches
        // to the golden-ninja pattern.
        WaveNinjaDrill(500, 509.5f, Vector2.zero, 5, 6f, 0, 0, 13000, false);
        WaveNinjaDrill(510, 520, Vector2.zero, 5, 6f, 180, 1, 13000, true);
        SetClusterHits(14000, 10);
        WaveNinjaDrill(520, -1, Vector2.zero, 5, 4.5f, 90, 2, 14000, false);
        WaveNinjaDrill(520, 539.5f, Vector2.zero, 5, 4.5f, 270, 2, 14000, false);
        WaveNinjaDrill(540, -1, Vector2.zero, 5, 5f, 45, 1, 15000, false);
        WaveNinjaDrill(540, -1, Vector2.zero, 5, 5f, 225, 1, 15000, true);
        WaveNinjaDrill(543, -1, Vector2.zero, 5, 5f, 135, 2, 16000, false);
        WaveNinjaDrill(543, 550, Vector2.zero, 5, 5f, 315, 2, 16000, false);
        SetClusterHits(17000, 15);
        WaveNinjaDrill(550, -1, Vector2.zero, 5, 5, -30, 0, 17000, false);
        WaveNinjaDrill(550.3f, -1, Vector2.zero, 5, 5, 0, 1, 17000, true);
        WaveNinjaDrill(550.6f, 553, Vector2.zero, 5, 5, 30, 2, 17000, false);
        SetClusterHits(18000, 15);
        WaveNinjaDrill(553.5f, -1, Vector2.zero, 5, 5, 210, 0, 18000, false);
        WaveNinjaDrill(553.8f, -1, Vector2.zero, 5, 5, 180, 1, 18000, true);
        WaveNinjaDrill(554.1f, 559.5f, Vector2.zero, 5, 5, 150, 2, 18000, false);
        SetClusterHits(19000, 20);
        WaveNinjaDrill(560, -1, Vector2.zero, 5, 5, -30, 0, 19000, false);
        WaveNinjaDrill(560, -1, Vector2.zero, 5, 5, 30, 0, 19000, false);
        WaveNinjaDrill(560, -1, Vector2.zero, 5, 5, 150, 0, 19000, false);
        WaveNinjaDrill(560, 600, Vector2.zero, 5, 5, 210, 0, 19000, false);
        WaveChesterSquare(600, 699.25f, new Vector2(0, 0), chesterCDIndex, 1, true, 20000);
        // The y of the centre of the ring that the invader boxes further below sit on.
        float ringCenterY = 0.5f;
        WaveNinjaDrill(700, -1, Vector2.zero, 3, 6, 0, 0, 21000, true);
        WaveInvaderBoxLV1(700, 703, new Vector2(-6, 0), 0, 3, 3, 1, 3.5f, false, false, 21000);
        WaveNinjaDrill(703.5f, -1, Vector2.zero, 3, 6, 180, 1, 21001, false);
        WaveInvaderBoxLV1(703.5f, 706.5f, new Vector2(6, 0), 180, 3, 3, 1, 3.5f, false, false, 21001);
        SetClusterHits(21002, 14);
        WaveNinjaDrill(707, -1, Vector2.zero, 3, 4.5f, 45, 2, 21002, true);
        WaveInvaderBoxLV1(707, 708, new Vector2(-4.5f, -2), 45, 3, 3, 1, 3.5f, false, false, 21002);
        WaveNinjaDrill(708.5f, -1, Vector2.zero, 5, 4.5f, 135, 0, 21003, false);
        WaveInvaderBoxLV1(708.5f, 710.5f, new Vector2(4.5f, -2), 135, 3, 3, 1, 3.5f, false, false, 21003);
        WaveNinjaDrill(711, -1, Vector2.zero, 5, 4.5f, 225, 1, 21004, true);
        WaveInvaderBoxLV1(711, 712.5f, new Vector2(4.5f, 2), 225, 3, 3, 1, 3.5f, false, false, 21004);
        SetClusterHits(21005, 14);
        WaveNinjaDrill(713, -1, Vector2.zero, 5, 4.5f, 315, 2, 21005, false);
        WaveInvaderBoxLV1(713, 899.5f, new Vector2(-4.5f, 2), 315, 3, 3, 1, 3.5f, false, false, 21005);

        // From 900 the asteroid field is active, and Update applies Step to its speed each frame
        // until CreateInvaderSurround ends it.
        WaveAction(900, () => EnterAsteroidField());

        // Boxes enter from above (y 8.75, moving 270) and below (y -8.75, moving 90) in pairs 1.5
        // seconds apart, each with its own cluster ID.
        WaveInvaderBoxLV1(900, -1, new Vector2(1.8f, 8.75f), 270, 3, 3, 0.35f, 0.35f, false, true, 27001);
        WaveInvaderBoxLV1(900, -1, new Vector2(-5.4f, -8.75f), 90, 3, 3, 0.35f, 0.35f, false, true, 27002);
        WaveInvaderBoxLV1(901.5f, -1, new Vector2(-1.8f, 8.75f), 270, 3, 3, 0.35f, 0.35f, false, true, 27003);
        WaveInvaderBoxLV1(901.5f, -1, new Vector2(5.4f, -8.75f), 90, 3, 3, 0.35f, 0.35f, false, true, 27004);
        WaveInvaderBoxLV1(903, -1, new Vector2(1.8f, 8.75f), 270, 3, 3, 0.35f, 0.35f, false, true, 27005);
        WaveInvaderBoxLV1(903, -1, new Vector2(-5.4f, -8.75f), 90, 3, 3, 0.35f, 0.35f, false, true, 27006);
        WaveInvaderBoxLV1(904.5f, -1, new Vector2(-1.8f, 8.75f), 270, 3, 3, 0.35f, 0.35f, false, true, 27007);
        WaveInvaderBoxLV1(904.5f, -1, new Vector2(5.4f, -8.75f), 90, 3, 3, 0.35f, 0.35f, false, true, 27008);

        // Nine boxes enter from the left in a staggered formation, all moving at 0 degrees and all
        // spawned at 907; only the last carries the 913 fast-forward.
        WaveInvaderBoxLV1(907, -1, new Vector2(-12, 0.5f), 0, 3, 3, 0.35f, 1, false, false, 27009);
        WaveInvaderBoxLV1(907, -1, new Vector2(-15, 3.5f), 0, 3, 3, 0.35f, 1, false, false, 27010);
        WaveInvaderBoxLV1(907, -1, new Vector2(-15, -2.5f), 0, 3, 3, 0.35f, 1, false, false, 27011);
        WaveInvaderBoxLV1(907, -1, new Vector2(-18, 0.5f), 0, 3, 3, 0.35f, 1, false, false, 27012);
        WaveInvaderBoxLV1(907, -1, new Vector2(-18, 6.5f), 0, 3, 3, 0.35f, 1, false, false, 27013);
        WaveInvaderBoxLV1(907, -1, new Vector2(-18, -5.5f), 0, 3, 3, 0.35f, 1, false, false, 27014);
        WaveInvaderBoxLV1(907, -1, new Vector2(-21, 3.5f), 0, 3, 3, 0.35f, 1, false, false, 27015);
        WaveInvaderBoxLV1(907, -1, new Vector2(-21, -2.5f), 0, 3, 3, 0.35f, 1, false, false, 27016);
        WaveInvaderBoxLV1(907, 913, new Vector2(-24, 0.5f), 0, 3, 3, 0.35f, 1, false, false, 27017);

        WaveInvaderBoxLV1(913, -1, new Vector2(1.8f, -12f), 90, 3, 3, 0.35f, 1, false, true, 28000);
        WaveInvaderBoxLV1(913, -1, new Vector2(-5.4f, 12), 270, 3, 3, 0.35f, 1, false, true, 28001);
        WaveInvaderBoxLV1(913, -1, new Vector2(9, -15), 90, 3, 3, 0.35f, 1, false, true, 28002);

        WaveInvaderBoxLV1(915, -1, new Vector2(-1.8f, 12), 270, 3, 3, 0.35f, 1, false, true, 29000);
        WaveInvaderBoxLV1(915, -1, new Vector2(5.4f, -12), 90, 3, 3, 0.35f, 1, false, true, 29001);
        WaveInvaderBoxLV1(915, -1, new Vector2(-9, 15), 270, 3, 3, 0.35f, 1, false, true, 29002);

        WaveInvaderBoxLV1(917, -1, new Vector2(1.8f, -12), 90, 3, 3, 0.35f, 1, false, true, 29003);
        WaveInvaderBoxLV1(917, -1, new Vector2(-5.4f, -15), 90, 3, 3, 0.35f, 1, false, true, 29004);

        WaveInvaderBoxLV1(919, -1, new Vector2(-1.8f, 12), 270, 3, 3, 0.35f, 1, false, true, 29005);
        WaveInvaderBoxLV1(919, -1, new Vector2(-1.8f, 12), 270, 3, 3, 0.35f, 1, false, true, 29006);

        WaveInvaderBoxLV1(922, -1, new Vector2(6.5f, 5.5f), 225, 3, 3, 0.35f, 1, false, false, 30001);
        WaveInvaderBoxLV1(922, -1, new Vector2(9.5f, 2.5f), 225, 3, 3, 0.35f, 1, false, false, 30001);
        WaveInvaderBoxLV1(922, 926, new Vector2(3.5f, 8.5f), 225, 3, 3, 0.35f, 1, false, false, 30001);

        WaveInvaderBoxLV1(926, -1, new Vector2(-6.5f, 5.5f), 315, 3, 3, 0.35f, 1, false, false, 30002);
        WaveInvaderBoxLV1(926, -1, new Vector2(-3.5f, 8.5f), 315, 3, 3, 0.35f, 1, false, false, 30002);
        WaveInvaderBoxLV1(926, 930, new Vector2(-9.5f, 2.5f), 315, 3, 3, 0.35f, 1, false, false, 30002);
        
        WaveInvaderBoxLV1(930, -1, new Vector2(-6.5f, -7.5f), 45, 3, 3, 0.35f, 1, false, false, 30003);
        WaveInvaderBoxLV1(930, -1, new Vector2(-9.5f, -4.5f), 45, 3, 3, 0.35f, 1, false, false, 30003);
        WaveInvaderBoxLV1(930, 934, new Vector2(-3.5f, -10.5f), 45, 3, 3, 0.35f, 1, false, false, 30003);
        
        WaveInvaderBoxLV1(934, -1, new Vector2(6.5f, -7.5f), 135, 3, 3, 0.35f, 1, false, false, 30004);
        WaveInvaderBoxLV1(934, -1, new Vector2(9.5f, -4.5f), 135, 3, 3, 0.35f, 1, false, false, 30004);
        WaveInvaderBoxLV1(934, 938, new Vector2(3.5f, -10.5f), 135, 3, 3, 0.35f, 1, false, false, 30004);

        // Third Chester square; the asteroid waves that follow use cluster IDs 32000 to 34000.
        WaveChesterSquare(938, 950, new Vector2(0, 0), chesterCDIndex, 2, false, 30005);
        SetClusterHits(32000, 45);
        // Each WaveAsteroidOffcenter call spawns one half-scale asteroid carrying five ninjas on a
        // path that passes beside the centre; see CreateAsteroidOffcenter.
        WaveAsteroidOffcenter(950, 953, 0.07f, 32000);
        WaveAsteroidOffcenter(953, 956, 0.07f, 32000);
        WaveAsteroidOffcenter(956, 959, 0.07f, 32000);
        WaveAsteroidOffcenter(959, 962, 0.07f, 32000);
        WaveAsteroidOffcenter(962, 1000, 0.07f, 32000);
        // Four asteroids start 7.5 out on the diagonals and each moves 90 degrees on from its
        // spawn angle. For example, the one spawned at 45 moves toward 135.
        WaveAsteroidAtLength(1000, -1, Vector2.zero, 7.5f, 45, 0.07f, 135, true, true, 0.5f, 32000);
        WaveAsteroidAtLength(1000, -1, Vector2.zero, 7.5f, 135, 0.07f, 225, true, true, 0.5f, 32000);
        WaveAsteroidAtLength(1000, -1, Vector2.zero, 7.5f, 225, 0.07f, 315, true, true, 0.5f, 32000);
        WaveAsteroidAtLength(1000, 1500, Vector2.zero, 7.5f, 315, 0.07f, 45, true, true, 0.5f, 32000);
        WaveAsteroidAtLength(1500, 1501.5f, new Vector2(2, 0), 7.5f, 45, 0.07f, 225, true, true, 0.5f, 33000);
        WaveAsteroidAtLength(1501.5f, 1503, new Vector2(-2, 0), 7.5f, 225, 0.07f, 45, true, true, 0.5f, 33000);
        WaveAsteroidAtLength(1503, 1504.5f, new Vector2(-2, 0), 7.5f, 135, 0.07f, 315, true, true, 0.5f, 33000);
        WaveAsteroidAtLength(1504.5f, 2000, new Vector2(2, 0), 7.5f, 315, 0.07f, 135, true, true, 0.5f, 33000);
        WaveAsteroidOffcenter(2000, -1, 0.07f, 34000);
        WaveAsteroidOffcenter(2000, -1, 0.07f, 34000);
        WaveAsteroidOffcenter(2000, -1, 0.07f, 34000);
        WaveAsteroidOffcenter(2000, 2999.5f, 0.07f, 34000);
        WaveChesterSquare(3000, 3999.5f, new Vector2(0, 0), chesterCDIndex, 3, true, 35000);

        // Four boxes of 7 by 3 invaders enter from the four sides at once, moving 0, 90, 180 and
        // 270.
        WaveInvaderBox(4000, -1, PreInvaderLV0, new Vector2(-14, 4.5f), 0, 7, 3, 0.35f, 0.1f, false, true, 1f, 36000);
        WaveInvaderBox(4000, -1, PreInvaderLV0, new Vector2(-7.5f, -12), 90, 3, 7, 0.35f, 0.1f, false, true, 1f, 36000);
        WaveInvaderBox(4000, -1, PreInvaderLV0, new Vector2(14, -4f), 180, 7, 3, 0.35f, 0.1f, true, true, 1f, 36000);
        WaveInvaderBox(4000, -1, PreInvaderLV0, new Vector2(7.5f, 12), 270, 3, 7, 0.35f, 0.1f, true, true, 1f, 36000);

        // Eight boxes sit on a ring of radius 14 around (0, ringCenterY); 9.9 is 14 × cos 45°
        // rounded. Each box moves toward the centre: the one at (14, y) moves 180, the one at
        // (9.9, y + 9.9) moves 225, and so on. They arrive half a second to a second apart.
        WaveInvaderBox(4004.5f, -1, PreInvaderLV0, new Vector2(14, ringCenterY), 180, 3, 3, 0.35f, 0.1f, false, false, 1, 37000);
        WaveInvaderBox(4005.5f, -1, PreInvaderLV0, new Vector2(9.9f, ringCenterY + 9.9f), 225, 3, 3, 0.35f, 0.1f, false, false, 1, 37001);
        WaveInvaderBox(4006.5f, -1, PreInvaderLV0, new Vector2(0, ringCenterY + 14), 270, 3, 3, 0.35f, 0.1f, false, false, 1, 37002);
        WaveInvaderBox(4007.5f, -1, PreInvaderLV0, new Vector2(-9.9f, ringCenterY + 9.9f), 315, 3, 3, 0.35f, 0.1f, false, false, 1, 37003);

        WaveInvaderBox(4008f, -1, PreInvaderLV0, new Vector2(-14,ringCenterY), 0, 3, 3, 0.35f, 0.1f, false, false, 1, 37004);
        WaveInvaderBox(4008.5f, -1, PreInvaderLV0, new Vector2(-9.9f, ringCenterY - 9.9f), 45, 3, 3, 0.35f, 0.1f, false, false, 1, 37005);
        WaveInvaderBox(4009f, -1, PreInvaderLV0, new Vector2(0, ringCenterY - 14), 90, 3, 3, 0.35f, 0.1f, false, false, 1, 37006);
        WaveInvaderBox(4009.5f, 4999.9f, PreInvaderLV0, new Vector2(9.9f, ringCenterY - 9.9f), 135, 3, 3, 0.35f, 0.1f, false, false, 1, 37007);

        // Time Attack on a single stage ends Space with the clear screen at 5000. Otherwise the
        // samurai cutscene starts at 4999.9, the surrounding invader rings at 5000 and the samurai
        // boss at 5009.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack && !GameInfo.TimeAttackAll)
        {
            WaveClearScreen(5000, -1);
        } else
        {

            WaveCutscene(4999.9f, -1);
            WaveInvaderSurround(5000, -1);
            WaveSamurai(5009, -1);
        }

        manager.SetBeatInterval(160);

        // A resume plays the loop at once. A fresh entry queues the loop on A behind the intro
        // clip's length and plays the intro once on B.
        if (skipIntro)
        {
            master.music.PlayMusicA(ostSpaceLoop, 0);
        }
        else
        {
            master.music.PlayMusicA(ostSpaceLoop, ostSpaceIntro.length, true);
            master.music.PlayMusicB(ostSpaceIntro, 0, false);
        }

        _DEBUG_WAVE_TIME_(manager.DEBUGWaveTime);

        PurgeSkip();
    }

    /// <summary>
    /// Boss wave builder: a single action at offset 0 with no fast-forward of its own. The
    /// timefastforward value is captured and handed to the boss when it is created;
    /// WaveAntiAlchemist and WaveSamurai follow the same pattern.
    /// </summary>
    void CreateWaveLaserSharks(float startTime, float timefastforward)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBossLaserShark(timefastforward));
        AddWave(wave, -1);
    }
    void WaveAntiAlchemist(float startTime, float timefastforward) {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBossAntiAlchemist(timefastforward));
        AddWave(wave, -1);
    }
    void WaveSamurai(float startTime, float timefastforward)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBossSamurai(timefastforward));
        AddWave(wave, -1);
    }
    /// <summary>
    /// Random-side flailer. The side (x = -15 or 15, from a roll of Random(100f) below 50) and y
    /// are rolled when the action runs, because they sit inside the lambda. CreateFlailer then
    /// rolls y again for any flailer that is not stationary.
    /// </summary>
    void WaveFlailer(float startTime, float fastforwardTime = -1, bool isFirstWave = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateFlailer(PreFlailer, new Vector2(NumExtensions.Random(100f) < 50 ? -15 : 15, NumExtensions.Slingr(3f)), isFirstWave, false, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Fixed-x flailer. The y of 0 survives only when stationary is true; otherwise CreateFlailer
    /// replaces it.
    /// </summary>
    void WaveFlailer(float startTime, float fastforwardTime = -1, float x = 0, bool stationary = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateFlailer(PreFlailer, new Vector2(x, 0), false, stationary, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Two flailers at once, one at x = 15 and one at x = -15.
    /// </summary>
    void WaveFlailerDouble(float startTime, float fastforwardTime = -1, bool isFirstWave = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateFlailer(PreFlailer, new Vector2(15, NumExtensions.Slingr(3f)), isFirstWave, false, clusterID));
        wave.AddAction(0f, () => CreateFlailer(PreFlailer, new Vector2(-15f, NumExtensions.Slingr(3f)), isFirstWave, false, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Schedules the Prince of Flails; cdIndex and pieceIndex are passed through to InitCD.
    /// </summary>
    void WaveFlailerPrince(float startTime, float fastforwardTime, Vector2 spawnPos, int cdIndex, int pieceIndex, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreatePrinceOfFlails(spawnPos, cdIndex, pieceIndex, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveScarecrowKing(float startTime, float fastforwardTime, Vector2 spawnPos, int cdIndex, int pieceIndex, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateScarecrowKing(spawnPos, cdIndex, pieceIndex, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveFlailerLV2(float startTime, float fastforwardTime, Vector2 pos, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateFlailer(PreFlailerLV2, pos, false, false, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveScarecrow(float startTime, float fastforwardTime, Vector2 pos, float shootDelay = 0.0001f, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateScarecrow(pos, shootDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Bat clusters start 15 units out along direction, given in degrees. WaveBatsDir has the same
    /// body.
    /// </summary>
    void WaveBats(float startTime, float fastforwardTime = -1, int attackDelay = 3, float direction = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, direction), attackDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveStartTimer(float startTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => StartTimer());
        AddWave(wave, fastforwardTime);
    }
    void WaveBatsDir(float startTime, float fastforwardTime = -1, int attackDelay = 3, float direction = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, direction), attackDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Same placement as WaveBatsDir, but it spawns the dark variant through CreateBatClusterDark.
    /// </summary>
    void WaveDarkBatsDir(float startTime, float fastforwardTime = -1, int attackDelay = 3, float direction = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBatClusterDark(Geom.ToVectorDeg(15, direction), attackDelay));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Two clusters on opposite sides, at spawnDir and spawnDir + 180, with attackDelay 0 and 1.
    /// For example, 45 gives 45 and 225.
    /// </summary>
    void WaveBatsDouble(float startTime, float fastforwardTime = -1, float spawnDir = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir), 0, clusterID));
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir + 180f), 1, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveBatsTripple(float startTime, float fastforwardTime = -1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        // Three clusters 120 degrees apart, at 130, 250 and 370 (the same as 10), with attack
        // delays 0, 1 and 2.
        float spawnDir = 130;
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir), 0, clusterID));
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir + 120), 1, clusterID));
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir + 240), 2, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Four clusters on the diagonals 45, 135, 225 and 315, with attack delays 0 to 3.
    /// </summary>
    void WaveBatsQuadruple(float startTime, float fastforwardTime = -1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        float spawnDir = 45;
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir), 0, clusterID));
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir + 90), 1, clusterID));
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir + 180), 2, clusterID));
        wave.AddAction(0f, () => CreateBatCluster(Geom.ToVectorDeg(15, spawnDir + 270), 3, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveDarkBats(float startTime, float skipTime, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateDarkBatCluster(clusterID));
        AddWave(wave, skipTime);
    }
    void WaveGoatSerpent(float startTime, float fastforwardTime = -1, int numSerpents = 4, int enemiesPerSerpent = 5, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGoatSerpents(numSerpents, enemiesPerSerpent, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveGoatSerpentPos(float startTime, float fastforwardTime, Vector2 pos, int enemiesPerSerpent = 5, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGoatSerpentPos(pos, enemiesPerSerpent, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveGoatBox(float startTime, float fastforwardTime, Vector2 pos, int rows, int columns, Vector2 spacing, float spawnLength, float spawnDirection, GoatAttackType attackType, float attackDir, float attackDelay, float attackInterval, bool isGhost = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGoatBox(pos, rows, columns, spacing, spawnLength, spawnDirection, attackType, attackDir, attackDelay, attackInterval, isGhost, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Goat phalanx: four single-column boxes of 5 goats alternate sides at x = ±2.75 with y of 0,
    /// 1, -1 and 0, half a second apart. The right-hand boxes use spawn direction 0 and attack
    /// toward 180; the left-hand boxes do the reverse.
    /// </summary>
    void WaveGoatPhallanx(float startTime, float fastforwardTime, Vector2 spacing, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGoatBox(new Vector2(2.75f, 0), 5, 1, spacing, 3, 0, GoatAttackType.Row, 180f, 1, 0, false, clusterID));
        wave.AddAction(0.5f, () => CreateGoatBox(new Vector2(-2.75f, 1), 5, 1, spacing, 3, 180, GoatAttackType.Row, 0, 1, 0, false, clusterID));
        wave.AddAction(1f, () => CreateGoatBox(new Vector2(2.75f, -1), 5, 1, spacing, 3, 0, GoatAttackType.Row, 180f, 1, 0, false, clusterID));
        wave.AddAction(1.5f, () => CreateGoatBox(new Vector2(-2.75f, 0), 5, 1, spacing, 3, 180, GoatAttackType.Row, 0, 1, 0, false, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Places a totem on dodge spot totemSpotID, then goat serpents one second later without a
    /// cluster ID.
    /// </summary>
    void WaveTotemSerpent(float startTime, float fastforwardTime = -1, int numSerpents = 4, int enemiesPerSerpent = 5, int totemSpotID = 0)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateTotem(dodgespots[totemSpotID]));
        wave.AddAction(1f, () => CreateGoatSerpents(numSerpents, enemiesPerSerpent));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// The totem comes first, then four grinders a quarter-second apart from 0.5 seconds on, at
    /// (±5, -3.5) and (±4, 4.5), all sharing the cluster ID.
    /// </summary>
    void WaveTotemGrinder(float startTime, float fastforwardTime = -1, int totemSpotID = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateTotem(dodgespots[totemSpotID], clusterID));
        wave.AddAction(0.5f, () => CreateGrinderCluster(new Vector2(5, -3.5f), 4, clusterID));
        wave.AddAction(0.75f, () => CreateGrinderCluster(new Vector2(-5, -3.5f), 4, clusterID));
        wave.AddAction(1f, () => CreateGrinderCluster(new Vector2(4, 4.5f), 4, clusterID));
        wave.AddAction(1.25f, () => CreateGrinderCluster(new Vector2(-4, 4.5f), 4, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// This overload builds a wave; the float start time selects it. The inner calls pass an int
    /// count first and so reach the CreateGoatSquare that spawns goats. The result is three squares
    /// of 32 goats with radii 5, 6.25 and 7.5 and square delays 0, 1 and 2.
    /// </summary>
    void CreateGoatSquare(float startTime, float fastforwardTime = -1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGoatSquare(32, 5, 0f, clusterID));
        wave.AddAction(0f, () => CreateGoatSquare(32, 6.25f, 1f, clusterID));
        wave.AddAction(0f, () => CreateGoatSquare(32, 7.5f, 2f, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveWyrmShield(float startTime, float fastforwardTime = -1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateWyrmShield(clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveGrinder(float startTime, float fastforwardTime, Vector2 pos, float attackLength = 4, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGrinderCluster(pos, attackLength, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Four grinders at once, at (±5, 3.25) and (±5, -3).
    /// </summary>
    void WaveGrinderQuad(float startTime, float fastforwardTime, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateGrinderCluster(new Vector2(5, 3.25f), 4, clusterID));
        wave.AddAction(0f, () => CreateGrinderCluster(new Vector2(-5, 3.25f), 4, clusterID));
        wave.AddAction(0f, () => CreateGrinderCluster(new Vector2(-5, -3), 4, clusterID));
        wave.AddAction(0f, () => CreateGrinderCluster(new Vector2(5, -3), 4, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveChester(float startTime, float fastforwardTime, Vector2 pos, ChesterType chestertype, int cdIndex, int pieceIndex, bool reverse = false)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateChester(cdIndex, pieceIndex, chestertype, pos, reverse, true));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// cdIndex, pieceIndex, length and vanishDelay go on to CreateChesterLoopDuLoop. vanishDelay
    /// defaults to 0, while the Classic calls pass 100 or 10000.
    /// </summary>
    void WaveChesterLoopDuLoop(float startTime, float fastforwardTime, Vector2 pos, int cdIndex, int pieceIndex, bool reverse, float length, float vanishDelay = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateChesterLoopDuLoop(cdIndex, pieceIndex, ChesterType.LoopDuLoop, pos, reverse, length, vanishDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveChesterVertical(float startTime, float fastforwardTime, Vector2 pos, int cdIndex, int pieceIndex, bool reverse, float vanishDelay = 1, int clusterID = -1)
    {

        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateChesterVertical(cdIndex, pieceIndex, ChesterType.Vertical, pos, reverse, vanishDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Circle Chester with a fixed start at (0, -100) and 15 passed after targetLength.
    /// targetLength defaults to 7.5, and the last Classic Catacombs call uses 4.5.
    /// </summary>
    void WaveChesterCircle(float startTime, float fastforwardTime, int cdIndex, int pieceIndex, int clusterID = -1, float targetLength = 7.5f)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateChesterCircle(cdIndex, pieceIndex, new Vector2(0, -100), targetLength, 15, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveChesterSquare(float startTime, float fastforwardTime, Vector2 pos, int cdIndex, int pieceIndex, bool reverse, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateChesterSquare(cdIndex, pieceIndex, pos, reverse, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// spotID must index dodgespots. The lookup sits inside the lambda, so a bad index only fails
    /// when the wave fires, not while the schedule is built.
    /// </summary>
    void WaveTotem(float startTime, float fastforwardTime, int spotID, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateTotem(dodgespots[spotID], clusterID));
        AddWave(wave, fastforwardTime);
    }

    /// <summary>
    /// Sets spawnNinjas, which CreateAsteroidAtPos then passes to every later asteroid's Init.
    /// </summary>
    void WaveNinjaAsteroid(float startTime, float fastforwardTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => StartNinjaAsteroids());
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Runs any action at startTime; Space uses it for EnterAsteroidField at 900.
    /// </summary>
    void WaveAction(float startTime, System.Action action)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, action);
        AddWave(wave, fastforwardTime);
    }
    void WaveNinjaPlatform(float startTime, float fastforwardTime, GameObject platform)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => SpawnNinjaPlatform(platform, 0));
        AddWave(wave, fastforwardTime);
    }
    void WaveNinjaDrill(float startTime, float fastforwardTime, Vector2 pos, int number, float length, float rot, int drillSource = 0, int clusterID = -1, bool addGolden = false)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => SpawnNinjaDrill(pos, length, rot, number, drillSource, clusterID, addGolden));
        AddWave(wave, fastforwardTime);
    }
    void WaveClearScreen(float startTime, float fastforwardTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => ShowClearScreen());
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Ends a stage and does nothing once the game is over. Otherwise it stops the music, clears
    /// asteroids only while the asteroid timer is above 0, and starts the cutscene and the
    /// manager's clear screen.
    /// </summary>
    public void ShowClearScreen()
    {
        if (!manager.gameover)
        {
            manager.master.music.StopMusic(true);

            if (asteroidDelay > 0) ClearAsteroids();

            cutscene.StartCutscene();
            manager.ClearScreen();
        }
    }

    void StartNinjaAsteroids()
    {
        spawnNinjas = true;
    }

    /// <summary>
    /// Sets the flag that Update checks each frame to step the asteroid field speed.
    /// </summary>
    void EnterAsteroidField()
    {
        space.EnteredAsteroidField = true;
    }

    [SerializeField] GameObject platformA;
    [SerializeField] GameObject platformB;

    /// <summary>
    /// Three ninjas sit on a 2.5 arc around the platform at 235, 270 and 305 degrees, appear 0.15
    /// seconds apart and each gets a spark. drillSource goes with drillSFX to the cluster's
    /// InitCluster.
    /// </summary>
    void SpawnNinjaPlatform(GameObject platform, int drillSource, int clusterID = -1)
    {
        EnemyClusterNinja spawnCluster = Instantiate(PreClusterNinja, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("NinjaPlatformCluster", manager, clusterID);
        spawnCluster.InitCluster(drillSFX, drillSource);

        spawnCluster.PlayNinjaAttack();
        for (int i = 0; i < 3; i++)
        {
            float angle = 235 + 35 * i;
            EnemyNinja newNinja = Instantiate(PreNinja, platform.transform.position.XY() + Geom.ToVectorDeg(2.5f, angle), Quaternion.identity);
            newNinja.Init(this, spawnCluster, null, 0, platform, i * 0.15f, 0.75f);
            newNinja.InitEnemy(manager, spawnCluster);
            manager.SparkFX(newNinja.transform.position);
        }
        spawnCluster.FinalizeCluster();

    }

    /// <summary>
    /// Ninjas spawn around spawnPos, which is 15 units from the origin along rot with pos not
    /// added. They teleport around platformPos, which is length units along rot from pos. Example:
    /// rot 0, length 6, pos zero puts them around (15, 0) and centres them on (6, 0).
    /// </summary>
    void SpawnNinjaDrill(Vector2 pos, float length, float rot, int number, int drillSource, int clusterID = -1, bool addGolden = false)
    {
        EnemyClusterNinja spawnCluster = Instantiate(PreClusterNinja, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("NinjaPlatformCluster", manager, clusterID);
        spawnCluster.InitCluster(drillSFX, drillSource);

        spawnCluster.PlayNinjaAttack();

        Vector2 spawnPos = Geom.ToVectorDeg(15, rot);
        Vector2 platformPos = pos + Geom.ToVectorDeg(length, rot);
        // With addGolden the count is fixed and number is ignored. Four ninjas sit at 45, 135, 225
        // and 315 degrees (percent 0, 0.25, 0.5, 0.75; delays 0 to 0.45), and a gold ninja spawns
        // at the centre with delay 0.6.
        if (addGolden)
        {
            for (float i = 0; i < 4; i++)
            {
                float percent = i / 4;
                float angle = 45 + percent * 360;
                EnemyNinja newNinja = Instantiate(PreNinja, spawnPos + Geom.ToVectorDeg(2.5f, angle), Quaternion.identity);
                newNinja.SetTeleportCenterPos(platformPos);
                newNinja.Init(this, PreClusterNinja, null, percent, null, i * 0.15f, 0.85f, 45);
                newNinja.InitEnemy(manager, spawnCluster);
            }
            EnemyNinja goldNinja = Instantiate(PreNinja, spawnPos, Quaternion.identity);
            goldNinja.SetTeleportCenterPos(platformPos);
            goldNinja.SetGold();

            goldNinja.Init(this, PreClusterNinja, null, 0, null, 0.6f, 0.75f);
            goldNinja.InitEnemy(manager, spawnCluster);
        }
        else
        {
            // Otherwise number ninjas are spaced evenly round a 2.5 circle. With 5 they sit at 0,
            // 72, 144, 216 and 288 degrees with delays 0 to 0.6. The float loop variable makes i /
            // number a float division.
            for (float i = 0; i < number; i++)
            {
                float percent = i / number;
                float angle = percent * 360;
                EnemyNinja newNinja = Instantiate(PreNinja, spawnPos + Geom.ToVectorDeg(2.5f, angle), Quaternion.identity);
                newNinja.SetTeleportCenterPos(platformPos);
                newNinja.Init(this, PreClusterNinja, null, percent, null, i * 0.15f, 0.75f);
                newNinja.InitEnemy(manager, spawnCluster);
            }
        }
        spawnCluster.FinalizeCluster();
    }

    void WaveFodderGhosts(float startTime, float fastforwardTime, int number, int rows, Vector2 center, float length, float direction, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateFodderGhosts(number, rows, center, length, direction, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveAsteroid(float startTime, float fastforwardTime, float delay = 15)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => StartAsteroids(delay));
        AddWave(wave, fastforwardTime);
    }
    void WaveAsteroidStop(float startTime, float fastforwardTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => StopAsteroids());
        AddWave(wave, fastforwardTime);
    }


    /// <summary>
    /// Sets asteroidDelay. ShowClearScreen clears asteroids only while this is above 0, and
    /// StopAsteroids and ClearAsteroids set it back to 0.
    /// </summary>
    void StartAsteroids(float delay = 15)
    {
        asteroidDelay = delay;
    }
    void StopAsteroids()
    {
        asteroidDelay = 0;
    }
    /// <summary>
    /// Always passes the LV0 prefab; CreateInvader itself switches to LV1 past index 64.
    /// </summary>
    void WaveInvader(float startTime, float fastforwardTime, Vector2 pos, InvaderMovePattern movepattern, int num, bool reverse, bool flipInvaders = false, bool isVertical = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvader(PreInvaderLV0, movepattern, pos, num, reverse, flipInvaders, isVertical, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveInvaderLine(float startTime, float fastforwardTime, int num, float dir, bool reverse = false, bool flipInvaders = false, bool isVertical = false, float moveDelay = 0.75f, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderLine(PreInvaderLV1, InvaderMovePattern.Line, false, num, dir, reverse, flipInvaders, isVertical, moveDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveInvaderLineRot(float startTime, float fastforwardTime, EnemyInvader preinvader, int num, float dir, bool reverse, bool flipInvaders = false, bool isVertical = false, float moveDelay = 0.75f, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderLine(preinvader, InvaderMovePattern.LineRotation, false, num, dir, reverse, flipInvaders, isVertical, moveDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveInvaderSpiral(float startTime, float fastforwardTime, int num, bool reverse = false, float moveDelay = 0.75f, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderSpiral(PreInvaderLV0, num, reverse, moveDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveInvaderCyclone(float startTime, float fastforwardTime, EnemyInvader preInvader, int num, bool reverse = false, float moveDelay = 0.75f, float dirOffset = 0, float lenghtOffset = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderCyclone(preInvader, num, reverse, moveDelay, dirOffset, lenghtOffset, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// This takes columns before rows but passes rows first to CreateInvaderBox, whose parameters
    /// are rows then columns, so each value reaches the parameter of the same name.
    /// </summary>
    void WaveInvaderBox(float startTime, float fastforwardTime, EnemyInvader PreInvader, Vector2 centerPos, float moveDir, int columns, int rows, float forceMoveDelay = -1, float moveDelay = 1, bool flipInvaders = false, bool isVertical = false, float spacing = 1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderBox(PreInvader, centerPos, moveDir, rows, columns, forceMoveDelay, moveDelay, flipInvaders, isVertical, spacing, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Same as WaveInvaderBox, but with the LV1 prefab and spacing fixed at 1.
    /// </summary>
    void WaveInvaderBoxLV1(float startTime, float fastforwardTime, Vector2 centerPos, float moveDir, int columns, int rows, float forceMoveDelay = -1, float moveDelay = 1, bool flipInvaders = false, bool isVertical = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderBox(PreInvaderLV1, centerPos, moveDir, rows, columns, forceMoveDelay, moveDelay, flipInvaders, isVertical, 1, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Rings of immune LV2 invaders; see CreateInvaderSurround.
    /// </summary>
    void WaveInvaderSurround(float startTime, float fastforwardTime, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateInvaderSurround(PreInvaderLV2, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveAsteroidOffcenter(float startTime, float fastforwardTime, float moveSpeed, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateAsteroidOffcenter(moveSpeed, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveAsteroidRandom(float startTime, float fastforwardTime, float spawnLength, float moveSpeed, bool addNinja = false, bool isOnFlames = false, float forceScale = -1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateAsteroidRandom(spawnLength, moveSpeed, addNinja, isOnFlames, forceScale, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveAsteroidAtPos(float startTime, float fastforwardTime, Vector2 pos, float moveSpeed, float moveDirection, bool addNinja = false, bool isOnFlames = false, float forceScale = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateAsteroidAtPos(pos, moveSpeed, moveDirection, addNinja, isOnFlames, forceScale));
        AddWave(wave, fastforwardTime);
    }
    void WaveAsteroidAtLength(float startTime, float fastforwardTime, Vector2 centerPos, float spawnLength, float spawnDirection, float moveSpeed, float moveDirection, bool addNinja = false, bool isOnFlames = false, float forceScale = -1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateAsteroidAtLength(centerPos, spawnLength, spawnDirection, moveSpeed, moveDirection, addNinja, isOnFlames, forceScale, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveChesterBubbleSerpent(float startTime, float fastforwardTime, int cdIndex, int pieceIndex, Vector2 pos)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateChesterBubbleSerpent(cdIndex, pieceIndex, pos));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Chester inside a bubble, guarded by a wheel of five pooled goats with radius 1.5; Chester's
    /// game object is passed to the wheel through SetGuard. goldenClusterId is incremented first so
    /// that each bubble gets a distinct name, and Chester is drawn at sort order 999.
    /// </summary>
    void CreateChesterBubbleSerpent(int cdIndex, int pieceIndex, Vector2 pos)
    {
        ClusterBubble spawnCluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
        goldenClusterId++;
        spawnCluster.Init("ChesterCluster" + goldenClusterId, manager);
        PlaySpawnSFX();

        Chester chester = Instantiate(manager.PreChester, pos, Quaternion.identity);
        chester.Init(manager, null, cdIndex, pieceIndex);
        chester.InitEnemy(manager, spawnCluster);
        chester.SetSortOrder(999);

        spawnCluster.PrepSerpentMove();
        spawnCluster.FinalizeCluster();

        EnemyClusterWheel wheelCluster = Instantiate(PreClusterWheel, pos, Quaternion.identity);
        wheelCluster.Init("WheelCluster", manager);
        for (int i = 0; i < 5; i++)
        {
            EnemyGoat newGoat = poolGoat.Get();
            newGoat.InitEnemy(manager, wheelCluster);
        }
        wheelCluster.SetRadius(1.5f);
        wheelCluster.SetGuard(chester.gameObject);

        wheelCluster.FinalizeCluster();
    }

    #region Create

    /// <summary>
    /// The totem appears 4.5 above its dodge spot and is given the spot itself.
    /// </summary>
    protected void CreateTotem(DodgeSpot spot, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("TotemCluster", manager, clusterID);
        EnemyTotem newEnemy = Instantiate(PreTotem, spot.transform.position + new Vector3(0, 4.5f), Quaternion.identity);
        newEnemy.Init(this, spot);
        newEnemy.InitEnemy(manager, spawnCluster);
        spawnCluster.FinalizeCluster();
    }

    /// <summary>
    /// Invader group for the move patterns of EnemyClusterInvaderV2. The cluster is parked at (0,
    /// -100), every invader spawns at pos, and each gets its index as a fraction i / num, for
    /// example 0, 0.1 ... 0.9 for 10 invaders.
    /// </summary>
    protected void CreateInvader(EnemyInvader preInvader, InvaderMovePattern movepattern, Vector2 pos, int num = 10, bool reverse = false, bool flipInvaders = false, bool isVertical = false, int clusterID = -1)
    {
        sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem(), 1, 1, 0);
        EnemyClusterInvaderV2 spawnCluster = Instantiate(PreClusterInvaderV2, new Vector2(0, -100), Quaternion.identity);
        spawnCluster.Init("ClusterInvader", manager, clusterID);
        spawnCluster.InitCluster(movepattern, pos, reverse, isVertical, flipInvaders);
        // Square uses LV0 whatever prefab was passed. From index 65 on, any pattern switches to
        // LV1, so counts of 65 or fewer use one prefab only.
        if (movepattern == InvaderMovePattern.Square) preInvader = PreInvaderLV0;
        for (int i = 0; i < num; i++)
        {
            if(i > 64)
                preInvader = PreInvaderLV1;
            EnemyInvader newEnemy = Instantiate(preInvader, pos, Quaternion.identity);
            newEnemy.Init(this, (float)i / num);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.FinalizeCluster();
    }
    protected void CreateInvaderBox(EnemyInvader preInvader,Vector2 centerPos ,float moveDir,int rows,int columns,float forceMoveDelay = -1,float moveWaitDelay = 1,bool flipInvaders = false, bool isVertical = false, float spacing = 1,int clusterID = -1)
    {
        EnemyClusterInvaderBox spawnCluster = Instantiate(PreClusterInvaderBox, centerPos, Quaternion.identity);
        spawnCluster.Init("ClusterInvader", manager, clusterID);
        // Flip depends on the box's side: a centre left of x = 0 flips the invaders, whatever flag
        // was passed in.
        flipInvaders = centerPos.x < 0;
        spawnCluster.InitCluster(moveDir, rows, columns, forceMoveDelay, moveWaitDelay, isVertical, flipInvaders, spacing);
        // Bob offsets start at Random(1f) and grow by 0.35 plus another Random(1f) per invader, so
        // neighbouring invaders bob out of step.
        float bobOffset = NumExtensions.Random(1f);
        for (int i = 0; i < rows * columns; i++)
        {
            EnemyInvader newEnemy = Instantiate(preInvader, new Vector2(0, -100), Quaternion.identity);
            newEnemy.Init(this, (float)i / rows * columns);
            newEnemy.InitEnemy(manager, spawnCluster);
            newEnemy.SetBobFactor(bobOffset);
            bobOffset += 0.35f + NumExtensions.Random(1f);
        }
        spawnCluster.FinalizeCluster();
    }
    /// <summary>
    /// Final space trap: up to seven rings of immune invaders fly in from radius 15 + i to radius 4
    /// + i, for ring i from 0 to 6, with every point shifted down 0.5. It also plays its sound,
    /// ends the asteroid field by clearing the flag and zeroing its speed, and calls SaveCombo.
    /// </summary>
    protected void CreateInvaderSurround(EnemyInvader preInvader, int clusterID = -1)
    {
        manager.sfx.PlayEnvironmentAOneShot(sfxInvaderSurround);
        space.EnteredAsteroidField = false;
        space.asteroidfieldspeed = 0;
        manager.P1.SaveCombo();
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("ClusterInvaderSurround", manager, clusterID);
        // Ring i has 25 + 5i slots (25 to 55, 280 in all) and its own random rotation. Only slots
        // whose target lies inside |x| < 10 and |y| < 5.5 get an invader. Ring 0's targets are at
        // most 4 from the shifted centre, so all 25 spawn, while the outer rings lose the points
        // outside that box.
        for (int i = 0; i < 7; i++)
        {
            int num = 25 + i * 5;
            float angleOffset = NumExtensions.Random(360f);
            for (int j = 0; j < num; j++)
            {
                float angle = (float)j / num * 360 + angleOffset;
                Vector2 posA = Geom.ToVectorDeg(15 + 1 * i, angle);
                Vector2 posB = Geom.ToVectorDeg(4 + 1 * i, angle);
                posA.y -= 0.5f;
                posB.y -= 0.5f;

                if (NumExtensions.Abs(posB.x) < 10 && NumExtensions.Abs(posB.y) < 5.5f)
                {
                    EnemyInvader newEnemy = Instantiate(preInvader, new Vector2(0, -100), Quaternion.identity);
                    newEnemy.Init(this, NumExtensions.Random(2f));
                    newEnemy.InitEnemy(manager, spawnCluster);
                    // Each invader starts at its outer point, is aimed at its inner point, and is
                    // flipped when that target is left of x = 0.
                    newEnemy.Immune();
                    newEnemy.transform.position = posA;
                    newEnemy.SetPos(posA);
                    newEnemy.SetTargetPos(posB);
                    newEnemy.SetFlip(posB.x < 0);
                }
            }
        }

        spawnCluster.FinalizeCluster();
    }
    /// <summary>
    /// All line invaders start at (0, -100). InitLine receives the move delay only after they have
    /// been added to the cluster.
    /// </summary>
    protected void CreateInvaderLine(EnemyInvader preInvader, InvaderMovePattern movepattern, bool startTop, int num = 10, float attackDir = -1, bool reverse = false, bool flipInvaders = false, bool isVertical = false, float moveDelay = 0.75f, int clusterID = -1)
    {
        sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
        EnemyClusterInvader spawnCluster = Instantiate(PreClusterInvader, new Vector2(0, -100), Quaternion.identity);
        spawnCluster.Init("ClusterInvader", manager, clusterID);
        spawnCluster.InitCluster(movepattern, reverse, attackDir, isVertical, flipInvaders);

        for (int i = 0; i < num; i++)
        {
            EnemyInvader newEnemy = Instantiate(preInvader, new Vector2(0, -100), Quaternion.identity);
            newEnemy.Init(this, (float)i / num);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.InitLine(moveDelay);

        spawnCluster.FinalizeCluster();
    }
    protected void CreateInvaderSpiral(EnemyInvader preInvader, int num = 50, bool reverse = false, float moveDelay = 0.75f, int clusterID = -1)
    {
        sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
        EnemyClusterInvader spawnCluster = Instantiate(PreClusterInvader, new Vector2(0, -100), Quaternion.identity);
        spawnCluster.Init("ClusterInvader", manager, clusterID);
        spawnCluster.InitCluster(InvaderMovePattern.Spiral, reverse, -1);

        for (int i = 0; i < num; i++)
        {
            EnemyInvader newEnemy = Instantiate(preInvader, new Vector2(0, -100), Quaternion.identity);
            newEnemy.Init(this, (float)i / num);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.InitLine(moveDelay);

        spawnCluster.FinalizeCluster();
    }
    /// <summary>
    /// Cyclone cluster. dirOffset and lengthOffset reach InitCyclone after the invaders are added;
    /// Space runs three cyclones with lengthOffset 0, 1.5 and 3.
    /// </summary>
    protected void CreateInvaderCyclone(EnemyInvader preinvader, int num = 50, bool reverse = false, float moveDelay = 0.75f, float dirOffset = 0, float lengthOffset = 0, int clusterID = -1)
    {
        sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
        EnemyClusterInvader spawnCluster = Instantiate(PreClusterInvader, new Vector2(0, -100), Quaternion.identity);
        spawnCluster.Init("ClusterInvader", manager, clusterID);
        spawnCluster.InitCluster(InvaderMovePattern.Cyclone, reverse, -1);

        for (int i = 0; i < num; i++)
        {
            EnemyInvader newEnemy = Instantiate(preinvader, new Vector2(0, -100), Quaternion.identity);
            newEnemy.Init(this, (float)i / num);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.InitCyclone(moveDelay, lengthOffset, dirOffset);


        spawnCluster.FinalizeCluster();
    }

    /// <summary>
    /// Places an asteroid 10 units behind its target along the move direction, so that it travels
    /// toward pos. For example, moveDirection 135 spawns it 10 out along 315 from pos.
    /// </summary>
    protected void CreateAsteroidAtPos(Vector2 pos, float moveSpeed, float moveDirection, bool addNinja = false, bool isOnFlames = false, float forceScale = -1, int clusterID = -1)
    {
        Asteroid newAsteroid = Instantiate(PreAsteroidLarge, pos + Geom.ToVectorDeg(10, moveDirection + 180), Quaternion.identity);
        // Scale is 0.7 plus Random(0.3f) unless a positive forceScale overrides it; the off-centre
        // asteroids force 0.5.
        float rndScale = 0.7f + NumExtensions.Random(0.3f);
        if (forceScale > 0) rndScale = forceScale;
        newAsteroid.Init(this, asteroidDepth, moveSpeed, moveDirection, rndScale, spawnNinjas, clusterID);
        newAsteroid.SetTargetPos(pos);
        asteroids.Add(newAsteroid);
        // Each asteroid gets a depth 100 above the previous one, starting from 1000, and is kept
        // in asteroids so it can be cleared later.
        asteroidDepth += 100;

        // With addNinja, a cluster of five ninjas rides this asteroid. drillIndex cycles 0, 1, 2,
        // 0 ..., so consecutive ninja asteroids use different drill sources.
        if (addNinja)
        {
            EnemyClusterNinja spawnCluster = Instantiate(PreClusterNinja, Vector2.zero, Quaternion.identity);
            spawnCluster.Init("NinjaCluster", manager, clusterID);
            spawnCluster.InitCluster(drillSFX, drillIndex);
            drillIndex++;
            if (drillIndex > 2) drillIndex = 0;
            for (int i = 0; i < 5; i++)
            {
                float percent = i / 5f;
                EnemyNinja newNinja = Instantiate(PreNinja, new Vector2(0, -100), Quaternion.identity);
                newNinja.Init(this, spawnCluster, newAsteroid, percent, null, 0f);
                newNinja.InitEnemy(manager, spawnCluster);
            }

            newAsteroid.SetSpeed(moveSpeed);
            newAsteroid.SetNinja();
            spawnCluster.FinalizeCluster();
        }
    }
    /// <summary>
    /// The spawn point is center plus spawnLength along spawnDirection; the rest is
    /// CreateAsteroidAtPos.
    /// </summary>
    protected void CreateAsteroidAtLength(Vector2 center, float spawnLength, float spawnDirection, float moveSpeed, float moveDirection, bool addNinja = false, bool isOnFlames = false, float forceScale = -1, int clusterID = -1)
    {
        Vector2 pos = center + Geom.ToVectorDeg(spawnLength, spawnDirection);
        CreateAsteroidAtPos(pos, moveSpeed, moveDirection, addNinja, isOnFlames, forceScale, clusterID);
    }
    /// <summary>
    /// Each call turns asteroidDirection by 90 plus Slingr(15f), so successive asteroids come from
    /// rotating sides. The asteroid then moves along asteroidDirection + 180 with its own jitter,
    /// back across the middle.
    /// </summary>
    protected void CreateAsteroidRandom(float spawnLength, float moveSpeed, bool addNinja = false, bool isOnFlames = false, float forceScale = -1, int clusterID = -1)
    {
        asteroidDirection += 90 + NumExtensions.Slingr(15f);
        Vector2 pos = Geom.ToVectorDeg(spawnLength, asteroidDirection);
        float moveDirection = asteroidDirection + 180 + NumExtensions.Slingr(15f);
        CreateAsteroidAtPos(pos, moveSpeed, moveDirection, addNinja, isOnFlames, forceScale, clusterID);
    }
    /// <summary>
    /// Off-centre pass. The asteroid starts 6 out along asteroidDirection and moves at the angle
    /// Geom.DegAngle gives from there to a point 6 plus Random(3f) out at asteroidDirection + 90.
    /// It always carries ninjas, is marked on flames and has scale 0.5.
    /// </summary>
    protected void CreateAsteroidOffcenter(float moveSpeed, int clusterID = -1)
    {
        asteroidDirection += 90 + NumExtensions.Slingr(15f);
        Vector2 pos = Geom.ToVectorDeg(6, asteroidDirection);

        Vector2 offsetPos = Geom.ToVectorDeg(6 + NumExtensions.Random(3f), asteroidDirection + 180 - 90);
        float moveDirection = Geom.DegAngle(pos, offsetPos);

        CreateAsteroidAtPos(pos, moveSpeed, moveDirection, true, true, 0.5f, clusterID);
    }

    /// <summary>
    /// Chain-A-Rang on a dodge spot without an offset or bubble; the overload further down adds
    /// both.
    /// </summary>
    protected void CreateChainaRang(DodgeSpot spot, bool aimHigh, float shootdelay = 1, bool stationary = false, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("ChainarangCluster", manager, clusterID);
        ChainARang newEnemy = Instantiate(PreChainaRang, new Vector2(0, -100), Quaternion.identity);
        newEnemy.Init(this, spot, aimHigh, shootdelay, stationary);
        newEnemy.InitEnemy(manager, spawnCluster);
        spawnCluster.FinalizeCluster();
    }

    // WAVE SPAWNING FUNCTIONS

    void WaveGoatSpiral(float startTime, float fastforward = -1, int num = 60, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateGoatSpiral(num, clusterID));
        AddWave(wave, fastforward);
    }
    /// <summary>
    /// Every builder ends here. FinalizeWave receives the fast-forward value and the wave is
    /// appended, so list order follows call order; that order decides which completed wave
    /// CheckEnemySpawn finds first.
    /// </summary>
    void AddWave(EnemyWave wave, float fastforwardTime)
    {
        wave.FinalizeWave(fastforwardTime);
        waves.Add(wave);
    }
    /// <summary>
    /// Used after a checkpoint has moved waveTime forward. It removes every wave whose start time
    /// is earlier than waveTime, so sections already passed never spawn, while a wave starting
    /// exactly at waveTime is kept. The foreach restarts after each removal because changing the
    /// list during enumeration would throw. Nothing happens while waveTime is 0.
    /// </summary>
    void PurgeSkip()
    {
        if (waveTime > 0)
        {
            bool purging = true;
            while (purging)
            {
                purging = false;
                foreach (EnemyWave wave in waves)
                {
                    if (wave.GetTime() < waveTime)
                    {
                        waves.Remove(wave);
                        purging = true;
                        break;
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Advances the schedule once per frame. waveTime grows by Time.deltaTime times the manager's
    /// time factor, so slowed time also slows the schedule. Each wave is checked against the clock
    /// and its due actions are drained. The first wave reporting WaveComplete ends the scan and is
    /// removed after the loop, so at most one wave is removed per frame.
    /// </summary>
    protected override void CheckEnemySpawn()
    {
        // obtainDelay keeps running down even after LevelComplete, and a pending fast-forward
        // waits for it to reach 0.
        obtainDelay -= manager.deltatime;

        if (LevelComplete) return;

        waveTime += (Time.deltaTime * manager.GetTimeFactor());

        if (waves.Count > 0)
        {
            EnemyWave currentWave = null;

            foreach (EnemyWave wave in waves)
            {
                EnemyWaveType type = wave.CheckSpawn(waveTime);
                // A completed wave with a positive fastforwardTime arms the jump and stores its
                // target. The loop breaks here, so waves later in the list are not checked this
                // frame.
                if (type == EnemyWaveType.WaveComplete)
                {
                    currentWave = wave;
                    if (wave.fastforwardTime > 0)
                    {
                        waitForFastforward = true;
                        fastforwardTime = wave.fastforwardTime;
                    }
                    break;
                }
                // Several actions can fall due together, such as the four grinders at offset 0 in
                // WaveGrinderQuad. The loop keeps calling CheckSpawn while it reports Action, so
                // all of them fire this frame.
                while (type == EnemyWaveType.Action)
                {
                    type = wave.CheckSpawn(waveTime);
                }

                // A later wave reporting any activity cancels the pending jump. The jump happens
                // only when no "Enemy" or "PlatePiece" objects remain and the obtain delay has run
                // out.
                if(waitForFastforward)
                {
                    if (type != EnemyWaveType.None)
                    {
                        waitForFastforward = false;
                    }
                    else
                    {
                        // FindGameObjectsWithTag scans the whole scene, so these counts run only
                        // while a jump is pending and the wave reported nothing.
                        int enemies = GameObject.FindGameObjectsWithTag("Enemy").Length;
                        int plate = GameObject.FindGameObjectsWithTag("PlatePiece").Length;
                        if (enemies <= 0 && plate <= 0 && obtainDelay <= 0)
                        {
                            waitForFastforward = false;
                            FastForward(fastforwardTime);
                        }
                    }
                }
            }

            // Removed after the loop, because removing inside the foreach would invalidate it.
            if (currentWave != null)
            {
                waves.Remove(currentWave);
            }
        }
    }

    #region outdated enemies
    /// <summary>
    /// Ring of number fodder at a random rotation, 4 plus Random(1f) from the centre, with HP
    /// forced to 1. flip starts true and is toggled before each use, so the first fodder gets false
    /// and the rest alternate.
    /// </summary>
    protected void CreateFodderCircle(EnemyFodder PreFodder, int number = 3)
    {
        Vector2 center = Vector2.zero;
        float offset = NumExtensions.Random(360f);
        float distance = 4 + NumExtensions.Random(1f);
        bool flip = true;

        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        spawnCluster.Init("FodderCircleCluster", manager);
        for (int i = 0; i < number; i++)
        {
            float angle = i / (float)number * 360;
            flip = !flip;
            Vector2 pt = center + Geom.ToVectorDeg(distance, offset + angle);
            EnemyFodder newEnemy = Instantiate<EnemyFodder>(PreFodder, pt, Quaternion.identity);
            newEnemy.InitSpawn(manager, distance, offset + angle, flip);
            newEnemy.InitEnemy(manager, spawnCluster);
            newEnemy.HP = 1;
        }
    }
    /// <summary>
    /// Wheel cluster 12 out at a random angle, using FollowSavant at speed 0.01. Its fodder guard
    /// the cluster object and spawn 0.8 from the origin at even angles; 4 fodder sit at 0, 90, 180
    /// and 270.
    /// </summary>
    protected void CreateFodderWheel(int number = 4)
    {
        float angle = NumExtensions.Random(360f);
        Vector3 pos = Geom.ToVector3Deg(12, angle, 0);
        EnemyClusterMove spawnCluster = Instantiate<EnemyClusterMove>(PreClusterMove, pos, Quaternion.identity);
        spawnCluster.Init("FodderWheelCluster", manager);
        spawnCluster.movepattern = ClusterMovePattern.FollowSavant;
        spawnCluster.movespeed = 0.01f;
        for (int i = 0; i < number; i++)
        {
            float angle2 = i / (float)number * 360;
            float length = 0.8f;
            EnemyFodder newEnemy = Instantiate<EnemyFodder>(manager.PreFodderGuard, Geom.ToVectorDeg(length, angle2), Quaternion.identity);
            newEnemy.InitSpawn(manager, 0.7f, angle2, true);
            newEnemy.InitEnemy(manager, spawnCluster);
            newEnemy.GuardedObject = spawnCluster.gameObject;
            newEnemy.SetMoveAngle(angle2);
            newEnemy.IsSmooth = true;
            newEnemy.HP = 1;
        }
    }
    /// <summary>
    /// Wheel of number enemies 15 out in a random direction, all spawned at the cluster's position.
    /// CreateEnemyWheelDirection below does the same at radius 12 in a given direction.
    /// </summary>
    protected void CreateEnemyWheel(EnemyBase PreEnemy, int number = 5)
    {
        float angle = NumExtensions.Random(360f);
        Vector3 pos = Geom.ToVector3Deg(15, angle, 0);
        EnemyClusterWheel spawnCluster = Instantiate<EnemyClusterWheel>(PreClusterWheel, pos, Quaternion.identity);
        spawnCluster.Init("WheelCluster", manager);
        for (int i = 0; i < number; i++)
        {
            EnemyBase newEnemy = Instantiate(PreEnemy, spawnCluster.transform.position, Quaternion.identity);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.FinalizeCluster();
    }
    protected void CreateEnemyWheelDirection(EnemyBase PreEnemy, int number = 5, float direction = 0)
    {
        float angle = direction;
        Vector3 pos = Geom.ToVector3Deg(12, angle, 0);
        EnemyClusterWheel spawnCluster = Instantiate<EnemyClusterWheel>(PreClusterWheel, pos, Quaternion.identity);
        spawnCluster.Init("WheelCluster", manager);
        for (int i = 0; i < number; i++)
        {
            EnemyBase newEnemy = Instantiate(PreEnemy, spawnCluster.transform.position, Quaternion.identity);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.FinalizeCluster();
    }

    /// <summary>
    /// One wheel every angleIncrement degrees round a radius-12 circle, offset by startAngle.
    /// WaveChainaRangWheels uses (45, 90, 5), which gives four wheels at 45, 135, 225 and 315 with
    /// 5 goats each, 20 in all. angleIncrement must be positive for the loop to end.
    /// </summary>
    void CreateGoatWheel(float startAngle, float angleIncrement, int enemiesPerWheel, int clusterID = -1)
    {
        float radius = 12;

        for(float angle = 0; angle < 360; angle += angleIncrement)
        {
            Vector3 pos = Geom.ToVector3Deg(radius, angle + startAngle, 0);
            EnemyClusterWheel spawnCluster = Instantiate(PreClusterWheel, pos, Quaternion.identity);
            spawnCluster.Init("WheelCluster", manager, clusterID);
            spawnCluster.SetInitSpeed(0.35f, 0.01f);
            spawnCluster.SetMoveSpeed(0.005f);
            Vector3 position = spawnCluster.transform.position;
            for (int i = 0; i < enemiesPerWheel; i++)
            {
                EnemyGoat newGoat = poolGoat.Get();
                newGoat.transform.position = position;
                newGoat.SetPos(position);
                newGoat.HP = 1;
                newGoat.InitEnemy(manager, spawnCluster);
                manager.SparkFX(position);
            }
            spawnCluster.FinalizeCluster();
        }
    }

    /// <summary>
    /// The wheel spawns length + 5 out along direction and is given the point at length as its
    /// target. For example, length 7.5 at direction 0 spawns at (12.5, 0) with target (7.5, 0). The
    /// spawn sound plays once, after FinalizeCluster.
    /// </summary>
    void CreateGoatWheelTarget(int num, float length, float direction, float radius = 0.75f, float attackDelay = 3, bool reverse = false, float moveSpeed = 0.005f, int clusterID = -1)
    {
        Vector3 pos = Geom.ToVector3Deg(length, direction, 0);
        Vector3 posMove = Geom.ToVector3Deg(length + 5, direction, 0);
        EnemyClusterWheel spawnCluster = Instantiate(PreClusterWheel, posMove, Quaternion.identity);
        spawnCluster.Init("WheelCluster", manager, clusterID);
        spawnCluster.SetMoveSpeed(moveSpeed);
        for (int i = 0; i < num; i++)
        {
            poolGoat.Get().InitEnemy(manager, spawnCluster);
        }
        spawnCluster.InitTarget(pos);
        spawnCluster.SetRadius(radius);
        spawnCluster.SetPulse();
        spawnCluster.SetAttackDelay(attackDelay);
        spawnCluster.SetReverse(reverse);
        spawnCluster.FinalizeCluster();

        PlaySpawnSFX();
    }
    /// <summary>
    /// Eight target wheels 45 degrees apart, starting at direction, each with num goats and its own
    /// spawn sound. Classic's three calls at 41000 use lengths 7.5, 8.5 and 9.5 with starts 0, 15
    /// and 30.
    /// </summary>
    void CreateGoatWheelCircle(int num, float length, float direction, float radius = 0.75f, float attackDelay = 3, bool reverse = false, float moveSpeed = 0.005f, int clusterID = -1)
    {
        for (int i = 0; i < 8; i++)
        {
            float angle = direction + i * 45;
            Vector3 pos = Geom.ToVector3Deg(length, angle, 0);
            Vector3 posMove = Geom.ToVector3Deg(length + 5, angle, 0);
            EnemyClusterWheel spawnCluster = Instantiate(PreClusterWheel, posMove, Quaternion.identity);
            spawnCluster.Init("WheelCluster", manager, clusterID);
            spawnCluster.SetMoveSpeed(moveSpeed);
            for (int j = 0; j < num; j++)
            {
                poolGoat.Get().InitEnemy(manager, spawnCluster);
            }
            spawnCluster.InitTarget(pos);
            spawnCluster.SetRadius(radius);
            spawnCluster.SetPulse();
            spawnCluster.SetAttackDelay(attackDelay);
            spawnCluster.SetReverse(reverse);
            spawnCluster.FinalizeCluster();

            PlaySpawnSFX();
        }
    }

    /// <summary>
    /// Serpents are spaced evenly round radius 12; 4 of them sit at 0, 90, 180 and 270. Each
    /// serpent's goats all start stacked on its point with HP 2, and InitEnemyList runs after they
    /// are added.
    /// </summary>
    protected void CreateGoatSerpents(int serpents, int enemies, int clusterID = -1)
    {
        float offsetAngle = 360f / serpents;
        for (int j = 0; j < serpents; j++)
        {
            float angle = offsetAngle * j;
            Vector3 pos = Geom.ToVector3Deg(12, angle, 0);
            EnemyClusterSerpent spawnCluster = Instantiate<EnemyClusterSerpent>(PreClusterSerpent, pos, Quaternion.identity);
            spawnCluster.Init("ClusterSerpent", manager, clusterID);
            for (int i = 0; i < enemies; i++)
            {
                EnemyGoat newEnemy = poolGoat.Get();
                newEnemy.transform.position = pos;
                newEnemy.SetPos(pos);
                newEnemy.InitEnemy(manager, spawnCluster);
                newEnemy.HP = 2;
                manager.SparkFX(pos);
            }

            spawnCluster.InitEnemyList();
        }

    }
    /// <summary>
    /// Single serpent 12 out, on a side given by 90 × Random(4) plus Slingr(5f) jitter.
    /// </summary>
    protected void CreateGoatSerpent(int number = 9)
    {
        float angle = 90 * NumExtensions.Random(4) + NumExtensions.Slingr(5f);
        Vector3 pos = Geom.ToVector3Deg(12, angle, 0);
        EnemyClusterSerpent spawnCluster = Instantiate<EnemyClusterSerpent>(PreClusterSerpent, pos, Quaternion.identity);
        spawnCluster.Init("ClusterSerpent", manager);
        for (int i = 0; i < number; i++)
        {
            EnemyGoat newEnemy = poolGoat.Get();
            newEnemy.transform.position = pos;
            newEnemy.SetPos(pos);
            newEnemy.HP = 2;
            newEnemy.InitEnemy(manager, spawnCluster);
            manager.SparkFX(pos);
        }

        spawnCluster.InitEnemyList();
    }
    protected void CreateGoatSerpentPos(Vector2 pos, int number = 9, int clusterID = -1)
    {
        EnemyClusterSerpent spawnCluster = Instantiate<EnemyClusterSerpent>(PreClusterSerpent, pos, Quaternion.identity);
        spawnCluster.Init("ClusterSerpent", manager, clusterID);
        for (int i = 0; i < number; i++)
        {
            EnemyGoat newEnemy = poolGoat.Get();
            newEnemy.transform.position = pos;
            newEnemy.SetPos(pos);
            newEnemy.HP = 2;
            newEnemy.InitEnemy(manager, spawnCluster);
            manager.SparkFX(pos);
        }

        spawnCluster.InitEnemyList();
    }
    /// <summary>
    /// Encroach cluster of pooled goats parked at (0, -100) with HP 1.
    /// </summary>
    protected void CreateGoatSpiral(int number = 30, int clusterID = -1)
    {

        EnemyClusterEncrouch spawnCluster = Instantiate(PreClusterEncrouch, Vector3.zero, Quaternion.identity);
        spawnCluster.Init("ClusterEncrouch", manager, clusterID);
        for (int i = 0; i < number; i++)
        {
            EnemyGoat newEnemy = poolGoat.Get();
            newEnemy.transform.position = new Vector3(0, -100);
            newEnemy.SetPos(new Vector3(0, -100));
            newEnemy.HP = 1;
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.FinalizeCluster();
    }


    /// <summary>
    /// The circle settings are applied after the enemies are added and before FinalizeCluster.
    /// </summary>
    protected void CreateEnemyCircle(EnemyBase PreEnemy, int number = 8, float delay = 0, float radiusBorder = 5, float rotation = 0, float rotationSpeed = 0.1f)
    {
        EnemyClusterCircle spawnCluster = Instantiate(PreClusterCircle, Vector3.zero, Quaternion.identity);
        spawnCluster.Init("ClusterCircle", manager);
        for (int i = 0; i < number; i++)
        {
            EnemyBase newEnemy = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.CircleDelay = delay;
        spawnCluster.rotation = rotation;
        spawnCluster.rotationSpeed = rotationSpeed;
        spawnCluster.RadiusBorder = radiusBorder;
        spawnCluster.FinalizeCluster();
    }
    #endregion

    /// <summary>
    /// Depth for the next asteroid; CreateAsteroidAtPos raises it by 100 each time.
    /// </summary>
    private int asteroidDepth = 1000;

    /// <summary>
    /// Starts the samurai fight. The intro is skipped when resuming from the BossSamurai
    /// checkpoint, unless the player came from stage select, which forces the intro and consumes
    /// that flag. Checkpoint, achievement, stage flag and split info are recorded before the boss
    /// spawns at (0, 12).
    /// </summary>
    private void CreateBossSamurai(float timeToFastforward)
    {
        skipSamuraiIntro = GameInfo.checkpointID == CheckPointID.BossSamurai;
        if (GameInfo.comingFromStageSelect)
        {
            skipSamuraiIntro = false;
            GameInfo.comingFromStageSelect = false;
        }

        manager.SetCheckpoint(CheckPointID.BossSamurai, false);
        manager.UnlockAchievement("ascent");

        GameInfo.AddStageFlag("bossSamurai");
        AutosplitData.SetStageInfo(8, "Samurai Fight");

        manager.IsBossFight = true;
        Vector3 spawnPos = new Vector3(0, 12);
        BossSamuraiEndless newBoss = Instantiate(PreSamurai, spawnPos, Quaternion.identity);
        newBoss.InitBoss(manager, this, bosshud);
        newBoss.InitSamurai(dodgespots);
        newBoss.SetTimeToFastforward(timeToFastforward);
        // Only a played intro starts the cutscene and pins the camera focus to its current height.
        if(!skipSamuraiIntro)
        {
            cutscene.StartCutscene();
            camOrigY = Camera.main.transform.position.y;
           
            manager.FocusPoint.SetFocusTarget(new Vector2(0, camOrigY), 0.05f);
        }
    }

    /// <summary>
    /// Starts the laser shark fight. Checkpoint, flag, achievement and split info come first, then
    /// the combo is saved outside Classic and the shark manager is created. The elevator is aimed
    /// at 0 with a delay of 20 before its next random swing, and the shark intro state and camera
    /// focus are set up.
    /// </summary>
    private void CreateBossLaserShark(float timefastforward)
    {
        manager.SetCheckpoint(CheckPointID.BossLasersharks, false);
        manager.IsBossFight = true;
        GameInfo.AddStageFlag("bossLasersharks");
        manager.UnlockAchievement("assembly");
        AutosplitData.SetStageInfo(4, "Lasershark Fight");

        if (!GameInfo.isClassic)
        {
            manager.P1.SaveCombo();
        }
        Instantiate(PreSharkManager, Vector2.zero, Quaternion.identity).InitBoss(manager, this, bosshud);
        elevatorDirectionTarget = 0;
        elevatorDirectionDelay = 20;

        cutscene.StartCutscene();
        sharkIntro = true;
        sharkCamDelay = 1;
        sharkCamFactor = 0;
        camOrigY = Camera.main.transform.position.y;
        manager.FocusPoint.SetFocusTarget(new Vector2(0, camOrigY), 0.05f);
    }
    /// <summary>
    /// Public flags, set in CreateBossAntiAlchemist and CreateBossSamurai.
    /// </summary>
    [HideInInspector] public bool skipValchemistIntro;
    [HideInInspector] public bool skipSamuraiIntro;
    /// <summary>
    /// Starts the Valchemist fight with the same skip rule as the samurai: the BossValchemist
    /// checkpoint skips the intro and stage select forces it. Lommelykt is turned off before the
    /// boss spawns at (0, 8), and the skip flag reaches the boss before InitBoss.
    /// </summary>
    private void CreateBossAntiAlchemist(float timefastforward)
    {
        skipValchemistIntro = GameInfo.checkpointID == CheckPointID.BossValchemist;
        if (GameInfo.comingFromStageSelect)
        {
            skipValchemistIntro = false;
            GameInfo.comingFromStageSelect = false;
        }
        AutosplitData.SetStageInfo(6, "Valchemist Fight");
        manager.SetCheckpoint(CheckPointID.BossValchemist, false);
        manager.UnlockAchievement("catacombs");
        GameInfo.AddStageFlag("bossValchemist");

        manager.IsBossFight = true;
        if (!GameInfo.isClassic)
        {
            manager.P1.SaveCombo();
        }
        Lommelykt.TurnOff();
        BossAntiAlchemist newBoss = Instantiate(PreAntiAlchemist, new Vector3(0, 8), Quaternion.identity);
        newBoss.SetSkipIntro(skipValchemistIntro);
        newBoss.InitBoss(manager, this, bosshud);
    }

    /// <summary>
    /// Square cluster of number pooled goats with HP 1, parked at (0, -100); radius and delay are
    /// set before FinalizeCluster.
    /// </summary>
    protected void CreateGoatSquare(int number = 16, float squareRadius = 5, float squareDelay = 0, int clusterID = -1)
    {
        EnemyClusterSquare spawnCluster = Instantiate(PreClusterSquare, Vector3.zero, Quaternion.identity);
        spawnCluster.Init("ClusterSquare", manager, clusterID);
        for (int i = 0; i < number; i++)
        {
            EnemyGoat newEnemy = poolGoat.Get();
            newEnemy.transform.position = new Vector3(0, -100);
            newEnemy.SetPos(new Vector3(0, -100));
            newEnemy.HP = 1;
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        spawnCluster.SquareRadius = squareRadius;
        spawnCluster.SquareDelay = squareDelay;
        spawnCluster.FinalizeCluster();
    }
    /// <summary>
    /// The cluster sits at the passed point. A non-stationary flailer then gets a new y from
    /// Slingr(3f), so only stationary flailers keep the given y.
    /// </summary>
    protected void CreateFlailer(EnemyFlailer PreEnemy, Vector2 spawnPos, bool isFirst, bool isStationary = false, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, spawnPos, Quaternion.identity);
        spawnCluster.Init("FlailCluster", manager, clusterID);
        if (!isStationary)
            spawnPos.y = NumExtensions.Slingr(3f);

        EnemyFlailer newEnemy = Instantiate(PreEnemy, spawnPos, Quaternion.identity);
        newEnemy.InitEnemy(manager, spawnCluster);
        newEnemy.Init(this, isFirst, isStationary);
        spawnCluster.FinalizeCluster();
    }
    /// <summary>
    /// A flailer made into the Prince with InitPrince and given cdIndex and pieceIndex through
    /// InitCD. The boss glow attaches to it, and five sparks form a ring of radius 0.15 around the
    /// spawn point, 72 degrees apart.
    /// </summary>
    private void CreatePrinceOfFlails(Vector2 spawnPos, int cdIndex, int pieceIndex, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        spawnCluster.Init("ClusterPrince", manager, clusterID);
        EnemyFlailer newEnemy = Instantiate(PreFlailer, (Vector3)spawnPos, Quaternion.identity);
        newEnemy.InitEnemy(manager, spawnCluster);
        newEnemy.Init(this, false, false);
        newEnemy.InitPrince(null, 0, false, 120);
        newEnemy.InitCD(cdIndex, pieceIndex);
        bossGlow.Appear(newEnemy.gameObject);

        for (int i = 0; i < 5; i++)
        {
            manager.SparkFX(spawnPos + Geom.ToVectorDeg(0.15f, 72 * i));
        }
        spawnCluster.FinalizeCluster();
    }

    /// <summary>
    /// A scarecrow made into the king with InitKing and InitCD, with the boss glow attached; its
    /// cluster sits at the origin.
    /// </summary>
    private void CreateScarecrowKing(Vector2 spawnPos, int cdIndex, int pieceIndex, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("ClusterKing", manager, clusterID);
        EnemyScarecrow newEnemy = Instantiate(PreScarecrow, spawnPos, Quaternion.identity);
        newEnemy.InitEnemy(manager, spawnCluster);
        newEnemy.Init(this, 0.0001f);
        newEnemy.InitKing(null);
        newEnemy.InitCD(cdIndex, pieceIndex);
        bossGlow.Appear(newEnemy.gameObject);
    }
    protected void CreateScarecrow(Vector2 spawnPos, float shootDelay = 0.0001f, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, spawnPos, Quaternion.identity);
        spawnCluster.Init("ClusterScarecrow", manager, clusterID);
        EnemyScarecrow newEnemy = Instantiate(PreScarecrow, spawnPos, Quaternion.identity);
        newEnemy.InitEnemy(manager, spawnCluster);
        newEnemy.Init(this, shootDelay);
        spawnCluster.FinalizeCluster();
    }

    /// <summary>
    /// Five crystal bats are added to the cluster before the cluster's own Init receives the attack
    /// delay, and FinalizeCluster comes last. Returns the cluster.
    /// </summary>
    public EnemyClusterBat CreateBatCluster(Vector2 spawnPos, int attackDelay = 3, int clusterID = -1)
    {
        EnemyClusterBat spawnCluster = Instantiate(PreClusterBat, spawnPos, Quaternion.identity);
        spawnCluster.Init("BatCluster", manager, clusterID);
        for (int i = 0; i < 5; i++)
        {
            CrystalBat newEnemy = Instantiate(PreBat, spawnPos, Quaternion.identity);
            newEnemy.InitEnemy(manager, spawnCluster);
            newEnemy.Init(this, false, 0);
            spawnCluster.AddBat(newEnemy);
        }

        spawnCluster.Init(this, attackDelay);
        spawnCluster.FinalizeCluster();
        return spawnCluster;
    }

    /// <summary>
    /// Same as CreateBatCluster, but each bat's Init gets true instead of false and the cluster
    /// gets no cluster ID.
    /// </summary>
    public EnemyClusterBat CreateBatClusterDark(Vector2 spawnPos, int attackDelay = 3)
    {
        EnemyClusterBat spawnCluster = Instantiate(PreClusterBat, spawnPos, Quaternion.identity);
        spawnCluster.Init("BatCluster", manager);
        for (int i = 0; i < 5; i++)
        {
            CrystalBat newEnemy = Instantiate(PreBat, spawnPos, Quaternion.identity);
            newEnemy.InitEnemy(manager, spawnCluster);
            newEnemy.Init(this, true,0);
            spawnCluster.AddBat(newEnemy);
        }
        
        spawnCluster.Init(this, attackDelay);
        spawnCluster.FinalizeCluster();
        return spawnCluster;
    }
    
    /// <summary>
    /// Sixteen dark bats start on a radius-16 circle every 22.5 degrees and get targets at radius
    /// 5.5 through InitCircle. numBats is a float, so i / numBats is a float division; i = 4 gives
    /// 90. One spawn sound plays for the whole group.
    /// </summary>
    public void CreateDarkBatCluster(int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("DarkBatCluster", manager, clusterID);
        float numBats = 16;
        for (int i = 0; i < numBats; i++)
        {
            float angle = i / numBats * 360;
            Vector2 spawnPos = Geom.ToVectorDeg(16, angle);
            Vector2 targetPos = Geom.ToVectorDeg(5.5f, angle);
            CrystalBatSingle newEnemy = Instantiate(PreDarkBat, spawnPos, Quaternion.identity);
            newEnemy.InitCircle(this,targetPos);
            newEnemy.InitEnemy(manager, spawnCluster);
        }
        sfx.PlayEnemyC(sfxSpawnDarkBats);
        spawnCluster.FinalizeCluster();
    }
    protected void CreateGrinderCluster(Vector2 pos, float attackLength = 4, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        spawnCluster.Init("grindercluster", manager, clusterID);
        EnemyGrinder newEnemy = Instantiate(PreGrinder, pos, Quaternion.identity);
        newEnemy.Init(this,attackLength);
        newEnemy.InitEnemy(manager, spawnCluster);
        spawnCluster.FinalizeCluster();
    }
    /// <summary>
    /// Bubble of num pooled goats parked at (0, -35) and prepared for serpent movement; returns the
    /// bubble.
    /// </summary>
    protected ClusterBubble CreateBubbleGoatSerpent(Vector2 pos, int num, int clusterID = -1)
    {
        ClusterBubble spawnCluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
        spawnCluster.Init("ClusterBubble", manager, clusterID);
        PlaySpawnSFX();
        for (int i = 0; i < num; i++)
        {
            EnemyGoat newGoat = poolGoat.Get();
            newGoat.InitEnemy(manager, spawnCluster);
            newGoat.SetPos(new Vector2(0, -35));
            newGoat.transform.position = newGoat.GetPos();
        }
        spawnCluster.PrepSerpentMove();
        spawnCluster.FinalizeCluster();

        return spawnCluster;
    }
    /// <summary>
    /// Bubble bats spawn 5 beyond their target, at length + 5 along direction, and PrepBatMove
    /// receives the target with an attack interval of 5. Bat 0 is the leader, drawn at sort order
    /// 1, and bats are flipped when they spawn right of x = 0.
    /// </summary>
    protected ClusterBubble CreateBubbleBats(int num, float length, float direction, float attackDelay, int clusterID = -1)
    {
        Vector2 posSpawn = Geom.ToVectorDeg(length + 5, direction);
        ClusterBubble spawnCluster = Instantiate(PreClusterBubble, posSpawn, Quaternion.identity);
        spawnCluster.Init("ClusterBubbleBats", manager, clusterID);
        for (int i = 0; i < num; i++)
        {
            CrystalBat newBat = Instantiate(PreBat, posSpawn, Quaternion.identity);
            newBat.InitEnemy(manager, spawnCluster);
            newBat.Init(this, false, 0);
            newBat.InitFreeBat(false);
            newBat.InitFlip(posSpawn.x > 0);
            newBat.batIndex = i;
            if (i == 0)
            {
                newBat.IsLeader = true;
                newBat.SetSortOrder(1);
            }
        }

        Vector2 posTarget = Geom.ToVectorDeg(length, direction);
        spawnCluster.PrepBatMove(posTarget, attackDelay, 5);
        spawnCluster.FinalizeCluster();
        return spawnCluster;
    }
    /// <summary>
    /// Overload that spawns the bubble directly at targetPos and lets the caller choose the attack
    /// interval.
    /// </summary>
    protected ClusterBubble CreateBubbleBats(int num, Vector2 targetPos, float attackDelay, float attackInterval = 5, int clusterID = -1)
    {

        ClusterBubble spawnCluster = Instantiate(PreClusterBubble, targetPos, Quaternion.identity);
        spawnCluster.Init("ClusterBubbleBats", manager, clusterID);
        for (int i = 0; i < num; i++)
        {
            CrystalBat newBat = Instantiate(PreBat, targetPos, Quaternion.identity);
            newBat.InitEnemy(manager, spawnCluster);
            newBat.Init(this, false, 0);
            newBat.InitFreeBat(false);
            newBat.InitFlip(targetPos.x > 0);
            newBat.batIndex = i;
            if (i == 0)
            {
                newBat.IsLeader = true;
                newBat.SetSortOrder(1);
            }
        }

        spawnCluster.PrepBatMove(targetPos, attackDelay, attackInterval);
        spawnCluster.FinalizeCluster();
        return spawnCluster;
    }
    protected ClusterBubble CreateBubbleBatsLine(int num, Vector2 spawnPos, float attackDirection, int clusterID = -1)
    {
        ClusterBubble spawnCluster = Instantiate(PreClusterBubble, spawnPos, Quaternion.identity);
        spawnCluster.Init("ClusterBubbleBats", manager, clusterID);
        for (int i = 0; i < num; i++)
        {
            CrystalBat newBat = Instantiate(PreBat, spawnPos, Quaternion.identity);
            newBat.InitEnemy(manager, spawnCluster);
            newBat.Init(this, false, 0);
            newBat.InitFreeBat(false);
            newBat.batIndex = i;
            if (i == 0)
            {
                newBat.IsLeader = true;
                newBat.SetSortOrder(1);
            }
        }

        spawnCluster.PrepBatLine(attackDirection);
        spawnCluster.FinalizeCluster();
        return spawnCluster;
    }
    /// <summary>
    /// Fire bats in a bubble. Each bat gets its own shot timing from InitShoot, while the bubble's
    /// PrepBatMove gets 10000 for both its delay and its interval.
    /// </summary>
    protected ClusterBubble CreateFireBatsBubble(int num, Vector2 targetPos, float attackDelay, float attackInterval = 5, int clusterID = -1)
    {
        ClusterBubble spawnCluster = Instantiate(PreClusterBubble, targetPos, Quaternion.identity);
        spawnCluster.Init("ClusterBubbleBats", manager, clusterID);
        for (int i = 0; i < num; i++)
        {
            CrystalBat newBat = Instantiate(PreBat, targetPos, Quaternion.identity);
            newBat.InitEnemy(manager, spawnCluster);
            newBat.Init(this, true, 0);
            newBat.InitFreeBat(false);
            newBat.InitShoot(attackDelay, attackInterval, false);
            newBat.batIndex = i;
            if (i == 0)
            {
                newBat.IsLeader = true;
                newBat.SetSortOrder(1);
            }
        }

        spawnCluster.PrepBatMove(targetPos, 10000, 10000);
        spawnCluster.FinalizeCluster();

        return spawnCluster;
    }
    /// <summary>
    /// Fire bats start at y = -50 under the target's x, and PrepFirebats receives the target with
    /// zero radius, start direction and rotation.
    /// </summary>
    protected EnemyClusterBat CreateFireBats(int num, Vector2 targetPos, float attackDelay, float attackInterval = 5, int clusterID = -1)
    {
        EnemyClusterBat spawnCluster = Instantiate(PreClusterBat, targetPos, Quaternion.identity);
        spawnCluster.Init("ClusterFireBats", manager, clusterID);
        for (int i = 0; i < num; i++)
        {
            CrystalBat newBat = Instantiate(PreBat, new Vector2(targetPos.x, -50), Quaternion.identity);
            newBat.InitEnemy(manager, spawnCluster);
            newBat.Init(this, true, 0);
            newBat.InitFreeBat(false);
            newBat.InitFlip(targetPos.x > 0);
            newBat.InitShoot(attackDelay, attackInterval, false);
            newBat.batIndex = i;
            if (i == 0)
            {
                newBat.IsLeader = true;
                newBat.SetSortOrder(1);
            }
        }

        spawnCluster.PrepFirebats(targetPos, 0, 0, 0);
        spawnCluster.FinalizeCluster();
        return spawnCluster;
    }
    /// <summary>
    /// Circles are staggered in shot timing and start angle. Circle c first shoots at attackDelay +
    /// attackInterval × c, then every attackInterval × circles, and starts at startDir + 90c. At
    /// 2000 in Catacombs (4 circles, delay 1, interval 2) the circles first shoot at 1, 3, 5 and 7
    /// and each repeats every 8, so one circle fires every 2 seconds; their start angles are 0, 90,
    /// 180 and 270.
    /// </summary>
    protected void CreateFireBatsCircle(int numPerCircle, int circles, Vector2 targetPos, float attackDelay, float attackInterval, float radius, float rotateSpeed, float startDir = 0, int clusterID = -1)
    {

        for (int c = 0; c < circles; c++)
        {
            EnemyClusterBat spawnCluster = Instantiate(PreClusterBat, targetPos, Quaternion.identity);
            spawnCluster.Init("ClusterFireBatsCircle", manager, clusterID);
            for (int i = 0; i < numPerCircle; i++)
            {
                CrystalBat newBat = Instantiate(PreBat, new Vector2(targetPos.x, -50), Quaternion.identity);
                newBat.InitEnemy(manager, spawnCluster);
                newBat.Init(this, true, 0);
                newBat.InitFreeBat(false);
                newBat.InitShoot(attackDelay + attackInterval * c, attackInterval * circles, false);
                newBat.autoflip = false;
                newBat.batIndex = i;
                if (i == 0)
                {
                    newBat.IsLeader = true;
                    newBat.SetSortOrder(1);
                }
            }

            spawnCluster.PrepFirebats(targetPos, radius, startDir + 90 * c, rotateSpeed);
            spawnCluster.FinalizeCluster();
        }
    }
    /// <summary>
    /// Ghost fodder fan: rows of number fodder 12.5 degrees apart, with row j at length + j. The
    /// first angle is direction minus half of number × 12.5; 3 fodder at direction 45 sit at 26.25,
    /// 38.75 and 51.25. The spawn sound is panned by the x of the point 12.5 out along direction,
    /// divided by 10 and clamped to -1..1. Flip alternates within each row, starting with false.
    /// </summary>
    protected void CreateFodderGhosts(int number, int rows, Vector2 center, float length, float direction, int clusterID = -1)
    {
        EnemyCluster spawnCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        spawnCluster.Init("ClusterGhost", manager, clusterID);
        spawnCluster.gameObject.AddComponent<GhostClusterFX>().Init(manager,spawnCluster);
        float stereo = NumExtensions.Clamp((center + Geom.ToVectorDeg(12.5f, direction)).x / 10, -1, 1);
        sfx.PlayGhostSpawn(stereo);
        float offset = direction - ((number * 12.5f) / 2);
        for (int j = 0; j < rows; j++)
        {
            bool flip = true;
            for (int i = 0; i < number; i++)
            {
                flip = !flip;

                float angle = offset + 12.5f * i;
                float spawnLength = length + 1 * j;
                Vector2 pt = center + Geom.ToVectorDeg(spawnLength, angle);
                EnemyFodder newEnemy = Instantiate(manager.Pre_Fodder, pt, Quaternion.identity);
                newEnemy.InitSpawn(manager, spawnLength, angle, flip);
                newEnemy.InitEnemy(manager, spawnCluster);
                newEnemy.SetAnimator(animFodderGhost);
                newEnemy.InitGhost();
            }
        }
    }


    /// <summary>
    /// Switches the scene to space: the castle fade starts from 0, the space background shows, both
    /// chains fade, the elevator is aimed at 0 with a 1000 delay, and both elevators are marked as
    /// in space.
    /// </summary>
    public void EnterSpace()
    {
        FadeCastle = true;
        castleFadeFactor = 0;
        BGSpace.SetActive(true);
        chainL.Fade = true;
        chainR.Fade = true;

        elevatorDirectionTarget = 0;
        elevatorDirectionDelay = 1000;

        elevatorL.InSpace = true;
        elevatorR.InSpace = true;

    }


    /// <summary>
    /// Applies whichever transition is pending and clears its flag, so a repeated signal does
    /// nothing. Darkness shows the darkness background with the flashlight on. Clockwork saves
    /// AssemblySectionB and shows clockwork. Upper catacombs saves CatacombsSectionB and shows the
    /// upper background. These two saves are what let Start resume at those sections.
    /// </summary>
    public override void SignalTransition()
    {
        if (transitionToDarkness)
        {
            transitionArc.TransitionToDarkness();
            TurnOnFlashlight();
            BGDarkness.SetActive(true);
            BGLevel3.SetActive(false);
            BGClockwork.SetActive(false);
            transitionToDarkness = false;
        }
        if (transitionToClockwork)
        {
            SetCheckpoint(CheckPointID.AssemblySectionB, true);
            BGLevel3.SetActive(false);
            BGClockwork.SetActive(true);
            transitionToClockwork = false;
        }
        if (transitionToUpperCatacombs)
        {
            SetCheckpoint(CheckPointID.CatacombsSectionB, true);
            BGCatacombsUpper.SetActive(true);
            BGDarkness.SetActive(false);
            BGLevel3.SetActive(false);
            BGClockwork.SetActive(false);
            transitionToUpperCatacombs = false;
        }
    }
    public void StartCatacombeTheme()
    {
        master.music.PlayMusicA(ostCatacombs);
    }

    /// <summary>
    /// Drill source for the next ninja asteroid, cycling 0 to 2.
    /// </summary>
    int drillIndex = 0;

    [Header("SPACE STUFF")]
    public GameObject SpaceConverge;
    public GameObject SpaceMask;
    public GameObject SpaceOrigin;
    public SpriteRenderer SpaceFader;
    public List<SpaceEmerge> emergers;

    public List<AsteroidBackground> bgAsteroids;

    public SpacePlanet planet;

    public DrillSFXer drillSFX;

    [SerializeField] Animator samuraiWallCutter;

    [SerializeField] AudioClip sfxInvaderSurround;
    [SerializeField] AudioSource srcAsteroid;
    [SerializeField] AudioClip[] sfxInvaderAppear;

    public GameObject samuraiFlyOrigin;


    public override void SignalDrillLoop()
    {
        drillSignals++;
    }

    [SerializeField] AudioSource srcDrill;
    [SerializeField] AudioClip sfxDrillLoop;
    [SerializeField] AudioClip sfxDrillStop;

    int drillSignals = 0;

    float drillVol = 1;

    [Header("Chain-A-Rang STUFF")]
    [SerializeField] AudioSource srcChainaRang;
    [SerializeField] AudioClip sfxChainaRangLoop;


    public override void SignalChainarang()
    {
        chainLoopSignals++;
    }
    public override void SignalChainBullet()
    {
        chainBulletSignals++;
    }

    int chainLoopSignals = 0;
    int chainBulletSignals = 0;
    float chainarangVol = 0;


    /// <summary>
    /// Angle in degrees for the next random or off-centre asteroid. It is random at Awake and turns
    /// by about 90 per asteroid.
    /// </summary>
    private float asteroidDirection;

    /// <summary>
    /// isSpace turns on the space-speed ramp in Update, and spacespeedDelay holds the ramp off
    /// until it has counted down.
    /// </summary>
    bool isSpace = false;
    float spacespeedDelay = 0;

    bool reverseChainarang = false;

    /// <summary>
    /// Asteroids still alive, kept for ClearAsteroids; Update drops destroyed entries, one per
    /// frame.
    /// </summary>
    List<Asteroid> asteroids;

    /// <summary>
    /// With opposite, the dodge spot is chosen while the schedule is built, from chainarangKillPos:
    /// a kill position right of x = 0 puts the new Chain-A-Rang on spot 0, otherwise on spot 1.
    /// spotID is ignored in that case.
    /// </summary>
    void WaveChainaRang(float startTime, float fastforwardTime, int spotID, bool opposite = false, float shootDelay = 1, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        if (opposite)
        {
            if (chainarangKillPos.x > 0)
            {
                wave.AddAction(0, () => CreateChainaRang(dodgespots[0], false, shootDelay, false, clusterID));
            } else
            {
                wave.AddAction(0, () => CreateChainaRang(dodgespots[1], false, shootDelay, false, clusterID));

            }
        } else
        {
            wave.AddAction(0, () => CreateChainaRang(dodgespots[spotID], false, shootDelay, false, clusterID));
        }
        AddWave(wave, fastforwardTime);
    }
    
    /// <summary>
    /// Two Chain-A-Rangs at once: spot 0 aiming high with shoot delay 1, and spot 1 aiming low with
    /// 0.25.
    /// </summary>
    void WaveChainaRangDouble(float startTime, float fastforwardTime, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateChainaRang(dodgespots[0], true, 1, false, clusterID));
        wave.AddAction(0, () => CreateChainaRang(dodgespots[1], false, 0.25f, false, clusterID));

        AddWave(wave, fastforwardTime);
    }
    void WaveChainARangStationary(float startTime, float fastforwardTime, int dodgeIndex, float shootDelay, Vector2 offset, bool hasBubble = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateChainaRang(dodgespots[dodgeIndex], false, shootDelay, offset, true, hasBubble, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveBubbleBats(float startTime, float fastforwardTime, int num, float length, float direction, float attackDelay, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateBubbleBats(num, length, direction, attackDelay, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveBubbleBatsPos(float startTime, float fastforwardTime, int num, Vector2 targetPos, float attackDelay, float attackInterval, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateBubbleBats(num, targetPos, attackDelay, attackInterval, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveFireBatsBubble(float startTime, float fastforwardTime, int num, Vector2 targetPos, float attackDelay, float attackInterval, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateFireBatsBubble(num, targetPos, attackDelay, attackInterval, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveFireBats(float startTime, float fastforwardTime, int num, Vector2 targetPos, float attackDelay, float attackInterval, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateFireBats(num, targetPos, attackDelay, attackInterval, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveFireBatsCircle(float startTime, float fastforwardTime, int batsPerCircle, int numCircles, Vector2 targetPos, float attackDelay, float attackInterval, float radius, float rotateSpeed, float startDir = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateFireBatsCircle(batsPerCircle, numCircles, targetPos, attackDelay, attackInterval, radius, rotateSpeed, startDir, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveBubbleBatsLine(float startTime, float fastforwardTime, int num, Vector2 spawnPos, float moveDirection, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateBubbleBatsLine(num, spawnPos, moveDirection, clusterID));
        AddWave(wave, fastforwardTime);
    }


    /// <summary>
    /// Chain-A-Rang with a position offset. With hasBubble, the cluster is a ClusterBubble created
    /// at (0, -50) and told to move with the enemy; otherwise it is a plain cluster at the origin.
    /// </summary>
    void CreateChainaRang(DodgeSpot spot, bool aimHigh, float shootdelay, Vector2 posOffset, bool stationary = false, bool hasBubble = false, int clusterID = -1)
    {
        EnemyCluster spawnCluster;
        if (!hasBubble)
        {
            spawnCluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
            spawnCluster.Init("ChainarangCluster", manager, clusterID);
        }
        else
        {
            spawnCluster = Instantiate(PreClusterBubble, new Vector2(0, -50), Quaternion.identity);
            spawnCluster.Init("ChainarangClusterBubble", manager, clusterID);
        }
        ChainARang newEnemy = Instantiate(PreChainaRang, new Vector2(0, -100), Quaternion.identity);
        newEnemy.SetPosOffset(posOffset);
        newEnemy.Init(this, spot, aimHigh, shootdelay, stationary);
        newEnemy.InitEnemy(manager, spawnCluster);
        if (hasBubble)
        {
            (spawnCluster as ClusterBubble).PrepMoveWithEnemy(newEnemy);
        }
        spawnCluster.FinalizeCluster();
    }
    void WaveBubbleGoatSerpent(float startTime, float fastforwardTime, Vector2 pos, int numGoats = 5, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0f, () => CreateBubbleGoatSerpent(pos, numGoats, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Four goat wheels at 45, 135, 225 and 315 come first, then Chain-A-Rangs on spot 1, aiming
    /// high, at +2 seconds and on spot 0 at +3.
    /// </summary>
    void WaveChainaRangWheels(float startTime, float fastforwardTime, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateGoatWheel(45, 90, 5, clusterID));
        wave.AddAction(2, () => CreateChainaRang(dodgespots[1], true, 1, false, clusterID));
        wave.AddAction(3, () => CreateChainaRang(dodgespots[0], false, 1, false, clusterID));

        AddWave(wave, fastforwardTime);
    }
    void WaveGoatWheelTarget(float startTime, float fastforwardTime, int num, float length, float dir, float radius = 0.75f, float attackDelay = 3,bool reverse = false, float moveSpeed = 0.005f, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateGoatWheelTarget(num, length, dir, radius, attackDelay, reverse, moveSpeed, clusterID));
        AddWave(wave, fastforwardTime);
    }
    void WaveGoatWheelCircle(float startTime, float fastforwardTime, int num, float length, float dir, float radius = 0.75f, float attackDelay = 3, bool reverse = false, float moveSpeed = 0.005f, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => CreateGoatWheelCircle(num, length, dir, radius, attackDelay, reverse, moveSpeed, clusterID));
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Transition waves only set the flag and start the arc; SignalTransition applies the
    /// background change later.
    /// </summary>
    void WaveTransitionToClockwork(float startTime, float fastforwardTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => TransitionToClockwork());
        AddWave(wave, fastforwardTime);
    }
    void WaveTransitionToUpperCatacombs(float startTime, float fastforwardTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => TransitionToUpperCatacombs());
        AddWave(wave, fastforwardTime);
    }
    /// <summary>
    /// Samurai intro: the cutscene starts and the music stops at once, and the wall-cut effect
    /// plays two seconds later.
    /// </summary>
    void WaveCutscene(float startTime, float fastforwardTime)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () => StartCutscene());
        wave.AddAction(2, () => StartSamuraiWallCut());

        AddWave(wave, fastforwardTime);
    }
    void StartCutscene()
    {
        cutscene.focus.SetFocusTarget(new Vector2(0, -0.5f), 0.1f);

        cutscene.StartCutscene();
        manager.master.music.StopMusic(true);
    }
    /// <summary>
    /// Catacombs entry after delay seconds. Update counts the delay down, then starts the arc and
    /// builds the Catacombs schedule, and SignalTransition swaps the background. Start passes 1.
    /// </summary>
    public void TransitionToCatacombs(float delay)
    {
        transitionToDarkness = true;
        transitionArcDelay = delay;
    }
    /// <summary>
    /// Starts the arc at once with 0.5 and a swoosh. The schedule is not touched, because the
    /// clockwork section is already part of Assembly's waves.
    /// </summary>
    public void TransitionToClockwork()
    {
        transitionToClockwork = true;
        manager.sfx.PlayEnvironmentB(manager.sfx.sfxSwoosh);
        transitionArc.gameObject.SetActive(true);
        transitionArc.StartTransition(0.5f);
    }
    /// <summary>
    /// Same as TransitionToClockwork, for the upper catacombs section inside the Catacombs
    /// schedule.
    /// </summary>
    public void TransitionToUpperCatacombs()
    {
        transitionToUpperCatacombs = true;
        manager.sfx.PlayEnvironmentB(manager.sfx.sfxSwoosh);
        transitionArc.gameObject.SetActive(true);
        transitionArc.StartTransition(0.5f);
    }

    /// <summary>
    /// Public entry into space; PrepSpaceStage resets the waves and the clock itself.
    /// </summary>
    public void TransitionToSpace()
    {
        PrepSpaceStage();
    }
    /// <summary>
    /// Clears the pending fast-forward state together with the waves, since a jump armed by the old
    /// schedule would otherwise fire into the new one.
    /// </summary>
    void ClearWaves()
    {
        waves.Clear();
        waitForFastforward = false;
        fastforwardTime = 0;
    }
    /// <summary>
    /// Calls Defeat on each asteroid still alive, skipping destroyed ones, which are null. Then it
    /// empties the list and stops the asteroid timer.
    /// </summary>
    public void ClearAsteroids()
    {
        asteroidDelay = 0;
        foreach (Asteroid a in asteroids)
        {
            if(a != null) a.Defeat();
        }
        asteroids.Clear();
    }

    /// <summary>
    /// Final space look: chains hidden, elevators turned to stone, every other background off and
    /// the space background on.
    /// </summary>
    public void ShowSpace()
    {
        chainL.Hide();
        chainR.Hide();

        elevatorL.TurnToStone();
        elevatorR.TurnToStone();

        BGDarkness.SetActive(false);
        BGCatacombsUpper.SetActive(false);
        BGClockwork.SetActive(false);
        BGLevel3.SetActive(false);
        BGSpace.SetActive(true);
    }

    public void FadeInPlanet()
    {
        planet.gameObject.SetActive(true);
        planet.FadeIn();
    }
    
    /// <summary>
    /// Set by StartAsteroids and set to 0 by StopAsteroids and ClearAsteroids; ShowClearScreen
    /// clears asteroids only while it is above 0.
    /// </summary>
    float asteroidDelay = 0;

    /// <summary>
    /// Grid of rows × columns pooled goats, handed to ClusterGoatBox as a 2D array together with
    /// spacing, length and direction. Ghost boxes pan their spawn sound by pos.x / 10, clamped to
    /// -1..1 (x = 2.75 gives 0.275), and get the ghost animator; other boxes play the normal spawn
    /// sound.
    /// </summary>
    void CreateGoatBox(Vector2 pos, int rows, int columns, Vector2 spacing, float length, float direction, GoatAttackType attackType, float attackDir, float attackDelay, float attackInterval, bool isGhost = false, int clusterID = -1)
    {
        ClusterGoatBox spawnCluster = Instantiate(PreClusterGoatBox, pos, Quaternion.identity);
        spawnCluster.Init("ClusterBox", manager, clusterID);
        if (isGhost)
        {
            float stereo = NumExtensions.Clamp(pos.x / 10, -1, 1);
            sfx.PlayGhostSpawn(stereo);
        }
        else PlaySpawnSFX();
        EnemyGoat[,] newEnemies = new EnemyGoat[rows, columns];
        int count = 0;
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                EnemyGoat newEnemy = poolGoat.Get();
                newEnemy.transform.position = new Vector2(0, -100);
                newEnemy.SetPos(new Vector2(0, -100));
                newEnemy.InitEnemy(manager, spawnCluster);

                // Every goat in the box faces the same way: it is flipped when direction is below
                // 180, so direction 0 flips the goats and 180 does not.
                bool flip = direction < 180;
                newEnemy.Flip(flip);
                newEnemy.HP = 2;

                if (isGhost)
                {
                    newEnemy.InitGhost(animGoatGhost);
                }

                spawnCluster.PrepAttack(attackType, attackDir, attackDelay, attackInterval);

                newEnemies[i, j] = newEnemy;
                count++;
            }
        }

        spawnCluster.InitCluster(newEnemies, spacing, length, direction);


        spawnCluster.FinalizeCluster();
        // The ghost FX component is added after FinalizeCluster.
        if (isGhost)
        {
            spawnCluster.gameObject.AddComponent<GhostClusterFX>().Init(manager, spawnCluster);
        }
    }
    public override void EndCutscene()
    {
        base.EndCutscene();
    }

    /// <summary>
    /// Starts the player warning and gives the same delay to the warning, the cutscene bars and the
    /// manager's spell fade.
    /// </summary>
    void StartChallengeFX(float delay)
    {
        P1.StartWarning();
        SetWarningDelay(delay);
        cutscene.SetShowBarDelay(delay);
        manager.spellFadeDelay = delay;
    }

    private float ninjaInterval = 3f;

    int ninjaTimes = 0;
    bool spawnNinjas = false;
    
    /// <summary>
    /// Activates the wall-cut animator and plays its cutFXV2 state; WaveCutscene calls this two
    /// seconds after the cutscene starts.
    /// </summary>
    public void StartSamuraiWallCut()
    {
        samuraiWallCutter.gameObject.SetActive(true);
        samuraiWallCutter.Play("cutFXV2");
    }

}
