/*
 * Runs one enemy that Init puts into one of three behaviours. It can circle an asteroid and then
 * leap off to attack, drill an elevator platform, or leap from its spawn point to a set point and
 * then charge the player. Each frame, Update applies the bob offset and records trail positions,
 * then calls the base update. It stops there if the enemy is grabbed; otherwise it runs the
 * routine for the chosen mode. The routines share `action` as a state index, `moveFactor` as a
 * 0-to-1 progress value and `moveDelay` as a timer, and they move the logical `pos`.
 * UpdatePositioning then adds the shake and bob offsets to `pos`. SetTeleportCenterPos and SetGold
 * must be called before Init, because Init reads `teleportCenterPos` and `isGold` to pick the
 * landing point.
 */
using Shapes;
using UnityEngine;

public class EnemyNinja : EnemyBase
{
    /// <summary>
    /// Start and end points for the eased moves: the leap, the drill push and the platform
    /// approach.
    /// </summary>
    Vector3 targetPos, origPos; 
    LevelManagerBase level;
    Asteroid asteroid;
    GameObject asteroidObject;

    public bool isGold { get; private set; }

    /// <summary>
    /// Progress value that each state reuses. Init first stores `asteroidFactor` here, and the code
    /// treats it as a fraction of a full turn (times 360°).
    /// </summary>
    float moveFactor;
    bool isAttack;
    float moveDelay, moveStep;
    float attackDir;
    public float attackSpeed;

    bool showShades;
    /// <summary>
    /// The last three per-frame positions, newest first, which the trailing shade sprites follow.
    /// </summary>
    Vector2[] shadePos;

    [SerializeField] SpriteRenderer[] shades;

    /// <summary>
    /// While true, Update adds a drifting offset to the drawn position without changing `pos`.
    /// </summary>
    bool bob = true;


    [SerializeField] AudioClip sfxSpawn;
    [SerializeField] AudioClip sfxClap;

    [SerializeField] DangerSplode PreSplode;

    public override void Awake()
    {
        // Starts the idle animation at a random normalised time, so several ninjas spawned
        // together do not animate in step.
        anim.Play("Idle", 0, NumExtensions.Random(1f));
        base.Awake();
        // Three entries, matching the `shades[0]` to `shades[2]` indexing used everywhere.
        shadePos = new Vector2[3];
    }
    bool isPlatformDrill;
    /// <summary>
    /// State index for the current routine. -1 means circling an asteroid, and 0 up to 4 are the
    /// later stages of each mode.
    /// </summary>
    int action;
    bool isAsteroidDrill;
    GameObject platform;
    float drillDelay;
    [SerializeField] Sprite[] drillDebris;
    /// <summary>
    /// Set when the platform is left of x = 0. It makes the drill loop turn `attackDir` the other
    /// way.
    /// </summary>
    bool reverse;
    /// <summary>
    /// Last known asteroid position. It still picks the side and height of the leap after
    /// `asteroid` has been cleared.
    /// </summary>
    Vector2 asteroidPosPrev;
    Vector2 teleportPos, teleportCenterPos;
    float bobFactor;
    Vector2 bobOffset;
    /// <summary>
    /// Seconds left on the asteroid before the ninja lets go on its own.
    /// </summary>
    float jumpOffDelay;
    EnemyClusterNinja clusterNinja;

