/*
 * Runs a boss-minion enemy that glitches in and then, when StartVertical or StartHorizontal is
 * called, plays a timed attack: a short wait, a wind-up with a flash, a clap, a dash from its
 * start point to a target, a stomp that spawns an EnemyVarioBlock beside it, and a vanish. Update
 * picks the routine for the current variostate, and each routine moves through numbered steps in
 * `action`, using `actionDelay` as a countdown in seconds and `actionFactor` as 0..1 progress.
 * Init must run before Update or either Start call, because they use the manager it stores. After
 * the state logic, Update applies glow, hit fade, flash reset, bob and shake. Trigger contacts
 * make bolts flicker it and let it hurt a Savant.
 */
using System.Collections.Generic;
using UnityEngine;

public class VarioBro : MonoBehaviour
{
    VarioState variostate;
    public SpriteRenderer render;
    public Animator anim;
    /// <summary>
    /// Step within the current attack: 0 wait, 1 wind-up, 2 clap then dash, 3 after the stomp, 4
    /// done. No branch handles 4, so the routine stays idle until a Start call resets it to 0.
    /// </summary>
    int action;
    /// <summary>
    /// Countdown in seconds, reduced by manager.deltatime.
    /// </summary>
    float actionDelay;
    /// <summary>
    /// Frames left before HitEffect may fire again.
    /// </summary>
    int hitEffectCooldown;
    /// <summary>
    /// Progress from 0 to 1 of the current timed phase, stepped by manager.tStep.
    /// </summary>
    float actionFactor = 1f;

    [SerializeField]
    SpriteRenderer renderGlow;
    /// <summary>
    /// Grows by 0.02 every frame and feeds Tween.EaseInOut for the idle bob.
    /// </summary>
    float bobFactor;
    /// <summary>
    /// Frames left before the shader flash is cleared.
    /// </summary>
    int flashDelay;
    Shake shake;
    bool showGlow;
    float glowFactor;
    /// <summary>
    /// Sprite opacity. HitEffect drops it to 0.5 and Update fades it back to 1.
    /// </summary>
    float alpha = 1f;

    /// <summary>
    /// Logical position without bob or shake. Update adds those when it writes transform.position.
    /// </summary>
    Vector2 pos;
    /// <summary>
    /// Dash start and end points. The dash interpolates between them by actionFactor.
    /// </summary>
    Vector2 posStart;
    Vector2 posTarget;
    List<DodgeSpot> dodgespots;

    //basic sfx
    [SerializeField]
    AudioClip sfxPopIn;
    [SerializeField]
    AudioClip sfxVanish;
    [SerializeField]
    AudioClip sfxClap;
    [SerializeField]
    AudioClip[] sfxGlitch;
    [SerializeField]
    AudioClip[] sfxStomp;

    //vox
    [SerializeField]
    AudioClip voxSpawn;
    [SerializeField]
    AudioClip voxPopIn;
    [SerializeField]
    AudioClip voxVanish;
    [SerializeField]
    AudioClip voxClap;
    [SerializeField]
    AudioClip voxStomp;
    [SerializeField]
    AudioClip voxLaughA;
    [SerializeField]
    AudioClip voxLaughB;
    [SerializeField]
    AudioClip voxTaunt;
    [SerializeField]
    AudioClip voxDeath;

    LevelManager_Survival level;
    GameManager manager;
    Bounce bounce;

    [SerializeField]
    EnemyVarioBlock PreBlock;

    bool reverse;

    bool canHurtPlayer;

    /// <summary>
    /// Selects the Santa animation set and the Santa bounce in place of the Vario animations.
    /// </summary>
    public bool isSanta;



    // Start is called before the first frame update
    void Start()
    {
        pos = transform.position;
        posStart = pos;
        posTarget = pos;
        shake = new Shake();
        bounce = new Bounce();
        actionDelay = 3f;
    }

