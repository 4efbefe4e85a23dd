/*
 * Draws a boss health bar with two sprite renderers and slides it in or out. Each frame, Update
 * resizes the health sprite's width from hp/maxHP. While show and showFactor disagree, it also
 * animates position and scale. SetHPMax and SetHP only store values, and the bar reflects them on
 * the next Update. Show turns the renderers on. Hide lets the slide-out finish before turning them
 * off, while HideInstant turns them off at once.
 */
using UnityEngine.UI;
using UnityEngine;

public class BossHUD : MonoBehaviour
{
    public float maxHP = 100;
    public float hp = 100;

    public SpriteRenderer renderHP;
    public SpriteRenderer renderBar;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    bool show = false;
    float showFactor = 0;
    // Update is called once per frame
    void Update()
    {
        // The width scales linearly, so hp 50 of maxHP 200 gives factor 0.25 and a width of 0.25 ×
        // 5.67 = 1.4175.
        float factor = hp / maxHP;

        float maxWidth = 5.67f;
        float height = 0.18f;

        renderHP.size = new Vector2(factor*maxWidth, height);

        if (show)
        {
            if(showFactor < 1)
            {
                float posStart = 3;
                float posEnd = 1.76f;
                showFactor.Step(0.035f, 1);
                // Eases y between 3 at showFactor 0 (offscreen start) and 1.76 at showFactor 1
                // (resting spot).
                float posy = posStart + (posEnd - posStart) * Tween.EaseOut(showFactor);
                transform.localPosition = new Vector3(0, posy, 0);

                // Scale shrinks from 2 at showFactor 0 to 1 at showFactor 1, so 0.5 gives 1.5.
                float f = 2 - 1 * showFactor;
                transform.localScale = new Vector3(f, f, 1);
            }
        }
        else
        {
            if (showFactor > 0)
            {
                float posStart = 3;
                float posEnd = 1.76f;
                showFactor.Step(0.035f, 0);
                float posy = posStart + (posEnd - posStart) * Tween.EaseOut(showFactor);
                transform.localPosition = new Vector3(0, posy, 0);

                float f = 2 - 1 * showFactor;
                transform.localScale = new Vector3(f, f, 1);
                // The renderers are turned off only once the slide-out has fully finished.
                if (showFactor <= 0)
                {
                    renderHP.enabled = false;
                    renderBar.enabled = false;
                }
            }
        }
    }

    public void SetHPMax(int hpMax)
    {
        maxHP = hpMax;
    }
    public void SetHP(int hp)
    {
        this.hp = hp;
        // Negative values are stored as 0, so the bar width never goes below zero.
        if (this.hp < 0)
            this.hp = 0;
    }

    public void HideInstant()
    {
        show = false;
        renderHP.enabled = false;
        renderBar.enabled = false;
    }

    public void Hide()
    {
        show = false;
    }


    public void Show()
    {
        // While GameInfo.IsFilming is true, Show does nothing and the bar stays hidden.
        if (GameInfo.IsFilming)
            return;
        show = true;
        renderHP.enabled = true;
        renderBar.enabled = true;
        // The bar snaps to the start height only when fully hidden. A Show during a slide-out
        // reverses from the current spot instead.
        if(showFactor <=0)
        {
            transform.localPosition = new Vector3(0, 3, 0);
        }
    }
}
