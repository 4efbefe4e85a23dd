/*
 * Drives a large enemy that sweeps between the screen sides in arcing moves, turns to face the
 * player, charges and fires horizontal bullets, and runs a scripted counter-stab if the player
 * grabs it. Update runs either the movement, turn and shoot logic in UpdateMovement or the grab
 * sequence in UpdateGrabbed, then rebuilds transform.position from pos plus shake and bob. The
 * field action is shared: it is the shooting phase (0 waiting, 1 charging) and, once grabbed, the
 * grab phase (0 waiting, 1 thrust, 2 done); moveDelay and moveFactor are reused the same way.
 * Init, or InitPrince for the crowned variant, must run before the first move ends, because
 * UpdateMovement reads level.P1 there.
 */
using UnityEngine;

public class EnemyFlailer : EnemyBase
{
    /// <summary>
    /// Seconds until the enemy flips to face the player; set only when a move ends with the player
    /// behind it.
    /// </summary>
    private float turnDelay = 0;
    private float shootDelay = 0;
    /// <summary>
    /// Frame counter; the ring slide after a turn advances only on every fifth Update call,
    /// whatever t is.
    /// </summary>
    private int ticks = 0;
    [SerializeField] private SpriteRenderer renderRing;
    [SerializeField] private SpriteRenderer renderArms;
    [SerializeField] private SpriteRenderer renderShootCircle;
    [SerializeField] private SpriteRenderer renderGlow;
    [SerializeField] private EffectAnim PreHitSplode;
    [SerializeField] private Animator animGlow;
    [SerializeField] private Animator animArms;
    /// <summary>
    /// Progress of the ring slide after a turn; 1 means at rest.
    /// </summary>
    private float turnFactor = 1;
    /// <summary>
    /// Countdown before the next move is planned; starts at 1 so a first flailer waits a second.
    /// Grab reuses it as the pause before the thrust.
    /// </summary>
    private float moveDelay = 1;
    private float moveFactor = 1;
    /// <summary>
    /// Progress of the muzzle circle effect; 1 means finished and hidden.
    /// </summary>
    private float shootFXFactor = 1;
    private int action = 0;
    /// <summary>
    /// Eases toward speedFactorTarget, which HitByBolt raises and UpdateMovement steps back toward
    /// 1; it multiplies the move rate.
    /// </summary>
    private float speedFactor = 1;
    private float speedFactorTarget = 1;
    /// <summary>
    /// Denominator for the HP bar; copied from HP in Awake and replaced by InitPrince.
    /// </summary>
    private int maxHP = 0;
    public LevelManager_Elevator level;
    [SerializeField] private HPBar hpbar;
    private bool isSurvival = false;

    /// <summary>
    /// Grows while not grabbed and drives the vertical bob offset that Update applies.
    /// </summary>
    private float bobFactor = 0;
    /// <summary>
    /// Player position captured at the grab; the thrust pulls the player from here to the enemy.
    /// </summary>
    private Vector2 playerGrabPos;
    private GrabChain chain;

    public override void Awake()
    {
        // One random phase for both animators keeps body and glow in step while setting flailers
        // apart.
        float anmStart = NumExtensions.Random(1.0f);
        anim.Play("idle", 0, anmStart);
        animGlow.Play("glowIdle", 0, anmStart);
        // pos is the logical position; Update rebuilds transform.position from it each frame.
        pos = transform.position;
        base.Awake();
        render.material.SetFloat("_HSVRangeMin", 0.262f);
        render.material.SetFloat("_HSVRangeMax", 0.517f);
        // InitPrince later overwrites this adjustment to recolour the prince.
        render.material.SetVector("_HSVAAdjust", new Vector4(0, 0, 0, 0)); ;

        src.clip = sfxLoop;
        // The loop starts silent and Update fades it in through loopVol.
        src.volume = 0;
        // Pan follows x: at x = 5 it is 0.5, and from x = 10 outward it is fully right.
        src.panStereo = NumExtensions.Clamp(pos.x / 10.0f, -1.0f, 1.0f);
        src.Play();
        src.loop = true;
        idleVoxDelay = 2;
        maxHP = HP;
    }

