/*
 * Drifting parallax debris. Awake rolls random phases, and each LateUpdate tilts the debris around
 * its starting z angle, bobs it vertically and places it relative to camera travel. Both cycles
 * advance by the manager's time factor times Time.timeScale.
 */
using System;
using UnityEngine;

public class SpaceDebris : ParaMove {
	
	[SerializeField]
	private GameManager manager;

	private float bobFactor;
	private float rot;
	private float rotateFactor;

	protected override void Awake(){
		base.Awake();
		bobFactor = 2f.Random();
		rot = transform.localEulerAngles.z;
		rotateFactor = 2f.Random();
	}
	
	protected override void LateUpdate(){
		float timefactor = manager.GetTimeFactor() * Time.timeScale;
		rotateFactor += (0.001f + 0.001f.Random()) * timefactor;
		float rotZ = 3f - 6f * Tween.EaseInOut(rotateFactor);
		transform.localEulerAngles = new Vector3(0f, 0f, rot + rotZ);
		float camTravelX = cam.transform.position.x - origCamX;
		float camTravelY = cam.transform.position.y - origCamY;
		// A scroll value of 0 follows the camera fully and 1 stays put. For example, camera travel
		// 10 with scrollX 0.25 gives origX + 7.5.
		float x = origX + camTravelX - camTravelX * scrollX;
		float y = origY + camTravelY - camTravelY * scrollY;
		bobFactor += 0.0035f * timefactor;
		float yBob = 0.16f - 0.32f * Tween.EaseInOut(bobFactor);
		transform.position = new Vector3(x+offsetX, y + offsetY + yBob*scrollY, 0f);
	}
}
