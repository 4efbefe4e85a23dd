/*
 * Runs a goat enemy that waits in place until StartAttack or Attack begins a one-second wind-up.
 * During the wind-up it shakes and flashes blue every sixth tick, then charges in a straight line,
 * speeding up until it leaves the area and is removed without points or power. SetLVL sets HP and
 * chooses among three animator tiers, and PoolReset restores a reused goat to a level-0,
 * unattacking state. Collide defeats it on any danger bullet and otherwise follows the same bolt,
 * ghost and super-bolt rules as the fodder.
 */
using System;
using UnityEngine;

public class EnemyGoat : EnemyBase
{
    public bool isAttack { get; private set;  }

    public override void Awake()
    {
        anim.Play("Idle", 0, NumExtensions.Random(1f));
        // Starts fully spawned, so a goat placed without StartSpawn or Spawn shows at once.
        spawnFactor = 1f;
        base.Awake();
    }

    public override void PoolReset()
    {
        // SetLVL(0) selects the first animator; HP is then set to 1 below, replacing the 2 that
        // SetLVL gives.
        SetLVL(0);
        anim.Play("Idle", 0, NumExtensions.Random(1f));
        spawnFactor = 1f;
        attackSpeed = 0f;
        isAttack = false;
        attackDelay = 0f;
        SetCanBeGrabbed(true);
        HP = 1;
        isGhost = false;
        base.transform.localEulerAngles = Vector3.zero;
        SetColor(Color.white);
        base.PoolReset();
    }

    public void InitGhost(RuntimeAnimatorController animController)
    {
        isGhost = true;
        anim.runtimeAnimatorController = animController;
        SetCanBeGrabbed(false);
    }

    public override void StartSpawn()
    {
        spawnFactor = 0f;
    }

