/*
 * Bomb enemy that sits still until its wake delay runs out, then opens and steers toward player
 * P1, exploding when shot, touched or picked up. Init must run before the first Update because the
 * manager is read every frame, and it registers the bomb as aimable; the private Destroy
 * unregisters it. Defeat is the one explosion path: it spawns debris, may grant power, damages
 * enemies and bosses in range and chain-detonates nearby bombs one level deep. pos holds the
 * logical position, and transform receives pos plus the shake offset each frame.
 */
using UnityEngine;

public class SamuraiBomb : Aimable
{
    public int HP = 1;
    public float ChargeAmount = 0.03f;
    public bool isdead { get; protected set; }

    private GameManager manager;
    private LevelManagerBase level;
    [SerializeField] private EffectAnim Prefab_DestroyEffect;
    private Vector2 pos;
    private Vector2 posTarget, posOrig;
    private Vector2 velocity;
    public bool isGrabbed;
    private Shake shake;
    private Bounce bounce;
    protected int flashDelay;
    [SerializeField] private SpriteRenderer render;
    [SerializeField] private Animator anim;
    [SerializeField] private Sprite[] debrisSprites;
    private bool isMoving;
    private float spawnFactor = 1f, rotateShake;
    /// <summary>
    /// movedelay is a further wait, in manager.deltatime, between opening and the first step of
    /// movement.
    /// </summary>
    private float animspeed = 1f, wakeDelay = 2f,rotateOffset, movedelay = 1f;
    private int ticks;
    [SerializeField] private AudioClip[] sfxHits;
    [SerializeField] private AudioClip sfxDestroy;
    private int hitIndex;
    private bool hitBySuperbolt;
    public bool NoPoints;
    private Color bombColor = Color.white;

    private void Awake()
    {
        pos = transform.position;
        shake = new Shake();
        bounce = new Bounce();
    }

    public void Init(GameManager manager, LevelManagerBase level)
    {
        this.manager = manager;
        this.level = level;
        manager.AddAimable(this);
        // A faint continuous shake; a bolt hit later replaces it with a stronger one.
        shake.SetShake(0.03f, 0.03f, false, 0.01f, 0.01f);
    }

    public void SetWakeDelay(float w)
    {
        wakeDelay = w;
    }

    public void Flip(bool flip)
    {
        render.flipX = flip;
    }

    private void Update()
    {
        float factor = manager.GetTimeFactor();
        float timeScale = Time.timeScale;
        transform.position = pos + shake.offset;
        shake.Update();
        transform.localScale = bounce.scale;
        bounce.Update();

        if (wakeDelay > 0f)
        {
            // Counts down in time scaled by the game's time factor; opening happens once, on the
            // frame it crosses 0.
            wakeDelay -= Time.deltaTime * factor;
            if (wakeDelay <= 0f)
            {
                anim.Play("bombOpen", 0, 0f);
                anim.speed = 1f;
                isMoving = true;
            }
        }

        if (flashDelay > 0)
        {
            // Counts frames rather than time, so flash length does not follow the time factor.
            flashDelay--;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        if (!isGrabbed)
        {
            if (isMoving)
            {

                movedelay -= manager.deltatime;
                if (movedelay <= 0f)
                {
                    // Each frame nudges each axis by this step toward the player and clamps it to
                    // ±0.01, so the bomb turns gradually and can overshoot before swinging back. A
                    // bomb at x 3 with the player at x 1 gets -MOVEMENT_SPEED on x.
                    float MOVEMENT_SPEED = 0.000035f * factor * timeScale; //When Bomb moving
                    float px = manager.P1.transform.position.x;
                    float py = manager.P1.transform.position.y;
                    velocity.x += pos.x > px ? -MOVEMENT_SPEED : MOVEMENT_SPEED;
                    velocity.y += pos.y > py ? -MOVEMENT_SPEED : MOVEMENT_SPEED;
                    velocity.x = Mathf.Clamp(velocity.x, -0.01f, 0.01f);
                    velocity.y = Mathf.Clamp(velocity.y, -0.01f, 0.01f);
                    pos += velocity * manager.tStep;
                    anim.speed = animspeed * factor;

                }
            }

            // spawnFactor stays at 1 until SpawnFromBlackHole sets it to 0. This block is skipped
            // while grabbed.
            if (spawnFactor < 1f)
            {
                spawnFactor.Step(0.01f * factor, 1f);
                if (spawnFactor < 0.5f)
                {
                    // Travel uses only the first half of the spawn: spawnFactor 0.25 feeds 0.5
                    // into the ease, and from 0.5 on pos is no longer moved here.
                    pos = posOrig + (posTarget - posOrig) * Tween.EaseOut(spawnFactor * 2f);
                }
                // Colour brightens from black to white over the whole spawn, so at 0.5 the bomb is
                // mid-grey though already in place.
                float c = spawnFactor;
                bombColor.r = 1f * c;
                bombColor.g = 1f * c;
                bombColor.b = 1f * c;
                render.color = bombColor;
            }
        }

    }
    private void PopFX()
    {
        bounce.SetBounce(BounceType.Soft);
        manager.BombFlashFX(transform.position);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision);
    }

