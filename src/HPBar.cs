/*
 * Shows a bar that becomes fully opaque whenever SetHPFactor reports a new health fraction, then
 * fades out. The HP sprite is resized at once, while the fill sprite follows after a short delay.
 * After two seconds of display, all four sprites share one fading alpha. Init must run before the
 * first Update, because Update reads its timing from the GameManager that Init stores.
 */
using UnityEngine;
using TMPro;

public class HPBar : MonoBehaviour
{
    [SerializeField] SpriteRenderer renderBar;
    [SerializeField] SpriteRenderer renderBack;
    [SerializeField] SpriteRenderer renderHPFill;
    [SerializeField] SpriteRenderer renderHP;
    float hpSize = 2.13f;
    float fillSize = 2.13f;

    GameManager manager;

    float fillDelay;
    float showDelay;
    float showFactor;

    void Start()
    {
    }


    void Update()
    {
        // fillDelay keeps counting below zero. Once it reaches zero, the fill width is eased every
        // frame with hpSize as its target, so the fill trails behind the HP sprite.
        fillDelay -= manager.deltatime;
        if (fillDelay<=0)
        {
            fillSize.Ease(0.05f * manager.tStep, hpSize);
            renderHPFill.size = new Vector2(fillSize, 0.15f);
        }


        // While showDelay is positive the bar stays fully opaque, and the fade below is skipped.
        if (showDelay > 0)
        {
            showDelay -= manager.deltatime;
            return;
        }

        if (showFactor>0)
        {
            // showFactor is stepped by a fixed 0.1 toward 0 on each frame. It is not scaled by
            // deltatime, so the fade lasts about ten frames.
            showFactor.Step(0.1f, 0);

            renderBack.color = new Color(1, 1, 1, showFactor);
            renderHP.color = new Color(1, 1, 1, showFactor);
            renderHPFill.color = new Color(1, 1, 1, showFactor);
            renderBar.color = new Color(1, 1, 1, showFactor);

        }
    }

    public void Init(GameManager manager)
    {
        this.manager = manager;

        renderBack.color = new Color(1, 1, 1, 0);
        renderBar.color = new Color(1,1,1,0);
        renderHP.color = new Color(1,1,1,0);
        renderHPFill.color = new Color(1,1,1,0);

    }

    public void SetHPFactor(float factor)
    {
        // A width of 2.13 is full health, so a factor of 0.5 gives a width of 1.065.
        hpSize = 2.13f * factor;
        renderHP.size = new Vector2(hpSize, 0.15f);

        fillDelay = 0.35f;
        showFactor = 1;
        showDelay = 2f;

        renderBack.color = new Color(1,1,1,1);
        renderBar.color = new Color(1, 1, 1, 1);
        renderHP.color = new Color(1, 1, 1, 1);
        renderHPFill.color = new Color(1, 1, 1, 1);

    }

    /// <summary>
    /// Cutting a pending delay to 0.001 lets the fade start on the next frame. When no delay is
    /// pending, the call does nothing.
    /// </summary>
    public void Hide()
    {
        if (showDelay>0)
        {
            showDelay = 0.001f;
        }
    }

    public void HideObject()
    {
        gameObject.SetActive(false);
    }

    public void ShowObject()
    {
        gameObject.SetActive(true);
    }

    public void HideInstant()
    {
        showDelay = 0;
        showFactor = 0;

        renderBack.color = new Color(1, 1, 1, 0);
        renderBar.color = new Color(1, 1, 1, 0);
        renderHP.color = new Color(1, 1, 1, 0);
        renderHPFill.color = new Color(1, 1, 1, 0);

    }


}
