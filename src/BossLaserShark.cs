/*
 * Drives one laser-shark boss enemy: a per-frame state machine teleports it in beside a dodge
 * spot, fires one of three bullet patterns chosen by sharkID, teleports it out and then either
 * attacks again or hands over to the next shark. It runs under a LaserSharkManager (Init) or a
 * BossSharkSurvival (InitSurvival), and many branches test isSurvival to pick which owner to
 * signal and which timings to use. A bubble shield absorbs plain bolts; super bolts wear its level
 * down, and bursting it stuns the shark, costs 10 hp and ends the current attack. Damage goes
 * through Hurt, which lowers hp or, while CanDie is false, passes the amount on, and at zero
 * switches to a falling defeat state. Movement writes pos, offset and scale, and UpdatePos
 * composes them into the transform every frame.
 */
using UnityEngine;

public class BossLaserShark : Aimable {

    /// <summary>
    /// States read by Update's dispatch. The field starts at None; in None or Idle the per-ID
    /// updates still run but neither their Shoot nor their Hurt branch matches, so the shark only
    /// bobs.
    /// </summary>
    private enum SharkState {
        None,
        Idle,
        Shoot,
        Hurt,
        Dead,
        PrepShoot,
        UltraLaser,
        Retreat,


    }

    /// <summary>
    /// Current health; SetFinal overwrites it, and Hurt clamps it at 0.
    /// </summary>
    public float hp = 100;
    float hpMAX = 100;

    /// <summary>
    /// Volley ID of the last BoltSuper that touched the shark. Starting at -1 lets a volley
    /// numbered 0 count as new; Collide stores each contact's ID, so a volley affects the shield
    /// only once.
    /// </summary>
    int superboltID = -1;

    /// <summary>
    /// True while the bubble blocks damage. Set again by every StartShoot and StartUltraLaser;
    /// cleared by a burst in Collide, HurtByBullet, HitByExplosion or Grab.
    /// </summary>
    bool shieldActive = true;

    SharkState sharkstate;

    /// <summary>
    /// Multiplier for the charge effect animator; Update multiplies it by the time factor each
    /// frame, so 0.5 plays the ultra-laser charge at half speed.
    /// </summary>
    float chargeSpeedFactor = 1;

    /// <summary>
    /// When true, a shark whose attack counter is spent asks the manager for the next shark instead
    /// of attacking again; InitSurvival sets it false so a survival shark loops on its own.
    /// </summary>
    bool switchShark = true;
    /// <summary>
    /// Attack counters: sharkShots is used by sharkID 2, breakerTimes by 0 and flashTimes by 1.
    /// Each teleport-out decrements the matching one; StartShoot and Stun refill them.
    /// </summary>
    int sharkShots = 2;
    int breakerTimes = 2;
    int flashTimes = 2;

    #region survival

    /// <summary>
    /// Seconds before the defeat explosion effect is sped up; UpdateDefeat counts it with
    /// Time.deltaTime. Survival defeat sets it to 0, which skips that step.
    /// </summary>
    float splodeDelay = 1;
    public bool IsDead;

    /// <summary>
    /// Survival difficulty; at 2 every StartShoot and StartUltraLaser raises the shield one level
    /// after restoring it.
    /// </summary>
    int survivalLV = 1;

    #endregion

    /// <summary>
    /// Selects the attack: 0 runs UpdateBreaker, 1 UpdateBlitz, 2 UpdateFlash; any other value gets
    /// no attack update at all.
    /// </summary>
    public int sharkID;
    /// <summary>
    /// Index reported to the manager on stun and death: SignalStun, the stuns table and the
    /// hand-over after a stun.
    /// </summary>
    public int sharkStunID;

    /// <summary>
    /// Base world position; UpdatePos adds shake, bob and offset on top of it.
    /// </summary>
    protected Vector2 pos;
    protected Shake shake;

    #region bounce
    protected Bounce bounce;
    #endregion

    /// <summary>
    /// Chain from the player's grab; stored by Grab and moved each frame by UpdateGrabbed.
    /// </summary>
    GrabChain chain;

