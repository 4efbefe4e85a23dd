/*
 * Spawns the survival mode's scripted enemy groups, boss fights and challenge waves, one method
 * per pattern. Most spawners follow one sequence: instantiate a container (ClusterBubble,
 * EnemyCluster, EnemyClusterInvader or ChallengeEnemyWave), initialise it, create enemies and bind
 * them to it, and call FinalizeCluster only after every member is attached. Shared level state
 * drives the choices. flipSide mirrors positions or picks the other dodge spot, squadIndex selects
 * the squad, and congaIndex selects the step of a multi-call sequence. currentClusterID is the
 * base cluster ID, with +1, +2 and so on used for parallel groups.
 * currentChallenge.specialParameter selects boss variants.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A base class to manage levels based on the infinite-wave spawning system. Provides specialized functions layered on top of the base spawning system like achievement checks, bosses and challenges.
/// </summary>
public partial class LevelManager_Survival : LevelManager_Elevator {
    #region STANDARD
    /// <summary>
    /// Builds a single totem inside its own bubble cluster. The cluster is initialised before the
    /// totem, so InitEnemy receives a cluster that is already set up.
    /// </summary>
    void CreateBubbleTotemLV1() {
        ClusterBubble clusterBubble = Instantiate(PreClusterBubble, Vector2.zero, Quaternion.identity);
        clusterBubble.Init("TotemBubbleCluster", manager, currentClusterID);

        // The default is dodgespots[0], replaced by dodgespots[1] when flipSide is false, so
        // flipSide true starts at spot 0. At least two dodge spots must exist.
        DodgeSpot startingSpot = dodgespots[0];
        if (!flipSide) {
            startingSpot = dodgespots[1];
        };

        // The totem appears 4.5 units above its starting dodge spot.
        EnemyTotem spawnedTotem = Instantiate(PreTotem, startingSpot.transform.position + new Vector3(0, 4.5f), Quaternion.identity);
        spawnedTotem.Init(this, startingSpot);
        spawnedTotem.InitEnemy(manager, clusterBubble);

        // PrepMoveWithEnemy runs before FinalizeCluster, so the cluster is tied to the totem
        // before it is closed.
        clusterBubble.PrepMoveWithEnemy(spawnedTotem);
        clusterBubble.FinalizeCluster();
    }

    /// <summary>
    /// Same as CreateBubbleTotemLV1, except that in classic mode the bubble level is raised to 3
    /// before the cluster is finalised.
    /// </summary>
    void CreateBubbleTotemLV3() {
        ClusterBubble clusterBubble = Instantiate(PreClusterBubble, Vector2.zero, Quaternion.identity);
        clusterBubble.Init("TotemBubbleCluster", manager, currentClusterID);

        DodgeSpot startingSpot = dodgespots[0];
        if (!flipSide) {
            startingSpot = dodgespots[1];
        };

        EnemyTotem spawnedTotem = Instantiate(PreTotem, startingSpot.transform.position + new Vector3(0, 4.5f), Quaternion.identity);
        spawnedTotem.Init(this, startingSpot);
        spawnedTotem.InitEnemy(manager, clusterBubble);

        clusterBubble.PrepMoveWithEnemy(spawnedTotem);

        // SetBubbleLVL sits between PrepMoveWithEnemy and FinalizeCluster, so the level is applied
        // while the cluster is still open.
        if (GameInfo.isClassic) {
            clusterBubble.SetBubbleLVL(3);
        };

        clusterBubble.FinalizeCluster();
    }

    /// <summary>
    /// Spawns a ring of five lob-shooting medusae in one named cluster. Each call increments
    /// medusaClusterId, so successive clusters get distinct names.
    /// </summary>
    void CreateMedusaHexLob() {
        EnemyCluster medusaCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        medusaClusterId++;
        medusaCluster.Init("MedusaCluster" + medusaClusterId, manager, currentClusterID);

        // The ring centre is (-7, 0), mirrored to (7, 0) when flipSide is true.
        Vector2 hexPosition = new Vector2(-7, 0);
        if (flipSide) {
            hexPosition.x = -hexPosition.x;
        };

        int numMedusae = 5;
        float shootInterval = 1f;

        for (int i = 0; i < numMedusae; i++) {
            // The members are spread evenly around a circle of radius 1.25. For five medusae the
            // angles are 0, 72, 144, 216 and 288 degrees.
            float toCenterAngle = ((float)i / numMedusae) * 360;
            Vector2 spawnPos = hexPosition + Geom.ToVectorDeg(1.25f, toCenterAngle);
            EnemyMedusa medusa = (Instantiate(manager.Pre_Medusa, spawnPos, Quaternion.identity)).GetComponent<EnemyMedusa>();

            // The fifth argument grows by shootInterval per medusa (1, 2, 3, 4, 5 seconds) and the
            // sixth is shootInterval × 5 = 5. The five staggered timings fill one 5-second period,
            // one medusa per second.
            medusa.Init(manager, this, spawnPos, 0, 1f + (shootInterval * i), shootInterval * numMedusae, EnemyMedusa.MedusaType.Hex);
            medusa.SetHexPos(hexPosition, toCenterAngle);
            medusa.SetLobShot(true);
            medusa.SetCluster(medusaCluster);
        }

        medusaCluster.FinalizeCluster();
    }

    /// <summary>
    /// Parameterised version that returns its cluster so challenge waves can collect it. It applies
    /// no flipSide mirroring, and clusterID defaults to -1. With num 0 the loop never runs, so
    /// there is no division by zero and an empty cluster is still finalised.
    /// </summary>
    EnemyCluster CreateMedusaHexLob(Vector2 chopperPos, int num, float startShootDelay, float shootInterval, int clusterID = -1) {
        EnemyCluster medusaCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        medusaClusterId++;
        medusaCluster.Init("MedusaCluster" + medusaClusterId, manager, clusterID);

        Vector2 hexPosition = chopperPos;

        for (int i = 0; i < num; i++) {
            float toCenterAngle = ((float)i / num) * 360;
            Vector2 spawnPos = hexPosition + Geom.ToVectorDeg(1.25f, toCenterAngle);
            EnemyMedusa medusa = (Instantiate(manager.Pre_Medusa, spawnPos, Quaternion.identity)).GetComponent<EnemyMedusa>();

            // Example with startShootDelay 0.5, shootInterval 2.5 and num 5: the delays are 0.5,
            // 3, 5.5, 8 and 10.5, and each value passed as the sixth argument is 12.5.
            medusa.Init(manager, this, spawnPos, 0, startShootDelay + (shootInterval * i), shootInterval * num, EnemyMedusa.MedusaType.Hex);
            medusa.SetHexPos(hexPosition, toCenterAngle);
            medusa.SetLobShot(true);
            medusa.SetCluster(medusaCluster);
        }

        medusaCluster.FinalizeCluster();

        return medusaCluster;
    }

    /// <summary>
    /// Non-lob variant of CreateMedusaHexLob, centred higher at (-7.5, 2) and mirrored when
    /// flipSide is true.
    /// </summary>
    void CreateMedusaHex() {
        EnemyCluster medusaCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        medusaClusterId++;
        // Uses currentClusterID + 1 rather than currentClusterID.
        medusaCluster.Init("MedusaCluster" + medusaClusterId, manager, currentClusterID+1);

        Vector2 hexPosition = new Vector2(-7.5f, 2);
        if (flipSide) {
            hexPosition.x = -hexPosition.x;
        };

        int numMedusae = 5;
        // With 1.75-second spacing the delays are 1, 2.75, 4.5, 6.25 and 8, and the sixth argument
        // is 5 × 1.75 = 8.75.
        float shootInterval = 1.75f;

        for (int i = 0; i < numMedusae; i++) {
            float toCenterAngle = ((float)i / numMedusae) * 360;
            Vector2 spawnPos = hexPosition + Geom.ToVectorDeg(1.25f, toCenterAngle);
            EnemyMedusa medusa = (Instantiate(manager.Pre_Medusa, spawnPos, Quaternion.identity)).GetComponent<EnemyMedusa>();

            medusa.Init(manager, this, spawnPos, 0, 1f + (shootInterval * i), numMedusae * shootInterval, EnemyMedusa.MedusaType.Hex);
            medusa.SetHexPos(hexPosition, toCenterAngle);
            medusa.SetLobShot(false);
            medusa.SetCluster(medusaCluster);
        }

        medusaCluster.FinalizeCluster();
    }

    /// <summary>
    /// Sets a 40-hit count on the current cluster, adds a wyrm shield and places two lob rings on
    /// opposite sides.
    /// </summary>
    void CreateMedusaWyrmShield() {
        SetClusterHits(currentClusterID, 40);
        CreateWyrmShield(currentClusterID);
        CreateMedusaHexLob();
        // Toggling flipSide between the two calls mirrors the second ring. With flipSide false the
        // rings land at (-7, 0) and then (7, 0). The toggle is not undone, so flipSide stays
        // inverted after the method returns.
        flipSide = !flipSide;

        CreateMedusaHexLob();
    }

    /// <summary>
    /// Resets the fodder level, sets a 26-hit count, and puts a chain-a-rang on each of the two
    /// dodge spots with start values 1 and 1.5. A 16-member fodder circle is added, all under
    /// currentClusterID.
    /// </summary>
    void CreateChainARangFodderCircle() {
        ResetFodderLVL();
        SetClusterHits(currentClusterID, 26);
        CreateChainaRang(dodgespots[0], true, 1, Vector2.zero, false, currentClusterID);
        CreateChainaRang(dodgespots[1], false, 1.5f, Vector2.zero, false, currentClusterID);
        CreateFodderCircle(16, 4.25f, 1f, currentClusterID);
    }
    void CreateChainARangSquadLV1() {
        // Any squadIndex other than 0, 1 or 2 spawns nothing.
        if (squadIndex == 0) {
            CreateChainaRang(dodgespots[0], true, 1, Vector2.zero, false, currentClusterID);
            CreateChainaRang(dodgespots[1], false, 1.5f, Vector2.zero, false, currentClusterID+1);
        }
        // Squad 1 pairs a 3×3 fodder box (facing 180 or 0) with one chain-a-rang on the matching
        // dodge spot, in clusters currentClusterID and currentClusterID + 1.
        if (squadIndex == 1) {
            var origin = new Vector2(1, 1);

            // Chance(100f) is a coin flip; the else branch mirrors the first to the other dodge
            // spot with the box facing 0 instead of 180.
            if (NumExtensions.Chance(100f)) {
                CreateEnemyBox(PreFodderFreeLV1, new Vector2(0, 0), 3, 3, origin, 6f, 180, 180, 1f, currentClusterID);
                CreateChainaRang(dodgespots[1], false, 1f, Vector2.zero, false, currentClusterID + 1);
            }
            else {
                CreateEnemyBox(PreFodderFreeLV1, new Vector2(0, 0), 3, 3, origin, 6f, 0, 0, 1f, currentClusterID);
                CreateChainaRang(dodgespots[0], false, 1f, Vector2.zero, false, currentClusterID + 1);
            }
        }
        // flipSide true uses dodge spot 0 and false uses spot 1, which is the reverse of the totem
        // spawners' choice.
        if (squadIndex == 2) {
            if (flipSide) {
                CreateChainaRang(dodgespots[0], true, 1, Vector2.zero, false, currentClusterID);
            }
            else {
                CreateChainaRang(dodgespots[1], true, 1, Vector2.zero, false, currentClusterID);
            }
        }
    }

    /// <summary>
    /// Runs one step of an invader conga per call. The step is selected by squadIndex and
    /// congaIndex. Normal mode uses PreInvaderLV1 and classic mode uses PreInvaderLV0.
    /// </summary>
    void InvaderConga() {
        var invaderToUse = PreInvaderLV1;
        if (GameInfo.isClassic)
            invaderToUse = PreInvaderLV0;

        // Squad 0 sends a single 3×3 box per step. Boxes enter from below heading 90 or from above
        // heading 270, with x alternating between +1.8 and -1.8. Step n uses currentClusterID + n.
        if (squadIndex == 0) {
            switch (congaIndex) {
                case 0:
                    CountdownAsteroid();
                    // CountdownAsteroid is called only on step 0 of each squad.
                    CreateInvaderBox(invaderToUse, new Vector2(1.8f, -7f), 90, 3, 3, 0.35f, 0.01f, false, true, currentClusterID);
                break;
                case 1:
                    CreateInvaderBox(invaderToUse, new Vector2(-1.8f, 7f), 270, 3, 3, 0.35f, 0.01f, false, true, currentClusterID+1);
                    break;
                case 2:
                    CreateInvaderBox(invaderToUse, new Vector2(1.8f, 7f), 270, 3, 3, 0.35f, 0.01f, false, true, currentClusterID + 2);
                    break;
                case 3:
                    CreateInvaderBox(invaderToUse, new Vector2(-1.8f, -7f), 90, 3, 3, 0.35f, 0.01f, false, true, currentClusterID + 3);
                    break;
            }
        }
        // Squad 1 sends three boxes per step from one corner, on a diagonal heading of 225, 315,
        // 45 or 135. Steps 0 to 3 use cluster IDs currentClusterID + 1 to + 4.
        if (squadIndex == 1) {
            switch (congaIndex) {
                case 0:
                    CountdownAsteroid();
                    // The three upper-right boxes lie on the line x + y = 12: 6.5 + 5.5, 9.5 + 2.5
                    // and 3.5 + 8.5.
                    CreateInvaderBox(invaderToUse, new Vector2(6.5f, 5.5f), 225, 3, 3, 0.35f, 0.35f, false, false, currentClusterID+1);
                    CreateInvaderBox(invaderToUse, new Vector2(9.5f, 2.5f), 225, 3, 3, 0.35f, 0.35f, false, false, currentClusterID+1);
                    CreateInvaderBox(invaderToUse, new Vector2(3.5f, 8.5f), 225, 3, 3, 0.35f, 0.35f, false, false, currentClusterID+1);
                    break;
                case 1:
                    CreateInvaderBox(invaderToUse, new Vector2(-6.5f, 5.5f), 315, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 2);
                    CreateInvaderBox(invaderToUse, new Vector2(-3.5f, 8.5f), 315, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 2);
                    CreateInvaderBox(invaderToUse, new Vector2(-9.5f, 2.5f), 315, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 2);
                    break;
                case 2:
                    // The lower groups sit one step further out. For example, x + y = -14 here:
                    // -6.5 - 7.5, -9.5 - 4.5 and -3.5 - 10.5.
                    CreateInvaderBox(invaderToUse, new Vector2(-6.5f, -7.5f), 45, 3, 3, 0.35f, 0.35f, false, false, currentClusterID+3);
                    CreateInvaderBox(invaderToUse, new Vector2(-9.5f, -4.5f), 45, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 3);
                    CreateInvaderBox(invaderToUse, new Vector2(-3.5f, -10.5f), 45, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 3);
                    break;
                case 3:
                    CreateInvaderBox(invaderToUse, new Vector2(6.5f, -7.5f), 135, 3, 3, 0.35f, 0.35f, false, false, currentClusterID+4);
                    CreateInvaderBox(invaderToUse, new Vector2(9.5f, -4.5f), 135, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 4);
                    CreateInvaderBox(invaderToUse, new Vector2(3.5f, -10.5f), 135, 3, 3, 0.35f, 0.35f, false, false, currentClusterID + 4);
                    break;
            }
        }

        // congaIndex advances on every call. Once it passes 3, later calls spawn nothing until it
        // is reset elsewhere.
        congaIndex++;
    }

    /// <summary>
    /// Builds one cyclone-pattern invader cluster of num members.
    /// </summary>
    protected void CreateInvaderCyclone(EnemyInvader preinvader, int num = 50, bool reverse = false, float moveDelay = 0.75f, float dirOffset = 0, float lengthOffset = 0, int clusterID = -1) {
        sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
        // The cluster and every invader are created at (0, -100), away from the play area, before
        // the cluster takes control of their movement.
        EnemyClusterInvader invaderCluster = Instantiate(PreClusterInvader, new Vector3(0, -100), Quaternion.identity);
        invaderCluster.Init("ClusterInvader", manager, clusterID);
        invaderCluster.InitCluster(InvaderMovePattern.Cyclone, reverse);

        for (int i = 0; i < num; i++) {
            EnemyInvader invader = Instantiate(preinvader, new Vector3(0, -100), Quaternion.identity);
            // Each invader gets its fractional position i / num along the pattern. For num 50 this
            // gives 0, 0.02 and so on up to 0.98. num 0 creates no invaders.
            invader.Init(this, (float)i / num);
            invader.InitEnemy(manager, invaderCluster);
        }
        // InitCyclone runs only after all invaders are bound to the cluster, and FinalizeCluster
        // comes last.
        invaderCluster.InitCyclone(moveDelay, lengthOffset, dirOffset);

        invaderCluster.FinalizeCluster();
    }
    #endregion

    #region INVASION
    /// <summary>
    /// Six-step fodder-bubble conga, used only for squad 0. Each call spawns one group of five.
    /// </summary>
    void FodderBubbleCongaLV2() {
        // side is -1 when flipSide is true and mirrors every x position. With flipSide false, step
        // 0 is at (4.5, 0) and step 1 is at (-4.5, 0).
        float side = flipSide ? -1 : 1;

        if (squadIndex == 0) {
            switch (congaIndex) {
                case 0:
                    // The sixth argument grows by 0.5 per step, from 1 at step 0 to 3.5 at step 5.
                    CreateBubbleFodders(PreFodderFreeLV1, new Vector2(4.5f * side, 0), 5, 0f, 1f, currentClusterID, 0);
                    break;
                case 1:
                    CreateBubbleFodders(PreFodderFreeLV1, new Vector2(-4.5f * side, 0), 5, 0f, 1.5f, currentClusterID, 0);
                    break;
                case 2:
                    CreateBubbleFodders(PreFodderFreeLV1, new Vector2(7.5f * side, -1.5f), 5, 0f, 2f, currentClusterID, 0);
                    break;
                case 3:
                    CreateBubbleFodders(PreFodderFreeLV1, new Vector2(-7.5f * side, 1.5f), 5, 0f, 2.5f, currentClusterID, 0);
                    break;
                case 4:
                    CreateBubbleFodders(PreFodderFreeLV1, new Vector2(7.5f * side, 1.5f), 5, 0f, 3f, currentClusterID, 0);
                    break;
                case 5:
                    CreateBubbleFodders(PreFodderFreeLV1, new Vector2(-7.5f * side, -1.5f), 5, 0f, 3.5f, currentClusterID, 0);
                    break;
            }
        }

        // Incremented on every call, even after step 5.
        congaIndex++;
    }

    /// <summary>
    /// Builds the spiral-themed invader squads. The prefab choice is the reverse of InvaderConga:
    /// PreInvaderLV0 normally and PreInvaderLV1 in classic mode.
    /// </summary>
    void InvaderSpiral() {
        var invaderToUse = PreInvaderLV0;
        if (GameInfo.isClassic)
            invaderToUse = PreInvaderLV1;

        // Squad 0 adds one rotating five-invader line per call, each starting 45 degrees further
        // round: 0, 45 and so on up to 315 for steps 0 to 7.
        if (squadIndex == 0) {
            switch (congaIndex) {
                case 0:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 0f, false, false, false, currentClusterID);
                    break;
                case 1:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 45, false, false, false, currentClusterID);
                    break;
                case 2:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 90, false, false, false, currentClusterID);
                    break;
                case 3:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 135, false, false, false, currentClusterID);
                    break;
                case 4:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 180, false, false, false, currentClusterID);
                    break;
                case 5:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 225, false, false, false, currentClusterID);
                    break;
                case 6:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 270, false, false, false, currentClusterID);
                    break;
                case 7:
                    CreateInvaderLine(invaderToUse, InvaderMovePattern.LineRotation, false, 5, 315, false, false, false, currentClusterID);
                    break;
            }
            // congaIndex advances only inside the squad 0 branch, so squads 1 and 2 do not move
            // it.
            congaIndex++;
        }
        if (squadIndex == 1) {
            CountdownAsteroid();
            // Three 25-invader cyclones share one cluster ID and differ only in length offset (0,
            // 1.5, 3). flipSide reverses their direction and adds a 180-degree direction offset.
            CreateInvaderCyclone(invaderToUse, 25, flipSide, 1.5f, flipSide?180:0, 0, currentClusterID);
            CreateInvaderCyclone(invaderToUse, 25, flipSide, 1.5f, flipSide ? 180 : 0, 1.5f, currentClusterID);
            CreateInvaderCyclone(invaderToUse, 25, flipSide, 1.5f, flipSide ? 180 : 0, 3f, currentClusterID);
        }
        // Squad 2 places a single 50-invader spiral.
        if (squadIndex == 2) {
            CountdownAsteroid();
            CreateInvaderSpiral(invaderToUse, 50, flipSide, 0.75f, currentClusterID);
        }
    }
    #endregion

    #region BOSSES
    /// <summary>
    /// Spawns the endless single Vario boss. The boss is initialised first and then given the dodge
    /// spots, then challenge effects start and the camera focus moves to (0, 6).
    /// </summary>
    void ChallengeVario() {
        BossVarioEndless vario = Instantiate(PreVario, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud);
        vario.InitVarioBros(dodgespots);
        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }
    /// <summary>
    /// Identical to ChallengeVario but uses the Santa prefab.
    /// </summary>
    void ChallengeVarioXMAS() {
        BossVarioEndless vario = Instantiate(PreVarioSanta, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud);
        vario.InitVarioBros(dodgespots);
        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }
    /// <summary>
    /// Two-boss version using BossVarioBros. The Santa variant below differs only in prefab.
    /// </summary>
    void ChallengeVarioTwins() {
        BossVarioBros vario = Instantiate(PreVarioBros, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud);
        vario.InitVarioBros(dodgespots);
        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }
    void ChallengeVarioTwinsXMAS() {
        BossVarioBros vario = Instantiate(PreVarioBrosSanta, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud);
        vario.InitVarioBros(dodgespots);
        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }
    /// <summary>
    /// Three-boss version using BossVarioTriplets. The Santa variant below differs only in prefab.
    /// </summary>
    void ChallengeVarioTriplets() {
        BossVarioTriplets vario = Instantiate(PreVarioTriplets, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud);
        vario.InitVarioBros(dodgespots);
        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }
    void ChallengeVarioTripletsXMAS() {
        BossVarioTriplets vario = Instantiate(PreVarioTripletsSanta, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud);
        vario.InitVarioBros(dodgespots);
        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }

    /// <summary>
    /// Final-boss form of the triplets. It passes true to InitBoss and calls SetFinal, and starts
    /// no challenge effects and sets no focus target.
    /// </summary>
    void FinalVario() {
        BossVarioTriplets vario = Instantiate(PreVarioTriplets, new Vector3(0, 0), Quaternion.identity);
        vario.InitBoss(manager, this, bosshud, true);
        vario.InitVarioBros(dodgespots);
        vario.SetFinal();
    }

    /// <summary>
    /// Final Anti-Alchemist. specialParameter 0, 1 and 2 select HideAndSeek, Surround and Tennis.
    /// Any other value calls no SetSurvivalType and leaves the boss's own default.
    /// </summary>
    void FinalValchemist(int specialParameter) {
        BossAntiAlchemistSuvival antiAlchemist = Instantiate(PreAntiAlchemist, new Vector3(0, 6), Quaternion.identity);
        antiAlchemist.InitBoss(manager, this, bosshud, true);
        if (specialParameter == 0) {
            antiAlchemist.SetSurvivalType(BossAntiAlchemistSuvival.SurvivalType.HideAndSeek);
        }
        if (specialParameter == 1) {
            antiAlchemist.SetSurvivalType(BossAntiAlchemistSuvival.SurvivalType.Surround);
        }
        if (specialParameter == 2) {
            antiAlchemist.SetSurvivalType(BossAntiAlchemistSuvival.SurvivalType.Tennis);
        }
        antiAlchemist.SetFinal();
    }

    /// <summary>
    /// Unlike ChallengeLasershark, the parameter goes straight to InitShark with no LV2 mapping.
    /// </summary>
    void FinalLaserShark(int specialParameter) {
        BossSharkSurvival shark = Instantiate(PreShark, new Vector3(0, 0), Quaternion.identity);
        shark.InitBoss(manager, this, bosshud, true);
        shark.InitShark(specialParameter);
        shark.SetFinal();
    }

    /// <summary>
    /// Reuses the SharkShip field when it already holds an instance and instantiates only when it
    /// is null. Unity's == null is also true for a destroyed object. InitBoss runs on every call,
    /// with false for the challenge form.
    /// </summary>
    void ChallengeSharkShip() {
        if (SharkShip == null) {
            SharkShip = Instantiate(PreSharkShip, new Vector3(0, 0), Quaternion.identity);
        };

        SharkShip.InitBoss(manager, this, bosshud, false);
        StartChallengeFX(2f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6.5f), 0.1f);
    }

    /// <summary>
    /// Final form of the shark ship, using the same reuse rule but passing true to InitBoss. It
    /// starts no effects and sets no focus target.
    /// </summary>
    public void FinalSharkShip() {
        if (SharkShip == null) {
            SharkShip = Instantiate(PreSharkShip, new Vector3(0, 0), Quaternion.identity);
        };

        SharkShip.InitBoss(manager, this, bosshud, true);
    }

    /// <summary>
    /// Challenge laser shark. specialParameter encodes both shark type and level.
    /// </summary>
    void ChallengeLasershark() {
        BossSharkSurvival shark = Instantiate(PreShark, new Vector3(0, 0), Quaternion.identity);

        shark.InitBoss(manager, this, bosshud);
        int specialParameter = currentChallenge.specialParameter;

        // Values pair up: the shark type is specialParameter / 2 and odd values also call InitLV2.
        // For example, 3 gives InitShark(1) then InitLV2. Values outside 0 to 5 call neither
        // method.
        if (specialParameter == 0 || specialParameter == 1) {
            shark.InitShark(0);
            if (specialParameter == 1)
                shark.InitLV2();
        }
        if (specialParameter == 2 || specialParameter == 3) {
            shark.InitShark(1);
            if (specialParameter == 3)
                shark.InitLV2();
        }
        if (specialParameter == 4 || specialParameter == 5) {
            shark.InitShark(2);
            if (specialParameter == 5)
                shark.InitLV2();
        }

        StartChallengeFX(2.25f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }

    /// <summary>
    /// Challenge Anti-Alchemist using the same 0/1/2 type mapping as FinalValchemist, read from
    /// currentChallenge.
    /// </summary>
    void ChallengeAntiAlchemist() {
        BossAntiAlchemistSuvival antiAlchemist = Instantiate(PreAntiAlchemist, new Vector3(0, 6), Quaternion.identity);
        antiAlchemist.InitBoss(manager, this, bosshud);

        StartChallengeFX(2f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);

        // The survival type is set after challenge effects and focus are started. Values other
        // than 0 to 2 leave the type unset.
        if (currentChallenge.specialParameter == 0) {
            antiAlchemist.SetSurvivalType(BossAntiAlchemistSuvival.SurvivalType.HideAndSeek);
        }
        if (currentChallenge.specialParameter == 1) {
            antiAlchemist.SetSurvivalType(BossAntiAlchemistSuvival.SurvivalType.Surround);
        }
        if (currentChallenge.specialParameter == 2) {
            antiAlchemist.SetSurvivalType(BossAntiAlchemistSuvival.SurvivalType.Tennis);
        }
    }

    /// <summary>
    /// Challenge samurai, spawned at (0, 6) and given the dodge spots. specialParameter 0 to 2
    /// selects SamuraiSplit, SamuraiOmni or SliceAndDice.
    /// </summary>
    void ChallengeSamurai() {
        BossSamuraiSurvival samurai = Instantiate(PreSamurai, new Vector3(0, 6), Quaternion.identity);
        samurai.InitBoss(manager, this, bosshud);
        samurai.InitSamurai(dodgespots);
        // The HP bar is hidden for this fight.
        samurai.HideHPBar();

        if (currentChallenge.specialParameter == 0) {
            samurai.SetSurvivalType(BossSamuraiSurvival.SurvivalType.SamuraiSplit);
        }
        if (currentChallenge.specialParameter == 1) {
            samurai.SetSurvivalType(BossSamuraiSurvival.SurvivalType.SamuraiOmni);
        }
        if (currentChallenge.specialParameter == 2) {
            samurai.SetSurvivalType(BossSamuraiSurvival.SurvivalType.SliceAndDice);
        }

        // Instead of StartChallengeFX, this challenge shows the player warning with a 2.5-second
        // warning delay.
        P1.StartWarning();
        SetWarningDelay(2.5f);
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 6), 0.1f);
    }
    #endregion

    #region CHALLENGES
    /// <summary>
    /// Challenge wave of four returned lob rings at (6, 0), (6, 3), (-6, 0) and (-6, 3), each with
    /// its own cluster ID from currentClusterID to + 3.
    /// </summary>
    void PrepCeaselessCopter() {
        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        // Start delays step by 0.5 seconds across rings (0.5, 1, 1.5, 2). With a 2.5-second
        // interval, each ring's sixth argument is 12.5.
        wave.AddCluster(CreateMedusaHexLob(new Vector2(6, 0), 5, 0.5f, 2.5f, currentClusterID));
        wave.AddCluster(CreateMedusaHexLob(new Vector2(6, 3), 5, 1f, 2.5f, currentClusterID+1));
        wave.AddCluster(CreateMedusaHexLob(new Vector2(-6, 0), 5, 1.5f, 2.5f, currentClusterID+2));
        wave.AddCluster(CreateMedusaHexLob(new Vector2(-6, 3), 5, 2f, 2.5f, currentClusterID+3));

        manager.FocusPoint.SetFocusTarget(new Vector2(0, 1.5f), 0.1f);
    }
    /// <summary>
    /// Three goat wheels on radii 7.5, 8.5 and 9.5, rotated 0, 15 and 30 degrees, all sharing
    /// currentClusterID.
    /// </summary>
    void PrepGoatWheel() {
        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        // AddClusters takes the collection CreateGoatWheelCircle returns, unlike AddCluster for
        // single clusters.
        wave.AddClusters(CreateGoatWheelCircle(3, 7.5f, 0, 0.5f, 0, true, 0.0001f, currentClusterID));
        wave.AddClusters(CreateGoatWheelCircle(3, 8.5f, 15, 0.5f, 0, true, 0.0001f, currentClusterID));
        wave.AddClusters(CreateGoatWheelCircle(3, 9.5f, 30, 0.5f, 0, true, 0.0001f, currentClusterID));

        manager.FocusPoint.SetFocusTarget(new Vector2(0, 0.5f), 0.1f);
    }
    /// <summary>
    /// One fire-bat circle. When the wave ends, the flashlight fades out.
    /// </summary>
    void PrepDarkBatCircle() {
        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        wave.AddClusters(CreateFireBatsCircle(3, 8, Vector2.zero, 0.75f, 1.5f, 6.5f, -1, -45, currentClusterID));
        // The end action is registered, and flashlightDelay is set to 0.5, before the camera focus
        // moves.
        wave.SetActionOnEnd(FlashlightFadeOut);
        flashlightDelay = 0.5f;

        manager.FocusPoint.SetFocusTarget(new Vector2(0, 0.5f), 0.1f);
    }

    /// <summary>
    /// Three 32-goat squares of size 5, 6.25 and 7.5 with start values 0, 0.1 and 0.2. Only the
    /// first passes true as its last argument.
    /// </summary>
    void PrepGoatSquare() {
        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        wave.AddCluster(CreateGoatSquare(32, 5f, 0f, currentClusterID, true));
        wave.AddCluster(CreateGoatSquare(32, 6.25f, 0.1f, currentClusterID, false));
        wave.AddCluster(CreateGoatSquare(32, 7.5f, 0.2f, currentClusterID, false));

        manager.FocusPoint.SetFocusTarget(new Vector2(0, 0.5f), 0.1f);
    }
    /// <summary>
    /// A single 60-goat spiral forms the whole wave.
    /// </summary>
    void PrepGoatSpiral() {
        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        wave.AddCluster(CreateGoatSpiral(60, currentClusterID));
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 0.5f), 0.1f);
    }
    /// <summary>
    /// Four fodder-ghost groups at 45, 135, 225 and 315 degrees around the origin, all in
    /// currentClusterID. The flashlight fades when the wave ends.
    /// </summary>
    void PrepFodderGhosts() {
        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        wave.AddCluster(CreateFodderGhosts(5, 3, Vector2.zero, 4.75f, 45f, currentClusterID));
        wave.AddCluster(CreateFodderGhosts(5, 3, Vector2.zero, 4.75f, 135f, currentClusterID));
        wave.AddCluster(CreateFodderGhosts(5, 3, Vector2.zero, 4.75f, 225f, currentClusterID));
        wave.AddCluster(CreateFodderGhosts(5, 3, Vector2.zero, 4.75f, 315f, currentClusterID));

        wave.SetActionOnEnd(FlashlightFadeOut);
        // Along with the flashlight delay, the manager's spell fade delay is set to 2.5 seconds
        // for this wave.
        manager.spellFadeDelay = 2.5f;
        flashlightDelay = 0.5f;
        manager.FocusPoint.SetFocusTarget(new Vector2(0, 0.5f), 0.1f);
    }
    /// <summary>
    /// Eight 3×3 fodder boxes at the compass points five units from the origin, each heading
    /// inward. For example, (5, 5) heads 225 and (-5, 0) heads 0.
    /// </summary>
    void PrepFodderFeast() {
        var origin = new Vector2(1, 1);

        var list = new List<float> { 1.25f, 2.5f, 3.75f, 5, 6.25f, 7.5f, 8.75f, 9 };
        var shuffledList = new List<float>();

        // Shuffles the eight values by drawing a random item and removing it until the list is
        // empty. The values are distinct, so each is used exactly once. shuffledList must end with
        // eight entries for indexes 0 to 7.
        while (list.Count > 0) {
            float rand = list.RandomItem();
            shuffledList.Add(rand);
            list.Remove(rand);
        }

        ChallengeEnemyWave wave = Instantiate(PreChallengeWave, new Vector3(0, 0), Quaternion.identity);
        wave.InitBoss(manager, this, bosshud);

        int id = currentClusterID;

        // Each box gets one shuffled value and its own cluster ID, from id to id + 7.
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(5, 5), 3, 3, origin, 225, shuffledList[0], id));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(5, 0), 3, 3, origin, 180, shuffledList[1], id+1));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(5, -5), 3, 3, origin, 135, shuffledList[2], id+2));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(-5, 5), 3, 3, origin, -45, shuffledList[3], id+3));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(-5, 0), 3, 3, origin, 0, shuffledList[4], id+4));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(-5, -5), 3, 3, origin, 45, shuffledList[5], id+5));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(0, -5), 3, 3, origin, 90, shuffledList[6], id+6));
        wave.AddCluster(CreateEnemyBoxAtPos(PreFodderFreeLV1, new Vector2(0, 5), 3, 3, origin, 270, shuffledList[7], id+7));

        manager.FocusPoint.SetFocusTarget(new Vector2(0, 0.5f), 0.1f);
    }
    #endregion
}
