/*
 * A shard of breaking glass with its own simple physics. Awake randomises its look, spin, launch
 * speed, gravity, fade delay and floor height. Update integrates in 60-per-second steps, bounces
 * the shard off a floor until it settles, then fades it out and destroys it.
 */
using UnityEngine;

public class GlassPiece : MonoBehaviour
{
    public Sprite[] sprites;
    public SpriteRenderer render;
    [HideInInspector]
    public Vector2 pos, velocity;

    float gravity;
    float gravityOrig;

    bool fade;
    float alpha = 1;
    float fadeDelay;

    float rotspeed;
    bool isOutside;

    float floorOffset;

    public bool NoCollision;

    private void Awake()
    {
        pos = transform.position;

        render.sprite = sprites.RandomItem();

        transform.localEulerAngles = new Vector3(0, 0, NumExtensions.Random(360f));
        velocity.y = NumExtensions.Random(0.01f);
        velocity.x = 0.06f + NumExtensions.Random(0.05f);

        gravity = 0.002f + NumExtensions.Random(0.001f);
        gravityOrig = gravity;

        fadeDelay = 240f + NumExtensions.Random(120f);

        float scaleFactor = 0.3f + NumExtensions.Random(0.2f);

        transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

        rotspeed = NumExtensions.Slingr(6f);

        floorOffset = -NumExtensions.Random(0.06f);

        // Shards with the deeper floor are drawn in front of the shallower ones.
        if(floorOffset < -0.03f)
        {
            render.sortingOrder = 50;
        }
        else
        {
            render.sortingOrder = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        float tStep = Time.deltaTime * 60;

        fadeDelay -= 1 * tStep;
        if(fadeDelay <= 0)
        {
            fade = true;
        }

        velocity.y -= gravity * tStep;
        // Gravity doubles once the shard starts falling, so the drop is quicker than the rise.
        if(velocity.y < 0)
        {
            gravity = gravityOrig * 2;
        }
        transform.localEulerAngles += new Vector3(0, 0, rotspeed * tStep);

        pos += velocity * tStep;

        if (!NoCollision && pos.y < -0.71f + floorOffset && !isOutside)
        {
            // Past x = ±3 there is no floor: the shard is flagged and falls on without further
            // bounces.
            if (pos.x < -3f || pos.x > 3f)
            {
                isOutside = true;
            }
            else
            {
                // Each bounce halves vertical speed. For example, landing at -0.008 leaves 0.004,
                // which is below 0.005, so the shard settles.
                velocity.y = -velocity.y * 0.5f;
                velocity.x = velocity.x * 0.75f;
                rotspeed = (velocity.x / 100) * 2;

                if (NumExtensions.Abs(velocity.y) < 0.005f)
                {
                    velocity.y = 0;
                    gravity = 0;
                    fade = true;
                    rotspeed = 0;
                }
            }
            

        }

        if (fade)
        {
            // Alpha drops 0.01 per 60-per-second step, so it takes about 100 steps to go from full
            // to gone.
            alpha -= 0.01f * tStep;
            render.color = new Color(1, 1, 1, alpha);

            if(alpha <= 0)
            {
                Destroy(gameObject);
            }
        }

        transform.position = pos;
    }
}
