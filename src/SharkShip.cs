/*
 * Drives a boss ship frame by frame through a state machine in Update. ShipState picks the branch
 * that runs, and the int action tracks the sub-step inside the attack, intro and death states.
 * Init must run before Update because it sets manager, level, the flames list and shake.
 * InsertShark must choose sharkActive before any hit or laser phase, since many paths call it
 * without a null check. Bolts, bullets and explosions reach Hurt only once SetBig has set IsBig.
 * Hurt switches to Dead at zero hp, and each state entry resets the shared fields pos, action,
 * attackfactor, attackdelay and reverse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SharkShip : Aimable
{
	/// <summary>
	/// Hit points, lowered by Hurt. SetFinal overwrites this with 175, and the end of the survival
	/// intro overwrites it with 150.
	/// </summary>
	public int hp = 120;
	/// <summary>
	/// Cleared by PlayIntroSurvival and set back when the ship enters the laser phase. Nothing in
	/// this class reads it.
	/// </summary>
	public bool CanHurt = true;

	/// <summary>
	/// Volley ID of the last super bolt that landed. A later ultrashot bolt with a volley ID at or
	/// below it is ignored. Example: superID starts at -1, the first bolt of volley 3 hits and sets
	/// it to 3, and the remaining ultrashot bolts of volley 3 then do nothing.
	/// </summary>
	private int superID = -1;

	public enum ShipState { Intro, IdleBack, GoingDown, Wait, Stabby, Dead, Lasery, IntroSurvival }
	/// <summary>
	/// Starts as Intro because Intro is the enum's zero value.
	/// </summary>
	ShipState shipstate;
	LevelManager_Elevator level;


	[SerializeField] private GameObject flamePoint;
	[SerializeField] private GameObject flamePointBig;

	[SerializeField] private GameObject parentFront;
	[SerializeField] private GameObject parentBack;

	[SerializeField] private GameObject origin;
	[SerializeField] private LaserSharkManager sharkManager;

	[SerializeField] private ShipShark[] shipSharks;
	[SerializeField] private Sprite[] debrisSprites;

	/// <summary>
	/// The one visible pilot shark, chosen by InsertShark and used for the stun, hit, greet, laugh
	/// and defeat animations.
	/// </summary>
	private ShipShark sharkActive;

	[SerializeField] private Sprite sprBackFrame1, sprBackFrame2;
	/// <summary>
	/// Toggled every 5 tick units in Update to swap between the two lower back frames while the
	/// ship is small.
	/// </summary>
	private bool isGlowBack;

	[Header("SFX")]
	[SerializeField] private AudioClip sfxChargeLaser;
	[SerializeField] private AudioClip sfxAppear, sfxVanish;
	[SerializeField] private AudioClip sfxLoop;
	[SerializeField] private AudioClip[] sfxImpacts;
	[SerializeField] private AudioClip sfxLaserStart;

	[SerializeField] private AudioClip sfxExplodeLoop;
	[SerializeField] private AudioClip sfxExplodeFinal;

	/// <summary>
	/// Seconds until the next rocket flame spawns. It counts down with Time.deltaTime scaled by the
	/// time factor.
	/// </summary>
	private float flameDelay;

	public bool IsBig;
	public bool IsDead;

	void Awake()
	{
	}

	/// <summary>
	/// Logical position before the shake and bob offsets are added. It is written as localPosition,
	/// except in the Dead state, where it is written as world position after Hurt unparents the
	/// ship.
	/// </summary>
	private Vector2 pos;
	private Vector2 posTarget;

	/// <summary>
	/// IdleBack retarget timers in scaled seconds. A new target is picked when a timer crosses
	/// below zero.
	/// </summary>
	private float xTargetDelay;
	private float yTargetDelay;

	/// <summary>
	/// Phase inputs for Tween.EaseInOut that make the hovering bob. Each state advances them by
	/// small random amounts per step.
	/// </summary>
	private float shimFactorX;
	private float shimFactorY;

	private float xspeed;
	private float yspeed;

	/// <summary>
	/// Counted in frames, not time. Update decrements it once per frame and clears the flash on all
	/// three big renderers when it reaches zero.
	/// </summary>
	protected int flashDelay;

	

	/// <summary>
	/// Puts the ship straight into the laser attack. It picks a random side, sets hp to 175 and
	/// places the ship off screen at x ±20, y 6 under origin. An attackdelay of 0.001 makes the
	/// swoop start almost at once. It registers the ship as an aimable target.
	/// </summary>
	public void SetFinal(bool final)
	{
		isFinal = final;
		this.gameObject.SetActive(true);
		this.shipstate = ShipState.Lasery;
		// Parenting to origin makes pos relative to origin, which UpdateLaseryV2 pins above an
		// elevator.
		this.transform.parent = origin.transform;
		action = 0;
		attackfactor = 0;
        attackdelay = 0.001f;
        // Coin flip: reverse means the ship enters from the left (negative x).
        reverse = (NumExtensions.Random(100f) < 50f) ? true : false;
        CanHurt = true;
        foreach (var shark in shipSharks)
            shark.HurtAnim(0);
        hp = 175;

        if (reverse)
            pos.x = -20;
        else
            pos.x = 20;
        pos.y = 6;

        this.transform.localPosition = pos;

        manager.AddAimable(this);
	}

	[SerializeField] private SpriteRenderer renderBig;
	[SerializeField] private SpriteRenderer renderBigFront;
	[SerializeField] private SpriteRenderer renderBigBack;
	[SerializeField] private SpriteRenderer renderBackLower;
	[SerializeField] private Animator animJet;
	[SerializeField] private Animator animTail;
	[SerializeField] private Animator animStrip;
	private GameManager manager;
	[Header("Animated Parts")]
	[SerializeField] private SpriteRenderer renderShipStrip;

	private Shake shake;

	private int attackTimes;

	private List<EffectAnim> flames;

	/// <summary>
	/// Gives the ship its managers and seeds the randomised bob phases and idle timers. It is also
	/// the point where a final ship switches to SetFinal, so isFinal is known before
	/// PlayIntroSurvival runs.
	/// </summary>
	public void Init(GameManager manager, LevelManager_Elevator level, bool isFinal)
	{
		this.manager = manager;
		this.level = level;

		// Starting from the current local position avoids a jump on the first Update.
		this.pos = (Vector2)transform.localPosition;
		this.posTarget = pos;

		flames = new List<EffectAnim>();
		shake = new Shake();

		IsDead = false;

		shimFactorX = NumExtensions.Random(2.0f);
		shimFactorY = NumExtensions.Random(2.0f);
		// The first IdleBack retarget happens 0.5 to 1 second in; later retargets are 2 to 5
		// seconds apart.
		xTargetDelay = 0.5f + NumExtensions.Random(0.5f);
		yTargetDelay = 0.5f + NumExtensions.Random(0.5f);

		ultraLaser.manager = manager;

		// A small ship shows only its back parent. SetBig swaps these later.
		if (!IsBig)
		{
			parentFront.SetActive(false);
			parentBack.SetActive(true);
		}

		foreach (var s in shipSharks)
			s.Init(manager);

		if (isFinal)
			this.SetFinal(true);
	}

	

	[SerializeField] private Vector2 centerPoint;
	[SerializeField] private float moveRot;
	[SerializeField] private float moveLength;

	private float xRot;
	private bool goingRight;
	private bool goingUp;

	private int action;
	private float attackfactor;
	private float attackdelay;
	private bool reverse;

	private float attackAngle;

	private float originAngle;

	private float ticksFlame, ticksFX;
	[SerializeField] private GameObject splodeOrigin;

	private Vector2 focusOffset;

	[SerializeField] UltimateLaser ultraLaser;
	[SerializeField] LaserChargeFX laserFX;

	[SerializeField] AudioSource srcLoop, srcOneshot;

	private LevelManager_Survival levelSurvival;

	private float loopVol;

	private bool isSurvival;
	private bool isFinal;

	void Update()
	{
		// tg is the game's time factor and t the step size. Movement below multiplies by t, and
		// timers multiply Time.deltaTime by tg.
		float tg = level.manager.GetTimeFactor();
		float t = level.manager.tStep;

		float elevatorDirection = level.elevatorDirection;

		// loopVol is applied before the state branches update it, so the source always plays the
		// value from the previous frame.
		this.srcLoop.volume = loopVol;

		// The back glow flickers only while small and while the time factor is above 0.5.
		if (!IsBig && tg > 0.5f)
		{
			ticksFlame += manager.tStep;			
			if (ticksFlame >= 5f)
			{
				// Subtracting 5 rather than zeroing keeps the leftover ticks, so the flicker rate
				// does not drift.
				ticksFlame -= 5f;
				isGlowBack = !isGlowBack;
				if (isGlowBack)
					this.renderBackLower.sprite = sprBackFrame1;
				else
					this.renderBackLower.sprite = sprBackFrame2;
			}
		}

		if (shipstate == ShipState.Intro)
		{
			// Intro hover: the ship stays at pos and only bobs and rocks around it.
			shimFactorX += (0.01f + NumExtensions.Random(0.005f)) * t;
			shimFactorY += (0.005f + NumExtensions.Random(0.005f)) * t;

			// -0.1f + 0.2f reduces to 0.1, so px = 0.1 - 0.2 × ease. An ease of 0 gives +0.1 and
			// an ease of 1 gives -0.1.
			float px = -0.1f + (0.2f) - 0.2f * Tween.EaseInOut(shimFactorX);
			float py = -0.1f + (0.2f) - 0.2f * Tween.EaseInOut(shimFactorY);
			this.transform.localPosition = pos + shake.offset + new Vector2(px, py);

			float rot = -0.5f + 1f * Tween.EaseInOut(shimFactorX + 0.5f);
			this.transform.localEulerAngles = new Vector3(0, 0, rot + elevatorDirection);

			// Loop volume follows the vertical gap between camera and ship: loopVol = 0.5 - 0.5 ×
			// midfac, so midfac 0 gives 0.5 and midfac 1 gives silence.
			float dist = NumExtensions.Abs(Camera.main.transform.position.y - pos.y);
			float midfac = NumExtensions.FindMidFactor(dist, 0, 15);

			loopVol = 0.5f - 0.5f * midfac;
		}

		if (shipstate == ShipState.IntroSurvival)
		{
			this.UpdateIntroSurvival();
		}

		// Idle wander. The ship chases a random target with capped acceleration and tilts with its
		// speed.
		if (shipstate == ShipState.IdleBack)
		{
			// Each timer only runs while positive. When it crosses below zero it is immediately
			// refilled to 2 to 5 seconds.
			if (xTargetDelay > 0)
			{
				xTargetDelay -= Time.deltaTime * tg;
				if (xTargetDelay < 0)
				{
					// The new x target is 4 minus a random amount up to 8. goingRight is fixed at
					// this moment, so after overshooting, the ship brakes instead of turning back.
					posTarget.x = 4 - NumExtensions.Random(8.0f);
					xTargetDelay = 2 + NumExtensions.Random(3.0f);
					goingRight = (posTarget.x > pos.x);
				}
			}
			if (yTargetDelay > 0)
			{
				yTargetDelay -= Time.deltaTime * tg;
				if (yTargetDelay < 0)
				{
					yTargetDelay = 2 + NumExtensions.Random(3.0f);
					posTarget.y = 2 - NumExtensions.Random(4.0f);
					goingUp = (posTarget.y > pos.y);
				}
			}

			// While short of the target, speed steps toward the ±0.05 cap at the larger
			// acceleration. After passing it, speed eases to zero at the smaller one.
			float xmaxAccel = 0.0005f;
			float xminAccel = 0.0001f;

			if (goingRight)
			{
				if (pos.x < posTarget.x)
					xspeed.Step(xmaxAccel * t, 0.05f);
				else
					xspeed.Step(xminAccel * t, 0.0f);
			}
			else
			{
				if (pos.x > posTarget.x)
					xspeed.Step(xmaxAccel * t, -0.05f);
				else
					xspeed.Step(xminAccel * t, 0.0f);
			}

			float ymaxAccel = 0.00025f;
			float yminAccel = 0.00005f;

			if (goingUp)
			{
				if (pos.y < posTarget.y)
					yspeed.Step(ymaxAccel * t, 0.03f);
				else
					yspeed.Step(yminAccel * t, 0.0f);
			}
			else
			{
				if (pos.y > posTarget.y)
					yspeed.Step(ymaxAccel * t, -0.03f);
				else
					yspeed.Step(yminAccel * t, 0.0f);
			}

			pos.x += xspeed * t;
			pos.y += yspeed * t;

			// The bank angle is proportional to speed: xspeed 0.05 gives -15 degrees.
			xRot = -xspeed * 300;


			this.transform.localPosition = pos + shake.offset;
			this.transform.localEulerAngles = new Vector3(0f, 0f, xRot + elevatorDirection);

			// The engine loop fades out while idling.
			loopVol.Step(0.01f * t, 0);
		}

		// Dive: yspeed steps from GoingDown's +0.15 toward -0.2, so the ship rises briefly before
		// falling.
		if (shipstate == ShipState.GoingDown)
		{
			yspeed.Step(0.0035f * t, -0.2f);
			pos.y += yspeed * t;

			shimFactorX += (0.01f + NumExtensions.Random(0.005f)) * t;
			shimFactorY += (0.005f + NumExtensions.Random(0.005f)) * t;

			float px = -0.1f + (0.2f) - 0.2f * Tween.EaseInOut(shimFactorX);
			float py = -0.1f + (0.2f) - 0.2f * Tween.EaseInOut(shimFactorY);
			this.transform.localPosition = pos + shake.offset + new Vector2(px, py);

			float rot = -0.5f + 1f * Tween.EaseInOut(shimFactorX + 0.5f);
			this.transform.localEulerAngles = new Vector3(0, 0, rot + elevatorDirection);

			// This fade step is per frame and is not scaled by t.
			loopVol.Step(0.005f, 0);

			// Once below -15 the ship becomes big and starts the laser attack from the left. It
			// levels the elevator, ends the cutscene, starts the timer and fills the boss HUD.
			if (pos.y < -15)
			{
				// y -30 keeps it off screen during the 0.5 second delay before the swoop in
				// UpdateLaseryV2 starts writing pos.
				pos.y = -30;
				this.SetBig();
				this.shipstate = ShipState.Lasery;
				level.SetElevatorTargetByFactor(0, 100000f, 0.01f);

				action = 0;
				attackfactor = 0;
				attackdelay = 0.5f;
				reverse = true;
				foreach (var s in shipSharks)
					s.HurtAnim(0);

				level.EndCutscene();
				manager.SetTimerActive(true);
				manager.bossHUD.SetHPMax(this.hp);
				manager.bossHUD.SetHP(this.hp);
			}
		}

		if (shipstate == ShipState.Stabby)
		{
			this.UpdateStabby(tg, t, elevatorDirection);
		}

		if (shipstate == ShipState.Lasery)
		{
			this.UpdateLaseryV2(tg, t, elevatorDirection);
		}

		// Death sequence. Every 5 tick units it adds a small shake, one debris piece, one
		// explosion and a two-frame white flash.
		if (shipstate == ShipState.Dead)
		{
			ticksFX += manager.tStep;
			if (ticksFX >= 5f)
			{
				ticksFX -= 5f;
				this.shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
				this.DebrisFX(1);
				this.SplodeFX(1);
                this.FlashDead(2);
			}

			// The camera offset eases back to centre while dying.
			focusOffset.x = focusOffset.x.EaseTowards(0.05f, 0);
			focusOffset.y = focusOffset.y.EaseTowards(0.05f, 0);

			manager.FocusPoint.focusOffset = focusOffset;

			// Action 0 shakes in place until attackdelay runs out: 3.5 seconds in the story and
			// 0.01 in survival, both set by Hurt. It then flashes the screen, shakes the camera
			// and starts the fall.
			if (action == 0)
			{
				shimFactorX += (0.02f + NumExtensions.Random(0.005f)) * t;
				shimFactorY += (0.02f + NumExtensions.Random(0.005f)) * t;

				float px = (0.32f) - 0.64f * Tween.EaseInOut(shimFactorX);
				float py = (0.32f) - 0.64f * Tween.EaseInOut(shimFactorY);
				Vector2 p = new Vector2(px, py);
				// World position is used here because Hurt cleared the parent.
				this.transform.position = this.pos + this.shake.offset + p;

				if (attackdelay.Countdown(tg))
				{
					action = 1;
                    attackdelay = 3.0f;
                    this.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                    this.FlashDead(7);
					manager.SetFlash(Color.white, 0.75f, 0.05f, 0, "FlashLayer", 0);
					manager.ShakeCam(0.2f, 0.2f, true, 0.01f, 0.01f);
					yspeed = 0f;
				}
			}

			// Action 1 falls and spins. Survival uses ten times the downward acceleration of the
			// story, and the spin direction follows reverse.
			if (action == 1) {
				if (isSurvival)
					yspeed.Step(0.005f * t, -0.3f);
				else
					yspeed.Step(0.0005f * t, -0.3f);
				pos.y += yspeed * t;

				if (reverse)
					this.transform.localEulerAngles += new Vector3(0, 0, -0.1f * t);
				else
					this.transform.localEulerAngles += new Vector3(0, 0, 0.1f * t);

				this.transform.position = this.pos + this.shake.offset;

				// Volume rises as the 3 second delay runs down, up to 1 - 0.5 ×
				// FindMidFactor(attackdelay, 0, 5).
				loopVol = 1f - 0.5f * NumExtensions.FindMidFactor(this.attackdelay, 0, 5);

				float prevDelay = this.attackdelay;
				if (this.attackdelay.Countdown(tg))
                {
                    // Survival simply hides the ship. The story version flashes, moves the ship to
                    // y -100 off screen, swaps the loop for the final blast and waits 2 more
                    // seconds in action 2.
                    if (isSurvival)
                    {
						this.gameObject.SetActive(false);
                    }
                    else
                    {
						manager.SetFlash(Color.white, 0.5f, 0.01f, 0.25f, "FlashLayer", 0);
						manager.ShakeCam(0.3f, 0.3f, true, 0.01f, 0.01f);
						action = 2;
						attackdelay = 2f;
						pos = new Vector2(0, -100);
						this.transform.position = pos;

						srcLoop.Stop();
						srcOneshot.PlayOneShot(sfxExplodeFinal);

						this.sharkActive.PlayDefeat(1.25f);
					}
                }

                // prevDelay holds the delay from before this frame's countdown. The check fires once, on
                // the frame attackdelay crosses 2, which is one second into the survival fall from
                // 3.
                if (attackdelay <= 2f && prevDelay > 2f && isSurvival)
                {
					levelSurvival.EndChallenge();
                }
            }

			// After the last 2 seconds, the laser shark manager, if one is assigned, is told the
			// fight is over, and the ship deactivates.
			if (action == 2)
			{
                if (attackdelay.Countdown(tg))
                {
					if (sharkManager != null)
						sharkManager.EndFight();
					this.gameObject.SetActive(false);
				}
			}
		}

		// Origin rotation is rewritten every frame from originAngle, which only the attack updates
		// change.
		origin.transform.localEulerAngles = new Vector3(0, 0, originAngle);

		shake.Update();

		// Flames spawn every 0.035 scaled seconds, pointing opposite the ship's facing. Big ships
		// emit from flamePointBig on the sprite layer, small ones from flamePoint on the back
		// layer.
		if (shipstate != ShipState.IntroSurvival)
		{
			flameDelay -= Time.deltaTime * tg;
			if (flameDelay <= 0)
			{
				if (IsBig)
				{
					var f = level.manager.RocketFlameFX(flamePointBig.transform.position, transform.localEulerAngles.z + 180 + elevatorDirection, "SpriteLayer");
					flames.Add(f);
					flameDelay = 0.035f;
				}
				else
				{
					var f = level.manager.RocketFlameFX(flamePoint.transform.position, transform.localEulerAngles.z + 180 + elevatorDirection, "BackLayer");
					flames.Add(f);
					flameDelay = 0.035f;
				}

			}
		}

		// Removing from a list inside foreach invalidates the enumerator, so the loop drops at
		// most one inactive flame per frame and then stops. Flames after it skip their drift that
		// frame.
		foreach (var f in flames)
		{
			if (!f.gameObject.activeSelf)
            {
				flames.Remove(f);
				break;
            }

			float sp = 0.07f + NumExtensions.Random(0.03f);
			// Each flame drifts 0.07 to 0.10 per step in the direction of elevatorDirection - 90.
			f.transform.position += Geom.ToVector3Deg(sp * t, elevatorDirection - 90, 0);
		}

		if (flashDelay > 0)
		{
			flashDelay--;
			if (flashDelay <= 0)
			{
				renderBig.material.SetFloat("_FlashAmount", 0);
				renderBigBack.material.SetFloat("_FlashAmount", 0);
				renderBigFront.material.SetFloat("_FlashAmount", 0);
			}
		}
	}

	/// <summary>
	/// Reuses the single splodeOrigin child. Each iteration moves it to a random local offset
	/// (spread 1.2 in x, 3.0 in y) and spawns a big explosion at its world position before the next
	/// move.
	/// </summary>
	private void SplodeFX(int amount)
    {
		for (int i = 0; i < amount; i++)
        {
			float x = NumExtensions.Slingr(1.2f);
			float y = NumExtensions.Slingr(3.0f);
			splodeOrigin.transform.localPosition = new Vector3(x, y);
			manager.SplodeFXBig(splodeOrigin.transform.position, 0.6f, 0.8f);
        }
	}

	/// <summary>
	/// Same placement as SplodeFX, but spawns a random sprite from debrisSprites.
	/// </summary>
	private void DebrisFX(int amount)
    {
		for (int i = 0; i < amount; i++)
        {
			float x = NumExtensions.Slingr(1.2f);
			float y = NumExtensions.Slingr(3.0f);
			splodeOrigin.transform.localPosition = new Vector3(x, y);
			manager.CreateDebris(splodeOrigin.transform.position, debrisSprites.RandomItem(), true, false, 10);
        }
	}

	/// <summary>
	/// Switches to the big body. All damage handlers ignore hits until IsBig is set, and
	/// registering as aimable lets the ship be targeted.
	/// </summary>
	public void SetBig()
	{
		IsBig = true;

		parentFront.SetActive(true);
		parentBack.SetActive(false);

		manager.AddAimable(this);
	}

	/// <summary>
	/// Tints the three big renderers orange-red at the given strength for delay frames. Update's
	/// flashDelay countdown clears it.
	/// </summary>
	public void Flash(int delay, float amount = 0.15f)
	{
		flashDelay = delay;
		renderBig.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0));
		renderBigBack.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0));
		renderBigFront.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0));

		renderBig.material.SetFloat("_FlashAmount", amount);
		renderBigBack.material.SetFloat("_FlashAmount", amount);
		renderBigFront.material.SetFloat("_FlashAmount", amount);
	}

	/// <summary>
	/// White half-strength version of Flash, used during the death sequence.
	/// </summary>
	public void FlashDead(int delay)
	{
        flashDelay = delay;
		renderBig.material.SetColor("_FlashColor", Color.white);
		renderBigBack.material.SetColor("_FlashColor", Color.white);
		renderBigFront.material.SetColor("_FlashColor", Color.white);

		renderBig.material.SetFloat("_FlashAmount", 0.5f);
		renderBigBack.material.SetFloat("_FlashAmount", 0.5f);
		renderBigFront.material.SetFloat("_FlashAmount", 0.5f);
	}

    void OnTriggerEnter2D(Collider2D collision)
	{
		// Contacts are dropped while the ship is small, before Collide checks again.
		if (!IsBig)
			return;
		this.Collide(collision);
	}

	/// <summary>
	/// A plain Bolt only produces a hit effect, super bar gain, a sound and a flash; it does no hp
	/// damage. A BoltSuper deals GetDamage(10) through Hurt with big debris.
	/// </summary>
	public override void Collide(Collider2D collision)
    {
		if (!IsBig)
			return;

		Bolt bolt = collision.GetComponent<Bolt>();
		if (bolt != null)
		{
			// The effect sits 0.32 to 0.48 units ahead along the bolt's heading, plus a 0.06
			// jitter in a random direction.
			var hitPos = ((Vector2)bolt.transform.position) + Geom.ToVectorDeg(0.32f + NumExtensions.Random(0.16f), bolt.transform.localEulerAngles.z);
			manager.HitFX(hitPos + Geom.ToVectorDeg(0.06f, NumExtensions.Random(360f)));
			bolt.Destroy(true);
			manager.P1.AddSuperBar(transform.position, 0.1f);
			manager.sfx.PlayImpactA(sfxImpacts.RandomItem(), 1.4f);
			Flash(3);
			return;
		}

		BoltSuper superBolt = collision.GetComponent<BoltSuper>();
		if (superBolt != null)
		{
			// The >= test treats volley IDs as increasing. An ultrashot from volley 2 after volley
			// 3 has hit is also ignored.
			if (superBolt.isUltrashot && superID >= superBolt.volleyID)
				return;

			superID = superBolt.volleyID;
			Flash(12, 0.5f);
			if (this.sharkActive != null) this.sharkActive.PlayStun();
			this.Hurt(superBolt.GetDamage(10), true);
			superBolt.Destroy(false);

			this.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
			manager.P1.AddSuperBar(transform.position, 0.1f);
			return;
		}
	}

	/// <summary>
	/// Returns false while small and true otherwise. With zero damage it returns true and nothing
	/// else happens.
	/// </summary>
	public override bool HurtByBullet(BulletBase bullet, int damage)
    {
		if (!IsBig)
			return false;

        if (damage > 0)
        {
			Flash(3, 0.5f);
			this.sharkActive.PlayStun();
			this.Hurt(damage, false);

			this.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
			manager.P1.AddSuperBar(transform.position, 0.1f);
		}

		return true;
	}

	/// <summary>
	/// Explosions always count as big hits, with a 12-frame flash and debris through Hurt.
	/// </summary>
	public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
		if (!IsBig)
		{
			return;
		}

		Flash(12, 0.5f);
		this.sharkActive.PlayStun();
		this.Hurt(damage, true);

		this.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
		manager.P1.AddSuperBar(transform.position, 0.1f);
	}

	public void SetPos(Vector2 p)
	{
		pos = p;
	}

	public void SetState(ShipState state)
	{
		this.shipstate = state;
	}

	public void Hurt(int dmg, bool signalBig)
	{
		// Once hp is at or below zero, further hits are ignored, so the death branch runs only
		// once.
		if (hp <= 0)
			return;

		hp -= dmg;
		if (hp <= 0)
		{
			manager.RemoveAimable(this);
			ultraLaser.gameObject.SetActive(false);

			shipstate = ShipState.Dead;
			transform.parent = null;
			// Single-level time attack freezes the pilot and part animations. Every other mode
			// starts the explosion loop at full volume.
			if (GameInfo.gameplaymode == GamePlayMode.TimeAttack && !GameInfo.TimeAttackAll)
            {
				this.sharkActive.StopAnim();
				animJet.speed = 0f;
				animStrip.speed = 0f;
				animTail.speed = 0f;
			}
            else
            {
				srcLoop.clip = sfxExplodeLoop;
				srcLoop.Play();
				srcLoop.panStereo = 0f;
				srcLoop.volume = 1f;
				loopVol = 1f;
			}
			
			// A survival kill unlocks the achievement and scores. Classic adds a 100 multiplier
			// bonus plus CalculatePoints(100); otherwise it scores 1000 per superbolt hit.
			if (isSurvival)
			{
				this.manager.UnlockAchievement("sharkship");

				if (manager.isClassic)
				{
					manager.P1.AddMultiplyerBonus(transform.position, 100);
					GameInfo.gamemaster.AddPoints(manager.CalculatePoints(100));
				}
				else
				{
					manager.P1.AddSuperHit(transform.position, -1, 100);
					GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
				}
					
			}
			else
			{
				if (!GameInfo.isClassic)
				{
					manager.P1.SaveCombo();
				}
			}

            this.sharkActive.PlayDefeat(1f);
			this.sharkActive.DefeatAnim(0);

			// Clamps the world position into x ±10, y ±7 so the death plays on screen. Example:
			// dying at x 14, y -9 moves the ship to 10, -7.
			pos = transform.position;
			pos.x = pos.x.Clamp(-10, 10);
			pos.y = pos.y.Clamp(-7, 7);
			transform.position = pos;

			if (sharkManager != null)
				sharkManager.DefeatFinal();

			// Restarts the Dead state at action 0. Survival starts falling after 0.01 seconds with
			// a warning and a camera focus. The story shakes for 3.5 seconds and levels the
			// elevator slowly.
			action = 0;
			if (isSurvival)
			{
				attackdelay = 0.01f;
				level.manager.P1.StartWarning();
				level.SetWarningDelay(1.5f);
				manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);

				// A final ship keeps the HUD and instead gives the player 180 of hurt delay.
				if (!isFinal)
					manager.bossHUD.Hide();
				else
					manager.P1.SetHurtDelay(180);

				manager.CreateRipple(transform.position, true, true, false, 1000000);
			}
            else
            {
				attackdelay = 3.5f;
				level.SetElevatorTargetByFactor(0, 10000f, 0.002f);
			}

			IsDead = true;
		}
		else
        {
			manager.P1.AddSuperBar(transform.position, 0.1f);
			// Only big hits such as super bolts and explosions throw 10 debris pieces and 10
			// explosions. The HUD tracks hp unless the ship is the final one.
			if (signalBig)
            {
				this.DebrisFX(10);
                this.SplodeFX(10);
            }
			this.sharkActive.PlayHit();
			if (!isFinal)
            {
				manager.bossHUD.SetHP(this.hp);
			}
		}
	}

	/// <summary>
	/// Deactivates every pilot shark and shows only the given index, which must be within
	/// shipSharks. Its hurt look is reset.
	/// </summary>
	public void InsertShark(int sharkID)
    {
		foreach (var s in shipSharks)
			s.gameObject.SetActive(false);
		shipSharks[sharkID].gameObject.SetActive(true);
		shipSharks[sharkID].HurtAnim(0);

		sharkActive = shipSharks[sharkID];
	}

	/// <summary>
	/// Starts the dive with upward speed that the GoingDown branch reverses.
	/// </summary>
	public void GoingDown()
    {
		SetState(ShipState.GoingDown);
		yspeed = 0.15f;
		srcOneshot.PlayOneShot(sfxVanish);
    }

	/// <summary>
	/// For a final ship, SetFinal has already started the laser attack, so this only stores the
	/// level and marks survival. Otherwise it begins the survival fly-by with damage off.
	/// </summary>
	public void PlayIntroSurvival(LevelManager_Survival levelSurvival)
    {
		this.levelSurvival = levelSurvival;

		isSurvival = true;

        if (!isFinal)
        {
			action = 0;
			attackfactor = 0f;
			attackdelay = 0f;

			SetState(ShipState.IntroSurvival);

			CanHurt = false;
		}
    }

	/// <summary>
	/// Laser attack by action: 0 swoops in, 1 charges for 0.75 seconds, 2 fires and recoils, 3
	/// tilts the elevator, and 4 dashes across. The ship then repeats from the other side, or ends
	/// the challenge if it is final.
	/// </summary>
	private void UpdateLaseryV2(float tg, float t, float elevatorDirection)
    {
        // During actions 0 to 2, origin is pinned 1 unit above the elevator on the ship's side.
        // Action 3 leaves origin where it is.
        if (action <= 2)
        {
			originAngle = 0;
			if (reverse)
				origin.transform.position = level.elevatorL.transform.position + new Vector3(0, 1f, 0);
			else
				origin.transform.position = level.elevatorR.transform.position + new Vector3(0, 1f, 0);
		}

		// In the dash, origin rotates toward ±45 degrees and eases toward the opposite elevator,
		// carrying the ship with it.
		if (action > 3)
		{
			if (reverse)
			{
				originAngle.Step(0.35f * manager.tStep, 45);
				origin.transform.position = origin.transform.position.EaseTowards(0.005f, level.elevatorR.transform.position);
			}
			else
			{
				originAngle.Step(0.35f * manager.tStep, -45);
				origin.transform.position = origin.transform.position.EaseTowards(0.005f, level.elevatorL.transform.position);
			}
		}

		if (action == 0)
		{
			// prevDelay holds the delay from before this frame, so the appear sound and greeting play
			// only on the frame the delay first reaches zero, not on every frame of the swoop.
			float prevDelay = attackdelay;
			attackdelay -= manager.deltatime;
			if (attackdelay <= 0)
			{
                if (prevDelay > 0)
                {
					srcOneshot.PlayOneShot(sfxAppear);
					sharkActive.PlayGreet();
				}

				// attackfactor climbs 0.009 per step, about 111 steps at t 1, while pos.y eases
				// from 6 to 0 and the loop volume rises to 0.5.
				attackfactor.Step(0.009f * t, 1f);
				pos.y = 6 - 6f * Tween.EaseOut(attackfactor);
				loopVol = attackfactor * 0.5f;

				// The hop height fh drives both x and angle. On the left, fh 0 gives x -20 and
				// angle -45, and fh 1 gives x -8 and angle -90.
				float fh = manager.GetBezierHopPoint(attackfactor).y;
				float attackOriginRot = 45 - 45 * fh;

				if (reverse)
				{
					pos.x = -20 + 12 * Tween.EaseOut(fh);
					attackAngle = -90 + attackOriginRot;
					this.transform.localScale = new Vector3(1, 1, 1);

					// The camera leads toward the ship's side, by 6 units in the story and 2 in
					// survival.
					float fx = -6f;
					if (isSurvival) fx = -2f;
					focusOffset.x = focusOffset.x.EaseTowards(0.015f, fx);
					focusOffset.y = focusOffset.y.EaseTowards(0.015f, transform.position.y * 0.1f);
				}
				else
				{
					pos.x = 20 - 12 * Tween.EaseOut(fh);
					attackAngle = 90 - attackOriginRot;
					// A -1 x scale mirrors the ship when it enters from the right.
					this.transform.localScale = new Vector3(-1, 1, 1);

					float fx = 6f;
					if (isSurvival) fx = 2f;
					focusOffset.x = focusOffset.x.EaseTowards(0.015f, fx);
					focusOffset.y = focusOffset.y.EaseTowards(0.015f, transform.position.y * 0.1f);
				}

				float fs = NumExtensions.FindMidFactor(attackfactor, 0, 0.5f);
				float fsh = 0.03f * Tween.EaseInOut(fs * 2f);
				manager.ShakeCam(fsh, fsh, true);
				this.shake.SetShake(fsh, fsh, true, 0.02f, 0.02f);

				// Once the swoop completes, the charge effect and sound start.
				if (attackfactor >= 1)
                {
					action = 1;
					attackdelay = 0.75f;
					this.laserFX.gameObject.SetActive(true);
					this.laserFX.PlayFX();
					manager.sfx.PlayEnemyC(sfxChargeLaser);
				}
			}
		}

		if (action == 1)
        {
			// When the charge ends the laser fires, the charge effect turns off, and the ship
			// recoils.
			if (attackdelay.Countdown(tg))
            {
				this.ultraLaser.gameObject.SetActive(true);
				this.ultraLaser.Shoot();
				this.shake.SetShake(0.06f, 0.06f, true, 0.02f, 0.02f);
				laserFX.TurnOff();
				action = 2;
				attackdelay = 0.5f;
				attackfactor = 0;
				this.sharkActive.PlayGreet();
			}
		}

		if (action == 2)
		{
			attackfactor.Step(0.02f * t, 1f);

			// Recoil: |x| eases from 8 to 12 over the first half and then settles to 10.
			// attackfactor 0.5 gives 12, and 1 gives 12 - 2 = 10.
			if (attackfactor < 0.5f)
			{
				float movefactor = 8f + 4 * Tween.EaseOut(attackfactor * 2);
				if (reverse)
					pos.x = -movefactor;
				else
					pos.x = movefactor;
			}
			else
            {
				float movefactor = 12f - 2f * Tween.EaseInOut((attackfactor - 0.5f) * 2);
				if (reverse)
					pos.x = -movefactor;
				else
					pos.x = movefactor;
			}

			// Because of the && short-circuit, the 0.5 second delay only counts down once the
			// recoil has finished.
			if (attackfactor >= 1 && attackdelay.Countdown(tg))
			{
				action = 3;
				attackdelay = 0.1f;

				float f = 75f;
				// Tilts the elevator by 75 away from the ship's side, the sign set by reverse.
				if (reverse)
					level.SetElevatorTargetByFactor(f, 100000f, 0.005f);
				else
					level.SetElevatorTargetByFactor(-f, 100000f, 0.005f);
			}
		}

		if (action == 3)
        {
			if (attackdelay.Countdown(tg))
            {
				action = 4;
				attackdelay = 0.25f;
				this.shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);

				srcOneshot.PlayOneShot(sfxVanish);
				sharkActive.PlayLaugh();

				// The dash starts backwards, at -0.15 on the left, then steps toward +0.5, so the
				// ship backs up before crossing.
				if (reverse)
					xspeed = -0.15f;
				else
					xspeed = 0.15f;
			}
		}

		if (action == 4)
        {
			if (reverse)
				xspeed.Step(0.006f * manager.tStep, 0.5f);
			else
				xspeed.Step(0.006f * manager.tStep, -0.5f);

			focusOffset.x = focusOffset.x.EaseTowards(0.015f * manager.tStep, 0f);
			focusOffset.y = focusOffset.y.EaseTowards(0.015f * manager.tStep, 0f);

			pos.x += xspeed * manager.tStep;

			// The loop fades as the ship passes centre toward the far edge.
			if (reverse && pos.x > 0)
            {
				loopVol = 0.5f - 0.5f * NumExtensions.FindMidFactor(pos.x, 0, 20);
			}

			if (!reverse && pos.x < 0)
			{
				loopVol = 0.5f - 0.5f * NumExtensions.FindMidFactor(pos.x.Abs(), 0, 20);
			}

			if (reverse)
			{
				// Past 20 units the pass is over. A final ship removes itself and ends the
				// challenge; otherwise action 0 restarts from the other side with the elevator
				// levelled.
				if (pos.x > 20)
				{
					if (isFinal)
                    {
						manager.RemoveAimable(this);
						shipstate = ShipState.Dead;
						this.transform.parent = null;
						IsDead = true;
						this.gameObject.SetActive(false);
						levelSurvival.EndChallenge();
					}
					else
                    {
						action = 0;
						attackfactor = 0;
						attackdelay = 0.1f;
						reverse = !reverse;

						level.SetElevatorTargetByFactor(0, 100000f, 0.005f);
					}
					loopVol = 0;
				}
			}
			else
			{
				if (pos.x < -20)
				{
					if (isFinal)
					{
						manager.RemoveAimable(this);
						shipstate = ShipState.Dead;
						this.transform.parent = null;
						IsDead = true;
						this.gameObject.SetActive(false);
						levelSurvival.EndChallenge();
					}
					else
					{
						action = 0;
						attackfactor = 0;
						attackdelay = 0.1f;
						reverse = !reverse;

						level.SetElevatorTargetByFactor(0, 100000f, 0.005f);
					}
					loopVol = 0;
				}
			}
		}

		// Pans the loop with x: x 7.5 gives 0.5, and anything beyond ±15 is clamped to ±1.
		float panStereo = transform.position.x / 15f;
		srcLoop.panStereo = panStereo.Clamp(-1, 1);

		if (action >= 3)
		{
			focusOffset.x = focusOffset.x.EaseTowards(0.015f * manager.tStep, 0f);
			focusOffset.y = focusOffset.y.EaseTowards(0.015f * manager.tStep, 0f);
		}

		manager.FocusPoint.focusOffset = focusOffset;

		shimFactorX += (0.02f + NumExtensions.Random(0.005f)) * t;
		shimFactorY += (0.015f + NumExtensions.Random(0.005f)) * t;

		// The laser phase bobs only vertically, by ±0.5, and rocks by ±1 degree on top of
		// attackAngle.
		float px = 0;
		float py = (0.5f) - 1f * Tween.EaseInOut(shimFactorY);
		Vector2 p = new Vector2(px, py);
		this.transform.localPosition = (pos + shake.offset) + p;

		float rot = (1f) - 2f * Tween.EaseInOut(shimFactorY + 0.5f);
		this.transform.localEulerAngles = new Vector3(0, 0, attackAngle + rot);
	}

    /// <summary>
    /// Survival intro fly-over: swoops in to centre, pauses, laughs, flies out, then hands over to
    /// the laser attack. It steps with manager.deltastepUnscaled instead of t.
    /// </summary>
    private void UpdateIntroSurvival()
    {
		if (action == 0)
        {
			float prevFactor = attackfactor;

			attackfactor.Step(0.0135f * manager.deltastepUnscaled, 1f);

			// attackfactor is 0 only on the first frame after PlayIntroSurvival, so the appear
			// sound and greeting play once.
			if (prevFactor <= 0)
			{
				srcOneshot.PlayOneShot(sfxAppear);
				sharkActive.PlayGreet();
			}

			// y eases from 10 down to 6 while x eases from ∓15 to 0 and the tilt settles from 25
			// degrees to level.
			pos.y = 6 + (4-4f * Tween.EaseOut(attackfactor));
			loopVol = attackfactor * 0.5f;

			float fh = Tween.EaseOut(attackfactor);
			float attackOriginRot = 25 - 25 * fh;

			if (reverse)
			{
				pos.x = -15 + 15 * Tween.EaseOut(attackfactor);
				attackAngle = -90 + attackOriginRot;
				this.transform.localScale = new Vector3(1, 1, 1);
			}
			else
			{
				pos.x = 15 - 15 * Tween.EaseOut(attackfactor);
				attackAngle = 90 - attackOriginRot;
				this.transform.localScale = new Vector3(-1, 1, 1);
			}

			float fs = NumExtensions.FindMidFactor(attackfactor, 0, 0.5f);
			float fsh = 0.03f * Tween.EaseInOut(fs * 2f);
			manager.ShakeCam(fsh, fsh, true);
			this.shake.SetShake(fsh, fsh, true, 0.02f, 0.02f);

			if (attackfactor >= 1)
            {
				action = 1;
				// A 0.01 second pause before the vanish sound and laugh.
				attackdelay = 0.01f;
			}
		}

        if (action == 1)
        {
			attackdelay -= manager.deltatime;
			if (attackdelay <= 0)
			{
				action = 2;
				attackfactor = 0;
				srcOneshot.PlayOneShot(sfxVanish);
				this.sharkActive.PlayLaugh();
			}
		}

		if (action == 2)
		{
			attackfactor.Step(0.015f * manager.deltastepUnscaled, 1f);

			pos.y = 6;
			loopVol = (0.5f - attackfactor * 0.5f);

			if (reverse)
            {
				// Exit accelerates with EaseIn from x 0 to ±15 while the angle swings a further 45
				// degrees.
				pos.x = 15 * Tween.EaseIn(attackfactor);
				attackAngle = -90 - 45 * attackfactor;
				this.transform.localScale = new Vector3(1, 1, 1);
			}
			else
            {
				pos.x = -15 * Tween.EaseIn(attackfactor);
				attackAngle = 90 + 45 * attackfactor;
				this.transform.localScale = new Vector3(-1, 1, 1);
			}

			float fs = NumExtensions.FindMidFactor(attackfactor, 0, 0.5f);
			float fsh = 0.03f * Tween.EaseInOut(fs * 2f);
			manager.ShakeCam(fsh, fsh, true);
			this.shake.SetShake(fsh, fsh, true, 0.02f, 0.02f);

			// Hands over to the laser attack from the left with hp 150, shows the boss HUD and
			// starts the timer.
			if (attackfactor >= 1)
			{
				this.shipstate = ShipState.Lasery;

				action = 0;
                attackfactor = 0;
                attackdelay = 0.5f;
                reverse = true;
                CanHurt = true;
                foreach (var s in shipSharks)
                    s.HurtAnim(0);
                hp = 150;

                manager.bossHUD.SetHPMax(hp);
                manager.bossHUD.SetHP(hp);
                manager.bossHUD.Show();
                manager.SetTimerActive(true);
            }
        }

		float panStereo = transform.position.x / 15f;
		srcLoop.panStereo = panStereo.Clamp(-1, 1);

		manager.FocusPoint.focusOffset = focusOffset;

		shimFactorY += 0.005f * manager.deltastepUnscaled;

		float py = (0.5f) - 1f * Tween.EaseInOut(shimFactorY);
		Vector2 p = new Vector2(0, py);
		this.transform.localPosition = (pos + shake.offset) + p;

		float rot = (2f) - 4f * Tween.EaseInOut(shimFactorY + 0.5f);
		this.transform.localEulerAngles = new Vector3(0, 0, attackAngle + rot);
	}


	/// <summary>
	/// Ramming attack. It swoops in like the laser attack, then charges across the screen while
	/// origin turns to elevatorDirection ±90 and follows the elevator on the ship's side.
	/// </summary>
	private void UpdateStabby(float tg, float t, float elevatorDirection)
    {
		if (reverse)
		{
			originAngle.Step(1f * manager.tStep, elevatorDirection + 90);
			origin.transform.position = level.elevatorR.transform.position;
		}
		else
		{
			originAngle.Step(1f * manager.tStep, elevatorDirection - 90);
			origin.transform.position = level.elevatorL.transform.position;
		}

		if (action == 0)
		{
			// The delay before the swoop counts in scaled seconds; the swoop itself then steps by
			// t.
			attackdelay -= Time.deltaTime * tg;
            if (attackdelay <= 0)
            {
				attackfactor.Step(0.009f * t, 1f);
				pos.y = 6 - 4f * Tween.EaseOut(attackfactor);

				float fh = manager.GetBezierHopPoint(attackfactor).y;
				float attackOriginRot = 45 - 45 * fh;

				if (reverse)
				{
					pos.x = -20 + 12 * Tween.EaseOut(fh);
					attackAngle = -90 + attackOriginRot;
					this.transform.localScale = new Vector3(1, 1, 1);

					float fx = -6f;
					if (isSurvival) fx = -2f;
					focusOffset.x = focusOffset.x.EaseTowards(0.015f, fx);
					focusOffset.y = focusOffset.y.EaseTowards(0.015f, transform.position.y * 0.1f);
				}
				else
				{
					pos.x = 20 - 12 * Tween.EaseOut(fh);
					attackAngle = 90 - attackOriginRot;
					this.transform.localScale = new Vector3(-1, 1, 1);

					float fx = 6f;
					if (isSurvival) fx = 2f;
					focusOffset.x = focusOffset.x.EaseTowards(0.015f, fx);
					focusOffset.y = focusOffset.y.EaseTowards(0.015f, transform.position.y * 0.1f);
				}

				if (attackfactor >= 1)
                {
					action = 2;
					if (reverse)
						xspeed = -0.10f;
					else
						xspeed = 0.10f;
				}
            }			
		}

		if (action == 2)
		{
            if (reverse)
                xspeed.Step(0.005f * tg, 0.5f);
            else
                xspeed.Step(0.005f * tg, -0.5f);

			focusOffset.x = focusOffset.x.EaseTowards(0.015f, 0f);
			focusOffset.y = focusOffset.y.EaseTowards(0.015f, 0f);

			float px = pos.x;
			pos.x += xspeed * tg;

			// On the third pass, the elevator tilts by 75 only in the frame the ship crosses x 0.
			// Example: on the left pass, x going from -0.05 to 0.02 triggers it once.
			if (attackTimes >= 2)
			{
				if ((reverse && px < 0 && pos.x >= 0) || (!reverse && px > 0 && pos.x <= 0))
				{
					float f = 75f;
					if (reverse)
						level.SetElevatorTargetByFactor(f, 100000f, 0.005f);
					else
						level.SetElevatorTargetByFactor(-f, 100000f, 0.005f);
				}
			}
			else
            {
				// On earlier passes, a new random tilt of 45 to 65 against the ship's side is set
				// every frame of the charge.
				float f = 45f + NumExtensions.Random(20f);
				if (reverse)
					level.SetElevatorTargetByFactor(-f, 100000f, 0.0035f);
				else
					level.SetElevatorTargetByFactor(f, 100000f, 0.0035f);
			}

			// attackTimes counts passes from one side: 0 and 1 just increment. At 2 it resets,
			// flips the side and waits 2 seconds, giving three passes per side.
			if (reverse)
            {
				if (pos.x > 20)
                {
					action = 0;
					attackfactor = 0;
					attackdelay = 0.25f;
					
					if (attackTimes >= 2)
                    {
						reverse = !reverse;
						attackTimes = 0;
						attackdelay = 2f;
					}
					else
						attackTimes++;
				}
            }
            else
            {
				if (pos.x < -20)
				{
					action = 0;
					attackfactor = 0;
					attackdelay = 0.25f;

					if (attackTimes >= 2)
					{
						reverse = !reverse;
						attackTimes = 0;
						attackdelay = 2f;
					}
					else
						attackTimes++;
				}
			}
		}

		manager.FocusPoint.focusOffset = focusOffset;

		shimFactorX += (0.02f + NumExtensions.Random(0.005f)) * t;
		shimFactorY += (0.02f + NumExtensions.Random(0.005f)) * t;

		float sx = (0.32f) - 0.64f * Tween.EaseInOut(shimFactorX);
		float py = (0.32f) - 0.64f * Tween.EaseInOut(shimFactorY);
		Vector2 p = new Vector2(sx, py);
		this.transform.localPosition = (pos + shake.offset) + p;

		// Halving the phase makes the rock slower, spanning ±3 degrees.
		float rot = (3f) - 6f * Tween.EaseInOut(shimFactorY/2);
		this.transform.localEulerAngles = new Vector3(0, 0, attackAngle + rot);
	}

	/// <summary>
	/// Starts the engine loop at volume 0. Update then drives the volume from loopVol every frame.
	/// </summary>
	public void PlayAppear()
	{
		srcOneshot.PlayOneShot(sfxAppear);
		srcLoop.volume = 0;
		srcLoop.clip = sfxLoop;
		srcLoop.loop = true;
		srcLoop.Play();
	}

    /// <summary>
    /// Returns pos, which excludes the shake and bob offsets.
    /// </summary>
    public override Vector2 GetAimPos()
    {
		return pos;
    }

    public override int GetAimPriority()
    {
		return -1;
	}

    /// <summary>
    /// The ship can never be grabbed, and its pickup and grab position hooks do nothing.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
		return false;
    }

    public override void SetGrabPos(Vector2 p)
    {
    }

	public override void OnPickup(PlayerBase playable)
    {
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
		dieOnGrab = false;
		return false;
    }
}
