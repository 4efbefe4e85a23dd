/*
 * Runs a boss fight as a per-frame state machine. Update reads the manager's time step, places the
 * body with bob, shake and bounce, and then dispatches on antistate: Intro, Battle or Dead. In
 * Battle it dispatches again on attackstate to one of five attack routines (hide-and-seek, mini
 * attack, platform, scatter, tennis). These routines share the action step number, the delay
 * countdown and the factor progress value, and each Start method resets them when it hands off to
 * the next routine. Damage arrives through Hit, HurtByBullet and HitByExplosion. It counts only
 * while CanBeHurt is set, and a heavy hit sends the running routine into its action 10 recovery,
 * where the next attack is chosen. Defeat switches to Dead, whose action chain plays the death
 * sequence until the object deactivates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BossAntiAlchemist : BossBase
{
    /// <summary>
    /// Top-level mode read by Update: Intro, Battle or Dead. None is only the value before InitBoss
    /// runs.
    /// </summary>
    private BossAntiAlchemist.AntiState antistate = BossAntiAlchemist.AntiState.None;
    /// <summary>
    /// Selects which Update* routine UpdateBattle runs each frame and which branch the damage
    /// handlers take. It is set only by the Start* methods.
    /// </summary>
    private BossAntiAlchemist.AntiAttack attackstate = BossAntiAlchemist.AntiAttack.None;
    /// <summary>
    /// Highest super-bolt volley already counted. OnTriggerStay2D reports the same contact every
    /// frame, so a volley is handled once, when its ID first exceeds this value.
    /// </summary>
    private int volleyID = -1;
    /// <summary>
    /// Returned by GetAimPriority. SetCanBeHurt sets it to 1000 while the boss is vulnerable and
    /// back to -100000 otherwise.
    /// </summary>
    private int aimPriority = -100000;
    [SerializeField]
    private int DEBUG_BONUSDAMAGE;
    /// <summary>
    /// Shots left before the hide-and-seek and mini-attack cycle gives way to Scatter. It is
    /// decremented when a mini attack ends or a hit recovery ends, and reset to 2 after Platform
    /// and before a return to hide-and-seek.
    /// </summary>
    private int numShots = 2;
    /// <summary>
    /// Read only in StartHideAndSeek, where a value of 2 or more pins numberOfHides to 1.
    /// </summary>
    private int bossPhase;
    /// <summary>
    /// Logical position. Update adds bob and shake to it before writing transform.position, so
    /// routines set this value and never the transform.
    /// </summary>
    private Vector2 pos;
    private float bobFactor;
    /// <summary>
    /// Chooses the shot type. When true, a mini black hole is charged at the arm and launched; when
    /// false, ShootBullet fires a three-bullet spread.
    /// </summary>
    private bool enableBlackHoleAttack;
    private float phaseFactor = 1f;
    /// <summary>
    /// Flights left in hide-and-seek before a mini attack starts. It is decremented on each arrival
    /// and reset to 3 by StartMiniAttack.
    /// </summary>
    private int hideTimes = 3;
    /// <summary>
    /// Per-step increment of factor during a hide-and-seek flight. It is re-rolled between 0.0125
    /// and 0.015, so a flight lasts about 80 to 67 steps at t = 1.
    /// </summary>
    private float hidestep = 0.0125f;
    /// <summary>
    /// Arm pose currently shown: -1 for none, 0 up, 1 down, 2 side. ShowArm* restart the animation
    /// only when this changes, so callers set it to -1 after HideArm to force the next pose to
    /// replay.
    /// </summary>
    private int aimIndex = -1;
    /// <summary>
    /// Recoil progress after a shot, from 0 to 1. It drives the aura's burst scale and its fade.
    /// </summary>
    private float shootFactor = 1f;
    [SerializeField]
    private SpriteRenderer renderBody;
    [SerializeField]
    private SpriteRenderer[] renderGlows;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private DarkAuraFX[] auraFX;
    /// <summary>
    /// Frames left on a material flash. Update counts it down and clears _FlashAmount when it
    /// reaches zero.
    /// </summary>
    private int flashDelay;
    private Shake shake;
    private Bounce bounce;
    /// <summary>
    /// Target and start of the current hide-and-seek flight. Position is interpolated between them
    /// with an ease curve.
    /// </summary>
    private Vector2 posTarget;
    private Vector2 posOrig;
    private bool isdead;
    [SerializeField]
    private BlackHole PreBlackHole;
    [SerializeField]
    private VortexManager PreVortex;
    [SerializeField]
    private ValchemistBlock PreBlock;
    [SerializeField]
    private CrystalBatSingle PreBatSingle;
    private List<ValchemistBlock> blocks;
    private VortexManager vortex;
    private float sublteGlowFactor;
    private bool isStanding;
    [SerializeField]
    private CircleSplode PreSplode;
    [SerializeField]
    private RippleEffect PreRipple;
    [SerializeField]
    private Shapes.Disc convergeDisc;
    /// <summary>
    /// Step number inside the current state's sequence. Every Update* routine and the hit handlers
    /// share it, so each Start* method must reset it.
    /// </summary>
    private int action;
    /// <summary>
    /// Countdown in seconds for the current step. It is shared in the same way as action and is
    /// usually advanced with tg.
    /// </summary>
    private float delay;
    /// <summary>
    /// Progress value, usually stepped from 0 to 1, that drives the fades and movements of the
    /// current step.
    /// </summary>
    private float factor;
    /// <summary>
    /// Time factors copied from the manager at the top of Update. tg feeds the Countdown calls and
    /// t scales the per-step increments.
    /// </summary>
    private float tg;
    private float t;
    public SpriteRenderer[] renderShades;
    public Animator[] animShades;
    [SerializeField]
    private Shapes.Rectangle darkness;
    public SpriteRenderer[] renderMayhem;
    [SerializeField]
    private SpriteRenderer renderSamurai;
    private float offsetAngle;
    private float offsetLength;
    private float shadeAngle;
    /// <summary>
    /// Eight mayhem shade slots, each paired with the renderMayhem entry at the same index. They
    /// are animated during Tennis while isShadeMayhem is set.
    /// </summary>
    private BossAntiAlchemist.ShadeInfo[] shadeInfos;
    /// <summary>
    /// Set to 30 by StartMiniAttack and lowered by 20 on each heavy hit. UpdateHideAndSeek checks
    /// it in action 2 once the hover delay has run out.
    /// </summary>
    private int hpTillPhase;
    /// <summary>
    /// True while the boss is fading, hidden or charging, and false once it is solid or has fired.
    /// </summary>
    private bool isPhase;
    [SerializeField]
    private SpriteRenderer renderAura;
    private SpriteRenderer renderArm;
    /// <summary>
    /// blackhole is the large hole used in the intro and death sequences. blackholeMini is charged
    /// at the arm. blackholeMiniShot is the launched one, tracked for audio until it is grabbed or
    /// cleared.
    /// </summary>
    private BlackHole blackhole;
    private BlackHole blackholeMini;
    private BlackHole blackholeMiniShot;
    [SerializeField]
    private GameObject chargeSpot;
    [SerializeField]
    private GameObject armUp;
    [SerializeField]
    private GameObject armDown;
    [SerializeField]
    private GameObject armSide;
    [SerializeField]
    private GameObject pointUp;
    [SerializeField]
    private GameObject pointDown;
    [SerializeField]
    private GameObject pointSide;
    [SerializeField]
    private GameObject shoulderPoint;
    /// <summary>
    /// Tip and arm objects of the pose picked by the last ShowArm* call. ShootBlackHole uses them
    /// to rotate the arm and place the mini hole.
    /// </summary>
    private GameObject pointCurrent;
    private GameObject armCurrent;
    /// <summary>
    /// Spot the boss leaves from in a platform leap. The leap interpolates from here to the new
    /// currentSpot.
    /// </summary>
    private Vector2 dodgePos;
    private float jumpHeight = 2.5f;
    private float jumpStep = 0.035f;
    private float auraScaleFactor;
    private float auraScale;
    /// <summary>
    /// Dodge spot the boss stands on or aims at. It is used by Platform and by vertical Tennis.
    /// </summary>
    private DodgeSpot currentSpot;
    private bool doubleJump;
    private bool backflip;
    /// <summary>
    /// Death-sequence values from action 5 on: the mask scale grows toward 1 and the fade alpha
    /// drops toward 0.
    /// </summary>
    private float spaceMaskScale = 0.05f;
    private float spaceFadeAlpha = 1f;
    /// <summary>
    /// Body alpha after a hit. It recovers toward 1 by 0.05 per step in the routines that write it.
    /// </summary>
    private float hitAlpha = 1f;
    /// <summary>
    /// Aftershock explosions after the final death blast: the index counts bursts and the delay is
    /// the time to the next one.
    /// </summary>
    private int deadSplodeIndex;
    private float deadSplodeDelay;
    [Header("DEATH FX")]
    [SerializeField]
    private SpriteRenderer renderDeathCharge;
    [SerializeField]
    private DarkShine darkshine;
    [SerializeField]
    private Animator animDeathFX;
    [SerializeField]
    private CycloneManager cyclone;
    /// <summary>
    /// Death-sequence ramps. Each starts at 1 and is reset to 0 when its step begins, which keeps
    /// the guarded blocks in UpdateDead idle until then.
    /// </summary>
    private float vortexFactor = 1f;
    private float samuraiFade = 1f;
    private float samuraiPhaseFactor = 1f;
    private Vector2 phasePos;
    private float convergeFactor = 1f;
    /// <summary>
    /// Set to 1000 in StartPlatform.
    /// </summary>
    private float blockDelay = 5f;
    [SerializeField]
    private SpriteRenderer renderPhaseA;
    [SerializeField]
    private SpriteRenderer renderPhaseB;
    [SerializeField]
    private AudioSource srcLoop;
    [SerializeField]
    private AudioSource srcOneshot;
    [Header("SFX Intro")]
    [SerializeField]
    private AudioClip sfxIntroBlackHole;
    [SerializeField]
    private AudioClip sfxIntroFadeIn;
    [SerializeField]
    private AudioClip sfxIntroPhase;
    [Header("SFX Outro")]
    [SerializeField]
    private AudioClip sfxExplodeLoop;
    [Header("SFX Outro")]
    [SerializeField]
    private AudioClip sfxExplodeFinal;
    [Header("SFX Gameplay")]
    [SerializeField]
    private AudioClip sfxGlitch;
    [SerializeField]
    private AudioClip sfxChargeShoot;
    [SerializeField]
    private AudioClip sfxShootA;
    [SerializeField]
    private AudioClip sfxShootB;
    [SerializeField]
    private AudioClip sfxPhaseOut;
    [SerializeField]
    private AudioClip sfxPhaseIn;
    [SerializeField]
    private AudioClip sfxFlyLoop;
    [SerializeField]
    private AudioClip sfxTennisPhaseIn;
    [SerializeField]
    private AudioClip sfxBlackholeLoop;
    [SerializeField]
    private AudioClip sfxSolidA;
    [SerializeField]
    private AudioClip sfxSolidB;
    [SerializeField]
    private AudioClip sfxVanishSuper;
    [SerializeField]
    private AudioClip sfxVanishElevator;
    [SerializeField]
    private AudioClip sfxHoverStart;
    [SerializeField]
    private AudioClip[] sfxHovers;
    [SerializeField]
    private AudioClip[] sfxLaughs;
    [SerializeField]
    private AudioClip[] sfxHurts;
    [SerializeField]
    private AudioClip[] sfxJumps;
    [SerializeField]
    private AudioClip sfxSpawnBats;
    [SerializeField]
    private AudioClip sfxShoot;
    [SerializeField]
    private AudioClip sfxSpawnBlock;
    [SerializeField]
    private AudioClip sfxSpawnBlockTons;
    [SerializeField]
    private AudioSource srcBlackholeLoop;
    /// <summary>
    /// Loop volume for a launched mini black hole. It is set to 1.2, clamped to 1 when applied, and
    /// decays in Update, so the sound holds at full for 40 steps and then fades over 200.
    /// </summary>
    private float blackholeVol;
    /// <summary>
    /// Round-robin index into sfxHovers, advanced by NumExtensions.StepIndex on each flight start.
    /// </summary>
    private int travelIndex;
    /// <summary>
    /// Toggled on each shot or landing to alternate between two sound clips.
    /// </summary>
    private bool flipflopAttackSFX;
    private bool flipflopSolid;
    private bool taunted;
    /// <summary>
    /// Scatter orbit state. scatterDir is the body's angle in degrees and moves every step. The
    /// pace factor slows the orbit over time, the offset factor makes the radius wobble,
    /// scatterFactor brings the ring in from 15 to 6, retract sends it back out, and slowdown
    /// pauses the orbit during a charge.
    /// </summary>
    private float scatterDir;
    private float scatterPaceFactor;
    private float scatterPaceBonus;
    private float scatterOffsetFactor;
    private float scatterFactor;
    private bool scatterRetract;
    private bool scatterReverse;
    private bool isFirstScatter = true;
    private float scatterSpeedBonus;
    /// <summary>
    /// Multiplies the orbit speed. It is stepped toward 0 while charging (action 2) and back toward
    /// 1 otherwise.
    /// </summary>
    private float scatterSlowdownFactor = 1f;
    /// <summary>
    /// Base orbit speed in degrees per step, raised by StartScatter to 2.75 at level 1 and 3 at
    /// level 2.
    /// </summary>
    private float scatterMaxSpeed = 2.5f;
    private int timesTillScatter = 2;
    /// <summary>
    /// tennisTimes and hideHurts count completed tennis rounds and hide-phase hits. hideHurts
    /// reaching 2 forces Scatter.
    /// </summary>
    private int tennisTimes;
    private int hideHurts;
    private int numScatters;
    private int numberOfHides;
    private float flashAmount;
    private Color flashColor;
    private bool CanBeHurt;
    private bool tennisFlip;
    private bool isShadeMayhem;
    /// <summary>
    /// Vertical gap between the boss and the chosen dodge spot in vertical Tennis. The boss sits 4
    /// units above or below it.
    /// </summary>
    private float tennisVerticalLength = 4f;
    private bool tennisVertical;
    private bool tennisUp;
    private int numTennis;
    /// <summary>
    /// Set when Tennis was entered from Platform or Scatter, so that the next Scatter returns to
    /// hide-and-seek instead of repeating Tennis.
    /// </summary>
    private bool returnToHideAndSeek;
    /// <summary>
    /// Difficulty level. It rises to 1 at 75% HP and to 2 at 32.5% HP, and it changes bat spawns,
    /// tennis layout, orbit speed and recoil time.
    /// </summary>
    private int bossLVL;
    /// <summary>
    /// Set when bossLVL rises. The next action 10 exit or mini-attack end consumes it by starting
    /// Platform.
    /// </summary>
    private bool isPhaseShift;
    /// <summary>
    /// Stereo pan from the boss's x position, x / 10 clamped to [-1, 1], so x = 5 gives 0.5. Most
    /// sound calls pass it.
    /// </summary>
    private float panning;
    /// <summary>
    /// Small hits taken in the current attack. It is reset by each Start* and compared with a
    /// threshold in Hit (15) and HurtByBullet (10).
    /// </summary>
    private int missileHits;
    private bool skipIntro;
    private bool isClassic;
    private int phases;

    /// <summary>
    /// Creates the shake and bounce helpers and the shade slots before InitBoss runs. The slots
    /// start with alphaFactor 2, which marks them inactive, and with showTime 0.1, 0.2 … 0.8, so
    /// the mayhem shades first appear one after another.
    /// </summary>
    private void Awake()
    {
        shake = new Shake();
        pos = transform.position;
        bounce = new Bounce();
        bounce.bounceTick = 3;
        isClassic = GameInfo.isClassic;

        blocks = new List<ValchemistBlock>();

        numShots = 2;

        shadeInfos = new ShadeInfo[8];

        for (int i = 0; i < 8; i++)
        {
            shadeInfos[i] = default(ShadeInfo);
            shadeInfos[i].showTime = 0.1f + 0.1f * i;
            shadeInfos[i].alphaFactor = 2f;
        }
    }

    public void SetSkipIntro(bool skip)
    {
        skipIntro = skip;
    }

    /// <summary>
    /// The base call runs first because the intro, music and HUD calls after it go through the
    /// manager and level fields. The black hole and cyclone effects are also initialised before
    /// either intro path starts.
    /// </summary>
    public override void InitBoss(GameManager manager, LevelManager_Endless level, BossHUD hud)
    {
        base.InitBoss(manager, level, hud);

        darkshine.Init(manager);
        cyclone.Init(manager);

        if (!skipIntro)
            StartIntro();
        else
            SkipIntro();

        level.SetElevatorTargetDirection(0f, 20f, 0.1f);

        // Registers the boss as a target. Its priority starts at -100000 until SetCanBeHurt(true).
        manager.AddAimable(this);
    }

    /// <summary>
    /// Hides the body and starts the cutscene. The looping battle track gets the intro clip's
    /// length, and the intro clip plays once on the second channel.
    /// </summary>
    private void StartIntro()
    {
        antistate = BossAntiAlchemist.AntiState.Intro;

        HideBody();

        manager.cutscene.StartCutscene();
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 8f), 0.05f);

        level.master.music.PlayMusicA(level.ostValchemist, level.ostValchemistIntro.length, true);
        level.master.music.PlayMusicB(level.ostValchemistIntro, 0f, false);
        level.master.music.SetVolume(0.8f);

        // UpdateIntro begins at action 0 and waits 1.1 s before spawning the black hole.
        action = 0;
        delay = 1.1f;
    }

    /// <summary>
    /// Gives targeting code the priority kept in step with CanBeHurt.
    /// </summary>
    public override int GetAimPriority()
    {
        return aimPriority;
    }

    /// <summary>
    /// Goes straight to battle with the same HUD, timer and flashlight setup that intro action 5
    /// performs. The looping track starts with no wait.
    /// </summary>
    private void SkipIntro()
    {
        antistate = BossAntiAlchemist.AntiState.Battle;

        manager.bossHUD.Show();
        StartHideAndSeek();

        manager.SetTimerActive(true);

        level.TurnOnFlashlight();

        level.master.music.PlayMusicA(level.ostValchemist, 0f, true);
        level.master.music.SetVolume(0.8f);
    }

    /// <summary>
    /// Plays the intro as six timed steps. Action 0 waits 1.1 s and spawns the black hole. Action 1
    /// waits 3 s and starts the fade-in. Action 2 ramps factor and with it the darkness, body, aura
    /// and scale. Action 3 holds 5.25 s and then splits the body into shades. Action 4 spreads the
    /// shades and ends the cutscene. Action 5 waits 0.5 s and enters Battle.
    /// </summary>
    private void UpdateIntro()
    {
        // Grows continuously through the whole intro, unlike the step values. The aura scale set
        // in action 2 is multiplied by up to 1.1 using this ease.
        auraScaleFactor += 0.05f * t;
        renderAura.transform.localScale = Vector3.one * this.auraScale * (1f + 0.1f * Tween.EaseInOut(auraScaleFactor));

        if (action == 0 && delay.Countdown(tg))
        {
            action = 1;
            delay = 3f;

            // The hole may not move and hides its gusts, so it stays a backdrop at the boss
            // position. Intro action 4 deactivates it, and UpdateDead reuses it.
            blackhole = Instantiate<BlackHole>(PreBlackHole, transform.position, Quaternion.identity);
            blackhole.manager = manager;
            blackhole.Appear(2f);
            blackhole.DisableMove = true;
            blackhole.HideGusts();

            manager.sfx.PlayOneShot(sfxIntroBlackHole, 1f);

            Instantiate<CircleSplode>(PreSplode, transform.position, Quaternion.identity);
        }

        if (action == 1 && delay.Countdown(tg))
        {
            action = 2;
            factor = 0f;

            // The body starts fully flashed and fully transparent. Action 2 raises its alpha and
            // then removes the flash.
            renderBody.material.SetColor("_FlashColor", new Color(0.4901961f, 0.2f, 1f));
            renderBody.material.SetFloat("_FlashAmount", 1f);
            renderBody.enabled = true;
            renderBody.color = new Color(1f, 1f, 1f, 0f);
            manager.sfx.PlayOneShot(sfxIntroFadeIn, 1f);

            renderAura.enabled = true;
            renderAura.color = new Color(1f, 1f, 1f, 0f);
        }
        if (action == 2)
        {
            // 0.0065 per step at t = 1 takes about 154 steps to reach 1. Each visual below remaps
            // part of that range: the body alpha uses 0.15–0.5, the aura 0–0.25, the aura scale
            // 0–0.65 and the body scale 0–0.8.
            factor.Step(0.0065f * t, 1f);
            darkness.Color = new Color(0f, 0f, 0f, factor);

            foreach (DarkAuraFX s in auraFX)
            {
                s.alphaFactor = factor;
            }

            float bodyAlpha = factor.FindMidFactor(0.15f, 0.5f);
            renderBody.color = new Color(1f, 1f, 1f, bodyAlpha);

            float auraAlpha = 0.35f * factor.FindMidFactor(0f, 0.25f);
            renderAura.color = new Color(1f, 1f, 1f, auraAlpha);

            auraScale = 0.5f + 1.5f * Tween.EaseInOut(factor.FindMidFactor(0f, 0.65f));

            float bodyScale = 0.5f + 0.5f * Tween.EaseOut(factor.FindMidFactor(0f, 0.8f));
            renderBody.transform.localScale = new Vector3(bodyScale, bodyScale, 1f);

            // The flash drains only over the last 35% of the ramp, so the silhouette is fully
            // visible before its colours show.
            if (factor >= 0.65f)
            {
                float flashFade = factor.FindMidFactor(0.65f, 1f);
                renderBody.material.SetFloat("_FlashAmount", 1f - flashFade);
            }

            // The scale is snapped to exactly 1 because the eased value may stop just short.
            if (factor >= 1f)
            {
                renderBody.transform.localScale = Vector3.one;

                factor = 0f;

                action = 3;
                delay = 5.25f;
            }
        }

        if (action == 3)
        {
            // prevDelay is saved before Countdown so the phase sound below fires on the one frame
            // delay crosses 0.35 s, before the split at 0.
            float prevDelay = this.delay;
            if (delay.Countdown(tg))
            {
                // Alternates the burst direction across the aura effects.
                bool burstFlip = true;
                foreach (DarkAuraFX s in auraFX)
                {
                    s.Burst(burstFlip);
                    s.transform.localScale = new Vector3(2.5f, 2.5f, 1f);

                    burstFlip = !burstFlip;
                }

                factor = 0f;
                delay = 1f;

                action = 4;
                bounce.SetBounce(BounceType.MiniSoft);

                HideBody();

                foreach (SpriteRenderer r in renderShades)
                {
                    r.enabled = true;
                    r.color = new Color(1f, 1f, 1f, 1f);
                }
            }
            if (this.delay < 0.35f && prevDelay >= 0.35f)
            {
                manager.sfx.PlayOneShot(sfxIntroPhase, 1f);
            }
        }
        // Shades fly apart: shade i moves along 90·i degrees out to radius 2 with an ease-in,
        // fading out over 20 steps at t = 1. The 1 s delay ends the cutscene on its own clock.
        if (action == 4)
        {
            if (factor < 1f)
            {
                factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - factor);

                    shadeIndex++;
                }
            }

            if (delay.Countdown(tg))
            {
                darkness.enabled = false;

                level.TurnOnFlashlight();
                level.cutscene.EndCutscene();

                blackhole.gameObject.SetActive(false);

                action = 5;
                delay = 0.5f;
            }
        }

        if (action == 5 && delay.Countdown(tg))
        {
            antistate = BossAntiAlchemist.AntiState.Battle;

            manager.bossHUD.Show();
            StartHideAndSeek();

            manager.SetTimerActive(true);
        }
    }

    /// <summary>
    /// Runs every Battle frame. It updates panning, raises bossLVL at the HP thresholds, drops
    /// destroyed blocks, animates the mayhem shades and then runs the current attack routine.
    /// </summary>
    private void UpdateBattle()
    {
        this.panning = Mathf.Clamp(pos.x / 10f, -1f, 1f);

        // The thresholds are checked in order, so each level is entered once. At 100 max HP, level
        // 1 starts at 75 HP or less and level 2 at 32.5 or less. Both set isPhaseShift for the
        // next handoff.
        if (bossLVL == 0 && this.hp <= hpMAX * 0.75f)
        {
            bossLVL = 1;
            this.isPhaseShift = true;
        }
        if (bossLVL == 1 && this.hp <= hpMAX * 0.325f)
        {
            bossLVL = 2;
            this.isPhaseShift = true;
        }

        // Removing from a list inside foreach would invalidate the enumerator, so after each
        // removal the scan breaks and restarts, until a pass finds no destroyed blocks.
        bool removedBlock = true;
        while (removedBlock)
        {
            removedBlock = false;

            foreach (ValchemistBlock valchemistBlock in blocks)
            {
                if (valchemistBlock == null)
                {
                    this.blocks.Remove(valchemistBlock);
                    removedBlock = true;
                    break;
                }
            }
        }
        if (isShadeMayhem)
        {
            // Active slots (alphaFactor < 2) drift and fade. Inactive slots count down showTime
            // and respawn at a random position with a random mirroring.
            for (int i = 0; i < 8; i++)
            {
                if (shadeInfos[i].alphaFactor < 2f)
                {
                    shadeInfos[i].Move(manager.tStep);

                    renderMayhem[i].color = new Color(1f, 1f, 1f, Tween.EaseOut(shadeInfos[i].alphaFactor) * 0.75f);
                    renderMayhem[i].transform.position = shadeInfos[i].pos;

                    // A slot that became inactive on this step is hidden at once instead of
                    // showing its last alpha.
                    if (this.shadeInfos[i].alphaFactor >= 2f)
                    {
                        renderMayhem[i].color = new Color(1f, 1f, 1f, 0f);
                    }
                }
                else
                {
                    shadeInfos[i].Countdown(manager.deltatime);

                    if (shadeInfos[i].showTime <= 0f)
                    {
                        if (NumExtensions.Random(100f) < 50f)
                        {
                            renderMayhem[i].flipX = true;
                        }
                        else
                        {
                            renderMayhem[i].flipX = false;
                        }
                    }
                }
            }
        }

        switch (attackstate)
        {
            case BossAntiAlchemist.AntiAttack.HideAndSeek:
                UpdateHideAndSeek();
                break;

            case BossAntiAlchemist.AntiAttack.MiniAttack:
                UpdateMiniAttack();
                break;

            case BossAntiAlchemist.AntiAttack.Platform:
                UpdatePlatform();
                break;

            case BossAntiAlchemist.AntiAttack.Scatter:
                UpdateScatter();
                break;

            case BossAntiAlchemist.AntiAttack.Tennis:
                UpdateTennis();
                break;
        }
    }

    /// <summary>
    /// Runs the death sequence after Defeat. Action 0 spreads the shades. Action 1 gathers them
    /// into a bright body. Action 2 builds up for 5 s to a final blast. Actions 3–7 grow the black
    /// hole and vortex, converge space and reveal the sprite, action 8 waits, action 9 flashes a
    /// cross, and action 10 hands off to the space level.
    /// </summary>
    private void UpdateDead()
    {
        // Slows the elevator toward zero speed at 0.002 per step throughout the death sequence.
        level.ElevatorSpeedFactor.Step(0.002f * manager.tStep, 0f);

        // Runs after action 4 sets convergeFactor to 0. At 0.00175 per step it takes about 571
        // steps, turning space from -180° back to 0° while it scales from 0.8 to 1.
        if (convergeFactor < 1f)
        {
            this.convergeFactor.Step(0.00175f * manager.tStep, 1f);

            float z = -180f + 180f * Tween.EaseOut(convergeFactor);
            float spaceScale = 0.8f + 0.2f * Tween.EaseOut(convergeFactor);

            level.SpaceOrigin.transform.localEulerAngles = new Vector3(0f, 0f, z);
            level.SpaceOrigin.transform.localScale = new Vector3(spaceScale, spaceScale, 1f);

            foreach (SpaceEmerge spaceEmerge in level.emergers)
            {
                spaceEmerge.UpdatePos(convergeFactor);
            }
        }

        // Aftershock bursts start 0.2 s after the final blast. Index 1–3 rearm the delay with a
        // small flash and shake, and index 4 ends the chain with a bigger one.
        if (deadSplodeDelay > 0f)
        {
            deadSplodeDelay -= manager.deltatime;

            if (deadSplodeDelay <= 0f)
            {
                deadSplodeIndex++;

                if (deadSplodeIndex < 4)
                {
                    deadSplodeDelay = 0.2f;

                    manager.SetFlash(Color.red, 0.1f, 0.02f, 0f, "FlashLayer", 0);
                    manager.WildShake(0.12f, 0.02f, 3);
                }
                else
                {
                    manager.SetFlash(Color.red, 0.15f, 0.02f, 0f, "FlashLayer", 0);
                    manager.WildShake(0.24f, 0.0075f, 3);
                }

                Vector2 splodeCenter = renderBody.transform.position;

                // Each burst is a ring of explosions that gets denser and wider. Index 1 places 35
                // blasts at radius 3.5, and index 4 places 65 at radius 9.5.
                int blastCount = 25 + deadSplodeIndex * 10;
                for (int k = 0; k < blastCount; k++)
                {
                    float blastAngle = 360f / blastCount * k;

                    Vector2 blastOffset = Geom.ToVectorDeg(1.5f + 2f * deadSplodeIndex, blastAngle);
                    manager.SplodeFXBig(splodeCenter + blastOffset, 0.75f, 1f);
                }
            }
        }
        // Defeat sets delay 2 and puts the shades on. They spread out for 20 steps while the 2 s
        // run.
        if (action == 0)
        {
            if (factor < 1f)
            {
                factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - factor);

                    shadeIndex++;
                }
            }
            if (delay.Countdown(tg))
            {
                action = 1;
                delay = 3f;
                factor = 0f;
                // Moves the boss to (0, 10) and points the camera there. The shades are parked at
                // y = -100 until action 1 sets their local positions.
                pos = new Vector2(0f, 10f);
                manager.FocusPoint.SetFocusTarget(pos, 0.1f);

                foreach (SpriteRenderer shade in renderShades)
                {
                    shade.enabled = true;
                    shade.color = new Color(1f, 1f, 1f, 0f);
                    shade.transform.position = new Vector3(0f, -100f, 0f);
                    shade.transform.localScale = Vector3.one;
                }
                renderBody.transform.localScale = Vector3.one;
            }
        }
        // Four shades at 45°, 135°, 225° and 315° close in from radius 0.75 to the centre over 50
        // steps, with a 0.02 random jitter, while fading in. At factor 1 the body replaces them
        // with a flash.
        if (action == 1)
        {
            factor.Step(0.02f * t, 1f);

            float startAngle = 45f;
            for (int l = 0; l < 4; l++)
            {
                Vector2 gatherOffset = Geom.ToVectorDeg(0.75f - 0.75f * Tween.EaseIn(factor), startAngle + l * 90f);
                renderShades[l].transform.localPosition = (gatherOffset + Geom.ToVectorDeg(NumExtensions.Random(0.02f), NumExtensions.Random(360f)));
                renderShades[l].color = new Color(1f, 1f, 1f, factor);
            }

            if (factor >= 1f)
            {
                darkshine.gameObject.SetActive(true);
                renderBody.enabled = true;
                renderBody.color = Color.white;
                Flash(7, Color.white);

                this.bounce.BounceMini();

                HideShades();

                srcLoop.clip = sfxExplodeLoop;
                srcLoop.loop = true;
                srcLoop.Play();

                action = 2;
                factor = 0f;
                delay = 5f;
            }
        }

        // The 5 s build-up. Every fifth manager tick adds a shake, one explosion and a
        // half-strength flash. From 2.5 s left a disc converges, and from 2 s left the charge
        // sprite shrinks in.
        if (action == 2)
        {
            if (this.manager.tick % 5 == 0)
            {
                shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);

                this.SplodeFX(1);
                this.FlashDead(2);
            }
            float prevDelay = this.delay;

            if (delay.Countdown(tg))
            {
                // Arms the aftershock chain handled at the top of this method.
                this.deadSplodeDelay = 0.2f;

                srcLoop.Stop();
                srcOneshot.PlayOneShot(this.sfxExplodeFinal);

                Vector2 bodyPos = this.renderBody.transform.position;

                // Fifteen explosions 24° apart close a full ring of radius 1.5.
                int ringIndex = 0;
                int ringCount = 15;
                while (ringIndex < ringCount)
                {
                    float ringAngle = 24f * ringIndex;

                    Vector2 ringOffset = Geom.ToVectorDeg(1.5f, ringAngle);
                    manager.SplodeFXBig(bodyPos + ringOffset, 0.75f, 1f);

                    ringIndex++;
                }

                Instantiate(this.PreRipple, bodyPos, Quaternion.identity).manager = this.manager;

                // Three larger explosions at one random angle plus 120° and 240°. Their scale
                // rises from 1.25 to 1.45 and each gets its own animation speed.
                float splodeAngle = NumExtensions.Random(360f);

                Vector2 splodeOffset = Geom.ToVectorDeg(0.32f, splodeAngle);
                EffectAnim effectAnim = manager.SplodeFXBig(bodyPos + splodeOffset, 1.25f, 1.25f);
                effectAnim.Play("explodeMedium", 0.2f, 1.25f);

                splodeOffset = Geom.ToVectorDeg(0.32f, splodeAngle + 120f);
                effectAnim = manager.SplodeFXBig(bodyPos + splodeOffset, 1.35f, 1.35f);
                effectAnim.Play("explodeMedium", 0.25f, 1.5f);

                splodeOffset = Geom.ToVectorDeg(0.32f, splodeAngle + 240f);
                effectAnim = manager.SplodeFXBig(bodyPos + splodeOffset, 1.45f, 1.45f);
                effectAnim.Play("explodeMedium", 0.1f, 1.75f);

                this.renderBody.enabled = false;

                this.manager.SetFlash(Color.white, 0.5f, 0.02f, 0f, "FlashLayer", 0);
                this.manager.WildShake(0.25f, 0.05f, 3);

                bool burstFlip = true;
                foreach (DarkAuraFX fx in auraFX)
                {
                    fx.gameObject.SetActive(true);
                    fx.Burst(burstFlip);
                    fx.transform.localScale = new Vector3(2.5f, 2.5f, 1f);

                    burstFlip = !burstFlip;
                }

                // The intro creates this hole. On the skip-intro path it does not exist yet, so it
                // is created here before being reactivated, centred and set to grow.
                if (blackhole == null)
                {
                    blackhole = Instantiate(this.PreBlackHole, transform.position, Quaternion.identity);
                    blackhole.manager = manager;
                    blackhole.HideGusts();
                }

                blackhole.gameObject.SetActive(true);
                blackhole.transform.position = transform.position;
                blackhole.Appear(4f);
                blackhole.SetPos(transform.position);
                blackhole.DisableMove = true;

                blackhole.autoGrow = true;

                cyclone.gameObject.SetActive(true);

                manager.SetFlash(Color.white, 0.2f, 0.01f, 0f, "FlashLayer", 0);

                this.convergeDisc.gameObject.SetActive(false);
                this.renderDeathCharge.gameObject.SetActive(false);

                this.darkshine.gameObject.SetActive(false);

                this.animDeathFX.gameObject.SetActive(true);
                this.animDeathFX.Play("brightflash", 0, 0f);

                action = 3;
                delay = 4f;
            }

            // discFactor remaps the remaining 2.5 s to a 0–1 range. The radius
            // 8·EaseOut(discFactor) shrinks as time runs out, while the alpha EaseOut(1 -
            // discFactor) rises. The prevDelay check activates the disc only on the crossing
            // frame.
            if (delay <= 2.5f && action == 2)
            {
                if (prevDelay > 2.5f)
                    this.convergeDisc.gameObject.SetActive(true);

                float discFactor = this.delay.FindMidFactor(0f, 2.5f);

                this.convergeDisc.Radius = 8f * Tween.EaseOut(discFactor);
                this.convergeDisc.Color = new Color(1f, 1f, 1f, Tween.EaseOut(1f - discFactor));
                this.convergeDisc.transform.position = transform.position;
            }

            // Over the last 2 s the charge sprite's scale, 6·EaseOut(chargeGrow), falls toward 0.
            // Its alpha, 1 - chargeFade, rises over the first of those two seconds.
            if (delay <= 2f && action == 2)
            {
                if (prevDelay > 2f)
                {
                    this.renderDeathCharge.gameObject.SetActive(true);
                }

                float chargeGrow = this.delay.FindMidFactor(0f, 2f);
                float chargeFade = this.delay.FindMidFactor(1f, 2f);

                float chargeScale = 6f * Tween.EaseOut(chargeGrow);
                this.renderDeathCharge.transform.localScale = new Vector3(chargeScale, chargeScale, 1f);

                this.renderDeathCharge.color = new Color(1f, 1f, 1f, 1f - chargeFade);
            }
        }

        // Once the final blast has run, the cyclone's scale follows the growing black hole at 40%
        // of its x scale.
        if (this.action >= 3 && this.cyclone != null && this.blackhole != null)
        {
            this.cyclone.SetMainScale(blackhole.transform.localScale.x * 0.4f);
        }

        // Four seconds after the blast a vortex spawns at the hole. vortexFactor is reset so the
        // ramp below starts.
        if (action == 3 && delay.Countdown(tg))
        {
            this.action = 4;

            this.vortex = Instantiate(this.PreVortex, blackhole.transform.position, Quaternion.identity);
            this.vortex.Init(this.manager);

            this.factor = 0f;
            this.delay = 1.5f;
            this.vortexFactor = 0f;

            this.cyclone.ShowMain();
        }

        // At 0.002 per step the vortex ramps over about 500 steps: pull goes from 0.1 to 0.3,
        // rotation from 1 to 3, and debris interval from 0.335 to 0.035. From action 7 on the
        // strengths are stepped directly instead.
        if (this.vortexFactor < 1f && this.action < 7)
        {
            this.vortexFactor.Step(0.002f * this.manager.tStep, 1f);

            this.vortex.PullStrength = 0.1f + this.vortexFactor * 0.2f;
            this.vortex.RotateStrength = 1f + 2f * this.vortexFactor;
            this.vortex.debrisInterval = 0.035f + (0.3f - 0.3f * this.vortexFactor);
        }

        if (this.action == 4 && this.delay.Countdown(tg))
        {
            this.action = 5;
            this.factor = 0f;

            this.level.SpaceConverge.SetActive(true);

            foreach (SpaceEmerge spaceEmerge in this.level.emergers)
            {
                spaceEmerge.Init();
                spaceEmerge.UpdatePos(0f);
            }

            this.convergeFactor = 0f;
        }

        // From action 5 onward the space fader clears at 0.01 per step, and the mask grows from 35
        // × 0.05 = 1.75 to 35 units.
        if (this.action >= 5)
        {
            this.spaceFadeAlpha.Step(0.01f * this.manager.tStep, 0f);
            this.level.SpaceFader.color = new Color(0f, 0f, 0f, this.spaceFadeAlpha);

            this.spaceMaskScale.Step(0.0015f * this.manager.tStep, 1f);

            float maskScale = 35f * this.spaceMaskScale;
            this.level.SpaceMask.transform.localScale = new Vector3(maskScale, maskScale, 1f);
        }

        if (this.action == 5)
        {
            this.factor.Step(0.0125f * this.manager.tStep, 1f);
            this.manager.FocusPoint.rumbleAmount.Step(0.004f, 0.05f);

            if (this.factor >= 1f)
            {
                this.action = 6;
                this.factor = 0f;
                this.delay = 0.75f;

                this.renderSamurai.gameObject.SetActive(true);

                this.renderSamurai.transform.localScale = new Vector3(0f, 0f, 1f);
                this.renderSamurai.material.SetFloat("_FlashAmount", 1f);
            }
        }

        // The sprite grows in the second half of the factor ramp: x scale goes from 0 to 1 while y
        // goes from 2 to 1. Spawning doubles after factor 0.85. The && means the 0.75 s delay
        // counts only once factor reaches 1.
        if (this.action == 6)
        {
            this.factor.Step(0.0035f * this.manager.tStep, 1f);
            this.manager.FocusPoint.rumbleAmount.Step(0.003f, 0.05f);

            float samuraiFactor = factor.FindMidFactor(0.5f, 1f);
            float samuraiScaleX = 1f * Tween.EaseOut(samuraiFactor);
            float samuraiScaleY = 2f - 1f * Tween.EaseOut(samuraiFactor);

            if (this.factor > 0.5f)
            {
                this.cyclone.FadeGusts();
            }

            this.renderSamurai.transform.localScale = new Vector3(samuraiScaleX, samuraiScaleY, 1f);

            if (this.factor >= 0.5f)
            {
                vortex.Spawn();
            }

            if (this.factor >= 0.85f)
            {
                vortex.Spawn();
            }

            if (this.factor >= 1f && this.delay.Countdown(tg))
            {
                factor = 0f;
                action = 7;
                delay = 1.5f;
            }
        }

        // Runs for 1.5 s. Spawns happen twice per frame while more than 0.75 s remain, and a flash
        // rises to full white in the last second. At the end the hole is destroyed, the cyclone is
        // turned off and space is shown.
        if (action == 7)
        {
            float prevDelay = this.delay;

            factor = this.delay.FindMidFactor(1.5f, 0f);

            this.vortex.PullStrength.Step(0.01f * this.manager.tStep, 0.4f);
            this.vortex.RotateStrength.Step(0.05f * this.manager.tStep, 10f);
            this.manager.FocusPoint.rumbleAmount.Step(0.005f * this.manager.tStep, 0.175f);

            if (delay > 0.75f)
            {
                vortex.Spawn();
                vortex.Spawn();
            }

            if (delay < 1f)
            {
                float flashFade = this.delay.FindMidFactor(0f, 1f);
                this.manager.SetFlash(Color.white, 1f - flashFade, 0f, 1000f, "FlashLayer", 0);
            }

            if (this.delay.Countdown(tg))
            {
                Instantiate<CircleSplode>(PreSplode, transform.position, Quaternion.identity).SetLayer("EnemyLayer",
                    1000);

                delay = 3f;
                action = 8;

                this.manager.FocusPoint.rumbleAmount = 0f;
                this.manager.WildShake(0.24f, 0.03f, 3);

                this.manager.SetFlash(Color.white, 1f, 0.05f, 0f, "FlashLayer", 0);

                Destroy(blackhole.gameObject);

                cyclone.gameObject.SetActive(false);

                level.ShowSpace();
            }

            // Stops the vortex spawner on the frame delay crosses 0.75 s. This matches the spawn
            // condition above.
            if (prevDelay > 0.75f && delay <= 0.75f)
            {
                vortex.StopSpawn();
            }
        }

        // Keeps the vortex spinning for 3 s. This countdown uses deltatime directly instead of
        // Countdown.
        if (action == 8)
        {
            this.vortex.PullStrength.Step(0.01f * this.manager.tStep, 0.4f);
            this.vortex.RotateStrength.Step(0.05f * this.manager.tStep, 10f);

            this.delay -= this.manager.deltatime;

            if (this.delay <= 0f)
            {
                factor = 0f;
                action = 9;

                phasePos = renderSamurai.transform.position;

                renderPhaseA.enabled = true;
                renderPhaseB.enabled = true;
                renderPhaseA.material.SetFloat("_FlashAmount", 1f);
                renderPhaseB.material.SetFloat("_FlashAmount", 1f);
                renderSamurai.enabled = false;

                this.manager.WildShake(0.1f, 0.01f, 3);
            }
        }

        // The sprite is replaced by two crossed phase sprites at its position. At 0.1 per step (10
        // steps at t = 1), A becomes thin and tall (x 1→0.1, y 1→10) and B becomes wide and flat,
        // while both fade out.
        if (action == 9 && factor < 1f)
        {
            factor.Step(0.1f * t, 1f);

            renderPhaseA.transform.position = phasePos;
            renderPhaseB.transform.position = phasePos;

            float phaseEase = Tween.EaseOut(factor);
            float phaseThin = 1f - 0.9f * phaseEase;
            float phaseLong = 1f + 9f * phaseEase;

            renderPhaseA.transform.localScale = new Vector3(phaseThin, phaseLong, 1f);
            renderPhaseB.transform.localScale = new Vector3(phaseLong, phaseThin, 1f);

            renderPhaseA.color = new Color(1f, 1f, 1f, 1f - phaseEase);
            renderPhaseB.color = new Color(1f, 1f, 1f, 1f - phaseEase);

            if (factor >= 1f)
            {
                renderPhaseA.enabled = false;
                renderPhaseB.enabled = false;

                action = 10;
                this.delay = 1.5f;
            }
        }

        // After a final 1.5 s, hands over to the space level, ends the cutscene and deactivates
        // the boss.
        if (action == 10 && delay.Countdown(tg))
        {
            this.level.TransitionToSpace();
            this.level.cutscene.EndCutscene();

            base.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps vulnerability and targeting priority together, so aim systems prefer the boss only
    /// while hits on it count.
    /// </summary>
    private void SetCanBeHurt(bool h)
    {
        this.CanBeHurt = h;

        if (this.CanBeHurt)
            this.aimPriority = 1000;
        else
            this.aimPriority = -100000;
    }

    /// <summary>
    /// Starts a hide-and-seek round. The boss is placed at a random angle and radius 6 plus a
    /// random amount, made invisible and invulnerable, and the shades are re-parented to the body
    /// so they move with it. Action 2 with a 0.001 s delay passes through action 3 almost at once,
    /// which starts the first flight.
    /// </summary>
    private void StartHideAndSeek()
    {
        ShowBody();
        SetAlpha(0f);
        renderAura.transform.localScale = Vector3.one;

        phases = 0;

        anim.Play("antiAir");
        foreach (Animator a in animShades)
        {
            a.Play("antiAir");
        }

        attackstate = BossAntiAlchemist.AntiAttack.HideAndSeek;
        missileHits = 0;

        pos = Geom.ToVector(6f + NumExtensions.Random(3f), NumExtensions.Random(360f));
        posTarget = pos;
        posOrig = pos;

        action = 2;
        delay = 0.001f;

        isPhase = true;
        taunted = false;

        SetCanBeHurt(false);

        if (bossPhase >= 2)
        {
            this.numberOfHides = 1;
        }

        foreach (SpriteRenderer r in renderShades)
        {
            r.transform.parent = renderBody.transform;
            r.transform.localScale = Vector3.one;
        }

        // The fly loop starts only when numberOfHides is 2. UpdateHideAndSeek stops it before the
        // mini attack.
        if (this.numberOfHides == 2)
        {
            this.srcLoop.clip = this.sfxFlyLoop;
            this.srcLoop.Play();
            this.srcLoop.loop = true;
        }
    }

    /// <summary>
    /// Cycles flight (action 0), hover (action 2) and flight setup (action 3). The body is solid
    /// and can be hit only between flights. After the last flight, action 1 counts down to a mini
    /// attack. Action 10 is the recovery after a heavy hit.
    /// </summary>
    private void UpdateHideAndSeek()
    {
        if (action == 0)
        {
            float prevFactor = this.factor;
            factor.Step(hidestep * t, 1f);

            // Bends the straight interpolation between posOrig and posTarget sideways along
            // offsetAngle, perpendicular to the flight line, by up to offsetLength (5 to 7 units).
            float arcOffset = this.offsetLength * Tween.EaseInOut(this.factor * 2f);

            pos = posOrig + (posTarget - posOrig) * Tween.EaseInOut(factor);
            pos += Geom.ToVectorDeg(arcOffset, this.offsetAngle);

            SetAlpha(0f);

            // The shades orbit at radius 1.5. They open out over the first 10% of the flight while
            // fading from 1 to 0.5, and close back in after 75% while returning to full alpha.
            float shadeRadius = 1.5f;
            if (this.factor < 0.1f)
            {
                float startFactor = factor.FindMidFactor(0f, 0.1f);
                SetShadeAlpha(1f - 0.5f * startFactor);

                shadeRadius = 1.5f * Tween.EaseOut(startFactor);
            }
            else if (factor >= 0.75)
            {
                float endFactor = factor.FindMidFactor(0.75f, 1f);
                SetShadeAlpha(0.5f + 0.5f * endFactor);

                shadeRadius = 1.5f - 1.5f * Tween.EaseOut(endFactor);
            }

            // Spin speed 3·EaseOut(factor·2) is scaled by the time step and added to shadeAngle.
            // The shades keep 90° spacing around it.
            float shadeSpin = 3f * Tween.EaseOut(factor * 2f);
            this.shadeAngle += shadeSpin * manager.tStep;

            int shadeIndex = 0;
            foreach (SpriteRenderer r in renderShades)
            {
                r.transform.localPosition = (Geom.ToVectorDeg(shadeRadius, this.shadeAngle + shadeIndex * 90f));
                shadeIndex++;
            }

            if (prevFactor < 0.75f && factor >= 0.75f)
            {
                manager.sfx.PlayEnemyA(this.sfxPhaseIn, 1f, 1f, this.panning);
            }

            // On arrival the shades are hidden and the body becomes solid, vulnerable and glowing.
            // It faces by the sign of posTarget.x.
            if (factor >= 1f)
            {
                HideShades();
                SetAlpha(1f);

                this.flipflopSolid = !this.flipflopSolid;
                manager.sfx.PlayEnemyB(this.flipflopSolid ? this.sfxSolidA : this.sfxSolidB, 1f, 1f, this.panning);

                this.renderBody.transform.localScale = new Vector3(this.posTarget.x < 0f ? -1f : 1f, 1f, 1f);

                this.Flash(7, Color.white);

                this.bounce.BounceMini();

                this.isPhase = false;

                ShowGlows();

                this.SetCanBeHurt(true);

                // Each arrival spends one hide. The last one moves to action 1 with delay 0.25 +
                // 0.75·hpFactor, which is 1 s at full HP and 0.625 s at half. Otherwise the boss
                // hovers in action 2 for 0.5 + hpFactor seconds (1.5 s at full HP).
                if (this.hideTimes > 0)
                {
                    this.hideTimes--;

                    if (this.hideTimes <= 0)
                    {
                        float hpFactor = this.hp / this.hpMAX;
                        this.action = 1;

                        this.delay = 0.25f + 0.75f * hpFactor;
                        return;
                    }
                    else
                    {
                        this.action = 2;

                        float hpFactor = this.hp / this.hpMAX;
                        this.delay = 0.5f + 1f * hpFactor;
                    }
                }
            }
        }
        // From action 1 on, the body alpha comes from hitAlpha, so the fade after a hit recovers
        // at 0.05 per step.
        if (action >= 1)
        {
            if (this.hitAlpha < 1f)
            {
                hitAlpha.Step(0.05f * manager.tStep, 1f);
            }

            renderBody.color = new Color(1f, 1f, 1f, hitAlpha);
        }

        if (action == 1)
        {
            this.delay -= manager.deltatime;

            if (delay <= 0f)
            {
                action = 2;

                this.srcLoop.Stop();

                StartMiniAttack();
            }
        }

        // Hover. When the countdown ends, action 3 starts with a 0.01 s delay. When delay is
        // already at or below 0 and hpTillPhase is at or below 0, delay is re-armed to 0.001 so
        // the next frame's countdown advances. The hover sound plays on the frame delay crosses
        // 0.1 s.
        if (action == 2)
        {
            float prevDelay = this.delay;
            if (this.delay > 0f)
            {
                if (this.delay.Countdown(tg))
                {
                    this.delay = 0.01f;
                    this.action = 3;
                }
            }
            else if (hpTillPhase <= 0)
            {
                this.delay = 0.001f;
                this.action = 2;
            }

            if (prevDelay > 0.1f && delay <= 0.1f)
            {
                manager.sfx.PlayEnemyAttackC(this.sfxHoverStart, 1f, 1f, this.panning);
            }
        }

        // Sets up a flight. Geom.DegAngle(pos, Vector2.zero) points from the boss to the origin,
        // so the target 7.5 units along that angle, plus a Slingr(55) offset, lies across the
        // arena. Its y is squashed by 0.65. The arc is set perpendicular to the flight line and
        // flipped to the other side half the time.
        if (action == 3 && delay.Countdown(tg))
        {
            this.action = 0;
            this.factor = 0f;
            this.phases++;

            SetCanBeHurt(false);

            this.hidestep = UnityEngine.Random.Range(0.0125f, 0.015f);

            this.posOrig = pos;
            float currentAngle = Geom.DegAngle(pos, Vector2.zero);
            this.posTarget = (Geom.ToVectorDeg(7.5f, currentAngle + NumExtensions.Slingr(55f)));
            this.posTarget.y *= 0.65f;

            this.offsetLength = 5f + NumExtensions.Random(2f);
            this.offsetAngle = Geom.DegAngle(pos, posTarget) + 90f;

            ShowShades();
            this.shadeAngle = NumExtensions.Random(360f);

            manager.sfx.PlayEnemyAttackB(NumExtensions.StepIndex(ref this.travelIndex, this.sfxHovers), 1f, 1f, panning);

            this.isPhase = true;

            if (NumExtensions.Random(100f) < 50f)
            {
                offsetAngle += 180f;
            }
        }

        // Hit recovery. The shades burst outward over 20 steps. The hit set delay to 3 s, but once
        // the burst finishes delay is reset to 1 s, so the wait is the burst plus one second.
        if (action == 10)
        {
            if (factor < 1f)
            {
                factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - this.factor);

                    shadeIndex++;
                }

                if (factor >= 1f)
                {
                    this.delay = 1f;
                }
            }

            if (this.delay > 0f && this.delay.Countdown(tg))
            {
                // A pending phase shift wins and starts Platform. Otherwise one shot is spent.
                // Scatter follows when the shots run out or this is the second hit in hide phases,
                // and another hide round follows otherwise.
                this.hideHurts++;

                if (isPhaseShift)
                {
                    StartPlatform();
                    this.isPhaseShift = false;

                    return;
                }
                else
                {
                    this.numShots--;

                    if (this.numShots <= 0 || this.hideHurts >= 2)
                    {
                        StartScatter(true);
                    }
                    else
                    {
                        numberOfHides++;
                        StartHideAndSeek();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places the boss for a tennis volley. Below level 2 it is 5 units left or right at a random
    /// low height. At level 2 it is instead 4 units above or below the player's current dodge spot,
    /// or a random spot if the player is on none. Mayhem shades are unparented so they drift in
    /// world space.
    /// </summary>
    private void StartTennis()
    {
        HideBody();

        renderAura.transform.localScale = Vector3.one;
        anim.Play("antiAir");

        foreach (Animator a in animShades)
        {
            a.Play("antiAir");
        }

        attackstate = BossAntiAlchemist.AntiAttack.Tennis;
        missileHits = 0;

        pos.x = tennisFlip ? 5f : -5f;
        pos.y = NumExtensions.Random(2f);

        numTennis = 0;

        if (bossLVL > 1)
        {
            if (manager.P1.DodgeSpotCurrent != null)
            {
                currentSpot = manager.P1.DodgeSpotCurrent.GetComponent<DodgeSpot>();
            }
            else
            {
                currentSpot = level.dodgespots.RandomItem();
            }

            tennisVertical = true;
            this.tennisUp = (NumExtensions.Random(100f) < 50f);

            pos.x = currentSpot.transform.position.x;

            if (tennisUp)
            {
                pos.y = currentSpot.transform.position.y + tennisVerticalLength;
            }
            else
            {
                pos.y = currentSpot.transform.position.y - tennisVerticalLength;
            }
        }

        this.action = 0;
        this.factor = 0f;

        this.isPhase = true;
        this.taunted = false;
        this.isShadeMayhem = true;

        renderBody.transform.localScale = new Vector3(pos.x > 0f ? 1f : -1f, 1f, 1f);

        manager.sfx.PlayEnemyB(this.sfxTennisPhaseIn, 1f, 2f, panning);

        ShowShades();

        foreach (SpriteRenderer r in renderMayhem)
        {
            r.transform.parent = null;
            r.transform.localScale = Vector3.one;
            r.color = new Color(1f, 1f, 1f, 0f);
            r.enabled = true;
        }
    }

    /// <summary>
    /// Each volley fades the boss in (action 0), charges (action 1), fires at a fixed angle and
    /// recoils (action 2), then fades out and repositions (action 3). Action 10 is the hit
    /// recovery. In vertical mode the height follows the chosen spot every frame, so the boss
    /// tracks a moving platform.
    /// </summary>
    private void UpdateTennis()
    {
        if (tennisVertical)
        {
            if (tennisUp)
            {
                pos.y = this.currentSpot.transform.position.y + tennisVerticalLength;
            }
            else
            {
                pos.y = this.currentSpot.transform.position.y - tennisVerticalLength;
            }
        }

        // Fades in over 20 steps while the aura shrinks from 4 to 1. At factor 1 the boss turns
        // vulnerable and starts charging.
        if (this.action == 0)
        {
            factor.Step(0.05f * t, 1f);
            renderAura.enabled = true;

            float auraSize = 4f - 3f * Tween.EaseOut(this.factor);
            this.renderAura.transform.localScale = new Vector3(auraSize, auraSize, 1f);

            float auraAlpha = 1f * this.factor;
            this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);

            this.renderBody.color = new Color(1f, 1f, 1f, this.factor);
            this.renderBody.enabled = true;

            if (factor >= 1f)
            {
                this.SetCanBeHurt(true);

                this.ShowBody();
                this.ShowGlows();

                this.Flash(7, Color.white);

                this.bounce.BounceMini();

                this.renderBody.color = new Color(1f, 1f, 1f, 1f);

                this.action = 1;

                this.anim.Play("antiAirCharge", 0, 0f);

                if (enableBlackHoleAttack)
                {
                    this.blackholeMini = Instantiate<BlackHole>(this.PreBlackHole, this.chargeSpot.transform.localPosition,
                        Quaternion.identity);
                    this.blackholeMini.manager = this.manager;
                    this.blackholeMini.Appear(2f);
                    this.blackholeMini.SetMini();
                    this.blackholeMini.SetDepth(2000);
                    this.blackholeMini.DisableMove = true;
                    this.blackholeMini.transform.parent = this.renderBody.transform;
                }

                // Charge time 0.5 + 1.25·hpFactor is 1.75 s at full HP and 1.125 s at half. The
                // pitch is 1.25 / delay (about 0.71 and 1.11), so the charge sound lasts about as
                // long as the charge.
                float hpFactor = this.hp / this.hpMAX;
                this.delay = 0.5f + 1.25f * hpFactor;

                float pitchFactor = 1f / (this.delay / 1.25f);
                manager.sfx.PlaySFXC(this.sfxChargeShoot, 1f, pitchFactor, this.panning);
            }
        }

        if (action == 1)
        {
            if (delay.Countdown(tg))
            {
                this.action = 2;
                this.delay = 1.25f;

                if (bossLVL >= 2)
                {
                    delay = 1f;
                }

                // The shot goes straight across the arena: 0° from the left side, 180° from the
                // right. In vertical mode it goes 270° (down) when the boss is above the spot and
                // 90° (up) when below.
                float forcedAngle = 0f;
                if (pos.x > 0f)
                {
                    forcedAngle = 180f;
                }
                if (tennisVertical)
                {
                    if (tennisUp)
                        forcedAngle = 270f;
                    else
                        forcedAngle = 90f;
                }

                ShootBlackHole(forcedAngle);
                SplashAuraFX();

                HideGlows();
                isPhase = false;

                this.shootFactor = 0f;
            }
        }

        // Recoil: the aura bursts from scale 1 to 8 while fading from 0.75 to 0. The boss stays
        // vulnerable for 1.25 s, or 1 s at level 2, before going intangible.
        if (action == 2)
        {
            this.shootFactor.Step(0.05f * this.manager.tStep, 1f);
            float recoilScale = 1f + 7f * Tween.EaseOut(Tween.EaseOut(this.shootFactor));
            float recoilAlpha = 0.75f - 0.75f * Tween.EaseOut(this.shootFactor);
            this.renderAura.transform.localScale = new Vector3(recoilScale, recoilScale, 1f);
            this.renderAura.color = new Color(1f, 1f, 1f, recoilAlpha);

            if (delay.Countdown(tg))
            {
                this.numTennis++;

                this.SetCanBeHurt(false);
                this.HideArm();
                this.aimIndex = -1;

                this.anim.Play("antiAir");

                foreach (Animator animator in animShades)
                {
                    animator.Play("antiAir");
                }

                this.factor = 0f;
                this.action = 3;

                this.isPhase = true;
            }
        }

        // Fades out over 20 steps, then moves to the next position. Level 2 alternates between
        // vertical and horizontal volleys, and lower levels switch sides. The fade-in then
        // restarts at action 0.
        if (this.action == 3 && this.factor < 1f)
        {
            this.factor.Step(0.05f * t, 1f);

            this.renderBody.color = new Color(1f, 1f, 1f, 1f - this.factor);

            if (factor >= 1f)
            {
                if (bossLVL > 1)
                {
                    this.tennisVertical = !this.tennisVertical;

                    if (!this.tennisVertical)
                    {
                        this.tennisFlip = !this.tennisFlip;

                        this.pos.x = this.tennisFlip ? 5f : -5f;
                        this.pos.y = NumExtensions.Random(2f);

                        this.renderBody.transform.localScale = new Vector3(pos.x > 0f ? 1f : -1f, 1f, 1f);
                    }
                    else
                    {
                        if (this.manager.P1.DodgeSpotCurrent != null)
                        {
                            this.currentSpot = this.manager.P1.DodgeSpotCurrent.GetComponent<DodgeSpot>();
                        }
                        else
                        {
                            this.currentSpot = this.level.dodgespots.RandomItem();
                        }

                        this.tennisVertical = true;

                        this.tennisUp = (NumExtensions.Random(100f) < 50f);

                        this.pos.x = this.currentSpot.transform.position.x;

                        if (this.tennisUp)
                        {
                            this.pos.y = this.currentSpot.transform.position.y + this.tennisVerticalLength;
                        }
                        else
                        {
                            this.pos.y = this.currentSpot.transform.position.y - this.tennisVerticalLength;
                        }
                    }
                }
                else
                {
                    this.tennisFlip = !this.tennisFlip;

                    this.pos.x = this.tennisFlip ? 5f : -5f;
                    this.pos.y = NumExtensions.Random(2f);

                    this.renderBody.transform.localScale = new Vector3(pos.x > 0f ? 1f : -1f, 1f, 1f);
                }

                manager.sfx.PlayEnemyB(this.sfxTennisPhaseIn, 1f, 2f, panning);

                this.action = 0;
                this.factor = 0f;

                this.isPhase = true;
                this.taunted = false;

                SetCanBeHurt(false);

                this.ShowShades();
            }
        }

        if (this.action == 10)
        {
            if (this.factor < 1f)
            {
                this.factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - this.factor);

                    shadeIndex++;
                }
                if (this.factor >= 1f)
                {
                    this.delay = 1f;
                }
            }

            // Below 20% HP Tennis repeats. Otherwise Scatter follows.
            if (this.delay > 0f && this.delay.Countdown(tg))
            {
                if (hp / hpMAX < 0.2f)
                {
                    this.tennisTimes++;
                    StartTennis();
                }
                else
                {
                    this.tennisTimes++;
                    StartScatter(true);
                }
            }
        }
    }

    /// <summary>
    /// Stands the boss on a dodge spot other than the player's and gives it a 10 s timer. It spawns
    /// 12 one-HP bats, 30° apart, that start at radius 16 and move to radius 5.5. The platform
    /// routine is entered with the boss already vulnerable.
    /// </summary>
    private void StartPlatform()
    {
        this.SetCanBeHurt(true);

        this.currentSpot = this.level.dodgespots.RandomItem();
        PlayerBase p1 = this.manager.P1;

        // If the random spot is the player's, the other of the first two spots is taken: index 1
        // when this one is left of centre, index 0 otherwise.
        if (this.currentSpot.gameObject == p1.DodgeSpotCurrent)
        {
            if (this.currentSpot.transform.position.x < 0f)
                this.currentSpot = this.level.dodgespots[1];
            else
                this.currentSpot = this.level.dodgespots[0];
        }

        action = 0;
        factor = 0f;
        delay = 10f;
        blockDelay = 1000f;

        int batCount = 12;
        for (int i = 0; i < batCount; i++)
        {
            float batAngle = (float)i / batCount * 360f;

            Vector2 batSpawn = Geom.ToVectorDeg(16f, batAngle);
            Vector2 batTarget = Geom.ToVectorDeg(5.5f, batAngle);

            CrystalBatSingle crystalBatSingle =
                Instantiate<CrystalBatSingle>(PreBatSingle, batSpawn, Quaternion.identity);
            crystalBatSingle.InitCircle(level, batTarget);
            crystalBatSingle.HP = 1;
        }

        manager.sfx.PlayEnemyB(sfxTennisPhaseIn, 1f, 2f, panning);
        manager.sfx.PlayEnvironmentAOneShot(sfxLaughs.RandomItem(), 1f, 1f, 0f);

        isStanding = true;
        this.anim.Play("antiStand", 0, 0f);

        attackstate = BossAntiAlchemist.AntiAttack.Platform;
        missileHits = 0;

        HideShades();
        this.SetAlpha(1f);
        ShowBody();
        ShowGlows();
        renderAura.transform.localScale = Vector3.one;

        taunted = false;

        renderBody.transform.localScale =
            new Vector3(this.currentSpot.transform.position.x < 0f ? -1f : 1f, 1f, 1f);

        foreach (SpriteRenderer r in renderShades)
        {
            r.transform.parent = this.renderBody.transform;
        }

        Flash(7, Color.white);
        bounce.BounceMini();

        isPhase = false;
    }

    /// <summary>
    /// Keeps the boss 0.07 above its spot. When the player dodges or jumps onto that spot, the boss
    /// leaps to the other spot. When the timer runs out, or a hit cuts it to 0.15 s, it vanishes
    /// into action 10 and then starts Tennis.
    /// </summary>
    private void UpdatePlatform()
    {
        pos = this.currentSpot.transform.position + new Vector3(0f, 0.07f, 0f);

        sublteGlowFactor += 0.035f * manager.tStep;
        float glowAlpha = 1f - 0.25f * Tween.EaseInOut(sublteGlowFactor);

        this.renderBody.color = new Color(1f, 1f, 1f, glowAlpha);

        PlayerBase p1 = this.manager.P1;

        if (hitAlpha < 1f)
        {
            hitAlpha.Step(0.05f * manager.tStep, 1f);
        }

        renderBody.color = new Color(1f, 1f, 1f, hitAlpha);

        if (action == 0)
        {
            // A dodge starts an arcing leap (action 1). A jump starts a straight slide (action 2).
            // The target spot is switched immediately, so the move interpolates toward the
            // opposite spot.
            if (p1.pstate == PlayerState.Dodge && this.currentSpot.gameObject == p1.DodgeSpotCurrent)
            {
                this.action = 1;
                this.factor = 0f;

                this.dodgePos = pos;

                this.anim.Play("antiJump", 0, 0f);
                manager.sfx.PlayImpactB(this.sfxJumps.RandomItem(), 1f, 1f, 0f);

                if (currentSpot.transform.position.x < 0f)
                    currentSpot = this.level.dodgespots[1];
                else
                    currentSpot = this.level.dodgespots[0];
            }

            if (p1.pstate == PlayerState.Jump && this.currentSpot.gameObject == p1.DodgeSpotCurrent)
            {
                this.action = 2;
                this.factor = 0f;

                this.dodgePos = pos;

                anim.Play("antiJump", 0, 0f);
                manager.sfx.PlayImpactB(this.sfxJumps.RandomItem(), 1f, 1f, 0f);

                if (currentSpot.transform.position.x < 0f)
                    currentSpot = this.level.dodgespots[1];
                else
                    currentSpot = this.level.dodgespots[0];
            }
        }

        // The arc takes 20 steps at t = 1 and rises by jumpHeight·EaseOut(factor·2) with
        // jumpHeight = 2.5. On landing the boss snaps to the spot, resets the jump values and
        // faces by its side of the arena.
        if (action == 1)
        {
            this.factor += 0.05f * t;

            Vector2 leapStart = this.dodgePos;
            Vector2 leapEnd = currentSpot.transform.position;
            Vector2 leapPos = leapStart + (leapEnd - leapStart) * this.factor;

            leapPos.y += this.jumpHeight * Tween.EaseOut(this.factor * 2f);
            this.pos = leapPos;

            if (factor >= 1f)
            {
                manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump.RandomItem(), 1f, 1f, 0f);

                action = 0;
                doubleJump = false;
                backflip = false;

                pos = currentSpot.transform.position;

                this.anim.Play("antiStand");
                transform.eulerAngles = new Vector3(0f, 0f, 0f);
                this.jumpStep = 0.035f;
                this.jumpHeight = 2.5f;

                if (this.renderBody.transform.position.x > 0f)
                {
                    this.renderBody.transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else
                {
                    this.renderBody.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
            }
        }

        // The straight slide takes about 16 steps at 0.065 per step and has no vertical arc.
        if (action == 2)
        {
            this.factor += 0.065f * manager.tStep;

            Vector2 leapStart = this.dodgePos;
            Vector2 leapEnd = currentSpot.transform.position;
            Vector2 leapPos = leapStart + (leapEnd - leapStart) * this.factor;

            this.pos = leapPos;

            if (this.factor >= 1f)
            {
                manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump.RandomItem(), 1f, 1f, 0f);

                this.action = 0;
                this.doubleJump = false;
                this.backflip = false;

                this.pos = currentSpot.transform.position;

                this.anim.Play("antiStand");
                this.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                this.jumpStep = 0.035f;
                this.jumpHeight = 2.5f;

                if (this.renderBody.transform.position.x > 0f)
                {
                    this.renderBody.transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else
                {
                    this.renderBody.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
            }
        }

        // The platform timer pauses while vanishing. Hits on the platform shorten it to 0.15 s
        // instead of ending the routine directly.
        if (this.delay > 0f && this.action != 10)
        {
            this.delay -= manager.deltatime;

            if (this.delay <= 0f)
            {
                action = 10;
                factor = 0f;
                this.delay = 1f;
                manager.sfx.PlayEnemyAttackC(this.sfxVanishElevator, 1f, 1f, 0f);

                this.HideBody();
                this.SetCanBeHurt(false);

                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.enabled = true;
                    r.color = new Color(1f, 1f, 1f, 1f);
                }

                this.anim.Play("antiAir");

                foreach (Animator a in animShades)
                {
                    a.Play("antiAir");
                }
            }
        }

        // Spreads the shades over 20 steps. After 1 s Tennis starts with returnToHideAndSeek set,
        // so the next Scatter leads back to hide-and-seek, and the shot counters are refilled.
        if (action == 10)
        {
            if (factor < 1f)
            {
                factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - factor);

                    shadeIndex++;
                }
            }

            if (this.delay.Countdown(tg))
            {
                StartTennis();

                returnToHideAndSeek = true;

                numShots = 2;
                this.hideHurts = 0;
            }
        }
    }

    /// <summary>
    /// Sets up the orbit attack: speed by level, flight loop muted, shades unparented into world
    /// space. With skipPhaseOut the phase-out (action 0) is skipped. Action 1 starts at once with
    /// the body present but transparent, the shades at alpha 0, and delay still 1.5 s.
    /// </summary>
    private void StartScatter(bool skipPhaseOut)
    {
        this.SetAlpha(0f);

        this.numScatters = 0;

        this.scatterMaxSpeed = 2.5f;

        if (bossLVL >= 1)
        {
            this.scatterMaxSpeed = 2.75f;
        }
        if (bossLVL >= 2)
        {
            this.scatterMaxSpeed = 3f;
        }

        attackstate = BossAntiAlchemist.AntiAttack.Scatter;
        missileHits = 0;

        this.action = 0;
        this.factor = 0f;

        this.isPhase = true;
        this.taunted = false;

        this.scatterFactor = 0f;

        this.delay = 1.5f;

        SetCanBeHurt(false);

        this.scatterRetract = false;

        HideBody();

        this.renderAura.enabled = false;

        this.srcLoop.clip = this.sfxFlyLoop;
        this.srcLoop.volume = 0f;
        this.srcLoop.Play();

        foreach (SpriteRenderer r in this.renderShades)
        {
            r.enabled = true;
            r.color = new Color(1f, 1f, 1f, 1f);
            r.transform.parent = null;
        }

        this.anim.Play("antiAir");

        foreach (Animator a in animShades)
        {
            a.Play("antiAir");
        }

        if (skipPhaseOut)
        {
            this.action = 1;

            ShowBody();
            renderBody.color = new Color(1f, 1f, 1f, 0f);
            isPhase = false;

            this.SetCanBeHurt(true);

            manager.sfx.PlayOneShot(sfxLaughs.RandomItem(), 1f);

            foreach (SpriteRenderer r in renderShades)
            {
                r.color = new Color(1f, 1f, 1f, 0f);
            }
        }
    }

    /// <summary>
    /// The body and four shades circle the origin. scatterFactor pulls the ring in and, during a
    /// retract, out again. Each pass waits, charges and fires. After three shots, or a heavy hit,
    /// the ring retracts and action 10 picks the next attack.
    /// </summary>
    private void UpdateScatter()
    {
        if (this.action == 0)
        {
            factor.Step(0.05f * t, 1f);

            int shadeIndex = 0;
            foreach (SpriteRenderer r in renderShades)
            {
                r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(factor), shadeIndex * 90));
                r.color = new Color(1f, 1f, 1f, 1f - factor);

                shadeIndex++;
            }

            if (factor >= 1f)
            {
                this.action = 1;

                scatterFactor = 0f;

                factor = 0f;
                delay = 3f;

                manager.sfx.PlayEnemyAttackC(this.sfxLaughs.RandomItem(), 1f, 1f, 0f);
                ShowBody();
                renderBody.color = new Color(1f, 1f, 1f, 0f);
                isPhase = false;

                this.SetCanBeHurt(true);
            }
        }

        // scatterFactor rises at 0.035 per step (about 29 steps) and falls at 0.025 (40 steps).
        // The radius 15 - 9·EaseOut(scatterFactor) goes from 15 when out to 6 when fully in, and
        // the flight loop volume follows at 65%.
        if (this.action >= 1)
        {
            if (this.scatterRetract)
            {
                this.scatterFactor.Step(0.025f * t, 0f);
            }
            else
            {
                this.scatterFactor.Step(0.035f * t, 1f);
            }
            this.srcLoop.volume = this.scatterFactor * 0.65f;

            float circleRadius = 15f - 9f * Tween.EaseOut(scatterFactor);

            pos = Geom.ToVectorDeg(circleRadius + 0.25f * Tween.EaseInOut(this.scatterOffsetFactor), this.scatterDir);
            pos.y = pos.y * 0.75f;

            if (this.action != 10)
            {
                // The body is half as opaque as the ring while waiting (action 1) and fully opaque
                // while charging or recoiling. Alpha moves 0.05 per frame toward that value.
                if (this.action <= 1f)
                {
                    Color color = renderBody.color;
                    color.a.Step(0.05f, this.scatterFactor * 0.5f);

                    renderBody.color = color;
                }
                else
                {
                    Color color = renderBody.color;
                    color.a.Step(0.05f, this.scatterFactor);

                    renderBody.color = color;
                }
            }

            renderBody.transform.localScale = new Vector3(pos.x > 0f ? 1f : -1f, 1f, 1f);

            float pan = pos.x / 10f;

            this.srcLoop.panStereo = Mathf.Clamp(pan, -1f, 1f);

            // The shades sit at +72°, +144°, +216° and +288° from the body, so the five figures
            // space the circle evenly. Each has its own wobble phase and faces outward by its x
            // sign.
            for (int i = 0; i < 4; i++)
            {
                SpriteRenderer r = this.renderShades[i];
                Vector2 shadePos = Geom.ToVectorDeg(circleRadius + 0.25f * Tween.EaseInOut(this.scatterOffsetFactor + 0.2f * (i + 1)),
                    this.scatterDir + 72f * (i + 1));
                r.transform.position = new Vector3(shadePos.x, shadePos.y * 0.75f);
                r.color = new Color(1f, 1f, 1f, this.scatterFactor * 0.5f);

                float x = r.transform.position.x > 0f ? 1f : -1f;
                r.transform.localScale = new Vector3(x, 1f, 1f);
            }

            // A finished retract moves to action 10 once, with a 1.5 s delay.
            if (this.scatterRetract && this.scatterFactor <= 0f && this.action != 10)
            {
                action = 10;
                delay = 1.5f;
                factor = 0f;

                this.HideArm();
                this.aimIndex = -1;
                this.anim.Play("antiAir");

                this.renderAura.enabled = false;
            }
        }

        // The 3 s wait (1.5 s on the first pass after skipPhaseOut) pauses during a retract.
        // Charge time 0.35 + 0.65·hpFactor is 1 s at full HP, which gives pitch 1.25.
        if (action == 1)
        {
            if (!scatterRetract)
                delay -= manager.deltatime;

            if (delay <= 0f)
            {
                action = 2;

                if (!scatterRetract)
                    anim.Play("antiAirCharge", 0, 0f);

                bounce.BounceMini();

                this.isPhase = true;
                this.renderAura.enabled = true;
                this.renderAura.color = new Color(1f, 1f, 1f, 0f);
                this.renderAura.transform.localScale = Vector3.one;

                if (enableBlackHoleAttack)
                {
                    this.blackholeMini = Instantiate<BlackHole>(this.PreBlackHole, this.chargeSpot.transform.localPosition,
                        Quaternion.identity);
                    this.blackholeMini.manager = this.manager;
                    this.blackholeMini.Appear(2f);
                    this.blackholeMini.SetMini();
                    this.blackholeMini.SetDepth(2000);
                    this.blackholeMini.DisableMove = true;
                    this.blackholeMini.transform.parent = this.renderBody.transform;
                }

                float hpFactor = this.hp / this.hpMAX;
                this.delay = 0.35f + 0.65f * hpFactor;

                float pitchFactor = 1f / (this.delay / 1.25f);
                manager.sfx.PlaySFXC(this.sfxChargeShoot, 1f, pitchFactor, this.panning);
            }
        }

        // While charging, the aura fades in and the orbit's slowdown factor decays toward 0 at
        // 0.01 per frame, which brakes the circling. It recovers toward 1 in every other action.
        if (action == 2)
        {
            float alpha = renderAura.color.a;
            alpha.Step(0.05f * this.manager.tStep, 1f);

            this.renderAura.color = new Color(1f, 1f, 1f, alpha);

            this.scatterSlowdownFactor.Step(0.01f, 0f);

            if (!scatterRetract && this.delay.Countdown(tg))
            {
                this.action = 3;
                this.delay = 1f;

                this.ShootBlackHole();
                SplashAuraFX();

                this.SetCanBeHurt(true);
                this.isPhase = false;

                this.shootFactor = 0f;

                // Each shot adds a random 0.25–0.75 to the orbit's top speed for the following
                // pass.
                scatterSpeedBonus = 0.25f + NumExtensions.Random(0.5f);
            }
        }
        else
        {
            this.scatterSlowdownFactor.Step(0.01f, 1f);
        }

        if (action == 3)
        {
            this.shootFactor.Step(0.05f * manager.tStep, 1f);
            float recoilScale = 1f + 7f * Tween.EaseOut(Tween.EaseOut(this.shootFactor));
            float recoilAlpha = 0.75f - 0.75f * Tween.EaseOut(shootFactor);
            this.renderAura.transform.localScale = new Vector3(recoilScale, recoilScale, 1f);
            this.renderAura.color = new Color(1f, 1f, 1f, recoilAlpha);

            if (delay.Countdown(tg))
            {
                this.HideArm();
                this.aimIndex = -1;

                if (!this.scatterRetract)
                    this.anim.Play("antiAir");

                this.renderAura.enabled = false;

                this.bounce.SetBounce(BounceType.MiniSoft);
                this.numScatters++;

                // The third shot starts the retract and makes the boss invulnerable. Earlier shots
                // return to action 1 with a 3 s wait.
                if (this.numScatters >= 3)
                {
                    this.scatterRetract = true;
                    this.SetCanBeHurt(false);
                }
                else
                {
                    this.factor = 0f;
                    this.delay = 3f;

                    action = 1;
                }
            }
        }

        // A pending phase shift wins. Otherwise level 0, or a flag set on the way into Tennis,
        // returns to hide-and-seek with reset counters. At higher levels the boss goes to Tennis
        // and sets the flag, so at those levels Scatter alternates between the two.
        if (action == 10 && delay.Countdown(tg))
        {
            if (this.isPhaseShift)
            {
                this.StartPlatform();
                this.isPhaseShift = false;
            }
            else
            {
                if (bossLVL == 0 || returnToHideAndSeek)
                {
                    this.StartHideAndSeek();

                    this.numberOfHides = 0;
                    this.returnToHideAndSeek = false;

                    this.numShots = 2;
                    this.hideHurts = 0;
                }
                else
                {
                    this.StartTennis();
                    this.returnToHideAndSeek = true;
                }
            }

            manager.sfx.PlayEnemyAttackC(this.sfxLaughs.RandomItem(), 1f, 1f, 0f);
            this.scatterReverse = !this.scatterReverse;
        }

        // The orbit slows from maxSpeed to 0.25 degrees per step as the pace factor rises from 0
        // to 1 over 100 steps, scaled by the slowdown factor. During a retract the angle stays
        // fixed.
        if (!this.scatterRetract)
        {
            this.scatterOffsetFactor += 0.035f * manager.tStep;

            this.scatterPaceFactor += 0.01f * manager.tStep;

            float maxSpeed = this.scatterMaxSpeed + this.scatterSpeedBonus;
            float circleSpeed = maxSpeed + (0.25f - maxSpeed) * Tween.EaseInOut(this.scatterPaceFactor);

            this.scatterDir += circleSpeed * manager.tStep * this.scatterSlowdownFactor;
        }
    }

    /// <summary>
    /// Refills hideTimes and hpTillPhase for the next hide round and starts charging. Charge time
    /// 0.35 + 0.65·hpFactor gives 1 s at full HP and 0.675 s at half. On the black-hole path the
    /// method returns right after arming the hole, so the charge sound plays only on the bullet
    /// path.
    /// </summary>
    private void StartMiniAttack()
    {
        hideTimes = 3;
        hpTillPhase = 30;

        float hpFactor = hp / hpMAX;
        delay = 0.35f + 0.65f * hpFactor;

        action = 0;

        attackstate = BossAntiAlchemist.AntiAttack.MiniAttack;
        missileHits = 0;

        anim.Play("antiAirCharge", 0, 0f);
        bounce.BounceMini();

        this.aimIndex = -1;

        isPhase = true;

        if (enableBlackHoleAttack)
        {
            blackholeMini = Instantiate<BlackHole>(PreBlackHole, this.chargeSpot.transform.localPosition,
                Quaternion.identity);
            blackholeMini.manager = manager;
            blackholeMini.Appear(2f);
            blackholeMini.SetMini();
            blackholeMini.SetDepth(2000);
            blackholeMini.DisableMove = true;
            blackholeMini.transform.parent = renderBody.transform;
            return;
        }

        float pitchFactor = 1f / (this.delay / 1.25f);
        manager.sfx.PlayEnemyAttackB(this.sfxChargeShoot, 1f, pitchFactor, this.panning);
    }

    /// <summary>
    /// Fires once (action 0), recoils for 1 s while vulnerable (action 1), then splits into shades
    /// and spends a shot (action 2). Level 1 adds one bat and level 2 adds three. Action 10 is the
    /// hit recovery, with the same exits as in UpdateHideAndSeek.
    /// </summary>
    private void UpdateMiniAttack()
    {
        if (this.action <= 1)
        {
            if (this.hitAlpha < 1f)
            {
                this.hitAlpha.Step(0.05f * this.manager.tStep, 1f);
            }
            this.renderBody.color = new Color(1f, 1f, 1f, this.hitAlpha);
        }

        if (action == 0)
        {
            if (this.delay.Countdown(tg))
            {
                this.action = 1;
                this.delay = 1f;

                ShootBlackHole();
                SplashAuraFX();

                SetCanBeHurt(true);
                isPhase = false;

                this.shootFactor = 0f;

                HideGlows();
            }
        }

        if (action == 1)
        {
            this.shootFactor.Step(0.05f * manager.tStep, 1f);
            float recoilScale = 1f + 7f * Tween.EaseOut(Tween.EaseOut(this.shootFactor));
            float recoilAlpha = 0.75f - 0.75f * Tween.EaseOut(this.shootFactor);
            this.renderAura.transform.localScale = new Vector3(recoilScale, recoilScale, 1f);
            this.renderAura.color = new Color(1f, 1f, 1f, recoilAlpha);

            if (this.delay.Countdown(tg))
            {
                this.SetCanBeHurt(false);

                if (bossLVL == 1)
                {
                    this.SpawnBatSingle();
                }

                if (bossLVL == 2)
                {
                    this.SpawnBatTripple();
                }

                this.HideArm();
                this.aimIndex = -1;

                this.anim.Play("antiAir");
                this.renderAura.color = new Color(1f, 1f, 1f, 0.75f);
                this.renderAura.transform.localScale = Vector3.one;

                factor = 0f;
                delay = 1f;

                action = 2;

                bounce.SetBounce(BounceType.MiniSoft);

                isPhase = true;

                manager.sfx.PlayEnemyAttackC(this.sfxHoverStart, 1f, 1f, this.panning);

                this.HideBody();

                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.enabled = true;
                    r.color = new Color(1f, 1f, 1f, 1f);
                }
            }
        }

        if (action == 2)
        {
            if (this.factor < 1f)
            {
                factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - factor);

                    shadeIndex++;
                }
            }

            // When the shots run out, a pending phase shift starts Platform and otherwise Scatter
            // follows. While shots remain, the boss goes back to hide-and-seek.
            if (delay.Countdown(tg))
            {
                numShots--;

                if (numShots <= 0)
                {
                    if (this.isPhaseShift)
                    {
                        this.StartPlatform();
                        this.isPhaseShift = false;
                    }
                    else
                        this.StartScatter(true);
                }
                else
                {
                    numberOfHides++;
                    this.StartHideAndSeek();
                }
            }
        }

        if (action == 10)
        {
            if (factor < 1f)
            {
                factor.Step(0.05f * t, 1f);

                int shadeIndex = 0;
                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.transform.localPosition = (Geom.ToVectorDeg(2f * Tween.EaseIn(factor), 90 * shadeIndex));
                    r.color = new Color(1f, 1f, 1f, 1f - factor);

                    shadeIndex++;
                }

                if (factor >= 1f)
                {
                    delay = 1f;
                }
            }

            if (this.delay > 0f && this.delay.Countdown(tg))
            {
                this.hideHurts++;

                if (isPhaseShift)
                {
                    StartPlatform();
                    this.isPhaseShift = false;

                    return;
                }
                else
                {
                    this.numShots--;

                    if (this.numShots <= 0 || this.hideHurts >= 2)
                    {
                        StartScatter(true);
                    }
                    else
                    {
                        numberOfHides++;
                        StartHideAndSeek();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A forceAngle of -1 (any value not above -1) aims at the player's position; any larger value
    /// is used as a fixed direction, 0° included. The body is mirrored to face the aim. The arm is
    /// picked by the dominant axis of the aim offset, rotated toward the aim point, and either the
    /// charged mini hole is launched or bullets are fired.
    /// </summary>
    private void ShootBlackHole(float forceAngle = -1f)
    {
        Vector2 aimPoint = Vector2.zero;

        bool flip = false;
        Vector2 aimOffset = aimPoint;

        if (forceAngle > -1f)
        {
            Vector2 forcedDir = Geom.ToVectorDeg(1f, forceAngle);
            aimPoint = (Vector2)this.shoulderPoint.transform.position + forcedDir;

            flip = (aimPoint.x > this.shoulderPoint.transform.position.x);

            if (flip)
            {
                this.renderBody.transform.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                this.renderBody.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            aimOffset = forcedDir;
        }
        else
        {
            aimPoint = (level.P1.transform.position);

            flip = (aimPoint.x > this.shoulderPoint.transform.position.x);

            if (flip)
            {
                this.renderBody.transform.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                this.renderBody.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            aimOffset = (aimPoint - (Vector2)this.shoulderPoint.transform.position);
        }

        // Horizontal dominance shows the side arm. Otherwise the arm points up or down depending
        // on whether the aim point is above the shoulder.
        if (Mathf.Abs(aimOffset.x) > Mathf.Abs(aimOffset.y))
        {
            ShowArmSide();
        }
        else if (aimPoint.y > this.shoulderPoint.transform.position.y)
        {
            ShowArmUp();
        }
        else
        {
            ShowArmDown();
        }

        float armAngle = Geom.DegAngle((Vector2)this.shoulderPoint.transform.position, aimPoint);

        // Rotates the arm by the shoulder-to-aim angle, adding 180° when the body is not mirrored.
        if (flip)
        {
            this.armCurrent.transform.eulerAngles = new Vector3(0f, 0f, armAngle);
        }
        else
        {
            this.armCurrent.transform.eulerAngles = new Vector3(0f, 0f, armAngle + 180f);
        }

        this.renderArm = this.armCurrent.GetComponent<SpriteRenderer>();

        // The charged hole is moved to the current arm tip and launched. It is then tracked as
        // blackholeMiniShot, which keeps Update panning its loop sound, and blackholeMini is
        // cleared so a later hit cannot destroy it as a charging hole.
        if (enableBlackHoleAttack)
        {
            blackholeMini.SetPos(this.pointCurrent.transform.position);

            float shotAngle = Geom.DegAngle((Vector2)blackholeMini.transform.position, (Vector2)level.P1.transform.position);

            if (forceAngle > -1f)
            {
                shotAngle = forceAngle;
            }

            this.blackholeMiniShot = blackholeMini;

            float pan = blackholeMini.transform.position.x / 10f;

            this.srcBlackholeLoop.panStereo = Mathf.Clamp(pan, -1f, 1f);

            blackholeVol = 1.2f;
            this.srcBlackholeLoop.volume = Mathf.Clamp(this.blackholeVol, 0f, 1f);
            this.srcBlackholeLoop.clip = this.sfxBlackholeLoop;
            this.srcBlackholeLoop.Play();

            blackholeMini.Launch(0.01f, shotAngle);
            blackholeMini = null;
        }
        else
        {
            float shotAngle = Geom.DegAngle((Vector2)this.transform.position, (Vector2)level.P1.transform.position);

            if (forceAngle > -1f)
            {
                shotAngle = forceAngle;
            }

            this.ShootBullet(shotAngle);

            this.flipflopAttackSFX = !this.flipflopAttackSFX;
            manager.sfx.PlayStrong(flipflopAttackSFX ? sfxShootA : sfxShootB, 1f,
                1.15f + NumExtensions.Random(0.1f), this.panning, -1);
        }
        shake.SetShake(0.06f, 0.06f, true, 0.02f, 0.02f);

        bounce.SetBounce(BounceType.MiniSoft);
    }

    /// <summary>
    /// Sets one alpha on the body, the aura and every glow.
    /// </summary>
    private void SetAlpha(float a)
    {
        this.renderBody.color = new Color(1f, 1f, 1f, a);
        this.renderAura.color = new Color(1f, 1f, 1f, a);

        foreach (SpriteRenderer r in renderGlows)
        {
            r.color = new Color(1f, 1f, 1f, a);
        }
    }

    private void SetShadeAlpha(float a)
    {
        foreach (SpriteRenderer r in this.renderShades)
        {
            r.color = new Color(1f, 1f, 1f, a);
        }
    }

    private void ShowShades()
    {
        foreach (SpriteRenderer r in renderShades)
        {
            r.enabled = true;
        }
    }

    private void HideShades()
    {
        foreach (SpriteRenderer r in renderShades)
        {
            r.enabled = false;
        }
    }

    /// <summary>
    /// Runs every frame. It copies the time factors before any routine uses them, mirrors the
    /// shades to the body, writes the transform from pos, keeps the launched-hole sound panned,
    /// runs the state routine and counts down the flash.
    /// </summary>
    private void Update()
    {
        tg = manager.GetTimeFactor();
        t = manager.tStep;

        this.anim.speed = manager.tg;

        foreach (SpriteRenderer r in renderShades)
        {
            r.flipX = renderBody.flipX;
        }

        // Standing on a platform turns the bob off, so the feet stay on the spot.
        if (this.isStanding)
        {
            base.transform.position = ((Vector3)(pos + shake.offset));
        }
        else
        {
            if (antistate == BossAntiAlchemist.AntiState.Dead)
            {
                bobFactor += 0.01f * manager.tStep;
            }
            else
            {
                bobFactor += 0.025f * manager.tStep;
            }

            // bobFactor advances 0.025 per step, or 0.01 while dead, and the vertical offset is
            // 0.05 - 0.1·EaseInOut(bobFactor).
            float bobY = 0.05f - 0.1f * Tween.EaseInOut(this.bobFactor);

            base.transform.position = (Vector3)pos + new Vector3(0f, bobY, 0f) + (Vector3)shake.offset;
        }

        base.transform.localScale = bounce.scale;

        blackholeVol.Step(0.005f * manager.tStep, 0f);

        // The loop sound follows the launched hole's x position. Tracking stops once the hole is
        // grabbed or cleared, and the sound is then stopped once.
        if (blackholeMiniShot != null)
        {
            float pan = this.blackholeMiniShot.transform.position.x / 10f;
            this.srcBlackholeLoop.panStereo = Mathf.Clamp(pan, -1f, 1f);
            this.srcBlackholeLoop.volume = Mathf.Clamp(this.blackholeVol, 0f, 1f);

            if (blackholeMiniShot.isGrabbed)
            {
                blackholeMiniShot = null;
            }
        }
        else
        {
            if (blackholeVol > 0f)
            {
                blackholeVol = 0f;
                this.srcBlackholeLoop.Stop();
            }
        }

        bounce.Update();
        shake.Update();

        if (antistate == BossAntiAlchemist.AntiState.Dead)
        {
            UpdateDead();
        }
        else if (antistate == BossAntiAlchemist.AntiState.Intro)
        {
            UpdateIntro();
        }
        else if (antistate == BossAntiAlchemist.AntiState.Battle)
        {
            UpdateBattle();
        }

        // The countdown skips frames where the manager tick is -1. While it runs, the stored flash
        // is reapplied to the arm each frame because a new arm may have been switched in. At zero
        // both flashes are cleared.
        if (flashDelay > 0)
        {
            if (manager.tick != -1)
            {
                flashDelay--;
            }

            if (flashDelay <= 0)
            {
                renderBody.material.SetFloat("_FlashAmount", 0f);

                if (renderArm != null)
                {
                    renderArm.material.SetFloat("_FlashAmount", 0f);
                }
            }
            else
            {
                if (renderArm != null)
                {
                    renderArm.material.SetFloat("_FlashAmount", flashAmount);
                    renderArm.material.SetColor("_FlashColor", flashColor);
                }
            }
        }
    }

    /// <summary>
    /// Stays in contact with bolts across frames. The volley ID and bolt destruction keep one
    /// contact from counting many times.
    /// </summary>
    protected void OnTriggerStay2D(Collider2D collision)
    {
        Hit(collision.gameObject);
    }

    /// <summary>
    /// Handles a contacting object. A super bolt from a new volley always feeds the super bar. If
    /// the boss is vulnerable, it deals 15 damage and interrupts the current attack. If not, and a
    /// mini hole is charging, it is drained into that hole unless it is an ultrashot. A normal bolt
    /// deals 1 damage while vulnerable and interrupts only once 15 have landed.
    /// </summary>
    public override void Hit(GameObject hit)
    {
        if (isdead || hp <= 0f)
        {
            return;
        }

        BoltSuper superBolt = hit.GetComponent<BoltSuper>();
        if (superBolt != null && !superBolt.isDrained && superBolt.volleyID > volleyID)
        {
            volleyID = superBolt.volleyID;

            manager.P1.AddSuperBar(this.transform.position, 0.1f);

            if (this.CanBeHurt)
            {
                // In Scatter the hit sets scatterRetract instead of jumping to action 10.
                // UpdateScatter then pulls the ring out and moves to action 10 itself.
                if (this.attackstate == BossAntiAlchemist.AntiAttack.Scatter)
                {
                    ClearBlackHoles();

                    this.SetCanBeHurt(false);
                    this.renderBody.color = new Color(1f, 1f, 1f, 1f);
                    this.scatterRetract = true;
                    this.anim.Play("antiDead", 0, 0f);
                    this.HideArm();

                    this.Hurt(15);
                    HurtFX();
                }
                else if (this.attackstate == BossAntiAlchemist.AntiAttack.MiniAttack)
                {
                    hpTillPhase -= 20;

                    ClearBlackHoles();

                    action = 10;
                    factor = 0f;
                    this.delay = 3f;

                    this.SetCanBeHurt(false);

                    this.HideArm();
                    this.aimIndex = -1;

                    this.anim.Play("antiDead");

                    foreach (Animator animator in this.animShades)
                    {
                        animator.Play("antiDead");
                    }

                    this.bounce.SetBounce(BounceType.MiniSoft);

                    this.isPhase = true;

                    this.HideBody();

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                    }

                    this.Hurt(15);
                    HurtFX();
                }
                else if (this.attackstate == BossAntiAlchemist.AntiAttack.HideAndSeek)
                {
                    hpTillPhase -= 20;

                    ClearBlackHoles();

                    this.action = 10;
                    this.factor = 0f;
                    this.delay = 3f;

                    this.SetCanBeHurt(false);

                    this.anim.Play("antiDead");

                    foreach (Animator animator in animShades)
                    {
                        animator.Play("antiDead");
                    }

                    this.bounce.SetBounce(BounceType.MiniSoft);

                    this.isPhase = true;

                    this.HideBody();

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                    }

                    this.Hurt(15);
                    HurtFX();
                }
                else if (this.attackstate == BossAntiAlchemist.AntiAttack.Platform)
                {
                    this.action = 10;
                    this.factor = 0f;
                    this.delay = 1f;

                    this.HideBody();
                    this.SetCanBeHurt(false);

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                    }

                    this.anim.Play("antiDead");
                    foreach (Animator animator in animShades)
                    {
                        animator.Play("antiDead");
                    }

                    this.Hurt(15);
                    HurtFX();
                }
                else if (this.attackstate == BossAntiAlchemist.AntiAttack.Tennis)
                {
                    ClearBlackHoles();

                    this.action = 10;
                    this.factor = 0f;
                    this.delay = 3f;

                    this.SetCanBeHurt(false);

                    this.HideArm();
                    this.aimIndex = -1;

                    this.anim.Play("antiDead");

                    foreach (Animator animator in this.animShades)
                    {
                        animator.Play("antiDead");
                    }

                    this.bounce.SetBounce(BounceType.MiniSoft);

                    this.isPhase = true;
                    this.isShadeMayhem = false;

                    foreach (SpriteRenderer r in this.renderMayhem)
                    {
                        r.enabled = false;

                        r.color = new Color(1f, 1f, 1f, 0f);
                        r.transform.parent = this.renderBody.transform;
                        r.transform.localScale = new Vector3(1f, 1f, 1f);
                        r.flipX = false;
                    }

                    HideBody();

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                        r.transform.parent = renderBody.transform;
                    }

                    this.Hurt(15);
                    HurtFX();
                }

                superBolt.Destroy(false);
            }
            else if (!superBolt.isUltrashot && blackholeMini != null)
            {
                blackholeMini.DrainSuperBolt(superBolt);
                superBolt.Destroy(false);
            }
        }

        Bolt bolt = hit.GetComponent<Bolt>();
        if (bolt != null && !bolt.enterBlackHole && CanBeHurt)
        {
            this.Hurt(1);
            this.FlashHurt(3);

            shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

            manager.P1.AddSuperBar(this.transform.position, 0.1f);

            missileHits++;

            // In Platform the count is set to 10 on every bolt, which stays below this 15
            // threshold, so bolts alone never reach the platform branch here.
            if (this.attackstate == AntiAttack.Scatter ||
                this.attackstate == AntiAttack.MiniAttack ||
                this.attackstate == AntiAttack.HideAndSeek ||
                this.attackstate == AntiAttack.Platform ||
                this.attackstate == AntiAttack.Tennis)
            {
                if (this.attackstate == AntiAttack.Platform)
                {
                    missileHits = 10;
                }

                if (missileHits >= 15)
                {
                    if (this.attackstate == BossAntiAlchemist.AntiAttack.Scatter)
                    {
                        ClearBlackHoles();

                        this.renderBody.color = new Color(1f, 1f, 1f, 1f);
                        this.scatterRetract = true;
                        this.anim.Play("antiDead", 0, 0f);
                        this.HideArm();

                        this.SetCanBeHurt(false);
                        HurtFX();
                    }
                    else if (this.attackstate == AntiAttack.MiniAttack)
                    {
                        HurtFX();

                        hpTillPhase -= 20;

                        ClearBlackHoles();

                        action = 10;
                        factor = 0f;
                        this.delay = 3f;

                        this.SetCanBeHurt(false);

                        this.HideArm();
                        this.aimIndex = -1;

                        this.anim.Play("antiDead");

                        foreach (Animator animator in this.animShades)
                        {
                            animator.Play("antiDead");
                        }

                        this.bounce.SetBounce(BounceType.MiniSoft);

                        this.isPhase = true;

                        this.HideBody();

                        foreach (SpriteRenderer r in this.renderShades)
                        {
                            r.enabled = true;
                            r.color = new Color(1f, 1f, 1f, 1f);
                        }
                    }
                    else if (this.attackstate == AntiAttack.HideAndSeek)
                    {
                        HurtFX();

                        hpTillPhase -= 20;

                        ClearBlackHoles();

                        this.action = 10;
                        this.factor = 0f;
                        this.delay = 3f;

                        this.SetCanBeHurt(false);

                        this.anim.Play("antiDead");

                        foreach (Animator animator in animShades)
                        {
                            animator.Play("antiDead");
                        }

                        this.bounce.SetBounce(BounceType.MiniSoft);

                        this.isPhase = true;

                        this.HideBody();

                        foreach (SpriteRenderer r in this.renderShades)
                        {
                            r.enabled = true;
                            r.color = new Color(1f, 1f, 1f, 1f);
                        }
                    }
                    else if (this.attackstate == AntiAttack.Platform)
                    {
                        hpTillPhase -= 20;

                        ClearBlackHoles();

                        this.SetCanBeHurt(false);

                        manager.sfx.PlayImpactB(this.sfxLaughs.RandomItem(), 1f, 1f, this.panning);

                        if (this.delay > 0.15f)
                        {
                            this.delay = 0.15f;
                        }
                    }
                    else if (this.attackstate == AntiAttack.Tennis)
                    {
                        HurtFX();

                        ClearBlackHoles();

                        this.action = 10;
                        this.factor = 0f;
                        this.delay = 3f;

                        this.SetCanBeHurt(false);

                        this.HideArm();
                        this.aimIndex = -1;

                        this.anim.Play("antiAir");

                        foreach (Animator animator in this.animShades)
                        {
                            animator.Play("antiAir");
                        }

                        this.bounce.SetBounce(BounceType.MiniSoft);

                        this.isPhase = true;
                        this.isShadeMayhem = false;

                        foreach (SpriteRenderer r in this.renderMayhem)
                        {
                            r.enabled = false;

                            r.color = new Color(1f, 1f, 1f, 0f);
                            r.transform.parent = this.renderBody.transform;
                            r.transform.localScale = new Vector3(1f, 1f, 1f);
                            r.flipX = false;
                        }

                        this.HideBody();

                        foreach (SpriteRenderer r in this.renderShades)
                        {
                            r.enabled = true;
                            r.color = new Color(1f, 1f, 1f, 1f);
                            r.transform.parent = this.renderBody.transform;
                        }
                    }
                }
            }

            this.manager.HitFX(bolt.transform.position);
            bolt.Destroy(true);
        }
    }

    /// <summary>
    /// Applies damage plus the bonus only while HP is above 0. Defeat runs on the hit that takes HP
    /// to 0 or below, and later hits are ignored.
    /// </summary>
    public override void Hurt(int dmg)
    {
        if (this.hp > 0f)
        {
            base.Hurt(dmg + DEBUG_BONUSDAMAGE);

            if (hp <= 0f)
            {
                Defeat();
            }
        }
    }

    /// <summary>
    /// Ends the fight. It removes the boss from targeting, clears enemies and black holes with a
    /// ripple, awards 1000 points per super-bolt hit, unlocks the mode's achievement, locks the
    /// elevators, swaps or stops music, and splits the body into shades for UpdateDead.
    /// </summary>
    public override void Defeat()
    {
        base.Defeat();

        manager.RemoveAimable(this);

        var effect = Instantiate<RippleEffect>(PreRipple, pos, Quaternion.identity);
        effect.manager = manager;
        effect.ObliterateEnemies = true;
        effect.ObliterateSpecials = true;

        GameInfo.gamemaster.bossDefeats++;

        GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);

        ClearBlackHoles();

        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
            manager.UnlockAchievement("valchemistHC");
        else
            manager.UnlockAchievement("valchemist");

        this.HideArm();

        if (this.darkness != null)
            this.darkness.enabled = false;

        level.TurnOffFlashlight();

        if (this.blackhole != null)
            this.blackhole.gameObject.SetActive(false);

        manager.SetFlash(Color.white, 0.75f, 0.05f, 0f, "FlashLayer", 0);
        manager.ShakeCam(0.2f, 0.2f, true, 0.03f, 0.03f);
        this.isStanding = false;

        level.cutscene.StartCutscene();

        if (!GameInfo.isClassic)
            level.P1.SaveCombo();

        this.antistate = BossAntiAlchemist.AntiState.Dead;

        level.SetElevatorTargetDirection(0f, 10000f, 0.2f);
        level.elevatorL.LockedInPlace = true;
        level.elevatorR.LockedInPlace = true;

        // A single-boss Time Attack clears the screen and silences all audio. Other modes play the
        // outro track.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack && GameInfo.TimeAttackAll == false)
        {
            manager.ClearScreen(null, false);

            manager.master.music.StopMusic(true);

            this.srcBlackholeLoop.Stop();
            this.srcLoop.Stop();
            this.srcOneshot.Stop();
        }
        else
        {
            level.master.music.StopMusic(true);
            level.master.music.PlayMusicA(level.ostValchemistOutro, 0f, false);
        }

        this.bossHUD.Hide();

        this.delay = 3f;

        bool burstFlip = true;
        foreach (DarkAuraFX s in auraFX)
        {
            s.Burst(burstFlip);
            s.transform.localScale = new Vector3(2.5f, 2.5f, 1f);

            burstFlip = !burstFlip;
        }

        // UpdateDead action 0 starts from these values: its shade spread runs while the 2 s delay
        // counts down.
        this.factor = 0f;
        this.delay = 2f;
        this.action = 0;

        this.bounce.SetBounce(BounceType.MiniSoft);

        this.HideBody();

        this.renderBody.color = new Color(1f, 1f, 1f, 1f);
        foreach (SpriteRenderer r in this.renderMayhem)
        {
            r.enabled = false;
        }
        foreach (SpriteRenderer r in this.renderShades)
        {
            r.enabled = true;
            r.color = new Color(1f, 1f, 1f, 1f);
        }

        this.anim.Play("antiDead", 0, 0f);

        foreach (Animator animator in animShades)
        {
            animator.Play("antiDead", 0, 0f);
        }
    }

    /// <summary>
    /// Flashes the body at full strength for d frames. The amount and colour are stored so Update
    /// can keep applying them to whichever arm is shown.
    /// </summary>
    private void Flash(int d, Color color)
    {
        flashDelay = d;

        renderBody.material.SetFloat("_FlashAmount", 1);
        renderBody.material.SetColor("_FlashColor", color);

        flashAmount = 1f;
        flashColor = color;

        if (renderArm != null)
        {
            renderArm.material.SetFloat("_FlashAmount", flashAmount);
            renderArm.material.SetColor("_FlashColor", flashColor);
        }
    }

    /// <summary>
    /// Half-strength hit flash. Otherwise it works like Flash.
    /// </summary>
    private void FlashHurt(int d)
    {
        flashDelay = d;

        renderBody.material.SetFloat("_FlashAmount", 0.5f);
        renderBody.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));

        flashAmount = 0.5f;
        flashColor = new Color(1f, 0.15f, 0f);

        if (renderArm != null)
        {
            renderArm.material.SetFloat("_FlashAmount", flashAmount);
            renderArm.material.SetColor("_FlashColor", flashColor);
        }
    }

    private void ShowBody()
    {
        renderBody.enabled = true;
        renderAura.enabled = true;
    }

    private void HideBody()
    {
        renderBody.enabled = false;
        renderAura.enabled = false;

        foreach (SpriteRenderer r in renderGlows)
        {
            r.enabled = false;
        }
    }

    private void ShowGlows()
    {
        foreach (SpriteRenderer r in renderGlows)
        {
            r.enabled = true;
        }
    }

    private void HideGlows()
    {
        foreach (SpriteRenderer r in renderGlows)
        {
            r.enabled = false;
        }
    }

    /// <summary>
    /// Shows only the up arm and makes it current for aiming. The animation restarts only when the
    /// pose changes, tracked through aimIndex 0.
    /// </summary>
    private void ShowArmUp()
    {
        if (aimIndex != 0)
        {
            aimIndex = 0;

            anim.Play("antiShootUp");
            armUp.SetActive(true);

            pointCurrent = pointUp;
            armCurrent = armUp;

            armSide.SetActive(false);
            armDown.SetActive(false);
        }
    }

    private void ShowArmDown()
    {
        if (aimIndex != 1)
        {
            aimIndex = 1;

            anim.Play("antiShootDown");
            armDown.SetActive(true);

            pointCurrent = pointDown;
            armCurrent = armDown;

            armSide.SetActive(false);
            armUp.SetActive(false);
        }
    }

    private void ShowArmSide()
    {
        if (aimIndex != 2)
        {
            aimIndex = 2;

            anim.Play("antiShootSide");
            armSide.SetActive(true);

            pointCurrent = pointSide;
            armCurrent = armSide;

            armUp.SetActive(false);
            armDown.SetActive(false);
        }
    }

    private void HideArm()
    {
        armUp.SetActive(false);
        armDown.SetActive(false);
        armSide.SetActive(false);
    }

    /// <summary>
    /// Sets only the body's flash. The arm's stored flash values are left as they were.
    /// </summary>
    public void FlashDead(int delay)
    {
        this.flashDelay = delay;

        this.renderBody.material.SetColor("_FlashColor", Color.white);
        this.renderBody.material.SetFloat("_FlashAmount", 0.5f);
    }

    /// <summary>
    /// Spawns amount explosions at random offsets around the body, using Slingr with ranges 0.35
    /// horizontally and 0.5 vertically.
    /// </summary>
    private void SplodeFX(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            float x = NumExtensions.Slingr(0.35f);
            float y = NumExtensions.Slingr(0.5f);

            Vector3 splodePos = renderBody.transform.position + new Vector3(x, y);
            manager.SplodeFXBig(splodePos, 0.6f, 0.8f);
        }
    }

    private void SplashAuraFX()
    {
        bool burstFlip = true;
        foreach (DarkAuraFX s in auraFX)
        {
            s.gameObject.SetActive(true);
            s.Burst(burstFlip);
            s.transform.localScale = new Vector3(2.5f, 2.5f, 1f);

            burstFlip = !burstFlip;
        }
    }

    /// <summary>
    /// Unregisters and destroys both the charging and the launched mini hole, then nulls them. The
    /// null fields make Update stop the hole loop sound and make later hits skip the drain branch.
    /// </summary>
    private void ClearBlackHoles()
    {
        if (blackholeMini != null)
        {
            manager.RemoveAimable(blackholeMini);
            Destroy(blackholeMini.gameObject);
            blackholeMini = null;
        }
        if (blackholeMiniShot != null)
        {
            manager.RemoveAimable(blackholeMiniShot);
            Destroy(blackholeMiniShot.gameObject);
            blackholeMiniShot = null;
        }
    }

    /// <summary>
    /// The heavy-hit feedback: flash, shake, red screen flash, sound and a ripple that clears
    /// enemies. The ripple clears specials only when the boss is dead.
    /// </summary>
    private void HurtFX()
    {
        FlashHurt(7);
        shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

        manager.SetFlash(Color.red, 0.15f, 0.01f, 0.01f, "FlashLayer", 0);
        manager.FocusPoint.WildShake(0.12f, 0.01f, 3);

        manager.sfx.PlayImpactB(sfxHurts.RandomItem(), 1f, 1f, panning);

        var effect = Instantiate<RippleEffect>(this.PreRipple, this.pos, Quaternion.identity);
        effect.manager = this.manager;

        effect.ObliterateEnemies = true;

        if (hp <= 0f || isdead)
            effect.ObliterateSpecials = true;
        else
            effect.ObliterateSpecials = false;
    }

    private void SpawnBatSingle()
    {
        CrystalBatSingle bat = Instantiate<CrystalBatSingle>(PreBatSingle, transform.position, Quaternion.identity);
        bat.InitSingle(this.level);
    }

    /// <summary>
    /// Three bats start 0.16 units out at 120° intervals from a random angle and are each pushed
    /// outward along their own angle.
    /// </summary>
    private void SpawnBatTripple()
    {
        float startAngle = NumExtensions.Random(360f);

        CrystalBatSingle batA =
            Instantiate<CrystalBatSingle>(PreBatSingle, NumExtensions.XY(transform.position) + Geom.ToVectorDeg(0.16f, startAngle),
                Quaternion.identity);
        batA.InitSingle(level);
        batA.Push(0.125f, startAngle);

        CrystalBatSingle batB =
            Instantiate<CrystalBatSingle>(PreBatSingle, NumExtensions.XY(transform.position) + Geom.ToVectorDeg(0.16f, startAngle + 120f),
                Quaternion.identity);
        batB.InitSingle(this.level);
        batB.Push(0.125f, startAngle + 120f);

        CrystalBatSingle batC =
            Instantiate<CrystalBatSingle>(PreBatSingle, NumExtensions.XY(transform.position) + Geom.ToVectorDeg(0.16f, startAngle + 240f),
                Quaternion.identity);
        batC.InitSingle(level);
        batC.Push(0.125f, startAngle + 240f);
    }

    /// <summary>
    /// Handles bullet damage. It returns false only when the boss is already dead, and true
    /// otherwise even when the bullet did no damage. Here the interrupt threshold is 10 hits, and
    /// Platform sets the count to 10, so every hurting bullet on the platform shortens its timer.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if (isdead || hp <= 0f)
        {
            return false;
        }

        if (CanBeHurt)
        {
            Hurt(damage);
            FlashHurt(3);

            shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

            missileHits++;

            if (this.attackstate == AntiAttack.Platform)
            {
                missileHits = 10;
            }

            if (missileHits >= 10)
            {
                if (attackstate == AntiAttack.Scatter)
                {
                    HurtFX();

                    ClearBlackHoles();

                    this.renderBody.color = new Color(1f, 1f, 1f, 1f);
                    scatterRetract = true;
                    this.anim.Play("antiDead", 0, 0f);
                    this.HideArm();

                    SetCanBeHurt(false);
                }
                else if (attackstate == AntiAttack.MiniAttack)
                {
                    HurtFX();

                    hpTillPhase -= 20;

                    ClearBlackHoles();

                    this.action = 10;
                    this.factor = 0f;
                    this.delay = 3f;

                    this.SetCanBeHurt(false);

                    HideArm();
                    aimIndex = -1;

                    this.anim.Play("antiDead");

                    foreach (Animator animator in this.animShades)
                    {
                        animator.Play("antiDead");
                    }

                    this.bounce.SetBounce(BounceType.MiniSoft);

                    this.isPhase = true;

                    this.HideBody();

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                    }
                }
                else if (attackstate == AntiAttack.Platform)
                {
                    hpTillPhase -= 20;

                    ClearBlackHoles();

                    SetCanBeHurt(false);

                    manager.sfx.PlayImpactB(sfxLaughs.RandomItem(), 1f, 1f, this.panning);

                    if (delay > 0.15f)
                    {
                        delay = 0.15f;
                    }
                }
                else if (attackstate == AntiAttack.HideAndSeek)
                {
                    HurtFX();

                    hpTillPhase -= 20;

                    ClearBlackHoles();

                    this.action = 10;
                    this.factor = 0f;
                    this.delay = 3f;

                    this.SetCanBeHurt(false);

                    this.anim.Play("antiDead");

                    foreach (Animator animator in this.animShades)
                    {
                        animator.Play("antiDead");
                    }

                    this.bounce.SetBounce(BounceType.MiniSoft);

                    this.isPhase = true;

                    this.HideBody();

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                    }
                }
                else if (attackstate == AntiAttack.Tennis)
                {
                    HurtFX();

                    ClearBlackHoles();

                    action = 10;
                    factor = 0f;
                    this.delay = 3f;

                    this.SetCanBeHurt(false);

                    this.HideArm();
                    this.aimIndex = -1;

                    this.anim.Play("antiAir");

                    foreach (Animator animator in this.animShades)
                    {
                        animator.Play("antiAir");
                    }

                    this.bounce.SetBounce(BounceType.MiniSoft);

                    this.isPhase = true;
                    this.isShadeMayhem = false;

                    foreach (SpriteRenderer r in this.renderMayhem)
                    {
                        r.enabled = false;
                        r.color = new Color(1f, 1f, 1f, 0f);
                        r.transform.parent = this.renderBody.transform;
                        r.transform.localScale = new Vector3(1f, 1f, 1f);
                        r.flipX = false;
                    }

                    this.HideBody();

                    foreach (SpriteRenderer r in this.renderShades)
                    {
                        r.enabled = true;
                        r.color = new Color(1f, 1f, 1f, 1f);
                        r.transform.parent = this.renderBody.transform;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Every explosion that lands while the boss is vulnerable is treated as a heavy hit: 15 damage
    /// plus the same per-attack interruptions as a super bolt. On the platform it also plays the
    /// defeated pose and cuts the timer to 0.15 s instead of setting action 10.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if (isdead || hp <= 0f)
        {
            return;
        }

        if (this.CanBeHurt)
        {
            if (this.attackstate == BossAntiAlchemist.AntiAttack.Scatter)
            {
                ClearBlackHoles();

                this.SetCanBeHurt(false);
                this.renderBody.color = new Color(1f, 1f, 1f, 1f);
                this.scatterRetract = true;
                this.anim.Play("antiDead", 0, 0f);
                this.HideArm();

                this.Hurt(15);
                HurtFX();
            }
            else if (this.attackstate == BossAntiAlchemist.AntiAttack.MiniAttack)
            {
                hpTillPhase -= 20;

                ClearBlackHoles();

                this.action = 10;
                this.factor = 0f;
                this.delay = 3f;

                this.SetCanBeHurt(false);

                this.HideArm();
                this.aimIndex = -1;

                this.anim.Play("antiDead");

                foreach (Animator animator in this.animShades)
                {
                    animator.Play("antiDead");
                }

                this.bounce.SetBounce(BounceType.MiniSoft);

                this.isPhase = true;

                this.HideBody();

                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.enabled = true;
                    r.color = new Color(1f, 1f, 1f, 1f);
                }

                this.Hurt(15);
                HurtFX();
            }
            else if (this.attackstate == BossAntiAlchemist.AntiAttack.HideAndSeek)
            {
                hpTillPhase -= 20;

                ClearBlackHoles();

                this.action = 10;
                this.factor = 0f;
                this.delay = 3f;

                this.SetCanBeHurt(false);

                this.anim.Play("antiDead");

                foreach (Animator animator in this.animShades)
                {
                    animator.Play("antiDead");
                }

                this.bounce.SetBounce(BounceType.MiniSoft);

                this.isPhase = true;

                this.HideBody();

                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.enabled = true;
                    r.color = new Color(1f, 1f, 1f, 1f);
                }

                this.Hurt(15);
                HurtFX();
            }
            else if (this.attackstate == BossAntiAlchemist.AntiAttack.Platform)
            {
                hpTillPhase -= 20;

                ClearBlackHoles();

                this.SetCanBeHurt(false);

                this.anim.Play("antiDead");
                foreach (Animator animator in this.animShades)
                {
                    animator.Play("antiDead");
                }

                if (this.delay > 0.15f)
                {
                    this.delay = 0.15f;
                }

                this.Hurt(15);
                HurtFX();
            }
            else if (this.attackstate == AntiAttack.Tennis)
            {
                ClearBlackHoles();

                action = 10;
                factor = 0f;
                this.delay = 3f;

                this.SetCanBeHurt(false);

                this.HideArm();
                this.aimIndex = -1;

                this.anim.Play("antiDead");

                foreach (Animator animator in this.animShades)
                {
                    animator.Play("antiDead");
                }

                this.bounce.SetBounce(BounceType.MiniSoft);

                this.isPhase = true;
                this.isShadeMayhem = false;

                foreach (SpriteRenderer r in this.renderMayhem)
                {
                    r.enabled = false;
                    r.color = new Color(1f, 1f, 1f, 0f);
                    r.transform.parent = this.renderBody.transform;
                    r.transform.localScale = new Vector3(1f, 1f, 1f);
                    r.flipX = false;
                }

                this.HideBody();

                foreach (SpriteRenderer r in this.renderShades)
                {
                    r.enabled = true;
                    r.color = new Color(1f, 1f, 1f, 1f);
                    r.transform.parent = this.renderBody.transform;
                }

                this.Hurt(15);
                HurtFX();
            }
        }
    }

    /// <summary>
    /// Fires three bullets at aimDir + 15°, aimDir and aimDir - 15°, each 0.75 units from pos.
    /// Their speed is 0.06 - 0.03·hpFactor: 0.03 at full HP and 0.06 near death.
    /// </summary>
    private void ShootBullet(float aimDir)
    {
        float hpFactor = hp / hpMAX;

        float bulletSpeed = 0.06f - 0.03f * hpFactor;

        for (int i = 0; i < 3; i++)
        {
            float bulletAngle = aimDir + 15f - 15f * i;
            Vector2 muzzleOffset = Geom.ToVectorDeg(0.75f, bulletAngle);

            DangerBullet dangerBullet = level.GetBullet();
            dangerBullet.LaunchBat(pos + muzzleOffset, Geom.ToVectorDeg(bulletSpeed, bulletAngle), 0f, 7.5f);
            dangerBullet.SetLayer("FrontLayer", 10);

            EffectAnim effectAnim = manager.HitSplodeFX(pos + muzzleOffset, "hitsplodeSmall");
            if (effectAnim != null)
            {
                effectAnim.SetLayer("FrontLayer");
                effectAnim.SetOrder(9);
            }
        }
    }

    /// <summary>
    /// Top-level fight modes dispatched by Update.
    /// </summary>
    private enum AntiState
    {
        None,
        Intro,
        Battle,
        Dead
    }

    /// <summary>
    /// Attack routines dispatched by UpdateBattle. The hit handlers branch on them too.
    /// </summary>
    private enum AntiAttack
    {
        None,
        HideAndSeek,
        MiniAttack,
        Platform,
        Scatter,
        Tennis
    }

    /// <summary>
    /// One mayhem shade slot. alphaFactor below 2 means visible and drifting; at 2 or above the
    /// slot waits for showTime to run out before respawning.
    /// </summary>
    private struct ShadeInfo
    {
        public Vector2 pos;

        public Vector2 velocity;

        public float alphaFactor;

        public float showTime;

        /// <summary>
        /// alphaFactor rises 0.075 per step, so a shade lives about 27 steps at t = 1. Its speed
        /// scales by 1 - 0.75·EaseOut(alphaFactor). Reaching 2 sets showTime to 0.001 so the next
        /// Countdown respawns it.
        /// </summary>
        public void Move(float timefactor)
        {
            this.alphaFactor += 0.075f * timefactor;

            float slowdown = 1f - 0.75f * Tween.EaseOut(alphaFactor);

            this.pos.x += velocity.x * slowdown * timefactor;
            this.pos.y += velocity.y * slowdown * timefactor;

            if (this.alphaFactor >= 2f)
            {
                this.showTime = 0.001f;
            }
        }

        /// <summary>
        /// When showTime runs out the slot respawns with alpha 0 in a random corner: x is ±(4 + up
        /// to 3) and y is ±(2.5 + up to 2). It then drifts at 0.12 per step along a multiple of
        /// 90°.
        /// </summary>
        public void Countdown(float delta)
        {
            showTime -= delta;

            if (showTime <= 0f)
            {
                alphaFactor = 0f;

                float spawnX = 4f + NumExtensions.Random(3f);
                float spawnY = 2.5f + NumExtensions.Random(2f);

                pos.x = (NumExtensions.Random(100f) < 50f ? spawnX : -spawnX);
                pos.y = (NumExtensions.Random(100f) < 50f ? spawnY : -spawnY);

                velocity = Geom.ToVectorDeg(0.12f, 90f * NumExtensions.Random(4));
            }
        }
    }
}
