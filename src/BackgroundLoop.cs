/*
 * Scrolls a background layer with parallax against the camera and loops it vertically. Awake
 * caches the start position; each PostUpdate offsets it by a fraction of the camera position and
 * adds a scroll driven by the elevator speed.
 */
using UnityEngine;

public class BackgroundLoop : PostCamObject
{
    public GameManager Manager;
    public LevelManager_Elevator level;
    public Camera Cam;

    public float scrollX = 0.8f;
    public float speedY = 0.3f;

    private Vector3 origPos;
    private float offsetY;
    public float height;

    private void Awake()
    {
        // Pauses the editor when Manager is unassigned.
        if (Manager == null) { Debug.Log("Missing LevelManager from BackLoop."); Debug.Break(); }
        origPos = transform.position;
    }

    public override void PostUpdate(GameManager manager)
    {
        //update scroll
        float x = origPos.x + Cam.transform.position.x - Cam.transform.position.x * scrollX;
        // The layer keeps (1 - scrollX) of the camera motion. With scrollX 0.8 and camera x = 10,
        // x = origPos.x + 2. The y axis uses scrollX as well.
        float y = origPos.y + Cam.transform.position.y - Cam.transform.position.y * scrollX;



        //update speed
        offsetY += speedY * Manager.tStep * level.ElevatorSpeedFactor;
        // Subtracting or adding one height per frame wraps the offset while preserving the scroll
        // direction.
        if (speedY < 0)
        {
            if (offsetY < -height)
            {
                offsetY += height;
            }
        }
        else if (offsetY > height)
        {
            offsetY -= height;
        }

        //apply transform
        transform.position = new Vector3(x, y + offsetY, 0f);

    }
}
