/*
 * Spawns the snowflakes once and drives the shared wind they read. Each frame it sets the wrap
 * borders from the camera position plus fixed offsets, picks new wind targets when a random delay
 * expires, eases angle and speed toward them and publishes windVelocity, which every SnowParticle
 * adds to its position.
 */
using UnityEngine;

public class SnowManager : MonoBehaviour {

	[SerializeField] GameManager manager = null;
	float windSpeed = 0f;
	float windAngle = 0f;
	float windDelay = 0f;
	float windSpeedTarget = 0f;
	float windAngleTarget = 0f;
	[SerializeField] bool blowRight = true;
	[SerializeField] float windSpeedFactor = 1f;
	public Vector2 windVelocity;
	[SerializeField] float minX = 0f;
	[SerializeField] float maxX = 0f;
	[SerializeField] float minY = 0f;
	[SerializeField] float maxY = 0f;
	[HideInInspector] public float borderL;
	[HideInInspector] public float borderR;
	[HideInInspector] public float borderT;
	[HideInInspector] public float borderB;
	[SerializeField] SnowParticle PreSnowflakeFront = null;
	[SerializeField] SnowParticle PreSnowflakeBack = null;
	[SerializeField] SnowParticle PreSnowflakeFrontOfWater = null;
	[SerializeField] int numFrontFlakes = 0;
	[SerializeField] int numBackFlakes = 0;
	[SerializeField] int numFlakesFrontOfWater = 0;
	bool spawned = false;

	void Awake () {
		
	}

	float blowAngleFactor = 0f;
	float blowAngleFactorTarget = 0f;
	void Update () {
		Vector3 camCenter = Camera.main.transform.position;

		borderR = camCenter.x + maxX;
		borderL = camCenter.x + minX;
		borderT = camCenter.y + maxY;
		borderB = camCenter.y + minY;

		// Spawning waits for the first Update so the borders already follow the camera; flakes
		// start 10 plus a random amount left of the span, and each layer gets its own per-axis
		// scroll range.
		if (!spawned) {
			spawned = true;
			for (int i = 0; i < numFrontFlakes; i++) {
			Instantiate(PreSnowflakeFront, new Vector2 (Random.Range(borderL,borderR)-(10f+NumExtensions.Random(10f)),Random.Range(borderB,borderT)), Quaternion.identity)
					.Init (manager, this, 0.6f+NumExtensions.Random(0.4f), 0.6f+NumExtensions.Random(0.4f));
			}
			for (int i = 0; i < numBackFlakes; i++) {
			Instantiate(PreSnowflakeBack, new Vector2 (Random.Range(borderL,borderR)-(10f+NumExtensions.Random(10f)),Random.Range(borderB,borderT)), Quaternion.identity)
					.Init (manager, this, 0.4f+NumExtensions.Random(0.2f), 0.4f+NumExtensions.Random(0.2f));
			}
			for (int i = 0; i < numFlakesFrontOfWater; i++) {
				Instantiate(PreSnowflakeFrontOfWater, new Vector2 (Random.Range(borderL,borderR)-(10f+NumExtensions.Random(10f)),Random.Range(borderB,borderT)), Quaternion.identity)
					.Init (manager, this, 0.7f+NumExtensions.Random(0.3f), 0.7f+NumExtensions.Random(0.3f));
			}
		}

		windDelay -= manager.deltatime;

		// Retargets when the delay, counted in manager.deltatime, runs out; the next delay is 1
		// plus a random amount.
		if (windDelay <= 0f) {
			if (blowRight) {
				blowAngleFactorTarget = 0.5f + NumExtensions.Random(0.25f);
			}
			else {
			 	blowAngleFactorTarget = -(0.75f + NumExtensions.Random(0.25f));
			}
			windSpeedTarget = (0.03f+NumExtensions.Random(0.06f))*windSpeedFactor;
			windDelay = 1f + NumExtensions.Random(2f);
		}
		// Both easings advance by 0.01 per tStep, so the wind lags behind its targets instead of
		// jumping to them.
		blowAngleFactor = blowAngleFactor.EaseTowards (0.01f*manager.tStep,blowAngleFactorTarget);
		// A factor of 0.5 gives -45 degrees, and a factor of -0.75 gives -157.5 degrees.
		windAngle = blowAngleFactor*90f-90f;
		windSpeed = windSpeed.EaseTowards (0.01f*manager.tStep,windSpeedTarget);
		windVelocity = Geom.ToVectorDeg (windSpeed, windAngle);
	}

}
