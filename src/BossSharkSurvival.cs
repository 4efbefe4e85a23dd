/*
 * Runs the survival-mode laser shark boss: InitShark picks one shark, hooks up its HP bar and
 * either plays an intro (normal) or starts fighting at once (final). Update counts down the intro
 * delay and then moves the horde holes and spawns goat wheel hordes on a timer. Defeat plays the
 * effects, unlocks the achievement for that shark, awards points and schedules destruction.
 * isFinal must be set through SetFinal before InitShark, and InitLV2 needs InitShark to have
 * chosen sharkSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;

public class BossSharkSurvival : BossBaseSurvival
{
    [SerializeField] List<BossLaserShark> sharks;
    [SerializeField] List<SpriteRenderer> sharksIntro;
    [SerializeField] List<string> introAnims;
    BossLaserShark sharkSelected;
    [SerializeField] LaserSharksIntro intro;
    /// <summary>
    /// battleDelay is the one-second wait before the non-final fight starts, destroyDelay stays
    /// zero until Defeat arms it, and hordeDelay is the wait before the first horde.
    /// </summary>
    float battleDelay = 1, destroyDelay, hordeDelay = 3;

    /// <summary>
    /// hordeFactor runs from 0 up to 1 and shrinks the horde hole distance, while hordeDirection
    /// keeps growing each step.
    /// </summary>
    float hordeFactor = 0,hordeDirection;
    bool reverseHorde;
    bool reverse;

    int selectIndex;
    int lvl = 1;

    float hpFinal = 75;

    public override void InitBoss(GameManager manager, LevelManager_Survival level, BossHUD hud, bool isFinal = false)
    {
        base.InitBoss(manager, level, hud, isFinal);

    }

    /// <summary>
    /// The index must be valid for sharks, sharksIntro and introAnims alike, since all three lists
    /// are read with it.
    /// </summary>
    public void InitShark(int index)
    {
        selectIndex = index;
        sharkSelected = sharks[index];
        sharkSelected.InitSurvival(this, level);
        // Parenting the HP bar to the shark keeps it one unit below the shark as the shark moves.
        hpbar.transform.parent = sharkSelected.transform;
        hpbar.transform.localPosition = new Vector3(0, -1);
        hpbar.SetHPFactor(1);
        //shark intro
        if (!GameInfo.isClassic)
        {
            sharkSelected.hp = 150;
        }
        if (!isFinal)
        {
            sharksIntro[index].gameObject.SetActive(true);
            intro.gameObject.SetActive(true);
            intro.Init(level, introAnims[index]);
        }
        else
        {
            // The final fight skips the intro, so battleDelay is zeroed to keep Update from
            // starting the battle a second time.
            battleDelay = 0;
            StartBattle((int)sharkSelected.hp);
            sharkSelected.gameObject.SetActive(true);
            sharkSelected.StartShoot();
            sharkSelected.SetFinal(hpFinal);

        }

        // These seed the alternation read by CheckReverse and the choice of hole for level 2
        // hordes.
        reverse = NumExtensions.Chance(100);
        reverseHorde = NumExtensions.Chance(100);

    }
    public void SetFinal()
    {
        isFinal = true;
    }
    /// <summary>
    /// Must come after InitShark, because it calls into sharkSelected.
    /// </summary>
    public void InitLV2()
    {
        lvl = 2;
        sharkSelected.InitLV2();
    }

    private void Update()
    {
        // Only the non-final path waits; when the delay crosses zero the HUD, the shark, its
        // firing and the horde holes all start together.
        if (battleDelay > 0 && !isFinal)
        {
            battleDelay -= manager.deltatime;
            if (battleDelay <= 0)
            {
                StartBattle((int)(sharkSelected.hp));
                sharkSelected.gameObject.SetActive(true);
                sharkSelected.StartShoot();
                level.ShowHordeHole(0);
                if(lvl == 2)
                {
                    level.ShowHordeHole(1);
                }


            }
        }

        if (destroyDelay > 0)
        {
            destroyDelay -= manager.deltatime;
            if (destroyDelay <= 0)
            {
                Destroy(gameObject);
            }
        }

        //horde update
        if(battleDelay <= 0 && !isFinal)
        {
            // Until hordeFactor reaches 1 it is stepped up each tick, pulling the holes inward.
            if(hordeFactor < 1)
            {
                NumExtensions.Step(ref hordeFactor, 0.005f * manager.tStep, 1);
            }
            hordeDirection += 0.2f * manager.tStep;
            // With hordeFactor 0 the distance is 15; with hordeFactor 1 it is 6.5.
            float hordeDist = 15 - 8.5f * hordeFactor;
            Vector2 hordePos = Geom.ToVectorDeg(hordeDist, hordeDirection);
            level.hordeHoles[0].SetPos(hordePos);

            if(lvl == 2)
            {
                // The second hole uses the same distance with the angle offset by 180.
                Vector2 hordePos2 = Geom.ToVectorDeg(hordeDist, hordeDirection + 180);
                level.hordeHoles[1].SetPos(hordePos2);
            }

            hordeDelay -= manager.deltatime;
            if(hordeDelay <= 0)
            {
                // Level 1 waits 5 seconds between hordes, and level 2 waits 3.
                hordeDelay = 5;
                
                if(lvl == 2)
                {
                    hordeDelay = 3;
                    if (reverseHorde)
                    {
                        level.SpawnGoatWheelHorde(level.hordeHoles[1].transform.position, 0.005f, -1);
                    }
                    else
                    {
                        level.SpawnGoatWheelHorde(level.hordeHoles[0].transform.position, 0.005f, -1);
                    }
                    
                }
                else
                {
                    level.SpawnGoatWheelHorde(hordePos, 0.005f, -1);
                }

                // Toggling after each spawn makes level 2 hordes come from the two holes in turn.
                reverseHorde = !reverseHorde;
            }
        }
    }
    /// <summary>
    /// Returns the current value and then flips it, so consecutive calls alternate.
    /// </summary>
    public bool CheckReverse()
    {
        bool returnReverse = reverse;
        reverse = !reverse;
        return returnReverse;
    }


    /// <summary>
    /// Calls only the base Defeat, so the effects, points and delayed destruction of the override
    /// below are skipped.
    /// </summary>
    public void EndFinal()
    {
        base.Defeat();
        Destroy(gameObject);
    }
    public void SetHPBar(float factor)
    {
        hpbar.SetHPFactor(factor);
    }

    public override void Defeat()
    {
        manager.SetFlash(Color.white, 0.75f,0.05f, 0);
        manager.ShakeCam(0.2f, 0.2f, true, 0.03f, 0.03f);
        manager.CreateRipple(sharkSelected.transform.position, true, true, false);
        level.manager.P1.StartWarning();
        level.SetWarningDelay(1.5f);
        manager.FocusPoint.SetFocusTarget(sharkSelected.transform.position);

        // Indices 0, 1 and 2 each unlock one achievement; any other index unlocks none.
        if(selectIndex == 0)
        {
            manager.UnlockAchievement("breaker");
        }
        if(selectIndex == 1)
        {
            manager.UnlockAchievement("flash");
        }
        if(selectIndex == 2)
        {
            manager.UnlockAchievement("blitz");
        }

        if (hpbar != null)
        {
            hpbar.HideObject();
        }
        if (isFinal)
        {
            level.manager.P1.SetHurtDelay(180);
        }

        if (manager.isClassic)
        {
            manager.AddMultiplyerBonus(sharkSelected.transform.position + new Vector3(0, 1.5f), 100);
            GameInfo.gamemaster.AddPoints(manager.CalculatePoints(100));
        }
        else
        {
            manager.P1.AddSuperHit(sharkSelected.transform.position, -1);
            GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
        }
        // The boss HUD and horde holes belong only to the non-final fight.
        if (!isFinal)
        {
            manager.bossHUD.Hide();

            level.hordeHoles[0].Vanish();
            if(lvl == 2)
            {
                level.hordeHoles[1].Vanish();
            }
        }
        // Update destroys the object once these 1.5 seconds have passed.
        destroyDelay = 1.5f;
        base.Defeat();
    }


    /// <summary>
    /// In the final fight the boss HUD is not used; the attached hpbar shows health instead.
    /// </summary>
    public void StartBattle(int hp)
    {
        if (!isFinal)
        {
            manager.bossHUD.SetHPMax(hp);
            manager.bossHUD.SetHP(hp);
            manager.bossHUD.Show();
        }
    }

    /// <summary>
    /// In the final fight the bar shows hp against hpFinal, so hp 37.5 gives a factor of 0.5.
    /// </summary>
    public void UpdateHP(float hp)
    {
        if (!isFinal)
        {
            manager.bossHUD.SetHP((int)hp);
        }
        else
        {
            if(hpbar != null)
            {
                hpbar.SetHPFactor(hp / hpFinal);
            }
            
        }
    }

   
    
}