    public void Flash(int delay)
    {
        // The flash lasts delay frames; Update clears the shader value when it runs out.
        flashDelay = delay;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor", manager.colorHurt);
    }

    public virtual void Defeat(bool splode = true)
    {
        // isdead is set before the neighbour loop, so a bomb reached again during a chain, or hit
        // twice, returns here at once.
        if (isdead)
        {
            return;
        }

        HP = 0;
        isdead = true;
        manager.HitSplodeFX(transform.position, "hitsplodeSmall");
        Vector2 p = transform.position.XY();
        float splodeAmount = 5f;
        // splodeAmount 5 gives five debris pieces at 0, 72, 144, 216 and 288 degrees, each
        // jittered by 15f.Slingr() and placed 0.75 out.
        for (int i = 0; i < splodeAmount; i++)
        {
            float angle = (360f / splodeAmount) * i;
            float angleA = angle + 15f.Slingr();
            float scaleA = 0.75f;
            Debris debris = manager.CreateDebris(p + Geom.ToVectorDeg(scaleA, angleA), debrisSprites.RandomItem(), true, true);
            if (debris != null)
            {
                debris.SetVelocity(Geom.ToVectorDeg(0.1f + 0.05f.Random(), angleA));
            }
            manager.SplodeFXBig(p + Geom.ToVectorDeg(scaleA, angle));
        }
        // Superbolt kills and bombs flagged NoPoints give no power.
        if (!hitBySuperbolt && !NoPoints)
        {
            manager.AddPower(ChargeAmount);
        }
        float range = 2.5f;
        // Survival mode widens the blast radius from 2.5 to 4.25.
        if (GameInfo.gameplaymode == GamePlayMode.Survival)
        {
            range = 4.25f;
        }

        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject enemy in enemies)
        {
            if (Vector2.Distance(p, enemy.transform.position) < range)
            {
                // Components are checked in order and the first found wins. EnemyBase gets a
                // splode hit, vario blocks and other bombs are defeated without points, and omni
                // bodies vanish.
                EnemyBase enemyBase = enemy.GetComponent<EnemyBase>();
                if (enemyBase != null)
                {
                    enemyBase.HitBySplode(p, true);
                }
                else
                {
                    EnemyVarioBlock varioBlock = enemy.GetComponent<EnemyVarioBlock>();
                    if (varioBlock != null)
                    {
                        varioBlock.NoPoints = true;
                        varioBlock.Defeat();
                    }
                    else
                    {
                        SamuraiOmniBody omni = enemy.GetComponent<SamuraiOmniBody>();
                        if (omni != null)
                        {
                            omni.Vanish();
                        }
                        else
                        {
                            // Chained bombs get splode false, so they still hurt enemies and
                            // bosses but chain no further. If A explodes beside B and B beside C,
                            // C goes off only if it is also within A's range.
                            if (splode)
                            {
                                SamuraiBomb bomb = enemy.GetComponent<SamuraiBomb>();
                                if (bomb != null)
                                {
                                    bomb.NoPoints = true;
                                    bomb.Defeat(false);
                                }
                            }

                        }
                    }
                }
            }
        }

