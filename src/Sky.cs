using UnityEngine;

/// <summary>
/// Backdrop that keeps its starting offset from the camera, so it moves with the view.
/// </summary>
public class Sky : PostCamObject {
    public Camera Cam;

    Vector3 origPos;
    // Start is called before the first frame update
    void Start() {
        origPos = transform.position;
    }

    public override void PostUpdate(GameManager manager) {
        // Builds a Vector2, so z becomes zero each frame rather than keeping the starting depth.
        transform.position = new Vector2(origPos.x + Cam.transform.position.x, origPos.y + Cam.transform.position.y);
    }
}
