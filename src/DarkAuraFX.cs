/*
 * Drives a fading aura sprite from its animation: Awake starts animID at animStartTime fully
 * transparent, Burst resets alphaFactor to 1 and plays one of two burst clips, and Update takes
 * the alpha from the clip's normalized time.
 */
using UnityEngine;

public class DarkAuraFX : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;
    [SerializeField] Animator anim;
    [SerializeField] string animID;
    [SerializeField] float animStartTime;

    public float alphaFactor;
    void Awake()
    {
        anim.Play(animID, 0, animStartTime);
        render.color = new Color(1, 1, 1, 0);
    }

    void Update()
    {
        float animTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
        // The last 5% of the clip is forced invisible.
        if(animTime > 0.95f)
        {
            render.color = new Color(1, 1, 1, 0);
        }
        else
        {
            float factor = animTime.FindMidFactor(0, 0.5f);
            render.color = new Color(1, 1, 1, factor * alphaFactor);
        }
    }

    public void Burst(bool flipflop)
    {
        alphaFactor = 1;
        if(flipflop == true)
        {
            anim.Play("darkBurstB", 0, 0);
        }
        else
        {
            anim.Play("darkBurstA", 0, 0);
        }
    }
    void Hide()
    {
        gameObject.SetActive(false);
    }
}
