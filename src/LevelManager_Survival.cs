/*
 * Survival-mode level manager, built on the elevator level manager, that sets up a seeded run of
 * enemy waves and challenge encounters. Start picks a seed from the survival type and seeds
 * UnityEngine.Random. It then builds the wave schedule in PrepWaves and the challenge schedule in
 * PrepChallenges, before pools, music, horde holes and the chaos wave are set up. PrepWaves
 * shuffles the wave sources for each difficulty level into twenty patterns plus one final pattern.
 * PrepChallenges builds five challenge tiers, counts the waves left for the HUD, and picks when
 * and in what order final challenges come. The lists built here are left in fields for use during
 * play.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public partial class LevelManager_Survival : LevelManager_Elevator
{
    [SerializeField] private float DEBUG_ChallengeDelay;
    [SerializeField] private bool DEBUG_SkipToEnd;

    [SerializeField] private GameObject timerParent;
    [SerializeField] private GameObject timer;
    [SerializeField] private GameObject progressBar;
    [SerializeField] private GameObject wavesRemain;

    public TextMeshPro txtWavesRemain;

    public TextMeshPro txtTimeSec;
    public TextMeshPro txtTimeMS;

    public TextMeshPro txtTimeMiddle;

    private bool tickTime;

    private float timerAppearFactor;

    /// <summary>
    /// Set in PrepWaves to the fodder-wall wave from the debug wave set.
    /// </summary>
    Action<EnemyWaveSurvival> DEBUGWave;

    int pieceIndex;
    int finalChallengeIndex;
    /// <summary>
    /// Filled in PrepChallenges with 100 entries taken from 0 to 3; each run of four consecutive
    /// entries holds each of those values once.
    /// </summary>
    int[] finalChallengeIndexes;

    bool finalChallenge;

    /// <summary>
    /// Built up by adding each challenge tier's proceedIndex. It relies on starting from zero, so
    /// PrepChallenges must run only once per instance.
    /// </summary>
    int wavesRemaining;
    public bool isFinalWave;
    public bool isFinalChallenge;

    float finalTime;
    int finalCreepStep;

    [SerializeField] AudioClip sfxTick;
    [SerializeField] AudioClip sfxTickFinal;
    [SerializeField] AudioClip sfxEnd;
    [SerializeField] AudioClip sfxSecretChester;
    float timePassed;

    bool isChallenge;
    int congaIndex;

    BiomeType biomoToGoto;

    /// <summary>
    /// Start initialises only the first four entries, so this array must hold at least four holes.
    /// </summary>
    public HordeHole[] hordeHoles;
    float flashlightDelay;

    public bool isXmas;

    /// <summary>
    /// Set once in PrepChallenges to 5 plus NumExtensions.Random(3).
    /// </summary>
    int finalChallengeStep;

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
    public EnemyClusterCreeper PreClusterCreep;
    public EnemyClusterSpecial PreClusterSpecial;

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
    [SerializeField] EnemyWyrm PreWyrmoid;
    [SerializeField] EnemyWyrm PreWyrmShort;
    [SerializeField] EnemyWyrm PreWyrmXmas;

    [Header("Custom Animators")]
    [SerializeField] RuntimeAnimatorController animFodderGhost;
    [SerializeField] RuntimeAnimatorController animGoatGhost;

    [Header("Chain-A-Rang STUFF")]
    [SerializeField] AudioSource srcChainaRang;
    [SerializeField] AudioClip sfxChainaRangLoop;
    int chainLoopSignals;
    int chainBulletSignals;

    float chainarangVol;

    [SerializeField] MinibossGlow bossGlow;
    /// <summary>
    /// Goat pool created in Start from the base prefab PreGoat and the level's manager.
    /// </summary>
    MonoPoolEnemy<EnemyBase> poolGoat;

    float challengeTitleDelay;
    float challengeTitleFactor;
    [SerializeField] TextMeshPro txtTitle, txtTitleShadow;

    [Header("Bosses")]
    [SerializeField] BossVarioEndless PreVario;
    [SerializeField] BossVarioBros PreVarioBros;
    [SerializeField] BossVarioTriplets PreVarioTriplets;
    [SerializeField] BossShipSurvival PreSharkShip;
    [SerializeField] BossSharkSurvival PreShark;
    [SerializeField] BossAntiAlchemistSuvival PreAntiAlchemist;
    [SerializeField] BossSamuraiSurvival PreSamurai;

    BossShipSurvival SharkShip;

    [Header("XMAS")]
    [SerializeField] BossVarioEndless PreVarioSanta;
    [SerializeField] BossVarioBros PreVarioBrosSanta;
    [SerializeField] BossVarioTriplets PreVarioTripletsSanta;

    [Header("CHALLENGES")]
    [SerializeField] ChallengeEnemyWave PreChallengeWave;

    [Header("BG")]
    public GameObject BGSpace;
    public GameObject BGLevel3;
    public GameObject BGDarkness;
    public GameObject BGClockwork;
    public GameObject BGCatacombsUpper;
    public GameObject BGElevator;
    public GameObject BGElevatorUpper;

    public SpaceManager space;
    float transitionArcDelay;
    [SerializeField] EnterArc enterArc;
    [SerializeField] BossHUD bosshud;

    float camOrigY;

    public DrillSFXer drillSFX;
    int drillIndex;
    [SerializeField] AudioClip[] sfxInvaderAppear;
    public GameObject samuraiFlyOrigin;

    [Header("SAWFACE STUFF")]
    [SerializeField] AudioSource srcSawFace;
    [SerializeField] AudioClip sfxSawfaceStart;
    [SerializeField] AudioClip sfxSawfaceLoop;
    [SerializeField] AudioClip sfxSawfaceStop;
    int sawfaceLoopSignals;

    [SerializeField] AudioSource srcDrill;
    [SerializeField] AudioClip sfxDrillLoop;
    [SerializeField] AudioClip sfxDrillStop;
    int drillSignals;

    bool isSpace;

    public float spacespeed { get; private set; }
    float asteroidDirection;
    int asteroidDelay;

    float spacespeedDelay;

    List<Asteroid> asteroids;

    int ninjaTimes;
    bool spawnNinjas;

    [SerializeField] GameObject platformA, platformB;

    EnemyWaveSurvival currentWave;

    int wavesSurvived;

    int waveLevel;

    int squadIndex;
    int finalWaveIndex;

    /// <summary>
    /// One shuffled wave list per difficulty level, twenty in all, built by PrepWaves. Index 0 is
    /// the starting pattern.
    /// </summary>
    List<List<Wave>> wavePatterns;
    List<Wave> currentWavePattern;
    /// <summary>
    /// Shuffled copy of the final wave set, built separately from the twenty level patterns.
    /// </summary>
    List<Wave> finalWavePattern;

    /// <summary>
    /// Five challenge tiers in the order PrepChallenges adds them. The run starts on index 0.
    /// </summary>
    List<ChallengeList> challengePatterns;
    ChallengeList currentChallengePattern;

    int challengeLV;

    Challenge currentChallenge;

    EnemyClusterCreeper creepClusterA;
    bool finalCreepsStarted;
    float finalCreepFactor;

    ChaosWave chaosWave;
    EnemyCluster[] chaosClusters;
    /// <summary>
    /// Four spawn corners, paired by index with chaosClusters.
    /// </summary>
    Vector2[] chaosPositions;
    int chaosPosIndex;

    float fadeInFactor;
    bool flipSide;
    [SerializeField] SpriteRenderer fade;

    /// <summary>
    /// Seed passed to Random.InitState, so everything drawn from UnityEngine.Random afterwards
    /// follows it.
    /// </summary>
    int seed;

    [SerializeField] SpriteRenderer renderProgressBar;
    [SerializeField] SpriteRenderer renderProgressBarEdge;
    float survivalProgress;
    float survivalFadeFactor;
    float survivalProgressPrev;
    bool progressPulse;
    float progressPulseFactor;

    int secretChesterNum;
    float secretChesterDelay;

    /// <summary>
    /// Set in Start for the Special survival type, before PrepChallenges reads it to add the extra
    /// wyrm challenges.
    /// </summary>
    bool isSpecialEvent;

    EnemyCluster currentWyrmoidCluster;

    /// <summary>
    /// Does nothing; all setup for this level happens in Start.
    /// </summary>
    private void Awake()
    {
    }
    /// <summary>
    /// Does not call base.Start. The order matters: the seed and isSpecialEvent are set first,
    /// because the Prep methods draw random choices and PrepChallenges reads the flag.
    /// </summary>
    public override void Start()
    {
        // Random and Special seeds vary per run, while Daily, Weekly and Monthly use the period
        // counter, so runs in the same period share a seed. A survival type matching none of these
        // branches leaves seed unchanged.
        if (GameInfo.survivalType == SurvivalType.Random)
        {
            seed = NumExtensions.Random(1000000);
        }
        if (GameInfo.survivalType == SurvivalType.Daily)
        {
            seed = GameInfo.gamemaster.steamScript.days;
        }
        if (GameInfo.survivalType == SurvivalType.Weekly)
        {
            seed = GameInfo.gamemaster.steamScript.weeks;
        }
        if (GameInfo.survivalType == SurvivalType.Monthly)
        {
            seed = GameInfo.gamemaster.steamScript.months;
        }
        if (GameInfo.survivalType == SurvivalType.Special)
        {
            isSpecialEvent = true;
            seed = NumExtensions.Random(100000);
        }

        // Seeding happens before any shuffles, so list orders drawn through UnityEngine.Random are
        // repeated for the same seed.
        Random.InitState(seed);


        // Cleared before PrepWaves, so the testing branch for level 0 there is not taken.
        DEBUG_IsTesting = false;
        challengeDelayInterval = challengeDelay;

        asteroids = new List<Asteroid>();
        asteroidDirection = NumExtensions.Random(360f);
        elevatorIsFree = false;
        elevatorDirectionDelay = 3;

        // The wave classes get this manager through Init, and the challenge lists take its methods
        // as delegates, so these calls need the prefab and field references already assigned.
        PrepBullets();
        PrepWaves();
        PrepChallenges();

        poolGoat = new MonoPoolEnemy<EnemyBase>(manager, PreGoat);

        GameInfo.gameplaymode = GamePlayMode.Survival;

        //MUSIC
        GameInfo.CurrentStageName = "Level_Survival";

        // The playlist is resumed only when source A is silent, so a track already playing carries
        // on.
        if (!GameInfo.music.srcA.isPlaying)
        {
            manager.pauseMenu.playlistMenu.ResumePlaylist();
        }

        // Music is set to a cutoff of 1000, unmuted, and pitch 1 on both the A and B sources.
        GameInfo.gamemaster.music.SetMusicCutoff(1000);
        GameInfo.gamemaster.music.Unmute();
        GameInfo.gamemaster.music.SetPitchA(1f);
        GameInfo.gamemaster.music.SetPitchB(1f);

        GameInfo.CurrentStageName = SceneManager.GetActiveScene().name;
        GetMaster();

        // The count of four is fixed here, not taken from hordeHoles.Length.
        for (int i = 0; i < 4; i++)
        {
            hordeHoles[i].Init(manager, this);
        }

        bosshud.HideInstant();

        // The corner order runs top-right (8, 4.5), top-left (-8, 4.5), bottom-left (-8, -3.5),
        // then bottom-right (8, -3.5), going round counter-clockwise. chaosPosIndex picks the
        // starting corner at random.
        chaosWave = new ChaosWave();
        chaosWave.Init(manager, this);
        chaosClusters = new EnemyCluster[4];
        chaosPositions = new Vector2[4];
        chaosPositions[0] = new Vector2(8, 4.5f);
        chaosPositions[1] = new Vector2(-8, 4.5f);
        chaosPositions[2] = new Vector2(-8, -3.5f);
        chaosPositions[3] = new Vector2(8, -3.5f);
        chaosPosIndex = NumExtensions.Random(4);
    }

    /// <summary>
    /// Builds five ChallengeLists, numbered 0 to 4, in difficulty order. Entries that use
    /// ChallengeWave also pass a setup method; the others pass null. When one handler appears
    /// several times, such as ChallengeLasershark or ChallengeAntiAlchemist, only the title and the
    /// integer argument differ, so the integer is what separates the variants.
    /// </summary>
    void PrepChallenges()
    {
        challengePatterns = new List<ChallengeList>();

        ChallengeList L1 = new ChallengeList(0);
        {
            L1.AddChallenge(ChallengeWave, PrepScrapRush, "SCRAP RUSH", 2, 4, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepBubbleParty, "BUBBLE PARTY", 2, 0, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeBubbleTrouble, null, "BUBBLE TROUBLE", 2, 0, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeVario, null, "VARIO TIME", 2.25f, -1, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepCeaselessCopter, "CEASELESS COPTERS", 2, 0, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepFodderFeast, "FODDER FEAST", 2, 1, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepGoatRain, "GOAT RAIN", 2, 3, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepGoatWheel, "GOAT WHEEL", 2, 3, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepGoatSquare, "GOAT SQUARE", 2, 3, BiomeType.ElevatorUpper);
            L1.AddChallenge(ChallengeWave, PrepGoatSpiral, "GOAT SPIRAL", 2, 3, BiomeType.ElevatorUpper);

            // The wyrmoid challenges exist only in Special runs and are the only entries given the
            // extra argument of 1000.
            if (isSpecialEvent)
            {
                L1.AddChallenge(ChallengeWyrmoids, null, "CRAWLING WYRMS I", 2, 0, BiomeType.ElevatorUpper, 1000);
            }

            // FinalizeList is called after every AddChallenge for the tier, including the
            // conditional one.
            L1.FinalizeList(2);

            challengePatterns.Add(L1);
        }

        ChallengeList L2 = new ChallengeList(1);
        {
            L2.AddChallenge(ChallengeSaturnNight, null, "SATURN NIGHT", 3f, 1, BiomeType.Space);
            L2.AddChallenge(ChallengePrinceOfFlails, null, "PRINCE OF FLAILS", 3f, 0, BiomeType.Catacombs);
            L2.AddChallenge(ChallengeBatsEverywhere, null, "BATS EVERYWHERE", 2.25f, -1, BiomeType.Catacombs);
            L2.AddChallenge(ChallengeAntiAlchemist, null, "RING OF DREAD", 2.25f, 1, BiomeType.CatacombsUpper);
            L2.AddChallenge(ChallengeVarioTwins, null, "VARIO BROS", 2.25f, -1, BiomeType.Assembly);
            L2.AddChallenge(ChallengeAntiAlchemist, null, "HIDE & SEEK", 2.25f, 0, BiomeType.CatacombsUpper);
            L2.AddChallenge(ChallengeWyrms, null, "WYRMING UP", 3, 0, BiomeType.ElevatorUpper);
            L2.AddChallenge(ChallengeLasershark, null, "BREAKER", 2, 0, BiomeType.ClockWork);
            L2.AddChallenge(ChallengeLasershark, null, "FLASH", 2, 2, BiomeType.ClockWork);
            L2.AddChallenge(ChallengeLasershark, null, "BLITZ", 2, 4, BiomeType.ClockWork);
            L2.AddChallenge(ChallengeBatWall, null, "WALL OF BATS", 2.25f, -1, BiomeType.Catacombs);
            L2.AddChallenge(ChallengeWave, ChallengeGoatPhallanx, "GOAT PHALANX", 2, 0, BiomeType.ClockWork);
            L2.AddChallenge(ChallengeWave, PrepDarkBatCircle, "DARK GATHERING", 2, 0, BiomeType.CatacombsUpper);

            if (isSpecialEvent)
            {
                L2.AddChallenge(ChallengeWyrmoids, null, "CRAWLING WYRMS II", 2, 1, BiomeType.ClockWork, 1000);
            }

            L2.FinalizeList(3);

            challengePatterns.Add(L2);
        }

        ChallengeList L3 = new ChallengeList(2);
        {
            L3.AddChallenge(ChallengeWyrms, null, "WYRMING UP - II", 3, 1, BiomeType.ClockWork);
            L3.AddChallenge(ChallengePrinceOfFlails, null, "PRINCE OF FLAILS - II", 3f, 1, BiomeType.Catacombs);
            L3.AddChallenge(ChallengeAntiAlchemist, null, "SHADE TENNIS", 2.25f, 2, BiomeType.Catacombs);
            L3.AddChallenge(ChallengeSharkShip, null, "SHARK ATTACK", 2f, -1, BiomeType.Assembly);
            L3.AddChallenge(ChallengeWave, PrepGoatRift, "GOAT RIFT", 2, 0, BiomeType.ClockWork);
            L3.AddChallenge(ChallengeWave, PrepFodderGhosts, "SIXTY GHOSTS", 2, 0, BiomeType.CatacombsUpper);

            if (isSpecialEvent)
            {
                L3.AddChallenge(ChallengeWyrmoids, null, "CRAWLING WYRMS III", 2, 2, BiomeType.CatacombsUpper, 1000);
            }

            L3.FinalizeList(2);

            challengePatterns.Add(L3);
        }

        ChallengeList L4 = new ChallengeList(3);
        {
            L4.AddChallenge(ChallengeSamurai, null, "SAMURAI SPLIT", 2.25f, 0, BiomeType.Space);
            L4.AddChallenge(ChallengeSamurai, null, "OMNI-STEEL", 2.25f, 1, BiomeType.Space);
            L4.AddChallenge(ChallengeScarecrowKing, null, "SCARECROW KING", 2.35f, 0, BiomeType.Space);
            L4.AddChallenge(ChallengePrinceOfFlails, null, "PRINCE OF FLAILS - III", 3f, 2, BiomeType.Space);
            L4.AddChallenge(ChallengeLasershark, null, "BLINDING BLITZ", 2, 5, BiomeType.Space);
            L4.AddChallenge(ChallengeLasershark, null, "BAD BREAKER", 2, 1, BiomeType.Space);
            L4.AddChallenge(ChallengeLasershark, null, "FLASHY FLASH", 2, 3, BiomeType.Space);
            L4.AddChallenge(ChallengeVarioTriplets, null, "VARIO TRIPLETS", 2.25f, -1, BiomeType.CatacombsUpper);

            L4.FinalizeList(2);

            challengePatterns.Add(L4);
        }

        // The last tier holds a single challenge.
        ChallengeList L5 = new ChallengeList(4);
        {
            L5.AddChallenge(ChallengeInstaDeath, null, "THIS ENDS NOW!", 2.25f, -1, BiomeType.Space);

            L5.FinalizeList(1);

            challengePatterns.Add(L5);
        }


        // The sum covers every tier. For example, proceedIndex values of 2, 3, 2, 2 and 1 give 10,
        // and the HUD then reads "WAVES REMAIN: 9", because one is subtracted for display.
        foreach (var item in challengePatterns)
        {
            wavesRemaining += item.proceedIndex;
        }

        txtWavesRemain.SetText("WAVES REMAIN: " + (wavesRemaining - 1));

        currentChallengePattern = challengePatterns[0];

        // If NumExtensions.Random(3) returns 2, the final challenge step is 7.
        finalChallengeStep = 5 + NumExtensions.Random(3);

        finalChallengeIndexes = new int[100];

        List<int> finalChallengeIndexChoices = new List<int>()
        {
            0,1,2,3
        };

        // Each draw takes one index out of the pool. When the pool is empty it is refilled with 0
        // to 3, so the 100 slots form 25 blocks, each a random ordering of the four indexes. That
        // means no index repeats within a block.
        for (int i = 0; i < 100; i++)
        {
            finalChallengeIndexes[i] = ListExtensions.RandomRemove(finalChallengeIndexChoices);
            if (finalChallengeIndexChoices.Count <= 0)
            {
                finalChallengeIndexChoices = new List<int>()
                {
                    0,1,2,3
                };
            }
        }
    }

    /// <summary>
    /// Each wave source gets this manager through Init before its waves are read. The shuffles use
    /// the seeded generator set in Start.
    /// </summary>
    void PrepWaves()
    {
        WavesLV1 WAVE_LV1 = new WavesLV1();
        WAVE_LV1.Init(this);
        WavesLV2 WAVE_LV2 = new WavesLV2();
        WAVE_LV2.Init(this);
        WavesLV3 WAVE_LV3 = new WavesLV3();
        WAVE_LV3.Init(this);
        WavesLV4 WAVE_LV4 = new WavesLV4();
        WAVE_LV4.Init(this);
        WavesLV5 WAVE_LV5 = new WavesLV5();
        WAVE_LV5.Init(this);
        WavesLV6 WAVE_LV6 = new WavesLV6();
        WAVE_LV6.Init(this);

        WavesDEBUG WAVE_DEBUG = new WavesDEBUG();
        WAVE_DEBUG.Init(this);
        DEBUGWave = WAVE_DEBUG.WaveFodderWall;

        wavePatterns = new List<List<Wave>>();

        // Levels mix sources as follows: level 0 uses LV1; level 1 uses LV1 and LV2; level 2 uses
        // LV2 and LV3; levels 3 and 4 use LV3; level 5 uses LV3 and LV4; level 6 uses LV4; level 7
        // uses LV4, LV5 and LV6; levels 8 to 19 all use LV5 and LV6.
        for (int i = 0; i < 20; i++)
        {
            wavePatterns.Add(new List<Wave>());

            List<Wave> choices = new List<Wave>();

            // Both branches add the same LV1 waves, so level 0 is the same whether or not
            // DEBUG_IsTesting is set.
            if (i == 0) //LV0
            {
                if (DEBUG_IsTesting)
                {
                    choices.AddRange(WAVE_LV1.waves);
                }
                else
                {
                    choices.AddRange(WAVE_LV1.waves);
                }
            }
            if (i == 1) //LV1
            {
                choices.AddRange(WAVE_LV1.waves);
                choices.AddRange(WAVE_LV2.waves);
            }
            if (i == 2) //LV2
            {
                choices.AddRange(WAVE_LV2.waves);
                choices.AddRange(WAVE_LV3.waves);
            }
            if (i == 3) //LV3
            {
                choices.AddRange(WAVE_LV3.waves);
            }
            if (i == 4) //LV4
            {
                choices.AddRange(WAVE_LV3.waves);
            }
            if (i == 5) //LV5
            {
                choices.AddRange(WAVE_LV3.waves);
                choices.AddRange(WAVE_LV4.waves);
            }
            if (i == 6) //LV6
            {
                choices.AddRange(WAVE_LV4.waves);
            }
            if (i == 7) //LV7
            {
                choices.AddRange(WAVE_LV4.waves);
                choices.AddRange(WAVE_LV5.waves);
                choices.AddRange(WAVE_LV6.waves);
            }


            if (i >= 8) //LV8
            {
                choices.AddRange(WAVE_LV5.waves);
                choices.AddRange(WAVE_LV6.waves);
            }

            // Draws a random remaining wave, appends it and removes it, so each pattern ends up as
            // a random ordering of its choices. If the same wave object appears twice in choices,
            // Remove takes out one copy per draw, and the wave can be placed twice.
            while (choices.Count > 0)
            {
                Wave w = choices.RandomItem();

                wavePatterns[i].Add(w);

                choices.Remove(w);
            }
        }


        // Play starts on the level 0 pattern.
        currentWavePattern = wavePatterns[0];




        finalWavePattern = new List<Wave>();
        // The final wave set is built from all six sources after their own Init calls, then
        // shuffled in the same draw-and-remove way as the level patterns.
        WavesFinal FINALWAVE = new WavesFinal();
        FINALWAVE.Init(this);
        FINALWAVE.SetWaves(WAVE_LV1, WAVE_LV2, WAVE_LV3, WAVE_LV4, WAVE_LV5, WAVE_LV6);
        FINALWAVE.InitFinalWave();

        List<Wave> final = new List<Wave>();
        final.AddRange(FINALWAVE.waves);

        while (final.Count > 0)
        {
            Wave w = final.RandomItem();

            finalWavePattern.Add(w);

            final.Remove(w);
        }
    }
}
