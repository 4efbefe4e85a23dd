/*
 * A short-lived pooled shot that damages whatever Hurtable colliders it overlaps. In normal mode
 * it travels along a fixed velocity. In ultrashot mode it stays in place and grows, with 5 times
 * the damage factor and its own collider. Init readies an instance taken from a PoolStack, Update
 * moves or grows it and tests overlaps three times a frame, and Destroy hands it back to the pool.
 * CheckEnemyHit keeps a per-shot record of Hurtables already seen, cleared on each Init and
 * Destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoltSuper : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;
    Vector2 velocity, pos;

    float life = 0.5f;
    public int volleyID;
    public bool isDrained;
    GameManager manager;
    public float damageFactor = 1;

    /// <summary>
    /// Destroy hands the shot back to this pool; destroyed blocks the same instance being added
    /// twice.
    /// </summary>
    PoolStack<BoltSuper> pool;
    bool destroyed = false;

    [SerializeField] Rigidbody2D body;
    [SerializeField] Collider2D collisionNormal;
    [SerializeField] Collider2D collisionUltra;

    public bool isUltrashot;
    [SerializeField]
    Sprite sprUltrashot;

    List<Hurtable> enemiesHit;

    public void Awake()
    {
        enemiesHit = new List<Hurtable>();
    }

    /// <summary>
    /// angle is in radians, as the Rad2Deg conversion for the rotation shows.
    /// </summary>
    public void Init(PoolStack<BoltSuper> pool, float speed, float angle, Sprite sprite, int volleyID, GameManager manager, bool isUltrashot)
    {
        this.pool = pool;
        pos = transform.position;
        render.flipY = false;
        this.isUltrashot = isUltrashot;

        if (isUltrashot)
        {
            render.sprite = sprUltrashot;
            velocity = Vector2.zero;
            transform.localScale = new Vector3(1, 1, 1);
            life = 0.35f;
            damageFactor = 5;

            Vector2 dir = (1f).ToVector(angle);
            // Flips the ultrashot sprite vertically when it faces left, so it is not drawn upside
            // down.
            render.flipY = dir.x < 0;

            collisionUltra.enabled = true;
            collisionNormal.enabled = false;
        }
        else
        {
            transform.localScale = new Vector3(2, 2, 1);
            render.sprite = sprite;
            velocity = speed.ToVector(angle);
            damageFactor = 1;

            collisionUltra.enabled = false;
            collisionNormal.enabled = true;
        }

        transform.localEulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        this.volleyID = volleyID;
        this.manager = manager;
        // life is set here for both modes, after either branch has run.
        life = 0.5f;
        isDrained = false;
        destroyed = false;

        enemiesHit.Clear();
    }

    /// <summary>
    /// Returns false only the first time a given Hurtable is passed in after Init or Destroy, and
    /// true on every later call.
    /// </summary>
    public bool CheckEnemyHit(Hurtable hurtable)
    {
        if (enemiesHit.Contains(hurtable))
            return true;
        enemiesHit.Add(hurtable);
        return false;
    }

    void OnDestroy() { }

    void Update()
    {
        if (Time.timeScale <= 0)
            return;

        if (isUltrashot)
        {
            // The ultrashot grows in three steps, each 0.1 × tStep, and checks overlaps after each
            // step as the area widens.
            ContactFilter2D filter = new ContactFilter2D().NoFilter();
            Vector3 scaleFactor = new Vector3(0.1f, 0.1f, 0) * manager.tStep;
            for (int i = 0; i < 3f; i++)
            {
                transform.localScale += scaleFactor;

                List<Collider2D> results = new List<Collider2D>();
                if (body.OverlapCollider(filter, results) > 0)
                {
                    foreach (Collider2D col in results)
                    {
                        if (col.TryGetComponent(out Hurtable hurtable))
                        {
                            hurtable.Collide(collisionNormal);
                        }
                    }
                }
            }
        }
        else
        {
            ContactFilter2D filter = new ContactFilter2D().NoFilter();
            // Moves in three equal sub-steps and checks overlaps after each one, so a fast shot
            // still meets colliders it would otherwise pass over in a single frame.
            Vector2 off = velocity * manager.tStep;
            for (int i = 0; i < 3f; i++)
            {
                pos += off / 3;
                transform.position = pos;

                List<Collider2D> results = new List<Collider2D>();
                if (body.OverlapCollider(filter, results) > 0)
                {
                    foreach (Collider2D col in results)
                    {
                        if (col.TryGetComponent(out Hurtable hurtable))
                        {
                            hurtable.Collide(collisionNormal);
                        }
                    }
                }
            }
        }

        // The countdown uses real delta time and forces Destroy, because a non-forced Destroy is
        // ignored for ultrashots.
        if (life > 0)
        {
            life -= manager.deltatime;
            if (life <= 0)
                Destroy(true);
        }
    }

    /// <summary>
    /// Heading in degrees from velocity; an ultrashot has zero velocity.
    /// </summary>
    public float GetAngle()
    {
        return Geom.DegAngle(Vector2.zero, velocity);
    }

    public Vector2 GetVelocity() => velocity;

    public void Destroy(bool force = false)
    {
        if (destroyed)
            return;
        // Ultrashots ignore early, non-forced Destroy calls, so only the life timer in Update ends
        // them.
        if (isUltrashot && !force)
            return;
        enemiesHit.Clear();
        pool.Add(this);
        gameObject.SetActive(false);

        life = 0;
        destroyed = true;
        // Puts the normal-shot scale back, which undoes any ultrashot growth before the next
        // reuse.
        transform.localScale = new Vector3(2, 2, 1);
    }

    public int GetDamage(int baseDamage)
    {
        // The result is truncated; for example, a base of 3 at factor 5 gives 15.
        return (int)(baseDamage * damageFactor);
    }

    public void OnHit(int hits = 1)
    { }
}
