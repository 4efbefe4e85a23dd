/*
 * Runs a three-brother boss fight in two modes. Normally, after a half-second start delay, Update
 * fires the brothers 0.5 seconds apart on passes through the centre at 120-degree spacing. It then
 * waits 4 seconds and repeats with every angle turned 180 degrees. SetFinal instead arms one timed
 * attack: the brothers, placed around the weak spot, charge in one direction 0.1 seconds apart,
 * and 4 seconds later the weak spot and boss remove themselves. InitVarioBros must run before the
 * first attack, and Defeat handles kills by damage in both modes.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossVarioTriplets : BossBaseSurvival
{
    float startDelay = 0.5f;
    [SerializeField] VarioBro varioA;
    [SerializeField] VarioBro varioB;
    [SerializeField] VarioBro varioC;
    [SerializeField] WeakSpotVario WeakSpot;
    List<DodgeSpot> dodgespots;
    [SerializeField] EnemyVarioBlock PreBlock;
    float actionDelay;

    /// <summary>
    /// Which brother fires next, 0 to 2. Each branch returns after launching, so only one brother
    /// fires per expiry.
    /// </summary>
    int vIndex;
    bool reverse;

    /// <summary>
    /// Set after the final attack's third charge. The next expiry ends the fight through
    /// base.Defeat, bypassing this class's Defeat and its scoring.
    /// </summary>
    bool endAttack;

    /// <summary>
    /// Direction in degrees the final charges travel. The weak spot is placed on the opposite side.
    /// </summary>
    float finalAttackDirection;

    public void InitVarioBros(List<DodgeSpot> dodgespots)
    {
        this.dodgespots = dodgespots;

        varioA.Init(level, dodgespots);
        varioB.Init(level, dodgespots);
        varioC.Init(level, dodgespots);

        // weakspot
        WeakSpot.transform.parent = null;
        WeakSpot.gameObject.SetActive(true);
        WeakSpot.move = false;
        WeakSpot.Init(manager);
    }

    public void SetFinal()
    {
        // Zeroing startDelay skips Update's start-up block, so the brothers are not vanished, the
        // HUD is not shown and WeakSpot.move is not set here. An actionDelay of 0.001 makes the
        // first charge fire on the next frame.
        isFinal = true;
        startDelay = 0;

        actionDelay = 0.001f;
        reverse = NumExtensions.Random(100f) < 50f;
       
        hp = 150f;
        hpMAX = hp;

        finalAttackDirection = 90f * NumExtensions.Random(4);

        Vector2 WeakSpotOffset = Vector2.zero;
        // The 80 to 100 and 260 to 280 windows catch directions near 90 and 270. For those, the
        // weak spot is shifted 1.8 units left or right at random; other directions keep a zero
        // offset.
        if (finalAttackDirection > 80f && finalAttackDirection < 100f)
        {
            WeakSpotOffset.x = NumExtensions.Random(100f) < 50f ? -1.8f : 1.8f;
        }
        if (finalAttackDirection > 260f && finalAttackDirection < 280f)
        {
            WeakSpotOffset.x = NumExtensions.Random(100f) < 50f ? -1.8f : 1.8f;
        }
        WeakSpot.SetMoveLengthAndAngle(5f, finalAttackDirection + 180f);
        WeakSpot.SetOffset(WeakSpotOffset);
        WeakSpot.UpdatePos();

        // Repeats the length 5, the angle and the offset given to the weak spot, so each brother
        // starts 1.25 units from it at 0, +120 and -120 degrees from the direction, all rotated
        // direction plus 90. For direction 90, the weak spot sits at angle 270 and the brothers at
        // 90, 210 and -30.
        Vector2 WeakSpotPos = Geom.ToVectorDeg(5f, finalAttackDirection + 180f) + WeakSpotOffset;
        varioA.SetPos(WeakSpotPos + Geom.ToVectorDeg(1.25f, finalAttackDirection));
        varioB.SetPos(WeakSpotPos + Geom.ToVectorDeg(1.25f, finalAttackDirection + 120f));
        varioC.SetPos(WeakSpotPos + Geom.ToVectorDeg(1.25f, finalAttackDirection - 120f));
        varioA.transform.localEulerAngles = new Vector3(0f, 0f, finalAttackDirection + 90f);
        varioB.transform.localEulerAngles = new Vector3(0f, 0f, finalAttackDirection + 90f);
        varioC.transform.localEulerAngles = new Vector3(0f, 0f, finalAttackDirection + 90f);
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
                varioC.Vanish();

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
                if(isFinal)
                {
                    // Five glitch effects are spread at 72-degree steps (360 / 5 in integer math),
                    // each at radius 0.25 plus a random amount. base.Defeat is then called
                    // directly, so this class's flash, warning and points never run on this path.
                    if(endAttack)
                    {
                        // Get rid of weak spot
                        manager.RemoveAimable(WeakSpot);
                        // fx
                        for (int i = 0; i < 5; i++)
                        {
                            manager.FXGlitchHit(WeakSpot.gameObject.transform.position.XY() + Geom.ToVectorDeg(0.25f + NumExtensions.Random(0.25f), i * (360 / 5)));
                        }
                        Destroy(WeakSpot.gameObject);

                        Destroy(this.gameObject);
                        base.Defeat();
                        return;
                    }
                    // Starts are taken from the weak spot's current position, so the charges
                    // follow it if it has moved. Each brother travels 9.5 units along
                    // finalAttackDirection from its 1.25-unit offset.
                    Vector2 weakSpotPos = WeakSpot.transform.position.XY();
                    if(vIndex == 0)
                    {
                        Vector2 start = weakSpotPos + Geom.ToVectorDeg(1.25f, finalAttackDirection);
                        varioA.StartVertical(start, start + Geom.ToVectorDeg(9.50f, finalAttackDirection));
                        actionDelay = 0.1f;
                        vIndex = 1;
                        return;
                    }
                    if(vIndex == 1)
                    {
                        Vector2 start = weakSpotPos + Geom.ToVectorDeg(1.25f, finalAttackDirection + 120f);
                        varioB.StartVertical(start, start + Geom.ToVectorDeg(9.50f, finalAttackDirection));
                        actionDelay = 0.1f;
                        vIndex = 2;
                        return;
                    }
                    if (vIndex == 2)
                    {
                        Vector2 start = weakSpotPos + Geom.ToVectorDeg(1.25f, finalAttackDirection - 120f);
                        varioC.StartVertical(start, start + Geom.ToVectorDeg(9.50f, finalAttackDirection));
                        vIndex = 0;
                        // After the third charge, 4 seconds pass before the endAttack branch
                        // closes the fight.
                        actionDelay = 4f;
                        reverse = !reverse;

                        endAttack = true;
                        return;
                    }
                } else
                {
                    // A shift of 180 turns every start, end and rotation half a turn, swapping the
                    // two ends of each pass.
                    float shift = 0f;
                    if(reverse)
                    {
                        shift = 180;
                    }

                    // Each pass runs from 4.5 units out at one angle to 4.5 units out at the angle
                    // 180 degrees later, crossing the centre. A goes 90 to 270, B 210 to 390 and C
                    // 330 to 150, rotated 0, 120 and 240.
                    if (vIndex == 0)
                    {
                        varioA.StartVertical(Geom.ToVectorDeg(4.5f, 90 + shift), Geom.ToVectorDeg(4.5f, 270 + shift));
                        varioA.transform.localEulerAngles = new Vector3(0, 0, 0 + shift);
                        actionDelay = 0.5f;
                        vIndex = 1;
                        return;
                    }
                    if (vIndex == 1)
                    {
                        varioB.StartVertical(Geom.ToVectorDeg(4.5f, 210f + shift), Geom.ToVectorDeg(4.5f, 390f + shift));
                        varioB.transform.localEulerAngles = new Vector3(0f, 0f, 120f + shift);
                        actionDelay = 0.5f;
                        vIndex = 2;
                        return;
                    }
                    if (vIndex == 2)
                    {
                        varioC.StartVertical(Geom.ToVectorDeg(4.5f, 330 + shift), Geom.ToVectorDeg(4.5f, 150 + shift));
                        varioC.transform.localEulerAngles = new Vector3(0f, 0f, 240f + shift);
                        vIndex = 0;
                        // After C, the cycle waits 4 seconds and reverse flips, so the next round
                        // runs every pass the other way.
                        actionDelay = 4f;
                        reverse = !reverse;
                    }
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
        if (s != null)
        {
            if (hp > 0)
            {
                if (s.isUltrashot)
                {
                    // Ultrashots deal damage once per volley, because only a volleyID newer than
                    // the stored one counts.
                    if (volleyID < s.volleyID)
                    {
                        Hurt(s.GetDamage(20));
                    }
                }
                else
                {
                    Hurt(s.GetDamage(20));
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

            volleyID = s.volleyID;
            s.Destroy(false);
        }
        Bolt b = hit.GetComponent<Bolt>();
        if (b != null)
        {
            if (hp > 0)
            {
                // Plain bolts deal 1 and feed the super bar before the defeat check. Super bolts
                // feed it only when the boss survives.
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
        // Returns false when already defeated. Damage is cast to int, which drops the fraction.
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

        // Only a non-final defeat hides the HUD and unlocks the achievement. A final defeat sets
        // the player's hurt delay to 180 instead.
        if (!isFinal)
        {
            bossHUD.Hide();
            manager.UnlockAchievement("variobros");
        } else
        {
            manager.P1.SetHurtDelay(180);
        }

        WeakSpot.DefeatFX();

        level.manager.P1.StartWarning();
        level.SetWarningDelay(1.5f);
        manager.FocusPoint.SetFocusTarget(WeakSpot.transform.position, 0.1f);
        manager.CreateRipple(WeakSpot.transform.position, true, true, false);
        if (manager.isClassic)
        {
            manager.AddMultiplyerBonus((Vector2)WeakSpot.transform.position + new Vector2(0f, 1.5f), 100);
            GameInfo.gamemaster.AddPoints(manager.CalculatePoints(100));
        }
        else
        {
            manager.P1.AddSuperHit(transform.position, -1, 100);
            GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
        }



        // The weak spot was unparented in InitVarioBros, so it must be destroyed separately from
        // the boss.
        Destroy(WeakSpot.gameObject);
        Destroy(gameObject);
        base.Defeat();
    }
}
