/*
 * Runs a single-brother boss fight. After a half-second start delay, the brother vanishes, the
 * weak spot starts moving and the HUD shows. Update then alternates two attacks: a vertical pass
 * in the player's column, and a horizontal sweep that flips direction each time. InitVarioBros
 * must run first, because it supplies the dodge spots and sets the opening state. Every hit path
 * that drops hp to zero or below calls Defeat, which scores the kill and destroys both the boss
 * and the weak spot.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossVarioEndless : BossBaseSurvival
{
    private enum BossState
    {
        Horizontal,
        Vertical,
        Cross
    }
    BossState bossState;
    float startDelay = 0.5f;
    [SerializeField] VarioBro vario;
    [SerializeField] WeakSpotVario WeakSpot;
    List<DodgeSpot> dodgespots;
    [SerializeField] EnemyVarioBlock PreBlock;
    /// <summary>
    /// Seconds until the next attack. Each attack resets it to 4, and while it is zero or below no
    /// attack is scheduled.
    /// </summary>
    float actionDelay;

    /// <summary>
    /// Flips after every horizontal sweep, so successive sweeps run in opposite directions.
    /// </summary>
    bool reverse;

    public void InitVarioBros(List<DodgeSpot> dodgespots)
    {
        this.dodgespots = dodgespots;
        bossState = BossState.Vertical;

        vario.Init(level, dodgespots);

        // weakspot
        WeakSpot.transform.parent = null;
        WeakSpot.gameObject.SetActive(true);
        WeakSpot.move = false;
        WeakSpot.Init(manager);
    }

    private void Update()
    {
        if (startDelay > 0)
        {
            startDelay -= manager.deltatime;
            if (startDelay <= 0)
            {
                vario.Vanish();
                
                WeakSpot.move = true;
                actionDelay = 0.5f;

                bossHUD.Show();
            }
        }

        if (actionDelay > 0)
        {
            actionDelay -= manager.deltatime;
            if (actionDelay <= 0)
            {
                if (bossState == BossState.Vertical)
                {
                    // When left is true, the pass runs from y -4 to y 4 with rotation 180.
                    // Otherwise it runs from y 4 to y -4 with rotation 0.
                    bool left = 100f.Chance();
                    float start = left ? -4f : 4f;
                    float end = left? 4f : -4f;
                    float rot = left? 180f : 0f;
                    // A player x below 0 selects the column at dodgespots[0]'s x, otherwise
                    // dodgespots[1]'s, so the list needs at least two entries. For example, a
                    // player at x -2 gets a pass along dodgespots[0].
                    if (manager.P1.DodgeSpotCurrent.transform.position.x < 0)
                    {
                        vario.StartVertical(new Vector2(dodgespots[0].transform.position.x, start), new Vector2(dodgespots[0].transform.position.x, end));
                    } else
                    {
                        vario.StartVertical(new Vector2(dodgespots[1].transform.position.x, start), new Vector2(dodgespots[1].transform.position.x, end));
                    }
                    vario.transform.localEulerAngles = new Vector3(0, 0, rot);
                    actionDelay = 4f;
                    bossState = BossState.Horizontal;
                } else if (bossState == BossState.Horizontal)
                {
                    // Sweeps from (-4, 1) to (4, 0.5) at rotation 90, or the mirror at rotation
                    // 270. With the 4-second waits, the cycle runs vertical, left-to-right,
                    // vertical, right-to-left.
                    if(!reverse)
                    {
                        vario.StartHorizontal(new Vector2(-4f, 1f), new Vector2(4f, 0.5f));
                        vario.transform.localEulerAngles = new Vector3(0, 0, 90f);
                    } else
                    {
                        vario.StartHorizontal(new Vector2(4f, 1f), new Vector2(-4f, 0.5f));
                        vario.transform.localEulerAngles = new Vector3(0, 0, 270f);
                    }
                    actionDelay = 4f;
                    reverse = !reverse;

                    bossState = BossState.Vertical;
                }

            }
        }
    }

    public void CreateVarioBlock()
    {

    }
    public override void Hit(GameObject hit)
    {
        BoltSuper s = hit.GetComponent<BoltSuper>();
        if(s != null)
        {
            if(hp > 0)
            {
                // An ultrashot counts only when its volleyID is newer than the stored one, so
                // repeat hits from one volley deal damage once.
                if (s.isUltrashot)
                {
                    if (volleyID < s.volleyID)
                    {
                        Hurt(s.GetDamage(20));
                    }
                } else
                {
                    Hurt(s.GetDamage(20));
                }
                
                if(hp <= 0)
                {
                    Defeat();
                } else
                {
                    manager.P1.AddSuperBar(transform.position, 0.1f);
                }
            }
            
            // The volley id is recorded and the bolt removed even when hp is already at zero.
            volleyID = s.volleyID;
            s.Destroy(false);
        }
        Bolt b = hit.GetComponent<Bolt>();
        if (b != null)
        {
            if (hp > 0)
            {
                // Plain bolts always deal 1 and feed the super bar before the defeat check. Super
                // bolts feed it only when the boss survives.
                Hurt(1);
                manager.P1.AddSuperBar(transform.position, 0.1f);

                if (hp <= 0)
                {
                    Defeat();
                }
            }
            b.Destroy(true);
        }
        base.Hit(hit);
    }

    public override bool HitByBullet(BulletBase bullet)
    {
        // Returns false once the boss is down. Damage is truncated, so a bullet with damage 2.7
        // removes 2.
        if (hp <= 0) return false;
        Hurt((int)bullet.damage);
        if (hp <= 0)
        {
            bullet.OnDefeatEnemy(0);
            Defeat();
        }
        return true;
    }

    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        if (hp <= 0) return;
        Hurt(damage);
        if (hp <= 0)
        {
            Defeat();
        }
    }

    public override void Defeat()
    {
        manager.SetFlash(Color.white, 0.5f, 0.05f, 0, "FlashLayer");

        bossHUD.Hide();

        WeakSpot.DefeatFX();

        level.manager.P1.StartWarning();
        level.SetWarningDelay(1.5f);
        manager.FocusPoint.SetFocusTarget(WeakSpot.transform.position, 0.1f);
        manager.CreateRipple(WeakSpot.transform.position, true, true, false);
        // Classic mode adds a 100 multiplier bonus shown 1.5 units above the weak spot. Otherwise
        // points are 1000 per superbolt hit, so 3 hits give 3000.
        if (manager.isClassic)
        {
            manager.AddMultiplyerBonus((Vector2)WeakSpot.transform.position + new Vector2(0f, 1.5f), 100);
            GameInfo.gamemaster.AddPoints(manager.CalculatePoints(100));
        } else
        {
            manager.P1.AddSuperHit(transform.position, -1, 100);
            GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
        }
        


        Destroy(WeakSpot.gameObject);
        Destroy(gameObject);
        base.Defeat();
    }
}
