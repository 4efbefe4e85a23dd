/*
 * Coordinates a two-part boss: two VarioBro attackers that repeat paired sweeps, plus a separate
 * weak spot, along with hit handling and defeat rewards. InitVarioBros must run first, since
 * Update reads the stored dodge spots at index 0 and 1. After a 0.5 s start delay both bros
 * vanish, the weak spot starts moving and the HUD appears. From then on Update issues a vertical
 * pass and a horizontal pass in turn every 4 s, mirroring the layout after each horizontal pass.
 * Damage from bolts, super bolts, bullets and explosions goes through Hurt, and each path calls
 * Defeat when hp drops to 0 or below.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossVarioBros : BossBaseSurvival
{
    /// <summary>
    /// Counted down with manager.deltatime in Update.
    /// </summary>
    float startDelay = 0.5f;

    enum BossState
    {
        Horizontal,
        Vertical,
        Cross
    }
    BossState bossState;
    [SerializeField]
    VarioBro varioA, varioB;
    [SerializeField]
    WeakSpotVario WeakSpot;
    List<DodgeSpot> dodgespots;
    [SerializeField]
    EnemyVarioBlock PreBlock;


    float actionDelay;
    /// <summary>
    /// Toggled after each horizontal pass, so columns and directions mirror on every other cycle.
    /// </summary>
    bool reverse;
    
    public void InitVarioBros(List<DodgeSpot> dodgespots)
    {
        this.dodgespots = dodgespots;
        bossState = BossState.Vertical;
        varioA.Init(level, dodgespots);
        varioB.Init(level, dodgespots);
        // Unparented so the weak spot no longer follows this object's transform; it stays still
        // until Update sets move.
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
                varioA.Vanish();
                varioB.Vanish();
                WeakSpot.move = true;
                // The first pass is issued 0.5 s after the start delay ends.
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
                    if (!reverse)
                    {
                        // Normal layout: A drops from y 4 to -4 in dodgespots[0]'s column, and B
                        // rises from -4 to 4 in dodgespots[1]'s column, turned 180 degrees;
                        // reverse swaps the columns.
                        varioA.StartVertical(new Vector2(dodgespots[0].transform.position.x, 4f), new Vector2(dodgespots[0].transform.position.x, -4f));
                        varioB.StartVertical(new Vector2(dodgespots[1].transform.position.x, -4f), new Vector2(dodgespots[1].transform.position.x, 4f));
                        varioA.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                        varioB.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                    }
                    else
                    {
                        varioA.StartVertical(new Vector2(dodgespots[1].transform.position.x, 4f), new Vector2(dodgespots[1].transform.position.x, -4f));
                        varioB.StartVertical(new Vector2(dodgespots[0].transform.position.x, -4f), new Vector2(dodgespots[0].transform.position.x, 4f));
                        varioA.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                        varioB.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                    }
                    actionDelay = 4f;
                    bossState = BossState.Horizontal;
                }
                else if (bossState == BossState.Horizontal)
                {
                    if (!reverse)
                    {
                        // A sweeps along y 2 and B along y 0 in the opposite direction; reverse
                        // swaps both directions and rotations.
                        varioA.StartHorizontal(new Vector2(-4f, 2f), new Vector2(4f, 2f));
                        varioB.StartHorizontal(new Vector2(4f, 0f), new Vector2(-4f, 0f));
                        varioA.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                        varioB.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
                    }
                    else
                    {
                        varioA.StartHorizontal(new Vector2(4f, 2f), new Vector2(-4f, 2f));
                        varioB.StartHorizontal(new Vector2(-4f, 0f), new Vector2(4f, 0f));
                        varioA.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
                        varioB.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                    }
                    actionDelay = 4f;
                    // Over 16 s the sequence runs vertical, horizontal, mirrored vertical,
                    // mirrored horizontal.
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
        BoltSuper bsuper = hit.GetComponent<BoltSuper>();
        if (bsuper != null)
        {
            if (hp > 0)
            {
                if (bsuper.isUltrashot)
                {
                    // An ultrashot only deals damage when its volleyID is greater than this boss's
                    // volleyID.
                    if (volleyID < bsuper.volleyID)
                    {
                        Hurt(bsuper.GetDamage(20));
                    }
                }
                else
                {
                    Hurt(bsuper.GetDamage(20));
                }
                if (hp <= 0)
                {
                    Defeat();
                }
                else
                {
                    manager.P1.AddSuperBar(transform.position, 0.1f);
                }
            }
            // The super bolt is destroyed even when hp is already 0.
            bsuper.Destroy(false);
        }
        Bolt bbolt = hit.GetComponent<Bolt>();
        if (bbolt != null)
        {
            if (hp > 0)
            {
                // Plain bolts deal 1 damage and add super bar whenever hp was above 0.
                Hurt(1);
                manager.P1.AddSuperBar(transform.position, 0.1f);
                if (hp <= 0)
                {
                    Defeat();
                }
            }
            bbolt.Destroy(true);
        }
        base.Hit(hit);
    }

    public override bool HitByBullet(BulletBase bullet)
    {
        // Returns false once defeated; otherwise the bullet is reported as having hit.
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
        // Flash, HUD hide, weak spot effects, focus and ripple come before the points: classic
        // mode adds a multiplier bonus and calculated points, otherwise points scale with the
        // player's superboltHits.
        manager.SetFlash(Color.white, 0.5f, 0.05f, 0f,"FlashLayer");
        bossHUD.Hide();
        WeakSpot.DefeatFX();
        level.manager.P1.StartWarning();
        level.SetWarningDelay(1.5f);
        manager.FocusPoint.SetFocusTarget(WeakSpot.transform.position,0.1f);
        manager.CreateRipple(WeakSpot.transform.position, true, true, false, 1000000);
        if (manager.isClassic)
        {
            manager.AddMultiplyerBonus(WeakSpot.transform.position + new Vector3(0, 1.5f), 100);
            GameInfo.gamemaster.AddPoints(manager.CalculatePoints(100));
        }
        else
        {
            manager.P1.AddSuperHit(transform.position, -1, 100);
            GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
        }
        // Unity destroys objects at the end of the frame, so base.Defeat still runs on this
        // instance.
        Destroy(WeakSpot.gameObject);
        Destroy(gameObject);
        base.Defeat();
    }
}
