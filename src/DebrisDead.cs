/*
 * Debris variant whose Update replaces the base one entirely: one unit step per frame, no fade,
 * smoke or magnet, and it destroys itself when its life ends.
 */
using UnityEngine;

public class DebrisDead : Debris
{
    #region basics

    protected override void Update()
    {
        float timefacto = 1f;


        velocity.y -= gravity * timefacto;
        if (velocity.y < 0)
        {
            gravity = gravityOrig * 2f;
        }

        pos.x += velocity.x * timefacto;
        pos.y += velocity.y * timefacto;
        transform.position = pos;


        angle += (velocity.x * 200f) * timefacto;
        transform.eulerAngles = new Vector3(0, 0, angle);


        life -= Time.deltaTime;
        if (life <= 0)
        {
            Destroy(gameObject);


        }

    }
    #endregion
}
