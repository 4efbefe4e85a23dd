/*
 * Runs one pooled enemy projectile that can act as any DangerBulletType, switching its behaviour
 * by the value in bulletType. Each Launch method sets the kind and its starting state, then calls
 * OnReset, which clears the fields that all kinds share. Update then sends each frame to that
 * kind's routine, which moves pos (and for Flailers posOffset) and places the transform from them.
 * Init must supply manager and level before any launch, since launching, moving and hit handling
 * all read them. A bullet ends by deactivating its GameObject, and trigger contacts, bullets,
 * explosions and ripples reach it through Collide, HurtByBullet, HitByExplosion and HitByRipple.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Shapes;

public class DangerBullet : Hurtable
{
    /// <summary>
    /// Chooses which per-kind routine Update calls; each Launch method sets it.
    /// </summary>
    public DangerBulletType bulletType;
    /// <summary>
    /// Logical position moved by the update routines; the transform is rebuilt from it each frame,
    /// so writing only transform.position is overwritten on the next Update.
    /// </summary>
    Vector2 pos;
    Vector2 velocity;
    float gravity;

	GameManager manager;
	LevelManagerBase level;

	[SerializeField]
	Animator anim;

	[SerializeField]
	SpriteRenderer render;

	/// <summary>
	/// Highest BoltSuper volley that has deflected this bullet; OnReset sets it to -1.
	/// </summary>
	int volleyID;
	/// <summary>
	/// Hurt-flash countdown in Update calls, not in seconds; only UpdateScarecrowBullet counts it
	/// down and clears the flash.
	/// </summary>
	int flashDelay;
    /// <summary>
    /// Bouncer phase: 0 drops onto the first dodge spot, 1 hops to the second, 2 flies off
    /// ballistically, 3 is finished.
    /// </summary>
    int action = 0;
    float fadeFactor = 1f;
    float animSpeed = 1f;
    bool bounceReverse;
    float bounceFactor;
    /// <summary>
    /// Start of the current Bouncer arc; posTarget is the dodge spot being aimed at.
    /// </summary>
    Vector2 posOrig, posTarget;
    /// <summary>
    /// Added to pos only when drawing, so a Flailer's wave bobs the sprite without changing its
    /// straight path.
    /// </summary>
    Vector2 posOffset;

    /// <summary>
    /// Dodge spot the Bouncer is landing on; it is swapped for the other spot after the first
    /// landing.
    /// </summary>
    DodgeSpot dodgespot;

    public float bounceHeight = 4.5f;

    Shake shake;
    Bounce bounce;

    /// <summary>
    /// Shake and Bounce are created here so that OnReset and every Update can read bounce.scale and
    /// shake.offset from the start.
    /// </summary>
    private void Awake()
    {
        shake = new Shake();
        bounce = new Bounce();
    }

    /// <summary>
    /// Must be called before any Launch method, which read manager.sfx and level.DodgeSpots.
    /// </summary>
    public void Init(GameManager manager, LevelManagerBase level)
	{
		this.manager = manager;
		this.level = level;
    }

    /// <summary>
    /// Time factor and time step, cached from the manager at the top of each Update for the
    /// routines to share.
    /// </summary>
    float tg;
    float t;
    Vector2 scale;

    /// <summary>
    /// Distance per time step along homeDirection; homer and chain bullets recompute it from
    /// homeFactor, and the scarecrow eases it.
    /// </summary>
    float homeSpeed;
    float homeDirection;
    /// <summary>
    /// Remaining life in seconds for most kinds; Chopper and Bat subtract manager.deltatime and the
    /// scarecrow subtracts a scaled delta.
    /// </summary>
    float life;
    float homeDelay;
    float homeSpeedupDelay;
    float homeStopDelay;
    /// <summary>
    /// Progress value: for homer and chain bullets it steps from 0 toward 1 after homeDelay; for a
    /// Flailer wave it is the phase.
    /// </summary>
    float homeFactor;
    /// <summary>
    /// Extra degrees blended into the homer's heading as homeFactor grows, ±180 so the bullet turns
    /// back on itself.
    /// </summary>
    float homeOffset;
    float homeTarget;
    float homeStep;
    float wrapMax;
    bool turned;
    float knockbackSpeed;
    float knockbackDir;
    int ticks;

    [SerializeField]
    Sprite[] starDebris;

    [SerializeField]
    Sprite[] chainDebris;

    [SerializeField]
    AudioClip sfxBounceA, sfxBounceB, sfxHomerLoop, sfxChainAttack, sfxChainStop, sfxGhostTurn, sfxGhostHurt, sfxGhostKamikaze, sfxGhostIdle, sfxGhostDefeat;

    /// <summary>
    /// For chain bullets, switches to a falling knocked-away path; for the scarecrow, it is set on
    /// defeat.
    /// </summary>
    public bool deflect;
    bool upsideDown;
    /// <summary>
    /// Thrower that can catch a returning chain bullet.
    /// </summary>
    ChainARang chainarangMaster;
    public bool isIndestructable;
    float idleDelay;
    float pan;
    /// <summary>
    /// Only scarecrow bullets use hit points; LaunchScarecrowBullet sets 10 and OnReset does not
    /// touch this field.
    /// </summary>
    int hp = 15;

    [SerializeField]
    CircleCollider2D circleCollider;

    /// <summary>
    /// Latch so StopSound runs once, on the first frame that manager.gameover is seen.
    /// </summary>
    bool playerDead;

    /// <summary>
    /// Freezes the animation and sets isGrabbed, which makes Update and Collide return early, so
    /// the bullet stops moving and ignores hits.
    /// </summary>
    public void Grab()
    {
        anim.speed = 0;
        animSpeed = 0;
        isGrabbed = true;
    }

    /// <summary>
    /// Picking up simply returns the object to its inactive, pooled state.
    /// </summary>
    public void OnPickup(PlayerBase playable)
    {
        gameObject.SetActive(false);
    }
    private void Update()
    {

        tg = manager.GetTimeFactor();
        t = manager.tStep;

        // The time values above are still read while grabbed; only movement and transform updates
        // are skipped.
        if (isGrabbed == true)
        {
            return;
        }

        // Animation speed follows the game's time factor, so slow-motion also slows the sprite.
        anim.speed = animSpeed * tg;

        // The first frame after game over stops this kind's attack sound channel.
        if(playerDead == false && manager.gameover == true)
        {
            playerDead = true;
            StopSound();
        }

        switch (bulletType)
        {
            case DangerBulletType.Regular: UpdateRegular(); break;
            case DangerBulletType.Bouncer: UpdateBounce(); break;
            case DangerBulletType.Homer: UpdateHomerV3(); break;
            case DangerBulletType.Flailer: UpdateFlailer(); break;
            case DangerBulletType.ScarecrowBullet: UpdateScarecrowBullet();break;
            case DangerBulletType.ChainBullet: UpdateChain(); break;
            case DangerBulletType.Chopper:
            case DangerBulletType.Bat: UpdateChopper(); break;
        }

        // The transform is rebuilt from pos, posOffset and the shake offset, and the scale is
        // multiplied by the bounce scale after the routine has run.
        this.transform.position = pos + posOffset + shake.offset;

        this.transform.localScale = scale * bounce.scale;
        shake.Update();
        bounce.Update();
    }

    /// <summary>
    /// Drives the Bouncer through two eased arcs across the dodge spots and then a ballistic exit.
    /// With reverse false it lands on DodgeSpots[0], then DodgeSpots[1], then flies right; with
    /// reverse true the order and direction are mirrored.
    /// </summary>
    private void UpdateBounce()
    {
        // dest is read before any spot swap in this frame, so the descent always eases toward the
        // spot held at the start of the frame.
        Vector2 dest = dodgespot.transform.position;

        posTarget = dodgespot.transform.position;

        if (action == 0)
        {
            // During the first half the factor gains 0.0275·t per frame and afterwards 0.0175·t;
            // at t = 1 the rise takes about 19 frames and the fall about 29.
            bounceFactor += 0.0175f * t;
            if (bounceFactor < 0.5f)
            {
                bounceFactor += 0.01f * t;
                pos.y = posOrig.y + 2.5f * Tween.EaseOut(bounceFactor * 2);
            }
            else
            {
                // The second half eases down from a peak 2.5 above the start to the dodge spot's
                // height.
                float peakY = posOrig.y + 2.5f;
                pos.y = peakY + (dest.y - peakY) * Tween.EaseIn(bounceFactor * 2 - 1);
            }
            posTarget = dodgespot.transform.position;
            pos.x = posOrig.x + (posTarget.x - posOrig.x) * Tween.EaseOut(bounceFactor);

            // Landing: shakes the bullet and camera, restarts the arc from here and aims at the
            // other dodge spot. Because the next block is not an else, phase 1 starts in this same
            // frame.
            if (bounceFactor >= 1)
            {
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                posOrig = pos;
                bounceFactor = 0;
                action = 1;
                manager.sfx.PlayEnemyB(sfxBounceA, 1f, 1f, 0f);
                anim.Play("bulletBreakerJump");

                // The first landing shakes the elevator on the side being landed on and retargets
                // the opposite spot.
                if (bounceReverse == false)
                {
                    dodgespot = level.DodgeSpots[1].GetComponent<DodgeSpot>();
                    level.elevatorL.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                else
                {
                    dodgespot = level.DodgeSpots[0].GetComponent<DodgeSpot>();
                    level.elevatorR.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                posOrig = pos;

                posTarget = dodgespot.transform.position;
            }
        }

        // Second hop: the height comes from bounceHeight, reset to 4.5 by OnReset, and x moves
        // linearly rather than eased.
        if (action == 1)
        {
            float hopHeight = bounceHeight;

            bounceFactor += 0.0175f * t;
            if (bounceFactor < 0.5f)
            {
                pos.y = posOrig.y + hopHeight * Tween.EaseOut(bounceFactor * 2);
            }
            else
            {
                float peakY = posOrig.y + hopHeight;
                pos.y = peakY + (dest.y - peakY) * Tween.EaseIn(bounceFactor * 2 - 1);
            }
            posTarget = dodgespot.transform.position;
            // posTarget is re-read every frame, so a moving dodge spot pulls the hop with it.
            pos.x = posOrig.x + (posTarget.x - posOrig.x) * bounceFactor;

            if (bounceFactor >= 1)
            {
                shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                manager.ShakeCam(0.06f, 0.06f, true, 0.01f, 0.01f);
                action = 2;
                manager.sfx.PlayEnemyB(sfxBounceB, 1f, 1f, 0f);
                anim.Play("bulletBreakerJump");

                // Kick for the exit flight: 0.07 sideways away from the path's start side and
                // 0.175 upward.
                float kickX = 0.07f;
                float kickY = 0.175f;
                if (bounceReverse == false)
                {
                    velocity = new Vector2(kickX, kickY);
                    level.elevatorR.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
                else
                {
                    velocity = new Vector2(-kickX, kickY);
                    level.elevatorL.shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                }
            }
        }

        // Ballistic exit: velocity.y is stepped toward -0.5 and velocity.x toward 0 each frame.
        if (action == 2)
        {
            pos += velocity * t;

            velocity.y.Step(0.01f * t, -0.5f);
            velocity.x.Step(0.0002f * t, 0);

            // The test reads the transform, which still holds last frame's drawn position, so exit
            // is detected one frame late.
            if (this.transform.position.y <= -12)
            {
                action = 3;
                gameObject.SetActive(false);
            }
        }
    }


    private void UpdateHomer()
    {

        homeDelay -= Time.deltaTime * tg;
        homeStopDelay -= Time.deltaTime * tg;

        float speedFactor = homeSpeed.FindMidFactor(0.05f, 0.25f);

        float speedGlue = 3;

        if (homeDelay <= 0 && homeStopDelay > 0)
        {
            float angle = Geom.DegAngle(this.transform.position, level.P1.transform.position);
            homeDirection = Mathf.MoveTowardsAngle(homeDirection, angle, speedGlue * t);
        }

        homeSpeedupDelay -= Time.deltaTime * tg;

        if (homeSpeedupDelay <= 0)
        {
            homeSpeed.Step(0.0015f * t, 0.25f);
        }
        else
        {
            homeSpeed.Step(0.0015f * t, 0.1f);
        }
        pos += Geom.ToVectorDeg(homeSpeed * t, homeDirection);

        float s = homeSpeed.FindMidFactor(0.22f, 0.25f);

        float sx = 1 + 0.5f * s;
        float sy = 1 - 0.5f * s;
        scale = new Vector2(sx, sy);

        this.transform.localEulerAngles = new Vector3(0, 0, homeDirection);

        life -= Time.deltaTime * tg;

        if (life <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    private void UpdateHomerV2()
    {
        if (homeDelay > 0)
        {
            homeDelay -= Time.deltaTime * tg;
        }
        else
        {
            if (turned == false)
            {
                homeStep = homeStep.EaseTowards(0.1f, 4);
            }
            else
            {
                homeStep = homeStep.EaseTowards(0.2f, 0);
            }

            animSpeed = animSpeed.EaseTowards(0.125f, 5);

            float a = homeDirection;
            float angle = Geom.DegAngle(this.transform.position, level.P1.transform.position);

            homeDirection = Mathf.MoveTowardsAngle(homeDirection, angle, homeStep * t);

            float change = (homeDirection - a).Abs();

            wrapMax -= change;

            if (wrapMax <= 0)
            {
                turned = true;
            }
        }

        homeSpeedupDelay -= Time.deltaTime * tg;

        if (homeSpeedupDelay <= 0)
        {
            homeSpeed.Step(0.00325f * t, 0.5f);
        }
        else
        {
            homeSpeed.Step(0.00165f * t, 0.1f);
        }
        pos += Geom.ToVectorDeg(homeSpeed * t, homeDirection);

        this.transform.localEulerAngles = new Vector3(0, 0, homeDirection);

        life -= Time.deltaTime * tg;

        if (life <= 0)
        {
            manager.sfx.StopSFXC();
            gameObject.SetActive(false);
        }
        else
        {

            float volume = 0.25f + 0.75f * life.FindMidFactor(0, 5);

            float pitch = 1 + 0.5f * homeSpeed.FindMidFactor(0.22f, 0.35f);
            float pan = (transform.position.x / 4f).Clamp(-1, 1); ;

            manager.sfx.AdjustSFXC(volume, pitch, pan);
        }

        ticks++;

        if (ticks % 2 == 0)
        {
            var debris = manager.CreateDebris(transform.position, starDebris.RandomItem());
            if (debris != null)
            {
                debris.SetGravity(0);
                debris.SetVelocity(Vector2.zero);
                debris.SetAngle(homeDirection);
                debris.SetLife(1);
                debris.SetFade(0.075f);
                debris.dontRotate = true;
            }
        }
    }

    /// <summary>
    /// Homer flight: straight for homeDelay seconds, then homeFactor rises and blends homeOffset
    /// into the heading, so the bullet curls round by up to half a turn. At t = 1 homeFactor needs
    /// about 53 frames (1 / 0.019) to reach 1.
    /// </summary>
    private void UpdateHomerV3()
    {
        if (homeDelay > 0)
        {
            homeDelay -= Time.deltaTime * tg;
        }
        else
        {
            homeFactor.Step(0.019f * t, 1);
            animSpeed = animSpeed.EaseTowards(0.125f, 5);
        }
        // Speed starts at 0.3 and is lowered by up to 0.2 as the curl begins.
        homeSpeed = 0.3f - 0.2f * Tween.EaseOut(homeFactor * 2);

        // The curl is applied on top of homeDirection without changing it, so debris below still
        // uses the base heading.
        float off = homeOffset * Tween.EaseInOut(homeFactor);

        pos += Geom.ToVectorDeg(homeSpeed * t, homeDirection + off);

        this.transform.localEulerAngles = new Vector3(0, 0, homeDirection + off);

        life -= Time.deltaTime * tg;

        if (life <= 0)
        {
            manager.sfx.StopSFXC();
            gameObject.SetActive(false);
        }
        else
        {

            // The loop started in LaunchHomer is shaped every frame: volume keeps a floor of 0.25
            // plus up to 0.75 taken from life over the 0–5 range, and pitch rises with speed.
            float volume = 0.25f + 0.75f * life.FindMidFactor(0, 5);

            float pitch = 1 + 0.5f * homeSpeed.FindMidFactor(0.22f, 0.35f);
            // Pan follows screen x: x = 2 gives 0.5, and anything at 4 or beyond gives ±1.
            float pan = (transform.position.x / 4f).Clamp(-1, 1); ;

            manager.sfx.AdjustSFXC(volume, pitch, pan);
        }

        ticks++;

        // A star trail piece is spawned on every second frame; CreateDebris can return null, so it
        // is checked first.
        if (ticks % 2 == 0)
        {
            var debris = manager.CreateDebris(transform.position, starDebris.RandomItem());
            if (debris != null)
            {
                debris.SetGravity(0);
                debris.SetVelocity(Vector2.zero);
                debris.SetAngle(homeDirection);
                debris.SetLife(1);
                debris.SetFade(0.075f);
                debris.dontRotate = true;
            }
        }
    }

    /// <summary>
    /// Chain bullet: flies out, slows, reverses along the same heading and is caught by its
    /// thrower. Once deflected it instead falls under gravity until life runs out.
    /// </summary>
    private void UpdateChain()
    {
        if(deflect == true)
        {
            pos += velocity * t;

            // Animation speed tracks horizontal speed, so the deflection kick of 0.07 gives 3.5.
            animSpeed = velocity.x.Abs() * 50;

            velocity.y.Step(0.0075f * t, -0.3f);


            life -= Time.deltaTime * tg;

            if (life <= 0)
            {
                gameObject.SetActive(false);
                return;
            }
        }
        else
        {
            if (homeDelay > 0)
            {
                homeDelay -= Time.deltaTime * tg;
            }
            else
            {
                homeFactor.Step(0.019f * t, 1);
                animSpeed = animSpeed.EaseTowards(0.125f * t, 5);
            }
            // The speed term reaches zero when EaseOut(homeFactor) is 0.5 and is negative after
            // that, which sends the bullet back along homeDirection.
            homeSpeed = 0.3f - 0.6f * Tween.EaseOut(homeFactor);
            pos += Geom.ToVectorDeg(homeSpeed * t, homeDirection);

            life -= Time.deltaTime * tg;

            // Endless levels are told about the live chain bullet on every frame of its outward
            // and return flight.
            var endless = level as LevelManager_Endless;
            if(endless != null)
            {
                endless.SignalChainBullet();
            }
            

            if (life <= 0)
            {
                gameObject.SetActive(false);
            }
            else
            {

                float volume = 1;

                // Volume fades only during the last second of life, for example half volume at
                // life 0.5 if the factor is linear.
                if (life < 1)
                {
                    volume = life.FindMidFactor(0, 1);;
                }

                float pitch = 1;
                float pan = 0;

                manager.sfx.AdjustEnemyAttackC(volume, pitch, pan);
            }

            // A catch needs homeFactor above 0.5, so a bullet spawned beside its thrower is not
            // caught at once; within 0.64 units the thrower receives it and it deactivates.
            if(chainarangMaster != null && homeFactor > 0.5f)
            {
                if(Geom.Distance(transform.position, chainarangMaster.transform.position) < 0.64f)
                {
                    manager.sfx.PlayEnemyAttackC(sfxChainStop);
                    chainarangMaster.Catch(this);
                    gameObject.SetActive(false);
                    return;
                }
            }
        }


    }
    /// <summary>
    /// Simple projectile: velocity.y gains gravity per step, and the bullet deactivates outside |x|
    /// 14 or |y| 10.
    /// </summary>
    private void UpdateRegular()
    {
        velocity.y += gravity * manager.tStep;
        pos += velocity * manager.tStep;

        if (pos.x.Abs() > 14 || pos.y.Abs() > 10)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shared by Chopper and Bat: integrates gravity with t and keeps the sprite rotated to face
    /// opposite its velocity.
    /// </summary>
    private void UpdateChopper()
    {
        velocity.y += gravity * t;
        pos += velocity * t;

        // Horizontal drag is applied only when the bullet has gravity.
        if(gravity.Abs() > 0.001f)
        {
            velocity.x.Step(0.00025f, 0);
        }

        render.flipX = false;
        // +180 makes the sprite's art, drawn facing left, point along the flight direction.
        float angle = Geom.DegAngle(Vector3.zero, velocity) + 180;

        this.transform.localEulerAngles = new Vector3(0, 0, angle);

        life -= manager.deltatime;

        // Off-screen removal is immediate; running out of life instead shrinks the sprite by
        // 0.1·tStep per frame, about 10 frames at tStep 1, before it deactivates.
        if(pos.x.Abs() > 14 || pos.y.Abs() > 10 || life < 0)
        {
            if(life <= 0)
            {
                scale.x.Step(0.1f * manager.tStep, 0);
                scale.y.Step(0.1f * manager.tStep, 0);

                if(scale.x <= 0)
                {
                    scale = Vector3.one;
                    gameObject.SetActive(false);
                }

            }
            else
            {
                scale = Vector3.one;
                gameObject.SetActive(false);
            }

        }
    }


    /// <summary>
    /// Flailer: a straight line at velocity, with an optional vertical wave applied through
    /// posOffset.
    /// </summary>
    private void UpdateFlailer()
    {
        pos += velocity * t;

        // altMovement is cleared by OnReset, so SetFlailerPrince or SetAltMovement must be called
        // after LaunchFlailer.
        if(altMovement == true)
        {
            homeFactor += homeSpeed * manager.tStep;
            // With height 2 the offset swings between +2 and -2 as the wave phase advances; the
            // +0.5 shifts where in the wave the bullet starts.
            posOffset.y = bounceHeight - bounceHeight * 2f * Tween.EaseInOut(homeFactor + 0.5f);
        }

        if (pos.x.Abs() > 20 || pos.y.Abs() > 20)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ghost that homes on the player, turns its sprite when its horizontal direction flips, can be
    /// knocked back, and shrinks away when life or hp runs out.
    /// </summary>
    private void UpdateScarecrowBullet()
    {
        // The velocity before this frame's turn is kept so a sign change in x can be detected
        // below.
        Vector2 oldVelocity = Geom.ToVectorDeg(homeSpeed, homeDirection);

        float ang = Geom.DegAngle(pos, manager.P1.transform.position);

        // The heading turns toward the player by at most 0.8 degrees per time step, and the speed
        // eases toward 0.035 from either side.
        homeDirection = Mathf.MoveTowardsAngle(homeDirection, ang, 0.8f * manager.tStep);

        Vector2 vel = Geom.ToVectorDeg(homeSpeed, homeDirection);

        pos += vel * manager.tStep;

        if(homeSpeed > 0.035f)
        {
            homeSpeed.Ease(0.05f * manager.tStep, 0.035f);
        }
        else
        {
            homeSpeed.Ease(0.025f * manager.tStep, 0.035f);
        }

        // Stereo pan used by every ghost sound, limited to ±0.7.
        pan = (pos.x / 10).Clamp(-0.7f, 0.7f);

        // Knockback adds a separate push along knockbackDir that eases away and snaps to 0 below
        // 0.01.
        if(knockbackSpeed > 0)
        {
            pos += Geom.ToVectorDeg(knockbackSpeed * manager.tStep, knockbackDir);
            knockbackSpeed.Ease(0.05f * manager.tStep, 0);

            if(knockbackSpeed <= 0.01f)
            {
                knockbackSpeed = 0;
            }
        }

        // Once the countdown from FlashHurt ends, the flash amount is cleared.
        if (flashDelay > 0)
        {
            flashDelay--;

            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0);
            }
        }

        // SCARECROW BULLET ------------------------------------------
        if (fadeFactor < 1f)
        {
            fadeFactor.Step(0.05f * manager.tStep, 1f);
            render.color = new Color(1, 1, 1, 0.25f + 0.75f * fadeFactor);
        }



        // Crossing from moving left to right, or the reverse, plays the turn animation and sound
        // and flips the sprite.
        if (oldVelocity.x < 0 && vel.x >= 0)
        {
            anim.Play("bulletGhostTurn", 0, 0);
            render.flipX = !render.flipX;
            idleDelay = 1.5f + 0.5f.Random();

            manager.sfx.PlayEnvironmentB(sfxGhostTurn, 1, 1, pan);
        }

        if (oldVelocity.x > 0 && vel.x <= 0)
        {
            anim.Play("bulletGhostTurn", 0, 0);
            render.flipX = !render.flipX;
            idleDelay = 1.5f + 0.5f.Random();

            manager.sfx.PlayEnvironmentB(sfxGhostTurn, 1, 1, pan);
        }
        
        // The idle sound repeats every 1.5 seconds plus a random extra, and a turn restarts the
        // wait.
        if(idleDelay > 0)
        {
            idleDelay.Step(manager.deltatime, 0);

            if (idleDelay <= 0)
            {
                idleDelay = 1.5f + 0.5f.Random();

                manager.sfx.PlayEnvironmentB(sfxGhostIdle, 1, 1, pan);
            }
        }

        // The defeat sound plays only on the frame life crosses zero by timing out; hits set life
        // to 0 and play it themselves, so it is not repeated here.
        float oldLife = life;

        life -= Time.deltaTime * manager.t;

        if(life <= 0)
        {
            if(oldLife > 0)
            {
                manager.sfx.PlayImpactA(sfxGhostDefeat, 1, 1, pan);
            }

            scale.x.Step(0.05f * manager.tStep, 0);
            scale.y.Step(0.05f * manager.tStep, 0);

            if(scale.x <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// pos is set before OnReset, which places the transform and posOrig from it; the rotation is
    /// set afterwards because OnReset zeroes it.
    /// </summary>
    public void LaunchRegular(Vector2 pos, Vector2 velocity, float gravity = 0f)
    {
		bulletType = DangerBulletType.Regular;
		this.pos = pos;
        this.velocity = velocity;
        this.gravity = gravity;
        OnReset();

        // Faces the sprite along its velocity, using the same +180 as UpdateChopper.
        this.transform.localEulerAngles = new Vector3(0, 0, Geom.DegAngle(Vector3.zero, velocity) + 180);
        anim.Play("bulletBlitz", 0, 0);
    }

    /// <summary>
    /// A life of 10000 seconds keeps the timed shrink in UpdateChopper from ever starting in
    /// practice.
    /// </summary>
    public void LaunchChopper(Vector2 pos, Vector2 velocity, float gravity)
    {
        bulletType = DangerBulletType.Chopper;
        this.pos = pos;
        this.velocity = velocity;
        this.gravity = gravity;
        OnReset();
        life = 10000;


        anim.Play("bulletBlitz", 0, 0);
    }

    /// <summary>
    /// The animation starts at a random point so a swarm of bats does not flap in step.
    /// </summary>
    public void LaunchBat(Vector2 pos, Vector2 velocity, float gravity, float life = 10000)
    {
        bulletType = DangerBulletType.Bat;
        this.pos = pos;
        this.velocity = velocity;
        this.gravity = gravity;
        OnReset();
        this.life = life;

        // The third argument is the starting point in the animation, chosen at random.
        anim.Play("bulletBat", 0, 1f.Random());
    }

    /// <summary>
    /// reverse starts the homer heading left (180) instead of right (0); upsideDown flips the sign
    /// of the curl so it bends the other way.
    /// </summary>
    public void LaunchHomer(Vector2 pos, bool reverse, bool upsideDown = false)
    {
        homeSpeed = 0.3f;
        homeDirection = reverse ? 180 : 0;
        if(upsideDown == false)
        {
            // The curl sign depends on both reverse and upsideDown.
            homeOffset = reverse ? -180 : 180;
        }
        else
        {
            homeOffset = reverse ? 180 : -180;
        }
        homeFactor = 0;
        homeDelay = 0.65f;
        homeStopDelay = 2.5f;
        homeSpeedupDelay = 1.25f;
        turned = false;
        wrapMax = 210;
        homeStep = 0;
        life = 5;
        circleCollider.radius = 0.3f;

        anim.Play("bulletFlash", 0, 0);

        bulletType = DangerBulletType.Homer;
        this.pos = pos;
        OnReset();

        // Pan is read after OnReset has moved the transform to pos, then the homer's looping sound
        // starts.
        float pan = (transform.position.x / 4f).Clamp(-1, 1); ;
        manager.sfx.PlaySFXC(sfxHomerLoop, 1, 1, pan);
    }

    /// <summary>
    /// Chooses the first dodge spot by direction: reverse starts on spot 1, otherwise on spot 0.
    /// </summary>
    public void LaunchBouncer(Vector2 pos, bool reverse)
    {
        this.bounceReverse = reverse;
        bulletType = DangerBulletType.Bouncer;
        this.pos = pos;
        bounceFactor = 0;
        OnReset();

        anim.Play("bulletBreaker", 0, 0);

        if (reverse)
        {
            dodgespot = level.DodgeSpots[1].GetComponent<DodgeSpot>();
        }
        else
        {
            dodgespot = level.DodgeSpots[0].GetComponent<DodgeSpot>();
        }
    }

    /// <summary>
    /// OnReset runs first here, so every field set below survives it.
    /// </summary>
    public void LaunchChain(Vector2 pos, bool reverse, bool upsideDown, ChainARang chainarang)
    {
        OnReset();
        this.chainarangMaster = chainarang;
        // Chain bullets can damage enemies, a setting that OnReset clears.
        HurtEnemies = true;
        homeSpeed = 0.3f;
        homeDirection = reverse ? 180 : 0;
        homeOffset = reverse ? -180 : 180;
        homeFactor = 0;
        this.upsideDown = upsideDown;
        homeDelay = 0.65f;
        homeStopDelay = 2.5f;
        homeSpeedupDelay = 1.25f;
        turned = false;
        wrapMax = 210;
        homeStep = 0;
        life = 2.5f;
        render.flipX = !reverse;

        bulletType = DangerBulletType.ChainBullet;
        this.pos = pos;
        this.transform.position = pos;

        anim.Play("bulletChain", 0, 0);
        animSpeed = 2;

        float pan = (transform.position.x / 4f).Clamp(-0.7f, 0.7f);
        manager.sfx.PlayEnemyAttackC(sfxChainAttack, 1, 1, pan);

        // Indestructible, so OnHit leaves it active.
        isIndestructable = true;
    }



    /// <summary>
    /// The sprite faces the direction of travel by flipping when x velocity is positive.
    /// </summary>
    public void LaunchFlailer(Vector2 pos, Vector2 velocity)
    {
        bulletType = DangerBulletType.Flailer;
        this.pos = pos;
        this.velocity = velocity;
        OnReset();
        bounce.BounceSoft();
        anim.Play("bulletFlailer", 0, 0);
        life = 5;
        render.flipX = velocity.x > 0;
    }

    /// <summary>
    /// A fresh ghost has 10 hp and 15 seconds of life, and starts slow at 0.15.
    /// </summary>
    public void LaunchScarecrowBullet(Vector2 pos, float dir, bool flipBullet)
    {
        OnReset();
        idleDelay = 1.25f + 0.25f.Random();
        hp = 10;
        bulletType = DangerBulletType.ScarecrowBullet;
        this.pos = pos;
        this.transform.position = pos;
        homeDirection = dir;
        homeSpeed = 0.15f;
        deflect = false;
        bounce.BounceSoft();
        circleCollider.radius = 0.35f;
        anim.Play("bulletGhostStart", 0, 0);
        life = 15f;
        render.flipX = flipBullet;
    }

    /// <summary>
    /// Turns on the Flailer wave with a starting phase and height; the phase advances at a fixed
    /// 0.015 per step.
    /// </summary>
    public void SetFlailerPrince(float waveFactor = 0, float waveSpeed = 0.015f, float height = 2)
    {
        homeFactor = waveFactor;
        altMovement = true;
        bounceHeight = height;
        homeSpeed = 0.015f;
    }

    public void SetAltMovement()
    {
        altMovement = true;
    }

    public bool HurtEnemies;
    public bool canGrab;
    public bool isGrabbed;
    public bool altMovement;
    /// <summary>
    /// Restores the shared state that another kind may have changed, because the same component is
    /// reused for every kind. It also writes the transform from pos, so callers set pos before
    /// calling it.
    /// </summary>
    void OnReset()
    {
        action = 0;
        // -1 lets the first BoltSuper volley with a higher ID deflect a chain bullet.
        volleyID = -1;
        deflect = false;
        HurtEnemies = false;
        scale = Vector2.one;
        this.transform.localEulerAngles = Vector3.zero;
        this.transform.localScale = scale * bounce.scale;
        this.transform.position = pos;
        posOrig = pos;
        animSpeed = 1;
        anim.speed = animSpeed;
        render.sortingLayerName = "EnemyLayer";
        render.sortingOrder = 1;
        knockbackSpeed = 0;
        isGrabbed = false;
        isIndestructable = false;
        altMovement = false;
        posOffset = Vector2.zero;
        homeFactor = 0;
        homeSpeed = 0;
        // Bouncer hop height and collider size return to their defaults here.
        bounceHeight = 4.5f;
        circleCollider.radius = 0.45f;
        render.material.SetFloat("_HSVRangeMin", 0);
        render.material.SetFloat("_HSVRangeMax", 0);
    }

    public void SetLayer(string layer, int order)
    {
        render.sortingLayerName = layer;
        render.sortingOrder = order;
    }

    /// <summary>
    /// On contact with the player: a homer's loop stops, a ghost plays its kamikaze sound, and
    /// anything not indestructible deactivates.
    /// </summary>
    public void OnHit()
    {
        if(bulletType == DangerBulletType.Homer)
        {
            manager.sfx.StopSFXC();
        }

        if (bulletType == DangerBulletType.ScarecrowBullet)
        {
            manager.sfx.PlayOneShot(sfxGhostKamikaze);
        }

        if (isIndestructable == false)
        {
            gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Stops the sound channel used by this kind; Update calls it once when the game ends.
    /// </summary>
    public void StopSound()
    {
        if(bulletType == DangerBulletType.Bouncer)
        {
            manager.sfx.StopEnemyAttackA();
        }
        if(bulletType == DangerBulletType.Regular)
        {
            manager.sfx.StopEnemyAttackB();
        }
        if(bulletType == DangerBulletType.Homer)
        {
            manager.sfx.StopEnemyAttackC();
        }
        if (bulletType == DangerBulletType.ChainBullet)
        {
            manager.sfx.StopEnemyAttackC();
        }
    }


    /// <summary>
    /// Only chain bullets deflect, once per BoltSuper volley, because a trigger that stays in
    /// contact reports again on every physics step.
    /// </summary>
    public void Deflect(BoltSuper bolt)
    {
        if(bulletType == DangerBulletType.ChainBullet)
        {
            // A newer volley knocks the bullet away with 5 seconds of life and gives the player a
            // super hit.
            if(bolt.volleyID > volleyID)
            {
                manager.P1.AddSuperHit(transform.position, -1, 5);
                volleyID = bolt.volleyID;
                life = 5;
                deflect = true;
                shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
                bounce.bouncestep = 3;
                bounce.SetBounce(BounceType.HardSoft);
                manager.sfx.PlayEnemyAttackC(sfxChainStop);
                manager.HitSplodeFX(transform.position, "hitsplodeSmall");

                // The knock goes the same way horizontally as the bolt, at 0.07, with 0.25 upward.
                if (bolt.GetVelocity().x > 0)
                {
                    velocity.x = 0.07f;
                }
                else
                {
                    velocity.x = -0.07f;
                }

                velocity.y = 0.25f;
            }
        }
    }

    /// <summary>
    /// Stay-triggers repeat while overlapping, so Collide relies on volleyID and hp guards to count
    /// each hit once.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        Collide(collision);
    }

    /// <summary>
    /// Tints the sprite white at half strength for delay Update calls.
    /// </summary>
    public void FlashHurt(int delay)
    {
        flashDelay = delay;
        render.material.SetColor("_FlashColor", new Color(1, 1, 1));
        render.material.SetFloat("_FlashAmount", 0.5f);
    }

    /// <summary>
    /// Writes pos and the transform together so the new position shows before the next Update.
    /// </summary>
    public void SetPos(Vector2 p)
    {
        pos = p;
        transform.position = pos;
    }

    public void SetHomeFactor(float f)
    {
        homeFactor = f;
    }

    /// <summary>
    /// Only a scarecrow with hp left takes bullet damage; true means the hit was used. With 10 hp
    /// and damage 4, hits leave 6, then 2, and the third defeats it.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        if(bulletType == DangerBulletType.ScarecrowBullet)
        {
            if(hp > 0)
            {
                hp -= damage;

                // Defeat sets life to 0 so UpdateScarecrowBullet starts shrinking it next frame.
                if (hp <= 0)
                {
                    life = 0;
                    manager.sfx.PlayImpactA(sfxGhostDefeat, 1, 1, pan);
                    deflect = true;
                }
                else
                {
                    manager.sfx.PlayImpactA(sfxGhostHurt, 1, 1, pan);
                }
                
                manager.P1.AddSuperBar(transform.position, 0.1f);

                shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

                var fx = manager.HitFX(bullet.transform.position);
                fx.SetLayer("FrontLayer");
                fx.SetOrder(10000);
                // Each hit also slows the ghost, and it then eases back toward its cruise speed.
                homeSpeed.Ease(0.2f, 0);
                FlashHurt(7);
                return true;
            }

        }

        return false;
    }

    /// <summary>
    /// Any explosion defeats a ghost with hp left at once, whatever the damage.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if (bulletType == DangerBulletType.ScarecrowBullet)
        {
            if (hp > 0)
            {
                hp = 0;
                life = 0;
                manager.sfx.PlayImpactA(sfxGhostDefeat, 1, 1, pan);
                deflect = true;

                manager.P1.AddSuperBar(transform.position, 0.1f);

                shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
            }
        }
    }

    /// <summary>
    /// Sorts trigger contacts by component: BoltSuper first, then Bolt.
    /// </summary>
    public override void Collide(Collider2D collision)
    {

        if (isGrabbed == true)
        {
            return;
        }

        var superBolt = collision.GetComponent<BoltSuper>();

        // A super bolt deflects chain bullets and defeats a ghost outright, knocking it along the
        // bolt's angle; the return stops it also being handled as a Bolt.
        if (superBolt != null)
        {
            Deflect(superBolt);

            if(bulletType == DangerBulletType.ScarecrowBullet && hp > 0)
            {
                hp = 0;
                life = 0;
                manager.P1.AddSuperBar(transform.position, 0.1f);
                homeSpeed = 0;
                bounce.SetBounce(BounceType.Soft);
                shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
                knockbackSpeed = 0.2f;
                knockbackDir = superBolt.GetAngle();
                FlashHurt(7);
                manager.sfx.PlayImpactA(sfxGhostDefeat, 1, 1, pan);
            }

            return;
        }

        var bolt = collision.GetComponent<Bolt>();

        if(bolt != null)
        {
            if(bulletType == DangerBulletType.ScarecrowBullet)
            {
                if (hp > 0)
                {
                    // Each ordinary bolt takes 1 hp, so a fresh ghost needs 10.
                    hp--;

                    if (hp <= 0)
                    {
                        life = 0;
                        manager.sfx.PlayImpactA(sfxGhostDefeat, 1, 1, pan);
                        deflect = true;
                    }
                    else
                    {
                        manager.sfx.PlayImpactA(sfxGhostHurt, 1, 1, pan);
                    }

                   

                    manager.P1.AddSuperBar(transform.position, 0.1f);

                    shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

                    var fx = manager.HitFX(bolt.transform.position);
                    fx.SetLayer("FrontLayer");
                    fx.SetOrder(10000);
                    homeSpeed.Ease(0.2f, 0);

                    // The bolt is destroyed so its stay-trigger cannot hit again.
                    bolt.Destroy(true);
                    FlashHurt(7);
                }

                return;
            }
        }
    }

    /// <summary>
    /// A ripple over a chain bullet only gives the player a super hit; other kinds ignore it.
    /// </summary>
    public void HitByRipple()
    {
        if (bulletType == DangerBulletType.ChainBullet)
        {
            manager.P1.AddSuperHit(transform.position, -1, 5);
        }
    }
}
