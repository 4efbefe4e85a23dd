/*
 * Flies in a straight line at a fixed velocity scaled by manager.tStep. It destroys itself on
 * impact or when it leaves a 24-by-16 box centred on the camera.
 */
using UnityEngine;

public class BulletTwig : BulletBase
{
    Vector2 pos;
    Vector2 velocity;

    protected override void Update()
    {
        base.Update();

        pos += velocity * manager.tStep;

        transform.position = pos;

        // Destroy
        Vector3 cameraPos = Camera.main.transform.position;
        if(pos.x < cameraPos.x - 12f || pos.x > cameraPos.x + 12f || pos.y > cameraPos.y + 8f || pos.y < cameraPos.y - 8f)
        {
            Destroy();
        }
    }

    /// <summary>
    /// Must be called before movement begins. Until then pos is zero, so Update would place the
    /// bullet at the origin.
    /// </summary>
    public void Launch(Vector2 velocity)
    {
        pos = transform.position;
        this.velocity = velocity;
        transform.localEulerAngles = new Vector3(0, 0, Geom.DegAngle(Vector2.zero, velocity));
    }

    public override void OnImpact()
    {
        Destroy();
    }
}
