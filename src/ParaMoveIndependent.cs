using UnityEngine;

/// <summary>
/// Standalone parallax that does not register with the game manager; cam must be assigned in the
/// inspector.
/// </summary>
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
		Vector2 vector = cam.transform.position.XY() - origCamPos;
		// Same rule as ParaMove: scroll 1 stays fixed in the world, 0 follows the camera.
		float x = pos.x + vector.x - vector.x * scroll.x;
		float y = pos.y + vector.y - vector.y * scroll.y;
		base.transform.position = new Vector3(x, y, 0f);
	}
}
