/*
 * Drives an enemy that appears beside a dodge spot, glides to its firing height, then loops:
 * charge, throw a chain bullet if it holds one, cool down, and hop to the other height. Init must
 * run first because it binds the level and manager that Update and Collide use. Update advances an
 * integer state machine and sets pos, and UpdatePositioning adds bob, recoil and shake on top of
 * pos. A shield absorbs bolts until a normal super bolt breaks it, and bulletReturned, spent by a
 * throw and restored by Catch, gates both the next throw and the pickup reward.
 */
using System;
using UnityEngine;

public class ChainARang : EnemyBase
{
	/// <summary>
	/// Spawns 4 units outward from the dodge spot, on the side away from x = 0: a spot at x = 3
	/// puts the enemy at x = 7 plus posOffset.x, so SetPosOffset only moves it if called before
	/// Init. The starting height is the opposite of where the intro ends: 0 when aiming high and 4
	/// when aiming low.
	/// </summary>
	public void Init(LevelManager_Elevator level, DodgeSpot spot, bool aimHigh, float shootdelay = 1f, bool stationary = false)
	{
		this.level = level;
		this.Manager = level.manager;
		this.Manager.DEBUG_MAXHit += 5;
		this.dodgespot = spot;
		this.dodgespotPrev = spot;
		this.shootdelay = shootdelay;
		this.aimHigh = aimHigh;
		this.isStationary = stationary;
		this.platformY = 4f;
		if (aimHigh)
		{
			this.platformY = 0f;
		}
		if (this.dodgespot.transform.position.x > 0f)
		{
			base.transform.position = new Vector3(this.dodgespot.transform.position.x + 4f + this.posOffset.x, this.platformY, 0f);
		}
		else
		{
			base.transform.position = new Vector3(this.dodgespot.transform.position.x - 4f + this.posOffset.x, this.platformY, 0f);
		}
		this.pos = base.transform.position;
		// flip is true on the left half; it mirrors the sprite and sets the shot side, shot
		// direction, recoil sign and debris direction used later.
		this.flip = (this.pos.x < 0f);
		this.render.flipX = this.flip;
		this.canHurtDelay = 1000f;
		this.Manager.sfx.PlayOneShot(this.sfxSpawn, 1f);
		// Eight sparks in a ring of radius 0.65, one every 45 degrees.
		for (int i = 0; i < 8; i++)
		{
			Vector2 offset = Geom.ToVectorDeg(0.65f, i * 45f);
			this.Manager.SparkFX(this.pos + offset);
		}
		this.bounce.SetBounce(BounceType.HardSoft);
	}

	public void SetPosOffset(Vector2 posOffset)
	{
		this.posOffset = posOffset;
	}

	/// <summary>
	/// The Chainsaw spell is granted only when the option is unlocked and the enemy still holds its
	/// chain; between a throw and Catch it gives nothing extra.
	/// </summary>
	public override void OnPickup(PlayerBase player)
	{
		if (GameInfo.UnlockBulletGrab && this.bulletReturned)
		{
			player.ObtainSpell(SpellType.Chainsaw, true);
		}
		base.OnPickup(player);
	}

	/// <summary>
	/// Restores ammo so the next charge can fire, and zeroing knockbackFactor starts the recoil
	/// that UpdatePositioning plays.
	/// </summary>
	public void Catch(DangerBullet bullet)
	{
		this.SetShake(0.06f, 0.06f, 0.01f, true);
		this.knockbackFactor = 0f;
		this.bounce.BounceMiniSoft();
		this.bulletReturned = true;
		if (this.gotShield)
		{
			this.anim.Play("reloadShielded");
			return;
		}
		this.anim.Play("reloadUnshielded");
	}

