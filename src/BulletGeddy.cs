/*
 * A charged bullet whose damage, size and splash depend on how charged it is: full (1 or more),
 * medium (0.25 or more) or low. Launch fixes the tier, Update moves the bullet straight and
 * removes it once it leaves a box around the camera, and the impact hooks place an explosion just
 * ahead of the bullet and then destroy it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletGeddy : BulletBase
{
    Vector2 pos, velocity;
    float chargeFactor;

    protected override void Update()
    {
        base.Update();

        pos += velocity * manager.tStep;
        transform.position = pos;

        Vector3 camPos = Camera.main.transform.position;
        // The bullet is destroyed more than 12 units sideways or 8 units up or down from the
        // camera.
        if (pos.x < camPos.x - 12 || pos.x > camPos.x + 12 ||
            pos.y > camPos.y + 8 || pos.y < camPos.y - 8)
            Destroy();
    }

    public void Launch(Vector2 velocity, float chargeFactor)
    {
        pos = transform.position;
        this.velocity = velocity;
        transform.localEulerAngles = new Vector3(0, 0, Geom.DegAngle(Vector3.zero, velocity));
        this.chargeFactor = chargeFactor;
        // For example, chargeFactor 0.5 falls in the middle tier: damage 5 at scale 1.25.
        if (chargeFactor >= 1)
        {
            damage = 20;
            transform.localScale = Vector3.one * 2;
        }
        else if (chargeFactor >= 0.25f)
        {
            damage = 5;
            transform.localScale = Vector3.one * 1.25f;
        }
        else
        {
            damage = 3;
            transform.localScale = Vector3.one * 1;
        }
    }

    public override void OnImpact()
    {
        if (chargeFactor >= 1)
        {
            // Each splash sits ahead of the bullet along its heading, further out and wider for
            // higher tiers: 1.5 and 4.25 for full, 1 and 2.5 for medium, 0.75 and 1.5 for low.
            Vector2 splashPos = pos + (1.5f).ToVectorDeg(transform.localEulerAngles.z);
            manager.HitSplodeFX(splashPos, "hitsplodeMedium");
            manager.SplodeEnemies(splashPos, 4.25f, true, gameObject);
        }
        else if (chargeFactor >= 0.25f)
        {
            Vector2 splashPos = pos + (1f).ToVectorDeg(transform.localEulerAngles.z);
            manager.HitSplodeFX(splashPos, "hitsplodeSmall");
            // The last argument matches this tier's bullet damage, 5 here and 3 for the low tier.
            manager.SplodeEnemiesHPCheck(splashPos, 2.5f, true, gameObject, 5);
        }
        else
        {
            Vector2 splashPos = pos + (0.75f).ToVectorDeg(transform.localEulerAngles.z);
            manager.HitSplodeFX(splashPos, "hitsplodeTiny");
            manager.SplodeEnemiesHPCheck(splashPos, 1.5f, true, gameObject, 3);
        }
        Destroy();
    }

    public override void OnBubbleHit(ClusterBubble bubble)
    {
        if (chargeFactor >= 1)
        {
            Vector2 splashPos = pos + (1.5f).ToVectorDeg(transform.localEulerAngles.z);
            manager.HitSplodeFX(splashPos, "hitsplodeMedium");
            manager.SplodeEnemiesAndBubbles(splashPos, 4.25f, true, gameObject, 3);

            // Iterating a copy keeps the loop valid if HitBySplode removes enemies from the
            // bubble's list.
            List<EnemyBase> safeList = bubble.Enemies.GetRange(0, bubble.Enemies.Count);

            foreach (EnemyBase e in safeList)
                e.HitBySplode(pos);

            Destroy();
        }
        else
        {
            Vector2 splashPos = pos + (0.75f).ToVectorDeg(transform.localEulerAngles.z);
            manager.HitSplodeFX(splashPos, "hitsplodeTiny");
            Destroy();
        }
    }
}
