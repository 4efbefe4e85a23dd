using UnityEngine;

/// <summary>
/// Places an element at a fraction of the screen in world units relative to an orthographic camera,
/// plus a fixed offset.
/// </summary>
public class HUDAnchor : MonoBehaviour
{
    /// <summary>
    /// Usage: 
    /// (0,0) - Left Bottom
    /// (0.5f,0.5f) - Center
    /// (0.5f,0) - Bottom Center
    /// (1,1) - Right Top
    /// ETC
    /// </summary>
    public Vector2 AnchorFactor;
    public Vector2 AnchorOffset;
    [Range(0.1f, 3)]
    public float ScaleFactor = 1f;
    public float ScaleOnAspect = 1;
    public bool ScaleWithZoom;


    void LateUpdate()
    {
        float camScale = 1;
        if (ScaleWithZoom)
        {
            // 5.4 is taken as the reference orthographic size, so at that zoom the scale is
            // exactly ScaleFactor.
            camScale = ScaleFactor*( Camera.main.orthographicSize / 5.4f);
        }
        float aspectScale = 1;
        // Screens narrower than 1.75 width to height (16:10, 4:3) use ScaleOnAspect.
        if (((float)Screen.width/(float)Screen.height)<1.75f)
        {
            aspectScale = ScaleOnAspect;
        }
        float scale = camScale * aspectScale;
        transform.localScale = new Vector3(scale, scale, 1);
        float screenWidthInPIxels = Screen.width / 100f;
        float screenHeightInPIxels = Screen.height / 100f;
        // pixelRatio is pixels per hundredth unit; dividing by it converts a screen fraction to world
        // units. E.g. height 1080, size 5.4: pixelRatio = 2, anchor 1 gives 10.8 / 2 = 5.4 units,
        // half the view height.
        float pixelRatio = (Screen.height / (Camera.main.orthographicSize * 100));
        float anchorx = AnchorFactor.x * screenWidthInPIxels / pixelRatio;
        float anchory = AnchorFactor.y * screenHeightInPIxels / pixelRatio;

        anchorx += AnchorOffset.x;
        anchory += AnchorOffset.y;
        transform.localPosition = new Vector3(anchorx, anchory, 0);
    }
}