    /// <summary>
    /// A non-first flailer gets 0.0001 rather than 0 because UpdateMovement only plans a move while
    /// moveDelay is above zero; at 0 no target would ever be set.
    /// </summary>
    public void Init(LevelManager_Elevator level, bool isFirst, bool isStationary = false)
    {
        this.level = level;
        IsFirst = isFirst;
        this.isStationary = isStationary;
        hpbar.Init(level.manager);
        if(!isFirst)
        {
            moveDelay = 0.0001f;
        }
        if(isStationary)
        {
            // A positive shootDelay with action 0 starts a charge, so a stationary flailer charges
            // 3.5 seconds after spawning.
            shootDelay = 3.5f;
        }
        if (transform.position.x > 0)
        {
            render.flipX = true;
            // Matches where the turn slide in Update leaves the ring on a flipped sprite:
            // ringOffset ends at -0.2, mirrored to 0.2.
            renderRing.transform.localPosition = new Vector3(0.2f, 0);
        }
    }

    /// <summary>
    /// -1 means no plate piece drops when the prince is defeated.
    /// </summary>
    private int cdIndex = -1;
    private int pieceIndex = -1;
    public void InitCD(int cdIndex, int pieceIndex)
    {
        this.cdIndex = cdIndex; this.pieceIndex = pieceIndex;
    }