    /// <summary>
    /// Init reads this value, so it must be set first for a teleport-mode ninja.
    /// </summary>
    public void SetTeleportCenterPos(Vector2 p)
    {
        teleportCenterPos = p;
    }
    public void Init(LevelManagerBase level, EnemyClusterNinja clusterNinja, Asteroid asteroid, float asteroidFactor, GameObject platform, float drillDelay, float spawnLength = .75f, float spawnAngleOffset = 0f)
    {
        this.clusterNinja = clusterNinja;
        this.drillDelay = drillDelay;
        this.level = level;
        this.asteroid = asteroid;
        moveFactor = asteroidFactor;
        bobFactor = NumExtensions.Random(2f);
        render.sortingOrder = 30000;
        // Asteroid mode: starts at the asteroid's centre, and the orbit code then moves it out to
        // the rim. The `platform` argument is not used here; the elevator on the same side of x =
        // 0 is used instead.
        if (asteroid != null)
        {
            this.asteroidObject = asteroid.gameObject;
            this.pos = asteroidObject.transform.position;
            transform.position = this.pos;
            action = 0;
            anim.Play("LogLoop", 0, NumExtensions.Random(1f));

            if (transform.position.x > 0f)
                this.platform = level.elevatorR.gameObject;
            else
                this.platform = level.elevatorL.gameObject;
            this.isAsteroidDrill = true;
            jumpOffDelay = 2f;
            ShowShades();
            // The final value is -1, so UpdateAsteroidDrillV2 begins in its orbit state.
            action = -1;
            if (asteroid.transform.position.x > 0f)
            {
                render.flipX = true;
                shades[0].flipX = true;
                shades[1].flipX = true;
                shades[2].flipX = true;
            }
        }
        else
        {
            // Platform-drill mode: stays where it spawned and waits one second (`moveDelay`)
            // before winding up.
            if (platform != null)
            {
                this.isPlatformDrill = true;
                this.pos = transform.position;
                HideShades();
                if (platform.transform.position.x < 0f)
                    reverse = true;
                moveDelay = 1f;
                action = 0;
                this.platform = platform;
                bounce.SetBounce(BounceType.HardSoft);
                Flash(7);
                level.sfx.PlayEnemyC(this.sfxSpawn, 1f, 1f, 0f);
            }
            else
            {
                // Teleport mode: `origPos` is where the leap starts.
                this.pos = transform.position;
                origPos = pos;
                action = 0;

                anim.Play("Jump", 0, 0f);
                ShowShades();

                bob = false;
                bobOffset = Vector2.zero;
                // Collide lets asteroid pieces defeat this enemy only when `canHurtDelay` is at or
                // below zero. This large value keeps that from happening during the leap, and
                // landing replaces it with .35.
                canHurtDelay = 100f;


                // Gold ninjas land exactly on the centre. Others land `spawnLength` away from it
                // at an angle taken from `moveFactor`. For example, spawnLength .75, moveFactor
                // .25 and offset 0 give a point .75 units out at 90°.
                if (isGold) teleportPos = teleportCenterPos;
                else teleportPos = teleportCenterPos + Geom.ToVectorDeg(spawnLength, moveFactor * 360f + spawnAngleOffset);
                // The same angle becomes the direction of the leap's arc. `moveFactor` is then
                // cleared so it can hold leap progress.
                attackDir = moveFactor * 360f;
                moveFactor = 0f;


                if (transform.position.x < 0f)
                {
                    render.flipX = true;
                    shades[0].flipX = true;
                    shades[1].flipX = true;
                    shades[2].flipX = true;
                }

            }
        }
    

    }

    [SerializeField] RuntimeAnimatorController animatorGold;

    /// <summary>
    /// Besides swapping the animator, gold changes the Init landing point, adds the glow effect and
    /// grants a spell in OnPickup.
    /// </summary>
    public void SetGold()
    {
        isGold = true;
        anim.runtimeAnimatorController = animatorGold;
    }

    public override void Update()
    {
        if (bob)
        {
            // `bobFactor` starts at a random value below 2, so ninjas drift out of phase. The y
            // offset runs at twice the rate of x with a .5 shift. If the ease gives a value
            // between 0 and 1, each axis stays between -.1 and .1.
            bobFactor += .015f * Manager.tStep;
            bobOffset.x = .1f - .2f * Tween.EaseInOut(bobFactor);
            bobOffset.y = .1f - .2f * Tween.EaseInOut(bobFactor * 2f + .5f);
        }

        if (showShades)
        {
            // Shifts the history before the base update moves the object, so `shadePos[0]` holds
            // where the sprite was drawn last frame.
            shadePos[2] = shadePos[1];
            shadePos[1] = shadePos[0];
            shadePos[0] = this.transform.position;
        }

        base.Update();
        // A grabbed ninja keeps bobbing and recording its trail but runs no behaviour.
        if (this.isGrabbed) return;
        if (this.isPlatformDrill)
        {
            UpdatePlatformDrill();
            return;
        }

        if (this.isAsteroidDrill)
        {
            UpdateAsteroidDrillV2();
            return;
        }

        UpdateNinjaV2();

    }