    /// <summary>
    /// Both bounce helpers use tick 3. When filming, the bubble object is switched off from the
    /// start.
    /// </summary>
    private void Awake() {
        pos = transform.position;

        bounce = new Bounce();
        bounceShield = new Bounce();
        bounce.bounceTick = 3;
        bounceShield.bounceTick = 3;
        scale = Vector2.one;

        if (GameInfo.IsFilming) {
            bubble.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Story-mode setup. It has to run before any attack, because StartShoot, stun and hand-over
    /// calls go through sharkManager, and ultraLaser receives its manager only here.
    /// </summary>
    public void Init(LaserSharkManager sharkManager, LevelManager_Elevator level) {
        this.sharkManager = sharkManager;
        shake = new Shake();

        this.level = level;

        manager = sharkManager.manager;

        ultraLaser.manager = sharkManager.manager;

    }

    /// <summary>
    /// Survival setup: routes owner calls to bossSurvival, turns off hand-over so the shark repeats
    /// its own attack, and lets hp fall from the start.
    /// </summary>
    public void InitSurvival(BossSharkSurvival boss, LevelManager_Elevator level) {
        isSurvival = true;
        this.level = level;

        manager = boss.manager;
        bossSurvival = boss;
        shake = new Shake();
        switchShark = false;
        CanDie = true;
    }

    /// <summary>
    /// Marks the last survival shark: teleport-outs and stuns then end in bossSurvival.EndFinal
    /// instead of another attack.
    /// </summary>
    public void SetFinal(float hpmax) {
        isFinal = true;
        hp = hpmax;
        hpMAX = hp;
    }

    /// <summary>
    /// Raises the shield one level now; survivalLV = 2 also makes each later StartShoot repeat the
    /// upgrade after Recover.
    /// </summary>
    public void InitLV2() {
        survivalLV = 2;
        bubble.UpgradeShield(1);
    }

    /// <summary>
    /// Until this runs (or InitSurvival), Hurt hands damage to sharkManager.DecreaseBuffer instead
    /// of lowering hp.
    /// </summary>
    public void SetCanDie() {
        CanDie = true;
    }


    /// <summary>
    /// Queues an attack: while in PrepShoot, Update counts delay down on manager.deltatime and then
    /// calls StartShoot.
    /// </summary>
    public void PrepShoot(float delay) {
        actiondelay = delay;
        sharkstate = SharkState.PrepShoot;
    }

    /// <summary>
    /// Begins one attack run: picks a side, places the shark beside a dodge spot, resets to phase 0
    /// (teleport in), registers it as a target and restores the shield. The per-ID update then
    /// carries the attack through.
    /// </summary>
    public void StartShoot() {

        // reverse picks the side: true uses dodgespots[0], places the shark 5 units left of it and
        // mirrors the sprite; false uses dodgespots[1] and places it 5 units right.
        if (isSurvival) {
            reverse = bossSurvival.CheckReverse();
        } else {
            reverse = sharkManager.CheckReverse();
        }

        phaseOut = false;

        // Starts invisible; the phase-in branch raises bubble and jetpack alpha along with
        // battlefactor.
        anim.Play("teleport", 0, 0);
        bubble.SetAlpha(0);
        renderJetpack.color = new Color(1, 1, 1, 0);

        sharkstate = SharkState.Shoot;
        battlefactor = 0;
        action = 0;
        renderJetpack.enabled = true;

        transform.localScale = Vector3.one;
        scale = Vector3.one;

        if (sharkID == 0) {

            // Refill rule shared by the three counters. In story mode with sharkTimes below 3 a
            // spent counter goes back to 2, so a stun-free shark attacks twice (2→1 repeats, 1→0
            // hands over). From sharkTimes 3, or in survival, it is 0, so the first teleport-out
            // takes it to -1 and hands over at once when switchShark is set.
            if (!isSurvival) {
                if (sharkManager.sharkTimes < 3) {
                    if (breakerTimes <= 0) {
                        breakerTimes = 2;
                    }
                } else {
                    breakerTimes = 0;
                }
            } else {
                breakerTimes = 0;
            }

            // offset.y starts 3 below and eases to 0 during phase-in, so the shark rises into
            // place.
            offset.y = -3;

            manager.sfx.PlayEnemyAttackB(sfxAttack);

            PlayGreet();

            dodgespot = level.dodgespots[reverse ? 0 : 1];

            // This +3 height holds only until UpdateBreaker's phase-in, which sets pos.y to the
            // spot height plus hoverY each frame.
            pos.y = dodgespot.transform.position.y + 3;
            if (reverse) {
                pos.x = dodgespot.transform.position.x - 5f;
                render.transform.localScale = new Vector3(-1, 1, 1);
            } else {
                pos.x = dodgespot.transform.position.x + 5f;
                render.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        if (sharkID == 1) {

            if (!isSurvival) {
                if (sharkManager.sharkTimes < 3) {
                    if (flashTimes <= 0) {
                        flashTimes = 2;
                    }
                } else {
                    flashTimes = 0;
                }
            } else {
                flashTimes = 0;
            }

            offset.y = -3;

            manager.sfx.PlayEnemyAttackB(sfxAttack);

            PlayGreet();

            dodgespot = level.dodgespots[reverse ? 0 : 1];
            if (isSurvival) {
                // Survival Blitz picks its own height here; UpdateBlitz overwrites targetY only in
                // story mode.
                targetY = NumExtensions.Slingr(4);
                pos.y = targetY;
            } else {
                pos.y = dodgespot.transform.position.y;
            }
            if (reverse) {
                pos.x = dodgespot.transform.position.x - 5f;
                render.transform.localScale = new Vector3(-1, 1, 1);
            } else {
                pos.x = dodgespot.transform.position.x + 5f;
                render.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        if (sharkID == 2) {

            if (!isSurvival) {
                if (sharkManager.sharkTimes < 3) {
                    if (sharkShots <= 0) {
                        sharkShots = 2;
                    }
                } else {
                    sharkShots = 0;
                }
            } else {
                sharkShots = 0;
            }

            manager.sfx.PlayEnemyAttackC(sfxAttack);

            PlayGreet();

            dodgespot = level.dodgespots[reverse ? 0 : 1];

            if (isSurvival) {
                // Survival Flash lines up with the player's current height, capped at 3; a player
                // at y = 5 gives targetY 3.
                targetY = manager.P1.transform.position.y;
                if (targetY > 3f) {
                    targetY = 3;
                }
                pos.y = targetY;
            } else {
                pos.y = dodgespot.transform.position.y + 0.5f;
            }
            
            offset.y = -4;
            // Flash ignores the dodge spot's x and uses x = ±6 (±7 in survival), with the sign set
            // by reverse.
            pos.x = reverse ? -6f : 6f;

            if (isSurvival) {
                pos.x = reverse ? -7f : 7f;
            }

            render.transform.localScale = new Vector3(reverse ? -1 : 1, 1, 1);

        }

        // Applies pos at once so the first frame already shows the start spot.
        UpdatePos();

        // Registered as an aim target while visible; each teleport-out, stun fade and defeat
        // removes it again.
        manager.AddAimable(this);

        shieldActive = true;
        bubble.Recover();

        if(survivalLV == 2) {
            bubble.UpgradeShield(1);
        }
    }

    /// <summary>
    /// Like StartShoot but for the big laser: the same side choice and placement as sharkID 0, plus
    /// a half-speed charge effect scaled to 6. No attack counter is touched; UpdateUltraLaser hands
    /// over after its single shot.
    /// </summary>
    public void StartUltraLaser() {

        if (isSurvival) {
            reverse = bossSurvival.CheckReverse();
        } else {
            reverse = sharkManager.CheckReverse();
        }

        phaseOut = false;

        laserFXAnim.gameObject.SetActive(true);
        laserFXAnim.Play("laserchargeFX", 0, 0);
        chargeSpeedFactor = 0.5f;
        laserFXAnim.speed = chargeSpeedFactor;
        laserFXAnim.transform.localScale = new Vector3(6f, 6f, 1);

        anim.Play("teleport", 0, 0);
        bubble.SetAlpha(0);
        renderJetpack.color = new Color(1, 1, 1, 0);

        sharkstate = SharkState.UltraLaser;
        battlefactor = 0;
        action = 0;
        renderJetpack.enabled = true;

        transform.localScale = Vector3.one;
        scale = Vector3.one;

        offset.y = -3;

        manager.sfx.PlayEnemyAttackB(sfxAttack);

        dodgespot = level.dodgespots[reverse ? 0 : 1];

        pos.y = dodgespot.transform.position.y + 3;
        if (reverse) {
            pos.x = dodgespot.transform.position.x - 5f;
            render.transform.localScale = new Vector3(-1, 1, 1);
        } else {
            pos.x = dodgespot.transform.position.x + 5f;
            render.transform.localScale = new Vector3(1, 1, 1);
        }

        UpdatePos();

        manager.AddAimable(this);

        shieldActive = true;
        bubble.Recover();

        if (survivalLV == 2) {
            bubble.UpgradeShield(1);
        }
    }


    /// <summary>
    /// Per-frame driver. Reads the time factor (tg) and step (t) once, applies bounce and position,
    /// syncs animator speeds to tg, times out the hurt flash, then runs one behaviour in priority
    /// order: grab, defeat, queued attack, retreat, ultra laser, or the per-ID attack update, which
    /// also handles the Hurt state.
    /// </summary>
    public void Update() {

        tg = manager.GetTimeFactor();
        t = manager.tStep;

        shake.Update();
        // Applies the bounce scale from the previous frame before the bounce advances.
        transform.localScale = scale * bounce.scale;
        bounce.Update();

        UpdatePos();

        // Cleared each frame; the attack updates set it again while teleporting in or out.
        isPhasing = false;

        anim.speed = tg;
        animBubble.speed = tg;
        laserFXAnim.speed = chargeSpeedFactor * tg;
        animJet.speed = tg;

        // Mirrors the bubble to match the way the sprite faces.
        if (render.transform.localScale.x > 0) {
            bubble.transform.localScale = new Vector3(1, 1, 1);
        } else {
            bubble.transform.localScale = new Vector3(-1, 1, 1);
        }

        // flashDelay counts in tStep units; once it passes 0 the shader flash amount drops back to
        // 0.
        if (flashDelay > 0) {
            flashDelay -= manager.tStep;
            if(flashDelay <= 0) {
                render.material.SetFloat("_FlashAmount", 0);
            }
        }

        // While grabbed nothing else runs, including defeat and the attack timers.
        if (isGrabbed) {
            UpdateGrabbed();
        } else {

            if(sharkstate == SharkState.Dead) {
                UpdateDefeat();
            } else {

                if (sharkstate == SharkState.PrepShoot) {

                    if (actiondelay > 0) {
                        actiondelay -= manager.deltatime;
                        if (actiondelay <= 0) {
                            StartShoot();
                        }
                    }

                } else {

                    if (sharkstate == SharkState.Retreat) {
                        UpdateRetreat();
                    } else {

                        if (sharkstate == SharkState.UltraLaser) {

                            UpdateUltraLaser();

                        } else {
                            if (sharkID == 0) {
                                UpdateBreaker();
                            }
                            if (sharkID == 1) {
                                UpdateBlitz();
                            }
                            if (sharkID == 2) {
                                UpdateFlash();
                            }
                        }

                    }

                }

            }
        }
    }

    /// <summary>
    /// Grab sequence. Phase 0 waits actiondelay (0.35 from Grab) in unscaled time; phase 1 eases
    /// the player and chain from playerGrabPos to the shark; at battlefactor 0.95 the stab plays
    /// and the phase becomes 2, which no branch handles, so the final pose holds.
    /// </summary>
    void UpdateGrabbed() {

        if (action == 0) {
            actiondelay -= manager.deltatimeUnscaled;

            if(actiondelay <= 0) {
                action = 1;
                battlefactor = 0f;
            }
        }

        if (action == 1) {
            // move
            battlefactor.Step(0.05f * manager.deltastepUnscaled, 1f);
            // EaseIn(0) leaves the player at the grab spot and EaseIn(1) puts them on the shark;
            // the chain length is the distance still left.
            var p = playerGrabPos + (pos - playerGrabPos) * Tween.EaseIn(battlefactor);
            manager.P1.SetPosExternal(p);
            chain.SetPosExternal(p);
            chain.SetLengthExternal(Geom.Distance(p, pos));

            if (battlefactor >= 0.95f) {
                anim.Play("pose", 0, 1);
                // render.flipX picks the stab and knock-back side: flipped sends the player left,
                // otherwise right.
                level.PlayerSavant.Stab(!render.flipX, 0.75f);
                
                level.PlayerSavant.SetDeadVelocity(new Vector2(render.flipX ? -0.09f : 0.09f, 0.09f));

                manager.SetFlash(Color.red, 0.25f, 0.01f, 0.1f);

                bounce.BounceHardFast();
                manager.WildShake(0.24f, 0.03f, 3);
                level.PlayerSavant.HideChains();
                action = 2;

                shake.SetShake(0.12f, 0.12f, false, 0.03f, 0.03f);

                render.sortingLayerName = "FrontLayer";
                render.sortingOrder = 2;

                manager.sfx.PlayStrong(manager.sfx.sfxFinalStab);

                transform.localEulerAngles = Vector3.zero;
                // Places the player 0.8 beside the shark on the same side and 0.25 higher for the
                // end pose.
                manager.P1.SetPosExternal(new Vector2(render.flipX ? pos.x - 0.8f : pos.x + 0.8f, pos.y + 0.25f));

            }
        }
    }

    /// <summary>
    /// Attack for sharkID 2. Phases: 0 teleport in, 1 hover until actiondelay runs out, 2 teleport
    /// out, 3 wait and then repeat or hand over. shootDelay is armed at the end of phase 0 and
    /// counts separately on manager.deltatime, so the shot fires during the hover.
    /// </summary>
    void UpdateFlash() {

        float t = manager.tStep;

        // In story mode the height follows the dodge spot; survival keeps the targetY chosen in
        // StartShoot.
        if (!isSurvival) {
            targetY = dodgespot.transform.position.y;
        }

        if (sharkstate == SharkState.Shoot) {
            if (action == 0) {

                isPhasing = true;

                // phase in
                battlefactor.Step(0.05f * t, 1f);
                anim.Play("teleport", 0, battlefactor);

                render.color = new Color(1, 1, 1, 1);

                bubble.SetAlpha(battlefactor);
                renderJetpack.color = new Color(1, 1, 1, battlefactor);
                pos.y = targetY + hoverY;
                offset.y = -4 + 4f * Tween.EaseOut(battlefactor);

                // Story timings: shot at 0.8, teleport-out at 1.1. Survival shortens them to 0.5
                // and 0.8 and starts the charge effect here at 1.5 speed, because a 0.5 shootDelay
                // is already under the 0.75 crossing check further down, which therefore never
                // fires.
                if (battlefactor >= 1) {
                    shootDelay = 0.8f;
                    actiondelay = 1.1f;

                    if (isSurvival) {
                        shootDelay = 0.5f;
                        actiondelay = 0.8f;

                        laserFXAnim.gameObject.SetActive(true);
                        laserFXAnim.Play("laserchargeFX", 0, 0);
                        chargeSpeedFactor = 1.5f;
                    }

                    action = 1;

                    anim.Play("idle");
                }
            }

            if(action == 1) {
                
                pos.y = targetY + hoverY;

                if (actiondelay.Countdown(manager.tg)) {
                    action = 2;
                    battlefactor = 0;
                    anim.Play("teleportOut", 0, 0);
                }
            }

            if (action == 2) {
                // phase out
                isPhasing = true;

                battlefactor.Step(0.05f * t, 1f);
                anim.Play("teleportOut", 0, battlefactor);

                bubble.SetAlpha(1 - battlefactor);
                renderJetpack.color = new Color(1, 1, 1, 1 - battlefactor);

                pos.y = targetY + hoverY;
                offset.y = 4f * Tween.EaseIn(battlefactor);

                if (battlefactor >= 1) {

                    manager.RemoveAimable(this);

                    // The final survival shark ends the fight on its first teleport-out instead of
                    // looping.
                    if (isFinal) {
                        // end
                        bossSurvival.EndFinal();
                        
                    } else {
                        sharkShots--;

                        // Wait before the next step: 0.1 s to attack again, 1 s before a
                        // hand-over, while survival always waits 0.5.
                        if (sharkShots > 0) {
                            actiondelay = 0.1f;
                        } else {
                            if (switchShark) {
                                actiondelay = 1f;
                            } else {
                                actiondelay = 0.1f;
                            }
                        }

                        if (isSurvival) {
                            actiondelay = 0.5f;
                        }

                        
                        action = 3;
                        render.color = new Color(1, 1, 1, 0);
                        bubble.Hide();
                        // Parks the hidden shark at (0, -35), away from the attack spots, until it
                        // comes back.
                        pos = new Vector2(0, -35);
                    }
                }
            }

            if (action == 3) {
                if (actiondelay.Countdown(manager.tg)) {
                    // Hands over only when hand-over is on and the counter is spent; otherwise the
                    // same shark attacks again.
                    if (switchShark && sharkShots <= 0) {
                        sharkManager.SignalNextShark(sharkID);
                    } else {
                        StartShoot();
                    }
                }
            }

            if (shootDelay > 0) {
                var prevShootDelay = shootDelay;
                shootDelay -= manager.deltatime;

                // prevShootDelay holds the previous frame's value, so the charge effect fires
                // exactly once as the timer crosses 0.75 s.
                if(shootDelay <= 0.75f && prevShootDelay > 0.75 ) {
                    laserFXAnim.gameObject.SetActive(true);
                    laserFXAnim.Play("laserchargeFX", 0, 0);
                }

                // Angle 180 shoots left from a shark placed right of its spot; reverse shoots
                // right at 0.
                if(shootDelay <= 0) {
                    var bullet = level.GetBullet();
                    float angle = 180;
                    if (reverse) {
                        angle = 0;
                    }

                    // Both branches use 0.12, so the speed is the same in either mode.
                    float speed = 0.12f;
                    if (isSurvival) {
                        speed = 0.12f;
                    }

                    bullet.LaunchRegular(shootPoint.transform.position, Geom.ToVectorDeg(speed, angle));

                    // Survival adds two slower side shots at 0.75 × speed (0.09), 25° either side
                    // of the main one; each is skipped if GetBullet returns null.
                    if (isSurvival) {
                        var bullet2 = level.GetBullet();
                        if(bullet2 != null) {
                            bullet2.LaunchRegular(shootPoint.transform.position, Geom.ToVectorDeg(speed * 0.75f, angle + 25f));
                        }
                        
                        var bullet3 = level.GetBullet();
                        if (bullet3 != null) {
                            bullet3.LaunchRegular(shootPoint.transform.position, Geom.ToVectorDeg(speed * 0.75f, angle - 25f));
                        }
                    }

                    shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                    bounce.BounceMiniSoft();
                    anim.Play("shoot");
                }

            }

        }

        // Stun recovery runs from this per-ID update, so a stunned shark still needs a sharkID of
        // 0, 1 or 2.
        if(sharkstate == SharkState.Hurt) {
            UpdateHurt();
        }

    }

    /// <summary>
    /// Attack for sharkID 0, with the same four phases and timers as UpdateFlash; it re-reads the
    /// dodge spot each frame and fires one bouncing bullet.
    /// </summary>
    void UpdateBreaker() {

        float t = manager.tStep;

        Vector3 dodgepos = dodgespot.transform.position;

        if(sharkstate == SharkState.Shoot) {
            if(action == 0) {

                isPhasing = true;

                // phase in
                battlefactor.Step(0.05f * t, 1f);
                anim.Play("teleport", 0, battlefactor);

                
                pos.y = dodgepos.y + hoverY;
                // x is rewritten every frame, so the shark stays 5 units beside the spot even if
                // the spot moves.
                pos.x = reverse ? dodgepos.x - 5f : dodgepos.x + 5f;
                
                // offset.y goes from -3 at battlefactor 0 to 0 at 1; the teleport-out then lifts
                // it from 0 to 3.
                offset.y = -3 + 3f * Tween.EaseOut(battlefactor);

                bubble.SetAlpha(battlefactor);
                renderJetpack.color = new Color(1, 1, 1, battlefactor);
                render.color = new Color(1, 1, 1, 1);

                if (battlefactor >= 1) {
                    shootDelay = 0.8f;
                    actiondelay = 1.1f;

                    if (isSurvival) {
                        shootDelay = 0.5f;
                        actiondelay = 0.8f;

                        laserFXAnim.gameObject.SetActive(true);
                        laserFXAnim.Play("laserchargeFX", 0, 0);
                    }

                    action = 1;

                    anim.Play("idle");
                }
            }

            if (action == 1) {
                pos.y = dodgepos.y + hoverY;

                if (actiondelay.Countdown(tg)) {
                    action = 2;
                    battlefactor = 0;
                    anim.Play("teleportOut", 0, 0);
                }
            }

            if (action == 2) {
                // phase out
                isPhasing = true;

                battlefactor.Step(0.05f * t, 1f);
                anim.Play("teleportOut", 0, battlefactor);

                bubble.SetAlpha(1 - battlefactor);
                renderJetpack.color = new Color(1, 1, 1, 1 - battlefactor);

                pos.y = dodgepos.y + hoverY;
                offset.y = 3f * Tween.EaseIn(battlefactor);

                if (battlefactor >= 1) {

                    manager.RemoveAimable(this);

                    if (isFinal) {
                        // end
                        bossSurvival.EndFinal();

                    } else {

                        // Every branch here sets 1 s, with survival overriding to 0.5; the counter
                        // only decides what phase 3 does.
                        breakerTimes--;

                        if(breakerTimes <= 0) {
                            if (switchShark) {
                                actiondelay = 1f;
                            } else {
                                actiondelay = 1f;
                            }
                        } else {
                            actiondelay = 1f;
                        }

                        if (isSurvival) {
                            actiondelay = 0.5f;
                        }

                        action = 3;
                        bubble.Hide();
                        render.color = new Color(1, 1, 1, 0);
                        pos = new Vector2(0f, -35);
                    }
                }
            }
            if (action == 3) {
                if (actiondelay.Countdown(tg)) {
                    if(switchShark && breakerTimes <= 0) {
                        sharkManager.SignalNextShark(sharkID);
                    } else {
                        StartShoot();
                    }
                }
            }

            if (shootDelay > 0) {
                var prevShootDelay = shootDelay;
                shootDelay -= manager.deltatime;

                // With the story start of 0.8 this fires after about 0.05 s, leaving 0.75 s of
                // charge before the shot.
                if (shootDelay <= 0.75f && prevShootDelay > 0.75) {
                    laserFXAnim.gameObject.SetActive(true);
                    laserFXAnim.Play("laserchargeFX", 0, 0);
                }

                // The bouncer is launched toward the facing side (!reverse) with height 4.5, or 5
                // in story fight phase 2.
                if (shootDelay <= 0) {
                    var bullet = level.GetBullet();
                    bullet.LaunchBouncer(shootPoint.transform.position, !reverse);
                    bullet.bounceHeight = 4.5f;
                    if (!isSurvival) {
                        if (sharkManager.FightPhase == 2) {
                            bullet.bounceHeight = 5f;
                        }                        
                    }

                    shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                    bounce.BounceMiniSoft();
                    anim.Play("shoot");
                }

            }


        }

        if (sharkstate == SharkState.Hurt) {
            UpdateHurt();
        }

    }

    /// <summary>
    /// Attack for sharkID 1, with the same phases as UpdateFlash, firing one homing bullet; it
    /// holds x 5 units beside the dodge spot during phase-in.
    /// </summary>
    void UpdateBlitz() {

        float t = manager.tStep;

        Vector3 dodgepos = dodgespot.transform.position;
        if (!isSurvival) {
            targetY = dodgepos.y;
        }

        if (sharkstate == SharkState.Shoot) {
            if (action == 0) {

                isPhasing = true;

                // phase in
                battlefactor.Step(0.05f * t, 1f);
                anim.Play("teleport", 0, battlefactor);
                render.color = new Color(1, 1, 1, 1);

                bubble.SetAlpha(battlefactor);
                renderJetpack.color = new Color(1, 1, 1, battlefactor);

                pos.x = reverse ? dodgepos.x - 5f : dodgepos.x + 5f;
                pos.y = targetY + hoverY;
                offset.y = -3 + 3f * Tween.EaseOut(battlefactor);

                if (battlefactor >= 1) {
                    shootDelay = 0.8f;
                    actiondelay = 1.1f;

                    if (isSurvival) {
                        shootDelay = 0.5f;
                        actiondelay = 0.8f;

                        laserFXAnim.gameObject.SetActive(true);
                        laserFXAnim.Play("laserchargeFX", 0, 0);
                        chargeSpeedFactor = 1.5f;
                    }

                    action = 1;

                    anim.Play("idle", 0, 0);
                }
            }


            if (action == 1) {
                pos.y = targetY + hoverY;

                if (actiondelay.Countdown(tg)) {
                    action = 2;
                    battlefactor = 0;
                    anim.Play("teleportOut", 0, battlefactor);
                }
            }

            if (action == 2) {
                // phase out
                isPhasing = true;

                battlefactor.Step(0.05f * t, 1f);
                anim.Play("teleportOut", 0, battlefactor);

                bubble.SetAlpha(1 - battlefactor);
                renderJetpack.color = new Color(1, 1, 1, 1 - battlefactor);

                pos.y = targetY + hoverY;
                offset.y = 3f * Tween.EaseIn(battlefactor);

                if (battlefactor >= 1) {

                    manager.RemoveAimable(this);

                    if (isFinal) {
                        // end
                        bossSurvival.EndFinal();

                    } else {

                        flashTimes--;
                        if (flashTimes <= 0) {
                            if (switchShark) {
                                actiondelay = 1f;
                            } else {
                                actiondelay = 1f;
                            }
                        } else {
                            actiondelay = 1f;
                        }

                        if (isSurvival) {
                            actiondelay = 0.5f;
                        }

                        action = 3;
                        bubble.Hide();
                        render.color = new Color(1, 1, 1, 0);
                        pos = new Vector2(0f, -35);
                    }

                }
            }


            if (action == 3) {
                if (actiondelay.Countdown(tg)) {
                    if(switchShark && flashTimes <= 0) {
                        sharkManager.SignalNextShark(sharkID);
                    } else {
                        StartShoot();
                    }
                }
            }

            if (shootDelay > 0) {
                var prevShootDelay = shootDelay;
                shootDelay -= manager.deltatime;

                if (shootDelay <= 0.75f && prevShootDelay > 0.75) {
                    laserFXAnim.gameObject.SetActive(true);
                    laserFXAnim.Play("laserchargeFX", 0, 0);
                }

                // In survival the third LaunchHomer argument is true when the shark sits above y =
                // 0; story mode always passes false.
                if (shootDelay <= 0) {
                    var bullet = level.GetBullet();
                    if (isSurvival) {
                        bullet.LaunchHomer(shootPoint.transform.position, !reverse, targetY > 0f);                        
                    } else {
                        bullet.LaunchHomer(shootPoint.transform.position, !reverse, false);
                    }
                    

                    shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
                    bounce.BounceMiniSoft();
                    anim.Play("shoot");
                }

            }
        }

        if (sharkstate == SharkState.Hurt) {
            UpdateHurt();
        }

    }

    /// <summary>
    /// Ultra-laser run: teleport in, fire ultraLaser once fully in, hold 2 s, teleport out, wait 1
    /// s, then hand over. Its local t comes from GetTimeFactor rather than tStep, and it does not
    /// set isPhasing.
    /// </summary>
    void UpdateUltraLaser() {

        float t = manager.GetTimeFactor();

        Vector3 dodgepos = dodgespot.transform.position;

        if(action == 0) {
            // phase in
            battlefactor.Step(0.05f * t, 1f);
            anim.Play("teleport", 0, battlefactor);
            render.color = new Color(1, 1, 1, 1);

            bubble.SetAlpha(battlefactor);
            renderJetpack.color = new Color(1, 1, 1, battlefactor);

            pos.y = dodgepos.y + hoverY;
            pos.x = reverse ? dodgepos.x - 5f : dodgepos.x + 5f;

            offset.y = -3 + 3f * Tween.EaseOut(battlefactor);

            if (battlefactor >= 1) {
                ultraLaser.gameObject.SetActive(true);
                ultraLaser.Shoot();

                action = 1;

                actiondelay = 2f;

                anim.Play("idle", 0, 0);
            }
        }

        if (action == 1) {
            pos.y = dodgepos.y + hoverY;

            if (actiondelay.Countdown(tg)) {
                action = 2;
                battlefactor = 0;
                anim.Play("teleportOut", 0, battlefactor);
            }
        }

        if (action == 2) {
            // phase out
            battlefactor.Step(0.05f * t, 1f);
            anim.Play("teleportOut", 0, battlefactor);

            bubble.SetAlpha(1 - battlefactor);
            renderJetpack.color = new Color(1, 1, 1, 1 - battlefactor);

            pos.y = dodgepos.y + hoverY;
            offset.y = 3f * Tween.EaseIn(battlefactor);

            if (battlefactor >= 1) {
                
                actiondelay = 1f;

                action = 3;
                bubble.Hide();
                render.color = new Color(1, 1, 1, 0);
                pos = new Vector2(0f, -35);

                manager.RemoveAimable(this);
            }
        }

        if (action == 3) {
            if (actiondelay.Countdown(tg)) {
                // sharkManager is assigned only in Init, so this hand-over relies on story-mode
                // setup.
                sharkManager.SignalNextShark(sharkID);
            }
        }

    }


    /// <summary>
    /// Teleports the shark out from wherever it is; SignalRetreat resets battlefactor to 0 first.
    /// When done, the final survival shark ends the fight and any other shark deactivates its
    /// GameObject.
    /// </summary>
    void UpdateRetreat() {
        // phase out
        battlefactor.Step(0.05f * t, 1f);
        anim.Play("teleportOut", 0, battlefactor);

        bubble.SetAlpha(1 - battlefactor);
        renderJetpack.color = new Color(1, 1, 1, 1 - battlefactor);

        offset.y = 4f * Tween.EaseIn(battlefactor);

        if (battlefactor >= 1) {

            manager.RemoveAimable(this);

            if (isFinal) {
                // end
                bossSurvival.EndFinal();

            } else {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Stun sequence started by Stun. Phase 0 drifts the shark along stunDirection at a speed
    /// easing from 0.15 to 0 until actiondelay (1–3 s from Stun) runs out; phase 1 sets phaseOut so
    /// hits are ignored, then slides, stretches and fades the shark; phase 2 waits 0.5 s and
    /// restarts the attack (survival) or asks for the next shark.
    /// </summary>
    void UpdateHurt() {
        if(action == 0) {
            // stun
            
            battlefactor.Step(0.035f * manager.tStep, 1f);

            stunSpeed = 0.15f - 0.15f * Tween.EaseOut(battlefactor);
            pos += Geom.ToVectorDeg(stunSpeed * manager.tStep, stunDirection);

            if (actiondelay.Countdown(tg)) {
                action = 1;
                battlefactor = 0;
                // disapear
                phaseOut = true;

                PlayVoxPhaseout();
            }
        }
        if(action == 1) {
            // stun
            battlefactor.Step(0.05f * t, 1f);

            // The per-frame slide grows from 0.01 to 0.51 units as battlefactor eases in, toward
            // the side reverse picks.
            var range = 0.01f + 0.50f * Tween.EaseIn(battlefactor);
            pos.x += reverse ? -range : range;

            // From battlefactor 0.25 on, bf covers the rest of the phase; at bf 1 the shark is
            // fully transparent and squashed to scale (2.9, 0.1).
            if (battlefactor > 0.25f) {
                
                var bf = battlefactor.FindMidFactor(0.25f, 1f);
                render.color = new Color(1, 1, 1, 1f - bf);
                scale = new Vector2(1 + 1.90f * Tween.EaseOut(bf), 1 - 0.90f * Tween.EaseOut(bf));
            }

            if (battlefactor >= 1) {
                manager.RemoveAimable(this);

                if (isFinal) {
                    // end
                    bossSurvival.EndFinal();

                } else {
                    actiondelay = 0.5f;
                    action = 2;
                }
            }
        }

        if(action == 2) {
            if (actiondelay.Countdown(manager.tg)) {
                // bring in next shark
                if (isSurvival) {
                    // StartShoot restores the shield and position, so the same survival shark
                    // comes straight back.
                    StartShoot();
                } else {
                    // Story mode passes sharkStunID and true here, unlike the sharkID used after a
                    // normal attack.
                    sharkManager.SignalNextShark(sharkStunID, true);
                }
                
            }
        }
    }

    /// <summary>
    /// Falling defeat. Hurt launches it up at 0.09 and sideways at 0.25 away from x = 0; gravity
    /// takes 0.01 × t per frame and the sprite spins with velocity.x. Frames with t at or below 0.1
    /// skip the motion.
    /// </summary>
    void UpdateDefeat() {

        if(t > 0.1f) {
            transform.localEulerAngles += new Vector3(0, 0, -velocity.x * 15f * t);
            pos += velocity * t;
            velocity.y -= 0.01f * t;
        }

        if(splodeDelay > 0) {
            // Uses Time.deltaTime without tg, so the explosion speed-up comes 1 real second after
            // death whatever the time factor; actiondelay below is scaled by tg.
            splodeDelay -= Time.deltaTime;
            if(splodeDelay <= 0) {
                if (hitsplode != null) {
                    hitsplode.SetSpeed();
                }

                manager.ShakeCam(0.2f, 0.2f, true, 0.05f, 0.05f);
            }
        }

        if(actiondelay > 0) {
            actiondelay -= Time.deltaTime * tg;
            if(actiondelay <= 0) {
                if (!isSurvival) {
                    sharkManager.SignalNextShark(sharkID);
                }
                
            }
        }

        // Deactivates only after the shark has fallen below y = -20 and the hand-over delay is
        // done.
        if (pos.y < -20f && actiondelay <= 0f) {
            gameObject.SetActive(false);
        }
    }

    #region Hit
    protected void OnTriggerEnter2D(Collider2D collision) {
        Collide(collision);
    }

    /// <summary>
    /// Contact handler, ignored while defeated or fading out after a stun. Plain bolts only chip
    /// the bubble; super bolts lower its level once per volley and burst it at level 0; player
    /// contact goes to the player's CheckHurt.
    /// </summary>
    public override void Collide(Collider2D collision) {

        var col = collision.gameObject;

        if (sharkstate == SharkState.Dead || phaseOut) {
            return;
        }

        Bolt bolt = col.GetComponent<Bolt>();
        if (bolt != null) {
            manager.P1.AddSuperBar(transform.position, 0.1f);

            if (shieldActive) {
                // bubble.Hit reports a shatter, but shieldActive stays true either way, so plain
                // bolts never stun.
                bool shatter = bubble.Hit();
                
                bolt.Destroy(true);

                if (shatter) {
                    // StepIndex takes bubbleIndex by ref to choose a clip from sfxBubble.
                    manager.sfx.PlayImpactA(sfxBubble.StepIndex(ref bubbleIndex));
                }
                
            } else {
                
                manager.sfx.PlayImpactA(sfxHit);
                anim.Play("hitFast", 0, 0);
                FlashHurt(3);
                shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);

                Vector2 amPos = transform.position.XY();
                // The hit effect sits 0.24 from the shark toward the bolt's TailPos[12], jittered
                // by 0.06 in a random direction.
                float ang = Geom.DegAngle(amPos, bolt.TailPos[12]);

                manager.HitFX(amPos + Geom.ToVectorDeg(0.24f, ang) + Geom.ToVectorDeg(0.06f, NumExtensions.Random(360f)));
                Hurt(bolt.GetDamage());
                bolt.Destroy(true);
            }
            return;
        }

        BoltSuper superBolt = col.GetComponent<BoltSuper>();
        if (superBolt != null) {
            
            manager.P1.AddSuperBar(transform.position, 0.1f);

            if (shieldActive) {
                // Only the first contact of each volley acts: with superboltID 4, the first bolt
                // of volley 5 counts and sets superboltID to 5, so the rest of volley 5 does
                // nothing to the shield.
                if(superBolt.volleyID > superboltID) {
                    // An ultrashot drops the shield to level 0 first, so the check below bursts it
                    // in the same hit.
                    if (superBolt.isUltrashot && bubble.lvl > 0) {
                        bubble.lvl = 0;
                        bubble.DowngradeShield(bubble.lvl);
                    }

                    if (bubble.lvl > 0) {
                        bubble.lvl--;
                        bubble.DowngradeShield(bubble.lvl);
                        bubble.Hit();
                        bubble.SetBounce(BounceType.Soft);
                        manager.WildShake(0.05f, 0.01f, 3);
                    } else {
                        shieldActive = false;
                        bubble.Burst();
                        
                        Stun();
                    }

                    
                }
            } else {

                
                // Unshielded, an ultrashot deals damage once per volley, while other super bolts
                // hurt on every contact.
                if (superBolt.isUltrashot) {
                    if (superboltID < superBolt.volleyID) {
                        FlashHurt(12);
                        shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);

                        manager.sfx.PlayImpactA(sfxHit);
                        Hurt(superBolt.GetDamage(10));
                    }
                } else {
                    FlashHurt(12);
                    shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);

                    manager.sfx.PlayImpactA(sfxHit);
                    Hurt(superBolt.GetDamage(10));
                }

                
            }

            superboltID = superBolt.volleyID;
            superBolt.Destroy(false);
            return;
        }

        Savant sav = col.GetComponent<Savant>();
        if (sav != null) {
            // Shakes only when the player's CheckHurt reports a hit.
            if (sav.CheckHurt(false)) {
                shake.SetShake(0.12f, 0.12f, true, 0.02f, 0.02f);
            }
            return;
        }
    }

    /// <summary>
    /// A bullet bursts the shield outright whatever its level and stuns; unshielded, the shark
    /// takes the given damage. Returns true in both cases.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage) {
        manager.P1.AddSuperBar(transform.position, 0.1f);

        if (shieldActive) {
            shieldActive = false;
            bubble.Burst();

            Stun();
        } else {

            manager.sfx.PlayImpactA(sfxHit);
            anim.Play("hitFast", 0, 0);
            FlashHurt(3);
            shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);

            Hurt(damage);
        }

        return true;
    }

    /// <summary>
    /// Explosions act like bullets: burst and stun if shielded, otherwise full damage with the
    /// longer 12-step flash.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot) {
        manager.P1.AddSuperBar(transform.position, 0.1f);

        if (shieldActive) {
            shieldActive = false;
            bubble.Burst();

            Stun();
        } else {

            FlashHurt(12);
            shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);

            manager.sfx.PlayImpactA(sfxHit);
            Hurt(damage);
        }
    }

    /// <summary>
    /// Breaks off the current attack into the Hurt state. Stun length: story 3 s; survival 1 s in
    /// classic mode, 2 s otherwise, and 2 s for the final shark. It also cancels any pending shot
    /// and charge effect, costs 10 hp, sets the attack counters and resets scale.
    /// </summary>
    void Stun() {

        manager.P1.AddSuperBar(transform.position, 0.1f);

        anim.Play("hit");
        shake.SetShake(0.16f, 0.16f, true, 0.02f, 0.02f);
        sharkstate = SharkState.Hurt;
        action = 0;
        battlefactor = 0;

        if (isSurvival) {
            if (GameInfo.isClassic) {
                actiondelay = 1f;
            } else {
                actiondelay = 2.0f;
            }
            
            if (isFinal) {
                actiondelay = 2f;
            }
        } else {
            actiondelay = 3f;
        }

        

        stunSpeed = 0.5f;
        // Drift follows facing: a mirrored sprite drifts at 180°, otherwise at 0°.
        stunDirection = render.transform.localScale.x < 0f ? 180f : 0f;

        laserFX.TurnOff();
        // Zeroing shootDelay stops the pending shot in the per-ID update.
        shootDelay = 0f;

        renderJetpack.enabled = false;

        PlayStun();

        if(!isSurvival) {
            sharkManager.SignalStun(sharkStunID);
        }

        // The stun costs 10 hp, or 10 from the manager's buffer while CanDie is false; if hp
        // reaches 0, Hurt switches the state to Dead right here, replacing Hurt.
        Hurt(10);

        manager.sfx.PlayImpactA(sfxBubbleBurst);


        // Story mode below sharkTimes 3 sets all counters to 2, otherwise all are 0.
        if (!isSurvival) {
            if (sharkManager.sharkTimes < 3) {
                breakerTimes = 2;
                sharkShots = 2;
                flashTimes = 2;
            } else {
                breakerTimes = 0;
                sharkShots = 0;
                flashTimes = 0;
            }
        } else {
            breakerTimes = 0;
            sharkShots = 0;
            flashTimes = 0;
        }

        render.color = new Color(1, 1, 1, 1);

        scale = Vector2.one;
        transform.localScale = scale;
        bounce.BounceHardFast();

        if (!isSurvival) {
            // A story stun spawns a ripple with ObliterateEnemies set.
            RippleEffect ripple = Instantiate(PreRipple, transform.position, Quaternion.identity);
            ripple.manager = manager;
            ripple.ObliterateEnemies = true;
        }
        
    }

    /// <summary>
    /// Applies damage while hp is above 0. With CanDie, hp drops and clamps at 0 (hp 5, dmg 10
    /// gives 0); without it hp is untouched and the amount goes to sharkManager.DecreaseBuffer in
    /// story mode, or bossSurvival.UpdateHP gets the unchanged hp. Reaching 0 with CanDie runs the
    /// defeat: owner notified, sounds stopped, a ripple spawned, every Bolt and BoltSuper on
    /// objects tagged Bolt destroyed, the screen flashed and the fall launched.
    /// </summary>
    protected void Hurt(int dmg) {

        // This guard keeps the defeat block from running twice once hp is 0.
        if (hp > 0) {
            manager.P1.AddSuperBar(transform.position, 0.1f);

            if (CanDie) {
                hp -= dmg;
                if (hp < 0) {
                    hp = 0;
                }

                if (isSurvival) {
                    bossSurvival.UpdateHP(hp);
                }

            } else {

                if (!isSurvival) {
                    sharkManager.DecreaseBuffer(dmg);
                } else {
                    bossSurvival.UpdateHP(hp);
                }

                
            }            

            if (hp <= 0 && CanDie) {

                IsDead = true;

                // Defeat
                if (!isSurvival) {
                    sharkManager.SignalDeath(this);
                    // Clears this shark's entry in the manager's stun table.
                    sharkManager.stuns[sharkStunID] = false;
                } else {
                    splodeDelay = 0;

                    bossSurvival.Defeat();
                }

                manager.sfx.StopAll();
                manager.sfx.PlayImpactB(sfxDefeat);

                anim.Play("defeat");
                actiondelay = 1f;
                render.sortingLayerName = "FlashLayer";
                render.sortingOrder = 10001;
                shake.SetShake(0, 0.12f, true, 0.02f, 0.02f);
                manager.ShakeCam(0, 0.16f, true, 0.015f, 0.015f);

                bubble.gameObject.SetActive(false);


                manager.RemoveAimable(this);

                int flashDuration = 12;
                
                RippleEffect ripple = Instantiate(PreRipple, transform.position, Quaternion.identity);
                ripple.manager = manager;
                ripple.ObliterateEnemies = true;
                ripple.ObliterateDangerbullets = true;

                var bolts = GameObject.FindGameObjectsWithTag("Bolt");
                foreach (var boltObject in bolts) {
                    var bolt = boltObject.GetComponent<Bolt>();
                    if (bolt != null) {
                        bolt.Destroy(true);
                    }

                    var superbolt = boltObject.GetComponent<BoltSuper>();
                    if (superbolt != null) {
                        superbolt.Destroy(false);
                    }
                }

                var m = manager;
                m.SetHurtTime(0.01f, 1f);
                m.SetFlash(Color.black, 0.85f, 0.05f, 1f, "SpriteLayer", 99);

                FlashHurt(flashDuration);
                velocity.y = 0.09f;

                // Flies away from the centre: right of x = 0 goes right, otherwise left.
                if (transform.position.x > 0) {
                    velocity.x = 0.25f;
                } else {
                    velocity.x = -0.25f;
                }

                sharkstate = SharkState.Dead;
            }
        }

    }


    /// <summary>
    /// Full-strength flash in any colour for d steps; Update clears it when flashDelay runs out.
    /// </summary>
    protected void Flash(int d, Color color) {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 1);
        render.material.SetColor("_FlashColor", color);
    }

    /// <summary>
    /// Half-strength orange-red hurt flash; plain bolts and bullets use 3 steps, heavier hits 12.
    /// </summary>
    protected void FlashHurt(int d) {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
    }
    #endregion

    /// <summary>
    /// Bob phase, advanced by 0.02 × t on each UpdatePos; the x term reads it shifted by 0.5, the y
    /// term reads it doubled.
    /// </summary>
    float bobFactor;
    /// <summary>
    /// The only place in this class that sets transform.position: pos plus shake offset, bob sway
    /// and offset. For ease values from 0 to 1 each sway stays between -0.10 and 0.10.
    /// </summary>
    void UpdatePos() {

        bobFactor += 0.02f * t;

        float offX = 0.10f - 0.20f * Tween.EaseInOut(bobFactor + 0.5f);
        float offY = -0.10f + 0.20f * Tween.EaseInOut(bobFactor * 2);

        transform.position = pos + shake.offset + new Vector2(offX, offY) + offset;
    }

    /// <summary>
    /// Called from outside to pull the shark out; Update then runs UpdateRetreat, which teleports
    /// out from the current spot.
    /// </summary>
    public void SignalRetreat() {
        sharkstate = SharkState.Retreat;
        actiondelay = 0;
        action = 0;
        battlefactor = 0;
    }

    #region Aimable

    public override Vector2 GetAimPos() {
        return transform.position;
    }

    public override int GetAimPriority() {
        return 10;
    }

    /// <summary>
    /// Starts the grab sequence: reports the chain and the player's grab as failed, bursts and
    /// hides any shield, and records where the player stood. UpdateGrabbed does the rest after 0.35
    /// s of unscaled time.
    /// </summary>
    public override bool Grab(GrabChain chain) {
        isGrabbed = true;
        chain.GrabFail();
        level.PlayerSavant.GrabFail();

        if (shieldActive) {
            shieldActive = false;
            bubble.Burst();
            bubble.Hide();
        }

        renderJetpack.enabled = false;
        render.sortingOrder = 100;

        this.chain = chain;
        action = 0;
        actiondelay = 0.35f;
        battlefactor = 0;

        playerGrabPos = manager.P1.transform.position;

        laserFX.TurnOff();
        shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);

        manager.sfx.StopAll();
        manager.sfx.PlayOneShotStrong(sfxGrab, 1f);
        manager.sfx.PlayOneShotStrong(voxGrab, 1f);

        return true;
    }

