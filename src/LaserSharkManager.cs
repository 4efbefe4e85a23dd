/*
 * Runs a boss fight against three laser sharks and their ship, first as a scripted intro and then
 * as a fight that escalates through phases. The sharks report back through SignalStun,
 * SignalNextShark, SignalDeath and DecreaseBuffer, and these calls move FightPhase from 0 to 4,
 * while Update schedules attacks for the current phase. The HP on the HUD is a shared buffer plus
 * the three sharks' HP, and sharks can only die once the buffer is used up. When the last phase
 * ends, a survivor retreats into the ship, and DefeatFinal and EndFight handle the defeat scene,
 * scoring, music and the level transition.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;
using TMPro;

public class LaserSharkManager : BossBase
{
    [SerializeField]
    private BossLaserShark[] sharks;
    /// <summary>
    /// Sharks that were alive when phase 3 began; phase 3 volleys and the final retreat read from
    /// this list.
    /// </summary>
    private List<BossLaserShark> sharksRemain;
    /// <summary>
    /// Lowest HP already sent to the HUD, so the bar is only updated when the total drops.
    /// </summary>
    private float prevHP;
    [SerializeField]
    private SharkShip ship;
    [HideInInspector]
    public int FightPhase;
    public bool IsIntro = true;
    private int sharkIndex;
    private bool reverse;
    public bool IsFightOver;
    /// <summary>
    /// Step of the intro sequence, 0 through 3.
    /// </summary>
    private int action;
    private float actionDelay;
    private float actionFactor;
    /// <summary>
    /// Shared HP that must be used up before any shark can die.
    /// </summary>
    public float hpBuffer = 100f;
    /// <summary>
    /// Stuns counted in the current phase; two stuns advance phase 0 and phase 1.
    /// </summary>
    private int sharkKOs;
    private bool CanDie;
    public int sharkTimes = 10;
    private float sharkAttackDelay;
    private int currentSharkPhase2;
    private float enemySpawnDelay = 8f;
    /// <summary>
    /// One flag per shark, set by SignalStun and cleared when that shark signals with
    /// signalSharkPhase; any set flag pauses phase 2 and phase 3 attacks.
    /// </summary>
    public bool[] stuns;
    private float camOrigY;
    private float endDelay = 5f;
    [SerializeField]
    private UltimateLaser laserTest;
    private float laserTestDelay = 2f;

    [SerializeField]
    private AudioClip ostLaserSharksIntro;
    [SerializeField]
    private AudioClip ostLaserSharksLoop;
    [SerializeField]
    private AudioClip ostLaserDefeat;

    /// <summary>
    /// Initializes exactly three sharks, so the array needs at least three entries; the loop
    /// track's call receives the intro clip's length.
    /// </summary>
    public override void InitBoss(GameManager manager, LevelManager_Endless level, BossHUD hud)
    {
        base.InitBoss(manager, level, hud);
        sharks[0].Init(this, level);
        sharks[1].Init(this, level);
        sharks[2].Init(this, level);
        stuns = new bool[3];
        prevHP = hpMAX;
        ship.Init(manager, level, false);
        IsIntro = true;
        action = 0;
        actionDelay = 1f;
        // The intro pans from this height up to 12.
        camOrigY = Camera.main.transform.position.y;
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, camOrigY), 0.05f);
        manager.master.music.PlayMusicB(ostLaserSharksIntro, 0f, false);
        manager.master.music.PlayMusicA(ostLaserSharksLoop, ostLaserSharksIntro.length);
    }
    void Start()
    {
        
    }
    public void DecreaseBuffer(float hpToRemove)
    {
        // Once the buffer reaches zero, further calls do nothing, so CanDie is set and passed to
        // the sharks only once.
        if (hpBuffer > 0f)
        {
            hpBuffer -= hpToRemove;
            if (hpBuffer <= 0f)
            {
                hpBuffer = 0f;
                CanDie = true;
                foreach (BossLaserShark shark in sharks)
                    shark.SetCanDie();
            }
        }
    }
    void Update()
    {
        if (IsIntro)
        {
            UpdateIntro();
        }
        else
        {
            UpdateBossFight();
        }
    }
    public void UpdateIntro()
    {
        float dTime = manager.GetTimeFactor();
        // The action checks are separate ifs, so a step that advances also runs the next step's
        // code in the same frame.
        if (action == 0)
        {
            actionDelay -= manager.deltatime;
            if (actionDelay <= 0f)
            {
                action = 1;
                actionFactor = 0f;
                ship.gameObject.SetActive(true);
                ship.SetState(SharkShip.ShipState.Intro);
                ship.SetPos(new Vector2(0f, -20f));
                ship.PlayAppear();
            }
        }
        if (action == 1)
        {
            float prevFactor = actionFactor;
            // At 0.003 per step the rise takes about 333 steps.
            actionFactor.Step(0.003f * manager.tStep, 1f);
            float focusY = camOrigY + (12f - camOrigY) * actionFactor.EaseInOut();
            manager.FocusPoint.SetFocusTarget(new Vector2(0f, focusY), 0.1f);
            if (actionFactor > 0.05f)
            {
                float factor = actionFactor.FindMidFactor(0.05f, 1f);
                // From a factor of 0.05 onward, the ship rises from -15 to 30.
                float y = -15f + 45f * factor.EaseOut();
                ship.SetPos(new Vector2(0, y));
            }
            if (actionFactor > 0.1f)
            {
                float factor = actionFactor.FindMidFactor(0.1f, 1f);
                // The shake fades linearly from 0.06 to 0 over the rest of the rise.
                float mag = 0.06f - 0.06f * factor;
                float magS = 0.06f - 0.06f * factor;
                manager.ShakeCam(mag, magS, true, 0.01f, 0.01f);
            }
            // Fires only on the step that crosses 0.85, so the intro scene starts once.
            if (prevFactor < 0.85f && actionFactor >= 0.85f)
            {
                level.lasersharkIntro.gameObject.SetActive(true);
                level.lasersharkIntro.StartScene();
            }
            if (actionFactor >= 1f)
            {
                action = 2;
                actionDelay = 3.25f;
            }
        }
        if (action == 2)
        {
            // Steps 2 and 3 count down with the time factor, while step 0 uses deltatime.
            if (actionDelay.Countdown(dTime))
            {
                action = 3;
                actionDelay = 1f;
                level.cutscene.EndCutscene();
                bossHUD.Show();
                manager.SetTimerActive(true);
                ship.SetState(SharkShip.ShipState.IdleBack);
            }
        }
        if (action == 3)
        {
            if (actionDelay.Countdown(dTime))
            {
                // Leaving intro mode hands Update over to UpdateBossFight, and shark 0 opens phase
                // 0.
                IsIntro = false;
                sharks[0].gameObject.SetActive(true);
                sharks[0].StartShoot();

            }
        }
    }
    public void UpdateBossFight()
    {
        if (IsFightOver)
        {
            // After the wait the ship descends under a cutscene; endDelay then stays at or below
            // zero, so this runs once.
            if (endDelay > 0)
            {
                endDelay -= manager.deltatime;
                if (endDelay <= 0f)
                {
                    ship.GoingDown();
                    level.cutscene.StartCutscene();
                    manager.FocusPoint.SetFocusTarget(ship.transform.position, 0.05f);
                }
            }
        }
        else
        {
            if (hp > 0f)
            {
                // Total HP is rebuilt each frame from the buffer and the three sharks; once it
                // reaches 0 it is no longer recomputed.
                hp = hpBuffer + sharks[0].hp + sharks[1].hp + sharks[2].hp;
                if (hp < 0f)
                    hp = 0f;
                if (hp < prevHP)
                {
                    prevHP = hp;
                    bossHUD.SetHP((int)hp);
                }
            }
            if (FightPhase == 1)
            {
                // Phase 1 attacks continue only until two stuns occur; SignalNextShark then moves
                // the fight to phase 2.
                if (sharkKOs < 2)
                {
                    sharkAttackDelay -= manager.deltatime;
                    if (sharkAttackDelay <= 0)
                    {
                        sharkAttackDelay = 2f;
                        sharkIndex++;
                        if (sharkIndex >= 3)
                            sharkIndex = 0;
                        // A stunned shark loses its turn, and the next one is tried after 0.25 s
                        // instead of 2 s.
                        if (stuns[sharkIndex])
                        {
                            sharkAttackDelay = 0.25f;
                        }
                        else
                        {
                            sharks[sharkIndex].gameObject.SetActive(true);
                            sharks[sharkIndex].StartShoot();
                        }
                    }
                    
                }
            }
            if (FightPhase == 2)
            {
                // Phase 2 waits while any shark is stunned.
                bool canAttack = true;
                for (int a = 0; a < 3; a++)
                {
                    if (stuns[a])
                        canAttack = false;
                }
                if (canAttack)
                {
                    sharkAttackDelay -= manager.deltatime;
                    if (sharkAttackDelay <= 0f)
                    {
                        if (!sharks[0].IsDead)
                        {
                            // Living sharks get PrepShoot arguments 0.5, 1 and 1.5 in array order,
                            // and the next volley comes 4 s later.
                            sharks[0].PrepShoot(0.5f);
                            sharks[0].gameObject.SetActive(true);
                        }
                        if (!sharks[1].IsDead)
                        {
                            sharks[1].PrepShoot(1f);
                            sharks[1].gameObject.SetActive(true);
                        }
                        if (!sharks[2].IsDead)
                        {
                            sharks[2].PrepShoot(1.5f);
                            sharks[2].gameObject.SetActive(true);
                        }
                        sharkAttackDelay = 4f;
                        reverse = !reverse;
                        
                    }
                }
            }
            if (FightPhase == 3)
            {
                bool canAttack = true;
                for (int a = 0; a < 3; a++)
                {
                    if (stuns[a])
                        canAttack = false;
                }
                if (canAttack)
                {
                    sharkAttackDelay -= manager.deltatime;
                    if (sharkAttackDelay <= 0f)
                    {
                        // reverse flips once before the loop and once per shark: with two
                        // survivors it flips three times and ends inverted, with three it flips
                        // four times and ends unchanged.
                        reverse = !reverse;
                        for (int a = 0; a < sharksRemain.Count; a++)
                        {
                            BossLaserShark shark = sharksRemain[a];
                            reverse = !reverse;
                            shark.StartShoot();
                            shark.gameObject.SetActive(true);
                        }
                        
                        sharkAttackDelay = 2.5f;

                    }
                    
                }
            }
        }
    }
    /// <summary>
    /// Before the buffer is empty, a death changes only enemySpawnDelay. The first death after that
    /// opens phase 3, and a death in phase 3 ends the fight.
    /// </summary>
    public void SignalDeath(BossLaserShark shark)
    {
        if (IsFightOver)
            return;
        enemySpawnDelay = 1f;
        if (CanDie)
        {
            if (FightPhase == 3)
            {
                FightPhase = 4;
                endDelay = 2f;

                IsFightOver = true;
                // The combo is saved only outside classic mode.
                if (!GameInfo.isClassic)
                    manager.P1.SaveCombo();
                sharksRemain = new List<BossLaserShark>();
                for (int a = 0; a < 3; a++)
                {
                    if (!sharks[a].IsDead)
                    {
                        sharksRemain.Add(sharks[a]);
                        manager.RemoveAimable(sharks[a]);
                    }
                }
                manager.FocusPoint.SetFocusTarget(shark.transform.position, 0.1f);
                level.cutscene.StartCutscene();
                // Takes the first survivor, so at least one shark must still be alive here. All
                // survivors stop being aim targets, and only the first is sent back into the ship.
                ship.InsertShark(sharksRemain[0].sharkID);
                sharksRemain[0].SignalRetreat();

            }
            else
            {
                FightPhase = 3;
                sharksRemain = new List<BossLaserShark>();
                sharkAttackDelay = 2f;
                for (int a = 0; a < 3; a++)
                {
                    if (!sharks[a].IsDead)
                        sharksRemain.Add(sharks[a]);
                }
            }
        }
    }
    /// <summary>
    /// In phases 0 and 1 each call flips the value, so successive callers alternate; from phase 2
    /// on it returns the value that Update flips per volley.
    /// </summary>
    public bool CheckReverse()
    {
        if (FightPhase < 2)
            reverse = !reverse;
        return reverse;
    }
    /// <summary>
    /// signalSharkPhase marks a shark recovering from a stun: its stun flag clears and, with two
    /// stuns counted, phase 0 or phase 1 advances. In phase 0 the attack then passes to the next
    /// living shark.
    /// </summary>
    public void SignalNextShark(int sharkID, bool signalSharkPhase = false)
    {
        if (IsFightOver)
            return;
        if (signalSharkPhase)
        {
            stuns[sharkID] = false;
            if (FightPhase == 0)
            {
                if (sharkKOs >= 2)
                {
                    FightPhase = 1;
                    sharkAttackDelay = 0.25f;
                    sharkKOs = 0;
                    level.elevatorL.SetMaxOffsets(0.1f, 0.1f);
                    level.elevatorR.SetMaxOffsets(0.1f, 0.1f);
                }
            }
            else if (FightPhase == 1)
            {
                if (sharkKOs >= 2)
                {
                    FightPhase = 2;
                    sharkAttackDelay = 0.25f;
                    // Phase 2 lines the sharks up at hover heights 3, 0 and -3.
                    sharks[0].hoverY = 3f;
                    sharks[1].hoverY = 0f;
                    sharks[2].hoverY = -3f;
                    sharkKOs = 0;

                }
            }
            else if (FightPhase == 2)
            {
                sharkAttackDelay = 0.25f;
                sharks[0].hoverY = 3f;
                sharks[1].hoverY = 0f;
                sharks[2].hoverY = -3f;
            }
        }
        if (FightPhase == 0)
        {
            int killed = 0;
            // Checks up to three slots after the current index and starts the first shark with HP
            // above zero; if all are at zero, none starts.
            for (int a = 0; a < 3; a++)
            {
                sharkIndex++;
                if (sharkIndex >= 3)
                    sharkIndex = 0;
                if (sharks[sharkIndex].hp <= 0)
                {
                    killed++;
                    continue;
                }
                sharks[sharkIndex].gameObject.SetActive(true);
                sharks[sharkIndex].StartShoot();

                break;
            }
            sharkTimes += 1;
        }

    }
    /// <summary>
    /// Counts toward the two stuns that advance phase 0 and phase 1.
    /// </summary>
    public void SignalStun(int sharkID)
    {
        sharkKOs++;
        stuns[sharkID] = true;
    }
    public void DefeatFinal()
    {
        GameInfo.gamemaster.bossDefeats++;

        // Example: 3 superbolt hits add 3000 points.
        GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
        manager.SetFlash(Color.white, 0.75f, 0.05f, 0f);
        manager.ShakeCam(0.2f, 0.2f, true, 0.01f, 0.01f);
        manager.FocusPoint.SetFocusTarget(ship.transform.position, 0.1f);
        level.cutscene.StartCutscene();
        bossHUD.Hide();
        // In a single-boss Time Attack run, the screen is cleared and the music stopped instead of
        // playing the defeat theme.
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack && !GameInfo.TimeAttackAll)
        {
            manager.ClearScreen();
            manager.master.music.StopMusic(true);
        }
        else
        {
            manager.master.music.PlayMusicA(ostLaserDefeat, 0f, false);
        }


    }
    public void EndFight()
    {
        // Hardcore mode unlocks a separate achievement id; either way the level transition starts
        // with 3 as its argument and this manager is disabled.
        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
            manager.UnlockAchievement("lasersharksHC");
        else
            manager.UnlockAchievement("lasersharks");
        level.cutscene.EndCutscene();
        level.TransitionToCatacombs(3f);
        manager.IsBossFight = false;
        gameObject.SetActive(false);
    }
}
