using System.Collections.Generic;
using UnityEngine;
using Shapes;
using UnityEngine.InputSystem;

public class Savant : PlayerBase
{
	/// <summary>
	/// Multiplied by `manager.tg` into `animArm.speed` every frame. Powershot and grab poses set it
	/// to 0 to freeze the arm; `ReturnToGameplayState` and `EndWarning` set it back to 1.
	/// </summary>
	private float animspeedArm;
	/// <summary>
	/// True for enemy and bullet grabs, false for plate pieces. Only an enemy grab plays the roll
	/// spin that follows the chain's retract value.
	/// </summary>
	private bool isEnemyGrab;
	/// <summary>
	/// When the hurt flicker ends with this set, it is cleared and the super-hit counter's rush
	/// display is switched off.
	/// </summary>
	private bool isRush;
	/// <summary>
	/// `EnableJumpCollision` keeps exactly one of these two colliders on: the box on the ground,
	/// the circle while rolling or jumping.
	/// </summary>
	[SerializeField] private BoxCollider2D colliderIdle;
	[SerializeField] private CircleCollider2D colliderJump;

	/// <summary>
	/// Seconds spent dancing at bolt level 8 outside a dance party. Crossing 1.25, 2.5 and 3.75
	/// raises the dance stage, and 5 unlocks an achievement. It is reset by `CheckHurt` and
	/// `DanceBurst`, and a value of 3.75 or more turns the next superbolt into a dance burst.
	/// </summary>
	private float danceTime;
	private bool isDancing;

	//SUPERCHARGE
	private float superchargeDelay;
	private float superchargeFactor;
	[SerializeField] private GameObject powerHole;
	[SerializeField] private GameObject powerHoleGusts;
	[SerializeField] private GameObject powerHoleSuperGusts;
	[SerializeField] private UltraFX ultraFX;
	[SerializeField] private GameObject ultraTrail;
	[SerializeField] private SpriteRenderer renderUltraTrailA;
	[SerializeField] private SpriteRenderer renderUltraTrailB;

	/// <summary>
	/// Template for ordinary bolts. `GetBolt` instantiates it only when `poolBolt` has nothing to
	/// hand out.
	/// </summary>
	public Bolt Prefab_Bolt;
	public GameObject Prefab_BoltSuper;
	[SerializeField] private SpecialShot PreSpecialShot;

	private bool stabbed;
	private Vector2 deadVelocity;
	/// <summary>
	/// Pools for ordinary bolts and superbolts; see `GetBolt` and `GetSuperBolt` for how each is
	/// refilled.
	/// </summary>
	private MonoPool<Bolt> poolBolt;
	private PoolStack<BoltSuper> poolSuperbolt;

	public GameObject PowerOrb;
	[SerializeField] private Animator orbAnim;
	[SerializeField] private SpriteRenderer orbRender;
	[SerializeField] private SpriteRenderer renderShine;
	[SerializeField] private SpriteRenderer renderCharge;
	[SerializeField] private Animator animCharge;
	[SerializeField] private GameObject aimCenter;
	[SerializeField] private GameObject aimLine;
	[SerializeField] private SpriteRenderer aimLineA;
	[SerializeField] private SpriteRenderer aimLineB;
	/// <summary>
	/// Growth of the chain aim cone. `LateUpdate` eases it up, and its half-angle in degrees is
	/// `aimLineDelta` = 5 + 10 × `aimLineFactor`. That same half-angle is the tolerance used when
	/// picking bullets and enemies to grab.
	/// </summary>
	private float aimLineFactor;
	private float aimLineDelta;
	private float aimLineScroll;

	private float ultimateSpellDelay;
	private float danceBurstDelay;

	private float boltDelay;

	private float shieldSFXDelay;

	private float airShootDelay;
	private float airshotFallDelay;
	private float shootJumpHeight;

	private float aimPadFactor;
	private float aimPadAngle;

	/// <summary>
	/// Set when a shoot loop starts with barrage unlocked, so the first volley fans five bolts
	/// (seven inside a post-landing power window) instead of one.
	/// </summary>
	private bool firstShot;
	/// <summary>
	/// Frame countdown for the idle pose. When it reaches 0 the idle animation gets a random speed
	/// between 0.8 and 1.2 for the next 120 to 180 frames.
	/// </summary>
	private int capeSpeedDelay;
	private float powerShotDelay;

	public Vector4 HSV;
	private float doublePowerDelay;
	private float backflipPowerDelay;
	/// <summary>
	/// Seconds of unscaled time before the second part of the death animation plays.
	/// </summary>
	private float deaddelay;
	private bool canAircharge;
	public GrabChain Pre_GrabChain;
	/// <summary>
	/// Grab chains currently out, and spent chains kept for reuse. A chain moves from the pool to
	/// active in the grab methods, and back in `DeactivateChain`, `GrabFail` or `HideChains`.
	/// </summary>
	private List<GrabChain> grabchainsActive;
	private List<GrabChain> grabchainsPool;
	private PlatePiece aimPiece;

	/// <summary>
	/// Extra jumps (double jumps and backflips) used since the last landing, checked against
	/// `GameInfo.UnlockedJumps`. Landing with a value above 0 opens short power windows and speeds
	/// up the next charge.
	/// </summary>
	private int numjumps;

	public SpriteRenderer renderStone;
	public SpriteRenderer renderStoneEXP;
	private float stoneFactor;
	private float showStoneDelay;
	/// <summary>
	/// Experience total. `expPrev` and `expNext` bracket the current level: `expNext` starts at
	/// 1000 and each level-up adds (new level + 1) × 1500, giving 1000, 4000 and 8500 for levels 1,
	/// 2 and 3.
	/// </summary>
	private float exp;
	private float expPrev;
	private float expNext = 1000f;
	[Range(0, 8)]
	[SerializeField] private int boltLVL;
	private int superLVL;
	private bool isRainbow;
	private float rainbowFactor;
	/// <summary>
	/// Highest experience ever reached. While `exp` is below it, debris is worth 15 times as much,
	/// so experience lost to a reset comes back faster.
	/// </summary>
	private float maxEXP;
	/// <summary>
	/// Incremented after every superbolt shot and passed to each superbolt, so hits reported by one
	/// volley share an ID in `AddSuperHit`.
	/// </summary>
	private int volleyID;

	//superhit fx
	private int barrageNumber;
	private float barrageDelay;

	/// <summary>
	/// −100000 means "no lock". Any other value holds the arm's z rotation there instead of
	/// following `aimPos`, until a new bolt, a stick flick or a superbolt clears it.
	/// </summary>
	private float forceArmAngle = -100000f;
	/// <summary>
	/// Firing threshold. `boltDelay` gains `deltatime × shootRate` each frame, so at the base rate
	/// of 0.8 a bolt leaves every 0.11 / 0.8 ≈ 0.1375 seconds.
	/// </summary>
	private float boltInterval = 0.11f;
	private float airShootFactor = 1f;
	/// <summary>
	/// Charge progress from 0 up to 1, gaining `chargePerStep × tStep` per frame. At tStep 1 a
	/// charge takes about 29 frames at 0.035, 15 at 0.07 (after a dodge or jump) and 10 at 0.1
	/// (after landing from an extra jump).
	/// </summary>
	private float chargeFactor = 1f;
	[Range(0f, 2f)]
	[SerializeField] private float shootRate = 0.8f;

	private float chargePerStep = 0.035f;
	private float capeSpeed = 1f;
	private float animspeed = 1f;
	private float animspeedPrev = 1f;

	private float orbAnimSpeed = 1f;
	private float orbAnimSpeedPrev = 1f;

	/// <summary>
	/// Last shoot-loop pitch sent to `sfx`, so `AdjustShootPitch` is only called when time scale or
	/// fire rate actually changes.
	/// </summary>
	private float shootPitchPrev;

	//SUPERBOLT HIT COUNTER
	[SerializeField] private SuperHitsFX PreSuperHitsFX;
	private SuperHitsFX superHitFX;
	private int superhitID;

	private float HSVMin = 0.61f;
	private float HSVMax = 1f;

	private float currentArmAngle;

	private float powershotWarningDelay;
	private Vector2 powershotPos;

	private bool enemyObtainFX;

	[HideInInspector] public bool UnlockSpinDash;
	[HideInInspector] public bool UnlockChains;
	private float chainFadeFactor;

	//STAR
	[SerializeField] private Triangle starA;
	[SerializeField] private Triangle starB;
	private float starFactor;
	private float starAppearFactor;

	//SPELL
	private int spellID = 50000;
	/// <summary>
	/// Stored spells, one slot each, mirrored into `GameInfo.CurrentSpells` so `Start` can restore
	/// them. The number keys index slots 0 to 2 directly.
	/// </summary>
	private SpellType[] spells;
	private int maxSpells = 3;

	[Header("Audio Sources")]
	[SerializeField] private AudioSource srcSpin;
	[SerializeField] private AudioSource srcShield;

	[Header("SFX")]
	[SerializeField] private AudioClip[] sfxShard;
	[SerializeField] private AudioClip sfxFireblast;
	[SerializeField] private AudioClip[] sfxAsteroidBlast;
	[SerializeField] private AudioClip sfxChainsaw;
	[SerializeField] private AudioClip sfxGhost;
	[SerializeField] private AudioClip sfxLightningBall;
	[SerializeField] private AudioClip sfxShield;
	[SerializeField] private AudioClip sfxShieldLoop;
	[SerializeField] private AudioClip sfxRainbowReady;
	[SerializeField] private AudioClip sfxSpinStart;
	[SerializeField] private AudioClip sfxSpinBuild;
	[SerializeField] private AudioClip sfxStarStart;
	[SerializeField] private AudioClip sfxStarLoop;
	[SerializeField] private AudioClip sfxStarStop;
	[SerializeField] private AudioClip sfxSpinJump;
	[SerializeField] private AudioClip sfxSpinGrab;
	[SerializeField] private AudioClip sfxSpinPull;
	[SerializeField] private AudioClip sfxUltimateSpell;

	//Stopper
	private Vector2 prevPos;

	[SerializeField] private Outglow outglow;

	//Ghost	
	private List<SpecialShot> GhostList;
	public float ghostCircleDirection;
	private int ghostID = 0;

	//SPINDASH
	[HideInInspector] public float spindashFactor { get; private set; }
	/// <summary>
	/// Reset to false at the top of every `Update`, then set from the down button only when spin
	/// dash is unlocked.
	/// </summary>
	[HideInInspector] public bool spinDown { get; private set; }
	private bool spinFlash;
	private bool spindashFlip;
	/// <summary>
	/// Ramps to 1 while down is held in the second part of a jump. It speeds the descent, lowers
	/// the arc by up to half and stretches the sprite tall and thin.
	/// </summary>
	private float spinDashPushDownFactor;
	private float spinDashCooldown;

	//Chain attack
	private bool isChainsAiming;
	private bool isChainsCharged;
	private float chainChargeAngle;
	private float chainCooldown;

	//Glow
	private float glowFactor;
	private float glowDecayDelay;

	//Dance party
	private bool isDanceParty;
	private float dancePartyFactor = 1f;
	private float dancePartyDelay;
	private float dancePartyAngle;
	[SerializeField] private SpriteRenderer[] dancePartyPlayers;
	[SerializeField] private Animator[] dancePartyAnims;
	[SerializeField] private GameObject danceParty;

	/// <summary>
	/// Degrees of the arm when the dance burst fired; the delayed enemy burst cone is aimed along
	/// it.
	/// </summary>
	private float burstDirection;

	private bool isTutorial;

	/// <summary>
	/// Creates the pools and lists before anything uses them, hides the stone, and in classic mode
	/// rebuilds the bolt level from saved experience.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		GhostList = new List<SpecialShot>();

		poolBolt = new MonoPool<Bolt>();
		poolSuperbolt = new PoolStack<BoltSuper>();

		grabchainsPool = new List<GrabChain>();
		grabchainsActive = new List<GrabChain>();

		if (renderStone != null)
		{
			// The stone starts fully transparent; the stone block in `Update` fades it in only
			// after `ShowStone`.
			renderStone.color = new Color(1f, 1f, 1f, 0);
		}