    public override void SetGrabPos(Vector2 p) {
    }

    public override void OnPickup(PlayerBase playable) {
    }

    /// <summary>
    /// Reports the shark as not grabbable, with dieOnGrab false.
    /// </summary>
    public override bool CanGrab(out bool dieOnGrab) {
        dieOnGrab = false;
        return false;
    }

    #endregion

    #region VOX

    bool greetFlip;
    /// <summary>
    /// Alternates the two greeting clips; the first call plays A.
    /// </summary>
    public void PlayGreet() {
        greetFlip = !greetFlip;
        if (greetFlip) {
            manager.sfx.PlayEnemyA(voxGreetA);
        } else {
            manager.sfx.PlayEnemyA(voxGreetB);
        }
    }

    public void PlayLaugh() {
        manager.sfx.PlayEnemyA(voxLaugh);
    }

    public void PlayHit() {
        manager.sfx.PlayEnemyA(voxHit);
    }

    public void PlayStun() {
        manager.sfx.PlayEnemyA(voxStun);
    }

    public void PlayDefeat(float pitch = 1) {
        manager.sfx.PlayEnemyA(voxDefeatFinal, 1f, pitch);
    }

    public void PlaySharkVOX() {
        manager.sfx.PlayEnemyA(voxShark);
    }

