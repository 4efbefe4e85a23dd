/*
 * Builds the survival mode's challenge waves and handles the bookkeeping around them. Most
 * Challenge and Prep methods follow one pattern: instantiate a ChallengeEnemyWave from
 * PreChallengeWave, bind it to manager, this level and bosshud with InitBoss, fill an
 * EnemyClusterSpecial (or several) with enemies or a setup callback, call FinalizeCluster, hand
 * the cluster to the wave with AddCluster, and move manager.FocusPoint. EndChallenge resets the
 * timer, UI and wave counters once a challenge is over. UpdateLevelSFX, UpdateBackgroundStuff and
 * ClearEnemies share level state such as sawface audio, scroll offsets and elevator direction, and
 * the remaining Create methods assemble reusable clusters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Playables;
using Steamworks;

public partial class LevelManager_Survival : LevelManager_Elevator
{
    /// <summary>
    /// Rains goats: the wave gets the single cluster built by CreateGoatRain, and the focus target
    /// sits high at (0, 6).
    /// </summary>
    void PrepGoatRain()
    {
        // The wave sits at the origin; its enemies come from the clusters added below, not from
        // the wave's own position.
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2f);
        challengeWave.AddCluster(CreateGoatRain());
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 6f), 0.1f);
    }
    void PrepScrapRush()
    {
        // (125, 125) * 0.01 gives a uniform scale of 1.25 for every fodder in both boxes.
        Vector2 scale = new Vector2(125f, 125f) * 0.01f;
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        // Two mirrored 3 by 10 fodder boxes at x = 6 and x = -6, which differ only in the angle
        // argument: 180 on the right side, 0 on the left.
        challengeWave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(6f, 0f), 3, 10, scale, 180f, 3.5f, currentClusterID));
        challengeWave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(-6f, 0f), 3, 10, scale, 0f, 3.5f, currentClusterID));
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0.5f), 0.1f);
    }
    /// <summary>
    /// Like PrepGoatRain, but the cluster comes from CreateGoatRift and the focus stays centred.
    /// </summary>
    void PrepGoatRift()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2f);
        challengeWave.AddCluster(CreateGoatRift());
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0f), 0.1f);
    }
    /// <summary>
    /// Sets no challenge effects of its own, unlike PrepGoatRain and PrepGoatRift; when it runs
    /// through ChallengeWave, the 1.5 second effect there is the only one.
    /// </summary>
    void PrepBubbleParty()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);

        // Four swooper clusters sit in a rectangle at (±4.5, ±1.5), and two more sit on the
        // horizontal edges at (±7.5, 0), each with the same count and timing arguments.
        challengeWave.AddCluster(CreateBubbleSwoopers(manager.Pre_Swooper, new Vector2(4.5f, 1.5f), 5, 5f, 0f, currentClusterID));
        challengeWave.AddCluster(CreateBubbleSwoopers(manager.Pre_Swooper, new Vector2(4.5f, -1.5f), 5, 5f, 0f, currentClusterID));

        challengeWave.AddCluster(CreateBubbleSwoopers(manager.Pre_Swooper, new Vector2(-4.5f, 1.5f), 5, 5f, 0f, currentClusterID));
        challengeWave.AddCluster(CreateBubbleSwoopers(manager.Pre_Swooper, new Vector2(-4.5f, -1.5f), 5, 5f, 0f, currentClusterID));

        challengeWave.AddCluster(CreateBubbleSwoopers(manager.Pre_Swooper, new Vector2(-7.5f, 0f), 5, 5f, 0f, currentClusterID));
        
        challengeWave.AddCluster(CreateBubbleSwoopers(manager.Pre_Swooper, new Vector2(7.5f, 0f), 5, 5f, 0f, currentClusterID));

        // The top corners get copter clusters whose fourth argument differs (1 on the right, 2 on
        // the left); the bottom corners at y = -3 get fodder clusters.
        challengeWave.AddCluster(CreateBubbleCopters(manager.Pre_Medusa, new Vector2(7.5f, 3f), 5, 1f, 2f, currentClusterID, true));
        challengeWave.AddCluster(CreateBubbleCopters(manager.Pre_Medusa, new Vector2(-7.5f, 3f), 5, 2f, 2f, currentClusterID, true));
        challengeWave.AddCluster(CreateBubbleFodders(PreFodderFreeLV1, new Vector2(7.5f, -3f), 5, 0f, 5f, currentClusterID));
        challengeWave.AddCluster(CreateBubbleFodders(PreFodderFreeLV1, new Vector2(-7.5f, -3f), 5, 0f, 5f, currentClusterID));



        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0.5f), 0.1f);
    }
    /// <summary>
    /// Starts the shared 1.5 second challenge effect and then runs whatever prepAction the current
    /// challenge holds, so currentChallenge must be set first.
    /// </summary>
    void ChallengeWave()
    {
        StartChallengeFX(1.5f);
        currentChallenge.prepAction();
    }

    /// <summary>
    /// Spawns the scarecrow miniboss on one side and binds it to a special cluster that uses
    /// PrepBatSupport with bat and bat-cluster prefabs.
    /// </summary>
    void ChallengeScarecrowKing()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2.5f);
        // The x position is either -7 or 7, chosen by NumExtensions.Chance(100f); the cluster, the
        // scarecrow and the focus all use this same position.
        Vector2 pos = new Vector2(NumExtensions.Chance(100f) ? -7.0f : 7.0f, 0f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, pos, Quaternion.identity);
        cluster.InitCluster("ClusterScarecrow", manager, this, cluster.PrepBatSupport);
        cluster.SetEnemyPrefab(PreBat);
        cluster.SetClusterPrefab(PreClusterBat);

        EnemyScarecrow scarecrow = Instantiate<EnemyScarecrow>(PreScarecrow, pos, Quaternion.identity);
        // InitEnemy links the scarecrow to the cluster before Init and InitKing, and InitKing also
        // hands it the challenge wave.
        scarecrow.InitEnemy(manager, cluster);
        scarecrow.Init(this, 0.0001f); //Hack to get bat pos to work
        scarecrow.InitKing(challengeWave);

        bossGlow.Appear(scarecrow.gameObject);
        // The glow and the miniboss link both point at the scarecrow's GameObject, so both must
        // follow its instantiation.
        cluster.SetMiniboss(scarecrow.gameObject);

        manager.FocusPoint.SetFocusTarget(new Vector2(pos.x, 0f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }

    /// <summary>
    /// Like ChallengeScarecrowKing, but with a flailer prince, a horde hole at its spawn point and
    /// bats sent out through PrepBatHole.
    /// </summary>
    void ChallengePrinceOfFlails()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2.5f);
        Vector2 pos = new Vector2(NumExtensions.Chance(100f) ? -7.0f : 7.0f, 0f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, pos, Quaternion.identity);
        cluster.InitCluster("ClusterFlailer", manager, this, cluster.PrepBatHole);
        cluster.SetEnemyPrefab(PreBat);
        cluster.SetClusterPrefab(PreClusterBat);
        cluster.ShowBossHUD(2.5f);

        EnemyFlailer flailer = Instantiate<EnemyFlailer>(PreFlailer, pos, Quaternion.identity);
        flailer.InitEnemy(manager, cluster);
        flailer.Init(this, false);
        // currentChallenge.specialParameter is passed straight through to InitPrince.
        flailer.InitPrince(challengeWave, currentChallenge.specialParameter, true);

        bossGlow.Appear(flailer.gameObject);

        // Five sparks around the flailer: 360/5 * u gives angles 0, 72, 144, 216 and 288 for u =
        // 0..4, each paired with 0.15f.
        for (int u = 0; u < 5; u++)
        {
            manager.SparkFX(pos + Geom.ToVectorDeg(0.15f,360f/5f * u));
        }
        cluster.SetMiniboss(flailer.gameObject);

        manager.FocusPoint.SetFocusTarget(new Vector2(pos.x, 0f), 0.1f);
        cluster.FinalizeCluster();
        // Horde hole 0 is shown and moved to the flailer's position, so both use the same random
        // side.
        ShowHordeHole(0);
        hordeHoles[0].SetPos(pos);
        // On the right (x = 7) the spawn direction is 0; on the left (x = -7) it is 180.
        if (pos.x > 0f)
        {
            cluster.SetSpawnDirection(0);
        }
        else
        {
            cluster.SetSpawnDirection(180f);
        }
        challengeWave.AddCluster(cluster);
    }
    /// <summary>
    /// Builds a wyrm challenge whose layout is chosen by currentChallenge.specialParameter; any
    /// value other than 0 or 1 adds no wyrms and finalizes an empty cluster.
    /// </summary>
    void ChallengeWyrms()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2.5f);
        Vector2 pos = new Vector2(NumExtensions.Chance(100f) ? -7.0f : 7.0f, 0f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, pos, Quaternion.identity);
        cluster.InitCluster("ClusterWyrmChallenge", manager, this, cluster.PrepWyrms);
        if (currentChallenge.specialParameter == 0)
        {
            // Four wyrms whose second arguments step by 30 (45, 75, 105, 135); each fourth
            // argument is the second plus 180, and cluster IDs run from currentClusterID to
            // currentClusterID + 3.
            cluster.AddEnemy(CreateWyrm(9f, 45, false, 225f, currentClusterID));
            cluster.AddEnemy(CreateWyrm(9f, 75, false, 255f, currentClusterID+1));
            cluster.AddEnemy(CreateWyrm(9f, 105, false, 285f, currentClusterID + 2));
            cluster.AddEnemy(CreateWyrm(9f, 135, false, 315f, currentClusterID + 3));
        }
        // Large Circle Spoke
        if (currentChallenge.specialParameter == 1)
        {
            // Six wyrms with inc = 24: the second arguments are 30, 54, 78, 102, 126 and 150, and
            // the fourth arguments run 195 to 315 (15 + 24u + 180); each gets ID currentClusterID
            // + u.
            for (int u = 0; u < 6; u++)
            {
                float inc = 24f;
                cluster.AddEnemy(CreateWyrm(9f, 30f + inc * u, false, 15f + inc * u + 180f, currentClusterID + u));
            }
        }
        // The focus goes to (0, 6) whichever side pos picked; here pos only places the cluster
        // object.
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 6f), 0.1f);


        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    /// <summary>
    /// The three specialParameter branches differ only in how many wyrmoids they make (8, 12 or
    /// 24); any other value leaves the cluster empty.
    /// </summary>
    void ChallengeWyrmoids()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2.5f);
        Vector2 pos = new Vector2(NumExtensions.Chance(100f) ? -7.0f : 7.0f, 0f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, pos, Quaternion.identity);
        cluster.InitCluster("ClusterWyrmoidsChallenge", manager, this, cluster.PrepWyrms);
        if (currentChallenge.specialParameter == 0)
        {
            int total = 8;
            for (int u = 0; u < total; u++)
            {
                // Each call gets a random value from NumExtensions.Random(360f) and a second value
                // of 7 plus up to 3; the index argument runs from 4 to 3 + total, and the boolean
                // alternates, true for even u. With total = 8, that argument covers 4..11.
                CreateWyrmoid(cluster, 15f, NumExtensions.Random(360f), 7f + NumExtensions.Random(3f), 4 + u, total, u % 2 == 0, -1);
            }
        }
        if (currentChallenge.specialParameter == 1)
        {
            int total = 12;
            for (int u = 0; u < total; u++)
            {
                CreateWyrmoid(cluster, 15f, NumExtensions.Random(360f), 7f + NumExtensions.Random(3f), 4 + u, total, u % 2 == 0, -1);
            }
        }
        if (currentChallenge.specialParameter == 2)
        {
            int total = 24;
            for (int u = 0; u < total; u++)
            {
                CreateWyrmoid(cluster, 15f, NumExtensions.Random(360f), 7f + NumExtensions.Random(3f), 4 + u, total, u % 2 == 0, -1); 
            }
        }
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0f), 0.1f);


        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    /// <summary>
    /// Mirrors ChallengeWyrms with CreateWyrmXMAS, except that every wyrm gets cluster ID -1 and
    /// each branch sets its own focus target.
    /// </summary>
    void ChallengeWyrmsXMAS()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud);
        StartChallengeFX(2.5f);
        Vector2 pos = new Vector2(NumExtensions.Chance(100f) ? -7.0f : 7.0f, 0f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, pos, Quaternion.identity);
        cluster.InitCluster("ClusterWyrmChallenge", manager, this, cluster.PrepWyrms);
        if (currentChallenge.specialParameter == 0)
        {
            cluster.AddEnemy(CreateWyrmXMAS(9f, 45, false, 225f,-1));
            cluster.AddEnemy(CreateWyrmXMAS(9f, 75, false, 255f, -1));
            cluster.AddEnemy(CreateWyrmXMAS(9f, 105, false, 285f, -1));
            cluster.AddEnemy(CreateWyrmXMAS(9f, 135, false, 315f, -1));
            manager.FocusPoint.SetFocusTarget(new Vector2(0f, 6f), 0.1f);

        }
        // Large Circle Spoke
        if (currentChallenge.specialParameter == 1)
        {
            for (int u = 0; u < 6; u++)
            {
                float inc = 24f;
                cluster.AddEnemy(CreateWyrmXMAS(9f, 30f + inc * u, false, 15f + inc * u + 180f, -1));
            }
            manager.FocusPoint.SetFocusTarget(new Vector2(0f, 6f), 0.1f);

        }
        if (currentChallenge.specialParameter == 2)
        {
            for (int u = 0; u < 6; u++)
            {
                // 360/6 is integer division and gives exactly 60, so the six wyrms sit at 0, 60,
                // ..., 300 while their first argument grows from 9 to 14.
                float inc = 360/6;
                cluster.AddEnemy(CreateWyrmXMAS(9f+1f*u, 0f + inc * u, false, -10000, -1));
            }
            manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0f), 0.1f);
        }


        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    /// <summary>
    /// Ends the run with the samurai boss: no ChallengeEnemyWave is made, and the boss itself is
    /// initialized as the final fight in InstaDeath mode.
    /// </summary>
    void ChallengeInstaDeath()
    {
        BossSamuraiSurvival boss = Instantiate<BossSamuraiSurvival>(PreSamurai, new Vector3(0f, 6f), Quaternion.identity);
        boss.InitBoss(manager, this, bosshud, isFinal: false);
        // InitSamurai receives the level's dodgespots, and SetSurvivalType must come before
        // InitFinal.
        boss.InitSamurai(dodgespots);
        boss.SetSurvivalType(BossSamuraiSurvival.SurvivalType.InstaDeath);
        boss.InitFinal();
        // With isFinalWave set, a later EndChallenge only clears finalChallenge and returns,
        // skipping all of its wave bookkeeping.
        isFinalWave = true;
        isFinalChallenge = true;
        manager.UnlockAchievement("thisendsnow");
        StartChallengeFX(2.5f);
        // chesterDelay becomes 15 here, while EndChallenge sets secretChesterDelay to 15 on
        // certain waves.
        chesterDelay = 15f;



        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 6f), 0.1f);
        manager.sfx.PlayStrong(sfxEnd, 1f, 0.35f, 0f);
    }
    void ChallengeBatsEverywhere()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud, isFinal: false);
        StartChallengeFX(2.5f);
        // The bat challenges set flashlightDelay to 0.5; ChallengeSaturnNight does the same.
        flashlightDelay = 0.5f;
        float cx = NumExtensions.Chance(100f) ? -7.0f : 7.0f;
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, new Vector3(cx, 0f), Quaternion.identity);
        cluster.InitCluster("ClusterBatsEverywhere", manager, this, cluster.PrepBatsEverywhere);
        cluster.SetEnemyPrefab(PreBat);
        // Uses PrefabCluster as the cluster prefab, whereas the scarecrow and flailer challenges
        // use PreClusterBat.
        cluster.SetClusterPrefab(PrefabCluster);
        manager.spellFadeDelay = 2.5f;
        manager.FocusPoint.SetFocusTarget(new Vector2(cx, 0f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    void ChallengeGoatPhallanx()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud, isFinal: false);
        StartChallengeFX(2.5f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, new Vector3(0f, 0f), Quaternion.identity);
        cluster.InitCluster("ClusterGoatPhallanx", manager, this, cluster.PrepGoatPhallanx);
        // Goats come from the shared poolGoat, and SetClusterHits gives the current cluster ID a
        // value of 75.
        cluster.SetEnemyPool(poolGoat);
        cluster.SetClusterPrefab(PrefabCluster);
        SetClusterHits(currentClusterID, 75);
        manager.spellFadeDelay = 2.5f;
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    void ChallengeBatWall()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud, isFinal: false);
        StartChallengeFX(2.5f);
        flashlightDelay = 0.5f;
        // Starts further out than the other side-spawned challenges: x is ±12 instead of ±7.
        float cx = NumExtensions.Chance(100f) ? -12f : 12.0f;
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, new Vector3(cx, 0f), Quaternion.identity);
        cluster.InitCluster("ClusterBatWall", manager, this, cluster.PrepBatWall);
        cluster.SetEnemyPrefab(PreBat);
        cluster.SetClusterPrefab(PrefabCluster);
        // After InitCluster, the cluster is initialized again through Init with the name and
        // currentClusterID.
        cluster.Init("ClusterBatWall", manager, currentClusterID);
        manager.spellFadeDelay = 2.5f;
        manager.FocusPoint.SetFocusTarget(new Vector2(cx, 0f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    void ChallengeSaturnNight()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud, isFinal: false);
        StartChallengeFX(2.5f);
        flashlightDelay = 0.5f;
        float cx = NumExtensions.Chance(100f) ? -7.0f : 7.0f;
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, new Vector3(cx, 0f), Quaternion.identity);
        // Sets no enemy or cluster prefab; everything the cluster needs has to come from
        // PrepSaturnNight.
        cluster.InitCluster("ClusterSaturnNight", manager, this, cluster.PrepSaturnNight);
        manager.spellFadeDelay = 2.5f;
        manager.FocusPoint.SetFocusTarget(new Vector2(cx, 0f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    void ChallengeBubbleTrouble()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud, isFinal: false);
        StartChallengeFX(2.5f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, new Vector3(0f, 0f), Quaternion.identity);
        cluster.InitCluster("ClusterBubbleTrouble", manager, this, cluster.PrepBubbleTrouble);
        manager.spellFadeDelay = 2.5f;
        // The focus moves low to (0, -5), unlike the other challenges, which centre it or raise
        // it.
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, -5f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }
    void ChallengeUpDownLeftRight()
    {
        ChallengeEnemyWave challengeWave = Instantiate<ChallengeEnemyWave>(PreChallengeWave, new Vector3(0f, 0f), Quaternion.identity);
        challengeWave.InitBoss(manager, this, bosshud, isFinal: false);
        StartChallengeFX(2.5f);
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, new Vector3(0f, 0f), Quaternion.identity);
        // Uses the same cluster name as ChallengeBubbleTrouble but sets itself up through
        // PrepUpDownLeftRight.
        cluster.InitCluster("ClusterBubbleTrouble", manager, this, cluster.PrepUpDownLeftRight);
        manager.spellFadeDelay = 2.5f;
        manager.FocusPoint.SetFocusTarget(new Vector2(0f, 0f), 0.1f);
        cluster.FinalizeCluster();
        challengeWave.AddCluster(cluster);
    }

    /// <summary>
    /// Takes 15 goats from poolGoat, parks them far above the play area and returns the finalized
    /// cluster for the caller to add to a wave.
    /// </summary>
    EnemyClusterSpecial CreateGoatRain()
    {
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, Vector3.zero, Quaternion.identity);
        cluster.InitCluster("RainCluster", manager, this, cluster.PrepRainCluster);
        cluster.SetEnemyPool(poolGoat);
        // Converting from a Vector2 makes z zero; y = 100 keeps the goats off screen until the
        // cluster moves them.
        Vector3 vpos = new Vector2(0f, 100f);
        for (int u = 0; u < 15; u++)
        {
            EnemyBase goat = poolGoat.Get();
            goat.transform.position = vpos;
            goat.SetPos(vpos);
            // Every rain goat gets 2 HP and a facing chosen by NumExtensions.Chance(100f).
            goat.HP = 2;
            goat.Flip(NumExtensions.Chance(100f));
            // Only the first ten goats (u = 0..9) start spawning now; the last five are set up
            // without StartSpawn.
            if (u < 10)
            {
                goat.StartSpawn();
            }
            // InitEnemy comes after the position and HP are set and before FinalizeCluster, so the
            // cluster sees all 15 goats when it is finalized.
            goat.InitEnemy(manager, cluster);
        }
        
        cluster.FinalizeCluster();
        return cluster;
    }
    /// <summary>
    /// Adds no enemies itself; it only gives the cluster the goat pool and the wheel cluster
    /// prefab, and PrepGoatRift uses them later.
    /// </summary>
    EnemyClusterSpecial CreateGoatRift()
    {
        EnemyClusterSpecial cluster = Instantiate<EnemyClusterSpecial>(PreClusterSpecial, Vector3.zero, Quaternion.identity);
        cluster.InitCluster("RiftCluster", manager, this, cluster.PrepGoatRift);
        cluster.SetEnemyPool(poolGoat);
        cluster.SetClusterPrefab(PreClusterWheel);
        cluster.FinalizeCluster();
        return cluster;
    }
    /// <summary>
    /// Plays the sawface loop only while some code has raised sawfaceLoopSignals since the last
    /// call; the counter is cleared every time, so each call needs a new signal or the sound stops.
    /// </summary>
    void UpdateLevelSFX()
    {
        if (sawfaceLoopSignals > 0)
        {
            // On a fresh start the volume resets to 0.6, the start clip plays once, and the loop
            // clip is delayed by exactly the start clip's length so the loop follows on from it.
            if (!srcSawFace.isPlaying)
            {
                sawfaceVol = 0.6f;
                srcSawFace.volume = sawfaceVol;
                srcSawFace.PlayOneShot(sfxSawfaceStart);
                srcSawFace.clip = sfxSawfaceLoop;
                srcSawFace.PlayDelayed(sfxSawfaceStart.length);
            }
            else
            {
                // While the sound keeps playing, sawfaceVol is adjusted with NumExtensions.Step
                // using 0.005 and 0.4 and then applied to the source.
                NumExtensions.Step(ref sawfaceVol, 0.005f, 0.4f);
                srcSawFace.volume = sawfaceVol;
            }
            sawfaceLoopSignals = 0;
        }
        else
        {
            srcSawFace.Stop();
        }
    }
    /// <summary>
    /// Scrolls the chain and background layers by the time factor and elevator speed, and turns the
    /// elevator toward its target direction.
    /// </summary>
    void UpdateBackgroundStuff()
    {
        if (manager.GetTimeFactor() > 0f)
        {
            // The chain offset falls by 0.25 per scaled tick and wraps by adding 3.36; for
            // example, -3.30 minus 0.10 gives -3.40, which wraps to -0.04. Only one wrap happens
            // per call.
            ChainOffsetY += -0.25f * manager.GetTimeFactor() * ElevatorSpeedFactor;
            if (ChainOffsetY <= -3.36f)
            {
                ChainOffsetY += 3.36f;
            }
            // The background offset rises by 0.3 per scaled tick and wraps at 7.2 the same way.
            BackgroundOffsetY += 0.3f * manager.GetTimeFactor() * ElevatorSpeedFactor;
            if (BackgroundOffsetY >= 7.2f)
            {
                BackgroundOffsetY -= 7.2f;
            }
        }

        // While elevatorDirectionFactor is below 1, the direction is an eased blend from
        // elevatorDirectionOrig to elevatorDirectionTarget; at 0.5 it is halfway, following
        // Tween.EaseInOut.
        if (elevatorDirectionFactor < 1f)
        {
            NumExtensions.Step(ref elevatorDirectionFactor, elevatorStep * manager.tStep, 1f);
            elevatorDirection = elevatorDirectionOrig + (elevatorDirectionTarget - elevatorDirectionOrig) * (Tween.EaseInOut(elevatorDirectionFactor));
        }
        else
        {
            // A free elevator picks a new target from NumExtensions.Slingr(40f) every 10 to 15
            // seconds. The countdown is paused while DEBUGIsFilming is set.
            if (elevatorIsFree)
            {
                if (!manager.DEBUGIsFilming)
                {
                    elevatorDirectionDelay -= manager.deltatime;
                }
                if (elevatorDirectionDelay <= 0f)
                {
                    elevatorDirectionDelay = 10f + NumExtensions.Random(5f);
                    elevatorDirectionTarget = NumExtensions.Slingr(40f);
                }
            }
            // MoveTowardsAngle takes the shortest way around 360 degrees and never overshoots the
            // target, moving at most elevatorRotateSpeed * tStep per call.
            elevatorDirection = Mathf.MoveTowardsAngle(elevatorDirection, elevatorDirectionTarget, elevatorRotateSpeed * manager.tStep);
        }
    }
    /// <summary>
    /// Removes every active object tagged Enemy and every danger bullet; anything currently grabbed
    /// is left alone.
    /// </summary>
    void ClearEnemies()
    {
        GameObject[] allEnemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (var baddy in allEnemies)
        {
            EnemyBase enemy;
            // The components are checked in a fixed order (EnemyBase, SamuraiBomb,
            // EnemyVarioBlock, SamuraiOmniBody), and an object is handled by the first type it
            // has.
            if (baddy.TryGetComponent<EnemyBase>(out enemy))
            {
                if (!enemy.isGrabbed)
                {
                    // NoPoints and NoPower are set before DestroyEnemy so the clear gives no score
                    // or power.
                    enemy.NoPoints = true;
                    enemy.NoPower = true;
                    enemy.DestroyEnemy();
                }
            }
            else
            {
                SamuraiBomb bomb;
                if (baddy.TryGetComponent<SamuraiBomb>(out bomb))
                {
                    if (!bomb.isGrabbed)
                    {
                        bomb.NoPoints = true;
                        bomb.Defeat(true);
                    }
                }
                else
                {
                    EnemyVarioBlock varioBlock;
                    if (baddy.TryGetComponent<EnemyVarioBlock>(out varioBlock))
                    {
                        if (!varioBlock.isGrabbed)
                        {
                            varioBlock.NoPoints = true;
                            varioBlock.Defeat(true);
                        }
                    }
                    else
                    {
                        SamuraiOmniBody omni;
                        if (baddy.TryGetComponent<SamuraiOmniBody>(out omni))
                        {
                            // The omni body vanishes without the grabbed check the other types
                            // get.
                            omni.Vanish();
                        }
                    }
                }
            }
        }
        GameObject[] allBullets = GameObject.FindGameObjectsWithTag(Tags.DangerBullet);
        foreach (var bullet in allBullets)
        {
            DangerBullet dangerBullet = bullet.GetComponent<DangerBullet>();
            if (dangerBullet != null)
            {
                if (!dangerBullet.isGrabbed)
                {
                    dangerBullet.StopSound();
                    // Bullets are deactivated, not destroyed, and their sound is stopped first.
                    bullet.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Closes a regular challenge: it restarts the 30 second challenge countdown, counts the
    /// survived wave, resets the timer display and advances the creep cluster.
    /// </summary>
    public void EndChallenge()
    {
        if (isFinalWave)
        {
            finalChallenge = false;
            return;
        }
        challengeDelay = 30f;
        challengeDelayInterval = challengeDelay;
        isChallenge = false;
        // survivalProgressPrev moves up by 0.1, while the chaos delay below still reads
        // survivalProgress.
        survivalProgressPrev += 0.1f;
        wavesSurvived++;

        if (isSpecialEvent)
        {
            // During a special event, the secret chest timer is set to 15 after waves 1, 4, 6 and
            // 8.
            if(wavesSurvived == 1)
            {
                secretChesterDelay = 15f;
            }
            if (wavesSurvived == 4)
            {
                secretChesterDelay = 15f;
            }
            if (wavesSurvived == 6)
            {
                secretChesterDelay = 15f;
            }
            if (wavesSurvived == 8)
            {
                secretChesterDelay = 15f;
            }
        }
        // The chaos wave delay shrinks as progress grows: survivalProgress 0.5 gives 5 - 1.5 = 3.5
        // seconds.
        float delay = 5f - 3f * survivalProgress;
        chaosWave.SetDelay(delay);
        tickThreshold = 5f;
        timerScaleBonus = 1f;
        timerScale = 1f;
        timeFX = 1f;
        timerAppearFactor = 0f;
        AdjustTimerPos();

        txtTimeSec.enabled = true;
        txtTimeMS.enabled = true;
        txtTimeMiddle.enabled = true;
        txtWavesRemain.enabled = true;


        progressBar.SetActive(true);
        // The counter displayed is one less than wavesRemaining after the decrement: 4 becomes 3
        // and shows "WAVES REMAIN: 2". Once it reaches 1 or less, final wave mode begins.
        wavesRemaining--;
        if (wavesRemaining > 1)
        {
            txtWavesRemain.SetText("WAVES REMAIN: " + (wavesRemaining - 1).ToString());
        }
        else
        {
            isFinalWave = true;
            // In final wave mode, finalChallengeStep is 5 plus a NumExtensions.Random(3) value,
            // the HUD turns red and enlarged, and tickThreshold rises to 29.
            finalChallengeStep = 5 + NumExtensions.Random(3);
            txtWavesRemain.SetText("FINAL WAVE");
            txtWavesRemain.fontSize = 64;
            Color finalColor = new Color(1f, 0.25f, 0.25f, 1f);
            txtWavesRemain.color = finalColor;
            txtTimeSec.color = finalColor;
            txtTimeMS.color = finalColor;
            txtTimeMiddle.color = finalColor;
            txtTitle.color = finalColor;
            txtTitle.fontSize = 48f;
            txtTitleShadow.fontSize = 48f;
            tickThreshold = 29f;

        }
        // The timer scale is applied after both branches, using the values of 1 reset above.
        timer.transform.localScale = new Vector3(timerScale * timerScaleBonus, timerScale * timerScaleBonus);
        waveTime = 0f;

        // From waveLevel 3 on, the first EndChallenge starts creep cluster A at level 0; later
        // calls raise its level and set its creep delay to 1.
        if (waveLevel >= 3 && creepClusterA == null)
        {
            creepLvA = 0;
            StartCreepClusterA();
        }
        else if (creepClusterA != null)
        {
            creepLvA++;
            creepClusterA.SetCreepDelay(1f);
        }

        startWaveDelay = 1.5f;
        // currentWaveIndex -1 together with startWaveDelay 1.5 queues the next regular wave
        // sequence from its start.
        currentWaveIndex = -1;
    }

    /// <summary>
    /// Builds a one-enemy cluster around a ChainARang bound to a dodge spot; the cluster is neither
    /// returned nor added to a wave.
    /// </summary>
    void CreateChainaRang(DodgeSpot spot, bool aimHigh, float shootdelay, Vector2 posOffset,bool stationary = false,int clusterID = -1)
    {
        EnemyCluster cluster = Instantiate<EnemyCluster>(PrefabCluster, Vector2.zero, Quaternion.identity);
        cluster.Init("ChainarangCluster", manager,clusterID);
        // The ChainARang is created at y = -100, off screen, and Init runs before InitEnemy and
        // SetPosOffset.
        ChainARang chainARang = Instantiate<ChainARang>(PreChainaRang, new Vector3(0f, -100f), Quaternion.identity);
        chainARang.Init(this, spot, aimHigh, shootdelay,stationary);
        chainARang.InitEnemy(manager, cluster);
        chainARang.SetPosOffset(posOffset);
        cluster.FinalizeCluster();
    }

    /// <summary>
    /// Fills an invader box with rows * columns copies of preInvader; if either is 0, no invaders
    /// are created.
    /// </summary>
    public void CreateInvaderBox(EnemyInvader preInvader, Vector2 centerPos, float moveDir, int rows, int columns, float forceMoveDelay = -1.0f, float moveWaitDelay = 1.0f, bool flipInvaders = false, bool isVertical = false,int clusterID = -1)
    {
        EnemyClusterInvaderBox cluster = Instantiate<EnemyClusterInvaderBox>(PreClusterInvaderBox, centerPos, Quaternion.identity);
        cluster.Init("ClusterInvader", manager, clusterID);
        // Whatever value is passed in, flipInvaders is replaced by centerPos.x < 0, so boxes left
        // of centre always flip.
        flipInvaders = centerPos.x < 0f;
        
        cluster.InitCluster(moveDir, rows, columns, forceMoveDelay, moveWaitDelay, isVertical, flipInvaders, 1f);
        for (int u = 0; u < rows * columns; u++)
        {
            EnemyInvader invader = Instantiate<EnemyInvader>(preInvader, new Vector3(0f, -100f), Quaternion.identity);
            // The Init value is ((float)u / rows) * columns: with rows 2, columns 5 and u = 3, it
            // is 1.5 * 5 = 7.5.
            invader.Init(this, (float)u / (rows) * columns);
            invader.InitEnemy(manager, cluster);
        }

        cluster.FinalizeCluster();
    }
    /// <summary>
    /// Same as CreateInvaderBox, but always uses the PreInvaderLV1 prefab.
    /// </summary>
    public void CreateInvaderBoxLV1(Vector2 centerPos, float moveDir, int rows, int columns, float forceMoveDelay = -1.0f, float moveWaitDelay = 1.0f, bool flipInvaders = false, bool isVertical = false, int clusterID = -1)
    {
        EnemyClusterInvaderBox cluster = Instantiate<EnemyClusterInvaderBox>(PreClusterInvaderBox, centerPos, Quaternion.identity);
        cluster.Init("ClusterInvader", manager, clusterID);
        flipInvaders = centerPos.x < 0f;

        cluster.InitCluster(moveDir, rows, columns, forceMoveDelay, moveWaitDelay, isVertical, flipInvaders, 1f);
        for (int u = 0; u < rows * columns; u++)
        {
            EnemyInvader invader = Instantiate<EnemyInvader>(PreInvaderLV1, new Vector3(0f, -100f), Quaternion.identity);
            // Uses the same value formula as CreateInvaderBox, so both builders pass identical
            // numbers to each invader.
            invader.Init(this, (float)u / (rows) * columns);
            invader.InitEnemy(manager, cluster);
        }

        cluster.FinalizeCluster();
    }
}
