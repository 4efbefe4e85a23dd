/*
 * Body piece in the BossSamuraiEndless fight that waits as a swaying ghost, then lunges toward its
 * target and can be shot down or slash the player. Init sets the boss, whose manager is read every
 * frame. Appear arms the body with an attack delay, and DoReset returns it to its starting state
 * for reuse. Its drawn position is an eased point toward targetPos plus an offset of length along
 * angle: length eases out to 5.5 while idle and shrinks to 0 once attacking, so the body closes
 * in.
 */
using UnityEngine;

public class SamuraiOmniBody : Aimable
{
    public SpriteRenderer render, renderFadeA, renderFadeB;
    public Animator anim;
    public float angle;
    public float length;
    private float approachSpeed;
    public bool isAttack;
    /// <summary>
    /// Five hits while attacking; after a defeat hp is left at 10.
    /// </summary>
    private int hp = 5;
    private Vector2 pos;
    private Vector2 targetPos;
    private Shake shake;
    private Bounce bounce;
    /// <summary>
    /// -100000 while idle or defeated, 10001 while attacking.
    /// </summary>
    private int aimPriority = -100000;
    [SerializeField] private AudioClip sfxDestroy;
    private BossSamuraiEndless boss;
    private int flashDelay;
    private float attackDelay, fadeTween;
    private float burstSpeed;
    private bool slashed;
    private float vanishDelay;

    private void Awake()
    {
        shake = new Shake();
        bounce = new Bounce();
        // This delay stands until Appear replaces it with the real one.
        attackDelay = 100f;
        // Random phase for the ghost sprite sway.
        fadeTween = 2f.Random();
    }

    public void DoReset()
    {
        hp = 5;
        slashed = false;
        vanishDelay = 0f;
        isAttack = false;
        anim.Play("upperbodyReady");
        attackDelay = 100f;
        fadeTween = 2f.Random();
        burstSpeed = 0f;
    }

    public void Init(BossSamuraiEndless boss)
    {
        this.boss = boss;
    }

    private void Update()
    {
        float timeStep = boss.manager.tStep;
        // While a slash plays, movement, flashes and everything below stay frozen until the body
        // vanishes.
        if(vanishDelay > 0f)
        {
            vanishDelay -= boss.manager.deltatime;
            if (vanishDelay <= 0f)
            {
                Vanish();
            }
            return;
        }
        if (isAttack)
        {
            // burstSpeed starts at 0.2 and eases to 0, while approachSpeed climbs by 0.00035 per
            // step up to 0.01. The lunge opens with a jump and then keeps closing; length stops at
            // 0.
            burstSpeed = burstSpeed.EaseTowards(0.1f * timeStep, 0f);
            approachSpeed.Step(0.00035f * timeStep, 0.01f);
            length.Step((approachSpeed + burstSpeed) * timeStep, 0f);
        }
        else
        {
            length = length.EaseTowards(0.05f * timeStep, 5.5f);
            attackDelay -= boss.manager.deltatime;
            if (attackDelay <= 0f)
            {
                // On the first frame past the delay, the ghosts are hidden, the real sprite is
                // shown and priority is raised.
                isAttack = true;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                bounce.SetBounce(BounceType.Soft);
                Flash(9);
                render.enabled = true;
                renderFadeA.enabled = false;
                renderFadeB.enabled = false;
                burstSpeed = 0.2f;
                aimPriority = 10001;

            }
            else
            {
                fadeTween += 0.1f + 0.025f.Random();
                // The ghosts mirror each other: with e from EaseInOut, A sits at 0.12-0.24e and B
                // at -0.12+0.24e. At e 0 they are at ±0.12, and at e 1 they have swapped sides.
                renderFadeA.transform.localPosition = new Vector3(0.12f - 0.24f * Tween.EaseInOut(fadeTween), 0f);
                renderFadeB.transform.localPosition = new Vector3(-0.12f + 0.24f * Tween.EaseInOut(fadeTween), 0f);
                renderFadeA.flipX = render.flipX;
                renderFadeB.flipX = render.flipX;
            }
        }

        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        pos = pos.EaseTowards(0.01f * timeStep, targetPos);
        // Faces the target's side, judged from the drawn position, which includes shake and the
        // length offset.
        render.flipX = transform.position.x < targetPos.x;
        transform.position = pos + shake.offset + Geom.ToVectorDeg(length, angle);
        transform.localScale = bounce.scale;
        bounce.Update();

        shake.Update();
    }

    public void SetTargetPos(Vector2 p)
    {
        targetPos = p;
    }

    /// <summary>
    /// Runs every physics step while overlapping, so a bolt is destroyed on hit to count only once.
    /// Idle bodies ignore every collider.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!isAttack)
        {
            return;
        }

