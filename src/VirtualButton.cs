/*
 * Turns an on-screen sprite into a touch button. Each frame it checks whether the touch point is
 * within the anchor-scaled radius, sends a press to TouchControlManager when a hold starts inside,
 * and sends a release when the hold ends or the touch slides out. Hover makes the button grow, and
 * `show` fades it between 20% and full opacity.
 */
using UnityEngine;

public class VirtualButton : MonoBehaviour
{
    [SerializeField]
    TouchControlManager touch;

    [SerializeField]
    VirtualButtonType btnType;

    [SerializeField]
    float touchRadius;

    [SerializeField]
    HUDAnchor anchor;

    [SerializeField]
    SpriteRenderer render;

    public bool show;
    public float showFactor;

    /// <summary>
    /// True between the press and release sent to TouchControlManager. It keeps press and release
    /// calls paired.
    /// </summary>
    bool held;
    Bounce bounce;

    bool hover;
    float hoverFactor;

    Vector2 pos;

    // Start is called before the first frame update
    void Awake()
    {
        bounce = new Bounce();
        pos = transform.localPosition;

        // Update repaints only when showFactor changes, so a button that starts hidden needs its
        // faint alpha set here.
        if (!show)
        {
            float alpha = 0.2f + 0.8f * Tween.EaseOut(showFactor);
            render.color = new Color(1f, 1f, 1f, alpha);
        }
    }

    // Update is called once per frame
    void Update()
    {
        hover = false;
        var t = touch.touchPosA;
        // Multiplying the radius by the anchor's ScaleFactor keeps the hit area matched to the
        // scaled HUD.
        if (Geom.Distance(transform.position, t) < touchRadius * anchor.ScaleFactor)
        {
            hover = true;
            if (touch.touchHoldB)
            {
                if (!held)
                {
                    held = true;
                    PressBtn();
                }
            }
            else
            {
                if (held)
                {
                    held = false;
                    ReleaseBtn();
                }
            }
        }
        else
        {
            // Releases when a held touch slides off, so the input does not stay pressed.
            if (held)
            {
                held = false;
                ReleaseBtn();
            }
        }


        if (hover)
            hoverFactor.Step(0.1f, 1f);
        else
            hoverFactor.Step(0.1f, 0f);

        // Grows up to 25% under the touch, multiplied by the bounce scale.
        float scale = 1f + 0.25f * Tween.EaseOut(hoverFactor);
        transform.localScale = new Vector3(scale, scale, 1f) * (Vector2)bounce.scale;

        var prevShowFactor = showFactor;
        if (show)
            showFactor.Step(0.1f, 1f);
        else
            showFactor.Step(0.1f, 0f);

        // Skips the colour write on frames where the fade did not move.
        if(prevShowFactor != showFactor)
        {
            float alpha = 0.2f + 0.8f * Tween.EaseOut(showFactor);
            render.color = new Color(1f, 1f, 1f, alpha);
        }


        bounce.Update();
    }


    /// <summary>
    /// Sends a press for the four listed button types. Any other type does nothing.
    /// </summary>
    void PressBtn()
    {
        switch (btnType)
        {
            case VirtualButtonType.Jump:
                touch.PushJump(true);
                break;
            case VirtualButtonType.Dodge:
                touch.PushDodge(true);
                break;
            case VirtualButtonType.Grab:
                touch.PushGrab(true);
                break;
            case VirtualButtonType.Power:
                touch.PushPower(true);
                break;
        }
    }

    void ReleaseBtn()
    {
        switch (btnType)
        {
            case VirtualButtonType.Jump:
                touch.PushJump(false);
                break;
            case VirtualButtonType.Dodge:
                touch.PushDodge(false);
                break;
            case VirtualButtonType.Grab:
                touch.PushGrab(false);
                break;
            case VirtualButtonType.Power:
                touch.PushPower(false);
                break;
        }
    }

    /// <summary>
    /// Bounces only on a hidden-to-shown change, so repeated SetShow(true) calls do not bounce
    /// again.
    /// </summary>
    public void SetShow(bool show)
    {
        bool wasShown = this.show;
        this.show = show;
        if (!wasShown)
        {
            if (show)
            {
                bounce.SetBounce(BounceType.MiniSoft);
            }
        }
    }
}
