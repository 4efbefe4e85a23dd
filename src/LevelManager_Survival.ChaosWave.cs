/*
 * Builds enemy clusters and HUD feedback for a survival mode. SpawnChaosWave fills one of four
 * chaos slots with a cluster chosen at random by wave level. SpawnWyrmoidWave spreads a ring of
 * wyrmoids that grows by one on each call. Helper builders cover goat spirals, ghost fodder arcs,
 * fire-bat circles and a secret Chester miniboss. Nearly every builder follows the same order:
 * instantiate a cluster prefab, Init it with a name and the manager, create and attach enemies,
 * then call FinalizeCluster. The nested Waves classes turn action callbacks and squad IDs into
 * Wave entries that WavesLV1 lists for level one.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class LevelManager_Survival : LevelManager_Elevator
{
    #region Chaos Wave
    /// <summary>
    /// Takes goats from poolGoat instead of instantiating them. Each goat starts with HP 1 and is
    /// parked at (0, -100); both the transform and SetPos get that point, so the two positions
    /// agree before the cluster takes over. FinalizeCluster runs after every goat is attached, and
    /// SetSurvival runs after that.
    /// </summary>
    protected EnemyCluster CreateGoatSpiral(int number = 30, int clusterID = -1)
    {
        EnemyClusterEncrouch cluster = Instantiate(PreClusterEncrouch, Vector3.zero, Quaternion.identity);
        cluster.Init("ClusterEncrouch", manager, clusterID);

        for (int i = 0; i < number; i++)
        {
            EnemyBase goat = poolGoat.Get();
            goat.transform.position = new Vector3(0f, -100f);
            goat.SetPos(new Vector3(0f, -100f));
            goat.HP = 1;
            goat.InitEnemy(manager, cluster);
        }

        cluster.FinalizeCluster();
        cluster.SetSurvival();

        return cluster;
    }

    /// <summary>
    /// Places number fodders per row on an arc around center, 12.5 degrees apart, and each row sits
    /// one unit farther out than the last. The result holds every fodder of every row in one
    /// cluster.
    /// </summary>
    protected EnemyCluster CreateFodderGhosts(int number, int rows, Vector2 center, float length, float direction, int clusterID = -1)
    {
        EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        cluster.Init("ClusterGhost", manager, clusterID);

        GhostClusterFX ghostFX = cluster.gameObject.AddComponent<GhostClusterFX>();
        ghostFX.Init(manager, cluster);

        // Stereo pan comes from the x of a point 12.5 units from center along direction, divided
        // by 10 and clamped to [-1, 1]; for example, an x of 12.5 gives 1.25, which is clamped to
        // 1.
        float pan = (center + Geom.ToVectorDeg(12.5f, direction)).x / 10f;
        pan = pan.Clamp(-1f, 1f);
        sfx.PlayGhostSpawn(pan);

        // Worked example with number 5 and direction 90: dirStart is 90 - 31.25 = 58.75, so the
        // fodders get 58.75, 71.25, 83.75, 96.25 and 108.75 degrees.
        float dirStart = direction - number * 12.5f / 2f;
        for (int row = 0; row < rows; row++)
        {
            // flip resets for each row and toggles before use, so the first fodder in a row gets
            // false and the rest alternate true, false, true.
            bool flip = true;
            for (int index = 0; index < number; index++)
            {
                flip = !flip;
                float dir = dirStart + index * 12.5f;
                float dist = length + row * 1f;
                Vector2 p = center + Geom.ToVectorDeg(dist, dir);
                EnemyFodder fodder = Instantiate(manager.Pre_Fodder, p, Quaternion.identity);
                fodder.InitSpawn(manager, dist, dir, flip);
                fodder.InitEnemy(manager, cluster);
                fodder.SetAnimator(animFodderGhost);
                fodder.InitGhost();
            }
        }

        return cluster;
    }

    /// <summary>
    /// Creates one bat cluster for each circle, each holding numPerCircle bats that spawn at y -50
    /// under targetPos. Each cluster starts at a bearing spaced 360/circles from the previous one,
    /// offset by startDir, and every cluster is returned in creation order.
    /// </summary>
    protected List<EnemyCluster> CreateFireBatsCircle(int numPerCircle, int circles, Vector2 targetPos, float attackDelay, float attackInterval, float radius, float rotateSpeed, float startDir = 0f, int clusterID = -1)
    {
        List<EnemyCluster> clusterList = new List<EnemyCluster>();
        float delta = 360f / circles;

        for (int i = 0; i < circles; i++)
        {
            EnemyClusterBat cluster = Instantiate(PreClusterBat, targetPos, Quaternion.identity);
            cluster.Init("ClusterFireBatsCircle", manager, clusterID);

            for (int j = 0; j < numPerCircle; j++)
            {
                CrystalBat crystalBat = Instantiate(PreBat, new Vector3(targetPos.x, -50f), Quaternion.identity);
                crystalBat.InitEnemy(manager, cluster);
                crystalBat.Init(this, true, 0f);
                crystalBat.InitFreeBat(false);
                // Staggers the circles: circle i gets attackDelay + attackInterval*i and a shared
                // attackInterval*circles. With delay 1, interval 0.5 and 3 circles, the circles
                // get 1, 1.5 and 2, and each one gets 1.5 as its shared value.
                crystalBat.InitShoot(attackDelay + attackInterval * i, attackInterval * circles, false);
                crystalBat.autoflip = false;
                crystalBat.batIndex = j;

                // Only the first bat of each circle is marked leader and raised to sort order 1.
                if (j == 0)
                {
                    crystalBat.IsLeader = true;
                    crystalBat.SetSortOrder(1);
                }           
            }

            cluster.PrepFirebats(targetPos, radius, startDir + delta * i, rotateSpeed);
            cluster.FinalizeCluster();
            clusterList.Add(cluster);
        }

        return clusterList;
    }
    #endregion

    #region Timer and Progress
    [SerializeField]
    float DEBUG_ChallengeInterval = 30f;

    float timeFX = 1f;
    float tickFactor = 1f;

    /// <summary>
    /// Returns early when the HUD is hidden. Otherwise it eases the timer's y from 1.6 toward its
    /// final height, which is -0.4, or -0.7 on the final wave, using EaseOut of timerAppearFactor.
    /// A factor of 0 gives 1.6, and an ease value of 1 gives the final height. The waves-remaining
    /// label moves to 0.15, or 0.36 on the final wave.
    /// </summary>
    void AdjustTimerPos()
    {
        if (manager.DEBUGHideHud)
        {
            return;
        }

        float timePos = 1.6f;
        float timePosFinal = -0.4f;
        float wavePos = 0.15f;
        if (isFinalWave)
        {
            timePosFinal = -0.7f;            
            wavePos = 0.36f;
        }

        float adjustTime = timePos + (timePosFinal - timePos) * Tween.EaseOut(timerAppearFactor);
        timerParent.transform.localPosition = new Vector3(0f, adjustTime, 0f);

        wavesRemain.transform.localPosition = new Vector3(0f, wavePos, 0f);
    }

    float timerScale = 1f;
    float timerScaleBonus = 1f;
    float tickThreshold = 5f;
    float musicPitch = 1f;
    bool firstBiome = true;

    float challengeDelay = 30f;
    float challengeDelayInterval = 30f;

    /// <summary>
    /// Each challenge interval adds up to 0.1 on top of survivalProgressPrev. progressFactor rises
    /// from 0 to 1 as challengeDelay counts down from challengeDelayInterval to 0. For example, 15
    /// left of 30 gives 0.5, so progress becomes prev + 0.05 and the bar is 22 times that wide.
    /// </summary>
    void UpdateProgressBar()
    {
        float progressFactor = 1f - challengeDelay / challengeDelayInterval;
        survivalProgress = survivalProgressPrev + progressFactor * 0.1f;
             
        renderProgressBar.size = new Vector2(22f * survivalProgress, 0.55f);
        // The edge sprite is always 0.05 wider than the fill, so it stays visible around the fill.
        renderProgressBarEdge.size = new Vector2(22f * survivalProgress + 0.05f, 0.55f);

        // In the last 5 seconds the bar's scale grows from 0.55 toward 0.60 as challengeDelay
        // approaches 0, through one minus FindMidFactor over 0 to 5.
        if (challengeDelay < 5f)
        {
            float scale = 0.55f + (0.05f - 0.05f * challengeDelay.FindMidFactor(0f, 5f));
            progressBar.transform.localScale = new Vector3(scale, scale, 1f);
        }

        if (progressPulse)
        {
            // The pulse speeds up near the deadline, from a rate of 0.02 up to 0.12, scaled by the
            // frame step. The red channel then swings between 0.8 and 0.2 through EaseInOut.
            float pulseScale = 0.02f + (0.1f - 0.1f * challengeDelay.FindMidFactor(0f, 5f));
            progressPulseFactor += pulseScale * manager.tStep;
            float factor = 0.80f - 0.6f * Tween.EaseInOut(progressPulseFactor);
            renderProgressBar.color = new Color(factor, 0.64f, 0.5f);
        }
        else
        {
            // Resetting the accumulator makes each new pulse start from the same color.
            progressPulseFactor = 0f;
        }
    }
    #endregion

    #region Spawning Patterns

    int forceChaosWyrmDelay = 3;
    int wyrmoidNum = 3;

    /// <summary>
    /// Does nothing during a challenge. Otherwise it checks at most four slots starting at
    /// chaosPosIndex, stepping one way with wraparound over 0 to 3. The first empty slot gets a new
    /// chaos cluster, and chaosPosIndex then jumps to a different slot at random. If all four slots
    /// are occupied, nothing spawns and the index stays where the walk ended. The next chaos wave
    /// is always rescheduled.
    /// </summary>
    public void SpawnChaosWave()
    {
        if (isChallenge)
        {
            return;
        }

        // Picks whether the search walks up or down through the slots for this call.
        bool direction = NumExtensions.Chance(100f);

        for (int i = 0; i < 4; i++)
        {
            if (chaosClusters[chaosPosIndex] == null)
            {
                int previous = chaosPosIndex;
                EnemyCluster cluster = CreateChaosCluster();
                chaosClusters[chaosPosIndex] = cluster;

                float safetyTimer = 0f;
                // Re-rolls until the index differs from the slot just filled, so the next spawn
                // moves elsewhere.
                while (safetyTimer < 20f)
                {
                    chaosPosIndex = NumExtensions.Random(4);

                    if (chaosPosIndex != previous)
                    {
                        break;
                    }
                }

                //done
                break;
            }
            else
            {
                if (direction)
                {
                    chaosPosIndex += 1;
                    if (chaosPosIndex > 3)
                    {
                        chaosPosIndex = 0;
                    }
                }
                else
                {
                    chaosPosIndex -= 1;
                    if (chaosPosIndex < 0)
                    {
                        chaosPosIndex = 3;
                    }
                }
            }
        }

        // The wave gap shrinks with progress: 0 gives 5 seconds, 0.5 gives 3.5, and 1 gives 2.
        float delay = 5f - survivalProgress * 3f;

        chaosWave.SetDelay(delay);
    }

    float chesterDelay = 15f;
    int cdIndex = 10;

    int wyrmoidsToSpawn = 3;

    /// <summary>
    /// Skips during challenges or while a wyrmoid cluster is still alive, so only one exists at a
    /// time. It spreads wyrmoidsToSpawn wyrmoids evenly on a 15-unit circle, and the count grows by
    /// one per call until it reaches 32.
    /// </summary>
    public void SpawnWyrmoidWave()
    {
        if (isChallenge)
        {
            return;
        }

        if (currentWyrmoidCluster != null)
        {
            return;
        }

        currentWyrmoidCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        currentWyrmoidCluster.Init("WyrmoidCluster", manager, -1);

        // Each wyrmoid is placed at the previous dir plus delta. With 3 wyrmoids this gives 480,
        // 600 and 720 degrees, which are the same as 120, 240 and 360.
        float dir = 360f;
        float delta = 360f / wyrmoidsToSpawn;

        bool flip = NumExtensions.Chance(100f);

        for (int i = 0; i < wyrmoidsToSpawn; i++)
        {
            float dirNext = dir + delta;
            // Each wyrmoid gets a target radius from 7 plus a random amount up to 3, an attack
            // delay of 5 + i, and an interval equal to the ring size, so the members are staggered
            // one apart.
            CreateWyrmoid(currentWyrmoidCluster, 15f, dirNext, 7f + NumExtensions.Random(3f), 5 + i, wyrmoidsToSpawn, flip);
            dir = dirNext;
        }

        currentWyrmoidCluster.FinalizeCluster();
        currentWyrmoidCluster.tag = "Untagged";

        if (wyrmoidsToSpawn < 32)
        {
            wyrmoidsToSpawn += 1;
        }

        chaosWave.SetDelay(5f);

    }

    /// <summary>
    /// The range of choices widens with waveLevel. Level 0 gives only 0 (the fodder wheel), 1 rolls
    /// Random(2), 2 rolls Random(3), 3 to 6 roll Random(waveLevel), and 7 or more roll Random(7).
    /// The first roll is always overwritten by one of these branches.
    /// </summary>
    private EnemyCluster CreateChaosCluster()
    {
        int roll = NumExtensions.Random(3);
        if (waveLevel >= 7)
        {
            roll = NumExtensions.Random(7);
        }
        else if (waveLevel > 2)
        {
            roll = NumExtensions.Random(waveLevel);
        }
        else if (waveLevel == 2)
        {
            roll = NumExtensions.Random(3);
        }
        else if (waveLevel == 1)
        {
            roll = NumExtensions.Random(2);
        }
        else
        {
            roll = 0;
        }


        // Caps the roll at 6, the ninja case, so only the counter below can reach the wyrmoid
        // case.
        if (roll > 6)
        {
            roll = 6;
        }

        // Every third call forces the wyrmoid case, whatever the wave level. The counter starts at
        // 3, so the first two calls bring it to 2 and 1, and the third call forces it and resets
        // it to 3.
        forceChaosWyrmDelay -= 1;
        if (forceChaosWyrmDelay <= 0)
        {
            roll = 7;
            forceChaosWyrmDelay = 3;
        }

        switch (roll)
        {
            case 0:
                return CreateChaosFodderWheel(chaosPositions[chaosPosIndex]);                
            case 1:
                // Each slot gets its own swing origin and direction. Slots 0 and 1 mirror each
                // other at y -3.5, slots 2 and 3 mirror each other at y 4.5, and the sign of the
                // swing alternates between them.
                Vector2 origin = Vector2.zero;
                float swing = 0f;
                if (chaosPosIndex == 0)
                {
                    origin = new Vector2(8f, -3.5f);
                    swing = 125f;
                }
                if (chaosPosIndex == 1)
                {
                    origin = new Vector2(-8f, -3.5f);
                    swing = -125f;
                }
                if (chaosPosIndex == 2)
                {
                    origin = new Vector2(-8f, 4.5f);
                    swing = 125f;
                }
                if (chaosPosIndex == 3)
                {
                    swing = -125f;
                    origin = new Vector2(8f, 4.5f);
                }

                return CreateChaosSwooper(chaosPositions[chaosPosIndex], origin, swing);
            case 2:
                return CreateChaosMedusaHex(chaosPositions[chaosPosIndex]);                
            case 3:
                return CreateChaosGrinder(chaosPositions[chaosPosIndex]);                
            case 4:
                return CreateChaosBats(chaosPositions[chaosPosIndex]);                
            case 5:
                return CreateChaosGhostFodders(chaosPositions[chaosPosIndex]);                
            case 6:
                return CreateChaosNinjas(chaosPositions[chaosPosIndex]);                
            case 7:
                // The wyrmoid count is 3 through level 2, 4 at levels 3 and 4, and 5 from level 5
                // up.
                wyrmoidNum = 3;
                if (waveLevel > 2)
                {
                    wyrmoidNum = 4;
                }
                if (waveLevel > 4)
                {
                    wyrmoidNum = 5;
                }

                return CreateChaosWyrmoid(chaosPositions[chaosPosIndex], wyrmoidNum);
            default:
                return null;
        }
    }

    /// <summary>
    /// Places five hex medusas at 1.25 around the spawn point, at 0, 72, 144, 216 and 288 degrees.
    /// Each gets 1 + 1.75*i (1, 2.75, 4.5, 6.25, 8) and a shared 8.75, so their timing is
    /// staggered, and lob shots are turned on for all of them.
    /// </summary>
    private EnemyCluster CreateChaosMedusaHex(Vector2 spawnPos)
    {
        EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        cluster.Init("ChaosCluster-Medusa", manager, -1);
                
        int medusaNum = 5;
        float delay = 1.75f;
    
        for (int i = 0; i < medusaNum; i++)
        {
            float startDir = (float)i / (float)medusaNum * 360f;
            Vector2 pos = spawnPos + Geom.ToVectorDeg(1.25f, startDir);
            EnemyMedusa medusa = Instantiate(manager.Pre_Medusa, pos, Quaternion.identity);
            medusa.Init(manager, this, pos, 0f, 1f + delay * i, medusaNum * delay, EnemyMedusa.MedusaType.Hex);            
            medusa.SetHexPos(spawnPos, startDir);
            medusa.SetLobShot(true);
            medusa.SetCluster(cluster);
        }

        cluster.FinalizeCluster();
        cluster.tag = "Untagged";

        return cluster;
    }

    /// <summary>
    /// Builds a wheel of five level-one fodders centered on the slot, with a radius of 0.85, a
    /// pulse, and an attack delay of 3.
    /// </summary>
    private EnemyCluster CreateChaosFodderWheel(Vector2 spawnPos)
    {
        EnemyClusterWheel cluster = Instantiate(PreClusterWheel, spawnPos, Quaternion.identity);
        cluster.Init("ChaosWheel", manager, -1);
        cluster.SetAttackDelay(3f);
        int num = 5;
        for (int i = 0; i < num; i++)
        {
            EnemyFodderFreeAttack fodder = Instantiate(PreFodderFreeLV1, spawnPos, Quaternion.identity);
            fodder.InitEnemy(manager, cluster);
        }

        cluster.SetRadius(0.85f);
        cluster.SetPulse();
        cluster.FinalizeCluster();
        cluster.tag = "Untagged";

        return cluster;
    }

    /// <summary>
    /// Spreads five swoopers at 0, 72, 144, 216 and 288 degrees via PrepAxe. All five share the
    /// slot position, the swing origin, and swingAngle as their range.
    /// </summary>
    private EnemyCluster CreateChaosSwooper(Vector2 spawnPos, Vector2 origin, float swingAngle)
    {
        float range = swingAngle;
       
        PlaySpawnSFX();

        EnemyCluster cluster = Instantiate(this.PrefabCluster, Vector3.zero, Quaternion.identity);
        cluster.Init("ChaosSwoopers", this.manager, -1);
        cluster.tag = "Untagged";
        int num = 5;

        float delta = 360f / num;

        for (int i = 0; i < num; i++)
        {
            EnemySwooper swooper = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity).GetComponent<EnemySwooper>();
            swooper.InitEnemy(manager, cluster);
            swooper.PrepAxe(spawnPos, origin, delta * i, range);
        }

        return cluster;

    }

    /// <summary>
    /// Stacks three grinders at y offsets +1, 0 and -1 from the slot. The value passed to Init
    /// counts 5, 4, 3 from top to bottom, or 3, 4, 5 when the slot is below y 0. The self-destruct
    /// delays are 7.5, 7.6 and 7.7.
    /// </summary>
    private EnemyCluster CreateChaosGrinder(Vector2 spawnPos)
    {
        PlaySpawnSFX();

        EnemyCluster cluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        cluster.Init("grindercluster", manager, -1);
        cluster.tag = "Untagged";

        for (int i = 0; i < 3; i++)
        {
            EnemyGrinder enemy = Instantiate(PreGrinder, spawnPos + new Vector2(0f, 1f - 1f * i), Quaternion.identity);
            float selfDestruct = 5f - 1f * i;
            if (spawnPos.y < 0f)
            {
                selfDestruct = 3f + 1f * i;
            }
            enemy.Init(this, selfDestruct);
            enemy.InitEnemy(manager, cluster);
            enemy.SetSelfDestructDelay(7.5f + i * 0.1f);
        }

        cluster.FinalizeCluster();

        return cluster;
    }

    private EnemyCluster CreateChaosBats(Vector2 spawnPos)
    {
        EnemyClusterBat cluster = Instantiate(PreClusterBat, spawnPos, Quaternion.identity);
        cluster.Init("ChaosBats", manager, -1);
        cluster.tag = "Untagged";
        // Spawns the bats 16 units from the origin along the slot's own bearing, so they start
        // beyond the slot.
        Vector2 target = Geom.ToVectorDeg(16f, Geom.DegAngle(Vector2.zero, spawnPos));

        for (int i = 0; i < 5; i++)
        {
            CrystalBat bat = Instantiate(PreBat, target, Quaternion.identity);
            bat.InitEnemy(manager, cluster);
            bat.Init(this, false, 0f);
            cluster.AddBat(bat);
        }

        // cluster.Init(this) runs only after every bat has been added through AddBat.
        cluster.Init(this);
        cluster.FinalizeCluster();

        return cluster;
    }

    /// <summary>
    /// Fills a 3 by 3 grid of ghost fodders parked off-screen and hands it to the box cluster. The
    /// box also receives its distance and angle from the slot to the origin, and it finalizes
    /// before AttackDelay is set to 2.
    /// </summary>
    private EnemyCluster CreateChaosGhostFodders(Vector2 spawnPos)
    {
        FodderClusterBox cluster = Instantiate(PreClusterBox, Vector2.zero, Quaternion.identity);
        cluster.Init("ClusterBox", manager, -1);
        cluster.tag = "Untagged";
        GhostClusterFX ghostFX = cluster.gameObject.AddComponent<GhostClusterFX>();
        ghostFX.Init(manager, cluster);

        float pan = (spawnPos.x / 10f).Clamp(-1f, 1f);

        sfx.PlayGhostSpawn(pan);

        EnemyFodderFreeAttack[,] boxedFodders = new EnemyFodderFreeAttack[3, 3];
        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 3; x++)
            {
                EnemyFodderFreeAttack fodder = Instantiate(PreFodderFreeLV1, new Vector3(0f, -100f), Quaternion.identity);
                fodder.InitEnemy(manager, cluster);
                boxedFodders[y, x] = fodder;
                fodder.SetAnimator(animFodderGhost);
                fodder.InitGhost();
            }
        }

        float dist = Geom.Distance(spawnPos, Vector2.zero);
        float angle = Geom.DegAngle(spawnPos, Vector2.zero);

        cluster.InitCluster(boxedFodders, Vector2.one, dist, angle);
        cluster.FinalizeCluster();
        cluster.AttackDelay = 2f;

        return cluster;
    }

    int ninjaIndex = -1;
    float sawfaceVol = 1f;

    /// <summary>
    /// Moves the spawn point out to 16 units along the slot's bearing but keeps the slot as every
    /// ninja's teleport center.
    /// </summary>
    private EnemyCluster CreateChaosNinjas(Vector2 spawnPos)
    {
        EnemyClusterNinja cluster = Instantiate(PreClusterNinja, Vector2.zero, Quaternion.identity);
        cluster.Init("ChaosNinjas", manager, -1);
        cluster.tag = "Untagged";

        cluster.InitCluster(drillSFX, 0);
        cluster.PlayNinjaAttack();

        Vector2 origin = spawnPos;
        spawnPos = Geom.ToVectorDeg(16f, Geom.DegAngle(Vector2.zero, spawnPos));

        // When the roll is below 33, four ninjas ring a gold ninja at 45, 135, 225 and 315
        // degrees, 2.5 units out, with staggers of 0 to 0.45. The gold ninja in the center gets
        // 0.6.
        if (NumExtensions.Random(100f) < 33f)
        {            
            for (float i = 0; i < 4f; i++)
            {
                float delta = i / 4f;
                float dir = 45f + delta * 360f;
                EnemyNinja ninjaRing = Instantiate(PreNinja, spawnPos + Geom.ToVectorDeg(2.5f, dir), Quaternion.identity);
                ninjaRing.SetTeleportCenterPos(origin);
                ninjaRing.Init(this, PreClusterNinja, null, delta, null, i * 0.15f, 0.85f, 45f);
                ninjaRing.InitEnemy(manager, cluster);
            }

            EnemyNinja ninja = Instantiate(PreNinja, spawnPos, Quaternion.identity);
            ninja.SetTeleportCenterPos(origin);
            ninja.SetGold();
            ninja.Init(this, PreClusterNinja, null, 0f, null, 0.6f, 0.75f, 0f);
            ninja.InitEnemy(manager, cluster);
        }
        else
        {            
            
            // Otherwise five ninjas ring the point at 0, 72, 144, 216 and 288 degrees, with
            // staggers of 0 to 0.6 and no gold ninja.
            for (float i = 0; i < 5f; i++)
            {
                float delta = i / 5f;
                float dir = delta * 360f;
                EnemyNinja ninjaRing = Instantiate(PreNinja, spawnPos + Geom.ToVectorDeg(2.5f, dir), Quaternion.identity);
                ninjaRing.SetTeleportCenterPos(origin);
                ninjaRing.Init(this, PreClusterNinja, null, delta, null, i * 0.15f, 0.75f, 0f);
                ninjaRing.InitEnemy(manager, cluster);
            }           
        }
        cluster.FinalizeCluster();

        return cluster;
    }

    /// <summary>
    /// Places num short wyrms 16 units out, 15 degrees apart, starting at the slot's bearing. Each
    /// one is given the opposite bearing, ang + 180, and the spawnPos parameter is overwritten
    /// inside the loop.
    /// </summary>
    private EnemyCluster CreateChaosWyrmoid(Vector2 spawnPos, int num)
    {
        EnemyCluster cluster = Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
        cluster.Init("ChaosWyrmoid", manager, -1);
        cluster.tag = "Untagged";

        float dirBase = Geom.DegAngle(Vector2.zero, spawnPos);

        for (int i = 0; i < num; i++)
        {
            float ang = dirBase + 15f * i;
            spawnPos = Geom.ToVectorDeg(16f, ang);
            EnemyWyrm e = Instantiate(PreWyrmShort, Vector3.zero, Quaternion.identity);
            e.SetCluster(cluster);
            e.Init(this.manager, spawnPos, false, false, ang + 180f);            
        }

        cluster.FinalizeCluster();

        return cluster;
    }

    /// <summary>
    /// Places the wyrmoid at length along dir. It passes -10000 to Init where CreateChaosWyrmoid
    /// passes a bearing, then sets the wyrmoid's attack timing, target radius and reverse through
    /// InitWyrmoid.
    /// </summary>
    public EnemyWyrm CreateWyrmoid(EnemyCluster cluster, float length, float dir, float radiusTarget, int attackDelay = 3, int attackInterval = 5, bool reverse = false, int clusterID = -1)
    {
        Vector2 pos = Geom.ToVectorDeg(length, dir);
        EnemyWyrm wyrm = Instantiate(PreWyrmoid, Vector3.zero, Quaternion.identity);
        wyrm.SetCluster(cluster);
        wyrm.Init(this.manager, pos, false, false, -10000f);
        wyrm.InitWyrmoid(attackDelay, attackInterval, radiusTarget, reverse);

        return wyrm;
    }
    #endregion

    #region Chester Miniboss

    /// <summary>
    /// Builds a secret Chester cluster at pos and plays its cue. The Chester starts parked at (0,
    /// -100) with a glow attached and gets 100 + 50*pieceIndex (piece 2 gives 200). It is
    /// registered with the cluster before FinalizeCluster.
    /// </summary>
    protected ClusterChester CreateChesterSecret(int cdIndex, int pieceIndex, ChesterType chesterType, Vector2 pos, bool reverse = false, bool addGuards = false)
    {
        ClusterChester cluster = Instantiate(manager.PreChesterCluster, pos, Quaternion.identity);
        cluster.Init("SecretChesterCluster", manager, -1);
        cluster.SetChesterType(chesterType, reverse);
        cluster.InitSecret();

        manager.sfx.PlayHUDStrong(sfxSecretChester);

        Chester chester = Instantiate(manager.PreChester, new Vector3(0f, -100f), Quaternion.identity);
        bossGlow.Appear(chester.gameObject);
        chester.InitSecret(manager, cluster, cdIndex, pieceIndex, 100 + pieceIndex * 50);
        chester.InitEnemy(manager, cluster);

        cluster.RegisterChester(chester);
        cluster.FinalizeCluster();

        // Guards are added after finalizing. Four guards sit 0.8 units out at 45, 135, 225 and 315
        // degrees; each guards the Chester and takes its flip.
        if (addGuards)
        {
            for (int i = 0; i < 4; i++)
            {
                float angle = 45f + i * 90;
                float radius = 0.8f;
                EnemyFodder fodder = Instantiate(manager.PreFodderGuard, pos + Geom.ToVectorDeg(radius, angle), Quaternion.identity);
                fodder.InitSpawn(manager, 0.7f, angle, true);
                fodder.SetCluster(cluster);
                fodder.GuardedObject = chester.gameObject;
                fodder.SetMoveAngle(angle);
                fodder.Flip(chester.IsFlipped());
            }
        }

        return cluster;
    }
    #endregion

    /// <summary>
    /// Passed as the clusterID by the WavesLV1 spawn actions.
    /// </summary>
    public int currentClusterID = 10000;

    private float startWaveDelay = 2f;
    int currentWaveIndex = -1;
    int fodderLevel = 1;

    int creepLvA = -1;

    int DEBUG_ForceWaveIndex = -1;

    int secretChesterCDIndex = 1;
    int asteroidDepth = 1000;

    /// <summary>
    /// Base wave list. Init must run before AddWave, because Init creates the list and stores the
    /// level that FinalizeWave forwards to.
    /// </summary>
    internal class Waves
	{
        public virtual void Init(LevelManager_Survival level)
		{
            this.level = level;
            this.waves = new List<Wave>();
		}

        /// <summary>
        /// Entries flagged excludeFromRemix are dropped unless GameInfo.isClassic is set. Every
        /// other entry is appended in call order with its squad ID.
        /// </summary>
        protected void AddWave(Action<EnemyWaveSurvival> action, int squadID = 0, bool excludeFromRemix = false)
        {
            if (excludeFromRemix && !GameInfo.isClassic)
            {
                return;
            }
            this.waves.Add(new Wave(action, squadID));
        }

        protected void FinalizeWave(EnemyWaveSurvival wave)
        {
            this.level.FinalizeWave(wave);
        }

        protected int lvl;
        protected LevelManager_Survival level;      
        public List<Wave> waves;
    }

    float ninjaInterval = 3f;

    internal partial class WavesLV1 : Waves
    {
		/// <summary>
		/// In testing it lists only eight fodder squads, 0 to 7. Otherwise it lists 21 waves in
		/// this order: cross swooper squads 0 to 3, grinder 0 to 3, golden grinder 0 to 3, fodder 0
		/// to 7, then one swooper wave.
		/// </summary>
		public override void Init(LevelManager_Survival level)
		{
            base.Init(level);
            lvl = 0;

            if (level.DEBUG_IsTesting)
            {
                AddWave(WaveFodderSquadLV1, 0);
                AddWave(WaveFodderSquadLV1, 1);
                AddWave(WaveFodderSquadLV1, 2);
                AddWave(WaveFodderSquadLV1, 3);
                AddWave(WaveFodderSquadLV1, 4);
                AddWave(WaveFodderSquadLV1, 5);
                AddWave(WaveFodderSquadLV1, 6);
                AddWave(WaveFodderSquadLV1, 7);
            }
            else
            {
                AddWave(WaveCrossSwooperLV1, 0);
                AddWave(WaveCrossSwooperLV1, 1);
                AddWave(WaveCrossSwooperLV1, 2);
                AddWave(WaveCrossSwooperLV1, 3);
                AddWave(WaveGrinderLV1, 0);
                AddWave(WaveGrinderLV1, 1);
                AddWave(WaveGrinderLV1, 2);
                AddWave(WaveGrinderLV1, 3);
                AddWave(WaveGrinderLV1Golden, 0);
                AddWave(WaveGrinderLV1Golden, 1);
                AddWave(WaveGrinderLV1Golden, 2);
                AddWave(WaveGrinderLV1Golden, 3);
                AddWave(WaveFodderSquadLV1, 0);
                AddWave(WaveFodderSquadLV1, 1);
                AddWave(WaveFodderSquadLV1, 2);
                AddWave(WaveFodderSquadLV1, 3);
                AddWave(WaveFodderSquadLV1, 4);
                AddWave(WaveFodderSquadLV1, 5);
                AddWave(WaveFodderSquadLV1, 6);
                AddWave(WaveFodderSquadLV1, 7);
                AddWave(WaveSwooperLV1, 0);
            }

        }

        /// <summary>
        /// Like the wave methods below, it queues one action at time 0 and then finalizes the wave.
        /// </summary>
        public void WaveSwooperLV1(EnemyWaveSurvival wave)
		{
            wave.AddAction(0f, SwooperLV1);
            this.level.FinalizeWave(wave);
		}		

        /// <summary>
        /// Reads squadIndex and flipSide when the action runs, not when the wave is built. It
        /// spawns only for squad 0, using dodge spot 0 when flipSide is set and spot 1 otherwise.
        /// </summary>
        void SwooperLV1()
        {
            int spotIndex = this.level.flipSide ? 0 : 1;
            _ = this.level.flipSide;
            if (this.level.squadIndex == 0)
            {
                this.level.SpawnSwooperPendulum(7, this.level.DodgeSpots[spotIndex], this.level.flipSide, 90f, 0.75f, this.level.currentClusterID);
            }
        }

        private void WaveCrossSwooperLV1(EnemyWaveSurvival wave)
        {
            wave.AddAction(0f, CreateCrossSwooper);
            this.level.FinalizeWave(wave);
        }

        public void WaveGrinderLV1(EnemyWaveSurvival wave)
        {
            wave.AddAction(0f, CreateBuzzSawLV1);
            this.level.FinalizeWave(wave);
        }

        public void WaveGrinderLV1Golden(EnemyWaveSurvival wave)
        {
            wave.AddAction(0f, CreateBuzzSawLV1Golden);
            this.level.FinalizeWave(wave);
        }

        /// <summary>
        /// Squad 0 fires two lines from (0, 1.5) at 15 and 165 degrees. Squads 1 and 2 use dodge
        /// spots 0 and 1 with opposite flip flags. Squad 3 fires two lines at 180 and 0 degrees
        /// from points one unit apart. Any other index spawns nothing.
        /// </summary>
        private void CreateCrossSwooper()
        {
            Vector2 origin = new Vector2(0f, 1.5f);
            int num = 5;

            if (this.level.squadIndex == 0)
            {
                this.level.SpawnSwooperLine(5, origin, num, 15f, this.level.flipSide, 30f, false, this.level.currentClusterID);
                this.level.SpawnSwooperLine(5, origin, num, 165f, this.level.flipSide, 90f, false, this.level.currentClusterID);
            }

            if (this.level.squadIndex == 1)
            {
                this.level.SpawnSwoopers(5, this.level.DodgeSpots[0], false, 1f, 0.5f, 1f, this.level.currentClusterID);
            }

            if (this.level.squadIndex == 2)
            {
                this.level.SpawnSwoopers(5, this.level.DodgeSpots[1], true, 1f, 0.4f, 1f, this.level.currentClusterID);
            }

            if (this.level.squadIndex == 3)
            {
                this.level.SpawnSwooperLine(5, new Vector2(0f, 0.25f), 4.5f, 180f, false, 1f, false, this.level.currentClusterID);
                this.level.SpawnSwooperLine(5, new Vector2(0f, 1.25f), 4.5f, 0f, false, 1f, false, this.level.currentClusterID);
            }
        }
    }
}
