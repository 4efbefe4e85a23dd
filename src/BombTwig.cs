/*
 * Moves a bomb either along an arc toward a target or leaves it dropped in place, then explodes it
 * once. The explosion spawns a ring of effects, hits tagged enemies within range, clears danger
 * bullets and destroys the bomb. Init must run before Throw, Drop or the first Update, because
 * Update reads the bounce scale and the manager's timing. Update advances the flight each frame.
 * The explosion fires when the arc completes, when the drop delay runs out, or when an enemy
 * touches the bomb after it is thrown.
 */
using UnityEngine;
using UnityEngine.UI;

public class BombTwig : MonoBehaviour
{
    private GameManager manager;
    private float throwFactor;
    private bool isThrown;
    private bool fall;

    private float radius;
    private bool sploded;
    /// <summary>
    /// Only counted down after Drop, so a dropped bomb explodes after half a second of manager
    /// time.
    /// </summary>
    private float explodeDelay = 0.5f;
    private Vector2 pos, posOrig, posTarget, velocity;

    private Bounce bounce; 

    void Start()
    {
    }

    public void Init(GameManager manager, float radius)
    {
        bounce = new Bounce();
        bounce.bounceTick = 3;
        bounce.BounceHardFast();
        this.manager = manager;
        this.radius = radius;
    }

    public void Throw(Vector2 targetPos)
    {
        // Throw records the start point and resets progress, which then runs from 0 to 1 over the
        // flight.
        pos = transform.position;
        posOrig = pos;
        isThrown = true;
        fall = false;
        throwFactor = 0.0f;
        posTarget = targetPos;
        bounce.BounceHardSoft();
    }

    public void Drop()
    {
        pos = transform.position;
        isThrown = true;
        fall = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (isThrown)
        {
            if (fall)
            {
                explodeDelay -= manager.deltatime;
                if (explodeDelay <= 0f) Splode();
            }
            else
            {
                // At tStep 1 progress grows 0.035 per frame, so the flight lasts about 29 frames
                // (1 / 0.035 ≈ 28.6).
                throwFactor += 0.035f * manager.tStep;
                pos = posOrig + (posTarget - posOrig) * throwFactor;
                pos.y += 1.5f * Tween.EaseOut(throwFactor * 2f);

                if (throwFactor >= 1.0) Splode();
            }

            transform.position = pos;
        }

        // Scale is applied every frame, even before a throw, so the bounce set up in Init plays
        // while the bomb is idle.
        transform.localScale = bounce.scale;
        bounce.Update();
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // Contact counts only once the bomb is thrown or dropped, so an idle bomb touching an
        // enemy does nothing.
        if (isThrown && collision.TryGetComponent(out EnemyBase enemy))
        {
            Splode();
        }
    }

    void Splode()
    {
        // The guard keeps the explosion to one run when an enemy trigger and the end of the flight
        // land in the same frame, since Destroy only takes effect later.
        if (sploded) return;
        sploded = true;

        manager.WildShake(0.12f, 0.01f, 3);
        manager.SetFlash(Color.white, 0.25f, 0.01f, 0f, "FlashLayer");
        Vector2 pos = transform.position.XY();
        float points = 12;
        for (int i = 0; i < points; i++)
        {
            // Twelve effects are spaced 30 degrees apart on a circle half a unit outside the
            // radius.
            float dir = 360f / points * i;
            NumExtensions.Slingr(15f);
            float dist = radius + 0.5f;
            manager.SplodeFXBig(pos + Geom.ToVectorDeg(dist, dir), 0.75f, 1.0f);
        }

        manager.HitSplodeFX(transform.position, "hitsplodeMedium");

        SplodeEnemies();

        Destroy(gameObject);
    }

    void SplodeEnemies()
    {
        GameObject[] gos = GameObject.FindGameObjectsWithTag("Enemy");
        Vector3 pos = transform.position;
        foreach (GameObject go in gos)
        {
            // Hit range is radius + 2.5, wider than the effect ring; with radius 1, enemies closer
            // than 3.5 units are hit.
            if (Vector2.Distance(pos, go.transform.position) < radius + 2.5f)
            {
                // Components are tried in a fixed order and only the first one found reacts, so an
                // object with several of them is handled once.
                EnemyBase enemy = go.GetComponent<EnemyBase>();
                if (enemy != null)
                {
                    enemy.HitBySplode(transform.position, true);
                }
                else
                {
                    EnemyVarioBlock varioEnemy = go.GetComponent<EnemyVarioBlock>();
                    if (varioEnemy != null) varioEnemy.Defeat(true);
                    else
                    {
                        SamuraiOmniBody samuraiOmniBody = go.GetComponent<SamuraiOmniBody>();
                        if (samuraiOmniBody != null) samuraiOmniBody.Vanish();
                        else
                        {
                            SamuraiBomb samuraiBomb = go.GetComponent<SamuraiBomb>();
                            if (samuraiBomb != null)
                            {
                                samuraiBomb.NoPoints = true;
                                samuraiBomb.Defeat(true);
                            }
                            else
                            {
                                ValchemistBlock valchemistBlock = go.GetComponent<ValchemistBlock>();
                                if (valchemistBlock != null)
                                {
                                    valchemistBlock.Defeat();
                                }
                            }

                        }
                    }
                }
            }
        }

        // Every DangerBullet in the scene is silenced and deactivated, whatever its distance from
        // the bomb.
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("DangerBullet"))
        {
            DangerBullet b = go.GetComponent<DangerBullet>();
            if (b != null)
            {
                b.StopSound();
                go.SetActive(false);
            }
        }
    }
}
