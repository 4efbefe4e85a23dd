using UnityEngine;

/// <summary>
/// A background castle that follows the camera at 95%, so it seems to drift slowly. It also sinks
/// as the elevator moves, and its lights pulse through an ease curve.
/// </summary>
public class Castle : PostCamObject
{
    public LevelManager_Elevator LevelManager;
    public SpriteRenderer renderLights;
    public Camera Cam;
    public Vector3 origPos;

    float lightTween = 0;

    private void Start()
    {
        origPos = transform.position;
    }

    public override void PostUpdate(GameManager manager)
    {
        // Moves down faster as ElevatorSpeedFactor rises; there is no movement at a factor of 0.
        float y = -0.001f * LevelManager.ElevatorSpeedFactor * LevelManager.manager.tStep;
        origPos += new Vector3(0, y, 0);

        float x = origPos.x + Cam.transform.position.x * 0.95f;
        y = origPos.y + Cam.transform.position.y * 0.95f;
        transform.position = new Vector2(x, y);

        lightTween += 0.05f * LevelManager.manager.tStep;
        // Light alpha stays within 0.75 to 1 while the ease result is within 0 to 1.
        float lightAlpha = 0.75f + (0.25f * Tween.EaseInOut(lightTween));
        renderLights.color = new Color(1, 1, 1, lightAlpha);
    }
}
