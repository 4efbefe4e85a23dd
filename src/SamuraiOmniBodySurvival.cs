/*
 * Runs one body that telegraphs and then lunges for a BossSamuraiSurvival. Init must run before
 * Update, which reads the boss's manager. DoReset, Appear and SetTargetPos set up each attack.
 * Update counts attackDelay down while two fade copies flicker, then sets isAttack and shrinks
 * length toward 0. The sprite sits at the eased pos plus shake plus length along angle. Bolts,
 * super bolts, bullets and explosions hurt it only while isAttack is set, and each hit or defeat
 * is reported to the boss and its manager. A Savant contact instead plays a slash and schedules
 * Vanish.
 */
using UnityEngine;

public class SamuraiOmniBodySurvival : Aimable
{
    public SpriteRenderer render;
    public SpriteRenderer renderFadeA;
    public SpriteRenderer renderFadeB;
    public Animator anim;

    /// <summary>
    /// Offset of the sprite from pos along angle in degrees. It eases to 7.5 while waiting and
    /// shrinks toward 0 during the attack, which brings the body onto pos.
    /// </summary>
    public float angle;
    public float length;

    private float approachSpeed;

    public bool isAttack;

    private Vector2 pos;
    private Vector2 targetPos;

    private Shake shake;
    private Bounce bounce;

    [SerializeField]
    AudioClip sfxDestroy;

    private BossSamuraiSurvival boss;

    private int flashDelay;

    private float attackDelay;
    private float fadeTween;

    private float burstSpeed;

    private bool slashed;

    private float vanishDelay;

    void Awake()
    {
        shake = new Shake();
        bounce = new Bounce();
        attackDelay = 100f;
        fadeTween = NumExtensions.Random(2f);
    }
    public void DoReset(){
        hp = 3;
        slashed = false;
        vanishDelay = 0f;
        isAttack = false;
        anim.Play("upperbodyReady");
        attackDelay = 100f;
        fadeTween = NumExtensions.Random(2f);
        burstSpeed = 0f;
    }

    public void Init(BossSamuraiSurvival boss){
        this.boss = boss;
    }
    