    public void PlayVoxPhaseout() {
        manager.sfx.PlayEnemyA(voxPhaseOut);
    }

    [SerializeField] private AudioClip sfxHit;
    [SerializeField] private AudioClip sfxDefeat;
    [SerializeField] private AudioClip sfxAttack;
    [SerializeField] private AudioClip sfxBubbleBurst;
    [SerializeField] private AudioClip sfxUltraLaser;
    [SerializeField] private AudioClip sfxGrab;
    [SerializeField] private AudioClip sfxGrabKill;
    /// <summary>
    /// Clips for shield shatters, chosen in Collide through StepIndex.
    /// </summary>
    [SerializeField] private AudioClip[] sfxBubble;

    [Header("VOX")]
    [SerializeField] private AudioClip voxLaugh;
    [SerializeField] private AudioClip voxGreetA;
    [SerializeField] private AudioClip voxGreetB;
    [SerializeField] private AudioClip voxHit;
    [SerializeField] private AudioClip voxStun;
    [SerializeField] private AudioClip voxDefeatFinal;
    [SerializeField] private AudioClip voxShark;
    [SerializeField] private AudioClip voxPhaseOut;
    [SerializeField] private AudioClip voxGrab;

    #endregion

    #region Components
    [SerializeField] private SpriteRenderer render;
    [SerializeField] private Animator anim;
    [SerializeField] private Animator animBubble;
    [SerializeField] private Animator animJet;

