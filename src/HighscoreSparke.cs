/*
 * A sparkle that fades in, vanishes and reappears at a random spot near where it started, over and
 * over.
 */
using UnityEngine;

public class HighscoreSparke : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer render;

    [SerializeField]
    private float appearFactor;

    Vector2 pos;
    

    // Start is called before the first frame update
    void Start()
    {
        pos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // Advances per frame, not per second. After the negative reset at 2, the sparkle stays
        // invisible until the factor climbs back past 0.
        appearFactor += 0.015f + NumExtensions.Random(0.015f);

        if (appearFactor >= 0 && appearFactor < 2)
        {
            render.color = new Color(1, 1, 1, Tween.EaseOut(appearFactor));
        }

        if(appearFactor >= 2)
        {
            transform.localPosition = new Vector3(pos.x + NumExtensions.Slingr(0.2f), pos.y + NumExtensions.Slingr(0.1f));
            render.color = new Color(1, 1, 1, 0);
            appearFactor = -(0.2f + NumExtensions.Random(0.2f));
        }
    }
}
