/*
 * A bat enemy whose per-frame behavior is a delegate chosen at setup: Awake selects flocking,
 * InitChargeBat a straight dash, and InitFreeBat a stationary shooter that can turn to face the
 * player. Update runs that state, then builds the final position from the logical pos plus shake,
 * flyOffset, a random bob and shot recoil, so states only ever move pos. Dark bats swap the
 * animator and enable separate aura and eye renderers that copy the body's flip. The flocking and
 * shooting states read the player and bullets from level, so Init must have set it.
 */
using UnityEngine;

public class CrystalBat : EnemyBase
{
    private LevelManager_Elevator level;
    delegate void UpdateState();
    [HideInInspector] public Vector2 flyOffset;
    [HideInInspector] public Vector2 posTarget;
    float flySpeed;
    float bobFactor;
    Vector2 bobOffset;
    public float kickbackFactor = 1f;
    /// <summary>
    /// Tracks which side of the player the bat is on. It changes only when the side switches, so
    /// the turn animation plays once per crossing.
    /// </summary>
    bool isFlip;
    /// <summary>
    /// True until InitShoot is called. It chooses between an arcing shot and a flat one in
    /// UpdateShoot.
    /// </summary>
    bool lobShot = true;
    bool isFireBat;
    float movedelay;
    public float flockDist;
    public float flockDir;
    public bool IsLeader;
    public int batIndex;

    [SerializeField] RuntimeAnimatorController animDarkBat;
    public bool IsDarkBat;
    [SerializeField] SpriteRenderer renderDarkAura;
    [SerializeField] SpriteRenderer renderEyes;
    [SerializeField] Sprite[] eyeFrames;
    [SerializeField] Sprite[] eyeAttackFrames;

    /// <summary>
    /// While positive, OnTriggerEnter2D ignores every collision, including deflected bullets.
    /// </summary>
    float invincibleDelay;

    UpdateState updatestate;

    float shootDelay;
    float shootInterval;
    bool shootFar;
    Vector2 kickback;

    public bool autoflip;

    [SerializeField] AudioClip sfxShoot = null;
    [SerializeField] AudioClip sfxCharge = null;

    public override void Awake()
    {
        base.Awake();
        pos = transform.localPosition;
        posTarget = pos;
        // A random start phase keeps a group of bats from flapping in unison.
        anim.Play("loop", 0, NumExtensions.Random(1f));
        bobFactor = NumExtensions.Random(2f);
        bounce.bounceTick = 5;
        canHurtDelay = 3f;
        updatestate = UpdateNormal;
    }

    public void Init(LevelManager_Elevator level, bool isDarkBat = false, float invincibleDelay = 0f)
    {
        this.level = level;
        // A dark bat spawned right of center is flipped once, and its aura and eyes copy that flip
        // below.
        if (isDarkBat && transform.position.x > 0)
        {
            Flip();
        }
        // Only positive values are stored, so a call without a delay keeps any invincibility
        // already set.
        if (invincibleDelay > 0)
        {
            this.invincibleDelay = invincibleDelay;
        }
        IsDarkBat = isDarkBat;
        if (IsDarkBat)
        {
            anim.runtimeAnimatorController = animDarkBat;
            anim.Play("loop", 0, NumExtensions.Random(1f));
            renderDarkAura.flipX = render.flipX;
            renderEyes.flipX = render.flipX;
            renderDarkAura.gameObject.SetActive(true);
            renderEyes.gameObject.SetActive(true);
        }
    }

    public void InitFlip(bool f)
    {
        render.flipX = f;
        isFlip = f;
    }

    public void InitChargeBat(LevelManager_Elevator level, float speed, float direction, float attackDelay, bool isDarkbat = false)
    {
        updatestate = UpdateChargeBat;
        this.flySpeed = speed;
        this.flockDir = direction;
        movedelay = attackDelay;
        if (transform.position.x > 0)
        {
            Flip();
        }
        IsDarkBat = isDarkbat;
        if (IsDarkBat)
        {
            anim.runtimeAnimatorController = animDarkBat;
            anim.Play("loop", 0, NumExtensions.Random(1f));
            renderDarkAura.flipX = render.flipX;
            renderEyes.flipX = render.flipX;
            renderDarkAura.gameObject.SetActive(true);
            renderEyes.gameObject.SetActive(true);
        }
    }

