/*
 * Runs a three-phase boss fight as a per-frame state machine: Update reads the manager's time
 * factors, dispatches on the top-level state (Intro, Battle, Dead) and, in battle, on the current
 * attack state. Inside each attack the integer action counts the sub-steps. Attack routines write
 * only the logical position pos, and Update turns it into the transform by adding shake, a bob and
 * a jitter offset. In phases 0 and 1 each finished attack picks the next through PrepNextAttack.
 * In phase 2 attacks and bomb holes fire from two timed lists keyed to the playback time of music
 * track A, rebuilt each time that track loops. Awake builds the pools and buffers, and InitBoss
 * then InitSamurai must run before the first Update, because Update reads manager, level, sfx and
 * dodgespots. Damage arrives through Hit, HurtByBullet and HitByExplosion, and each emptied health
 * bar leads through Reboot into the next phase.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class BossSamuraiEndless : BossBase {

    /// <summary>
    /// Health-bar index: 0 for the first bar, 1 for the second, 2 for the last. Hurt raises it by
    /// one after each defeat, so UpdateReboot and PrepNextAttack already see the new phase when
    /// they read it.
    /// </summary>
    public int phase = 0;

    [SerializeField] private float DEBUG_BONUSDAMAGE_Phase1 = 0;
    [SerializeField] private float DEBUG_BONUSDAMAGE_Phase2 = 0;
    [SerializeField] private float DEBUG_BONUSDAMAGE_Phase3 = 0;

    /// <summary>
    /// Top-level mode; Update switches on it each frame to pick UpdateIntro, UpdateBattle or
    /// UpdateDeath.
    /// </summary>
    private SamuraiState state;
    /// <summary>
    /// Current attack; UpdateBattle dispatches on it, and each Start method sets it together with
    /// action = 0.
    /// </summary>
    private BattleState battlestate;
    /// <summary>
    /// Seconds left on the current sub-step timer. InitSamurai replaces this initial 20 before it
    /// is first read.
    /// </summary>
    private float actionDelay = 20;
    private float animSpeedDelay = 0.25f;
    /// <summary>
    /// Side flag that most attacks mirror on. Several Start methods flip it, so consecutive attacks
    /// alternate sides, and its serialized value decides the side of the first one.
    /// </summary>
    [SerializeField] private bool reverse = true;
    /// <summary>
    /// Sub-step index inside the current attack. Each Update routine runs the branch matching it
    /// and advances it as its timers or progress values finish.
    /// </summary>
    private int action = 0;

    /// <summary>
    /// Progress of the teleport stretch effect; 1 means idle, and PhaseFX sets it to 0 to start it.
    /// </summary>
    private float phaseFactor = 1;
    /// <summary>
    /// Base animation speed; Update multiplies it by the time scale t before handing it to the
    /// Animator.
    /// </summary>
    private float animspeed = 1;
    /// <summary>
    /// Progress of the upper body's dash from upperPosA to upperPosB. It starts at 1, so the upper
    /// body homes on the player until SignalUpperSplit resets it.
    /// </summary>
    private float upperMoveFactor = 1;

    [SerializeField] private SpriteRenderer render;
    [SerializeField] private SpriteRenderer renderShadowA;
    [SerializeField] private SpriteRenderer renderShadowB;
    [SerializeField] private SpriteRenderer renderShadowC;
    [SerializeField] private SpriteRenderer renderPhaseA;
    [SerializeField] private SpriteRenderer renderPhaseB;
    [SerializeField] private Animator anim;
    [SerializeField] private SamuraiCape preCape;

    private bool isGrabbed = false;
    /// <summary>
    /// Value returned by GetAimPriority; only AimEnable and AimDisable set it.
    /// </summary>
    private int aimPriority = 0;

    [SerializeField] private Shapes.Line cutlineA;
    [SerializeField] private Shapes.Line cutlineB;
    [SerializeField] private Shapes.Line cutlineC;
    /// <summary>
    /// Fade-in progress of the three cut lines, from 0 to 1. UpdateCutline animates each line while
    /// its factor is below 1.
    /// </summary>
    private float cutFactorA = 0;
    private float cutFactorB = 0;
    private float cutFactorC = 0;
    /// <summary>
    /// Angle in degrees from the arena origin at which the current cut line is placed. Line B is
    /// derived from line A's value.
    /// </summary>
    private float cutlineAngle = 0;

    /// <summary>
    /// Chain handed over by Grab; UpdateGrabbed moves its end and sets its length while it pulls
    /// the player in.
    /// </summary>
    private GrabChain grabchain;
    /// <summary>
    /// Player position captured at the moment of the grab; the pull interpolates from here to the
    /// boss.
    /// </summary>
    private Vector2 playerGrabPos;

    /// <summary>
    /// Lane for the next air drop. StartAirDrop copies it into reverse and then flips it, so
    /// successive air drops alternate between the upper and lower lanes.
    /// </summary>
    private bool reverseAirdrop = false;

    
    /// <summary>
    /// Two anchor points handed in by InitSamurai. Index 0 is used when reverse is set in most
    /// attacks, index 1 otherwise.
    /// </summary>
    private List<DodgeSpot> dodgespots;
    private DodgeSpot dodgespot;
    /// <summary>
    /// Seconds until all remaining SamuraiBomb enemies are cleared. Hurt sets it to 1 when a health
    /// bar empties.
    /// </summary>
    private float clearDelay = 0;

    /// <summary>
    /// Logical position. Update writes pos plus shake, bob and offset into transform.localPosition
    /// after the state routine returns, so attacks move the boss by changing pos.
    /// </summary>
    private Vector2 pos;
    private Vector2 posOrig;
    private Vector2 posTarget;
    private Vector2 velocity;
    /// <summary>
    /// Small random jitter added on top of pos while flying; flight routines clear it when the
    /// salto starts.
    /// </summary>
    private Vector2 offset;

    /// <summary>
    /// Cached position of the current dodgespot, refreshed at the start of every Update so attacks
    /// follow a moving anchor.
    /// </summary>
    private float spotX, spotY;

    /// <summary>
    /// Builds the per-instance helpers and the pool of omni bodies. It runs before InitBoss and
    /// InitSamurai, which then register the pooled bodies with the manager.
    /// </summary>
    private void Awake()
    {
        shake = new Shake();
        shakeUpper = new Shake();
        pos = transform.position;
        bounce = new Bounce();
        bounce.bounceTick = 3;
        timeBombList = new List<SamuraiTimedAction>();

        // Ten-slot history of recent positions and rotations used for the afterimage trail.
        shadowPos = new Vector2[10];
        shadowRots = new Vector3[10];
        // Slots start far off screen, so afterimages drawn before any history has built up stay
        // out of view.
        for (int i = 0; i < 10; i++)
        {
            shadowPos[i] = new Vector2(-100, -100);
        }

        // The three shadow renderers get a bluish _FlashColor with _FlashAmount at 1, set once.
        // Flash and FlashHurt change these properties only on the main renderer, so the shadows
        // keep this tint.
        Color colorShadow = new Color(0.25f, 0.5f, 0.65f, 1);
        renderShadowA.material.SetColor("_FlashColor", colorShadow);
        renderShadowB.material.SetColor("_FlashColor", colorShadow);
        renderShadowC.material.SetColor("_FlashColor", colorShadow);
        renderShadowA.material.SetFloat("_FlashAmount", 1);
        renderShadowB.material.SetFloat("_FlashAmount", 1);
        renderShadowC.material.SetFloat("_FlashAmount", 1);

        // The two teleport renderers get pure blue and pure green flash colours; PhaseFX and
        // Update stretch them in opposite directions.
        renderPhaseA.material.SetColor("_FlashColor", new Color(0, 0, 1, 1));
        renderPhaseB.material.SetColor("_FlashColor", new Color(0, 1, 0, 1));
        renderPhaseA.material.SetFloat("_FlashAmount", 1);
        renderPhaseB.material.SetFloat("_FlashAmount", 1);

        omnibodies = new List<SamuraiOmniBody>();
        // Pools twelve omni bodies, each handed this boss through Init. They wait deactivated at y
        // -100 until StartOmniSlash places and enables them.
        for (int i = 0; i < 12; i++)
        {
            SamuraiOmniBody omni = Instantiate(PreOmnibody, new Vector3(0, -100), Quaternion.identity);
            omni.Init(this);
            omni.gameObject.SetActive(false);
            omnibodies.Add(omni);
        }
    }

    /// <summary>
    /// Runs the base setup, then replaces the health for the ship character mode with 500 and makes
    /// the HUD show full health at that new maximum.
    /// </summary>
    public override void InitBoss(GameManager manager, LevelManager_Endless level, BossHUD hud)
    {
        base.InitBoss(manager, level, hud);

        if (GameInfo.charmode == CharacterSelect.CharMode.PlayerShip)
        {
            hp = 500;
            hpMAX = hp;
            bossHUD.SetHPMax((int)hpMAX);
            bossHUD.SetHP((int)hpMAX);
        }

    }

    /// <summary>
    /// Exposes the current health read-only to other scripts.
    /// </summary>
    public float GetHP()
    {
        return hp;
    }

    /// <summary>
    /// Second setup step after InitBoss: it stores the dodge anchors, hands the manager and sound
    /// player to the helpers, and registers the omni bodies, the boss and the upper body as aim
    /// targets. The boss starts with aiming disabled, and the state becomes Intro with either the
    /// full or the skipped sequence.
    /// </summary>
    public void InitSamurai(List<DodgeSpot> dodgespots)
    {
        this.dodgespots = dodgespots;
        laserBeam.manager = manager;

        sfx = manager.sfx;

        foreach (SamuraiOmniBody omni in omnibodies)
        {
            manager.AddAimable(omni);
        }

        spawnHole.Init(manager, level);

        manager.AddAimable(this);
        AimDisable();

        manager.AddAimable(upperbody);

        state = SamuraiState.Intro;

        // Skipped intro: it jumps straight to the last intro step with a one-second wait, and the
        // phase 1 track starts at once.
        if (level.skipSamuraiIntro)
        {
            action = 3;
            actionDelay = 1;
            level.master.music.PlayMusicA(ostPhase1, 0, true);
            
        }
        else
        {
            // Full intro: a 16-second idle. Track A is scheduled to start after the intro clip's
            // length while track B plays the intro clip, so the two play one after the other.
            action = 0;
            actionDelay = 16;
            level.master.music.PlayMusicA(ostPhase1, ostIntro.length, true);
            level.master.music.PlayMusicB(ostIntro, 0, false);
            level.FadeInPlanet();
           
            // Records the camera height and arms the intro pan. Setting introCamFactor to 0 is
            // what makes UpdateIntro run the pan.
            camOrigY = Camera.main.transform.position.y;
            introCamDelay = 0.5f;
            introCamFactor = 0;
        }
    }
    /// <summary>
    /// Starts at 1 so the intro pan is skipped unless InitSamurai arms it.
    /// </summary>
    private float introCamFactor = 1;
    private float introCamDelay;
    private float camOrigY;
    /// <summary>
    /// False until the phase 2 schedule has been built once; after that each rebuild takes the
    /// looping branch with the bomb holes.
    /// </summary>
    private bool loopFinalPhase = false;

    /// <summary>
    /// Plays the intro as sub-steps 0 to 3 (idle, cape throw, vanish, hand-off) while a camera pan
    /// runs on its own timer alongside them.
    /// </summary>
    private void UpdateIntro()
    {
        // After a 0.5-second hold, the pan factor rises by 0.00125 per tStep, which is about 800
        // frames at tStep 1. The focus target's height eases from the recorded camera height up to
        // 12.
        if (introCamFactor < 1)
        {
            introCamDelay -= manager.deltatime;
            if (introCamDelay <= 0)
            {
                NumExtensions.Step(ref introCamFactor, 0.00125f * manager.tStep, 1);
                float y = camOrigY + (12 - camOrigY) * Tween.EaseInOut(introCamFactor);
                manager.FocusPoint.SetFocusTarget(new Vector2(0, y), 0.1f);
            }
        }

        // Idle step: every 0.5 to 1 second the animation speed is re-rolled around 0.75, so the
        // idle loop looks restless until the 16-second timer ends.
        if (action == 0)
        {
            actionDelay -= Time.deltaTime * tg;

            animSpeedDelay -= Time.deltaTime;
            if (animSpeedDelay <= 0)
            {
                animspeed = 0.75f + NumExtensions.Random(0.35f);
                animSpeedDelay = 0.5f + NumExtensions.Random(0.5f);
            }

            // When the idle ends, the cape throw plays at normal speed and a 1.5-second timer
            // starts for the vanish.
            if (actionDelay <= 0)
            {
                animspeed = 1;
                anim.Play("throwcape");
                shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
                action = 1;
                actionDelay = 1.5f;
                sfx.PlayEnemyA(sfxCape, 1, 1, 0);
            }
        }
        // After the throw the boss hides, the teleport effect plays at its old spot, and it is
        // moved out of view at y -30.
        if (action == 1)
        {
            actionDelay -= Time.deltaTime * tg;
            if (actionDelay <= 0)
            {
                Disappear();

                PhaseFX(transform.position);
                transform.position = new Vector3(0, -30, 0);
                action = 2;
                actionDelay = 0.5f;
            }
        }
        // Half a second later the cutscene ends and a final half-second wait starts.
        if (action == 2)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                level.cutscene.EndCutscene();
                action = 3;
                actionDelay = 0.5f;
            }
        }
        // Last intro step, also the entry point of a skipped intro: when the wait ends, the battle
        // starts.
        if (action == 3)
        {
            actionDelay -= Time.deltaTime * tg;
            if (actionDelay <= 0)
            {
                StartBattle();
            }
        }
    }

    /// <summary>
    /// Switches to battle mode, shows the health bar, starts the fight timer and opens with the
    /// side slash.
    /// </summary>
    private void StartBattle()
    {
        state = SamuraiState.Battle;
        bossHUD.Show();
        StartArcSideSlash();
        manager.SetTimerActive(true);
    }

    /// <summary>
    /// Frame driver. It copies the time factors, syncs the music pitch, runs the delayed bomb
    /// clear, dispatches on the top-level state, then builds the transform from pos and updates the
    /// teleport effect, the afterimages and the hit flash.
    /// </summary>
    private void Update()
    {
        tg = manager.GetTimeFactor();
        t = manager.t;
        tstep = manager.tStep;

        // Music pitch follows the game's time scale, and is set only on frames where t changed.
        // prevTimeScale starts at 0, so the first frame with a nonzero t also sets it.
        if (prevTimeScale != t)
        {
            level.master.music.SetPitchA(t);
            level.master.music.SetPitchB(t);
            
        }

        // Delayed sweep after a health bar empties: once clearDelay runs out, every object tagged
        // Enemy that carries a SamuraiBomb is flagged NoPoints and defeated.
        if (clearDelay > 0)
        {
            clearDelay -= manager.deltatime;
            if (clearDelay <= 0)
            {
                GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
                foreach (GameObject enemy in enemies)
                {
                    SamuraiBomb bomb = enemy.GetComponent<SamuraiBomb>();
                    if (bomb != null)
                    {
                        bomb.NoPoints = true;
                        bomb.Defeat(true);
                    }
                }
            }
        }

        prevTimeScale = t;

        // Counts down in plain frame time. Hit reads it to tell a new burst of super hits from one
        // still in progress.
        hpDropDelay -= Time.deltaTime;

        // Scaling by t makes the sprite animation slow down together with the game's time scale.
        anim.speed = animspeed * t;

        // When no dodgespot is set, spotX and spotY keep their last values.
        if (dodgespot != null)
        {
            spotX = dodgespot.transform.position.x;
            spotY = dodgespot.transform.position.y;
        }

        switch (state)
        {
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


        // Bob phase grows without bound; its eased value times 0.1 is added to the height of both
        // the boss and the upper body.
        bobFactor += 0.02f * tstep;
        float bob = 0.1f * Tween.EaseInOut(bobFactor);

        // Rebuilds the local position from pos on every frame, after the state routine has run.
        // While the boss is parented, as in the air drop, pos is in the parent's space.
        transform.localPosition = pos + shake.offset + new Vector2(0, bob) + offset;
        // The detached upper body is placed the same way from upperbodyPos, with its own shake.
        upperbody.transform.position = upperbodyPos + shakeUpper.offset + new Vector2(0, bob);
        transform.localScale = bounce.bouncescale;
        bounce.Update();
        shake.Update();
        shakeUpper.Update();

        // Teleport effect: phaseFactor rises by 0.1 per tstep, about 10 frames. Copy A shrinks to
        // 0.1 in width and grows to 10 in height, copy B does the reverse, and both fade as 1
        // minus the eased factor.
        if (phaseFactor < 1)
        {
            NumExtensions.Step(ref phaseFactor, 0.1f * tstep, 1);

            renderPhaseA.transform.position = phasePos;
            renderPhaseB.transform.position = phasePos;

            float f = Tween.EaseOut(phaseFactor);
            float scale = 1 - (0.9f * f);
            float scale2 = 1 + (9 * f);
            renderPhaseA.transform.localScale = new Vector3(scale, scale2, 1);
            renderPhaseB.transform.localScale = new Vector3(scale2, scale, 1);
            // Both copies show the boss's current sprite, so the effect matches whatever pose was
            // showing when PhaseFX ran.
            renderPhaseA.sprite = render.sprite;
            renderPhaseB.sprite = render.sprite;

            renderPhaseA.color = new Color(1, 1, 1, 1 - f);
            renderPhaseB.color = new Color(1, 1, 1, 1 - f);

            // Both copies are hidden once the effect completes.
            if (phaseFactor >= 1)
            {
                renderPhaseA.enabled = false;
                renderPhaseB.enabled = false;
            }

        }


        // Shifts the history back one slot and stores the current pose in slot 0. UpdateShadows
        // draws slots 2, 4 and 6, so the three afterimages trail two, four and six frames behind.
        if (showshadows)
        {
            for (int i = shadowPos.Length - 1; i > 0; i--)
            {
                shadowPos[i] = shadowPos[i - 1];
                shadowRots[i] = shadowRots[i - 1];
            }
            shadowPos[0] = transform.position;
            shadowRots[0] = transform.localEulerAngles;


            UpdateShadows();
        }

        // flashDelay counts frames, not seconds, so a flash lasts the same number of frames at any
        // time scale; at 0 the flash amount returns to 0.
        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

    }

    /// <summary>
    /// Runs the current attack and the phase 2 schedules. The music time is read once and compared
    /// with the previous frame's value to detect a loop of track A.
    /// </summary>
    private void UpdateBattle()
    {
        float musicTime = level.master.music.GetTimeA();

        switch (battlestate)
        {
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
            case BattleState.Grabbed:
                UpdateGrabbed();
                break;
            case BattleState.WaitForAction:

                // Track A has looped when its time went backwards. Actions left from the last pass
                // run at once, in order, then the schedule is rebuilt; from the second build on,
                // the looping branch with bomb holes is used.
                if (musicTime < prevMusicTime)
                {
                    if (actionList.Count > 0)
                    {
                        foreach (var v in actionList)
                        {
                            v.action.Invoke();
                        }
                        actionList.Clear();
                    }
                    SetupPhaseTwoActions();
                }

                // At most one action fires per frame, and only the head of the list is checked, so
                // the list must be in ascending time order. An action comes due only while the
                // boss waits here, so one whose time passes during a long attack fires on the
                // first waiting frame.
                if (actionList.Count > 0 && musicTime >= actionList[0].time)
                {
                    actionList[0].action.Invoke();
                    actionList.RemoveAt(0);
                }
                break;
        }

        // Bomb holes run on their own list, which is checked in every battle state, so they keep
        // their timing while an attack is in progress. They also fire one per frame, head first.
        if (timeBombList.Count > 0 && musicTime >= timeBombList[0].time)
        {
            timeBombList[0].action.Invoke();
            timeBombList.RemoveAt(0);
        }

        prevMusicTime = musicTime;
    }

    /// <summary>
    /// Sets up the ring attack: the boss hides below the view, and the twelve pooled bodies are
    /// reset, given staggered appearance delays and spread evenly around a randomly rotated ring.
    /// </summary>
    private void StartOmniSlash()
    {
        Appear();
        ShowShadows();

        sfx.PlayEnemyB(sfxOmni, 1, 1, 0);

        hpTillNextDrop = 20;
        battlestate = BattleState.OmniSlash;
        battlefactor = 0;
        reverse = !reverse;
        transform.position = new Vector3(0, 8);
        action = 0;
        anim.Play("idle");
        transform.localEulerAngles = Vector3.zero;
        render.flipX = !reverse;
        // Ring radius starts at 12; UpdateOmniSlash eases it toward 8.5.
        omniLength = 12;

        omniAngle = NumExtensions.Random(360);

        // The boss itself waits below the view during this attack; only the bodies are seen.
        pos = new Vector2(0, -15);

        // A copy of the pool is drawn from at random and shrunk, so each body is picked exactly
        // once. appearGap steps by 0.25 toward 0.5, giving delays of 1, 3, 4.75, 6.25, 7.5, 8.5,
        // 9, 9.5 and so on.
        List<SamuraiOmniBody> pendingBodies = new List<SamuraiOmniBody>();
        pendingBodies.AddRange(omnibodies);

        float appearDelay = 1;
        float appearGap = 2;
        omniSpeed = 1;
        anim.Play("feet");
        omniDuration = 13;
        while (pendingBodies.Count > 0)
        {
            SamuraiOmniBody body = pendingBodies.RandomItem();

            body.DoReset();
            body.Appear(appearDelay);
            appearDelay += appearGap;
            NumExtensions.Step(ref appearGap, 0.25f, 0.5f);

            pendingBodies.Remove(body);
        }
        // Even spacing: 360 / 12 = 30 degrees, so body 5 sits at the ring's start angle plus 150.
        float angleStep = 360f / omnibodies.Count;
        for (int i = 0; i < omnibodies.Count; i++)
        {
            SamuraiOmniBody omni = omnibodies[i];
            omni.gameObject.SetActive(true);
            omni.angle = omniAngle + (angleStep * i);
            omni.length = 12;
            omni.SetTargetPos(level.P1.transform.position);
            omni.transform.position = new Vector3(0, -100);
        }



    }

    /// <summary>
    /// Turns the ring a little faster each frame, keeps idle bodies in their slots, and points
    /// every body at the player. The attack ends when all twelve are inactive or its time runs out.
    /// </summary>
    public void UpdateOmniSlash()
    {
        // Ring turns by omniSpeed degrees per tstep, and the speed ramps toward 3 by 0.001 per
        // tstep.
        omniAngle += omniSpeed * tstep;
        NumExtensions.Step(ref omniSpeed, 0.001f * tstep, 3);
        omniLength = NumExtensions.EaseTowards(omniLength, 0.02f * tstep, 8.5f);
        omniPos = NumExtensions.EaseTowards(omniPos, 0.01f * tstep, (Vector2)level.P1.transform.position);
        int defeatedOmni = 0;
        float angleStep = 360f / omnibodies.Count;
        for (int i = 0; i < omnibodies.Count; i++)
        {
            SamuraiOmniBody omni = omnibodies[i];
            // A body that is attacking keeps its own angle; the others snap back to their ring
            // slot.
            if (!omni.isAttack)
            {
                omni.angle = omniAngle + (angleStep * i);
            }
            omni.SetTargetPos(level.P1.transform.position);
            // An inactive body counts as done, whether it was shot down or removed by the timeout
            // below.
            if (omni.gameObject.activeSelf == false)
            {
                defeatedOmni++;
            }
        }

        // Thirteen-second cap, scaled by tg. When it expires, every body still active bursts and
        // is deactivated with a screen flash and shake, so the count on the next frame reaches
        // twelve.
        omniDuration -= Time.deltaTime * tg;
        if (omniDuration <= 0)
        {
            manager.WildShake(0.16f, 0.01f, 3);
            manager.SetFlash(Color.white, 0.15f, 0.01f, 0, "FlashLayer", 0);
            manager.sfx.PlayImpactA(sfxOmniEnd, 1, 1, 0);
            foreach (SamuraiOmniBody b in omnibodies)
            {
                if (b.gameObject.activeInHierarchy)
                {
                    b.DefeatFX(3);
                    b.gameObject.SetActive(false);
                }
            }
        }

        // Once all bodies are gone, the trail is hidden and the boss waits for the next timed
        // action.
        if (defeatedOmni >= omnibodies.Count)
        {
            HideShadows();
            battlestate = BattleState.WaitForAction;
        }
    }

    /// <summary>
    /// Flips the side and charges at the matching elevator: on the reverse side it comes from 15
    /// units right of elevatorR, otherwise from 15 units left of elevatorL, in both cases 0.3 below
    /// the elevator's height.
    /// </summary>
    private void StartKick()
    {
        Appear();
        ShowShadows();

        hpTillNextDrop = 20;
        battlestate = BattleState.Kick;
        battlefactor = 0;
        reverse = !reverse;

        if (reverse)
        {
            dodgespot = dodgespots[0];
        }
        else
        {
            dodgespot = dodgespots[1];
        }

        if (!reverse)
        {
            pos.x = level.elevatorL.transform.position.x - 15;
            pos.y = level.elevatorL.transform.position.y - 0.3f;
        }
        else
        {
            pos.x = level.elevatorR.transform.position.x + 15;
            pos.y = level.elevatorR.transform.position.y - 0.3f;
        }

        action = 0;
        anim.Play("sidecharge");
        transform.localEulerAngles = Vector3.zero;
        render.flipX = !reverse;

        sfx.PlayEnemyA(sfxKick, 1, 1, 0);
    }

    /// <summary>
    /// Charge in, hit, back out. Both legs are recomputed from the elevator's current position each
    /// frame, so the path follows a moving elevator.
    /// </summary>
    private void UpdateKick()
    {
        var e = reverse ? level.elevatorR : level.elevatorL;

        // Charge leg: battlefactor rises by 0.05 per frame, not scaled by tstep, so the 15-unit
        // run to 1.9 units from the elevator takes 20 frames.
        if (action == 0)
        {
            NumExtensions.Step(ref battlefactor, 0.05f, 1);
            if (!reverse)
            {
                Vector2 posA = new Vector2(e.transform.position.x - 15, e.transform.position.y - 0.3f);
                Vector2 posB = new Vector2(e.transform.position.x - 1.9f, e.transform.position.y - 0.3f);
                pos = posA + (posB - posA) * battlefactor;
            }
            else
            {
                Vector2 posA = new Vector2(e.transform.position.x + 15, e.transform.position.y - 0.3f);
                Vector2 posB = new Vector2(e.transform.position.x + 1.9f, e.transform.position.y - 0.3f);
                pos = posA + (posB - posA) * battlefactor;
            }
            // On contact the boss slashes with a camera shake and flash. The first kick of the
            // fight also sets the level's space speed to 0.5 and points it to 180 degrees after a
            // charge from the left, or 0 degrees after one from the right; the isKicked flag keeps
            // later kicks from changing it.
            if (battlefactor >= 1)
            {
                action = 1;
                anim.Play("sideslash", 0, 1);

                HideShadows();
                manager.ShakeCam(0.16f, 0.16f, true, 0.051f, 0.015f);
                manager.SetFlash(Color.white, 0.1f, 0.01f, 0, "FlashLayer", 0);
                battlefactor = 0;
                if (!level.space.isKicked)
                {
                    level.space.isKicked = true;
                    level.space.speed = 0.5f;

                    level.space.direction = (!reverse) ? 180 : 0;
                }
            }
        }

        // Retreat leg runs back out to the start point at 0.1 per frame, 10 frames, then waits for
        // the next timed action.
        if (action == 1)
        {
            NumExtensions.Step(ref battlefactor, 0.1f, 1);

            if (!reverse)
            {
                Vector2 posA = new Vector2(e.transform.position.x - 15, e.transform.position.y - 0.3f);
                Vector2 posB = new Vector2(e.transform.position.x - 1.9f, e.transform.position.y - 0.3f);
                pos = posB + (posA - posB) * battlefactor;
            }
            else
            {
                Vector2 posA = new Vector2(e.transform.position.x + 15, e.transform.position.y - 0.3f);
                Vector2 posB = new Vector2(e.transform.position.x + 1.9f, e.transform.position.y - 0.3f);
                pos = posB + (posA - posB) * battlefactor;
            }
            if (battlefactor >= 1)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
        if (action == 2)
        {
            NumExtensions.Step(ref actionDelay, Time.deltaTime, 0);
            if (actionDelay <= 0)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
    }

    /// <summary>
    /// Vertical variant of the kick against the right elevator, starting straight below it.
    /// </summary>
    private void StartKickUp()
    {
        Appear();

        anim.Play("flyup");

        hpTillNextDrop = 20;
        battlestate = BattleState.KickUp;
        battlefactor = 0;
        action = 0;
        render.flipX = false;
        spawnDelay = 0;
        transform.localEulerAngles = Vector3.zero;
        sfx.PlayEnemyA(sfxKick, 1, 1, 0);
    }

    /// <summary>
    /// Rises from 15 below elevatorR to 1.9 below it in 20 frames (0.05 per frame), flashes, then
    /// drops back in 10 frames and waits for the next action.
    /// </summary>
    private void UpdateKickUp()
    {
        if (action == 0)
        {
            NumExtensions.Step(ref battlefactor, 0.05f, 1);

            var e = level.elevatorR;
            Vector2 posA = new Vector2(e.transform.position.x, e.transform.position.y - 15);
            Vector2 posB = new Vector2(e.transform.position.x, e.transform.position.y - 1.9f);
            pos = posA + (posB - posA) * battlefactor;

            if (battlefactor >= 1)
            {
                action = 1;

                HideShadows();
                manager.ShakeCam(0.16f, 0.16f, true, 0.051f, 0.015f);
                manager.SetFlash(Color.white, 0.1f, 0.01f, 0, "FlashLayer", 0);
                battlefactor = 0;

            }
        }
        if (action == 1)
        {
            NumExtensions.Step(ref battlefactor, 0.1f, 1);
            var e = level.elevatorR;
            Vector2 posA = new Vector2(e.transform.position.x, e.transform.position.y - 15);
            Vector2 posB = new Vector2(e.transform.position.x, e.transform.position.y - 1.9f);
            pos = posB + (posA - posB) * battlefactor;

            if (battlefactor >= 1)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
        if (action == 2)
        {
            NumExtensions.Step(ref actionDelay, Time.deltaTime, 0);
            if (actionDelay <= 0)
            {
                battlestate = BattleState.WaitForAction;
            }
        }
    }

    /// <summary>
    /// Sets up the bombing run: the boss flies in along a high lane above the dodgespot, cannot
    /// hurt the player until the salto starts, and runs a jet loop that starts silent.
    /// </summary>
    private void StartFlyOver()
    {
        Appear();

        anim.Play("flyside");

        hpTillNextDrop = 20;
        battlestate = BattleState.FlyOver;
        manager.FocusPoint.SetFocusNudge(0, 1.5f);
        battlefactor = 0;
        action = 0;
        spawnDelay = 0;
        transform.localEulerAngles = Vector3.zero;

        // This attack takes its anchors from level.dodgespots rather than the list passed to
        // InitSamurai.
        if (reverse)
        {
            dodgespot = level.dodgespots[0];
        }
        else
        {
            dodgespot = level.dodgespots[1];
        }

        render.flipX = !reverse;
        canDamagePlayer = false;

        srcFly.clip = sfxJetEngine;
        srcFly.volume = 0;
        srcFly.Play();
        srcFly.loop = true;
    }

    /// <summary>
    /// Horizontal bombing pass, salto, and exit. Stereo pan follows x: x at -15 pans -1 and x at 15
    /// pans 1.
    /// </summary>
    private void UpdateFlyOver()
    {
        Vector3 p = dodgespot.transform.position;
        float pan = NumExtensions.FindMidFactor(transform.position.x, -15, 15) * 2 - 1;
        srcFly.panStereo = pan;

        // Straight pass 5.5 above the anchor, from x 15 to -4 (mirrored when not reversed). At
        // 0.01 per tstep it takes about 100 frames, and the jet fades in over the first third.
        if (action == 0)
        {
            srcFly.volume = NumExtensions.Clamp(battlefactor * 3, 0, 1);

            Vector2 posA = new Vector2(15, p.y + 5.5f);
            Vector2 posB = new Vector2(-4, p.y + 5.5f);
            if (!reverse)
            {
                posA = new Vector2(-15, p.y + 5.5f);
                posB = new Vector2(4, p.y + 5.5f);
            }

            NumExtensions.Step(ref battlefactor, 0.01f * tstep, 1);
            pos = posA + (posB - posA) * battlefactor;

            // Random jitter of up to 0.05 in any direction, redrawn every frame.
            offset = Geom.ToVectorDeg(
                NumExtensions.Random(0.05f),
                NumExtensions.Random(360));

            // Bombs drop only in a window near the middle: x between -4 and 6 on a reverse pass,
            // -6 to 4 otherwise. One drops every 0.15 seconds scaled by tg, with 3 hit points and
            // a 1.5-second wake delay.
            if ((reverse && pos.x < 6 && pos.x > -4) || (!reverse && pos.x > -6 && pos.x < 4))
            {
                spawnDelay -= Time.deltaTime * tg;
                if (spawnDelay <= 0)
                {
                    spawnDelay = 0.15f;
                    SamuraiBomb bomb = Instantiate(PreBomb, pos, Quaternion.identity);
                    bomb.Init(manager, level);
                    bomb.HP = 3;
                    bomb.SetWakeDelay(1.5f);

                    sfx.PlayEnemyC(sfxBombDrops.RandomItem(), 1, 1, 0);
                }
            }

            // Afterimage trail: fxTick gathers tStep, and each whole unit spawns one faded copy
            // drifting away from the direction of flight. That is one per frame at normal speed
            // and fewer in slow motion.
            fxTick += manager.tStep;
            if (fxTick >= 1)
            {
                fxTick -= 1;
                Debris d = manager.CreateDebris(transform.position, render.sprite, false, true, 10);
                if (d != null)
                {
                    d.SetColor(new Color(0.5f, 0.5f, 1, 0.5f));
                    d.SetGravity(0);
                    if (reverse)
                    {
                        d.SetVelocity(new Vector2(1, 0));
                    }
                    else
                    {
                        d.SetVelocity(new Vector2(-1, 0));
                    }
                    d.SetAngle(0);
                    d.SetLife(0.2f);
                    d.dontRotate = true;
                }
            }
            // End of the pass: jitter cleared, contact damage on, and the sound switches to the
            // salto clip. A spin of 55 degrees per tstep starts, positive on the reverse side,
            // along with a body shake and a bounce.
            if (battlefactor >= 1)
            {
                action = 1;
                offset = Vector2.zero;
                battlefactor = 0;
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
                    rotateSpeed = 55;
                }
                else
                {
                    rotateSpeed = -55;
                }
                shake.SetShake(0.12f, 0.12f, true, 0.03f, 0.03f);

                bounce.SetBounce(BounceType.Soft);


            }
        }
        // Salto: x eases out by 5 units from the pass end (for example -4 to -9), while y eases
        // from 5.5 above the anchor down to the anchor's height. At 0.015 per tstep this takes
        // about 67 frames.
        if (action == 1)
        {
            NumExtensions.Step(ref battlefactor, 0.015f * tstep, 1);
            float _x = -4 - (5 * Tween.EaseOut(battlefactor * 2));

            if (!reverse)
            {
                _x = 4 + (5 * Tween.EaseOut(battlefactor * 2));
            }

            float _y = p.y + 5.5f - (5.5f * Tween.EaseInOut(battlefactor));
            pos = new Vector2(_x, _y);
            if (battlefactor >= 1)
            {
                action = 2;
                battlefactor = 0;
            }
        }
        // Exit run: speed grows from 0.3 to 0.5 per tstep as battlefactor rises, the jet fades
        // over the first half, and the boss leaves past x 15 on the reverse side or -15 otherwise.
        if (action == 2)
        {
            NumExtensions.Step(ref battlefactor, 0.01f * tstep, 1);

            srcFly.volume = NumExtensions.Clamp(1 - battlefactor * 2, 0, 1);

            if (reverse)
            {
                pos.x += (0.3f + 0.2f * battlefactor) * tstep;
                if (pos.x > 15)
                {
                    action = 3;
                    actionDelay = 0.5f;
                }
            }
            else
            {
                pos.x -= (0.3f + 0.2f * battlefactor) * tstep;
                if (pos.x < -15)
                {
                    action = 3;
                    battlestate = BattleState.WaitForAction;
                    srcFly.Stop();
                }
            }

        }
        // Short pause after a reverse exit, then the camera nudge from the start is undone.
        if (action == 3)
        {
            actionDelay -= Time.deltaTime;
            if (actionDelay <= 0)
            {
                battlestate = BattleState.WaitForAction;
                manager.FocusPoint.ResetFocusNudge();
            }
        }

        // Spin is applied from the salto onward.
        if (action >= 1)
        {
            transform.localEulerAngles += new Vector3(0, 0, rotateSpeed * tstep);
        }
    }

    /// <summary>
    /// Sets up a diagonal-lane flyby whose path rotates with the level's space direction. The boss
    /// is parented to samuraiFlyOrigin, so pos is in that object's local space until the cleanup
    /// step unparents it.
    /// </summary>
    private void StartAirDrop()
    {
        Appear();
        AimEnable();

        anim.Play("flyside");

        hpTillNextDrop = 20;
        battlestate = BattleState.AirDrop;
        // Takes the lane from reverseAirdrop and flips it for next time, so air drops alternate
        // between y 3.5 and -3.5.
        reverse = reverseAirdrop;
        reverseAirdrop = !reverseAirdrop;
        HideShadows();
        battlefactor = 0;
        action = 0;
        spawnDelay = 0;
        transform.localEulerAngles = Vector3.zero;

        // Picks the vertical flip from the space direction: only directions above 90 and up to 180
        // flip the sprite upside down.
        if (level.space.direction <= 90)
        {
            render.flipX = false;
            render.flipY = false;
        }
        else
        if (level.space.direction <= 180)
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

        // Parks the boss far away in local space until the first update places it on its lane.
        pos = new Vector2(100, 100);
        transform.localPosition = pos;


        canDamagePlayer = false;

        srcFly.clip = sfxJetEngine;
        srcFly.volume = 0;
        srcFly.Play();
        srcFly.loop = true;
    }

    /// <summary>
    /// Flight in local space of an origin that turns to the space direction each frame. At
    /// direction 0 the local path is the world path; at 90 the same path is turned a quarter turn.
    /// </summary>
    private void UpdateAirDrop()
    {

        level.samuraiFlyOrigin.transform.eulerAngles = new Vector3(0, 0, level.space.direction);

        float pan = NumExtensions.FindMidFactor(transform.position.x, -15, 15) * 2 - 1;
        srcFly.panStereo = pan;

        if (action == 0)
        {
            srcFly.volume = NumExtensions.Clamp(battlefactor * 3, 0, 1);

            
            // Step size shrinks from 0.05 at the start toward 0.015 as the eased progress rises,
            // so the boss enters fast and slows near the end of the lane.
            float step = 0.05f - 0.035f * Tween.EaseOut(battlefactor);

            

            NumExtensions.Step(ref battlefactor, step * tstep, 1);
            
            // Lane runs from local x 15 to -4, at local y 3.5 when not reversed and -3.5 when
            // reversed.
            if (!reverse)
            {
                Vector2 posA = new Vector2(15, 3.5f);
                Vector2 posB = new Vector2(-4, 3.5f);
                pos = posA + (posB - posA) * battlefactor;
            }
            else
            {
                Vector2 posA = new Vector2(15, -3.5f);
                Vector2 posB = new Vector2(-4, -3.5f);
                pos = posA + (posB - posA) * battlefactor;
            }

            offset = Geom.ToVectorDeg(
                NumExtensions.Random(0.05f),
                NumExtensions.Random(360));

            // Trail copies drift along the space direction and copy the boss's rotation and flips,
            // so they line up with the turned path.
            fxTick += manager.tStep;
            if (fxTick >= 1)
            {
                fxTick -= 1;
                Debris d = manager.CreateDebris(transform.position, render.sprite, false, true, 10);
                if (d != null)
                {
                    d.SetColor(new Color(0.5f, 0.5f, 1, 0.5f));
                    d.SetGravity(0);
                    d.SetVelocity(Geom.ToVectorDeg(1, level.space.direction));
                    d.SetAngle(transform.eulerAngles.z);

                    d.SetLife(0.2f);
                    d.SetSmokes(0);

                    d.FlipX(render.flipX);
                    d.FlipY(render.flipY);

                    d.dontRotate = true;
                }
            }

            

            // Keeps the local rotation at zero during the pass, so the sprite stays aligned with
            // the turned origin.
            transform.localEulerAngles = new Vector3(0, 0, 0);

            // Same salto start as the flyover: contact damage on, spin of plus or minus 55 degrees
            // per tstep, shake and bounce.
            if (battlefactor >= 1)
            {
                action = 1;
                offset = Vector2.zero;
                battlefactor = 0;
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
                    rotateSpeed = 55;
                }
                else
                {
                    rotateSpeed = -55;
                }
                shake.SetShake(0.12f, 0.12f, true, 0.03f, 0.03f);

                bounce.SetBounce(BounceType.Soft);


            }
        }
        // Salto in local space: x eases from -4 toward -9. The local spotY (which hides the field)
        // is the lane height, and y goes from it to minus 0.2 times it, so a lane at 3.5 ends at
        // -0.7.
        if (action == 1)
        {
            NumExtensions.Step(ref battlefactor, 0.015f * tstep, 1);
            float _x = -4 - (5 * Tween.EaseOut(battlefactor * 2));


            float spotY = reverse ? -3.5f : 3.5f;

            float _y = spotY - spotY * 1.2f * Tween.EaseInOut(battlefactor);

            pos = new Vector2(_x, _y);
            if (battlefactor >= 1)
            {
                action = 2;
                battlefactor = 0;
            }
        }
        // Exit toward local +x, speeding from 0.3 to 0.5 per tstep, while the jet fades; past x 15
        // a half-second pause follows.
        if (action == 2)
        {
            NumExtensions.Step(ref battlefactor, 0.01f * tstep, 1);

            srcFly.volume = NumExtensions.Clamp(1 - battlefactor * 2, 0, 1);

            pos.x += (0.3f + 0.2f * battlefactor) * tstep;
            if (pos.x > 15)
            {
                action = 3;
                actionDelay = 0.5f;
            }

        }
        // Cleanup: aiming off, camera nudge undone, boss unparented and parked at (-100, -100),
        // pos synced to that spot, and both flips cleared.
        if (action == 3)
        {
            actionDelay -= Time.deltaTime;
            if (actionDelay <= 0)
            {
                battlestate = BattleState.WaitForAction;
                AimDisable();

                manager.FocusPoint.ResetFocusNudge();
                transform.parent = null;
                transform.position = new Vector3(-100, -100);
                pos = transform.position;
                render.flipX = false;
                render.flipY = false;
            }
        }

        if (action >= 1)
        {
            transform.eulerAngles += new Vector3(0, 0, rotateSpeed * tstep);
        }
    }

    /// <summary>
    /// Sets up the first of three cut lines and hides the boss far away. UpdateCutline then adds
    /// lines B and C and has the boss dash along all three in order.
    /// </summary>
    private void StartCutline()
    {
        battlestate = BattleState.CutLine;
        AimEnable();

        action = 0;
        actionDelay = 0.1f;

        battlefactor = 0;

        cutFactorA = 0;
        // The line is detached from its parent, so it stays where it is placed in world space.
        // Start and End both sit at local x 20, so it begins as a zero-length, fully transparent
        // line of thickness 6.
        cutlineA.gameObject.SetActive(true);
        cutlineA.transform.parent = null;
        cutlineA.Color = new Color(1, 1, 1, 0);
        cutlineA.Start = new Vector3(20, 0, 0);
        cutlineA.End = new Vector3(20, 0, 0);
        cutlineA.Thickness = 6;

        // Chance(100) picks a side: angles 125 to 235 place the line left of centre, -55 to 55
        // right of it.
        if (NumExtensions.Chance(100))
        {
            cutlineAngle = UnityEngine.Random.Range(125f, 235f);
        }
        else
        {
            cutlineAngle = UnityEngine.Random.Range(-55f, 55f);
        }

        // The line is placed 6 units plus Random(0.5) out along that angle and turned 90 degrees
        // from it, plus a Slingr(15) term, so it runs across the radius at that point.
        cutlineA.transform.position = Geom.ToVectorDeg(6 + NumExtensions.Random(0.5f), cutlineAngle);
        cutlineA.transform.eulerAngles = new Vector3(0, 0, cutlineAngle + 90 + (NumExtensions.Slingr(15)));

        manager.sfx.PlayEnemyA(sfxCutline, 0.6f, 1f, 0);

        Appear();

        anim.Play("flyside");
        
        HideShadows();

        render.flipX = false;
        render.flipY = false;

        battlefactor = 0;
        spawnDelay = 0;
        transform.localEulerAngles = Vector3.zero;

        // Boss waits far off in local space until its first dash sets pos.
        pos = new Vector2(100, 100);
        transform.localPosition = pos;

    }

    /// <summary>
    /// Runs the fade-in of up to three lines, then sub-steps 0 to 5: add line B, add line C, a
    /// pause, then one dash along each line.
    /// </summary>
    private void UpdateCutline()
    {
        // Each line's factor rises by 0.115 per tstep, about 9 frames. Alpha follows the factor,
        // and Start moves from local x 20 to -20, so the line grows 40 units long. Thickness falls
        // from 6 to 0.01 over the first three quarters, then widens to 0.03.
        if (cutFactorA < 1)
        {
            NumExtensions.Step(ref cutFactorA, 0.115f * tstep, 1);
            cutlineA.Color = new Color(1, 1, 1, cutFactorA);
            cutlineA.Start = new Vector3(20 - 40 * cutFactorA, 0, 0);

            if (cutFactorA < 0.75f)
            {
                float a = NumExtensions.FindMidFactor(cutFactorA, 0, 0.75f);
                cutlineA.Thickness = 6 + (-5.99f * Tween.EaseOut(a));
            }
            else
            {
                float a = NumExtensions.FindMidFactor(cutFactorA, 0.75f, 1);
                cutlineA.Thickness = 0.01f + (0.02f * Tween.EaseInOut(a));
            }
        }
        if (cutFactorB < 1)
        {
            NumExtensions.Step(ref cutFactorB, 0.115f * tstep, 1);

            cutlineB.Color = new Color(1, 1, 1, cutFactorB);
            cutlineB.Start = new Vector3(20 - 40 * cutFactorB, 0, 0);
            if (cutFactorB < 0.75f)
            {
                float a = NumExtensions.FindMidFactor(cutFactorB, 0, 0.75f);
                cutlineB.Thickness = 6 + (-5.99f * Tween.EaseOut(a));
            }
            else
            {
                float a = NumExtensions.FindMidFactor(cutFactorB, 0.75f, 1);
                cutlineB.Thickness = 0.01f + (0.02f * Tween.EaseInOut(a));
            }
        }
        if (cutFactorC < 1)
        {
            NumExtensions.Step(ref cutFactorC, 0.115f * tstep, 1);

            cutlineC.Color = new Color(1, 1, 1, cutFactorC);
            cutlineC.Start = new Vector3(20 - 40 * cutFactorC, 0, 0);
            if (cutFactorC < 0.75f)
            {
                float a = NumExtensions.FindMidFactor(cutFactorC, 0, 0.75f);
                cutlineC.Thickness = 6 + (-5.99f * Tween.EaseOut(a));
            }
            else
            {
                float a = NumExtensions.FindMidFactor(cutFactorC, 0.75f, 1);
                cutlineC.Thickness = 0.01f + (0.02f * Tween.EaseInOut(a));
            }
        }

        // After 0.1 seconds, line B goes roughly opposite line A: A's angle plus 180, plus or
        // minus an offset of 15 plus Random(15). For A at 180 degrees, B lands 15 to 30 degrees
        // above or below 0.
        if (action == 0)
        {
            if (NumExtensions.Countdown(ref actionDelay, manager.tg))
            {
                action = 1;
                actionDelay = 0.1f;

                manager.sfx.PlayEnemyA(sfxCutline, 0.6f, 1.1f, 0);

                cutFactorB = 0;
                cutlineB.gameObject.SetActive(true);
                cutlineB.transform.parent = null;
                cutlineB.Color = new Color(1, 1, 1, 0);
                cutlineB.Start = new Vector3(20, 0, 0);
                cutlineB.End = new Vector3(20, 0, 0);
                cutlineB.Thickness = 0.6f;

                float offset = 15 + NumExtensions.Random(15);
                cutlineAngle = cutlineAngle + 180 + (NumExtensions.Chance(100) ? offset : -offset);

                cutlineB.transform.position = Geom.ToVectorDeg(5.5f + NumExtensions.Random(0.5f), cutlineAngle);
                cutlineB.transform.eulerAngles = new Vector3(0, 0, cutlineAngle + 90 + (NumExtensions.Slingr(15)));

                
            }
        }
        // After another 0.1 seconds, line C goes in. It alternates between a near-horizontal line
        // just above y 0.5 and a near-vertical line at x 1.8 on the side where the player is.
        if (action == 1)
        {
            if (NumExtensions.Countdown(ref actionDelay, manager.tg))
            {
                action = 2;
                actionDelay = 0.25f;
                battlefactor = 0;
                manager.sfx.PlayEnemyA(sfxCutline, 0.6f, 1.2f, 0);

                cutFactorC = 0;
                cutlineC.gameObject.SetActive(true);
                cutlineC.transform.parent = null;
                cutlineC.Color = new Color(1, 1, 1, 0);
                cutlineC.Start = new Vector3(20, 0, 0);
                cutlineC.End = new Vector3(20, 0, 0);
                cutlineC.Thickness = 0.6f;

                if (cutHorizontal)
                {
                    cutlineC.transform.position = new Vector3(0, 0.5f + NumExtensions.Random(0.25f));
                    cutlineC.transform.eulerAngles = new Vector3(0, 0, NumExtensions.Slingr(15));
                }
                else
                {
                    if (manager.P1.transform.position.x > 0)
                    {
                        cutlineC.transform.position = new Vector3(1.8f + NumExtensions.Slingr(0.2f), 0.5f);
                        cutlineC.transform.eulerAngles = new Vector3(0, 0, 90 + NumExtensions.Slingr(15));
                    }
                    else
                    {
                        cutlineC.transform.position = new Vector3(-(1.8f + NumExtensions.Slingr(0.2f)), 0.5f);
                        cutlineC.transform.eulerAngles = new Vector3(0, 0, 90 + NumExtensions.Slingr(15));
                    }

                }

                cutHorizontal = !cutHorizontal;

                
            }
        }
        // A quarter second after line C, a wild shake and the first cut sound start the dashes.
        if (action == 2)
        {
            if (NumExtensions.Countdown(ref actionDelay, manager.tg))
            {
                action = 3;
                battlefactor = 0;
                actionDelay = 0;

                manager.WildShake(0.06f, 0.01f, 3);
                manager.sfx.PlayEnemyB(sfxCut, 0.6f, 1, 0);
            }
        }

        // Dash along line A: pos runs from the line's origin plus 20 to minus 20 along the line's
        // angle. End follows the boss, so the line shortens behind it, and the boss is rotated to
        // the line. At 0.05 per tstep each dash takes 20 frames.
        if (action == 3)
        {
            NumExtensions.Countdown(ref actionDelay, manager.tg);
            if (actionDelay <= 0)
            {
                NumExtensions.Step(ref battlefactor, 0.05f * tstep, 1);

                pos =
                    (Vector2)cutlineA.transform.position +
                    Geom.ToVectorDeg(
                        20 - 40 * battlefactor,
                        cutlineA.transform.eulerAngles.z);

                cutlineA.End = new Vector3(20 - 40 * battlefactor, 0);
                transform.eulerAngles = new Vector3(0, 0,
                    cutlineA.transform.eulerAngles.z);

                // Each dash ends with a shake and a cut sound one step higher in pitch, then a
                // 0.01-second pause before the next line.
                if (battlefactor >= 1)
                {
                    actionDelay = 0.01f;
                    action = 4;

                    battlefactor = 0;

                    manager.WildShake(0.06f, 0.01f, 3);
                    manager.sfx.PlayEnemyB(sfxCut, 0.6f, 1.1f, 0);
                }
            }
        }
        if (action == 4)
        {
            NumExtensions.Countdown(ref actionDelay, manager.tg);
            if (actionDelay <= 0)
            {
                NumExtensions.Step(ref battlefactor, 0.05f * tstep, 1);

                pos = (Vector2)cutlineB.transform.position +
                    Geom.ToVectorDeg(20 - 40 * battlefactor, cutlineB.transform.eulerAngles.z);
                cutlineB.End = new Vector3(20 - 40 * battlefactor, 0);
                transform.eulerAngles = new Vector3(0, 0, cutlineB.transform.eulerAngles.z);

                if (battlefactor >= 1)
                {
                    actionDelay = 0.01f;
                    action = 5;
                    battlefactor = 0;

                    manager.WildShake(0.06f, 0.01f, 3);
                    manager.sfx.PlayEnemyB(sfxCut, 0.6f, 1.2f, 0);
                }
            }
        }

        if (action == 5)
        {
            NumExtensions.Countdown(ref actionDelay, manager.tg);
            if (actionDelay <= 0)
            {
                NumExtensions.Step(ref battlefactor, 0.05f * tstep, 1);

                pos = (Vector2)cutlineC.transform.position +
                    Geom.ToVectorDeg(
                        20 - 40 * battlefactor,
                        cutlineC.transform.eulerAngles.z);
                cutlineC.End = new Vector3(20 - 40 * battlefactor, 0);
                transform.eulerAngles = new Vector3(0, 0, cutlineC.transform.eulerAngles.z);

                // After line C the boss is done and unaimable until the next action.
                if (battlefactor >= 1)
                {
                    battlestate = BattleState.WaitForAction;
                    AimDisable();
                }
            }
        }
    }

    /// <summary>
    /// Places the spawn hole in one of four corners, moving clockwise by one or two corners.
    /// Range(1, 3) on integers returns 1 or 2, and after a jump of 2 the next call is forced to 1,
    /// so diagonal jumps never come twice in a row.
    /// </summary>
    private void SpawnBlackHoleBombsRandom()
    {
        int jump = UnityEngine.Random.Range(1, 3);
        if (quadrantJumpCooldown > 0)
        {
            quadrantJumpCooldown--;
            jump = 1;
        }
        if (jump >= 2)
        {
            quadrantJumpCooldown = 1;
        }

        // Wraps the index into 0 to 3: from corner 3 a jump of 2 gives 5, which wraps to 1.
        bombQuadrantIndex += jump;
        if (bombQuadrantIndex >= 4)
        {
            bombQuadrantIndex -= 4;
        }

        // The hole is detached and shown with bombAmount, which UpgradeBombs raises over the
        // phase.
        spawnHole.gameObject.SetActive(true);
        spawnHole.transform.parent = null;
        spawnHole.Appear(bombAmount);

        float y = 0.5f;
        // Corners around y 0.5: 0 is right-high (7.5, 3.5), 1 right-low (7.5, -2.5), 2 left-low
        // (-7.5, -2.5), 3 left-high (-7.5, 3.5).
        if (bombQuadrantIndex == 0)
        {
            spawnHole.SetPos(new Vector2(7.5f, y + (3)));
        }
        if (bombQuadrantIndex == 1)
        {
            spawnHole.SetPos(new Vector2(7.5f, y - (3)));
        }
        if (bombQuadrantIndex == 2)
        {
            spawnHole.SetPos(new Vector2(-7.5f, y - (3)));
        }
        if (bombQuadrantIndex == 3)
        {
            spawnHole.SetPos(new Vector2(-7.5f, y + (3)));
        }

        manager.sfx.PlayHUDC(sfxSpawnHole, .6f, 1.75f, 0);

    }

    /// <summary>
    /// Hole for the laser rounds: on the reverse side it goes to x -7.5 and its height alternates
    /// between 1.25 and -1.25 on each call. On the other side it goes to x 7.5, with the height
    /// taken from the stored flag without flipping it.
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

        manager.sfx.PlayHUDC(sfxSpawnHole, .6f, 2, 0);
    }

    /// <summary>
    /// Sets up a vertical bombing run next to a dodgespot, with contact damage off until the salto
    /// and the jet loop starting silent.
    /// </summary>
    private void StartFlySide()
    {
        Appear();
        AimEnable();

        anim.Play("flyup");

        hpTillNextDrop = 20;
        battlestate = BattleState.FlySide;
        battlefactor = 0;
        action = 0;
        render.flipX = false;
        spawnDelay = 0;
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
        srcFly.volume = 0;
        srcFly.Play();
        srcFly.loop = true;
    }

    /// <summary>
    /// Rise, salto and drop. The pan follows x as in the flyover.
    /// </summary>
    private void UpdateFlySide()
    {
        Vector3 p = dodgespot.transform.position;
        float pan = NumExtensions.FindMidFactor(transform.position.x, -15, 15) * 2 - 1;
        srcFly.panStereo = pan;

        // Rise from y -15 to 2 beside the anchor, 4 units right or, on the reverse side, 4 left.
        // It takes 80 frames at 0.0125 per tstep, and the jet reaches full volume by the halfway
        // point.
        if (action == 0)
        {
            srcFly.volume = NumExtensions.Clamp(battlefactor * 2, 0, 1);

            Vector2 posA = new Vector2(p.x + 4, -15);
            Vector2 posB = new Vector2(p.x + 4, 2);

            if (reverse)
            {
                posA.x = p.x - 4;
                posB.x = p.x - 4;
            }

            NumExtensions.Step(ref battlefactor, 0.0125f * tstep, 1);
            pos = posA + (posB - posA) * battlefactor;


            offset = Geom.ToVectorDeg(
                NumExtensions.Random(0.05f),
                NumExtensions.Random(360));


            // Trail copies drift straight down behind the rising boss.
            fxTick += manager.tStep;
            if (fxTick >= 1)
            {
                fxTick -= 1;
                Debris d = manager.CreateDebris(transform.position, render.sprite, false, true, 10);
                if (d != null)
                {
                    d.SetColor(new Color(0.5f, 0.5f, 1, 0.5f));
                    d.SetGravity(0);
                    d.SetVelocity(new Vector2(0, -1));
                    d.SetAngle(0);
                    d.SetLife(0.2f);
                }
            }

            // Bombs drop every 0.1 seconds while the boss is between y -4 and 4.
            if (pos.y > -4 && pos.y < 4)
            {
                spawnDelay -= Time.deltaTime * tg;
                if (spawnDelay <= 0)
                {
                    spawnDelay = 0.1f;
                    SamuraiBomb bomb = Instantiate(PreBomb, pos, Quaternion.identity);
                    bomb.Init(manager, level);
                    bomb.HP = 3;
                    bomb.SetWakeDelay(1.5f);


                    sfx.PlayEnemyC(sfxBombDrops.RandomItem(), 1, 1, 0);
                }
            }

            // At the top: contact damage on, salto clip, spin of 55 degrees per tstep (negative on
            // the reverse side), shakes, a bounce, and the sprite faces the anchor.
            if (battlefactor >= 1)
            {
                action = 1;
                offset = Vector2.zero;
                battlefactor = 0;
                anim.Play("saltoFast");
                ShowShadows();
                canDamagePlayer = true;

                srcFly.Stop();
                srcFly.clip = sfxFlySalto;
                srcFly.Play();
                srcFly.loop = false;

                actionDelay = 0.35f;

                shake.SetShake(0.12f, 0.12f, true, 0.03f, 0.03f);

                bounce.SetBounce(BounceType.Soft);
                manager.ShakeCam(0.12f, 0.12f, true, 0.03f, 0.03f);

                if (reverse)
                {
                    rotateSpeed = -55;
                }
                else
                {
                    rotateSpeed = 55;
                }

                render.flipX = reverse;
            }
        }
        // Salto: x eases 4 units back onto the anchor's x while y rises from 2 to 6, over about 67
        // frames.
        if (action == 1)
        {
            NumExtensions.Step(ref battlefactor, 0.015f * tstep, 1);
            float _x = p.x + 4 - (4 * Tween.EaseInOut(battlefactor));
            if (reverse)
            {
                _x = p.x - 4 + (4 * Tween.EaseInOut(battlefactor));
            }
            float _y = 2 + 4 * Tween.EaseOut(battlefactor * 2);
            pos = new Vector2(_x, _y);
            if (battlefactor >= 1)
            {
                action = 2;
                battlefactor = 0;
            }
        }
        // Drop: y falls at 0.3 to 0.4 per tstep, and below -15 the jet stops and the boss waits
        // for the next action.
        if (action == 2)
        {
            NumExtensions.Step(ref battlefactor, 0.01f * tstep, 1);

            pos.y -= (0.3f + 0.1f * battlefactor) * tstep;

            srcFly.volume = NumExtensions.Clamp(1 - battlefactor * 2, 0, 1);

            if (pos.y < -15)
            {
                battlestate = BattleState.WaitForAction;
                srcFly.Stop();
            }

        }
        if (action >= 1)
        {
            transform.localEulerAngles += new Vector3(0, 0, rotateSpeed * tstep);
        }
        if (action == 3)
        {
            actionDelay -= Time.deltaTime * tg;
            if (actionDelay <= 0)
            {
                battlestate = BattleState.WaitForAction;
                AimDisable();
            }
        }

    }

    /// <summary>
    /// Opening attack and start of each phase 0 cycle. The side is flipped first, then the boss
    /// starts 14 units beside the matching anchor (right of dodgespots[0] on the reverse side, left
    /// of dodgespots[1] otherwise), 3.5 above it, charging with aiming on.
    /// </summary>
    private void StartArcSideSlash()
    {
        Appear();
        ShowShadows();
        AimEnable();

        battlestate = BattleState.ArcSideSlash;
        battlefactor = 0;
        battlestep = 0.015f;
        hpTillNextDrop = 20;

        reverse = !reverse;

        if (reverse)
        {
            dodgespot = dodgespots[0];
            pos.x = dodgespot.transform.position.x + 14;
        }
        else
        {
            dodgespot = dodgespots[1];
            pos.x = dodgespot.transform.position.x - 14;
        }

        pos.y = dodgespot.transform.position.y + 3.5f;

        action = 0;
        anim.Play("sidecharge");
        render.flipX = reverse;
        transform.localEulerAngles = Vector3.zero;

        sfx.PlayEnemyA(sfxArcSlash, 1, 1, 0);
        AimEnable();
    }

    /// <summary>
    /// Arc slash. battlefactor runs from 0 to 2 at battlestep per tstep (0.015, so about 100 frames
    /// to 1.5), and after 1.5 the step ramps toward 0.02.
    /// </summary>
    private void UpdateArcSideSlash()
    {
        if (action == 0)
        {
            float prevF = battlefactor;

            battlefactor += battlestep * tstep;
            if (battlefactor >= 1.5f)
            {
                NumExtensions.Step(ref battlestep, 0.001f * tstep, 0.02f);
            }


            // x sweeps 20 units across from its start: from 14 left of the anchor toward 6 right
            // of it, mirrored on the reverse side.
            if (!reverse)
            {
                pos.x = spotX - 14 + 20 * Tween.EaseOut(battlefactor);
            }
            else
            {
                pos.x = spotX + 14 - 20 * Tween.EaseOut(battlefactor);
            }

            // Height holds 5 above the anchor until 0.5, then eases down onto it between 0.5 and
            // 1.5.
            if (battlefactor < 0.5f)
            {
                pos.y = spotY + 5;
            }
            if (battlefactor > 0.5f && battlefactor < 1.5f)
            {
                float f = NumExtensions.FindMidFactor(battlefactor, 0.5f, 1.5f);
                pos.y = spotY + 5 - (5 * Tween.EaseInOut(f));
            }
            // The slash animation and sound fire on the single frame where battlefactor crosses
            // 1.4.
            if (prevF < 1.4f && battlefactor >= 1.4f)
            {
                anim.Play("sideslash");
                sfx.PlayEnemyB(sfxArcSword, 1, 1, 0);
            }
            // At 2 the boss vanishes and stops being aimable; half a second later, scaled by t,
            // PrepNextAttack picks what comes next.
            if (battlefactor >= 2)
            {

                action = 1;
                actionDelay = 0.5f;

                Disappear();
                AimDisable();
            }
        }
        if (action == 1)
        {
            actionDelay -= Time.deltaTime * t;

            if (actionDelay <= 0)
            {
                PrepNextAttack();
            }
        }
    }

    /// <summary>
    /// Sets up the two-hop salto. The trail flag is cleared before Appear, so no afterimages show
    /// during the drop in. With reverse set it starts 4 right of dodgespots[1], otherwise 4 left of
    /// dodgespots[0], 8 above the anchor.
    /// </summary>
    private void StartSaltoBounce()
    {
        showshadows = false;

        Appear();
        AimEnable();
        hpTillNextDrop = 20;
        battlestate = BattleState.SaltoBounce;
        battlefactor = 0;
        battlestep = 0.015f;
        transform.localEulerAngles = Vector3.zero;

        if (reverse)
        {
            dodgespot = dodgespots[1];

            pos.x = dodgespot.transform.position.x + 4;
        }
        else
        {
            dodgespot = dodgespots[0];

            pos.x = dodgespot.transform.position.x - 4;
        }

        pos.y = dodgespot.transform.position.y + 8;


        action = 0;

        anim.Play("idle");
        render.flipX = reverse;

        sfx.PlayEnemyC(sfxAppearTop, 1, 1, 0);
    }

    /// <summary>
    /// Drop in, wind up, spin up, two hops between anchors, then a ballistic exit. hopHeight is how
    /// far each hop rises above its take-off height.
    /// </summary>
    private void UpdateSaltoBounce()
    {
        float hopHeight = 7.5f;
        // Drop: x is held 6 units beside the anchor while y eases from 8 above to 1 above it over
        // 40 frames (0.025 per tstep).
        if (action == 0)
        {
            NumExtensions.Step(ref battlefactor, 0.025f * tstep, 1);

            if (reverse)
            {
                pos.x = spotX + 6;
            }
            else
            {
                pos.x = spotX - 6;
            }

            pos.y = spotY + 8 - (7 * Tween.EaseOut(battlefactor));

            if (battlefactor >= 1)
            {
                action = 1;
                actionDelay = 0.25f;
            }
        }
        // After a quarter second the ready pose plays facing the other way, followed by 0.35
        // seconds of wind-up.
        if (action == 1)
        {
            actionDelay -= Time.deltaTime * t;
            if (actionDelay <= 0)
            {
                anim.Play("saltoReady");
                actionDelay = 0.35f;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                action = 2;
                render.flipX = !reverse;

                sfx.PlayEnemyA(sfxSaltoStart, 1f, 1, 0);
            }
        }
        if (action == 2)
        {
            actionDelay -= Time.deltaTime * t;
            if (actionDelay <= 0)
            {
                action = 3;
                actionDelay = 1;
            }
        }
        // Spin ramp in all flight steps: rotateSpeed moves by 0.35 per tstep toward -55, or 55 on
        // the reverse side. The frame it passes 15 in size switches to the fast animation and
        // turns the trail on.
        if (action >= 3 && action <= 6)
        {
            float prevRotateSpeed = rotateSpeed;

            if (!reverse)
            {

                NumExtensions.Step(ref rotateSpeed, 0.35f * tstep, -55);
                if (prevRotateSpeed > -15 && rotateSpeed <= -15)
                {
                    anim.Play("saltoFast");
                    ShowShadows();

                }
            }
            else
            {
                NumExtensions.Step(ref rotateSpeed, 0.35f * tstep, 55);
                if (prevRotateSpeed < 15 && rotateSpeed >= 15)
                {
                    anim.Play("saltoFast");
                    showshadows = true;
                    ShowShadows();

                }
            }

            transform.localEulerAngles += new Vector3(0, 0, rotateSpeed * tstep);
        }
        // After one second of spinning, the take-off point is recorded and the first hop starts.
        if (action == 3)
        {
            actionDelay -= Time.deltaTime * t;
            if (actionDelay <= 0)
            {
                battlefactor = 0;
                action = 4;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);

                battlefactor = 0;

                posOrig = pos;
                posTarget = new Vector2(spotX, spotY);
            }
        }
        // Hop over 80 frames (0.0125 per tstep). In the first half y rises by hopHeight, eased
        // out; in the second it falls from that apex to the anchor height, eased in. x eases
        // toward the anchor's current x, re-read every frame.
        if (action == 4)
        {

            battlefactor += 0.0125f * tstep;

            if (battlefactor < 0.5f)
            {
                pos.y = posOrig.y + (hopHeight * Tween.EaseOut(battlefactor * 2));
            }
            else
            {
                float apexY = posOrig.y + hopHeight;
                pos.y = apexY + (spotY - apexY) * Tween.EaseIn(battlefactor * 2 - 1);
            }

            posTarget = dodgespot.transform.position;



            pos.x = posOrig.x + (posTarget.x - posOrig.x) * Tween.EaseOut(battlefactor);
            // On landing the target switches to the other anchor and the elevator on that side
            // shakes: dodgespots[1] with elevatorR when not reversed, dodgespots[0] with elevatorL
            // otherwise.
            if (battlefactor >= 1)
            {
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                action = 5;
                posOrig = pos;
                battlefactor = 0;
                if (!reverse)
                {
                    dodgespot = dodgespots[1];
                    level.elevatorR.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                else
                {
                    dodgespot = dodgespots[0];
                    level.elevatorL.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                posOrig = pos;
                posTarget = dodgespot.transform.position;
            }

            // During the first hop the spin eases toward -35 on both sides.
            float prevRotateSpeed = rotateSpeed;
            NumExtensions.Step(ref rotateSpeed, 0.1f * tstep, -35);
            if (prevRotateSpeed > -15 && rotateSpeed <= -15)
            {
                anim.Play("saltoFast");
            }

            transform.localEulerAngles += new Vector3(0, 0, rotateSpeed * tstep);
        }
        // Second hop, with the same arc, toward the anchor chosen on landing.
        if (action == 5)
        {
            battlefactor += 0.0125f * tstep;
            if (battlefactor < 0.5f)
            {
                pos.y = posOrig.y + (hopHeight * Tween.EaseOut(battlefactor * 2));
            }
            else
            {
                float apexY = posOrig.y + hopHeight;
                pos.y = apexY + (spotY - apexY) * Tween.EaseIn(battlefactor * 2 - 1);
            }

            posTarget = dodgespot.transform.position;

            

            pos.x = posOrig.x + (posTarget.x - posOrig.x) * Tween.EaseOut(battlefactor);

            // Landing of the second hop launches the boss up at 0.375 per tstep and sideways at
            // 0.075, away from the side it came from, and shakes the elevator it leaves.
            if (battlefactor >= 1)
            {
                action = 6;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                if (!reverse)
                {
                    velocity = new Vector2(0.075f, 0.375f);
                    level.elevatorL.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                else
                {
                    velocity = new Vector2(-0.075f, 0.375f);
                    level.elevatorR.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }

            }
        }
        // Ballistic exit: vertical speed steps 0.012 per tstep toward -0.5. It reaches 0 after
        // about 31 frames, roughly 5.8 units above the launch point. Once the world y is at or
        // below -12, the boss hides and stops spinning.
        if (action == 6)
        {
            pos += velocity * tstep;
            NumExtensions.Step(ref velocity.y, 0.012f * tstep, -0.5f);
            NumExtensions.Step(ref velocity.x, 0.0001f * tstep, 0);

            if (transform.position.y <= -12)
            {
                rotateSpeed = 0;
                HideShadows();
                Disappear();
                AimDisable();
                transform.localEulerAngles = Vector3.zero;

                action = 7;
                actionDelay = 0.5f;
            }
        }
        // Half a second later, scaled by t, PrepNextAttack picks the follow-up.
        if (action == 7)
        {
            actionDelay -= Time.deltaTime * t;
            if (actionDelay <= 0)
            {



                PrepNextAttack();
            }
        }

    }

    /// <summary>
    /// Sets up four diagonal passes that seed sleeping bombs. hpTillNextDrop is 5 here instead of
    /// 20, so the hit burst comes every five hits during this attack.
    /// </summary>
    private void StartDiamondSpawn()
    {

        ShowShadows();
        Appear();

        AimEnable();
        battlestate = BattleState.SpawnDiamond;
        battlefactor = 0;
        battlestep = 0.015f;
        BombList = new List<SamuraiBomb>();

        action = 0;


        anim.Play("flyside");
        hpTillNextDrop = 5;
        render.flipX = false;
        render.flipY = false;
        spawnDelay = 0;

        sfx.PlayEnemyA(sfxDiamond, 1, 1, 0);
    }

    /// <summary>
    /// Passes 0 to 3 each set their start and end points and rotation every frame, then share one
    /// movement block. Every path is shifted 6 units in x, and reverse swaps the first two passes.
    /// </summary>
    private void UpdateDiamondSpawn()
    {

        if (action == 0)
        {
            if (reverse)
            {
                posOrig = new Vector2(12, -12);
                posTarget = new Vector2(-12, 12);
                posOrig.x += 6;
                posTarget.x += 6;

                transform.localEulerAngles = new Vector3(0, 0, -45);
                render.flipY = false;
            }
            else
            {
                posOrig = new Vector2(-12, -12);
                posTarget = new Vector2(12, 12);
                posOrig.x -= 6;
                posTarget.x -= 6;

                transform.localEulerAngles = new Vector3(0, 0, 225);
                render.flipY = true;
            }

            if (battlefactor >= 1)
            {
                battlefactor = 0;

                spawnDelay = 0f;
                action = 1;

                sfx.PlayEnemyA(sfxDiamond, 1, 1, 0);
            }
        }
        if (action == 1)
        {
            if (reverse)
            {
                posOrig = new Vector2(-12, -12);
                posTarget = new Vector2(12, 12);
                posOrig.x -= 6;
                posTarget.x -= 6;

                transform.localEulerAngles = new Vector3(0, 0, 225);
                render.flipY = true;
            }
            else
            {
                posOrig = new Vector2(12, -12);
                posTarget = new Vector2(-12, 12);
                posOrig.x += 6;
                posTarget.x += 6;

                transform.localEulerAngles = new Vector3(0, 0, -45);
                render.flipY = false;
            }

            if (battlefactor >= 1)
            {
                battlefactor = 0;

                spawnDelay = 0f;
                action = 2;

                sfx.PlayEnemyA(sfxDiamond, 1, 1, 0);
            }
        }

        if (action == 2)
        {
            posOrig = new Vector2(12, 12);
            posTarget = new Vector2(-12, -12);
            posOrig.x += 6;
            posTarget.x += 6;

            transform.localEulerAngles = new Vector3(0, 0, 45);
            render.flipX = false;
            render.flipY = false;

            if (battlefactor >= 1)
            {
                battlefactor = 0;

                spawnDelay = 0f;
                action = 3;

                sfx.PlayEnemyA(sfxDiamond, 1, 1, 0);
            }
        }

        if (action == 3)
        {
            posOrig = new Vector2(-12, 12);
            posTarget = new Vector2(12, -12);
            posOrig.x -= 6;
            posTarget.x -= 6;

            transform.localEulerAngles = new Vector3(0, 0, 315);
            render.flipY = false;
            render.flipX = true;

            if (battlefactor >= 1)
            {
                battlefactor = 0;

                spawnDelay = 0;
                action = 4;
                actionDelay = 0.15f;

                HideShadows();
            }
        }

        // Shared pass movement: straight line at 0.035 per tstep, about 29 frames per pass. A bomb
        // drops when progress crosses 0.565, 0.615 or 0.665, so three per pass and twelve in all.
        // From (18, -12) to (-6, 12), the first drop lands at (4.44, 1.56).
        if (action >= 0 && action < 4)
        {
            float prev = battlefactor;
            battlefactor += 0.035f * tstep;
           

            pos = posOrig + (posTarget - posOrig) * battlefactor;
            float dropA = 0.565f;
            float dropB = 0.615f;
            float dropC = 0.665f;
            bool crossedA = battlefactor >= dropA && prev < dropA;
            bool crossedB = battlefactor >= dropB && prev < dropB;
            bool crossedC = battlefactor >= dropC && prev < dropC;
            if (crossedA || crossedB || crossedC)
            {
                // The bomb goes at the exact crossing fraction, not the current position, so
                // spacing does not depend on frame length. When one frame crosses two marks, one
                // bomb is placed, at the later mark.
                Vector2 pos = posOrig + (posTarget - posOrig) * dropA;
                if (crossedB) { pos = posOrig + (posTarget - posOrig) * dropB; }
                if (crossedC) { pos = posOrig + (posTarget - posOrig) * dropC; }

                spawnDelay = 2;
                SamuraiBomb bomb = Instantiate(
                    PreBomb,
                    pos,
                    Quaternion.identity);
                bomb.Init(manager, level);
                bomb.HP = 5;
                // A wake delay of 1000 keeps the bombs asleep until the wake-up step resets it.
                bomb.SetWakeDelay(1000f);

                bomb.Flip(transform.position.x < 0);

                BombList.Add(bomb);
            }
        }
        // After 0.15 seconds every surviving bomb gets a wake delay of 0.01 + 0.05 times the size
        // of its x. A bomb at x 0 wakes after 0.01 seconds and one at x 6 after 0.31, so they wake
        // outward from the centre.
        if (action == 4)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                action = 5;
                actionDelay = 1.5f;

                int bomInd = 0;
                foreach (SamuraiBomb b in BombList)
                {
                    if (b != null)
                    {
                        float delay = NumExtensions.Abs(b.transform.position.x) * 0.05f;

                        b.SetWakeDelay(0.01f + delay);
                    }
                    bomInd++;
                }
            }
        }

        // After another 1.5 seconds, PrepNextAttack picks the follow-up.
        if (action == 5)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                actionDelay = 3;
                PrepNextAttack();
            }
        }

    }

    /// <summary>
    /// Sets up the split attack: the upper body is reset and held still, the boss rises in
    /// side-slash pose, and splitIndex is reset to -1 before sfxSplit.StepIndex starts stepping
    /// through the clips.
    /// </summary>
    private void StartUpperSlash()
    {
        Appear();
        HideShadows();
        AimEnable();

        hpTillNextDrop = 20;
        battlestate = BattleState.UpperSlash;
        battlefactor = 0;
        battlestep = 0.015f;
        transform.localEulerAngles = Vector3.zero;

        upperbody.DoReset();
        upperbody.movespeed = 0;

        action = 0;

        anim.Play("sideslash", 0, 1);
        render.flipX = !reverse;

        sfx.PlayEnemyA(sfxAppearTop, 1, 1, 0);

        splitIndex = -1;
    }

    /// <summary>
    /// Rise, pause, split, upper-body chase, and the lower body sinking away after EndUpperSlash.
    /// </summary>
    private void UpdateUpperSlash()
    {
        // Rise at x 7.5 (reverse) or -7.5 over about 57 frames: y eases from -12 up to 1.5 over
        // the first three quarters, then settles to 0.
        if (action == 0)
        {
            NumExtensions.Step(ref battlefactor, 0.0175f*tstep, 1);

            pos.x = reverse ? 7.5f: -7.5f;
           
                
            if (battlefactor < 0.75f)
            {
                float f = NumExtensions.FindMidFactor(battlefactor, 0, 0.75f);
                pos.y = -12 + (13.5f * Tween.EaseOut(f));
            }
            else
            {
                float f = NumExtensions.FindMidFactor(battlefactor, 0.75f, 1);
                pos.y = 1.5f - (1.5f * Tween.EaseIn(f));
            }

            if (battlefactor >= 1)
            {
                shake.SetShake(0, -0.06f, false, 0.01f, 0.01f);
                anim.Play("idle");
                actionDelay = 1;
                action = 1;
            }

        }
        // One-second pause counted with Time.fixedUnscaledDeltaTime times t. A split sound plays
        // on the frame the timer crosses 0.1.
        if (action == 1)
        {
            float prevDelay = actionDelay;

            actionDelay -= Time.fixedUnscaledDeltaTime * t;

            if (actionDelay <= 0.1f && prevDelay > 0.1f)
            {
                sfx.PlayEnemyB(sfxSplit.StepIndex(ref splitIndex), 1, 1, 0);
            }

            // The upper body is enabled at the boss's position, and from then on Update places it
            // from upperbodyPos.
            if (actionDelay <= 0)
            {
                anim.Play("feet");
                upperbody.gameObject.SetActive(true);
                upperbody.transform.position = transform.position;
                upperbodyPos = upperbody.transform.position;

                upperbody.Split(false);
                action = 2;
            }

        }
        // Upper body: after each SignalUpperSplit it dashes from A to B over about 29 frames,
        // eased in and out. The two fade parts are thrown up to 3 units to either side, across the
        // line of travel, and ArrivedAtDestination is called on arrival.
        if (action == 2)
        {
            if (upperMoveFactor < 1)
            {
                NumExtensions.Step(ref upperMoveFactor, 0.035f * tstep, 1);

                upperbodyPos = upperPosA + (upperPosB - upperPosA) * Tween.EaseInOut(upperMoveFactor);

                float dir = Geom.Direction(upperPosA, upperPosB) * Mathf.Rad2Deg;

                float force = 3 * Tween.EaseOut(upperMoveFactor * 2);

                fadePart1.transform.position = upperbodyPos + Geom.ToVectorDeg(force, dir + 90);
                fadePart2.transform.position = upperbodyPos + Geom.ToVectorDeg(force, dir - 90);

                if (upperMoveFactor >= 1)
                {
                    upperbody.ArrivedAtDestination();
                }
            }
            else
            {
                // Between dashes the upper body creeps toward the player at a speed that ramps up
                // to 0.05 per tstep.
                NumExtensions.Step(ref upperbody.movespeed, 0.001f * tstep, 0.05f);
                upperbodyPos = Vector2.MoveTowards(upperbodyPos, manager.P1.transform.position, upperbody.movespeed * tstep);
            }
        }
        // Set by EndUpperSlash: the lower body sinks from 0 to y -12 over about 29 frames, then
        // PrepNextAttack runs.
        if (action == 3)
        {
            NumExtensions.Step(ref battlefactor, 0.035f * tstep, 1);

            pos.y = -12 * Tween.EaseIn(battlefactor);
            if (battlefactor >= 1)
            {
                PrepNextAttack();
            }
        }

    }

    /// <summary>
    /// Called from outside to end the split attack; ignored once health is 0, so the Reboot or
    /// death sequence that Hurt started keeps control of action.
    /// </summary>
    public void EndUpperSlash()
    {
        if (hp <= 0)
        {
            return;
        }
        action = 3;
        battlefactor = 0;
        upperbody.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts a new upper-body dash from its current spot. The target is Geom.ToVector(6, angle)
    /// itself, not an offset from the start. The angle is the direction from the upper body to the
    /// player in radians, plus Slingr(90) converted to radians.
    /// </summary>
    public void SignalUpperSplit(bool playsfx)
    {
        upperMoveFactor = 0;
        upperPosA = upperbodyPos;
        float dir = Geom.Direction(upperbody.transform.position, manager.P1.transform.position);
        float startOff = (NumExtensions.Slingr(90)*Mathf.Deg2Rad);

        upperPosB = Geom.ToVector(6, dir + startOff);
        if (playsfx)
        {
            sfx.PlayEnemyB(sfxSplit.StepIndex(ref splitIndex), 1, 1, 0);
        }
    }

    /// <summary>
    /// Sets up a laser round: the boss is parked far below with pos synced to it, the side flips,
    /// and the ready animation plays.
    /// </summary>
    private void StartLaserBeam()
    {
        transform.position = new Vector3(0, -100);
        pos = transform.position;

        Appear();
        HideShadows();
        AimEnable();

        hpTillNextDrop = 20;
        battlestate = BattleState.LaserBeam;
        battlefactor = 0;
        battlestep = 0.015f;
        transform.localEulerAngles = Vector3.zero;

        reverse = !reverse;

        action = 0;


        anim.Play("laserReady");
        render.flipX = !reverse;
    }

    /// <summary>
    /// Descent, charge, firing and exit. Each round ends by returning to WaitForAction for the next
    /// timed action.
    /// </summary>
    private void UpdateLaserBeam()
    {
        // Descent at x 5 or -5: y eases from 12 to 3 over the first three quarters at 0.02 per
        // tstep, then rises to 3.5 at 0.015 per tstep, about 55 frames in all.
        if (action == 0)
        {
            if (battlefactor < 1)
            {
                pos.x = reverse ? 5 : -5;

                if (battlefactor < 0.75f)
                {
                    NumExtensions.Step(ref battlefactor, 0.01f * tstep * 2, 1);

                    float f = NumExtensions.FindMidFactor(battlefactor, 0, 0.75f);
                    pos.y = 12 - (9 * Tween.EaseOut(f));

                }
                else
                {
                    NumExtensions.Step(ref battlefactor, 0.0075f * tstep * 2, 1);

                    float f = NumExtensions.FindMidFactor(battlefactor, 0.75f, 1);
                    pos.y = 3 + (0.5f * Tween.EaseInOut(f));
                }



                if (battlefactor >= 1)
                {
                    actionDelay = 0.1f;
                    action = 1;
                }
            }
        }
        // After 0.1 seconds the beam is enabled and fired. It is turned to 235 degrees when the
        // boss is right of centre and -55 when left, so it points down across the arena.
        if (action == 1)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                laserBeam.gameObject.SetActive(true);
                laserBeam.Shoot();
                actionDelay = 0.75f;
                anim.Play("laserCharge");
                action = 2;


                sfx.PlayEnemyC(sfxLaser, 1, 1, 0);

                if (transform.position.x > 0)
                {
                    laserBeam.transform.localEulerAngles = new Vector3(0, 0, 235);
                }
                else
                {
                    laserBeam.transform.localEulerAngles = new Vector3(0, 0, -55);
                }

            }
        }
        // After a 0.75-second charge, the firing loop starts with a camera shake, a boss recoil
        // and a flash.
        if (action == 2)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                manager.ShakeCam(0.16f, 0.16f, true, 0.03f, 0.03f);
                shake.SetShake(0, 0.06f, false, 0.01f, 0.01f);
                manager.SetFlash(Color.white, 0.1f, 0.01f, 0.75f, "FlashLayer", 0);

                anim.Play("laserLoop");

                actionDelay = 1f;
                action = 3;
            }
        }

        // After one second of firing, the boss teleports out to y -30 and waits for the next
        // action.
        if (action == 3)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                Disappear();
                AimDisable();
                HideShadows();
                PhaseFX(transform.position);
                transform.position = new Vector3(0, -30, 0);
                battlestate = BattleState.WaitForAction;
            }
        }
        if (action == 4)
        {
            battlestate = BattleState.WaitForAction;
        }
    }
    private bool isFirstRound = true;

    /// <summary>
    /// Grab takedown, timed with unscaled time so it runs at full speed whatever the game's time
    /// scale is.
    /// </summary>
    private void UpdateGrabbed()
    {
        // Wind-up of 0.35 seconds set by Grab, then the spin animation and the first split sound.
        if (action == 0)
        {
            actionDelay -= manager.deltatimeUnscaled;
            if (actionDelay <= 0)
            {
                action = 1;
                battlefactor = 0;
                anim.Play("saltoFast");

                manager.sfx.PlayStrong(sfxSplit[0], 0.65f, 1.5f, 0);
            }
        }
        // Pull: battlefactor rises by 0.05 per unscaled step, about 19 steps to 0.95. Each frame
        // adds up to 1080 degrees of spin, growing with the eased factor, and the player and chain
        // end are moved along the line from the grab point to the boss.
        if (action == 1)
        {
            NumExtensions.Step(ref battlefactor, 0.05f * manager.deltastepUnscaled, 1);

            float rot = 1080 * Tween.EaseIn(battlefactor);
            transform.localEulerAngles += new Vector3(0, 0, rot);


            Vector2 grabPos = playerGrabPos + ((Vector2)transform.position - playerGrabPos) * Tween.EaseIn(battlefactor);

            manager.P1.SetPosExternal(grabPos);
            grabchain.SetPosExternal(grabPos);
            grabchain.SetLengthExternal(Geom.Distance(grabPos, transform.position));

            // At 0.95 the player is stabbed and the chains hidden. The boss moves to the front
            // layer, and the player is snapped 0.8 units to the side the boss faces and 0.25 up.
            if (battlefactor >= 0.95f)
            {
                manager.Level.PlayerSavant.Stab(render.flipX, 1.5f);
                manager.Level.PlayerSavant.HideChains();
                action = 2;
                shake.SetShake(0.12f, 0.12f, false, 0.03f, 0.03f);

                render.sortingLayerName = "FrontLayer";
                render.sortingOrder = 2;


                anim.Play("stab");
                manager.sfx.PlayStrong(manager.sfx.sfxFinalStab, 1, 1, 0);
                transform.localEulerAngles = Vector3.zero;

                manager.P1.SetPosExternal(new Vector2(render.flipX ? transform.position.x + 0.8f : transform.position.x - 0.8f, transform.position.y + 0.25f));
            }
        }

        // Holding the bob phase at 0 every frame keeps the hover still during the takedown.
        bobFactor = 0;
    }

    /// <summary>
    /// Sets up the black-hole attack: the boss appears with no trail and faces according to
    /// reverse.
    /// </summary>
    private void StartBlackHole()
    {
        Appear();
        HideShadows();

        hpTillNextDrop = 20;
        battlestate = BattleState.BlackHole;
        battlefactor = 0;
        battlestep = 0.015f;
        transform.localEulerAngles = Vector3.zero;

        action = 0;
        anim.Play("idle");
        render.flipX = reverse;
    }

    /// <summary>
    /// Same descent as the laser at half speed, about 109 frames, then a snap that opens a black
    /// hole, then a fall out of view.
    /// </summary>
    private void UpdateBlackHole()
    {
        if (action == 0)
        {
            if (battlefactor < 1)
            {
                pos.x = reverse ? 5 : -5;

                if (battlefactor < 0.75f)
                {

                    NumExtensions.Step(ref battlefactor, 0.01f * tstep, 1);

                    float f = NumExtensions.FindMidFactor(battlefactor, 0, 0.75f);
                    pos.y = 12 - (9 * Tween.EaseOut(f));

                }
                else
                {
                    NumExtensions.Step(ref battlefactor, 0.0075f * tstep, 1);

                    float f = NumExtensions.FindMidFactor(battlefactor, 0.75f, 1);
                    pos.y = 3 + (0.5f * Tween.EaseInOut(f));
                }

                if (battlefactor >= 1)
                {
                    actionDelay = 0.75f;
                    action = 1;
                }
            }
        }
        if (action == 1)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                anim.Play("knipsReady");
                actionDelay = 1;
                action = 2;
            }
        }
        // After one second of the ready pose the snap plays. The black hole and an explosion
        // effect spawn 0.9 above the boss at the hand side, and the hole is shown with Appear(2).
        if (action == 2)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                anim.Play("knips");
                actionDelay = 2;
                action = 3;

                battlefactor = 0;

                // The hole spawns 0.75 to one side of the boss.
                float holeX = transform.position.x - 0.75f;

                if (!reverse)
                {
                    holeX = transform.position.x + 0.75f;
                }

                Vector3 p = new Vector3(holeX, transform.position.y + 0.9f);
                BlackHole blackHole = Instantiate(PreBlackHole, p, Quaternion.identity);
                blackHole.manager = manager;
                blackHole.Appear(2);

                Instantiate(PreSplode, p, Quaternion.identity);
            }
        }
        // Two seconds later the trail comes on and the boss falls. battlefactor rises by 0.01 per
        // frame, without tstep, so the fall speeds up to 0.3 per frame, and below -12 a one-second
        // wait starts.
        if (action == 3)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                ShowShadows();
            }
            if (actionDelay <= 0)
            {
                NumExtensions.Step(ref battlefactor, 0.01f, 1);


                pos.y -= 0.3f * battlefactor;

                if (pos.y < -12)
                {
                    action = 4;
                    actionDelay = 1;
                }
            }
        }

        // When that wait ends the trail is hidden again.
        if (action == 4)
        {
            NumExtensions.Countdown(ref actionDelay, tg);
            if (actionDelay <= 0)
            {
                HideShadows();
            }
        }


    }

   

    /// <summary>
    /// Picks the follow-up attack from the one that just ended. Phase 0 loops ArcSideSlash,
    /// SaltoBounce, UpperSlash. In phase 1 the other attacks lead back to the diamond run, which
    /// numDiamonds rotates through three follow-ups. Starting from Reboot, phase 1 runs Diamond,
    /// Arc, Arc, Diamond, Salto, Diamond, Upper, Diamond, Arc, Arc and so on.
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
                    // The flag is set by the diamond branch, so the arc slash that follows the
                    // first diamond run plays twice in a row.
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
                // Rotates 0, 1, 2, 0: arc slash twice, then salto, then split attack, each after a
                // diamond run.
                if (numDiamonds == 0)
                {
                    repeatSlash = true;

                    StartArcSideSlash();
                    numDiamonds = 1;

                }
                else if (numDiamonds == 1)
                {
                    StartSaltoBounce();
                    numDiamonds = 2;
                }
                else if (numDiamonds == 2)
                {
                    StartUpperSlash();
                    numDiamonds = 0;
                }
                break;
        }
    }

    private int numDiamonds = 0;

    private bool repeatSlash = false;
    /// <summary>
    /// Shakes the boss sprite and the camera together.
    /// </summary>
    private void SlashFX()
    {
        shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
        manager.ShakeCam(0.12f, 0.12f, true, 0.015f, 0.015f);
    }

    /// <summary>
    /// Clears the history to (0, -100) before enabling the afterimages, so they do not appear at
    /// positions from an earlier attack.
    /// </summary>
    private void ShowShadows()
    {
        for (int i = 0; i < shadowPos.Length; i++)
        {
            shadowPos[i] = new Vector2(0, -100);
        }
        showshadows = true;

        renderShadowA.enabled = true;
        renderShadowB.enabled = true;
        renderShadowC.enabled = true;
        UpdateShadows();
    }

    /// <summary>
    /// Turns the trail off, moves the three renderers off screen and clears both history arrays.
    /// </summary>
    private void HideShadows()
    {
        showshadows = false;
        renderShadowA.enabled = false;
        renderShadowB.enabled = false;
        renderShadowC.enabled = false;
        renderShadowA.transform.position = new Vector3(0, -100);
        renderShadowB.transform.position = new Vector3(0, -100);
        renderShadowC.transform.position = new Vector3(0, -100);

        for (int i = 0; i < shadowPos.Length; i++)
        {
            shadowPos[i] = new Vector2(0, -100);
            shadowRots[i] = Vector2.zero;
        }
    }

    /// <summary>
    /// Hides the sprite and afterimages but leaves showshadows as it was, so the next Appear
    /// restores the trail only if it was on.
    /// </summary>
    private void Disappear()
    {
        render.enabled = false;
        renderShadowA.enabled = false;
        renderShadowB.enabled = false;
        renderShadowC.enabled = false;
    }

    /// <summary>
    /// Shows the sprite, and the afterimages too if the trail flag is set, redrawing them at once.
    /// </summary>
    private void Appear()
    {
        render.enabled = true;
        if (showshadows)
        {
            renderShadowA.enabled = true;
            renderShadowB.enabled = true;
            renderShadowC.enabled = true;
            UpdateShadows();
        }
    }

    /// <summary>
    /// Spawns a cape effect 1.15 right and 0.4 above the boss, with a light camera shake.
    /// </summary>
    private void CreateCapeFX()
    {
        Instantiate(preCape, transform.position + new Vector3(1.15f, 0.4f), Quaternion.identity);
        manager.ShakeCam(0.08f, 0.08f, true, 0.02f, 0.02f);
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        Hit(collision.gameObject);
    }

    /// <summary>
    /// Routes a contact by component. Nothing happens once dead or while the sprite is hidden.
    /// Bolts, super bolts and player contact are checked one after another, so one object carrying
    /// several of these components gets each response.
    /// </summary>
    public override void Hit(GameObject hit)
    {
        if (state == SamuraiState.Dead)
        {
            return;
        }
        if (!render.enabled)
        {
            return;
        }

        // Regular bolt: a three-frame hurt tint, a little super meter for the player, a hurt sound
        // from the cycling list, the bolt's damage, and the bolt removed.
        Bolt bolt = hit.GetComponent<Bolt>();
        if (bolt != null)
        {
            FlashHurt(3);
            manager.P1.AddSuperBar(transform.position, 0.1f);
            shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);
            sfx.PlayImpactB(sfxHurt.StepIndex(ref hurtIndex), 1, 1, 0);

            Hurt(bolt.GetDamage());
            bolt.Destroy(true);

        }
        BoltSuper super = hit.GetComponent<BoltSuper>();
        if (super != null)
        {
            Flash(12, Color.white);

            manager.SetFlash(Color.white, 0.2f, 0.025f, 0, "FlashLayer", 0);
            shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);
            manager.P1.AddSuperBar(transform.position, 0.1f);

            // If more than 0.25 seconds have passed since the last super hit, the hit counter is
            // zeroed, so the decrement in Hurt triggers the debris burst on this hit. Super hits
            // in quick succession do not force it again.
            if (hpDropDelay <= 0)
            {
                hpTillNextDrop = 0;
            }
            hpDropDelay = 0.25f;

            // Ultrashot bolts deal GetDamage(10) only when their volley id is higher than the last
            // one seen; further hits from the same volley deal nothing. Other super bolts deal
            // GetDamage(10) on the first hit of a volley and GetDamage(5) on repeats, so three
            // bolts of volley 4 give 10, 5, 5.
            if (super.isUltrashot)
            {
                if (volleyID < super.volleyID)
                {
                    Hurt(super.GetDamage(10));
                }
            }
            else
            {
                if (volleyID != super.volleyID)
                {
                    Hurt(super.GetDamage(10));
                }
                else
                {
                    Hurt(super.GetDamage(5));
                }
            }

            volleyID = super.volleyID;
            super.Destroy(false);

        }

        // Contact with the player only counts while canDamagePlayer is set. Enemy sound channels A
        // to C are stopped on any such contact, and the boss shakes only if CheckHurt reports a
        // hit.
        Savant savant = hit.GetComponent<Savant>();
        if (savant != null)
        {
            if (canDamagePlayer)
            {
                bool hurt = savant.CheckHurt(false, sfxHurtSavant, false);

                sfx.StopEnemyA();
                sfx.StopEnemyB();
                sfx.StopEnemyC();
                if (hurt)
                {
                    shake.SetShake(0.12f, 0.12f, true, 0.02f, 0.02f);
                }
            }
        }
    }

    /// <summary>
    /// Hits left until the next debris burst; most Start methods reset it to 20, the diamond run to
    /// 5.
    /// </summary>
    private int hpTillNextDrop = 20;
    
    /// <summary>
    /// Scatters the given number of debris sprites within 0.16 units of the boss.
    /// </summary>
    private void DebrisFX(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            Vector2 p = Geom.ToVectorDeg(
                NumExtensions.Random(0.16f),
                NumExtensions.Random(360));

            manager.CreateDebris(
                (Vector2)transform.position + (Vector2)NumExtensions.XYZ(p, 0),
                debris.RandomItem(), true, true, 10);
        }
    }

    /// <summary>
    /// Applies damage only while health is above 0, so hits between a defeat and the health refill
    /// in Reboot are ignored.
    /// </summary>
    public override void Hurt(int dmg)
    {
        if (hp > 0)
        {
            base.Hurt(dmg);
            // dontDrop keeps a single hit from counting toward the burst; it is cleared after
            // every call, so it affects one hit only.
            if (!dontDrop)
            {
                hpTillNextDrop--;
            }
            // When the count runs out it resets to 20, and if the boss is visible there is a
            // shake, a white flash and five debris pieces 0.5 units out.
            if (hpTillNextDrop <= 0)
            {
                hpTillNextDrop = 20;
                if (render.enabled)
                {
                    manager.ShakeCam(0.05f, 0.05f, true, 0.01f, 0.01f);
                    shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
                    Flash(12, Color.white);

                    for (int i = 0; i < 5; i++)
                    {
                        manager.CreateDebris(
                        transform.position + Geom.ToVector3Deg(0.5f, NumExtensions.Random(360), 0),
                        debris.RandomItem(),
                        true, true, 10);
                    }


                }
            }

            dontDrop = false;

            // Health bar emptied: contact damage is turned on and the bomb sweep is armed for one
            // second later. The branch for the current phase runs, then phase goes up by one.
            if (hp <= 0)
            {
                canDamagePlayer = true;
                clearDelay = 1;
                // Defeat in phase 0 or phase 1: the boss freezes upright, the combo is saved, all
                // sound and music stop, the phase-end clip plays, and a cutscene focuses on the
                // boss. An enemy-clearing ripple, slow motion, a red flash and an explosion
                // follow, and after 4 seconds Reboot carries on.
                if (phase == 0)
                {
                    battlestate = BattleState.Reboot;
                    transform.localEulerAngles = Vector3.zero;

                    anim.Play("idle");
                    action = 0;
                    actionDelay = 4;

                    manager.P1.SaveCombo();
                    level.sfx.StopAll();
                    level.master.music.StopMusic(true);

                    level.sfx.PlayStrong(ostPhase1End, 1, 1, 0);
                    level.sfx.PlayImpactB(sfxDefeat, 0.6f, 1, 0);

                    render.enabled = true;
                    bossHUD.Hide();
                    HideShadows();

                    upperbody.gameObject.SetActive(false);
                    level.cutscene.StartCutscene();
                    manager.FocusPoint.SetFocusTarget(transform.position, 0.05f);
                    RippleEffect ripple = Instantiate(PreRipple, transform.position, Quaternion.identity);
                    ripple.manager = manager;
                    ripple.ObliterateEnemies = true;

                    manager.SetHurtTime(0.01f, 0.5f);
                    Flash(12, Color.red);
                    manager.SetFlash(Color.white, 0.5f, 0.01f, 0, "FlashLayer", 0);

                    Instantiate(PreSplodeCirlce, transform.position, Quaternion.identity);
                }
                if (phase == 1)
                {
                    battlestate = BattleState.Reboot;
                    transform.localEulerAngles = Vector3.zero;
                    anim.Play("idle");
                    HideShadows();

                    manager.P1.SaveCombo();
                    AimDisable();
                    action = 0;
                    actionDelay = 4;
                    level.sfx.StopAll();
                    level.master.music.StopMusic(true);

                    level.sfx.PlayStrong(ostPhase2End, 1, 1, 0);
                    level.sfx.PlayImpactB(sfxDefeat, 0.6f, 1, 0);

                    upperbody.gameObject.SetActive(false);
                    render.enabled = true;
                    bossHUD.Hide();

                    level.cutscene.StartCutscene();
                    manager.FocusPoint.SetFocusTarget(transform.position, 0.05f);
                    RippleEffect ripple = Instantiate(PreRipple, transform.position, Quaternion.identity);
                    ripple.manager = manager;
                    ripple.ObliterateEnemies = true;

                    manager.SetHurtTime(0.01f, 0.5f);
                    Flash(12, Color.red);
                    manager.SetFlash(Color.white, 0.5f, 0.01f, 0, "FlashLayer", 0);

                    Instantiate(PreSplodeCirlce, transform.position, Quaternion.identity);
                }
                // Final defeat: the ending track plays, the boss stops being a target, the state
                // becomes Dead, and UpdateDeath starts its fade after 4 seconds.
                if (phase == 2)
                {
                    level.master.music.StopMusic(true);
                    level.master.music.PlayMusicA(ostEnd, 0, false);
                    manager.RemoveAimable(this);
                    HideShadows();
                    upperbody.gameObject.SetActive(false);
                    fadeOutDelay = 4;

                    state = SamuraiState.Dead;

                    // In time attack the screen is cleared, with a separate routine for the
                    // all-stages run, and the music stops.
                    if(GameInfo.gameplaymode == GamePlayMode.TimeAttack)
                    {
                        if (GameInfo.TimeAttackAll)
                        {
                            manager.ClearScreenTimeAttack();
                            manager.master.music.StopMusic(true);
                        }
                        else
                        {
                            manager.ClearScreen();
                            manager.master.music.StopMusic(true);
                        }
                    }

                    AutosplitData.SetStageInfo(9, "Game Over");

                    anim.Play("death");
                    transform.localEulerAngles = Vector3.zero;
                    render.enabled = true;
                    bossHUD.Hide();
                    render.sortingLayerName = "FrontLayer";
                    render.sortingOrder = 30000;


                    // Records the defeat and awards 1000 points for each super bolt hit the player
                    // landed.
                    GameInfo.gamemaster.bossDefeats += 1;
                    GameInfo.gamemaster.AddPoints(1000* manager.P1.superboltHits);

                    GameInfo.SurvivalUnlocked = true;
                    GameInfo.SaveProgress();

                    // Unlocks the hardcore achievement in hardcore mode and the regular one
                    // otherwise.
                    if(GameInfo.gameplaymode == GamePlayMode.Hardcore)
                    {
                        manager.UnlockAchievement("hardcore");
                    }
                    else
                    {
                        manager.UnlockAchievement("samurai");
                    }

                   

                    level.cutscene.StartCutscene();
                    manager.FocusPoint.SetFocusTarget(transform.position, 0.05f);
                    RippleEffect ripple = Instantiate(PreRipple, transform.position, Quaternion.identity);
                    ripple.manager = manager;
                    ripple.ObliterateEnemies = true;

                    level.sfx.PlayImpactB(sfxDefeat, 1f, 1f, 0);
                    manager.SetHurtTime(0.01f, 0.5f);
                    Flash(12, Color.red);
                    manager.SetFlash(Color.white, 0.5f, 0.01f, 0, "FlashLayer", 0);

                    Instantiate(PreSplodeCirlce, transform.position, Quaternion.identity);
                }

                // The increment comes after the branch, so a defeat in phase 0 reaches
                // UpdateReboot with phase at 1.
                phase += 1;
                laserBeam.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Full-strength flash in the given colour for d frames; Update turns it off when flashDelay
    /// runs out.
    /// </summary>
    private void Flash(int d, Color color)
    {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 1);
        render.material.SetColor("_FlashColor", color);
    }

    /// <summary>
    /// Half-strength orange-red tint for d frames, used for ordinary hits.
    /// </summary>
    private void FlashHurt(int d)
    {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor", new Color(1, 0.15f, 0));
    }

    /// <summary>
    /// Spawns the given number of small explosions at random points within radius of the boss.
    /// </summary>
    private void SplodeFX(int amount, float radius)
    {
        for (int i = 0; i < amount; i++)
        {
            Vector2 p = Geom.ToVectorDeg(
                NumExtensions.Random(radius),
                NumExtensions.Random(360));

            manager.SplodeFXSmall(transform.position + NumExtensions.XYZ(p, 0));
        }
    }

    /// <summary>
    /// Id of the last super-bolt volley that hit. It starts at -1, so the first volley counts as
    /// new.
    /// </summary>
    private int volleyID = -1;

    /// <summary>
    /// Bullet damage path: hurt tint, shake and sound, then Hurt. Returns true on every call, and
    /// unlike Hit it does not check whether the sprite is visible.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        FlashHurt(3);
        shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);
        sfx.PlayImpactB(sfxHurt.StepIndex(ref hurtIndex), 1, 1, 0);

        Hurt(damage);
        return true;
    }

    /// <summary>
    /// Every explosion deals a fixed 20, whatever damage value is passed in.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        Hurt(20);
    }

    /// <summary>
    /// Grabbing is refused when a controller is in use; otherwise it is allowed with dieOnGrab set.
    /// </summary>
    public override bool CanGrab(out bool dieOnGrab)
    {
        if (GameInfo.UsingController)
        {
            dieOnGrab = false;
            return false;
        }
        dieOnGrab = true;
        return true;
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    /// <summary>
    /// Turns a grab into the boss's own takedown: chain and player are told the grab failed, the
    /// boss keeps the chain, records the player's position and starts a 0.35-second wind-up. The
    /// sprite faces the player, so flipX is set when the boss is left of the player.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        isGrabbed = true;
        battlestate = BattleState.Grabbed;

        chain.GrabFail();
        manager.Level.PlayerSavant.GrabFail();

        grabchain = chain;
        action = 0;
        actionDelay = 0.35f;

        playerGrabPos = manager.P1.transform.position;

        anim.Play("saltoReady");
        shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);

        render.flipX = transform.position.x < manager.P1.transform.position.x;

        sfx.StopAll();
        sfx.PlayOneShotStrong(sfxGrab, 1);

        return true;
    }

    public override int GetAimPriority()
    {
        return aimPriority;
    }

    /// <summary>
    /// Pushes the priority far below the enabled value of -1000, so the boss ranks under other
    /// targets while hidden or between moves.
    /// </summary>
    private void AimDisable()
    {
        aimPriority = -999999;
    }

    private void AimEnable()
    {
        aimPriority = -1000;
    }

    private void SwitchReverse()
    {
        reverse = !reverse;
    }


    /// <summary>
    /// Called from outside when the upper body lands a hit; plays a random impact sound.
    /// </summary>
    public void SignalUpperHit()
    {
        sfx.PlayImpactB(sfxUpperHits.RandomItem(), 1, 1, 0);
    }

    public void SignalOmniHit()
    {
        sfx.PlayImpactB(sfxUpperHits.RandomItem(), 1, 1, 0);
    }

    /// <summary>
    /// Each omni body that is defeated costs the boss 5 health.
    /// </summary>
    public void SignalOmniDefeat()
    {
        Hurt(5);
    }

    /// <summary>
    /// Whether touching the player can hurt them; the flight attacks turn it off while flying in
    /// and on again for the salto.
    /// </summary>
    private bool canDamagePlayer = true;

    /// <summary>
    /// Death sequence: while the sprite is visible, a shake and a small explosion come every 5
    /// tStep units. After the 4-second delay a white overlay fades in at 0.004 per tStep, about 250
    /// frames, then music and ambience stop, volumes reset, progress is saved and the ending scene
    /// loads (a separate scene in hardcore mode).
    /// </summary>
    private void UpdateDeath()
    {
        if (render.enabled)
        {
            fxTick += manager.tStep;
            if (fxTick >= 5)
            {
                fxTick -= 5;
                shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
                SplodeFX(1, 0.48f);
            }
        }

        if (fadeOutDelay > 0)
        {
            fadeOutDelay -= manager.deltatime;
        }
        else
        {

            NumExtensions.Step(ref fadeOutAlpha, 0.004f * manager.tStep, 1);
            level.renderFade.color = new Color(1, 1, 1, fadeOutAlpha);
            if (fadeOutAlpha >= 1)
            {
                GameInfo.gamemaster.music.StopMusic(true);
                GameInfo.gamemaster.music.StopAmbience();

                GameInfo.gamemaster.music.srcB.volume = 1 * GameInfo.musicvolume;
                GameInfo.gamemaster.music.srcAmbience.volume = 1;

                GameInfo.SaveProgress();

                if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
                {
                    SceneManager.LoadScene("MovingEndingSecret");
                }
                else
                {
                    SceneManager.LoadScene("MovingEnding");
                }
            }
        }
    }

    private Vector2 phasePos;

    /// <summary>
    /// Starts the teleport stretch at point p: both copies reset to full size and opacity and are
    /// shown, and Update animates them from the next frame.
    /// </summary>
    private void PhaseFX(Vector2 p)
    {
        phaseFactor = 0;
        phasePos = p;
        renderPhaseA.transform.position = phasePos;
        renderPhaseB.transform.position = phasePos;
        renderPhaseA.transform.localScale = new Vector3(1, 1, 1);
        renderPhaseB.transform.localScale = new Vector3(1, 1, 1);
        renderPhaseA.enabled = true;
        renderPhaseB.enabled = true;

        renderPhaseA.color = new Color(1, 1, 1, 1);
        renderPhaseB.color = new Color(1, 1, 1, 1);

        sfx.PlayEnemyB(sfxTeleport, 1, 1, 0);
    }


    /// <summary>
    /// Draws the three afterimages from history slots 2, 4 and 6 with the boss's current sprite and
    /// horizontal flip; the vertical flip is not copied.
    /// </summary>
    private void UpdateShadows()
    {
        Sprite s = render.sprite;
        bool flip = render.flipX;

        renderShadowA.sprite = s;
        renderShadowB.sprite = s;
        renderShadowC.sprite = s;

        renderShadowA.transform.position = shadowPos[2];
        renderShadowB.transform.position = shadowPos[4];
        renderShadowC.transform.position = shadowPos[6];

        renderShadowA.transform.eulerAngles = shadowRots[2];
        renderShadowB.transform.eulerAngles = shadowRots[4];
        renderShadowC.transform.eulerAngles = shadowRots[6];

        renderShadowA.flipX = flip;
        renderShadowB.flipX = flip;
        renderShadowC.flipX = flip;
    }

    /// <summary>
    /// Bombs per spawn hole; UpgradeBombs raises it to 3 and then 5.
    /// </summary>
    private int bombAmount = 1;
    /// <summary>
    /// Height toggle for the laser-round holes on the reverse side.
    /// </summary>
    private bool laserBombReverse = false;

    /// <summary>
    /// Pause between health bars: a 4-second hold, a teleport out with the next phase's music, a
    /// health refill, then the next phase's first attack.
    /// </summary>
    private void UpdateReboot()
    {
        if (action == 0)
        {
            // After 4 seconds the boss vanishes with the teleport effect. The new phase's intro
            // clip plays on track B while the looping track A is set to start after a 1.714 delay.
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                action = 1;
                actionDelay = 1.214f;
                Disappear();
                AimDisable();
                PhaseFX(transform.position);


                if (phase == 1)
                {
                    manager.master.music.PlayMusicA(ostPhase2, 1.714f, true);
                    manager.master.music.PlayMusicB(ostPhase2Intro, 0, false);
                }
                if (phase == 2)
                {
                    manager.master.music.PlayMusicA(ostPhase3, 1.714f, true);
                    manager.master.music.PlayMusicB(ostPhase3Intro, 0, false);
                }
            }
        }
        // After another 1.214 seconds, health is refilled by character mode (600 or 800 for the
        // ship, 300 or 700 otherwise) and the HUD maximum is set to the same value. The timer
        // resumes, the cutscene ends, and the boss is parked at (0, -100).
        if (action == 1)
        {
            if (NumExtensions.Countdown(ref actionDelay, tg))
            {
                action = 2;

                if (GameInfo.charmode == CharacterSelect.CharMode.PlayerShip)
                {
                    if (phase == 1)
                    {
                        hp = 600;
                    }
                    if (phase == 2)
                    {
                        hp = 800;
                    }
                }
                else
                {
                    if (phase == 1)
                    {
                        hp = 300;
                    }
                    if (phase == 2)
                    {
                        hp = 700;
                    }
                }

                bossHUD.SetHP((int)hp);
                bossHUD.SetHPMax((int)hp);

                bossHUD.Show();

                manager.SetTimerActive(true);
                level.cutscene.EndCutscene();
                actionDelay = 0.5f;

                pos = new Vector2(0, -100);

                transform.localPosition = pos;


            }
        }
        // A half-second countdown with a fixed factor of 1, not tg; then phase 1 opens with the
        // diamond run and phase 2 with the timed schedule.
        if (action == 2)
        {

            if (NumExtensions.Countdown(ref actionDelay, 1f))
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

    /// <summary>
    /// Switches to waiting and builds the first timed schedule; the first entry comes due at 0
    /// seconds.
    /// </summary>
    private void StartPhase2()
    {
        battlestate = BattleState.WaitForAction;


        SetupPhaseTwoActions();
    }
    private float omniSpeed = 1;

    /// <summary>
    /// Builds the phase 2 schedule in seconds of track A time, each list in ascending order. The
    /// first build runs a kick, seven cut lines about 1.7 seconds apart, the ring attack at 13.5,
    /// four air drops and four laser rounds. Later builds drop the kick, add bomb holes about every
    /// 3.4 seconds, raise the bomb count twice, and follow each laser with a hole 0.75 seconds
    /// later.
    /// </summary>
    private void SetupPhaseTwoActions()
    {

        actionList = new List<SamuraiTimedAction>();

        if (!loopFinalPhase)
        {
            AddTimedAction(0, StartKick);

            AddTimedAction(0.6f, StartCutline);
            AddTimedAction(2.3f, StartCutline);
            AddTimedAction(4.0f, StartCutline);

            AddTimedAction(5.76f, StartCutline);
            AddTimedAction(7.46f, StartCutline);
            AddTimedAction(9.18f, StartCutline);
            AddTimedAction(10.9f, StartCutline);

            AddTimedAction(13.5f, StartOmniSlash);

            AddTimedAction(27.5f, StartAirDrop);
            AddTimedAction(30.8f, StartAirDrop);
            AddTimedAction(34.2f, StartAirDrop);
            AddTimedAction(37.6f, StartAirDrop);

            AddTimedAction(41, StartLaserBeam);
            AddTimedAction(44.5f, StartLaserBeam);
            AddTimedAction(48f, StartLaserBeam);
            AddTimedAction(51.5f, StartLaserBeam);
        }
        else
        {
            // Bomb holes go on the separate list, which fires even while an attack is running.
            AddTimedBomb(0.6f, SpawnBlackHoleBombsRandom);
            AddTimedBomb(4, SpawnBlackHoleBombsRandom);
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
            AddTimedAction(4.0f, StartCutline);

            AddTimedAction(5.76f, StartCutline);
            AddTimedAction(7.46f, StartCutline);
            AddTimedAction(9.18f, StartCutline);
            AddTimedAction(10.9f, StartCutline);

            AddTimedAction(13.5f, StartOmniSlash);

            // Raises the bomb count just before the air drops; the second raise comes after the
            // last laser round.
            AddTimedAction(27.0f, UpgradeBombs); 

            AddTimedAction(27.5f, StartAirDrop);
            AddTimedAction(30.8f, StartAirDrop);
            AddTimedAction(34.2f, StartAirDrop);
            AddTimedAction(37.6f, StartAirDrop);

            AddTimedAction(41, StartLaserBeam);
            AddTimedBomb(41.75f, SpawnBlackHoleBombsDuringLaser);

            AddTimedAction(44.5f, StartLaserBeam);
            AddTimedBomb(45.25f, SpawnBlackHoleBombsDuringLaser);

            AddTimedAction(48f, StartLaserBeam);
            AddTimedBomb(48.75f, SpawnBlackHoleBombsDuringLaser);

            AddTimedAction(51.5f, StartLaserBeam);
            AddTimedBomb(52.25f, SpawnBlackHoleBombsDuringLaser);

            AddTimedAction(52f, UpgradeBombs); 
        }

        // Every build after this one takes the looping branch.
        loopFinalPhase = true;
    }

    /// <summary>
    /// Adds 2 per call up to 5, so the count goes 1, 3, 5 and then stays.
    /// </summary>
    private void UpgradeBombs()
    {
        NumExtensions.Step(ref bombAmount, 2, 5);
    }

    /// <summary>
    /// Appends to the attack schedule. Entries are read head first, so calls must go in ascending
    /// time order.
    /// </summary>
    private void AddTimedAction(float time, System.Action action)
    {
        SamuraiTimedAction a = new SamuraiTimedAction();
        a.time = time;
        a.action = action;
        actionList.Add(a);
    }

    /// <summary>
    /// Appends to the bomb schedule. This list is not replaced on rebuild, so entries are added to
    /// whatever remains from the previous pass.
    /// </summary>
    private void AddTimedBomb(float time, System.Action action)
    {
        SamuraiTimedAction a = new SamuraiTimedAction();
        a.time = time;
        a.action = action;
        timeBombList.Add(a);
    }

    private enum SamuraiState
    {
        Intro,
        Battle,
        Dead
    }

    private enum BattleState
    {
        ArcSideSlash,
        SaltoBounce,
        SpawnDiamond,
        UpperSlash,
        LaserBeam,
        BeamSlash,
        BlackHole,
        Kick,
        KickUp,
        FlyOver,
        FlySide,
        OmniSlash,
        Reboot,
        WaitForAction,
        AirDrop,
        CutLine,
        Grabbed,
    }

    /// <summary>
    /// One scheduled call: a time in seconds on music track A and the method to invoke.
    /// </summary>
    private struct SamuraiTimedAction
    {
        public float time;
        public System.Action action;
    }

    [SerializeField] private AudioClip ostIntro;
    [SerializeField] private AudioClip ostPhase1;
    [SerializeField] private AudioClip ostPhase1End;
    [SerializeField] private AudioClip ostPhase2Intro;
    [SerializeField] private AudioClip ostPhase2;
    [SerializeField] private AudioClip ostPhase2End;
    [SerializeField] private AudioClip ostPhase3Intro;
    [SerializeField] private AudioClip ostPhase3;
    [SerializeField] private AudioClip ostEnd;

    [SerializeField] private RippleEffect PreRipple;
    [SerializeField] private CircleSplode PreSplodeCirlce;

    private SFX sfx;

    [SerializeField] private AudioClip sfxArcSlash;
    [SerializeField] private AudioClip sfxArcSword;
    [SerializeField] private AudioClip sfxAppearTop;
    [SerializeField] private AudioClip sfxAppearBottom;
    [SerializeField] private AudioClip sfxSaltoStart;
    [SerializeField] private AudioClip sfxHurtSavant;
    /// <summary>
    /// Clip arrays cycled through with StepIndex, using splitIndex and hurtIndex as cursors, or
    /// picked at random.
    /// </summary>
    [SerializeField] private AudioClip[] sfxSplit;
    [SerializeField] private AudioClip[] sfxHurt;
    [SerializeField] private AudioClip[] sfxUpperHits;
    [SerializeField] private AudioClip sfxDiamond;
    [SerializeField] private AudioClip sfxDefeat;

    [SerializeField] private AudioClip sfxCutline;
    [SerializeField] private AudioClip sfxCut;
    [SerializeField] private AudioClip sfxGrab;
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
    /// <summary>
    /// Dedicated source for the jet loop and the salto clip, panned by the flight routines.
    /// </summary>
    [SerializeField] private AudioSource srcFly;

    private int splitIndex = 0;

    private int hurtIndex = 0;

    /// <summary>
    /// Frames left on the current hit flash.
    /// </summary>
    private int flashDelay = 0;

    /// <summary>
    /// Accumulator for effects that fire once per whole unit of tStep.
    /// </summary>
    private float fxTick = 0;
    public Sprite[] debris;

    private float spawnDelay = 0;
    /// <summary>
    /// Time factors copied from the manager at the start of every Update: t scales the animation,
    /// the music pitch and some timers, tg scales most countdowns, and tstep scales per-frame
    /// movement.
    /// </summary>
    private float t = 1;
    private float tg = 1;
    private float tstep = 1;

    [SerializeField] private SamuraiBomb PreBomb;
    /// <summary>
    /// Bombs seeded by the current diamond run; the wake-up step walks it and skips destroyed
    /// entries.
    /// </summary>
    private List<SamuraiBomb> BombList;

    [SerializeField] private SpawnHole spawnHole;
    /// <summary>
    /// Corner of the last random spawn hole and the guard that blocks two diagonal jumps in a row.
    /// </summary>
    private int bombQuadrantIndex = 0;
    private int quadrantJumpCooldown = 0;

    /// <summary>
    /// Death sequence timers: seconds before the fade starts, and the overlay alpha from 0 to 1.
    /// </summary>
    private float fadeOutDelay = 0;
    private float fadeOutAlpha = 0;

    public SamuraiUpperBody upperbody;
    /// <summary>
    /// Logical position of the detached upper body; Update adds shake and bob when placing it.
    /// </summary>
    [SerializeField] private Vector2 upperbodyPos;
    private Vector2 upperPosA;
    private Vector2 upperPosB;

    /// <summary>
    /// Two sprites pushed out to either side of the upper body during each dash.
    /// </summary>
    [SerializeField] private SpriteRenderer fadePart1;
    [SerializeField] private SpriteRenderer fadePart2;

    

    private bool doBounce = false;



    [SerializeField] private LaserBeam laserBeam;

    private Vector2 laserPos;
    private int numLaser = 0;
    private float hpDropDelay = 0;

    [SerializeField] private CircleSplode PreSplode;
 

    [SerializeField] private BlackHole PreBlackHole;
 

    private Shake shake;
    public Shake shakeUpper;

    private bool cutHorizontal = false;

    private Bounce bounce;

    /// <summary>
    /// Position and rotation history, newest first; only slots 2, 4 and 6 are drawn.
    /// </summary>
    private Vector2[] shadowPos;
    private Vector3[] shadowRots;
    private bool showshadows = false;
    /// <summary>
    /// Set from outside to keep the next Hurt from counting toward the debris burst.
    /// </summary>
    public bool dontDrop;

    /// <summary>
    /// Spin in degrees per tstep, applied during saltos.
    /// </summary>
    private float rotateSpeed = 0;
    private float bobFactor = 0;
    /// <summary>
    /// Progress of the current sub-step, usually 0 to 1 (0 to 2 in the arc slash); reset at each
    /// hand-off.
    /// </summary>
    private float battlefactor = 0;
    /// <summary>
    /// Per-tstep increment for attacks whose speed changes mid-move, as in the arc slash.
    /// </summary>
    private float battlestep = 0;

    private List<SamuraiOmniBody> omnibodies;
    [SerializeField] private SamuraiOmniBody PreOmnibody;

    
    /// <summary>
    /// Ring state: centre easing toward the player, radius easing toward 8.5, and the rotating
    /// start angle in degrees.
    /// </summary>
    private Vector2 omniPos;
    private float omniLength;
    private float omniAngle;
    private int numFlybys = 0;

    /// <summary>
    /// Time scale seen on the previous frame; a change triggers the pitch update.
    /// </summary>
    private float prevTimeScale = 0;

    /// <summary>
    /// Attack schedule for phase 2, replaced on each rebuild and read only while waiting.
    /// </summary>
    private List<SamuraiTimedAction> actionList;
    /// <summary>
    /// Bomb-hole schedule, read on every battle frame.
    /// </summary>
    private List<SamuraiTimedAction> timeBombList;
    /// <summary>
    /// Track A time from the previous battle frame; a drop below it marks a loop.
    /// </summary>
    private float prevMusicTime = 0;
    /// <summary>
    /// Seconds left before the ring attack is ended by force.
    /// </summary>
    private float omniDuration = 0;
}