    // Update is called once per frame
    void Update()
    {
        // Per-frame time scale from the manager, applied to the glow step.
        float tm = manager.tStep;

        switch (variostate)
        {
            case VarioState.Spawn:
                UpdateSpawn();
                break;
            case VarioState.Idle:
                UpdateIdle();
                break;
            case VarioState.Vertical:
                UpdateVertical();
                break;
            case VarioState.Horizontal:
                UpdateHorizontal();
                break;
        }

        //cooldown
        hitEffectCooldown--;

        // When the countdown reaches 0, Flash(white, 0, 0) sets the flash amount back to 0 and
        // leaves flashDelay at 0, so this block does not run again.
        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0)
                Flash(Color.white, 0f, 0);
        }


        // Steps 0.05 per frame, not scaled by tm, so a hit at 0.5 returns to full opacity in 10
        // frames.
        if (alpha < 1f)
        {
            alpha = alpha.StepTowards(0.05f, 1f);
            render.color = new Color(1f, 1f, 1f, alpha);
        }


        //render
        if (showGlow)
            glowFactor.Step(0.05f * tm, 1f);
        else
            glowFactor.Step(0.05f * tm, 0f);

        // With glowFactor at 0 the glow is 6 times size and transparent. At 1 it is normal size
        // and opaque, so it appears to collapse inward as it fades in.
        float gscale = 6f - 5f * Tween.EaseOut(glowFactor);
        renderGlow.transform.localScale = new Vector3(gscale, gscale, 1f);
        renderGlow.color = new Color(1f, 1f, 1f, glowFactor);

        bobFactor += 0.02f;
        float bob = 0.1f * Tween.EaseInOut(bobFactor);

        // The bob applies only while Idle. Attack states place the sprite exactly at pos so the
        // dash and stomp line up.
        if(variostate == VarioState.Idle)
            transform.position = pos + new Vector2(0f, bob) + shake.offset;
        else
            transform.position = pos + shake.offset;
    }

    /// <summary>
    /// Sets both the logical and rendered position so the next Update does not snap the sprite
    /// back.
    /// </summary>
    public void SetPos(Vector2 p)
    {
        pos = p;
        transform.position = p;
    }

    /// <summary>
    /// Puts the enemy in Spawn with a clean step counter and the glow on. A Santa skips the
    /// glitch-in and goes straight to its clap-ready pose.
    /// </summary>
    public void Init(LevelManager_Survival level, List<DodgeSpot> dodgespots)
    {
        this.level = level;
        manager = level.manager;
        this.dodgespots = dodgespots;
        variostate = VarioState.Spawn;
        actionFactor = 0f;
        action = 0;
        showGlow = true;

        if(isSanta)
            anim.Play("SantaClapReady");
        else
            anim.Play("VarioGlitchIn");

        manager.sfx.PlayEnemyA(voxSpawn, 0.65f);
    }

    /// <summary>
    /// Plays only the exit animation and sound and drops the glow. It leaves state and step
    /// unchanged. Without the glow, OnTriggerStay2D no longer hurts a Savant.
    /// </summary>
    public void Vanish()
    {
        level.manager.sfx.PlaySFXA(sfxVanish);

        if (isSanta)
            PlayAnim("SantaVanish");
        else
            PlayAnim("VarioGlitchOut");

        showGlow = false;
    }

    void PlayAnim(string animid)
    {
        anim.Play(animid, 0, 0f);
    }

    /// <summary>
    /// Waits until the first layer's current animation has played through once (normalizedTime ≥
    /// 1), then moves to step 1. Nothing here leaves Spawn; only a Start call changes the state.
    /// </summary>
    void UpdateSpawn()
    {
        if (action == 0)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                action = 1;
                if(!isSanta)
                    PlayAnim("VarioAppear");
            }
        }
    }

    void UpdateIdle()
    {

    }

    /// <summary>
    /// The step blocks are separate ifs, not else-ifs, so a step that ends hands over to the next
    /// one in the same frame.
    /// </summary>
    void UpdateVertical()
    {
        float tm = level.manager.tStep;
        float dt = level.manager.deltatime;

        if(action == 0)
        {
            actionDelay -= dt;

            if(actionDelay <= 0f)
            {
                action = 1;
                actionFactor = 0f;
            }
        }

        if(action == 1)
        {
            if(actionFactor < 1f)
            {
                float prevFactor = actionFactor;
                // Rises 0.03 per frame at tm 1, so the wind-up lasts about 34 frames.
                actionFactor = actionFactor.StepTowards(0.03f * tm, 1f);

                // Checks for the crossing of 0.35 rather than the value, so the appear pose, soft
                // bounce and 7-frame half-strength flash fire once.
                if(prevFactor < 0.35f && actionFactor >= 0.35f)
                {
                    if(!isSanta)
                        PlayAnim("VarioAppear");
                    bounce.SetBounce(BounceType.Soft);
                    Flash(Color.white, 0.5f, 7);
                }

                if(actionFactor >= 1f)
                {
                    if (isSanta)
                        PlayAnim("SantaClap");
                    else
                        PlayAnim("VarioClap");

                    manager.sfx.PlaySFXB(sfxClap);
                    manager.sfx.PlayOneShot(voxClap);
                    shake.SetShake(0.05f, 0f, true);
                    // Starts a 0.5 s pause with progress reset, so the dash that follows begins
                    // from posStart.
                    action = 2;
                    actionDelay = 0.5f;
                    actionFactor = 0f;
                }
            }
        }

        if(action == 2)
        {
            if(actionDelay > 0f)
            {
                actionDelay -= dt;

                // When the pause ends, a Santa bounces and a Vario plays its attack animation. The
                // dash then runs from the next frame.
                if(actionDelay <= 0f)
                {
                    if(isSanta)
                        bounce.SetBounce(BounceType.HardFast);
                    else
                        PlayAnim("VarioAttack");
                }
            }
            else
            {
                if(actionFactor < 1f)
                {
                    float prevFactor = actionFactor;
                    actionFactor.Step(0.05f * tm, 1f);

                    // The stomp sound fires at 0.9, just before the dash lands at 1.
                    if(prevFactor < 0.9f && actionFactor >= 0.9f)
                    {
                        manager.sfx.PlaySFXA(sfxStomp.RandomItem());
                        manager.sfx.PlayOneShot(voxStomp);
                    }

                    if(actionFactor >= 1f)
                    {
                        actionFactor = 1f;

                        if(isSanta)
                            PlayAnim("SantaStomp");
                        else
                            PlayAnim("VarioStomp");

                        shake.SetShake(0f, 0.03f, false);

                        action = 3;
                        actionDelay = 0.5f;

                        // The block appears 1.1 units from the enemy, in the direction of its z
                        // rotation minus 90 degrees, and shakes the same way as the stomp.
                        var block = Instantiate(PreBlock, transform.position.XY() + Geom.ToVectorDeg(1.1f, transform.localEulerAngles.z - 90f), Quaternion.identity);
                        block.Init(manager, level);
                        block.shake.SetShake(0f, 0.03f, false);
                        block.SetSurvival();
                    }
                }

                // Recomputes pos from posStart, posTarget and actionFactor on every frame after
                // the pause, including the landing frame, so movement and stomp timing share one
                // progress value.
                pos = NumExtensions.Linear(pos, posStart, posTarget, actionFactor);
            }
        }

        if (action == 3)
        {
            if(actionDelay > 0f)
            {
                actionDelay -= dt;

                // After 0.5 s the enemy vanishes and moves to step 4. The 3 s set on actionDelay
                // is not counted down by any step.
                if(actionDelay <= 0f)
                {
                    actionDelay = 3f;
                    action = 4;

                    if(isSanta)
                        PlayAnim("SantaVanish");
                    else
                        PlayAnim("VarioGlitchOut");

                    showGlow = false;

                    manager.sfx.PlaySFXA(sfxVanish);
                    manager.sfx.PlayOneShot(voxVanish);
                }
            }
        }
    }

    /// <summary>
    /// Same sequence as UpdateVertical. Here the Santa bounce goes through BounceHardFast, the
    /// shake is horizontal, and the block is placed to the left or right.
    /// </summary>
    void UpdateHorizontal()
    {
        float tm = level.manager.tStep;
        float dt = level.manager.deltatime;

        if (action == 0)
        {
            actionDelay -= dt;

            if (actionDelay <= 0f)
            {
                action = 1;
                actionFactor = 0f;
            }
        }

        if (action == 1)
        {
            if (actionFactor < 1f)
            {
                float prevFactor = actionFactor;
                actionFactor = actionFactor.StepTowards(0.03f * tm, 1f);

                if (prevFactor < 0.35f && actionFactor >= 0.35f)
                {
                    if(!isSanta)
                        PlayAnim("VarioAppear");
                    bounce.SetBounce(BounceType.Soft);
                    Flash(Color.white, 0.5f, 7);
                }

                if (actionFactor >= 1f)
                {

                    if(isSanta)
                        PlayAnim("SantaClap");
                    else
                        PlayAnim("VarioClap");

                    manager.sfx.PlaySFXB(sfxClap);
                    manager.sfx.PlayOneShot(voxClap);
                    shake.SetShake(0.05f, 0f, true);
                    action = 2;
                    actionDelay = 0.5f;
                    actionFactor = 0f;
                }
            }
        }

        if (action == 2)
        {
            if (actionDelay > 0f)
            {
                actionDelay -= dt;

                if (actionDelay <= 0f)
                {
                    if(isSanta)
                        bounce.BounceHardFast();
                    else
                        PlayAnim("VarioAttack");
                }
            }
            else
            {
                if (actionFactor < 1f)
                {
                    float prevFactor = actionFactor;
                    actionFactor.Step(0.05f * tm, 1f);

                    if (prevFactor < 0.9f && actionFactor >= 0.9f)
                    {
                        manager.sfx.PlaySFXA(sfxStomp.RandomItem());
                        manager.sfx.PlayOneShot(voxStomp);
                    }

                    if (actionFactor >= 1f)
                    {
                        actionFactor = 1f;

                        if(isSanta)
                            PlayAnim("SantaStomp");
                        else
                            PlayAnim("VarioStomp");

                        shake.SetShake(0.03f, 0f, false);

                        action = 3;
                        actionDelay = 0.5f;

                        // The side depends on the sign of the world x of posTarget. A negative x
                        // puts the block 1.1 units left of the enemy, and anything else puts it to
                        // the right.
                        if (posTarget.x < 0f)
                        {
                            var block = Instantiate(PreBlock, transform.position + new Vector3(-1.1f, 0f), Quaternion.identity);
                            block.Init(manager, level);
                            block.shake.SetShake(0.03f, 0f, false);
                            block.SetSurvival();
                        }
                        else
                        {
                            var block = Instantiate(PreBlock, transform.position + new Vector3(1.1f, 0f), Quaternion.identity);
                            block.Init(manager, level);
                            block.shake.SetShake(0.03f, 0f, false);
                            block.SetSurvival();
                        }
                    }
                }

                pos = NumExtensions.Linear(pos, posStart, posTarget, actionFactor);
            }
        }

        if (action == 3)
        {
            if (actionDelay > 0f)
            {
                actionDelay -= dt;

                if (actionDelay <= 0f)
                {
                    actionDelay = 3f;
                    action = 4;

                    if(isSanta)
                        PlayAnim("SantaVanish");
                    else
                        PlayAnim("VarioGlitchOut");

                    showGlow = false;

                    manager.sfx.PlaySFXA(sfxVanish);
                    manager.sfx.PlayOneShot(voxVanish);
                }
            }
        }
    }


    /// <summary>
    /// Restarts the sequence at a new spot, with a 0.35 s wait before the wind-up. actionFactor is
    /// not cleared here, but step 1 sets it to 0 before using it. Appear turns the renderer back on
    /// after Dissapear.
    /// </summary>
    public void StartHorizontal(Vector2 pos, Vector2 posTarget)
    {
        this.pos = pos;
        transform.position = pos;
        this.posTarget = posTarget;
        posStart = pos;
        action = 0;
        actionDelay = 0.35f;
        variostate = VarioState.Horizontal;
        manager.sfx.PlaySFXA(sfxPopIn);
        manager.sfx.PlayOneShot(voxPopIn);

        if(isSanta)
            PlayAnim("SantaClapReady");
        else
            PlayAnim("VarioGlitchIn");
        Appear();
    }

    /// <summary>
    /// Same setup as StartHorizontal, but for the vertical routine.
    /// </summary>
    public void StartVertical(Vector2 pos, Vector2 posTarget)
    {
        this.pos = pos;
        posStart = pos;
        transform.position = pos;
        this.posTarget = posTarget;
        action = 0;
        actionDelay = 0.35f;
        actionFactor = 0f;
        variostate = VarioState.Vertical;
        manager.sfx.PlaySFXA(sfxPopIn);
        manager.sfx.PlayOneShot(voxPopIn);

        if(isSanta)
            PlayAnim("SantaClapReady");
        else
            PlayAnim("VarioGlitchIn");

        Appear();
    }

    #region "visuals"
    public void Appear()
    {
        render.enabled = true;
        showGlow = true;
    }

    /// <summary>
    /// Writes the shader's flash colour and amount on the renderer's material. Update clears the
    /// amount after `delay` frames.
    /// </summary>
    void Flash(Color color, float amount, int delay = 7)
    {
        render.material.SetColor("_FlashColor", color);
        render.material.SetFloat("_FlashAmount", amount);
        flashDelay = delay;
    }

    /// <summary>
    /// Hides the sprite and scatters 10 glitch effects around it, offsetting each axis by
    /// 0.32f.Slingr().
    /// </summary>
    public void Dissapear()
    {
        render.enabled = false;

        for (int i = 0; i < 10; i++)
        {
            manager.FXGlitchHit(transform.position + new Vector3(0.32f.Slingr(), 0.32f.Slingr()));
        }

    }
    #endregion

    #region "responses"
    /// <summary>
    /// Runs on every physics step while the overlap lasts. The cooldown in HitEffect keeps this
    /// from firing on every step.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        //hit props
        var bolt = collision.GetComponent<Bolt>();
        if(bolt != null)
        {
            // A normal bolt counts only until it reports HasHit. A super bolt always counts.
            if (!bolt.HasHit)
                HitEffect();
        }

        var boltsuper = collision.GetComponent<BoltSuper>();
        if(boltsuper != null)
        {
            HitEffect();
        }

        //hurt alien
        Savant s = collision.GetComponent<Savant>();

        if (s != null)
        {
            // A Savant is hurt only after spawning and while the glow is on, so contact during
            // glitch-in or after a vanish does nothing.
            if (variostate != VarioState.Spawn && showGlow)
                s.CheckHurt();
        }

    }

    void HitEffect()
    {
        // Does nothing while the sprite is hidden. Otherwise it blocks repeats for 3 frames,
        // half-fades the sprite, and places a glitch effect up to 0.32 units away at a random
        // angle.
        if (hitEffectCooldown <= 0 && render.enabled == true)
        {
            hitEffectCooldown = 3;

            alpha = 0.5f;
            render.color = new Color(1f, 1f, 1f, alpha);

            manager.FXGlitchHit(transform.position.XY() + Geom.ToVectorDeg(0.32f.Random(), 360f.Random()));
            manager.sfx.PlayImpactA(sfxGlitch.RandomItem());
        }
    }
    #endregion
    enum VarioState
    {
        Spawn, Idle, Horizontal, Vertical, Cross
    }
}
