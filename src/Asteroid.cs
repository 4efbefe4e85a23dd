/*
 * Runs one asteroid as both a drifting hazard and an aimable, grabbable target for the game
 * manager. Init or InitPiece must run before Update, since they set the level, shake and velocity
 * that Update reads. Update drifts the asteroid, ramps it in through spawnFactor, spins it and
 * removes it once it leaves the play area. Bolts, superbolts, bullets and explosions lower hp
 * through Collide, HurtByBullet and HitByExplosion. Crossing 75, 50 and 25 percent of the starting
 * hp shrinks the asteroid, and reaching zero runs Defeat, which may activate its pre-placed pieces
 * through Split before destroying the object.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class Asteroid : Aimable
{
    /// <summary>
    /// Ramps from 0 to 1 after SetTargetPos, and defaults to 1, so asteroids never given a target
    /// start fully spawned; hits are ignored below 0.25, and off-screen removal waits until it
    /// reaches 1.
    /// </summary>
    public float spawnFactor = 1f;
    private Vector2 velocity;
    private Vector2 pos;
    private Vector2 posTarget;
    private Vector2 posOrig;
    private LevelManagerBase level;
    public float hp;
    private float hpMax;
    /// <summary>
    /// Id of the last superbolt volley that counted; starting at -1 lets the first volley with any
    /// id above -1 register.
    /// </summary>
    private int volleyID = -1;
    private Shake shake;
    [HideInInspector] public bool isGrabbed;
    private bool splitByBullet;
    /// <summary>
    /// Frames left on the current flash; it counts down once per Update, not by tStep, and the
    /// flash is cleared at zero.
    /// </summary>
    private int flashDelay;

    /// <summary>
    /// Progress of the eased move started by SetNinjaTarget; 1 means no move is running.
    /// </summary>
    private float ninjaFactor = 1f;

    [SerializeField] private SpriteRenderer render;
    [SerializeField] private SpriteRenderer renderShadow;
    [SerializeField] private SpriteMask mask;

    [SerializeField] private Sprite[] debrisSprites;

    [SerializeField] private Asteroid[] verticalPieces;
    [SerializeField] private Asteroid[] horizontalPieces;

    /// <summary>
    /// Damage stage set by CheckBrittle (0, 1 or 2); it indexes sfxHit and sfxBrittle, so both need
    /// at least three clips.
    /// </summary>
    private int brittleIndex = 0;

    public AudioClip[] sfxHit;
    public AudioClip[] sfxBrittle;
    public AudioClip[] sfxSuperHit;
    public AudioClip[] sfxSplit;

    public AudioClip sfxImpact;
    public AudioClip sfxHitEnemy;

    private float speed;
    private float direction;
    private float scale;
    public float playerHitDelay;
    private float scaleOrig;
    private bool defeatedBySuper;
    public bool isPiece;
    private BoltSuper superboltHit;

    /// <summary>
    /// Time in tStep units until a ninja asteroid emits its next flame puff.
    /// </summary>
    private float flameDelay = 3f;

    public bool isNinjaAsteroid;
    private Vector2 ninjaTarget;
    private Vector2 ninjaPos;

    /// <summary>
    /// Cluster this asteroid belongs to in classic mode; -1 means none and skips
    /// ReplenishClassicHit.
    /// </summary>
    private int clusterID = -1;
    /// <summary>
    /// Sets up a freshly spawned asteroid: registers it with the manager as aimable, takes the
    /// transform position as pos and turns speed and direction into velocity. hp must already hold
    /// its starting value, because it is copied into hpMax for the brittle thresholds.
    /// </summary>
    public void Init(LevelManagerBase level, int depth, float asteroidSpeed, float asteroidDirection, float scale = 1f, bool isNinja = false, int clusterID = -1)
    {
        this.clusterID = clusterID;
        this.level = level;
        level.manager.AddAimable(this);
        level.manager.DEBUG_MAXHit++;
        shake = new Shake();
        pos = transform.position;
        SetDepth(depth);
        direction = asteroidDirection;
        speed = asteroidSpeed;
        velocity = Geom.ToVectorDeg(speed, direction);
        this.scale = scale;
        transform.localScale = new Vector3(scale, scale, 1);
        hpMax = hp;
        scaleOrig = scale;

    }

    /// <summary>
    /// Restarts the spawn ramp by zeroing spawnFactor, which keeps the asteroid immune to hits and
    /// off-screen removal until it ramps back up.
    /// </summary>
    public void SetTargetPos(Vector2 p)
    {
        posTarget = p;
        posOrig = transform.position;
        spawnFactor = 0f;
    }

    public void SetSpeed(float spd)
    {
        speed = spd;
        velocity = Geom.ToVectorDeg(speed,direction);
    }

    public void SetNinja()
    {
        isNinjaAsteroid = true;
    }

    /// <summary>
    /// Prepares one split-off piece: detaches it from its parent so it outlives the destroyed
    /// asteroid, marks it as a piece so it can't be damaged or grabbed, and starts a 180-frame
    /// orange glow. Copying the superbolt's volleyID records that volley as already seen.
    /// </summary>
    public void InitPiece(LevelManagerBase level, int depth, float spd, float dir, BoltSuper superboltHit)
    {
        this.level = level;
        shake = new Shake();
        pos = transform.position;
        transform.parent = null;
        SetDepth(depth);
        direction = dir;
        speed = spd;
        velocity = Geom.ToVectorDeg(speed, direction);
        scale = 1f;
        hpMax = hp;
        isPiece = true;
        scale = transform.localScale.x;
        scaleOrig = scale;
        FlashHurt(180);
        if (superboltHit != null)
        {
            volleyID = superboltHit.volleyID;
        }
    }
    public void Update()
    {
        float t = level.manager.tStep;

        if (!isGrabbed)
        {
            // While spawning, this frame's movement adds a bonus of 0.1 * (1 - spawnFactor) to
            // speed: 0.1 at spawnFactor 0, 0.05 at 0.5. Velocity is rebuilt from the base speed
            // right after moving, so the bonus never carries over.
            if (spawnFactor < 1f)
            {
                spawnFactor.Step(0.015f * level.manager.tStep, 1f);
                float speedBonus = 0.1f * (1f - spawnFactor);
                velocity = Geom.ToVectorDeg(speed + speedBonus, direction);
            }
            pos += velocity * t;

            // An active ninja move overrides the drift by placing pos on an eased path from
            // ninjaPos to ninjaTarget; ninjaFactor is stepped by a fixed 0.005 per frame, not
            // scaled by tStep.
            if (ninjaFactor < 1)
            {
                ninjaFactor.Step(0.005f, 1f);
                pos = ninjaPos + (ninjaTarget - ninjaPos)*Tween.EaseOut(ninjaFactor);
            }

            velocity = Geom.ToVectorDeg(speed, direction);


            // The spin rate is half the drift speed, negated when moving right, so the asteroid
            // rolls with its horizontal direction.
            float deg = 0.5f * velocity.magnitude;
            if (velocity.x > 0)
            {
                deg = -deg;
            }
            // Ninja asteroids emit a flame puff behind them every 3 tStep units, drawn just under
            // the asteroid's sorting order.
            if(isNinjaAsteroid)
            {
                flameDelay -= level.manager.tStep;
                if (flameDelay <= 0f)
                {
                    flameDelay = 3f;

                    shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

                    Vector2 offset = Geom.ToVectorDeg(3f * scale, direction + 180f + 45f.Slingr());
                    level.manager.SplodeFXBig(transform.position+offset.XYZ() , 0.6f, 0.8f).SetOrder(render.sortingOrder-1);
                }
                // The faint orange tint is only set while no flash is running, so it doesn't cut a
                // hit flash short.
                if(flashDelay <= 0)
                {
                    render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
                    render.material.SetFloat("_FlashAmount", 0.1f);
                }
            }


            transform.localEulerAngles += new Vector3(0f, 0f, deg * t);


            // Shake goes only into the rendered transform; pos stays unshaken, so movement and
            // aiming ignore it.
            transform.position = pos + shake.offset;
        }

        // Pieces speed up toward 0.32, and their orange glow is driven by speed; this block runs
        // even while the piece is grabbed.
        if (isPiece)
        {
            speed.Step(0.005f * t, 0.32f);

            float flashAmount = 0.5f - 0.5f * speed.FindMidFactor(0.05f, 0.24f);
            render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
            render.material.SetFloat("_FlashAmount", flashAmount);
            // Skipped when tStep is 0.01 or less, so no shake or trail is added while time is
            // nearly stopped; the trail puff spawns on every third tick, offset sideways from the
            // travel direction and slightly behind.
            if (t > 0.01f)
            {
                shake.SetShake(0.03f * speed * 6f, 0.03f * speed * 6f, true, 0.01f, 0.01f);
                if (level.manager.tick % 3 == 0)
                {
                    Vector2 offset = Geom.ToVectorDeg(3f.Slingr() * transform.localScale.x, direction + 90f);
                    offset += Geom.ToVectorDeg(0.5f, direction + 180f);
                    level.manager.SplodeFXBig(transform.position + offset.XYZ(), 0.6f, 0.8f).SetOrder(render.sortingOrder-1);
                }
            }
        }


        shake.Update();

        // Ends a timed flash by zeroing the flash amount; the flash colour is left as it was.
        if (flashDelay > 0)
        {
            flashDelay--;

            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        // The shadow sits down and to the left of the asteroid, at a distance that grows with the
        // current scale.
        renderShadow.transform.position = transform.position + new Vector3(-1f*scale, -2f*scale);

        // Once outside 15 units of the origin, the asteroid is destroyed if it is moving further
        // outward on either axis; one heading back toward the centre is kept. Example: at (16, 2)
        // with velocity.x > 0 it is removed; with velocity.x < 0 and velocity.y < 0 it stays.
        if(!isGrabbed && spawnFactor >= 1f)
        {
            if (Geom.Distance(Vector2.zero, transform.position) > 15f)
            {
                if (pos.x > 0)
                {
                    if (velocity.x > 0)
                    {
                        Destroy();
                    }
                }
                else
                {
                    if (velocity.x < 0)
                    {
                        Destroy();
                    }
                }
                if (velocity.y > 0)
                {
                    if (pos.y > 0)
                    {
                        Destroy();
                    }
                }
                else
                {
                    if (pos.y < 0)
                    {
                        Destroy();
                    }
                }
            }
        }
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision);
    }
    /// <summary>
    /// Nothing happens during the first quarter of the spawn ramp or after hp reaches zero. Pieces
    /// never take damage here; they only pass enemies to CollideWithAsteroid once the enemy's
    /// canHurtDelay has run out.
    /// </summary>
    public override void Collide(Collider2D collision)
    {
        if(spawnFactor < 0.25f)
        {
            return;
        }

        if (isPiece)
        {
            EnemyBase e;
            if (collision.TryGetComponent<EnemyBase>(out e))
            {
                if (e.canHurtDelay <= 0)
                {
                    e.CollideWithAsteroid(this);
                }
            }
            return;
        }
        if (hp <= 0f)
        {
            return;
        }

        float hpPrev = hp;

        // A bolt removes one hp, slows the asteroid, feeds the player's super bar and is itself
        // destroyed, whether or not the asteroid survives.
        Bolt bolt = collision.GetComponent<Bolt>();
        if (bolt != null)
        {

            Vector2 pos = bolt.transform.position;
            level.manager.HitFX(pos + Geom.ToVectorDeg(0.06f, 360f.Random()));

            if(level.manager.isClassic && clusterID != -1)
            {
                level.manager.ReplenishClassicHit(transform.position, clusterID, false);
            }
            speed.Step(0.001f, -0.03f);
            level.manager.P1.AddSuperBar(transform.position, 0.1f);
            FlashHurt(3);

            hp -= 1;
            if (hp <= 0f)
            {
                level.manager.sfx.PlayStrong(sfxBrittle[brittleIndex], 0.8f,1f, 0f, 21);
                Defeat();
            }
            else
            {
                // A hit that crosses a brittle threshold adds a ring of five bursts 72 degrees
                // apart and five gravity-free debris pieces at the bolt; other hits only play the
                // current stage's hit sound.
                if (CheckBrittle(hpPrev, false))
                {
                    for(int i = 0; i < 5; i++)
                    {
                        float a = i / 5f * 360;
                        level.manager.SplodeFXBig(bolt.transform.position.XY() + Geom.ToVectorDeg(0.32f + 0.16f.Random(), a), 1f, 1.2f);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        Debris deb = level.manager.CreateDebris(bolt.transform.position.XY() + Geom.ToVectorDeg(0.06f, 360f.Random()), debrisSprites.RandomItem(), true, true,10);
                        if (deb != null)
                        {
                            deb.SetOrder(30000);
                            deb.SetGravity(0);
                        }
                    }
                    level.manager.sfx.PlayStrong(sfxBrittle[brittleIndex], 0.8f, 1f, 0f,10);
                }
                else
                {
                    level.manager.sfx.PlayImpactA(sfxHit[brittleIndex], 1f, 1f, 0f);
                }

            }
            bolt.Destroy(true);

            return;
        }


        // Only the first contact from each superbolt volley counts, and a volleyID not above the
        // last one seen is ignored. A counted hit zeroes hp and defeats the asteroid, which then
        // splits because superboltHit is set.
        BoltSuper bs = collision.GetComponent<BoltSuper>();
        if (bs != null)
        {
            if (bs.volleyID > volleyID)
            {
                superboltHit = bs;

                speed.Step(0.005f, 0.005f);
                volleyID = bs.volleyID;

                hp = 0;
                shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
                defeatedBySuper = true;
                // Stereo pan follows screen x: x = 5 gives 0.5, and anything beyond ±10 is clamped
                // to ±1.
                float pan = Mathf.Clamp(transform.position.x / 10f, -1f, 1f);
                level.manager.sfx.PlayStrong(sfxSplit.RandomItem(), 0.8f, 1f, pan,20);
                Defeat();
            }

            // This can run after Defeat; Unity destroys the object only at the end of the frame,
            // so transform.position is still readable.
            if (level.manager.isClassic && clusterID != -1)
            {
                level.manager.ReplenishClassicHit(transform.position, clusterID, false);
            }
        }
    }

    /// <summary>
    /// Starts an eased move from the current position to p; Update drives it for about 200 frames,
    /// replacing normal drift for that time.
    /// </summary>
    public void SetNinjaTarget(Vector2 p)
    {
        ninjaTarget = p;
        ninjaPos = transform.position;
        ninjaFactor = 0f;
    }

    /// <summary>
    /// Returns true only when the latest damage moved hp across the 75, 50 or 25 percent mark of
    /// hpMax, and applies that stage: shake, a 12-frame white flash, a shrink to 90, 80 or 70
    /// percent of the original scale, a power bonus and a brittle sound. The checks stop at the
    /// first match, so with hpMax 20 a hit from 16 to 9 applies only the 75 percent stage, and the
    /// skipped 50 percent stage is never applied afterwards. Pieces never become brittle.
    /// </summary>
    private bool CheckBrittle(float hpPrev, bool hitBySuperbolt)
    {
        if (isPiece)
        {
            return false;
        }
        float hp75 = hpMax * 0.75f;
        float hp50 = hpMax * 0.5f;
        float hp25 = hpMax * 0.25f;
        if (hp <= hp75 && hpPrev > hp75)
        {
            brittleIndex = 0;


            shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
            Flash(12);
            scale = scaleOrig * 0.90f;
            transform.localScale = new Vector3(scale, scale, 1f);

            level.manager.AddPower(0.05f);

            level.manager.sfx.PlayImpactB(sfxBrittle[0], 1f, 1f, 0);
            return true;
        }
        if(hp <= hp50 && hpPrev > hp50)
        {
            brittleIndex = 1;

            shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
            Flash(12);
            scale = scaleOrig * 0.80f;
            transform.localScale = new Vector3(scale, scale, 1f);

            level.manager.AddPower(0.05f);

            level.manager.sfx.PlayImpactB(sfxBrittle[1], 1f, 1f, 0);
            return true;
        }
        if (hp <= hp25 && hpPrev > hp25)
        {
            brittleIndex = 2;

            shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
            Flash(12);
            scale = scaleOrig * 0.7f;
            transform.localScale = new Vector3(scale, scale, 1f);

            level.manager.AddPower(0.05f);

            level.manager.sfx.PlayImpactB(sfxBrittle[2], 1f, 1f, 0);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Flash, FlashColor and FlashHurt all set flashDelay, so a newer flash replaces the colour of
    /// a running one and restarts its countdown.
    /// </summary>
    public void Flash(int delay)
    {
        flashDelay = delay;
        render.material.SetColor("_FlashColor", Color.white);
        render.material.SetFloat("_FlashAmount", 1f);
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
        render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
        render.material.SetFloat("_FlashAmount", 0.5f);
    }
    private void ResizeAsteroid()
    {
        scale = 0.5f + 0.5f * hp.FindMidFactor(0, 75);
        transform.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>
    /// Activates one of the two pre-placed piece sets. The vertical set is used when the player is
    /// farther away vertically than horizontally: an asteroid at (0, 5) and a player at (1, -3)
    /// give 8 against 1, so vertical. This object is first rotated to its angle toward the player
    /// plus 90 or 10 degrees, and each piece then flies along the angle from pos to its own
    /// position, so the pieces spread outward.
    /// </summary>
    public void Split()
    {
        float xdist = Geom.Distance(transform.position.x, level.P1.transform.position.x);
        float ydist = Geom.Distance(transform.position.y, level.P1.transform.position.y);
        bool isVertical = ydist > xdist;

        if (level.manager.isClassic && clusterID != -1)
        {
            level.manager.ReplenishClassicHit(transform.position, clusterID, false);
        }
        level.manager.HitSplodeFX(transform.position, "hitsplodeMedium");

        if (isVertical)
        {            
            if(verticalPieces != null && verticalPieces.Length > 0)
            {
                float deg = Geom.DegAngle(transform.position, level.P1.transform.position);
                transform.localEulerAngles = new Vector3(0f, 0f, deg + 90f);
                int i = 0;
                foreach(Asteroid piece in verticalPieces)
                {
                    piece.gameObject.SetActive(true);
                    float dir = Geom.DegAngle(pos, piece.transform.position);
                    // Each piece takes the next sorting order up from the asteroid, so later
                    // pieces draw on top.
                    piece.InitPiece(level, render.sortingOrder + i, 0.05f, dir, superboltHit);
                    i++;
                }
            }
        }
        else
        {
            if (horizontalPieces != null && horizontalPieces.Length > 0)
            {
                float deg = Geom.DegAngle(transform.position, level.P1.transform.position);
                transform.localEulerAngles = new Vector3(0f, 0f, deg + 10f);
                int i = 0;
                foreach (Asteroid piece in horizontalPieces)
                {
                    piece.gameObject.SetActive(true);
                    float dir = Geom.DegAngle(pos, piece.transform.position);
                    piece.InitPiece(level, render.sortingOrder + i, 0.05f, dir, superboltHit);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Finishes the asteroid with screen shake, a red flash and a power bonus unless a superbolt
    /// did it. A ring of 15 spokes 24 degrees apart each gets a debris piece jittered off the spoke
    /// and a burst on it. Split must run before Destroy so the pieces are detached and launched
    /// while this object still exists.
    /// </summary>
    public virtual void Defeat()
    {
        hp = 0f;
        GameManager man = level.manager;
        man.WildShake(0.12f, 0.01f, 3);
        man.SetFlash(Color.red, 0.15f, 0.01f, 0f, "FlashLayer", 0);

        Vector2 adjPos = transform.position.XY();
        if (!defeatedBySuper)
        {
            level.manager.AddPower(0.11f);
        }

        float spokes = 15;
        for (int i = 0; i < spokes; i++)
        {
            float spokeAngle = 360 / spokes * i;
            float debrisAngle = spokeAngle + 15f.Slingr();
            float spokeDist = 1f;
            Vector2 dpos = adjPos + Geom.ToVectorDeg(spokeDist, debrisAngle);
            Debris deb = man.CreateDebris(dpos, debrisSprites.RandomItem(), true, true,10);
            if(deb != null)
            {
                deb.SetVelocity(Geom.ToVectorDeg(0.1f + 0.05f.Random(), debrisAngle));
                deb.SetGravity(0);
                deb.SetFade(0.005f + 0.005f.Random());
            }

            man.SplodeFXBig(adjPos + Geom.ToVectorDeg(spokeDist, spokeAngle), 0.75f, 1f);
        }
        if (superboltHit != null || splitByBullet)
        {
            Split();
        }

        Destroy();
    }

    /// <summary>
    /// Unregisters from the manager's aimable list before destroying, so the manager stops
    /// targeting this asteroid.
    /// </summary>
    private void Destroy()
    {
        level.manager.RemoveAimable(this);
        Destroy(gameObject);
    }
    /// <summary>
    /// The shadow draws 10 orders below the asteroid, and the mask's custom range is limited to
    /// sorting orders between depth + 50 and 30000.
    /// </summary>
    public void SetDepth(int depth)
    {
        render.sortingOrder = depth;
        renderShadow.sortingOrder = depth-10;
        mask.frontSortingOrder = 30000;
        mask.backSortingOrder = depth + 50;
    }

    /// <summary>
    /// Bounces the asteroid away from the player: direction becomes the angle from the savant to
    /// the asteroid and speed is set to 0.035, replacing any earlier motion. playerHitDelay is set
    /// to 1 but isn't counted down here.
    /// </summary>
    public void KnockPlayer(Savant savant)
    {
        speed = 0.035f;
        direction = Geom.DegAngle(savant.transform.position, transform.position);
        shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
        FlashHurt(7);


        level.manager.WildShake(0.06f, 0.01f, 3);
        playerHitDelay = 1.0f;

        level.manager.sfx.PlayOneShot(sfxImpact, 1f);
    }

    /// <summary>
    /// Reports the unshaken logical position, not the rendered one.
    /// </summary>
    public override Vector2 GetAimPos()
    {
        return pos;
    }

    public override int GetAimPriority()
    {
        return -9999;
    }

    /// <summary>
    /// Always accepts the grab; while isGrabbed is set, Update skips drifting, spinning and
    /// off-screen removal, and the grabber moves the asteroid through SetGrabPos.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        isGrabbed = true;
        return true;
    }

    public override void SetGrabPos(Vector2 p)
    {
        pos = p;
        transform.position = pos;
    }

    /// <summary>
    /// With bullet grab unlocked, the asteroid becomes a Meteor spell and is removed without defeat
    /// effects; otherwise catching it hurts the player and defeats it.
    /// </summary>
    public override void OnPickup(PlayerBase playable)
    {
        if (GameInfo.UnlockBulletGrab)
        {
            playable.ObtainSpell(SpellType.Meteor, true);
            Destroy();
        }
        else
        {
            playable.CheckHurt(false, null, false);
            Defeat();
        }
    }

    /// <summary>
    /// Pieces can't be grabbed, and whole asteroids are never flagged to die on grab.
    /// </summary>
    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return !isPiece;
    }

    /// <summary>
    /// Follows the same damage path as a bolt in Collide but takes any damage amount, and returns
    /// false to let the bullet pass when hp is already zero, the asteroid is a piece, or it is
    /// still in the first quarter of spawning. A bullet with SplitAsteroid zeroes hp outright and
    /// sets splitByBullet, so Defeat also runs Split.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if(hp <= 0 || isPiece || spawnFactor < 0.25f)
        {
            return false;
        }

        float hpPrev = hp;

        speed.Step(0.001f, -0.03f);
        level.manager.P1.AddSuperBar(transform.position, 0.1f);
        FlashHurt(3);

        hp -= damage;

        if (bullet.SplitAsteroid)
        {
            hp = 0;
            splitByBullet = true;
        }

        if (hp <= 0f)
        {
            level.manager.sfx.PlayStrong(sfxBrittle[brittleIndex], 0.8f, 1f, 0f, 21);
            Defeat();
        }
        else
        {
            if (CheckBrittle(hpPrev, false))
            {
                for (int i = 0; i < 5; i++)
                {
                    float a = i / 5f * 360;
                    level.manager.SplodeFXBig(bullet.transform.position.XY() + Geom.ToVectorDeg(0.32f + 0.16f.Random(), a), 1f, 1.2f);
                }
                for (int i = 0; i < 5; i++)
                {
                    Debris deb = level.manager.CreateDebris(bullet.transform.position.XY() + Geom.ToVectorDeg(0.06f, 360f.Random()), debrisSprites.RandomItem(), true, true, 10);
                    if (deb != null)
                    {
                        deb.SetOrder(30000);
                        deb.SetGravity(0);
                    }
                }
                level.manager.sfx.PlayStrong(sfxBrittle[brittleIndex], 0.8f, 1f, 0f, 10);
            }
            else
            {
                level.manager.sfx.PlayImpactA(sfxHit[brittleIndex], 1f, 1f, 0f);
            }
        }

        return true;
    }

    /// <summary>
    /// Mirrors HurtByBullet but has no spawnFactor guard, so it can hit an asteroid that is still
    /// spawning; it also reports the defeat to the special shot before Defeat runs.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if (hp <= 0 || isPiece)
        {
            return;
        }

        float hpPrev = hp;

        speed.Step(0.001f, -0.03f);
        level.manager.P1.AddSuperBar(transform.position, 0.1f);
        FlashHurt(3);

        hp -= damage;

        if (hp <= 0f)
        {
            level.manager.sfx.PlayStrong(sfxBrittle[brittleIndex], 0.8f, 1f, 0f, 21);
            specialShot.OnDefeatEnemy(1);
            Defeat();
        }
        else
        {
            if (CheckBrittle(hpPrev, false))
            {
                for (int i = 0; i < 5; i++)
                {
                    float a = i / 5f * 360;
                    level.manager.SplodeFXBig(hitpos + Geom.ToVectorDeg(0.32f + 0.16f.Random(), a), 1f, 1.2f);
                }
                for (int i = 0; i < 5; i++)
                {
                    Debris deb = level.manager.CreateDebris(hitpos + Geom.ToVectorDeg(0.06f, 360f.Random()), debrisSprites.RandomItem(), true, true, 10);
                    if (deb != null)
                    {
                        deb.SetOrder(30000);
                        deb.SetGravity(0);
                    }
                }
                level.manager.sfx.PlayStrong(sfxBrittle[brittleIndex], 0.8f, 1f, 0f, 10);
            }
            else
            {
                level.manager.sfx.PlayImpactA(sfxHit[brittleIndex], 1f, 1f, 0f);
            }
        }

    }
}
