/*
 * Displays a shield bubble. It plays named animations for idle, hit, burst and recover, tints by
 * level through a hue-shift material, and squashes through an owned Bounce that is written to
 * localScale every frame. Hit and HitBounce share one cooldown, so contacts that arrive while it
 * runs are rejected.
 */
using UnityEngine;

public class BubbleShield : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;
    [SerializeField] Animator anim;
    Bounce bounce;
    /// <summary>
    /// Cooldown in seconds, counted down with Time.deltaTime. Hit sets it to 0.2 and HitBounce to
    /// 0.1, and either one returns false while it is above zero. For example, a HitBounce 0.1
    /// seconds after a Hit is refused.
    /// </summary>
    float hitDelay;

    public int lvl;

    [SerializeField] Material materialHue;

    private void Awake()
    {
        bounce = new Bounce();
    }

    private void Update()
    {
        hitDelay -= Time.deltaTime;
        bounce.Update();
        // Scale is overwritten every frame, so any other change to localScale is lost.
        transform.localScale = bounce.scale;
    }

    public void UpgradeShield(int lvl)
    {
        this.lvl = lvl;
        render.material = materialHue;
        AdjustShieldColor();
    }

    public void DowngradeShield(int lvl)
    {
        this.lvl = lvl;
        render.material = materialHue;
        AdjustShieldColor();
    }

    private void AdjustShieldColor()
    {
        // Levels 0 to 3 set hue shifts of 0, 0.6, 0.5 and 0.4. Any other level leaves the current
        // adjustment in place.
        switch (lvl)
        {
            case 0:
                render.material.SetVector("_HSVAAdjust", new Vector4(0, 0, 0, 0));
                break;
            case 1:
                render.material.SetVector("_HSVAAdjust", new Vector4(0.6f, 0, 0, 0));
                break;
            case 2:
                render.material.SetVector("_HSVAAdjust", new Vector4(0.5f, 0, 0, 0));
                break;
            case 3:
                render.material.SetVector("_HSVAAdjust", new Vector4(0.4f, 0, 0, 0));
                break;
            default:
                break;
        }
    }

    public void Burst()
    {
        anim.Play("bubble_burst",0,0f);
        SetAlpha(1);
    }

    public void Hide()
    {
        render.enabled = false;
    }
    public void Appear()
    {
        anim.Play("bubble_idle");
        render.enabled = true;
    }

    public bool Hit()
    {
        if (hitDelay <= 0)
        {
            anim.Play("bubble_hit",0,0f);
            hitDelay = 0.2f;
            return true;
        }
        return false;
    }

    public bool HitBounce()
    {
        if (hitDelay <= 0)
        {
            bounce.BounceMiniSoft();
            hitDelay = 0.1f;
            return true;
        }
        return false;
    }

    public void SetBounce(BounceType bounceType)
    {
        bounce.SetBounce(bounceType);
    }

    public void PlayHitAnim()
    {
        anim.Play("bubble_hit",0,0f);
    }

    public void Recover()
    {
        anim.Play("bubble_recover",0,0f);
        render.enabled = true;
        SetAlpha(1);
    }

    public void SetAlpha(float alpha)
    {
        render.color = new Color(1, 1, 1, alpha);
    }

    public void Flip(bool flip)
    {
        render.flipX = flip;
    }
}
