/*
 * Abstract base whose subclasses must handle bullet hits, explosions and 2D collider contacts.
 */
using UnityEngine;

public abstract class Hurtable : MonoBehaviour
{
    public abstract bool HurtByBullet(BulletBase bullet, int damage);
    public abstract void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot);
    public abstract void Collide(Collider2D collision);
}
