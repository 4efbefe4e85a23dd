/*
 * Moves an object along a curved path around its parent's origin. Init must run first: it records
 * the object's distance and angle and rolls an end fraction of 0.5 to 1 and a twist of 45 to 225
 * degrees. UpdatePos then sets position and scale from a progress value.
 */
using System;
using UnityEngine;

public class SpaceEmerge : MonoBehaviour
{
	private void Start()
	{
	}

	public void Init()
	{
		this.endLengthFactor = 0.5f + 0.5f.Random();
		this.dirBonus = 45f + 180f.Random();
		this.length = ((Vector2)base.transform.localPosition).DistanceTo(Vector2.zero);
		this.direction = ((Vector2)base.transform.localPosition).DegAngle(Vector2.zero);
	}

	public void UpdatePos(float emergeFactor)
	{
		// emergeFactor runs from 0 to 1; at 1, d equals endLengthFactor and the swirl offset ends at
		// dirBonus times (1 - endLengthFactor).
		float eased = Tween.EaseOut(emergeFactor);
		float d = emergeFactor + (this.endLengthFactor - emergeFactor) * eased;
		base.transform.localPosition = (Vector3)Geom.ToVectorDeg(this.length * d, this.direction + this.dirBonus * (1f - d));
		// Scale tracks d, so d 0.5 gives 0.875 and d 1 gives full size.
		float scale = 0.75f + 0.25f * d;
		base.transform.localScale = new Vector3(scale, scale, 1f);
	}

	private float length;

	private float direction;

	private float endLengthFactor;

	private float dirBonus;
}