    /// <summary>
    /// Each shade takes the sprite of the one ahead of it, and the first takes the current sprite.
    /// The trail therefore shows older frames at older positions.
    /// </summary>
    void MoveShades()
    {
        if (showShades)
        {
            shades[2].sprite = shades[1].sprite;
            shades[1].sprite = shades[0].sprite;
            shades[0].sprite = render.sprite;
            shades[2].transform.position = shadePos[2];
            shades[1].transform.position = shadePos[1];
            shades[0].transform.position = shadePos[0];
        }
    }

    /// <summary>
    /// Hides the trail so it is not left behind while the enemy is held.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        HideShades();
        return base.Grab(chain);
    }

    /// <summary>
    /// Teleport-mode routine. State 0 is the leap, state 1 is the landing with a clap timer, and
    /// state 2 turns toward the player, backs off and then charges.
    /// </summary>
    void UpdateNinjaV2()
    {
        float t = Manager.tStep;

        float tg = Manager.tg;

        if (isGold)
        {
            // A glow effect every 12 ticks, placed at a random point within .45 units on each
            // axis.
            if (Manager.tick % 12 == 0)
            {
                EffectAnim fx = Manager.GlowFX(transform.position + new Vector3(NumExtensions.Slingr(.45f), NumExtensions.Slingr(.45f)));
                fx.SetScale(2f);
                fx.SetOrder(30001);
            }
        }

        if (action == 0)
        {
            var e = moveFactor;
            moveFactor.Step(.025f * t, 1f);
            // `pos` eases from `origPos` to `teleportPos`. The arc vector `v` is added only to the
            // drawn position, and the snap on landing removes it.
            this.pos = origPos + (teleportPos.XYZ(0f) - origPos) * Tween.EaseOut(moveFactor);

            Vector2 v = Geom.ToVectorDeg(1.5f * Tween.EaseOut(moveFactor * 2f), attackDir);

            transform.position = this.pos + v;

            if (moveFactor >= 1f)
            {
                // Asteroid pieces can defeat the ninja .35 after it lands.
                this.canHurtDelay = .35f;

                pos = teleportPos;
                transform.position = pos;
                Manager.SparkFX(transform.position);

                SetShake(.06f, .06f, .01f, true);

                anim.Play("Land", 0, 0f);
                action = 1;
                moveFactor = 0f;
                
                // A .65 wait. The clap plays once the timer crosses .25, which is .4 into the
                // wait.
                moveDelay = .65f;

                HideShades();

                bob = false;
            }
        }

        if (action == 1)
        {
            var prevDelay = moveDelay;

            moveDelay.Countdown(tg);

            // Compares against the value before the countdown, so the clap fires on one frame
            // only.
            if (moveDelay < .25f && prevDelay >= .25f)
            {
                anim.Play("Clap", 0, 0f);
                SetShake(.03f, .03f, .01f, true);
                bounce.SetBounce(BounceType.Soft);
            }

            if (moveDelay <= 0f)
            {

                // Aims at the player at the moment the wait ends.
                attackDir = Geom.DegAngle(transform.position, level.P1.transform.position);

                action = 2;
                // A negative speed first moves the ninja away from the player before it
                // accelerates toward them.
                attackSpeed = -.115f;
            }
        }

        if (action == 2)
        {
            if (moveFactor < 1f)
            {
                moveFactor.Step(.05f * t, 1f);
                // The target angle is re-aimed every frame during the turn. Rotation eases from 0
                // to the aim angle plus up to 90°.
                attackDir = Geom.DegAngle(transform.position, level.P1.transform.position);

                float zAngle = attackDir * Tween.EaseOut(moveFactor);
                transform.localEulerAngles = new Vector3(0f, 0f, zAngle + (90f * Tween.EaseIn(moveFactor)));

                if (moveFactor >= 1f)
                    SetShake(.03f, .03f, .01f, true);
            }

            var prevSpeed = attackSpeed;
            var altT = moveDelay;
            // When state 2 begins this timer is already at or below zero, so movement starts at
            // once. The .25 set at the spin-start pauses both movement and acceleration.
            moveDelay -= Manager.deltatime;
            if (moveDelay <= 0f)
            {
                // While backing off, speed rises by .004 per step toward .3. From -.115 it reaches
                // zero after about 29 steps, and then it climbs by .01 per step toward .45.
                if (attackSpeed < 0f) attackSpeed.Step(.004f * t, .3f);
                else attackSpeed.Step(.01f * t, .45f);
                pos += Geom.ToVectorDeg(attackSpeed * t, attackDir);

                // Fires on the frame the speed turns non-negative, which is the turn from backing
                // off to charging.
                if (prevSpeed < 0f && attackSpeed >= 0f)
                {
                    anim.Play("StartSpin", 0, 0f);

                    moveDelay = .25f;

                    bounce.SetBounce(BounceType.Mini);
                    SetShake(.05f, .05f, .01f, true);
                    bob = true;
                }

                if (attackSpeed > 0f)
                {
                    // Speeds up the animation toward 3x. Every third tick it re-rolls a jitter
                    // whose radius is 10% of the speed.
                    animspeed.Step(.01f * t, 3f);

                    if (Manager.tick % 3 == 0)
                        shakeOffset = Geom.ToVectorDeg(attackSpeed * .1f, NumExtensions.Random(360f));
                }

                if (prevSpeed < .05f && attackSpeed >= .05f)
                    ShowShades();

                if (attackSpeed > .05f)
                {
                    // Stretches the ninja along its path as it gains speed. If the factor is
                    // linear between .05 and .3, a speed of .175 gives .5 and a scale of (.75,
                    // 1.25).
                    float factor = NumExtensions.FindMidFactor(attackSpeed, .05f, .3f);

                    float sx = 1f - .5f * factor;
                    float sy = 1f + .5f * factor;

                    transform.localScale = new Vector3(sx, sy, 1f);
                }
            }


            // Leaving the ±20 by ±15 area removes the enemy with no points and ends the classic
            // combo.
            if (pos.x.Abs() > 20f || pos.y.Abs() > 15f)
            {
                this.NoPoints = true;
                FailClassicCombo();
                DestroyEnemy();
                return;
            }

        }

        MoveShades();
    }
    
    /// <summary>
    /// Platform-drill routine. State 0 waits, state 1 winds up by rotating toward the platform,
    /// state 2 pushes in, and state 3 loops around the platform with an impact on each cycle.
    /// </summary>
    void UpdatePlatformDrill()
    {
        float t = Manager.tStep;

        float tg = Manager.tg;

        
        // `Countdown` returns true on expiry, which starts the .5 wind-up pause.
        if (action == 0 && moveDelay.Countdown(Manager.tg))
        {
            action = 1;

            moveFactor = 0f;
            anim.Play("AttackStart", 0, 0f);

            bounce.SetBounce(BounceType.HardSoft);
            SetShake(.03f, .03f, .01f, true);

            moveDelay = .5f;
        }

        if (action == 1)
        {
            moveDelay.Countdown(tg);
            if (moveDelay <= 0f)
            {
                moveFactor.Step(.035f * t, 1f);
                // `zAngle` is the bearing to the platform plus 90°. The hop curve scales it, so
                // the rotation grows toward it as `moveFactor` rises.
                float zAngle = Geom.DegAngle(transform.position, platform.transform.position) + 90f;
                float trueZ = zAngle * Manager.GetBezierHopInOutPoint(moveFactor).y;
                transform.localEulerAngles = new Vector3(0f, 0f, trueZ);
                if (moveFactor >= 1f)
                {
                    action = 2;

                    origPos = pos;
                    moveFactor = 0f;

                    // Keeps the final facing as the drill direction.
                    attackDir = zAngle;
                    
                    moveStep = .0175f;

                }
            }
        }




        if (action == 2)
        {
            // Waits out the per-ninja `drillDelay` given by Init, so ninjas in a group can strike
            // at staggered times.
            drillDelay -= Time.deltaTime * tg;
            if (drillDelay <= 0f)
            {
                // Because `attackDir` is the bearing to the platform plus 90°, adding 90° more
                // points from the platform back toward the ninja. The target is 1 unit from the
                // platform's centre on the ninja's side.
                targetPos = platform.transform.position.XY() + Geom.ToVectorDeg(1f, attackDir + 90f);

                moveFactor.Step(moveStep * t, 1f);
                pos = origPos + (targetPos - origPos) * Manager.GetBezierHopInPoint(moveFactor).y; 
                

                animspeed = 1f + .5f * moveFactor;

                // Past the halfway point the step grows by .001 per frame from .0175 toward .03,
                // so the push speeds up at the end.
                if (moveFactor > .5f) moveStep.Step(.001f, .03f);

                if (moveFactor >= 1f)
                {
                    action = 3;

                    moveFactor = 0f;

                    origPos = targetPos;

                    bounce.SetBounce(BounceType.HardSoft);
                    // Adding 270° to the facing points toward the platform, which places the
                    // debris .5 units ahead of the drill tip.
                    Vector2 v = this.transform.position.XY() + Geom.ToVectorDeg(.5f, attackDir + 270f);
                    Manager.CreateDebris(v, drillDebris.RandomItem(), true, true, 10);
                    Manager.SplodeFXBig(v, .35f, .45f);


                    // Shakes whichever elevator is on the platform's side.
                    if (platform.transform.position.x > 0f)
                        level.elevatorR.shake.SetShake(0f, .03f);
                    else
                        level.elevatorL.shake.SetShake(0f, .03f);
                }
            }
        }

        if (action == 3)
        {
            // Each cycle advances by .0175 per step, which is about 58 steps. The radius starts at
            // 1, so each cycle hops out by up to 1.25 and snaps back.
            moveFactor += .0175f * t;
            float r = 1f + 1.25f * Tween.EaseOut(moveFactor * 2f);
            pos = platform.transform.position.XY() + Geom.ToVectorDeg(r, attackDir + 90f);
            transform.localEulerAngles = new Vector3(0f, 0f, attackDir);

            if (moveFactor < .5f)
            {
                // During the first half of a cycle the angle turns by up to 3° per frame, easing
                // to zero. `reverse` turns it the other way.
                if (reverse) attackDir -= 3f - 3f * Tween.EaseOut(moveFactor * 2f);
                else attackDir += 3f - 3f * Tween.EaseOut(moveFactor * 2f);


            }
            

            float prevFactor = moveFactor;

            level.SignalDrillLoop();

            if (moveFactor >= 1f)
            {
                // Subtracting 1 keeps the overshoot, so cycles do not drift. Each wrap repeats the
                // impact effects.
                moveFactor--;

                bounce.SetBounce(BounceType.HardSoft);
                Vector2 v = this.transform.position.XY() + Geom.ToVectorDeg(.5f, attackDir + 270f);
                Manager.CreateDebris(v, drillDebris.RandomItem(), true, true, 10);
                Manager.SplodeFXBig(v, .35f, .45f);


                if (platform.transform.position.x > 0f)
                    level.elevatorR.shake.SetShake(0f, .03f);
                else
                    level.elevatorL.shake.SetShake(0f, .03f);

            }
        }
    }

    /// <summary>
    /// Asteroid-drill routine with the same state layout as the platform drill. Distances scale
    /// with the asteroid's x scale, and debris is placed along `attackDir` itself.
    /// </summary>
    void UpdateAsteroidDrill()
    {
        float t = Manager.tStep;

        float tg = Manager.tg;


        if (action == -1)
        {
            if (asteroid != null)
            {
                moveFactor += .01f * t;
                float distance = 5f * asteroid.transform.localScale.x;
                pos = asteroid.transform.position.XY() + Geom.ToVectorDeg(distance, moveFactor * 360f);
            }
        }

        if (action == 0 && moveDelay.Countdown(Manager.tg))
        {
            action = 1;

            moveFactor = 0f;
            anim.Play("AttackStart", 0, 0f);

            bounce.SetBounce(BounceType.HardSoft);
            SetShake(.03f, .03f, .01f, true);

            moveDelay = .5f;
        }

        if (action == 1)
        {
            moveDelay.Countdown(tg);
            if (moveDelay <= 0f)
            {
                moveFactor.Step(.035f * t, 1f);
                float zAngle = Geom.DegAngle(transform.position, platform.transform.position) + 90f;
                float trueZ = zAngle * Manager.GetBezierHopInOutPoint(moveFactor).y;
                transform.localEulerAngles = new Vector3(0f, 0f, trueZ);
                if (moveFactor >= 1f)
                {
                    action = 2;

                    origPos = pos;
                    moveFactor = 0f;

                    attackDir = zAngle;

                    moveStep = .0175f;

                }
            }
        }

        if (action <= 1 && action >= 0)
        {
            float distance = 5f * asteroid.transform.localScale.x;
            pos = asteroid.transform.position.XY() + Geom.ToVectorDeg(distance, attackDir + 180f);
        }



        if (action == 2)
        {
            drillDelay -= Time.deltaTime * tg;
            if (drillDelay <= 0f)
            {
                float distance = 5f * asteroid.transform.localScale.x;
                float distance2 = 4.4f * asteroid.transform.localScale.x;

                origPos = asteroid.transform.position.XY() + Geom.ToVectorDeg(distance, attackDir + 180f);
                targetPos = asteroid.transform.position.XY() + Geom.ToVectorDeg(distance2, attackDir + 180f);

                
                moveFactor.Step(moveStep * t, 1f);

                pos = origPos + (targetPos - origPos) * Manager.GetBezierHopInPoint(moveFactor).y;
                
                animspeed = 1f + .5f * moveFactor;

                if (moveFactor > .5f) moveStep.Step(.001f, .03f);

                if (moveFactor >= 1f)
                {
                    action = 3;

                    moveFactor = 0f;

                    origPos = targetPos;

                    bounce.SetBounce(BounceType.HardSoft);
                    Vector2 v = this.transform.position.XY() + Geom.ToVectorDeg(.5f, attackDir);
                    Manager.CreateDebris(v, drillDebris.RandomItem(), true, true, 10);
                    Manager.SplodeFXBig(v, .35f, .45f);


                    if (platform.transform.position.x > 0f)
                        level.elevatorR.shake.SetShake(0f, .03f);
                    else
                        level.elevatorL.shake.SetShake(0f, .03f);
                    }
            }
        }



        if (action == 3)
        {
            moveFactor += .0175f * t;
            float r = 4.4f * asteroid.transform.localScale.x + 1.25f * Tween.EaseOut(moveFactor * 2f);
            pos = platform.transform.position.XY() + Geom.ToVectorDeg(r, attackDir + 180f);
            transform.localEulerAngles = new Vector3(0f, 0f, attackDir);

            if (moveFactor < .5f)
            {
                if (reverse) attackDir -= 3f - 3f * Tween.EaseOut(moveFactor * 2f);
                else attackDir += 3f - 3f * Tween.EaseOut(moveFactor * 2f);


            }


            float prevFactor = moveFactor;

            level.SignalDrillLoop();

            if (moveFactor >= 1f)
            {
                moveFactor--;

                bounce.SetBounce(BounceType.HardSoft);
                Vector2 v = this.transform.position.XY() + Geom.ToVectorDeg(.5f, attackDir);
                Manager.CreateDebris(v, drillDebris.RandomItem(), true, true, 10);
                Manager.SplodeFXBig(v, .35f, .45f);


                if (platform.transform.position.x > 0f)
                    level.elevatorR.shake.SetShake(0f, .03f);
                else
                    level.elevatorL.shake.SetShake(0f, .03f);

            }
        }
    }

    /// <summary>
    /// Asteroid-mode routine. State -1 orbits the asteroid, 0 leaps to one side, 1 waits, 2 turns
    /// to the player, 3 pauses, and 4 backs off then charges.
    /// </summary>
    void UpdateAsteroidDrillV2()
    {
        float t = Manager.tStep;

        float tg = Manager.tg;


        if (action == -1)
        {
            // Stays on the asteroid only while it exists and is not grabbed.
            if (asteroid != null && !asteroid.isGrabbed)
            {
                
                // Every .5 the orbit gets a burst. The step resets to .01 and falls by .0008 per
                // step to zero, about 13 steps of motion, so the ninja circles in hops.
                // `moveDelay` is not set for this mode, so the first burst comes at once.
                moveDelay.Countdown(tg);
                if (moveDelay <= 0f)
                {
                    moveStep = .01f;
                    moveDelay = .5f;
                    bounce.SetBounce(BounceType.Mini);
                }

                moveFactor += moveStep * t;
                moveStep.Step(.0008f * t, 0f);


                // Orbit radius is 5 times the asteroid's x scale, at an angle of `moveFactor`
                // turns.
                float distance = 5f * asteroid.transform.localScale.x;
                pos = asteroid.transform.position.XY() + Geom.ToVectorDeg(distance, moveFactor * 360f);

                asteroidPosPrev = asteroid.transform.position.XY();

                // Tracks the orbit position so the leap starts from where the ninja was last drawn
                // on the asteroid.
                origPos = pos;

                // The two-second timer from Init. Clearing `asteroid` sends the next frame into
                // the leap setup.
                jumpOffDelay -= Manager.deltatime;
                if (jumpOffDelay <= 0f)
                    asteroid = null;
            }
            else
            {
                asteroid = null;

                clusterNinja.PlayAsteroidDrill();

                Manager.SparkFX(transform.position);
                anim.Play("Jump", 0, 0f);


                // Landing height is half the asteroid's last y, clamped to ±4. For example, y = 10
                // gives 5, which clamps to 4.
                float teleportY = asteroidPosPrev.y / 2f;
                teleportY = teleportY.Clamp(-4f, 4f);
                
                // Lands at x = ±6 on the asteroid's side, offset .75 along the current orbit
                // angle.
                if (asteroidPosPrev.x > 0f)
                {
                    teleportPos = new Vector2(6f, teleportY) + Geom.ToVectorDeg(.75f, moveFactor * 360f);
                    Flip(false);
                }
                else
                {
                    teleportPos = new Vector2(-6f, teleportY) + Geom.ToVectorDeg(.75f, moveFactor * 360f);
                    Flip(true);
                }

                attackDir = moveFactor * 360f;

                

                action = 0;
                moveFactor = 0f;


                // How long the ninja waits in state 1 after landing.
                moveDelay = .55f;
            }


        }



        if (action == 0)
        {
            moveFactor.Step(.025f * t, 1f);

            this.pos = origPos + (teleportPos.XYZ(0f) - origPos) * Tween.EaseOut(moveFactor);

            // Same arc as the teleport leap but lower, and added only to the drawn position.
            Vector2 v = Geom.ToVectorDeg(1.25f * Tween.EaseOut(moveFactor * 2f), attackDir);

            transform.position = this.pos + v;

            if (moveFactor >= 1f)
            {
                anim.Play("Land", 0, 0f);
                FlashColor(7, Color.blue);

                pos = teleportPos;
                transform.position = pos;
                Manager.SparkFX(transform.position);


                bounce.SetBounce(BounceType.Soft);
                SetShake(.03f, .03f, .01f, true);

                action = 1;

                HideShades();
            }
        }


        if (action == 1)
        {
            moveDelay.Countdown(tg);
            if (moveDelay <= 0f)
            {
                anim.Play("Clap", 0, 0f);

                action = 2;
                // A further .5 pause before the turn begins.
                moveDelay = .5f;
                moveFactor = 0f;
            }
        }

        if (action == 2)
        {
            moveDelay.Countdown(tg);
            if (moveDelay <= 0f)
            {
                // The turn finishes in about 14 steps, with up to 90° of extra spin added on top
                // of the aimed angle.
                moveFactor.Step(.075f * t, 1f);

                float zAngle = Geom.DegAngle(transform.position, level.P1.transform.position);
                float trueZ = zAngle * Manager.GetBezierHopInOutPoint(moveFactor).y;

                transform.localEulerAngles = new Vector3(0f, 0f, trueZ + 90f * moveFactor);

                if (moveFactor >= 1f)
                {
                    action = 3;
                    // Fixes the charge direction at the last aim, then holds .5 before launching.
                    attackDir = zAngle;
                    moveDelay = .5f;
                }
            }
        }

        if (action == 3)
            if (moveDelay.Countdown(tg))
            {
                attackSpeed = -.12f;
                action = 4;

                bounce.SetBounce(BounceType.HardSoft);
                SetShake(.03f, .03f, .01f, true);

                FlashColor(7, Color.blue, .35f);
            }

        if (action == 4)
        {

            var altSPeed = attackSpeed;

            // A single rate of .005 per step toward .3. From -.12 it takes 24 steps to reach zero,
            // then about 60 more to reach full speed.
            attackSpeed.Step(.005f * t, .3f);
            pos += Geom.ToVectorDeg(attackSpeed * t, attackDir);

            if (altSPeed < 0f && attackSpeed >= 0f)
                anim.Play("StartSpin", 0, 0f);

            if (altSPeed < .05f && attackSpeed >= .05f)
                ShowShades();

            if (attackSpeed > .05f)
            {
                float factor = NumExtensions.FindMidFactor(attackSpeed, .05f, .3f);

                float sx = 1f - .5f * factor;
                float sy = 1f + .5f * factor;

                transform.localScale = new Vector3(sx, sy, 1f);
            }

            // Same off-screen removal as the teleport charge.
            if (pos.x.Abs() > 20f || pos.y.Abs() > 15f)
            {
                this.NoPoints = true;
                FailClassicCombo();
                DestroyEnemy();
                return;
            }
        }
        MoveShades();
    }

 

    /// <summary>
    /// Forwards trigger contacts to Collide.
    /// </summary>
    protected void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision); 
    }



    public void SetTargetPos(Vector2 p)
    {
        targetPos = p;
        bounce.SetBounce(BounceType.MiniSoft);
        SetShake(.03f, .03f, .01f, true);

        // Faces right when the target lies to the right of `pos`.
        render.flipX = targetPos.x > this.pos.x;
    }

    void ShowShades()
    {
        showShades = true;
        shades[0].enabled = true;
        shades[1].enabled = true;
        shades[2].enabled = true;
        // Puts the whole history at the current position, so the trail does not streak from where
        // it last showed.
        shadePos[0] = transform.position;
        shadePos[1] = transform.position;
        shadePos[2] = transform.position;
        shades[0].transform.position = transform.position;
        shades[1].transform.position = transform.position;
        shades[2].transform.position = transform.position;
    }

    /// <summary>
    /// Leaves the history as it is; ShowShades reseeds it.
    /// </summary>
    void HideShades()
    {
        showShades = false;
        shades[0].enabled = false;
        shades[1].enabled = false;
        shades[2].enabled = false;
    }

    public void Splode()
    {
        NoPoints = true;
        NoPower = true;
        // Spawns the explosion object at the ninja's position and defeats it without awarding
        // points or power.
        Instantiate(PreSplode, transform.position, Quaternion.identity).Splode(.5f);
        level.manager.WildShake(.12f, .01f, 3);
        Defeat();
    }


    protected override void UpdatePositioning()
    {
        // Draws at the logical position plus shake and bob, so those offsets never build up in
        // `pos`.
        transform.position = this.pos + shakeOffset + bobOffset;
    }

    public override void OnPickup(PlayerBase player)
    {
        // A gold ninja grants the Homer spell, but only once bullet grabbing is unlocked.
        if (isGold && GameInfo.UnlockBulletGrab)
        {
            player.ObtainSpell(SpellType.Homer, true);
        }

        base.OnPickup(player); 


    }

    public override void Collide(Collider2D collision)
    {
        base.Collide(collision);

        // Only bullets that are deflected and allowed to hurt enemies defeat the ninja. Every
        // bullet returns here, so bullets never reach the asteroid-piece check.
        if (collision.TryGetComponent(out DangerBullet d))
        {
            if (d.deflect && d.HurtEnemies)
                Defeat();
            return;
        }


        if (canHurtDelay <= 0f)
        {
            Asteroid piece = collision.GetComponent<Asteroid>();
            if (piece != null && piece.isPiece)
            {
                // Spared while still tied to an asteroid whose `spawnFactor` is .75 or less.
                // `asteroid` is cleared when the ninja jumps off, so this never spares a ninja
                // after it has left.
                bool sparedByPiece = false;
                if (asteroid != null)
                    if (asteroid.spawnFactor <= .75f) sparedByPiece = true;

                if (!sparedByPiece)
                {
                    // Swaps the normal death sound and power drop for a power-death clip and a
                    // small glow on P1.
                    NoPower = true;
                    PlayDeathSFX = false;
                    level.sfx.PlayEnemyDefeatSingle(sfxPowerDeath.RandomItem());

                    level.P1.AddGlow(.025f);

                    Defeat();
                }
            }
        }


    }



    public EnemyNinja()
    {
    }
}
