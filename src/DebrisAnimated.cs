/*
 * Drives an animated debris sprite. Launch sets its velocity and starts an Animator state at a
 * given normalized time; after that, each frame the piece moves, falls under a fixed default
 * gravity and turns by rotatespeed. Alpha starts dropping only after fadeDelay counts down. The
 * piece ends when it has faded out, when its life runs out or when it falls below y -10, and it is
 * deactivated if pooled and destroyed otherwise. Smoke puffs go through the GameManager only once
 * SetSmokes has armed them.
 */
using UnityEngine;

public class DebrisAnimated : MonoBehaviour
{
    float life = 2f;
    Vector2 velocity;
    Vector2 pos;
    float gravity;
    float timeTillSmoke = 0.2f;
    float timeTillSmokeInterval = 0.2f;
    float rotatespeed;
    float fadeDelay;
    float fadeStep;
    GameManager manager;
    [SerializeField] SpriteRenderer render;
    [SerializeField] Animator anim;
     bool isPooled;

    protected virtual void Awake()
    {
        DoReset();
    }

    protected virtual void Update()
    {
        float timeFactor = manager.GetTimeFactor();
        float dt = manager.tStep;

        // Position advances before gravity is applied, so the first frame uses the launch velocity
        // unchanged.
        pos.x += velocity.x * dt;
        pos.y += velocity.y * dt;
        transform.position = pos;
        velocity.y -= gravity * dt;
        transform.eulerAngles += new Vector3(0, 0, rotatespeed * dt);

        fadeDelay -= manager.deltatime;
        if (fadeDelay <= 0)
        {
            Color c = render.color;
            c.a.Step(fadeStep, 0f);
            render.color = new Color(c.r, c.g, c.b, c.a);
            if (c.a <= 0)
            {
                gameObject.SetActive(false);
            }
        }

        // Life runs on Time.deltaTime scaled by GetTimeFactor, while the fade delay counts down on
        // manager.deltatime.
        life -= Time.deltaTime * timeFactor;
        if (life <= 0 || pos.y < -10)
        {
            if (isPooled)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);

            }
        }

        if (numSmokes > 0)
        {
            timeTillSmoke -= Time.deltaTime * timeFactor;
            if (timeTillSmoke <= 0)
            {

                // Decremented before sizing, so with three puffs the sizes come from 2, 1 and 0
                // over a range of 0 to 3.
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

    public void Launch(GameManager manager, Vector2 velocity, string animID,float animTime = 0)
    {
        this.velocity = velocity;
        // Velocity and animation are set before DoReset, which leaves velocity alone but resets
        // gravity, fade, life, colour and rotation, so any other Set call must follow Launch.
        anim.Play(animID, 0, animTime);
        this.manager = manager;
        DoReset();
    }

    public void SetLife(float life)
    {
        this.life = life;
    }

    void DoReset()
    {
        gravity = 0.005f;
        fadeStep = 0.01f;
        fadeDelay = 10f;
        life = 3.0f;

        render.sortingOrder = 0;
        pos = transform.position;
        transform.eulerAngles = new Vector3(0, 0, NumExtensions.Random(360f));
        render.color = Color.white;
        render.flipX = NumExtensions.Chance(100);
        render.flipY = NumExtensions.Chance(100);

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

    /// <summary>
    /// Sets only the transform; later frames keep adding rotatespeed from this angle.
    /// </summary>
    public void SetAngle(float a)
    {
        transform.eulerAngles = new Vector3(0, 0, a);

    }

    public void SetGravity(float grav)
    {
        gravity = grav;
    }

    public void SetSprite(Sprite sprite)
    {
        render.sprite = sprite;
    }

    public void SetColor(Color c)
    {
        render.color = c;
    }

    /// <summary>
    /// Fading starts once fadeDelay has elapsed; alpha then moves by step each frame until it
    /// reaches zero and the piece is deactivated.
    /// </summary>
    public void SetFade(float fadeDelay, float step)
    {
        this.fadeDelay = fadeDelay;
        fadeStep = step;
    }
}