    void Update()
    {
        boss.manager.GetTimeFactor();
        float tStep = boss.manager.tStep;

        // While a vanish is pending, Update returns early, so the body stops moving and the flash
        // countdown pauses until Vanish deactivates it.
        if(vanishDelay > 0f){
            vanishDelay -= boss.manager.deltatime;
            if(vanishDelay <= 0f){
                Vanish();
            }
            return;
        }

        if(isAttack){
            // Closing speed is burstSpeed plus approachSpeed, both scaled by tStep. burstSpeed is
            // 0.2 at the switch and eases to 0, while approachSpeed ramps toward 0.01.
            burstSpeed = burstSpeed.EaseTowards(0.1f * tStep, 0f);
            approachSpeed.Step(0.00035f * tStep, 0.01f);
            length.Step((approachSpeed + burstSpeed) * tStep, 0f);
        }else{
            length = length.EaseTowards(0.05f * tStep, 7.5f);

            attackDelay -= boss.manager.deltatime;
            // The switch happens once until DoReset clears isAttack: a 9-frame white flash, the
            // main sprite shown and the fade copies hidden.
            if(attackDelay <= 0f){
                isAttack = true;
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                bounce.SetBounce(BounceType.Soft);
                Flash(9);
                render.enabled = true;
                renderFadeA.enabled = false;
                renderFadeB.enabled = false;

                burstSpeed = 0.2f;
            }else{
                // fadeTween grows about 0.1 per frame plus jitter. The two copies' x offsets are
                // always opposite, so A at 0.12 puts B at -0.12.
                fadeTween += 0.1f + NumExtensions.Random(0.025f);
                renderFadeA.transform.localPosition = new Vector3(0.12f - 0.24f * Tween.EaseInOut(fadeTween), 0f);
                renderFadeB.transform.localPosition = new Vector3(-0.12f + 0.24f * Tween.EaseInOut(fadeTween), 0f);
                renderFadeA.flipX = render.flipX;
                renderFadeB.flipX = render.flipX;
            }
        }

        if(flashDelay > 0){
            flashDelay--;
            if(flashDelay <= 0){
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        pos = pos.EaseTowards(0.01f * tStep, targetPos);
        render.flipX = transform.position.x < targetPos.x;
        transform.position = pos + shake.offset + Geom.ToVectorDeg(length, angle);
        transform.localScale = bounce.scale;

        bounce.Update();
        shake.Update();

    }

    public void SetTargetPos(Vector2 p){
        targetPos = p;
    }

    /// <summary>
    /// Each Bolt takes 1, so three bolts defeat it. Lethal paths reset it to 3, except BoltSuper,
    /// which leaves 0 until DoReset.
    /// </summary>
    int hp = 3;

    private void OnTriggerStay2D(Collider2D collision) {
        if(!isAttack)return;

        Bolt bolt = collision.GetComponent<Bolt>();
        if(bolt != null){
            if(hp > 0){
                hp--;
                boss.manager.P1.AddSuperBar(transform.position, 0.1f);
                if(hp <= 0){
                    hp = 3;
                    DefeatFX(3f);
                    boss.SignalOmniDefeat();
                    boss.manager.AddPower(0.1f);
                    boss.manager.AddGlowOnEnemyDestroy();
                    boss.manager.sfx.PlayImpactA(sfxDestroy);

                    gameObject.SetActive(false);
                }else{
                    boss.SignalOmniHit();
                    FlashHurt(3);
                    shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                    // A surviving hit zeroes both speeds, so the lunge restarts from rest.
                    approachSpeed = 0f;
                    burstSpeed = 0f;
                }
                bolt.Destroy();
            }
            return;
        }

        // A super bolt defeats it at any hp but adds no power or glow.
        BoltSuper boltSuper = collision.GetComponent<BoltSuper>();
        if(boltSuper != null){
            if(hp > 0){
                boss.manager.P1.AddSuperBar(transform.position, 0.1f);
                hp = 0;
                DefeatFX(3f);
                FlashHurt(3);
                boss.SignalOmniDefeat();
                boss.manager.sfx.PlayImpactA(sfxDestroy);
                gameObject.SetActive(false);
            }
            return;
        }

        // A Savant triggers the slash only once per DoReset. The 0.5 vanishDelay runs down on
        // manager.deltatime.
        if(!slashed){
            Savant savant = collision.GetComponent<Savant>();
            if(savant != null){
                slashed = true;
                anim.Play("upperbodySlash", 0, 0f);
                savant.CheckHurt(true);
                vanishDelay = 0.5f;
                return;
            }
        }



    }


    /// <summary>
    /// Spreads amount bursts evenly, so 3 gives base angles 0, 120 and 240. Each debris adds
    /// NumExtensions.Slingr(15f) to its angle and flies along it, while the explosion keeps the
    /// base angle. A fractional amount rounds up, so 2.5 runs three times.
    /// </summary>
    public void DefeatFX(float amount = 3f){
        Vector2 center = transform.position.XY();
        for(int i = 0; i < amount;i++){
            float degrees = 360f / amount * i;
            float degreesAdd = degrees + NumExtensions.Slingr(15f);
            float fDist = 0.25f;
            Debris d = boss.manager.CreateDebris(center + Geom.ToVectorDeg(fDist, degreesAdd), boss.debris.RandomItem(), true, true, exp: 10);
            if (d != null)
            {
                d.SetVelocity(Geom.ToVectorDeg(0.1f + NumExtensions.Random(0.05f), degreesAdd));
            }
            boss.manager.SplodeFXBig(center + Geom.ToVectorDeg(fDist, degrees));
        }
    }

    /// <summary>
    /// Half-strength flash in the manager's hurt colour, where Flash is full white. Update clears
    /// either one after d frames.
    /// </summary>
    void FlashHurt(int d){
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor", boss.manager.colorHurt);
    }

    void Flash(int d){
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 1f);
        render.material.SetColor("_FlashColor", Color.white);
    }

    /// <summary>
    /// Begins the telegraph. The attack starts when attackDelay, counted in manager.deltatime, runs
    /// out.
    /// </summary>
    public void Appear(float attackDelay){
        this.attackDelay = attackDelay;
        render.enabled = false;
        renderFadeA.enabled = true;
        renderFadeB.enabled = true;
    }

    public void Vanish(){
        for(int i = 0; i < 5; i++){
            boss.manager.SplodeFXSmall(transform.position.XY() + Geom.ToVectorDeg(NumExtensions.Random(1f), NumExtensions.Random(360f)));
        }
        gameObject.SetActive(false);
    }

    public override Vector2 GetAimPos()
    {
        return Vector2.zero;
    }

    public override int GetAimPriority()
    {
        return -1000;
    }

    public override void SetGrabPos(Vector2 p)
    {
    }

    public override bool Grab(GrabChain chain)
    {
        return false;
    }

    public override void OnPickup(PlayerBase playable)
    {
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return false;
    }

    /// <summary>
    /// Counts only during the attack. Any drop to 0 or below runs the full defeat and resets hp to
    /// 3, and damage larger than hp is not carried over.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if(!isAttack)return false;
        if(hp > 0){
            hp -= damage;
            if(hp <= 0){
                hp = 3;
                DefeatFX(3f);
                boss.SignalOmniDefeat();
                boss.manager.AddPower(0.1f);
                boss.manager.AddGlowOnEnemyDestroy();
                boss.manager.sfx.PlayImpactA(sfxDestroy);

                gameObject.SetActive(false);
            }else{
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

    /// <summary>
    /// An explosion defeats it outright, whatever the damage.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if(!isAttack)return;
        if(hp > 0){
            hp = 3;
            DefeatFX(3f);
            boss.SignalOmniDefeat();
            boss.manager.AddPower(0.1f);
            boss.manager.AddGlowOnEnemyDestroy();
            boss.manager.sfx.PlayImpactA(sfxDestroy);

            gameObject.SetActive(false);
        }
    }

    public override void Collide(Collider2D collision)
    {
    }
}
