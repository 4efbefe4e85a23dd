/*
 * Moves one pooled debris piece in polar coordinates around its vortex. Spawn records its distance
 * and angle, and each frame the distance shrinks and the angle advances. It scales down and
 * flashes as it nears the centre, then deactivates itself so VortexManager can reuse it. Init must
 * run before Spawn.
 */
using UnityEngine;

public class VortexDebris : MonoBehaviour
{
    [SerializeField]
    Sprite[] sprites;

    [SerializeField]
    SpriteRenderer render;

    float length;
    float lengthMax;
    float direction;

    VortexManager vortex;
    
    void Awake()
    {
    }

    public void Init(VortexManager vortex)
    {
        this.vortex = vortex;
    }

    public void Spawn(Vector2 pos)
    {
        render.sprite = sprites.RandomItem();
        transform.position = pos;
        length = Geom.Distance(pos, vortex.transform.position);
        lengthMax = length;
        // The angle is measured from the vortex to the piece, so the later polar position starts
        // exactly at the spawn point.
        direction = Geom.DegAngle(vortex.transform.position, pos);
        // Pooled pieces come back shrunk and flashed, so the scale and flash are reset here.
        transform.localScale = Vector3.one;
        render.material.SetFloat("_FlashAmount", 0f);
    }

    // Update is called once per frame
    void Update()
    {
        float tm = vortex.manager.tStep;

        direction += vortex.RotateStrength * tm;

        // pullFactor grows from 1 at spawn distance to 2 at the centre, so the pull and spin get
        // faster near the middle.
        float pullFactor = 1f + length.FindMidFactor(lengthMax, 0f);

        //pull inwards like a magnet
        length.Step(vortex.PullStrength * pullFactor * tm, 0f);

        //spin
        transform.localEulerAngles += new Vector3(0f, 0f, pullFactor * 3f * tm);

        // Scale is 1 at a distance of 1.25 and 0.1 at a distance of 0.1.
        var shrink = 1f - length.FindMidFactor(0.1f, 1.25f);
        var scale = 1f - 0.9f * shrink;
        transform.localScale = new Vector3(scale, scale, 1f);


        //appear
        if (length < 3f)
        {
            // The flash rises from 0 at a distance of 3 to 1 at the centre. Pieces farther out
            // keep the 0 set in Spawn.
            var alpha = 1f - length.FindMidFactor(0f, 3f);
            render.material.SetFloat("_FlashAmount", alpha);
        }

        //release
        if (length <= 0.1f)
        {
            gameObject.SetActive(false);
            return;
        }

        transform.position = vortex.transform.position.XY() + Geom.ToVectorDeg(length, direction);
    }
}