    public override void Update()
    {
        // tg scales countdowns in seconds; t scales per-step progress.
        float tg = Manager.GetTimeFactor();
        float t = Manager.tStep;

        if (loopVol < 1)
        {
            // At 0.0025 per step with t = 1 the loop takes about 400 steps to reach full volume.
            loopVol.Step(0.0025f * t, 1f);
            src.volume = loopVol;
        }
        
        if(isPrince && isSurvival) Manager.bossHUD.SetHP(HP);

        // While grabbed, movement, turning and shooting all stop and the grab sequence positions
        // the player instead.
        if (isGrabbed == false)
        {
            UpdateMovement(tg, t);
            if (shootFXFactor < 1)
            {
                shootFXFactor.Step(0.035f * t, 1f);
                // The circle grows from 0.25 to 0.9 over the first 35% of the effect, then to 1.05
                // by 75%, while its alpha falls from 35% to the end; at 0.035 per step that is
                // about 29 steps.
                float mid = shootFXFactor.FindMidFactor(0.0f, 0.35f);
                float shootSclFactor = 0.25f + 0.65f * Tween.EaseOut(mid);
                if (shootFXFactor > 0.35f) shootSclFactor = 0.9f + 0.15f * Tween.EaseOut(shootFXFactor.FindMidFactor(0.35f, 0.75f));
                float shootAlphaFactor = 1 - 1.0f * Tween.EaseOut(shootFXFactor.FindMidFactor(0.35f, 1.0f));
                renderShootCircle.transform.localScale = new Vector3(shootSclFactor, shootSclFactor, 1);
                renderShootCircle.color = new Color(1, 1, 1, shootAlphaFactor);
                if (shootFXFactor >= 1) renderShootCircle.enabled = false;
            }
            ticks++;
            if (turnFactor < 1 && ticks % 5 == 0)
            {
                turnFactor.Step(0.099999994f, 1f);
                // turnFactor 0 gives 0.2 and 1 gives -0.2, so the ring slides across the body and
                // is mirrored when flipped.
                float ringOffset = 0.2f - 0.4f * Tween.EaseInOut(turnFactor);
                if (render.flipX) renderRing.transform.localPosition = new Vector3(-ringOffset, 0);
                else renderRing.transform.localPosition = new Vector3(ringOffset, 0);
            }
            bobFactor += 0.01f * t;
        }
        else UpdateGrabbed();

        UpdateShake();
        // Keeps the bob within 0.1 above or below pos.
        float bobOffset = 0.1f - 0.2f * Tween.EaseInOut(bobFactor);
        // Any other write to transform.position is overwritten here every frame.
        transform.position = pos + shakeOffset + new Vector2(0, bobOffset);

        canHurtDelay -= Manager.deltatime;
        bounce.Update(); render.transform.localScale = bounce.scale;
        UpdateSpawn();

        src.panStereo = NumExtensions.Clamp(pos.x / 10.0f, -1.0f, 1.0f);
        renderGlow.flipX = render.flipX;

        // flashDelay counts frames; the flash shader amount is cleared when it reaches zero.
        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0) render.material.SetFloat("_FlashAmount", 0);
        }
    }

    /// <summary>
    /// Uses unscaled time so slow motion does not stretch the grab. Phase 0 waits out moveDelay,
    /// phase 1 pulls player and chain from the grab point to the enemy, and phase 2 has nothing
    /// further to do here.
    /// </summary>
    private void UpdateGrabbed()
    {
        if (action == 0)
        {   // start anim
            moveDelay -= Manager.deltatimeUnscaled;
            if (moveDelay <= 0)
            {
                action = 1; 
                moveFactor = 0;
            }           
        }
        if (action == 1)
        {   // thrust forward
            moveFactor.Step(0.05f * Manager.deltastepUnscaled, 1f);
            // At moveFactor 0 the player sits at playerGrabPos and at 1 on the enemy; the chain
            // length shrinks to match.
            Vector2 playerTargetPos = playerGrabPos + (pos - playerGrabPos) * Tween.EaseIn(moveFactor);
            Manager.P1.SetPosExternal(playerTargetPos); chain.SetPosExternal(playerTargetPos);
            chain.SetLengthExternal(Geom.Distance(playerTargetPos, pos));

            // Setting action to 2 below stops this branch, so the finishing stab runs once.
            if (moveFactor >= 0.95f)
            {
                gameObject.tag = "Untagged";
                Manager.Level.PlayerSavant.Stab(!render.flipX, 0.75f);
                Manager.Level.PlayerSavant.SetDeadVelocity(new Vector2(render.flipX ? -0.09f : 0.09f, 0.09f));
                Manager.SetFlash(Color.red, 0.25f, 0.01f, 0.1f);
                Manager.WildShake(0.24f, 0.03f, 3);
                Manager.sfx.PlayStrong(Manager.sfx.sfxFinalStab);
                // The player ends 0.8 units out on the enemy's facing side and 0.25 up: with flipX
                // set, at pos.x - 0.8.
                Manager.P1.SetPosExternal(new Vector2(render.flipX ? (pos.x - 0.8f) : (pos.x + 0.8f), pos.y + 0.25f));
                Manager.Level.TurnOffFlashlight();
                Manager.Level.PlayerSavant.HideChains();
                bounce.BounceHardFast();
                action = 2;
                anim.enabled = true;
                anim.Play("defeat", 0, 0);
                SetShake(0.12f, 0.12f, 0.03f);
                render.sortingLayerName = "FrontLayer";
                render.sortingOrder = 2;
                transform.localEulerAngles = Vector3.zero;
            }
        }
    }

    // alternates between two positions
    private bool isFirstMove = true;
    /// <summary>
    /// Start and end of the current move; the two offset fields give a sideways arc at 90 degrees
    /// to the move direction.
    /// </summary>
    private Vector2 posOrig;
    private Vector2 posTarget;
    private float offsetLength;
    private float offsetAngle;
    private void UpdateMovement(float tg, float t)
    {
        if (moveDelay > 0)
        {
            if (moveDelay.Countdown(tg))
            {
                posOrig = pos;
                if (isStationary)
                {
                    // A stationary flailer only moves to x = 7 or -7 on its own side, at y = 0.
                    if (pos.x > 0) posTarget.x = 7f; else posTarget.x = -7f;
                    posTarget.y = 0;
                }
                else
                {
                    // Later moves cross to the opposite side of the screen; the first move goes to
                    // the side the enemy is already on.
                    if (isFirstMove == false)
                    {
                        posTarget.x = 6f + NumExtensions.Random(2.0f);
                        if (transform.position.x > 0) posTarget.x = -posTarget.x;
                    }
                    else
                    {
                        posTarget.x = 6f + NumExtensions.Random(2.0f);
                        if (transform.position.x < 0) posTarget.x = -posTarget.x;
                    }
                    posTarget.y = 1 + NumExtensions.Random(0.5f);
                }

                moveFactor = 0f;

                // Arc size in units, randomised per move.
                offsetLength = 5.0f + NumExtensions.Random(2.0f);
                offsetAngle = Geom.DegAngle(pos, posTarget) + 90;
            }
        }
        speedFactor = NumExtensions.EaseTowards(speedFactor, 0.05f, speedFactorTarget);
        // Every hit raises the target and this steps it back toward 1, so the speed boost fades
        // without hits.
        speedFactorTarget.Step(0.01f, 1f);

        // voices
        if (idleVoxDelay > 0)
        {
            // Idle lines play every 3 seconds plus a random amount, counted in time-scaled
            // seconds.
            idleVoxDelay -= Time.deltaTime * tg;
            if (idleVoxDelay <= 0)
            {
                Manager.sfx.PlayEnemyC(sfxVoxIdle.StepIndex(ref idleVoxIndex), 1, 1, src.panStereo);
                idleVoxDelay = 3 + NumExtensions.Random(2.0f);
            }
        }

        if (moveFactor < 1)
        {
            // At speedFactor 1 a move takes about 400 steps; at the cap of 3, about 133.
            moveFactor.Step(0.0025f * t * speedFactor, 1f);
            if (isFirstMove)
            {
                // The first move is a straight eased approach; later moves add the arc.
                pos = posOrig + (posTarget - posOrig) * Tween.EaseOut(moveFactor);
            }
            else
            {
                float arcLength = offsetLength * Tween.EaseInOut(moveFactor * 2);
                pos = posOrig + (posTarget - posOrig) * Tween.EaseInOut(moveFactor);
                Vector2 arcOffset = Geom.ToVectorDeg(arcLength, offsetAngle);
                // The arc's vertical part is scaled by 0.65 to flatten it.
                pos += new Vector2(arcOffset.x, arcOffset.y * 0.65f);
            }

            if (moveFactor >= 1)
            {
                isFirstMove = false;
                bool playerBehind = false;

                // After each move, playerBehind is set when the player is behind the facing side; then
                // the enemy turns first, otherwise it fires after half a second.
                if (render.flipX == true && transform.position.x < level.P1.transform.position.x) playerBehind = true;
                else if (render.flipX == false && transform.position.x > level.P1.transform.position.x) playerBehind = true;

                if (playerBehind == true)
                {
                    turnDelay = 0.1f;
                    // Once hit, the enemy turns almost at once.
                    if (isChased == true) turnDelay = 0.01f;
                }
                else shootDelay = 0.5f;
            }
        }

        if (turnDelay > 0)
        {
            turnDelay -= Time.deltaTime * tg;            
            if (turnDelay <= 0)
            {
                anim.Play("turn", 0, 0);
                animGlow.Play("glowTurn", 0, 0);
                render.flipX = !render.flipX;
                // Restarts the ring slide and schedules a shot one second later, half a second
                // with doubled animation speed when chased.
                turnFactor = 0;
                shootDelay = 1;

                if(isChased)
                {
                    shootDelay = 0.5f;
                    anim.speed = 2;                    
                }
            }
        }

        if (shootDelay > 0)
        {
            if(action == 0)
            {
                // Charge start: action becomes 1 and shootDelay 1, so the shot fires a second
                // after the charge begins.
                if (shootDelay.Countdown(tg))
                {
                    anim.Play("chargeStart", 0, 0);
                    animGlow.Play("glowChargeStart", 0, 0);
                    anim.speed = 1;
                    action = 1;
                    shootDelay = 1; bounce.BounceMini();

                    Manager.sfx.PlayEnemyAttackC(sfxCharge, 1, 1.5f, src.panStereo);
                }
            }
            if(action == 1)
            {
                if (shootDelay.Countdown(tg))
                {
                    renderShootCircle.transform.localPosition = new Vector3(render.flipX ? -0.35f : 0.35f, 0);
                    renderShootCircle.flipX = !render.flipX;
                    anim.Play("chargeEnd", 0, 0);
                    animGlow.Play("glowChargeEnd", 0, 0);
                    // An ordinary flailer keeps numShots at or below zero, so each charge fires
                    // one shot and ends the volley. A prince at LVL 2 goes 3, 2, 1, 0 and reloads
                    // to 3.
                    numShots--;

                    if (numShots <= 0)
                    {
                        action = 0;
                        // A moving flailer plans its next move a second later; a stationary one
                        // goes straight into another 3.5 second charge.
                        if (!isStationary) moveDelay = 1;
                        else // second phase
                        {
                            anim.Play("chargeStart", 0, 0);
                            animGlow.Play("glowChargeStart", 0, 0);
                            anim.speed = 1;
                            action = 1;
                            shootDelay = 3.5f;
                        }

                        if (LVL == 1) { numShots = 2; }
                        if (LVL == 2) { numShots = 3; }
                    }
                    else
                    {
                        anim.Play("chargeStart", 0, 0);
                        animGlow.Play("glowChargeStart", 0, 0);
                        anim.speed = 1;
                        action = 1;
                        // Gap between shots inside a prince volley.
                        if (LVL == 1) { shootDelay = 2f; }
                        if (LVL >= 2) { shootDelay = 1.75f; }
                    }
                    shootFXFactor = 0;
                    renderShootCircle.enabled = true;

                    // The bullet spawns 0.55 units ahead on the facing side and moves 0.05 per
                    // step that way.
                    float shootPosXVelocity = 0.05f;
                    float shootPosX = 0.55f;
                    if(render.flipX)
                    {
                        shootPosXVelocity = -shootPosXVelocity;
                        shootPosX = -shootPosX;
                    }
                    DangerBullet d = level.GetBullet();
                    // With no bullet available the shot's sound, shake and bounce still play.
                    if (d != null)
                    {
                        d.LaunchFlailer(transform.position.XY() + new Vector2(shootPosX, 0), new Vector2(shootPosXVelocity, 0));
                        d.SetLayer("FrontLayer", 10);
                        if(isPrince)
                        {
                            float bounceHeight = 2.0f;
                            float vel = 0.015f;
                            if (LVL > 0)
                            {
                                bounceHeight = 3.5f;
                                vel = 0.0035f;
                            }
                            // Shot parity alternates the prince bullet pattern; above LVL 0
                            // bullets bounce higher and move slower.
                            d.SetFlailerPrince(numShots % 2 == 0 ? 0 : 1, vel, bounceHeight);
                        }
                    }
                    Manager.sfx.PlayEnemyAttackC(sfxAttacks.RandomItem(), 1, 1, src.panStereo);
                    SetShake(0.06f, 0.06f, 0.01f, true);
                    bounce.BounceSoft();
                }
            }
        }

    }

    /// <summary>
    /// Spawns two rings of explosion effects and, unless NoPoints is set, 15 debris pieces. A
    /// prince adds a flash, a ripple, an optional plate piece from InitCD, an achievement and, in
    /// survival, a score bonus before the shared defeat logic.
    /// </summary>
    public override void Defeat()
    {
        float rot = NumExtensions.Random(360.0f);
        for(int i = 0; i < 4; i++)
        {
            rot += 90 * i;
            EffectAnim ea = Manager.SplodeFXBig(transform.position.XY() + Geom.ToVectorDeg(0.45f + NumExtensions.Slingr(0.05f), rot), 0.6f, 0.8f); ea.SetOrder(1000 - NumExtensions.Random(100)); ea.SetScale(0.65f);
            EffectAnim eb = Manager.SplodeFXBig(transform.position.XY() + Geom.ToVectorDeg(0.9f + NumExtensions.Slingr(0.05f), rot), 0.6f, 0.8f); eb.SetOrder(1000 - NumExtensions.Random(100)); eb.SetScale(0.35f);
        }
        Manager.HitSplodeFX(transform.position, "hitsplode");
        // Debris
        if (!NoPoints && DebrisSprites.Length != 0)
        {
            for(int i = 0; i < 15; i++)
            {
                Manager.CreateDebris(transform.position, DebrisSprites.RandomItem(), true, true, 50);
            }
        }
        Manager.sfx.StopEnemyC();
        if(isPrince)
        {
            Manager.SetFlash(Color.white, 0.5f, 0.05f, 0f);
            Manager.CreateRipple(transform.position, true, true, true);
            if (cdIndex != -1) Instantiate(PrePlatePiece, transform.position, Quaternion.identity).Init(Manager, cdIndex, pieceIndex);
            
            Manager.UnlockAchievement("flailerPrince");
            if(isSurvival)
            {
                Manager.bossHUD.Hide();

                // The bonus applies only when the level is a LevelManager_Survival.
                if (level as LevelManager_Survival != null)
                {
                    // Classic mode adds a multiplier bonus of 100 and the points CalculatePoints
                    // gives for 100; otherwise a super hit, plus 1000 points per superboltHits.
                    level.manager.P1.StartWarning();

                    level.SetWarningDelay(1.5f);
                    Manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);
                    if (Manager.isClassic)
                    {
                        Manager.P1.AddMultiplyerBonus(transform.position, 100);
                        GameInfo.gamemaster.AddPoints(Manager.CalculatePoints(100));
                    }
                    else
                    {
                        Manager.P1.AddSuperHit(transform.position, -1, 100);
                        GameInfo.gamemaster.AddPoints(1000 * Manager.P1.superboltHits);
                    }
                }
            }
        }
        base.Defeat();
    }

    [SerializeField] private PlatePiece PrePlatePiece;
    /// <summary>
    /// Only ordinary flailers call SplodeEnemies at their position, passing 5.5 and their own
    /// gameObject.
    /// </summary>
    public override void OnDefeat()
    {
        if(isPrince == false)
        {
            Manager.SplodeEnemies(transform.position, 5.5f, true, gameObject);
        }
        base.OnDefeat();
    }

    /// <summary>
    /// Throws ten debris pieces outward from one unit around the centre and places an explosion at
    /// each base angle.
    /// </summary>
    public override void FXDefeat(bool noGravity = false)
    {
        Manager.WildShake(0.06f, 0.06f, 3);
        Vector2 pos2 = transform.position.XY();
        float pieceCount = 10;
        for (int i = 0; i < pieceCount; i++)
        {
            // 360 / 10 gives base angles of 0, 36, 72 through 324; debris adds a random jitter
            // around each.
            float rot = (360 / pieceCount) * i;
            float rot2 = rot + NumExtensions.Slingr(15);
            float magnitude = 1;
            Debris d = Manager.CreateDebris(pos2 + Geom.ToVectorDeg(magnitude, rot2), DebrisSprites.RandomItem(), true, true, 30);
            if (d != null) d.SetVelocity(Geom.ToVectorDeg(0.1f + NumExtensions.Random(0.05f), rot2));

            Manager.SplodeFXBig(pos2 + Geom.ToVectorDeg(magnitude, rot), 0.75f, 1);
        }
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {       
        Collide(collision); 
    }

    private int volleyID = -1;
    /// <summary>
    /// Ignored once dead or while not hurtable. A plain bolt deals its damage, feeds the player's
    /// classic-hit or super bar, and either defeats the enemy or plays the hit reaction and
    /// destroys the bolt.
    /// </summary>
    public override void Collide(Collider2D collision)
    {
        if (HP <= 0 || Hurtable == false) return;
        if (collision.GetComponent<Bolt>() is Bolt b)
        {
            FXHit(); DecreaseHP(b.GetDamage()); hitBolt = b;
            if (Manager.isClassic == true) Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID);
            else Manager.P1.AddSuperBar(transform.position, 0.1f);
            if (HP <= 0) { Defeat(); } else {
                HitByBolt();
                Manager.HitFX(b.transform.position);
                b.Destroy(true);
            }
        }
        else if(collision.GetComponent<BoltSuper>() is BoltSuper b2)
        {
            if(!b2.CheckEnemyHit(this))
            {
                if(isPrince)
                {
                    // A prince takes full damage only from the first hit of each super-bolt
                    // volley; repeats from the same volleyID use the damage GetDamage returns for
                    // 5.
                    if (volleyID != b2.volleyID) DecreaseHP(b2.GetDamage(10));
                    else DecreaseHP(b2.GetDamage(5));
                }
                else DecreaseHP(b2.GetDamage(10));
                volleyID = b2.volleyID;
                // A killing super-bolt hit hands off to HitBySuperBolt and returns before the
                // usual hit effects.
                if (HP <= 0) { b2.OnHit(hitBonus); powerdeath = true; hitBoltSuper = b2; HitBySuperBolt(b2); return;  }
                if (Manager.isClassic == true) Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID);
                else Manager.P1.AddSuperBar(transform.position, 0.1f);
                FXHit();
                // Ultrashots pass through and are not destroyed.
                if(b2.isUltrashot == false) b2.Destroy(false);
            }
        }
        else if (collision.TryGetComponent(out DangerBullet d))
        {
            // A deflected bullet that can hurt enemies defeats the flailer outright, whatever its
            // HP.
            if(d.deflect == true && d.HurtEnemies == true) Defeat();
        }
    }

    public bool IsFirst = false;
    private bool ostPlayed = false;
    private bool isStationary = false;  // second flailer
    
    /// <summary>
    /// Each hit on a moving flailer raises the speed target by 0.2 within 1 to 3: five hits from 1
    /// give 2, ten give 3. It also marks the enemy as chased, which speeds its turns.
    /// </summary>
    public override void HitByBolt(bool noGravity = false)
    {
        Manager.sfx.PlayImpactA(sfxHits.RandomItem());
        if(isStationary == false)
        {
            speedFactorTarget += 0.2f;
            speedFactorTarget = NumExtensions.Clamp(speedFactorTarget, 1.0f, 3.0f);
            isChased = true;
        }
        // Counts hits down from 7, so a hurt line plays on every seventh hit and delays the next
        // idle line.
        voxHurtIndex--;
        if(voxHurtIndex <= 0)
        {
            voxHurtIndex = 7;
            idleVoxDelay = 1.5f + NumExtensions.Random(0.5f);
            Manager.sfx.PlayEnemyC(sfxVoxHurts.StepIndex(ref hurtVoxIndex), 1, 1, src.panStereo);
        }
    }

    [SerializeField] private AudioClip[] sfxAttacks;
    [SerializeField] private AudioClip sfxLoop, sfxCharge;
    [SerializeField] private AudioClip[] sfxVoxHurts, sfxVoxIdle;
    [SerializeField] private AudioClip sfxGrab;
    private int voxHurtIndex = 7;
    [SerializeField] private AudioSource src;
    /// <summary>
    /// loopVol is the fade-in volume, 0 to 1.
    /// </summary>
    private float idleVoxDelay = 0, loopVol = 0;
    private int idleVoxIndex = 0, hurtVoxIndex = 0;
    private bool isChased = false;

    /// <summary>
    /// Only the first flailer reacts, and only once: a collider carrying a Lommelykt component
    /// starts the catacomb theme in endless mode.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if(IsFirst && !ostPlayed)
        {
            if (collision.GetComponent<Lommelykt>())
            {
                ostPlayed = true;
                if (level is LevelManager_Endless)
                {
                    (level as LevelManager_Endless).StartCatacombeTheme();
                }
            }
        }
    }
    
    /// <summary>
    /// Makes a crowned boss with hp, 200 by default, that player contact does not defeat. In
    /// survival it drives the boss HUD and hides its own bar. It sets moveDelay to 0 and plans an
    /// arcing crossing at once, so the first straight approach is skipped. A later Init with
    /// isFirst false sets moveDelay above zero again, and a new move is then planned over this one.
    /// </summary>
    public void InitPrince(BossBaseSurvival bossbase, int lvl, bool isSurvival, int hp = 200)
    {
        HP = hp; maxHP = hp;
        DefeatOnPlayerImpact = false;
        isPrince = true;
        action = 0;
        this.isSurvival = isSurvival;
        if (isSurvival)
        {
            bossbase.SetHPMAX(HP);
            Manager.bossHUD.SetHPMax(HP);
            Manager.bossHUD.SetHP(HP);
            hpbar.gameObject.SetActive(false);
        }

        renderCrown.gameObject.SetActive(true);
        render.material.SetVector("_HSVAAdjust", new Vector4(3.73f, 0, 0, 0));
        LVL = lvl;
        if (lvl == 1) { numShots = 2; }   
        if (lvl >= 2) { numShots = 3; } 
        isFirstMove = false;

        posOrig = transform.position;
        posTarget.x = 6.0f + NumExtensions.Random(2.0f);
        if (transform.position.x > 0) posTarget.x = -posTarget.x;
        posTarget.y = 1 + NumExtensions.Random(0.5f);
        moveFactor = 0;
        moveDelay = 0;
        // Bonus passed to the super bolt when it lands the killing hit.
        hitBonus = 30;
        offsetLength = 5.0f + NumExtensions.Random(2.0f);
        offsetAngle = Geom.DegAngle(pos, posTarget) + 90;
    }

    [SerializeField] private SpriteRenderer renderCrown; 
    private bool isPrince = false;
    private int numShots = 0;
    /// <summary>
    /// Grabbing needs the game option and the player's spinDown state; a grab always reports
    /// dieOnGrab.
    /// </summary>
    public override bool CanGrab(out bool dieOnGrab)
    {
        if (GameInfo.CanGrabBigEnemies == false)
        {
            dieOnGrab = false;
            return false;
        }
        dieOnGrab = true;
        return Manager.Level.PlayerSavant.spinDown;
    }

    public override void SetGrabPos(Vector2 p)
    {
        
    }

    /// <summary>
    /// Always accepts the grab while telling chain and player the grab failed. It resets action to
    /// 0, abandoning any charge, with a 0.35 second pause before the thrust. It freezes every
    /// animator, records the player position and replaces all sound with the grab clip.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        isGrabbed = true;
        chain.GrabFail();
        Manager.Level.PlayerSavant.GrabFail();
        render.sortingOrder = 100;
        this.chain = chain;
        action = 0;
        moveDelay = 0.35f;
        moveFactor = 0;
        animArms.enabled = false;
        animGlow.enabled = false;
        anim.enabled = false;
        playerGrabPos = Manager.P1.transform.position;
        SetShake(0.06f, 0.06f, 0.01f, true);
        Manager.sfx.StopAll();
        Manager.sfx.PlayOneShotStrong(sfxGrab);

        return true;
    }

    public override void OnPickup(PlayerBase player)
    {
        
    }

    public override void DecreaseHP(int value)
    {
        base.DecreaseHP(value);
        // The bar updates only while alive; 150 of 200 HP gives 0.75.
        if (HP > 0) hpbar.SetHPFactor((float)HP / (float)maxHP);
    }
}
