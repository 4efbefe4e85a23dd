using UnityEngine;

/// <summary>
/// The player's aim lock. Disengaging keeps the target's last position, so the next automatic
/// pick can start from there; x <= -100 means no position is kept.
/// </summary>
public class AutoAim : MonoBehaviour
{
    Aimable target;
    Vector2 lastAutoAimPos = new Vector2(-1000f, -1000f);

    public void SetAim(Aimable target)
    {
        this.target = target;
    }

    /// <summary>
    /// A target that is gone, inactive or can no longer be shot drops the lock.
    /// </summary>
    public Aimable GetTarget()
    {
        if (target != null && (!target.gameObject.activeInHierarchy || target.GetAimPriority() <= -100000))
        {
            Disengage();
        }
        return target;
    }

    public void Disengage()
    {
        if (target != null)
        {
            lastAutoAimPos = target.GetAimPos();
        }
        target = null;
    }

    public Vector2 GetLastAutoAimPos()
    {
        return lastAutoAimPos;
    }

    public void ResetLastAutoAimPos()
    {
        lastAutoAimPos = new Vector2(-1000f, -1000f);
    }
}
