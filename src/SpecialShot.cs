/*
 * A single pooled projectile acts as one of several spells: fireball, bat bullet, ghost, lightning
 * ball, chainsaw, homer shield, bomb, vario block or meteor. Each Launch method calls Init, sets
 * specialType, picks the per-frame state delegate and tunes the shared fields. Update then scales
 * animation speed, runs that state, and applies bounce and shake. Most states end in
 * FireballSplode, which plays effects and sounds chosen by specialType, damages everything in a
 * radius and destroys the shot. Fields such as fadeDelay, seekDelay and circleFactor are reused
 * with a different meaning in each mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One class covers every mode. A field set by one Launch method keeps its value unless the next
/// Launch method overwrites it.
/// </summary>
public class SpecialShot : BulletBase
{
    /// <summary>
    /// Each Launch method sets this. FireballSplode, OnImpact and Kill branch on it.
    /// </summary>
    public SpellType specialType { get; protected set; }
    /// <summary>
    /// Every Launch method assigns this, and Update invokes it unconditionally. A shot must
    /// therefore be launched before its first Update, or invoking the null delegate throws.
    /// </summary>
    private SpecialShot.UpdateState updatestate;
    /// <summary>
    /// dir is in degrees for Geom.ToVectorDeg. speed is distance per unit of manager.tStep in most
    /// modes, and chainsaw mode can drive it negative.
    /// </summary>
    private float speed, dir;
    /// <summary>
    /// pos is the logical position. The transform is written from it, sometimes with an added
    /// offset: bobbing in ghost mode, shake in meteor mode, and the orbit radius in homer mode.
    /// </summary>
    private Vector2 pos, posTarget, velocity;
    [SerializeField] private SpriteRenderer render;
    [SerializeField] private SpriteRenderer renderGlow;
    [SerializeField] private Animator anim;
    /// <summary>
    /// smoketrailerNum is how many smoke puffs are still to be spawned. tick counts slow
    /// lightning-ball pulses, so that only every third one spawns an effect.
    /// </summary>
    private int smoketrailerNum, tick;
    /// <summary>
    /// Set from the ghost's current target's EnemyBase.isBig. It decides whether losing the target
    /// while circling kicks the ghost away.
    /// </summary>
    private bool bigtarget;
    /// <summary>
    /// A countdown in manager.deltatime seconds. When it crosses zero, most modes explode, and the
    /// homer stops orbiting.
    /// </summary>
    private float fadeDelay;
    /// <summary>
    /// Ghost mode only. It is cleared when the target goes inactive or its priority drops below
    /// -1000.
    /// </summary>
    private Aimable aimableTarget;
    private bool flip;
    /// <summary>
    /// True while a ghost orbits its target, or while a homer orbits its launch point.
    /// </summary>
    private bool doCircle;
    /// <summary>
    /// circleFactor has a different role per mode: orbit easing for the ghost, orbit phase in turns
    /// for the homer, turn-rate ramp for the vario block, and entry progress for the meteor.
    /// circleDir is the ghost's orbit angle in degrees.
    /// </summary>
    private float circleFactor, circleDir;
    /// <summary>
    /// In ghost and vario modes, the time before steering begins. In chainsaw mode, the time before
    /// braking. In meteor mode, the time before shaking starts.
    /// </summary>
    private float seekDelay;
    /// <summary>
    /// The interval timer between area-damage pulses for the ghost and the lightning ball.
    /// </summary>
    private float hurtOtherDelay;
    private Bounce bounce;
    private Shake shake;
    /// <summary>
    /// The ghost's bob phase. It wraps at 2 while idle and eases toward 1 while a target is held.
    /// </summary>
    private float bobFactor;
    [SerializeField] private AudioClip sfxBlast;
    [SerializeField] private AudioClip sfxLightningBallExplode;
    [SerializeField] private AudioClip sfxShieldEnd;
    [SerializeField] private AudioClip sfxShieldExplode;
    [SerializeField] private CircleCollider2D circleCollider;

    private delegate void UpdateState();

    /// <summary>
    /// Meteor mode reuses this in tStep units with a period of 3 rather than as a smoke-puff delay.
    /// </summary>
    private float smokeTrailDelay = 0.01f;
    /// <summary>
    /// Spaces ghosts 120 degrees apart around the player. It stays -1 until LaunchGhost sets it.
    /// </summary>
    public int ghostID = -1;
    /// <summary>
    /// Forwarded to ClusterBubble.HitByExplosion when an explosion reaches a bubble.
    /// </summary>
    public int spellID;
    /// <summary>
    /// Multiplied by manager.tg for the animator speed. For example, a chainsaw at 1.5 animates one
    /// and a half times as fast as a fireball.
    /// </summary>
    private float animspeedFactor = 1f;
    /// <summary>
    /// A per-axis multiplier combined with bounce.scale every frame. Only the meteor sets it to
    /// something other than one.
    /// </summary>
    private Vector2 scale = Vector2.one;

    /// <summary>
    /// Update uses bounce and shake on every frame, so they are created before any Launch call.
    /// </summary>
    private void Awake()
    {
        bounce = new Bounce();
        shake = new Shake();
    }

    protected override void Update()
    {
        anim.speed = manager.tg * animspeedFactor;
        updatestate();
        bounce.Update();
        shake.Update();
        // The local scale is overwritten every frame, so it can only be changed through bounce or
        // the scale field.
        base.transform.localScale = (bounce.scale * scale);
    }

    /// <summary>
    /// Stores the id that explosions pass to cluster bubbles.
    /// </summary>
    public void InitSpell(int spellID)
    {
        this.spellID = spellID;
    }

    /// <summary>
    /// The fireball (or bat bullet) flies a gravity arc and explodes once splodeDelay seconds pass.
    /// Its contact damage is zero, so it only harms through the explosion.
    /// </summary>
    public void LaunchFireball(GameManager manager, float speed, float dir, float dirTarget, float splodeDelay, bool isBatBullet)
    {
        this.Init(manager);
        this.speed = speed;
        this.dir = dir;
        this.specialType = SpellType.Fireball;
        this.updatestate = UpdateFireball;
        if (isBatBullet)
        {
            this.anim.Play("bulletBat", 0, 0f);
        }
        else
        {
            this.anim.Play("bulletBlitz", 0, 0f);
        }
        this.damage = 0f;
        this.pos = this.transform.position;
        this.smoketrailerNum = 10 + NumExtensions.Random(10);
        this.smokeTrailDelay = NumExtensions.Random(0.1f);
        // The sprite is rotated half a turn from the travel direction. UpdateFireball repeats this
        // from the velocity each frame.
        base.transform.localEulerAngles = new Vector3(0f, 0f, dir + 180f);
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.fadeDelay = splodeDelay;
        this.animspeedFactor = 1f;
    }

    private void UpdateFireball()
    {
        this.pos += this.velocity * this.manager.tStep;
        // Gravity with a terminal fall speed: velocity.y is pulled toward -0.3 by 0.0075 per
        // tStep. A shot launched level reaches full fall speed after 40 tSteps.
        this.velocity.y.Step(0.0075f * this.manager.tStep, -0.3f);
        this.transform.position = this.pos;
        // The heading comes from the current velocity, so the sprite follows the curve of the arc.
        float deg = Geom.DegAngle(Vector2.zero, this.velocity);
        base.transform.localEulerAngles = new Vector3(0f, 0f, deg + 180f);
        // Each time the delay counts down, one puff spawns 0.12 away in a random direction and the
        // delay restarts at 0.01, until smoketrailerNum reaches zero.
        if (this.smoketrailerNum > 0 && this.smokeTrailDelay.Countdown(this.manager.tg))
        {
            this.manager.SplodeSmokeFX(this.pos + Geom.ToVectorDeg(0.12f, NumExtensions.Random(360f)), 1.25f + NumExtensions.Random(0.5f));
            this.smokeTrailDelay = 0.01f;
            this.smoketrailerNum--;
        }
        Vector2 cameraPos = Camera.main.transform.position;
        // A fadeDelay of zero or less means no timed explosion.
        if (this.fadeDelay > 0f)
        {
            this.fadeDelay -= this.manager.deltatime;
            if (this.fadeDelay <= 0f)
            {
                this.FireballSplode(3f, "hitsplodeSmall", 10);
            }
        }
    }

    /// <summary>
    /// The shared explosion. Effects play first, then area damage is dealt, then the type-specific
    /// sounds and extras, and Destroy comes last. The defaults match the small fireball blast.
    /// </summary>
    private void FireballSplode(float radius = 3f, string hitsplodeAnim = "hitsplodeSmall", int dmg = 10)
    {
        this.manager.WildShake(0.03f, 0.01f, 3);
        this.manager.SplodeFXBig(this.pos, 1.15f, 1.35f);
        // HitSplodeFX can return null, so the layer and order are only set when an effect came
        // back.
        EffectAnim effectAnim = this.manager.HitSplodeFX(this.transform.position, hitsplodeAnim);
        if (effectAnim != null)
        {
            effectAnim.SetLayer("FrontLayer");
            effectAnim.SetOrder(10);
        }
        this.SplodeEnemies(radius, dmg);
        // Bomb and vario block share the blast clip at a lower pitch of 0.75.
        if (this.specialType == SpellType.Bomb || this.specialType == SpellType.VarioBlock)
        {
            this.manager.sfx.PlaySpecialSFX(this.sfxBlast, 1f, 0.75f, 0f);
        }
        if (this.specialType == SpellType.Fireball || this.specialType == SpellType.BatBullet)
        {
            // The pitch is stored on the player and rises by 0.1 per fireball or bat explosion.
            // Back-to-back blasts therefore climb, for example from 1.0 to 1.1 to 1.2.
            this.manager.sfx.PlaySpecialSFX(this.sfxBlast, 1f, this.manager.Level.P1.firePitch, 0f);
            this.manager.Level.P1.firePitch += 0.1f;
        }
        if (this.specialType == SpellType.LightningBall)
        {
            this.manager.WildShake(0.12f, 0.01f, 3);
            this.manager.sfx.PlaySpecialSFX(this.sfxLightningBallExplode, 1f, 1f, 0f);
            // Twelve extra bursts at 30-degree steps form a full ring of radius 1.75 around the
            // blast.
            for (int i = 0; i < 12; i++)
            {
                float angle = 30f * i;
                EffectAnim effectAnim2 = this.manager.SplodeFXBig(this.pos + Geom.ToVectorDeg(1.75f, angle), 0.6f, 0.8f);
                // Each ring burst gets a slightly different sort order just below 1000.
                effectAnim2.SetOrder(1000 - NumExtensions.Random(100));
                effectAnim2.SetScale(0.75f);
            }
        }
        if (this.specialType == SpellType.Homer)
        {
            this.manager.sfx.PlaySpecialSFX(this.sfxShieldExplode, 1f, 1f, 0f);
        }
        // Destroy comes after damage and sound, so SplodeEnemies still reads this object's
        // position.
        this.Destroy();
    }

    /// <summary>
    /// A ghost seeks enemies, orbits them while pulsing damage, and drifts around the player when
    /// it has no target. If immortal, its lifetime is effectively 10000 seconds instead of 60.
    /// </summary>
    public void LaunchGhost(GameManager manager, float speed, float dir, int ghostID, bool immortal)
    {
        this.Init(manager);
        this.ghostID = ghostID;
        // flip is true when the ghost spawns left of the player. Later it tracks the direction of
        // horizontal travel.
        this.flip = (base.transform.position.x < manager.P1.transform.position.x);
        this.render.flipX = this.flip;
        this.speed = speed;
        this.dir = dir;
        this.specialType = SpellType.Ghost;
        this.pos = this.transform.position;
        if (immortal)
        {
            this.fadeDelay = 10000f;
        }
        else
        {
            this.fadeDelay = 60f;
        }
        this.seekDelay = 0.25f;
        this.updatestate = UpdateGhost;
        this.anim.Play("bulletGhostStartBlue", 0, 0f);
        this.velocity = Geom.ToVectorDeg(speed, dir);
        // The first target must lie within 35 degrees of the launch direction. Later searches use
        // the nearest target in any direction.
        this.aimableTarget = this.GetAutoAimTargetNarrow(this.pos, dir, 35f);
        this.damage = 0f;
        this.animspeedFactor = 1f;
        // With the collider off, the ghost harms only through HurtRadius pulses and its final
        // explosion.
        this.circleCollider.enabled = false;
    }

    private void UpdateGhost()
    {
        if (this.aimableTarget != null && (!this.aimableTarget.gameObject.activeInHierarchy || this.aimableTarget.GetAimPriority() < -1000))
        {
            this.aimableTarget = null;
        }
        if (this.aimableTarget != null)
        {
            this.posTarget = this.aimableTarget.GetAimPos();
            // Closer than 0.5 starts circling. Only the first frame sets the orbit start angle,
            // deals an immediate hurt pulse and arms the 0.335-second pulse timer.
            if (Geom.Distance(this.pos, this.posTarget) < 0.5f)
            {
                if (!this.doCircle)
                {
                    this.circleFactor = 1f;
                    this.circleDir = Geom.DegAngle(this.posTarget, this.pos);
                    this.hurtOtherDelay = 0.335f;
                    this.HurtRadius(1.5f, 1);
                }
                this.doCircle = true;
            }
            else
            {
                // Circling starts under 0.5 but stops only beyond 1. This gap stops the state
                // flickering near the edge, and a random 0.15–0.3 second pause follows before
                // steering again.
                if (Geom.Distance(this.pos, this.posTarget) > 1f && this.doCircle)
                {
                    this.doCircle = false;
                    this.seekDelay = 0.15f + NumExtensions.Random(0.15f);
                }
                this.seekDelay -= this.manager.deltatime;
                // Once the pause ends, the ghost accelerates toward speed 0.07 and heads straight
                // for the target. Until then it slows toward zero.
                if (this.seekDelay <= 0f)
                {
                    this.speed.Step(0.01f * this.manager.tStep, 0.07f);
                    this.dir = Geom.DegAngle(this.pos, this.posTarget);
                }
                else
                {
                    this.speed.Step(0.005f * this.manager.tStep, 0f);
                }
            }
            // While a target is held, a soft bounce and a 1.5-radius hurt pulse repeat every 0.335
            // seconds.
            if (this.hurtOtherDelay > 0f)
            {
                this.hurtOtherDelay -= this.manager.deltatime;
                if (this.hurtOtherDelay <= 0f)
                {
                    this.bounce.SetBounce(BounceType.Soft);
                    this.HurtRadius(1.5f, 1);
                    this.hurtOtherDelay = 0.335f;
                }
            }
            this.bobFactor = NumExtensions.EaseTowards(this.bobFactor, 0.1f * this.manager.tStep, 1f);
        }
        else
        {
            // Losing a big target mid-orbit throws the ghost outward from the target's last
            // position at speed 0.1–0.15. It then waits 0.35 seconds before seeking again.
            if (this.doCircle && this.bigtarget)
            {
                this.speed = 0.1f + NumExtensions.Random(0.05f);
                this.dir = Geom.DegAngle(this.posTarget, this.pos);
                this.bounce.SetBounce(BounceType.HardSoft);
                this.seekDelay = 0.35f;
            }
            this.doCircle = false;
            // The idle bob phase advances a little randomly and stays within 0 to 2.
            this.bobFactor += (0.025f + NumExtensions.Random(0.01f)) * this.manager.tStep;
            if (this.bobFactor >= 2f)
            {
                this.bobFactor -= 2f;
            }
            this.seekDelay -= this.manager.deltatime;
            if (this.seekDelay <= 0f)
            {
                // After the pause, the nearest target is searched for on each frame until one is
                // found, and whether it is big is recorded for the case above.
                this.aimableTarget = this.GetClosestTarget(this.pos);
                if (this.aimableTarget != null)
                {
                    EnemyBase enemyBase;
                    if (this.aimableTarget.TryGetComponent<EnemyBase>(out enemyBase))
                    {
                        this.bigtarget = enemyBase.isBig;
                    }
                }
            }
            // With no target, the ghost steers toward a point 2.5 from the player. With ghostIDs
            // 0, 1 and 2, the points sit at 0, 120 and 240 degrees past ghostCircleDirection,
            // spreading three ghosts around the player.
            if (this.aimableTarget == null && this.seekDelay <= 0f)
            {
                Savant playerSavant = this.manager.Level.PlayerSavant;
                Vector2 playerPos = this.manager.P1.transform.position.XY();
                this.speed.Step(0.01f * this.manager.tStep, 0.03f);
                this.dir = Geom.DegAngle(this.pos, playerPos + Geom.ToVectorDeg(2.5f, playerSavant.ghostCircleDirection + 120 * this.ghostID));
            }
            else
            {
                this.speed.Step(0.0035f * this.manager.tStep, 0f);
            }
        }
        // In free flight, the turn animation plays only when the sign of the horizontal velocity
        // changes. flip true means moving right.
        if (!this.doCircle)
        {
            this.velocity = Geom.ToVectorDeg(this.speed, this.dir);
            if (this.velocity.x < 0f && this.flip)
            {
                this.flip = false;
                this.anim.Play("bulletGhostTurnBlue", 0, 0f);
                this.render.flipX = false;
            }
            else if (this.velocity.x > 0f && !this.flip)
            {
                this.flip = true;
                this.anim.Play("bulletGhostTurnBlue", 0, 0f);
                this.render.flipX = true;
            }
            this.pos += this.velocity * this.manager.tStep;
        }
        else
        {
            // doCircle is only true while aimableTarget is non-null, so the orbit reads the
            // target's live aim position rather than posTarget. The angle advances 2–3 degrees per
            // tStep, and the radius follows the eased circleFactor shifted by -0.5.
            this.circleFactor += (0.025f + NumExtensions.Random(0.025f)) * this.manager.tStep;
            this.circleDir += (2f + NumExtensions.Random(1f)) * this.manager.tStep;
            float dist = -0.5f + 1f * Tween.EaseInOut(this.circleFactor);
            this.pos = this.aimableTarget.GetAimPos() + Geom.ToVectorDeg(dist, this.circleDir);
        }
        // The x and y bobs use phases half a unit apart, so the ghost sways along a curve rather
        // than a straight line.
        Vector2 bobOffset = new Vector2(0.15f + 0.3f * Tween.EaseInOut(this.bobFactor), 0.15f + 0.3f * Tween.EaseInOut(this.bobFactor + 0.5f));
        base.transform.position = this.pos + bobOffset;
        // The ghost is removed from the player's list before exploding, so the list never holds a
        // destroyed ghost.
        if (this.fadeDelay > 0f)
        {
            this.fadeDelay -= this.manager.deltatime;
            if (this.fadeDelay <= 0f)
            {
                this.manager.Level.PlayerSavant.RemoveGhost(this);
                this.FireballSplode(3f, "hitsplodeSmall", 10);
            }
        }
    }

    /// <summary>
    /// Explosion size depends on the type. Bomb uses radius 5 with damage 10, vario block radius 5
    /// with damage 35, and fireball or bat bullet radius 3 with damage 10. Every other type ignores
    /// impacts and keeps going.
    /// </summary>
    public override void OnImpact()
    {
        if (this.specialType == SpellType.VarioBlock || this.specialType == SpellType.Bomb)
        {
            if (this.specialType == SpellType.Bomb)
            {
                this.FireballSplode(5f, "hitsplodeMedium", 10);
                return;
            }
            this.FireballSplode(5f, "hitsplodeMedium", 35);
            return;
        }
        else if (this.specialType == SpellType.Fireball || this.specialType == SpellType.BatBullet)
        {
            this.FireballSplode(3f, "hitsplodeSmall", 10);
            return;
        }
    }

    /// <summary>
    /// This has an effect only for ghosts. They leave the player's list, then explode as a small
    /// blast.
    /// </summary>
    public void Kill()
    {
        if (this.specialType == SpellType.Ghost)
        {
            this.manager.Level.PlayerSavant.RemoveGhost(this);
            this.FireballSplode(3f, "hitsplodeSmall", 10);
        }
    }

    /// <summary>
    /// A decelerating ball that pulses radius-2.5 damage and explodes after 0.5 seconds with radius
    /// 5 and damage 100. Its glow is doubled and its collider enlarged to 0.7.
    /// </summary>
    public void LaunchLightningBall(GameManager manager, float speed, float dir)
    {
        this.Init(manager);
        this.speed = speed;
        this.dir = dir;
        this.specialType = SpellType.LightningBall;
        this.updatestate = UpdateLightningBall;
        this.anim.Play("bulletBreaker", 0, 0f);
        this.renderGlow.transform.localScale = new Vector3(2f, 2f, 1f);
        this.pos = this.transform.position;
        this.smoketrailerNum = 30;
        this.smokeTrailDelay = 0.05f;
        this.hurtOtherDelay = 0.1f;
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.fadeDelay = 0.5f;
        this.damage = 0f;
        this.animspeedFactor = 1f;
        this.circleCollider.radius = 0.7f;
    }

    private void UpdateLightningBall()
    {
        this.velocity = Geom.ToVectorDeg(this.speed, this.dir);
        this.pos += this.velocity * this.manager.tStep;
        this.transform.position = this.pos;
        // Speed eases toward zero and snaps to exactly zero below 0.005, so the ball comes to a
        // full stop.
        NumExtensions.Ease(ref this.speed, 0.05f * this.manager.tStep, 0f);
        if (this.speed <= 0.005f)
        {
            this.speed = 0f;
        }
        // This smoke countdown runs on tStep, unlike the fireball's, and allows up to 30 puffs.
        if (this.smoketrailerNum > 0 && this.smokeTrailDelay.Countdown(this.manager.tStep))
        {
            this.manager.SplodeSmokeFX(this.pos + Geom.ToVectorDeg(0.5f, NumExtensions.Random(360f)), 1.25f + NumExtensions.Random(0.5f));
            this.smokeTrailDelay = 0.01f;
            this.smoketrailerNum--;
        }
        Vector2 cameraPos = Camera.main.transform.position;
        // Both timers drop by the same deltatime. Pulses land near 0.1 and 0.3 seconds. At 0.5
        // seconds the explosion fires and the return skips any further pulse on the destroyed
        // shot.
        if (this.fadeDelay > 0f)
        {
            this.fadeDelay -= this.manager.deltatime;
            if (this.fadeDelay <= 0f)
            {
                this.FireballSplode(5f, "hitsplode", 100);
                return;
            }
            this.hurtOtherDelay -= this.manager.deltatime;
            if (this.hurtOtherDelay <= 0f)
            {
                this.HurtRadius(2.5f, 1);
                this.hurtOtherDelay = 0.2f;
                // Once the ball has nearly stopped, every third pulse adds a tiny hit effect.
                if (this.speed <= 0.035f)
                {
                    if (this.tick % 3 == 0)
                    {
                        this.manager.HitSplodeFX(this.pos, "hitsplodeTiny");
                    }
                    this.tick++;
                }
            }
        }
    }

    /// <summary>
    /// The chainsaw flies straight with contact damage 15. After seekDelay it brakes and reverses
    /// like a boomerang, and it explodes after 3 seconds.
    /// </summary>
    public void LaunchChainsaw(GameManager manager, float speed, float dir, float seekDelay)
    {
        this.Init(manager);
        this.speed = speed;
        this.dir = dir;
        this.specialType = SpellType.Chainsaw;
        this.bounce.SetBounce(BounceType.HardFast);
        this.seekDelay = seekDelay;
        this.updatestate = UpdateChainsaw;
        this.anim.Play("bulletChain", 0, 0f);
        this.pos = this.transform.position;
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.fadeDelay = 3f;
        this.damage = 15f;
        this.animspeedFactor = 1.5f;
        this.circleCollider.radius = 0.65f;
        this.SplitAsteroid = true;
    }

    private void UpdateChainsaw()
    {
        // Here velocity already holds the per-frame displacement, because tStep is applied before
        // adding. Other modes multiply velocity by tStep when moving.
        this.velocity = Geom.ToVectorDeg(this.speed * this.manager.tStep, this.dir);
        this.pos += this.velocity;
        this.transform.position = this.pos;
        this.seekDelay -= this.manager.deltatime;
        if (this.seekDelay <= 0f)
        {
            // A negative speed moves the chainsaw backwards along dir. Starting from 0.3, reaching
            // -0.3 takes 60 tSteps.
            this.speed.Step(0.01f * this.manager.tStep, -0.3f);
        }
        // Below 0.1, which includes moving backwards, the spin animation ramps toward five times
        // normal speed.
        if (this.speed < 0.1f)
        {
            this.animspeedFactor.Step(0.2f * this.manager.tStep, 5f);
        }
        if (this.fadeDelay > 0f)
        {
            this.fadeDelay -= this.manager.deltatime;
            if (this.fadeDelay <= 0f)
            {
                this.FireballSplode(3f, "hitsplodeSmall", 10);
            }
        }
    }

    /// <summary>
    /// The homer is a shield that orbits the point where the player stood at launch. circleFactor
    /// is the starting phase in turns, so 0.25 starts at 90 degrees and radius 1.75.
    /// </summary>
    public void LaunchHomer(GameManager manager, float circleFactor)
    {
        this.Init(manager);
        this.circleFactor = circleFactor;
        this.specialType = SpellType.Homer;
        this.updatestate = UpdateHomer;
        this.anim.Play("bulletFlash", 0, 0f);
        this.pos = this.manager.P1.transform.position.XY();
        this.transform.position = this.pos + Geom.ToVectorDeg(1.75f, circleFactor * 360f);
        this.fadeDelay = 2f;
        this.damage = 15f;
        this.doCircle = true;
        this.animspeedFactor = 3f;
        this.circleCollider.radius = 0.65f;
        this.speed = 0.05f;
    }

    private void UpdateHomer()
    {
        if (this.doCircle)
        {
            // The base orbit rate is 0.0175 turns per tStep, about 6.3 degrees.
            this.circleFactor += 0.0175f * this.manager.tStep;
            // Launch sets fadeDelay to 2, so both speed-ups apply from the first frame. fadeProgress grows
            // from one third toward 1 as the timer runs out, which speeds the orbit and raises the
            // shield pitch up to 1.5.
            if (this.fadeDelay < 3f)
            {
                float fadeProgress = 1f - this.fadeDelay.FindMidFactor(0f, 3f);
                this.circleFactor += 0.0175f * fadeProgress * this.manager.tStep;
                this.manager.Level.PlayerSavant.SetShieldPitch(1f + fadeProgress * 0.5f);
            }
            // The orbit radius is 1.75 + 0.75 × speed. Speed grows by 4% per tStep, so the shield
            // spirals outward faster and faster; at speed 0.05 the radius is 1.7875.
            if (this.fadeDelay < 2f)
            {
                this.speed += 0.04f * this.speed * this.manager.tStep;
            }
            float d = 1.75f + this.speed * 0.75f;
            this.transform.position = this.pos + Geom.ToVectorDeg(d, this.circleFactor * 360f);
            // The sprite faces along the orbit tangent, 90 degrees ahead of the radius angle.
            base.transform.localEulerAngles = new Vector3(0f, 0f, 90f + this.circleFactor * 360f);
            this.fadeDelay -= this.manager.deltatime;
            // When the orbit ends, the shield flies straight along its last tangent for 0.1
            // seconds and then explodes. The end sound and the player signal fire once here.
            if (this.fadeDelay <= 0f)
            {
                this.doCircle = false;
                this.fadeDelay = 0.1f;
                this.dir = base.transform.localEulerAngles.z;
                this.manager.sfx.PlaySpecialSFX(this.sfxShieldEnd, 1f, 1f, 0f);
                this.manager.Level.PlayerSavant.SignalShieldEnd();
                this.pos = this.transform.position;
                return;
            }
        }
        else
        {
            this.pos += Geom.ToVectorDeg(0.75f * this.manager.tStep, this.dir);
            this.transform.position = this.pos;
            this.fadeDelay -= this.manager.deltatime;
            if (this.fadeDelay <= 0f)
            {
                this.FireballSplode(3f, "hitsplodeSmall", 10);
            }
        }
    }

    /// <summary>
    /// The bomb follows the same gravity arc as the fireball but has no timer. It explodes only
    /// through OnImpact, or is removed silently when it leaves the view.
    /// </summary>
    public void LaunchBomb(GameManager manager, float speed, float dir)
    {
        this.Init(manager);
        this.speed = speed;
        this.dir = dir;
        this.specialType = SpellType.Bomb;
        this.updatestate = UpdateBomb;
        this.anim.Play("bulletBomb", 0, 0f);
        this.damage = 0f;
        this.pos = this.transform.position;
        base.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.animspeedFactor = 1f;
        this.circleCollider.radius = 0.65f;
    }

    private void UpdateBomb()
    {
        this.pos += this.velocity * this.manager.tStep;
        this.velocity.y.Step(0.0075f * this.manager.tStep, -0.3f);
        this.transform.position = this.pos;
        Vector3 cameraPos = Camera.main.transform.position;
        // Bounds are 12 units horizontally and 8 vertically from the camera. Each bound is tested
        // only in the direction the bomb is moving.
        if (this.velocity.x > 0f && this.pos.x > cameraPos.x + 12f)
        {
            this.Destroy();
        }
        if (this.velocity.x < 0f && this.pos.x < cameraPos.x - 12f)
        {
            this.Destroy();
        }
        if (this.velocity.y > 0f && this.pos.y > cameraPos.y + 8f)
        {
            this.Destroy();
        }
        if (this.velocity.y < 0f && this.pos.y < cameraPos.y - 8f)
        {
            this.Destroy();
        }
    }

    /// <summary>
    /// index staggers when blocks start seeking. Index 0 waits 0.5 seconds and index 2 waits 0.3;
    /// from index 5 on, steering starts at once. Blocks explode after 7 seconds.
    /// </summary>
    public void LaunchVarioBlock(GameManager manager, float speed, float dir, int index)
    {
        this.Init(manager);
        this.speed = speed;
        this.dir = dir;
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.seekDelay = 0.5f - index * 0.1f;
        this.specialType = SpellType.VarioBlock;
        this.fadeDelay = 7f;
        this.updatestate = UpdateVarioBlock;
        this.anim.Play("bulletVario", 0, 0f);
        manager.sfx.PlayHUDC(manager.sfx.sfxGhostSpawn, 1f, 1.25f, 0f);
        this.damage = 0f;
        this.circleFactor = 0f;
        this.pos = transform.position;
        base.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.animspeedFactor = 1f;
        this.circleCollider.radius = 0.65f;
    }

    private void UpdateVarioBlock()
    {
        float targetAngle = 0f;
        // circleFactor eases toward 1, ramping the turn rate up to 3 degrees per tStep so blocks
        // start turning gently.
        this.circleFactor.Ease(0.05f * this.manager.tStep, 1f);
        float turnStep = 3f * this.circleFactor * this.manager.tStep;
        this.seekDelay -= this.manager.deltatime;
        // The block steers toward the nearest target, or toward the player if there is none. Once
        // within 1 degree of the heading, it holds course for another 0.5 seconds.
        if (this.seekDelay <= 0f)
        {
            Aimable closestTarget = this.GetClosestTarget(this.transform.position);
            if (closestTarget != null)
            {
                targetAngle = Geom.DegAngle(this.transform.position, closestTarget.transform.position);
                this.dir = Mathf.MoveTowardsAngle(this.dir, targetAngle, turnStep);
            }
            else
            {
                targetAngle = Geom.DegAngle(this.transform.position, this.manager.P1.transform.position);
                this.dir = Mathf.MoveTowardsAngle(this.dir, targetAngle, turnStep);
            }
            if (Mathf.DeltaAngle(this.dir, targetAngle).Abs() < 1f)
            {
                this.seekDelay = 0.5f;
            }
            float angleOff = Mathf.DeltaAngle(this.dir, targetAngle).Abs();
            // Speed targets 0.3 when aimed straight at the goal and 0.05 when 90 degrees off, so
            // blocks slow down while turning hard.
            float targetSpeed = 0.05f + 0.25f * (1f - angleOff.FindMidFactor(0f, 90f));
            this.speed.Ease(0.05f * this.manager.tStep, targetSpeed);
            // The animation plays faster when the block is within 45 degrees of its heading.
            if (angleOff > 45f)
            {
                this.animspeedFactor.Ease(0.15f * this.manager.tStep, 1f);
            }
            else
            {
                this.animspeedFactor.Ease(0.15f * this.manager.tStep, 3f);
            }
        }
        this.velocity = Geom.ToVectorDeg(this.speed, this.dir);
        this.pos += this.velocity * this.manager.tStep;
        this.transform.position = this.pos;
        this.fadeDelay -= this.manager.deltatime;
        // The timed explosion matches the vario block's impact explosion: radius 5, damage 35.
        if (this.fadeDelay <= 0f)
        {
            this.FireballSplode(5f, "hitsplodeMedium", 35);
        }
    }

    /// <summary>
    /// The meteor is launched as SpellType.Meteor with a large 2.7 collider, an enlarged glow, a
    /// screen shake and contact damage 15. It splits asteroids and leaves the view instead of
    /// exploding.
    /// </summary>
    public void LaunchAsteroid(GameManager manager, float speed, float dir)
    {
        this.Init(manager);
        this.speed = speed;
        this.dir = dir;
        this.specialType = SpellType.Meteor;
        this.updatestate = UpdateAsteroid;
        this.anim.Play("bulletAsteroid", 0, 0f);
        this.renderGlow.transform.localScale = new Vector3(4f, 6f, 1f);
        this.circleFactor = 0f;
        this.pos = this.transform.position;
        manager.WildShake(0.24f, 0.02f, 3);
        this.velocity = Geom.ToVectorDeg(speed, dir);
        this.transform.localEulerAngles = new Vector3(0f, 0f, dir + 180f);
        this.bounce.SetBounce(BounceType.Mini);
        this.scale = new Vector2(1.25f, 0.75f);
        this.damage = 15f;
        this.animspeedFactor = 1f;
        this.smokeTrailDelay = 3f;
        this.seekDelay = 3f;
        this.SplitAsteroid = true;
        this.circleCollider.radius = 2.7f;
    }

    private void UpdateAsteroid()
    {
        // Entry phase: circleFactor goes from 0 to 1 at 0.045 per deltastepUnscaled, about 23
        // steps. Speed falls from 1.5 toward 0.04, and scale morphs from (4.25, 1.25) to (2.75,
        // 2.75).
        if (this.circleFactor < 1f)
        {
            this.circleFactor += 0.045f * this.manager.deltastepUnscaled;
            this.speed = 1.5f - 1.46f * Tween.EaseOut(this.circleFactor);
            this.velocity = Geom.ToVectorDeg(this.speed, this.dir);
            this.pos += this.velocity * this.manager.deltastepUnscaled;
            float baseScale = 2.75f;
            float stretch = 1.5f;
            this.scale = new Vector2(baseScale + stretch - stretch * this.circleFactor, baseScale - stretch + stretch * this.circleFactor);
        }
        else
        {
            // circleFactor is never reset, so after entry the meteor stays in this cruise branch,
            // easing speed toward 1.
            this.velocity = Geom.ToVectorDeg(this.speed, this.dir);
            this.pos += this.velocity * this.manager.tStep;
            this.transform.position = this.pos;
            NumExtensions.Ease(ref this.speed, 0.05f * this.manager.tStep, 1f);
        }
        // This write includes the shake offset and overrides the plain position set in the cruise
        // branch.
        base.transform.position = this.pos + shake.offset;
        this.smokeTrailDelay -= this.manager.tStep;
        // Every 3 tStep units, a burst spawns 2 units behind the direction of travel and is drawn
        // just under the meteor sprite.
        if (this.smokeTrailDelay <= 0f)
        {
            this.smokeTrailDelay = 3f;
            Vector2 v = Geom.ToVectorDeg(2f, this.dir + 180f + 45f.Slingr());
            this.manager.SplodeFXBig(this.transform.position + v.XYZ(0f), 0.6f, 0.8f).SetOrder(this.render.sortingOrder - 1);
        }
        this.seekDelay -= this.manager.deltastepUnscaled;
        // After 3 units of unscaled time, the shake is reapplied on every frame for the rest of
        // the flight.
        if (this.seekDelay <= 0f)
        {
            this.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
        }
        // The removal margin is 15 units on every side, wider than the bomb's, to fit the meteor's
        // large size.
        Vector2 cameraPos = Camera.main.transform.position;
        if (this.velocity.x > 0f && this.pos.x > cameraPos.x + 15f)
        {
            this.Destroy();
        }
        if (this.velocity.x < 0f && this.pos.x < cameraPos.x - 15f)
        {
            this.Destroy();
        }
        if (this.velocity.y > 0f && this.pos.y > cameraPos.y + 15f)
        {
            this.Destroy();
        }
        if (this.velocity.y < 0f && this.pos.y < cameraPos.y - 15f)
        {
            this.Destroy();
        }
    }

    /// <summary>
    /// Objects count as in the radius when their transform is strictly closer than it. Wyrm enemies
    /// run their own collision check with a fixed damage of 3. Other enemies, and objects tagged
    /// Hurtable, Boss or DangerBullet, get HitByExplosion with dmg, and bubble clusters get the
    /// spell id.
    /// </summary>
    private void SplodeEnemies(float radius, int dmg)
    {
        Vector3 position = this.transform.position;
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < enemies.Length; i++)
        {
            GameObject enemy = enemies[i];
            EnemyWyrm enemyWyrm;
            if (enemy.TryGetComponent<EnemyWyrm>(out enemyWyrm))
            {
                enemyWyrm.CheckSpecialShotCollision(this, 3, radius);
            }
            else
            {
                Hurtable hurtable;
                if (Vector2.Distance(position, enemy.transform.position) < radius && enemy.TryGetComponent<Hurtable>(out hurtable))
                {
                    hurtable.HitByExplosion(position, dmg, this);
                }
            }
        }
        // The three tags are gathered into one list so a single loop handles them.
        List<GameObject> others = new List<GameObject>();
        others.AddRange(GameObject.FindGameObjectsWithTag("Hurtable"));
        others.AddRange(GameObject.FindGameObjectsWithTag("Boss"));
        others.AddRange(GameObject.FindGameObjectsWithTag("DangerBullet"));
        foreach (GameObject other in others)
        {
            Hurtable otherHurtable;
            if (Vector2.Distance(position, other.transform.position) < radius && other.TryGetComponent<Hurtable>(out otherHurtable))
            {
                otherHurtable.HitByExplosion(position, dmg, this);
            }
        }
        // Bubble clusters come from the manager's list rather than tags and take the spell id
        // instead of a damage value.
        foreach (ClusterBubble clusterBubble in this.manager.bubbleClusters)
        {
            if (Vector2.Distance(position, clusterBubble.transform.position) < radius)
            {
                clusterBubble.HitByExplosion(this, this.spellID);
            }
        }
    }

    /// <summary>
    /// This is the same scan as SplodeEnemies, but it uses HurtByBullet, passes dmg through to
    /// wyrms, and skips bubble clusters.
    /// </summary>
    private void HurtRadius(float radius, int dmg)
    {
        Vector3 position = this.transform.position;
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < enemies.Length; i++)
        {
            GameObject enemy = enemies[i];
            EnemyWyrm enemyWyrm;
            if (enemy.TryGetComponent<EnemyWyrm>(out enemyWyrm))
            {
                enemyWyrm.CheckSpecialShotCollision(this, dmg, radius);
            }
            else
            {
                Hurtable hurtable;
                if (Vector2.Distance(position, enemy.transform.position) < radius && enemy.TryGetComponent<Hurtable>(out hurtable))
                {
                    hurtable.HurtByBullet(this, dmg);
                }
            }
        }
        List<GameObject> others = new List<GameObject>();
        others.AddRange(GameObject.FindGameObjectsWithTag("Hurtable"));
        others.AddRange(GameObject.FindGameObjectsWithTag("Boss"));
        others.AddRange(GameObject.FindGameObjectsWithTag("DangerBullet"));
        foreach (GameObject other in others)
        {
            Hurtable otherHurtable;
            if (Vector2.Distance(position, other.transform.position) < radius && other.TryGetComponent<Hurtable>(out otherHurtable))
            {
                otherHurtable.HurtByBullet(this, dmg);
            }
        }
    }

    /// <summary>
    /// Restores the values that some Launch methods change: glow scale, collider radius, asteroid
    /// splitting and the scale multiplier.
    /// </summary>
    private void OnReset()
    {
        this.renderGlow.transform.localScale = Vector3.one;
        this.circleCollider.radius = 0.425f;
        this.SplitAsteroid = false;
        this.scale = Vector2.one;
    }

    /// <summary>
    /// Ignores targets with priority -100000 or below, inactive ones, and any outside angleDelta
    /// degrees of aimAngle. It picks the smallest angle difference, unless some candidate has a
    /// positive priority, in which case the highest priority wins. For example, with a 35-degree
    /// cone, a priority-0 target at 10 degrees loses to a priority-5 target at 30 degrees.
    /// </summary>
    public Aimable GetAutoAimTargetNarrow(Vector2 center, float aimAngle, float angleDelta = 15f)
    {
        Aimable result = null;
        float bestAngleDiff = 1000f;
        int bestPriority = 0;
        Aimable priorityResult = null;
        foreach (Aimable aimable in this.manager.aimables)
        {
            int aimPriority = aimable.GetAimPriority();
            if (aimPriority > -100000)
            {
                float angle = Geom.DegAngle(center, aimable.GetAimPos());
                float angleDiff = Mathf.DeltaAngle(aimAngle, angle).Abs();
                if (angleDiff < angleDelta && aimable.gameObject.activeInHierarchy)
                {
                    if (angleDiff < bestAngleDiff)
                    {
                        bestAngleDiff = angleDiff;
                        result = aimable;
                    }
                    // bestPriority starts at 0, so a priority of 0 or less never triggers the override.
                    if (aimPriority > bestPriority)
                    {
                        bestPriority = aimPriority;
                        priorityResult = aimable;
                    }
                }
            }
        }
        if (priorityResult != null)
        {
            result = priorityResult;
        }
        return result;
    }

    /// <summary>
    /// Picks the nearest active target with priority above -100. A positive-priority target
    /// overrides this only if it was the nearest seen so far when the loop reached it, so the
    /// result can depend on list order.
    /// </summary>
    public Aimable GetClosestTarget(Vector2 center)
    {
        Aimable result = null;
        int bestPriority = 0;
        Aimable priorityResult = null;
        float nearestDist = 10000f;
        foreach (Aimable aimable in this.manager.aimables)
        {
            int aimPriority = aimable.GetAimPriority();
            if (aimPriority > -100000)
            {
                float dist = Geom.Distance(center, aimable.GetAimPos());
                if (dist < nearestDist && aimable.gameObject.activeInHierarchy && aimPriority > -100)
                {
                    nearestDist = dist;
                    result = aimable;
                    if (aimPriority > bestPriority)
                    {
                        bestPriority = aimPriority;
                        priorityResult = aimable;
                    }
                }
            }
        }
        if (priorityResult != null)
        {
            result = priorityResult;
        }
        return result;
    }

    /// <summary>
    /// An empty override: defeating an enemy triggers nothing for these shots.
    /// </summary>
    public override void OnDefeatEnemy(int hits = 1)
    {
    }
}
