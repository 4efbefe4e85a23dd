/*
 * Draws a three-part spinning reticle that follows an aim target while the player aims with a
 * mouse. A caller must invoke SetActive every frame before LateUpdate. LateUpdate reads that flag,
 * then clears it, fades the sprites and their spin speed in or out, and pushes the opposite fade
 * into the GameManager's aim.
 */
using UnityEngine;
using UnityEngine.UI;

public class Crosshair : MonoBehaviour
{
    public GameObject aimobject;
    bool active;
    float angle;
    float anglePerStep;
    float alpha;
    public SpriteRenderer[] renders;
    GameManager manager;
    void Awake()
    {
        manager = GameObject.Find("GameManager").GetComponent<GameManager>();

        // This local angle shadows the field. It spaces the sprites 120 degrees apart at radius
        // 0.5, each rotated to point along its own spoke.
        float angle = 0f;
        foreach (SpriteRenderer render in renders)
        {
            render.color = new Color(1f, 1f, 1f, alpha);
            render.transform.localPosition = Geom.ToVectorDeg(0.5f, angle);
            render.transform.localEulerAngles = new Vector3(0f, 0f, angle - 90);
            angle += 120f;
        }
    }

    void LateUpdate()
    {

        // On gamepad the whole update is skipped, so neither the fade nor the active flag changes.
        if (manager.P1.UsingGamepad()) return;
        float prev_alpha = alpha;
        if (active)
        {
            if (aimobject != null)
            {
                transform.position = aimobject.transform.position;
            }
            // Alpha steps toward 1 and spin speed toward 15 per step while aiming. Both step back
            // to 0 when not aiming.
            alpha = alpha.StepTowards((0.1f * manager.deltastepUnscaled), 1f);
            anglePerStep = anglePerStep.StepTowards((1f * manager.deltastepUnscaled), 15f);
            manager.FadeAim((-0.2f * manager.deltastepUnscaled));
        }
        else
        {
            alpha = alpha.StepTowards((0.1f * manager.deltastepUnscaled), 0);
            anglePerStep = anglePerStep.StepTowards((1f * manager.deltastepUnscaled), 0);
            manager.FadeAim((0.2f * manager.deltastepUnscaled));
        }

        angle += anglePerStep * manager.deltastepUnscaled;
        if (angle > 360f) angle -= 360f;

        transform.localEulerAngles = new Vector3(0, 0, angle);
        if (alpha != prev_alpha)
        {
            foreach (SpriteRenderer render in renders)
            {
                render.color = new Color(1f, 1f, 1f, alpha);
            }
        }
        // Cleared each frame, so the reticle fades out as soon as SetActive stops being called.
        active = false;
    }

    public void SetActive(GameObject aimobject)
    {
        active = true;
        this.aimobject = aimobject;
    }
}
