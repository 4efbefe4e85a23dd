/*
 * Drives the survival boss's upper body, which chases the player. When its 5-hit pool runs out or
 * a Savant touches it, it splits and travels to a new point. Split records posA, picks posB and
 * zeroes moveFactor. Update then eases pos from posA to posB while the two fade parts spread
 * sideways, and calls ArrivedAtDestination at the end, which reopens trigger hits and resumes the
 * chase. Hits report to the samurai boss for damage, shake and split signals.
 */
using UnityEngine;


public class SamuraiUpperBodySurvival : Aimable
{
    public BossSamuraiSurvival samurai;
    public SpriteRenderer render;
    public Animator anim;



    [SerializeField]
    SpriteRenderer fadePart1;
    [SerializeField]
    SpriteRenderer fadePart2;

    private bool phase;

    [HideInInspector]
    public float movespeed;
    [HideInInspector]
    public float moveFactor;

    private int hp = 5;

    /// <summary>
    /// posA is where the split began, and posB is a point 6 units from the origin chosen by Split.
    /// </summary>
    [HideInInspector]
    public Vector2 posA, posB;

    private int flashDelay;
    private Bounce bounce;

    [SerializeField]
    private CircleSplode PreSplode;

    public Vector2 pos;

    private Shake shake;

    void Awake()
    {
        bounce = new Bounce();
        bounce.bounceTick = 3;
        shake = new Shake();
    }

