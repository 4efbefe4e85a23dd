/*
 * Runs a grinder enemy that eases in toward its spawn point, waits, then latches onto an
 * elevator's chain, drains the chain's HP and pushes the elevator sideways every frame. Init must
 * run first: it picks the side from the sign of y, chooses the target elevator and sets posOrig
 * and posTarget, which UpdateSpawn eases between. Update counts attackDelay down and then calls
 * Attack, which sets attack and resets the delay to 1, so a second countdown runs before the
 * attackFactor tween carries it onto the chain. From attackFactor 0.95 onward the grinding
 * effects, chain damage and pushing run every frame. A deflected enemy-hurting DangerBullet or the
 * self-destruct timer ends it.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class EnemyGrinder : EnemyBase {
	private Vector2 posOrig;
	private Vector2 posTarget;
	private float attackFactor = 0;
	private bool attack = false;
	private float selfDestructDelay = 0;
	private Elevator elevatorTarget;
	private LevelManagerBase level;
	private float attackLength = 4;
	private float attackDelay = 1;
	private float pushPower = 1.25f;
	private float bobFactor = 0;
    private Vector2 bobOffset = new Vector2();
    private float pushY = 0;
    private bool isFree = false;
    //sfx
    [SerializeField]
    AudioClip sfxSpawn;
    [SerializeField]
    AudioClip sfxChainImpact;
    [SerializeField]
    AudioClip sfxCharge;
    [SerializeField]
    AudioClip sfxEquip;

    bool isGolden;

	public override void Awake() {
		// Random bob phase and idle start time, so grinders spawned together are not animating in
		// step.
		bobFactor = NumExtensions.Random(2);
		anim.Play("Idle", 0, NumExtensions.Random(1));
		base.Awake();
	}

	public void Init(LevelManagerBase level, float attackLength=4, int forceElevatorTarget=-1, float pushPower=1.25f, float attackDelay=1) {
		this.level = level;
		Manager = level.manager;
		this.attackDelay = attackDelay;
		render.material = Manager.flashMaterial;
		this.pushPower = pushPower;

		posTarget = transform.position;
		pos = posTarget;
		// The sign of attackLength follows the side: above y=0 it is positive and the grinder
		// starts 2 units higher, below it is negative and it starts 3.5 units lower.
		if (transform.position.y > 0) {
			this.attackLength = attackLength;
			pos.y += 2;
		} else {
			this.attackLength = -attackLength;
			pos.y -= 3.5f;
		}
		posOrig = pos;

		// forceElevatorTarget 0 picks the left elevator and any larger value the right; the
		// default -1 picks the elevator opposite the grinder's x side.
		if (forceElevatorTarget > -1)
		{
			if (forceElevatorTarget == 0)
			{
				elevatorTarget = level.elevatorL;
			}
			else
			{
				elevatorTarget = level.elevatorR;
			}
		}
		else if (pos.x > 0)
		{
			elevatorTarget = level.elevatorL;
		} else {
			elevatorTarget = level.elevatorR;
		}

		// One random vertical push amount per grinder, reused on every Push call while grinding.
		pushY = NumExtensions.Slingr(0.32f);

		// flipX marks a grinder on the right; later it sets the push direction, the chain offset
		// and the spark angle.
		render.flipX = pos.x > 0;
		
		Flash(7);
        Manager.SparkFX(pos);
		transform.localScale = new Vector3(0,0,1);
		bounce.SetBounce(BounceType.HardSoft);

        Manager.sfx.PlayEnemyAttackC(sfxSpawn, 0.6f, 1f, Manager.FindPan(pos.x));
	}

    /// <summary>
    /// Replaces the flash material that Init assigned, so calling it before Init would be undone;
    /// isGolden also adds the glow every 12 ticks and the spell on pickup.
    /// </summary>
    public void SetGolden()
    {
        isGolden = true;

        render.material = Manager.hueMaterial;

        render.material.SetFloat("_HSVRangeMin", 0);
        render.material.SetFloat("_HSVRangeMax", 0.3f);
        Vector4 adjust = new Vector4(4.83f, 0, 0, 0);

        render.material.SetVector("_HSVAAdjust", adjust);
    }
    protected void OnTriggerEnter2D(Collider2D collision) {
		Collide(collision);

		DangerBullet db;
		if (collision.TryGetComponent(out db)) {
			// Only a live grinder hit by a bullet that is both deflected and allowed to hurt
			// enemies dies; any other DangerBullet is ignored.
			if (!isdead && db.deflect && db.HurtEnemies) {
				powerdeath = true;
				Defeat();
				Manager.WildShake(0.05f, 0.01f, 3);
			}
			return;
		}
	}

	public override void UpdateSpawn() {
		if (spawnFactor < 1) {
			NumExtensions.Step(ref spawnFactor, 0.025f * Manager.tStep, 1);

			// Free grinders skip the spawn ease and keep the position set elsewhere.
			if (!isFree) {
				pos = posOrig + (posTarget - posOrig) * Tween.EaseOut(spawnFactor);
			}
		}
	}

	public void PrepFreeGrinder() {
		isFree = true;
	}

	public override void Update() {
        base.Update();

		// While grabbed, no timer, attack or push runs past base.Update.
		if (isGrabbed) return;

        if (isGolden && Manager.tick % 12 == 0)
        {
            EffectAnim ea = Manager.GlowFX(transform.position + new Vector3(NumExtensions.Slingr(0.45f), NumExtensions.Slingr(0.45f)));
            ea.SetScale(2f);
            ea.SetOrder(30001);
        }

		if (selfDestructDelay > 0) {
			selfDestructDelay -= Manager.deltatime;
			if (selfDestructDelay <= 0) {
                Manager.sfx.PlayOneShot(sfxDeath.RandomItem());
				Manager.HitSplodeFX(pos, "hitsplodeSmall");
				NoPoints = true;
				DestroyEnemy();
			}
		}

		float prevAttackFactor = attackFactor;

		// Phase one: the first delay expiring calls Attack once. Phase two: Attack reset
		// attackDelay to 1, so the move toward the chain starts a second later.
		if (!attack) {
			if (attackDelay > 0) {
				attackDelay -= Manager.deltatime;
				if (attackDelay <= 0) {
					Attack();
				}
			}
		} else {
			float prevAttackDelay = attackDelay;
			attackDelay -= Manager.deltatime;

			if (attackDelay <= 0) {
				// At 0.01 per tStep, attackFactor reaches 1 after about 100 steps when tStep is 1.
				NumExtensions.Step(ref attackFactor, 0.01f * Manager.tStep, 1);

				GameObject chain = elevatorTarget.chainParent;
				// posTarget is rebuilt every frame so the grinder follows the chain as it moves
				// and rotates: an attackLength offset at 90 degrees plus the chain's z angle, then
				// nudged 0.45 sideways.
				posTarget = chain.transform.position.XY() + Geom.ToVectorDeg(attackLength, 90 + chain.transform.localEulerAngles.z);
				posTarget.x += render.flipX ? 0.45f : -0.45f;
				pos = posOrig + (posTarget - posOrig) * Manager.GetBezierHopInPoint(attackFactor).y;
				// prevAttackDelay lets the charge sound and bounce fire only on the frame the
				// delay crosses zero.
				if (prevAttackDelay > 0) {
					Manager.sfx.PlayEnemyAttackB(sfxCharge, 0.6f, 1, 0);
					bounce.SetBounce(BounceType.Soft);
				}
			}

			NumExtensions.Step(ref animspeed, 0.025f * Manager.tStep, 1.5f);
		}

		bobFactor += (0.015f + NumExtensions.Random(0.01f)) * Manager.tStep;

		// Grinding starts at 0.95; sparks and shakes are limited to every fifth tick.
		if (attack && attackFactor >= 0.95f) {
			bobFactor += 0.05f * Manager.tStep;
			NumExtensions.Step(ref animspeed, 0.05f * Manager.tStep, 2);
			if (Manager.tick % 5 == 0) {
				SetShake(0.05f, 0.05f, 0.015f, true);
				elevatorTarget.chain.Shake(0.03f, 0.03f, 0.01f);
				float fxOffset = render.flipX ? -0.4f : 0.4f;
				EffectAnim ea = Manager.FXSawSpark(posTarget + new Vector2(fxOffset, 0));
				if (ea != null)
				{
					if (render.flipX) {
						ea.SetAngle(NumExtensions.Slingr(35));
					} else {
						ea.SetAngle(180 + NumExtensions.Slingr(35));
					}
				}
			}
			// Fires once, on the frame attackFactor first reaches 1.
			if (prevAttackFactor < 1 && attackFactor >= 1) {
				elevatorTarget.shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);
				bounce.SetBounce(BounceType.HardSoft);
				Manager.WildShake(0.05f, 0.01f, 3);

				Manager.sfx.PlayEnemyAttackB(sfxChainImpact, 0.6f, 1, 0);
			} 

			level.GetBuzzsawSFX().SignalSawfaceLoop();
			// Chain HP drains by 0.002 per tStep for as long as the grinder holds on; a flipped
			// grinder pushes toward negative x.
			elevatorTarget.chain.DepleteHP(0.002f * Manager.tStep);
			if (render.flipX) {
				elevatorTarget.Push(-pushPower, pushY);
			} else {
				elevatorTarget.Push(pushPower, pushY);
			}
			
		}
	}

	private void AttackShake() {
		SetShake(0.03f, 0.03f, 0.01f, true);
        bounce.SetBounce(BounceType.Soft);
		Manager.sfx.PlayEnemyAttackB(sfxEquip, 0.4f, 0.9f, Manager.FindPan(pos.x));
	}

	public override void Attack() {
		attack = true;
		// The current position becomes the tween's start point, so the hop onto the chain begins
		// from wherever the grinder is.
		attackDelay = 1;
		anim.Play("StartAttack", 0, 0);
		posOrig = pos;
	}

	public void SetSelfDestructDelay(float delay) {
		selfDestructDelay = delay;
	}

    public override void OnPickup(PlayerBase player)
    {
        // Golden grinders grant the Homer spell only when bullet grabbing is unlocked.
        if (isGolden && GameInfo.UnlockBulletGrab)
        {
            player.ObtainSpell(SpellType.Homer);
        }

        base.OnPickup(player);
    }
}
