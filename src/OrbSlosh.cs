/*
 * Plays a one-shot slosh that stretches the sprite vertically from zero, fades it over the second
 * half of its run, then destroys it.
 */
using UnityEngine;

public class OrbSlosh : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;

    float factor;
    float speedFactor;
    float scalefactor;

    private void Start()
    {
        // speedFactor in [1, 1.25] makes the run last 0.8 to 1 second.
        speedFactor = 1f + 0.25f.Random();
        scalefactor = 1f + 0.15f.Random();
        transform.localScale = new Vector3(0f, 0f);
    }

    private void Update()
    {
        factor += Time.deltaTime * speedFactor;
        if (factor >= 1f)
        {
            Destroy(gameObject);
            return;
        }

        transform.localScale = new Vector3(scalefactor, scalefactor * factor);
        // Alpha stays 1 until factor 0.5, then falls linearly; factor 0.75 gives 0.5.
        render.color = new Color(1f, 1f, 1f, 1f - factor.FindMidFactor(0.5f, 1f));
    }

    public void SetSprite(Sprite spr)
    {
        render.sprite = spr;
    }
}
