/*
 * Drives a basic enemy that circles the origin in time with the manager's beat. Its radius pulses
 * outward over each beat, and it swaps between front and back move animations as each beat starts
 * and ends. When attackdelay runs out it goes from Idle to Charge, spinning and shaking for 60
 * more units of tStep, and then to Attack. In Attack it flies along an angle fixed from player P1
 * and destroys itself without points once destroydelay ends. Guard fodder instead circle
 * GuardedObject at radius 1.2, intro and grabbed fodder skip all of this, and ghost fodder shrug
 * off bolts with a flash and a laugh.
 */
using System;
using UnityEngine;

public class EnemyFodder : EnemyBase
{
    /// <summary>
    /// Starts as Idle, the enum's first value; in this class Update only moves it from Idle to
    /// Charge to Attack.
    /// </summary>
    protected EnemyFodder.FodderState FState;
    protected float moveAngle;
    protected float moveAnglePerStep;
    protected float moveLength;
    protected float beatFactorLast;
    protected bool isReverse;
    protected float attackdelay;
    protected float destroydelay;
    protected float attackspeed;
    protected float attackangle;
    public bool IsIntroFodder;
    public bool IsGuard;
    public GameObject GuardedObject;
    public bool IsSmooth;
    public bool isGhost;

    public override void Awake()
    {
        base.Awake();
        base.transform.localScale = new Vector3(1f, 1f, 1f);
        this.bounce = new Bounce();
        // The first charge comes after 300 units of Manager.tStep spent idle; SetAttackDelay can
        // replace this value.
        attackdelay = 300f;
        // Degrees added to moveAngle per tStep while a beat is in progress; it is negative, so
        // idle fodder turn with decreasing angle.
        moveAnglePerStep = -1f;
    }

    public void SetAnimator(RuntimeAnimatorController animator)
    {
        anim.runtimeAnimatorController = animator;
    }

    public void InitGhost()
    {
        isGhost = true;
        SetCanBeGrabbed(false);
    }

    public override void UpdateSpawn()
    {
        if (spawnFactor < 1f)
        {
            // At 0.045 per tStep the spawn animation is scrubbed to its end in 23 steps at tStep
            // 1, since 22 steps only reach 0.99.
            spawnFactor += 0.045f * Manager.tStep;
            anim.Play("fodder_spawn", 0, spawnFactor);
            if (spawnFactor >= 1f)
            {
                // Clamped back to exactly 1 after the overshoot, for example 1.035 on the 23rd
                // step.
                spawnFactor = 1f;
                bounce.SetBounce(BounceType.Soft);
                base.transform.localScale = new Vector3(1f, 1f, 1f);
                anim.Play("idle", 0, 0f);
                Flash(12);
                Manager.SparkFX(base.transform.position);
            }
            // Faces the sprite by which side of x = 0 it stands on, on every spawn frame.
            render.flipX = base.transform.position.x > 0f;
        }
    }

    public override void Start()
    {
    }

    public void SetMoveAngle(float a)
    {
        moveAngle = a;
    }