        GameObject[] bosses = GameObject.FindGameObjectsWithTag("Boss");
        foreach (GameObject boss in bosses)
        {
            // Bosses use a fixed radius of 3 in every mode.
            if (Vector2.Distance(p, boss.transform.position) < 3f)
            {
                BossSamuraiEndless bossy = boss.GetComponent<BossSamuraiEndless>();
                if (bossy != null)
                {
                    bossy.Hurt(20);
                }
            }
        }
        // This is the private overload, which also unregisters the aimable.
        Destroy();
    }

    public void SpawnFromBlackHole(Vector2 posTarget)
    {
        // Starts the idle animation at a random normalized time.
        anim.Play("bombIdle", 0, 1f.Random());
        pos = transform.position;
        // The sprite is flipped when the bomb spawns left of x 0.
        Flip(pos.x < 0f);
        this.posTarget = posTarget;
        posOrig = pos;
        spawnFactor = 0f;
        bombColor = Color.black;
        render.color = bombColor;
    }

    public override Vector2 GetAimPos()
    {
        return pos;
    }

    public override int GetAimPriority()
    {
        // 0 sits between the omni body's -100000 and 10001.
        return 0;
    }

    public override bool Grab(GrabChain chain)
    {
        // Grabbing stops movement and the spawn tween in Update and freezes the animation; from
        // then on SetGrabPos sets the position.
        isGrabbed = true;
        anim.speed = 0f;
        return true;
    }

    public override void SetGrabPos(Vector2 p)
    {
        pos = p;
        // Both are set so the logical and visible positions agree at once; Update adds shake on
        // top next frame.
        transform.position = p;
    }

    public override void OnPickup(PlayerBase playable)
    {
        // With bullet grab unlocked, the bomb becomes a Bomb spell and is removed without
        // exploding. Otherwise the player is checked for hurt and the bomb explodes in place.
        if (GameInfo.UnlockBulletGrab)
        {
            playable.ObtainSpell(SpellType.Bomb, true);
            Destroy();
        }
        else
        {
            playable.CheckHurt(false);
            manager.sfx.PlayPowerDeath(sfxDestroy);
            Defeat(true);
        }
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return true;
    }

    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        // Reports a hit without changing HP; bolt damage is taken in Collide instead.
        return true;
    }

    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        // The HP guard stops the destroy sound from replaying on a dead bomb; Defeat has its own
        // guard as well.
        if (HP > 0)
        {
            HP = 0;
            manager.sfx.PlayEnemyDefeatSingle(sfxDestroy);
            Defeat(true);
        }
    }

    public override void Collide(Collider2D collision)
    {
        // Dead bombs ignore every collider.
        if (HP <= 0)
        {
            return;
        }
        if (collision.TryGetComponent<Bolt>(out Bolt b))
        {
            shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
            b.Destroy();
            Flash(3);
            manager.P1.AddSuperBar(transform.position);
            // A bolt of damage 1 on HP 1 leaves 0 and explodes the bomb. With HP left over,
            // StepIndex plays the next hit clip in turn.
            HP -= b.GetDamage();
            if (HP <= 0)
            {
                manager.sfx.PlayEnemyDefeatSingle(sfxDestroy);
                Defeat(true);

            }
            else
            {
                manager.sfx.PlayImpactA(sfxHits.StepIndex(ref hitIndex));
            }
        }
        else if (collision.TryGetComponent<BoltSuper>(out BoltSuper bs))
        {
            // Set before Defeat so a superbolt kill awards no power.
            hitBySuperbolt = true;
            manager.sfx.PlayPowerDeath(sfxDestroy);
            manager.P1.AddSuperBar(transform.position);
            Defeat(true);

        }
        else if (collision.TryGetComponent<Savant>(out Savant savant))
        {
            // A grabbed bomb does not hurt a savant it touches.
            if(isGrabbed)
            {
                return;
            }
            // Explodes only when CheckHurt returns true.
            if (savant.CheckHurt(false))
            {
                manager.sfx.PlayPowerDeath(sfxDestroy);
                Defeat(true);
            }
        }

    }

    private void Destroy()
    {
        manager.RemoveAimable(this);
        Destroy(gameObject);
    }

}
