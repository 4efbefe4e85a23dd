/*
 * Moves one flake by the shared wind, scaled per axis by its layer's scroll factors, and wraps it
 * to the opposite border once it passes the downwind one. Init must run before Update.
 */
using UnityEngine;

public class SnowParticle : MonoBehaviour {

	[SerializeField] Animator anim = null;
	GameManager manager;
	SnowManager managerSnow;
	float scrollX;
	float scrollY;
	Vector2 pos;

	void Awake () {
		pos = transform.position;
		// Random.Range with ints excludes 4, so the flake turns by 0, 90, 180 or 270 degrees.
		transform.localEulerAngles = new Vector3 (0f, 0f, 90f*Random.Range(0,4));
		if (anim != null) {
		anim.speed = 0.5f+NumExtensions.Random(0.5f);
		anim.Play("", 0, NumExtensions.Random(1f));
		}
	}

	public void Init (GameManager manager, SnowManager snowmanager, float scrollX, float scrollY) {
		this.manager = manager;
		this.managerSnow = snowmanager;
		this.scrollX = scrollX;
		this.scrollY = scrollY;
	}

	void Update () {

		if (anim != null) {
			anim.speed = manager.tg;
		}

		pos.x += managerSnow.windVelocity.x*scrollX*manager.tStep;
		pos.y += managerSnow.windVelocity.y*scrollY*manager.tStep;

		if (managerSnow.windVelocity.x > 0f && pos.x > managerSnow.borderR) {
			pos.x = managerSnow.borderL;
			// On a wrap frame the transform is not moved and no other axis is checked; the new
			// position shows on the next frame.
			return;
		}
		if (managerSnow.windVelocity.x < 0f && pos.x < managerSnow.borderL) {
			pos.x = managerSnow.borderR;
			return;
		}
		if (managerSnow.windVelocity.y > 0f && pos.y > managerSnow.borderT) {
			pos.y = managerSnow.borderB;
			return;
		}
		if (managerSnow.windVelocity.y < 0f && pos.y < managerSnow.borderB) {
			pos.y = managerSnow.borderT;
			return;
		}

		transform.position = pos;

	}

}
