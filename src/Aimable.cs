/*
 * Abstract Hurtable exposing an aim position and priority plus the hooks for checking, performing
 * and placing a grab and pickup.
 */
using UnityEngine;

public abstract class Aimable : Hurtable
{
    public abstract Vector2 GetAimPos();
    public abstract int GetAimPriority();

    public abstract bool Grab(GrabChain chain);

    public abstract void SetGrabPos(Vector2 p);

    public abstract void OnPickup(PlayerBase playable);

    public abstract bool CanGrab(out bool dieOnGrab);
}