        if (collision.TryGetComponent<Bolt>(out Bolt b))
        {
            if (hp > 0)
            {
                // Each bolt removes one hp whatever its damage, unlike HurtByBullet, which
                // subtracts damage.
                hp--;
                boss.manager.P1.AddSuperBar(transform.position);
                if (hp <= 0)
                {
                    hp = 10;
                    DefeatFX();
                    aimPriority = -100000;
                    boss.SignalOmniDefeat();
                    boss.manager.AddPower(0.1f);
                    boss.manager.AddGlowOnEnemyDestroy();
                    boss.manager.sfx.PlayImpactA(sfxDestroy);
                    gameObject.SetActive(false);
                }
                else
                {
                    boss.SignalOmniHit();
                    FlashHurt(3);
                    shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                    // A hit that doesn't kill stalls the lunge: both speeds drop to 0 and the
                    // approach builds up again from rest.
                    approachSpeed = 0f;
                    burstSpeed = 0f;
                }
                b.Destroy();
            }
        }
        else if (collision.TryGetComponent<BoltSuper>(out BoltSuper bs))
        {
            if (hp > 0)
            {
                boss.manager.P1.AddSuperBar(transform.position);
                hp = 0;
                DefeatFX();
                FlashHurt(3);
                boss.SignalOmniDefeat();
                aimPriority = -100000;
                boss.manager.sfx.PlayImpactA(sfxDestroy);
                gameObject.SetActive(false);
                // A superbolt kill gives no power and gives the glow only for non-ultrashot bolts;
                // it sets hp to 0 rather than 10.
                if (!bs.isUltrashot)
                {
                    boss.manager.AddGlowOnEnemyDestroy();
                }
            }
        }
        else
        {
            // slashed allows one slash per reset; any collider without Bolt or BoltSuper is
            // checked for Savant.
            if (!slashed)
            {
                if (collision.TryGetComponent<Savant>(out Savant s))
                {
                    slashed = true;
                    anim.Play("upperbodySlash",0,0f);
                    s.CheckHurt(true);
                    // The body vanishes 0.5 of manager.deltatime after the slash.
                    vanishDelay = 0.5f;

                }
            }
        }
    }

    public void DefeatFX(float amount = 3f)
    {
        aimPriority = -100000;
        Vector2 pos = transform.position.XY();
        // The default amount of 3 places pieces at 0, 120 and 240 degrees, 0.25 out.
        for (int i = 0; i < amount; i++)
        {
            float angle = (360f / amount) * i;
            float angleA = angle + 15f.Slingr();
            float scaleA = 0.25f;
            Debris debris = boss.manager.CreateDebris(pos + Geom.ToVectorDeg(scaleA, angleA), boss.debris.RandomItem(), true, true);
            if (debris != null)
            {
                debris.SetVelocity(Geom.ToVectorDeg(0.1f + 0.05f.Random(), angleA));
            }
            boss.manager.SplodeFXBig(pos + Geom.ToVectorDeg(scaleA, angle), 0.8f);
        }
    }

    private void FlashHurt(int d)
    {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor", boss.manager.colorHurt);
    }

    private void Flash(int d)
    {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 1f);
        render.material.SetColor("_FlashColor", Color.white);
    }

    public void Appear(float attackDelay)
    {
        this.attackDelay = attackDelay;
        render.enabled = false;
        renderFadeA.enabled = true;
        renderFadeB.enabled = true;
    }

    public void Vanish()
    {
        // Five small bursts at random points up to 1 away. Ripples and bomb blasts also call this,
        // and it does not notify the boss.
        for (int i = 0; i < 5; i++)
        {
            boss.manager.SplodeFXSmall(transform.position.XY() + Geom.ToVectorDeg(1f.Random(), 360f.Random()));
        }

        aimPriority = -100000;
        gameObject.SetActive(false);
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public override int GetAimPriority()
    {
        return aimPriority;
    }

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

    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        // Idle bodies report not hurt. Once attacking this returns true even when hp is already 0,
        // but OnImpact is called only while hp is positive.
        if (!isAttack)
        {
            return false;
        }

        if (hp > 0)
        {
            hp -= damage;
            if (hp <= 0)
            {
                hp = 10;
                DefeatFX();
                boss.SignalOmniDefeat();
                aimPriority = -100000;
                boss.manager.AddPower(0.1f);
                boss.manager.AddGlowOnEnemyDestroy();
                boss.manager.sfx.PlayImpactA(sfxDestroy);
                gameObject.SetActive(false);
            }
            else
            {
                boss.SignalOmniHit();
                FlashHurt(3);
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                approachSpeed = 0f;
                burstSpeed = 0f;
            }
            bullet.OnImpact();
        }

        return true;
    }

    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if (!isAttack)
        {
            return;
        }

        if (hp > 0)
        {
            // An explosion kills an attacking body outright, whatever the damage.
            hp = 10;
            aimPriority = -100000;
            DefeatFX();
            boss.SignalOmniDefeat();
            boss.manager.AddPower(0.1f);
            boss.manager.AddGlowOnEnemyDestroy();
            boss.manager.sfx.PlayImpactA(sfxDestroy);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Bolt and savant contact are handled in OnTriggerStay2D instead.
    /// </summary>
    public override void Collide(Collider2D collision)
    {
        
    }
}