    public override void SetLVL(int lvl)
    {
        base.SetLVL(lvl);
        // HP grows by one about every three levels: level 0 gives 2, level 3 gives 3 (1.005
        // truncated to 1), level 6 gives 4 and level 9 gives 5.
        HP = 2 + (int)(lvl * 0.335f);
        anim.runtimeAnimatorController = animLV1;
        if (lvl >= 3 && lvl < 6)
        {
            anim.runtimeAnimatorController = animLV2;
        }
        if (lvl >= 6)
        {
            anim.runtimeAnimatorController = animLV3;
        }
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision);
    }

    public void Spawn()
    {
        spawnFactor = 0f;
    }

    public void StartAttack(float direction, float pitch)
    {
        attackDirection = direction;
        // One unit of wind-up, counted down in Update with Manager.deltatime rather than tStep.
        attackDelay = 1f;
        bounce.SetBounce(BounceType.HardSoft);
        anim.Play("AttackStart", 0, 0f);
        Manager.sfx.PlayEnemyC(sfxAttack, 1f, pitch, 0f);
        SetShake(0.05f, 0.05f, 0.01f, true);
    }

    public override void Attack()
    {
        // Heads at 180 when pos.x is positive and at 0 otherwise, with normal pitch.
        StartAttack((pos.x > 0f)? 180f : 0f, 1f);
    }

    public override void Update()
    {
        if (attackDelay > 0f)
        {
            attackDelay -= Manager.deltatime;
            // Since the wind-up starts at 1, this check holds for the whole wind-up, so shaking
            // and the blue flash repeat every sixth tick until the charge starts.
            if (attackDelay <= 1f && Manager.tick % 6 == 0)
            {
                SetShake(0.05f, 0.05f, 0.01f, true);
                FlashColor(3, Color.blue, 0.25f);
            }
            if (attackDelay <= 0f)
            {
                isAttack = true;
            }
        }
        if (isAttack)
        {
            // Speed rises from 0 by 0.005 per tStep up to 0.24, reached after 48 steps at tStep 1.
            NumExtensions.Step(ref attackSpeed, 0.005f * Manager.tStep, 0.24f);
            pos += Geom.ToVectorDeg(attackSpeed * Manager.tStep, attackDirection);
            // The charge ends only when the goat leaves the box of ±16 in x and ±12 in y, not on a
            // timer.
            if (pos.x > 16f || pos.x < -16f || pos.y > 12f || pos.y < -12f)
            {
                NoPoints = true;
                NoPower = true;
                FailClassicCombo();
                DestroyEnemy();
            }
        }
        base.Update();
    }

    public override void UpdateSpawn()
    {
        if (spawnFactor < 1f)
        {
            float previousFactor = spawnFactor;
            NumExtensions.Step(ref spawnFactor, 0.045f * Manager.tStep, 1f);
            // The bounce and sparks fire once, when spawnFactor first crosses 0.1; from 0 at 0.045
            // per step that is the third step (0.045, 0.09, 0.135).
            if (previousFactor < 0.1f && spawnFactor >= 0.1f)
            {
                bounce.SetBounce(BounceType.Soft);
                Manager.SparkFX(base.transform.position);
            }
            // The white flash fades from full at the start of spawn to none when spawnFactor
            // reaches 1.
            render.material.SetFloat("_FlashAmount", 1f - spawnFactor);
            render.material.SetColor("_FlashColor", Color.white);
        }
    }

    public override void Collide(Collider2D collision)
    {
        DangerBullet dangerBullet;
        if (collision.TryGetComponent<DangerBullet>(out dangerBullet))
        {
            // Every danger bullet defeats the goat, even before the HP and Hurtable check; only
            // the reward flags depend on it. A non-deflected bullet that hurts enemies removes
            // power always and points only outside classic mode.
            if (!dangerBullet.deflect && dangerBullet.HurtEnemies)
            {
                NoPower = true;
                if (!Manager.isClassic)
                {
                    NoPoints = true;
                }
            }
            Defeat();
            return;
        }
        if (HP <= 0 || !this.Hurtable)
        {
            return;
        }
        Bolt bolt;
        if (collision.TryGetComponent<Bolt>(out bolt))
        {
            if (!isGhost)
            {
                FXHit();
                DecreaseHP(bolt.GetDamage());
                hitBolt = bolt;
                if (HP <= 0)
                {
                    Defeat();
                    return;
                }
                HitByBolt(false);
                bolt.Destroy(true);
                return;
            }
            else if (flashDelay <= 0f)
            {
                FlashColor(5, Color.white, 0.75f);
                Manager.FXGlitchHit(base.transform.position.XY() + Geom.ToVectorDeg(NumExtensions.Random(0.32f), NumExtensions.Random(360f)));
                Manager.sfx.PlayImpactA(Manager.sfx.sfxGhostHit.RandomItem<AudioClip>(), 1f, 1f + NumExtensions.Random(0.25f), 0f);
                Manager.sfx.PlayGhostLaugh();
            }
            return;
        }
        BoltSuper boltSuper;
        if (collision.TryGetComponent<BoltSuper>(out boltSuper))
        {
            if (!isdead)
            {
                powerdeath = true;
                hitBoltSuper = boltSuper;
                boltSuper.OnHit(1);
                HitBySuperBolt(boltSuper);
            }
            return;
        }
    }

    /// <summary>
    /// Wind-up left before the charge; 0 means no attack is pending.
    /// </summary>
    private float attackDelay;

    /// <summary>
    /// Charge heading in degrees, as passed to ToVectorDeg.
    /// </summary>
    private float attackDirection;

    /// <summary>
    /// Charge speed per tStep, reset to 0 by PoolReset and ramped up to 0.24 during the charge.
    /// </summary>
    private float attackSpeed;

    public bool isGhost;

    [SerializeField]
    private AudioClip sfxAttack;

    [SerializeField]
    private RuntimeAnimatorController animLV1;

    [SerializeField]
    private RuntimeAnimatorController animLV2;

    [SerializeField]
    private RuntimeAnimatorController animLV3;
}
