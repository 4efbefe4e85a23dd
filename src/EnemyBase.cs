/*
 * Base enemy behaviour: damage arrives through bolts, super bolts, bullets, explosions, ripples,
 * splodes, asteroids and pickups, and nearly every kill goes through Defeat. Defeat chooses a
 * death sound and awards power, points or combo progress according to Manager.isClassic. It then
 * calls DestroyEnemy to leave the cluster and the aim list and to deactivate or destroy the
 * object. Each frame BaseUpdate decays shake, draws the enemy at pos plus shakeOffset, applies the
 * bounce scale and runs timers. Manager and cluster are used without null checks, so set them
 * (InitEnemy) before any update or hit.
 */
using UnityEngine;

public class EnemyBase : Aimable
{
    protected float spawnFactor;

    /// <summary>
    /// When false, Collide, HurtByBullet and HitByExplosion ignore the hit; ripples, splodes,
    /// asteroids and pickups do not check it.
    /// </summary>
    public bool Hurtable = true;
    [HideInInspector]
    public float canHurtDelay = 0.5f;

    public int enemyIndex;
    public int HP;
    [HideInInspector] public GameManager Manager;
    /// <summary>
    /// Logical position; BaseUpdate writes it plus shakeOffset to the transform every frame, so
    /// move the enemy with SetPos rather than the transform.
    /// </summary>
    protected Vector2 pos;
    /// <summary>
    /// shake is the remaining amplitude per axis, shakeOffset the signed displacement now applied,
    /// shakeDecay the amount removed every third tick.
    /// </summary>
    protected Vector2 shake;
    protected Vector2 shakeOffset;
    protected Vector2 shakeDecay;
    [HideInInspector] public Vector2 posSpecial;
    public bool isBig;
    /// <summary>
    /// Counted down by Manager.tStep; when it crosses zero the material's _FlashAmount is cleared.
    /// </summary>
    protected float flashDelay;

    [SerializeField] protected Sprite[] DebrisSprites;

    [SerializeField] protected SpriteRenderer render;
    [SerializeField] protected Animator anim;

    public float specialFactor;

    [SerializeField] public int hitBonus = 1;
    public float ChargeAmount = 0.03f;
    public int score = 50;
    protected bool PlayDeathSFX = true;

    protected EnemyCluster cluster;
    public bool isdead { get; protected set; }
    public Bounce bounce { get; protected set; }
    public bool HurtPlayer = true;
    public bool DefeatOnPlayerImpact = true;
    public bool NoPoints;
    public bool NoPower;
    [SerializeField]
    private bool CanBeGrabbed = true;
    public bool isGrabbed { get; protected set; }

    protected float animspeed = 1;
    /// <summary>
    /// -9999 means no direction is known; FXDefeat only gives debris a velocity when this is
    /// greater than that.
    /// </summary>
    protected float hitAngle = -9999;

    [SerializeField] protected float volImpact = 1;
    [SerializeField] protected float volDeath = 1;
    [SerializeField] protected float pitchImpact = 1;
    [SerializeField] protected float pitchDeath = 1.2f;

    public AudioClip[] sfxHits;
    public AudioClip[] sfxDeath;
    public AudioClip[] sfxPowerDeath;
    protected bool noHitSFX = false;
    bool noDeathSFX = false;
    bool noPowerHitSFX = false;
    protected bool powerdeath = false;
    protected bool IsGolden = false;

    /// <summary>
    /// hitBolt is set in Collide just before HitByBolt reads its tail; hitBoltSuper steers Defeat's
    /// power and volley handling and FXDefeat's debris angle.
    /// </summary>
    protected Bolt hitBolt;
    protected BoltSuper hitBoltSuper;

    [SerializeField] private int aimPriority;
    public bool IsPooled;
    public int LVL { get; protected set; }

    public override int GetAimPriority()
    {
        return aimPriority;
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return CanBeGrabbed;
    }

