/*
 * Applies the same parallax formula as ParaMove, using a per-axis scroll vector against the camera
 * travel since Start. It always updates itself in LateUpdate, and cam must be assigned in the
 * inspector.
 */
using UnityEngine;

public class ParaMoveIndependent : MonoBehaviour
{
	[SerializeField]
	private Vector2 scroll;

	[SerializeField]
	private Camera cam;

	private Vector2 pos;

	private Vector2 origCamPos;

	protected void Start()
	{
		pos = base.transform.position;
		origCamPos = cam.transform.position;
	}

	private void LateUpdate()
	{
		Vector2 camOffset = cam.transform.position.XY() - origCamPos;
		float x = pos.x + camOffset.x - camOffset.x * scroll.x;
		float y = pos.y + camOffset.y - camOffset.y * scroll.y;
		base.transform.position = new Vector3(x, y, 0f);
	}
}