	/// <summary>
	/// While grabbed, the state machine and level signals are all skipped. The action blocks are
	/// separate ifs, not an else chain, so a state entered earlier in a frame runs its own block in
	/// that same frame. action is 0 for the intro, 1 for the wait before a charge, 2 while charging
	/// and 3 for cooldown and hop.
	/// </summary>
	public override void Update()
	{
		float tg = this.Manager.tg;
		float tStep = this.Manager.tStep;
		if (this.isGrabbed)
		{
			return;
		}
		this.level.SignalChainarang();
		if (this.action == 0)
		{
			// factor climbs 0.015 per time step, so the intro lasts about 67 steps at tStep 1, and
			// the white flash fades from full to none over it.
			this.factor.Step(0.015f * tStep, 1f);
			this.render.material.SetFloat("_FlashAmount", 1f - this.factor);
			this.render.material.SetColor("_FlashColor", Color.white);
			float t = this.factor;
			if (this.aimHigh)
			{
				this.platformY = 4f * Tween.EaseOut(t);
			}
			else
			{
				this.platformY = 4f - 4f * Tween.EaseOut(t);
			}
			// The tilt starts at 20 degrees, signed by facing, and eases back to level.
			if (this.flip)
			{
				float angle = 20f - 20f * Tween.EaseOut(t);
				base.transform.localEulerAngles = new Vector3(0f, 0f, angle);
			}
			else
			{
				float angle = -20f + 20f * Tween.EaseOut(t);
				base.transform.localEulerAngles = new Vector3(0f, 0f, angle);
			}
			// When the intro ends, the first charge waits shootdelay.
			if (this.factor >= 1f)
			{
				this.action = 1;
				this.factor = 0f;
				this.delay = this.shootdelay;
			}
		}
		// The charge that starts here lasts 0.715 of tg time.
		if (this.action == 1 && this.delay.Countdown(tg))
		{
			this.SetShake(0.05f, 0.05f, 0.01f, true);
			this.bounce.SetBounce(BounceType.HardSoft);
			this.level.sfx.PlayStrong(this.sfxAttackCharge, 1f, 1f, 0f, -1);
			this.delay = 0.715f;
			this.action = 2;
		}
		if (this.action == 2)
		{
			// ticks counts only charging frames and gives a small shake every third; the blue
			// flash keys off the manager's global tick instead.
			this.ticks++;
			if (this.ticks % 3 == 0)
			{
				this.SetShake(0.03f, 0.03f, 0.01f, true);
			}
			if (this.Manager.tick % 6 == 0)
			{
				this.FlashColor(3, Color.blue, 0.25f);
			}
			this.level.SignalChainBullet();
			if (this.delay.Countdown(tg))
			{
				this.SetShake(0.05f, 0.05f, 0.01f, true);
				this.bounce.SetBounce(BounceType.HardSoft);
				this.knockbackFactor = 0f;
				this.level.sfx.StopEnemyAttackC();
				this.Manager.WildShake(0.1f, 0.01f, 3);
				// A shot needs held ammo and a free bullet from the level; if either is missing,
				// the enemy still shakes and enters cooldown without firing.
				if (this.bulletReturned)
				{
					DangerBullet bullet = this.level.GetBullet();
					if (bullet != null)
					{
						// The bullet spawns 0.1 units to the front and uses aimHigh before it is
						// toggled below.
						bullet.LaunchChain(base.transform.position + new Vector3(this.flip ? 0.1f : -0.1f, 0f, 0f), !this.flip, this.aimHigh, this);
						this.bulletReturned = false;
						if (this.gotShield)
						{
							this.anim.Play("shootShielded");
						}
						else
						{
							this.anim.Play("shootUnshielded");
						}
					}
				}
				// Cooldown is 3 units, then aimHigh flips so the next hop and shot use the other
				// height, even when no bullet was fired.
				this.delay = 3f;
				this.action = 3;
				this.factor = 0f;
				this.aimHigh = !this.aimHigh;
			}
		}
		if (this.action == 3)
		{
			// The delay is counted down each frame, and the hop starts only once it reaches zero
			// or below.
			this.delay.Countdown(tg);
			if (this.delay <= 0f)
			{
				// Stationary enemies skip the hop and stay at the same height, but their aim still
				// alternates with each shot.
				if (this.isStationary)
				{
					this.action = 1;
					this.factor = 0f;
					this.delay = 0.001f;
				}
				else
				{
					// The hop reuses factor at the intro rate, about 67 steps. The manager's
					// bezier hop point supplies the eased height, and the tilt sign depends on
					// both aim and facing.
					this.factor.Step(0.015f * tStep, 1f);
					float hop = this.Manager.GetBezierHopInOutPoint(this.factor).y;
					if (this.aimHigh)
					{
						this.platformY = 4f * Tween.EaseOut(hop);
						if (this.flip)
						{
							float angle = -15f * Tween.EaseInOut(this.factor * 2f);
							base.transform.localEulerAngles = new Vector3(0f, 0f, angle);
						}
						else
						{
							float angle = 15f * Tween.EaseInOut(this.factor * 2f);
							base.transform.localEulerAngles = new Vector3(0f, 0f, angle);
						}
					}
					else
					{
						this.platformY = 4f - 4f * Tween.EaseOut(hop);
						if (this.flip)
						{
							float angle = 15f * Tween.EaseInOut(this.factor * 2f);
							base.transform.localEulerAngles = new Vector3(0f, 0f, angle);
						}
						else
						{
							float angle = -15f * Tween.EaseInOut(this.factor * 2f);
							base.transform.localEulerAngles = new Vector3(0f, 0f, angle);
						}
					}
					// The tiny delay lets action 1 start the next charge almost at once.
					if (this.factor >= 1f)
					{
						this.action = 1;
						this.factor = 0f;
						this.delay = 0.001f;
					}
				}
			}
		}
		// Bobbing runs ten times faster while charging, 0.1 against 0.01 per step, which reads as
		// a shiver.
		if (this.action == 2)
		{
			this.bobFactor += 0.1f * tStep;
		}
		else
		{
			this.bobFactor += 0.01f * tStep;
		}
		// Only the y of pos is rewritten here; x stays where Init or SetGrabPos left it.
		this.pos.y = this.platformY + this.posOffset.y;
		base.Update();
	}