    public override void Update()
    {
        if (IsIntroFodder)
        {
            // Intro fodder only get their animation speed scaled by the time factor plus the base
            // update, with no movement, state change or attack.
            anim.speed = Manager.tg * animspeed;
            base.Update();
            return;
        }
        if (isGrabbed)
        {
            // While the fodder is held, the base update runs alone, so the orbit and the attack
            // timers pause.
            base.Update();
            return;
        }
        if (IsGuard)
        {
            if (GuardedObject != null)
            {
                if (Manager.Beat)
                {
                    Manager.sfx.signalGuardSfx = true;
                }
                if (!IsSmooth)
                {
                    // Non-smooth guards turn only during a beat, and the step is shaped by
                    // EaseInOut of twice the beat progress.
                    if (Manager.BeatFactor > 0f && Manager.BeatFactor < 1f)
                    {
                        moveAngle += 5f * Manager.tStep * Tween.EaseInOut(Manager.BeatFactor * 2f);
                    }
                }
                else
                {
                    // Smooth guards turn a steady 7.5 degrees per tStep, whether or not a beat is
                    // running.
                    moveAngle += 7.5f * Manager.tStep;
                }
                // Keeps the guard on a circle of radius 1.2 around the guarded object, wherever
                // that object moves.
                pos = GuardedObject.transform.position.XY() + Geom.ToVectorDeg(1.2f, moveAngle);
            }
        }
        else if (FState == EnemyFodder.FodderState.Idle)
        {
            // The orbit advances and the move sound is signalled only after spawning ends; the
            // radial pulse below runs even during spawn.
            if (spawnFactor >= 1f)
            {
                if (Manager.BeatFactor > 0f && Manager.BeatFactor < 1f)
                {
                    moveAngle += moveAnglePerStep * Manager.tStep;
                }
                if (Manager.Beat)
                {
                    Manager.sfx.signalMoveSfx = true;
                }
            }
            // The radius pulses by up to 0.35 over each beat: normal fodder go from +0 at
            // BeatFactor 0 to +0.35 at 1, reversed fodder from +0.35 to +0, and at BeatFactor 0.5
            // both sit at +0.175.
            float pulse = 0.35f;
            float pulseOffset = 0f;
            if (isReverse)
            {
                pulseOffset = pulse - pulse * Manager.BeatFactor;
            }
            else
            {
                pulseOffset = pulse * Manager.BeatFactor;
            }
            pos = Geom.ToVectorDeg(moveLength + pulseOffset, moveAngle);
            float x = pos.x;
            if (spawnFactor >= 1f)
            {
                // beatFactorLast catches the two edges of a beat: rising above 0 at the start and
                // dropping below 1 at the end. Reversed fodder swap which animation each edge
                // plays.
                if (!isReverse)
                {
                    if (beatFactorLast <= 0f && Manager.BeatFactor > 0f)
                    {
                        anim.Play("fodder_moveback", 0, 0f);
                        render.flipX = x > 0f;
                    }
                    if (beatFactorLast >= 1f && Manager.BeatFactor < 1f)
                    {
                        anim.Play("fodder_movefront", 0, 0f);
                        render.flipX = x > 0f;
                    }
                }
                else
                {
                    if (beatFactorLast <= 0f && Manager.BeatFactor > 0f)
                    {
                        anim.Play("fodder_movefront", 0, 0f);
                        render.flipX = x > 0f;
                    }
                    if (beatFactorLast >= 1f && Manager.BeatFactor < 1f)
                    {
                        anim.Play("fodder_moveback", 0, 0f);
                        render.flipX = x > 0f;
                    }
                }
                // Updated only after spawn, so until then it keeps its earlier value, which is 0
                // on a fresh fodder.
                beatFactorLast = Manager.BeatFactor;
            }
            // The idle countdown runs even while the fodder is still spawning.
            attackdelay -= 1f * Manager.tStep;
            if (attackdelay <= 0f)
            {
                FState = EnemyFodder.FodderState.Charge;
                SetShake(0.06f, 0.06f, 0.01f, true);
                flashDelay = 7f;
                anim.Play("fodder_spin");
                Manager.sfx.signalAttackSFX = true;
                // Reused as the 60-unit charge countdown; because the Charge block below is a
                // separate if, it already ticks once in this same frame.
                attackdelay = 60f;
            }
        }
        if (FState == EnemyFodder.FodderState.Charge)
        {
            attackdelay -= 1f * Manager.tStep;
            if (attackdelay <= 0f)
            {
                FState = EnemyFodder.FodderState.Attack;
                attackspeed = 0.03f;
                // The dash angle is fixed here, once, from the positions of P1 and this enemy, and
                // is not aimed again later.
                attackangle = Geom.Direction(Manager.P1.transform.position, base.transform.position);
                animspeed = 0.25f;
                destroydelay = 240f;
            }
        }
        if (FState == EnemyFodder.FodderState.Attack)
        {
            // attackspeed starts at 0.03 and is stepped by 0.001 per tStep toward -0.16. The dash
            // along attackangle therefore slows, reverses after about 30 steps and reaches full
            // reverse speed after about 190, inside the 240-unit destroydelay.
            attackspeed = attackspeed.StepTowards(0.001f * Manager.tStep, -0.16f);
            pos += Geom.ToVector(attackspeed * Manager.tStep, attackangle);
            // The spin animation speeds up from 0.25 toward 2 during the dash.
            animspeed = animspeed.StepTowards(0.01f * Manager.tStep, 2f);
            destroydelay -= 1f * Manager.tStep;
            if (destroydelay <= 0f)
            {
                // A fodder that times out gives no points and breaks the classic combo.
                NoPoints = true;
                FailClassicCombo();
                DestroyEnemy();
            }
        }
        base.Update();
    }

    public void SetReverse(bool reverse)
    {
        isReverse = reverse;
    }

    protected override void UpdateBounceScale()
    {
        bounce.Update();
        base.transform.localScale = bounce.bouncescale;
    }

    public virtual void InitSpawn(GameManager Manager, float length, float angle, bool reverse)
    {
        this.Manager = Manager;
        moveLength = length;
        moveAngle = angle;
        isReverse = reverse;
        anim.Play("fodder_spawn", 0, 0f);
        base.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public virtual void SetIdleAnim()
    {
        anim.Play("idle", 0, NumExtensions.Random(1f));
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        DangerBullet dangerBullet;
        // Danger bullets are handled here and never reach Collide; only a non-deflected one sets
        // NoPower and NoPoints before Defeat.
        if (collision.TryGetComponent<DangerBullet>(out dangerBullet))
        {
            if (!isdead && dangerBullet.HurtEnemies)
            {
                if (!dangerBullet.deflect)
                {
                    NoPower = true;
                    NoPoints = true;
                }
                Defeat();
            }
            return;
        }
        Collide(collision);
    }

    public override void Collide(Collider2D collision)
    {
        // Dead or non-hurtable fodder ignore both bolts and super bolts.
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
                // A killing bolt goes straight to Defeat, with hitBolt recorded first; only a hit
                // the fodder survives runs HitByBolt and destroys the bolt.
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
                // A super bolt doesn't lower HP here; powerdeath is set and HitBySuperBolt takes
                // over.
                powerdeath = true;
                boltSuper.OnHit(1);
                hitBoltSuper = boltSuper;
                HitBySuperBolt(boltSuper);
            }
            return;
        }
    }

    public void DisableDeathSFX()
    {
        PlayDeathSFX = false;
    }

    public void SetAttackDelay(float atkDelay)
    {
        attackdelay = atkDelay;
    }

    /// <summary>
    /// Stages of the fodder's attack cycle, in the order Update moves through them.
    /// </summary>
    protected enum FodderState
    {
        Idle,
        Charge,
        Attack
    }
}
