/*
 * Sets a sprite's alpha each physics step to 0.5 plus half of an eased value of a counter that
 * grows by 0.0075 per step.
 */
using UnityEngine;
using Shapes;

public class MenuOrbLight : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;

    float factor = 0f;

    private void Start()
    {
    }

    void FixedUpdate()
    {
        factor += 0.0075f;

        float alpha = 0.5f + 0.5f * Tween.EaseInOut(factor);
        render.color = new Color(1f,1f,1f, alpha);
    }
}