	/// <summary>
	/// Builds the drawn position from pos plus bob, recoil and shake, and never changes pos.
	/// knockbackFactor starts at 1, which means no recoil. The first half rises at 0.05 per step
	/// and reaches a full 1-unit push in 10 steps. The second half returns at 0.01 per step, about
	/// 50 steps. At 0.25, for example, the push is EaseOut(0.5).
	/// </summary>
	protected override void UpdatePositioning()
	{
		float bobX = 0.3f * Tween.EaseInOut(this.bobFactor);
		float bobY = 0.2f * Tween.EaseInOut((this.bobFactor + 0.5f) * 2f);
		float knockback = 0f;
		if (this.knockbackFactor < 1f)
		{
			if (this.knockbackFactor < 0.5f)
			{
				this.knockbackFactor += 0.05f * this.Manager.tStep;
				knockback = 1f * Tween.EaseOut(this.knockbackFactor * 2f);
			}
			else
			{
				this.knockbackFactor += 0.01f * this.Manager.tStep;
				float returnFactor = Tween.EaseInOut(NumExtensions.FindMidFactor(this.knockbackFactor, 0.5f, 1f));
				knockback = 1f - 1f * returnFactor;
			}
			// Recoil is mirrored for flipped enemies so it always pushes away from the side the
			// shot leaves from.
			if (this.flip)
			{
				knockback = -knockback;
			}
		}
		base.transform.position = this.pos + this.shakeOffset + new Vector2(bobX + knockback, bobY);
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		this.Collide(collision);
	}