    public void InitFreeBat(bool isDarkbat = false)
    {
        updatestate = UpdateFreeBat;
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (invincibleDelay <= 0)
        {
            if (collision.TryGetComponent(out DangerBullet bullet))
            {
                // Only a bullet that is deflected and allowed to hurt enemies kills the bat, as a
                // power death. Other bullets are ignored here rather than passed to Collide.
                if (!isdead && bullet.deflect && bullet.HurtEnemies)
                {
                    powerdeath = true;
                    Defeat();
                }
            }
            else
            {
                Collide(collision);
            }
        }
    }

    public override void Update()
    {
        float tg = Manager.tg;
        float tStep = Manager.tStep;

        updatestate();

        invincibleDelay -= Manager.deltatime;

        UpdateShake();

        // The phase advances 0.015 to 0.025 per step with random jitter. The x bob uses twice the
        // phase plus 0.5, so horizontal sway runs faster than, and out of step with, the vertical
        // one.
        bobFactor += (0.015f + NumExtensions.Random(0.01f)) * tStep;
        bobOffset.x = 0.05f - 0.1f * Tween.EaseInOut(bobFactor * 2f + 0.5f);
        bobOffset.y = 0.15f - 0.3f * Tween.EaseInOut(bobFactor);
        // Only pos is simulated. The other terms are visual offsets recombined from scratch each
        // frame, so they never accumulate into pos.
        transform.position = pos + shakeOffset + flyOffset + bobOffset + kickback;

        UpdateBounceScale();
        UpdateSpawn();

        canHurtDelay -= Manager.deltatime;

        // flashDelay counts frames, not seconds. The flash shader amount is cleared on the frame
        // it reaches zero.
        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        anim.speed = animspeed * tg;
    }

    void UpdateNormal()
    {
        float tStep = Manager.tStep;
        movedelay -= Manager.deltatime;

        // Farther than 0.5 from its target, the bat speeds up toward 0.05 and flaps faster toward
        // 2, but only once movedelay has run out. Inside that radius it brakes toward zero speed
        // and normal animation speed.
        if (Geom.DistanceTo(pos, posTarget) > 0.5f)
        {
            if (movedelay <= 0)
            {
                flySpeed.Step(0.0005f * tStep, 0.05f);
                animspeed = animspeed.EaseTowards(0.05f, 2f);
            }
        }
        else
        {
            flySpeed.Step(0.001f * tStep, 0f);
            animspeed = animspeed.EaseTowards(0.05f, 1f);
        }
        anim.speed = animspeed;

        pos = pos.EaseTowards(flySpeed * tStep, posTarget);
        // Facing changes when the bat crosses the player's x. Normal bats play the turn animation,
        // while dark bats mirror the sprite directly.
        if (pos.x > level.P1.transform.position.x)
        {
            if (!isFlip)
            {
                isFlip = true;
                if (!IsDarkBat)
                    anim.Play("turn", 0, 0f);
                else
                    Flip();
            }
        }
        else if (isFlip)
        {
            isFlip = false;
            if (!IsDarkBat)
                anim.Play("turn", 0, 0f);
            else
                Flip();
        }
    }

    void UpdateFreeBat()
    {
        anim.speed = animspeed;

        // This mirrors the facing logic of UpdateNormal but runs only when autoflip is set.
        // Otherwise the free bat keeps the facing given by InitFlip or Init.
        if (autoflip)
        {
            if (pos.x > level.P1.transform.position.x)
            {
                if (!isFlip)
                {
                    isFlip = true;
                    if (!IsDarkBat)
                        anim.Play("turn", 0, 0f);
                    else
                        Flip();
                }
            }
            else if (isFlip)
            {
                isFlip = false;
                if (!IsDarkBat)
                    anim.Play("turn", 0, 0f);
                else
                    Flip();
            }
        }
        UpdateShoot();
    }

