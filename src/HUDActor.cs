/*
 * Each LateUpdate, places a HUD element at the inherited pos plus the offset of a Shake helper
 * created in Start. Calls to Shake forward their arguments to that helper.
 */
using UnityEngine;

public class HUDActor : Actor
{
    public Vector2 origPos;

    public Camera Cam;

    Shake shake;

    public void Start()
    {
        origPos = transform.localPosition;
        shake = new Shake();
    }

    public void Init()
    {
    }

    public void LateUpdate()
    {
        shake.Update();
        transform.localPosition = pos+shake.offset;
    }

    public void Shake(float x = 0, float y = 0, bool randomize = true, float xPerStep = 0.01f, float yPerStep = 0.01f)
    {
        shake.SetShake(x,y,randomize,xPerStep,yPerStep);
    }

}