	/// <summary>
	/// Contacts are ignored once HP is gone or while the enemy is not hurtable. Checks run in
	/// order: plain Bolt, then BoltSuper, then DangerBullet, and each branch returns.
	/// </summary>
	public override void Collide(Collider2D collision)
	{
		if (this.HP <= 0 || !this.Hurtable)
		{
			return;
		}
		Bolt bolt = collision.GetComponent<Bolt>();
		if (bolt != null)
		{
			// The shield absorbs the bolt without damage but still rewards the player: a
			// classic-mode hit refill, or 0.1 on the super bar otherwise.
			if (this.gotShield)
			{
				Vector2 hitPos = bolt.transform.position.XY();
				this.level.manager.HitFX(hitPos + Geom.ToVectorDeg(0.06f, NumExtensions.Random(360f)));
				this.level.manager.sfx.PlayImpactA(this.sfxShieldHit.RandomItem<AudioClip>(), 1f, 1f, 0f);
				if (this.Manager.isClassic)
				{
					this.Manager.ReplenishClassicHit(base.transform.position, this.cluster.clusterID, false);
				}
				else
				{
					this.level.manager.P1.AddSuperBar(base.transform.position, 0.1f);
				}
				bolt.Destroy(true);
				return;
			}
			// An unshielded enemy takes GetDamage and shows hit FX. A survivor gets the bolt
			// reaction and the bolt is destroyed.
			this.FXHit();
			this.DecreaseHP(bolt.GetDamage());
			this.hitBolt = bolt;
			if (this.HP <= 0)
			{
				this.Defeat();
				return;
			}
			this.HitByBolt(false);
			bolt.Destroy(true);
			return;
		}
		else
		{
			BoltSuper superBolt = collision.GetComponent<BoltSuper>();
			// volleyID makes each super volley act once. It starts at -1, so the first volley with
			// an ID of 0 or more counts, and later bolts carrying the same ID are ignored.
			if (superBolt != null && this.volleyID < superBolt.volleyID)
			{
				this.volleyID = superBolt.volleyID;
				// A normal super bolt only strips the shield. An ultrashot, or any super bolt
				// against an unshielded enemy, takes the super-bolt hit path instead.
				if (this.gotShield && !superBolt.isUltrashot)
				{
					this.gotShield = false;
					this.SetShake(0.16f, 0.16f, 0.01f, true);
					this.bounce.BounceHardFast();
					this.FlashHurt(12);
					if (this.Manager.isClassic)
					{
						this.Manager.ReplenishClassicHit(base.transform.position, this.cluster.clusterID, false);
					}
					else
					{
						this.level.manager.P1.AddSuperHit(base.transform.position, this.volleyID, 1);
					}
					this.level.manager.sfx.PlayImpactA(this.sfxShieldImpact, 1f, 1f, 0f);
					Vector3 topOffset = new Vector3(-0.12f, 0.44f);
					Vector3 botOffset = new Vector3(0.06f, -0.5f);
					// The shield halves are mirrored with facing and both drift the same way,
					// slightly upward.
					if (this.flip)
					{
						topOffset.x = -topOffset.x;
						botOffset.x = -botOffset.x;
					}
					Debris debrisTop = this.Manager.CreateDebris(base.transform.position + topOffset, this.sprShieldPartTop, false, true, 10);
					Debris debrisBot = this.Manager.CreateDebris(base.transform.position + botOffset, this.sprShieldPartBot, false, true, 10);
					if (this.flip)
					{
						if (debrisTop != null)
						{
							debrisTop.SetVelocity(new Vector2(0.05f, 0.03f));
						}
						if (debrisBot != null)
						{
							debrisBot.SetVelocity(new Vector2(0.05f, 0.03f));
						}
					}
					else
					{
						if (debrisTop != null)
						{
							debrisTop.SetVelocity(new Vector2(-0.05f, 0.03f));
						}
						if (debrisBot != null)
						{
							debrisBot.SetVelocity(new Vector2(-0.05f, 0.03f));
						}
					}
					// The idle clip chosen shows whether the chain is still held.
					if (this.bulletReturned)
					{
						this.anim.Play("idleUnshielded");
					}
					else
					{
						this.anim.Play("idleUnshieldedNoAmmo");
					}
				}
				else
				{
					// The bolt receives the hit bonus and powerdeath is flagged before
					// HitBySuperBolt runs.
					superBolt.OnHit(this.hitBonus);
					this.powerdeath = true;
					this.HitBySuperBolt(superBolt);
				}
				return;
			}
			DangerBullet dangerBullet;
			if (collision.TryGetComponent<DangerBullet>(out dangerBullet))
			{
				// Only a deflected bullet that can hurt enemies kills it outright, and only while
				// it is not already dead; a deflected chain bullet also scores a trick shot.
				if (!this.isdead && dangerBullet.HurtEnemies && dangerBullet.deflect)
				{
					this.powerdeath = true;
					this.Defeat();
					this.Manager.WildShake(0.12f, 0.03f, 3);
					if (this.Manager.isClassic)
					{
						this.Manager.P1.ReplenishClassicHit(base.transform.position, this.cluster.clusterID, false);
					}
					if (dangerBullet.bulletType == DangerBulletType.ChainBullet)
					{
						this.Manager.SetTrickShot(base.transform.position);
					}
				}
				return;
			}
			return;
		}
	}

