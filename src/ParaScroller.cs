/*
 * Runs parallax plus a wrapping drift in PostUpdate, which is driven by the manager rather than by
 * Unity's LateUpdate.
 */
using UnityEngine;

public class ParaScroller : PostCamObject
{
	private Vector2 pos;

	private Vector2 offset;

	[SerializeField]
	private Vector2 velocity;

	[SerializeField]
	private Vector2 scroll;

	[SerializeField]
	private Vector2 size;

	private void Start()
	{
		pos = base.transform.localPosition;
	}

	public override void PostUpdate(GameManager manager)
	{
		Vector3 position = Camera.main.transform.position;
		// This uses the camera's absolute position rather than its travel since Start. Scroll 1
		// therefore holds the layer at pos, and scroll 0 carries it fully with the camera.
		float x = pos.x + position.x - position.x * scroll.x;
		float y = pos.y + position.y - position.y * scroll.y;
		// The drift is scaled by the manager's tStep, so it slows or stops with game time. It then
		// wraps by size in the same way as ParaMoveMenuScroller.
		offset += velocity * manager.tStep;
		if (velocity.x < 0f)
		{
			if (offset.x < (0f - size.x))
			{
				offset.x += size.x;
			}
		}
		else if (offset.x > size.x)
		{
			offset.x -= size.x;
		}
		if (velocity.y < 0f)
		{
			if (offset.y < (0f - size.y))
			{
				offset.y += size.y;
			}
		}
		else if (offset.y > size.y)
		{
			offset.y -= size.y;
		}
		base.transform.position = new Vector3(x + offset.x, y + offset.y);
	}
}
