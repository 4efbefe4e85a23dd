/*
 * Angle and vector helpers. They give the direction between points via Atan2 in radians or
 * degrees, distances, and length-plus-angle to vector conversion. They also wrap angles into (-π,
 * π] and give the signed shortest difference between two degree angles.
 */
using UnityEngine;

public static class Geom
{
	public static float DegAngle(float x1, float y1, float x2, float y2)
	{
		// 57.29578 is 180/π, so the result is Atan2's (-π, π] range in degrees.
		return 57.29578f * Geom.Direction(x1, y1, x2, y2);
	}

	public static float DegAngle(this Vector2 a, Vector2 b)
	{
		return 57.29578f * Geom.Direction(a, b);
	}

	public static float Direction(float x1, float y1, float x2, float y2)
	{
		return Mathf.Atan2(y2 - y1, x2 - x1);
	}

	public static float Direction(Vector2 a, Vector2 b)
	{
		return Mathf.Atan2(b.y - a.y, b.x - a.x);
	}

	public static float DistanceTo(this Vector2 a, Vector2 b)
	{
		return Geom.Distance(a, b);
	}

	public static float Distance(float a, float b)
	{
		return Mathf.Abs(a - b);
	}

	public static float Distance(Vector2 a, Vector2 b)
	{
		return Vector2.Distance(a, b);
	}

	public static float DistanceV3(Vector3 a, Vector3 b)
	{
		return Vector3.Distance(a, b);
	}

	public static float Distance(float ax, float ay, float bx, float by)
	{
		return Vector2.Distance(new Vector2(ax, ay), new Vector2(bx, by));
	}

	/// <summary>
	/// Takes radians; ToVectorDeg takes degrees.
	/// </summary>
	public static Vector2 ToVector(this float length, float angle)
	{
		return new Vector2(Mathf.Cos(angle) * length, Mathf.Sin(angle) * length);
	}

	public static Vector3 ToVector3(float length, float angle, float z = 0f)
	{
		Vector2 direction = Geom.ToVector(length, angle);
		return new Vector3(direction.x, direction.y, z);
	}

	public static Vector3 ToVector3Deg(float length, float angle, float z = 0f)
	{
		Vector2 direction = Geom.ToVectorDeg(length, angle);
		return new Vector3(direction.x, direction.y, z);
	}

	public static Vector2 ToVectorDeg(this float length, float angleDeg)
	{
		float radians = angleDeg * 0.017453292f;
		return new Vector2(Mathf.Cos(radians) * length, Mathf.Sin(radians) * length);
	}

	public static float WrapAngle(float angle)
	{
		// In-range angles return unchanged. Otherwise % keeps the sign: 4 becomes 4 − 2π ≈ −2.283,
		// and −7 becomes ≈ −0.717.
		if (angle > -3.1415927f && angle <= 3.1415927f)
		{
			return angle;
		}
		angle %= 6.2831855f;
		if (angle <= -3.1415927f)
		{
			return angle + 6.2831855f;
		}
		if (angle > 3.1415927f)
		{
			return angle - 6.2831855f;
		}
		return angle;
	}

	public static float WrapAngleDeg(float a)
	{
		// Same wrap in degrees by way of radians: 270 becomes 4.712 rad, then −1.571, and returns
		// −90.
		float radians = a * 0.017453292f;
		if (radians > -3.1415927f && radians <= 3.1415927f)
		{
			return radians * 57.29578f;
		}
		radians %= 6.2831855f;
		if (radians <= -3.1415927f)
		{
			return (radians + 6.2831855f) * 57.29578f;
		}
		if (radians > 3.1415927f)
		{
			return (radians - 6.2831855f) * 57.29578f;
		}
		return radians * 57.29578f;
	}

	public static float DirectionDistance(float angleA, float angleB)
	{
		float wrappedA = Geom.WrapAngle(angleA * 0.017453292f);
		float delta = Geom.WrapAngle(angleB * 0.017453292f) - wrappedA;
		float bestDistance = 12.566371f;
		float bestTurns = 0f;
		// Tries the wrapped difference shifted by −2π, 0 and +2π and keeps the smallest magnitude.
		// With A = 170 and B = −170, the raw −340° becomes 20°.
		for (int i = -1; i < 2; i++)
		{
			float distance = NumExtensions.Abs(delta + i * 6.2831855f);
			if (distance < bestDistance)
			{
				bestTurns = i;
				bestDistance = distance;
			}
		}
		return (delta + bestTurns * 6.2831855f) * 57.29578f;
	}
}
