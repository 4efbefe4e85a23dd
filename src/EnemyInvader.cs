/*
 * Controls an enemy for the elevator level that eases toward the target set by SetTargetPos and
 * bobs around that spot in UpdatePositioning. Its move animation is picked by which axis the
 * target changed most. While immune, Collide, Defeat and bullet damage are all blocked, and
 * canHurtDelay, set to 0.25 by Init, also holds off Collide and the hazard kills. OnTriggerEnter2D
 * runs the normal Collide first, then checks level hazards: a samurai cut always removes it, while
 * a charging ninja, an explosion or a deflected danger bullet defeat it without rewards or with a
 * power death.
 */
using System;
using UnityEngine;

public class EnemyInvader : EnemyBase
{
    public override void Awake()
    {
        anim.Play("saturnIdle", 0, NumExtensions.Random(1f));
        // A random starting bob phase keeps invaders from bobbing in step; Init can override it.
        bobFactor = NumExtensions.Random(2f);
        base.Awake();
    }

    public void Init(LevelManager_Elevator level, float bobFactor)
    {
        this.level = level;
        this.canHurtDelay = 0.25f;
        this.bobFactor = bobFactor;
    }

    public void Immune()
    {
        immune = true;
        // Immunity also lowers the manager's DEBUG_MAXHit counter by one.
        Manager.DEBUG_MAXHit--;
    }

    public void MoveVertical()
    {
        anim.Play("saturnForward", 0, 0f);
    }

    public void MoveForward()
    {
        anim.Play("saturnForward", 0, 0f);
    }

    public override void Update()
    {
        float tStep = level.manager.tStep;
        // Held or free invaders stop easing toward the target; the 0.01 tolerance ends the easing
        // once it is close enough.
        if (!isGrabbed && !isFree && Geom.DistanceTo(pos, targetPos) > 0.01f)
        {
            pos = pos.EaseTowards(movestep * tStep, targetPos);
        }
        // The bob advances at a tenth of movestep per tStep, so 0.01 per step with the default
        // movestep of 0.1.
        bobFactor += movestep / 10f * tStep;
        base.Update();
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        // The normal bolt handling runs first; the hazard checks below only apply if the invader
        // is still alive afterwards.
        if (!immune)
        {
            Collide(collision);
        }
        if (HP > 0)
        {
            // A samurai wall cut removes the invader even when immune or inside canHurtDelay.
            if (collision.GetComponent<SamuraiWallCut>() != null)
            {
                DestroyBySamurai();
                return;
            }
            if (this.canHurtDelay <= 0f && !immune)
            {
                EnemyNinja ninja = collision.GetComponent<EnemyNinja>();
                // A ninja counts only while charging (attackSpeed above 0), and it explodes too.
                if (ninja != null && ninja.attackSpeed > 0f)
                {
                    NoPower = true;
                    NoPoints = true;
                    ninja.Splode();
                    // The usual death sound is replaced by a single power-death clip.
                    PlayDeathSFX = false;
                    level.sfx.PlayEnemyDefeatSingle(sfxPowerDeath.RandomItem<AudioClip>(), 1f, 1f, 0f);
                    Defeat();
                    return;
                }
                if (collision.GetComponent<DangerSplode>() != null)
                {
                    NoPower = true;
                    NoPoints = true;
                    PlayDeathSFX = false;
                    level.sfx.PlayEnemyDefeatSingle(sfxPowerDeath.RandomItem<AudioClip>(), 1f, 1f, 0f);
                    Defeat();
                    return;
                }
                DangerBullet dangerBullet;
                if (collision.TryGetComponent<DangerBullet>(out dangerBullet))
                {
                    // Only deflected bullets that hurt enemies kill here, as a power death; the
                    // bullet is consumed by this branch either way.
                    if (!isdead && dangerBullet.HurtEnemies && dangerBullet.deflect)
                    {
                        powerdeath = true;
                        Defeat();
                    }
                    return;
                }
            }
        }
    }

