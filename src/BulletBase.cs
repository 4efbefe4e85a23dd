/*
 * The shared base for bullets: it holds damage and behavior flags, and its trigger handler passes
 * this bullet to any Hurtable it touches. OnImpact runs only when that Hurtable reports the hit
 * was taken, and subclasses override the virtual hooks for movement, impact and bubble hits.
 */
using UnityEngine;

public class BulletBase : MonoBehaviour
{
    protected GameManager manager;
    public float damage;
    public bool indestructable, burstBubble, SplitAsteroid;

    public virtual void Init(GameManager manager) => this.manager = manager;

    protected virtual void Update() { }

    /// <summary>
    /// The float damage is cast to int when a Hurtable is hit, so any fraction is dropped.
    /// </summary>
    public virtual float GetDamage() => damage;

    public virtual void OnImpact() { }

    public virtual void OnBubbleHit(ClusterBubble bubble) { }

    public virtual void OnReset()
    {
        SplitAsteroid = false;
        indestructable = false;
        damage = 0;
    }

    /// <summary>
    /// Destroys the whole GameObject rather than pooling it.
    /// </summary>
    public virtual void Destroy() => Destroy(gameObject);

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent(out Hurtable h))
        {
            if (h.HurtByBullet(this, (int)damage))
                OnImpact();
            return;
        }
    }

    public virtual void OnDefeatEnemy(int hits) { }
}
