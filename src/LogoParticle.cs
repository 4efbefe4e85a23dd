/*
 * A pooled logo particle that rises at a random speed and fades out, then deactivates itself so
 * Logo can take it back into its pool.
 */
using TMPro;
using UnityEngine;

public class LogoParticle : Actor
{
    private float vspeed;
    private float alpha;

    [SerializeField]
    private SpriteRenderer render;

    public override void Awake()
    {
        base.Awake();
        // Starts inactive, so Logo's pool holds only idle particles until Reset activates one.
        gameObject.SetActive(false);
    }

    public void Reset(Vector2 pos, Sprite sprite)
    {
        gameObject.SetActive(true);

        this.pos = pos;
        render.sprite = sprite;

        alpha = Random.Range(0.75f, 1f);
        vspeed = Random.Range(0.005f, 0.0075f);
        float scale = Random.Range(1f, 4f);        
        transform.localScale = new Vector3(scale, scale, 1);
    }

    void FixedUpdate()
    {
        pos.y += vspeed;
        UpdatePosition();

        // Starting alpha is 0.75 to 1 and drops 0.0035 per fixed tick, so a particle lives about
        // 214 to 286 ticks.
        alpha -= 0.0035f;
        render.color = new Color(1f, 1f, 1f, alpha);

        if(alpha <= 0f)
        {
            gameObject.SetActive(false);
        }
    }

    public override void UpdatePosition()
    {
        transform.localPosition = pos + offset;
    }
}
