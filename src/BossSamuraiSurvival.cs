/*
 * Runs a boss fight through three states (intro, battle, death), each advanced once per frame from
 * Update. In battle, battlestate picks one attack routine per frame. Each Start method resets the
 * shared progress fields (battlefactor, action, actionDelay, pos, reverse). Its Update method then
 * steps its own action counter until it starts another attack, calls PrepNextAttack, queues one
 * through QueueNextAttack, or parks in WaitForAction. Attack code writes pos, and Update turns pos
 * plus shake, bob and offset into the transform after the state code has run. Damage from bolts,
 * bullets, explosions and the split or omni bodies ends in Hurt, which in the final challenge
 * drains a separate phase pool and stuns the boss.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;

public class BossSamuraiSurvival : BossBaseSurvival
{
    
    /// <summary>
    /// Top-level mode. Update routes each frame to UpdateIntro, UpdateBattle or UpdateDeath from
    /// this value alone.
    /// </summary>
    private enum SamuraiState { Intro, Battle, Dead }

    /// <summary>
    /// Selects the attack routine UpdateBattle runs. WaitForAction has no case there, so the boss
    /// idles until a queued attack fires. In the queued-attack switch, only UpperSlash, LaserBeam,
    /// OmniSlash, SaltoBounce and CutLine start anything.
    /// </summary>
    private enum BattleState {ArcSideSlash, SaltoBounce, SpawnDiamond, UpperSlash, LaserBeam, BeamSlash, BlackHole, Kick, KickUp, FlyOver, FlySide, OmniSlash, Reboot, WaitForAction, AirDrop, CutLine, InstaDeath, Stun}

    /// <summary>
    /// Set from outside through SetSurvivalType and read once in StartBattle to choose the opening
    /// attack and the HP setup.
    /// </summary>
    public enum SurvivalType { SamuraiSplit, SamuraiOmni, SliceAndDice, SpaceArc, InstaDeath}

    /// <summary>
    /// Pairs a music time with a callback. UpdateBattle fires the callback once the music clock
    /// returned by GetTimeA reaches that time.
    /// </summary>
    private struct SamuraiTimedAction
    {
        public float time;
        public System.Action action;
    }

    private SurvivalType survivalType;

    [SerializeField] private float DEBUG_BONUSDAMAGE_Phase1;
    [SerializeField] private float DEBUG_BONUSDAMAGE_Phase2;
    [SerializeField] private float DEBUG_BONUSDAMAGE_Phase3;

    /// <summary>
    /// Attack-cycle selector. PrepNextAttack uses the fixed phase-0 rotation when it is 0 and the
    /// diamond rotation otherwise. UpdateReboot maps 1 and 2 to the HP refill and the next opening
    /// attack.
    /// </summary>
    public int phase;
    /// <summary>
    /// Counts finished upper-slash spawns. At 0 only upperbodyA splits, at 1 B joins, and from 2 on
    /// all three split. It is incremented after each split, so the attack grows harder each round.
    /// </summary>
    private int splitDifficulty;

    private SamuraiState state;
    private BattleState battlestate;
    
    /// <summary>
    /// Attack waiting to be started by UpdateBattle when nextAttackDelay crosses zero.
    /// QueueNextAttack overwrites both fields, so only the latest request survives.
    /// </summary>
    private BattleState nextAttack;
    private float nextAttackDelay;

    /// <summary>
    /// Shared countdown reused by nearly every attack's sub-steps. Some routines decrement it with
    /// Time.deltaTime scaled by tg or t, and others go through Countdown, so its rate depends on
    /// the routine that set it.
    /// </summary>
    private float actionDelay = 20f;
    /// <summary>
    /// Sub-step index inside the current attack. Each Start method resets it to 0, and the matching
    /// Update method branches on it.
    /// </summary>
    private int action;
    /// <summary>
    /// Number of side slashes performed. UpdateArcSideSlash adds 0.0015 per arc to the arc speed
    /// and caps the bonus at 0.015, which is reached after 10 arcs.
    /// </summary>
    private int numArcs;
    private bool arcBelow;

    /// <summary>
    /// Distance and angle of the boss from omniPos while the omni formation runs. The distance
    /// eases toward 9 and the angle turns 0.5 degrees per tstep.
    /// </summary>
    private float feetLength;
    private float feetDir;

    //special challenge mode
    private float phaseHP;
    private float phaseHPMax;

    [SerializeField] private SpriteRenderer render;
    [SerializeField] private Animator anim;
    [SerializeField] private SamuraiCape preCape;

    /// <summary>
    /// The three slash lines of the cut attack. Each is drawn in its own local space along x,
    /// between Start and End, at local x values from 20 to -20.
    /// </summary>
    [SerializeField] private Line cutlineA;
    [SerializeField] private Line cutlineB;
    [SerializeField] private Line cutlineC;
    /// <summary>
    /// Reveal progress from 0 to 1 for each cut line. UpdateCutline animates a line only while its
    /// factor is below 1, so setting a factor to 0 restarts that line's reveal.
    /// </summary>
    private float cutFactorA;
    private float cutFactorB;
    private float cutFactorC;
    /// <summary>
    /// Direction, in degrees from the origin, at which line A is placed. Line B is derived from it
    /// by turning roughly half a circle.
    /// </summary>
    private float cutlineAngle;
    /// <summary>
    /// Toggled on every StartAirDrop, so consecutive air drops come in alternately above and below
    /// the centre line.
    /// </summary>
    private bool reverseAirdrop;

    /// <summary>
    /// Supplied by InitSamurai. Attacks index 0 and 1 directly, so the list must hold at least two
    /// spots.
    /// </summary>
    private List<DodgeSpot> dodgespots;
    
    /// <summary>
    /// Current target spot. Update copies its position into spotX and spotY before the state code
    /// runs, so attacks follow a moving spot.
    /// </summary>
    private DodgeSpot dodgespot;
    
    /// <summary>
    /// Intro-only timer for re-rolling the animation speed, which gives the intro pose an uneven
    /// rhythm.
    /// </summary>
    private float animSpeedDelay = 0.25f;

    private float clearDelay;

    //Survival 
    private bool isFinalChallenge;
    private int numLasers;

    /// <summary>
    /// When positive, UpdateBattle counts it down with manager.deltatime and spawns a spawn hole
    /// every 5 seconds. It stays 0 unless StartFinalChallenge sets it.
    /// </summary>
    private float bombDelay;

    /// <summary>
    /// Stun drift. The boss moves stunSpeed per tstep along stunDirection until the queued attack
    /// replaces the Stun state.
    /// </summary>
    private float stunDirection;
    private float stunSpeed;
    
    /// <summary>
    /// Side flag kept between attacks. Most Start methods flip it, so consecutive attacks of one
    /// kind come from alternating sides, and each attack decides which side true means.
    /// </summary>
    [SerializeField] private bool reverse = true;

    /// <summary>
    /// Logical position. Update writes pos plus shake, bob and offset into localPosition every
    /// frame, and GetAimPos returns it without those extras.
    /// </summary>
    private Vector2 pos;
    private Vector2 posOrig;
    private Vector2 posTarget;
    private Vector2 velocity;
    /// <summary>
    /// Small random jitter added to the drawn position during flight approaches. It is cleared when
    /// the flight turns into a salto.
    /// </summary>
    private Vector2 offset;

    private float spotX;
    private float spotY;

    /// <summary>
    /// Progress of the teleport effect, where 1 means idle. PhaseFX sets it to 0 and Update steps
    /// it back to 1 while stretching the two phase sprites.
    /// </summary>
    private float phaseFactor = 1f;

    private float animspeed = 1f;

    private bool isFirstRound = true;

    /// <summary>
    /// False for the first call of SetupPhaseTwoActions, which builds the plain schedule. That call
    /// then sets it, so later calls build the bomb-heavy schedule.
    /// </summary>
    private bool loopFinalPhase;

    private float bobFactor;
    /// <summary>
    /// Normalised progress of the current motion, usually stepped from 0 to 1. ArcSideSlash lets it
    /// run to 2.
    /// </summary>
    private float battlefactor;
    /// <summary>
    /// Base per-tstep speed of the arc slash. It grows toward 0.02 once the arc passes 1.5.
    /// </summary>
    private float battlestep;

    private Shake shake;

    public Shake shakeUpper;

    /// <summary>
    /// Counts split signals that ask for sound. At 9, SignalUpperSplit blows up all three upper
    /// bodies, ends the upper slash and resets the count.
    /// </summary>
    private int numUppersDefeated;

    /// <summary>
    /// Time values copied from the manager at the start of every Update. tstep scales per-frame
    /// motion, tg scales most deltaTime timers, and t scales animation speed and a few timers.
    /// </summary>
    private float tstep;
    private float tg;
    private float t;

    /// <summary>
    /// Alternates the height of the spawn hole placed during lasers. It flips only when reverse is
    /// set.
    /// </summary>
    private bool laserBombReverse;

    [SerializeField] private SpriteRenderer renderShadowA;
    [SerializeField] private SpriteRenderer renderShadowB;
    [SerializeField] private SpriteRenderer renderShadowC;
    /// <summary>
    /// Ring buffer of the last 10 positions and rotations. Update shifts it by one each frame while
    /// shadows show, and UpdateShadows reads entries 2, 4 and 6 so the three afterimages lag 2, 4
    /// and 6 frames behind.
    /// </summary>
    private Vector2[] shadowPos;
    private Vector3[] shadowRots;
    private bool showshadows;

    [SerializeField] private SpriteRenderer renderPhaseA;
    [SerializeField] private SpriteRenderer renderPhaseB;
    private Vector2 phasePos;

    /// <summary>
    /// Degrees added to the z rotation per tstep during spins. Its sign sets the spin direction.
    /// </summary>
    private float rotateSpeed;
    /// <summary>
    /// Frames left before the hurt or hit flash is cleared. Update turns _FlashAmount back to 0
    /// when it reaches zero.
    /// </summary>
    private int flashDelay;
    private int ticks;

    public Sprite[] debris;

    private float spawnDelay;
    [SerializeField] private SamuraiBomb PreBomb;
    /// <summary>
    /// Bombs laid by the diamond attack. They are created asleep and woken together, in order of
    /// distance from x = 0, when the last pass ends.
    /// </summary>
    private List<SamuraiBomb> BombList;

    /// <summary>
    /// Seconds from death until UpdateDeath spawns the final ripple and destroys the boss.
    /// </summary>
    private float fadeOutDelay;
    private float fadeOutAlpha;

    public SamuraiUpperBodySurvival upperbodyA;
    public SamuraiUpperBodySurvival upperbodyB;
    public SamuraiUpperBodySurvival upperbodyC;

    [SerializeField] private SpriteRenderer fadePart1;
    [SerializeField] private SpriteRenderer fadePart2;

    private bool doBounce;

    [SerializeField] private LaserBeam laserBeam;
    private Vector2 laserPos;
    private int numLaser;

    [SerializeField] private CircleSplode PreSplode;
    [SerializeField] private BlackHole PreBlackHole;

    /// <summary>
    /// Alternates the third cut line between a near-horizontal line around y 0.5 and a
    /// near-vertical line on the player's side.
    /// </summary>
    private bool cutHorizontal;

    /// <summary>
    /// Squash effect whose bouncescale Update copies into localScale each frame. Awake sets its
    /// tick to 3.
    /// </summary>
    private Bounce bounce;

    /// <summary>
    /// Pool of 12 omni bodies built in Awake and reused by every omni slash. Hurt destroys them
    /// when the boss dies.
    /// </summary>
    private List<SamuraiOmniBodySurvival> omnibodies;
    [SerializeField] private SamuraiOmniBodySurvival PreOmnibody;
    private Vector2 omniPos;
    private float omniLength;
    private float omniAngle;

    private int numFlybys;

    [SerializeField] private RippleEffect PreRipple;
    [SerializeField] private CircleSplode PreSplodeCirlce;

    /// <summary>
    /// Position in the three-step rotation that PrepNextAttack uses after a diamond attack. It runs
    /// 0, 1, 2, then wraps to 0.
    /// </summary>
    private int numDiamonds;
    /// <summary>
    /// Set when the diamond rotation asks for a slash. It makes the next PrepNextAttack from
    /// ArcSideSlash repeat the slash once before the next diamond attack.
    /// </summary>
    private bool repeatSlash;

    private List<SamuraiTimedAction> actionList;
    /// <summary>
    /// Music-timed callbacks fired by UpdateBattle. Only index 0 is checked and at most one entry
    /// fires per frame, so entries must be added in ascending time order.
    /// </summary>
    private List<SamuraiTimedAction> timeBombList;
    private float prevMusicTime;

    /// <summary>
    /// Seconds left before the omni formation is forcibly ended. StartOmniSlash sets it to 13,
    /// enough for all 12 staggered bodies to appear first.
    /// </summary>
    private float omniDuration;

    /// <summary>
    /// Gates contact damage in Hit. Fly attacks clear it during their approach and set it again
    /// when the salto starts.
    /// </summary>
    private bool canDamagePlayer;

    private SFX sfx;
    [SerializeField] private AudioClip sfxArcSlash;
    [SerializeField] private AudioClip sfxArcSword;
    [SerializeField] private AudioClip sfxAppearTop;
    [SerializeField] private AudioClip sfxAppearBottom;
    [SerializeField] private AudioClip sfxSaltoStart;
    [SerializeField] private AudioClip sfxHurtSavant;
    [SerializeField] private AudioClip[] sfxSplit;
    [SerializeField] private AudioClip[] sfxHurt;
    [SerializeField] private AudioClip[] sfxUpperHits;
    [SerializeField] private AudioClip sfxDiamond;
    [SerializeField] private AudioClip sfxDefeat;
    [SerializeField] private AudioClip sfxCutline;
    [SerializeField] private AudioClip sfxCut;
    [SerializeField] private AudioClip sfxKick;
    [SerializeField] private AudioClip sfxJetEngine;
    [SerializeField] private AudioClip sfxFlySalto;
    [SerializeField] private AudioClip sfxOmni;
    [SerializeField] private AudioClip sfxLaser;
    [SerializeField] private AudioClip sfxCape;
    [SerializeField] private AudioClip sfxTeleport;
    [SerializeField] private AudioClip sfxOmniEnd;
    [SerializeField] private AudioClip sfxSpawnHole;
    [SerializeField] private AudioClip[] sfxBombDrops;
    [SerializeField] private AudioSource srcFly;

    /// <summary>
    /// Cursors for StepIndex, which cycles through the split and hurt clip arrays. StartUpperSlash
    /// resets splitIndex to -1.
    /// </summary>
    private int splitIndex;
    private int hurtIndex;

    [SerializeField] private SpawnHole spawnHole;
    /// <summary>
    /// Corner used by the next random spawn hole: 0 top right, 1 bottom right, 2 bottom left, 3 top
    /// left. Advancing it walks clockwise.
    /// </summary>
    private int bombQuadrantIndex;
    /// <summary>
    /// After a two-corner jump this is set to 1, so the following spawn hole moves only one corner.
    /// </summary>
    private int quadrantJumpCooldown;

    /// <summary>
    /// Builds per-instance helpers before any other callback. This includes the shadow buffers, the
    /// flash materials and the omni body pool.
    /// </summary>
    private void Awake(){
        shake = new Shake();
        shakeUpper = new Shake();
        pos = transform.position;
        bounce = new Bounce();
        bounce.bounceTick = 3;
        timeBombList = new List<SamuraiTimedAction>();

        //omni
        shadowPos = new Vector2[10];
        shadowRots = new Vector3[10];
        for (int i = 0; i < 10; i++)
        {
            // Parks every afterimage far off screen so no trail appears before real positions fill
            // the buffer.
            shadowPos[i] = new Vector2(-100, -100);
        }
        Color shadowCol = new Color(0.25f, 0.5f, 0.65f, 1f);
        renderShadowA.material.SetColor("_FlashColor", shadowCol);
        renderShadowB.material.SetColor("_FlashColor", shadowCol);
        renderShadowC.material.SetColor("_FlashColor", shadowCol);
        // With _FlashAmount at 1 the shadow sprites draw fully in the flash colour, giving tinted
        // silhouettes rather than copies of the boss.
        renderShadowA.material.SetFloat("_FlashAmount", 1f);
        renderShadowB.material.SetFloat("_FlashAmount", 1f);
        renderShadowC.material.SetFloat("_FlashAmount", 1f);

        // The two phase sprites get distinct solid colours (blue and green) for the teleport
        // stretch effect.
        renderPhaseA.material.SetColor("_FlashColor", new Color(0f, 0f,1f, 1f));
        renderPhaseB.material.SetColor("_FlashColor", new Color(0f, 1f,0f, 1f));
        renderPhaseA.material.SetFloat("_FlashAmount", 1f);
        renderPhaseB.material.SetFloat("_FlashAmount", 1f);

        omnibodies = new List<SamuraiOmniBodySurvival>();
        // Creates all 12 omni bodies up front, inactive and parked at y -100. StartOmniSlash then
        // only resets and reactivates them.
        for (int num = 0; num < 12; num++)
        {
            SamuraiOmniBodySurvival omni = Instantiate(PreOmnibody, new Vector3(0f, -100f), Quaternion.identity);
            omni.Init(this);
            omni.gameObject.SetActive(false);
            omnibodies.Add(omni);
        }
    }

    /// <summary>
    /// Registers the boss with the manager as an aim target. Defeat removes it again.
    /// </summary>
    public override void InitBoss(GameManager manager, LevelManager_Survival level, BossHUD hud, bool isFinal = false)
    {
        base.InitBoss(manager, level, hud, isFinal);
        manager.AddAimable(this);
    }

    /// <summary>
    /// Sets up the floating HP bar. CheckPhaseHP fills the pool only once isFinalChallenge is set,
    /// which StartFinalChallenge does later.
    /// </summary>
    public void InitFinal () {
        hpbar.Init(manager);
        CheckPhaseHP();
        hpbar.HideInstant();
    }

    public float GetHP()
    {
        return hp;
    }

    public void SetSurvivalType(SurvivalType t)
    {
        survivalType = t;
    }

    /// <summary>
    /// Must run before battle, because attacks index dodgespots and play sounds through sfx. It
    /// also arms a 0.5 second intro delay.
    /// </summary>
    public void InitSamurai(List<DodgeSpot> dodgespots)
    {
        this.dodgespots = dodgespots;
        laserBeam.manager = manager;

        sfx = manager.sfx;

        spawnHole.Init(manager, level);

        state = SamuraiState.Intro;
        actionDelay = 0.5f;
        action = 0;
    }

    public void HideHPBar()
    {
        if (hpbar != null)
        {
            hpbar.HideObject();
        }
    }

    /// <summary>
    /// Intro step 0 jitters the animation speed at random intervals until actionDelay runs out.
    /// Then the boss vanishes with a phase effect and parks at y -30. Step 1 waits another 0.5
    /// seconds and starts the battle.
    /// </summary>
    private void UpdateIntro(){
        if (action == 0)
        {
            animSpeedDelay -= Time.deltaTime;
            if (animSpeedDelay <= 0f)
            {
                animspeed = 0.75f + NumExtensions.Random(0.35f);
                animSpeedDelay = 0.5f + NumExtensions.Random(0.5f);
            }

            actionDelay -= Time.deltaTime * tg;
            if (actionDelay <= 0f)
            {
                animspeed = 1f;
                Disappear();
                PhaseFX(transform.position);
                transform.position = new Vector3(0f, -30f, 0f);
                action++;
                actionDelay = 0.5f;
            }
        }
        if (action == 1)
        {
            actionDelay -= Time.deltaTime * tg;
            if (actionDelay <= 0f)
            {
                StartBattle();
            }
        }
    }

    /// <summary>
    /// Enters the Battle state and launches the opening attack for the chosen survival type. The
    /// boss bar is shown except for InstaDeath.
    /// </summary>
    private void StartBattle(){
        state = SamuraiState.Battle;
        bool showBossBar = true;
        canDamagePlayer = true;

        if (survivalType == SurvivalType.SamuraiSplit)
        {
            StartUpperSlash();
        }
        if (survivalType == SurvivalType.SliceAndDice)
        {
            // Slice and dice runs on a fixed 100 HP. The HUD is set to match so its bar starts
            // full.
            hp = 100f;
            hpMAX = 100f;
            bossHUD.SetHP(100);
            bossHUD.SetHPMax(100);
            StartArcSideSlash();
        }
        if(survivalType == SurvivalType.SamuraiOmni)
        {
            feetLength = 15f;
            feetDir = NumExtensions.Random(360f);
            StartOmniSlash();
        }
        if (survivalType == SurvivalType.InstaDeath)
        {
            // The final challenge damages only the phase pool in Hurt, so hp is set to the largest
            // int and the main bar is hidden.
            hp = int.MaxValue;
            hpMAX = int.MaxValue;
            bossHUD.SetHP(int.MaxValue);
            bossHUD.SetHPMax(int.MaxValue);
            showBossBar = false;
            StartFinalChallenge();
        }

        if (showBossBar)
        {
            bossHUD.Show();
        }
    }

    /// <summary>
    /// Reads timing first, so the state code below already sees this frame's tstep, tg and t. It
    /// then writes the final transform after the state code has changed pos.
    /// </summary>
    private void Update() {
        tg = manager.GetTimeFactor();
        tstep = manager.tStep;
        t = manager.t;
        anim.speed = animspeed * t;

        // Refreshes the spot coordinates each frame so attacks that read spotX and spotY track a
        // moving dodge spot.
        if (dodgespot != null)
        {
            spotX = dodgespot.transform.position.x;
            spotY = dodgespot.transform.position.y;
        }

        switch (state){
            case SamuraiState.Intro:
                UpdateIntro();
                break;
            case SamuraiState.Battle:
                UpdateBattle();
                break;
            case SamuraiState.Dead:
                UpdateDeath();
                break;
        }

       // Bob offset from an ever-growing factor. The added y value stays within 0.1 times the ease
       // curve output.
       bobFactor += 0.02f * tstep;
        float bob = 0.1f * Tween.EaseInOut(bobFactor);
        transform.localPosition = pos + shake.offset + new Vector2(0f, bob) + offset;
        transform.localScale = bounce.bouncescale;
        bounce.Update();

        shake.Update();
        shakeUpper.Update();

        // Teleport stretch. With tstep 1 it finishes in about 10 frames. At full progress sprite A
        // is scaled 0.1 by 10, sprite B 10 by 0.1, and both have faded to alpha 0.
        if (phaseFactor < 1f)
        {
            phaseFactor.Step(0.1f * tstep, 1f);
            renderPhaseA.transform.position = phasePos;
            renderPhaseB.transform.position = phasePos;
            float ef = Tween.EaseOut(phaseFactor);
            float s1 = 1f - (0.9f * ef);
            float s2 = 1f + (9f * ef);
            renderPhaseA.transform.localScale = new Vector3(s1, s2, 1f);
            renderPhaseB.transform.localScale = new Vector3(s2, s1, 1f);
            renderPhaseA.sprite = render.sprite;
            renderPhaseB.sprite = render.sprite;
            renderPhaseA.color = new Color(1f, 1f, 1f, 1f - ef);
            renderPhaseB.color = new Color(1f, 1f, 1f, 1f - ef);
            if (phaseFactor >= 1f)
            {
                renderPhaseA.enabled = false;
                renderPhaseB.enabled = false;
            }
        }

        // Shifts the history one slot back each frame and stores the current pose at slot 0,
        // before the shadows read slots 2, 4 and 6.
        if (showshadows) {
            for (int i = shadowPos.Length - 1; i > 0; i--)
            {
                shadowPos[i] = shadowPos[i - 1];
                shadowRots[i] = shadowRots[i-1];
            }
            shadowPos[0] = transform.position;
            shadowRots[0] = transform.localEulerAngles;
            UpdateShadows();
        }

        if(flashDelay > 0)
        {
            flashDelay--;
            if(flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        // Keeps the floating bar 1.65 below the boss and unrotated, since the boss itself spins
        // during several attacks.
        if (isFinalChallenge)
        {
            hpbar.transform.position = transform.position + new Vector3(0f, -1.65f, 0f);
            hpbar.transform.eulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Each battle frame handles the queued attack timer, the periodic spawn-hole timer, the active
    /// attack's update and at most one music-timed bomb. The music time is sampled once at the top
    /// for the timed bombs.
    /// </summary>
    private void UpdateBattle()
    {
        float currentMusicTime = level.master.music.GetTimeA();

        // A queued attack starts only on the frame the delay crosses zero. Setting a new queue
        // while one is pending simply replaces it.
        if(nextAttackDelay > 0) {
            nextAttackDelay -= manager.deltatime;
            if(nextAttackDelay <= 0f) {
                switch(nextAttack){
                    case BattleState.ArcSideSlash:
                        break;
                    case BattleState.SpawnDiamond:
                        break;
                    case BattleState.UpperSlash:
                        StartUpperSlash();
                        break;
                    case BattleState.LaserBeam:
                        StartLaserBeam();
                        break;
                    case BattleState.BlackHole:
                        break;
                    case BattleState.Kick:
                        break;
                    case BattleState.KickUp:
                        break;
                    case BattleState.FlyOver:
                        break;
                    case BattleState.FlySide:
                        break;
                    case BattleState.OmniSlash:
                        feetLength = 15f;
                        feetDir = NumExtensions.Random(360f);
                        StartOmniSlash();
                        break;
                    case BattleState.SaltoBounce:
                        StartSaltoBounce();
                        break;
                    case BattleState.CutLine:
                        StartCutline();
                        break;
                }
            }
        }

        if (bombDelay > 0f)
        {
            bombDelay -= manager.deltatime;
            if (bombDelay <= 0f)
            {
                bombDelay = 5f;
                SpawnBlackHoleBombsRandom();
            }
        }

        switch(battlestate) {
            case BattleState.ArcSideSlash:
                UpdateArcSideSlash();
                break;
            case BattleState.SaltoBounce:
                UpdateSaltoBounce();
                break;
            case BattleState.SpawnDiamond:
                UpdateDiamondSpawn();
                break;
            case BattleState.UpperSlash:
                UpdateUpperSlash();
                break;
            case BattleState.LaserBeam:
                UpdateLaserBeam();
                break;
            case BattleState.BlackHole:
                UpdateBlackHole();
                break;
            case BattleState.Kick:
                UpdateKick();
                break;
            case BattleState.KickUp:
                UpdateKickUp();
                break;
            case BattleState.FlyOver:
                UpdateFlyOver();
                break;
            case BattleState.AirDrop:
                UpdateAirDrop();
                break;
            case BattleState.CutLine:
                UpdateCutline();
                break;
            case BattleState.FlySide:
                UpdateFlySide();
                break;
            case BattleState.OmniSlash:
                UpdateOmniSlash();
                break;
            case BattleState.Reboot:
                UpdateReboot();
                break;
            case BattleState.InstaDeath:
                UpdateInstaDeath();
                break;
            case BattleState.Stun:
                UpdateStun();
                break;
        }

        // Fires the earliest timed bomb once the music clock passes it and removes it, so later
        // entries wait at least one more frame.
        if(timeBombList.Count > 0f) {
            if(currentMusicTime >= timeBombList[0].time) {
                timeBombList[0].action();
                timeBombList.RemoveAt(0);
            }
        }

        this.prevMusicTime = currentMusicTime;
    }

    /// <summary>
    /// Stun drifts the boss along the direction chosen in Hurt. The state has no exit of its own
    /// and lasts until UpdateBattle starts the attack queued before the stun.
    /// </summary>
    private void UpdateStun()
    {
        pos += Geom.ToVectorDeg(stunSpeed * manager.tStep, stunDirection);
        transform.position = pos + shake.offset;
    }

    /// <summary>
    /// Starts the omni formation: 12 bodies circle the player while the boss's feet orbit nearby.
    /// Bodies appear in random order with shrinking gaps. Their delays run 1, 3, 4.75, 6.25, 7.5,
    /// 8.5, then rise by 0.5 up to 11.75, because delayAdd steps from 2 down toward 0.5 by 0.25.
    /// </summary>
    private void StartOmniSlash(){
        Appear();
        ShowShadows();
        sfx.PlayEnemyB(sfxOmni, 1f, 1f, 0f);
        battlestate = BattleState.OmniSlash;

        battlefactor = 0f;
        reverse = !reverse;
        transform.position = new Vector3(0f, 8f);

        action = 0;
        transform.localEulerAngles = Vector3.zero;
        render.flipX = !reverse;
        if (isFinalChallenge)
        {
            CheckPhaseHP();
        }

        // Bodies start evenly spaced at 30 degree steps around a random base angle.
        // UpdateOmniSlash turns the whole ring by omniSpeed each tstep.
        omniLength = 12f;
        omniAngle = NumExtensions.Random(360f);
        pos = new Vector2(0f, -15f);

        var remaining = new List<SamuraiOmniBodySurvival>();
        remaining.AddRange(omnibodies);

        float delay = 1f;
        float delayAdd = 2f;
        omniSpeed = 1f;
        anim.Play("feet");
        omniDuration = 13f;
        while (remaining.Count > 0)
        {
            SamuraiOmniBodySurvival omni = remaining.RandomItem();
            omni.DoReset();
            omni.Appear(delay);
            delay += delayAdd;
            delayAdd.Step(0.25f, 0.5f);
            remaining.Remove(omni);
        }
        float angleStep = 360f / omnibodies.Count;
        for (int i = 0; i < omnibodies.Count; i++)
        {
            SamuraiOmniBodySurvival omni = omnibodies[i];
            omni.gameObject.SetActive(true);
            omni.angle = omniAngle + (angleStep * i);
            omni.length = 12f;
            omni.SetTargetPos(level.P1.transform.position);
            omni.transform.position = new Vector3(0f, -100f);
        }
    }

    /// <summary>
    /// Refills the phase pool to 250 only when it is empty, so a partly drained pool carries over
    /// into the next attack. The bar is set to full but hidden, and it shows again through the hit
    /// handling.
    /// </summary>
    private void CheckPhaseHP()
    {
        if (isFinalChallenge)
        {
            if (phaseHP <= 0f)
            {
                phaseHP = 250f;
                phaseHPMax = phaseHP;
                hpbar.ShowObject();
                hpbar.SetHPFactor(1f);
                hpbar.HideInstant();
            }
        }
    }
    
    /// <summary>
    /// Rotates and tightens the omni ring around a centre that eases toward the player, while the
    /// boss's feet orbit that centre. When every body is inactive, either because the player
    /// destroyed them or because the timeout removed them, the attack loops or hands over to
    /// lasers.
    /// </summary>
    public void UpdateOmniSlash(){

        omniAngle += omniSpeed * tstep;
        omniSpeed.Step(0.001f * tstep, 3f);

        omniLength = omniLength.EaseTowards(0.02f * tstep, 10f);
        omniPos = omniPos.EaseTowards(0.01f * tstep, level.P1.transform.position);

        int numKilled = 0;
        float angleStep = 360f / omnibodies.Count;
        for (int i = 0; i < omnibodies.Count; i++)
        {
            SamuraiOmniBodySurvival omni = omnibodies[i];
            // Bodies in the middle of an attack keep their own angle. Only idle bodies are snapped
            // back into the rotating ring.
            if (!omni.isAttack)
            {
                omni.angle = omniAngle + angleStep * i;
            }
            omni.SetTargetPos(level.P1.transform.position);
            if(!omni.gameObject.activeSelf)
            {
                numKilled++;
            }
        }

        feetDir += 0.5f * tstep;
        feetLength.Ease(0.02f * tstep, 9f);
        pos = omniPos + Geom.ToVectorDeg(feetLength, feetDir);
        transform.position = pos;

        
        // On timeout the remaining bodies are removed. The count above was taken before that, so
        // the hand-over happens on the next frame, when all 12 read as inactive.
        omniDuration -= Time.deltaTime * tg;
        if(omniDuration <= 0) {
            manager.WildShake(0.16f, 0.01f, 3);
            manager.SetFlash(Color.white, 0.15f, 0.01f, 0f, "FlashLayer", 0);
		    manager.sfx.PlayImpactA(sfxOmniEnd, 1f, 1f, 0f);
            foreach (SamuraiOmniBodySurvival body in omnibodies)
            {
                if (body.gameObject.activeInHierarchy)
                {
                    body.DefeatFX(3f);
                    body.gameObject.SetActive(false);
                }
            }
        }

        // In the final challenge the formation is followed by a run of lasers. Otherwise the omni
        // slash simply restarts with a fresh ring.
        if(numKilled >= omnibodies.Count){
            if (isFinalChallenge)
            {
                numLasers = 2 + NumExtensions.Random(3);
                QueueNextAttack(0.5f, BattleState.LaserBeam);
                battlestate = BattleState.WaitForAction;
            }
            else
            {
                StartOmniSlash();
            }
        }
    }

    /// <summary>
    /// Schedules an attack for UpdateBattle to start after delay seconds of manager.deltatime. It
    /// replaces any attack already waiting.
    /// </summary>
    private void QueueNextAttack(float delay, BattleState attack)
    {
        nextAttackDelay = delay;
        nextAttack = attack;
    }

    /// <summary>
    /// Approaches an elevator from 15 units outside it at its height minus 0.3. The first kick also
    /// sets the space drift moving away from the kicked side.
    /// </summary>
    private void StartKick(){
        Appear();
        ShowShadows();
        battlestate = BattleState.Kick;
        battlefactor = 0f;
        reverse = !reverse;
        dodgespot = reverse ? dodgespots[0] : dodgespots[1];

        if(!reverse){
            pos.x = level.elevatorL.transform.position.x - 15f;
            pos.y = level.elevatorL.transform.position.y - 0.3f;
        }else{
            pos.x = level.elevatorR.transform.position.x + 15f;
            pos.y = level.elevatorR.transform.position.y - 0.3f;
        }

        action = 0;
        anim.Play("sidecharge");
        transform.localEulerAngles = Vector3.zero;
        render.flipX = !reverse;
        sfx.PlayEnemyA(sfxKick, 1f, 1f, 0f);
    }

    private void UpdateKick(){
        
        Elevator elevator = reverse ? level.elevatorR : level.elevatorL;
        
        if(action == 0)
        {
            // The approach steps 0.05 per frame without tstep, so it takes 20 frames. The retreat
            // below steps 0.1 per frame and takes 10.
            battlefactor.Step(0.05f, 1f);
            if (!reverse)
            {
                Vector2 p1 = new Vector2(elevator.transform.position.x - 15f, elevator.transform.position.y - 0.3f);
                Vector2 p2 = new Vector2(elevator.transform.position.x - 1.9f, elevator.transform.position.y - 0.3f);
                pos = p1 + (p2 - p1) * battlefactor;
            }
            else
            {
                Vector2 p1 = new Vector2(elevator.transform.position.x + 15f, elevator.transform.position.y - 0.3f);
                Vector2 p2 = new Vector2(elevator.transform.position.x + 1.9f, elevator.transform.position.y - 0.3f);
                pos = p1 + (p2 - p1) * battlefactor;
            }
            if (battlefactor >= 1f)
            {
                action = 1;
                anim.Play("sideslash",0,1f);
                HideShadows();
                manager.ShakeCam(0.16f,0.16f,true,0.051f,0.015f);
                manager.SetFlash(Color.white,0.1f, 0.01f, 0f, "FlashLayer", 0);
                battlefactor = 0f;

                // The space push is applied only once. Later kicks keep the speed and direction
                // set by the first one.
                if (!level.space.isKicked)
                {
                    level.space.isKicked = true;
                    level.space.speed = 0.5f;
                    level.space.direction = !reverse ? 180f : 0f;
                }
            }
        }
        if(action == 1)
        {
            battlefactor.Step(0.1f, 1f);
            if (!reverse)
            {
                Vector2 p1 = new Vector2(elevator.transform.position.x - 15f, elevator.transform.position.y - 0.3f);
                Vector2 p2 = new Vector2(elevator.transform.position.x - 1.9f, elevator.transform.position.y - 0.3f);
                pos = p2 + (p1 - p2) * battlefactor;
            }
            else
            {
                Vector2 p1 = new Vector2(elevator.transform.position.x + 15f, elevator.transform.position.y - 0.3f);
                Vector2 p2 = new Vector2(elevator.transform.position.x + 1.9f, elevator.transform.position.y - 0.3f);
                pos = p2 + (p1 - p2) * battlefactor;
            }
            
            if (battlefactor >= 1f)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
        if (action == 2)
        {
            actionDelay.Step(Time.deltaTime, 0f);
            if(actionDelay <= 0f)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
    }

    /// <summary>
    /// Vertical version of the kick. The boss rises from 15 below the right elevator to 1.9 below
    /// it, then drops back out.
    /// </summary>
    private void StartKickUp(){
        Appear();
        anim.Play("flyup");
        battlestate = BattleState.KickUp;
        battlefactor = 0f;
        action = 0;
        render.flipX = false;
        spawnDelay = 0f;
        transform.localEulerAngles = Vector3.zero;
        sfx.PlayEnemyA(sfxKick, 1f, 1f, 0f);
    }

    private void UpdateKickUp(){
        if(action == 0)
        {
            battlefactor.Step(0.05f, 1f);
            Elevator elevator = level.elevatorR;
            Vector2 p1 = new Vector2(elevator.transform.position.x, elevator.transform.position.y - 15f);
            Vector2 p2 = new Vector2(elevator.transform.position.x, elevator.transform.position.y - 1.9f);
            pos = p1 + (p2 - p1) * battlefactor;
            if (battlefactor >= 1f)
            {
                action = 1;
                HideShadows();
                manager.ShakeCam(0.16f, 0.16f, true, 0.051f, 0.015f);
                manager.SetFlash(Color.white, 0.1f, 0.01f, 0f, "FlashLayer", 0);
                battlefactor = 0f;
            }
        }
        if (action == 1)
        {
            battlefactor.Step(0.1f, 1f);
            Elevator elevator = level.elevatorR;
            Vector2 p1 = new Vector2(elevator.transform.position.x, elevator.transform.position.y - 15f);
            Vector2 p2 = new Vector2(elevator.transform.position.x, elevator.transform.position.y - 1.9f);
            pos = p2 + (p1 - p2) * battlefactor;
            if (battlefactor >= 1f)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
        if (action == 2)
        {
            actionDelay.Step(Time.deltaTime, 0f);
            if (actionDelay <= 0f)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
    }

    /// <summary>
    /// Starts a horizontal jet fly-by that bombs the middle of the arena. Contact damage stays off
    /// until the boss flips into its salto.
    /// </summary>
    private void StartFlyOver(){
        Appear();
        anim.Play("flyside");
        battlestate = BattleState.FlyOver;
        manager.FocusPoint.SetFocusNudge(0f, 1.5f);
        battlefactor = 0f;
        action = 0;
        spawnDelay = 0f;
        transform.localEulerAngles = Vector3.zero;
        dodgespot = reverse ? level.dodgespots[0] : level.dodgespots[1];
        render.flipX = !reverse;
        canDamagePlayer = false;

        srcFly.clip = sfxJetEngine;
        srcFly.volume = 0f;
        srcFly.Play();
        srcFly.loop = true;
    }

    private void UpdateFlyOver(){
        Vector3 p = dodgespot.transform.position;
        // Maps x from -15 to 15 onto a stereo pan from -1 to 1. For example, x 7.5 gives factor
        // 0.75 and pan 0.5.
        float pan = transform.position.x.FindMidFactor(-15f, 15f) * 2f - 1f;
        srcFly.panStereo = pan;
        if(action == 0)
        {
            // The engine fades in over the first third of the approach, since volume is
            // battlefactor times 3, clamped to 1.
            float vol = battlefactor * 3f;
            srcFly.volume = vol.Clamp(0f, 1f);

            Vector2 p1 = new Vector2(15f, p.y + 5.5f);
            Vector2 p2 = new Vector2(-4f, p.y + 5.5f);
            if (!reverse)
            {
                p1 = new Vector2(-15f, p.y + 5.5f);
                p2 = new Vector2(4f, p.y + 5.5f);
            }
            battlefactor.Step(0.01f * tstep, 1f);
            pos = p1 + (p2 - p1) * battlefactor;
            if(ticks % 2 == 0) {
                offset = Geom.ToVectorDeg(NumExtensions.Random(0.05f), NumExtensions.Random(360f));
            }
            // Bombs drop every 0.15 seconds while the boss is over the central band between x -4
            // and 6 (between -6 and 4 on the mirrored pass). Each bomb waits 1.5 seconds before
            // waking.
            if((reverse && pos.x < 6f && pos.x > -4f) || (!reverse && pos.x > -6f && pos.x < 4f))
            {
                spawnDelay -= Time.deltaTime * tg;
                if (spawnDelay <= 0f)
                {
                    spawnDelay = 0.15f;
                    var bomb = Instantiate(PreBomb, pos, Quaternion.identity);
                    bomb.Init(manager, level);
                    bomb.HP = 3;
                    bomb.SetWakeDelay(1.5f);
                    sfx.PlayEnemyC(sfxBombDrops.RandomItem(), 1f, 1f, 0f);
                }
            }

            if (ticks % 10 == 0)
            {
                var deb = manager.CreateDebris(transform.position, render.sprite, false, true, 10);
                if (deb != null)
                {
                    deb.SetColor(new Color(0.5f, 0.5f, 1f, 0.5f));
                    deb.SetGravity(0f);
                    if (reverse)
                    {
                        deb.SetVelocity(new Vector2(1f, 0f));
                    }
                    else
                    {
                        deb.SetVelocity(new Vector2(-1f, 0f));
                    }
                    deb.SetAngle(0f);
                    deb.SetLife(0.2f);
                    deb.dontRotate = true;
                }
            }

            if (battlefactor >= 1f)
            {
                action = 1;
                offset = Vector2.zero;
                battlefactor = 0f;
                anim.Play("saltoFast");
                ShowShadows();

                srcFly.Stop();
                srcFly.clip = sfxFlySalto;
                srcFly.Play();
                srcFly.loop = false;
                canDamagePlayer = true;

                actionDelay = 0.35f;
                if (reverse){
                    rotateSpeed = 55f;
                }else{
                    rotateSpeed = -55f;
                }

                shake.SetShake(0.12f, 0.12f, true, 0.03f, 0.03f);
                bounce.SetBounce(BounceType.Soft);
            }
        }
        if(action == 1)
        {
            float toAdd = 0.015f * tstep;
            battlefactor.Step(toAdd, 1f);
            // The salto moves x 5 units further in the flight direction, with the ease input
            // doubled so that motion front-loads, while y drops 5.5 down to the dodge spot's
            // height.
            float nextX = -4f - 5f * Tween.EaseOut(battlefactor * 2f);
            if (!reverse)
            {
                nextX = 4f + 5f * Tween.EaseOut(battlefactor * 2f);
            }
            float nextY = p.y + 5.5f + -5.5f * Tween.EaseInOut(battlefactor);
            pos = new Vector2(nextX, nextY);
            if (battlefactor >= 1f)
            {
                action = 2;
                battlefactor = 0f;
            }
        }
        // The exit speeds up from 0.3 to 0.5 units per tstep. The reverse exit waits 0.5 seconds
        // in step 3, which also resets the camera nudge. The other exit ends the attack as soon as
        // it leaves at x -15.
        if(action == 2)
        {
            battlefactor.Step(0.01f * tstep, 1f);
            srcFly.volume = (1f - battlefactor * 2f).Clamp(0f, 1f);
            if (reverse)
            {
                pos.x += (0.3f + (0.2f * battlefactor)) * tstep;
                if (pos.x > 15f)
                {
                    action = 3;
                    actionDelay = 0.5f;
                }
            }
            else
            {
                pos.x -= (0.3f + (0.2f * battlefactor)) * tstep;
                if (pos.x < -15f)
                {
                    action = 3;
                    battlestate = BattleState.WaitForAction;
                    srcFly.Stop();
                }
            }
        }
        if (action >= 1)
        {
            transform.localEulerAngles += new Vector3(0f, 0f, rotateSpeed * tstep);
        }
        if (action == 3)
        {
            actionDelay -= Time.deltaTime;
            if (actionDelay <= 0f)
            {
                battlestate = BattleState.WaitForAction;
                manager.FocusPoint.ResetFocusNudge();
            }
        }
    }

    /// <summary>
    /// Air drop flies inside the rotating fly-origin frame. pos is applied as a local position, so
    /// the path turns with level.space.direction. The start pos of (100, 100) keeps it off screen
    /// until the first update.
    /// </summary>
    private void StartAirDrop()
    {
        Appear();
        anim.Play("flyside");
        battlestate = BattleState.AirDrop;
        reverse = reverseAirdrop;
        reverseAirdrop = !reverseAirdrop;
        HideShadows();

        battlefactor = 0f;
        action = 0;
        spawnDelay = 0f;
        transform.localEulerAngles = Vector3.zero;

        // The sprite is mirrored vertically when the drift direction lies in the range above 90
        // and up to 180 degrees, so the boss does not fly upside down in that quadrant.
        if (level.space.direction <= 90f)
        {
            render.flipX = false;
            render.flipY = false;
        }
        else if (level.space.direction <= 180f)
        {
            render.flipX = false;
            render.flipY = true;
        }
        else
        {
            render.flipX = false;
            render.flipY = false;
        }

        transform.parent = level.samuraiFlyOrigin.transform;
        pos = new Vector2(100f, 100f);
        transform.localPosition = pos;
        canDamagePlayer = false;

        srcFly.clip = sfxJetEngine;
        srcFly.volume = 0f;
        srcFly.Play();
        srcFly.loop = true;
    }

    private void UpdateAirDrop()
    {
        // Re-aims the parent frame to the current drift direction every frame, so the local path
        // of 15 to -4 follows the drift as it changes.
        level.samuraiFlyOrigin.transform.eulerAngles = new Vector3(0f, 0f, level.space.direction);
        float pan = transform.position.x.FindMidFactor(-15f, 15f) * 2f - 1f;
        srcFly.panStereo = pan;
        if (action == 0)
        {
            float vol = battlefactor * 3f;
            srcFly.volume = vol.Clamp(0f, 1f);

            // The approach speed eases from 0.05 down to 0.015 per tstep, so the boss slows as it
            // nears x -4.
            float toAdd = 0.05f + (-0.035f * Tween.EaseOut(battlefactor));
            battlefactor.Step(toAdd * tstep, 1f);
            if (!reverse)
            {
                Vector2 p1 = new Vector2(15f, 3.5f);
                Vector2 p2 = new Vector2(-4f, 3.5f);
                pos = p1 + (p2 - p1) * battlefactor;
            }
            else
            {
                Vector2 p1 = new Vector2(15f, -3.5f);
                Vector2 p2 = new Vector2(-4f, -3.5f);
                pos = p1 + (p2 - p1) * battlefactor;
            }
            if (ticks % 2 == 0)
            {
                offset = Geom.ToVectorDeg(NumExtensions.Random(0.05f), NumExtensions.Random(360f));
            }

            if (ticks % 10 == 0)
            {
                var deb = manager.CreateDebris(transform.position, render.sprite, false, true, 10);
                if (deb != null)
                {
                    deb.SetColor(new Color(0.5f, 0.5f, 1f, 0.5f));
                    deb.SetGravity(0f);
                    deb.SetVelocity(Geom.ToVectorDeg(1f, level.space.direction));
                    deb.SetAngle(transform.eulerAngles.z);
                    deb.SetLife(0.2f);
                    deb.SetSmokes(0);
                    deb.FlipX(render.flipX);
                    deb.FlipY(render.flipY);
                    deb.dontRotate = true;
                }
            }

            transform.localEulerAngles = new Vector3(0f, 0f, 0f);

            if (battlefactor >= 1f)
            {
                action = 1;
                offset = Vector2.zero;
                battlefactor = 0f;
                anim.Play("saltoFast");
                ShowShadows();

                srcFly.Stop();
                srcFly.clip = sfxFlySalto;
                srcFly.Play();
                srcFly.loop = false;
                canDamagePlayer = true;

                actionDelay = 0.35f;
                if (reverse)
                {
                    rotateSpeed = 55f;
                }
                else
                {
                    rotateSpeed = -55f;
                }

                shake.SetShake(0.12f, 0.12f, true, 0.03f, 0.03f);
                bounce.SetBounce(BounceType.Soft);
            }
        }
        if (action == 1)
        {
            float toAdd = 0.015f * tstep;
            battlefactor.Step(toAdd, 1f);
            float nextX = -4f - 5f * Tween.EaseOut(battlefactor * 2f);
            float vertOff = reverse ? -3.5f : 3.5f;
            // The salto crosses the centre line. From y 3.5 it ends at 3.5 - 4.2 = -0.7, and the
            // mirrored run goes from -3.5 to 0.7.
            float nextY = vertOff - (vertOff * 1.2f) * Tween.EaseInOut(battlefactor);
            pos = new Vector2(nextX, nextY);
            if (battlefactor >= 1f)
            {
                action = 2;
                battlefactor = 0f;
            }
        }
        if (action == 2)
        {
            float toAdd = 0.01f * tstep;
            battlefactor.Step(toAdd, 1f);
            srcFly.volume = (1f - battlefactor * 2f).Clamp(0f, 1f);
            pos.x += (0.3f + (0.2f * battlefactor)) * tstep;
            if (pos.x > 15f)
            {
                action = 3;
                actionDelay = 0.5f;
            }
        }
        if (action >= 1)
        {
            transform.eulerAngles += new Vector3(0f, 0f, rotateSpeed * tstep);
        }
        if (action == 3)
        {
            actionDelay -= Time.deltaTime;
            if (actionDelay <= 0f)
            {
                // Detaches from the fly origin before parking at (-100, -100). Without that,
                // Update would keep writing pos relative to the rotated frame.
                battlestate = BattleState.WaitForAction;
                manager.FocusPoint.ResetFocusNudge();
                transform.parent = null;
                transform.position = new Vector3(-100f, -100f);
                pos = transform.position;
                render.flipX = false;
                render.flipY = false;
            }
        }
    }

    /// <summary>
    /// Sets up three cut lines shown one after another. The boss then dashes along each in turn.
    /// Line A starts at zero length, with both ends at local x 20 and alpha 0, and is revealed by
    /// UpdateCutline.
    /// </summary>
    private void StartCutline()
    {
        battlestate = BattleState.CutLine;
        action = 0;
        actionDelay = 0.1f;
        battlefactor = 0f;

        cutFactorA = 0f;
        cutlineA.gameObject.SetActive(true);
        cutlineA.transform.parent = null;
        cutlineA.Color = new Color(1f, 1f, 1f, 0f);
        cutlineA.Start = new Vector3(20f, 0f,0f);
        cutlineA.End = new Vector3(20f, 0f,0f);
        cutlineA.Thickness = 6f;

        // Places line A on the left arc (125 to 235 degrees) or the right arc (-55 to 55 degrees),
        // 6 to 6.5 units from the origin. It is rotated a quarter turn with up to 15 degrees of
        // jitter, so it runs across that radius.
        if (NumExtensions.Chance(100f))
        {
            cutlineAngle = UnityEngine.Random.Range(125f, 235f);
        }
        else
        {
            cutlineAngle = UnityEngine.Random.Range(-55f, 55f);
        }
        cutlineA.transform.position = Geom.ToVectorDeg(6f + NumExtensions.Random(0.5f), cutlineAngle);
        cutlineA.transform.eulerAngles = new Vector3(0f, 0f, cutlineAngle + 90f + NumExtensions.Slingr(15f));

       manager.sfx.PlayEnemyA(sfxCutline, 0.6f, 1f, 0f);

        Appear();
        anim.Play("flyside");
        HideShadows();
        render.flipX = false;
        render.flipY = false;

        battlefactor = 0f;
        spawnDelay = 0f;
        transform.localEulerAngles = Vector3.zero;

        // The boss waits off screen at (100, 100) while the lines are drawn, and appears only when
        // the dashes begin.
        pos = new Vector2(100f, 100f);
        transform.localPosition = pos;

        if (isFinalChallenge)
        {
            CheckPhaseHP();
        }
    }

    private void UpdateCutline()
    {
        // Each revealed line grows from local x 20 to -20 in about 9 frames at tstep 1, since it
        // steps 0.115 per tstep. Its thickness shrinks from 6 to 0.01 over the first 75 percent,
        // then swells to 0.03 as a thin final mark.
        if (cutFactorA < 1f)
        {
            cutFactorA.Step(0.115f * tstep, 1f);
            cutlineA.Color = new Color(1f, 1f, 1f, cutFactorA);
            cutlineA.Start = new Vector3(20f - 40f * cutFactorA, 0f);
            if(cutFactorA < 0.75f)
            {
                cutlineA.Thickness = 6f + -5.99f * Tween.EaseOut(cutFactorA.FindMidFactor(0f,0.75f));
            }
            else
            {
                cutlineA.Thickness = 0.01f + 0.02f * Tween.EaseInOut(cutFactorA.FindMidFactor(0.75f, 1f));
            }
        }
        if (cutFactorB < 1f)
        {
            cutFactorB.Step(0.115f * tstep, 1f);
            cutlineB.Color = new Color(1f, 1f, 1f, cutFactorB);
            cutlineB.Start = new Vector3(20f - 40f * cutFactorB, 0f);
            if (cutFactorB < 0.75f)
            {
                cutlineB.Thickness = 6f + -5.99f * Tween.EaseOut(cutFactorB.FindMidFactor(0f, 0.75f));
            }
            else
            {
                cutlineB.Thickness = 0.01f + 0.02f * Tween.EaseInOut(cutFactorB.FindMidFactor(0.75f, 1f));
            }
        }
        if (cutFactorC < 1f)
        {
            cutFactorC.Step(0.115f * tstep, 1f);
            cutlineC.Color = new Color(1f, 1f, 1f, cutFactorC);
            cutlineC.Start = new Vector3(20f - 40f * cutFactorC, 0f);
            if (cutFactorC < 0.75f)
            {
                cutlineC.Thickness = 6f + -5.99f * Tween.EaseOut(cutFactorC.FindMidFactor(0f, 0.75f));
            }
            else
            {
                cutlineC.Thickness = 0.01f + 0.02f * Tween.EaseInOut(cutFactorC.FindMidFactor(0.75f, 1f));
            }
        }
        // Line B follows 0.1 seconds after A, on the opposite side, turned a further 15 to 30
        // degrees. For example, A at 200 degrees with offset 20 puts B at 400, which is the same
        // as 40 degrees.
        if(action == 0 && actionDelay.Countdown(manager.tg))
        {
            action = 1;
            actionDelay = 0.1f;
            manager.sfx.PlayEnemyA(sfxCutline, 0.6f, 1.1f, 0f);
            cutFactorB = 0f;
            cutlineB.gameObject.SetActive(true);
            cutlineB.transform.parent = null;
            cutlineB.Color = new Color(1f, 1f, 1f, 0f);
            cutlineB.Start = new Vector3(20f, 0f, 0f);
            cutlineB.End = new Vector3(20f, 0f, 0f);
            cutlineB.Thickness = 0.6f;
            float angleOffset = 15f + NumExtensions.Random(15f);
            cutlineAngle = cutlineAngle + 180f + (NumExtensions.Chance(100f) ? angleOffset : -angleOffset);
            cutlineB.transform.position = Geom.ToVectorDeg(5.5f + NumExtensions.Random(0.5f), cutlineAngle);
            cutlineB.transform.eulerAngles = new Vector3(0f, 0f, cutlineAngle + 90f + NumExtensions.Slingr(15f));
        }
        if(action == 1 && actionDelay.Countdown(manager.tg))
        {
            action = 2;
            actionDelay = 0.25f;
            battlefactor = 0f;
            manager.sfx.PlayEnemyA(sfxCutline, 0.6f, 1.2f, 0f);
            cutFactorC = 0f;
            cutlineC.gameObject.SetActive(true);
            cutlineC.transform.parent = null;
            cutlineC.Color = new Color(1f, 1f, 1f, 0f);
            cutlineC.Start = new Vector3(20f, 0f, 0f);
            cutlineC.End = new Vector3(20f, 0f, 0f);
            cutlineC.Thickness = 0.6f;
            // Line C alternates between a near-horizontal line around y 0.5 and a near-vertical
            // line at x about 1.8 on the player's side.
            if (cutHorizontal)
            {
                cutlineC.transform.position = new Vector3(0f, 0.5f + NumExtensions.Random(0.25f));
                cutlineC.transform.eulerAngles = new Vector3(0f, 0f, NumExtensions.Slingr(15f));
            }
            else if (manager.P1.transform.position.x > 0f)
            {
                cutlineC.transform.position = new Vector3(1.8f + NumExtensions.Slingr(0.2f), 0.5f);
                cutlineC.transform.eulerAngles = new Vector3(0f, 0f, 90f + NumExtensions.Slingr(15f));
            }
            else
            {
                cutlineC.transform.position = new Vector3(-(1.8f + NumExtensions.Slingr(0.2f)), 0.5f);
                cutlineC.transform.eulerAngles = new Vector3(0f, 0f, 90f + NumExtensions.Slingr(15f));
            }
            cutHorizontal = !cutHorizontal;
        }
        // After a 0.25 second wind-up the dashes start. Each dash moves the boss from local x 20
        // to -20 along its line in 20 steps of 0.05 per tstep.
        if(action == 2 && actionDelay.Countdown(manager.tg))
        {
            action = 3;
            battlefactor = 0f;
            actionDelay = 0f;
            manager.WildShake(0.06f, 0.01f, 3);
            manager.sfx.PlayEnemyB(sfxCut, 0.6f, 1f, 0f);
        }
        if(action == 3)
        {
            actionDelay.Countdown(manager.tg);
            if (actionDelay <= 0f)
            {
                battlefactor.Step(0.05f * tstep, 1f);
                // The boss rides the line while the line's End follows it. The drawn segment
                // between End and the already-finished Start shrinks away behind the dash.
                pos = cutlineA.transform.position.XY() + Geom.ToVectorDeg((20f - 40f * battlefactor), cutlineA.transform.eulerAngles.z);
                
                cutlineA.End = new Vector3(20f - 40f * battlefactor, 0f);
                transform.eulerAngles = new Vector3(0f, 0f, cutlineA.transform.eulerAngles.z);
                if (battlefactor >= 1f)
                {
                    actionDelay = 0.01f;
                    action = 4;
                    battlefactor = 0f;
                    manager.WildShake(0.06f, 0.01f, 3);
                    manager.sfx.PlayEnemyB(sfxCut, 0.6f, 1.1f, 0f);
                }
            }
        }
        if (action == 4)
        {
            actionDelay.Countdown(manager.tg);
            if (actionDelay <= 0f)
            {
                battlefactor.Step(0.05f * tstep, 1f);
                pos = cutlineB.transform.position.XY() + Geom.ToVectorDeg((20f - 40f * battlefactor), cutlineB.transform.eulerAngles.z);

                cutlineB.End = new Vector3(20f - 40f * battlefactor, 0f);
                transform.eulerAngles = new Vector3(0f, 0f, cutlineB.transform.eulerAngles.z);
                if (battlefactor >= 1f)
                {
                    actionDelay = 0.01f;
                    action = 5;
                    battlefactor = 0f;
                    manager.WildShake(0.06f, 0.01f, 3);
                    manager.sfx.PlayEnemyB(sfxCut, 0.6f, 1.2f, 0f);
                }
            }
        }
        if (action == 5)
        {
            actionDelay.Countdown(manager.tg);
            if (actionDelay <= 0f)
            {
                battlefactor.Step(0.05f * tstep, 1f);
                pos = cutlineC.transform.position.XY() + Geom.ToVectorDeg((20f - 40f * battlefactor), cutlineC.transform.eulerAngles.z);

                cutlineC.End = new Vector3(20f - 40f * battlefactor, 0f);
                transform.eulerAngles = new Vector3(0f, 0f, cutlineC.transform.eulerAngles.z);
                if (battlefactor >= 1f)
                {
                    // In the final challenge each full cut round spends one of numCuts. When none
                    // remain the omni slash starts; otherwise another round is queued half a
                    // second later.
                    if (isFinalChallenge)
                    {
                        action = 6;
                        numCuts--;
                        if(numCuts <= 0)
                        {
                            feetLength = 15f;
                            feetDir = NumExtensions.Random(360f);
                            StartOmniSlash();
                        }
                        else
                        {
                            QueueNextAttack(0.5f, BattleState.CutLine);
                            battlestate = BattleState.WaitForAction;
                        }
                    }
                    else
                    {
                        battlestate = BattleState.WaitForAction;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Places a spawn hole in one of four corners (x ±7.5, y 0.5 ± 3), moving clockwise by 1 or 2
    /// corners. Random.Range(1, 3) on ints yields 1 or 2. Example: index 3 with a jump of 2 wraps
    /// to 1.
    /// </summary>
    private void SpawnBlackHoleBombsRandom()
    {
        int numJumps = UnityEngine.Random.Range(1,3);
        if(quadrantJumpCooldown > 0)
        {
            quadrantJumpCooldown--;
            numJumps = 1;
        }
        if(numJumps >= 2)
        {
            quadrantJumpCooldown = 1;
        }
        bombQuadrantIndex += numJumps;
        if(bombQuadrantIndex >= 4)
        {
            bombQuadrantIndex -= 4;
        }

        spawnHole.gameObject.SetActive(true);
        spawnHole.transform.parent = null;
        // bombAmount is passed to the hole and grows through UpgradeBombs.
        spawnHole.Appear(bombAmount);

        float yOffset = 0.5f;

        if(bombQuadrantIndex == 0)
        {
            spawnHole.SetPos(new Vector2(7.5f, yOffset + 3f));
        }
        if (bombQuadrantIndex == 1)
        {
            spawnHole.SetPos(new Vector2(7.5f, yOffset - 3f));
        }
        if (bombQuadrantIndex == 2)
        {
            spawnHole.SetPos(new Vector2(-7.5f, yOffset - 3f));
        }
        if (bombQuadrantIndex == 3)
        {
            spawnHole.SetPos(new Vector2(-7.5f, yOffset + 3f));
        }
        manager.sfx.PlayHUDC(sfxSpawnHole, 0.6f, 1.75f, 0f);
    }

    /// <summary>
    /// During lasers the hole goes to the side opposite the boss. On the reverse side it alternates
    /// between y 1.25 and -1.25; on the other side it keeps the height last chosen.
    /// </summary>
    private void SpawnBlackHoleBombsDuringLaser()
    {
        spawnHole.gameObject.SetActive(true);
        spawnHole.transform.parent = null;
        spawnHole.Appear(bombAmount);
        if (reverse)
        {
            laserBombReverse = !laserBombReverse;
            if (laserBombReverse)
            {
                spawnHole.SetPos(new Vector2(-7.5f, 1.25f));
            }
            else
            {
                spawnHole.SetPos(new Vector2(-7.5f, -1.25f));
            }
        }
        else
        {
            if (laserBombReverse)
            {
                spawnHole.SetPos(new Vector2(7.5f, -1.25f));
            }
            else
            {
                spawnHole.SetPos(new Vector2(7.5f, 1.25f));
            }
        }
        manager.sfx.PlayHUDC(sfxSpawnHole, 0.6f, 2f, 0f);
    }

    /// <summary>
    /// Rises beside the current dodge spot from y -15 to 2, 4 units to its right, or to its left
    /// when reverse is set. It drops bombs every 0.1 seconds while inside the band between y -4 and
    /// 4.
    /// </summary>
    private void StartFlySide(){
        Appear();
        anim.Play("flyup");
        battlestate = BattleState.FlySide;
        battlefactor = 0f;
        action = 0;
        render.flipX = false;
        spawnDelay = 0f;
        transform.localEulerAngles = Vector3.zero;
        canDamagePlayer = false;

        if (reverse)
        {
            dodgespot = dodgespots[0];
        }
        else
        {
            dodgespot = dodgespots[1];
        }

        srcFly.clip = sfxJetEngine;
        srcFly.volume = 0f;
        srcFly.Play();
        srcFly.loop = true;
    }

    private void UpdateFlySide()
    {
        Vector3 pdest = dodgespot.transform.position;

        float pan = transform.position.x.FindMidFactor(-15f, 15f) * 2f - 1f;
        srcFly.panStereo = pan;
        if (action == 0)
        {
            float vol = battlefactor * 2f;
            srcFly.volume = vol.Clamp(0f, 1f);

            Vector2 p1 = new Vector2(pdest.x + 4f, -15f);
            Vector2 p2 = new Vector2(pdest.x + 4f, 2f);
            if (reverse)
            {
                p1.x = pdest.x - 4f;
                p2.x = pdest.x - 4f;
            }
            battlefactor.Step(0.0125f * tstep, 1f);
            pos = p1 + (p2 - p1) * battlefactor;
            if (ticks % 2 == 0)
            {
                offset = Geom.ToVectorDeg(NumExtensions.Random(0.05f), NumExtensions.Random(360f));
            }

            if (ticks % 10 == 0)
            {
                var deb = manager.CreateDebris(transform.position, render.sprite, false, true, 10);
                if (deb != null)
                {
                    deb.SetColor(new Color(0.5f, 0.5f, 1f, 0.5f));
                    deb.SetGravity(0f);
                    deb.SetVelocity(new Vector2(0f,-1f));
                    deb.SetAngle(0f);
                    deb.SetLife(0.2f);
                }
            }
            if (pos.y > -4f && pos.y < 4f)
            {
                spawnDelay -= Time.deltaTime * tg;
                if (spawnDelay <= 0f)
                {
                    spawnDelay = 0.1f;
                    var bomb = Instantiate(PreBomb, pos, Quaternion.identity);
                    bomb.Init(manager, level);
                    bomb.HP = 3;
                    bomb.SetWakeDelay(1.5f);
                    sfx.PlayEnemyC(sfxBombDrops.RandomItem(), 1f, 1f, 0f);
                }
            }

            if (battlefactor >= 1f){
                action = 1;
                offset = Vector2.zero;
                battlefactor = 0f;
                anim.Play("saltoFast");
                ShowShadows();
                canDamagePlayer = true;
                srcFly.Stop();
                srcFly.clip = sfxFlySalto;
                srcFly.Play();
                srcFly.loop = false;

                actionDelay = 0.35f;
                shake.SetShake(0.12f,0.12f, true, 0.03f, 0.03f);
                bounce.SetBounce(BounceType.Soft);
                manager.ShakeCam(0.12f, 0.12f, true, 0.03f, 0.03f);
                if (reverse){
                    rotateSpeed = -55f;
                }else{
                    rotateSpeed = 55f;
                }
                render.flipX = reverse;
            }
        }
        if(action == 1)
        {
            float toAdd = 0.015f * tstep;
            battlefactor.Step(toAdd, 1f);
            // The salto moves x 4 units onto the spot's x and lifts y from 2 to 6. The boss then
            // falls out of view below y -15.
            float nextX = pdest.x + 4f - 4f * Tween.EaseInOut(battlefactor);
            if (reverse)
            {
                nextX = pdest.x - 4f + 4f * Tween.EaseInOut(battlefactor);
            }
            float nextY = 2f + 4f * Tween.EaseOut(battlefactor * 2f);
            pos = new Vector2(nextX, nextY);
            if (battlefactor >= 1f)
            {
                action = 2;
                battlefactor = 0f;
            }
        }
        if(action == 2)
        {
            battlefactor.Step(0.01f * tstep, 1f);
            pos.y -= (0.3f + (0.1f * battlefactor)) * tstep;
            srcFly.volume = (1f - battlefactor * 2f).Clamp(0f, 1f);
            if (pos.y < -15f)
            {
                battlestate = BattleState.WaitForAction;
                srcFly.Stop();
            }
        }
        if (action >= 1)
        {
            transform.localEulerAngles += new Vector3(0f, 0f, rotateSpeed * tstep);
        }
        if (action == 3)
        {
            actionDelay -= Time.deltaTime * tg;
            if (actionDelay <= 0f)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
    }

    /// <summary>
    /// Starts one side slash toward the alternating dodge spot, from 14 units to its side. After
    /// each slash UpdateArcSideSlash immediately starts the next one, with the count raising the
    /// speed.
    /// </summary>
    private void StartArcSideSlash(){
        Appear();
        ShowShadows();

        battlestate = BattleState.ArcSideSlash;
        battlefactor = 0f;
        battlestep = 0.015f;

        reverse = !reverse;
        if (reverse)
        {
            dodgespot = dodgespots[0];
            pos.x = dodgespot.transform.position.x + 14f;
        }
        else
        {
            dodgespot = dodgespots[1];
            pos.x = dodgespot.transform.position.x - 14f;
        }
        arcBelow = NumExtensions.Chance(100f);
        if (arcBelow)
        {
            pos.y = dodgespot.transform.position.y + 3.5f;
        }
        else
        {
            pos.y = dodgespot.transform.position.y - 3.5f;
        }
        action = 0;
        anim.Play("sidecharge");
        render.flipX = reverse;
        transform.localEulerAngles = Vector3.zero;
        sfx.PlayEnemyA(sfxArcSlash, 1f, 1f, 0f);
    }

    private void UpdateArcSideSlash(){
        if(action == 0){

            float oldfactor = battlefactor;
            // Arc speed per tstep is battlestep plus 0.0015 per past arc, capped at 0.015. For
            // example, after 4 arcs it is 0.015 + 0.006 = 0.021, so reaching 2 takes about 95
            // tsteps.
            float acceleate = (0.0015f * numArcs);
            if (acceleate > 0.015f)
            {
                acceleate = 0.015f;
            }
            battlefactor += (battlestep + acceleate) * tstep;
            if (battlefactor >= 1.5f)
            {
                battlestep.Step(0.001f * tstep, 0.02f);
            }
            
            if (!reverse)
            {
                pos.x = spotX - 14f + 20f * Tween.EaseOut(battlefactor);
            }
            else
            {
                pos.x = spotX + 14f - 20f * Tween.EaseOut(battlefactor);
            }
            // Height is held 5 above or below the spot for the first quarter of the run, then
            // eases level with the spot between 0.5 and 1.5.
            if(battlefactor < 0.5f)
            {
                if (!arcBelow)
                {
                    pos.y = spotY + 5f;
                }
                else
                {
                    pos.y = spotY - 5f;
                }
            }
            if(battlefactor > 0.5f && battlefactor < 1.5f)
            {
                float settleFactor = NumExtensions.FindMidFactor(battlefactor, 0.5f, 1.5f);
                if (!arcBelow)
                {
                    pos.y = spotY + 5f - 5f * Tween.EaseInOut(settleFactor);
                }
                else
                {
                    pos.y = spotY - 5f + 5f * Tween.EaseInOut(settleFactor);
                }
            }
            // Checking the crossing from below 1.4 makes the slash animation and sword sound fire
            // only once per arc.
            if(oldfactor < 1.4f && battlefactor >= 1.4f) {
                anim.Play("sideslash");
                sfx.PlayEnemyB(sfxArcSword, 1f, 1f, 0f);
            }
            if (battlefactor >= 2f){
                action = 1;
                actionDelay = 0.01f;
                Disappear();
            }
        }
        if(action == 1){
            actionDelay -= Time.deltaTime * t;
            if (actionDelay <= 0f)
            {
                numArcs++;
                StartArcSideSlash();
            }
        }
    }

    /// <summary>
    /// Places the boss 15 units left of the player, at the player's height, for a stab run. Contact
    /// damage is off because the stab is applied directly to the player.
    /// </summary>
    private void StartInstaDeath()
    {
        Appear();
        ShowShadows();

        battlestate = BattleState.InstaDeath;
        battlefactor = 0f;

        canDamagePlayer = false;

        pos.x = manager.P1.transform.position.x - 15f;
        pos.y = manager.P1.transform.position.y;
        action = 0;
        anim.Play("stab");
        render.flipX = reverse;
        transform.localEulerAngles = Vector3.zero;

        sfx.StopAll();
        manager.sfx.PlayStrong(manager.sfx.sfxFinalStab, 1f, 1f, 0f, -1);
    }

    /// <summary>
    /// The flag must be set before StartCutline, because StartCutline calls CheckPhaseHP, which
    /// fills the 250 pool only in the final challenge. Periodic spawn holes start after 5 seconds.
    /// </summary>
    private void StartFinalChallenge()
    {
        isFinalChallenge = true;
        level.StartFinalCreepWave();
        StartCutline();
        bombDelay = 5f;
    }

    /// <summary>
    /// Closes the 15 units to the player in 10 tsteps. It then triggers the player's stab and moves
    /// the sprite to the front layer. bobFactor is zeroed each approach frame so the boss does not
    /// bob during the run.
    /// </summary>
    private void UpdateInstaDeath(){
        if(action == 0)
        {
            float oldfactor = battlefactor;
            battlefactor += 0.1f * tstep;
            pos.x = manager.P1.transform.position.x - 15f + (15f) * battlefactor;
            pos.y = manager.P1.transform.position.y;
            pos += new Vector2(-0.8f,-0.25f);
            if(battlefactor > 1f)
            {
                action++;
                actionDelay = 3f;
                shake.SetShake(0.12f, 0.12f, false, 0.03f, 0.03f);
                manager.Level.PlayerSavant.Stab(true, 1.5f);
                render.sortingLayerName = "FrontLayer";
                render.sortingOrder = 2;
            }
            bobFactor = 0f;
        }
    }

    /// <summary>
    /// Drops in 8 above a dodge spot for a salto between the two elevators. CheckPhaseHP refills
    /// the final-challenge pool if the last attack emptied it.
    /// </summary>
    private void StartSaltoBounce(){
        showshadows = false;
        Appear();

        battlestate = BattleState.SaltoBounce;
        battlefactor = 0f;
        battlestep = 0.015f;
        CheckPhaseHP();

        transform.localEulerAngles = Vector3.zero;
        if (reverse){
            dodgespot = dodgespots[1];
            pos.x = dodgespot.transform.position.x + 4f;
        }else{
            dodgespot = dodgespots[0];
            pos.x = dodgespot.transform.position.x - 4f;
        }
        pos.y = dodgespot.transform.position.y + 8f;
        action = 0;
        anim.Play("idle");
        render.flipX = reverse;

        sfx.PlayEnemyC(sfxAppearTop, 1f, 1f, 0f);
    }

    private void UpdateSaltoBounce()
    {
        float targetHeight = 7.5f;
        // Descends from 8 to 1 above the spot in about 40 tsteps. It waits 0.25 seconds, winds up
        // for 0.35, then spins for 1 second before jumping.
        if (action == 0)
        {
            battlefactor.Step(0.025f * tstep, 1f);
            if (reverse)
            {
                pos.x = spotX + (6f);
            }
            else
            {
                pos.x = spotX - (6f);
            }
            pos.y = spotY + 8f - 7f * Tween.EaseOut(battlefactor);
            if (battlefactor >= 1f)
            {
                action = 1;
                actionDelay = 0.25f;
            }
        }
        if (action == 1)
        {
            actionDelay -= Time.deltaTime * t;
            if(actionDelay <= 0f)
            {
                anim.Play("saltoReady");
                actionDelay = 0.35f;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                action = 2;
                render.flipX = !reverse;
                sfx.PlayEnemyA(sfxSaltoStart, 1f, 1f, 0f);
            }
        }
        if(action == 2)
        {
            actionDelay -= Time.deltaTime * t;
            if (actionDelay <= 0f)
            {
                action++;
                actionDelay = 1f;
            }
        }
        // Spin speed steps toward ±55 degrees per tstep. Passing 15 switches to the fast salto
        // pose with afterimages.
        if (action >= 3 && action <= 6)
        {
            float prevSpeed = rotateSpeed;
            if (!reverse)
            {
                rotateSpeed.Step(0.35f * tstep, -55f);
                if (prevSpeed > -15f && rotateSpeed <= -15f)
                {
                    anim.Play("saltoFast");
                    ShowShadows();
                }
            }
            else
            {
                rotateSpeed.Step(0.35f * tstep, 55f);
                if (prevSpeed < 15f && rotateSpeed >= 15f)
                {
                    anim.Play("saltoFast");
                    showshadows = true;
                    ShowShadows();
                }
            }
            transform.localEulerAngles += new Vector3(0f, 0f, rotateSpeed * tstep);
        }
        if (action == 3)
        {
            actionDelay -= Time.deltaTime * t;
            if(actionDelay <= 0f)
            {
                battlefactor = 0f;
                action = 4;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                battlefactor = 0f;
                posOrig = pos;
                posTarget = new Vector2(spotX, spotY);
            }
        }
        // Jump arc: rises 7.5 during the first half and falls to the spot's height in the second,
        // while x eases to the spot's current x.
        if(action == 4)
        {
            battlefactor += 0.0125f * tstep;
            if(battlefactor < 0.5f) {
                pos.y = posOrig.y + targetHeight * Tween.EaseOut(battlefactor * 2f);
            } else {
                float yHeights = posOrig.y + targetHeight;
                pos.y = yHeights + (spotY - yHeights) * Tween.EaseIn(battlefactor * 2f - 1f);
            }
            posTarget = dodgespot.transform.position;
            pos.x = posOrig.x + (posTarget.x - posOrig.x) * Tween.EaseOut(battlefactor);
            if (battlefactor >= 1f){
				shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                action = 5;
                posOrig = pos;
                battlefactor = 0f;
                // Retargets the opposite dodge spot and shakes that side's elevator. Update copies
                // the new spot's coordinates into spotX and spotY from the next frame.
                if (!reverse){
                    dodgespot = dodgespots[1];
                    level.elevatorR.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }else{
                    dodgespot = dodgespots[0];
                    level.elevatorL.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                posOrig = pos;
                posTarget = dodgespot.transform.position;
            }
            float prevSpeed = rotateSpeed;
            rotateSpeed.Step(0.1f * tstep, -35f);
            if (prevSpeed > -15f && rotateSpeed <= -15f)
            {
                anim.Play("saltoFast");
            }
            transform.localEulerAngles += new Vector3(0f, 0f, rotateSpeed * tstep);
        }
        if (action == 5){
            battlefactor += 0.0125f * tstep;
            if(battlefactor < 0.5f) {
                pos.y = posOrig.y + targetHeight * Tween.EaseOut(battlefactor * 2f);
            } else {
                float yHeights = posOrig.y + targetHeight;
                pos.y = yHeights + (spotY - yHeights) * Tween.EaseIn(battlefactor * 2f - 1f);
            }
            posTarget = dodgespot.transform.position;
            pos.x = posOrig.x + (posTarget.x - posOrig.x) * Tween.EaseOut(battlefactor);
            if (battlefactor >= 1f){
                action = 6;
				shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                if (!reverse){
                    // Launch velocity starts at 0.375 up. Its y part steps down 0.012 per tstep
                    // toward -0.5, so the peak comes after about 31 tsteps, and the boss drops
                    // until it is below y -12.
                    velocity = new Vector2(0.075f,0.375f);
                    level.elevatorL.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }else{
                    velocity = new Vector2(-0.075f, 0.375f);
                    level.elevatorR.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
            }
        }
        if(action == 6){
            pos += velocity * tstep;
            velocity.y.Step(0.012f * tstep, -0.5f);
            velocity.x.Step(0.0001f * tstep, 0f);
            if(transform.position.y <= -12f){
                rotateSpeed = 0f;
                HideShadows();
                Disappear();
                transform.localEulerAngles = Vector3.zero;
                action = 7;
                actionDelay = 0.5f;
            }
        }
        // After half a second out of view the next attack is chosen. battlestate still reads
        // SaltoBounce at that point, which PrepNextAttack relies on.
        if (action == 7)
        {
            actionDelay -= Time.deltaTime * t;
            if(actionDelay <= 0f)
            {
                PrepNextAttack();
            }
        }
    }

    /// <summary>
    /// Runs four diagonal passes across the arena, each 24 units long on x and y and shifted 6
    /// units sideways, laying sleeping bombs along each.
    /// </summary>
    private void StartDiamondSpawn() {
        ShowShadows();
        Appear();

        battlestate = BattleState.SpawnDiamond;
        battlefactor = 0f;
        battlestep = 0.015f;

        BombList = new List<SamuraiBomb>();
        action = 0;
        anim.Play("flyside");
        render.flipX = false;
        render.flipY = false;
        spawnDelay = 0f;

        sfx.PlayEnemyA(sfxDiamond, 1f, 1f, 0f);
    }

    private void UpdateDiamondSpawn(){
        if(action == 0){

            if (reverse)
            {
                posOrig = new Vector2(12f, -12f);
                posTarget = new Vector2(-12f, 12f);
                posOrig.x += 6f;
                posTarget.x += 6f;
                transform.localEulerAngles = new Vector3(0f,0f, -45f);
                render.flipY = false;
            }
            else
            {
                posOrig = new Vector2(-12f, -12f);
                posTarget = new Vector2(12f, 12f);
                posOrig.x -= 6f;
                posTarget.x -= 6f;
                transform.localEulerAngles = new Vector3(0f, 0f, 225f); 
                render.flipY = true;
            }
            // Each step sets its pass's end points every frame. The shared block below then moves
            // along them, and the switch to the next pass sees the previous frame's battlefactor.
            if (battlefactor >= 1f){
                battlefactor = 0f;
                spawnDelay = 0f;
                action = 1;
                sfx.PlayEnemyA(sfxDiamond, 1f, 1f, 0f);
            }
        }
        if (action == 1){

            if (reverse)
            {
                posOrig = new Vector2(-12f, -12f);
                posTarget = new Vector2(12f, 12f);
                posOrig.x -= 6f;
                posTarget.x -= 6f;
                transform.localEulerAngles = new Vector3(0f, 0f, 225f); 
                render.flipY = true;
            }
            else
            {
                posOrig = new Vector2(12f, -12f);
                posTarget = new Vector2(-12f, 12f);
                posOrig.x += 6f;
                posTarget.x += 6f;
                transform.localEulerAngles = new Vector3(0f, 0f, -45f);
                render.flipY = false;
            }

            if (battlefactor >= 1f){
                battlefactor = 0f;
                spawnDelay = 0f;
                action = 2;
                sfx.PlayEnemyA(sfxDiamond, 1f, 1f, 0f);
            }
        }
        if (action == 2){
            
            posOrig = new Vector2(12f, 12f);
            posTarget = new Vector2(-12f, -12f);
            posOrig.x += 6f;
            posTarget.x += 6f;
            transform.localEulerAngles = new Vector3(0f,0f, 45f);
            render.flipX = false;
            render.flipY = false;

            if (battlefactor >= 1f){
                battlefactor = 0f;
                spawnDelay = 0f;
                action = 3;
                sfx.PlayEnemyA(sfxDiamond, 1f, 1f, 0f);
            }
        }
        if (action == 3){

            posOrig = new Vector2(-12f, 12f);
            posTarget = new Vector2(12f, -12f);
            posOrig.x -= 6f;
            posTarget.x -= 6f;
            transform.localEulerAngles = new Vector3(0f, 0f, 315f);
            render.flipY = false;
            render.flipX = true;

            if (battlefactor >= 1f){
                battlefactor = 0f;
                spawnDelay = 0f;
                action = 4;
                actionDelay = 0.15f;
                HideShadows();
            }
        }
        // Each pass takes about 29 tsteps at 0.035 per tstep. Bombs appear while progress is
        // between 0.565 and 0.75, one every 2 tsteps, which gives about three bombs per pass.
        if (action >= 0 && action < 4){
            battlefactor += 0.035f * tstep;
            pos = posOrig + ((posTarget - posOrig) * battlefactor);
            float bombStart = 0.565f;
            float bombEnd = 0.75f;
            if(battlefactor > bombStart && battlefactor < bombEnd) {
                spawnDelay -= tstep;
                if(spawnDelay <= 0f) {
                    spawnDelay = 2f;
                    SamuraiBomb bomb = Instantiate(PreBomb, transform.position, Quaternion.identity);
                    bomb.Init(manager, level);
                    bomb.HP = 3;
                    bomb.SetWakeDelay(1000f);
                    bomb.Flip(transform.position.x < 0f);
                    BombList.Add(bomb);
                }
            }
        }
        // Wakes the bombs after 0.01 + 0.05·|x| seconds. For example, x 0 wakes at 0.01 and x 6 at
        // 0.31, so bombs near the centre go off first.
        if(action == 4 && actionDelay.Countdown(tg)) {
            action = 5;
            actionDelay = 1.5f;
            int numBomb = 0;
            foreach(SamuraiBomb bomb in BombList) {
                if(bomb != null){
                    float abs = bomb.transform.position.x.Abs();
                    float delay = (0.01f + (abs * 0.05f));
                    bomb.SetWakeDelay(delay);
                }
                numBomb++;
            }
        }
        if(action == 5 && actionDelay.Countdown(tg)) {
            actionDelay = 3;
            PrepNextAttack();
        }
    }

    /// <summary>
    /// Rises at x ±7.5 and splits into up to three upper bodies whose count grows with
    /// splitDifficulty. The attack then waits in action 2 until EndUpperSlash moves it on.
    /// </summary>
    private void StartUpperSlash(){
        Appear();
        HideShadows();

        battlestate = BattleState.UpperSlash;
        battlefactor = 0f;
        battlestep = 0.015f;
        reverse = !reverse;
        transform.localEulerAngles = Vector3.zero;
        upperbodyA.DoReset();
        upperbodyB.DoReset();
        upperbodyC.DoReset();
        CheckPhaseHP();
        action = 0;
        anim.Play("sideslash",0,1f);
        render.flipX = !reverse;
        sfx.PlayEnemyA(sfxAppearTop, 1f, 1f, 0f);
        splitIndex = -1;
    }

    private void UpdateUpperSlash()
    {
        if (action == 0)
        {
            // Rises from y -12 to 1.5 over the first 75 percent of the motion, then settles down
            // to y 0.
            battlefactor.Step(0.0175f * tstep, 1f);
            pos.x = reverse ? 7.5f : -7.5f;

            if (battlefactor < 0.75f)
            {
                float toDisplay = NumExtensions.FindMidFactor(battlefactor, 0f, 0.75f);
                pos.y = -12f + (13.5f * Tween.EaseOut(toDisplay));
            }
            else
            {
                float toDisplay = NumExtensions.FindMidFactor(battlefactor, 0.75f, 1f);
                pos.y = 1.5f + (-1.5f * Tween.EaseIn(toDisplay));
            }
            if (battlefactor >= 1f)
            {
                shake.SetShake(0, -0.06f, false, 0.01f, 0.01f);
                anim.Play("idle");
                actionDelay = 1f;
                action = 1;
            }
        }
        if (action == 1)
        {
            float prevDelay = actionDelay;
            // This wait uses the fixed unscaled step times t, so tg does not affect it. The split
            // sound plays once, as the delay passes 0.1.
            actionDelay -= Time.fixedUnscaledDeltaTime * t;
            if (actionDelay <= 0.1f && prevDelay > 0.1)
            {
                sfx.PlayEnemyB(sfxSplit.StepIndex(ref splitIndex), 1f, 1f, 0f);
            }
            if (actionDelay <= 0f)
            {
                anim.Play("feet");
                upperbodyA.gameObject.SetActive(true);
                upperbodyA.transform.position = transform.position;
                upperbodyA.Init();
                if (splitDifficulty >= 1)
                {
                    upperbodyB.gameObject.SetActive(true);
                    upperbodyB.transform.position = transform.position;
                    upperbodyB.Init();
                }
                if (splitDifficulty >= 2)
                {
                    upperbodyC.gameObject.SetActive(true);
                    upperbodyC.transform.position = transform.position;
                    upperbodyC.Init();
                }
                // On the left, the bodies split toward 0, 45 and -45 degrees. On the right, they
                // split toward 180, 225 and 135.
                if (pos.x < 0f)
                {
                    upperbodyA.Split(false, 0f);
                    if (splitDifficulty >= 1)
                    {
                        upperbodyB.Split(false, 0f + 45f);
                    }
                    if (splitDifficulty >= 2)
                    {
                        upperbodyC.Split(false, 0f - 45f);
                    }
                }
                else
                {
                    upperbodyA.Split(false, 0f + 180f);
                    if (splitDifficulty >= 1)
                    {
                        upperbodyB.Split(false, 0f + 180f + 45f);
                    }
                    if (splitDifficulty >= 2)
                    {
                        upperbodyC.Split(false, 0f + 180f - 45f);
                    }
                }
                splitDifficulty++;
                action = 2;
            }
        }
        // Sinks back to y -12. In the final challenge the loop moves on to the cut lines;
        // otherwise another, harder upper slash begins.
        if (action == 3)
        {
            battlefactor.Step(0.035f * tstep, 1f);
            pos.y = -12f * Tween.EaseIn(battlefactor);
            if (battlefactor >= 1f)
            {
                if (isFinalChallenge)
                {
                    StartCutline();
                }
                else
                {
                    StartUpperSlash();
                }
            }
        }
    }

    /// <summary>
    /// Ignored once the boss has no hp left. Otherwise it hides all three bodies and starts the
    /// sink-out step of UpdateUpperSlash.
    /// </summary>
    public void EndUpperSlash()
    {
        if (hp <= 0f)
        {
            return;
        }

        action = 3;
        battlefactor = 0f;
        upperbodyA.gameObject.SetActive(false);
        upperbodyB.gameObject.SetActive(false);
        upperbodyC.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only calls that ask for sound count toward the 9 needed to end the upper slash.
    /// </summary>
    public void SignalUpperSplit(bool playsfx)
    {
        if (playsfx)
        {
            numUppersDefeated++;
            if(numUppersDefeated >= 9)
            {
                Instantiate(PreSplode, upperbodyA.transform.position, Quaternion.identity);
                Instantiate(PreSplode, upperbodyB.transform.position, Quaternion.identity);
                Instantiate(PreSplode, upperbodyC.transform.position, Quaternion.identity);
                EndUpperSlash();
                numUppersDefeated = 0;
            }
            sfx.PlayEnemyB(sfxSplit.StepIndex(ref splitIndex), 1f, 1f, 0f);
        }
    }

    /// <summary>
    /// Starts hidden at y -100 and flips side each time. UpdateLaserBeam lowers it into view,
    /// fires, then teleports it out.
    /// </summary>
    private void StartLaserBeam(){
        transform.position = new Vector3(0f, -100f);
        pos = transform.position;
        Appear();
        HideShadows();

        battlestate = BattleState.LaserBeam;
        battlefactor = 0f;
        battlestep = 0.015f;
        transform.localEulerAngles = Vector3.zero;
        reverse = !reverse;

        action = 0;
        anim.Play("laserReady");
        render.flipX = !reverse;
        if (isFinalChallenge)
        {
            CheckPhaseHP();
        }
    }

    private void UpdateLaserBeam(){
        if(action == 0 && battlefactor < 1f)
        {
            // Drops from y 12 to 3, then drifts to 3.5. Its steps are doubled compared with the
            // black-hole descent.
            pos.x = reverse ? 5f : -5f;
            if (battlefactor < 0.75f)
            {
                battlefactor.Step(0.01f * tstep * 2f, 1f);
                float toDisplay = battlefactor.FindMidFactor(0f, 0.75f);
                pos.y = 12f + (-9f * Tween.EaseOut(toDisplay));
            }
            else
            {
                battlefactor.Step(0.0075f * tstep * 2f, 1f);
                float toDisplay = battlefactor.FindMidFactor(0.75f, 1f);
                pos.y = 3f + (0.5f * Tween.EaseInOut(toDisplay));
            }

            if (battlefactor >= 1f)
            {
                actionDelay = 0.1f;
                action = 1;
            }
        }
        if(action == 1 && actionDelay.Countdown(tg)) {
            laserBeam.gameObject.SetActive(true);
            laserBeam.Shoot();
            actionDelay = 0.75f;
            anim.Play("laserCharge");
            action = 2;
            sfx.PlayEnemyC(sfxLaser, 1f, 1f, 0f);
            // Aims the beam down toward the centre: 235 degrees from the right side, -55 degrees
            // from the left.
            if(transform.position.x > 0f) {
                laserBeam.transform.localEulerAngles = new Vector3(0f, 0f, 180f + 55f);
            } else {
                laserBeam.transform.localEulerAngles = new Vector3(0f, 0f, -55f);
            }
        }
        if(action == 2 && actionDelay.Countdown(tg)){
            manager.ShakeCam(0.16f, 0.16f, true, 0.03f, 0.03f);
            shake.SetShake(0f, 0.06f, false, 0.01f, 0.01f);
            manager.SetFlash(Color.white, 0.1f, 0.01f, 0.75f, "FlashLayer", 0);
            anim.Play("laserLoop");
            actionDelay = 1f;
            action = 3;
        }
        if(action == 3 && actionDelay.Countdown(tg)){
            Disappear();
            HideShadows();
            PhaseFX(transform.position);
            transform.position = new Vector3(0f, -30f, 0f); 
            // Chaining follows the level's final-challenge flag. A run of numLasers beams ends in
            // a salto bounce; otherwise the attack just waits.
            if (level.isFinalChallenge)
            {
                numLasers--;
                if(numLasers <= 0)
                {
                    QueueNextAttack(0.5f, BattleState.SaltoBounce);
                }
                else
                {
                    QueueNextAttack(0.5f, BattleState.LaserBeam);
                }
                action = 4;
            }else{
                battlestate = BattleState.WaitForAction;
            }
        }
        if(action == 4) {
            battlestate = BattleState.WaitForAction;
        }
    }

    /// <summary>
    /// Descends like the laser but at half its step rate. It then snaps its fingers to spawn a
    /// black hole beside its hand.
    /// </summary>
    private void StartBlackHole(){
        Appear();
        HideShadows();

        battlestate = BattleState.BlackHole;
        battlefactor = 0f;
        battlestep = 0.015f;
        transform.localEulerAngles = Vector3.zero;
        action = 0;
        anim.Play("idle");
        render.flipX = reverse;
    }

    private void UpdateBlackHole(){
        if(action == 0 && battlefactor < 1f)
        {
            pos.x = reverse ? 5f : -5f;
            if (battlefactor < 0.75f)
            {
                battlefactor.Step(0.01f * tstep, 1f);
                float toDisplay = battlefactor.FindMidFactor(0f, 0.75f);
                pos.y = 12f + (-9f * Tween.EaseOut(toDisplay));
            }
            else
            {
                battlefactor.Step(0.0075f * tstep, 1f);
                float toDisplay = battlefactor.FindMidFactor(0.75f, 1f);
                pos.y = 3f + (0.5f * Tween.EaseInOut(toDisplay));
            }

            if (battlefactor >= 1f)
            {
                actionDelay = 0.75f;
                action = 1;
            }
        }
        if (action == 1 && actionDelay.Countdown(tg))
        {
            anim.Play("knipsReady");
            actionDelay = 1f;
            action = 2;
        }
        if (action == 2 && actionDelay.Countdown(tg))
        {
            anim.Play("knips");
            actionDelay = 2f;
            action = 3;
            battlefactor = 0f;

            // The hole appears 0.75 to the side (the side set by reverse) and 0.9 above the boss.
            // A CircleSplode is spawned at the same spot.
            float offsetX = transform.position.x - 0.75f;
            if (!reverse)
            {
                offsetX = transform.position.x + 0.75f;
            }

            Vector3 offsetPos = new Vector3(offsetX,transform.position.y + 0.9f);
            BlackHole blackhole = Instantiate(PreBlackHole, offsetPos, Quaternion.identity);
            blackhole.manager = manager;
            blackhole.Appear(2f);
            Instantiate(PreSplode, offsetPos, Quaternion.identity);
        }
        if(action == 3) {
            if(actionDelay.Countdown(tg)) {
                ShowShadows();
            }
            // After the 2 second hold the boss falls, speeding up as battlefactor grows, until it
            // passes y -12.
            if(actionDelay <= 0f) {
                battlefactor.Step(0.01f, 1f);
                pos.y -= (0.3f) * battlefactor;
                if(pos.y < -12f) {
                    action = 4;
                    actionDelay = 1f;
                }
            }
        }
        if(action == 4) {
            actionDelay.Countdown(tg);
            if(actionDelay <= 0f) {
                HideShadows();
            }
        }
    }

    /// <summary>
    /// Chooses the follow-up from the attack that just ended, so it must run before any Start
    /// method overwrites battlestate. In phase 0 the rotation is slash, salto, upper slash. In
    /// later phases most attacks lead into the diamond spawn, which cycles slash (twice), salto and
    /// upper slash.
    /// </summary>
    private void PrepNextAttack()
    {
        switch (battlestate)
        {
            case BattleState.ArcSideSlash:
                if (phase == 0)
                {
                    StartSaltoBounce();
                }
                else
                {
                    if (repeatSlash)
                    {
                        repeatSlash = false;
                        StartArcSideSlash();
                    }
                    else
                    {
                        StartDiamondSpawn();
                    }
                }
                break;
            case BattleState.SaltoBounce:
                if (phase == 0)
                {
                    StartUpperSlash();
                }
                else
                {
                    StartDiamondSpawn();
                }
                break;
            case BattleState.UpperSlash:
                if (phase == 0)
                {
                    StartArcSideSlash();
                }
                else
                {
                    StartDiamondSpawn();
                }
                break;

            case BattleState.SpawnDiamond:
                if(numDiamonds == 0)
                {
                    repeatSlash = true;
                    StartArcSideSlash();
                    numDiamonds = 1;
                }else if(numDiamonds == 1)
                {
                    StartSaltoBounce();
                    numDiamonds = 2;
                }
                else if(numDiamonds == 2)
                {
                    StartUpperSlash();
                    numDiamonds = 0;
                }
                break;
        }
    }

    private void SlashFX() {
        shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
        manager.ShakeCam(0.12f, 0.12f, true, 0.015f, 0.015f);
    }

    /// <summary>
    /// Clears the history to an off-screen spot before enabling the afterimages, so they do not
    /// streak in from where the boss last was.
    /// </summary>
    private void ShowShadows() {
        for(int i = 0; i < shadowPos.Length; i++) {
            shadowPos[i] = new Vector2(0f, -100f);
        }
        showshadows = true;
        renderShadowA.enabled = true;
        renderShadowB.enabled = true;
        renderShadowC.enabled = true;
        UpdateShadows();
    }

    /// <summary>
    /// Clears the afterimages and also parks their renderers off screen.
    /// </summary>
    private void HideShadows() {
        showshadows = false;
        renderShadowA.enabled = false;
        renderShadowB.enabled = false;
        renderShadowC.enabled = false;
        renderShadowA.transform.position = new Vector3(0f, -100f);
        renderShadowB.transform.position = new Vector3(0f, -100f);
        renderShadowC.transform.position = new Vector3(0f, -100f);
        for(int i = 0; i < shadowPos.Length; i++)
        {
            shadowPos[i] = new Vector2(0f, -100f);
            shadowRots[i] = Vector2.zero;
        }
    }

    /// <summary>
    /// Hides the boss and the afterimages but keeps showshadows, so Appear can bring the
    /// afterimages back with it.
    /// </summary>
    private void Disappear() {
        render.enabled = false;
        renderShadowA.enabled = false;
        renderShadowB.enabled = false;
        renderShadowC.enabled = false;
    }

    private void Appear() {
        render.enabled = true;
        if(showshadows) {
            renderShadowA.enabled = true;
            renderShadowB.enabled = true;
            renderShadowC.enabled = true;
            UpdateShadows();
        }
    }

    /// <summary>
    /// Spawns the cape effect offset 1.15 right and 0.4 up from the boss, with a light camera
    /// shake.
    /// </summary>
    private void CreateCapeFX() {
        Instantiate(preCape, transform.position + new Vector3(1.15f, 0.4f), Quaternion.identity);
        manager.ShakeCam(0.08f, 0.08f, true, 0.02f, 0.02f);
    }

    protected void OnTriggerEnter2D(Collider2D collision) {
        Hit(collision.gameObject);
    }

    /// <summary>
    /// Hits are ignored while the boss is dead or hidden, so attacks that disappear between steps
    /// cannot be hurt in that gap. Bolts, super bolts and the player are handled in turn.
    /// </summary>
    public override void Hit(GameObject hit){
        if (state == SamuraiState.Dead)
        {
            return;
        }
        if (!render.enabled)
        {
            return;
        }
        Bolt bolt = hit.GetComponent<Bolt>();
        if (bolt != null) {
            FlashHurt(3);
            shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);
            sfx.PlayImpactB(sfxHurt.StepIndex(ref hurtIndex), 1f, 1f, 0f);
            manager.P1.AddSuperBar((UnityEngine.Vector2)this.transform.position, 0.1f);
            Hurt(bolt.GetDamage());
            bolt.Destroy(true);
        }
        BoltSuper boltsuper = hit.GetComponent<BoltSuper>();
        if (boltsuper != null) {
            Flash(12, Color.white);
            manager.SetFlash(Color.white, 0.2f, 0.025f, 0f, "FlashLayer", 0);
            shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);
            manager.P1.AddSuperBar((UnityEngine.Vector2)this.transform.position, 0.1f);
            // An ultrashot hurts only when its volleyID is higher than the last one seen. A normal
            // super bolt deals the full 10-tier damage on the first hit of a volley and the 5-tier
            // damage on repeat hits. Example: volley 7 hitting twice gives GetDamage(10), then
            // GetDamage(5).
            if (boltsuper.isUltrashot){
                if (this.volleyID < boltsuper.volleyID){
                    Hurt(boltsuper.GetDamage(10));
                }
            } else if (this.volleyID != boltsuper.volleyID){
                Hurt(boltsuper.GetDamage(10));
            }else {
                Hurt(boltsuper.GetDamage(5));
            }
            this.volleyID = boltsuper.volleyID;
            boltsuper.Destroy(false);
        }
        Savant savant = hit.GetComponent<Savant>();
        // Contact damage runs only when canDamagePlayer is set. The enemy sound channels are
        // stopped whether or not the player took damage.
        if (savant != null && canDamagePlayer)
        {
            bool didDamage = savant.CheckHurt(false, sfxHurtSavant, false);
            sfx.StopEnemyA();
            sfx.StopEnemyB();
            sfx.StopEnemyC();
            if (didDamage)
            {
                shake.SetShake(0.12f, 0.12f, true, 0.02f, 0.02f);
            }
        }
    }

    /// <summary>
    /// In the final challenge, hits drain the 250 point phase pool. For example, at 5 per body
    /// defeat that is 50 defeats. Hits are ignored while the pool is empty, and hp is never
    /// touched.
    /// </summary>
    public override void Hurt(int dmg) {
        if (isFinalChallenge)
        {
            if (phaseHP > 0f)
            {
                phaseHP -= dmg;
                if (phaseHP <= 0f)
                {
                    hpbar.HideObject();
                    if (battlestate == BattleState.OmniSlash)
                    {
                        omniDuration = 0f;
                        foreach (SamuraiOmniBodySurvival body in omnibodies)
                        {
                            if (body.gameObject.activeInHierarchy)
                            {
                                body.DefeatFX(3f);
                                body.gameObject.SetActive(false);
                            }
                        }
                        numLasers = 2 + NumExtensions.Random(3);
                        QueueNextAttack(0.5f, BattleState.LaserBeam);
                    }
                    if (battlestate == BattleState.LaserBeam)
                    {
                        laserBeam.gameObject.SetActive(false);
                        QueueNextAttack(0.5f, BattleState.SaltoBounce);
                    }
                    if(battlestate == BattleState.SaltoBounce)
                    {
                        QueueNextAttack(0.5f, BattleState.UpperSlash);
                    }
                    if (battlestate == BattleState.CutLine)
                    {
                        cutlineA.gameObject.SetActive(false);
                        cutlineB.gameObject.SetActive(false);
                        cutlineC.gameObject.SetActive(false);
                        QueueNextAttack(0.5f, BattleState.OmniSlash);
                    }
                    if (battlestate == BattleState.UpperSlash)
                    {
                        upperbodyA.gameObject.SetActive(false);
                        upperbodyB.gameObject.SetActive(false);
                        upperbodyC.gameObject.SetActive(false);
                        QueueNextAttack(0.5f, BattleState.CutLine);
                        numCuts = 2 + NumExtensions.Random(3);
                    }

                    render.enabled = true;
                    manager.WildShake(0.16f, 0.01f, 3);
                    manager.SetFlash(Color.white, 0.15f, 0.01f, 0f, "FlashLayer", 0);
				    manager.sfx.PlayOneShotStrong(sfxOmniEnd, 1f);
                    battlestate = BattleState.Stun;
                    // The stun drift takes the angle between the player and the boss, and the
                    // breaking blast also blows up enemies within 5 units.
                    stunDirection = Geom.DegAngle(manager.P1.transform.position.XY(), transform.position.XY());
                    stunSpeed = 0.5f;
                    anim.Play("death");
                    transform.localEulerAngles = Vector3.zero;
                    for (int num = 0; num < 50; num++)
                    {
                        var deb = manager.CreateDebris(transform.position.XY() + Geom.ToVectorDeg(0.5f + NumExtensions.Random(1.25f), NumExtensions.Random(360f)), debris.RandomItem(), true, false, 100);
                    }
                    manager.SplodeEnemies(transform.position, 5f,false,base.gameObject);
                    manager.HitSplodeFX(transform.position, "hitsplodeMedium");
                    manager.SetHurtTime(0.01f, 0.335f);
                    manager.P1.AddMultiplyerBonus(transform.position, 10);



                }
                else
                {
                    hpbar.SetHPFactor(phaseHP / phaseHPMax);
                }
            }
        }else
        {
            // Outside the final challenge, damage goes to hp through the base class. Death is
            // detected by checking hp after the call.
            if (hp > 0)
            {
                base.Hurt(dmg);
                if(hp <= 0)
                {
                    canDamagePlayer = true;
                    clearDelay = 1f;
                    // Places 16 large explosions on a 1.25 unit ring, one every 22.5 degrees.
                    Vector2 p = transform.position.XY();
                    const float amount = 16f;
                    for (int num = 0; num < amount; num++)
                    {
                        float angle = (360f / amount) * num;
                        float z = NumExtensions.Slingr(15f);
                        float dist = 1.25f;
                        manager.SplodeFXBig(p + Geom.ToVectorDeg(dist, angle), 0.75f, 1f);
                    }
                    laserBeam.gameObject.SetActive(false);
                    HideShadows();
                    upperbodyA.gameObject.SetActive(false);
                    upperbodyB.gameObject.SetActive(false);
                    upperbodyC.gameObject.SetActive(false);
                    fadeOutDelay = 1f;
                    state = SamuraiState.Dead;
                    anim.Play("death");
                    transform.localEulerAngles = Vector3.zero;
                    render.enabled = true;
                    bossHUD.Hide();
                    GameInfo.gamemaster.bossDefeats++;
                    // Classic mode scores through the multiplier. Other modes award 1000 points
                    // per super bolt hit.
                    if (manager.isClassic)
                    {
                        manager.AddMultiplyerBonus(transform.position, 100);
                        GameInfo.gamemaster.AddPoints(manager.CalculatePoints(100));
                    }else{
                        manager.P1.AddSuperHit(transform.position, -1, 100);
                        GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
                    }
                    foreach(SamuraiOmniBodySurvival omni in omnibodies)
                    {
                        Destroy(omni.gameObject);
                    }
                    manager.FocusPoint.SetFocusTarget(transform.position, 0.05f);
                    level.sfx.PlayImpactB(sfxDefeat, 1f, 1f, 0f);
                    Flash(12, Color.red);
                    manager.SetFlash(Color.white, 0.5f, 0.01f, 0f, "FlashLayer", 0);

                    level.manager.P1.StartWarning();
                    level.SetWarningDelay(1.5f);
                    manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Full-strength flash in the given colour. Update clears it after d frames.
    /// </summary>
    private void Flash(int d, Color color) {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 1f);
        render.material.SetColor("_FlashColor", color);
    }

    /// <summary>
    /// Half-strength orange hit flash, cleared after d frames like Flash.
    /// </summary>
    private void FlashHurt(int d) {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
    }

    /// <summary>
    /// Spawns small explosions at random points within radius of the boss.
    /// </summary>
    private void SplodeFX(int amount, float radius) {
        for(int i = 0; i < amount; i++)
        {
            Vector2 pos = Geom.ToVectorDeg(NumExtensions.Random(radius), NumExtensions.Random(360f));
            manager.SplodeFXSmall(transform.position + pos.XYZ(0f));
        }
    }

    private void DebrisFX(int amount) {
        for(int i = 0; i < amount; i++) 
        {
            Vector2 pos = Geom.ToVectorDeg(NumExtensions.Random(0.16f), NumExtensions.Random(360f));
            manager.CreateDebris(transform.position + pos.XYZ(0f), debris.RandomItem(), true, true, 10);
        }
    }

    /// <summary>
    /// Counts down in unscaled game time. When it ends it spawns a ripple that wipes enemies and a
    /// final circle burst, then defeats and destroys the boss.
    /// </summary>
    private void UpdateDeath(){
        if(fadeOutDelay > 0f) {
            fadeOutDelay -= Time.deltaTime;
            if(fadeOutDelay <= 0f) {
                RippleEffect ripple = Instantiate(PreRipple, transform.position, Quaternion.identity);
                ripple.manager = manager;
                ripple.ObliterateEnemies = true;
                Instantiate(PreSplodeCirlce, transform.position, Quaternion.identity);
                Defeat();
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Removes the aim registration made in InitBoss before the base defeat logic runs.
    /// </summary>
    public override void Defeat()
    {
        manager.RemoveAimable(this);
        base.Defeat();
    }

    /// <summary>
    /// Aims at the logical position, without shake, bob or jitter.
    /// </summary>
    public override Vector2 GetAimPos()
    {
        return pos;
    }

    /// <summary>
    /// Starts the stretch-out effect at p. Update animates it while phaseFactor climbs back to 1.
    /// </summary>
    private void PhaseFX(Vector2 p) {
        phaseFactor = 0f;
        phasePos = p;
        renderPhaseA.transform.position = phasePos;
        renderPhaseB.transform.position = phasePos;
        renderPhaseA.transform.localScale = new Vector3(1f, 1f, 1f);
        renderPhaseB.transform.localScale = new Vector3(1f, 1f, 1f);
        renderPhaseA.enabled = true;
        renderPhaseB.enabled = true;
        renderPhaseA.color = new Color(1f, 1f, 1f, 1f);
        renderPhaseB.color = new Color(1f, 1f, 1f, 1f);
		sfx.PlayEnemyB(sfxTeleport, 1f, 1f, 0f);
    }
    
    /// <summary>
    /// Copies the current sprite and horizontal flip to the three afterimages and places them at
    /// history slots 2, 4 and 6.
    /// </summary>
    private void UpdateShadows()
    {
        Sprite spriteRender = render.sprite;
        bool flipX = render.flipX;
        renderShadowA.sprite = spriteRender;
        renderShadowB.sprite = spriteRender;
        renderShadowC.sprite = spriteRender;
        renderShadowA.transform.position = shadowPos[2];
        renderShadowB.transform.position = shadowPos[4];
        renderShadowC.transform.position = shadowPos[6];
        renderShadowA.transform.eulerAngles = shadowRots[2];
        renderShadowB.transform.eulerAngles = shadowRots[4];
        renderShadowC.transform.eulerAngles = shadowRots[6];
        renderShadowA.flipX = flipX;
        renderShadowB.flipX = flipX;
        renderShadowC.flipX = flipX;
    }

    /// <summary>
    /// Vanishes with a phase effect, then after 1.214 seconds sets the new phase HP: 300 for phase
    /// 1, 700 for phase 2. It ends the cutscene and, half a second later, starts the phase's
    /// opening.
    /// </summary>
    private void UpdateReboot()
    {
        if (action == 0)
        {
            if (actionDelay.Countdown(tg))
            {
                action = 1;
                actionDelay = 1.214f;
                Disappear();
                PhaseFX(transform.position);
            }
        }
        if (action == 1)
        {
            if (actionDelay.Countdown(tg))
            {
                action = 2;
                if (phase == 1)
                {
                    hp = 300f;
                }
                if (phase == 2)
                {
                    hp = 700f;
                }
                bossHUD.SetHP((int)hp);
                bossHUD.SetHPMax((int)hp);
                bossHUD.Show();
                level.cutscene.EndCutscene();
                actionDelay = 0.5f;
                pos = new Vector2(0f, -100f);
                transform.localPosition = pos;
            }
        }
        if (action == 2)
        {
            // Countdown here is given 1 instead of tg, so the final wait ignores the time factor.
            if (actionDelay.Countdown(1f))
            {
                if (phase == 1)
                {
                    StartDiamondSpawn();
                }
                if (phase == 2)
                {
                    StartPhase2();
                }
            }
        }
    }

    private void StartPhase2()
    {
        battlestate = BattleState.WaitForAction;
        SetupPhaseTwoActions();
    }

    /// <summary>
    /// Builds the phase-two schedules in music time. The first call has only attacks. Later calls
    /// add spawn holes at roughly each section start and during each laser, and upgrade the bomb
    /// count at 27 and 52.
    /// </summary>
    private void SetupPhaseTwoActions()
    {
        actionList = new List<SamuraiTimedAction>();
        if (!loopFinalPhase)
        {
            AddTimedAction(0f, StartKick);
            AddTimedAction(0.6f, StartCutline);
            AddTimedAction(2.3f, StartCutline);
            AddTimedAction(4f, StartCutline);
            AddTimedAction(5.76f, StartCutline);
            AddTimedAction(7.46f, StartCutline);
            AddTimedAction(9.18f, StartCutline);
            AddTimedAction(10.9f, StartCutline);
            AddTimedAction(13.5f, StartOmniSlash);
            AddTimedAction(27.5f, StartAirDrop);
            AddTimedAction(30.8f, StartAirDrop);
            AddTimedAction(34.2f, StartAirDrop);
            AddTimedAction(37.6f, StartAirDrop);
            AddTimedAction(41f, StartLaserBeam);
            AddTimedAction(44.5f, StartLaserBeam);
            AddTimedAction(48f, StartLaserBeam);
            AddTimedAction(51.5f, StartLaserBeam);
        }
        else
        {
            // Entries are added in ascending time, which UpdateBattle needs because it checks only
            // the front of the list.
            AddTimedBomb(0.6f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(4f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(7.46f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(10.9f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(13.8f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(17f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(20.5f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(24.2f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(27.5f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(30.8f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(34.2f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(37.6f, SpawnBlackHoleBombsRandom);

            AddTimedAction(0.6f, StartCutline);
            AddTimedAction(2.3f, StartCutline);
            AddTimedAction(4f, StartCutline);
            AddTimedAction(5.76f, StartCutline);
            AddTimedAction(7.46f, StartCutline);
            AddTimedAction(9.18f, StartCutline);
            AddTimedAction(10.9f, StartCutline);
            AddTimedAction(13.5f, StartOmniSlash);
            AddTimedAction(27f, UpgradeBombs);
            AddTimedAction(27.5f, StartAirDrop);
            AddTimedAction(30.8f, StartAirDrop);
            AddTimedAction(34.2f, StartAirDrop);
            AddTimedAction(37.6f, StartAirDrop);
            AddTimedAction(41f, StartLaserBeam);
            AddTimedBomb(41.75f, SpawnBlackHoleBombsDuringLaser);
            AddTimedAction(44.5f, StartLaserBeam);
            AddTimedBomb(45.25f, SpawnBlackHoleBombsDuringLaser);
            AddTimedAction(48f, StartLaserBeam);
            AddTimedBomb(48.75f, SpawnBlackHoleBombsDuringLaser);
            AddTimedAction(51.5f, StartLaserBeam);
            AddTimedBomb(52.25f, SpawnBlackHoleBombsDuringLaser);
            AddTimedAction(52f, UpgradeBombs);
        }
        loopFinalPhase = true;
    }

    /// <summary>
    /// Bombs per spawn hole. UpgradeBombs steps it by 2 toward 5, going 1, 3, 5.
    /// </summary>
    private int bombAmount = 1;

    private void UpgradeBombs()
    {
        bombAmount.Step(2, 5);
    }
    /// <summary>
    /// Appends without sorting, so the schedule order is the call order.
    /// </summary>
    private void AddTimedAction(float time, System.Action action)
    {
        SamuraiTimedAction timedAction;
        timedAction.time = time;
        timedAction.action = action;
        actionList.Add(timedAction);
    }

    /// <summary>
    /// Appends to the list UpdateBattle drains front-first, so callers must add entries in time
    /// order.
    /// </summary>
    private void AddTimedBomb(float time, System.Action action)
    {
        SamuraiTimedAction timedAction;
        timedAction.time = time;
        timedAction.action = action;
        timeBombList.Add(timedAction);
    }

    private void SwitchReverse()
    {
        reverse = !reverse;
    }

    public void SignalUpperHit()
    {
        sfx.PlayImpactB(sfxUpperHits.RandomItem(), 1f, 1f, 0f);
    }

    public void SignalOmniHit()
    {
        sfx.PlayImpactB(sfxUpperHits.RandomItem(), 1f, 1f, 0f);
    }

    /// <summary>
    /// Each destroyed omni or upper body costs the boss 5 points through Hurt.
    /// </summary>
    public void SignalOmniDefeat()
    {
        Hurt(5);
    }

    public void SignalUpperDefeat()
    {
        Hurt(5);
    }

    /// <summary>
    /// Applies the hit flash, shake and sound, then the bullet's damage. It returns true without
    /// checking the bullet.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        FlashHurt(3);
        shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);
        sfx.PlayImpactB(sfxHurt.StepIndex(ref hurtIndex), 1f, 1f, 0f);
        Hurt(damage);
        return true;
    }

    /// <summary>
    /// Explosions deal a flat 20 damage; the damage passed in is not used.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        Hurt(20);
    }

    /// <summary>
    /// Rotation of the omni ring in degrees per tstep. StartOmniSlash resets it to 1, and it climbs
    /// 0.001 per tstep toward 3.
    /// </summary>
    private float omniSpeed = 1f;

    #region Final Challenge
    /// <summary>
    /// Cut rounds left before the final challenge moves on to the omni slash. It starts at 5 and is
    /// reset to 2 plus a random amount when the upper slash pool breaks.
    /// </summary>
    private int numCuts = 5;
    #endregion
}
