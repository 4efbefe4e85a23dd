/*
 * Drives the player character each frame: reads controls, moves between the level's dodge spots by
 * rolling (Dodge) or arcing jumps (Jump), fires pooled flames while shoot is held and a burst on
 * special press, then writes the interpolated `pos` plus shake offset to the transform. Dodge and
 * Jump only set up a move: they pick `dodgeSpotLast` and `DodgeSpotCurrent` from `dodgeSpotIndex`,
 * zero `dodgeFactor` and set `pstate`. Update then advances `dodgeFactor` until landing returns
 * the state to Idle. A second Jump while already jumping grabs `otus`, which changes how later
 * moves behave. Init must run first because it creates the flame pool and caches the bullet point
 * offsets.
 */
using UnityEngine;
using System;


public class Alphonse : PlayerRalradex
{
    /// <summary>
    /// Gates the power gain in both Dodge and Jump; Dodge also requires `canmove`.
    /// </summary>
    bool PowerOnAction = true;

    private float powerShotDelay;
    /// <summary>
    /// Seconds until the next flame may spawn; it is set to 0.05 per shot. UpdateAimSprite reads it
    /// being positive to choose the "shoot" animation variants over the "aim" ones.
    /// </summary>
    private float flameDelay;
    /// <summary>
    /// While positive during Jump, Update only counts it down by deltatime, then plays "jump" and
    /// hides the arm; being grabbed zeroes it.
    /// </summary>
    private float fallDelay;
    /// <summary>
    /// Cleared at the start of every Update and set by UpdateAim when the aim is not mostly
    /// horizontal and not upward.
    /// </summary>
    private bool aimingDown;

    [SerializeField]
    FlameAlphonse PreFlame;
    /// <summary>
    /// Flames are reused: Update instantiates a new one only when Get returns null, and hands each
    /// new flame this pool through InitFlame.
    /// </summary>
    MonoPool<FlameAlphonse> flamePool;
    [SerializeField]
    FlameBurstAlphonse Burst;
    [SerializeField]
    GameObject flameBurstPoint;
    /// <summary>
    /// While positive, the flame shooting and the aim updates are skipped; a burst sets it to 0.01
    /// seconds.
    /// </summary>
    float burstDelay;

    /// <summary>
    /// Unflipped local positions of the three bullet points, captured once in Init; Update restores
    /// them or mirrors their x each frame.
    /// </summary>
    Vector2 bOffsetUp;
    Vector2 bOffsetSide;
    Vector2 bOffsetDown;

    /// <summary>
    /// base.Init runs first so the inherited fields used here are set up. The bullet point offsets
    /// are read before any flipping, so they hold the right-facing layout.
    /// </summary>
    public override void Init(GameManager manager)
    {
        base.Init(manager);

        pos = transform.localPosition;

        flamePool = new MonoPool<FlameAlphonse>();
        bOffsetSide = bulletPointSide.transform.localPosition;
        bOffsetUp = bulletPointUp.transform.localPosition;
        bOffsetDown = bulletPointDown.transform.localPosition;
        

    }