    public override void Defeat()
    {
        if (immune)
        {
            return;
        }
        base.Defeat();
    }

    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        return !immune && base.HurtByBullet(bullet, damage);
    }

    public override void Collide(Collider2D collision)
    {
        if (immune || this.canHurtDelay > 0f)
        {
            return;
        }
        base.Collide(collision);
    }

    private void DestroyBySamurai()
    {
        // The isdead check stops repeated cuts from exploding it twice.
        if (isdead)
        {
            return;
        }
        // This removal goes around Defeat, so only the big explosion is shown, with no defeat
        // handling.
        HP = 0;
        isdead = true;
        Manager.SplodeFXBig(base.transform.position, 0.6f, 0.8f);
        DestroyEnemy();
    }

    public void SetMoveStep(float m)
    {
        movestep = m;
    }

    public void MoveFX()
    {
        bounce.SetBounce(BounceType.MiniSoft);
        this.SetShake(0.03f, 0.03f, 0.01f, true);
    }

    public void SetTargetPos(Vector2 p)
    {
        // The previous target picks the animation: moving from (0, 0) to (2, 0.5) changes x by 2
        // and y by 0.5, so MoveForward plays.
        Vector3 previousTarget = this.targetPos;
        this.targetPos = p;
        MoveFX();
        // The sprite flips when the new target lies to the right of the current position.
        render.flipX = (this.targetPos.x > this.pos.x);
        if (Geom.Distance(previousTarget.x, this.targetPos.x) > Geom.Distance(previousTarget.y, this.targetPos.y))
        {
            MoveForward();
            return;
        }
        MoveVertical();
    }

    public void SetFlip(bool flip)
    {
        render.flipX = flip;
    }

    public Vector2 GetTargetPos()
    {
        return this.targetPos;
    }

    public override void FXDefeat(bool noGravity = false)
    {
        // No debris is made when points are denied or the invader has no debris sprites; the big
        // explosion below always plays.
        if (!NoPoints && DebrisSprites.Length != 0)
        {
            for (int i = 0; i < 3; i++)
            {
                // Three pieces spawn within 0.24 of the centre and fly off at 0.12 to 0.18 along
                // the hit angle, spread by Slingr(25).
                Debris debris = Manager.CreateDebris(base.transform.position.XY() + Geom.ToVectorDeg(NumExtensions.Random(0.24f), NumExtensions.Random(360f)), this.DebrisSprites.RandomItem<Sprite>(), true, true, 10);
                if (debris != null)
                {
                    // A super bolt's angle replaces hitAngle, so debris follows that shot.
                    if (hitBoltSuper != null)
                    {
                        hitAngle = hitBoltSuper.GetAngle();
                    }
                    debris.SetVelocity(Geom.ToVectorDeg(0.12f + NumExtensions.Random(0.06f), hitAngle + NumExtensions.Slingr(25f)));
                    debris.SetSmokeIntervalTime(0.01f);
                    debris.SetSmokeDelay(0.05f);
                    debris.SetGravity(0f);
                    debris.SetFade(0.005f + NumExtensions.Random(0.005f));
                }
            }
        }
        Manager.SplodeFXBig(base.transform.position, 0.6f, 0.8f);
    }

    public override void HitByBolt(bool noGravity = false)
    {
        // Invaders always pass true, whatever the caller asked.
        base.HitByBolt(true);
    }

    protected override void UpdatePositioning()
    {
        // Horizontal bob is 0.03 - 0.06 × ease, so an ease of 0 gives +0.03 and 1 gives -0.03.
        // Vertical bob runs at twice the rate with a half-step phase shift and twice the size.
        float bobX = 0.03f - 0.06f * Tween.EaseInOut(this.bobFactor);
        float bobY = 0.05f - 0.1f * Tween.EaseInOut(this.bobFactor * 2f + 0.5f);
        base.transform.position = pos + shakeOffset + new Vector2(bobX, bobY);
    }

    public void SetBobFactor(float b)
    {
        bobFactor = b;
    }

    private LevelManager_Elevator level;

    /// <summary>
    /// Stored as a Vector3 but set from and returned as a Vector2, so z stays 0.
    /// </summary>
    private Vector3 targetPos;

    public bool isVertical;

    private float bobFactor;

    private bool immune;

    public bool isFree;

    /// <summary>
    /// Easing rate per tStep toward targetPos, also used to set the bob speed.
    /// </summary>
    private float movestep = 0.1f;
}
