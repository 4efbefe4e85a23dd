/*
 * Shows a glow that sits on a target object. Appear resets it to scale 5 and alpha 0, and Update
 * then eases it toward scale 2 and alpha 0.25 while copying the target's position. It deactivates
 * itself once the target is gone.
 */
using UnityEngine;

public class MinibossGlow : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;
    private GameObject follow;
    /// <summary>
    /// Starts at 1 so nothing animates until Appear sets it to 0; stepping 0.025 per frame makes
    /// the intro last 40 frames.
    /// </summary>
    float appearFactor = 1f;
    private void Start()
    {
    }

    public void SetOrder(int order)
    {
        render.sortingOrder = order;
    }

    private void Update()
    {
        if (appearFactor < 1f)
        {
            appearFactor.Step(0.025f, 1f);
            float size = 5f - 3f * Tween.EaseOut(appearFactor);
            render.transform.localScale = new Vector3(size, size, 1f);
            Color col = render.color;
            render.color = new Color(col.r, col.g, col.b, appearFactor * 0.25f);
        }

        // A destroyed Unity object compares equal to null here, so losing the target deactivates
        // the glow on the next frame.
        if (follow != null)
        {
            transform.position = follow.transform.position;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void Appear(GameObject follow)
    {
        gameObject.SetActive(true);
        appearFactor = 0f;
        this.follow = follow;
        transform.position = follow.transform.position;

        Color col = render.color;
        render.color = new Color(col.r, col.g, col.b, 0f);
      
        render.transform.localScale = new Vector3(5f, 5f, 1f);
    }
}
