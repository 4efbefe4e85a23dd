/*
 * Draggable handle for master or music volume: while grabbed it follows the mouse x, clamped to
 * ±1.28, and stores that position as a 0–1 volume in GameInfo; Adjust maps the stored volume back
 * to a position.
 */
using UnityEngine;

public class SliderArrow : MonoBehaviour {

	public bool isMaster = false;
	bool isGrabbed = false;
	bool isHover = false;
	float alpha = 0f;
	public SpriteRenderer render;

	void Start () {
		alpha = render.color.a;
	}

	public void Init () {
		Adjust ();
	}

	void Update () {
		if (isHover) {
			if (alpha < 1f) {
				alpha.Step( 0.05f, 1f);
			render.color = new Color (1f,1f,1f, alpha);
			}
		}
		else
		if (alpha > 0.6f) {
				alpha.Step( 0.05f, 0.6f);
			render.color = new Color (1f,1f,1f, alpha);
		}
		if (isGrabbed) {
			float themin = -1.28f;
			float themax = 1.28f;
			float xx = Camera.main.ScreenToWorldPoint (Input.mousePosition).x.Clamp (themin, themax);
			transform.localPosition = new Vector3 (xx, transform.localPosition.y);
			// Maps the clamp range onto 0..1; for example, xx of 0 gives 0.5.
			float factor = (xx - themin) / (themax - themin);
			if (isMaster) {
				GameInfo.mastervolume = factor;
				GameInfo.music.UpdateMusicVolume();
			}
			else {
				GameInfo.musicvolume = factor;
				GameInfo.music.UpdateMusicVolume();
			}
		}
		bool held = Input.GetMouseButton(0);
		// Releasing the button anywhere ends the drag, so the handle keeps following the mouse
		// after the pointer leaves it.
		if (isGrabbed && !held) {
			isGrabbed = false;
		}
		// OnMouseOver sets this again on frames when the pointer is over the handle.
		isHover = false;
	}

	void OnMouseOver () {
		isHover = true;
		bool grab = Input.GetMouseButton(0);
		if (grab) {
			isGrabbed = true;
		}
	}

	public void Adjust () {
		float themin = -1.28f;
		float themax = 1.28f;
		float factor = themin+(themax-themin)*GameInfo.mastervolume;
		if (!isMaster)
		factor = themin+(themax-themin)*GameInfo.musicvolume;
		transform.localPosition = new Vector3 (factor, transform.localPosition.y);
	}

}
