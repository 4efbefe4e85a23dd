/*
 * Extends the base player by keeping a grab point mirrored to match the sprite's facing. It also
 * uses its own focus calculation, which caps how high the focus follows and drops the gamepad
 * deadzone and start delay.
 */
using UnityEngine;

public class PlayerRalradex : PlayerBase
{
    public GameObject grabPoint;
    public bool isGrabbed;
    protected Vector3 grabOffset;
    protected Vector2 flyVelocity;
    protected int numjumps;

    public Otus otus;
    protected float rollSpeed;

    protected override void Awake()
    {
        base.Awake();
        // Awake caches the set local offset once; Update mirrors from this copy, so repeated flips
        // don't build up.
        grabOffset = grabPoint.transform.localPosition;
    }

    protected override void Update()
    {
        base.Update();

        // Example: an offset of (0.3, 0.1) with flipX set gives (-0.3, 0.1); z is reset to 0.
        grabPoint.transform.localPosition = new Vector3(render.flipX ? -grabOffset.x : grabOffset.x, grabOffset.y);
    }




    protected override void UpdateFocus()
    {
        Vector2 newTarget = focusPos;
        if (focusFactor < 1f)
        {
            if (pstate == PlayerState.Chain)
            {
                focusFactor = focusFactor.StepTowards(0.02f, 1f);
            }
            else
            {
                focusFactor = focusFactor.StepTowards(0.01f, 1f);
            }
        }
        float ease = Tween.EaseInOut(focusFactor);
        float yy = transform.position.y;
        // Player heights above 1 are capped, so at y 3 the focus blends toward y 1.
        if (yy > 1f)
        {
            yy = 1f;
        }
        focusPos.x = focusPosOrig.x + ((transform.position.x / 2f) - focusPosOrig.x) * ease;
        focusPos.y = focusPosOrig.y + (yy - focusPosOrig.y) * ease;


        if (controls.usingTouch)
        {
            if (manager.touch.touchHoldA)
            {
                float angle = manager.touch.aimAngle;
                float length = manager.touch.aimLength.Clamp(0f, focusMaxLength);
                newTarget = focusPos + Geom.ToVectorDeg(length, angle);
            }
            else
            {
                newTarget = focusPos;
            }
        }
        else if (controls.usingGamepad)
        {
            // The target moves twice the stick magnitude in the stick's direction on every frame
            // gamepad mode is on, with no deadzone, clamp or stage-time wait.
            float dir = Geom.Direction(Vector2.zero, controls.joyAim);
            newTarget = focusPos + Geom.ToVector(controls.joyAim.magnitude * 2f, dir);
        }
        else
        {
            Vector2 mousePos = controls.inputMousePos;

            float px = mousePos.x / Screen.width;
            float py = mousePos.y / Screen.height;

            float xx = (px * 2f) - 1f;
            float yy2 = (py * 2f) - 1f;
            xx = xx.Clamp(-1f, 1f);
            yy2 = yy2.Clamp(-1f, 1f);

            newTarget.x = focusPos.x + (focusMaxLength * Tween.EaseOut(xx));
            newTarget.y = focusPos.y + (focusMaxLength * Tween.EaseOut(yy2));
        }

        if (focusStep < 0.1f)
        {
            focusStep.Step(0.0025f, 0.1f);
        }
        // Move Focus Object to mouse pointer
        if (manager.DEBUGCenterFocus)
        {
            focus.SetFocusTarget(Vector2.zero, 0.1f);
            return;
        }
        if (canmove)
        {
            focus.SetFocusTarget(newTarget, focusStep);
        }

    }
}
