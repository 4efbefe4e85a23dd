/*
 * Handles hits on the endless boss's upper body, which passes damage on to the boss and goes
 * through three depletions of a 10-hit pool. The first two depletions, and any Savant contact,
 * call Split. Split hides the sprite, signals the boss and ignores trigger hits until
 * ArrivedAtDestination restores it. The third depletion spawns PreSplode and ends the upper slash.
 * Aim priority is 10000 only between an arrival and the next split or finish.
 */
using UnityEngine;


public class SamuraiUpperBody : Aimable
{
    public BossSamuraiEndless samurai;
    public SpriteRenderer render;
    public Animator anim;

    [SerializeField]
    SpriteRenderer fadePart1;
    [SerializeField]
    SpriteRenderer fadePart2;

    private int numPhase;

    private bool isSplit;

    public float movespeed;

    private int flashDelay;
    private Bounce bounce;

    [SerializeField]
    private CircleSplode PreSplode;

    void Awake()
    {
        bounce = new Bounce();
        bounce.bounceTick = 3;
    }
    /// <summary>
    /// Restores the pool and the phase count; isSplit, aimPriority and the sprites are left as they
    /// are.
    /// </summary>
    public void DoReset(){
        hp = 10;
        numPhase = 0;
    }

    void Update()
    {
        render.flipX = samurai.manager.P1.transform.position.x > transform.position.x;

        if(flashDelay > 0){
            flashDelay--;
            if(flashDelay <= 0){
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }
        bounce.Update();
        transform.localScale = bounce.bouncescale;
    }

    /// <summary>
    /// Hits left in the current phase. Each depletion resets it to 10 and adds 1 to numPhase.
    /// </summary>
    private int hp = 10;
    private int aimPriority = -100000;

    private void OnTriggerStay2D(Collider2D collision) {
        if(isSplit)return;

        Bolt bolt = collision.GetComponent<Bolt>();
        if(bolt != null){
            hp--;
            samurai.manager.P1.AddSuperBar(transform.position);
            // Damage is forwarded as Hurt(1), with dontDrop set first, only while the boss reports
            // more than 1 HP. At 1 or less the upper body still loses hp but the boss does not.
            if(samurai.GetHP() > 1f){
                samurai.dontDrop = true;
                samurai.Hurt(1);
            }
            if(hp <= 0){
                hp = 10;
                samurai.manager.AddPower(0.075f);
                samurai.manager.AddGlowOnEnemyDestroy();
                for(int i = 0; i < 5; i++){
                    samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
                }
                // numPhase values 1 and 2 split, while 3 and later spawn PreSplode and end the
                // slash. So 30 landed hits give split, split, finish. DoReset sets it back to 0.
                numPhase++;
                if(numPhase < 3){
                    Split(true);
                }else{
                    Instantiate(PreSplode, transform.position, Quaternion.identity);
                    samurai.EndUpperSlash();
                    aimPriority = -100000;
                }
                samurai.SignalOmniDefeat();
            }
            // Every bolt, lethal or not, flashes for 3 frames, multiplies movespeed by 0.65,
            // shakes the boss's upper part and signals a hit, after any Split above.
            Flash(3);
            movespeed *= 0.65f;
            samurai.shakeUpper.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
            samurai.SignalUpperHit();
            bolt.Destroy();
            return;
        }
        BoltSuper boltSuper = collision.GetComponent<BoltSuper>();
        // A super bolt skips the hit count and the boss damage. It advances a phase at once,
        // without power or glow.
        if(boltSuper != null){
            hp = 10;
            samurai.manager.P1.AddSuperBar(transform.position);
            for(int i = 0; i < 5; i++){
                samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
            }
            numPhase++;
            if(numPhase < 3){
                Split(true);
            }else{
                Instantiate(PreSplode, transform.position, Quaternion.identity);
                samurai.EndUpperSlash();
                aimPriority = -100000;
            }
            samurai.SignalOmniDefeat();

            Flash(3);
            movespeed *= 0.65f;
            return;
        }

        // A Savant contact hurts the Savant, forces a split without advancing numPhase, and halves
        // movespeed.
        Savant savant = collision.GetComponent<Savant>();
        if(savant != null){
            savant.CheckHurt(false);
            Split(true);
            movespeed *= 0.5f;
            return;
        }
    }

    /// <summary>
    /// isSplit blocks only trigger hits; HurtByBullet and HitByExplosion check hp, not isSplit.
    /// </summary>
    public void Split(bool playsfx)
    {
        fadePart1.enabled = true;
        fadePart2.enabled = true;
        render.enabled = false;
        aimPriority = -100000;
        samurai.SignalUpperSplit(playsfx);
        // isSplit blocks trigger hits until ArrivedAtDestination clears it.
        isSplit = true;
    }

    public void ArrivedAtDestination()
    {
        isSplit = false;
        aimPriority = 10000;
        fadePart1.enabled = false;
        fadePart2.enabled = false;
        render.enabled = true;
        bounce.BounceSoft();
        Flash(3);
    }

    void Flash(int frames){
        flashDelay = frames;
        render.material.SetFloat("_FlashAmount", 1f);
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public override int GetAimPriority()
    {
        return aimPriority;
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
    /// A bullet reduces hp by its full damage, but the boss takes Hurt(1) whatever the damage.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if(hp <= 0)return false;
        hp -= damage;
        if(samurai.GetHP() > 1f){
            samurai.dontDrop = true;
            samurai.Hurt(1);
        }
        if(hp <= 0){
            hp = 10;
            samurai.manager.AddPower(0.075f);
            samurai.manager.AddGlowOnEnemyDestroy();
            for(int i = 0; i < 5; i++){
                samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
            }
            numPhase++;
            if(numPhase < 3){
                Split(true);
            }else{
                Instantiate(PreSplode, transform.position, Quaternion.identity);
                samurai.EndUpperSlash();
                aimPriority = -100000;
            }
        samurai.SignalOmniDefeat();

        }
        Flash(3);
        movespeed *= 0.65f;
        samurai.shakeUpper.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
        samurai.SignalUpperHit();
        bullet.OnImpact();
        return true;
    }

    /// <summary>
    /// An explosion empties the pool at once and passes Hurt(10) to the boss when it has more than
    /// 1 HP. It then runs the same depletion and hit effects as a lethal bolt.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if(hp <= 0)return;
        hp = 0;
        if(samurai.GetHP() > 1f){
            samurai.dontDrop = true;
            samurai.Hurt(10);
        }
        if(hp <= 0){
            hp = 10;
            samurai.manager.AddPower(0.075f);
            samurai.manager.AddGlowOnEnemyDestroy();
            for(int i = 0; i < 5; i++){
                samurai.manager.CreateDebris(transform.position, samurai.debris.RandomItem(), true, true, exp: 10);
            }
            numPhase++;
            if(numPhase < 3){
                Split(true);
            }else{
                Instantiate(PreSplode, transform.position, Quaternion.identity);
                samurai.EndUpperSlash();
                aimPriority = -100000;
            }
        samurai.SignalOmniDefeat();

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