    /// <summary>
    /// The first shot comes after shootDelay seconds, then one every shootInterval. This call also
    /// switches the bat to flat shots.
    /// </summary>
    public void InitShoot(float shootDelay, float shootInterval, bool shootFar)
    {
        this.shootDelay = shootDelay;
        this.shootInterval = shootInterval;
        this.shootFar = shootFar;
        lobShot = false;
        isFireBat = true;
    }

    void UpdateChargeBat()
    {
        // Wind-up: the bat drifts along flockDir while its speed eases toward zero. When movedelay
        // runs out, the leader plays the attack cry and each bat starts its attack animation.
        if (movedelay > 0)
        {
            flySpeed.Ease(0.0175f * Manager.tStep, 0);
            Vector2 flyVector = Geom.ToVectorDeg(flySpeed * Manager.tStep, flockDir);
            pos += flyVector;

            movedelay -= Manager.deltatime;
            if (movedelay <= 0)
            {
                if (IsLeader)
                {
                    // Pan is x divided by 10, clamped to [-1, 1]: x = 5 gives 0.5, and x = -14
                    // gives -1.
                    float pan = NumExtensions.Clamp(pos.x / 10f, -1f, 1f);
                    Manager.sfx.PlayStrong(Manager.sfx.sfxBatAttack, 0.65f, 1f, pan);
                }
                AnimAttack();
            }
        }
        else
        {
            // Charge: speed eases toward 0.07 along the same heading. This ease is not scaled by
            // tStep.
            flySpeed.Ease(0.05f, 0.07f);

            Vector2 flyVector = Geom.ToVectorDeg(flySpeed * Manager.tStep, flockDir);
            pos += flyVector;

            Vector2 camPos = Manager.camPos;
            // The bat is removed only after passing the camera edge it is moving toward (12 units
            // horizontally or 8 vertically), so a bat entering from off-screen is not culled.
            if (flyVector.x > 0 && pos.x > camPos.x + 12)
            {
                DestroyEnemy();
            }
            if (flyVector.x < 0 && pos.x < camPos.x - 12)
            {
                DestroyEnemy();
            }
            if (flyVector.y > 0 && pos.y > camPos.y + 8)
            {
                DestroyEnemy();
            }
            if (flyVector.y < 0 && pos.y < camPos.y - 8)
            {
                DestroyEnemy();
            }
        }
    }

    /// <summary>
    /// DegAngle(a, b) points from a toward b, as the attack heading in CrystalBatSingle uses it. So
    /// the target sits 0.32 short of p, on the bat's side.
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

    public override void OnPickup(PlayerBase player)
    {
        // Dark bats grant the bat bullet spell once bullet grab is unlocked, before the base
        // pickup handling runs.
        if (GameInfo.UnlockBulletGrab && IsDarkBat)
        {
            player.ObtainSpell(SpellType.BatBullet);
        }
        base.OnPickup(player);
    }

    public void SetFlockPos(float dist, float dir)
    {
        this.flockDist = dist;
        this.flockDir = dir;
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
        // Only a bat flagged IsLeader plays the flap, so a flock led by one bat makes a single
        // flap sound.
        if (IsLeader)
        {
            float pan = NumExtensions.Clamp(pos.x / 10f, -1f, 1f);
            Manager.sfx.PlayEnemyC(Manager.sfx.sfxBatFlap.RandomItem(), 0.6f, 1f, pan);
        }
    }

    /// <summary>
    /// frame must be a valid index into eyeFrames, and likewise eyeAttackFrames below.
    /// </summary>
    void SetEyeFrame(int frame)
    {
        renderEyes.sprite = eyeFrames[frame];
    }

    void SetEyeAttackFrame(int frame)
    {
        renderEyes.sprite = eyeAttackFrames[frame];
    }

