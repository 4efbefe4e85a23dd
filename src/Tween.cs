/*
 * Easing curves that map a 0 to 1 progress factor onto a shaped 0 to 1 value, plus helpers that
 * interpolate between two values along the ease-out curve.
 */
using UnityEngine;

public static class Tween
{
    public static float EaseOut(this float factor)
    {
        return Mathf.Sin(factor * Mathf.PI / 2);
    }

    public static float EaseIn(this float factor)
    {
        // Equals 1 minus cos(f·π/2): slow start, fast finish.
        return Mathf.Sin(Mathf.PI * 3 / 2 + factor * Mathf.PI / 2) + 1f;
    }

    public static float EaseInOut(this float factor)
    {
        // Equals (1 − cos(f·π))/2: slow at both ends, 0.5 at the midpoint.
        return (Mathf.Sin(Mathf.PI * 3 / 2 + factor * Mathf.PI) + 1f) / 2f;
    }

    public static float PopOut(float factor)
    {
        // Overshoots: peaks at 1.2 near factor 0.73 and ends near 1.01.
        return Mathf.Sin(factor * 2.14f) * 1.2f;
    }

}

public static class TweenPos
{
    public static Vector2 EaseOut(Vector2 start, Vector2 end, float factor)
    {
        float f = Mathf.Sin(factor * Mathf.PI / 2);
        Vector2 result = new Vector2();
        result.x = start.x + (end.x - start.x) * f;
        result.y = start.y + (end.y - start.y) * f;
        return result;
    }

    public static float EaseOut(float start, float end, float factor)
    {
        float f = Mathf.Sin(factor * Mathf.PI / 2);
        float result = start + (end - start) * f;
        return result;
    }
}
