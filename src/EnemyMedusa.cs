/*
 * Runs a floating enemy that moves in one of four patterns, bobs in place, fires a bullet on a
 * repeating countdown and dodges away when the player's power shot is about to fire. Init must run
 * before the first Update, because it assigns the pattern routine and the level that Update calls
 * into. Each Update runs the pattern routine, then UpdateShoot, then the bob, then the dodge
 * check. UpdatePositioning adds the bob, kickback, dodge and shake offsets to pos. The countdown
 * in shootDelay is shared: below 1 it marks a charge phase that changes the bob, the tilt and the
 * side chopper's movement.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class EnemyMedusa : EnemyBase
{
	public enum MedusaType { SideChopper, CircleChopper, Hex, Free }
	private MedusaType medusaType;

	private delegate void UpdateState();
	private UpdateState updatestate;

	private float targetDelay = 2.0f;

	private float shootInterval = 5;
	private bool lobShot = false;

	/// <summary>
	/// Has two uses: a spawn wait for the side chopper and a step interval for the circle chopper.
	/// UpdateShoot sets it to 1 when a charge starts, which pauses the side chopper's movement for
	/// that second.
	/// </summary>
	private float delay;
	public GameObject dodgespot;

	private float moveSpeed;
	private Vector2 posTarget;
	private bool reachedTarget = false;

	private float circleDir;
	private float circleRadius;

	/// <summary>
	/// Phase of the bob; Init randomises it so separate instances start out of step.
	/// </summary>
	private float bobFactor = 0;

	/// <summary>
	/// Runs from 0 to 1, where 1 means no kickback; firing resets it to 0.
	/// </summary>
	private float kickbackFactor = 1;
	private Vector2 bob;

	/// <summary>
	/// Runs from 0 to 1, where 1 means no dodge is in progress; Dodge resets it to 0.
	/// </summary>
	private float dodgeFactor = 1;
	private Vector2 dodgePos;

	private float shootDelay = 0;

	/// <summary>
	/// 0 right after spawning; UpdateSideChopper steps it back up to 1 to fade out the white flash.
	/// </summary>
	private float fadeInFactor = 1.0f;

	private LevelManagerBase level;

	private float bobLength = 1;

	private bool spawned = false;

	private Vector2 hexPos;

	[SerializeField] AudioClip[] sfxSpawn;
	[SerializeField] AudioClip[] sfxCharge;
	[SerializeField] AudioClip[] sfxShoot;
	[SerializeField] AudioClip[] sfxDodge;


	public override void Start()
	{
		base.Start();
		pos = transform.position;
		anim.Play("medusa_idle");
	}

	public void Init(GameManager manager, LevelManagerBase level, Vector2 posTarget, float delay, float shootDelay, float shootInterval, MedusaType medusatype)
	{
		bobFactor = NumExtensions.Random(2f);
		this.level = level;
		this.shootDelay = shootDelay;
		this.posTarget = posTarget;
		medusaType = medusatype;
		Manager = manager;
		this.delay = delay;
		this.shootInterval = shootInterval;
		// A delay of zero or less spawns at once; otherwise the sprite stays invisible, and
		// UpdateSideChopper reveals it when the delay runs out.
		if (delay <= 0)
		{
			manager.SparkFX(transform.position);
			bounce.SetBounce(BounceType.Soft);
			fadeInFactor = 0;
			render.color = Color.white;
			spawned = true;

			Manager.sfx.PlaySFXC(sfxSpawn.RandomItem(), 1, 1 + NumExtensions.Random(0.1f), 0);
		}
		else
		{
			render.color = new Color(1, 1, 1, 0);
		}

		// Flipped when on the right of x = 0.
		render.flipX = transform.position.x > 0;

		if (medusaType == MedusaType.SideChopper)
		{
			moveSpeed = 0.1f;
			lobShot = true;
			updatestate = UpdateSideChopper;
		}
		if (medusaType == MedusaType.CircleChopper)
		{
			// Radius and angle are measured from (0, 0.5); for example, a target at (0, 1.5) gives
			// a radius of 1.
			var circleCenter = new Vector2(0, 0.5f);

			circleDir = Geom.DegAngle(circleCenter, posTarget);
			circleRadius = Geom.Distance(circleCenter, posTarget);
			lobShot = false;
			updatestate = UpdateCircleChopper;
		}
		if (medusaType == MedusaType.Hex)
		{
			updatestate = UpdateHex;
		}
		if (medusaType == MedusaType.Free)
		{
			updatestate = UpdateFree;
		}
	}

	public void SetHexPos(Vector2 hexpos, float hexDir)
	{
		hexPos = hexpos;

		circleDir = hexDir;
		circleRadius = 2;

		render.flipX = hexpos.x > 0;
		bounce.SetBounce(BounceType.Soft);
	}

	public void SetLobShot(bool lob)
	{
		lobShot = lob;
	}

	public override void Update()
	{
		float tstep = Manager.tStep;
		float anispeed = Manager.tg;


		if (!isGrabbed)
		{
			updatestate();
			UpdateShoot();

			// The charge phase uses a faster, smaller bob: x swings ±0.06 at a step of 0.1,
			// against ±0.2 at about 0.015–0.02 otherwise. In both cases y runs at twice x's phase
			// rate.
			if (shootDelay < 1)
			{
				bobFactor += 0.1f * tstep;
				bob.x = (0.06f - 0.12f * Tween.EaseInOut(bobFactor)) * bobLength;
				bob.y = (0.06f - 0.12f * Tween.EaseInOut(0.5f + bobFactor * 2)) * bobLength;
			}
			else
			{
				bobFactor += (0.015f + NumExtensions.Random(0.005f)) * tstep ;
				bob.x = (0.2f - 0.4f * Tween.EaseInOut(bobFactor)) * bobLength;
				bob.y = (0.1f - 0.2f * Tween.EaseInOut(0.5f + bobFactor * 2)) * bobLength;
			}

			if (level.P1.GetPowershotWarningDelay() > 0)
			{
				// Dodge only starts when no dodge is running, so a warning that lasts several
				// frames does not restart it.
				if (dodgeFactor >= 1 && Hurtable)
					Dodge();
			}
		}
		anim.speed = anispeed ;

		base.Update();
	}

	public void SetBobLength(float b)
	{
		bobLength = b;
	}

	void UpdateSideChopper()
	{
		var tstep = Manager.tStep;

		if (delay > 0)
		{
			delay -= Manager.deltatime;
			// The spawned guard stops a second spawn when Init has already spawned this enemy.
			if (delay <= 0 && !spawned)
			{
				spawned = true;
				Manager.SparkFX(transform.position);
				bounce.SetBounce(BounceType.Soft);
				fadeInFactor = 0;
				render.color = Color.white;

				Manager.sfx.PlaySFXC(sfxSpawn.RandomItem(), 1, 1 + NumExtensions.Random(0.1f), 0);
			}
		}
		if (fadeInFactor < 1)
		{
			fadeInFactor.Step(0.1f * tstep, 1);
			render.material.SetFloat("_FlashAmount", 1 - fadeInFactor);
			render.material.SetColor("_FlashColor", Color.white);
		}

		if (delay <= 0)
		{
			// Picks a new height every 0.5 s plus a random extra, and clears reachedTarget so the
			// approach starts again.
			targetDelay -= Manager.deltatime;
			if (targetDelay <= 0)
			{
				posTarget.y = 0.5f + NumExtensions.Random(1f);
				targetDelay = 0.5f + NumExtensions.Random(1f);
				reachedTarget = false;
			}


			if (reachedTarget == false)
			{
				// Accelerates by 0.0025 per step up to a speed of 0.32 toward the target. Once the
				// target is crossed, the else branch eases the speed to 0, so the enemy overshoots
				// a little and then settles.
				if (pos.y > posTarget.y)
				{
					moveSpeed.Step(0.0025f * tstep, -0.32f);
					pos.y += moveSpeed * tstep;
					if (pos.y <= posTarget.y)
						reachedTarget = true;
				}

				if (pos.y < posTarget.y)
				{
					moveSpeed.Step(0.0025f * tstep, 0.32f);
					pos.y += moveSpeed * tstep;
					if (pos.y >= posTarget.y)
						reachedTarget = true;
				}
			}
			else
			{
				moveSpeed.Ease(0.1f, 0);
				pos.y += moveSpeed * tstep;
			}
		}

		// Tilts with vertical speed: at full speed, 0.32 × 100 gives 32°. This is skipped while
		// charging or dodging, because UpdatePositioning sets the tilt then.
		if (shootDelay > 1 && dodgeFactor >= 1)
		{
			float angle = moveSpeed * 100;
			transform.localEulerAngles = new Vector3(0, 0, angle);
		}
	}

	void UpdateCircleChopper()
	{

		delay -= Manager.deltatime;
		if (delay <= 0)
		{
			// Jumps the target 25° around the circle every 0.75 s. Scaling y by 0.85 flattens the
			// path into an ellipse, and pos eases 5% of the way toward the target per step.
			circleDir += 25;

			delay = 0.75f;

			posTarget = new Vector2(0, 0.5f) + Geom.ToVectorDeg(circleRadius, circleDir);

			posTarget.y = posTarget.y * 0.85f;

			render.flipX = posTarget.x > 0;

			bounce.SetBounce(BounceType.Soft);
		}

		pos = pos.EaseTowards(0.05f * Manager.tStep, posTarget);

	}

	void UpdateHex()
	{
		// Turns 1° per step while the radius shrinks from the 2 set in SetHexPos toward 0.85,
		// giving an inward spiral around hexPos.
		circleDir += 1 * Manager.tStep;
		circleRadius.Ease(0.05f * Manager.tStep, 0.85f);
		pos = hexPos + 
			Geom.ToVectorDeg(circleRadius, circleDir); 
	}

	void UpdateFree()
	{
		render.flipX = pos.x > 0;
	}

	protected override void UpdatePositioning()
	{
		var tstep = Manager.tStep;

		float kickbackOffset = 0;

		if (kickbackFactor < 1)
		{
			// Goes out to 0.5 at a step of 0.05 (10 steps at tstep 1), then back at 0.02 (25
			// steps). The sign depends on flipX.
			if (kickbackFactor < 0.5f)
			{
				kickbackFactor.Step(0.05f * tstep, 1);
				kickbackOffset = 0.5f * Tween.EaseOut(kickbackFactor * 2);
			}
			else
			{
				kickbackFactor.Step(0.02f * tstep, 1);
				kickbackOffset = 0.5f - 0.5f * Tween.EaseInOut(kickbackFactor * 2 - 1);
			}
			if (!render.flipX)
				kickbackOffset *= -1;
		}

		Vector2 dodgeOffset = Vector2.zero;
		if (dodgeFactor < 1)
		{
			// Moves out to dodgePos while tilting to −25° at a step of 0.025 (20 steps), then
			// returns while tilting to 10° at a step of 0.01 (50 steps).
			if (dodgeFactor < 0.5f)
			{
				dodgeFactor.Step(0.025f * tstep, 1);
				float dodgeMidFactor = dodgeFactor.FindMidFactor(0, 0.5f);
				dodgeOffset.x = dodgePos.x * Tween.EaseOut(dodgeMidFactor);
				dodgeOffset.y = dodgePos.y * Tween.EaseOut(dodgeMidFactor);
				var tilt = -25 * Tween.EaseInOut(dodgeMidFactor * 2);
				transform.localEulerAngles = new Vector3(0, 0, tilt);
			}
			else
			{
				dodgeFactor.Step(0.01f * tstep, 1);
				float dodgeMidFactor = dodgeFactor.FindMidFactor(0.5f, 1);
				dodgeOffset.x = dodgePos.x - dodgePos.x * Tween.EaseInOut(dodgeMidFactor);
				dodgeOffset.y = dodgePos.y - dodgePos.y * Tween.EaseInOut(dodgeMidFactor);
				var tilt = 10 * Tween.EaseInOut(dodgeMidFactor * 2);
				transform.localEulerAngles = new Vector3(0, 0, tilt);
			}
		}
		else if (shootDelay < 1)
		{

			// During a charge with no dodge running, the enemy rocks ±10° in time with the bob.
			var ang = 10 - 20 * Tween.EaseInOut(bobFactor + 0.5f);
			transform.localEulerAngles = new Vector3(0, 0, ang);
		}

		transform.position = pos + shakeOffset + bob + new Vector2(kickbackOffset * bobLength, 0) + dodgeOffset;
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		Collide(collision);
	}

	public override void Collide(Collider2D collision)
	{
		// Dead or unhurtable enemies ignore all hits.
		if (HP <= 0 || !Hurtable)
			return;

		Bolt bolt = collision.GetComponent<Bolt>();

		if (bolt != null)
		{
			FXHit();
			DecreaseHP(bolt.GetDamage());
			hitBolt = bolt;

			// On a killing hit the method returns before bolt.Destroy, so that bolt is left alone.
			if (HP <= 0)
			{
				Defeat();
				return;
			}

			HitByBolt(false);
			bolt.Destroy(true);

			return;
		}

		BoltSuper boltsuper = collision.GetComponent<BoltSuper>();
		if (boltsuper != null && !isdead)
		{
			powerdeath = true;
			hitBoltSuper = boltsuper;
			boltsuper.OnHit(1);
			HitBySuperBolt(boltsuper);
			return;
		}

		if (collision.TryGetComponent(out DangerBullet db))
		{
			// A deflected bullet that can hurt enemies defeats this enemy outright, whatever its
			// HP.
			if (db.deflect && db.HurtEnemies)
			{
				Defeat();
			}
			return;
		}
	}


	void Dodge()
	{
		Vector2 ppos = level.P1.GetPowerPos();

		float dist = Geom.Distance(ppos, transform.position);
		var arm = level.P1.GetArmAngle();

		// Projects the arm direction out to this enemy's distance from the power origin. The enemy
		// then moves away from that aim point, within a random spread of ±35°.
		var dodgeAng = Geom.DegAngle(ppos + Geom.ToVectorDeg(dist, arm), transform.position);


		dodgePos = Geom.ToVectorDeg(2.5f + NumExtensions.Random(1f), dodgeAng + NumExtensions.Slingr(35f));
		dodgeFactor = 0;

		bounce.SetBounce(BounceType.HardFast);
		SetShake(0.05f, 0.05f, 0.01f, true);

		Manager.sfx.PlayEnemyAttackA(sfxDodge.RandomItem(), 1, 1 + NumExtensions.Random(0.1f), 0);
	}

	void UpdateShoot()
	{	
		float lastdelay = shootDelay;
		shootDelay -= Manager.deltatime;

		// Compares against the previous value so the charge starts once, on the frame the
		// countdown crosses 1.
		if (lastdelay > 1 && shootDelay <= 1)
		{
			moveSpeed = 0;
			reachedTarget = true;
			delay = 1;
			Manager.sfx.PlayEnemyAttackC(sfxCharge.RandomItem(), 1, 0.8f, 0);
		}

		if (shootDelay < 1)
		{
			// During the charge, a blue flash starts every sixth tick.
			if (Manager.tick % 6 == 0)
			{
				FlashColor(3, Color.blue, 0.25f);
			}
		}

		if (shootDelay <= 0)
		{
			DangerBullet bullet = level.GetBullet();

			// If GetBullet returns null, no bullet is fired, but the timer still resets and the
			// kickback and sound still play.
			if (bullet != null)
			{

				var offsetx = render.flipX ? -0.15f : 0.15f;

				if (lobShot)
				{
					var speed = 0.05f;
					// The lob speed doubles to 0.1 when the player is across x = 0 from this
					// enemy.
					if (pos.x > 0 && level.P1.transform.position.x < 0)
						speed = 0.1f;
					if (pos.x < 0 && level.P1.transform.position.x > 0)
						speed = 0.1f;
					var speedX = render.flipX ? -speed : speed;
					var counterGrav = 0.0025f;
					var speedY = 0.14f;
					bullet.LaunchChopper(transform.position.XY() + new Vector2(offsetx, -0.06f), new Vector2(speedX, speedY), -counterGrav);
					bullet.SetLayer("FrontLayer", 10);
				}
				else
				{
					var speed = 0.08f;
					var speedX = render.flipX ? -speed : speed;
					bullet.LaunchChopper(transform.position.XY() + new Vector2(offsetx, -0.06f), new Vector2(speedX, 0), 0);
					bullet.SetLayer("FrontLayer", 10);
				}

				Manager.HitSplodeFX(transform.position.XY() + new Vector2(offsetx, -0.06f), "hitsplodePink");
			}

			bounce.SetBounce(BounceType.HardSoft);
			SetShake(0.06f, 0.06f, 0.01f, true);
			kickbackFactor = 0;
			shootDelay = shootInterval;

			Manager.sfx.PlayEnemyAttackB(sfxShoot.RandomItem(), 1, 1 + NumExtensions.Random(0.1f), 0);
		}
	}

	protected override void PlayHitSFX()
	{
		if (noHitSFX)
		{
			Manager.sfx.PlayEnemyHit(0.75f, 1, 0);
			return;
		}

		Manager.sfx.PlayImpactA(sfxHits.RandomItem(), 0.75f, 1, 0);
	}

	public override void OnPickup(PlayerBase player)
	{

        // Grabbing this enemy grants the fireball spell only when bullet grabbing is unlocked.
        if (GameInfo.UnlockBulletGrab)
        {
			player.ObtainSpell(SpellType.Fireball, true);
		}
        base.OnPickup(player);
	}
}
