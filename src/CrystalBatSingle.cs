/*
 * A lone bat enemy that waits out movedelay, then locks a heading at the player's current position
 * and flies straight along it, gaining speed without steering again. InitSingle starts it with a
 * white flash fade-in and a one-second wait. InitCircle instead slides it from its spawn point to
 * a target during the spawn phase, waits five seconds, and accelerates to a lower top speed. Push
 * adds a decaying shove on top of either motion. After spawning, it destroys itself on leaving a
 * box around the origin.
 */
using UnityEngine;

public class CrystalBatSingle : EnemyBase
{
    private LevelManager_Elevator level;

    [HideInInspector] public Vector2 flyOffset;
    float attackSpeed;
    float attackDir;
    float bobFactor;
    Vector2 bobOffset;
    Vector2 posTarget;
    [SerializeField] AudioClip sfxAttack = null;
    [SerializeField] AudioClip sfxSpawn = null;
    [SerializeField] AudioClip[] sfxFlap;
    bool spawnCircle;
    Vector2 posOrig;

    /// <summary>
    /// One second is the wait for bats set up with InitSingle; InitCircle raises it to five.
    /// </summary>
    float movedelay = 1;
    float pushSpeed;
    float pushDir;

    [SerializeField] SpriteRenderer renderEyes;
    [SerializeField] Sprite[] eyeFrames;
    [SerializeField] Sprite[] eyeAttackFrames;

    public override void Awake()
    {
        base.Awake();
        pos = transform.localPosition;
        bobFactor = NumExtensions.Random(2f);
        bounce.bounceTick = 5;
        bounce.SetBounce(BounceType.HardSoft);
    }

    public void InitSingle(LevelManager_Elevator level)
    {
        this.level = level;
        Manager = level.manager;
        this.render.flipX = pos.x > 0;
        this.renderEyes.flipX = this.render.flipX;
        PlayFlapSFX();
        AnimAttack();
    }

    public override void Defeat()
    {
        // Guarded by isdead, so repeated hits defeat the bat only once.
        if (isdead) return;
        HP = 0;
        isdead = true;
        FXDefeat(false);
        if (PlayDeathSFX)
        {
            Manager.sfx.PlayPowerDeath(sfxPowerDeath.RandomItem(), volDeath, pitchDeath);
        }
        // Power is awarded only when no super bolt was involved and NoPower is unset. The glow is
        // added in that case and also for a super bolt that isn't an ultrashot, while the super
        // bar gain below happens in every case.
        if (hitBoltSuper != null)
        {
            if (!hitBoltSuper.isUltrashot)
            {
                Manager.AddGlowOnEnemyDestroy();
            }
        }
        else if (!NoPower)
        {
            Manager.AddPower(ChargeAmount);
            Manager.AddGlowOnEnemyDestroy();
        }
        Manager.P1.AddSuperBar(transform.position, 0.1f);
        OnDefeat();

        DestroyEnemy();
    }

