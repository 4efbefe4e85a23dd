/*
 * Follows the background like ParaMoveMenu and adds a constant drift that wraps by size, so a
 * tiled image can scroll endlessly.
 */
using UnityEngine;

public class ParaMoveMenuScroller : MonoBehaviour
{
	[SerializeField]
	private GameObject bg;

	[SerializeField]
	private float scroll;

	private Vector2 origPos;

	private Vector2 offset;

	[SerializeField]
	private Vector2 velocity;

	[SerializeField]
	private Vector2 size;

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
		// Velocity is in units per 60 fps frame; multiplying by deltaTime × 60 keeps the speed the
		// same at any frame rate.
		offset += velocity * Time.deltaTime * 60f;
		// At most one size is wrapped per frame and axis. For example, size.x 10 with the offset
		// at −10.3 gives −0.3. The check follows the sign of velocity, so a zero velocity uses the
		// positive branch.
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
		base.transform.localPosition = new Vector3(x2 + offset.x, y2 + offset.y);
	}
}
