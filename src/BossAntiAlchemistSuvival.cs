/*
 * Drives a boss enemy as a per-frame state machine. Update picks intro, battle or death logic from
 * antistate, and in battle UpdateBattle passes the frame to one attack routine chosen by
 * attackstate: hide-and-seek glides, a charged shot, a platform duel, an orbiting scatter ring or
 * alternating side shots. Every routine steps the shared action number, delay and factor, and
 * hands over to the next by calling its Start method, which resets those fields; several branches
 * return right after such a call so later branches in the same update don't act on the fresh
 * values. Hits come in through OnTriggerStay2D, HitByExplosion and HurtByBullet; while CanBeHurt
 * is set they damage the boss and push the current attack into its retreat branch, and Hurt calls
 * Defeat once hp reaches zero. A charging black hole is held in blackholeMini until ShootBlackHole
 * fires it into blackholeMiniShot, whose position pans a looping sound until it is gone.
 */
using System;
using Shapes;
using UnityEngine;
using UnityEngine.InputSystem;

public class BossAntiAlchemistSuvival : BossBaseSurvival
{
	/// <summary>
	/// Set through SetSurvivalType and read when the intro ends or SetFinal runs, to pick the
	/// opening attack, so it must be set before either of those happens.
	/// </summary>
	private BossAntiAlchemistSuvival.SurvivalType survivalType;
	private BossAntiAlchemistSuvival.AntiState antistate;
	/// <summary>
	/// Selects which Update routine UpdateBattle runs; each Start method sets it, and the hit
	/// handlers read it to choose how the boss reacts.
	/// </summary>
	private BossAntiAlchemistSuvival.AntiAttack attackstate;
	/// <summary>
	/// Seconds until UpdateScatter spawns the next bat cluster. It only counts down while no
	/// cluster is alive and only while positive, so the 0 that SetFinal writes stops bat spawning
	/// for the final boss.
	/// </summary>
	private float batDelay = 0.5f;
	/// <summary>
	/// Charged-shot rounds left before hide-and-seek resets numberOfHides to 0; it drops after each
	/// mini attack or hurt retreat and is restored to 2 when the platform duel ends.
	/// </summary>
	private int numShots = 2;
	private float phaseFactor = 1f;
	/// <summary>
	/// Arrivals left in a hide-and-seek pass. The arrival that takes it to 0 starts the mini attack
	/// and StartMiniAttack restores it to 3, so each pass has two vulnerable stops before the shot.
	/// </summary>
	private int hideTimes = 3;
	/// <summary>
	/// Progress per step of one hide-and-seek glide, re-rolled between 0.0125 and 0.015 at each
	/// glide, so a glide lasts about 67 to 80 steps when tStep is 1.
	/// </summary>
	private float hidestep = 0.0125f;
	/// <summary>
	/// Which arm is showing: 0 up, 1 down, 2 side, -1 none. The ShowArm methods do nothing when it
	/// already matches, so it is set back to -1 after HideArm to make the next shot replay its arm
	/// animation.
	/// </summary>
	private int aimIndex = -1;
	/// <summary>
	/// Progress from 0 to 1 of the aura ring that expands and fades after each shot.
	/// </summary>
	private float shootFactor = 1f;
	/// <summary>
	/// Peak height of the platform hop; restored to 2.5 on every landing.
	/// </summary>
	private float jumpHeight = 2.5f;
	private float jumpStep = 0.035f;
	private float spaceMaskScale = 0.05f;
	private float spaceFadeAlpha = 1f;
	private float hitAlpha = 1f;
	private float vortexFactor = 1f;
	private float samuraiFade = 1f;
	private float samuraiPhaseFactor = 1f;
	private float convergeFactor = 1f;
	private float blockDelay = 5f;
	private float scatterSlowdownFactor = 1f;
	private float scatterMaxSpeed = 2.5f;
	private bool isFirstScatter = true;
	private int timesTillScatter = 2;
	/// <summary>
	/// Distance above or below the tracked dodge spot at which vertical tennis rounds place the
	/// boss.
	/// </summary>
	private float tennisVerticalLength = 4f;
	[SerializeField]
	private int DEBUG_BONUSDAMAGE;
	/// <summary>
	/// Last spawned bat cluster. Once Unity destroys it the reference compares equal to null, which
	/// lets the bat countdown in UpdateScatter run again.
	/// </summary>
	private EnemyClusterBat batCluster;
	private int bossPhase;
	/// <summary>
	/// Logical position of the boss. Update writes it to the transform each frame with bob and
	/// shake added, so attacks move pos and never the transform directly.
	/// </summary>
	private Vector2 pos;
	/// <summary>
	/// Input of the hover bob; it grows every frame and is never wrapped.
	/// </summary>
	private float bobFactor;
	[SerializeField]
	private SpriteRenderer renderBody;
	[SerializeField]
	private SpriteRenderer[] renderGlows;
	[SerializeField]
	private Animator anim;
	[SerializeField]
	private DarkAuraFX[] auraFX;
	/// <summary>
	/// Frames left on the current flash, counted down once per Update call rather than by time
	/// scale.
	/// </summary>
	private int flashDelay;
	private Shake shake;
	private Bounce bounce;
	private Vector2 posTarget;
	private Vector2 posOrig;
	private bool isdead;
	[SerializeField]
	private BlackHole PreBlackHole;
	[SerializeField]
	private VortexManager PreVortex;
	private VortexManager vortex;
	private float sublteGlowFactor;
	private bool isStanding;
	[SerializeField]
	private CircleSplode PreSplode;
	[SerializeField]
	private RippleEffect PreRipple;
	/// <summary>
	/// Step within the current state or attack. It is shared by the intro, every attack and the
	/// death sequence, and its values mean different things in each; 10 is the retreat step in
	/// several attacks.
	/// </summary>
	private int action;
	/// <summary>
	/// Seconds left in the current step; most steps count it down with tg.
	/// </summary>
	private float delay;
	/// <summary>
	/// Progress from 0 to 1 of the current step's fade or movement.
	/// </summary>
	private float factor;
	/// <summary>
	/// Copy of manager.GetTimeFactor() taken at the start of each Update and passed to the delay
	/// countdowns.
	/// </summary>
	private float tg;
	/// <summary>
	/// Copy of manager.tStep taken at the start of each Update and used to scale per-step easing.
	/// </summary>
	private float t;
	public SpriteRenderer[] renderShades;
	public Animator[] animShades;
	[SerializeField]
	private Shapes.Rectangle darkness;
	public SpriteRenderer[] renderMayhem;
	private float offsetAngle;
	private float offsetLength;
	private float shadeAngle;
	/// <summary>
	/// Set to 30 by StartMiniAttack and lowered by 20 for each hurt reaction; the hide-and-seek
	/// stop moves on early once it is 0 or below and its delay is spent.
	/// </summary>
	private int hpTillPhase;
	private bool isPhase;
	[SerializeField]
	private SpriteRenderer renderAura;
	private SpriteRenderer renderArm;
	/// <summary>
	/// Large black hole summoned in the intro; it is deactivated rather than destroyed when the
	/// intro ends and again on defeat.
	/// </summary>
	private BlackHole blackhole;
	/// <summary>
	/// Hole charging on the boss before a shot; null once it is fired or cleared.
	/// </summary>
	private BlackHole blackholeMini;
	/// <summary>
	/// Most recently fired hole. Update pans the loop sound after it and stops the loop once it is
	/// gone.
	/// </summary>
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
	private GameObject pointCurrent;
	private GameObject armCurrent;
	private Vector2 dodgePos;
	/// <summary>
	/// Input of the aura pulse during the intro; it grows without limit.
	/// </summary>
	private float auraScaleFactor;
	/// <summary>
	/// Base scale of the aura during the intro, eased from 0.5 to 2 while the body fades in.
	/// </summary>
	private float auraScale;
	/// <summary>
	/// Dodge spot the boss stands on or fires from in the platform duel and in vertical tennis
	/// rounds.
	/// </summary>
	private DodgeSpot currentSpot;
	private bool doubleJump;
	private bool backflip;
	private int ticks;
	private int deadSplodeIndex;
	private float deadSplodeDelay;
	[Header("DEATH FX")]
	[SerializeField]
	private SpriteRenderer renderDeathCharge;
	[SerializeField]
	private DarkShine darkshine;
	[SerializeField]
	private Animator animDeathFX;
	private Vector2 phasePos;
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
	private AudioClip sfxSpawnBlock;
	[SerializeField]
	private AudioClip sfxSpawnBlockTons;
	[SerializeField]
	private AudioSource srcBlackholeLoop;
	/// <summary>
	/// Loop volume before clamping. Each shot sets it to 1.2 and Update lowers it by 0.005 per
	/// step, so the loop stays at full volume for about 40 steps and then fades out over 200 more.
	/// </summary>
	private float blackholeVol;
	/// <summary>
	/// Index passed by reference to StepIndex to choose the next hover clip from sfxHovers.
	/// </summary>
	private int travelIndex;
	/// <summary>
	/// Toggled before each shot sound so shots alternate between sfxShootA and sfxShootB.
	/// </summary>
	private bool flipflopAttackSFX;
	/// <summary>
	/// Toggled on each hide-and-seek arrival so arrivals alternate between sfxSolidA and sfxSolidB.
	/// </summary>
	private bool flipflopSolid;
	private bool taunted;
	/// <summary>
	/// Orbit angle in degrees of the boss on the scatter ring; the shades are placed at 72° steps
	/// after it.
	/// </summary>
	private float scatterDir;
	/// <summary>
	/// Drives the ease that pulls the orbit speed from its start value toward 0.25 degrees per
	/// step.
	/// </summary>
	private float scatterPaceFactor;
	private float scatterPaceBonus;
	/// <summary>
	/// Wobble phase that adds up to 0.25 to the ring radius; each shade reads it 0.2 further on.
	/// </summary>
	private float scatterOffsetFactor;
	/// <summary>
	/// How far the scatter ring has closed, from 0 (radius 15) to 1 (radius 6).
	/// </summary>
	private float scatterFactor;
	/// <summary>
	/// Set by the third shot or by a hurt; the ring then opens back out and the orbit stops
	/// advancing.
	/// </summary>
	private bool scatterRetract;
	private bool scatterReverse;
	/// <summary>
	/// Extra orbit speed rolled after each scatter shot, between 0.25 and 0.75.
	/// </summary>
	private float scatterSpeedBonus;
	private int tennisTimes;
	/// <summary>
	/// Hurt retreats counted in hide-and-seek and the mini attack; at two or more numberOfHides
	/// resets to 0. The platform duel's end clears it.
	/// </summary>
	private int hideHurts;
	private int numScatters;
	private int numberOfHides;
	private float flashAmount;
	private Color flashColor;
	private bool CanBeHurt;
	private bool tennisFlip;
	private bool isShadeMayhem;
	private bool tennisVertical;
	private bool tennisUp;
	/// <summary>
	/// Shots fired in the current tennis volley; 8 end the volley at bossLVL 0 or 1 and 3 end it at
	/// bossLVL 2.
	/// </summary>
	private int numTennis;
	private bool returnToHideAndSeek;
	/// <summary>
	/// 0, 1 or 2; UpdateBattle raises it as hp falls past 75% and then 32.5% of hpMAX, and later
	/// rounds read it for faster and vertical tennis.
	/// </summary>
	private int bossLVL;
	/// <summary>
	/// Flight state of the eight tennis mayhem shades, one entry per renderMayhem renderer.
	/// </summary>
	private BossAntiAlchemistSuvival.ShadeInfo[] shadeInfos;
	/// <summary>
	/// Set whenever bossLVL rises; a set flag makes a hurt retreat reset numberOfHides to 0.
	/// </summary>
	private bool isPhaseShift;
	/// <summary>
	/// Stereo pan from -1 to 1 derived from pos.x each battle frame and passed to the boss's sound
	/// calls.
	/// </summary>
	private float panning;
	/// <summary>
	/// Normal bolt hits taken during the current attack; each Start method clears it, and reaching
	/// 10 triggers the same retreat as a super bolt.
	/// </summary>
	private int missileHits;
	#region Unity_Methods
	/// <summary>
	/// Creates this instance's shake and bounce helpers and staggers the eight mayhem shades:
	/// showTime 0.1, 0.2 … 0.8 s makes them first appear one after another, and alphaFactor 2 marks
	/// each as idle so UpdateBattle counts it down before its first flight.
	/// </summary>
	private void Awake()
	{
		this.shake = new Shake();
		this.pos = this.transform.position;
		this.bounce = new Bounce();
		this.bounce.bounceTick = 3;
		this.numShots = 2;
		this.shadeInfos = new BossAntiAlchemistSuvival.ShadeInfo[8];
		for (int i = 0; i < 8; i++)
		{
			this.shadeInfos[i] = default(BossAntiAlchemistSuvival.ShadeInfo);
			this.shadeInfos[i].showTime = 0.1f + 0.1f * i;
			this.shadeInfos[i].alphaFactor = 2f;
		}
	}
	/// <summary>
	/// Runs every frame in a fixed order: cache the time values, place the transform from pos with
	/// bob and shake, update the black-hole loop, advance bounce and shake, run the current state's
	/// logic, then count down the flash. The transform is written before the state logic runs, so a
	/// pos change made in this frame shows on the next one.
	/// </summary>
	private void Update()
	{
		this.tg = this.manager.GetTimeFactor();
		this.t = manager.tStep;
		// Standing in the platform duel pins the boss to pos without the hover bob.
		if (this.isStanding)
		{
			this.transform.position = this.pos + this.shake.offset;
		}
		else
		{
			if (this.antistate == AntiState.Dead)
			{
				// The bob runs slower once the boss is dead; with EaseInOut between 0 and 1, bobY
				// ranges from 0.05 down to -0.05.
				this.bobFactor += 0.01f * this.manager.tStep;
			}
			else
			{
				this.bobFactor += 0.025f * this.manager.tStep;
			}
			float bobY = 0.05f - 0.1f * Tween.EaseInOut(this.bobFactor);
			this.transform.position = this.pos + new Vector2(0f, bobY) + this.shake.offset;
		}
		this.transform.localScale = this.bounce.scale;
		// Fades blackholeVol toward 0 every frame; it is clamped to 0..1 only when written to the
		// audio source.
		NumExtensions.Step(ref this.blackholeVol, 0.005f * this.t, 0f);
		if (this.blackholeMiniShot != null)
		{
			// Pan follows the fired hole: an x of 5 gives 0.5, and anything beyond ±10 clamps to
			// ±1.
			float pan = this.blackholeMiniShot.transform.position.x / 10f;
			this.srcBlackholeLoop.panStereo = pan.Clamp(-1f, 1f);
			this.srcBlackholeLoop.volume = this.blackholeVol.Clamp(0f, 1f);
		}
		else if (this.blackholeVol > 0f)
		{
			this.blackholeVol = 0f;
			this.srcBlackholeLoop.Stop();
		}
		this.bounce.Update();
		this.shake.Update();
		if (this.antistate == AntiState.Dead)
		{
			this.UpdateDead();
		}
		else if (this.antistate == AntiState.Intro)
		{
			this.UpdateIntro();
		}
		else if (this.antistate == AntiState.Battle)
		{
			this.UpdateBattle();
		}
		// When the count reaches 0 the body and arm flash is cleared. Until then the arm values
		// are reapplied every frame, so an arm that ShootBlackHole swaps in during the flash
		// flashes too.
		if (this.flashDelay > 0)
		{
			this.flashDelay--;
			if (this.flashDelay <= 0)
			{
				this.renderBody.material.SetFloat("_FlashAmount", 0f);
				if (this.renderArm != null)
				{
					this.renderArm.material.SetFloat("_FlashAmount", 0f);
					return;
				}
			}
			else if (this.renderArm != null)
			{
				this.renderArm.material.SetFloat("_FlashAmount", this.flashAmount);
				this.renderArm.material.SetColor("_FlashColor", this.flashColor);
			}
		}
	}
	/// <summary>
	/// Unity calls this for each overlapping collider on every physics step, so Hit must tolerate
	/// repeats: super bolts count once per volley through volleyID, and normal bolts are destroyed
	/// when they hurt.
	/// </summary>
	protected void OnTriggerStay2D(Collider2D collision)
	{
		this.Hit(collision.gameObject);
	}
	#endregion
	#region Spawn_Init
	/// <summary>
	/// Sets up the base boss and gives the manager to the death shine and hp bar. Only a non-final
	/// boss plays the intro; a final one starts nothing here, and SetFinal puts it straight into
	/// battle.
	/// </summary>
	public override void InitBoss(GameManager manager, LevelManager_Survival level, BossHUD hud, bool isFinal = false)
	{
		base.InitBoss(manager, level, hud, isFinal);
		this.darkshine.Init(manager);
		this.hpbar.Init(manager);
		if (!isFinal)
		{
			this.StartIntro();
		}
	}
	/// <summary>
	/// Puts the boss straight into battle with 100 hp and no intro. With isFinal set, every attack
	/// ends the fight through EndFinalPhase after one round instead of looping, and the hp bar is
	/// shown full.
	/// </summary>
	public void SetFinal()
	{
		this.isFinal = true;
		this.batDelay = 0f;
		this.hp = 100f;
		this.hpMAX = this.hp;
		this.antistate = AntiState.Battle;
		this.manager.sfx.PlayOneShot(this.sfxIntroPhase, 1f);
		this.manager.AddAimable(this);
		if (this.survivalType == SurvivalType.HideAndSeek)
		{
			this.StartHideAndSeek();
		}
		if (this.survivalType == SurvivalType.Surround)
		{
			this.StartScatter(true);
		}
		if (this.survivalType == SurvivalType.Tennis)
		{
			this.StartTennis();
		}
		this.hpbar.gameObject.SetActive(true);
		this.hpbar.SetHPFactor(1f);
	}
	/// <summary>
	/// Stores the opening attack; call it before the intro ends or SetFinal runs.
	/// </summary>
	public void SetSurvivalType(SurvivalType t)
	{
		this.survivalType = t;
	}
	/// <summary>
	/// Hides the body and arms the intro with a 0.01 s wait before the black hole appears.
	/// </summary>
	private void StartIntro()
	{
		this.antistate = AntiState.Intro;
		this.HideBody();
		this.action = 0;
		this.delay = 0.01f;
	}
	#endregion
	#region Intro
	/// <summary>
	/// Plays the entrance as action steps 0 to 5: summon the black hole, fade the body in under a
	/// violet tint while the darkness rises, burst the aura, release bats and throw the shades
	/// outward, drop the darkness, and after another 0.5 s start the battle. Steps after the first
	/// count down with the manager's pause time instead of tg.
	/// </summary>
	private void UpdateIntro()
	{
		float pauseTime = this.manager.GetPauseTime();
		// pauseStep is pause time scaled by unscaled delta, so the fades keep moving even when the
		// game's time scale is zero.
		float pauseStep = this.manager.GetPauseTime() * this.manager.deltastepUnscaled;
		// The aura pulse runs through every step on top of auraScale, which sets its base size.
		this.auraScaleFactor += 0.05f * pauseStep;
		this.renderAura.transform.localScale = Vector3.one * this.auraScale * (1f + 0.1f * Tween.EaseInOut(this.auraScaleFactor));
		if (this.action == 0 && this.delay.Countdown(this.tg))
		{
			this.action = 1;
			this.delay = 0.01f;
			this.blackhole = GameObject.Instantiate<BlackHole>(this.PreBlackHole, this.transform.position, Quaternion.identity);
			this.blackhole.manager = this.manager;
			this.blackhole.Appear(2f);
			this.blackhole.DisableMove = true;
			this.blackhole.HideGusts();
			this.manager.sfx.PlayOneShot(this.sfxIntroBlackHole, 1f);
			GameObject.Instantiate<CircleSplode>(this.PreSplode, this.transform.position, Quaternion.identity);
		}
		// Step 1 waits 0.01 s, then starts the fade with the body fully tinted and fully
		// transparent.
		if (this.action == 1 && this.delay.Countdown(pauseTime))
		{
			this.action = 2;
			this.factor = 0f;
			this.renderBody.material.SetColor("_FlashColor", new Color(0.4901961f, 0.2f, 1f));
			this.renderBody.material.SetFloat("_FlashAmount", 1f);
			this.renderBody.enabled = true;
			this.renderBody.color = new Color(1f, 1f, 1f, 0f);
			this.manager.sfx.PlayOneShot(this.sfxIntroFadeIn, 1f);
			this.renderAura.enabled = true;
			this.renderAura.color = new Color(1f, 1f, 1f, 0f);
		}
		// factor rises 0.01 per pause step, about 100 steps, and each layer reads its own slice of
		// it: body alpha over 0.15–0.5, aura alpha up to 0.35 over 0–0.25, aura scale 0.5→2 over
		// 0–0.65, body scale 0.5→1 over 0–0.8, and the tint clears over 0.65–1.
		if (this.action == 2)
		{
			this.factor.Step(0.01f * pauseStep, 1f);
			this.darkness.Color = new Color(0f, 0f, 0f, this.factor);
			DarkAuraFX[] array = this.auraFX;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].alphaFactor = this.factor;
			}
			float bodyAlpha = this.factor.FindMidFactor(0.15f, 0.5f);
			this.renderBody.color = new Color(1f, 1f, 1f, bodyAlpha);
			float auraAlpha = 0.35f * this.factor.FindMidFactor(0f, 0.25f);
			this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);
			this.auraScale = 0.5f + 1.5f * Tween.EaseInOut(this.factor.FindMidFactor(0f, 0.65f));
			float bodyScale = 0.5f + 0.5f * Tween.EaseOut(this.factor.FindMidFactor(0f, 0.8f));
			this.renderBody.transform.localScale = new Vector3(bodyScale, bodyScale, 1f);
			if (this.factor >= 0.65f)
			{
				float t = this.factor.FindMidFactor(0.65f, 1f);
				this.renderBody.material.SetFloat("_FlashAmount", 1f - t);
			}
			if (this.factor >= 1f)
			{
				this.renderBody.transform.localScale = Vector3.one;
				this.factor = 0f;
				this.action = 3;
				this.delay = 0.5f;
			}
		}
		// Holds for 0.5 s; comparing with the value before the countdown plays the phase sound on
		// the single frame the delay crosses 0.35, 0.15 s in.
		if (this.action == 3)
		{
			float prevDelay = this.delay;
			if (this.delay.Countdown(pauseTime))
			{
				// The aura layers burst with alternating flip values, and the body is swapped for
				// fully opaque shades that step 4 spreads out.
				bool burstFlip = true;
				DarkAuraFX[] array = this.auraFX;
				for (int i = 0; i < array.Length; i++)
				{
					DarkAuraFX darkAuraFX = array[i];
					darkAuraFX.Burst(burstFlip);
					darkAuraFX.transform.localScale = new Vector3(2.5f, 2.5f, 1f);
					burstFlip = !burstFlip;
				}
				this.factor = 0f;
				this.delay = 0.5f;
				this.action = 4;
				this.bounce.SetBounce(BounceType.MiniSoft);
				this.level.CreateDarkBats(this.transform.position, 0, true, 3f, -1);
				this.HideBody();
				for (int i = 0; i < this.renderShades.Length; i++)
				{
					this.renderShades[i].enabled = true;
					this.renderShades[i].color = new Color(1f, 1f, 1f, 1f);
				}
			}
			if (this.delay < 0.35f && prevDelay >= 0.35f)
			{
				this.manager.sfx.PlayOneShot(this.sfxIntroPhase, 1f);
			}
		}
		// The shades move out along 0°, 90°, 180° and 270° to radius 2 while fading, taking about
		// 20 steps when the pause step is 1.
		if (this.action == 4)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * pauseStep, 1f);
				int shadeIndex = 0;
				for (int i = 0; i < this.renderShades.Length; i++)
				{
					this.renderShades[i].transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					this.renderShades[i].color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
			}
			// After 0.5 s the darkness overlay gives way to the level flashlight and the intro
			// hole is deactivated.
			if (this.delay.Countdown(pauseTime))
			{
				this.darkness.enabled = false;
				this.level.TurnOnFlashlight();
				this.blackhole.gameObject.SetActive(false);
				this.action = 5;
				this.delay = 0.5f;
			}
		}
		// Battle starts with the attack chosen by survivalType and the boss HUD shown.
		if (this.action == 5 && this.delay.Countdown(pauseTime))
		{
			this.antistate = AntiState.Battle;
			this.manager.bossHUD.Show();
			if (this.survivalType == SurvivalType.HideAndSeek)
			{
				this.StartHideAndSeek();
			}
			if (this.survivalType == SurvivalType.Surround)
			{
				this.StartScatter(true);
			}
			if (this.survivalType == SurvivalType.Tennis)
			{
				this.StartTennis();
			}
		}
	}
	#endregion
	#region Battle
	/// <summary>
	/// Derives stereo pan and the boss level from hp, moves the tennis mayhem shades, then hands
	/// the frame to the routine for attackstate.
	/// </summary>
	private void UpdateBattle()
	{
		// For example pos.x of -4 gives -0.4; anything beyond ±10 clamps.
		this.panning = (this.pos.x / 10f).Clamp(-1f, 1f);
		// With hpMAX 100, bossLVL becomes 1 at 75 hp and 2 at 32.5 hp. Both checks run in the same
		// frame, so one hit taking hp from above 75 to below 32.5 raises it straight to 2.
		if (this.bossLVL == 0 && this.hp <= this.hpMAX * 0.75f)
		{
			this.bossLVL = 1;
			this.isPhaseShift = true;
		}
		if (this.bossLVL == 1 && this.hp <= this.hpMAX * 0.325f)
		{
			this.bossLVL = 2;
			this.isPhaseShift = true;
		}
		// Each of the eight mayhem shades alternates between a flight, while alphaFactor is under
		// 2, and an idle countdown; renderMayhem must hold at least eight renderers. A flight
		// fades in to 0.75 alpha along EaseOut of alphaFactor and is made fully transparent when
		// alphaFactor reaches 2.
		if (this.isShadeMayhem)
		{
			for (int i = 0; i < 8; i++)
			{
				if (this.shadeInfos[i].alphaFactor < 2f)
				{
					this.shadeInfos[i].Move(this.manager.tStep);
					this.renderMayhem[i].color = new Color(1f, 1f, 1f, Tween.EaseOut(this.shadeInfos[i].alphaFactor) * 0.75f);
					this.renderMayhem[i].transform.position = this.shadeInfos[i].pos;
					if (this.shadeInfos[i].alphaFactor >= 2f)
					{
						this.renderMayhem[i].color = new Color(1f, 1f, 1f, 0f);
					}
				}
				else
				{
					this.shadeInfos[i].Countdown(this.manager.deltatime);
					// A new flight starts on the frame Countdown resets the shade, and the shade
					// gets a random facing for it.
					if (this.shadeInfos[i].showTime <= 0f)
					{
						this.renderMayhem[i].flipX = 100f.Random() < 50f;
					}
				}
			}
		}
		switch (this.attackstate)
		{
			case AntiAttack.HideAndSeek:
				this.UpdateHideAndSeek();
				return;
			case AntiAttack.MiniAttack:
				this.UpdateMiniAttack();
				return;
			case AntiAttack.Platform:
				this.UpdatePlatform();
				return;
			case AntiAttack.Scatter:
				this.UpdateScatter();
				return;
			case AntiAttack.Tennis:
				this.UpdateTennis();
				return;
			default:
				return;
		}
	}
	#endregion
	#region Dead
	/// <summary>
	/// Runs after Defeat, which leaves action 0 and delay 2: the shades fly out and fade while the
	/// delay runs, and then the boss object is destroyed.
	/// </summary>
	private void UpdateDead()
	{
		if (this.deadSplodeDelay > 0f)
		{
			this.deadSplodeDelay -= this.manager.deltatime;
			if (this.deadSplodeDelay <= 0f)
			{
				this.deadSplodeIndex++;
				if (this.deadSplodeIndex < 4)
				{
					this.deadSplodeDelay = 0.2f;
					this.manager.SetFlash(Color.red, 0.1f, 0.02f, 0f, "FlashLayer", 0);
					this.manager.WildShake(0.12f, 0.02f, 3);
				}
				else
				{
					this.manager.SetFlash(Color.red, 0.15f, 0.02f, 0f, "FlashLayer", 0);
					this.manager.WildShake(0.24f, 0.0075f, 3);
				}
				Vector2 center = this.renderBody.transform.position;
				int splodeCount = 25 + this.deadSplodeIndex * 10;
				for (int i = 0; i < splodeCount; i++)
				{
					float degree = 360f / splodeCount * i;
					this.manager.SplodeFXBig(center + Geom.ToVectorDeg(1.5f + 2f * this.deadSplodeIndex, degree), 0.75f, 1f);
				}
			}
		}
		if (this.action == 0)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * this.t, 1f);
				int shadeIndex = 0;
				for (int i = 0; i < this.renderShades.Length; i++)
				{
					this.renderShades[i].transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					this.renderShades[i].color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
			}
			// Counts with tg, so a slowed time factor lengthens the death.
			if (this.delay.Countdown(this.tg))
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
		if (this.action == 1)
		{
			this.factor.Step(0.02f * this.t, 1f);
			float baseAngle = 45f;
			for (int i = 0; i < 4; i++)
			{
				Vector2 shadeOffset = Geom.ToVectorDeg(0.75f - 0.75f * Tween.EaseIn(this.factor), baseAngle + i * 90f);
				this.renderShades[i].transform.localPosition = shadeOffset + Geom.ToVectorDeg(0.02f.Random(), 360f.Random());
				this.renderShades[i].color = new Color(1f, 1f, 1f, this.factor);
			}
			if (this.factor >= 1f)
			{
				this.darkshine.gameObject.SetActive(true);
				this.renderBody.enabled = true;
				this.renderBody.color = Color.white;
				this.Flash(7, Color.white);
				this.bounce.BounceMini();
				this.HideShades();
				this.srcLoop.clip = this.sfxExplodeLoop;
				this.srcLoop.loop = true;
				this.srcLoop.Play();
				this.action = 2;
				this.factor = 0f;
				this.delay = 5f;
			}
		}
		if (this.action == 2)
		{
			if (this.manager.tick % 5 == 0)
			{
				this.shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
				this.SplodeFX(1);
				this.FlashDead(2);
			}
			float prevDelay = this.delay;
			if (this.delay.Countdown(this.tg))
			{
				this.deadSplodeDelay = 0.2f;
				this.srcLoop.Stop();
				this.srcOneshot.PlayOneShot(this.sfxExplodeFinal);
				Vector2 center = this.renderBody.transform.position;
				for (int j = 0; j < 15; j++)
				{
					float degree = 24f * j;
					this.manager.SplodeFXBig(center + Geom.ToVectorDeg(1.5f, degree), 0.75f, 1f);
				}
				UnityEngine.Object.Instantiate<RippleEffect>(this.PreRipple, center, Quaternion.identity).manager = this.manager;
				float burstAngle = 360f.Random();
				this.manager.SplodeFXBig(center + Geom.ToVectorDeg(0.32f, burstAngle), 1.25f, 1.25f).Play("explodeMedium", 0.2f, 1.25f);
				this.manager.SplodeFXBig(center + Geom.ToVectorDeg(0.32f, burstAngle + 120f), 1.35f, 1.35f).Play("explodeMedium", 0.25f, 1.5f);
				this.manager.SplodeFXBig(center + Geom.ToVectorDeg(0.32f, burstAngle + 240f), 1.45f, 1.45f).Play("explodeMedium", 0.1f, 1.75f);
				this.renderBody.enabled = false;
				this.manager.SetFlash(Color.white, 0.5f, 0.02f, 0f, "FlashLayer", 0);
				this.manager.WildShake(0.25f, 0.05f, 3);
				bool burstFlip = true;
				DarkAuraFX[] array = this.auraFX;
				for (int j = 0; j < array.Length; j++)
				{
					DarkAuraFX darkAuraFX = array[j];
					darkAuraFX.gameObject.SetActive(true);
					darkAuraFX.Burst(burstFlip);
					darkAuraFX.transform.localScale = new Vector3(2.5f, 2.5f, 1f);
					burstFlip = !burstFlip;
				}
				this.manager.SetFlash(Color.white, 0.2f, 0.01f, 0f, "FlashLayer", 0);
				this.renderDeathCharge.gameObject.SetActive(false);
				this.darkshine.gameObject.SetActive(false);
				this.animDeathFX.gameObject.SetActive(true);
				this.animDeathFX.Play("brightflash", 0, 0f);
				this.action = 3;
				this.delay = 4f;
			}
			// For the last 2 s of the charge the death ring grows to 6× and fades over its final
			// second. prevDelay enables it once, on the crossing frame.
			if (this.delay <= 2f && this.action == 2)
			{
				if (prevDelay > 2f)
				{
					this.renderDeathCharge.gameObject.SetActive(true);
				}
				float t = this.delay.FindMidFactor(0f, 2f);
				float t2 = this.delay.FindMidFactor(1f, 2f);
				float ringScale = 6f * Tween.EaseOut(t);
				this.renderDeathCharge.transform.localScale = new Vector3(ringScale, ringScale, 1f);
				this.renderDeathCharge.color = new Color(1f, 1f, 1f, 1f - t2);
			}
		}
	}
	#endregion
	#region Hide_And_Seek
	/// <summary>
	/// Begins a hide-and-seek pass: the boss is placed invisibly at a random point 6 to 9 units
	/// from the origin and set to action 2 with a 0.001 s wait, so the first glide starts on the
	/// next update. It cannot be hurt until a glide ends.
	/// </summary>
	private void StartHideAndSeek()
	{
		this.ShowBody();
		this.SetAlpha(0f);
		this.renderAura.transform.localScale = Vector3.one;
		this.anim.Play("antiAir");
		Animator[] array = this.animShades;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].Play("antiAir");
		}
		this.attackstate = AntiAttack.HideAndSeek;
		this.missileHits = 0;
		// posTarget and posOrig start equal to pos, so nothing moves before the first glide sets
		// them.
		this.pos = Geom.ToVector(6f + 3f.Random(), 360f.Random());
		this.posTarget = this.pos;
		this.posOrig = this.pos;
		this.action = 2;
		this.delay = 0.001f;
		this.isPhase = true;
		this.taunted = false;
		this.CanBeHurt = false;
		if (this.bossPhase >= 2)
		{
			this.numberOfHides = 1;
		}
		// The shades go back under the body with scale 1, since scatter and tennis unparent them.
		foreach (SpriteRenderer spriteRenderer in this.renderShades)
		{
			spriteRenderer.transform.parent = this.renderBody.transform;
			spriteRenderer.transform.localScale = Vector3.one;
		}
		// The fly loop plays only when numberOfHides is exactly 2.
		if (this.numberOfHides == 2)
		{
			this.srcLoop.clip = this.sfxFlyLoop;
			this.srcLoop.Play();
			this.srcLoop.loop = true;
		}
	}
	/// <summary>
	/// Cycles glide (action 0), visible stop (1) and glide setup (2), with 10 as the retreat after
	/// a hurt. Each arrival takes one from hideTimes, and the arrival that empties it turns into
	/// the mini attack instead of a stop.
	/// </summary>
	private void UpdateHideAndSeek()
	{
		if (this.action == 0)
		{
			// Glide: pos eases from posOrig to posTarget and is pushed sideways by offsetLength at
			// offsetAngle, scaled by an ease of twice the progress. The body stays transparent
			// while the shades orbit it.
			float prevFactor = this.factor;
			this.factor.Step(this.hidestep * this.t, 1f);
			float sideOffset = this.offsetLength * Tween.EaseInOut(this.factor * 2f);
			this.pos = this.posOrig + (this.posTarget - this.posOrig) * Tween.EaseInOut(this.factor);
			this.pos += Geom.ToVectorDeg(sideOffset, this.offsetAngle);
			this.SetAlpha(0f);
			// The shades spread to radius 1.5 over the first 10% with alpha 1→0.5, hold there,
			// then close back in over the last 25% with alpha returning to 1.
			float shadeRadius = 1.5f;
			if (this.factor < 0.1f)
			{
				float t = this.factor.FindMidFactor(0f, 0.1f);
				this.SetShadeAlpha(1f - 0.5f * t);
				shadeRadius = 1.5f * Tween.EaseOut(t);
			}
			else if (this.factor >= 0.75f)
			{
				float t = this.factor.FindMidFactor(0.75f, 1f);
				this.SetShadeAlpha(0.5f + 0.5f * t);
				shadeRadius = 1.5f - 1.5f * Tween.EaseOut(t);
			}
			// The orbit turns at up to 3 degrees per step, scaled by an ease of twice the
			// progress.
			float spinSpeed = 3f * Tween.EaseOut(this.factor * 2f);
			this.shadeAngle += spinSpeed * this.manager.tStep;
			int shadeIndex = 0;
			foreach (SpriteRenderer spriteRenderer in this.renderShades)
			{
				spriteRenderer.transform.localPosition = Geom.ToVectorDeg(shadeRadius, this.shadeAngle + shadeIndex * 90);
				shadeIndex++;
			}
			// The phase-in sound fires once, on the frame progress crosses 0.75, just as the
			// shades start closing in.
			if (prevFactor < 0.75f && this.factor >= 0.75f)
			{
				this.manager.sfx.PlayEnemyA(this.sfxPhaseIn, 1f, 1f, this.panning);
			}
			// Arrival: the body becomes solid and faces the way posTarget.x points, with negative
			// x giving -1, and the two solid sounds alternate.
			if (this.factor >= 1f)
			{
				this.action = 1;
				this.HideShades();
				this.SetAlpha(1f);
				this.flipflopSolid = !this.flipflopSolid;
				this.manager.sfx.PlayEnemyB(this.flipflopSolid ? this.sfxSolidA : this.sfxSolidB, 1f, 1f, this.panning);
				this.renderBody.transform.localScale = new Vector3((this.posTarget.x < 0f) ? -1f : 1f, 1f, 1f);
				this.Flash(7, Color.white);
				this.bounce.BounceMini();
				this.isPhase = false;
				this.ShowGlows();
				// With hideTimes 3, the first two arrivals leave 2 and 1 and open a 1 s vulnerable
				// stop. The third reaches 0 and starts the mini attack, then returns so the rest
				// of this update doesn't act on the mini attack's fresh action and delay.
				if (this.hideTimes > 0)
				{
					this.hideTimes--;
					if (this.hideTimes <= 0)
					{
						this.srcLoop.Stop();
						this.StartMiniAttack();
						this.CanBeHurt = false;
						return;
					}
					this.CanBeHurt = true;
					this.delay = 1f;
				}
			}
		}
		if (this.action >= 1)
		{
			if (this.hitAlpha < 1f)
			{
				this.hitAlpha.Step(0.05f * this.manager.tStep, 1f);
			}
			this.renderBody.color = new Color(1f, 1f, 1f, this.hitAlpha);
		}
		// The stop lasts 1 s and then hands over to action 2 with a 0.01 s wait; the hover sound
		// starts as the delay crosses 0.1 s.
		if (this.action == 1)
		{
			float prevDelay = this.delay;
			if (this.delay > 0f)
			{
				if (this.delay.Countdown(this.tg))
				{
					this.delay = 0.01f;
					this.action = 2;
				}
			}
			else if (this.hpTillPhase <= 0)
			{
				this.delay = 0.001f;
				this.action = 2;
			}
			if (prevDelay > 0.1f && this.delay <= 0.1f)
			{
				this.manager.sfx.PlayEnemyAttackC(this.sfxHoverStart, 1f, 1f, this.panning);
			}
		}
		// Glide setup: the target lies 7.5 units from the origin in the direction from pos through
		// the origin, turned by 55f.Slingr() and squashed to 65% height, so the boss crosses
		// toward the far side. From (7.5, 0) with no turn the target is (-7.5, 0).
		if (this.action == 2 && this.delay.Countdown(this.tg))
		{
			this.action = 0;
			this.factor = 0f;
			this.CanBeHurt = false;
			this.hidestep = UnityEngine.Random.Range(0.0125f, 0.015f);
			this.posOrig = this.pos;
			float degree = Geom.DegAngle(this.pos, Vector2.zero);
			this.posTarget = Geom.ToVectorDeg(7.5f, degree + 55f.Slingr());
			this.posTarget.y = this.posTarget.y * 0.65f;
			// The sideways push is 5 to 7 units, perpendicular to the path, and a coin flip sends
			// it to either side.
			this.offsetLength = 5f + 2f.Random();
			this.offsetAngle = Geom.DegAngle(this.pos, this.posTarget) + 90f;
			this.ShowShades();
			this.shadeAngle = 360f.Random();
			this.manager.sfx.PlayEnemyAttackB(NumExtensions.StepIndex<AudioClip>(ref this.travelIndex, this.sfxHovers), 1f, 1f, this.panning);
			this.isPhase = true;
			if (100f.Random() < 50f)
			{
				this.offsetAngle += 180f;
			}
		}
		// Retreat after a hurt: the shades fly out and fade over about 20 steps at t of 1. The 3 s
		// delay set on entry counts down meanwhile and is replaced by 1 s when the fade finishes,
		// so the boss waits about 1 s after the shades are gone unless the 3 s runs out first.
		if (this.action == 10)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * this.t, 1f);
				int shadeIndex = 0;
				for (int k = 0; k < this.renderShades.Length; k++)
				{
					this.renderShades[k].transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					this.renderShades[k].color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
				if (this.factor >= 1f)
				{
					this.delay = 1f;
				}
			}
			if (this.delay > 0f && this.delay.Countdown(this.tg))
			{
				// With numShots 2 and no phase shift, the first hurt leaves numShots 1 and adds a
				// hide; a second hurt, or numShots reaching 0, resets numberOfHides to 0. A phase
				// shift resets it at once. Every path starts a new pass and returns.
				this.hideHurts++;
				if (this.isPhaseShift)
				{
					this.numberOfHides = 0;
					this.StartHideAndSeek();
					return;
				}
				this.numShots--;
				if (this.numShots <= 0 || this.hideHurts >= 2)
				{
					this.numberOfHides = 0;
					this.StartHideAndSeek();
					return;
				}
				this.numberOfHides++;
				this.StartHideAndSeek();
				return;
			}
		}
	}
	#endregion
	#region Tennis
	/// <summary>
	/// Starts a tennis round. The boss appears at x = ±5, the side chosen by tennisFlip, at a
	/// random height from 0 to 2; above bossLVL 1 it appears instead 4 units above or below the
	/// player's dodge spot, or a random spot if the player has none. The mayhem shades are detached
	/// from the body and set transparent for UpdateBattle to animate in world space.
	/// </summary>
	private void StartTennis()
	{
		this.HideBody();
		this.renderAura.transform.localScale = Vector3.one;
		this.anim.Play("antiAir");
		Animator[] array = this.animShades;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].Play("antiAir");
		}
		this.attackstate = AntiAttack.Tennis;
		this.missileHits = 0;
		this.pos.x = (this.tennisFlip ? 5f : -5f);
		this.pos.y = 2f.Random();
		this.numTennis = 0;
		if (this.bossLVL > 1)
		{
			if (this.manager.P1.DodgeSpotCurrent != null)
			{
				this.currentSpot = this.manager.P1.DodgeSpotCurrent.GetComponent<DodgeSpot>();
			}
			else
			{
				this.currentSpot = this.level.dodgespots.RandomItem<DodgeSpot>();
			}
			this.tennisVertical = true;
			this.tennisUp = (100f.Random() < 50f);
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
		this.action = 0;
		this.factor = 0f;
		this.isPhase = true;
		this.taunted = false;
		this.CanBeHurt = false;
		this.isShadeMayhem = true;
		// The body faces +1 on the right half and -1 on the left.
		this.renderBody.transform.localScale = new Vector3((this.pos.x > 0f) ? 1f : -1f, 1f, 1f);
		this.manager.sfx.PlayEnemyB(this.sfxTennisPhaseIn, 1f, 2f, this.panning);
		this.ShowShades();
		foreach (SpriteRenderer spriteRenderer in this.renderMayhem)
		{
			spriteRenderer.transform.parent = null;
			spriteRenderer.transform.localScale = Vector3.one;
			spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
			spriteRenderer.enabled = true;
		}
	}
	/// <summary>
	/// Each round fades in (action 0), charges (1), fires and stays hurtable (2), then fades out
	/// and repositions (3). The volley's last shot, or a hurt, goes to the retreat (10) instead,
	/// which restarts tennis.
	/// </summary>
	private void UpdateTennis()
	{
		// Vertical rounds follow the spot's y every frame, so the boss tracks a moving spot while
		// keeping the x it started at.
		if (this.tennisVertical)
		{
			if (this.tennisUp)
			{
				this.pos.y = this.currentSpot.transform.position.y + this.tennisVerticalLength;
			}
			else
			{
				this.pos.y = this.currentSpot.transform.position.y - this.tennisVerticalLength;
			}
		}
		// The fade-in takes about 20 steps while the aura ring shrinks from scale 4 to 1; at full
		// opacity a mini hole is made on the body and the charge lasts 1.75 s.
		if (this.action == 0)
		{
			this.factor.Step(0.05f * this.t, 1f);
			this.renderAura.enabled = true;
			float ringScale = 4f - 3f * Tween.EaseOut(this.factor);
			this.renderAura.transform.localScale = new Vector3(ringScale, ringScale, 1f);
			float auraAlpha = 1f * this.factor;
			this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);
			this.renderBody.color = new Color(1f, 1f, 1f, this.factor);
			this.renderBody.enabled = true;
			if (this.factor >= 1f)
			{
				this.ShowBody();
				this.ShowGlows();
				this.Flash(7, Color.white);
				this.bounce.BounceMini();
				this.renderBody.color = new Color(1f, 1f, 1f, 1f);
				this.action = 1;
				this.anim.Play("antiAirCharge", 0, 0f);
				this.blackholeMini = GameObject.Instantiate<BlackHole>(this.PreBlackHole, this.chargeSpot.transform.localPosition, Quaternion.identity);
				this.blackholeMini.manager = this.manager;
				this.blackholeMini.Appear(2f);
				this.blackholeMini.SetMini();
				this.blackholeMini.SetDepth(2000);
				this.blackholeMini.DisableMove = true;
				this.blackholeMini.transform.parent = this.renderBody.transform;
				this.delay = 1.75f;
				this.manager.sfx.PlaySFXC(this.sfxChargeShoot, 1f, 1f, this.panning);
			}
		}
		if (this.action == 1)
		{
			float prevDelay = this.delay;
			if (this.delay.Countdown(this.tg))
			{
				this.action = 2;
				this.delay = 1.25f;
				if (this.bossLVL >= 2)
				{
					this.delay = 1f;
				}
				// Shots aim toward the middle: 180° from the right side (x > 0) and 0° from the
				// left, while vertical rounds fire 270° from above and 90° from below. Each of
				// these is above -1, so ShootBlackHole uses it instead of aiming at the player.
				float forceAngle = 0f;
				if (this.pos.x > 0f)
				{
					forceAngle = 180f;
				}
				if (this.tennisVertical)
				{
					forceAngle = (this.tennisUp ? 270f : 90f);
				}
				this.ShootBlackHole(forceAngle);
				this.SplashAuraFX();
				this.HideGlows();
				this.CanBeHurt = true;
				this.isPhase = false;
				this.shootFactor = 0f;
			}
			// The shot sound plays 0.15 s before firing, alternating between A and B.
			if (this.delay <= 0.15f && prevDelay > 0.15f)
			{
				this.flipflopAttackSFX = !this.flipflopAttackSFX;
				this.manager.sfx.PlayEnemyAttackB(this.flipflopAttackSFX ? this.sfxShootA : this.sfxShootB, 1f, 1f, this.panning);
			}
		}
		// The aura ring grows from scale 1 to 8 and fades from 0.75 as shootFactor runs to 1. The
		// vulnerable window is 1.25 s, or 1 s at bossLVL 2.
		if (this.action == 2)
		{
			this.shootFactor.Step(0.05f * this.manager.tStep, 1f);
			float ringScale = 1f + 7f * Tween.EaseOut(Tween.EaseOut(this.shootFactor));
			float auraAlpha = 0.75f - 0.75f * Tween.EaseOut(this.shootFactor);
			this.renderAura.transform.localScale = new Vector3(ringScale, ringScale, 1f);
			this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);
			if (this.delay.Countdown(this.tg))
			{
				this.numTennis++;
				// At bossLVL 2 the volley ends after 3 shots, otherwise after 8; bossLVL above 1
				// is the same as 2 here, since it never goes past 2.
				if ((this.bossLVL >= 2 && this.numTennis >= 3) || (this.bossLVL > 1 && this.numTennis >= 4) || (this.bossLVL <= 1 && this.numTennis >= 8))
				{
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiAir");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiAir");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.HideBody();
					this.manager.sfx.PlayEnemyAttackC(this.sfxHoverStart, 1f, 1f, this.panning);
					this.isShadeMayhem = false;
					// The mayhem shades go back under the body, transparent and unflipped, so the
					// next StartTennis can detach them again.
					SpriteRenderer[] renderMayhem = this.renderMayhem;
					foreach (SpriteRenderer spriteRenderer in renderMayhem)
					{
						spriteRenderer.enabled = false;
						spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
						spriteRenderer.transform.parent = this.renderBody.transform;
						spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
						spriteRenderer.flipX = false;
					}
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer2 = renderShades[i];
						spriteRenderer2.enabled = true;
						spriteRenderer2.color = new Color(1f, 1f, 1f, 1f);
						spriteRenderer2.transform.parent = this.renderBody.transform;
					}
				}
				else
				{
					// Otherwise the arm drops and action 3 fades the body out before the next
					// round.
					this.CanBeHurt = false;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiAir");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiAir");
					}
					this.factor = 0f;
					this.action = 3;
					this.isPhase = true;
				}
			}
		}
		// The fade-out takes about 20 steps; a final boss ends here after its first shot.
		if (this.action == 3 && this.factor < 1f)
		{
			this.factor.Step(0.05f * this.t, 1f);
			this.renderBody.color = new Color(1f, 1f, 1f, 1f - this.factor);
			if (this.factor >= 1f)
			{
				if (this.isFinal)
				{
					this.EndFinalPhase();
				}
				else
				{
					// Above bossLVL 1 rounds alternate between a side round, flipping sides each
					// time, and a vertical round on the player's current spot; below that the boss
					// only swaps sides.
					if (this.bossLVL > 1)
					{
						this.tennisVertical = !this.tennisVertical;
						if (!this.tennisVertical)
						{
							this.tennisFlip = !this.tennisFlip;
							this.pos.x = (this.tennisFlip ? 5f : -5f);
							this.pos.y = 2f.Random();
							this.renderBody.transform.localScale = new Vector3((this.pos.x > 0f) ? 1f : -1f, 1f, 1f);
						}
						else
						{
							if (this.manager.P1.DodgeSpotCurrent != null)
							{
								this.currentSpot = this.manager.P1.DodgeSpotCurrent.GetComponent<DodgeSpot>();
							}
							else
							{
								this.currentSpot = this.level.dodgespots.RandomItem<DodgeSpot>();
							}
							this.tennisVertical = true;
							this.tennisUp = (100f.Random() < 50f);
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
						this.pos.x = (this.tennisFlip ? 5f : -5f);
						this.pos.y = 2f.Random();
						this.renderBody.transform.localScale = new Vector3((this.pos.x > 0f) ? 1f : -1f, 1f, 1f);
					}
					this.manager.sfx.PlayEnemyB(this.sfxTennisPhaseIn, 1f, 2f, this.panning);
					this.action = 0;
					this.factor = 0f;
					this.isPhase = true;
					this.taunted = false;
					this.CanBeHurt = false;
					this.ShowShades();
				}
			}
		}
		// Same retreat timing as hide-and-seek: the 3 s delay is replaced by 1 s once the shades
		// have faded, then a new tennis round starts.
		if (this.action == 10)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * this.t, 1f);
				int shadeIndex = 0;
				foreach (SpriteRenderer spriteRenderer3 in this.renderShades)
				{
					spriteRenderer3.transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					spriteRenderer3.color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
				if (this.factor >= 1f)
				{
					this.delay = 1f;
				}
			}
			if (this.delay > 0f && this.delay.Countdown(this.tg))
			{
				this.tennisTimes++;
				this.StartTennis();
				return;
			}
		}
	}
	#endregion
	#region Platform
	/// <summary>
	/// Starts a duel on a dodge spot. The boss stands visible and hurtable on a random spot; if
	/// that is the player's spot it switches to dodgespots[1] when the pick is on the left half,
	/// else to dodgespots[0]. It stays for 10 s of deltatime and then vanishes into tennis.
	/// </summary>
	private void StartPlatform()
	{
		this.CanBeHurt = true;
		this.currentSpot = this.level.dodgespots.RandomItem<DodgeSpot>();
		PlayerBase p = this.manager.P1;
		if (this.currentSpot.gameObject == p.DodgeSpotCurrent)
		{
			if (this.currentSpot.transform.position.x < 0f)
			{
				this.currentSpot = this.level.dodgespots[1];
			}
			else
			{
				this.currentSpot = this.level.dodgespots[0];
			}
		}
		this.action = 0;
		this.factor = 0f;
		this.delay = 10f;
		this.blockDelay = 1000f;
		this.manager.sfx.PlayEnemyB(this.sfxTennisPhaseIn, 1f, 2f, this.panning);
		this.manager.sfx.PlayEnvironmentAOneShot(this.sfxSpawnBats, 1f, 1f, 0f);
		// isStanding stops the hover bob in Update.
		this.isStanding = true;
		this.anim.Play("antiStand", 0, 0f);
		this.attackstate = AntiAttack.Platform;
		this.missileHits = 0;
		this.HideShades();
		this.SetAlpha(1f);
		this.ShowBody();
		this.ShowGlows();
		this.renderAura.transform.localScale = Vector3.one;
		this.taunted = false;
		this.renderBody.transform.localScale = new Vector3((this.currentSpot.transform.position.x < 0f) ? -1f : 1f, 1f, 1f);
		// The shades return under the body, since scatter leaves them unparented.
		foreach (SpriteRenderer spriteRenderer in this.renderShades)
		{
			spriteRenderer.transform.parent = this.renderBody.transform;
		}
		this.Flash(7, Color.white);
		this.bounce.BounceMini();
		this.isPhase = false;
	}
	/// <summary>
	/// Keeps the boss 0.07 above its spot, and when the player moves onto that spot jumps away to
	/// the other one: a dodge triggers an arcing hop (action 1) and a jump triggers a straight dash
	/// (action 2).
	/// </summary>
	private void UpdatePlatform()
	{
		this.pos = this.currentSpot.transform.position + new Vector3(0f, 0.07f, 0f);
		this.sublteGlowFactor += 0.035f;
		float glowAlpha = 1f - 0.25f * Tween.EaseInOut(this.sublteGlowFactor);
		this.renderBody.color = new Color(1f, 1f, 1f, glowAlpha);
		PlayerBase p = this.manager.P1;
		if (this.hitAlpha < 1f)
		{
			this.hitAlpha.Step(0.05f, 1f);
		}
		this.renderBody.color = new Color(1f, 1f, 1f, this.hitAlpha);
		if (this.action == 0)
		{
			// A dodge onto the boss's spot picks the other spot by the same left/right rule as
			// StartPlatform and starts a hop from the current pos.
			if (p.pstate == PlayerState.Dodge && this.currentSpot.gameObject == p.DodgeSpotCurrent)
			{
				this.action = 1;
				this.factor = 0f;
				this.dodgePos = this.pos;
				this.anim.Play("antiJump", 0, 0f);
				this.manager.sfx.PlayImpactB(this.sfxJumps.RandomItem<AudioClip>(), 1f, 1f, 0f);
				if (this.currentSpot.transform.position.x < 0f)
				{
					this.currentSpot = this.level.dodgespots[1];
				}
				else
				{
					this.currentSpot = this.level.dodgespots[0];
				}
			}
			if (p.pstate == PlayerState.Jump && this.currentSpot.gameObject == p.DodgeSpotCurrent)
			{
				this.action = 2;
				this.factor = 0f;
				this.dodgePos = this.pos;
				this.anim.Play("antiJump", 0, 0f);
				this.manager.sfx.PlayImpactB(this.sfxJumps.RandomItem<AudioClip>(), 1f, 1f, 0f);
				if (this.currentSpot.transform.position.x < 0f)
				{
					this.currentSpot = this.level.dodgespots[1];
				}
				else
				{
					this.currentSpot = this.level.dodgespots[0];
				}
			}
		}
		// The hop moves toward the new spot at 0.05 per step, about 20 steps, lifted by jumpHeight
		// times EaseOut of twice the progress. factor is added to rather than stepped, so it can
		// pass 1, and pos is snapped to the spot on landing.
		if (this.action == 1)
		{
			this.factor += 0.05f * this.t;
			Vector2 hopStart = this.dodgePos;
			Vector2 hopEnd = this.currentSpot.transform.position;
			Vector2 hopPos = hopStart + (hopEnd - hopStart) * this.factor;
			hopPos.y += this.jumpHeight * Tween.EaseOut(this.factor * 2f);
			this.pos = hopPos;
			if (this.factor >= 1f)
			{
				this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxLandJump.RandomItem<AudioClip>(), 1f, 1f, 0f);
				this.action = 0;
				this.doubleJump = false;
				this.backflip = false;
				this.pos = this.currentSpot.transform.position;
				this.anim.Play("antiStand");
				base.transform.eulerAngles = new Vector3(0f, 0f, 0f);
				this.jumpStep = 0.035f;
				this.jumpHeight = 2.5f;
				// After landing the body faces +1 on the right half and -1 on the left.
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
		// The dash is a straight line at 0.065 per step, about 16 steps.
		if (this.action == 2)
		{
			this.factor += 0.065f * this.t;
			Vector2 dashStart = this.dodgePos;
			Vector2 dashEnd = this.currentSpot.transform.position;
			this.pos = dashStart + (dashEnd - dashStart) * this.factor;
			if (this.factor >= 1f)
			{
				this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxLandJump.RandomItem<AudioClip>(), 1f, 1f, 0f);
				this.action = 0;
				this.doubleJump = false;
				this.backflip = false;
				this.pos = this.currentSpot.transform.position;
				this.anim.Play("antiStand");
				base.transform.eulerAngles = new Vector3(0f, 0f, 0f);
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
		// The stay timer counts deltatime and stops during action 10; a hurt shortens it to 0.15
		// s. On expiry the boss vanishes into its shades.
		if (this.delay > 0f && this.action != 10)
		{
			this.delay -= this.manager.deltatime;
			if (this.delay <= 0f)
			{
				this.action = 10;
				this.factor = 0f;
				this.delay = 1f;
				this.manager.sfx.PlayEnemyAttackC(this.sfxVanishElevator, 1f, 1f, 0f);
				this.HideBody();
				this.CanBeHurt = false;
				SpriteRenderer[] renderShades = this.renderShades;
				foreach (SpriteRenderer spriteRenderer in renderShades)
				{
					spriteRenderer.enabled = true;
					spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
				}
				this.anim.Play("antiAir");
				Animator[] array = this.animShades;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].Play("antiAir");
				}
			}
		}
		if (this.action == 10)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * this.t, 1f);
				int shadeIndex = 0;
				foreach (SpriteRenderer spriteRenderer2 in this.renderShades)
				{
					spriteRenderer2.transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					spriteRenderer2.color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
			}
			// After 1 s the duel hands over to tennis and restores numShots to 2 and hideHurts to
			// 0.
			if (this.delay.Countdown(this.tg))
			{
				this.StartTennis();
				this.returnToHideAndSeek = true;
				this.numShots = 2;
				this.hideHurts = 0;
			}
		}
	}
	#endregion
	#region Scatter
	/// <summary>
	/// Starts the ring attack, with the first four shades unparented so they can be placed in world
	/// space. With skipPhaseOut the boss goes straight to action 1, hurtable, transparent and
	/// laughing; without it, action 0 first throws the shades out of the body. numScatters and the
	/// ring factor restart at 0, and the fly loop starts silent because UpdateScatter sets its
	/// volume from the ring factor.
	/// </summary>
	private void StartScatter(bool skipPhaseOut)
	{
		this.SetAlpha(0f);
		this.numScatters = 0;
		this.scatterMaxSpeed = 2.5f;
		this.attackstate = AntiAttack.Scatter;
		this.missileHits = 0;
		this.action = 0;
		this.factor = 0f;
		this.isPhase = true;
		this.taunted = false;
		this.scatterFactor = 0f;
		if (this.isFirstScatter)
		{
			this.delay = 3f;
			this.isFirstScatter = false;
		}
		else
		{
			this.delay = 3f;
		}
		this.CanBeHurt = false;
		this.scatterRetract = false;
		this.HideBody();
		this.renderAura.enabled = false;
		this.srcLoop.clip = this.sfxFlyLoop;
		this.srcLoop.volume = 0f;
		this.srcLoop.Play();
		foreach (SpriteRenderer spriteRenderer in this.renderShades)
		{
			spriteRenderer.enabled = true;
			spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
			spriteRenderer.transform.parent = null;
		}
		this.anim.Play("antiAir");
		Animator[] array = this.animShades;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].Play("antiAir");
		}
		if (skipPhaseOut)
		{
			this.action = 1;
			this.ShowBody();
			this.renderBody.color = new Color(1f, 1f, 1f, 0f);
			this.isPhase = false;
			this.CanBeHurt = true;
			this.manager.sfx.PlayOneShot(this.sfxLaughs.RandomItem<AudioClip>(), 1f);
			foreach (SpriteRenderer spriteRenderer2 in this.renderShades)
			{
				spriteRenderer2.color = new Color(1f, 1f, 1f, 0f);
			}
		}
	}
	/// <summary>
	/// Runs the ring: it closes in (scatterFactor 0→1), the boss charges and fires at the player
	/// three times, then the ring opens back out and the attack restarts, or ends for a final boss.
	/// A hurt sets scatterRetract, which opens the ring early.
	/// </summary>
	private void UpdateScatter()
	{
		// Bats arrive one cluster at a time from a diagonal 10 units out, the first after 0.5 s
		// and each later one 1 s after the previous cluster is gone.
		if (this.batDelay > 0f && this.batCluster == null)
		{
			this.batDelay -= this.manager.deltatime;
			if (this.batDelay <= 0f)
			{
				this.batCluster = this.level.CreateDarkBats(Geom.ToVectorDeg(10f, 45f + 90f * 4.Random()), 1, true, 3.696f, -1);
				this.batDelay = 1f;
			}
		}
		// Phase-out: the shades fly out of the body over about 20 steps, then the ring starts with
		// the boss hurtable.
		if (this.action == 0)
		{
			this.factor.Step(0.05f * this.t, 1f);
			int shadeIndex = 0;
			foreach (SpriteRenderer spriteRenderer in this.renderShades)
			{
				spriteRenderer.transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
				spriteRenderer.color = new Color(1f, 1f, 1f, 1f - this.factor);
				shadeIndex++;
			}
			if (this.factor >= 1f)
			{
				this.action = 1;
				this.scatterFactor = 0f;
				this.factor = 0f;
				this.delay = 3f;
				this.manager.sfx.PlayEnemyAttackC(this.sfxLaughs.RandomItem<AudioClip>(), 1f, 1f, 0f);
				this.ShowBody();
				this.renderBody.color = new Color(1f, 1f, 1f, 0f);
				this.isPhase = false;
				this.CanBeHurt = true;
			}
		}
		if (this.action >= 1)
		{
			// The ring opens at 0.025 per step and closes at 0.035; the loop volume follows it at
			// 65%.
			if (this.scatterRetract)
			{
				this.scatterFactor.Step(0.025f * this.t, 0f);
			}
			else
			{
				this.scatterFactor.Step(0.035f * this.t, 1f);
			}
			this.srcLoop.volume = this.scatterFactor * 0.65f;
			// Radius is 15 at scatterFactor 0 and 6 at 1, plus up to 0.25 of wobble, and y is
			// scaled by 0.75, so at full closure the ring is about 12 wide and 9 tall.
			float ringRadius = 15f - 9f * Tween.EaseOut(this.scatterFactor);
			this.pos = Geom.ToVectorDeg(ringRadius + 0.25f * Tween.EaseInOut(this.scatterOffsetFactor), this.scatterDir);
			this.pos.y = this.pos.y * 0.75f;
			if (this.action != 10)
			{
				// While waiting in action 1 the body's alpha steps toward half the ring factor,
				// the same as the shades, so opacity doesn't tell them apart; from charging on it
				// rises to the full ring factor.
				if (this.action <= 1)
				{
					Color color = this.renderBody.color;
					color.a.Step(0.05f, this.scatterFactor * 0.5f);
					this.renderBody.color = color;
				}
				else
				{
					Color color = this.renderBody.color;
					color.a.Step(0.05f, this.scatterFactor);
					this.renderBody.color = color;
				}
			}
			this.renderBody.transform.localScale = new Vector3((this.pos.x > 0f) ? 1f : -1f, 1f, 1f);
			float pan = this.pos.x / 10f;
			this.srcLoop.panStereo = pan.Clamp(-1f, 1f);
			// The first four shades sit 72° apart after the boss, so five figures share the ring
			// at equal spacing; each has its own wobble phase, 0.2 further on.
			for (int i = 0; i < 4; i++)
			{
				SpriteRenderer spriteRenderer2 = this.renderShades[i];
				Vector2 shadePos = Geom.ToVectorDeg(ringRadius + 0.25f * Tween.EaseInOut(this.scatterOffsetFactor + 0.2f * (i + 1)), this.scatterDir + 72f * (i + 1));
				spriteRenderer2.transform.position = new Vector3(shadePos.x, shadePos.y * 0.75f);
				spriteRenderer2.color = new Color(1f, 1f, 1f, this.scatterFactor * 0.5f);
				float facing = (spriteRenderer2.transform.position.x > 0f) ? 1f : -1f;
				spriteRenderer2.transform.localScale = new Vector3(facing, 1f, 1f);
			}
			// When a retract has fully opened the ring, a final boss ends; otherwise action 10
			// waits 1.5 s and restarts the ring. The action != 10 test keeps this from re-running
			// during that wait.
			if (this.scatterRetract && this.scatterFactor <= 0f && this.action != 10)
			{
				if (this.isFinal)
				{
					this.EndFinalPhase();
				}
				else
				{
					this.action = 10;
					this.delay = 1.5f;
					this.factor = 0f;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiAir");
					this.renderAura.enabled = false;
				}
			}
		}
		// The 3 s wait pauses while retracting. When it runs out a mini hole is made on the body
		// and the charge lasts 2 s, with the boss not hurtable.
		if (this.action == 1)
		{
			if (!this.scatterRetract)
			{
				this.delay -= this.manager.deltatime;
			}
			if (this.delay <= 0f)
			{
				this.action = 2;
				this.anim.Play("antiAirCharge", 0, 0f);
				this.isPhase = true;
				this.CanBeHurt = false;
				this.renderAura.enabled = true;
				this.renderAura.color = new Color(1f, 1f, 1f, 0f);
				this.renderAura.transform.localScale = Vector3.one;
				this.blackholeMini = GameObject.Instantiate<BlackHole>(this.PreBlackHole, this.chargeSpot.transform.localPosition, Quaternion.identity);
				this.blackholeMini.manager = this.manager;
				this.blackholeMini.Appear(2f);
				this.blackholeMini.SetMini();
				this.blackholeMini.SetDepth(2000);
				this.blackholeMini.DisableMove = true;
				this.blackholeMini.transform.parent = this.renderBody.transform;
				this.delay = 2f;
			}
		}
		if (this.action == 2)
		{
			float prevDelay = this.delay;
			float auraAlpha = this.renderAura.color.a;
			auraAlpha.Step(0.05f * this.t, 1f);
			this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);
			// While charging the orbit slows toward a stop by 0.01 per frame, and it recovers at
			// the same rate otherwise.
			this.scatterSlowdownFactor.Step(0.01f, 0f);
			// On firing the shot aims at the player, the boss is hurtable for 1 s, and the next
			// orbit starts 0.25 to 0.75 faster.
			if (this.delay.Countdown(this.tg))
			{
				this.action = 3;
				this.delay = 1f;
				this.ShootBlackHole(-1f);
				this.SplashAuraFX();
				this.CanBeHurt = true;
				this.isPhase = false;
				this.shootFactor = 0f;
				this.scatterSpeedBonus = 0.25f + 0.5f.Random();
			}
			// The charge sound plays 0.25 s into the charge and the shot sound 0.15 s before
			// firing.
			if (this.delay <= 1.75f && prevDelay > 1.75f)
			{
				this.manager.sfx.PlayEnemyAttackB(this.sfxChargeShoot, 1f, 1f, this.panning);
			}
			if (this.delay <= 0.15f && prevDelay > 0.15f)
			{
				this.flipflopAttackSFX = !this.flipflopAttackSFX;
				this.manager.sfx.PlayEnemyAttackB(this.flipflopAttackSFX ? this.sfxShootA : this.sfxShootB, 1f, 1f, this.panning);
			}
		}
		else
		{
			this.scatterSlowdownFactor.Step(0.01f, 1f);
		}
		if (this.action == 3)
		{
			this.shootFactor.Step(0.05f * this.manager.tStep, 1f);
			float ringScale = 1f + 7f * Tween.EaseOut(Tween.EaseOut(this.shootFactor));
			float auraAlpha = 0.75f - 0.75f * Tween.EaseOut(this.shootFactor);
			this.renderAura.transform.localScale = new Vector3(ringScale, ringScale, 1f);
			this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);
			// After the 1 s window the third shot, or any shot of a final boss, starts the
			// retract; otherwise the 3 s wait starts again.
			if (this.delay.Countdown(this.tg))
			{
				this.HideArm();
				this.aimIndex = -1;
				this.anim.Play("antiAir");
				this.renderAura.enabled = false;
				this.bounce.SetBounce(BounceType.MiniSoft);
				this.numScatters++;
				if (this.numScatters >= 3 || this.isFinal)
				{
					this.scatterRetract = true;
					this.CanBeHurt = false;
				}
				else
				{
					this.factor = 0f;
					this.delay = 3f;
					this.action = 1;
				}
			}
		}
		if (this.action == 10 && this.delay.Countdown(this.tg))
		{
			this.StartScatter(true);
			this.manager.sfx.PlayEnemyAttackC(this.sfxLaughs.RandomItem<AudioClip>(), 1f, 1f, 0f);
			this.scatterReverse = !this.scatterReverse;
		}
		// Orbit speed starts at scatterMaxSpeed plus the bonus and eases toward 0.25 degrees per
		// step with scatterPaceFactor; for example 2.5 plus 0.5 gives 3 at the start. The slowdown
		// factor scales it, and retracting freezes the orbit.
		if (!this.scatterRetract)
		{
			this.scatterOffsetFactor += 0.035f * this.t;
			this.scatterPaceFactor += 0.01f * this.t;
			float startSpeed = this.scatterMaxSpeed + this.scatterSpeedBonus;
			float orbitSpeed = startSpeed + (0.25f - startSpeed) * Tween.EaseInOut(this.scatterPaceFactor);
			this.scatterDir += orbitSpeed * this.t * this.scatterSlowdownFactor;
		}
	}
	/// <summary>
	/// Ends a final-boss round without the death sequence: only base.Defeat runs, the holes are
	/// cleared and the boss is destroyed at once. The mayhem and shade renderers are reparented to
	/// the body first so Destroy removes them with it instead of leaving them in the scene.
	/// </summary>
	private void EndFinalPhase()
	{
		base.Defeat();
		this.ClearBlackHoles();
		if (this.blackhole != null)
		{
			this.blackhole.gameObject.SetActive(false);
		}
		foreach (SpriteRenderer spriteRenderer in this.renderMayhem)
		{
			spriteRenderer.transform.parent = this.renderBody.transform;
		}
		foreach (SpriteRenderer spriteRenderer2 in this.renderShades)
		{
			spriteRenderer2.transform.parent = this.renderBody.transform;
		}
		this.manager.RemoveAimable(this);
		UnityEngine.Object.Destroy(base.gameObject);
	}
	#endregion
	#region Mini_Attack
	/// <summary>
	/// Starts the charged shot that ends each hide-and-seek pass: hideTimes back to 3, hpTillPhase
	/// to 30, a 2 s charge with a new mini hole on the body, and aimIndex -1 so the shot's arm
	/// animation plays.
	/// </summary>
	private void StartMiniAttack()
	{
		this.hideTimes = 3;
		this.hpTillPhase = 30;
		this.delay = 2f;
		this.action = 0;
		this.attackstate = AntiAttack.MiniAttack;
		this.missileHits = 0;
		this.anim.Play("antiAirCharge", 0, 0f);
		this.aimIndex = -1;
		this.isPhase = true;
		this.blackholeMini = GameObject.Instantiate<BlackHole>(this.PreBlackHole, this.chargeSpot.transform.localPosition, Quaternion.identity);
		this.blackholeMini.manager = this.manager;
		this.blackholeMini.Appear(2f);
		this.blackholeMini.SetMini();
		this.blackholeMini.SetDepth(2000);
		this.blackholeMini.DisableMove = true;
		this.blackholeMini.transform.parent = this.renderBody.transform;
	}
	/// <summary>
	/// Charge (action 0), fire and stay hurtable (1), vanish (2), or retreat after a hurt (10).
	/// Vanish and retreat both lead back to hide-and-seek, with numShots deciding whether
	/// numberOfHides grows or resets.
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
		// Sounds play 0.25 s into the 2 s charge and 0.15 s before firing; the shot aims at the
		// player.
		if (this.action == 0)
		{
			float prevDelay = this.delay;
			if (this.delay.Countdown(this.tg))
			{
				this.action = 1;
				this.delay = 1f;
				if (this.isFinal)
				{
					this.delay = 2f;
				}
				this.ShootBlackHole(-1f);
				this.SplashAuraFX();
				this.CanBeHurt = true;
				this.isPhase = false;
				this.shootFactor = 0f;
				this.HideGlows();
			}
			if (this.delay <= 1.75f && prevDelay > 1.75f)
			{
				this.manager.sfx.PlayEnemyAttackB(this.sfxChargeShoot, 1f, 1f, this.panning);
			}
			if (this.delay <= 0.15f && prevDelay > 0.15f)
			{
				this.flipflopAttackSFX = !this.flipflopAttackSFX;
				this.manager.sfx.PlayEnemyAttackB(this.flipflopAttackSFX ? this.sfxShootA : this.sfxShootB, 1f, 1f, this.panning);
			}
		}
		// The boss stays hurtable for 1 s, or 2 s if final, while the aura ring expands; then bats
		// spawn at the boss unless it is final or dead, and the boss turns into shades.
		if (this.action == 1)
		{
			this.shootFactor.Step(0.05f * this.manager.tStep, 1f);
			float ringScale = 1f + 7f * Tween.EaseOut(Tween.EaseOut(this.shootFactor));
			float auraAlpha = 0.75f - 0.75f * Tween.EaseOut(this.shootFactor);
			this.renderAura.transform.localScale = new Vector3(ringScale, ringScale, 1f);
			this.renderAura.color = new Color(1f, 1f, 1f, auraAlpha);
			if (this.delay.Countdown(this.tg))
			{
				this.CanBeHurt = false;
				if (!this.isFinal && this.hp > 0f)
				{
					this.level.CreateDarkBats(this.transform.position, 0, true, 0.5f, -1);
				}
				this.HideArm();
				this.aimIndex = -1;
				this.anim.Play("antiAir");
				this.renderAura.color = new Color(1f, 1f, 1f, 0.75f);
				this.renderAura.transform.localScale = Vector3.one;
				this.factor = 0f;
				this.delay = 1f;
				this.action = 2;
				this.bounce.SetBounce(BounceType.MiniSoft);
				this.isPhase = true;
				this.manager.sfx.PlayEnemyAttackC(this.sfxHoverStart, 1f, 1f, this.panning);
				this.HideBody();
				SpriteRenderer[] renderShades = this.renderShades;
				for (int i = 0; i < renderShades.Length; i++)
				{
					SpriteRenderer spriteRenderer = renderShades[i];
					spriteRenderer.enabled = true;
					spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
				}
			}
		}
		// The 1 s delay runs alongside the 20-step shade fade. A final boss ends; otherwise
		// numShots drops, and at 0 or below numberOfHides resets to 0, else it grows by 1.
		if (this.action == 2)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * this.t, 1f);
				int shadeIndex = 0;
				for (int i = 0; i < this.renderShades.Length; i++)
				{
					this.renderShades[i].transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					this.renderShades[i].color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
			}
			if (this.delay.Countdown(this.tg))
			{
				if (this.isFinal)
				{
					this.EndFinalPhase();
				}
				else
				{
					this.numShots--;
					if (this.numShots <= 0)
					{
						if (this.isPhaseShift)
						{
							this.numberOfHides = 0;
							this.StartHideAndSeek();
						}
						else
						{
							this.numberOfHides = 0;
							this.StartHideAndSeek();
						}
					}
					else
					{
						this.numberOfHides++;
						this.StartHideAndSeek();
					}
				}
			}
		}
		// Retreat after a hurt, timed as in hide-and-seek: about 1 s after the shades have faded.
		if (this.action == 10)
		{
			if (this.factor < 1f)
			{
				this.factor.Step(0.05f * this.t, 1f);
				int shadeIndex = 0;
				for (int i = 0; i < this.renderShades.Length; i++)
				{
					this.renderShades[i].transform.localPosition = Geom.ToVectorDeg(2f * Tween.EaseIn(this.factor), 90 * shadeIndex);
					this.renderShades[i].color = new Color(1f, 1f, 1f, 1f - this.factor);
					shadeIndex++;
				}
				if (this.factor >= 1f)
				{
					this.delay = 1f;
				}
			}
			if (this.delay > 0f && this.delay.Countdown(this.tg))
			{
				this.hideHurts++;
				if (this.isPhaseShift)
				{
					this.numberOfHides = 0;
					this.StartHideAndSeek();
					return;
				}
				this.numShots--;
				if (this.numShots <= 0 || this.hideHurts >= 2)
				{
					this.numberOfHides = 0;
					this.StartHideAndSeek();
					return;
				}
				this.numberOfHides++;
				this.StartHideAndSeek();
				return;
			}
		}
	}
	#endregion
	#region Blackholes
	/// <summary>
	/// Fires the charging mini hole, so blackholeMini must be set on entry. A forceAngle above -1
	/// fixes the direction, 0° included, and anything else aims at the player. The arm sprite
	/// follows the main axis of the aim, the body faces the target, and the hole is moved to the
	/// arm tip before its launch angle is taken from there. Ownership then moves from blackholeMini
	/// to blackholeMiniShot.
	/// </summary>
	private void ShootBlackHole(float forceAngle = -1f)
	{
		Vector3 target = Vector3.zero;
		bool aimRight = false;
		Vector3 aimDir = target;
		if (forceAngle > -1f)
		{
			Vector2 forcedDir = Geom.ToVectorDeg(1f, forceAngle);
			target = this.shoulderPoint.transform.position.XY() + forcedDir;
			aimRight = (target.x > this.shoulderPoint.transform.position.x);
			if (aimRight)
			{
				this.renderBody.transform.localScale = new Vector3(-1f, 1f, 1f);
			}
			else
			{
				this.renderBody.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			aimDir = forcedDir;
		}
		else
		{
			target = this.level.P1.transform.position;
			aimRight = (target.x > this.shoulderPoint.transform.position.x);
			if (aimRight)
			{
				this.renderBody.transform.localScale = new Vector3(-1f, 1f, 1f);
			}
			else
			{
				this.renderBody.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			aimDir = target - this.shoulderPoint.transform.position;
		}
		// The side arm is used when horizontal distance wins; an aim of (3, -1) picks side and (1,
		// -3) picks down.
		if (Mathf.Abs(aimDir.x) > Mathf.Abs(aimDir.y))
		{
			this.ShowArmSide();
		}
		else if (target.y > this.shoulderPoint.transform.position.y)
		{
			this.ShowArmUp();
		}
		else
		{
			this.ShowArmDown();
		}
		float angle = Geom.DegAngle(this.shoulderPoint.transform.position, target);
		// When the target is not to the right, the arm is turned a further 180°.
		if (aimRight)
		{
			this.armCurrent.transform.eulerAngles = new Vector3(0f, 0f, angle);
		}
		else
		{
			this.armCurrent.transform.eulerAngles = new Vector3(0f, 0f, angle + 180f);
		}
		// renderArm follows the new arm so later flashes reach it.
		this.renderArm = this.armCurrent.GetComponent<SpriteRenderer>();
		this.blackholeMini.SetPos(this.pointCurrent.transform.position);
		float launchAngle = Geom.DegAngle(this.blackholeMini.transform.position, this.level.P1.transform.position);
		if (forceAngle > -1f)
		{
			launchAngle = forceAngle;
		}
		this.shake.SetShake(0.06f, 0.06f, true, 0.02f, 0.02f);
		this.bounce.SetBounce(BounceType.MiniSoft);
		this.blackholeMiniShot = this.blackholeMini;
		float pan = this.blackholeMini.transform.position.x / 10f;
		this.srcBlackholeLoop.panStereo = pan.Clamp(-1f, 1f);
		this.blackholeVol = 1.2f;
		this.srcBlackholeLoop.volume = this.blackholeVol.Clamp(0f, 1f);
		this.srcBlackholeLoop.clip = this.sfxBlackholeLoop;
		this.srcBlackholeLoop.Play();
		this.blackholeMini.Launch(0.01f, launchAngle);
		this.blackholeMini = null;
	}
	#endregion
	#region Appear_Fade
	/// <summary>
	/// Sets the same alpha on body, aura and glows, leaving their enabled state alone.
	/// </summary>
	private void SetAlpha(float a)
	{
		this.renderBody.color = new Color(1f, 1f, 1f, a);
		this.renderAura.color = new Color(1f, 1f, 1f, a);
		SpriteRenderer[] renderGlows = this.renderGlows;
		for (int i = 0; i < renderGlows.Length; i++)
		{
			renderGlows[i].color = new Color(1f, 1f, 1f, a);
		}
	}
	/// <summary>
	/// Sets the same alpha on every shade.
	/// </summary>
	private void SetShadeAlpha(float a)
	{
		SpriteRenderer[] renderShades = this.renderShades;
		for (int i = 0; i < renderShades.Length; i++)
		{
			renderShades[i].color = new Color(1f, 1f, 1f, a);
		}
	}
	private void ShowShades()
	{
		SpriteRenderer[] renderShades = this.renderShades;
		for (int i = 0; i < renderShades.Length; i++)
		{
			renderShades[i].enabled = true;
		}
	}
	private void HideShades()
	{
		SpriteRenderer[] renderShades = this.renderShades;
		for (int i = 0; i < renderShades.Length; i++)
		{
			renderShades[i].enabled = false;
		}
	}
	private void ShowBody()
	{
		this.renderBody.enabled = true;
		this.renderAura.enabled = true;
	}
	/// <summary>
	/// Hides body, aura and glows; ShowBody brings back only body and aura, so the glows need
	/// ShowGlows.
	/// </summary>
	private void HideBody()
	{
		this.renderBody.enabled = false;
		this.renderAura.enabled = false;
		SpriteRenderer[] renderGlows = this.renderGlows;
		for (int i = 0; i < renderGlows.Length; i++)
		{
			renderGlows[i].enabled = false;
		}
	}
	private void ShowGlows()
	{
		SpriteRenderer[] renderGlows = this.renderGlows;
		for (int i = 0; i < renderGlows.Length; i++)
		{
			renderGlows[i].enabled = true;
		}
	}
	private void HideGlows()
	{
		SpriteRenderer[] renderGlows = this.renderGlows;
		for (int i = 0; i < renderGlows.Length; i++)
		{
			renderGlows[i].enabled = false;
		}
	}
	#endregion
	#region Arms
	/// <summary>
	/// Shows only the up arm and makes its firing point current; it is skipped when already current
	/// so the animation isn't restarted.
	/// </summary>
	private void ShowArmUp()
	{
		if (this.aimIndex != 0)
		{
			this.aimIndex = 0;
			this.anim.Play("antiShootUp");
			this.armUp.SetActive(true);
			this.pointCurrent = this.pointUp;
			this.armCurrent = this.armUp;
			this.armSide.SetActive(false);
			this.armDown.SetActive(false);
		}
	}
	/// <summary>
	/// Same as ShowArmUp for the down arm.
	/// </summary>
	private void ShowArmDown()
	{
		if (this.aimIndex != 1)
		{
			this.aimIndex = 1;
			this.anim.Play("antiShootDown");
			this.armDown.SetActive(true);
			this.pointCurrent = this.pointDown;
			this.armCurrent = this.armDown;
			this.armSide.SetActive(false);
			this.armUp.SetActive(false);
		}
	}
	/// <summary>
	/// Same as ShowArmUp for the side arm.
	/// </summary>
	private void ShowArmSide()
	{
		if (this.aimIndex != 2)
		{
			this.aimIndex = 2;
			this.anim.Play("antiShootSide");
			this.armSide.SetActive(true);
			this.pointCurrent = this.pointSide;
			this.armCurrent = this.armSide;
			this.armUp.SetActive(false);
			this.armDown.SetActive(false);
		}
	}
	/// <summary>
	/// Hides all three arms without touching aimIndex, so callers reset that themselves.
	/// </summary>
	private void HideArm()
	{
		this.armUp.SetActive(false);
		this.armDown.SetActive(false);
		this.armSide.SetActive(false);
	}
	#endregion
	#region Hits
	/// <summary>
	/// Full-strength flash on the body and current arm for d Update frames; Update clears it when
	/// the count runs out.
	/// </summary>
	private void Flash(int d, Color color)
	{
		this.flashDelay = d;
		this.renderBody.material.SetFloat("_FlashAmount", 1f);
		this.renderBody.material.SetColor("_FlashColor", color);
		this.flashAmount = 1f;
		this.flashColor = color;
		if (this.renderArm != null)
		{
			this.renderArm.material.SetFloat("_FlashAmount", this.flashAmount);
			this.renderArm.material.SetColor("_FlashColor", this.flashColor);
		}
	}
	/// <summary>
	/// Half-strength red-orange flash with the same timing as Flash.
	/// </summary>
	private void FlashHurt(int d)
	{
		this.flashDelay = d;
		this.renderBody.material.SetFloat("_FlashAmount", 0.5f);
		this.renderBody.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
		this.flashAmount = 0.5f;
		this.flashColor = new Color(1f, 0.15f, 0f);
		if (this.renderArm != null)
		{
			this.renderArm.material.SetFloat("_FlashAmount", this.flashAmount);
			this.renderArm.material.SetColor("_FlashColor", this.flashColor);
		}
	}
	/// <summary>
	/// Half-strength white flash on the body only; the arm is left untouched.
	/// </summary>
	public void FlashDead(int delay)
	{
		this.flashDelay = delay;
		this.renderBody.material.SetColor("_FlashColor", Color.white);
		this.renderBody.material.SetFloat("_FlashAmount", 0.5f);
	}
	/// <summary>
	/// Spawns amount explosions at random offsets around the body.
	/// </summary>
	private void SplodeFX(int amount)
	{
		for (int i = 0; i < amount; i++)
		{
			float x = 0.35f.Slingr();
			float y = 0.5f.Slingr();
			Vector3 splodePos = this.renderBody.transform.position + new Vector3(x, y);
			this.manager.SplodeFXBig(splodePos, 0.6f, 0.8f);
		}
	}
	/// <summary>
	/// Activates each aura layer and bursts it at scale 2.5, alternating the flip value from one
	/// layer to the next.
	/// </summary>
	private void SplashAuraFX()
	{
		bool burstFlip = true;
		DarkAuraFX[] array = this.auraFX;
		foreach (DarkAuraFX darkAuraFX in array)
		{
			darkAuraFX.gameObject.SetActive(true);
			darkAuraFX.Burst(burstFlip);
			darkAuraFX.transform.localScale = new Vector3(2.5f, 2.5f, 1f);
			burstFlip = !burstFlip;
		}
	}
	/// <summary>
	/// Destroys both the charging and the fired hole. Nulling blackholeMiniShot lets Update stop
	/// the loop sound on its next frame.
	/// </summary>
	private void ClearBlackHoles()
	{
		if (this.blackholeMini != null)
		{
			this.blackholeMini.DestroyHole();
			this.blackholeMini = null;
		}
		if (this.blackholeMiniShot != null)
		{
			this.blackholeMiniShot.DestroyHole();
			this.blackholeMiniShot = null;
		}
	}
	/// <summary>
	/// Hurt feedback: flash, shake, a red screen flash, a hurt sound, and a ripple that leaves
	/// other enemies alone.
	/// </summary>
	private void HurtFX()
	{
		this.FlashHurt(7);
		this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
		this.manager.SetFlash(Color.red, 0.15f, 0.01f, 0.01f, "FlashLayer", 0);
		this.manager.FocusPoint.WildShake(0.12f, 0.01f, 3);
		this.manager.sfx.PlayImpactB(this.sfxHurts.RandomItem<AudioClip>(), 1f, 1f, this.panning);
		RippleEffect rippleEffect = GameObject.Instantiate<RippleEffect>(this.PreRipple, this.pos, Quaternion.identity);
		rippleEffect.manager = this.manager;
		rippleEffect.ObliterateEnemies = false;
	}
	/// <summary>
	/// Handles a touching object, which may carry a BoltSuper, a Bolt or both, and both checks run.
	/// Nothing happens once the boss is dead.
	/// </summary>
	public override void Hit(GameObject hit)
	{
		if (this.isdead || this.hp <= 0f)
		{
			return;
		}
		BoltSuper superBolt = hit.GetComponent<BoltSuper>();
		// Only a volley newer than the last one counted can hit, so a super bolt that overlaps for
		// several physics steps counts once.
		if (superBolt != null && !superBolt.isDrained && superBolt.volleyID > this.volleyID)
		{
			this.volleyID = superBolt.volleyID;
			this.manager.P1.AddSuperBar(this.transform.position, 0.1f);
			// A final boss takes GetDamage(20) without changing attack; when it isn't hurtable, a
			// charging hole absorbs the bolt instead.
			if (this.isFinal)
			{
				if (this.CanBeHurt)
				{
					this.FlashHurt(3);
					this.manager.P1.AddSuperBar(this.transform.position, 0.1f);
					this.Hurt(superBolt.GetDamage(20));
					this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
					superBolt.Destroy(false);
					return;
				}
				if (this.blackholeMini != null)
				{
					this.blackholeMini.DrainSuperBolt(superBolt);
					superBolt.Destroy(false);
				}
				return;
			}
			// Each attack reacts to a super bolt by cutting to its retreat. Hurt runs last so that
			// if it kills the boss, the action and delay that Defeat sets are not overwritten by
			// the retreat values.
			if (this.CanBeHurt)
			{
				// Scatter: the ring opens early.
				if (this.attackstate == AntiAttack.Scatter)
				{
					this.HurtFX();
					this.ClearBlackHoles();
					this.CanBeHurt = false;
					this.renderBody.color = new Color(1f, 1f, 1f, 1f);
					this.scatterRetract = true;
					this.anim.Play("antiDead", 0, 0f);
					this.HideArm();
					this.Hurt(superBolt.GetDamage(20));
				}
				// Mini attack and hide-and-seek: 20 comes off hpTillPhase, the boss turns into
				// shades (action 10), and bats spawn if it survives.
				if (this.attackstate == AntiAttack.MiniAttack)
				{
					this.HurtFX();
					this.hpTillPhase -= 20;
					this.ClearBlackHoles();
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiDead");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiDead");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.HideBody();
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer = renderShades[i];
						spriteRenderer.enabled = true;
						spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
					}
					this.Hurt(superBolt.GetDamage(20));
					if (this.hp > 0f)
					{
						this.level.CreateDarkBats(this.transform.position, 0, true, 0.5f, -1);
					}
				}
				if (this.attackstate == AntiAttack.HideAndSeek)
				{
					this.HurtFX();
					this.hpTillPhase -= 20;
					this.ClearBlackHoles();
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.anim.Play("antiDead");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiDead");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.HideBody();
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer = renderShades[i];
						spriteRenderer.enabled = true;
						spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
					}
					this.Hurt(superBolt.GetDamage(20));
					if (this.hp > 0f)
					{
						this.level.CreateDarkBats(this.transform.position, 0, true, 0.5f, -1);
					}
				}
				// Platform: the stay timer drops to 0.15 s so the boss vanishes almost at once.
				if (this.attackstate == AntiAttack.Platform)
				{
					this.HurtFX();
					this.hpTillPhase -= 20;
					this.ClearBlackHoles();
					this.CanBeHurt = false;
					this.anim.Play("antiDead");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiDead");
					}
					if (this.delay > 0.15f)
					{
						this.delay = 0.15f;
					}
					this.Hurt(superBolt.GetDamage(20));
				}
				// Tennis: the volley ends and the mayhem shades return under the body.
				if (this.attackstate == AntiAttack.Tennis)
				{
					this.HurtFX();
					this.ClearBlackHoles();
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiDead");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiDead");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.isShadeMayhem = false;
					SpriteRenderer[] renderMayhem = this.renderMayhem;
					foreach (SpriteRenderer spriteRenderer in renderMayhem)
					{
						spriteRenderer.enabled = false;
						spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
						spriteRenderer.transform.parent = this.renderBody.transform;
						spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
						spriteRenderer.flipX = false;
					}
					this.HideBody();
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer2 = renderShades[i];
						spriteRenderer2.enabled = true;
						spriteRenderer2.color = new Color(1f, 1f, 1f, 1f);
						spriteRenderer2.transform.parent = this.renderBody.transform;
					}
					this.Hurt(superBolt.GetDamage(20));
				}
				superBolt.Destroy(false);
			}
			else if (this.blackholeMini != null && this.blackholeMini != null)
			{
				this.blackholeMini.DrainSuperBolt(superBolt);
				superBolt.Destroy(false);
			}
		}
		Bolt bolt = hit.GetComponent<Bolt>();
		// Bolts that entered a black hole are ignored; the rest only hit while the boss is
		// hurtable, doing 1 damage each, and are left alone otherwise.
		if (bolt != null && !bolt.enterBlackHole)
		{
			// A final boss takes 1 per bolt, with no hit count and no retreat.
			if (this.isFinal)
			{
				if (this.CanBeHurt)
				{
					this.manager.P1.AddSuperBar(this.transform.position, 0.1f);
					this.FlashHurt(3);
					this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
					this.Hurt(1);
					this.manager.HitFX(bolt.transform.position);
					bolt.Destroy(true);
				}
			}
			else if (this.CanBeHurt)
			{
				this.manager.P1.AddSuperBar(this.transform.position, 0.1f);
				this.Hurt(1);
				this.FlashHurt(3);
				this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
				// Ten bolt hits trigger the same retreat as a super bolt, without its extra
				// damage; on the platform a single bolt is enough.
				this.missileHits++;
				if (this.attackstate == AntiAttack.Platform)
				{
					this.missileHits = 10;
				}
				if (this.missileHits >= 10)
				{
					if (this.attackstate == AntiAttack.Scatter)
					{
						this.HurtFX();
						this.ClearBlackHoles();
						this.renderBody.color = new Color(1f, 1f, 1f, 1f);
						this.scatterRetract = true;
						this.anim.Play("antiDead", 0, 0f);
						this.HideArm();
						this.CanBeHurt = false;
					}
					if (this.attackstate == AntiAttack.MiniAttack)
					{
						this.HurtFX();
						this.hpTillPhase -= 20;
						this.ClearBlackHoles();
						this.action = 10;
						this.factor = 0f;
						this.delay = 3f;
						this.CanBeHurt = false;
						this.HideArm();
						this.aimIndex = -1;
						this.anim.Play("antiDead");
						Animator[] array = this.animShades;
						for (int i = 0; i < array.Length; i++)
						{
							array[i].Play("antiDead");
						}
						this.bounce.SetBounce(BounceType.MiniSoft);
						this.isPhase = true;
						this.HideBody();
						SpriteRenderer[] renderShades = this.renderShades;
						for (int i = 0; i < renderShades.Length; i++)
						{
							SpriteRenderer spriteRenderer = renderShades[i];
							spriteRenderer.enabled = true;
							spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
						}
						if (this.hp > 0f)
						{
							this.level.CreateDarkBats(this.transform.position, 0, true, 0.5f, -1);
						}
					}
					if (this.attackstate == AntiAttack.HideAndSeek)
					{
						this.HurtFX();
						this.hpTillPhase -= 20;
						this.ClearBlackHoles();
						this.action = 10;
						this.factor = 0f;
						this.delay = 3f;
						this.CanBeHurt = false;
						this.anim.Play("antiDead");
						Animator[] array = this.animShades;
						for (int i = 0; i < array.Length; i++)
						{
							array[i].Play("antiDead");
						}
						this.bounce.SetBounce(BounceType.MiniSoft);
						this.isPhase = true;
						this.HideBody();
						SpriteRenderer[] renderShades = this.renderShades;
						for (int i = 0; i < renderShades.Length; i++)
						{
							SpriteRenderer spriteRenderer = renderShades[i];
							spriteRenderer.enabled = true;
							spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
						}
						if (this.hp > 0f)
						{
							this.level.CreateDarkBats(this.transform.position, 0, true, 0.5f, -1);
						}
					}
					if (this.attackstate == AntiAttack.Platform)
					{
						this.hpTillPhase -= 20;
						this.ClearBlackHoles();
						this.CanBeHurt = false;
						this.manager.sfx.PlayImpactB(this.sfxLaughs.RandomItem<AudioClip>(), 1f, 1f, this.panning);
						if (this.delay > 0.15f)
						{
							this.delay = 0.15f;
						}
					}
					if (this.attackstate == AntiAttack.Tennis)
					{
						this.HurtFX();
						this.ClearBlackHoles();
						this.action = 10;
						this.factor = 0f;
						this.delay = 3f;
						this.CanBeHurt = false;
						this.HideArm();
						this.aimIndex = -1;
						this.anim.Play("antiAir");
						Animator[] array = this.animShades;
						for (int i = 0; i < array.Length; i++)
						{
							array[i].Play("antiAir");
						}
						this.bounce.SetBounce(BounceType.MiniSoft);
						this.isPhase = true;
						this.isShadeMayhem = false;
						SpriteRenderer[] renderMayhem = this.renderMayhem;
						foreach (SpriteRenderer spriteRenderer in renderMayhem)
						{
							spriteRenderer.enabled = false;
							spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
							spriteRenderer.transform.parent = this.renderBody.transform;
							spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
							spriteRenderer.flipX = false;
						}
						this.HideBody();
						SpriteRenderer[] renderShades = this.renderShades;
						for (int i = 0; i < renderShades.Length; i++)
						{
							SpriteRenderer spriteRenderer2 = renderShades[i];
							spriteRenderer2.enabled = true;
							spriteRenderer2.color = new Color(1f, 1f, 1f, 1f);
							spriteRenderer2.transform.parent = this.renderBody.transform;
						}
					}
				}
				this.manager.HitFX(bolt.transform.position);
				bolt.Destroy(true);
			}
		}
	}
	/// <summary>
	/// Ignores hits once hp is 0, so Defeat runs only once; the hp bar is updated only for a final
	/// boss that is still alive.
	/// </summary>
	public override void Hurt(int dmg)
	{
		if (this.hp > 0f)
		{
			base.Hurt(dmg + this.DEBUG_BONUSDAMAGE);
			if (this.isFinal && this.hp > 0f)
			{
				this.hpbar.SetHPFactor(this.hp / this.hpMAX);
			}
			if (this.hp <= 0f)
			{
				this.Defeat();
			}
		}
	}
	#endregion
	#region Defeat
	/// <summary>
	/// Ends the fight. A normal boss counts a defeat, hides the boss HUD and unlocks an
	/// achievement; a final boss gives the player a hurt delay of 180 and hides its hp bar. Both
	/// clear the holes, award points (a 100 multiplier bonus in classic mode, otherwise 1000 times
	/// P1.superboltHits), and switch to the death state, where action 0 with delay 2 flies the
	/// shades out before the object is destroyed.
	/// </summary>
	public override void Defeat()
	{
		base.Defeat();
		if (!this.isFinal)
		{
			GameInfo.gamemaster.bossDefeats++;
			this.manager.bossHUD.Hide();
			this.manager.UnlockAchievement("elusive");
		}
		else
		{
			this.level.manager.P1.SetHurtDelay(180);
			this.manager.RemoveAimable(this);
			this.hpbar.HideObject();
		}
		this.level.manager.P1.StartWarning();
		this.level.SetWarningDelay(1.5f);
		this.manager.FocusPoint.SetFocusTarget(this.transform.position, 0.1f);
		this.ClearBlackHoles();
		if (this.blackhole != null)
		{
			this.blackhole.gameObject.SetActive(false);
		}
		// Only a normal boss plays the intro that turns the flashlight on, so only it turns the
		// flashlight off.
		if (!this.isFinal)
		{
			this.darkness.enabled = false;
			this.level.TurnOffFlashlight();
		}
		this.manager.SetFlash(Color.white, 0.75f, 0.05f, 0f, "FlashLayer", 0);
		this.manager.ShakeCam(0.2f, 0.2f, true, 0.03f, 0.03f);
		this.isStanding = false;
		this.antistate = AntiState.Dead;
		this.manager.CreateRipple(this.transform.position, true, true, false, 1000000);
		if (this.manager.isClassic)
		{
			this.manager.AddMultiplyerBonus(this.transform.position, 100);
			GameInfo.gamemaster.AddPoints(this.manager.CalculatePoints(100));
		}
		else
		{
			this.manager.P1.AddSuperHit(base.transform.position, -1, 100);
			GameInfo.gamemaster.AddPoints(1000 * this.manager.P1.superboltHits);
		}
		this.delay = 3f;
		bool burstFlip = true;
		DarkAuraFX[] array = this.auraFX;
		for (int i = 0; i < array.Length; i++)
		{
			DarkAuraFX darkAuraFX = array[i];
			darkAuraFX.Burst(burstFlip);
			darkAuraFX.transform.localScale = new Vector3(2.5f, 2.5f, 1f);
			burstFlip = !burstFlip;
		}
		this.factor = 0f;
		this.delay = 2f;
		this.action = 0;
		this.bounce.SetBounce(BounceType.MiniSoft);
		this.hp = 0f;
		this.HideBody();
		if (this.renderArm != null)
		{
			this.renderArm.enabled = false;
		}
		this.renderBody.color = new Color(1f, 1f, 1f, 1f);
		SpriteRenderer[] renderMayhem = this.renderMayhem;
		for (int i = 0; i < renderMayhem.Length; i++)
		{
			renderMayhem[i].enabled = false;
		}
		// The shades are stacked on the body at local zero so UpdateDead can spread them out from
		// the centre.
		SpriteRenderer[] renderShades = this.renderShades;
		for (int i = 0; i < renderShades.Length; i++)
		{
			SpriteRenderer spriteRenderer = renderShades[i];
			spriteRenderer.enabled = true;
			spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
			spriteRenderer.transform.parent = this.renderBody.transform;
			spriteRenderer.transform.localPosition = Vector3.zero;
		}
		this.anim.Play("antiDead", 0, 0f);
		Animator[] array2 = this.animShades;
		for (int i = 0; i < array2.Length; i++)
		{
			array2[i].Play("antiDead", 0, 0.0f);
		}
	}
	#endregion
	#region Babies
	private void SpawnBatSingle()
	{
	}
	private void SpawnBatTripple()
	{
	}
	#endregion
	#region Special
	/// <summary>
	/// Applies a fixed 20 damage whatever the damage argument, with the same per-attack reactions
	/// as a super bolt except that no bats spawn.
	/// </summary>
	public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
	{
		if (this.isdead || this.hp <= 0f)
		{
			return;
		}
		if (this.isFinal)
		{
			if (this.CanBeHurt)
			{
				this.FlashHurt(3);
				this.manager.P1.AddSuperBar(this.transform.position, 0.1f);
				this.Hurt(20);
				this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
			}
			return;
		}
		if (this.CanBeHurt)
		{
			if (this.attackstate == AntiAttack.Scatter)
			{
				this.HurtFX();
				this.ClearBlackHoles();
				this.CanBeHurt = false;
				this.renderBody.color = new Color(1f, 1f, 1f, 1f);
				this.scatterRetract = true;
				this.anim.Play("antiDead", 0, 0f);
				this.HideArm();
				this.Hurt(20);
			}
			if (this.attackstate == AntiAttack.MiniAttack)
			{
				this.HurtFX();
				this.hpTillPhase -= 20;
				this.ClearBlackHoles();
				this.action = 10;
				this.factor = 0f;
				this.delay = 3f;
				this.CanBeHurt = false;
				this.HideArm();
				this.aimIndex = -1;
				this.anim.Play("antiDead");
				Animator[] array = this.animShades;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].Play("antiDead");
				}
				this.bounce.SetBounce(BounceType.MiniSoft);
				this.isPhase = true;
				this.HideBody();
				SpriteRenderer[] renderShades = this.renderShades;
				for (int i = 0; i < renderShades.Length; i++)
				{
					SpriteRenderer spriteRenderer = renderShades[i];
					spriteRenderer.enabled = true;
					spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
				}
				this.Hurt(20);
			}
			if (this.attackstate == AntiAttack.HideAndSeek)
			{
				this.HurtFX();
				this.hpTillPhase -= 20;
				this.ClearBlackHoles();
				this.action = 10;
				this.factor = 0f;
				this.delay = 3f;
				this.CanBeHurt = false;
				this.anim.Play("antiDead");
				Animator[] array = this.animShades;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].Play("antiDead");
				}
				this.bounce.SetBounce(BounceType.MiniSoft);
				this.isPhase = true;
				this.HideBody();
				SpriteRenderer[] renderShades = this.renderShades;
				for (int i = 0; i < renderShades.Length; i++)
				{
					SpriteRenderer spriteRenderer = renderShades[i];
					spriteRenderer.enabled = true;
					spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
				}
				this.Hurt(20);
			}
			if (this.attackstate == AntiAttack.Platform)
			{
				this.HurtFX();
				this.hpTillPhase -= 20;
				this.ClearBlackHoles();
				this.CanBeHurt = false;
				this.anim.Play("antiDead");
				Animator[] array = this.animShades;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].Play("antiDead");
				}
				if (this.delay > 0.15f)
				{
					this.delay = 0.15f;
				}
				this.Hurt(20);
			}
			if (this.attackstate == AntiAttack.Tennis)
			{
				this.HurtFX();
				this.ClearBlackHoles();
				this.action = 10;
				this.factor = 0f;
				this.delay = 3f;
				this.CanBeHurt = false;
				this.HideArm();
				this.aimIndex = -1;
				this.anim.Play("antiDead");
				Animator[] array = this.animShades;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].Play("antiDead");
				}
				this.bounce.SetBounce(BounceType.MiniSoft);
				this.isPhase = true;
				this.isShadeMayhem = false;
				SpriteRenderer[] renderMayhem = this.renderMayhem;
				foreach (SpriteRenderer spriteRenderer in renderMayhem)
				{
					spriteRenderer.enabled = false;
					spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
					spriteRenderer.transform.parent = this.renderBody.transform;
					spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
					spriteRenderer.flipX = false;
				}
				this.HideBody();
				SpriteRenderer[] renderShades = this.renderShades;
				for (int i = 0; i < renderShades.Length; i++)
				{
					SpriteRenderer spriteRenderer2 = renderShades[i];
					spriteRenderer2.enabled = true;
					spriteRenderer2.color = new Color(1f, 1f, 1f, 1f);
					spriteRenderer2.transform.parent = this.renderBody.transform;
				}
				this.Hurt(20);
			}
		}
	}
	/// <summary>
	/// Returns false only when already dead and true otherwise, hurt or not. A hurtable hit does 20
	/// damage and sets missileHits to 10, so it triggers the attack's retreat just as ten bolts
	/// would.
	/// </summary>
	public override bool HurtByBullet(BulletBase bullet, int damage)
	{
		if (this.isdead || this.hp <= 0f)
		{
			return false;
		}
		if (this.isFinal)
		{
			if (this.CanBeHurt)
			{
				this.FlashHurt(3);
				this.manager.P1.AddSuperBar(this.transform.position, 0.1f);
				this.Hurt(20);
				this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
			}
			return true;
		}
		if (this.CanBeHurt)
		{
			this.Hurt(20);
			this.FlashHurt(3);
			this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
			this.missileHits = 10;
			if (this.missileHits >= 10)
			{
				if (this.attackstate == AntiAttack.Scatter)
				{
					this.HurtFX();
					this.ClearBlackHoles();
					this.renderBody.color = new Color(1f, 1f, 1f, 1f);
					this.scatterRetract = true;
					this.anim.Play("antiDead", 0, 0f);
					this.HideArm();
					this.CanBeHurt = false;
				}
				if (this.attackstate == AntiAttack.MiniAttack)
				{
					this.HurtFX();
					this.hpTillPhase -= 20;
					this.ClearBlackHoles();
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiDead");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiDead");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.HideBody();
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer = renderShades[i];
						spriteRenderer.enabled = true;
						spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
					}
				}
				if (this.attackstate == AntiAttack.HideAndSeek)
				{
					this.HurtFX();
					this.hpTillPhase -= 20;
					this.ClearBlackHoles();
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.anim.Play("antiDead");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiDead");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.HideBody();
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer = renderShades[i];
						spriteRenderer.enabled = true;
						spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
					}
				}
				if (this.attackstate == AntiAttack.Platform)
				{
					this.hpTillPhase -= 20;
					this.ClearBlackHoles();
					this.CanBeHurt = false;
					this.manager.sfx.PlayImpactB(this.sfxLaughs.RandomItem<AudioClip>(), 1f, 1f, this.panning);
					if (this.delay > 0.15f)
					{
						this.delay = 0.15f;
					}
				}
				if (this.attackstate == AntiAttack.Tennis)
				{
					this.HurtFX();
					this.ClearBlackHoles();
					this.action = 10;
					this.factor = 0f;
					this.delay = 3f;
					this.CanBeHurt = false;
					this.HideArm();
					this.aimIndex = -1;
					this.anim.Play("antiAir");
					Animator[] array = this.animShades;
					for (int i = 0; i < array.Length; i++)
					{
						array[i].Play("antiAir");
					}
					this.bounce.SetBounce(BounceType.MiniSoft);
					this.isPhase = true;
					this.isShadeMayhem = false;
					SpriteRenderer[] renderMayhem = this.renderMayhem;
					foreach (SpriteRenderer spriteRenderer in renderMayhem)
					{
						spriteRenderer.enabled = false;
						spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
						spriteRenderer.transform.parent = this.renderBody.transform;
						spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
						spriteRenderer.flipX = false;
					}
					this.HideBody();
					SpriteRenderer[] renderShades = this.renderShades;
					for (int i = 0; i < renderShades.Length; i++)
					{
						SpriteRenderer spriteRenderer2 = renderShades[i];
						spriteRenderer2.enabled = true;
						spriteRenderer2.color = new Color(1f, 1f, 1f, 1f);
						spriteRenderer2.transform.parent = this.renderBody.transform;
					}
				}
			}
		}
		return true;
	}
	#endregion
	#region Shadeinfo
	/// <summary>
	/// Attack routine run by UpdateBattle; None runs nothing.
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
	/// Top-level state read by Update; None runs no logic.
	/// </summary>
	private enum AntiState
	{
		None,
		Intro,
		Battle,
		Dead
	}
	/// <summary>
	/// Opening attack chosen when the battle starts: hide-and-seek, the scatter ring, or tennis.
	/// </summary>
	public enum SurvivalType
	{
		HideAndSeek,
		Surround,
		Tennis
	}
	/// <summary>
	/// Flight state of one tennis mayhem shade: alphaFactor from 0 to 2 is a flight, and 2 or more
	/// means idle, counting down showTime.
	/// </summary>
	private struct ShadeInfo
	{
		public Vector2 pos;
		public Vector2 velocity;
		public float alphaFactor;
		public float showTime;
		/// <summary>
		/// Advances a flight by 0.075 per step while its speed eases down to 25%. At 2 the flight
		/// ends, and showTime 0.001 makes the next Countdown respawn the shade almost at once.
		/// </summary>
		public void Move(float timefactor)
		{
			this.alphaFactor += 0.075f * timefactor;
			float speedFactor = 1f - 0.75f * Tween.EaseOut(this.alphaFactor);
			this.pos.x = this.pos.x + this.velocity.x * speedFactor * timefactor;
			this.pos.y = this.pos.y + this.velocity.y * speedFactor * timefactor;
			if (this.alphaFactor >= 2f)
			{
				this.showTime = 0.001f;
			}
		}
		/// <summary>
		/// Respawns the shade when showTime runs out: alphaFactor 0, a start 4 to 7 units left or
		/// right and 2.5 to 4.5 up or down, and a speed of 0.12 along a multiple of 90°.
		/// </summary>
		public void Countdown(float delta)
		{
			this.showTime -= delta;
			if (this.showTime <= 0f)
			{
				this.alphaFactor = 0f;
				float spawnX = 4f + 3f.Random();
				float spawnY = 2.5f + 2f.Random();
				this.pos.x = ((100f.Random() < 50f) ? spawnX : (-spawnX));
				this.pos.y = ((100f.Random() < 50f) ? spawnY : (-spawnY));
				this.velocity = Geom.ToVectorDeg(0.12f, 90f * 4.Random());
			}
		}
	}
	#endregion
}
