/*
 * Bobs an object around its starting position; each frame, bobFactor advances by bobStep scaled to
 * 60 frames per second, and the offset is bobOffset minus twice bobOffset times the eased factor.
 */
using UnityEngine;

public class SwayMovement : MonoBehaviour
{
    [SerializeField]
    private Vector2 bobOffset;

    [SerializeField]
    private Vector2 bobFactor;

    [SerializeField]
    private Vector2 bobStep;

	private Vector3 pos;

	void Start()
    {
        pos = this.transform.position;
	}

	void Update()
    {
        bobFactor.x += bobStep.x * Time.deltaTime * 60f;
        bobFactor.y += bobStep.y * Time.deltaTime * 60f;
        float x = bobOffset.x - bobOffset.x * 2f * Tween.EaseInOut(bobFactor.x);
        float y = bobOffset.y - bobOffset.y * 2f * Tween.EaseInOut(bobFactor.y);
        this.transform.position = pos + new Vector3(x, y, 0f);
	}
}