    public void SetCanBeGrabbed(bool canBeGrabbed)
    {
        CanBeGrabbed = canBeGrabbed;
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public virtual void Awake()
    {
        // Cache whether each sound array is empty so hit and death sounds fall back to the
        // manager's general sounds.
        noHitSFX = sfxHits == null || sfxHits.Length == 0;
        noDeathSFX = sfxDeath == null || sfxDeath.Length == 0;
        noPowerHitSFX = sfxPowerDeath == null || sfxPowerDeath.Length == 0;
        bounce = new Bounce();
    }

    public virtual void Start()
    {
        
    }

    /// <summary>
    /// Joining the cluster also adds the enemy to the manager's aim list and, in classic mode with
    /// a cluster ID other than -1, raises its max hit count; hitBonus is added to
    /// Manager.DEBUG_MAXHit.
    /// </summary>
    public void InitEnemy(GameManager manager, EnemyCluster cluster)
    {
        isGrabbed = false;
        Manager = manager;
        this.cluster = cluster;
        cluster.AddEnemy(this);
        Manager.DEBUG_MAXHit += hitBonus;
    }

    public void SetManager(GameManager manager)
    {
        Manager = manager;
    }

    public void SetCluster(EnemyCluster cluster)
    {
        this.cluster = cluster;
        cluster.AddEnemy(this);
    }

    public virtual void StartSpawn()
    {

    }

    public virtual void UpdateSpawn()
    {

    }

    public virtual void Update()
    {
        BaseUpdate();
    }

    /// <summary>
    /// Shake is updated before positioning so the transform uses this frame's offset; every step
    /// dereferences Manager.
    /// </summary>
    protected void BaseUpdate()
    {
        UpdateShake();
        UpdatePositioning();
        UpdateBounceScale();
        UpdateSpawn();

        canHurtDelay -= Manager.deltatime;

        if (flashDelay > 0)
        {
            flashDelay -= Manager.tStep;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0);
            }
        }
        // Recomputed every frame, so a change to either the SetAnimSpeed multiplier or Manager.tg
        // takes effect at once.
        anim.speed = animspeed * Manager.tg;
    }

    protected virtual void UpdateBounceScale()
    {
        bounce.Update();
        transform.localScale = bounce.scale;
    }

    protected virtual void UpdatePositioning()
    {
        this.transform.position = pos + shakeOffset;
    }

    public void SetAnimSpeed(float spd)
    {
        animspeed = spd;
    }

    /// <summary>
    /// On every third tick each axis with amplitude left loses its decay and the offset flips to
    /// the other side at the new amplitude. Example: SetShake(0.06, 0.06) starting at +0.06 goes
    /// -0.05, +0.04, -0.03, +0.02, -0.01, then is snapped to 0 once the amplitude reaches zero or
    /// below.
    /// </summary>
    public void UpdateShake()
    {
        if (Manager.tick % 3 == 0 && shake.x > 0)
        {
            shake.x -= shakeDecay.x;
            if (shake.x <= 0)
            {
                shake.x = 0;
                shakeOffset.x = 0;
            }
            else
            {
                if (shakeOffset.x > 0)
                {
                    shakeOffset.x = -shake.x;
                }
                else
                {
                    shakeOffset.x = shake.x;
                }
            }
        }

        if (Manager.tick % 3 == 0 && shake.y > 0)
        {
            shake.y -= shakeDecay.y;
            if (shake.y <= 0)
            {
                shake.y = 0;
                shakeOffset.y = 0;
            }
            else
            {
                if (shakeOffset.y > 0)
                {
                    shakeOffset.y = -shake.y;
                }
                else
                {
                    shakeOffset.y = shake.y;
                }
            }
        }
    }

    /// <summary>
    /// Both axes start at full amplitude; with random, each axis independently has a 50% chance
    /// (Random.Range(0, 100) &lt; 50) of starting on the negative side.
    /// </summary>
    public void SetShake(float x, float y, float decay = 0.01f, bool random = true)
    {
        shake = new Vector2(x, y);
        shakeOffset = new Vector2(x, y);

        if (random)
        {
            int rand = Random.Range(0, 100);

            if (rand < 50)
            {
                shakeOffset.x = -x;
            }

            rand = Random.Range(0, 100);

            if (rand < 50)
            {
                shakeOffset.y = -y;
            }
        }

        shakeDecay = new Vector2(decay, decay);
    }

    /// <summary>
    /// A lethal Bolt hit goes straight to Defeat without destroying the bolt here; a non-lethal one
    /// runs HitByBolt and destroys the bolt. A BoltSuper ignores HP: it sets powerdeath so Defeat
    /// picks the power death sound, and HitBySuperBolt defeats by default.
    /// </summary>
    public override void Collide(Collider2D collision)
    {
        if (HP <= 0 || !Hurtable)
        {
            return;
        }
        if (collision.TryGetComponent(out Bolt bolt))
        {
            FXHit();
            DecreaseHP(bolt.GetDamage());
            hitBolt = bolt;
            if (HP <= 0)
            {
                Defeat();
            }
            else
            {
                HitByBolt();
                bolt.Destroy(true);
            }
        }
        else if (collision.TryGetComponent(out BoltSuper superBolt))
        {
            if (!isdead)
            {
                powerdeath = true;
                hitBoltSuper = superBolt;
                superBolt.OnHit(1);
                HitBySuperBolt(superBolt);
            }
        }
    }

    /// <summary>
    /// Returns whether damage was applied. On a lethal hit the bullet is told of the kill with
    /// hitBonus before Defeat; hit effects and HitByBullet only run when the enemy survives.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if (HP <= 0 || !Hurtable)
        {
            return false;
        }

        DecreaseHP(damage);

        if (HP <= 0)
        {
            bullet.OnDefeatEnemy(hitBonus);
            Defeat();
        }
        else
        {
            FXHit();
            HitByBullet(bullet);
        }

        return true;
    }

    public virtual void DecreaseHP(int value)
    {
        HP -= value;
    }

    /// <summary>
    /// Checks only Hurtable, not HP. A lethal blast records the angle from the blast to the enemy
    /// so defeat debris flies away from it.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if (!Hurtable)
        {
            return;
        }
        DecreaseHP(damage);
        if (HP <= 0)
        {
            SetHitAngle(Geom.DegAngle(hitpos, transform.position));
            specialShot.OnDefeatEnemy(hitBonus);
            Defeat();
        }
        else
        {
            FXHit();
        }
    }

    public void Flash(int delay)
    {
        // All flash methods share this timer, so a new flash replaces the time left on an earlier
        // one.
        flashDelay = delay;
        render.material.SetColor("_FlashColor", Color.white);
        render.material.SetFloat("_FlashAmount", 1);
    }

    public void FlashColor(int delay, Color color, float amount = 1f)
    {
        flashDelay = delay;
        render.material.SetColor("_FlashColor", color);
        render.material.SetFloat("_FlashAmount", amount);
    }

    public void FlashHurt(int delay)
    {
        flashDelay = delay;
        render.material.SetColor("_FlashColor", new Color(1, 0.15f, 0));
        render.material.SetFloat("_FlashAmount", 0.5f);
    }

    /// <summary>
    /// Rewards the player with a classic hit replenish in classic mode, otherwise super bar. The
    /// hit effect goes 0.24 units from pos toward hitBolt.TailPos[12] plus up to 0.06 of random
    /// jitter, so hitBolt must be set with at least 13 tail points. With noGravity the debris
    /// floats and fades instead of falling.
    /// </summary>
    public virtual void HitByBolt(bool noGravity = false)
    {
        PlayHitSFX();
        if (Manager.isClassic)
        {
            Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID, false);

        }
        else
        {
            Manager.P1.AddSuperBar(transform.position);
        }
        float angle = Geom.DegAngle(pos, hitBolt.TailPos[12]);

        Manager.HitFX(pos + Geom.ToVectorDeg(0.24f, angle) + Geom.ToVectorDeg(0.06f, UnityEngine.Random.Range(0, 360f)));
        if (DebrisSprites.Length > 0)
        {
            Debris deb = Manager.CreateDebris(transform.position, DebrisSprites.RandomItem(), true, false);
            if (deb != null && noGravity)
            {
                deb.SetGravity(0);
                deb.SetFade(Random.Range(0.005f, 0.01f));
                deb.SetVelocity(Geom.ToVectorDeg(Random.Range(0.03f, 0.05f), Random.Range(0f, 360f)));
            }
        }
    }

    public virtual void HitByBullet(BulletBase bullet, bool noGravity = false)
    {
        PlayHitSFX();
        if (Manager.isClassic)
        {
            Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID, false);

        }
        else
        {
            Manager.P1.AddSuperBar(transform.position);
        }
        float angle = Geom.DegAngle(pos, bullet.transform.position);

        Manager.HitFX(pos + Geom.ToVectorDeg(0.24f, angle) + Geom.ToVectorDeg(0.06f, UnityEngine.Random.Range(0, 360f)));
        if (DebrisSprites.Length > 0)
        {
            Debris deb = Manager.CreateDebris(transform.position, DebrisSprites.RandomItem(), true, false);
            if (deb != null && noGravity)
            {
                deb.SetGravity(0);
                deb.SetFade(Random.Range(0.005f, 0.01f));
                deb.SetVelocity(Geom.ToVectorDeg(Random.Range(0.03f, 0.05f), Random.Range(0f, 360f)));
            }
        }
    }

    public virtual void HitBySuperBolt(BoltSuper superbolt)
    {
        Defeat();
    }

    protected virtual void PlayHitSFX()
    {
        if (noHitSFX)
        {
            Manager.sfx.PlayEnemyHit(volImpact, pitchImpact);
        }
        else
        {
            Manager.sfx.PlayImpactA(sfxHits.RandomItem(), volImpact, pitchImpact);
        }
    }

    /// <summary>
    /// isGrabbed makes ripples, splodes and asteroids ignore the enemy and speeds up its defeat
    /// debris.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        if (!CanBeGrabbed)
        {
            return false;
        }
        isGrabbed = true;
        return true;
    }

    /// <summary>
    /// Twig pickups use PickupDefeat. Otherwise ChargeAmount is doubled for the one Defeat call, so
    /// AddPower gets twice the charge (0.03 becomes 0.06), then restored. This has no effect if
    /// NoPower is set or a super bolt hit the enemy. Debris aims away from the player with
    /// NumExtensions.Slingr(45f) added.
    /// </summary>
    public override void OnPickup(PlayerBase player)
    {
        if (player.playableType == PlayableType.Twig)
        {
            PickupDefeat();
            return;
        }
        float baseCharge = ChargeAmount;
        ChargeAmount *= 2f;
        SetHitAngle(Geom.DegAngle(Manager.P1.transform.position, transform.position) + NumExtensions.Slingr(45f));
        Defeat();
        ChargeAmount = baseCharge;
    }

    public override void SetGrabPos(Vector2 p)
    {
        SetPos(p);
    }

    /// <summary>
    /// isdead makes repeat calls return at once. Sound priority is golden, then power death, then
    /// normal; power and normal fall back to general sounds when their arrays are empty. A super
    /// bolt kill skips AddPower and adds glow unless it was an ultrashot; otherwise power and glow
    /// are added unless NoPower. OnDefeat runs before the enemy leaves its cluster and the aim
    /// list.
    /// </summary>
    public virtual void Defeat()
    {
        if (isdead)
        {
            return;
        }
        HP = 0;
        isdead = true;

        FXDefeat();

        if (PlayDeathSFX)
        {
            if(IsGolden)
            {
                Manager.sfx.PlayOneShot(sfxPowerDeath.RandomItem(), 1f);
                Manager.sfx.DuckPowerSFX();
            }
            else if (powerdeath)
            {
                if (noPowerHitSFX)
                {
                    Manager.sfx.PlayPowerDeathGeneral(volDeath, pitchDeath);
                }
                else
                {
                    Manager.sfx.PlayPowerDeath(sfxPowerDeath.RandomItem(), volDeath, pitchDeath);
                }
            }
            else
            {
                if (noDeathSFX)
                {
                    Manager.sfx.PlayEnemyDefeatGeneral(1f, 1.2f + Random.Range(0, 0.1f));
                }
                else
                {
                    Manager.sfx.PlayEnemyDefeat(sfxDeath, volDeath, pitchDeath + Random.Range(0, 0.1f));
                }
            }
        }

        // -1 unless a super bolt was involved; only passed to AddSuperHit.
        int volleyID = -1;

        if (hitBoltSuper != null)
        {
            volleyID = hitBoltSuper.volleyID;
            if (!hitBoltSuper.isUltrashot)
            {
                Manager.AddGlowOnEnemyDestroy();
            }
        }
        else if(!NoPower)
        {
            Manager.AddPower(ChargeAmount);
            Manager.AddGlowOnEnemyDestroy();
        }

        if (!NoPoints)
        {
            // Classic kills in cluster ID -1 add no combo hit but still score, with no score
            // popup.
            if (Manager.isClassic)
            {
                if (cluster.clusterID != -1)
                {
                    AddClassicHit();
                }
                int points = Manager.CalculatePoints(score);
                Manager.master.AddPoints(points);
            }
            else
            {
                if (Manager.isClassic)
                {
                    Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID);

                }
                else
                {
                    Manager.P1.AddSuperHit(transform.position, volleyID, hitBonus);
                }

                int points = Manager.CalculatePoints(score);
                Manager.ScoreFX(pos, points);
                Manager.master.AddPoints(points);
            }
        }
        else
        {
            // Unscored classic kills break the cluster's combo; enemies with cluster ID -1
            // replenish instead.
            if (Manager.isClassic)
            {
                if (cluster.clusterID != -1)
                {
                    Manager.FailHitComboClassic(cluster.clusterID);
                }
                else
                {
                    Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID);
                }
            }
            else
            {
                Manager.P1.AddSuperBar(transform.position);
            }
        }
        OnDefeat();
        DestroyEnemy();
    }

    public virtual void OnDefeat() { }

    protected virtual void AddClassicHit()
    {
        Manager.AddClassicHit(transform.position, cluster.clusterID, hitBonus, false);
    }

    /// <summary>
    /// No defeat FX, sounds, power, OnDefeat or combo handling here: only points (unless NoPoints),
    /// the super bar and removal.
    /// </summary>
    public virtual void PickupDefeat()
    {
        if (isdead)
        {
            return;
        }
        HP = 0;
        isdead = true;

        if (!NoPoints)
        {
            int points = Manager.CalculatePoints(score);
            Manager.ScoreFX(pos, points);
            Manager.master.AddPoints(points);
        }

        Manager.P1.AddSuperBar(transform.position);

        DestroyEnemy();
    }

    public void SetPos(Vector2 p)
    {
        pos = p;
    }

    public Vector2 GetPos()
    {
        return pos;
    }

    public void Flip(bool flip)
    {
        render.flipX = flip;
    }

    public bool IsFlipped()
    {
        return render.flipX;
    }

    public virtual void SetLVL(int lvl)
    {
        LVL = lvl;
    }

    public virtual void FXHit()
    {
        SetShake(0.06f, 0.06f);
        FlashHurt(7);
    }

    /// <summary>
    /// When points are awarded and debris sprites exist, spawns three pieces 0.16 to 0.4 units from
    /// pos around hitAngle plus NumExtensions.Slingr(25f); a super bolt's angle overrides hitAngle.
    /// Pieces get velocity and smoke only when an angle is known, and grabbed enemies throw them
    /// faster with exp 20. The big explosion effect always plays.
    /// </summary>
    public virtual void FXDefeat(bool noGravity = false)
    {
        if (!NoPoints)
        {
            if (DebrisSprites.Length > 0)
            {
                if (hitBoltSuper != null)
                {
                    hitAngle = hitBoltSuper.GetAngle();
                }
                for (int i = 0; i < 3; i++)
                {
                    float angle = hitAngle + NumExtensions.Slingr(25f);
                    Debris deb = Manager.CreateDebris(pos + Geom.ToVectorDeg(Random.Range(0.16f, 0.4f), angle), DebrisSprites.RandomItem(), true, true);
                    if (deb != null)
                    {
                        if (isGrabbed)
                        {
                            deb.exp = 20f;
                        }
                        if (hitAngle > -9999)
                        {
                            if (isGrabbed)
                            {
                                deb.SetVelocity(Geom.ToVectorDeg(Random.Range(0.09f, 0.25f), angle));
                            }
                            else
                            {
                                deb.SetVelocity(Geom.ToVectorDeg(Random.Range(0.09f, 0.12f), angle));
                            }
                            deb.SetSmokeIntervalTime(0.01f);
                            deb.SetSmokeDelay(0.05f);
                        }
                        if (noGravity)
                        {
                            deb.SetGravity(0);
                            deb.SetFade(Random.Range(0.005f, 0.01f));
                        }
                    }
                }
            }
        }
        Manager.SplodeFXBig(transform.position, 0.6f, 0.8f);
    }

    public void SetHitAngle(float angle)
    {
        hitAngle = angle;
    }

    /// <summary>
    /// Ignored for dead or grabbed enemies. A ripple without points sets NoPoints, which stays set
    /// until PoolReset.
    /// </summary>
    public virtual void HitByRipple(RippleEffect ripple)
    {
        if (isdead || HP <= 0 || isGrabbed)
        {
            return;
        }
        if (!ripple.AwardPoints)
        {
            NoPoints = true;
        }

        SetHitAngle(Geom.DegAngle(ripple.transform.position, transform.position));
        Defeat();
    }

    public virtual void HitBySplode(Vector2 hitPos, bool AwardPoints = true)
    {
        if (isdead || HP <= 0 || isGrabbed)
        {
            return;
        }
        if (!AwardPoints)
        {
            NoPoints = true;
        }

        SetHitAngle(Geom.DegAngle(hitPos, transform.position));
        Defeat();
    }

    /// <summary>
    /// Revives a pooled enemy with HP 1 and default flags and adds it back to the aim list; pos,
    /// cluster, hitAngle, powerdeath and PlayDeathSFX keep their earlier values.
    /// </summary>
    public virtual void PoolReset()
    {
        NoPoints = false;
        NoPower = false;
        isdead = false;
        isGrabbed = false;
        hitBoltSuper = null;
        canHurtDelay = 0.5f;
        Hurtable = true;
        HurtPlayer = true;
        HP = 1;
        Manager.AddAimable(this);
    }

    /// <summary>
    /// Leaves the cluster first, which destroys the cluster if this was its last enemy, then the
    /// aim list. Pooled enemies are deactivated with HurtPlayer off; others are destroyed.
    /// </summary>
    public void DestroyEnemy()
    {
        if (cluster != null)
        {
            cluster.RemoveEnemy(this);
        }

        Manager.RemoveAimable(this);
        if (IsPooled)
        {
            HurtPlayer = false;
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Acts only after the grace timer ends and when not grabbed. Disables power and Defeat's own
    /// death sound, plays a power death clip instead, and adds glow to the player before defeating.
    /// </summary>
    public void CollideWithAsteroid(Asteroid asteroid)
    {
        if (canHurtDelay <= 0 && !isGrabbed)
        {
            NoPower = true;
            hitAngle = Geom.DegAngle(asteroid.transform.position, transform.position);
            PlayDeathSFX = false;
            Manager.sfx.PlayEnemyDefeatSingle(sfxPowerDeath.RandomItem(), 1f, 1f);
            Manager.Level.PlayerSavant.AddGlow(0.025f, true);
            Defeat();
        }
    }

    public virtual void Attack()
    {

    }

    public bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Does nothing outside classic mode or for cluster ID -1.
    /// </summary>
    public void FailClassicCombo()
    {
        if (Manager.isClassic && cluster.clusterID != -1)
        {
            Manager.FailHitComboClassic(cluster.clusterID);
        }
    }

    public virtual void SetColor(Color color)
    {
        render.color = color;
    }
}