    public void InitCircle(LevelManager_Elevator level, Vector2 posTarget)
    {
        // World position becomes both pos and the start of the spawn slide. Resetting spawnFactor
        // to 0 restarts that slide in UpdateSpawn.
        this.pos = transform.position;
        this.posOrig = pos;
        this.posTarget = posTarget;
        this.level = level;
        Manager = level.manager;
        this.render.flipX = pos.x > 0;
        this.renderEyes.flipX = this.render.flipX;
        this.movedelay = 5;
        this.spawnCircle = true;
        spawnFactor = 0f;

        AnimIdle();
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent(out DangerBullet bullet))
        {
            // A deflected bullet that can hurt enemies kills the bat as a power death and adds a
            // strong screen shake.
            if (!isdead && bullet.HurtEnemies && bullet.deflect)
            {
                powerdeath = true;
                Defeat();
                Manager.WildShake(0.12f, 0.03f);
            }
        }
        else
        {
            Collide(collision);
        }
    }

    public void Push(float speed, float dir)
    {
        pushSpeed = speed;
        pushDir = dir;
    }

    public override void Update()
    {
        float tg = Manager.tg;
        float tStep = Manager.tStep;

        if (movedelay > 0)
        {
            // This countdown uses Unity's frame time scaled by tg rather than Manager.deltatime.
            movedelay -= Time.deltaTime * tg;
            if (movedelay <= 0)
            {
                // The heading is fixed here, aimed at where the player is at this moment, and the
                // bat does not home afterwards.
                attackDir = Geom.DegAngle((Vector2)transform.position, (Vector2)level.P1.transform.position);
                AttackFX();
                AnimAttack();
                float pan = NumExtensions.Clamp(pos.x / 10f, -1f, 1f);
                level.manager.sfx.PlayEnemyC(sfxAttack, 1f, 1f, pan);
            }
        }
        else
        {
            // Circle-spawned bats accelerate at 0.0001 per step up to 0.03. Single bats accelerate
            // at 0.0005 up to 0.05.
            if (spawnCircle)
            {
                attackSpeed.Step(0.0001f * tStep, 0.03f);
            }
            else
            {
                attackSpeed.Step(0.0005f * tStep, 0.05f);
            }
            animspeed = animspeed.EaseTowards(0.05f, 2f);
            pos += Geom.ToVectorDeg(attackSpeed * tStep, attackDir);
        }

        // The push moves pos along pushDir while its speed decays toward zero at 0.0125 per step,
        // separate from the attack motion.
        if (pushSpeed > 0f)
        {
            pos += Geom.ToVectorDeg(pushSpeed * tStep, pushDir);
            pushSpeed.Step(0.0125f * tStep, 0f);
        }

        UpdateShake();

        bobFactor += (0.015f + NumExtensions.Random(0.01f)) * tStep;
        bobOffset.x = 0.03f - 0.06f * Tween.EaseInOut(bobFactor * 2f + 0.5f);
        bobOffset.y = 0.03f - 0.06f * Tween.EaseInOut(bobFactor);
        transform.position = pos + shakeOffset + flyOffset + bobOffset;

        UpdateBounceScale();
        UpdateSpawn();

        canHurtDelay -= Manager.deltatime;

        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        anim.speed = animspeed * tg;

        // Culling waits until spawning finishes and uses fixed bounds around the world origin (15
        // by 12), not the camera.
        if (spawnFactor >= 1f)
        {
            if (NumExtensions.Abs(pos.x) > 15f || NumExtensions.Abs(pos.y) > 12f)
            {
                Destroy(gameObject);
            }
        }
    }

    public override void UpdateSpawn()
    {
        float tStep = Manager.tStep;
        // The circle spawn eases pos from posOrig to posTarget as spawnFactor rises 0.025 per
        // step. Until the slide completes, this overwrites any pos change made earlier in the
        // frame, pushes included.
        if (spawnCircle)
        {
            if (spawnFactor < 1f)
            {
                spawnFactor.Step(0.025f * tStep, 1f);
                pos = posOrig + (posTarget - posOrig) * Tween.EaseOut(spawnFactor);
            }
        }
        else
        {
            // Other bats fade a white flash from full to none over the spawn phase, at 0.05 per
            // step.
            if (spawnFactor < 1f)
            {
                spawnFactor.Step(0.05f * tStep, 1f);
                render.material.SetFloat("_FlashAmount", 1f - spawnFactor);
                render.material.SetColor("_FlashColor", Color.white);
            }
        }
    }

    /// <summary>
    /// Since DegAngle here points from p toward the bat, the target stops 0.32 short of p on the
    /// bat's side.
    /// </summary>
    public void SetTargetPos(Vector2 p)
    {
        float dir = Geom.DegAngle(p, pos);
        posTarget = p + Geom.ToVectorDeg(0.32f, dir);
    }

    public void Flip()
    {
        render.flipX = !render.flipX;
    }

    public void SetMoveDelay(float d)
    {
        movedelay = d;
    }

    public void SetSortOrder(int d)
    {
        render.sortingOrder = d;
    }

    public void AttackFX()
    {
        bounce.SetBounce(BounceType.Soft);
    }

    public void AnimAttack()
    {
        anim.Play("attack", 0, NumExtensions.Random(1f));
    }

    public void AnimIdle()
    {
        anim.Play("loop", 0, NumExtensions.Random(1f));
    }

    public void PlayFlapSFX()
    {
    }

    void SetEyeFrame(int frame)
    {
        renderEyes.sprite = eyeFrames[frame];
    }

    void SetEyeAttackFrame(int frame)
    {
        renderEyes.sprite = eyeAttackFrames[frame];
    }

    public override void HitByBullet(BulletBase bullet, bool noGravity = false)
    {
        PlayHitSFX();
        Manager.P1.AddSuperBar(transform.position, 0.1f);

        // The hit spark sits 0.24 from center toward the bullet, jittered up to 0.06 in a random
        // direction.
        float ang = Geom.DegAngle(pos, bullet.transform.position);
        Manager.HitFX(pos + Geom.ToVectorDeg(0.24f, ang) + Geom.ToVectorDeg(0.06f, NumExtensions.Random(360f)));

        if (DebrisSprites.Length > 0)
        {
            Debris debris = Manager.CreateDebris(transform.position, DebrisSprites.RandomItem(), true, false, 10);
            // When noGravity is set, debris is weightless and gets a slow random fade and a random
            // drift of 0.03 to 0.05 in any direction.
            if (debris != null && noGravity)
            {
                debris.SetGravity(0f);
                debris.SetFade(0.005f + NumExtensions.Random(0.005f));
                debris.SetVelocity(Geom.ToVectorDeg(0.03f + NumExtensions.Random(0.02f), NumExtensions.Random(360f)));
            }
        }
    }

    public override void HitByBolt(bool noGravity = false)
    {
        PlayHitSFX();
        Manager.P1.AddSuperBar(transform.position, 0.1f);

        // Tail point 12 of the hitting bolt gives the impact direction, so hitBolt must be set and
        // its TailPos must have at least 13 entries.
        float ang = Geom.DegAngle(pos, hitBolt.TailPos[12]);
        Manager.HitFX(pos + Geom.ToVectorDeg(0.24f, ang) + Geom.ToVectorDeg(0.06f, NumExtensions.Random(360f)));

        if (DebrisSprites.Length > 0)
        {
            Debris debris = Manager.CreateDebris(transform.position, DebrisSprites.RandomItem(), true, false, 10);
            if (debris != null && noGravity)
            {
                debris.SetGravity(0f);
                debris.SetFade(0.005f + NumExtensions.Random(0.005f));
                debris.SetVelocity(Geom.ToVectorDeg(0.03f + NumExtensions.Random(0.02f), NumExtensions.Random(360f)));
            }
        }
    }
}