		if (GameInfo.isClassic)
		{
			LoadEXP();
		}
	}

	/// <summary>
	/// Sets up shader hue ranges, the super-hit counter and stored spells after the base class has
	/// prepared `manager`, `render` and the other shared references.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		render.material.SetFloat("_HSVRangeMin", 0.8f);
		render.material.SetFloat("_HSVRangeMax", 0.853f);

		// Detached from the player so the squash scale and shake applied to this transform each
		// frame do not carry over to the trail. The aim line and stone are detached for the same
		// reason further down.
		ultraTrail.transform.parent = null;

		if (GameInfo.gameplaymode == GamePlayMode.Easy)
		{
			// Doubles the passive power refill in `Update`'s auto-fill step.
			AutoFillFactor = 2f;
		}

		// The charge animation is advanced by hand with normalized time in the charge step, so its
		// own playback is stopped.
		animCharge.speed = 0f;

		renderArm.material.SetFloat("_HSVRangeMin", 0.8f);
		renderArm.material.SetFloat("_HSVRangeMax", 0.853f);

		// Created far below the play area; `Show` and `Move` place it beside the player when hits
		// are counted.
		superHitFX = Instantiate(PreSuperHitsFX, new Vector3(0f, -100f, 0f), Quaternion.identity);
		superHitFX.Init(manager);

		outglow.Init(manager);

		ultraFX.gameObject.SetActive(false);

		// Must run after `superHitFX` exists, because `LoadCombo` configures and shows it.
		if (!GameInfo.isClassic)
		{
			LoadCombo();
		}

		if (GameInfo.UnlockBulletGrab)
		{
			manager.Powerbar.ShowSpellBar();
		}

		//Spells
		spells = new SpellType[maxSpells];
		for (int i = 0; i < GameInfo.MaxSpells; i++)
		{
			if (GameInfo.CurrentSpells[i] != SpellType.None)
			{
				ObtainSpell(GameInfo.CurrentSpells[i], false);
			}
		}

		aimLine.transform.parent = null;
		renderStone.transform.parent = null;


		// Re-checks the active control scheme once the character is fully set up.
		GameInfo.gamemaster.input.CheckControlScheme();
	}

	/// <summary>
	/// Per-frame controller. The steps run in a fixed order because later ones read fields earlier
	/// ones set, such as `aimPos`, `armAngle` and `pstate`.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// Aim assist only applies with a gamepad and the option turned on.
		useAimAssist = controls.usingGamepad && GameInfo.UseAimAssist;

		// Mirrors the idle collider's 0.1 offset to match the facing direction.
		collisionOffset.x = render.flipX ? 0.1f : -0.1f;
		colliderIdle.offset = collisionOffset;

		float tg = manager.tg;
		float tStep = manager.tStep;

		// Cleared before the early returns so it is false during cutscenes, pauses and death.
		spinDown = false;

		animArm.speed = animspeedArm * tg;
		backflipPowerDelay -= manager.deltatime;
		doublePowerDelay -= manager.deltatime;

		poolBolt.Update();
		shardDelay -= manager.deltatime;

		// Star intro: the scale shrinks from 5 to 1 while the alpha rises with `starAppearFactor`,
		// which goes up 0.1 × tStep per frame, so about ten frames at tStep 1.
		if (starAppearFactor < 1)
		{
			NumExtensions.Step(ref starAppearFactor, 0.1f * manager.tStep, 1);
			float fx = 5 - 4 * Tween.EaseOut(starAppearFactor);

			starA.transform.localScale = new Vector2(fx, fx);
			starB.transform.localScale = new Vector2(fx, fx);

			starA.Color = new Color(1f, 1f, 1f, starAppearFactor);
			starB.Color = new Color(1f, 1f, 0f, starAppearFactor);
		}

		//DANCE PARTY

		if (dancePartyDelay > 0)
		{
			dancePartyDelay -= manager.deltatime;
			if (dancePartyDelay <= 0)
			{
				isDanceParty = false;
				manager.Powerbar.SetRainbow(false);
			}
		}

		// Fades in on scaled time but out on unscaled time, so the ring still disappears if game
		// time is frozen.
		if (isDanceParty)
		{
			NumExtensions.Step(ref dancePartyFactor, 0.025f * manager.deltastep, 1);
		}
		else
		{
			NumExtensions.Step(ref dancePartyFactor, 0.05f * manager.deltastepUnscaled, 0);
		}

		// Spins the ring of dancing copies. The radius shrinks from 3 to 0.65 as the factor
		// reaches 1, and copy `i` sits at `spread × i` degrees (72° apart with five copies),
		// pushed out by 0.15 × (f1 + i / 5).
		if (dancePartyFactor > 0)
		{
			dancePartyAngle += 3 * manager.tStep;
			danceParty.transform.eulerAngles = new Vector3(0f, 0f, dancePartyAngle);

			float f1 = Tween.EaseInOut(dancePartyAngle / 50);
			float radius = 3f - 2.35f * Tween.EaseOut(dancePartyFactor);
			float spread = 360f / dancePartyPlayers.Length;
			float alpha = dancePartyFactor * 0.5f;
			for (int i = 0; i < dancePartyPlayers.Length; i++)
			{
				dancePartyPlayers[i].transform.eulerAngles = Vector3.zero;
				float currentAngle = f1 + (i / 5f);
				float currentRadius = 0.15f * currentAngle;
				dancePartyPlayers[i].transform.localPosition = Geom.ToVectorDeg(radius + currentRadius, spread * i);
				dancePartyAnims[i].speed = manager.tg;
				dancePartyPlayers[i].material.SetFloat("_Alpha", alpha);
			}
		}

		//DANCE BURST
		if (danceBurstDelay >= 0)
		{
			danceBurstDelay -= manager.deltatime;
			if (danceBurstDelay <= 0)
			{
				manager.SplodeEnemiesAngle(transform.position, 10f, burstDirection, 75f, false, gameObject);
				manager.SplodeEnemies(transform.position, 3.5f, false, gameObject);
			}
		}

		// The three power-hole layers rotate at different speeds.
		powerHole.transform.localEulerAngles += new Vector3(0f, 0f, 0.5f * manager.tStep);
		powerHoleGusts.transform.localEulerAngles += new Vector3(0f, 0f, 3.5f * manager.tStep);
		powerHoleSuperGusts.transform.localEulerAngles += new Vector3(0f, 0f, 5f * manager.tStep);

		//RAINBOW
		if (isRainbow)
		{
			if (isDanceParty)
			{
				rainbowFactor += 0.035f * manager.tStep;
			}
			else
			{
				rainbowFactor += 0.01f * manager.tStep;
			}

			if (rainbowFactor > 1)
			{
				rainbowFactor--;
			}

			SetHue(new Vector4(rainbowFactor, 1f, 0f, 0f));
		}

		// The shoot-loop pitch tracks fire rate, the manager's time factor and Unity's time scale.
		float newPitch = shootRate * manager.GetTimeFactor() * Time.timeScale;
		if (newPitch != shootPitchPrev)
		{
			sfx.AdjustShootPitch(newPitch);
			shootPitchPrev = newPitch;
		}

		// Glow decays only between 0 and 1 below level 8, so a full glow (snapped to 1.5) and
		// level 8 both hold. Decay also needs 3 seconds without gain and a grounded, movable state
		// outside a spin dash, losing 0.015 × tStep per frame.
		glowDecayDelay -= manager.deltatime;
		if (glowFactor > 0 && boltLVL < 8 && glowFactor < 1)
		{
			if (glowDecayDelay <= 0)
			{
				if (canmove && spindashFactor <= 0 && pstate != PlayerState.Jump && pstate != PlayerState.Dodge && pstate != PlayerState.Dodge && pstate != PlayerState.ChargeAir && pstate != PlayerState.ShootAir)
				{
					NumExtensions.Step(ref glowFactor, 0.015f * manager.tStep, 0);
					ultraFX.SetShowFactor(NumExtensions.Clamp(glowFactor, 0, 1));

					// The ultra aura is hidden only when the glow is empty and the outglow is not
					// bursting.
					if (glowFactor <= 0 && !outglow.burst)
					{
						ultraFX.Hide();
					}
				}
			}
		}

		// Ultra-shot star burst, started by `ShootSuperBolt` setting the factor to 0. The stars
		// grow from scale 1 to 4 and fade out at 0.175 × tStep per frame, then both are
		// deactivated.
		if (ultrashotFXFactor < 1)
		{
			NumExtensions.Step(ref ultrashotFXFactor, 0.175f * manager.tStep, 1);
			var f1 = 1 + 3 * Tween.EaseOut(ultrashotFXFactor);
			starA.transform.localScale = new Vector3(f1, f1, 1f);
			starB.transform.localScale = new Vector3(f1, f1, 1f);

			float a = 1 - Tween.EaseOut(ultrashotFXFactor);
			starA.Color = new Color(1f, 1f, 1f, a);
			starB.Color = new Color(1f, 1f, 0f, a);

			if (ultrashotFXFactor >= 1)
			{
				starA.gameObject.SetActive(false);
				starB.gameObject.SetActive(false);
			}
		}

		// Ultra trail: `FindMidFactor` is given the ranges 0–0.75 for growth (A to 4×, B to 2.5×)
		// and 0.35–1 for the fade. Both renderers are switched off at the end.
		if (ultraTrailFactor < 1)
		{
			NumExtensions.Step(ref ultraTrailFactor, 0.075f * manager.tStep, 1);

			float f1 = NumExtensions.FindMidFactor(ultraTrailFactor, 0f, 0.75f);

			var f2 = 1 + 3 * Tween.EaseOut(f1);
			var f3 = 1 + 1.5f * Tween.EaseOut(f1);

			renderUltraTrailA.transform.localScale = new Vector3(f2, f2, 1f);
			renderUltraTrailB.transform.localScale = new Vector3(f3, f3, 1f);

			float c = NumExtensions.FindMidFactor(ultraTrailFactor, 0.35f, 1f);
			float a = 1 - c;
			renderUltraTrailA.color = new Color(1f, 1f, 1f, a);
			renderUltraTrailB.color = new Color(1f, 1f, 1f, a);

			if (ultraTrailFactor >= 1)
			{
				renderUltraTrailA.gameObject.SetActive(false);
				renderUltraTrailB.gameObject.SetActive(false);
			}
		}

		// Lets the shoot sound controller stop the loop whenever the player is not in a shooting
		// state.
		if (pstate != PlayerState.Shoot && pstate != PlayerState.ShootAir)
		{
			sfx.CheckShoot();
		}

		// Skipped once dead, because the death path sets `anim.speed` itself.
		if (pstate != PlayerState.Dead)
		{
			anim.speed = animspeed * tg;
			orbAnim.speed = orbAnimSpeed * tg;
		}

		ghostCircleDirection += 1 * manager.tStep;

		// Everything above keeps animating during cutscenes, warnings and pause; everything below
		// is gameplay and is skipped.
		if (pstate == PlayerState.Cutscene || pstate == PlayerState.Warning
			|| manager.IsPause)
		{
			return;
		}

		// Starts the shield loop 0.15 seconds after a Homer cast, once its one-shot sound has
		// begun.
		if (shieldSFXDelay > 0f)
		{
			shieldSFXDelay -= manager.deltatime;
			if (shieldSFXDelay <= 0f)
			{
				srcShield.Play();
				SetShieldPitch(1f);
			}
		}

		// Orb, charge glow and arm are hidden by default each frame; each state below re-enables
		// the ones it shows.
		orbRender.enabled = false;
		renderCharge.enabled = false;
		renderArm.enabled = false;

		if (powershotWarningDelay > 0f)
		{
			powershotWarningDelay -= manager.deltatime;
		}

		if (dashDelay > 0)
		{
			dashDelay -= manager.deltatime;
		}

		//FLASH
		if (flashDelay > 0)
		{
			flashDelay--;
		}
		else if (flashAmount > 0f)
		{
			NumExtensions.Step(ref flashAmount, 0.05f, 0);
			render.material.SetFloat("_FlashAmount", flashAmount);
			renderArm.material.SetFloat("_FlashAmount", flashAmount);
		}

		// During a spin dash the body pulses yellow with strength EaseInOut(dodgeFactor × 2) ×
		// 0.35. `spinFlash` makes the start sounds play once per spin, and the `else` branch
		// clears the pulse when the spin ends.
		if (spindashFactor > 0)
		{
			if (!spinFlash)
			{
				spinFlash = true;
				render.material.SetColor("_FlashColor", Color.yellow);
				renderArm.material.SetColor("_FlashColor", Color.yellow);
				manager.sfx.PlayOneShot(sfxSpinStart, 1f);

				if (GameInfo.UnlockChains)
				{
					manager.sfx.PlaySFXPlayer(sfxSpinBuild, 1f, 1f, 0f);
				}
			}

			float a = Tween.EaseInOut(dodgeFactor * 2f) * 0.35f;
			render.material.SetFloat("_FlashAmount", a);
			renderArm.material.SetFloat("_FlashAmount", a);
		}
		else
		{
			if (spinFlash)
			{
				spinFlash = false;
				render.material.SetFloat("_FlashAmount", 0);
				renderArm.material.SetFloat("_FlashAmount", 0);
			}
		}

		//SUPERCHARGE
		if (superchargeDelay > 0)
		{
			superchargeDelay -= manager.deltatime;
			if (superchargeDelay <= 0)
			{
				SetHue(new Vector4(0f, 0f, 0f, 0f));
				Flash(0.5f, Color.white, 0);
				shootRate = 0.8f;
			}
			else
			{
				superchargeFactor += 1.75f * manager.deltatime;
				SetHue(new Vector4(superchargeFactor, 0f, 0f, 0f));
			}
		}

		//Safety net
		if (pstate == PlayerState.Dead)
		{
			if (deaddelay > 0f)
			{
				deaddelay -= Time.unscaledDeltaTime;

				if (deaddelay <= 0f && !stabbed)
				{
					anim.Play("deadPart2");
					anim.speed = 0.5f;
					animspeed = 0.5f;
				}
			}

			//DEAD FAILSAFE
			if (Mathf.Abs(deadVelocity.x) > 0.001f)
			{
				pos += deadVelocity * manager.deltastepUnscaled;
				NumExtensions.Step(ref deadVelocity.y, 0.005f * manager.deltastepUnscaled, -0.5f);
				transform.position = pos;
				transform.localEulerAngles += new Vector3(0f, 0f, -deadVelocity.x * 10f * manager.deltastepUnscaled);
			}

			return;
		}
		// Keeps the body and arm visible during a grab even if the hurt flicker had hidden them.
		if (pstate == PlayerState.Chain)
		{
			render.enabled = true;
			renderArm.enabled = true;
		}

		if (UnlockSpinDash)
		{
			spinDown = controls.downHold;
		}

		// Blocks passive power gain while the player cannot move or while film time is stopped.
		bool canControl = true;
		if (!canmove || ((GameInfo.IsFilming && tStep <= 0f) || manager.FilmTimeFactor <= 0.01f))
		{
			canControl = false;
		}

		//TO DODGE SPOT (LEFT)
		if (pstate != PlayerState.Chain && pstate != PlayerState.Dodge && pstate != PlayerState.Jump &&
			pstate != PlayerState.ChargeAir && pstate != PlayerState.ShootAir)
		{
			if (controls.left || (controls.touchDodge && dodgeSpotIndex == 1))
			{
				if (dodgeSpotIndex > 0)
				{
					dodgeSpotIndex--;
					Dodge();
				}
			}

			//TO THE RIGHT
			else if (controls.right || (controls.touchDodge && dodgeSpotIndex == 0))
			{
				if (dodgeSpotIndex < level.DodgeSpots.Length - 1)
				{
					dodgeSpotIndex++;
					Dodge();
				}
			}

			//DOWNWARD SLAM
			if (controls.downHold && UnlockSpinDash)
			{
				if (spinDashCooldown <= 0)
				{
					SpinDash();
				}
			}
		}

		//JUMP
		if (pstate != PlayerState.Chain)
		{
			if (controls.up)
			{
				if (!isJumping)
				{
					dodgeSpotIndex++;

					if (dodgeSpotIndex >= level.DodgeSpots.Length)
					{
						dodgeSpotIndex = 0;
					}

					Jump();
				}
				else
				{
					if (numjumps < GameInfo.UnlockedJumps && GameInfo.UnlockedJumps > 0)
					{
						Jump();
					}
				}
			}

			// In the air `dodgeSpotIndex` already names the landing spot. One pair of directions
			// (or the touch dodge button) switches to the other spot before the backflip; the
			// opposite pair backflips toward the same spot.
			if (isJumping)
			{

				if (numjumps < GameInfo.UnlockedJumps && GameInfo.UnlockedJumps > 0)
				{
					if ((dodgeSpotIndex == 1 && controls.left) || (dodgeSpotIndex == 0 && controls.right) || manager.touch.CheckDodgePress())
					{
						dodgeSpotIndex++;
						if (dodgeSpotIndex >= level.DodgeSpots.Length)
						{
							dodgeSpotIndex = 0;
						}

						Backflip();
					}
					else if ((dodgeSpotIndex == 0 && controls.left) || (dodgeSpotIndex == 1 && controls.right))
					{
						Backflip();
					}
				}
			}
		}

		//Hurt delay
		if (hurtdelay > 0f && pstate != PlayerState.Chain)
		{
			hurtdelay -= manager.deltatime * 60f;
			if (GameInfo.IsFilming)
			{
				render.enabled = render.enabled;
			}
			else
			{
				if ((int)hurtdelay % 3 == 0 && hurtdelay < 120f)
				{
					render.enabled = !render.enabled;
				}
				if (hurtdelay <= 0f || manager.iscutscene)
				{
					render.enabled = true;
					if (isRush)
					{
						isRush = false;
						superHitFX.SetRush(false);
					}
				}
			}
		}

		
		// Passive refill of 0.00075 × tStep × `AutoFillFactor` × `AutoFillBonus` while the bar is
		// below 1. The bonus used here is the one computed just below on the previous frame.
		if (AutoFillFactor > 0 && GameInfo.UnlockPowerBarLV > 0 && pstate != PlayerState.Cutscene && pstate != PlayerState.Warning && canControl)
		{
			if (manager.Powerbar.ChargeFactor < 1)
			{
				manager.AddPower(0.00075f * manager.tStep * AutoFillFactor * AutoFillBonus, true);
			}
		}

		// Level 8 doubles the refill and a dance party raises it to five times.
		AutoFillBonus = 1f;
		if (boltLVL >= 8)
		{
			AutoFillBonus = 2;
			if (isDanceParty)
			{
				AutoFillBonus = 5;
			}

			// Idle dance progression at level 8. `prev` and `danceTime` bracket each threshold, so
			// each stage fires once: for example, going from 1.24 to 1.26 crosses 1.25 and plays
			// "danceLV2". The outglow intensity reaches 1 at the 3.75-second rainbow stage, which
			// also fills glow and power.
			if (dancePartyDelay <= 0)
			{
				float prev = danceTime;
				danceTime += manager.deltatime;

				float danceFactor = danceTime / 3.75f;
				outglow.SetIntensityFactor(danceFactor);

				if (danceTime >= 1.25f && prev < 1.25f)
				{
					manager.sfx.PlayImpactB(sfxShield, 1f, 1.1f, 0f);
					outglow.Show();
					anim.Play("danceLV2");
					bounce.SetBounce(BounceType.Soft);
					outglow.ChargeFX(1.5f);
				}

				if (danceTime >= 2.5f && prev < 2.5f)
				{
					manager.sfx.PlayImpactB(sfxShield, 1f, 1.2f, 0f);
					outglow.Show();
					anim.Play("danceLV3");
					bounce.SetBounce(BounceType.Soft);
					outglow.ChargeFX(2f);
				}

				if (danceTime >= 3.75f && prev < 3.75f)
				{
					manager.sfx.PlayImpactB(sfxRainbowReady, 1f, 1f, 0f);
					outglow.Show();
					anim.Play("danceLV4");
					bounce.SetBounce(BounceType.Soft);
					outglow.ChargeFX(3f);
					AddGlow(1, true);
					manager.AddPower(1, true);
					manager.Powerbar.SetRainbow(true);
					manager.Powerbar.ChargeFX(false);
				}

				if (danceTime >= 5f && prev < 5f)
				{
					manager.UnlockAchievement("danceoff");
				}
			}
		}

		//IDLE BEHAVIOR
		if (pstate == PlayerState.Idle)
		{
			orbRender.enabled = true;
			orbRender.transform.localScale = new Vector3(1f, 1f, 1f);
			orbAnimSpeed = 1f;
			PowerOrb.transform.position = transform.position + new Vector3(-0.26f, 0.1f, 0f);
			if (render.flipX)
			{
				PowerOrb.transform.position = transform.position + new Vector3(0.26f, 0.1f, 0f);
			}

			// At level 8, the idle state is replaced by the dance stage matching `danceTime`, and
			// the orb is hidden.
			if (boltLVL >= 8)
			{
				if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle"))
				{
					if (danceTime < 1.25f)
					{
						anim.Play("danceLV1");
					}
					else if (danceTime < 2.5f)
					{
						anim.Play("danceLV2");
					}
					else if (danceTime < 3.75f)
					{
						anim.Play("danceLV3");
					}
					else
					{
						anim.Play("danceLV4");
					}

					isDancing = true;
				}

				orbRender.enabled = false;
			}

			// Holding fire or autoshoot starts a charge. `toneFactor` = `chargePerStep` / 0.035
			// raises the charge sound's tone: 1 normally, 2 after a dodge or jump, about 2.86
			// after landing from an extra jump.
			if (controls.btnShootHeld || controls.isAutoshooting)
			{
				chargeFactor = 0;
				anim.Play("chargeLoop");
				pstate = PlayerState.Charge;
				powerShotDelay = 0f;

				float toneFactor = 1f * chargePerStep / 0.035f;
				sfx.PlaySFXShootOneShot(sfx.sfxShootCharge, GameInfo.shootVolume, toneFactor);
			}

			// Counted per frame, not per second, so the cadence follows the frame rate.
			capeSpeedDelay--;
			if (capeSpeedDelay <= 0)
			{
				capeSpeedDelay = (int)(Random.Range(2f, 3f) * 60f);
				capeSpeed = Random.Range(0.8f, 1.2f);
				animspeed = capeSpeed;
			}
		}
		else
		{
			if (isDancing)
			{
				isDancing = false;
			}

			if (pstate != PlayerState.Chain)
			{
				animspeed = 1f;
			}
		}

		//CHARGE SHOT
		if (pstate == PlayerState.Charge || pstate == PlayerState.ChargeAir)
		{
			chargeFactor += chargePerStep * manager.tStep;
			orbRender.enabled = true;
			orbAnimSpeed = 2.5f;
			renderCharge.transform.position = transform.position + new Vector3(-0.224f, -0.045f, 0f);
			if (render.flipX)
			{
				renderCharge.transform.position = transform.position + new Vector3(0.224f, -0.045f, 0f);
			}

			PowerOrb.transform.position = renderCharge.transform.position;
			renderCharge.enabled = true;
			animCharge.Play("charge", 0, chargeFactor);

			if (chargeFactor >= 1)
			{
				if (controls.btnShootHeld || controls.isAutoshooting)
				{
					// A large `boltDelay` makes the first bolt fire in this same frame, because
					// the shooting block further down sees the new shoot state.
					boltDelay = 100f;
					if (manager.sfx.ghostLaughDelay <= 0)
					{
						manager.sfx.ghostLaughPlayed = false;
					}

					if (GameInfo.UnlockBarrage)
					{
						firstShot = true;
					}
					barrageDelay = 1f;

					EnableJumpCollision(false);
					if (pstate == PlayerState.ChargeAir)
					{
						pstate = PlayerState.ShootAir;
					}
					else
					{
						pstate = PlayerState.Shoot;
					}

					chargePerStep = 0.035f;
					sfx.PlaySFXShoot(sfx.sfxShootLoop, GameInfo.shootVolume, true);

					sfx.PlaySFXShootOneShot(sfx.sfxShootOverlap, 0.5f);
				}
				else
				{
					chargePerStep = 0.035f;
					if (pstate == PlayerState.ChargeAir)
					{
						pstate = PlayerState.Jump;
						EnableJumpCollision(true);
					}
					else
					{
						pstate = PlayerState.Idle;
						EnableJumpCollision(false);
					}

					anim.Play("idle");
					sfx.PlaySFXShootOneShot(sfx.sfxShootFizzle, GameInfo.shootVolume);
				}
			}
		}

		//MOUSE POS AIMING
		Vector2 posAim = pos + new Vector2(0f, 0.25f);

		Vector3 mouseWorld = Vector3.zero;
		bool flip = false;

		// Below the 0.25 stick deadzone the flick latch resets, so the next push of the stick
		// picks a new lock-on target once.
		if (controls.joyAim.magnitude <= 0.25f)
		{
			gamepadFlicked = false;
		}

		// Aim source order: touch, then an active stick, then the mouse when no gamepad is used.
		// With a gamepad whose stick is idle, the previous `aimPos` is kept.
		if (controls.usingTouch)
		{
			aimPos = Geom.ToVectorDeg(3f, (manager.touch.aimAngle));
			flip = aimPos.x < 0f;
		}
		else if (controls.joyAim.magnitude > 0.25f)
		{
			// Stick input is scaled by 4 so `aimPos` sits at a similar distance to touch aim (3)
			// and mouse aim.
			aimPos = new Vector2(controls.joyAim.x * 4, controls.joyAim.y * 4);
			flip = (aimPos.x) < 0f;

			// On a fresh flick any arm lock and lock-on are dropped, and the nearest target within
			// 22.5° (aim assist) or 15° becomes the autoaim target.
			if (!gamepadFlicked)
			{
				gamepadFlicked = true;
				forceArmAngle = -100000;
				manager.autoaim.Disengage();

				Aimable target = null;
				if (useAimAssist)
				{
					target = GetAutoAimTargetNarrow(22.5f);
				}
				else
				{
					target = GetAutoAimTargetNarrow(15f);
				}

				if (target != null)
				{
					manager.autoaim.SetAim(target);
				}
			}
		}
		else if (!controls.usingGamepad)
		{
			mouseWorld = Camera.main.ScreenToWorldPoint(controls.inputMousePos);
			aimPos = mouseWorld.XY() - posAim;
			flip = mouseWorld.x < pos.x;
		}
		else
		{
			flip = aimPos.x < 0f;
		}

		// Holds the idle powershot pose for `powerShotDelay` seconds. The timer does not run while
		// `tg` is at or below 0.015, so a time freeze holds the pose.
		if (pstate == PlayerState.Idle && powerShotDelay > 0)
		{
			renderArm.enabled = render.enabled;
			orbRender.enabled = false;
			if (tg > 0.015f)
			{
				powerShotDelay -= manager.deltatime;
			}

			if (powerShotDelay <= 0)
			{
				anim.Play("idle");
				animspeed = 1;
				renderArm.enabled = false;
				orbRender.enabled = true;
			}
		}

		// Facing only follows the aim while a fire or special button is down. The arm pivot is (0,
		// 0.25) for mostly horizontal aim, (−0.1, 0.27) for up and (−0.18, 0.21) for down, with x
		// mirrored when facing the other way.
		if (pstate != PlayerState.Chain)
		{
			if (controls.btnShootHeld || controls.isAutoshooting || controls.btnSpecialPressed)
			{
				render.flipX = flip;
			}


			//Arm rotation
			Vector2 rPos = Vector2.zero;
			if (Mathf.Abs(aimPos.x) > Mathf.Abs(aimPos.y))
			{
				rPos = new Vector2(0f, 0.25f);
			}
			else
			{
				if (aimPos.y > 0f)
				{
					rPos = new Vector2(-0.1f, 0.27f);
				}
				else
				{
					rPos = new Vector2(-0.18f, 0.21f);
				}
			}

			renderArm.flipX = render.flipX;
			if (render.flipX)
			{
				rPos.x = -rPos.x;
			}

			arm.transform.position = pos + rPos;
			// An arm lock wins unless special is held. Otherwise the arm follows `aimPos`, except
			// while a powershot pose is still holding it.
			if (forceArmAngle > -100000 && !controls.btnSpecialPressed)
			{
				arm.transform.localEulerAngles = new Vector3(0f, 0f, forceArmAngle);
			}
			else if (powerShotDelay <= 0 || controls.btnSpecialPressed)
			{
				// `LookRotation` points the arm's up axis along `aimPos`, so its z rotation is the
				// aim angle minus 90°. The next lines add 90° back: aiming right gives z = 270°,
				// and 270 + 90 = 360° is the same direction as 0°.
				arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
			}
		}

		armAngle = (arm.transform.localEulerAngles.z + 90f) * Mathf.Deg2Rad;
		aimAngle = arm.transform.localEulerAngles.z + 90f;

		//FocusTarget
		Vector2 focusPrev = focusPos;
		if (focusFactor < 1f)
		{
			if (pstate == PlayerState.Chain)
			{
				focusFactor = NumExtensions.StepTowards(focusFactor, 0.02f, 1);
			}
			else
			{
				focusFactor = NumExtensions.StepTowards(focusFactor, 0.01f, 1);
			}
		}

		float f = Tween.EaseInOut(focusFactor);
		focusPos.x = focusPosOrig.x + ((transform.position.x / 2f) - focusPosOrig.x) * f;
		focusPos.y = focusPosOrig.y + (transform.position.y - focusPosOrig.y) * f;

		// During a grab the camera leans a quarter of the way toward the grab point. An enemy pull
		// spins the body 1080° (three turns) as the retract value goes from 0 to 1.
		if (pstate == PlayerState.Chain)
		{
			if (grabchainsActive.Count > 0)
			{
				var grabPos = grabchainsActive[0].GrabPos();
				focusPrev.x = focusPos.x + (grabPos.x * 0.25f);
				focusPrev.y = focusPos.y + (grabPos.y * 0.25f);

				if (isEnemyGrab)
				{
					float retractValue = grabchainsActive[0].GetRetract();
					if (retractValue < 1)
					{
						anim.Play("roll");
						EnableJumpCollision(true);
						renderArm.enabled = false;
						render.transform.localEulerAngles = new Vector3(0f, 0f, 1080f * Tween.EaseOut(retractValue));
					}
				}
			}
		}
		else if (controls.usingTouch)
		{
			// Touch look-ahead follows the aim drag, limited to `focusMaxLength`.
			if (manager.touch.touchHoldA)
			{
				float touchAngle = manager.touch.aimAngle;
				float touchLength = Mathf.Clamp(manager.touch.aimLength, 0f, focusMaxLength);
				focusPrev = focusPos + Geom.ToVectorDeg(touchLength, touchAngle);
			}
			else
			{
				focusPrev = focusPos;
			}
		}
		else if (controls.usingGamepad)
		{
			// Gamepad look-ahead is at most 2 units, in the stick's direction.
			float aimAngle = Geom.Direction(Vector2.zero, controls.joyAim);
			focusPrev = focusPos + Geom.ToVector(Mathf.Clamp(controls.joyAim.magnitude, 0f, 1f) * 2, aimAngle);
		}
		else
		{
			// Mouse look-ahead maps the cursor's screen position to −1…1 on each axis (a cursor at
			// 75% of the width gives 0.5) before easing it into an offset of up to
			// `focusMaxLength`.
			Vector2 mouseScreenPos = controls.inputMousePos;
			float f1w = mouseScreenPos.x / Screen.width;
			float f1h = mouseScreenPos.y / Screen.height;

			float mouseFocusX = f1w * 2f - 1f;
			float mouseFocusY = f1h * 2f - 1f;

			mouseFocusX = Mathf.Clamp(mouseFocusX, -1f, 1f);
			mouseFocusY = Mathf.Clamp(mouseFocusY, -1f, 1f);

			focusPrev.x = focusPos.x + focusMaxLength * Tween.EaseOut(mouseFocusX);
			focusPrev.y = focusPos.y + focusMaxLength * Tween.EaseOut(mouseFocusY);
		}

		// `EndWarning` drops `focusStep` to 0.001. It climbs back by 0.0025 per frame until it
		// reaches 0.1.
		if (focusStep < 0.1f)
		{
			NumExtensions.Step(ref focusStep, 0.0025f, 0.1f);
		}

		//Focuspoint
		if (manager.DEBUGCenterFocus)
		{
			focus.SetFocusTarget(Vector2.zero, 0.1f);
		}
		else if (canmove)
		{
			focus.SetFocusTarget(focusPrev, focusStep);
		}

		NumExtensions.Step(ref spinDashCooldown, manager.deltatime, 0f);

		//SHOOTING
		if (pstate == PlayerState.Shoot || pstate == PlayerState.ShootAir)
		{
			bool isAirShoot = pstate == PlayerState.ShootAir;
			bool air = isAirShoot && controls.btnShootHeld;
			bool ground = !isAirShoot && (controls.btnShootHeld || controls.isAutoshooting);

			//SHOOT LOOP
			if (air || ground)
			{
				orbRender.enabled = true;
				orbRender.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
				orbAnimSpeed = 2.5f;
				// Builds camera rumble up to 0.03 while firing.
				NumExtensions.Step(ref focus.rumbleAmount, 0.005f, 0.03f);

				renderArm.enabled = render.enabled;

				//ROTATE ARM LOCK ON	
				if (Mathf.Abs(aimPos.x) > Mathf.Abs(aimPos.y))
				{
					if (isAirShoot)
					{
						anim.Play("shootAirSide");
					}
					else
					{
						anim.Play("shootSide");
					}

					animArm.Play("armShootStraight");
				}
				else if (aimPos.y > 0f)
				{
					if (isAirShoot)
					{
						anim.Play("shootAirUp");
					}
					else
					{
						anim.Play("shootUp");
					}

					animArm.Play("armShootUp");
				}
				else
				{
					if (isAirShoot)
					{
						anim.Play("shootAirDown");
					}
					else
					{
						anim.Play("shootDown");
					}

					animArm.Play("armShootDown");
				}

				PowerOrb.transform.position = arm.transform.position.XY() + Geom.ToVector(1.15f, armAngle);
				//END AIMING SHOOT LOCK

				boltDelay += manager.deltatime * shootRate;

				if (GameInfo.UnlockBarrage)
				{
					barrageDelay -= manager.deltatime;
					if (barrageDelay <= 0)
					{
						barrageDelay = 1f;
					}
				}

				if (boltDelay >= boltInterval)
				{
					int boltAmt = 1;
					float boltSpread = 5f;
					// Bolts spawn 1.75 along the arm; the muzzle point at 0.9 is the spread
					// origin.
					float boltShootOut = 1.75f;
					Vector2 boltStart = arm.transform.position.XY() + Geom.ToVector(boltShootOut, armAngle);
					Vector2 particlePos = arm.transform.position.XY() + Geom.ToVector(0.9f, armAngle);
					forceArmAngle = -100000;
					// During the air-shot hover, every bolt pauses the drift below for 0.05
					// seconds.
					if (pstate == PlayerState.ShootAir && airShootDelay > 0)
					{
						airshotFallDelay = 0.05f;
					}

					Aimable currentAimable = null;

					//AUTOAIM
					if (controls.usingGamepad && level.master.input.aim.magnitude < 0.25f)
					{
						Vector2 autoPos = Vector2.zero;
						Aimable lastAimable = manager.autoaim.GetTarget();
						if (lastAimable != null)
						{
							currentAimable = lastAimable;
							autoPos = lastAimable.GetAimPos();
						}
						else
						{
							autoPos = GetAutoAimPos(out currentAimable);
						}

						if (currentAimable != null)
						{
							manager.autoaim.SetAim(currentAimable);
						}

						Vector2 posAutoAim = pos + new Vector2(0, 0.25f);
						aimPos = autoPos - posAutoAim;
						arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
						armAngle = (arm.transform.localEulerAngles.z + 90f) * Mathf.Deg2Rad;
						boltStart = arm.transform.position.XY() + Geom.ToVector(boltShootOut, armAngle);
						particlePos = arm.transform.position.XY() + Geom.ToVector(0.9f, armAngle);
						forceArmAngle = arm.transform.localEulerAngles.z;

						render.flipX = autoPos.x < pos.x;
						renderArm.flipX = render.flipX;
					}

					//AUTOAIM II
					else
					{
						Aimable lockedon = manager.autoaim.GetTarget();
						if (lockedon != null)
						{
							float posAngle = Geom.DegAngle(Vector2.zero, aimPos);
							float targetAngle = Geom.DegAngle(transform.position, lockedon.GetAimPos());
							if (Mathf.Abs(Mathf.DeltaAngle(posAngle, targetAngle)) > 20 || lockedon.GetAimPriority() <= -100000)
							{
								manager.autoaim.Disengage();
							}
							else
							{
								currentAimable = lockedon;
							}
						}

						if (currentAimable == null)
						{
							//Autoaim system
							if (useAimAssist)
							{
								currentAimable = GetAutoAimTargetNarrow(22.5f);
							}
							else
							{
								currentAimable = GetAutoAimTargetNarrow();
							}

							if (currentAimable != null)
							{
								manager.autoaim.SetAim(currentAimable);
							}
						}
					}

					//SHOOTING BOLT

					float currentEuler = arm.transform.localEulerAngles.z + 90f;
					// With aim assist, any chosen target also snaps this shot and the arm to it.
					if (useAimAssist)
					{
						if (currentAimable != null)
						{
							manager.autoaim.SetAim(currentAimable);
							Vector2 autoPos = currentAimable.GetAimPos();
							Vector2 posAutoAim = pos + new Vector2(0, 0.25f);
							aimPos = autoPos - posAutoAim;
							arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
							armAngle = (arm.transform.localEulerAngles.z + 90f) * Mathf.Deg2Rad;
							boltStart = arm.transform.position.XY() + Geom.ToVector(boltShootOut, armAngle);
							particlePos = arm.transform.position.XY() + Geom.ToVector(0.9f, armAngle);
							forceArmAngle = arm.transform.localEulerAngles.z;
							currentEuler = arm.transform.localEulerAngles.z + 90f;

							render.flipX = autoPos.x < pos.x;
							renderArm.flipX = render.flipX;
						}
					}

					// A pending barrage fans 2 + `barrageNumber` bolts over 65°. Otherwise the
					// first volley with barrage unlocked fans 5 over 45°, or 7 over 65° inside a
					// post-landing power window.
					if (barrageNumber > 0)
					{
						boltAmt = 2 + barrageNumber;
						boltSpread = 65f;
						manager.sfx.PlayPowerSFX(sfx.sfxBarrage, 0.5f, 1f);
						powerShotDelay = 0f;
						manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
						shake.SetShake(0.03f, 0.03f, true);
						barrageNumber = 0;
						firstShot = false;
					}
					else
					{
						if (firstShot)
						{
							firstShot = false;
							boltAmt = 5;
							boltSpread = 45f;
							powerShotDelay = 0f;

							if (backflipPowerDelay > 0 || doublePowerDelay > 0)
							{
								boltAmt = 7;
								boltSpread = 65f;
							}

							manager.ShakeCam(0.04f, 0.04f, true, 0.01f, 0.01f);
						}
					}

					// Fan layout: with 5 bolts over 45°, `boltGap` is 9 and `boltStraight` is 45 /
					// 2.5 + 4.5 = 22.5, so the bolts leave at −22.5, −13.5, −4.5, 4.5 and 13.5°
					// from the arm.
					if (boltAmt > 1)
					{
						float boltGap = boltSpread / boltAmt;
						float boltStraight = boltSpread / (boltAmt / 2f) + (boltGap / 2f);
						for (int i = 0; i < boltAmt; i++)
						{
							float boltDir = currentEuler - boltStraight + boltGap * i;
							Vector2 boltOut = particlePos + Geom.ToVectorDeg(0.85f, boltDir);

							Bolt bolt = GetBolt(boltOut);
							bolt.Init(manager, boltLVL, particlePos);
							bolt.SetAimedTarget(currentAimable);
							// Bolts carry a ×2 multiplier when the power bar holds at least five
							// charges.
							if (manager.Powerbar.GetCharges() >= 5 || firstShot)
							{
								bolt.SetMultiplyer(2);
							}
							else
							{
								bolt.SetMultiplyer(1);
							}

							float speed = Random.Range(0.3f, 0.4f);
							bolt.LaunchBolt(speed, boltDir, currentEuler, false, false);
						}
					}
					else
					{
						// A single bolt leaves at the arm angle offset by `NumExtensions.Slingr`
						// of the 5° spread.
						float boltDir = currentEuler + NumExtensions.Slingr(boltSpread);
						Bolt bolt = GetBolt(boltStart);
						bolt.Init(manager, boltLVL, particlePos);
						bolt.SetAimedTarget(currentAimable);
						if (manager.Powerbar.GetCharges() >= 5 || firstShot)
						{
							bolt.SetMultiplyer(2);
						}
						else
						{
							bolt.SetMultiplyer(1);
						}

						float speed = Random.Range(0.4f, 0.45f);
						bolt.LaunchBolt(speed, boltDir, currentEuler, false, false);
					}

					boltDelay = 0f;
				}

				// Air shooting drifts along the jump path at a fifth of the jump step unless
				// paused, rising with EaseOut(2 × progress). When `airShootDelay` (0.65 seconds)
				// runs out it drops back to a rolling jump; reaching the spot lands while still
				// shooting.
				if (pstate == PlayerState.ShootAir)
				{
					if (airshotFallDelay <= 0)
					{
						dodgeFactor += jumpStep * tStep * 0.2f;
					}
					airshotFallDelay -= manager.deltatime;

					if (airShootDelay <= 0)
					{
						pstate = PlayerState.Jump;
						anim.Play("roll");
						EnableJumpCollision(true);
						render.flipX = DodgeSpotCurrent.transform.position.x < dodgeSpotLast.transform.position.x;
					}
					airShootDelay -= manager.deltatime;

					Vector2 startPos = jumpPos;
					Vector2 endPos = (DodgeSpotCurrent.transform.position).XY();

					Vector2 currentPos = startPos + (endPos - startPos) * dodgeFactor;
					currentPos.y += jumpHeight * Tween.EaseOut(dodgeFactor * 2);
					pos = currentPos;

					if (dodgeFactor >= 1f)
					{
						spinDashPushDownFactor = 0;
						if (numjumps > 0)
						{
							// Landing from an extra jump opens 0.5-second double-jump and backflip
							// power windows and makes the next charge faster.
							doublePowerDelay = 0.5f;
							backflipPowerDelay = 0.5f;
							chargePerStep = 0.1f;
						}

						numjumps = 0;

						if (rollFlip)
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump[0]);
						}
						else
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump[1]);
						}

						isJumping = false;
						pos = DodgeSpotCurrent.transform.position;
						jumpStep = 0.035f;
						jumpHeight = 2.5f;
						render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
						pstate = PlayerState.Shoot;
						EnableJumpCollision(false);

						DodgeSpot ds = DodgeSpotCurrent.GetComponent<DodgeSpot>();
						if (ds != null)
						{
							ds.OnLand(false);
						}
					}
				}

			}
			else //EXIT SHOOT LOOP
			{
				if (pstate == PlayerState.ShootAir)
				{
					pstate = PlayerState.Jump;
					anim.Play("roll");
					EnableJumpCollision(true);
					render.flipX = DodgeSpotCurrent.transform.position.x < dodgeSpotLast.transform.position.x;
				}
				else
				{
					pstate = PlayerState.Idle;
					anim.Play("idle");
					EnableJumpCollision(false);
				}

			} //End of if ShootShootLOOP	

		}

		//RAILING
		if (UnlockSpinDash && starFactor < 1 && glowFactor >= 1 && controls.downHold)
		{
			if (starFactor < 0.5f)
			{
				manager.sfx.PlayOneShot(sfxStarStart, 1f);
				srcSpin.clip = sfxStarLoop;
				srcSpin.loop = true;
				srcSpin.Play();
				srcSpin.pitch = 1f;
				bounce.SetBounce(BounceType.HardSoft);
				starAppearFactor = 0f;
				starA.Color = new Color(1f, 1f, 1f, 0f);
				starB.Color = new Color(1f, 1f, 0f, 0f);
			}

			starFactor = 1f;

			//PowerChains
			if (UnlockChains)
			{
				if (!isChainsAiming)
				{
					aimLineFactor = 0;
				}

				isChainsCharged = true;

				isChainsAiming = true;
				ShowAimLine();
				aimLineA.color = new Color(1f, 1f, 1f, 0f);
				aimLineB.color = new Color(1f, 1f, 1f, 0f);
				chainFadeFactor = 1f;
			}
		}

		// Dodge: progress advances by (0.05 + 0.1 × `spindashFactor`) × tStep, taking 20 steps
		// normally and about 6.7 at full spin. While spinning, further left, right or up inputs
		// chain new dodges or a jump.
		if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
		{
			if (pstate == PlayerState.Dodge)
			{
				dodgeFactor += (0.05f + 0.1f * spindashFactor) * manager.tStep;
				if (spindashFactor > 0)
				{
					spindashFactor += 0.05f * tStep;

					if (spindashFactor >= 1)
					{
						spindashFactor = 1;
					}

					if (controls.left || controls.touchDodge)
					{
						if (dodgeSpotIndex > 0)
						{
							dodgeSpotIndex--;
							Dodge();
						}
					}

					//TO THE RIGHT SPIN DASH
					if (spindashFactor > 0 && (controls.right || controls.touchDodge))
					{
						if (dodgeSpotIndex < level.DodgeSpots.Length - 1)
						{
							dodgeSpotIndex++;
							Dodge();
						}
					}

					//JUMP SPIN DASH
					if (controls.up)
					{
						dodgeSpotIndex++;

						if (dodgeSpotIndex >= level.DodgeSpots.Length)
						{
							dodgeSpotIndex = 0;
						}

						Jump();
					}
				}

				Vector2 startPos = dodgeSpotLast.transform.position;
				Vector2 endPos = DodgeSpotCurrent.transform.position;
				// The position eases from the last spot to the current one.
				pos = startPos + (endPos - startPos) * Tween.EaseOut(dodgeFactor);

				// One full turn per dodge. A spin dash uses `spindashFlip` for the direction; a
				// normal dodge turns against the direction of travel.
				if (spindashFactor > 0)
				{
					if (spindashFlip)
					{
						render.transform.eulerAngles = new Vector3(0f, 0f, dodgeFactor * 360f);
					}
					else
					{
						render.transform.eulerAngles = new Vector3(0f, 0f, dodgeFactor * -360f);
					}
				}
				else
				{
					if (endPos.x > startPos.x)
					{
						render.transform.eulerAngles = new Vector3(0f, 0f, dodgeFactor * -360f);
					}
					else
					{
						render.transform.eulerAngles = new Vector3(0f, 0f, dodgeFactor * 360f);
					}
				}

				// Releasing left, right and down all at once ends a spin dash early.
				bool spinReleased = false;
				if (spindashFactor > 0f && (!controls.leftHold && !controls.rightHold && !controls.downHold))
				{
					spinReleased = true;
				}

				if (dodgeFactor >= 1 | spinReleased)
				{
					isJumping = false;
					if (numjumps > 0)
					{
						doublePowerDelay = 0.5f;
						backflipPowerDelay = 0.5f;
						chargePerStep = 0.1f;
					}

					numjumps = 0;
					pos = DodgeSpotCurrent.transform.position;

					DodgeSpot ds = DodgeSpotCurrent.GetComponent<DodgeSpot>();
					if (ds != null)
					{
						ds.OnDodge(false);
					}

					// On arrival, a held direction (left at spot 0, right at spot 1) or held down
					// starts another spin dash if the cooldown allows; otherwise the character
					// lands in idle.
					bool spun = false;
					if (UnlockSpinDash)
					{
						if (dodgeSpotIndex == 0 && controls.leftHold && spinDashCooldown <= 0)
						{
							SpinDash();
							spun = true;
							spindashFlip = true;
						}

						if (dodgeSpotIndex == 1 && controls.rightHold && spinDashCooldown <= 0)
						{
							SpinDash();
							spun = true;
							spindashFlip = false;
						}
						if (controls.downHold && spinDashCooldown <= 0)
						{
							SpinDash();
							spun = true;
						}
					}

					if (!spun)
					{
						anim.Play("idle");
						spindashFactor = 0f;

						if (rollFlip)
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandRoll[0], 1f, 1f);
						}
						else
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandRoll[1], 1f, 1f);
						}

						EnableJumpCollision(false);
						render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
						pstate = PlayerState.Idle;
					}
				}
			}
			else if (pstate == PlayerState.Jump)
			{
				// A powershot pose in the air freezes jump progress for `powerShotDelay` (0.175
				// seconds), then resumes the roll.
				if (powerShotDelay > 0)
				{
					renderArm.enabled = render.enabled;
					if (tg > 0.015f)
					{
						powerShotDelay -= manager.deltatime;
					}

					if (powerShotDelay <= 0)
					{
						anim.Play("roll");
						EnableJumpCollision(true);
						render.flipX = DodgeSpotCurrent.transform.position.x < dodgeSpotLast.transform.position.x;
					}
				}
				else
				{
					// After an air charge, `airShootFactor` restarts at 0 and climbs back to 1 by
					// 0.075 × tStep, so the jump resumes gradually over about 13 steps.
					dodgeFactor += jumpStep * tStep * airShootFactor;
					NumExtensions.Step(ref airShootFactor, 0.075f * tStep, 1f);

					// Holding down past 35% of the jump builds the push-down, which adds its own
					// share of `jumpStep` to the progress.
					if (UnlockSpinDash)
					{
						if (controls.downHold && dodgeFactor >= 0.35f)
						{
							NumExtensions.Step(ref spinDashPushDownFactor, 0.04f * tStep, 1f);

							dodgeFactor += jumpStep * tStep * spinDashPushDownFactor;
						}
						else
						{
							spinDashPushDownFactor = 0f;
						}
					}

					Vector2 startPos = jumpPos;
					Vector2 endPos = DodgeSpotCurrent.transform.position.XY();

					// The body turns 360° plus 180° per extra jump, so a first double jump turns
					// 540°.
					float rotAmt = 360f;
					rotAmt += 180f * numjumps;

					float f1 = dodgeFactor * rotAmt;
					if (endPos.x >= startPos.x)
					{
						render.transform.eulerAngles = new Vector3(0f, 0f, (render.flipX ? f1 : -f1));
					}
					else
					{
						render.transform.eulerAngles = new Vector3(0f, 0f, (render.flipX ? -f1 : f1));
					}

					// Arc: the height rises with EaseOut over the first half and falls with EaseIn
					// over the second, peaking at `jumpHeight` at progress 0.5 (3.15 for a normal
					// jump). A full push-down halves that peak.
					Vector2 currentPos = startPos + (endPos - startPos) * dodgeFactor;

					float height = jumpHeight - (jumpHeight * 0.5f * spinDashPushDownFactor);
					if (dodgeFactor < 0.5f)
					{
						currentPos.y += height * Tween.EaseOut(dodgeFactor * 2f);
					}
					else
					{
						currentPos.y += height - (height * Tween.EaseIn((dodgeFactor - 0.5f) * 2f));
					}

					pos = currentPos;
					if (dodgeFactor >= 1f)
					{
						//FULL JUMP STOP
						spinDashPushDownFactor = 0;
						if (numjumps > 0)
						{
							doublePowerDelay = 0.5f;
							backflipPowerDelay = 0.5f;
							chargePerStep = 0.1f;
						}

						numjumps = 0;

						if (rollFlip)
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump[0]);
						}
						else
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump[1]);
						}

						isJumping = false;
						pos = DodgeSpotCurrent.transform.position;
						jumpStep = 0.035f;
						jumpHeight = 2.5f;
						bool spun = false;
						if (UnlockSpinDash)
						{
							if (dodgeSpotIndex == 0 && controls.leftHold && spinDashCooldown <= 0)
							{
								SpinDash();
								spun = true;
								spindashFlip = true;
							}

							if (dodgeSpotIndex == 1 && controls.rightHold && spinDashCooldown <= 0)
							{
								SpinDash();
								spun = true;
								spindashFlip = false;
							}

							// A down slam on landing picks its spin direction from the facing and
							// from which side of x = 0 the character is on.
							if (controls.downHold && spinDashCooldown <= 0)
							{
								bounce.SetBounce(BounceType.HardFast);
								shake.SetShake(0f, 0.03f, false);
								SpinDash();
								spun = true;
								if (pos.x < 0f)
								{
									spindashFlip = !render.flipX;
								}
								else
								{
									spindashFlip = render.flipX;
								}
							}
						}

						if (!spun)
						{
							anim.Play("idle");
							render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
							pstate = PlayerState.Idle;
							EnableJumpCollision(false);
						}

						DodgeSpot ds = DodgeSpotCurrent.GetComponent<DodgeSpot>();
						if (ds != null)
						{
							ds.OnLand(false);
						}
					}
					else //NOT REACHED TARGET 
					{
						// One air charge per jump (`canAircharge` is set by `Jump` or `Backflip`
						// when air shots are unlocked), allowed after 5% of the jump.
						if (controls.btnShootPress && dodgeFactor >= 0.05f)
						{
							if (canAircharge && canmove)
							{
								chargeFactor = 0f;
								canAircharge = false;
								airShootFactor = 0f;
								airShootDelay = 0.65f;
								anim.Play("chargeLoop");
								pstate = PlayerState.ChargeAir;

								render.transform.localEulerAngles = Vector3.zero;
								shake.SetShake(0f, 0.03f, true);
								float toneFactor = 1f * chargePerStep / 0.035f;
								sfx.PlaySFXShootOneShot(sfx.sfxShootCharge, GameInfo.shootVolume, toneFactor);
								sfx.PlayStrong(manager.sfx.sfxChargeAir);
							}
						}
					}
				}
			}// END JUMP
		}
		else if (pstate != PlayerState.Chain &&
			pstate != PlayerState.ShootAir && pstate != PlayerState.ChargeAir && pstate != PlayerState.GrabFail)
		{
			pos = DodgeSpotCurrent.transform.position;
		}

		//Shake
		shake.Update();
		prevPos = transform.position;
		transform.position = pos + shake.offset;

		//SUPERBOLT FIRE
		currentArmAngle = armAngle * Mathf.Rad2Deg;
		
		// The special button fires a superbolt when power charges remain or the glow is full.
		if ((controls.btnSpecialPressed || controls.touchSpecial)
			&& GameInfo.UnlockPowerBarLV > 0 && pstate != PlayerState.Chain
			&& pstate != PlayerState.Cutscene && pstate != PlayerState.Warning)
		{
			if (CanPowerhshot)
			{
				if (manager.Powerbar.GetCharges() > 0 || glowFactor >= 1)
				{
					ShootSuperBolt();
				}
			}
		}

		//SPELLS
		if (controls.btnSpellPress)
		{
			SpellType st = SpellType.None;
			for (int i = 2; i >= 0; i--)
			{
				if (spells[i] != SpellType.None)
				{
					st = spells[i];
					spells[i] = SpellType.None;
					GameInfo.CurrentSpells[i] = SpellType.None;
					manager.Powerbar.EmptySpellslot(i);
					break;
				}
			}
			if (st != SpellType.None)
			{
				ShootSpecialAttack(st);
			}
		}

		// Number keys cast a specific slot.
		if (controls.pressNum1 && spells[0] != SpellType.None)
		{
			ShootSpecialAttack(spells[0]);
			spells[0] = SpellType.None;
			GameInfo.CurrentSpells[0] = SpellType.None;
			manager.Powerbar.EmptySpellslot(0);
		}

		if (controls.pressNum2 && spells[1] != SpellType.None)
		{
			ShootSpecialAttack(spells[1]);
			spells[1] = SpellType.None;
			GameInfo.CurrentSpells[1] = SpellType.None;
			manager.Powerbar.EmptySpellslot(1);
		}

		if (controls.pressNum3 && spells[2] != SpellType.None)
		{
			ShootSpecialAttack(spells[2]);
			spells[2] = SpellType.None;
			GameInfo.CurrentSpells[2] = SpellType.None;
			manager.Powerbar.EmptySpellslot(2);
		}

		// Reticle: with a gamepad it fades in at 0.035 per frame while the stick is past 0.5 and
		// sits 0.5 to 3.5 units from the arm. Otherwise it follows the mouse.
		Vector2 mousePos = Camera.main.ScreenToWorldPoint(controls.inputMousePos);
		if (controls.usingGamepad)
		{
			if (controls.joyAim.magnitude > 0.5f)
			{
				aimPadAngle = Geom.DegAngle(Vector2.zero, controls.joyAim);
				NumExtensions.Step(ref aimPadFactor, 0.035f, 1f);
				manager.SetAimAlpha(aimPadFactor);
			}
			else
			{
				NumExtensions.Step(ref aimPadFactor, 0.05f, 0f);
				manager.SetAimAlpha(aimPadFactor);
			}

			float fx = 0.5f + 3 * Tween.EaseOut(aimPadFactor);
			Vector2 aimPadPos = arm.transform.position.XY() + Geom.ToVectorDeg(fx, aimPadAngle);

			manager.UpdateAim(aimPadPos, aimPadAngle);
		}
		else
		{
			manager.UpdateAim(mousePos, aimAngle);
		}

		//STONE

		if (renderStone != null)
		{
			if (showStoneDelay > 0)
			{
				showStoneDelay -= manager.deltatime;
				if (stoneFactor < 1f)
				{
					NumExtensions.Step(ref stoneFactor, 0.05f * tStep, 1f);
					renderStone.color = new Color(1f, 1f, 1f, stoneFactor * 0.25f);
					renderStoneEXP.color = new Color(1f, 1f, 1f, stoneFactor);
				}
			}
			else
			{
				if (stoneFactor > 0)
				{
					NumExtensions.Step(ref stoneFactor, 0.05f * tStep, 0);
					renderStone.color = new Color(1f, 1f, 1f, stoneFactor * 0.25f);
					renderStoneEXP.color = new Color(1f, 1f, 1f, stoneFactor);
				}
			}

			// The fill bar's height is the share of the current level earned, times 0.76: for
			// example, 2500 experience between 1000 and 4000 gives 0.5 and a height of 0.38.
			if (exp > 0)
			{
				float exp1 = (exp - expPrev) / (expNext - expPrev);
				float exp2 = 0.76f * exp1;
				renderStoneEXP.size = new Vector2(0.76f, exp2);
			}

			// Level-up shine: a band narrowing from 5 to 1 over the stone, with the bar shown full
			// and flashing while it lasts.
			if (supershineFactor < 1)
			{
				renderShine.enabled = true;
				NumExtensions.Step(ref supershineFactor, 0.015f * tStep, 1);
				float fx = Tween.EaseOut(supershineFactor);
				renderShine.transform.localScale = new Vector3(5 - 4 * fx, 1f, 1f);
				renderShine.color = new Color(1f, 1f, 1f, 1 - supershineFactor);
				renderStoneEXP.color = new Color(1f, 1f, 1f, 1);
				renderStoneEXP.size = new Vector2(0.76f, 0.76f);
				renderStoneEXP.material.SetFloat("_FlashAmount", 0.5f - 0.5f * supershineFactor);

				if (supershineFactor <= 0)
				{
					renderShine.enabled = false;
				}
			}

			// Debris pickup pulse: the stone shrinks back from 1.35 to 1 as `stoneCollectFactor`
			// returns to 1.
			if (stoneCollectFactor < 1)
			{
				NumExtensions.Step(ref stoneCollectFactor, 0.15f * tStep, 1);
				float fx = 1.35f - 0.35f * Tween.EaseOut(stoneCollectFactor);
				renderStone.transform.localScale = new Vector3(fx, fx, 1f);
				renderStoneEXP.material.SetFloat("_FlashAmount", 1 - stoneCollectFactor);
			}

			// The stone rises up to 1 unit above the player as it fades in, and `magnetPos`
			// follows 0.38 above it.
			renderStone.transform.position = transform.position + new Vector3(0, 1f * Tween.EaseOut(stoneFactor), 0f);
			magnetPos = renderStone.transform.position + new Vector3(0f, 0.38f, 0f);
		}


		//REMIX CHAIN

		if (isChainsAiming)
		{

			NumExtensions.Ease(ref manager.timeFreezeAlphaTarget, 0.1f, 0.65f);

			if (!controls.downHold && chainFadeFactor > 0)
			{
				if (chainFadeFactor >= 1)
				{
					manager.sfx.PlayOneShot(sfxStarStop, 1f);
					srcSpin.Stop();
					srcSpin.pitch = 1f;
				}

				NumExtensions.Step(ref chainFadeFactor, 0.0175f * tStep, 0f);
				if (chainFadeFactor <= 0)
				{
					DepleteChains();
					manager.timeFreezeAlphaTarget = 0f;
				}
			}
		}
		else
		{
			manager.timeFreezeAlphaTarget = 0f;
		}

		// Spin dash squashes the body up to 1.2 wide and 0.8 tall and feeds power and glow each
		// step. The glow gain is scaled by 1 + level / 16, which is 1.5 at level 8.
		if (spindashFactor > 0)
		{
			float s1x = 1f + 0.2f * spindashFactor;
			float s1y = 1f - 0.2f * spindashFactor;

			transform.localScale = bounce.scale * new Vector2(s1x, s1y);

			if (canmove && PowerOnAction)
			{
				manager.AddPower((0.001f + 0.0025f * spindashFactor) * manager.tStep, false);
				float boostFactor = 1 + boltLVL / 16f;
				AddGlow(((0.005f + 0.0015f * spindashFactor)) * manager.tStep * boostFactor, true);
			}
		}
		else if (spinDashPushDownFactor > 0)
		{
			// Push-down stretches the body up to 0.5 wide and 1.5 tall.
			float s1x = 1f - 0.5f * spinDashPushDownFactor;
			float s1y = 1f + 0.5f * spinDashPushDownFactor;

			transform.localScale = bounce.scale * new Vector2(s1x, s1y);
		}
		else
		{
			transform.localScale = bounce.scale;
		}

		// The stars follow and counter-rotate around the body. After down is released they shrink
		// and fade while the loop pitch drops toward 0.5, and the loop stops when the star is
		// gone.
		if (starFactor > 0)
		{
			starA.transform.position = render.transform.position;
			starB.transform.position = render.transform.position;
			starA.transform.localEulerAngles += new Vector3(0f, 0f, 10f * manager.tStep);
			starB.transform.localEulerAngles -= new Vector3(0f, 0f, 10f * manager.tStep);

			if (!controls.downHold && starAppearFactor >= 1f)
			{
				NumExtensions.Step(ref starFactor, 0.0175f * tStep, 0f);

				srcSpin.pitch = 0.5f + starFactor * 0.5f;

				float fx = 0.75f + 0.25f * starFactor;
				starA.transform.localScale = new Vector2(fx, fx);
				starB.transform.localScale = new Vector2(fx, fx);
				starA.Color = new Color(1f, 1f, 1f, starFactor);
				starB.Color = new Color(1f, 1f, 0f, starFactor);

				if (starFactor <= 0)
				{
					srcSpin.Stop();
					srcSpin.pitch = 1f;
				}
			}
		}

		// A spin dash also lowers the sprite by up to 0.35.
		float squishDown = 0.35f * Tween.EaseOut(spindashFactor);
		render.transform.localPosition = new Vector3(0f, -squishDown);
		bounce.Update();
	}

	/// <summary>
	/// Runs after every `Update`, so grabs use this frame's `aimAngle` and the cone width
	/// `aimLineDelta` from the previous frame's aim-line step at the end of this method.
	/// </summary>
	private void LateUpdate()
	{
		bool btnGrab = level.master.input.btnGrab.press;
		bool btnChains = false;
		if (GameInfo.UsingController)
		{
			// On a controller, armed chains fire when down is released or fire is pressed; on
			// keyboard and mouse they need a fire press.
			btnChains = isChainsAiming && (!controls.downHold || controls.btnShootPress);
		}
		else
		{
			btnChains = isChainsAiming && controls.btnShootPress;
		}

		bool btnTouchGrab = manager.touch.CheckGrabPress();

		if (pstate != PlayerState.Chain && pstate != PlayerState.Cutscene && pstate != PlayerState.Dead && pstate != PlayerState.Warning && !manager.IsPause)
		{
			if (UnlockChains)
			{

				if (btnChains)
				{
					List<Aimable> bulletAimables = manager.aimables;

					bool isGrabbingFail = false;
					bool isGrabbed = false;

					// Bullet grab: every active bullet 1.5 to 15 units from the aim center and
					// within the cone is a candidate, and each grabbable, not-yet-grabbed one gets
					// its own chain. Any grab spends the chains, the glow and the spin dash.
					if (GameInfo.UnlockBulletGrab)
					{
						List<DangerBullet> bullets = level.bulletPoolActive;
						if (bullets != null && pstate != PlayerState.GrabFail)
						{
							bool bulletGrabbed = false;

							//Bullet grab check
							List<DangerBullet> targetList = new List<DangerBullet>();
							Vector3 playerPos = aimCenter.transform.position;

							foreach (DangerBullet bullet in bullets)
							{
								if (bullet.gameObject.activeInHierarchy == false) { continue; }
								{
									Vector3 bulletPos = bullet.transform.position;
									float alignment = Geom.DegAngle(playerPos, bulletPos);
									float distance = Geom.Distance(playerPos, bulletPos);
									if (Mathf.Abs(Mathf.DeltaAngle(aimAngle, alignment)) < aimLineDelta)
									{
										if (distance > 1.5f && distance < 15f)
										{
											targetList.Add(bullet);
										}
									}
								}
							}

							if (targetList.Count > 0)
							{
								foreach (DangerBullet target in targetList)
								{

									if (target.canGrab && !target.isGrabbed)
									{
										GrabBullet(target);
										isGrabbed = true;
										bulletGrabbed = true;
									}
								}
							}

							if (bulletGrabbed)
							{
								DepleteChains();
								glowFactor = 0;
								ultraFX.Burst();
								srcSpin.Stop();
								transform.localScale = Vector3.one;
								render.transform.localPosition = Vector3.zero;
								spindashFactor = 0f;
							}
						}
					}

					// Enemy grab, using the same cone and range. A target whose grab would fail is
					// only taken when it is the sole candidate and no bullet was grabbed. The loop
					// stops once a grab has put the player in the grab-fail state.
					if (bulletAimables != null && bulletAimables.Count > 0)
					{


						bool enemyGrabbed = false;

						List<Aimable> targetList = new List<Aimable>();
						Vector3 playerPos = aimCenter.transform.position;

						foreach (Aimable aimable in bulletAimables)
						{
							float alignment = Geom.DegAngle(playerPos, aimable.GetAimPos());
							float distance = Geom.Distance(playerPos, aimable.GetAimPos());
							if (Mathf.Abs(Mathf.DeltaAngle(aimAngle, alignment)) < aimLineDelta)
							{
								if (distance > 1.5f && distance < 15f)
								{
									targetList.Add(aimable);
								}
							}
						}

						if (targetList.Count > 0)
						{
							foreach (Aimable target in targetList)
							{
								if (target.CanGrab(out isGrabbingFail))
								{
									if (isGrabbingFail)
									{
										if (targetList.Count != 1 || isGrabbed)
										{
											continue;
										}
										else
										{
											GrabEnemy(target);
											enemyGrabbed = true;
											if (pstate == PlayerState.GrabFail)
											{
												break;
											}
										}
									}
									else
									{
										GrabEnemy(target);
										enemyGrabbed = true;
										if (pstate == PlayerState.GrabFail) { break; }
									}
								}
							}
						}

						if (enemyGrabbed)
						{
							DepleteChains();
							glowFactor = 0;
							ultraFX.Burst();
							transform.localScale = Vector3.one;
							render.transform.localPosition = Vector3.zero;
							spindashFactor = 0f;
						}

					}

				}
			}

			// The grab button pulls the plate piece nearest the player. Q or a left click pulls
			// the piece registered through `SetAimPiece` this frame.
			if (pstate != PlayerState.Chain)
			{

				if (btnGrab || btnTouchGrab)
				{
					GameObject[] pieces = GameObject.FindGameObjectsWithTag("PlatePiece");
					if (pieces != null && pieces.Length > 0)
					{
						//Find local nearest
						PlatePiece target = pieces[0].GetComponent<PlatePiece>();
						float distance = Geom.DistanceTo(transform.position.XY(), target.transform.position.XY());

						for (int i = 0; i < pieces.Length; i++)
						{
							float fx = Geom.DistanceTo(transform.position.XY(), pieces[i].transform.position.XY());
							if (fx < distance)
							{
								target = pieces[i].GetComponent<PlatePiece>();
								distance = fx;
							}
						}

						GrabPiece(target);
					}
				}
				else
				{
					if (aimPiece != null)
					{
						bool qButton = false;

						if (Keyboard.current != null)
						{
							qButton = Keyboard.current.qKey.wasPressedThisFrame;
						}

						if (!qButton && Mouse.current != null)
						{
							qButton = Mouse.current.leftButton.wasPressedThisFrame;
						}

						if (qButton)
						{
							GrabPiece(aimPiece);
						}
					}
				}
			}
		}

		// Cleared every frame, so a caller must call `SetAimPiece` on each frame the piece stays
		// aimed at.
		aimPiece = null;
		if (aimLine != null)
		{

			if (aimLineA.enabled)
			{
				Aimable lockedAimable = null;
				// With the cone shown and the stick idle on a gamepad, the aim angle and arm snap
				// to the autoaim target.
				if (controls.usingGamepad && level.master.input.aim.magnitude < 0.25f)
				{
					Vector2 autoPos = Vector2.zero;
					Aimable lastAimable = manager.autoaim.GetTarget();
					if (lastAimable != null)
					{
						lockedAimable = lastAimable;
					}
					else
					{
						autoPos = GetAutoAimPos(out lockedAimable);
					}

					if (lockedAimable != null)
					{
						manager.autoaim.SetAim(lockedAimable);

						aimAngle = Geom.DegAngle(transform.position, lockedAimable.GetAimPos());

						forceArmAngle = aimAngle - 90f;
						arm.transform.localEulerAngles = new Vector3(0f, 0f, aimAngle - 90f);
						armAngle = (arm.transform.localEulerAngles.z + 90f) * Mathf.Deg2Rad;
					}
				}
			}

			aimLine.transform.position = transform.position;
			aimLine.transform.localEulerAngles = new Vector3(0f, 0f, aimAngle);

			if (aimLineA.enabled)
			{

				// Cone widening: `aimLineFactor` eases toward 1 + charge until it passes 0.95 +
				// charge. After that it creeps toward 2 + charge / 2 by a step of 0.01 that
				// shrinks to 0 as it nears that end.
				float charge = manager.Powerbar.ChargeFactor;
				if (aimLineFactor < 0.95f + charge)
				{
					NumExtensions.Ease(ref aimLineFactor, 0.2f * manager.tStep, 1f + charge);
				}
				else
				{
					float extraLine = charge * 0.5f;
					float f1 = NumExtensions.FindMidFactor(aimLineFactor, 0.95f, 2f + extraLine);
					float m1 = 0.01f - 0.01f * f1;
					NumExtensions.Step(ref aimLineFactor, m1 * manager.tStep, 2f + extraLine);
				}

				// A factor of 1 gives a 15° half-angle and 2 gives 25°.
				aimLineDelta = 5 + 10f * aimLineFactor;
				aimLineA.transform.localEulerAngles = new Vector3(0f, 0f, -aimLineDelta);
				aimLineB.transform.localEulerAngles = new Vector3(0f, 0f, aimLineDelta);

				// During the release fade, scale and alpha (capped at 1) drop over the last 0.1 of
				// `chainFadeFactor`.
				float factorFade = NumExtensions.FindMidFactor(chainFadeFactor, 0, 0.1f);

				float factorMain = NumExtensions.Clamp(aimLineFactor * factorFade, 0, 1);
				aimLineA.transform.localScale = new Vector3(factorMain, factorMain, 1f);
				aimLineB.transform.localScale = new Vector3(factorMain, factorMain, 1f);

				aimLineA.color = new Color(1f, 1f, 1f, factorMain);
				aimLineB.color = new Color(1f, 1f, 1f, factorMain);
			}
		}
	}

	/// <summary>
	/// Order matters: the fire rate is updated first, then `UpdateSuperLVL` compares the old
	/// `superLVL` with the new level to choose its effects.
	/// </summary>
	public void SetBoltLVL(int lvl)
	{
		boltLVL = lvl;
		AdjustShootrate();
		UpdateSuperLVL();
	}

	/// <summary>
	/// Flags for scripted sequences: whether superbolts can fire, the refill multiplier and bonus,
	/// and whether actions grant power.
	/// </summary>
	public bool CanPowerhshot = true;
	public float AutoFillFactor = 1f;
	public float AutoFillBonus = 1f;
	public bool PowerOnAction = true;

	/// <summary>
	/// The level is clamped to 6, so the rate goes from 0.8 at level 0 to 1.01 at levels 6 through
	/// 8.
	/// </summary>
	public void AdjustShootrate()
	{
		int lvl = NumExtensions.Clamp(boltLVL, 0, 6);
		shootRate = 0.8f + 0.035f * lvl;
	}

	/// <summary>
	/// Fires a superbolt volley. It is an ultra shot when the glow is full or the star is lit;
	/// otherwise the bolt count comes from the power bar. It also consumes glow and star, cancels a
	/// spin dash or armed chains, and sets the firing pose.
	/// </summary>
	private void ShootSuperBolt()
	{
		int boltNumber = 0;

		int overCharges = manager.Powerbar.GetOvercharges();
		int superCharges = manager.Powerbar.GetSupercharges();
		bool ultraShot = glowFactor >= 1 || starFactor > 0;

		bool dancePartyShot = danceTime >= 3.75f;
		int danceShot = 0;

		forceArmAngle = -100000f;

		// Classic mode: all supercharges, or else all overcharges, are spent for 3 + 2 × n bolts;
		// otherwise a single charge gives 3. Other modes add 2 to what `ExtractOneCharge` returns.
		if (manager.isClassic)
		{
			if (superCharges > 0)
			{
				manager.Powerbar.ExtractSupercharges();
				boltNumber = 3 + 2 * superCharges;
			}
			else if (overCharges > 0)
			{
				manager.Powerbar.ExtractOvercharges();
				boltNumber = 3 + 2 * overCharges;
			}
			else
			{
				if (!ultraShot)
				{
					boltNumber = manager.Powerbar.ExtractOneCharge();

					boltNumber = 3;
				}
			}
		}
		else
		{
			if (!ultraShot)
			{
				boltNumber = manager.Powerbar.ExtractOneCharge();
				boltNumber += 2;
			}
		}

		if (danceShot == 0)
		{
			//If ultrashot
			if (ultraShot)
			{
				ultrashotFXFactor = 0f;
				ultraTrailFactor = 0f;
				renderUltraTrailA.gameObject.SetActive(true);
				renderUltraTrailB.gameObject.SetActive(true);
				renderUltraTrailA.transform.localScale = Vector3.one;
				renderUltraTrailB.transform.localScale = Vector3.one;
				renderUltraTrailA.color = new Color(1f, 1f, 1f, 1f);
				renderUltraTrailB.color = new Color(1f, 1f, 1f, 1f);

				boltNumber = 5;
				dashDelay = 0.075f;
				starFactor = 0;

				Flash(0.75f, Color.white, 0);
				manager.spellFadeDelay = 0.15f;
				manager.timeFreezeAlpha = 0.5f;
				manager.SetTimeFactor(0, 1f, 0.2f, 0.03f);
				srcSpin.Stop();
				manager.SetFlash(Color.yellow, 0.1f, 0.02f, 0f, "FlashLayer");
				manager.ShakeCam(0.12f, 0.12f, true, 0.02f, 0.2f);
				sfx.PlayUltraShot(0.5f, 1.5f + NumExtensions.Slingr(0.1f));
			}
			else
			{
				//NORMAL SUPERSHOT
				sfx.PlayPowerShot();
				manager.SetFlash(Color.white, 0.1f, 0.02f, 0f, "FlashLayer");
				manager.ShakeCam(0.06f, 0.06f, true, 0.02f, 0.2f);
			}

			// Counts superbolt shots up to 10 and unlocks the achievement at 10.
			if (GameInfo.airshots < 10)
			{
				GameInfo.airshots++;
				if (GameInfo.airshots >= 10)
				{
					manager.UnlockAchievement("airshot");
				}
			}

			// Only normal superbolts open the warning window read through
			// `GetPowershotWarningDelay`.
			if (!ultraShot)
			{
				powershotWarningDelay = 0.15f;
			}

			// Gamepad with an idle stick: the superbolt is aimed at the `GetAutoAimPos` result.
			if (controls.usingGamepad && level.master.input.aim.magnitude < 0.25f)
			{
				Aimable aimable = null;
				Vector2 autoPos = GetAutoAimPos(out aimable);

				Vector2 posAutoAim = pos + new Vector2(0, 0.25f);
				aimPos = autoPos - posAutoAim;
				arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
				armAngle = (arm.transform.localEulerAngles.z + 90f) * Mathf.Deg2Rad;
			}

			float fx_angle = armAngle;
			powershotPos = arm.transform.position.XY() + Geom.ToVector(0.9f, armAngle);

			if (dancePartyShot)
			{
				DanceBurst();
			}

			// The ultra superbolt starts 4 units behind the arm with `Init` speed 0, and the trail
			// is laid along the same angle.
			if (ultraShot)
			{
				BoltSuper boltSuper = GetSuperBolt();
				boltSuper.transform.position = arm.transform.position + Geom.ToVector3(-4f, fx_angle);
				boltSuper.Init(poolSuperbolt, 0f, fx_angle, null, volleyID, manager, ultraShot);

				ultraTrail.transform.position = arm.transform.position + Geom.ToVector3(0f, fx_angle);
				ultraTrail.transform.localEulerAngles = new Vector3(0f, 0f, fx_angle * Mathf.Rad2Deg);
			}
			else
			{

				// Fan: angles start at −10 × (n − 1) / 2 degrees and step by 10, so 5 bolts leave
				// at −20, −10, 0, 10 and 20°. Below level 8 each uses its level's sprite; at 8 the
				// sprite index comes from `NumExtensions.Random(6)`.
				if (boltNumber > 1)
				{
					float boltAngle = -(10 * (boltNumber - 1)) / 2f;
					for (int i = 0; i < boltNumber; i++)
					{

						float f1 = fx_angle + (Mathf.Deg2Rad * boltAngle);

						BoltSuper boltSuper = GetSuperBolt();
						boltSuper.transform.position = powershotPos;
						if (boltLVL < 8)
						{
							boltSuper.Init(poolSuperbolt, 0.75f, f1, manager.SuperBoltSprites[boltLVL], volleyID, manager, ultraShot);
						}
						else
						{
							boltSuper.Init(poolSuperbolt, 0.75f, f1, manager.SuperBoltSprites[NumExtensions.Random(6)], volleyID, manager, ultraShot);
						}
						boltAngle += 10f;
					}
				}
				else
				{
					BoltSuper boltSuper = GetSuperBolt();
					boltSuper.transform.position = powershotPos;
					if (boltLVL < 8)
					{
						boltSuper.Init(poolSuperbolt, 0.75f, fx_angle, manager.SuperBoltSprites[boltLVL], volleyID, manager, ultraShot);
					}
					else
					{
						boltSuper.Init(poolSuperbolt, 0.75f, fx_angle, manager.SuperBoltSprites[NumExtensions.Random(6)], volleyID, manager, ultraShot);
					}
				}
			}
		}

		// Every superbolt shot advances the volley ID, including ultra shots.
		volleyID++;
		// Firing ends a spin dash with a 0.5-second cooldown, and drops armed chains.
		if (UnlockSpinDash)
		{
			if (spindashFactor > 0)
			{
				spinDashCooldown = 0.5f;
				anim.Play("idle");
				spindashFactor = 0f;
				EnableJumpCollision(false);
				pstate = PlayerState.Idle;
				transform.localScale = Vector3.one;
				render.transform.localPosition = Vector3.zero;
				render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
				srcSpin.Stop();
			}
			if (isChainsAiming)
			{
				srcSpin.Stop();
				srcSpin.pitch = 1f;
				chainFadeFactor = 0;
				DepleteChains();
			}
		}

		// An ultra shot spends the whole glow.
		if (ultraShot)
		{
			glowFactor = 0f;
			ultraFX.Burst();
		}

		// Idle firing pose, held 0.5 seconds. `dir` points from the shot back to the player, so a
		// negative `dir.y` means the shot went upward and plays "shootUp".
		if (pstate == PlayerState.Idle)
		{
			render.flipX = powershotPos.x < pos.x;
			renderArm.flipX = render.flipX;
			renderArm.enabled = render.enabled;
			animspeed = 0f;
			animspeedArm = 0f;
			render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			powerShotDelay = 0.5f;
			shake.SetShake(0.03f, 0f, true);

			Vector2 dir = base.transform.position.XY() - powershotPos;

			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
			{
				//RIGHT 
				anim.Play("shootSide");
				animArm.Play("armGrabStraight");
				arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
			}
			else
			{
				if (dir.y < 0)
				{
					anim.Play("shootUp");
					animArm.Play("armGrabUp");
					float f1 = render.flipX ? 0.1f : -0.1f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.27f);
				}
				else
				{
					anim.Play("shootDown");
					animArm.Play("armGrabDown");
					float f1 = render.flipX ? 0.18f : -0.18f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.21f);
				}

			}

			arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
		}

		// Jump firing pose, held 0.175 seconds. `pstate` is Jump here, so the air variants of the
		// animations are the ones played.
		if (pstate == PlayerState.Jump)
		{
			render.flipX = powershotPos.x < pos.x;
			renderArm.flipX = render.flipX;
			renderArm.enabled = render.enabled;
			animspeed = 0f;
			animspeedArm = 0f;
			render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			powerShotDelay = 0.175f;

			Vector2 dir = base.transform.position.XY() - powershotPos;

			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
			{
				//RIGHT 
				if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
				{
					anim.Play("shootAirSide");
				}
				else
				{
					anim.Play("shootSide");
				}
				animArm.Play("armGrabStraight");
				arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
			}
			else
			{
				if (dir.y < 0)
				{
					if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
					{
						anim.Play("shootAirUp");
					}
					else
					{
						anim.Play("shootUp");
					}
					animArm.Play("armGrabUp");
					float f1 = render.flipX ? 0.16f : -0.16f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.22f);
				}
				else
				{
					if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
					{
						anim.Play("shootAirDown");
					}
					else
					{
						anim.Play("shootDown");
					}
					animArm.Play("armGrabDown");
					float f1 = render.flipX ? 0.18f : -0.18f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.2f);
				}

			}
		}
	}

	/// <summary>
	/// Level 8 fires an ultra superbolt along `fx_angle`. Levels 5 and 6 cast a fireball spell,
	/// level 7 a bat-bullet spell, and other levels do nothing.
	/// </summary>
	private void FireREMIXShot(float fx_angle)
	{
		if (boltLVL >= 8)
		{
			BoltSuper boltSuper = GetSuperBolt();
			boltSuper.transform.position = arm.transform.position + Geom.ToVector3(-4f, fx_angle);
			boltSuper.Init(poolSuperbolt, 0f, fx_angle, null, volleyID, manager, true);

			ultraTrail.transform.position = arm.transform.position + Geom.ToVector3(0f, fx_angle);
			ultraTrail.transform.localEulerAngles = new Vector3(0f, 0f, fx_angle * Mathf.Rad2Deg);
		}
		else
		{
			if (boltLVL == 5) { ShootSpecialAttack(SpellType.Fireball); }
			if (boltLVL == 6) { ShootSpecialAttack(SpellType.Fireball); }
			if (boltLVL == 7) { ShootSpecialAttack(SpellType.BatBullet); }
		}
	}

	/// <summary>
	/// Shared setup for every spell: sound, warning window, shake, optional gamepad auto-aim and
	/// the firing pose. It then dispatches on `spellType` and finally advances `spellID` so the
	/// next cast gets fresh IDs.
	/// </summary>
	private void ShootSpecialAttack(SpellType spellType)
	{
		sfx.PlayPowerShot();
		powershotWarningDelay = 0.15f;
		manager.ShakeCam(0.06f, 0.06f, true, 0.02f, 0.2f);

		if (controls.usingGamepad && level.master.input.aim.magnitude < 0.25f)
		{
			Aimable aimable = null;
			Vector2 autoPos = GetAutoAimPos(out aimable);

			Vector2 posAutoAim = pos + new Vector2(0, 0.25f);
			aimPos = autoPos - posAutoAim;
			arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
			armAngle = (arm.transform.localEulerAngles.z + 90f) * Mathf.Deg2Rad;
		}

		float fx_angle = armAngle;
		// The spell origin is 2 units from the body along the arm angle, or 0.9 from the arm when
		// `EnableSuperboltArmPos` is set. It is also stored for `GetPowerPos`.
		Vector2 posOut = Geom.ToVector(2f, fx_angle);
		Vector2 posPlace = new Vector2(transform.position.x + posOut.x, transform.position.y + posOut.y);
		//Use correct arm position
		if (GameInfo.EnableSuperboltArmPos)
		{
			float f1 = 0.9f;
			float fx = arm.transform.position.x + Mathf.Cos(armAngle) * f1;
			float fy = arm.transform.position.y + Mathf.Sin(armAngle) * f1;
			posPlace = new Vector2(fx, fy);
		}
		powershotPos = posPlace;

		if (pstate == PlayerState.Idle)
		{
			render.flipX = posPlace.x < pos.x;
			renderArm.flipX = render.flipX;
			renderArm.enabled = render.enabled;
			animspeed = 0f;
			animspeedArm = 0f;
			render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			powerShotDelay = 0.5f;
			shake.SetShake(0.03f, 0f, true);

			Vector2 dir = base.transform.position.XY() - posPlace;

			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
			{
				//RIGHT 
				anim.Play("shootSide");
				animArm.Play("armGrabStraight");
				arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
			}
			else
			{
				if (dir.y < 0)
				{
					anim.Play("shootUp");
					animArm.Play("armGrabUp");
					float f1 = render.flipX ? 0.1f : -0.1f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.27f);
				}
				else
				{
					anim.Play("shootDown");
					animArm.Play("armGrabDown");
					float f1 = render.flipX ? 0.18f : -0.18f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.21f);
				}

			}

			arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
		}

		if (pstate == PlayerState.Jump)
		{
			render.flipX = posPlace.x < pos.x;
			renderArm.flipX = render.flipX;
			renderArm.enabled = render.enabled;
			animspeed = 0f;
			animspeedArm = 0f;
			render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);
			powerShotDelay = 0.175f;

			Vector2 dir = base.transform.position.XY() - posPlace;

			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
			{
				//RIGHT 
				if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
				{
					anim.Play("shootAirSide");
				}
				else
				{
					anim.Play("shootSide");
				}
				animArm.Play("armGrabStraight");
				arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
			}
			else
			{
				if (dir.y < 0)
				{
					if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
					{
						anim.Play("shootAirUp");
					}
					else
					{
						anim.Play("shootUp");
					}
					animArm.Play("armGrabUp");
					float f1 = render.flipX ? 0.16f : -0.16f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.22f);
				}
				else
				{
					if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
					{
						anim.Play("shootAirDown");
					}
					else
					{
						anim.Play("shootDown");
					}
					animArm.Play("armGrabDown");
					float f1 = render.flipX ? 0.18f : -0.18f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.2f);
				}

			}
		}

		switch (spellType)
		{
			case SpellType.Fireball:
				SpecialFireballAttack(false);
				break;
			case SpellType.BatBullet:
				SpecialFireballAttack(true);
				break;
			case SpellType.Bomb:
				SpecialBombAttack();
				break;
			case SpellType.Ghost:
				SpecialGhostAttack();
				break;
			case SpellType.Meteor:
				SpecialMeteorAttack();
				break;
			case SpellType.LightningBall:
				SpecialLightningBallAttack();
				break;
			case SpellType.Chainsaw:
				SpecialChainsawAttack();
				break;

			case SpellType.Homer:
				SpecialHomerAttack();
				break;

			case SpellType.VarioBlock:
				SpecialVarioBlock();
				break;
		}

		spellID += 10;
	}

	public void SetAimPiece(PlatePiece piece)
	{
		aimPiece = piece;
	}

	/// <summary>
	/// Five fireballs (or bat bullets) fan at +45, +22.5, 0, −22.5 and −45° from the arm.
	/// Even-numbered ones spawn closer (0.35 instead of 0.8), and each gets a rising last argument
	/// of 0.35 + 0.05 × i and its own spell ID.
	/// </summary>
	private void SpecialFireballAttack(bool isBatBullet)
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(Color.red, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(0.9f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.SplodeFXBig(posPlace, 1f, 1f);

		manager.sfx.PlayStrong(sfxFireblast, 0.4f);
		firePitch = 1;

		//Launch 5 fireballs
		for (int i = 0; i < 5; i++)
		{
			float ang = fx_angle + 45f - 22.5f * i;
			float dist = 0.8f;
			if (i % 2 == 0) { dist = 0.35f; }

			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)(posPlace + Geom.ToVectorDeg(dist, ang)), Quaternion.identity);
			shot.LaunchFireball(manager, 0.3f, ang, fx_angle, 0.35f + (0.05f * i), isBatBullet);
			shot.InitSpell(spellID + i);
		}
	}

	/// <summary>
	/// One bomb launched along the arm 0.8 from the muzzle.
	/// </summary>
	private void SpecialBombAttack()
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(Color.red, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(0.9f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.SplodeFXBig(posPlace, 1f, 1f);

		manager.sfx.PlayStrong(sfxFireblast, 0.4f);
		firePitch = 1;

		float dist = 0.8f;

		SpecialShot shot = Instantiate(PreSpecialShot,
		(Vector3)(posPlace + Geom.ToVectorDeg(dist, fx_angle)), Quaternion.identity);
		shot.LaunchBomb(manager, 0.3f, fx_angle);
		shot.InitSpell(spellID);
	}

	/// <summary>
	/// Five blocks at +75, +42.5, +10, −22.5 and −55° from the arm, each told its index. All share
	/// one spell ID.
	/// </summary>
	private void SpecialVarioBlock()
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(Color.yellow, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(0.9f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.sfx.PlayStrong(sfxFireblast, 0.4f);

		//Launch 5 blocks
		float dist = 0.8f;
		float angle = 75f;
		for (int i = 0; i < 5; i++)
		{
			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)(posPlace + Geom.ToVectorDeg(dist, fx_angle + angle)), Quaternion.identity);
			shot.LaunchVarioBlock(manager, 0.1f, fx_angle + angle, i);
			shot.InitSpell(spellID);
			angle -= 32.5f;
		}
	}

	/// <summary>
	/// The meteor spawns 15 units behind the arm and is launched along the aim direction.
	/// </summary>
	private void SpecialMeteorAttack()
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(Color.red, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(-15f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.sfx.PlayStrong(ListExtensions.RandomItem(sfxAsteroidBlast), 0.5f);

		SpecialShot shot = Instantiate(PreSpecialShot,
		(Vector3)posPlace, Quaternion.identity);
		shot.LaunchAsteroid(manager, 3f, fx_angle);
		shot.InitSpell(spellID);
	}

	private void SpecialGhostAttack()
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(new Color(1f, 0.5f, 1f), 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(1.25f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.HitSplodeFX(posPlace, "hitsplodeSmall");

		// At three or more ghosts the oldest is killed and its `ghostID` reused for the new one; a
		// destroyed entry is just removed from the list.
		if (GhostList.Count > 2)
		{
			if (GhostList[0] != null)
			{
				ghostID = GhostList[0].ghostID;
				GhostList[0].Kill();
			}
			else GhostList.RemoveAt(0);
		}

		bool ghostHurtsEnemies = false;
		// Ghosts damage enemies only in the special survival type.
		if (GameInfo.survivalType == SurvivalType.Special)
		{
			ghostHurtsEnemies = true;
		}
		SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)posPlace, Quaternion.identity);
		shot.LaunchGhost(manager, 0.1f, fx_angle, ghostID, ghostHurtsEnemies);
		ghostID += 1;
		GhostList.Add(shot);

		manager.sfx.PlayStrong(sfxGhost, 0.4f);
		shot.InitSpell(spellID);
	}

	/// <summary>
	/// One lightning ball along the aim, 1.25 units from the arm.
	/// </summary>
	private void SpecialLightningBallAttack()
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(Color.blue, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(1.25f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.HitSplodeFX(posPlace, "hitsplodeSmall");

		SpecialShot shot = Instantiate(PreSpecialShot,
		(Vector3)posPlace, Quaternion.identity);
		shot.LaunchLightningBall(manager, 0.3f, fx_angle);
		shot.InitSpell(spellID);

		manager.sfx.PlayStrong(sfxLightningBall, 0.4f);
	}

	private void SpecialChainsawAttack()
	{
		float fx_angle = arm.transform.localEulerAngles.z + 90f;
		//Flash effects
		manager.SetFlash(Color.grey, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posOut = Geom.ToVector(1.25f, armAngle);
		Vector2 posPlace = new Vector2(arm.transform.position.x + posOut.x, arm.transform.position.y + posOut.y);

		manager.HitSplodeFX(posPlace, "hitsplodeSmall");

		//Launch 3 chainsaws
		for (int i = 0; i < 3; i++)
		{
			float ang = fx_angle + 22.5f - 22.5f * i;

			float dist = 0f;
			if (i == 0 || i == 2) { dist = 0.01667f; }
			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)posPlace, Quaternion.identity);
			shot.LaunchChainsaw(manager, 0.4f, ang, dist);
			shot.InitSpell(spellID + i);
		}

		manager.sfx.PlayStrong(sfxChainsaw, 0.4f);
	}

	/// <summary>
	/// Eight homer shots around the player, each with a release value of 0.125 × i. The 90 × i
	/// angles give four compass points, each used by two shots.
	/// </summary>
	private void SpecialHomerAttack()
	{
		//Flash effects
		manager.SetFlash(Color.blue, 0.1f, 0.01f);
		manager.SetTimeFactor(0.2f, 1f, 0.025f, 0.2f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		Vector2 posPlace = transform.position.XY();

		manager.HitSplodeFX(render.transform.position, "hitsplodeSmall");

		manager.sfx.PlaySpecialSFX(sfxShield);
		shieldSFXDelay = 0.15f;

		for (int i = 0; i < 8; i++)
		{
			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)(posPlace + Geom.ToVectorDeg(1.75f, 90 * i)), Quaternion.identity);
			shot.LaunchHomer(manager, (0.125f * i));
			shot.InitSpell(spellID + i);
		}
	}

	/// <summary>
	/// Twelve fireballs in a full ring, 30° apart.
	/// </summary>
	private void UltimateFireballAttack(bool isBatBullet)
	{
		Vector2 posPlace = transform.position.XY();

		manager.SplodeFXBig(posPlace, 1f, 1f);

		manager.sfx.PlayStrong(sfxFireblast, 0.4f);

		//Launch 12 fireballs in a circle
		for (int i = 0; i < 12; i++)
		{
			float dist = 0.8f;
			float ang = 30f * i;

			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)(posPlace + Geom.ToVectorDeg(dist, ang)), Quaternion.identity);
			shot.LaunchFireball(manager, 0.3f, ang, ang, 0.35f, isBatBullet);
			shot.InitSpell(spellID + i);
		}
	}

	/// <summary>
	/// Same ring of homer shots as the spell version, without the flash or time slowdown.
	/// </summary>
	private void UltimateHomerAttack()
	{
		Vector2 posPlace = transform.position.XY();

		manager.HitSplodeFX(render.transform.position, "hitsplodeSmall");

		manager.sfx.PlaySpecialSFX(sfxShield);
		shieldSFXDelay = 0.15f;

		for (int i = 0; i < 8; i++)
		{
			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)(posPlace + Geom.ToVectorDeg(1.75f, 90 * i)), Quaternion.identity);
			shot.LaunchHomer(manager, (0.125f * i));
			shot.InitSpell(spellID + i);
		}
	}

	/// <summary>
	/// Six chainsaws 60° apart from the body; even-numbered ones get 0.01667.
	/// </summary>
	private void UltimateChainsawAttack()
	{
		Vector3 posPlace = render.transform.position;
		manager.HitSplodeFX(posPlace, "hitsplodeSmall");

		for (int i = 0; i < 6; i++)
		{
			float dist = 0f;
			if (i % 2 == 0) { dist = 0.01667f; }

			float ang = 60f * i;
			SpecialShot shot = Instantiate(PreSpecialShot,
			posPlace, Quaternion.identity);
			shot.LaunchChainsaw(manager, 0.4f, ang, dist);
			shot.InitSpell(spellID + i);
		}

		manager.sfx.PlayStrong(sfxChainsaw, 0.4f);
	}

	/// <summary>
	/// Six blocks 60° apart around the body.
	/// </summary>
	private void UltimateVarioAttack()
	{
		Vector2 posPlace = render.transform.position.XY();

		manager.sfx.PlayStrong(sfxFireblast, 0.4f);

		float dist = 0.8f;
		for (int i = 0; i < 6; i++)
		{
			SpecialShot shot = Instantiate(PreSpecialShot,
			(Vector3)(posPlace + Geom.ToVectorDeg(dist, 60 * i)), Quaternion.identity);
			shot.LaunchVarioBlock(manager, 0.1f, 60 * i, i);
			shot.InitSpell(spellID);
		}
	}

	public void SetShake(float x, float y, bool randomize, float decayX, float decayY)
	{
		shake.SetShake(x, y, randomize, decayX, decayY);
	}

	public void ShowStone()
	{
		showStoneDelay = 2f;
	}

	private float stoneCollectFactor = 1;

	private bool playedSpinPull = true;
	public float firePitch = 1f;
	private float shardDelay;

	/// <summary>
	/// Adds debris experience below level 8: ×15 while under `maxEXP`, ×1 above. For example, at
	/// 1400 with `maxEXP` 3000, debris worth 10 adds 150. Passing `expNext` levels up once per
	/// pickup.
	/// </summary>
	public void CollectDebris(Debris debris)
	{
		stoneCollectFactor = 0f;
		if (shardDelay <= 0)
		{
			manager.sfx.PlayOneShot(ListExtensions.RandomItem(sfxShard), 1f);
			shardDelay = 0.035f;
		}

		if (boltLVL < 8)
		{
			if (exp < maxEXP)
			{
				exp += debris.exp * 15;
			}
			else
			{
				exp += debris.exp;
			}

			if (exp > expNext)
			{
				LevelUp();
			}

			if (exp > maxEXP)
			{
				maxEXP = exp;
			}
		}
	}

	/// <summary>
	/// Raises the level (clamped to 8), moves the experience bracket up, applies the level and
	/// shows the level-up text, using the rainbow font at level 8. Setting `supershineFactor` to 0
	/// starts the stone shine.
	/// </summary>
	private void LevelUp()
	{
		boltLVL++;
		boltLVL = NumExtensions.Clamp(boltLVL, 0, 8);
		expPrev = expNext;
		expNext += ((boltLVL + 1) * 1500);

		SetBoltLVL(boltLVL);
		var color1 = new Color(1f, 1f, 1f, 1f);

		var color2 = new Color(1f, 1f, 1f, 1f);

		var fontmat = manager.fontMaterialLVL;

		if (boltLVL >= 8)
		{

			fontmat = manager.fontMaterialRainbow;
		}

		manager.ShowLevelUp(transform.position + new Vector3(0f, 2.25f), boltLVL, fontmat, color2, color1);

		supershineFactor = 0;
	}

	/// <summary>
	/// Back to level 0 with the first threshold at 1000. `maxEXP` is kept, so debris stays worth 15
	/// times as much until the old total is reached again.
	/// </summary>
	private void ResetLV()
	{
		isRainbow = false;
		boltLVL = 0;

		exp = 0;
		expPrev = 0;
		expNext = 1000;
	}

	/// <summary>
	/// Replays the level thresholds on saved experience. For example, 5000 passes 1000 (level 1,
	/// next 4000) and 4000 (level 2, next 8500), then stops.
	/// </summary>
	private void LoadEXP()
	{
		exp = GameInfo.exp;
		// The loop stops at level 8, the same range that LevelUp clamps to.
		while (exp > expNext && boltLVL < 8)
		{
			boltLVL++;
			superLVL = boltLVL;
			expPrev = expNext;
			// This uses the same step of 1500 per level as LevelUp, so a loaded level matches the
			// one earned live for the same total.
			expNext += ((boltLVL + 1) * 1500);
		}

		SetLVLHue();
		AdjustShootrate();
	}

	/// <summary>
	/// Rebuilds the bolt level from the saved hit count (100 to 600 for levels 1 to 6, 800 for 7,
	/// 1000 for 8) and shows the counter beside the player.
	/// </summary>
	private void LoadCombo()
	{
		if (GameInfo.superhits > 0f)
		{
			superboltHits = GameInfo.superhits;

			//SUPERSHOT LEVELS
			if (superboltHits >= 100) { boltLVL = 1; }
			if (superboltHits >= 200) { boltLVL = 2; }
			if (superboltHits >= 300) { boltLVL = 3; }
			if (superboltHits >= 400) { boltLVL = 4; }
			if (superboltHits >= 500) { boltLVL = 5; }
			if (superboltHits >= 600) { boltLVL = 6; }
			if (superboltHits >= 800) { boltLVL = 7; }
			if (superboltHits >= 1000) { boltLVL = 8; }

			superLVL = boltLVL;
			boltLVL = NumExtensions.Clamp(boltLVL, 0, 8);
			SetLVLHue();
			AdjustShootrate();

			superHitFX.gameObject.SetActive(true);
			superhitID = volleyID;
			float f1 = 2f;
			float f2 = 1f;
			superHitFX.SetBoltLVL(boltLVL);
			superHitFX.Show(superboltHits, transform.position.XY() + new Vector2(f1, 0f), f2, boltLVL, true);
			superHitFX.StopFade(false);
		}
	}

	public void SaveEXP()
	{
		GameInfo.exp = exp;
	}

	/// <summary>
	/// Stores the hit count so `LoadCombo` can restore it, and holds the counter's fade.
	/// </summary>
	public override void SaveCombo()
	{
		GameInfo.superhits = superboltHits;
		superHitFX.StopFade(true);
	}

	/// <summary>
	/// Applies the same hue adjustment to the body and the arm.
	/// </summary>
	private void SetHue(Vector4 hsv)
	{
		render.material.SetVector("_HSVAAdjust", hsv);
		renderArm.material.SetVector("_HSVAAdjust", hsv);
	}

	/// <summary>
	/// Callers set `dodgeSpotIndex` first; the spot at that index becomes the target. Resets spin
	/// dash, starts the roll, grants a little glow and power, and gives 0.05 seconds of dodge
	/// invulnerability through `dashDelay`.
	/// </summary>
	private void Dodge()
	{
		dodgeSpotLast = DodgeSpotCurrent;
		DodgeSpotCurrent = level.DodgeSpots[dodgeSpotIndex];
		DodgeSpot ds = dodgeSpotLast.GetComponent<DodgeSpot>();
		if (ds != null)
		{
			ds.OnDisembark();
		}
		Flash(0.5f, Color.white, 0);
		manager.autoaim.Disengage();
		shake.SetShake(0, 0.03f, true);
		spinDashCooldown = 0f;
		spinDashPushDownFactor = 0f;
		spindashFactor = 0f;
		dodgeFactor = 0f;
		pstate = PlayerState.Dodge;
		chargePerStep = 0.07f;
		powerShotDelay = 0f;
		anim.Play("roll");
		focusPosOrig = focusPos;
		focusFactor = 0f;
		dashDelay = 0.05f;
		EnableJumpCollision(true);
		AddGlow(0.15f, true);
		level.MonitorDodges();
		if (canmove && PowerOnAction)
		{
			manager.AddPower(0.02f);
		}

		if (rollFlip)
		{
			manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[0], 1f, 1.2f);
		}
		else
		{
			manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[1], 1f, 1.2f);
		}

		rollFlip = !rollFlip;

		// Faces the direction of travel.
		render.flipX = DodgeSpotCurrent.transform.position.x < dodgeSpotLast.transform.position.x;
	}

	/// <summary>
	/// Spins in place: the last and current spots are the same, so the dodge step only rotates and
	/// squashes. A new spin starts at 0.01, and the roll sound's pitch rises with glow unless the
	/// star is lit.
	/// </summary>
	private void SpinDash()
	{
		spinDashPushDownFactor = 0f;
		dodgeSpotLast = DodgeSpotCurrent;
		dodgeFactor = 0f;
		pstate = PlayerState.Dodge;
		chargePerStep = 0.07f;
		powerShotDelay = 0f;
		anim.Play("roll");
		EnableJumpCollision(true);

		if (spindashFactor <= 0)
		{
			spindashFactor = 0.01f;
		}

		if (starFactor < 1)
		{
			if (rollFlip)
			{
				manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[0], 1f, 1f + 1f * glowFactor);
			}
			else
			{
				manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[1], 1f, 1f + 1f * glowFactor);
			}
		}
		rollFlip = !rollFlip;
	}

	/// <summary>
	/// Targets the spot at `dodgeSpotIndex`. An airborne call with jumps left is a double jump
	/// (higher, slower, more glow and power, optional jump bolts straight down at 270°); otherwise
	/// a normal jump starts and sets `isJumping`.
	/// </summary>
	private void Jump()
	{
		dodgeSpotLast = DodgeSpotCurrent;
		DodgeSpotCurrent = level.DodgeSpots[dodgeSpotIndex];
		spinDashPushDownFactor = 0f;
		DodgeSpot ds = dodgeSpotLast.GetComponent<DodgeSpot>();
		if (ds != null)
		{
			ds.OnDisembark();
		}
		manager.autoaim.Disengage();
		spindashFactor = 0f;
		if (GameInfo.UnlockAirShot)
		{
			canAircharge = true;
		}
		dodgeFactor = 0f;
		jumpPos = transform.position;
		pstate = PlayerState.Jump;
		chargePerStep = 0.07f;
		anim.Play("roll");
		EnableJumpCollision(true);
		focusPosOrig = focusPos;
		focusFactor = 0f;
		powerShotDelay = 0f;
		dashDelay = 0.05f;
		EnableJumpCollision(true);
		jumpHeight = 3.15f;
		jumpStep = 0.025f;

		if (isJumping && numjumps < GameInfo.UnlockedJumps && GameInfo.UnlockedJumps > 0)
		{
			//DOUBLE JUMP
			jumpHeight = 3.5f;
			dashDelay = 0.075f;
			numjumps++;
			// Each extra jump adds more glow: 0.1 for the first, 0.15 for the second.
			AddGlow(0.1f + 0.05f * (numjumps - 1), true);
			jumpStep = 0.02f;
			shake.SetShake(0.03f, 0f, true);
			bounce.SetBounce(BounceType.HardSoft);
			transform.localScale = bounce.scale;
			level.MonitorDoubleJumps();
			if (numjumps > 1)
			{
				if (numjumps > 2)
				{
					// The effect fans 1, 2 or 3 ways with the extra-jump count.
					manager.DoubleJumpFX(transform.position, 0f);
					manager.DoubleJumpFX(transform.position, 120f);
					manager.DoubleJumpFX(transform.position, 240f);
				}
				else
				{
					manager.DoubleJumpFX(transform.position, 45f);
					manager.DoubleJumpFX(transform.position, 135f);
				}

				if (PowerOnAction)
				{
					manager.AddPower(0.065f);
				}
			}
			else
			{
				manager.DoubleJumpFX(transform.position, 0f);
				if (PowerOnAction)
				{
					manager.AddPower(0.03f);
				}
			}

			float pitch = 1f + 0.35f * NumExtensions.Clamp(glowFactor, 0, 1);

			if (chainFadeFactor > 0)
			{
				manager.sfx.PlaySFXPlayer(sfxSpinJump, 1f, pitch);
			}
			else if (rollFlip)
			{
				manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumpsDouble[0], 1f, pitch);
			}
			else
			{
				manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumpsDouble[2], 1f, pitch);
			}

			render.flipX = DodgeSpotCurrent.transform.position.x > dodgeSpotLast.transform.position.x;

			manager.ShakeCam(0, 0.05f, false, 0.01f, 0.01f);

			if (GameInfo.UnlockJumpBolt)
			{
				ShootJumpBolt(90 + 180);
			}
		}
		else
		{
			//NORMAL JUMP
			isJumping = true;
			if (PowerOnAction)
			{
				manager.AddPower(0.02f);
			}
			level.MonitorJumps();
			if (rollFlip)
			{
				manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumps[0], 1f, 1f);
			}
			else
			{
				manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumps[1], 1f, 1f);
			}
		}

		rollFlip = !rollFlip;
	}

	/// <summary>
	/// Like a double jump but lower (3). It always counts as an extra jump, advances the backflip
	/// achievement counter and fires jump bolts at 0° or 180° depending on the landing spot.
	/// </summary>
	private void Backflip()
	{
		spinDashPushDownFactor = 0f;
		dodgeSpotLast = DodgeSpotCurrent;
		DodgeSpotCurrent = level.DodgeSpots[dodgeSpotIndex];
		dodgeFactor = 0f;
		jumpPos = transform.position;
		pstate = PlayerState.Jump;
		chargePerStep = 0.07f;
		anim.Play("roll");
		focusPosOrig = focusPos;
		focusFactor = 0f;
		powerShotDelay = 0f;
		dashDelay = 0.075f;
		EnableJumpCollision(true);
		if (GameInfo.UnlockAirShot)
		{
			canAircharge = true;
		}


		if (GameInfo.backflips < 10)
		{
			GameInfo.backflips++;
			if (GameInfo.backflips >= 10)
			{
				manager.UnlockAchievement("backflip");
			}
		}

		level.MonitorDoubleJumps();


		jumpHeight = 3f;
		numjumps++;
		AddGlow(0.1f + 0.05f * (numjumps - 1), true);
		jumpStep = 0.02f;
		shake.SetShake(0.03f, 0f, true);
		bounce.SetBounce(BounceType.HardSoft);
		transform.localScale = bounce.scale;
		if (numjumps > 1)
		{
			if (numjumps > 2)
			{
				manager.DoubleJumpFX(transform.position, 0f);
				manager.DoubleJumpFX(transform.position, 120f);
				manager.DoubleJumpFX(transform.position, 240f);
			}
			else
			{
				manager.DoubleJumpFX(transform.position, 45f);
				manager.DoubleJumpFX(transform.position, 135f);
			}

			if (PowerOnAction)
			{
				manager.AddPower(0.065f);
			}
		}
		else
		{
			manager.DoubleJumpFX(transform.position, 0f);

			if (PowerOnAction)
			{
				manager.AddPower(0.03f);
			}
		}

		float pitch = 1f + 0.35f * NumExtensions.Clamp(glowFactor, 0, 1);
		if (rollFlip)
		{
			manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumpsDouble[0], 1f, pitch);
		}
		else
		{
			manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumpsDouble[2], 1f, pitch);
		}

		render.flipX = DodgeSpotCurrent.transform.position.x > dodgeSpotLast.transform.position.x;

		manager.ShakeCam(0, 0.05f, false, 0.01f, 0.01f);
		rollFlip = !rollFlip;

		if (GameInfo.UnlockJumpBolt)
		{
			ShootJumpBolt(dodgeSpotIndex == 0 ? 0f : 180f);
		}
	}

	/// <summary>
	/// Glow builds only when unlocked: through the ultra-shot flag in classic mode, otherwise
	/// outside the tutorial. The value is clamped to 1.5, and crossing 1 snaps it to 1.5 with a
	/// sound and flash. Every gain restarts the 3-second decay wait, and the aura is shown when
	/// rising from empty.
	/// </summary>
	public void AddGlow(float value, bool fx = true)
	{
		bool unlocked = false;
		if (GameInfo.isClassic)
		{
			unlocked = GameInfo.UnlockUltraShot;
		}
		else
		{
			unlocked = !isTutorial;
		}

		if (unlocked)
		{
			float last = glowFactor;

			glowFactor += value;
			glowFactor = NumExtensions.Clamp(glowFactor, 0, 1.5f);
			glowDecayDelay = 3;

			if (last <= 0)
			{
				ultraFX.Show();
			}

			if (last < 1 && glowFactor >= 1)
			{
				manager.sfx.PlayHUDC(manager.sfx.sfxGlowUp, 1f, 1.25f);
				glowFactor = 1.5f;
				manager.SetFlash(Color.yellow, 0.1f, 0.01f);
			}

			ultraFX.SetShowFactor(NumExtensions.Clamp(glowFactor, 0, 1));

		}
	}

	/// <summary>
	/// Starts a 3-second dance party: time slows, the copies are given spread hues and staggered
	/// dance phases, the dance timer resets, and the enemy burst is armed 0.05 seconds later along
	/// the arm.
	/// </summary>
	private void DanceBurst()
	{
		manager.UnlockAchievement("spectralBurst");
		manager.SetFlash(Color.red, 0.1f, 0.01f);
		manager.SetTimeFactor(0.01f, 1f, 0.05f, 0.25f);
		manager.spellFadeDelay = 0.35f;
		manager.timeFreezeAlpha = 0.749f;

		isDanceParty = true;
		dancePartyFactor = 0f;
		dancePartyDelay = 3f;
		danceParty.gameObject.SetActive(true);
		for (int i = 0; i < dancePartyPlayers.Length; i++)
		{
			float f1 = i / (float)dancePartyPlayers.Length;
			var hsv = new Vector4(f1, 0f, 0f, 0f);
			var part = dancePartyPlayers[i];
			part.material.SetFloat("_Alpha", 0f);
			part.material.SetVector("_HSVAAdjust", hsv);
			part.transform.eulerAngles = Vector3.zero;
			dancePartyAnims[i].Play("danceLV1", 0, f1);
		}
		danceTime = 0f;
		burstDirection = armAngle * Mathf.Rad2Deg;
		outglow.Burst(burstDirection);
		manager.sfx.PlayOneShotStrong(manager.sfx.sfxRainbowShot, 0.5f);
		danceBurstDelay = 0.05f;
	}

	/// <summary>
	/// Reuses a pooled bolt (moved and reset) or instantiates one and registers it as active.
	/// </summary>
	private Bolt GetBolt(Vector2 boltPos)
	{
		Bolt bolt = poolBolt.Get();

		if (bolt == null)
		{
			bolt = Instantiate(Prefab_Bolt, boltPos, Quaternion.identity);
			poolBolt.AddActive(bolt);
		}
		else
		{
			bolt.transform.position = boltPos;
			bolt.ResetBolt();
		}

		return bolt;
	}

	/// <summary>
	/// Checks contact damage against hazard types in order; the first component found decides. Each
	/// type adds its own conditions, such as grabbed, stunned or not yet launched.
	/// </summary>
	private void OnTriggerStay2D(Collider2D collision)
	{
		//damage 

		if (collision.TryGetComponent(out EnemyBase enemy))
		{
			if (enemy.canHurtDelay <= 0 && !enemy.isGrabbed && enemy.HurtPlayer)
			{
				CheckHurt();
			}
		}
		else if (collision.TryGetComponent(out WyrmPiece wyrmPiece))
		{
			if (wyrmPiece.wyrm.StunSpeed < 0.03f && !wyrmPiece.wyrm.isGrabbed)
			{
				CheckHurt();
			}
		}
		else if (collision.TryGetComponent(out BossVario bossVario))
		{
			CheckHurt();
		}
		else if (collision.TryGetComponent(out SharkShip shark))
		{
			if (shark.IsBig && !shark.IsDead)
			{
				if (shark.CanHurt)
				{
					CheckHurt();
				}
			}
		}
		else if (collision.TryGetComponent(out EnemyVarioBlock varioBlock))
		{
			if (!varioBlock.isGrabbed)
			{
				CheckHurt();
			}
		}
		else if (collision.TryGetComponent(out LaserBeam laser))
		{
			if (laser.CanHurt)
			{
				CheckHurt();
			}
		}
		else if (collision.TryGetComponent(out BlackHole blackHole))
		{
			if (!blackHole.hasHurt && blackHole.isLaunched)
			{
				blackHole.OnHitPlayer();
				CheckHurt();
			}
		}
		else if (collision.TryGetComponent(out UltimateLaser ultLaser))
		{
			if (ultLaser.CanHurt)
			{
				CheckHurt();
			}
		}
		else if (collision.TryGetComponent(out DangerBullet bullet))
		{
			if (!bullet.deflect && !bullet.isGrabbed)
			{
				// A bullet is spent only when the hit actually landed.
				if (CheckHurt())
				{
					bullet.OnHit();
				}
			}
		}
		else if (collision.TryGetComponent(out Asteroid aster))
		{
			if (aster.playerHitDelay <= 0 && !aster.isPiece && !aster.isNinjaAsteroid)
			{
				if (!aster.isGrabbed)
				{
					CheckHurt();
					aster.KnockPlayer(this);
				}
			}
		}
	}

	/// <summary>
	/// Applies a hit unless invulnerable, unable to move, dead, or inside a dodge's `dashDelay`
	/// (which `ignoreDodge` bypasses). A hit gives 2 seconds of invulnerability, ends dancing,
	/// costs a life and the classic level or the combo, then picks the hurt sound by lives left.
	/// Returns whether the hit landed.
	/// </summary>
	public override bool CheckHurt(bool ignoreDodge = false, AudioClip sfxHitSpecial = null, bool ignoreHurtDelay = false)
	{
		bool notdodge = ignoreDodge || (dashDelay <= 0f && !ignoreDodge);

		if ((hurtdelay <= 0f | ignoreHurtDelay) && canmove && !isdead && notdodge)
		{
			hurtdelay = 120f;

			isDancing = false;
			if (danceTime > 3.75f)
			{
				manager.Powerbar.SetRainbow(false);
			}

			danceTime = 0;
			outglow.Hide();

			manager.LoseLife();

			if (manager.isClassic)
			{
				manager.FailHitComboClassicAll();

				if (boltLVL > 0)
				{
					SetBoltLVL(0);
					ResetLV();
				}
			}
			else
			{
				superHitFX.Deplete();
			}

			if (manager.CurrentLives > 0)
			{
				manager.HitSplodeFX(base.transform.position, "hitsplodeV3");
				manager.SetHurtTime(0.0001f, 0.5f);
				if (!manager.DEBUGGodMode)
				{
					if (sfxHitSpecial == null)
					{
						sfx.PlayHUDA(sfx.sfxPlayerHurts[manager.CurrentLives], 1f, 1f);
					}
					else
					{
						sfx.PlayHUDA(sfxHitSpecial, 1f, 1f);
					}
				}
				else
				{
					sfx.PlayHUDA(sfx.sfxPlayerHurts[1], 1f, 1f);
				}
			}
			else
			{
				sfx.PlayHUDA(sfx.sfxPlayerDead, 1f, 1f);
			}

			sfx.StopEnemyAttack();
			SetShake(0.12f, 0.12f, true, 0.02f, 0.02f);
			manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
			manager.SetFlash(Color.red, 0.35f, 0.035f, 0.35f, "FlashLayer");

			return true;
		}
		return false;
	}

	/// <summary>
	/// Enters death: stops or mutes music depending on mode, plays "deadPart1", draws the body on
	/// top and disables every object tagged Enemy or DangerBullet.
	/// </summary>
	public override void Defeat()
	{
		isdead = true;
		canmove = false;
		AutosplitData.isDead = true;

		if (GameInfo.gameplaymode != GamePlayMode.Survival)
		{
			level.master.music.StopMusic(true);
		}
		else
		{
			level.master.music.Mute();
		}

		sfx.StopAll();
		anim.Play("deadPart1");
		pstate = PlayerState.Dead;
		render.enabled = true;
		render.sortingLayerName = "FrontLayer";
		render.sortingOrder = 1;
		transform.localScale = Vector3.one;
		render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		deaddelay = 2.5f;
		manager.SetFlash(Color.white, 0.5f, 0.01f, 0.01f, "FlashLayer");
		level.TurnOffFlashlight();

		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		foreach (GameObject go in enemies)
		{
			go.SetActive(false);
		}

		GameObject[] bullets = GameObject.FindGameObjectsWithTag("DangerBullet");
		foreach (GameObject go in bullets)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Instant death with a chosen facing. The second part of the death animation is skipped
	/// because `stabbed` is set, and `deaddelay` is the caller's delay plus 0.5.
	/// </summary>
	public void Stab(bool flip, float deadDelay)
	{
		manager.LoseAllLives(deadDelay);
		isdead = true;
		canmove = false;

		if (GameInfo.gameplaymode != GamePlayMode.Survival)
		{
			level.master.music.StopMusic(true);
		}
		else
		{
			level.master.music.Mute();
		}

		stabbed = true;
		anim.Play("stabbed");
		pstate = PlayerState.Dead;
		render.flipX = flip;
		manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);
		render.enabled = true;
		render.sortingLayerName = "FrontLayer";
		render.sortingOrder = 1;
		transform.localScale = Vector3.one;
		render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		deaddelay = deadDelay + 0.5f;
		SetShake(0.12f, 0.12f, false, 0.03f, 0.03f);
		manager.ShakeCam(0.16f, 0.16f, true, 0.02f, 0.02f);
		manager.SetFlash(Color.red, 0.35f, 0.035f, 0.35f, "FlashLayer");

		if (manager.isClassic)
		{
			if (boltLVL > 0)
			{
				SetBoltLVL(0);
				ResetLV();
			}
		}
		else
		{
			superHitFX.Deplete();
		}

		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		foreach (GameObject go in enemies)
		{
			go.SetActive(false);
		}

		GameObject[] bullets = GameObject.FindGameObjectsWithTag("DangerBullet");
		foreach (GameObject go in bullets)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Starts a chain grab on a plate piece. The previous state is saved for
	/// `ReturnToGameplayState`, a pooled or new chain is sent out, and the arm pose is set toward
	/// the piece.
	/// </summary>
	public void GrabPiece(PlatePiece piece)
	{
		pstatePrev = pstate;
		powerShotDelay = 0f;
		pstate = PlayerState.Chain;
		isEnemyGrab = false;
		manager.CDPauseFactor = 0f;
		manager.CDPauseFactorTarget = 0f;
		if (GameInfo.EnableScreenshake)
		{
			manager.ShakeCam(0.06f, 0f, true, 0.01f, 0.01f);
		}

		float angle = 0f;

		//Make new chain to grab
		GrabChain chain;
		if (grabchainsPool.Count > 0)
		{
			chain = grabchainsPool[0];
			chain.transform.position = transform.position;
			chain.Init(this, piece, null, null);
			angle = chain.GrabAngle() - 90f;

			grabchainsActive.Add(chain);
			grabchainsPool.RemoveAt(0);
		}
		else
		{
			GrabChain chain_ = Instantiate(Pre_GrabChain, transform.position, Quaternion.identity);
			chain_.Init(this, piece, null, null);
			angle = chain_.GrabAngle() - 90f;
			grabchainsActive.Add(chain_);
		}

		sfx.StopAll();
		sfx.PlaySFXShootOneShot(sfx.sfxHookshot, 1f, 1.5f);

		HideScorePopUps();

		render.flipX = piece.transform.position.x < pos.x;
		renderArm.flipX = render.flipX;
		renderArm.enabled = render.enabled;
		animspeed = 0f;
		animspeedArm = 0f;
		render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		arm.transform.localEulerAngles = new Vector3(0f, 0f, angle);

		Vector3 dir = base.transform.position - piece.transform.position;

		if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
		{
			//RIGHT 
			if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
			{
				anim.Play("shootAirSide");
			}
			else
			{
				anim.Play("shootSide");
			}

			animArm.Play("armGrabStraight");
			arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
		}
		else
		{
			if (dir.y < 0)
			{
				if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
				{
					anim.Play("shootAirUp");
				}
				else
				{
					anim.Play("shootUp");
				}
				animArm.Play("armGrabUp");
				float f1 = render.flipX ? 0.1f : -0.1f;
				arm.transform.position = base.transform.position + new Vector3(f1, 0.27f);
			}
			else
			{

				if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
				{
					anim.Play("shootAirDown");
				}
				else
				{
					anim.Play("shootDown");
				}
				animArm.Play("armGrabDown");
				float f1 = render.flipX ? 0.18f : -0.18f;
				arm.transform.position = base.transform.position + new Vector3(f1, 0.21f);
			}

		}
	}

	/// <summary>
	/// Several enemies can be grabbed in one frame. Only the first call, made while not yet in the
	/// chain state, saves the state, plays sounds and sets the pose; later calls only add chains.
	/// </summary>
	public void GrabEnemy(Aimable enemy)
	{
		powerShotDelay = 0f;
		enemyObtainFX = false;
		bool startedGrab = false;

		if (pstate != PlayerState.Chain)
		{
			startedGrab = true;
			pstatePrev = pstate;
			pstate = PlayerState.Chain;
			isEnemyGrab = true;
			manager.CDPauseFactor = 0f;
			manager.CDPauseFactorTarget = 0f;
			if (GameInfo.EnableScreenshake)
			{
				manager.ShakeCam(0.06f, 0f, true, 0.01f, 0.01f);
			}

			sfx.StopAll();
			sfx.PlaySFXShootOneShot(sfxSpinGrab);
			playedSpinPull = false;

			HideScorePopUps();
		}

		float angle = 0f;

		//New Chain
		GrabChain chain;
		if (grabchainsPool.Count > 0)
		{
			chain = grabchainsPool[0];
			chain.transform.position = transform.position;
			chain.Init(this, null, enemy, null);
			angle = chain.GrabAngle() - 90f;

			grabchainsActive.Add(chain);
			grabchainsPool.RemoveAt(0);
		}
		else
		{
			GrabChain chain_ = Instantiate(Pre_GrabChain, transform.position, Quaternion.identity);
			chain_.Init(this, null, enemy, null);
			angle = chain_.GrabAngle() - 90f;
			grabchainsActive.Add(chain_);
		}

		//SFX AND ANIM
		if (startedGrab)
		{
			render.flipX = enemy.transform.position.x < pos.x;
			renderArm.flipX = render.flipX;
			renderArm.enabled = render.enabled;
			animspeed = 0f;
			animspeedArm = 0f;
			render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			arm.transform.localEulerAngles = new Vector3(0f, 0f, angle);

			Vector3 dir = base.transform.position - enemy.transform.position;

			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
			{
				//RIGHT 
				if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
				{
					anim.Play("shootAirSide");
				}
				else
				{
					anim.Play("shootSide");
				}

				animArm.Play("armGrabStraight");
				arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
			}
			else
			{
				if (dir.y < 0)
				{
					if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
					{
						anim.Play("shootAirUp");
					}
					else
					{
						anim.Play("shootUp");
					}
					animArm.Play("armGrabUp");
					float f1 = render.flipX ? 0.1f : -0.1f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.27f);
				}
				else
				{

					if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
					{
						anim.Play("shootAirDown");
					}
					else
					{
						anim.Play("shootDown");
					}
					animArm.Play("armGrabDown");
					float f1 = render.flipX ? 0.18f : -0.18f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.21f);
				}

			}
		}
	}

	/// <summary>
	/// Same flow as `GrabEnemy`, with the chain given the bullet.
	/// </summary>
	public void GrabBullet(DangerBullet bullet)
	{
		powerShotDelay = 0f;
		enemyObtainFX = false;
		bool startedGrab = false;

		if (pstate != PlayerState.Chain)
		{
			startedGrab = true;
			pstatePrev = pstate;
			pstate = PlayerState.Chain;
			isEnemyGrab = true;
			manager.CDPauseFactor = 0f;
			manager.CDPauseFactorTarget = 0f;
			if (GameInfo.EnableScreenshake)
			{
				manager.ShakeCam(0.06f, 0f, true, 0.01f, 0.01f);
			}

			sfx.StopAll();
			sfx.PlaySFXShootOneShot(sfxSpinGrab);
			playedSpinPull = false;

			HideScorePopUps();
		}

		float angle = 0f;

		//New Chain
		GrabChain chain;
		if (grabchainsPool.Count > 0)
		{
			chain = grabchainsPool[0];
			chain.transform.position = transform.position;
			chain.Init(this, null, null, bullet);
			angle = chain.GrabAngle() - 90f;

			grabchainsActive.Add(chain);
			grabchainsPool.RemoveAt(0);
		}
		else
		{
			GrabChain chain_ = Instantiate(Pre_GrabChain, transform.position, Quaternion.identity);
			chain_.Init(this, null, null, bullet);
			angle = chain_.GrabAngle() - 90f;
			grabchainsActive.Add(chain_);
		}

		//SFX AND ANIM
		if (startedGrab)
		{
			render.flipX = bullet.transform.position.x < pos.x;
			renderArm.flipX = render.flipX;
			renderArm.enabled = render.enabled;
			animspeed = 0f;
			animspeedArm = 0f;
			render.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			arm.transform.localEulerAngles = new Vector3(0f, 0f, angle);

			Vector3 dir = base.transform.position - bullet.transform.position;

			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
			{
				//RIGHT 
				if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
				{
					anim.Play("shootAirSide");
				}
				else
				{
					anim.Play("shootSide");
				}

				animArm.Play("armGrabStraight");
				arm.transform.position = base.transform.position + new Vector3(0f, 0.25f);
			}
			else
			{
				if (dir.y < 0)
				{
					if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
					{
						anim.Play("shootAirUp");
					}
					else
					{
						anim.Play("shootUp");
					}
					animArm.Play("armGrabUp");
					float f1 = render.flipX ? 0.1f : -0.1f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.27f);
				}
				else
				{

					if (pstatePrev == PlayerState.Dodge || pstatePrev == PlayerState.Jump)
					{
						anim.Play("shootAirDown");
					}
					else
					{
						anim.Play("shootDown");
					}
					animArm.Play("armGrabDown");
					float f1 = render.flipX ? 0.18f : -0.18f;
					arm.transform.position = base.transform.position + new Vector3(f1, 0.21f);
				}

			}
		}
	}

	/// <summary>
	/// Impact effects play once per grab, since the grab methods clear `enemyObtainFX`.
	/// </summary>
	public override void ObtainEnemy(Aimable aimable)
	{
		if (!enemyObtainFX)
		{
			enemyObtainFX = true;
			bounce.SetBounce(BounceType.HardFast);
			shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
			manager.WildShake(0.16f, 0.03f, 3);
			EffectAnim fx = manager.HitSplodeFX(aimable.GetAimPos(), "hitsplodeSmall");
			if (fx != null)
			{
				fx.SetSpeed(2.5f);
			}
			render.transform.localEulerAngles = Vector3.zero;
		}
	}

	/// <summary>
	/// With the countdown locked, a piece pauses it lightly or heavily, then gameplay resumes. With
	/// it unlocked, classic non-survival play freezes it and opens the unlock screen with the
	/// player locked in place.
	/// </summary>
	public override void ObtainPiece(bool cdUnlocked, bool isBlue)
	{
		//Time delay
		if (!cdUnlocked)
		{
			if (!isBlue)
			{
				//light delay
				manager.CDPauseFactorTarget = 1f;
				manager.CDPauseFactor = 0.01f;
				manager.CDPauseDelay = 0.5f;
			}
			else
			{
				//heavy delay
				manager.CDPauseFactorTarget = 1f;
				manager.CDPauseFactor = 0.5f;
				manager.CDPauseDelay = 0.01f;
			}

			ReturnToGameplayState();
		}
		//Time freeze
		else
		{
			if (GameInfo.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
			{
				manager.CDPauseFactorTarget = 1f;
				manager.CDPauseFactor = 0f;
				manager.CDPauseDelay = 100000f;
				manager.P1.canmove = false;
				manager.IsUnlockScreen = true;
			}
		}
	}

	/// <summary>
	/// Stores the spell in the first free slot and shows its icon. If every slot is full, the spell
	/// is not stored.
	/// </summary>
	public override void ObtainSpell(SpellType spellType, bool obtainFX = true)
	{
		if (!enemyObtainFX && obtainFX)
		{
			enemyObtainFX = true;
			bounce.SetBounce(BounceType.HardFast);
			shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
			manager.WildShake(0.16f, 0.03f, 3);
			EffectAnim fx = manager.HitSplodeFX(transform.position, "hitsplodeSmall");
			if (fx != null)
			{
				fx.SetSpeed(2.5f);
			}
		}

		//Place into first free slot
		for (int i = 0; i < spells.Length; i++)
		{
			if (spells[i] == SpellType.None)
			{
				spells[i] = spellType;
				GameInfo.CurrentSpells[i] = spellType;
				manager.Powerbar.SetSpellSlotIcon(i, (int)spellType - 1);
				if (obtainFX)
				{
					manager.sfx.PlayStrong(manager.sfx.sfxObtainSpell);
				}
				return;
			}
		}
	}

	/// <summary>
	/// Freezes the player in the first frame of the charge pose for the stone cutscene.
	/// </summary>
	public override void ObtainStone()
	{
		manager.CDPauseFactorTarget = 0f;
		manager.CDPauseFactor = 0f;
		manager.CDPauseDelay = 100000f;
		manager.P1.canmove = false;
		SetCutscene(true, true);
		transform.localScale = Vector3.one;
		transform.localEulerAngles = Vector3.zero;
		render.transform.localScale = Vector3.one;
		render.transform.localEulerAngles = Vector3.zero;
		spindashFactor = 0f;
		anim.Play("chargeLoop", 0, 0f);
		anim.speed = 0f;
		animspeed = 0f;
	}

	/// <summary>
	/// A finished chain is hidden and returned to the pool.
	/// </summary>
	public override void DeactivateChain(GrabChain chain)
	{
		chain.gameObject.SetActive(false);
		grabchainsActive.Remove(chain);
		grabchainsPool.Add(chain);
	}

	/// <summary>
	/// The body rotation is cleared only after the last active chain is gone.
	/// </summary>
	public override void CheckChains()
	{
		if (grabchainsActive.Count > 0)
		{
			return;
		}

		render.transform.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Restores the state saved when the grab began, with idle or roll animation and the matching
	/// collider.
	/// </summary>
	public override void ReturnToGameplayState()
	{
		pstate = pstatePrev;
		if (pstate == PlayerState.Idle)
		{
			renderArm.enabled = false;
			anim.Play("idle");
			animspeed = 1f;
			EnableJumpCollision(false);
		}
		if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
		{
			anim.Play("roll");
			animspeed = 1f;
			EnableJumpCollision(true);
		}
		animArm.enabled = true;
		animspeedArm = 1f;
	}

	public void Rush()
	{
	}

	/// <summary>
	/// Leaving a cutscene always returns to idle.
	/// </summary>
	public override void SetCutscene(bool iscutscene, bool hideHits)
	{
		if (iscutscene)
		{
			pstate = PlayerState.Cutscene;
			orbRender.enabled = false;
			renderCharge.enabled = false;
			renderArm.enabled = false;

			EnableJumpCollision(false);
		}
		else
		{
			pstate = PlayerState.Idle;
		}
	}

	//Cutscene controlling
	public void HideOrb()
	{
		orbRender.enabled = false;
		renderCharge.enabled = false;
		renderArm.enabled = false;
	}

	public void SetAnim(string animName)
	{
		anim.Play(animName, 0, 0f);
	}

	public void SetLayer(string name)
	{
		render.sortingLayerName = name;
	}

	/// <summary>
	/// Sets the flash on the body and the arm. `Update` holds it for `delay` frames, then fades it
	/// out.
	/// </summary>
	public void Flash(float amount, Color color, int delay)
	{
		render.material.SetFloat("_FlashAmount", amount);
		render.material.SetColor("_FlashColor", color);
		renderArm.material.SetFloat("_FlashAmount", amount);
		renderArm.material.SetColor("_FlashColor", color);
		flashAmount = amount;
		flashDelay = delay;
	}

	public void PlaceAtDodgeSpot()
	{
		pos = DodgeSpotCurrent.transform.position;
		transform.position = pos + shake.offset;
	}

	/// <summary>
	/// A warning already in progress is not restarted.
	/// </summary>
	public override void StartWarning()
	{
		if (pstate == PlayerState.Warning)
		{
			//Do not warn when a warning is active
			return;
		}
		base.StartWarning();

		animspeed = 0f;
		animspeedArm = 0f;
	}

	/// <summary>
	/// Restores time, slows the camera catch-up and returns to the state saved before the warning.
	/// </summary>
	public void EndWarning()
	{
		manager.TimeFactorTarget = 1f;
		manager.TimeFactorStep = 0.05f;
		focusStep = 0.001f;
		
		pstate = pstatePrev;
		if (pstate == PlayerState.Warning)
		{
			Debug.Log("Pstate is warning when we end. This should not happen.");
		}
		if (pstate == PlayerState.Idle)
		{
			renderArm.enabled = false;
			anim.Play("idle");
			animspeed = 1f;
		}

		level.SetConeTargetOverride(null);
		animArm.enabled = true;
		animspeedArm = 1f;

		manager.sfx.PlayEnvironmentAOneShot(manager.sfx.sfxTimeUp);
	}

	/// <summary>
	/// Dodges only when the target spot differs from the current one.
	/// </summary>
	public void DodgeToSpot(int index)
	{
		if (DodgeSpotCurrent != level.DodgeSpots[index])
		{
			dodgeSpotIndex = index;
			Dodge();
		}
	}

	/// <summary>
	/// In non-classic modes, fills the counter's bar and moves the counter to the side of the hit
	/// when the hit is more than 2.5 units away horizontally and the counter is more than 2.5 from
	/// its new spot.
	/// </summary>
	public override void AddSuperBar(Vector2 p, float v = 0.1f)
	{
		if (manager.isClassic)
		{
			return;
		}

		superHitFX.StartFade();
		Vector2 currentPos = transform.position.XY();
		float distX = p.x - currentPos.x;
		float dirX = p.x > currentPos.x ? 2f : -2f;
		float dirY = p.y > currentPos.y ? 1f : -1f;
		Vector2 newPos = currentPos + new Vector2(dirX, 0);

		if (Mathf.Abs(distX) > 2.5f)
		{
			if (Geom.Distance(superHitFX.transform.position, newPos) > 2.5f)
			{
				superHitFX.Move(newPos, dirY);
			}
		}

		superHitFX.AddBar(v);
	}

	/// <summary>
	/// While below the best `hitsMax`, a hit counts for at least 10, capped at `hitsMax`: at 495
	/// with a max of 500, one hit adds 5. Above the max, the amount is added as given and raises
	/// the max.
	/// </summary>
	public override void AddSuperHit(Vector2 pos, int volleyID = -1, int amount = 1)
	{
		if (manager.isClassic)
		{
			return;
		}

		int prevSuperhits = superboltHits;
		Vector2 currentPos = transform.position.XY();

		int amt = amount;
		if (superboltHits < manager.master.hitsMax && amt < 10)
		{
			amt = 10;
			if (superboltHits + amt > manager.master.hitsMax)
			{
				amt = manager.master.hitsMax - superboltHits;
			}
		}

		superboltHits += amt;
		if (superboltHits > manager.master.hitsMax)
		{
			manager.master.hitsMax = superboltHits;
		}
		manager.master.hits += amt;

		//SUPERSHOT LEVELS
		int bonusLVL = 0;
		if (superboltHits >= 100 && prevSuperhits < 100)
		{
			bonusLVL = 1;
			manager.UnlockAchievement("hit100");
		}

		if (superboltHits >= 200 && prevSuperhits < 200)
		{
			bonusLVL = 2;
			manager.UnlockAchievement("hit200");
		}

		if (superboltHits >= 300 && prevSuperhits < 300)
		{
			bonusLVL = 3;
			manager.UnlockAchievement("hit300");
		}

		if (superboltHits >= 400 && prevSuperhits < 400)
		{
			bonusLVL = 4;
			manager.UnlockAchievement("hit400");
		}

		if (superboltHits >= 500 && prevSuperhits < 500)
		{
			bonusLVL = 5;
			manager.UnlockAchievement("hit500");
		}

		if (superboltHits >= 600 && prevSuperhits < 600) { bonusLVL = 6; }
		if (superboltHits >= 800 && prevSuperhits < 800) { bonusLVL = 7; }

		if (superboltHits >= 1000 && prevSuperhits < 1000) {
			bonusLVL = 8;
			manager.UnlockAchievement("hit1000");
		}

		//SUPERBOLT FX UI

		bool meetsBaseline = false;
		// Every tenth hit without a level crossing is flagged for the counter.
		if (bonusLVL == 0 && superboltHits % 10 == 0) { meetsBaseline = true; }

		if (!manager.DEBUGHidePopups)
		{
			if (!superHitFX.gameObject.activeSelf || superboltHits == 1)
			{
				superHitFX.gameObject.SetActive(true);
				superhitID = volleyID;
				float dirX = pos.x > transform.position.x ? 2f : -2f;
				float dirY = pos.y > transform.position.y ? 1f : -1f;
				superHitFX.Show(superboltHits, transform.position.XY() + new Vector2(dirX, 0f), dirY, bonusLVL, false);
			}
			else
			{
				// The counter moves at most once per volley.
				if (superhitID != volleyID || volleyID == -1)
				{
					superhitID = volleyID;
					float distX = pos.x - currentPos.x;
					float dirX = pos.x > currentPos.x ? 2f : -2f;
					float dirY = pos.y > currentPos.y ? 1f : -1f;
					Vector2 newPos = currentPos + new Vector2(dirX, 0);

					if (Mathf.Abs(distX) > 2.5f)
					{
						if (Geom.Distance(superHitFX.transform.position, newPos) > 2.5f)
						{
							superHitFX.Move(transform.position.XY() + new Vector2(dirX, 0f), dirY);
						}
					}
				}

				superHitFX.AddHit(superboltHits, bonusLVL, meetsBaseline);
			}
		}
	}

	public void SuperHitResetCooldown()
	{
		if (superboltHits > 0f)
		{
			superHitFX.ResetCooldown();
		}
	}

	public float GetPowershotWarningDelay()
	{
		return powershotWarningDelay;
	}

	public float GetArmAngle()
	{
		return currentArmAngle;
	}

	public Vector2 GetPowerPos()
	{
		return powershotPos;
	}
	
	/// <summary>
	/// Starts from the last autoaim point if one is stored (x above −100). The highest priority
	/// wins, nearest among equals. Lower priorities only set `_pos` for the nearest one. For
	/// example, priority 0 at distance 5 and priority −1 at distance 3: the −1 target sets `_pos`,
	/// but the priority-0 target is returned at the end.
	/// </summary>
	public Vector2 GetAutoAimPos(out Aimable currentAimable)
	{
		currentAimable = null;
		Vector3 aimerPos = transform.position;
		Vector2 aimPos = manager.autoaim.GetLastAutoAimPos();
		if (aimPos.x > -100)
		{
			aimerPos = aimPos;
		}
		manager.autoaim.ResetLastAutoAimPos();

		float distance = 10000f;
		// Default result when nothing qualifies: 1000 units ahead in the facing direction.
		Vector2 _pos = new Vector2(1000f, transform.position.y);
		if (render.flipX) { _pos.x = -1000f; }
		int priority = 0;
		Aimable _priority = null;

		//Prioritize set aimables
		foreach (Aimable a in manager.aimables)
		{
			int prior = a.GetAimPriority();
			if (prior > -100000)
			{
				//We can shoot this
				float distanceMid = Geom.Distance(aimerPos, a.GetAimPos());
				if (prior >= priority)
				{
					//If priority is our target's priority
					if (prior == priority)
					{
						if (distanceMid < distance)
						{
							distance = distanceMid;
							_priority = a;
							currentAimable = a;
						}
					}
					else
					{
						//We are better than the previous priority
						priority = prior;
						_priority = a;
						currentAimable = a;
					}
				}
				else
				{
					if (distanceMid < distance)
					{
						distance = distanceMid;
						_pos = a.GetAimPos();
						currentAimable = a;
					}
				}
			}
		}

		if (_priority != null)
		{
			_pos = _priority.GetAimPos();
			currentAimable = _priority;
		}

		return _pos;
	}

	/// <summary>
	/// Tracks the nearest target, but any target at priority 0 or above overrides it. A higher
	/// priority always replaces the choice; an equal one does so only when nearer than the running
	/// distance.
	/// </summary>
	public Aimable GetAutoAimTarget()
	{
		Aimable target = null;

		float distance = 10000f;
		Vector3 playerPos = transform.position;
		Vector2 _pos = new Vector2(1000f, transform.position.y);
		if (render.flipX) { _pos.x = -1000f; }

		int priority = 0;
		Aimable _priority = null;

		
		foreach (Aimable a in manager.aimables)
		{
			int prior = a.GetAimPriority();
			if (prior > -100000)
			{
				//We can shoot this
				float distanceMid = Geom.Distance(playerPos, a.GetAimPos());

				if (distanceMid < distance)
				{
					distance = distanceMid;
					_pos = a.GetAimPos();
					target = a;
				}

				if (prior >= priority)
				{
					//If priority is our target's priority
					if (prior == priority)
					{
						if (distanceMid < distance)
						{
							distance = distanceMid;
							_priority = a;
						}
					}
					else
					{
						//We are better than the previous priority
						priority = prior;
						_priority = a;
					}
				}

			}
		}

		if (_priority != null)
		{
			target = _priority;
			_pos = _priority.GetAimPos();
		}

		return target;
	}

	/// <summary>
	/// Angles are measured from a point 0.5 units behind the player along the aim. Targets within
	/// `angleDelta` of the aim qualify, and the smallest angle wins unless one has priority above
	/// 0, in which case the first with the highest such priority wins.
	/// </summary>
	public Aimable GetAutoAimTargetNarrow(float angleDelta = 15)
	{
		Aimable target = null;
		
		float distance = 1000f;

		int priority = 0;
		Aimable _priority = null;

		Vector2 playerPos = transform.position.XY();
		float aimAngle = Geom.DegAngle(Vector2.zero, aimPos);

		Vector2 fakePos = playerPos + Geom.ToVectorDeg(0.5f, aimAngle + 180f);
		float baseAimAngle = Geom.DegAngle(fakePos, playerPos + aimPos);

		foreach (Aimable a in manager.aimables)
		{
			int prior = a.GetAimPriority();
			if (prior > -100000)
			{
				//We can shoot this

				float testAngle = Geom.DegAngle(fakePos, a.GetAimPos());

				float angleDisplacement = Mathf.DeltaAngle(baseAimAngle, testAngle);
				float angleDisplace = Mathf.Abs(angleDisplacement);

				if (angleDisplace < angleDelta)
				{
					if (angleDisplace < distance)
					{
						distance = angleDisplace;
						target = a;
					}

					if (prior > priority)
					{
						priority = prior;
						_priority = a;
					}
				}
			}
		}

		if (_priority != null)
		{
			target = _priority;
		}

		return target;

	}

	/// <summary>
	/// Raises the fire rate to 1.3 for `delay` seconds; `Update` restores 0.8 when the time runs
	/// out.
	/// </summary>
	public void SuperCharge(float delay = 7)
	{
		Flash(0.75f, Color.white, 0);
		manager.SetHurtTime(0.001f, 0.1f);
		manager.SparkFX(transform.position);
		manager.SetFlash(Color.green, 0.15f, 0.01f);
		shootRate = 1.3f;
		superchargeDelay = delay;
		SetHue(new Vector4(superchargeFactor, 0f, 0f, 0f));
	}

	/// <summary>
	/// Plays the downgrade effect when falling from a level to 0, and the supercharge effect at any
	/// level above 0. The power hole is only shown at level 7.
	/// </summary>
	public void UpdateSuperLVL()
	{
		if (superLVL != boltLVL)
		{
			if (superLVL > 0 && boltLVL <= 0)
			{
				manager.sfx.PlayStrong(manager.sfx.sfxSuperDowngrade, 0.6f, 1.25f);
				Flash(0.75f, Color.white, 0);
				manager.SparkFX(transform.position);
			}

			superLVL = boltLVL;
		}

		if (superLVL > 0)
		{
			//Particles, explosion
			Flash(0.75f, Color.white, 0);
			manager.SparkFX(transform.position);
			manager.SetFlash(Color.green, 0.15f, 0.01f);
			manager.sfx.PlayStrong(manager.sfx.sfxSupercharge, 1f, 1.35f + superLVL * 0.05f);
		}

		if (superLVL == 7)
		{
			powerHole.gameObject.SetActive(true);
		}
		else
		{
			powerHole.gameObject.SetActive(false);
		}


		SetLVLHue();
	}

	/// <summary>
	/// Fixed hue per level; level 8 hands the hue over to the rainbow cycle in `Update`.
	/// </summary>
	private void SetLVLHue()
	{
		isRainbow = false;
		switch (boltLVL)
		{
			//Default
			case 0:
				SetHue(new Vector4(0f, 0f, 0f, 0f));
				break;
			case 1:
				SetHue(new Vector4(0.7f, 1f, 0f, 0f));
				break;
			case 2:
				SetHue(new Vector4(0.5f, 0.5f, 0f, 0f));
				break;
			case 3:
				SetHue(new Vector4(0.32f, 1f, 0f, 0f));
				break;
			case 4:
				SetHue(new Vector4(0.27f, 1f, 0f, 0f));
				break;
			case 5:
				SetHue(new Vector4(1.12f, 1f, 0f, 0f));
				break;
			case 6:
				SetHue(new Vector4(0f, -1f, 0f, 0f));
				break;
			case 7:
				SetHue(new Vector4(0f, 0f, -0.8f, 0f));
				break;
			case 8:
				isRainbow = true;
				break;
		}
	}

	private void ShowAimLine()
	{
		aimLineA.enabled = true;
		aimLineB.enabled = true;
	}

	private void HideAimLine()
	{
		aimLineA.enabled = false;
		aimLineB.enabled = false;
	}

	public void SignalShieldEnd()
	{
		srcShield.Stop();
	}

	public void SetShieldPitch(float p)
	{
		srcShield.pitch = p;
	}

	public override void SignalChainPull()
	{
		if (!playedSpinPull)
		{
			playedSpinPull = true;
			sfx.PlaySFXShootOneShot(sfxSpinPull);
		}
	}

	/// <summary>
	/// Exactly one of the two colliders is enabled.
	/// </summary>
	private void EnableJumpCollision(bool enable)
	{
		colliderIdle.enabled = !enable;
		colliderJump.enabled = enable;
	}

	/// <summary>
	/// Failed grab: the player is marked dead and locked, music stops or mutes, the HUD hides, and
	/// every active chain goes back to the pool. Chains already flagged as failed are not stopped.
	/// </summary>
	public void GrabFail()
	{
		pstate = PlayerState.GrabFail;
		isdead = true;
		canmove = false;

		if (GameInfo.gameplaymode != GamePlayMode.Survival)
		{
			level.master.music.StopMusic(true);
		}
		else
		{
			level.master.music.Mute();
		}
		manager.HideHUD();
		manager.HideSplodes();

		grabchainsPool.AddRange(grabchainsActive);
		foreach (GrabChain chain in grabchainsActive)
		{
			if (!chain.grabFail)
			{
				chain.StopGrab();
			}
		}
		grabchainsActive.Clear();
	}

	/// <summary>
	/// Stops and hides every active chain and returns them all to the pool.
	/// </summary>
	public void HideChains()
	{
		grabchainsPool.AddRange(grabchainsActive);
		foreach (GrabChain chain in grabchainsActive)
		{
			chain.StopGrab();
			chain.gameObject.SetActive(false);
		}
		grabchainsActive.Clear();
	}

	public void SetDeadVelocity(Vector2 vel)
	{
		deadVelocity = vel;
	}

	public override void SetAngleExternal(float a)
	{
		render.transform.localEulerAngles = new Vector3(0f, 0f, a);
	}

	/// <summary>
	/// Disarms the chain cone and stops the spin loop.
	/// </summary>
	public void DepleteChains()
	{
		isChainsAiming = false;
		isChainsCharged = false;
		srcSpin.Stop();
		chainFadeFactor = 0f;
		HideAimLine();
	}

	public void UnlockPowerChains()
	{
		UnlockChains = true;
	}

	/// <summary>
	/// Three superbolts at `dir` − 15, `dir` and `dir` + 15 degrees. They are boosted while the
	/// star is lit.
	/// </summary>
	public void ShootJumpBolt(float dir)
	{
		bool powerBoost = starFactor > 0;

		for (int i = 0; i < 3; i++)
		{
			Sprite s = null;
			if (boltLVL < 8)
			{
				s = manager.SuperBoltSprites[boltLVL];
			}
			else
			{
				s = manager.SuperBoltSprites[NumExtensions.Random(6)];
			}
			BoltSuper bolt = GetSuperBolt();
			bolt.transform.position = base.transform.position;
			bolt.Init(poolSuperbolt, 0.75f, (dir - 15 + 15 * i) * Mathf.Deg2Rad, s, volleyID, manager, powerBoost);
		}
	}

	/// <summary>
	/// Takes a superbolt from `poolSuperbolt` or instantiates one. The pool is passed to the bolt
	/// in `Init`.
	/// </summary>
	private BoltSuper GetSuperBolt()
	{
		BoltSuper bolt = poolSuperbolt.Get();

		if (bolt == null)
		{
			bolt = Instantiate(Prefab_BoltSuper, transform.position, Quaternion.identity).
				GetComponent<BoltSuper>();
		}

		return bolt;
	}

	public void RemoveGhost(SpecialShot ghost)
	{
		if (GhostList.Contains(ghost))
		{
			GhostList.Remove(ghost);
		}
	}

	public void SetTutorial(bool tut)
	{
		isTutorial = tut;
	}

	/// <summary>
	/// Idle collider offset; its x sign is set from the facing each frame.
	/// </summary>
	private Vector2 collisionOffset = new Vector2(-0.1f, 0f);
	private bool useAimAssist = false;
	private float chainAimDelay = 0;

	/// <summary>
	/// These factors rest at 1; setting one to 0 starts its effect in `Update`, which steps it back
	/// to 1.
	/// </summary>
	private float supershineFactor = 1f;

	//Ultrashot
	private float ultrashotFXFactor = 1f;
	private float ultraTrailFactor = 1f;

	/// <summary>
	/// Latched on a stick flick so lock-on selection runs once until the stick returns inside the
	/// deadzone.
	/// </summary>
	private bool gamepadFlicked;
}
