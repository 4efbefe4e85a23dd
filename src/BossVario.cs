/*
 * Runs a single boss through an intro push, then a repeating alternation of vertical and
 * horizontal stomp attacks. Update first ticks shared helpers (shake, bounce, flash, glow, hit
 * fade, hover). It then hands off to one routine chosen by variostate, and each stomp routine
 * steps attackstate through Wait, Appear, Attack and End. Both stomp routines share actionTimer,
 * moveFactor and the posStart/posTarget pair, and each End flips variostate so the next cycle uses
 * the other routine. Every finished stomp spawns an EnemyVarioBlock, while hits only produce
 * glitch effects, a fade and a delayed laugh.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossVario : MonoBehaviour
{
    /// <summary>
    /// Selects which per-frame routine Update runs: Push for the intro, then the two stomp states
    /// in turn.
    /// </summary>
    public VarioState variostate;
    /// <summary>
    /// Phase inside the current stomp; both stomp routines read and write it, so its value carries
    /// over when variostate flips.
    /// </summary>
    public VarioAttackState attackstate;
    public GameManager manager;
    public LevelManagerBase level;
    public EnemyVarioBlock PreBlock;
    public BossStone stone;
    /// <summary>
    /// Progress from 0 to 1 of the appear and stomp movements; reset to 0 at each phase change.
    /// </summary>
    float moveFactor = 1f;
    /// <summary>
    /// Sprite opacity; a hit drops it to 0.5 and Update steps it back toward 1.
    /// </summary>
    float alpha = 1f, alphaOverlay = 1f;
    public List<GameObject> dodgespots;
    /// <summary>
    /// Countdown in seconds scaled by tf; starting at 3, the first pop-in comes 2.65 s into the
    /// Wait phase when tf is 1.
    /// </summary>
    float actionTimer = 3;
    int randomAttackDelay = 3;
    public SpriteRenderer render;
    public Animator anim;
    [SerializeField]
    SpriteRenderer renderGlow;
    /// <summary>
    /// Visibility of the glow sprite from 0 to 1, driven toward 1 or 0 by showGlow.
    /// </summary>
    float glowFactor;
    bool showGlow;

    public Vector2 pos;
    /// <summary>
    /// Endpoints of the current stomp, set at pop-in and interpolated by moveFactor during Attack.
    /// </summary>
    Vector2 posStart, posTarget, posStomp;
    Bounce bounce;
    Shake shake;
    float laughDelay;
    /// <summary>
    /// Frame counter decremented every Update and allowed to go below zero; HitEffect only runs
    /// once it is at or below 0.
    /// </summary>
    int hitEffectCooldown;
    float dissapearDelay;
    float pushFactor;
    /// <summary>
    /// Counted in frames, not seconds; when it reaches 0 the flash is cleared.
    /// </summary>
    float flashDelay;
    /// <summary>
    /// Seconds left in the flash fade that follows the push slide.
    /// </summary>
    float varioTime;
    float startBattleDelay, startMusicDelay;
    float floatFactor;
    [SerializeField]
    AudioClip sfxPopIn, sfxVanish, sfxClap;
    [SerializeField]
    AudioClip voxSpawn, voxPopIn, voxVanish, voxClap, voxStomp, voxLaughA, voxLaughB, voxTaunt, voxDeath;
    [SerializeField]
    AudioClip[] sfxGlitch, sfxStomp;
    /// <summary>
    /// Cursors passed by ref to StepIndex when picking clips from sfxGlitch and sfxStomp.
    /// </summary>
    int glitchIndex;
    int stompIndex;
    /// <summary>
    /// Keeps the battle loop music from being restarted on later stomps.
    /// </summary>
    bool firstStomp;
    [SerializeField]
    AudioClip ostVarioLoop;
    /// <summary>
    /// t is manager.tStep and tf is manager.GetTimeFactor(), both refreshed each Update;
    /// startPhaseDelay postpones stone phase B for StartBattleV2.
    /// </summary>
    float t, tf, startPhaseDelay;

    /// <summary>
    /// The sprite stays hidden until Appear enables the renderer; pos starts from the placed
    /// transform.
    /// </summary>
    void Awake()
    {
        shake = new Shake();
        render.enabled = false;
        pos = transform.position;
        bounce = new Bounce();
    }    

    public void StartBattle()
    {
        // Vanishes with a glitch burst and sounds, enters the vertical stomp cycle at Wait with
        // whatever actionTimer holds, and starts stone phase B at once.
        Dissapear();
        manager.sfx.PlaySFXA(sfxVanish, 1f);
        manager.sfx.PlayOneShot(voxVanish, 1f);
        variostate = VarioState.VerticalStomp;
        attackstate = VarioAttackState.Wait;
        stone.StartPhaseB();
        floatFactor = 0.5f;
    }
    public void StartBattleV2()
    {
        Dissapear();
        manager.sfx.PlaySFXA(sfxVanish, 1f);
        manager.sfx.PlayOneShot(voxVanish, 1f);
        variostate = VarioState.VerticalStomp;
        attackstate = VarioAttackState.Wait;
        // Stone phase B starts when this 1 s runs out in Update, rather than immediately as in
        // StartBattle.
        startPhaseDelay = 1f;
        floatFactor = 0.5f;
        startMusicDelay = 0.333f;
    }

    public void Push(Vector2 pos)
    {
        // The parameter shadows the pos field, so this.pos is needed; UpdatePush later overwrites
        // x and keeps this y.
        this.pos = pos;
        pushFactor = 0f;
        variostate = VarioState.Push;
        floatFactor = 0.5f;
    }

    public void StartMusic()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Shake and bounce advance before their values are applied to position and scale further
        // down.
        shake.Update();
        bounce.Update();
        if (startPhaseDelay > 0)
        {
            // Counted with manager.deltatime, whereas the stomp timers use Time.deltaTime scaled
            // by tf.
            startPhaseDelay -= manager.deltatime;
            if (startPhaseDelay <= 0f)
            {
                stone.StartPhaseB();
            }
        }
        if (flashDelay > 0)
        {
            // Decrements once per frame, so Flash's default delay of 7 lasts 7 frames; the reset
            // call passes delay 0, so it does not start another countdown.
            flashDelay--;
            if (flashDelay <= 0f)
            {
                Flash(Color.white, 0, 0);
            }
        }
        if (showGlow)
        {
            // t still holds the previous frame's tStep here, because it is refreshed a few lines
            // below.
            glowFactor.Step(0.05f * t, 1f);
        }
        else
        {
            glowFactor.Step(0.05f * t, 0f);
        }
        // An eased value of 0 gives scale 6 and a value of 1 gives scale 1, so the glow shrinks
        // onto the boss as it fades in.
        float glowScale = 6f - 5f * glowFactor.EaseOut();
        renderGlow.transform.localScale = new Vector3(glowScale, glowScale, 1f);
        renderGlow.color = new Color(1f, 1f, 1f, glowFactor);
        transform.localScale = new Vector3(bounce.x, bounce.y, 1f);
        tf = manager.GetTimeFactor();
        t = manager.tStep;
        if (startMusicDelay.StepCheck(Time.deltaTime, 0))
        {
            StartMusic();
        }
        if (laughDelay > 0f)
        {
            laughDelay -= manager.deltatime;
            if (laughDelay <= 0f)
            {
                // The laugh plays 0.2 s after the latest hit; Chance picks between clip B and clip
                // A.
                manager.sfx.PlayOneShot(NumExtensions.Chance(100f) ? voxLaughB : voxLaughA, 1f);
            }
        }
        hitEffectCooldown--;
        if (alpha < 1f)
        {
            // A hit sets alpha to 0.5; this steps it back toward 1 with a step of 0.05 per frame.
            alpha = alpha.StepTowards(0.05f, 1f);
            render.color = new Color(1f, 1f, 1f, alpha);
        }
        // Only Push and the two stomp states have routines; any other VarioState runs none here.
        switch(variostate)
        {
            case VarioState.Push:
                UpdatePush();
                break;
            case VarioState.VerticalStomp:
                UpdateVerticalStomp();
                break;
            case VarioState.HorizontalStomp:
                UpdateHorizontalStomp();
                break;
        }
        if (dissapearDelay > 0f)
        {
            // Counted with Time.deltaTime; when it runs out, the disappear animation and vanish
            // sounds play.
            dissapearDelay -= Time.deltaTime;
            if (dissapearDelay <= 0f)
            {
                anim.Play("VarioDisappear");
                manager.sfx.PlaySFXA(sfxVanish, 1f);
                manager.sfx.PlayOneShot(voxVanish, 1f);
            }
        }
        // Hover bob: an eased floatFactor of 0 gives +0.05 and a value of 1 gives -0.05.
        float offsetY = 0.05f - 0.1f * floatFactor.EaseInOut();
        // The transform combines pos with the shake and hover offsets, so pos itself stays free of
        // them.
        transform.position = pos + shake.offset + new Vector2(0f, offsetY);
    }
    /// <summary>
    /// Intro sequence: slide and spin in, flash fade, spawn voice, then StartBattle after a delay.
    /// </summary>
    void UpdatePush()
    {
        if (pushFactor < 1f)
        {
            pushFactor.Step(0.01f, 1f);
            // x eases from 0 to 4 while the spin unwinds from 1800 degrees, which is five turns,
            // down to 0.
            pos.x = 4f * pushFactor.EaseOut();
            float rotationInverse = 1800f - 1800f * pushFactor.EaseOut();
            transform.localEulerAngles = new Vector3(0f, 0f, rotationInverse);
            if (pushFactor >= 1f)
            {
                // Starts the flash fade once the slide is complete.
                varioTime = 0.5f;
            }
        }
        if (varioTime > 0f)
        {
            if (varioTime > 0f)
            {
                varioTime.Step(Time.deltaTime, 0f);
                // Dividing by 1.5 makes the fade start at a flash amount of 0.5/1.5, about 0.33,
                // and reach 0 with the timer.
                float factor = varioTime / 1.5f;
                render.material.SetFloat("_FlashAmount", factor);
                if (varioTime <= 0f)
                {
                    // The battle starts 2.333 s later, and the music delay runs out 0.333 s after
                    // that.
                    startBattleDelay = 2.333f;
                    startMusicDelay = 2.666f;
                    manager.sfx.PlayOneShot(voxSpawn, 1f);
                }
            }
        }
        if (startBattleDelay.StepCheck(Time.deltaTime, 0))
        {
            StartBattle();
        }
        // floatFactor rises every frame of the push phase, driving the hover.
        floatFactor += 0.015f;
    }
    /// <summary>
    /// Sets the idle animation and a flash amount of 1; it does not enable the renderer.
    /// </summary>
    public void StartSpawn()
    {
        anim.Play("VarioIdle");
        render.material.SetFloat("_FlashAmount", 1f);
    }

    /// <summary>
    /// Vertical attack: pops in 2 units above a dodge spot and stomps down to 2 units below it.
    /// </summary>
    void UpdateVerticalStomp()
    {
        switch (attackstate)
        {              
            case VarioAttackState.Wait:
                // Keeping the previous value catches the single frame on which the timer crosses
                // 0.35, so the pop-in runs once per cycle.
                float previousAction = actionTimer;
                actionTimer -= Time.deltaTime * tf;
                if (actionTimer <= 0.35f && previousAction > 0.35f)
                {
                    manager.sfx.PlaySFXA(sfxPopIn, 1f);
                    manager.sfx.PlayOneShot(voxPopIn, 1f);
                    PlayAnim("VarioGlitchIn");
                    transform.position = pos;
                    Appear();
                    // A random dodge spot is the fallback; the player's current dodge spot takes
                    // priority when set.
                    GameObject targetSpot = dodgespots.RandomItem<GameObject>();
                    if (manager.P1.DodgeSpotCurrent != null)
                    {
                        targetSpot = manager.P1.DodgeSpotCurrent;
                    }
                    pos.x = targetSpot.transform.position.x;
                    pos.y = targetSpot.transform.position.y + 2f;
                    showGlow = true;
                    posStart = pos;
                    posTarget.x = pos.x;
                    // The target keeps x and ends 4 units below the start.
                    posTarget.y = targetSpot.transform.position.y - 2f;
                }
                if (actionTimer <= 0f)
                {
                    // Appear begins 0.35 s after the pop-in when tf is 1.
                    variostate = VarioState.VerticalStomp;
                    attackstate = VarioAttackState.Appear;
                    moveFactor = 0f;
                    if (!firstStomp)
                    {
                        // The battle loop music starts only on the first transition into Appear.
                        GameInfo.gamemaster.music.PlayMusicA(ostVarioLoop, 0f, true);
                        firstStomp = true;
                    }
                }
                break;
            case VarioAttackState.Appear:
                if (moveFactor < 1f)
                {
                    float previousmove = moveFactor;
                    // With a step of 0.03 * t, the move takes about 34 frames when t is 1.
                    moveFactor = moveFactor.StepTowards(0.03f * t, 1f);
                    // The appear animation, soft bounce and 7-frame flash fire on the frame
                    // progress crosses 0.35.
                    if (previousmove < 0.35f && moveFactor >= 0.35f)
                    {
                        PlayAnim("VarioAppear");
                        bounce.SetBounce(BounceType.Soft);
                        Flash(Color.white, 0.5f, 7);
                    }
                    float ease = moveFactor.EaseOut();
                    transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                    if (moveFactor >= 1f)
                    {
                        PlayAnim("VarioClap");
                        manager.sfx.PlaySFXB(sfxClap, 1f);
                        manager.sfx.PlayOneShot(voxClap, 1f);
                        shake.SetShake(0.05f, 0f, true, 0.01f, 0.01f);
                        attackstate = VarioAttackState.Attack;
                        // Half a second of wind-up comes before the stomp moves, and moveFactor is
                        // reset for the stomp itself.
                        actionTimer = 0.5f;
                        moveFactor = 0f;
                    }
                }
                break;
            case VarioAttackState.Attack:
                if (actionTimer > 0f)
                {
                    actionTimer -= Time.deltaTime * tf;
                    if (actionTimer <= 0f)
                    {
                        PlayAnim("VarioAttack");
                    }
                    // Returning skips movement and interpolation during the wind-up, including the
                    // frame the attack animation starts.
                    return;
                }
                if (moveFactor < 1f)
                {
                    float previousmove = moveFactor;
                    moveFactor.Step(0.05f * t, 1f);
                    // Stomp sounds play at 0.9, just before impact; StepIndex cycles through
                    // sfxStomp.
                    if (previousmove < 0.9f && moveFactor >= 0.9f)
                    {
                        manager.sfx.PlaySFXA(sfxStomp.StepIndex(ref stompIndex), 1f);
                        manager.sfx.PlayOneShot(voxStomp, 1f);
                    }
                    if (moveFactor >= 1f)
                    {
                        moveFactor = 1f;
                        PlayAnim("VarioStomp");
                        shake.SetShake(0f, 0.03f, false, 0.01f, 0.01f);
                        attackstate = VarioAttackState.End;
                        actionTimer = 0.5f;
                        // The block spawns 0.9 units below the impact point.
                        EnemyVarioBlock newblock = Instantiate<EnemyVarioBlock>(PreBlock, transform.position + new Vector3(0f, -0.9f), Quaternion.identity);
                        newblock.Init(manager, level);
                        newblock.shake.SetShake(0f, 0.03f, false, 0.01f, 0.01f);
                    }
                }
                // pos is recomputed from posStart, posTarget and moveFactor on each frame of the
                // stomp.
                pos = NumExtensions.Linear(pos, posStart, posTarget, moveFactor);
                break;
            case VarioAttackState.End:
                if (actionTimer > 0f)
                {
                    actionTimer -= Time.deltaTime * tf;
                    if (actionTimer <= 0f)
                    {
                        // Resets the 3 s wait and glows out; flipping variostate makes the next
                        // cycle use the other stomp routine.
                        actionTimer = 3f;
                        attackstate = VarioAttackState.Wait;
                        PlayAnim("VarioGlitchOut");
                        showGlow = false;
                        manager.sfx.PlaySFXA(sfxVanish, 1f);
                        manager.sfx.PlayOneShot(voxVanish, 1f);
                        if (variostate == VarioState.HorizontalStomp)
                        {
                            variostate = VarioState.VerticalStomp;
                        }
                        else
                        {
                            variostate = VarioState.HorizontalStomp;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Horizontal attack: indexes dodgespots 0 and 1, starts 2 units outside one of them and sweeps
    /// to 2 units beyond the other, at the height of dodgespots[0].
    /// </summary>
    void UpdateHorizontalStomp()
    {
        switch (attackstate)
        {
            case VarioAttackState.Wait:
                float previousAction = actionTimer;
                actionTimer -= Time.deltaTime * tf;
                if (actionTimer <= 0.35f && previousAction > 0.35f)
                {
                    manager.sfx.PlaySFXA(sfxPopIn, 1f);
                    manager.sfx.PlayOneShot(voxPopIn, 1f);
                    PlayAnim("VarioGlitchIn");
                    // 2.Random() picks the side: 0 starts 2 units left of dodgespots[0], anything
                    // else 2 units right of dodgespots[1].
                    if (2.Random() == 0)
                    {
                        pos.x = dodgespots[0].transform.position.x - 2f;
                        posTarget.x = dodgespots[1].transform.position.x + 2;
                    }
                    else
                    {
                        pos.x = dodgespots[1].transform.position.x + 2f;
                        posTarget.x = dodgespots[0].transform.position.x - 2;
                    }
                    showGlow = true;
                    pos.y = dodgespots[0].transform.position.y;
                    posStart = pos;
                    posTarget.y = pos.y;
                    transform.position = pos;
                    Appear();
                }
                if (actionTimer <= 0f)
                {
                    variostate = VarioState.HorizontalStomp;
                    attackstate = VarioAttackState.Appear;
                    moveFactor = 0f;
                }
                break;
            case VarioAttackState.Appear:
                if (moveFactor < 1f)
                {
                    float previousmove = moveFactor;
                    moveFactor = moveFactor.StepTowards(0.03f * t, 1f);
                    if (previousmove < 0.35f && moveFactor >= 0.35f)
                    {
                        PlayAnim("VarioAppear");
                        bounce.SetBounce(BounceType.Soft);
                        Flash(Color.white, 0.5f, 7);
                    }
                    // The facing depends on which side of x = 0 the boss is on: 90 degrees on the
                    // negative side, -90 otherwise.
                    float rotation = transform.position.x < 0 ? 90f : -90f;
                    transform.localEulerAngles = new Vector3(0f, 0f, rotation);
                    if (moveFactor >= 1f)
                    {
                        PlayAnim("VarioClap");
                        manager.sfx.PlaySFXB(sfxClap, 1f);
                        manager.sfx.PlayOneShot(voxClap, 1f);
                        shake.SetShake(0.05f, 0f, true, 0.01f, 0.01f);
                        attackstate = VarioAttackState.Attack;
                        actionTimer = 0.5f;
                        moveFactor = 0f;
                    }
                }
                break;
            case VarioAttackState.Attack:
                if (actionTimer > 0f)
                {
                    actionTimer -= Time.deltaTime * tf;
                    if (actionTimer <= 0f)
                    {
                        PlayAnim("VarioAttack");
                    }
                    return;
                }
                if (moveFactor < 1f)
                {
                    float previousmove = moveFactor;
                    moveFactor.Step(0.05f * t, 1f);
                    if (previousmove < 0.9f && moveFactor >= 0.9f)
                    {
                        manager.sfx.PlaySFXA(sfxStomp.StepIndex(ref stompIndex), 1f);
                        manager.sfx.PlayOneShot(voxStomp, 1f);
                    }
                    if (moveFactor >= 1f)
                    {
                        moveFactor = 1f;
                        PlayAnim("VarioStomp");
                        // The shake is horizontal here, matching the stomp direction.
                        shake.SetShake(0.03f, 0f, false, 0.01f, 0.01f);
                        attackstate = VarioAttackState.End;
                        actionTimer = 0.5f;
                        // The block spawns 0.9 units further out, on the same side of x = 0 as the
                        // boss.
                        if (transform.position.x > 0)
                        {
                            EnemyVarioBlock newblock = Instantiate<EnemyVarioBlock>(PreBlock, transform.position + new Vector3(0.9f, 0f), Quaternion.identity);
                            newblock.Init(manager, level);
                            newblock.shake.SetShake(0.03f, 0f, false, 0.01f, 0.01f);
                        }
                        else
                        {
                            EnemyVarioBlock newblock = Instantiate<EnemyVarioBlock>(PreBlock, transform.position + new Vector3(-0.9f, 0f), Quaternion.identity);
                            newblock.Init(manager, level);
                            newblock.shake.SetShake(0.03f, 0f, false, 0.01f, 0.01f);
                        }

                    }
                }
                pos = NumExtensions.Linear(pos, posStart, posTarget, moveFactor);
                break;
            case VarioAttackState.End:
                if (actionTimer > 0f)
                {
                    actionTimer -= Time.deltaTime * tf;
                    if (actionTimer <= 0f)
                    {
                        actionTimer = 3f;
                        attackstate = VarioAttackState.Wait;
                        PlayAnim("VarioGlitchOut");
                        showGlow = false;
                        manager.sfx.PlaySFXA(sfxVanish, 1f);
                        manager.sfx.PlayOneShot(voxVanish, 1f);
                        if (variostate == VarioState.HorizontalStomp)
                        {
                            variostate = VarioState.VerticalStomp;
                        }
                        else
                        {
                            variostate = VarioState.HorizontalStomp;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Runs each physics step while a collider overlaps, so HitEffect's cooldown limits repeats; a
    /// Bolt counts only while HasHit is false, and a BoltSuper always counts.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        Bolt bolt = collision.GetComponent<Bolt>();
        if (bolt != null && bolt.HasHit == false)
        {
            HitEffect();
        }
        if (collision.GetComponent<BoltSuper>() != null)
        {
            HitEffect();
        }
    }
    public void Defeat()
    {

    }

    /// <summary>
    /// Cosmetic only and skipped while the sprite is hidden; sets the 3-frame cooldown, half
    /// opacity, a glitch effect offset by Random(0.32f) at angle Random(360f), an impact clip and a
    /// laugh 0.2 s later.
    /// </summary>
    void HitEffect()
    {
        if (hitEffectCooldown <= 0 && render.enabled)
        {
            hitEffectCooldown = 3;
            alpha = 0.5f;
            render.color = new Color(1f, 1f, 1f, alpha);
            manager.FXGlitchHit(transform.position.XY() + Geom.ToVectorDeg(NumExtensions.Random(0.32f), NumExtensions.Random(360f)));
            manager.sfx.PlayImpactA(sfxGlitch.StepIndex(ref glitchIndex), 1f);
            laughDelay = 0.2f;
        }
    }

    void PlayAnim(string animid)
    {
        // Layer 0 and normalized time 0 restart the state even if it is already playing.
        anim.Play(animid, 0, 0f);
    }

    public void Dissapear()
    {

        render.enabled = false;
        // Ten glitch effects are scattered by Slingr(0.32f) on each axis around the current
        // position.
        for (int i = 0; i < 10; i++)
        {
            manager.FXGlitchHit(transform.position + new Vector3(NumExtensions.Slingr(0.32f), NumExtensions.Slingr(0.32f)));
        }
    }

    public void Appear()
    {
        render.enabled = true;
    }

    /// <summary>
    /// Sets the shader's flash colour and amount; Update clears them after delay frames.
    /// </summary>
    void Flash(Color color, float amount, int delay = 7)
    {
        render.material.SetColor("_FlashColor", color);
        render.material.SetFloat("_FlashAmount", amount);
        flashDelay = delay;
    }

}