    protected override void Update()
    {
        base.Update();

        var timeFactor = manager.tg;
        var step = manager.tStep;

        // Reset before UpdateAim runs, so the flag only reflects this frame's aim.
        aimingDown = false;

        // Cutscene, warning and pause return before the flash fade, so a flash freezes while these
        // last.
        if (pstate == PlayerState.Cutscene ||
            pstate == PlayerState.Warning || manager.IsPause)
        {
            return;
        }
        // On the ground with no fall delay pending the arm is hidden; UpdateAimSprite re-enables
        // it later in the frame when it runs.
        if (fallDelay <= 0 && !isJumping)
            renderArm.enabled = false;

        // flashDelay counts Update calls, not time. Once it is spent, flashAmount steps toward 0
        // by 0.02 per frame, so a full flash of 1 fades over 50 frames on both materials.
        if (flashDelay > 0)
        {
            flashDelay -= 1;
        }
        else if (flashAmount > 0f)
        {
            flashAmount.Step(0.02f, 0f);
            render.material.SetFloat("_FlashAmount", flashAmount);
            renderArm.material.SetFloat("_FlashAmount", flashAmount);
        }

        // Dead returns after the flash handling, so a hit flash still fades out on death.
        if (pstate == PlayerState.Dead)
        {
            return;
        }

        if (render.flipX == false)
        {
            bulletPointSide.transform.localPosition = bOffsetSide;
            bulletPointUp.transform.localPosition = bOffsetUp;
            bulletPointDown.transform.localPosition = bOffsetDown;
        }
        else
        {
            bulletPointSide.transform.localPosition = new Vector3(-bOffsetSide.x, bOffsetSide.y);
            bulletPointUp.transform.localPosition = new Vector3(-bOffsetUp.x, bOffsetUp.y);
            bulletPointDown.transform.localPosition = new Vector3(-bOffsetDown.x, bOffsetDown.y);
        }

        // While held by `otus`, it mirrors the player's facing, and holding down releases the
        // grab.
        if (isGrabbed)
        {
            otus.Flip(render.flipX);
            if (controls.downHold)
            {
                isGrabbed = false;
                otus.Drop();
            }
        }

        if (pstate != PlayerState.Chain)
        {
            if (isGrabbed)
            {
                // While grabbed, left and right only act mid-Jump and start a grabbed Dodge. A
                // touch dodge goes left from index 1 and right from index 0, so with two spots a
                // tap always switches sides.
                if (pstate == PlayerState.Jump)
                {
                    if (controls.left ||
                (controls.touchDodge && dodgeSpotIndex == 1))
                    {
                        if (dodgeSpotIndex > 0)
                        {
                            dodgeSpotIndex -= 1;
                            Dodge();
                        }
                    }
                    else if (controls.right ||
                (controls.touchDodge && dodgeSpotIndex == 0))
                    {
                        // Moves past either end of DodgeSpots are ignored, so the index stays in
                        // range.
                        if (dodgeSpotIndex < level.DodgeSpots.Length - 1)
                        {
                            dodgeSpotIndex += 1;
                            Dodge();
                        }
                    }
                }
            }
            else if (pstate != PlayerState.Dodge && pstate != PlayerState.Jump)
            {
                //NormalMove
                if (controls.left ||
                (controls.touchDodge && dodgeSpotIndex == 1))
                {
                    if (dodgeSpotIndex > 0)
                    {
                        dodgeSpotIndex -= 1;
                        Dodge();
                    }
                }
                else if ((controls.right ||
                (controls.touchDodge && dodgeSpotIndex == 0)))
                {
                    if (dodgeSpotIndex < level.DodgeSpots.Length - 1)
                    {
                        dodgeSpotIndex += 1;
                        Dodge();
                    }
                }
            }

            // When not already airborne, the target index advances by one and wraps to 0, so with
            // two spots the jump lands on the other one. When already airborne the index stays,
            // and Jump performs the grab instead.
            if (controls.up)
            {
                if (!isJumping)
                {
                    dodgeSpotIndex += 1;
                    if (dodgeSpotIndex >= level.DodgeSpots.Length)
                        dodgeSpotIndex = 0;
                }
                Jump();
            }
        }

        #region shooting

        if (burstDelay <= 0)
        {
            UpdateAim();
            UpdateFocus();

            // The flame cooldown keeps counting down even without shoot held, so the first press
            // fires at once.
            flameDelay -= manager.deltatime;
            if (controls.btnShootHeld && pstate != PlayerState.Dodge && flameDelay <= 0f)
            {
                flameDelay = 0.05f;
                var flame = flamePool.Get();
                if (flame == null)
                {
                    flame = Instantiate(PreFlame, bulletPoint.transform.position, Quaternion.identity);
                    flame.Init(manager);
                    flame.InitFlame(this, flamePool);
                }
                else
                {
                    flame.gameObject.SetActive(true);
                }
                // The arm's local z rotation plus 90 degrees gives the launch angle. The speed is
                // 0.35 plus a random 0.1 term.
                var aim = arm.transform.localEulerAngles.z + 90;
                flame.Launch(bulletPoint.transform.position, 0.35f + NumExtensions.Random(0.1f), aim + 10f.Slingr());

                // Mid-jump each shot shakes the view and refreshes the aim and sprite, because the
                // idle guard below does not run in Jump.
                if (pstate == PlayerState.Jump)
                {
                    shake.SetShake(0f, 0.03f, true, 0.01f, 0.01f);
                    UpdateAim();
                    UpdateAimSprite();
                }
            }
        }
        if (burstDelay > 0)
        {
            burstDelay -= manager.deltatime;
        }

        // The burst ignores the flame cooldown and uses the arm's world rotation minus 90 degrees.
        // Setting burstDelay pauses aiming and flames for the next 0.01 seconds.
        if (controls.btnSpecialPressed && pstate != PlayerState.Dodge && burstDelay <= 0f)
        {
            Burst.Burst(this, manager, flameBurstPoint.transform.position, arm.transform.eulerAngles.z - 90f);
            burstDelay = 0.01f;
            if (isJumping)
                UpdateAimSprite();
        }

        //idle shoot guard
        if (pstate == PlayerState.Idle || isGrabbed)
        {
            // Keeps the aim pose and bullet point current while standing or being carried.
            UpdateAimSprite();
        }

        #endregion

        #region dodging

        if (pstate == PlayerState.Dodge || pstate == PlayerState.Jump)
        {
            if (pstate == PlayerState.Dodge)
            {
                //update normal factor
                var dodgeFactorOrig = dodgeFactor;
                // With step 1, dodgeFactor goes from 0 to 1 in 40 updates.
                dodgeFactor += 0.025f * step;

                //play jump at 3/4
                if (dodgeFactorOrig < 0.75f && dodgeFactor >= 0.75f)
                {
                    // The factor crosses 0.75 on exactly one frame, so the bounce and the "jump"
                    // animation start once per roll.
                    bounce.SetBounce(BounceType.Soft);
                    anim.Play("jump");
                }

                var from = dodgeSpotLast.transform.position;
                var dest = DodgeSpotCurrent.transform.position;
                // Eased interpolation between the two spots. The sprite spins one full turn,
                // clockwise when moving right and counter-clockwise when moving left.
                var tween = Tween.EaseOut(dodgeFactor);
                pos = from + (dest - from) * tween;

                //flip
                render.flipX = dest.x < from.x;
                if (dest.x > from.x)
                {
                    render.transform.eulerAngles = new Vector3(0f, 0f, tween * -360f);
                }
                else
                {
                    render.transform.eulerAngles = new Vector3(0f, 0f, tween * 360f);
                }

                // Adds a hop of up to 0.75 units driven by the ease of the doubled factor.
                pos.y += 0.75f * Tween.EaseOut(dodgeFactor * 2f);

                //act land
                if (dodgeFactor >= 1f)
                {
                    // Snapping to the spot removes any overshoot from the last step before the
                    // landing sound and the return to Idle.
                    pos = DodgeSpotCurrent.transform.position;

                    var ds = DodgeSpotCurrent.GetComponent<DodgeSpot>();
                    if (ds != null)
                        ds.OnLand(true);

                    anim.Play("idle");
                    manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandRoll.RandomItem(), 1f, 1f, 0f);
                    render.transform.eulerAngles = new Vector3(0f, 0f, 0f);

                    //normalize
                    pstate = PlayerState.Idle;
                }
            }

            //jump
            else
            {
                // A grabbed jump never waits on the fall delay.
                if (isGrabbed)
                {
                    fallDelay = 0;
                }
                //transition
                if (fallDelay > 0)
                {
                    fallDelay -= manager.deltatime;
                    if (fallDelay <= 0f)
                    {
                        anim.Play("jump");
                        renderArm.enabled = false;
                    }
                }
                else
                {
                    //neutralize jump step (in case we bump into something)
                    if (isGrabbed)
                    {
                        // Carried jumps advance at 0.65 of jumpStep until halfway, then at 0.2, so
                        // the second half of the flight is slower.
                        if (dodgeFactor >= 0.5f)
                        {
                            dodgeFactor += jumpStep * 0.2f * step;
                        }
                        else
                        {
                            dodgeFactor += jumpStep * 0.65f * step;
                        }
                    }
                    else
                    {
                        // jumpStep is eased toward 0.0225 with its current sign, so a jump heading
                        // back toward jumpPos (negative step) keeps going backward.
                        if (jumpStep < 0f)
                            jumpStep.Ease(0.05f, -0.0225f);
                        else
                            jumpStep.Ease(0.05f, 0.0225f);
                        dodgeFactor += jumpStep * step;
                    }

                    //roll motion
                    dodgeFactor += rollSpeed * step;
                    // The extra roll speed decays by 0.005 per call; from the 0.05 set by a
                    // grabbed Dodge, it is gone after 10 updates.
                    rollSpeed.Step(0.005f, 0f);

                    Vector2 from = jumpPos;
                    Vector2 dest = DodgeSpotCurrent.transform.position.XY();

                    // Straight-line interpolation from the jump start; dodgeFactor may pass 1 or
                    // drop below 0 before the landing check below catches it.
                    Vector2 flow = from + (dest - from) * dodgeFactor;

                    //increase full curve up
                    flow.y += jumpHeight * Tween.EaseOut(dodgeFactor * 2f);

                    //set
                    pos = flow;

                    //when we're done with jump
                    if ((jumpStep > 0 && dodgeFactor >= 1f) ||
                        (jumpStep < 0 && dodgeFactor <= 0f))
                    {
                        // The landing spot comes from the sign of pos.x, not from the jump's
                        // target: right of x=0 lands on dodgespots[1], otherwise on [0]. jumpStep
                        // and jumpHeight return to the values a normal Jump uses.
                        manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump.RandomItem(), 1f, 1f, 0f);
                        isJumping = false;
                        if (pos.x > 0)
                        {
                            dodgeSpotIndex = 1;
                            dodgeSpotLast = level.dodgespots[0].gameObject;
                            DodgeSpotCurrent = level.dodgespots[1].gameObject;
                        }
                        else
                        {
                            dodgeSpotIndex = 0;
                            dodgeSpotLast = level.dodgespots[1].gameObject;
                            DodgeSpotCurrent = level.dodgespots[0].gameObject;
                        }
                        pos = DodgeSpotCurrent.transform.position;
                        jumpStep = 0.0225f;
                        jumpHeight = 2.5f;
                        anim.Play("idle");
                        render.transform.eulerAngles = new Vector3(0f, 0f, 0f);

                        //normalize
                        pstate = PlayerState.Idle;

                        var ds = DodgeSpotCurrent.GetComponent<DodgeSpot>();
                        if (ds != null)
                            ds.OnLand(true);
                    }
                }
            }
        }

        //inbetween jumping
        else if (pstate != PlayerState.Chain && pstate != PlayerState.ShootAir && pstate != PlayerState.ChargeAir)
        {
            // Between moves the player is pinned to the current spot, except in Chain, ShootAir
            // and ChargeAir, which leave `pos` untouched.
            pos = DodgeSpotCurrent.transform.position;
        }

        #endregion

        // Bounce and shake are stepped after `pos` is final, so the shake offset and the bounce
        // scale apply to this frame's position.
        bounce.Update();
        shake.Update();
        transform.position = pos + shake.offset;
        render.transform.localScale = bounce.scale;
    }

    /// <summary>
    /// The caller must update dodgeSpotIndex first. A grabbed Dodge becomes a low Jump of height
    /// 1.5 starting from the current transform, and otus.Roll gets true when moving left. Otherwise
    /// it is a ground roll that calls OnDisembark on the spot being left.
    /// </summary>
    private void Dodge()
    {
        dodgeSpotLast = DodgeSpotCurrent;
        DodgeSpotCurrent = level.DodgeSpots[dodgeSpotIndex];
        if (isGrabbed)
        {
            jumpHeight = 1.5f;
            pstate = PlayerState.Jump;
            jumpPos = transform.position;
            rollSpeed = 0.05f;
            otus.Roll(dodgeSpotLast.transform.position.x > DodgeSpotCurrent.transform.position.x);
        }
        else
        {
            //status
            pstate = PlayerState.Dodge;
            var ds = dodgeSpotLast.GetComponent<DodgeSpot>();
            if (ds != null)
                ds.OnDisembark();
        }
        dodgeFactor = 0f;
        powerShotDelay = 0f;
        anim.Play("roll");

        // Restarts the focus blend from the current focus position for the new move.
        focusPosOrig = focusPos;
        focusFactor = 0f;
        dashDelay = 0.05f;

        level.MonitorDodges();

        if (canmove && PowerOnAction)
            manager.AddPower(0.02f, false);

        if (rollFlip)
            manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[0], 1f, 1.2f, 0f);
        else
            manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[1], 1f, 1.2f, 0f);
        // rollFlip is shared with Jump, so roll and jump sounds alternate between their two
        // variants across both actions.
        rollFlip = !rollFlip;

        render.flipX = DodgeSpotCurrent.transform.position.x < dodgeSpotLast.transform.position.x;
    }

    /// <summary>
    /// Jump works in one of two modes. From the ground it is a 2.5-high arc. If already jumping, it
    /// grabs `otus` for a 3-high lift.
    /// </summary>
    private void Jump()
    {
        //set next
        dodgeSpotLast = DodgeSpotCurrent;
        DodgeSpotCurrent = level.DodgeSpots[dodgeSpotIndex];
        dodgeFactor = 0f;

        // transform.position still holds last frame's `pos` plus its shake offset.
        jumpPos = transform.position;

        pstate = PlayerState.Jump;
        focusPosOrig = focusPos;
        focusFactor = 0f;
        powerShotDelay = 0f;
        dashDelay = 0.05f;

        // Clears any leftover roll spin so the jump starts upright.
        render.transform.localEulerAngles = Vector3.zero;

        if (isJumping)
        {
            if (!isGrabbed)
            {
                otus.Grab(this);
            }
            else
            {
                otus.PlayAnim("flyUpGrab");
            }
            transform.localEulerAngles = Vector3.zero;
            isGrabbed = true;

            jumpHeight = 3f;

            //reduce height to current height of dodgespot
            var y = DodgeSpotCurrent.transform.position.y + 4f;
            // The apex is capped at 4 units above the target spot. Example: jumpPos.y = 1 and spot
            // y = -2 give a cap of 2, so 1 + 3 > 2 and jumpHeight becomes 1.
            if (jumpPos.y + jumpHeight > y)
            {
                jumpHeight = y - jumpPos.y;
            }
            dashDelay = 0.075f;
            numjumps++;
            jumpStep = 0.02f;
            bounce.SetBounce(BounceType.MiniSoft);
            render.transform.localScale = bounce.scale;
        }
        else
        {
            anim.Play("jump");
            jumpHeight = 2.5f;
            jumpStep = 0.0225f;
            var ds = dodgeSpotLast.GetComponent<DodgeSpot>();
            if (ds != null)
                ds.OnDisembark();
        }
        isJumping = true;

        if (PowerOnAction)
            manager.AddPower(0.02f, false);

        level.MonitorJumps();

        if (rollFlip)
            manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumps[0], 1f, 1f, 0f);
        else
            manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumps[1], 1f, 1f, 0f);
        rollFlip = !rollFlip;
    }

    /// <summary>
    /// The aim source is chosen in order: touch gives a 3-unit vector at the touch angle; a
    /// joystick past 0.25 magnitude gives the stick scaled by 4; otherwise the mouse gives a vector
    /// from 0.25 above `pos`. On a gamepad with the stick at rest, aimPos keeps its previous value.
    /// </summary>
    private void UpdateAim()
    {
        Vector2 armpos = pos + new Vector2(0f, 0.25f);
        var mousePos = Vector3.zero;

        bool isLeft = false;
        if (controls.usingTouch)
        {
            aimPos = Geom.ToVectorDeg(3, manager.touch.aimAngle);
            isLeft = aimPos.x < 0;
        }
        else if (controls.joyAim.magnitude > 0.25f)
        {
            aimPos = new Vector2(controls.joyAim.x * 4, controls.joyAim.y * 4);

            isLeft = aimPos.x < 0;
        }
        else
        {
            mousePos = Camera.main.ScreenToWorldPoint(controls.inputMousePos);

            if (!controls.usingGamepad)
            {
                aimPos = mousePos.XY() - armpos;

                isLeft = mousePos.x < pos.x;
            }
            else
            {
                isLeft = aimPos.x < 0;
            }
        }


        render.flipX = isLeft;

        Vector2 armOffset = new Vector2(-0.095f, 0.135f);
        // Down means the vertical part is at least as large as the horizontal and not upward;
        // UpdateAimSprite makes the same split.
        if (!(Mathf.Abs(aimPos.x) > Mathf.Abs(aimPos.y)) && !(aimPos.y > 0f))
            aimingDown = true;

        renderArm.flipX = render.flipX;
        if (render.flipX) armOffset.x = -armOffset.x;

        arm.transform.position = pos + armOffset;
        // LookRotation with forward along Z turns the arm's up axis toward aimPos, which is why
        // the launch angles add or subtract 90 degrees.
        arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimPos);

        var aimTarget = Camera.main.ScreenToWorldPoint(controls.inputMousePos);


        // Only mouse play reports the world aim point and the angle from the player to the
        // manager.
        if (!controls.usingGamepad)
        {
            var angle = Geom.DegAngle(transform.position, aimTarget);

            manager.UpdateAim(aimTarget.XY(), angle);
        }
    }

    /// <summary>
    /// Picks side when |x| &gt; |y|, up when y &gt; 0, and down otherwise. Each direction has
    /// ground and jump body variants and a shoot or aim variant chosen by flameDelay. It also sets
    /// bulletPoint, which Update uses as the flame spawn position. The arm is shown exactly when
    /// the body renderer is enabled.
    /// </summary>
    private void UpdateAimSprite()
    {
        renderArm.enabled = render.enabled;

        if (Mathf.Abs(aimPos.x) > Mathf.Abs(aimPos.y))
        {
            if (isJumping)
            {
                if (flameDelay > 0f) anim.Play("jumpShootSide");
                else anim.Play("jumpAimSide");
            }
            else
            {
                if (flameDelay > 0f) anim.Play("shootSide");
                else anim.Play("aimSide");
            }

            if (flameDelay > 0f) animArm.Play("armSideShoot");
            else animArm.Play("armSide");

            bulletPoint = bulletPointSide;
        }
        else if (aimPos.y > 0f)
        {
            if (isJumping)
            {
                if (flameDelay > 0f) anim.Play("jumpShootUp");
                else anim.Play("jumpAimUp");
            }
            else
            {
                if (flameDelay > 0f) anim.Play("shootUp");
                else anim.Play("aimUp");
            }

            if (flameDelay > 0f) animArm.Play("armUpShoot");
            else animArm.Play("armUp");

            bulletPoint = bulletPointUp;
        }
        else
        {
            if (isJumping)
            {
                if (flameDelay > 0f) anim.Play("jumpShootDown");
                else anim.Play("jumpAimDown");
            }
            else
            {
                if (flameDelay > 0f) anim.Play("shootDown");
                else anim.Play("aimDown");
            }

            if (flameDelay > 0f) animArm.Play("armDownShoot");
            else animArm.Play("armDown");

            bulletPoint = bulletPointDown;
        }
    }

}
