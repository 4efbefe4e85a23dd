/*
 * Cape piece thrown up at 35 degrees and pulled down a little each frame. After half a second it
 * loses 0.025 alpha per frame and is destroyed about 40 frames later. Motion and fade are per
 * frame, not time-scaled.
 */
using UnityEngine;
public class SamuraiCape : MonoBehaviour
{
    [SerializeField] private SpriteRenderer render;
    private float fadedelay = 0.5f;
    private Vector2 velocity;
    private float alpha = 1f;

    private void Start()
    {
        velocity = Geom.ToVectorDeg(0.045f, 35f);
    }

    private void Update()
    {
        velocity.y -= 0.00075f;
        transform.position += velocity.XYZ(0f);

        fadedelay -= Time.deltaTime;

        if (fadedelay <= 0f)
        {
            alpha -= 0.025f;
            if (alpha <= 0f)
            {
                Destroy(gameObject);
            }
            render.color = new Color(1f, 1f, 1f, alpha);
        }
    }
}
