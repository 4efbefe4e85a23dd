/*
 * Expanding ripple that clears whatever it covers. Awake starts the "ripple" animation from zero
 * scale. Until TurnOffCollision is called, each Update turns the current x scale into a radius and
 * defeats tagged enemies inside it, using whichever known component each one carries. The same
 * ObliterateEnemies pass can also disable danger bullets, burst one nearby bubble cluster and kill
 * special shots. Danger bullets and special shots are cleared at any distance.
 */
using UnityEngine;

public class RippleEffect : MonoBehaviour
{
    public Animator anim;
    public GameManager manager;
    public bool ObliterateEnemies, ObliterateDangerbullets, AwardPoints;
    public bool ObliterateSpecials = true;
    public bool isRainbowRipple;
    public float animfactor = 1f;
    public int hitBonusID = 100000;
    public float rippleScale = 1f;
    private bool turnOffCollision;

    private void Awake()
    {
        anim.Play("ripple", 0, 0f);
        // With x at 0 the radius worked out in Update is 0 until the scale grows.
        transform.localScale = new Vector3(0f, 0f, 1f);
    }

    private void Update()
    {
        // Animation speed follows the game's time factor every frame, even after collision is
        // turned off.
        anim.speed = manager.GetTimeFactor() * animfactor;
        if (turnOffCollision)
        {
            return;
        }

        if (ObliterateEnemies)
        {
            // Radius is twice the x scale times rippleScale: scale 0.75 with rippleScale 1 gives
            // 1.5. Bubble clusters are tested against this plus 2.5.
            float range = transform.localScale.x * 2f * rippleScale;
            Vector3 pos = transform.position;

            GameObject[] objs = GameObject.FindGameObjectsWithTag("Enemy");
            foreach (GameObject obj in objs)
            {
                // Vector2.Distance drops z from both positions.
                if (Vector2.Distance(pos, obj.transform.position) < range)
                {
                    // Only the first matching branch runs, so an object carrying several of these
                    // components is handled once, as the earliest type.
                    if (obj.TryGetComponent<EnemyBase>(out EnemyBase enemy))
                    {
                        enemy.HitByRipple(this);
                    }
                    else if (obj.TryGetComponent<EnemyVarioBlock>(out EnemyVarioBlock vario))
                    {
                        // AwardPoints only governs vario blocks; bombs hit here are always flagged
                        // NoPoints.
                        if (!AwardPoints)
                        {
                            vario.NoPoints = true;
                        }
                        vario.Defeat();
                    }
                    else if (obj.TryGetComponent<SamuraiOmniBody>(out SamuraiOmniBody omni))
                    {
                        omni.Vanish();
                    }
                    else if (obj.TryGetComponent<SamuraiBomb>(out SamuraiBomb bomb))
                    {
                        bomb.NoPoints = true;
                        bomb.Defeat();
                    }
                    else if (obj.TryGetComponent<SamuraiOmniBodySurvival>(out SamuraiOmniBodySurvival omniSurvival))
                    {
                        omniSurvival.Vanish();
                    }
                   
                }
            }

            // This sits inside the ObliterateEnemies block, so danger bullets are cleared only
            // when both flags are set.
            if (ObliterateDangerbullets)
            {
                GameObject[] bulletDangers = GameObject.FindGameObjectsWithTag("DangerBullet");
                foreach (GameObject obj in bulletDangers)
                {
                    if (obj.TryGetComponent<DangerBullet>(out DangerBullet danger))
                    {
                        // The active check keeps HitByRipple and StopSound from running again on a
                        // bullet that is already disabled.
                        if (danger.gameObject.activeInHierarchy)
                        {
                            danger.HitByRipple();
                            danger.StopSound();
                            obj.SetActive(false);
                        }
                    }
                }

            }

            foreach (ClusterBubble bubble in manager.bubbleClusters)
            {
                if (Vector2.Distance(pos, bubble.transform.position) < range + 2.5f)
                {
                    bubble.BurstBubble(true, false);
                    // Stops at the first cluster in range, so one frame of the ripple bursts at
                    // most one bubble.
                    break;
                }
            }

            if (ObliterateSpecials)
            {
                GameObject[] bullets = GameObject.FindGameObjectsWithTag("Bullet");
                foreach (GameObject obj in bullets)
                {
                    if (obj.TryGetComponent<SpecialShot>(out SpecialShot specialShot))
                    {
                        // Only objects tagged Bullet that carry SpecialShot and are active are
                        // killed.
                        if (specialShot.gameObject.activeInHierarchy)
                        {
                            specialShot.Kill();
                        }
                    }
                }
            }

        }

    }

    public void TurnOffCollision()
    {
        // After this, Update only drives animation speed; nothing in this class turns collision
        // back on.
        turnOffCollision = true;
    }

    private void DestroyRipple()
    {
        Destroy(gameObject);
    }
}