    /// <summary>
    /// Copies the placed position into pos; without it, pos starts at zero. A fresh instance has
    /// moveFactor 0, so Update first runs the travel branch with whatever posA and posB hold.
    /// </summary>
    public void Init(){
        pos = transform.position;
    }
    void Update()
    {
        float tStep = samurai.manager.tStep;
        render.flipX = samurai.manager.P1.transform.position.x > transform.position.x;

        if(flashDelay > 0){
            flashDelay--;
            if(flashDelay <= 0){
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }
        if(moveFactor < 1f)
        {
            // At tStep 1, moveFactor rises 0.035 per frame, so a trip takes about 29 frames. The
            // fade parts sit perpendicular to the travel direction, 3 units times
            // EaseOut(moveFactor * 2) out on either side.
            moveFactor.Step(0.035f * tStep, 1f);

            pos = posA + (posB - posA) * Tween.EaseInOut(moveFactor);

            float preAngle = Geom.Direction(posA, posB) * Mathf.Rad2Deg;
            fadePart1.transform.position = pos + Geom.ToVectorDeg(3f * Tween.EaseOut(moveFactor * 2f), preAngle + 90f);
            fadePart2.transform.position = pos + Geom.ToVectorDeg(3f * Tween.EaseOut(moveFactor * 2f), preAngle - 90f);

            if(moveFactor >= 1f){
                ArrivedAtDestination();
            }
        }else{
            // Chase speed steps by 0.001 per tStep toward 0.05. Hits multiply it down, so the
            // chase slows after damage.
            movespeed.Step(0.001f * tStep, 0.05f);
            pos = Vector2.MoveTowards(pos, samurai.manager.P1.transform.position, movespeed * tStep);
        }


        bounce.Update();
        transform.localScale = bounce.bouncescale;
        transform.position = pos + shake.offset;
    }

    /// <summary>
    /// Refills hp and stops the chase but leaves phase and moveFactor alone.
    /// </summary>
    public void DoReset(){
        hp = 5;
        movespeed = 0f;
    }

    private void OnTriggerStay2D(Collider2D collision) {
        if(phase)return;

        Bolt bolt = collision.GetComponent<Bolt>();
        if(bolt != null){
            hp--;
            samurai.manager.P1.AddSuperBar(transform.position);
            // A bolt passes Hurt(1) to the boss only while the boss has more than 1 HP.
            // HurtByBullet and HitByExplosion do not damage the boss.
            if(samurai.GetHP() > 1f){
                samurai.Hurt(1);
            }
            if(hp <= 0){
                hp = 5;
                samurai.manager.AddPower(0.1f);
                samurai.manager.AddGlowOnEnemyDestroy();
                for(int i = 0; i < 5; i++){
                    samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
                }
                Split(true, -100000f);
                samurai.SignalUpperDefeat();
            }
            Flash(3);
            movespeed *= 0.65f;
            samurai.shakeUpper.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
            samurai.SignalUpperHit();
            bolt.Destroy();
            return;
        }
        BoltSuper boltSuper = collision.GetComponent<BoltSuper>();
        // A super bolt splits at once, whatever hp is left. The glow is skipped for ultrashots,
        // and no power is added.
        if(boltSuper != null){
            hp = 5;
            samurai.manager.P1.AddSuperBar(transform.position);
            for(int i = 0; i < 5; i++){
                samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
            }
            if(!boltSuper.isUltrashot){
                samurai.manager.AddGlowOnEnemyDestroy();
            }
            Split(true, -100000f);
            samurai.SignalUpperDefeat();

            Flash(3);
            movespeed *= 0.65f;
            return;
        }

        Savant savant = collision.GetComponent<Savant>();
        if(savant != null){
            savant.CheckHurt(false);
            Split(false, -100000f);
            movespeed *= 0.5f;
            return;
        }
    }

    /// <summary>
    /// A forceDirection of -100000 means no forced angle, and every caller here passes it. posB
    /// then lies 6 units from the origin, at the angle from this body to the player, turned by
    /// NumExtensions.Slingr(90f) degrees. Geom.Direction is in radians, hence the Deg2Rad
    /// conversion.
    /// </summary>
    public void Split(bool playsfx, float forceDirection = -100000f)
    {
        fadePart1.enabled = true;
        fadePart2.enabled = true;
        render.enabled = false;
        moveFactor = 0f;


        posA = pos;
        if(forceDirection > -100000f){
            posB = Geom.ToVectorDeg(6f, forceDirection);
        }else{
            float dir = Geom.Direction(transform.position, samurai.manager.P1.transform.position);
            float randomTurn = NumExtensions.Slingr(90f) * Mathf.Deg2Rad;
            posB = Geom.ToVector(6f, dir + randomTurn);
        }



        phase = true;
        samurai.SignalUpperSplit(playsfx);
    }

    public void SignalSplit(){

    }

    public void ArrivedAtDestination()
    {
        phase = false;
        fadePart1.enabled = false;
        fadePart2.enabled = false;
        render.enabled = true;
        bounce.BounceSoft();
        Flash(3);
    }

    void Flash(int d){
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 1f);
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public override int GetAimPriority()
    {
        return -1000;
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

    /// <summary>
    /// A lethal bullet gives 0.075 power, against 0.1 for a lethal bolt; the boss itself takes no
    /// damage here.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if(hp <= 0)return false;
        hp -= damage;

        if(hp <= 0){
            hp = 5;
            samurai.manager.AddPower(0.075f);
            samurai.manager.AddGlowOnEnemyDestroy();
            for(int i = 0; i < 5; i++){
                samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
            }
            Split(true, -100000f);
            samurai.SignalUpperDefeat();
        }
        Flash(3);
        movespeed *= 0.65f;
        samurai.shakeUpper.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
        samurai.SignalUpperHit();
        bullet.OnImpact();
        return true;
    }

    /// <summary>
    /// An explosion drops hp to 0 whatever the damage and runs the full defeat.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if(hp <= 0)return;
        hp = 0;

        if(hp <= 0){
            hp = 5;
            samurai.manager.AddPower(0.075f);
            samurai.manager.AddGlowOnEnemyDestroy();
            for(int i = 0; i < 5; i++){
                samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
            }
            Split(true, -100000f);
            samurai.SignalUpperDefeat();
        }
        Flash(3);
        movespeed *= 0.65f;
        samurai.shakeUpper.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
        samurai.SignalUpperHit();
    }

    public override void Collide(Collider2D collision)
    {
    }
}