    [SerializeField] private GameObject shootPoint;

    /// <summary>
    /// Shield visual and state. Its lvl counts layers above a bare bubble: at lvl 1 the first super
    /// bolt volley drops it to 0 and the second bursts it.
    /// </summary>
    [SerializeField] private BubbleShield bubble;

    [SerializeField] private SpriteRenderer renderJetpack;

    EffectAnim hitsplode;
    #endregion

    int bubbleIndex;

    /// <summary>
    /// Set during the stun fade; Collide ignores every contact while it is true. StartShoot and
    /// StartUltraLaser clear it.
    /// </summary>
    bool phaseOut;
    bool isSurvival;
    protected LaserSharkManager sharkManager;

    /// <summary>
    /// Extra height above the target y during attacks.
    /// </summary>
    public float hoverY;

    /// <summary>
    /// True on frames where the shark is teleporting in or out of an attack.
    /// </summary>
    bool isPhasing;
    bool isGrabbed;
    Vector2 playerGrabPos;

    Bounce bounceShield;

    [SerializeField] private CircleSplode PreCircleSplode;
    [SerializeField] private EffectAnim PreHitSplode;
    [SerializeField] private RippleEffect PreRipple;
    [SerializeField] private Animator laserFXAnim;

    [SerializeField] private LaserChargeFX laserFX;