    void UpdateShoot()
    {
        if (shootDelay > 0)
        {
            float prevShootDelay = shootDelay;
            shootDelay -= Manager.deltatime;
            // The charge cue fires on the one frame the countdown crosses one second. It plays a
            // sound pitched 0.1 higher per batIndex (index 2 gives 1.2), doubles animation speed,
            // and adds shake and a bounce.
            if (prevShootDelay > 1 && shootDelay <= 1)
            {
                float pan = NumExtensions.Clamp(pos.x / 10f, -1f, 1f);
                Manager.sfx.PlayEnemyAttackC(sfxCharge, 1f, 1f + 0.1f * batIndex, pan);
                animspeed = 2f;
                SetShake(0.03f, 0.03f, 0.01f);
                bounce.SetBounce(BounceType.HardSoft);
            }
            // During the last second the bat flashes blue on every sixth tick.
            if (shootDelay < 1 && Manager.tick % 6 == 0)
            {
                FlashColor(3, Color.blue, 0.65f);
            }
            if (shootDelay <= 0)
            {
                // The bullet comes from the level. If none is available, no bullet fires, but the
                // attack animation, recoil and sound still play and the timer restarts.
                DangerBullet bullet = level.GetBullet();
                animspeed = 1f;
                if (bullet != null)
                {
                    // The muzzle is 0.15 toward the facing side and 0.06 below center.
                    float offX = render.flipX ? -0.15f : 0.15f;
                    if (lobShot)
                    {
                        float mag = 0.06f;
                        if (shootFar)
                        {
                            mag = 0.09f;
                        }
                        // Successive lob shots alternate horizontal speed between 0.06 and 0.09,
                        // with upward speed 0.14 and gravity -0.0025.
                        shootFar = !shootFar;

                        float vx = render.flipX ? -mag : mag;
                        float vy = 0.14f;
                        bullet.LaunchBat(((Vector2)transform.position) + new Vector2(offX, -0.06f), new Vector2(vx, vy), -0.0025f, 10000f);
                        bullet.SetLayer("FrontLayer", 10);
                    }
                    else
                    {
                        // The flat shot flies at 0.08 horizontally and launches from pos, which
                        // excludes the bob and recoil offsets that the lob shot includes.
                        float vx = render.flipX ? -0.08f : 0.08f;
                        bullet.LaunchBat(pos + new Vector2(offX, -0.06f), new Vector2(vx, 0f), 0, 10000f);
                        bullet.SetLayer("FrontLayer", 10);
                    }
                    Manager.HitSplodeFX(((Vector2)transform.position) + new Vector2(offX, -0.06f));
                }
                AnimAttack();
                bounce.SetBounce(BounceType.HardSoft);
                SetShake(0.06f, 0.06f, 0.01f);
                // Setting kickbackFactor to 0 starts the recoil below.
                kickbackFactor = 0f;
                shootDelay = shootInterval;
                float pan = NumExtensions.Clamp(pos.x / 10f, -1f, 1f);
                Manager.sfx.PlayEnemyAttackB(sfxShoot, 1f, 1f + 0.1f * batIndex, pan);
            }
        }
        // Recoil has two halves: the first (rate 0.05) eases kickback.x out to 0.5, and the second
        // (rate 0.02) eases it back to 0, then idle resumes. The sign is negated when the sprite
        // is not flipped, so the bat moves away from its shot direction.
        if (kickbackFactor < 1f)
        {
            if (kickbackFactor < 0.5f)
            {
                kickbackFactor.Step(0.05f * Manager.tStep, 1f);
                kickback.x = 0.5f * Tween.EaseOut(kickbackFactor * 2f);
            }
            else
            {
                kickbackFactor.Step(0.02f * Manager.tStep, 1f);
                kickback.x = 0.5f - 0.5f * Tween.EaseInOut((kickbackFactor * 2f) - 1f);
                if (kickbackFactor >= 1f)
                {
                    AnimIdle();
                }
            }
            if (!render.flipX) kickback.x = -kickback.x;
        }
    }
}
