/*
 * Drives a player that stands on the level's fixed dodge spots. Left and right roll to a
 * neighbouring spot, up jumps to the next spot, and a second up while airborne grabs onto otus,
 * which holds the player until a direction input drops them. Each Update refreshes the charge
 * effects, mirrors the bullet points to the facing, reads movement input, aims the arm, and builds
 * charge while shoot is held. On release it fires a BulletGeddy if the HUD allows, then advances
 * any roll or jump and writes pos plus the shake offset to the transform. Dodge and Jump both move
 * DodgeSpotCurrent into dodgeSpotLast, pick the new spot and reset dodgeFactor, which Update then
 * drives toward 1. UpdateAim sets aimPos, and UpdateAimSprite uses it to choose the animations and
 * the bulletPoint that firing and UpdateCharge read.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Geddy : PlayerRalradex
{
    /// <summary>
    /// Caches the starting local position and the three unflipped bullet point offsets that Update
    /// mirrors. It also unparents the charge and ready effects so UpdateCharge can place them in
    /// world space at bulletPoint each frame.
    /// </summary>
    public override void Init(GameManager manager)
    {
        base.Init(manager);
        this.pos = this.transform.localPosition;
        this.bOffsetSide = this.bulletPointSide.transform.localPosition;
        this.bOffsetUp = this.bulletPointUp.transform.localPosition;
        this.bOffsetDown = this.bulletPointDown.transform.localPosition;
        this.objCharge.transform.parent = null;
        this.objReady.transform.parent = null;
    }

    protected override void Update()
    {
        base.Update();
        // Snapshot taken before Dodge or Jump can change pstate this frame. The later movement
        // checks read this.pstate, so they see changes made earlier in the same frame.
        PlayerState playerState = this.pstate;
        float tStep = this.manager.tStep;
        // Cleared every frame, so shoot animations are chosen only in the frame a shot is
        // released.
        this.shootFrame = false;
        // Runs before the cutscene and pause return, so the charge effects keep following
        // bulletPoint and animating while input is ignored.
        this.UpdateCharge();
        if (playerState == PlayerState.Cutscene || playerState == PlayerState.Warning || this.manager.IsPause)
        {
            return;
        }
        // Hides the arm when not airborne and no post-shot hang is active. UpdateAimSprite turns
        // it back on later this frame in Idle or grabbed states, so it stays hidden mainly during
        // rolls.
        if (this.fallDelay <= 0f && !this.isJumping)
        {
            this.renderArm.enabled = false;
        }
        // Uses the facing set by the previous frame's UpdateAim. When flipped, x is negated, so an
        // offset of (0.5, 0.2) becomes (-0.5, 0.2).
        if (!this.render.flipX)
        {
            this.bulletPointSide.transform.localPosition = this.bOffsetSide;
            this.bulletPointUp.transform.localPosition = this.bOffsetUp;
            this.bulletPointDown.transform.localPosition = this.bOffsetDown;
        }
        else
        {
            this.bulletPointSide.transform.localPosition = new Vector3(-this.bOffsetSide.x, this.bOffsetSide.y);
            this.bulletPointUp.transform.localPosition = new Vector3(-this.bOffsetUp.x, this.bOffsetUp.y);
            this.bulletPointDown.transform.localPosition = new Vector3(-this.bOffsetDown.x, this.bOffsetDown.y);
        }
        // flashDelay counts frames before the flash starts to fade. After that, flashAmount moves
        // toward 0 in steps of 0.02 and is written to both the body and arm materials.
        if (this.flashDelay > 0)
        {
            this.flashDelay--;
        }
        else if (this.flashAmount > 0f)
        {
            NumExtensions.Step(ref this.flashAmount, 0.02f, 0f);
            this.render.material.SetFloat("_FlashAmount", this.flashAmount);
            this.renderArm.material.SetFloat("_FlashAmount", this.flashAmount);
        }
        // Returns before movement, shooting and the transform write, so a dead player keeps its
        // last position while the flash still fades.
        if (playerState == PlayerState.Dead)
        {
            return;
        }
        // While held, otus faces the player's way. Left always targets spot 0 and right spot 1,
        // while down lets go without changing the target.
        if (this.isGrabbed)
        {
            this.otus.Flip(this.render.flipX);
            if (this.controls.down || this.controls.left || this.controls.right)
            {
                if (this.controls.left)
                {
                    this.dodgeSpotIndex = 0;
                    // Dodge runs while isGrabbed is still true, so it takes its grabbed branch: a
                    // short Jump-state arc from the current position rather than a roll.
                    this.Dodge();
                    this.otus.Flip(true);
                }
                else if (this.controls.right)
                {
                    this.dodgeSpotIndex = 1;
                    this.Dodge();
                    this.otus.Flip(false);
                }
                // After release, pstate stays Jump and the arc continues toward DodgeSpotCurrent
                // at the ungrabbed rate.
                this.isGrabbed = false;
                this.otus.Drop();
            }
        }
        if (this.pstate != PlayerState.Chain)
        {
            // Rolling needs a grounded, non-rolling state. touchDodge toggles between spots 0 and
            // 1: at index 1 it rolls left to 0, and at index 0 it rolls right to 1.
            if (!this.isGrabbed && this.pstate != PlayerState.Dodge && this.pstate != PlayerState.Jump)
            {
                if (this.controls.left || (this.controls.touchDodge && this.dodgeSpotIndex == 1))
                {
                    if (this.dodgeSpotIndex > 0)
                    {
                        this.dodgeSpotIndex--;
                        this.Dodge();
                    }
                }
                // Re-checks pstate so a left roll started this frame blocks a right roll. With 3
                // spots, index 2 cannot go right because 2 < 2 is false.
                if (this.pstate != PlayerState.Dodge && (this.controls.right || (this.controls.touchDodge && this.dodgeSpotIndex == 0)))
                {
                    if (this.dodgeSpotIndex < this.level.DodgeSpots.Length - 1)
                    {
                        this.dodgeSpotIndex++;
                        this.Dodge();
                    }
                }
            }
            // On the ground, up moves to the next spot and wraps, so with 3 spots index 2 becomes
            // 3 and then 0. While already airborne the index is kept and Jump retargets the same
            // spot, which triggers the grab.
            if (this.controls.up)
            {
                if (!this.isJumping)
                {
                    this.dodgeSpotIndex++;
                    if (this.dodgeSpotIndex >= this.level.DodgeSpots.Length)
                    {
                        this.dodgeSpotIndex = 0;
                    }
                    this.Jump();
                }
                else
                {
                    this.Jump();
                }
            }
        }
        this.UpdateAim();
        this.UpdateFocus();
        // The first held frame, with chargeFactor at 0, shows the charge effect. Charge rises by
        // 0.025 × tStep, about 40 frames at tStep 1. Reaching 1 sets isReady and swaps to the
        // ready effect.
        if (this.controls.btnShootHeld)
        {
            if (this.chargeFactor <= 0f)
            {
                this.objCharge.SetActive(true);
            }
            if (this.chargeFactor < 1f)
            {
                NumExtensions.Step(ref this.chargeFactor, 0.025f * this.manager.tStep, 1f);
                if (this.chargeFactor >= 1f)
                {
                    this.isReady = true;
                    this.objCharge.SetActive(false);
                    this.objReady.SetActive(true);
                }
            }
            // Second call so the effect scale matches the chargeFactor just updated.
            this.UpdateCharge();
        }
        // If CheckGeddyCharge refuses, nothing is reset, so the built charge and its effects carry
        // over to the next release.
        if (this.controls.btnShootReleased && this.manager.Level.HUDRalradex.CheckGeddyCharge())
        {
            this.objCharge.SetActive(false);
            this.objReady.SetActive(false);
            BulletGeddy bulletGeddy = UnityEngine.Object.Instantiate<BulletGeddy>(this.PreBullet, this.bulletPoint.transform.position, Quaternion.identity);
            bulletGeddy.Init(this.manager);
            // The arm's local up points along aimPos, so adding 90 turns its z angle into a
            // direction from +x. Aiming right gives z = 270, and 270 + 90 = 360 fires along +x.
            float startAngle = this.arm.transform.localEulerAngles.z + 90f;
            // Speed runs from 0.65 uncharged to 1.0 at full charge; half charge gives 0.825.
            float shotSpeed = 0.65f + 0.35f * this.chargeFactor;
            bulletGeddy.Launch(Geom.ToVectorDeg(shotSpeed, startAngle), this.chargeFactor);
            this.shootFrame = true;
            // A full charge shakes the screen and passes 1 to the HUD. A charge of at least 0.25
            // passes 0.301, and anything less passes 0.201.
            if (this.isReady)
            {
                this.manager.WildShake(0.12f, 0.03f, 3);
                this.manager.Level.HUDRalradex.AddGeddyCharge(1f, 0.35f);
            }
            else if (this.chargeFactor >= 0.25f)
            {
                this.manager.Level.HUDRalradex.AddGeddyCharge(0.301f, 0.35f);
            }
            else
            {
                this.manager.Level.HUDRalradex.AddGeddyCharge(0.201f, 0.35f);
            }
            // Resetting to 0 makes the next hold show objCharge again and start the ramp from
            // scratch.
            this.chargeFactor = 0f;
            this.readyFactor = 0f;
            this.isReady = false;
            this.manager.HitSplodeFX(this.bulletPoint.transform.position, "hitsplodeTeeny");
            // The casing is launched at the aim angle + 180°, behind the gun, with a speed of 0.06
            // plus a random amount.
            UnityEngine.Object.Instantiate<DebrisAnimated>(this.PreBulletCasing, this.transform.position, Quaternion.identity).Launch(this.manager, Geom.ToVectorDeg(0.06f + NumExtensions.Random(0.02f), this.arm.transform.localEulerAngles.z + 270f + NumExtensions.Slingr(25f)), "bulletcasing", NumExtensions.Random(1f));
            // A mid-air shot sets fallDelay, which freezes the arc for 0.15 s and keeps the arm
            // visible. Aim and sprite are refreshed so the shooting pose matches the current aim.
            if (this.pstate == PlayerState.Jump)
            {
                this.fallDelay = 0.15f;
                this.shake.SetShake(0f, 0.03f, true, 0.01f, 0.01f);
                this.UpdateAim();
                this.UpdateAimSprite();
            }
        }
        // Idle and grabbed refresh the aim sprite every frame. A free jump only refreshes it when
        // a shot is fired.
        if (this.pstate == PlayerState.Idle || this.isGrabbed)
        {
            this.UpdateAimSprite();
        }
        if (this.pstate == PlayerState.Dodge || this.pstate == PlayerState.Jump)
        {
            if (this.pstate == PlayerState.Dodge)
            {
                // At 0.05 per tStep a roll takes 20 frames at tStep 1. Position eases between the
                // two spots, and the sprite spins one full turn, clockwise (negative z) when
                // moving right.
                this.dodgeFactor += 0.05f * tStep;
                Vector3 lastSpotPos = this.dodgeSpotLast.transform.position;
                Vector3 currentSpotPos = this.DodgeSpotCurrent.transform.position;
                this.pos = lastSpotPos + (currentSpotPos - lastSpotPos) * Tween.EaseOut(this.dodgeFactor);
                if (currentSpotPos.x > lastSpotPos.x)
                {
                    this.render.transform.eulerAngles = new Vector3(0f, 0f, this.dodgeFactor * -360f);
                }
                else
                {
                    this.render.transform.eulerAngles = new Vector3(0f, 0f, this.dodgeFactor * 360f);
                }
                if (this.dodgeFactor >= 1f)
                {
                    // Snaps to the exact spot to remove easing error, then resets rotation and
                    // notifies the spot.
                    this.pos = this.DodgeSpotCurrent.transform.position;
                    DodgeSpot dodgeSpot = this.DodgeSpotCurrent.GetComponent<DodgeSpot>();
                    if (dodgeSpot != null)
                    {
                        dodgeSpot.OnDodge(false);
                    }
                    this.anim.Play("idle");
                    this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxLandRoll.RandomItem<AudioClip>(), 1f, 1f, 0f);
                    this.render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                    this.pstate = PlayerState.Idle;
                }
            }
            else if (this.fallDelay > 0f)
            {
                // Counts down in seconds via deltatime while pos is left unchanged, pausing the
                // arc.
                this.fallDelay -= this.manager.deltatime;
            }
            else
            {
                // While held, progress slows to 0.65 × jumpStep up to 0.5, then to 0.2 × jumpStep,
                // and it is clamped at 0.9. A grabbed player therefore never reaches the landing
                // test until released.
                if (this.isGrabbed)
                {
                    if (this.dodgeFactor < 0.5f)
                    {
                        NumExtensions.Step(ref this.dodgeFactor, this.jumpStep * 0.65f * tStep, 0.5f);
                    }
                    else if (this.dodgeFactor < 0.9f)
                    {
                        NumExtensions.Step(ref this.dodgeFactor, this.jumpStep * 0.2f * tStep, 0.9f);
                    }
                }
                else
                {
                    this.dodgeFactor += this.jumpStep * tStep;
                }
                NumExtensions.Step(ref this.rollSpeed, 0.005f, 0f);
                Vector2 startPos = this.jumpPos;
                Vector2 targetPos = this.DodgeSpotCurrent.transform.position;
                // Straight-line position from the jump start to the target spot, with a
                // jumpHeight-scaled eased bump added to y.
                Vector2 jumpPoint = startPos + (targetPos - startPos) * this.dodgeFactor;
                jumpPoint.y += this.jumpHeight * Tween.EaseOut(this.dodgeFactor * 2f);
                if (this.isGrabbed)
                {
                    // Adds otus's bob so the player moves with the carrier.
                    this.pos = jumpPoint + this.otus.GetBob();
                }
                else
                {
                    this.pos = jumpPoint;
                }
                if (this.dodgeFactor >= 1f)
                {
                    this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxLandJump.RandomItem<AudioClip>(), 1f, 1f, 0f);
                    this.isJumping = false;
                    // Landing snaps to the spot and restores the default jumpStep 0.035 and
                    // jumpHeight 2.5 for the next arc.
                    this.pos = this.DodgeSpotCurrent.transform.position;
                    this.jumpStep = 0.035f;
                    this.jumpHeight = 2.5f;
                    this.anim.Play("idle");
                    this.render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                    this.pstate = PlayerState.Idle;
                    DodgeSpot landSpot = this.DodgeSpotCurrent.GetComponent<DodgeSpot>();
                    if (landSpot != null)
                    {
                        landSpot.OnLand(false);
                    }
                }
            }
        }
        else if (this.pstate != PlayerState.Chain && this.pstate != PlayerState.ShootAir && this.pstate != PlayerState.ChargeAir)
        {
            // In other grounded states pos follows the current spot every frame, so a moving spot
            // carries the player.
            this.pos = this.DodgeSpotCurrent.transform.position;
        }
        this.bounce.Update();
        this.shake.Update();
        // pos stays unshaken and the shake offset is applied only on output, so shake never
        // accumulates.
        this.transform.position = this.pos + this.shake.offset;
        this.render.transform.localScale = this.bounce.scale;
    }

    /// <summary>
    /// Requires dodgeSpotIndex to be a valid index into level.DodgeSpots, since it is used
    /// directly.
    /// </summary>
    private void Dodge()
    {
        this.dodgeSpotLast = this.DodgeSpotCurrent;
        this.DodgeSpotCurrent = this.level.DodgeSpots[this.dodgeSpotIndex];
        this.dodgeFactor = 0f;
        if (this.isGrabbed)
        {
            // The grabbed drop-off arc sets only the height. It keeps the current jumpStep, 0.02
            // after a grab, and rolls otus toward the side being left.
            this.jumpHeight = 1.5f;
            this.pstate = PlayerState.Jump;
            this.jumpPos = this.transform.position;
            this.rollSpeed = 0.05f;
            this.otus.Roll(this.dodgeSpotLast.transform.position.x > this.DodgeSpotCurrent.transform.position.x);
        }
        else
        {
            this.renderArm.enabled = false;
            this.pstate = PlayerState.Dodge;
            this.anim.Play("roll");
            DodgeSpot lastSpot = this.dodgeSpotLast.GetComponent<DodgeSpot>();
            if (lastSpot != null)
            {
                lastSpot.OnDisembark();
            }
        }
        // Resets the focus blend from the current focus point, as Jump does.
        this.powerShotDelay = 0f;
        this.focusPosOrig = this.focusPos;
        this.focusFactor = 0f;
        this.dashDelay = 0.05f;
        this.level.MonitorDodges();
        if (this.canmove && this.PowerOnAction)
        {
            this.manager.AddPower(0.02f, false);
        }
        // rollFlip is shared with Jump, so roll and jump sounds alternate between their two clips
        // across both actions.
        if (this.rollFlip)
        {
            this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxRolls[0], 1f, 1.2f, 0f);
        }
        else
        {
            this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxRolls[1], 1f, 1.2f, 0f);
        }
        this.rollFlip = !this.rollFlip;
        this.render.flipX = (this.DodgeSpotCurrent.transform.position.x < this.dodgeSpotLast.transform.position.x);
    }

    private void Jump()
    {
        this.dodgeSpotLast = this.DodgeSpotCurrent;
        this.DodgeSpotCurrent = this.level.DodgeSpots[this.dodgeSpotIndex];
        DodgeSpot lastSpot = this.dodgeSpotLast.GetComponent<DodgeSpot>();
        if (lastSpot != null)
        {
            lastSpot.OnDisembark();
        }
        this.renderArm.enabled = false;
        this.dodgeFactor = 0f;
        this.jumpPos = this.transform.position;
        this.pstate = PlayerState.Jump;
        this.focusPosOrig = this.focusPos;
        this.focusFactor = 0f;
        this.powerShotDelay = 0f;
        this.dashDelay = 0.05f;
        this.render.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        // A second jump while airborne grabs otus, or replays its grab animation if already held.
        // The arc is raised to 3 but capped so the peak stays within 4 above the target spot. With
        // the spot at y 0 and jumpPos.y 2, jumpHeight becomes 2.
        if (this.isJumping)
        {
            if (!this.isGrabbed)
            {
                this.otus.Grab(this);
            }
            else
            {
                this.otus.PlayAnim("flyUpGrab", 0f);
            }
            this.isGrabbed = true;
            // The slower jumpStep of 0.02 combines with the grabbed slowdown in Update.
            this.jumpHeight = 3f;
            float maxHeight = this.DodgeSpotCurrent.transform.position.y + 4f;
            if (this.jumpPos.y + this.jumpHeight > maxHeight)
            {
                this.jumpHeight = maxHeight - this.jumpPos.y;
            }
            this.dashDelay = 0.075f;
            this.numjumps++;
            this.jumpStep = 0.02f;
            this.bounce.SetBounce(BounceType.HardSoft);
            this.render.transform.localScale = this.bounce.scale;
        }
        else
        {
            // A plain ground jump uses height 1.75 and step 0.03, about 34 frames at tStep 1.
            this.jumpHeight = 1.75f;
            this.jumpStep = 0.03f;
            this.anim.Play("jump");
        }
        // Stays true until landing in Update, which is what makes a further up press grab instead
        // of changing spots.
        this.isJumping = true;
        if (this.PowerOnAction)
        {
            this.manager.AddPower(0.02f, false);
        }
        this.level.MonitorJumps();
        if (this.rollFlip)
        {
            this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxJumps[0], 1f, 1f, 0f);
        }
        else
        {
            this.manager.sfx.PlaySFXPlayer(this.manager.sfx.sfxJumps[1], 1f, 1f, 0f);
        }
        this.rollFlip = !this.rollFlip;
    }

    /// <summary>
    /// Picks the body and arm animations and the bullet point from the dominant axis of aimPos. The
    /// up/down test compares aimPos.y against zero, since aimPos is relative to the player.
    /// </summary>
    private void UpdateAimSprite()
    {
        // The arm follows the body renderer's visibility, undoing the hide done earlier in Update.
        this.renderArm.enabled = this.render.enabled;
        if (Mathf.Abs(this.aimPos.x) > Mathf.Abs(this.aimPos.y))
        {
            if (this.isJumping)
            {
                if (this.shootFrame)
                {
                    this.anim.Play("jumpShootSide");
                }
                else
                {
                    this.anim.Play("jumpAimSide");
                }
            }
            else if (this.shootFrame)
            {
                this.anim.Play("shootSide");
            }
            else
            {
                this.anim.Play("aimSide");
            }
            if (this.shootFrame)
            {
                this.animArm.Play("armSideShoot");
            }
            else
            {
                this.animArm.Play("armSide");
            }
            // Firing and UpdateCharge read this bulletPoint. When |x| equals |y| the up or down
            // branch is chosen instead.
            this.bulletPoint = this.bulletPointSide;
            return;
        }
        if (this.aimPos.y > 0f)
        {
            if (this.isJumping)
            {
                if (this.shootFrame)
                {
                    this.anim.Play("jumpShootUp");
                }
                else
                {
                    this.anim.Play("jumpAimUp");
                }
            }
            else if (this.shootFrame)
            {
                this.anim.Play("shootUp");
            }
            else
            {
                this.anim.Play("aimUp");
            }
            if (this.shootFrame)
            {
                this.animArm.Play("armUpShoot");
            }
            else
            {
                this.animArm.Play("armUp");
            }
            this.bulletPoint = this.bulletPointUp;
            return;
        }
        if (this.isJumping)
        {
            if (this.shootFrame)
            {
                this.anim.Play("jumpShootDown");
            }
            else
            {
                this.anim.Play("jumpAimDown");
            }
        }
        else if (this.shootFrame)
        {
            this.anim.Play("shootDown");
        }
        else
        {
            this.anim.Play("aimDown");
        }
        if (this.shootFrame)
        {
            this.animArm.Play("armDownShoot");
        }
        else
        {
            this.animArm.Play("armDown");
        }
        this.bulletPoint = this.bulletPointDown;
    }

    private void UpdateAim()
    {
        // The mouse aim is measured from 0.25 above pos.
        Vector2 origin = this.pos + new Vector2(0f, 0.25f);
        Vector3 mouseWorld = Vector3.zero;
        bool flip = false;
        // Input priority is touch, then a stick past the 0.25 deadzone, then the mouse. With a
        // gamepad and the stick at rest, aimPos is not changed, so the last aim holds.
        if (this.controls.usingTouch)
        {
            // Touch aim is a length-3 vector at the touch angle; stick aim is the stick scaled by
            // 4.
            this.aimPos = Geom.ToVectorDeg(3f, this.manager.touch.aimAngle);
            flip = (this.aimPos.x < 0f);
        }
        else if (this.controls.joyAim.magnitude > 0.25f)
        {
            this.aimPos = new Vector2(this.controls.joyAim.x * 4f, this.controls.joyAim.y * 4f);
            flip = (this.aimPos.x < 0f);
        }
        else
        {
            mouseWorld = Camera.main.ScreenToWorldPoint(this.controls.inputMousePos);
            if (!this.controls.usingGamepad)
            {
                this.aimPos = (Vector2)mouseWorld - origin;
                flip = (mouseWorld.x < this.pos.x);
            }
            else
            {
                flip = (this.aimPos.x < 0f);
            }
        }
        this.render.flipX = flip;
        Vector2 armOffset = Vector2.zero;
        if (Mathf.Abs(this.aimPos.x) > Mathf.Abs(this.aimPos.y))
        {
            armOffset = new Vector2(-0.045f, -0.09f);
        }
        else if (this.aimPos.y > 0f)
        {
            armOffset = new Vector2(-0.045f, -0.09f);
        }
        else
        {
            armOffset = new Vector2(-0.045f, -0.09f);
        }
        this.renderArm.flipX = this.render.flipX;
        if (this.render.flipX)
        {
            armOffset.x = -armOffset.x;
        }
        this.arm.transform.position = this.pos + armOffset;
        // LookRotation with forward as +z points the arm's local up along aimPos. The shot angle
        // in Update relies on this.
        this.arm.transform.rotation = Quaternion.LookRotation(Vector3.forward, this.aimPos);
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(this.controls.inputMousePos);
        // Only non-gamepad input reports the mouse world position, and the angle to it from the
        // transform, to the manager.
        if (!this.controls.usingGamepad)
        {
            float aim = Geom.DegAngle(this.transform.position, mouseWorldPos);
            this.manager.UpdateAim(mouseWorldPos, aim);
        }
    }

    /// <summary>
    /// Not yet ready: objCharge shrinks from scale 1.5 at no charge to 0.5 at full. Two particles
    /// run the same cycle half a phase apart, each shrinking from 1 to 0 and fading in over its
    /// first quarter. For example, chargeFXFactor 1.3 gives phases 0.3 and 0.8.
    /// </summary>
    private void UpdateCharge()
    {
        this.objCharge.transform.position = this.bulletPoint.transform.position;
        this.objReady.transform.position = this.bulletPoint.transform.position;
        if (!this.isReady)
        {
            // Cycle speed is 0.005 plus up to 0.045 scaled by Tween.EaseIn of the charge, so the
            // particles pulse faster as charge builds.
            float fxStep = (0.005f + 0.045f * Tween.EaseIn(this.chargeFactor)) * this.manager.tStep;
            float chargeScale = 1.5f - 1f * this.chargeFactor;
            this.objCharge.transform.localScale = new Vector3(chargeScale, chargeScale, 1f);
            this.chargeFXFactor += fxStep;
            float phaseA = this.chargeFXFactor % 1f;
            float phaseB = (this.chargeFXFactor + 0.5f) % 1f;
            float scaleA = 1f - 1f * phaseA;
            this.chargeParticleA.transform.localScale = new Vector3(scaleA, scaleA, 1f);
            if (phaseA < 0.25f)
            {
                this.chargeParticleA.color = new Color(1f, 1f, 1f, phaseA * 4f);
            }
            float scaleB = 1f - 1f * phaseB;
            this.chargeParticleB.transform.localScale = new Vector3(scaleB, scaleB, 1f);
            if (phaseB < 0.25f)
            {
                this.chargeParticleB.color = new Color(1f, 1f, 1f, phaseB * 4f);
                return;
            }
        }
        else
        {
            // Ready: readyFactor climbs by 0.035 per tStep, about 29 frames. The shimmers turn in
            // opposite directions, one turn per 100 frames at tStep 1. Their scale goes from 3.5
            // toward 1 as the eased readyFactor rises.
            if (this.readyFactor < 1f)
            {
                NumExtensions.Step(ref this.readyFactor, 0.035f * this.manager.tStep, 1f);
            }
            this.chargeFXFactor += 0.01f * this.manager.tStep;
            float shimmerPhase = this.chargeFXFactor % 1f;
            this.renderShimmerA.transform.eulerAngles = new Vector3(0f, 0f, 405f - 360f * shimmerPhase);
            this.renderShimmerB.transform.eulerAngles = new Vector3(0f, 0f, 135f + 360f * shimmerPhase);
            float shimmerScale = 3.5f - 2.5f * Tween.EaseOut(this.readyFactor);
            this.renderShimmerA.transform.localScale = new Vector3(shimmerScale, shimmerScale, 1f);
            this.renderShimmerB.transform.localScale = new Vector3(shimmerScale, shimmerScale, 1f);
            float wobble = 1f + NumExtensions.Slingr(0.1f);
            // The circle starts 0.5 larger and settles as readyFactor reaches 1, around 1 plus the
            // random wobble term.
            float growth = 0.5f - 0.5f * this.readyFactor;
            float circleScale = wobble + growth;
            this.renderReadyCircle.transform.localScale = new Vector3(circleScale, circleScale, 1f);
        }
    }

    private float powerShotDelay;

    private float shootDelay;

    /// <summary>
    /// Seconds the jump arc stays frozen after an airborne shot. While it is above 0, the arm also
    /// stays visible.
    /// </summary>
    private float fallDelay;

    /// <summary>
    /// Gates the power gain in Dodge and Jump.
    /// </summary>
    private bool PowerOnAction = true;

    [SerializeField]
    private BulletGeddy PreBullet;

    [SerializeField]
    private DebrisAnimated PreBulletCasing;

    /// <summary>
    /// True only in the frame a shot is released, which selects the shoot animations.
    /// </summary>
    private bool shootFrame;

    /// <summary>
    /// Unflipped local bullet point positions captured in Init. Update negates their x when facing
    /// left.
    /// </summary>
    private Vector2 bOffsetUp;

    private Vector2 bOffsetSide;

    private Vector2 bOffsetDown;

    private int shots = 5;

    /// <summary>
    /// objCharge shows while charging and objReady once charge is full.
    /// </summary>
    [Header("Charge FX")]
    [SerializeField]
    private GameObject objCharge;

    [SerializeField]
    private GameObject objReady;

    [SerializeField]
    private SpriteRenderer chargeParticleA;

    [SerializeField]
    private SpriteRenderer chargeParticleB;

    [SerializeField]
    private SpriteRenderer renderShimmerA;

    [SerializeField]
    private SpriteRenderer renderShimmerB;

    [SerializeField]
    private SpriteRenderer renderReadyCircle;

    /// <summary>
    /// Charge from 0 to 1 built while shoot is held. It sets shot speed and the HUD amount, and
    /// resets after a shot.
    /// </summary>
    private float chargeFactor;

    /// <summary>
    /// Grows without bound; only its fractional part drives the effect cycles.
    /// </summary>
    private float chargeFXFactor;

    /// <summary>
    /// Progress from 0 to 1 of the ready effect's settle-in, reset on firing.
    /// </summary>
    private float readyFactor;

    /// <summary>
    /// Set when chargeFactor reaches 1 and cleared on firing. It switches UpdateCharge to the ready
    /// effects.
    /// </summary>
    private bool isReady;
}