    [SerializeField] private GameObject SplodePoint;

    /// <summary>
    /// Time until the shot; above 0 means a shot is pending, counted on manager.deltatime.
    /// </summary>
    float shootDelay;
    /// <summary>
    /// Phase index within the current state; its meaning depends on which update is running.
    /// </summary>
    int action;
    /// <summary>
    /// Shared timer for the queued attack, hover, wait, stun length, grab pause and defeat
    /// hand-over.
    /// </summary>
    float actiondelay;
    /// <summary>
    /// 0 to 1 progress of the current animated phase.
    /// </summary>
    float battlefactor;

    /// <summary>
    /// Base scale, multiplied by the bounce each frame; the stun fade changes it and Stun and
    /// StartShoot reset it.
    /// </summary>
    Vector2 scale;

    bool reverse;

    [SerializeField] private UltimateLaser ultraLaser;

    int randomIndex;

    float stunSpeed;
    float stunDirection;

    DodgeSpot dodgespot;

    GameManager manager;

    LevelManager_Elevator level;

    /// <summary>
    /// Frame step and time factor, refreshed at the top of each Update.
    /// </summary>
    float t;
    float tg;

    /// <summary>
    /// Extra shift added in UpdatePos; the teleport phases ease its y.
    /// </summary>
    Vector2 offset;
    /// <summary>
    /// Defeat fall velocity per unit of t.
    /// </summary>
    Vector2 velocity;

    /// <summary>
    /// Attack height for Blitz and Flash; story mode copies the dodge spot's height each frame.
    /// </summary>
    float targetY;

    BossSharkSurvival bossSurvival;
    bool isFinal;

    /// <summary>
    /// False until SetCanDie or InitSurvival; while false, hp never drops.
    /// </summary>
    bool CanDie;


    /// <summary>
    /// Hurt flash time left, in tStep units.
    /// </summary>
    float flashDelay;
}
