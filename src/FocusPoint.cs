/*
 * Drives the camera position. On each unpaused frame it eases a focus point toward a clamped
 * target, then adds two shake offsets, a decaying rumble, a fixed offset and an eased nudge, and
 * writes the result to manager.camPos. Shake and nudge requests arrive through the public setters.
 * The shake helpers are created in Start, so they exist only after the object has started.
 */
using UnityEngine;

public class FocusPoint : MonoBehaviour
{
    public GameManager manager;
    public LevelManagerBase level;
    ShakeUnscaled shake;
    WildShake wildshake;
    public Vector2 focusPosTarget;
    public Vector2 focusPos;
    public Vector2 focusOffset;
    Vector2 focusNudge;
    Vector2 focusNudgeTarget;
    public float focusPerStep = 0.1f;
    public bool enable = true;
    public float minX = -100;
    public float maxX=100;
    public float minY= -100;
    public float maxY= 100;
    /// <summary>
    /// Decays toward 0 on each unpaused full-speed frame, so setting it adds a rumble that fades
    /// out.
    /// </summary>
    public float rumbleAmount = 0;


    Vector2 pos;

    private void Start()
    {
        shake = new ShakeUnscaled();
        wildshake = new WildShake();
        pos = transform.position;
    }

    /// <summary>
    /// Ignored entirely when screenshake is disabled in GameInfo, so no shake is queued to appear
    /// later.
    /// </summary>
    public void SetShake(float x = 0, float y = 0, bool randomize = true, float xPerStep = 0.01f, float yPerStep = 0.01f)
    {
        if (GameInfo.EnableScreenshake)
        {
            shake.SetShake(x, y, randomize, xPerStep, yPerStep);
        }
    }
    public void WildShake(float length, float decay = 0.01f, int interval = 3)
    {
        if (GameInfo.EnableScreenshake)
        {
            wildshake.SetShake(length, decay, interval);
        }
    }
    bool locked;
    private void Update()
    {
        // Returning while paused also freezes both shake objects, because their Update calls come
        // after this check.
        if (manager.IsPause) { return; }
        float timefactor = manager.GetTimeFactor() * Time.timeScale;
        shake.Update();
        wildshake.Update();
        if (enable)
        {
            // The easing is scaled by manager.deltastepUnscaled rather than by timefactor, so
            // follow speed does not change with the time factor.
            focusPos = focusPos.EaseTowards(focusPerStep * manager.deltastepUnscaled,focusPosTarget);
            pos = new Vector3(focusPos.x, focusPos.y, -10);
            focusNudge.x.Ease(0.05f * manager.deltastepUnscaled, focusNudgeTarget.x);
            focusNudge.y.Ease(0.05f * manager.deltastepUnscaled, focusNudgeTarget.y);
            transform.position = pos;
            Vector2 rumbleOffset = Vector2.zero;
            if (GameInfo.EnableScreenshake)
            {
                // Rumble decays and applies only near full speed. During slowdown rumbleAmount
                // keeps its value and adds no offset.
                if (timefactor >= 0.99f)
                {
                    rumbleAmount.Step(0.0025f * manager.deltastepUnscaled, 0);
                    rumbleOffset = new Vector2(rumbleAmount.Slingr(), rumbleAmount.Slingr());
                }
            }else
            {
                rumbleAmount = 0;
            }
            // When locked, the eased focus position is left out and the camera sits at the summed
            // offsets around the origin. Otherwise the offsets are added to the transform
            // position.
            if (locked)
            {
                manager.camPos = new Vector3(shake.offset.x + wildshake.offset.x + rumbleOffset.x + focusOffset.x+focusNudge.x, shake.offset.y + rumbleOffset.y + focusOffset.y+wildshake.offset.y + focusNudge.y, -10);
            }
            else
            {
                manager.camPos = transform.position + new Vector3(wildshake.offset.x + shake.offset.x + rumbleOffset.x + focusOffset.x + focusNudge.x, shake.offset.y + rumbleOffset.y + focusOffset.y + wildshake.offset.y + focusNudge.y, -10);
            }
        }
    }

    public void SetFocusNudge(Vector2 nudge)
    {
        focusNudgeTarget = nudge;
    }

    public void SetFocusNudge(float x, float y)
    {
        focusNudgeTarget.x = x;
        focusNudgeTarget.y = y;
    }

    public void ResetFocusNudge()
    {
        focusNudgeTarget = Vector2.zero;
    }

    /// <summary>
    /// Also replaces focusPerStep, so leaving out the argument resets the easing speed to 0.1.
    /// Example: with the default bounds, a target of (150, -20) is clamped to (100, -20).
    /// </summary>
    public void SetFocusTarget(Vector2 p, float focusPerStep = 0.1f)
    {
        this.focusPerStep = focusPerStep;
        focusPosTarget = p;
        focusPosTarget.x = focusPosTarget.x.Clamp(minX, maxX);
        focusPosTarget.y = focusPosTarget.y.Clamp(minY, maxY);
    }

    public void SetEnable(bool e)
    {
        enable = e;
    }

    public void ToggleLock()
    {
        locked = !locked;
    }
    
}
