/*
 * Swings an object back and forth along a fixed direction from its start position in time with the
 * game beat, after an optional delay counted in scaled time.
 */
using UnityEngine;

public class RockHead : MonoBehaviour
{
    public GameManager manager;
    [SerializeField] private float rockLength, rockDirection;
    [SerializeField] private bool reverse;
    [SerializeField] private float moveDelay;
    private Vector2 pos;

    private void Start()
    {
        pos = transform.localPosition;
    }

    private void Update()
    {
        if (moveDelay > 0f)
        {
            moveDelay -= Time.deltaTime * manager.GetTimeFactor();
            return;
        }
        float length = 0f;
        if (reverse)
        {
            // The offset here is rockLength*(1-e) versus rockLength*e below. With rockLength 2 and
            // an eased beat of 0.25 it sits at 1.5 instead of 0.5.
            length = rockLength + (0f - rockLength) * Tween.EaseInOut(manager.BeatFactor);
        }
        else
        {
            length = 0f + (rockLength - 0f) * Tween.EaseInOut(manager.BeatFactor);
        }
        transform.localPosition = pos + Geom.ToVectorDeg(length, rockDirection);

    }

}