	/// <summary>
	/// Positive damage either kills the enemy or plays the hit reaction. The method returns true
	/// for any damage, including zero or less.
	/// </summary>
	public override bool HurtByBullet(BulletBase bullet, int damage)
	{
		if (damage > 0)
		{
			this.DecreaseHP(damage);
			if (this.HP <= 0)
			{
				bullet.OnDefeatEnemy(this.hitBonus);
				this.Defeat();
			}
			else
			{
				this.FXHit();
				this.HitByBullet(bullet, false);
			}
		}
		return true;
	}

	/// <summary>
	/// Records the kill position on the level before the blast. Ten debris pieces fly out at
	/// 36-degree steps from 1 unit away, each angle offset by 15f.Slingr(), at speed 0.1 plus
	/// 0.05f.Random(). The big explosions sit on the unoffset angles.
	/// </summary>
	public override void FXDefeat(bool noGravity = false)
	{
		this.level.chainarangKillPos = base.transform.position;
		this.Manager.WildShake(0.06f, 0.06f, 3);
		this.Manager.HitSplodeFX(base.transform.position, "hitsplode");
		Vector2 center = base.transform.position.XY();
		float count = 10f;
		for (int i = 0; i < (int)count; i++)
		{
			float angle = 360f / count * i;
			float debrisAngle = angle + 15f.Slingr();
			float radius = 1f;
			Debris debris = this.Manager.CreateDebris(center + Geom.ToVectorDeg(radius, debrisAngle), ListExtensions.RandomItem<Sprite>(this.DebrisSprites), true, true, 20);
			if (debris != null)
			{
				debris.SetVelocity(Geom.ToVectorDeg(0.1f + 0.05f.Random(), debrisAngle));
			}
			this.Manager.SplodeFXBig(center + Geom.ToVectorDeg(radius, angle), 0.75f, 1f);
		}
	}

	public override void OnDefeat()
	{
		// Blasts other enemies within 5.5 units, passing its own object, before the base defeat
		// runs.
		this.Manager.SplodeEnemies(base.transform.position, 5.5f, true, base.gameObject);
		base.OnDefeat();
	}

	/// <summary>
	/// Writes both pos and the transform, keeping them in step while Update is skipped during a
	/// grab.
	/// </summary>
	public override void SetGrabPos(Vector2 p)
	{
		this.pos = p;
		base.transform.position = p;
	}

	private DodgeSpot dodgespot;

	private DodgeSpot dodgespotPrev;

	private LevelManager_Elevator level;

	private Vector2 posOrig;

	private Vector2 posTarget;

	private int action;

	/// <summary>
	/// This 0 to 1 progress value is shared by the intro and the hop, and it is reset on each state
	/// change that uses it.
	/// </summary>
	private float factor;

	/// <summary>
	/// Holds the time left in tg units for the current state.
	/// </summary>
	private float delay;

	private float shootdelay = 1f;

	private float bobFactor;

	private float knockbackFactor = 1f;

	/// <summary>
	/// True while the enemy holds its chain: it is cleared on a throw and set again by Catch.
	/// </summary>
	private bool bulletReturned = true;

	/// <summary>
	/// Blocks bolts until a normal super bolt breaks it, and selects the shielded or unshielded
	/// animation clips.
	/// </summary>
	private bool gotShield = true;

	private int volleyID = -1;

	[SerializeField]
	private AudioClip sfxSpawn;

	[SerializeField]
	private AudioClip[] sfxShieldHit;

	[SerializeField]
	private AudioClip sfxShieldImpact;

	[SerializeField]
	private AudioClip sfxLaugh;

	[SerializeField]
	private AudioClip sfxIdleLoop;

	[SerializeField]
	private AudioClip sfxAttackCharge;

	[SerializeField]
	private Sprite sprShieldPartTop;

	[SerializeField]
	private Sprite sprShieldPartBot;

	private bool flip;

	private int ticks;

	private bool aimHigh;

	/// <summary>
	/// Holds the base height, between 0 and 4, before posOffset.y is added.
	/// </summary>
	private float platformY;

	private bool isStationary;

	private Vector2 posOffset;
}
