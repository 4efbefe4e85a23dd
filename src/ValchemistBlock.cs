/*
 * Drives a block hazard that slides into place, waits, and then drifts toward player one. It takes
 * damage from bolts and is destroyed at once by a super bolt. Init must run before the first
 * Update, because it sets manager and creates the Shake that Update uses. Init also records the
 * spawn point and aims it at the nearest point inside the play area. Update moves the block from
 * the Spawn state to the Move state. OnTriggerEnter2D lowers HP and calls Defeat, which spawns
 * debris, may award power, and destroys the object.
 */
using UnityEngine;

public class ValchemistBlock : MonoBehaviour
{
    private enum BlockState { Spawn, Move }
    private BlockState blockstate;

    [SerializeField] private SpriteRenderer render;
    [SerializeField] private Animator anim;

    private float actionDelay;
    private float actionFactor;
    private int action;
    private Vector2 pos;
    private Vector2 posSpawn;
    private Vector2 posTarget;
    private float spawnFactor;
    private Vector2 velocity;
    private Shake shake;
    private int flashDelay;
    private float animspeed = 1f;
    private GameManager manager;

    public bool NoPoints;

    [SerializeField] private Sprite[] debrisSprites;
    [SerializeField] private AudioClip[] sfxHits;
    [SerializeField] private AudioClip sfxDestroy;
    private int hitIndex;

    private int HP = 3;

    private void Awake()
    {
    }

    /// <summary>
    /// SetTargetPos called after this overrides the clamped target that Init computes.
    /// </summary>
    public void Init(GameManager manager)
    {
        this.manager = manager;

        pos = transform.localPosition;
        posSpawn = transform.localPosition;
        // For example, a block placed at (10, 2) slides to (7.5, 2).
        posTarget.x = NumExtensions.Clamp(pos.x, -7.5f, 7.5f);
        posTarget.y = NumExtensions.Clamp(pos.y, -5f, 5f);

        blockstate = BlockState.Spawn;

        actionDelay = 3f;

        shake = new Shake();
    }

    private float animDelay;

    /// <summary>
    /// Freezes the animator until Update counts this delay down. The Spawn-to-Move timer also waits
    /// until it expires.
    /// </summary>
    public void SetAnimDelay(float animDelay)
    {
        this.animDelay = animDelay;
        anim.enabled   = false;
    }

    public void SetTargetPos(Vector2 p)
    {
        posTarget = p;
    }

    private void Update()
    {
        float timeFactor = manager.GetTimeFactor();
        float tStep = manager.tStep;

        // movement

        shake.Update();
        // Applied before the state logic, so the drawn position lags one frame behind pos.
        transform.localPosition = pos + shake.offset;

        if (animDelay > 0f)
        {
            if (animDelay.Countdown(timeFactor)) anim.enabled = true;
        }

        // Counts rendered frames, not time. FlashHurt(7) lasts seven Updates whatever the time
        // scale.
        if (flashDelay > 0)
        {
            flashDelay--;
            if (flashDelay <= 0)
            {
                render.material.SetFloat("_FlashAmount", 0f);
            }
        }

        if (blockstate == BlockState.Spawn)
        {
            // spawn movement
            spawnFactor.Step(0.01f * tStep, 1f);
            pos = TweenPos.EaseOut(posSpawn, posTarget, spawnFactor);

            if (animDelay <= 0f)
            {
                // After the animation delay, the block waits 3 seconds of time-scaled time before
                // it starts chasing.
                actionDelay -= Time.deltaTime*timeFactor;
                if (actionDelay <= 0f)
                {
                    blockstate = BlockState.Move;
                }
            }
        }
        else if (blockstate == BlockState.Move)
        {
            // general movement

            float a = 0.0001f * tStep;
            float tx = manager.P1.transform.position.x;
            float ty = manager.P1.transform.position.y;
            // Each axis accelerates by a constant amount toward the player's side, so the block
            // overshoots and swings back instead of steering straight to the player.
            velocity.x += (pos.x > tx)? -a : a;
            velocity.y += (pos.y > ty)? -a : a;

            // Caps speed at 0.01 per tStep on each axis.
            velocity.x = NumExtensions.Clamp(velocity.x, -0.01f, 0.01f);
            velocity.y = NumExtensions.Clamp(velocity.y, -0.01f, 0.01f);
            pos += velocity * tStep;

            // Grows by 0.001 per frame until it reaches 2. It is then multiplied by tStep so the
            // animation follows the game's time scale.
            if (animspeed < 2f) animspeed += 0.001f;
            anim.speed = animspeed * tStep;
        }
    }

    private void FlashHurt(int d)
    {
        flashDelay = d;
        render.material.SetFloat("_FlashAmount", 0.5f);
        render.material.SetColor("_FlashColor",  new Color(1f,0.15f,0f));
    }

    public void Flash(int delay, Color color)
    {
        flashDelay = delay;
        render.material.SetFloat("_FlashAmount", 1f);
        render.material.SetColor("_FlashColor",  color);
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        // Keeps a block that is already defeated from taking further hits or running Defeat twice
        // before Destroy takes effect.
        if (HP <= 0) return;
        
        Bolt bolt = collision.GetComponent<Bolt>();
        if (bolt != null)
        {
            shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
            bolt.Destroy(true);
            
            FlashHurt(7);

            // HP starts at 3. For example, bolts that deal 1 damage take three hits, and the third
            // one plays the destroy sound instead of a hit clip.
            HP -= bolt.GetDamage();
            if (HP <= 0)
            {
                manager.sfx.PlayEnemyDefeatSingle(sfxDestroy);
                Defeat();
            }
            else
            {
                // Steps through the hit clips on each non-lethal hit using hitIndex.
                var clip = sfxHits.StepIndex(ref hitIndex);
                manager.sfx.PlayImpactA(clip);
            }
            return;
        }

        BoltSuper superBolt = collision.GetComponent<BoltSuper>();
        if (superBolt != null)
        {
            superBolt.OnHit(1);

            manager.sfx.PlayPowerDeath(sfxDestroy);
            // A super bolt defeats the block outright, and setting this means Defeat awards no
            // power.
            NoPoints = true;
            Defeat();
        }
    }

    public virtual void Defeat()
    {
        // die
        for (int i = 0; i < 5; i++)
        {
            var d = manager.CreateDebris(transform.position, debrisSprites.RandomItem(), true, true, 10);
            // The null check allows CreateDebris to return nothing.
            if (d != null)
            {
                // Each piece lives 0.5 seconds plus NumExtensions.Random(0.75).
                d.SetLife(0.5f + NumExtensions.Random(0.75f));
                d.SetGlitchOnEnd();
            }
        }

        // Set to 0 here as well, so the guard in OnTriggerEnter2D blocks further hits even when
        // Defeat is called directly.
        HP = 0;
        manager.SplodeFXBig(transform.position, 0.6f, 0.8f);

        if (!NoPoints)
        {
            manager.AddPower(0.2f);
        }

        Destroy(gameObject);
    }
}
