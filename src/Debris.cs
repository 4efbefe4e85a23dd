/*
 * Moves a sprite fragment ballistically each frame, with gravity doubling once it starts to fall
 * and spin tied to horizontal speed, while it sends a shrinking series of smoke puffs through the
 * GameManager. Launch must run before the first Update, because Update reads the manager for its
 * time step. Launch calls DoReset, which randomises the motion and clears every option, so the Set
 * methods only take effect when called after Launch. Ordinary debris is deactivated when its life
 * runs out, when it falls below y -10 or when it has faded out; magnetic debris instead homes in
 * on the player's magnet position and goes to CollectDebris.
 */
using UnityEngine;

public class Debris : MonoBehaviour
{
    protected float life = 2f;
    protected Vector2 velocity;
    protected Vector2 pos;
    protected Vector2 posOrig;
    protected float angle;
    protected float gravity;
    protected float gravityOrig;
    public bool IsMagnetic;
    public bool dontRotate;
    float magnetDelay = 0.01f;
    float magnetSpeed;
    float timeTillSmoke = 0.2f;
    float timeTillSmokeInterval = 0.2f;
    public float exp = 10f;
    public bool fade;
    public float fadeStep;
    protected GameManager manager;
    [SerializeField] SpriteRenderer render;
    bool glitchOnEnd;

    protected virtual void Awake()
    {
        DoReset();
    }

    protected virtual void Update()
    {
        float timefacto = manager.tStep;

        if (IsMagnetic)
        {
            magnetDelay -= manager.deltatime;
            if (magnetDelay > 0)
            {
                velocity.y -= gravity * timefacto;
                if (velocity.y < 0)
                {
                    // Set from the base value rather than compounded, so the descent keeps a
                    // steady double pull; SetGravity changes the base.
                    gravity = gravityOrig * 2f;
                }

                pos.x += velocity.x * timefacto;
                pos.y += velocity.y * timefacto;
                transform.position = pos;
                if (!dontRotate)
                {
                    // Spin follows horizontal speed: a velocity.x of 0.05 adds 10 degrees per unit
                    // step, and its sign sets the direction.
                    angle += (velocity.x * 200f) * timefacto;
                    transform.eulerAngles = new Vector3(0, 0, angle);
                }
            }
            else
            {
                // Homing speed builds by 0.01 per step up to 3.2, so the pickup speeds up toward
                // its target; magnetic debris never runs the life or fall-out checks and leaves
                // only by getting within 0.1 of the magnet position.
                magnetSpeed.Step(0.01f * timefacto, 3.2f);

               pos = Vector2.MoveTowards(pos, manager.P1.magnetPos, magnetSpeed * timefacto);    
                transform.position = pos;

                if (Vector2.Distance(pos, manager.P1.magnetPos) < 0.1f)
                {
                    manager.CollectDebris(this);
                    gameObject.SetActive(false);
                }
            }
        }
        else
        {
            velocity.y -= gravity * timefacto;
            if (velocity.y < 0)
            {
                gravity = gravityOrig * 2f;
            }

            pos.x += velocity.x * timefacto;
            pos.y += velocity.y * timefacto;
            transform.position = pos;
            if (!dontRotate)
            {
                angle += (velocity.x * 200f) * timefacto;
                transform.eulerAngles = new Vector3(0, 0, angle);
            }

            if (fade)
            {
                Color c = render.color;
                c.a.Step(fadeStep, 0f);
                render.color = new Color(c.r, c.g, c.b, c.a);
                if (c.a <= 0)
                {
                    gameObject.SetActive(false);


                }
            }

            life -= manager.deltatime;
            // Falling below y -10 ends the fragment early even with life left, so pieces that drop
            // off the screen are recycled.
            if (life <= 0 || pos.y < -10)
            {
                if (glitchOnEnd)
                {
                    manager.FXGlitchHit(transform.position);
                }

                gameObject.SetActive(false);

            }
        }

        if (numSmokes > 0)
        {
            timeTillSmoke -= manager.deltatime;
            if (timeTillSmoke <= 0)
            {

                // The count drops before sizing, so with maxSmokes 5 the puffs are sized from 4
                // down to 0; the interval is re-armed only while puffs remain.
                numSmokes--;
                if (numSmokes > 0)
                    timeTillSmoke = timeTillSmokeInterval;
                float f = numSmokes;
                float sizefac = 0.5f + (1f * f.FindMidFactor(0, maxSmokes));
                manager.SplodeSmokeFX(transform.position, sizefac);
            }

        }
    }

    int numSmokes;
    int maxSmokes;

    public void SetLayer(string l, int order = 0)
    {
        render.sortingLayerName = l;
        render.sortingOrder = order;
    }

    public void SetOrder(int order = 0)
    {
        render.sortingOrder = order;
    }

    public void SetMagnetic()
    {
        IsMagnetic = true;
    }

    public void Launch(GameManager manager)
    {

        this.manager = manager;
        DoReset();
    }

    public void SetLife(float life)
    {
        this.life = life;
    }

    void DoReset()
    {
        fade = false;
        fadeStep = 0;
        life = 3.0f;
        dontRotate = false;
        IsMagnetic = false;
        magnetDelay = 0.2f;
        magnetSpeed = 0;
        exp = 10;
        // The horizontal kick is centred near zero: if Random(0.12) returns 0.03, velocity.x is
        // 0.03, and if it returns 0.09, velocity.x is -0.03.
        velocity.x = 0.06f - NumExtensions.Random(0.12f);
        velocity.y = 0.04f + NumExtensions.Random(0.04f);
        render.sortingOrder = 0;
        pos = transform.position;
        // Divided by 100 to give a per-step value: a random part of 0.05 gives 0.0025.
        gravity = (0.2f + NumExtensions.Random(0.1f)) / 100f;
        gravityOrig = gravity;
        angle = NumExtensions.Random(360f);
        transform.eulerAngles = new Vector3(0, 0, angle);
        render.color = Color.white;
        render.flipX = NumExtensions.Chance(100);
        render.flipY = NumExtensions.Chance(100);

        //smokes
        maxSmokes = 5 + NumExtensions.Random(3);
        // Every launch re-arms the smoke count with a 0.1 first delay and a 0.02 interval,
        // replacing any earlier SetSmokes or interval call.
        numSmokes = maxSmokes;
        timeTillSmoke = 0.1f;
        timeTillSmokeInterval = 0.02f;

    }

    public void SetSmokes(int smokes)
    {
        numSmokes = smokes;
        maxSmokes = smokes;
    }

    public void FlipX(bool flip)
    {
        render.flipX = flip;
    }

    public void FlipY(bool flip)
    {
        render.flipY = flip;
    }

    public void SetSmokeIntervalTime(float t)
    {
        timeTillSmokeInterval = t;
    }

    public void SetSmokeDelay(float t = 0.1f)
    {
        timeTillSmoke = t;
    }

    public void SetVelocity(Vector2 velocity)
    {
        this.velocity = velocity;
    }

    public void SetAngle(float a)
    {
        transform.eulerAngles = new Vector3(0, 0, a);
        angle = a;
    }

    /// <summary>
    /// Updates the base as well, so the doubling on descent uses the new value.
    /// </summary>
    public void SetGravity(float grav)
    {
        gravity = grav;
        gravityOrig = grav;
    }

    public void SetSprite(Sprite sprite)
    {
        render.sprite = sprite;
    }

    public void SetGlitchOnEnd()
    {
        glitchOnEnd = true;
    }

    public void SetColor(Color c)
    {
        render.color = c;
    }

    public void SetFade(float step)
    {
        fade = true;
        fadeStep = step;
    }
}
