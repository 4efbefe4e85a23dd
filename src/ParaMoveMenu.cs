/*
 * Offsets this object from its starting position by the background's local position times scroll.
 * For example, scroll 0.5 with the background at (4, 0) gives origPos + (2, 0).
 */
using UnityEngine;

public class ParaMoveMenu : MonoBehaviour
{
	[SerializeField]
	private GameObject bg;

	[SerializeField]
	private float scroll;

	private Vector2 origPos;

	protected virtual void Awake()
	{
		origPos = base.transform.position;
	}

	private void Start()
	{
	}

	protected virtual void LateUpdate()
	{
		float x = bg.transform.localPosition.x;
		float y = bg.transform.localPosition.y;
		float x2 = origPos.x + x * scroll;
		float y2 = origPos.y + y * scroll;
		base.transform.localPosition = new Vector3(x2, y2, 0f);
	}
}
