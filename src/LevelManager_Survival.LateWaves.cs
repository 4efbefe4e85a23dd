/*
 * Builds the enemy wave schedules for the later survival stages as nested Waves subclasses of
 * LevelManager_Survival. Each Init sets lvl and registers wave-builder methods through AddWave,
 * sometimes the same builder several times with different integer arguments. A builder queues
 * timed spawn callbacks with wave.AddAction and then finalizes the wave. Builders and callbacks
 * share state kept on the level: squadIndex picks a variant, congaIndex is a counter that
 * successive callbacks read and advance, flipSide sets mirroring, and SetClusterHits sets
 * per-cluster hit counts. WavesFinal reuses builders from the other wave sets, so those sets must
 * be handed to it through SetWaves before InitFinalWave runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public partial class LevelManager_Survival : LevelManager_Elevator
{

#region INTERNAL ENUMS AND STRUCTS

    /// <summary>
    /// Dark-themed wave set with lvl 3. Its own spawn callbacks pick TimeOfDay.Dark in classic mode
    /// and TimeOfDay.Day otherwise.
    /// </summary>
    internal class WavesLV4 : Waves
    {
        public override void Init(LevelManager_Survival level)
        {
            base.Init(level);
            lvl = 3;


            AddWave(WaveFlailerBats);
            AddWave(WaveScarecrowGoatSerpents);
            AddWave(WaveScarecrow);
            AddWave(WaveScarecrowBats);

            AddWave(WaveFlailerScarecrows);
            AddWave(WaveScarecrowsTotem);

            AddWave(WaveBubbleTotemAndBats);
            AddWave(WaveBubbleBatsTrio);
        }   

        /// <summary>
        /// Queues the bubble totem at once and the bats half a second later. The bats go into
        /// cluster currentClusterID + 1.
        /// </summary>
        void WaveBubbleTotemAndBats(EnemyWaveSurvival wave)
        {
            wave.AddAction(0.0f, level.CreateBubbleTotemLV3);
            wave.AddAction(0.5f, CreateTotemBats);
            FinalizeWave(wave);
        }

        /// <summary>
        /// Three bat bubbles at 0, 0.75 and 1.5 seconds. congaIndex is reset here so the three
        /// CreateTrioBats calls read 0, 1 and 2 and take their three positions in order.
        /// </summary>
        public void WaveBubbleBatsTrio(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            // The hit count is set on currentClusterID + 1 because CreateTrioBats spawns its bats
            // in that cluster, not in currentClusterID.
            level.SetClusterHits(level.currentClusterID + 1, 15);

            wave.AddAction(0.0f, CreateTrioBats);
            wave.AddAction(0.75f, CreateTrioBats);
            wave.AddAction(1.5f, CreateTrioBats);
            FinalizeWave(wave);
        }

         void CreateTotemBats()
        {
            // mirror is +1 when flipSide is set, so the spawn x is 5.5, and -5.5 otherwise.
            // CreateTrioBats uses the opposite mapping, so with flipSide set the two land on
            // opposite sides.
            float mirror = level.flipSide?1:-1;
            if(GameInfo.isClassic)
            level.CreateFireBatsBubble(5, new Vector2(5.5f*mirror, 0.5f), 3, 7, level.currentClusterID+1, TimeOfDay.Dark);
            else level.CreateFireBatsBubble(5, new Vector2(5.5f*mirror, 0.5f), 3, 7, level.currentClusterID+1, TimeOfDay.Day);
        }

        void CreateTrioBats()
        {
            float mirror = level.flipSide?-1:1;
            var time = TimeOfDay.Dark;
            if(!GameInfo.isClassic)
            time = TimeOfDay.Day;
            // Each call steps outward and upward. congaIndex 0 gives (4.5, -1), 1 gives (5.5, 1.5)
            // and 2 gives (6.5, 4), with x scaled by mirror and the argument after the position
            // growing 3, 3.5, 4. Any index above 2 spawns nothing but still advances the counter.
            switch(level.congaIndex)
            {
                case 0:
                level.CreateFireBatsBubble(5, new Vector2(4.5f*mirror, -1), 3, 5, level.currentClusterID+1, time);
                break;
                case 1:
                level.CreateFireBatsBubble(5, new Vector2(5.5f*mirror, 1.5f), 3.5f, 5, level.currentClusterID+1, time);
                break;
                case 2:
                level.CreateFireBatsBubble(5, new Vector2(6.5f*mirror, 4), 4, 5, level.currentClusterID+1, time);
                break;
            }
            level.congaIndex++;
        }

         /// <summary>
         /// Two dark bat clusters together at the start, then flailers at 1 and 2 seconds, with 30
         /// hits set on the current cluster.
         /// </summary>
         public void WaveFlailerBats(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            level.SetClusterHits(level.currentClusterID, 30);

            wave.AddAction(0.0f, level.CreateDarkBatCluster);
            wave.AddAction(0.0f, level.CreateDarkBatCluster);

            wave.AddAction(1.0f, level.CreateFlailer);

            wave.AddAction(2.0f, level.CreateFlailer);
            FinalizeWave(wave);
        }

         void WaveFlailerScarecrows(EnemyWaveSurvival wave)
        {
            // Random.value lies in [0, 1], so rounding gives 0 or 1. This seeds congaIndex with a
            // random start instead of the 0 the other builders use.
            level.congaIndex = Mathf.RoundToInt(UnityEngine.Random.value);
            level.SetClusterHits(level.currentClusterID, 20);

            wave.AddAction(0f, level.CreateFlailer);
            wave.AddAction(1.0f, level.CreateScarecrow);
            FinalizeWave(wave);
        }

         public void WaveScarecrowsTotem(EnemyWaveSurvival wave)
        {
            level.congaIndex = Mathf.RoundToInt(UnityEngine.Random.value);
            // flipSide follows the coin toss and is true when congaIndex came out 0. This
            // randomises the mirroring for whatever reads it later, such as the bat spawners in
            // this class.
            level.flipSide = level.congaIndex == 0;
            level.SetClusterHits(level.currentClusterID, 20);

            wave.AddAction(0.0f, level.CreateTotem);
            wave.AddAction(1.0f, level.CreateScarecrow);

            FinalizeWave(wave);
        }

        /// <summary>
        /// Goat serpents at once, then scarecrows at 1 and 3 seconds, with 40 hits on the current
        /// cluster.
        /// </summary>
        void WaveScarecrowGoatSerpents(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            level.SetClusterHits(level.currentClusterID, 40);

            wave.AddAction(0f, level.CreateGoatSerpents);
            wave.AddAction(1.0f, level.CreateScarecrow);
            wave.AddAction(3.0f, level.CreateScarecrow);
            FinalizeWave(wave);
        }

         /// <summary>
         /// Two scarecrows two seconds apart, with 20 hits on the current cluster.
         /// </summary>
         public void WaveScarecrow(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            level.SetClusterHits(level.currentClusterID, 20);

            wave.AddAction(0f, level.CreateScarecrow);
            wave.AddAction(2.0f, level.CreateScarecrow);
            FinalizeWave(wave);
        }

        /// <summary>
        /// Same dark bat opening as WaveFlailerBats, followed by scarecrows at 2 and 3 seconds
        /// instead of flailers.
        /// </summary>
        void WaveScarecrowBats(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            level.SetClusterHits(level.currentClusterID, 30);

            wave.AddAction(0.0f, level.CreateDarkBatCluster);
            wave.AddAction(0.0f, level.CreateDarkBatCluster);

            wave.AddAction(2.0f, level.CreateScarecrow);
            wave.AddAction(3.0f, level.CreateScarecrow);
            FinalizeWave(wave);
        }
    }

    /// <summary>
    /// Invader and asteroid wave set with lvl 4. Its builders switch on level.squadIndex. A builder
    /// run with a squadIndex it has no branch for queues nothing before finalizing.
    /// </summary>
    internal class WavesLV5 : Waves
    {
        public override void Init(LevelManager_Survival level)
        {
            base.Init(level);
            lvl = 4;

            // With DEBUG_IsTesting set, only the two asteroid variants are registered, and Init
            // returns before the normal list.
            if (level.DEBUG_IsTesting)
            {
                AddWave(WaveNinjaAsteroid);
                AddWave(WaveNinjaAsteroid, 1);
                return;
            }

            AddWave(WaveInvaderConga);
            AddWave(WaveInvaderConga, 1);

            AddWave(WaveInvaderSpiral, 0);
            AddWave(WaveInvaderSpiral, 1);
            AddWave(WaveInvaderSpiral, 2);

            AddWave(WaveInvaderSquad, 0);
            AddWave(WaveInvaderSquad, 1);
            AddWave(WaveInvaderSquad, 2);


            // WaveNinjaDrill belongs to the level itself rather than to this set, so the delegate
            // is taken from level.
            AddWave(level.WaveNinjaDrill);

            AddWave(WaveNinjaAsteroid);
            AddWave(WaveNinjaAsteroid, 1);
        }

        /// <summary>
        /// All three recognised squadIndex values queue the same single callback at time 0. The
        /// actual layout is chosen inside CreateInvaderSquad, which reads squadIndex again when it
        /// fires.
        /// </summary>
        public void WaveInvaderSquad(EnemyWaveSurvival wave)
        {
            if (level.squadIndex == 0)
            {
                wave.AddAction(0, CreateInvaderSquad);
            }
            if (level.squadIndex == 1)
            {
                wave.AddAction(0, CreateInvaderSquad);
            }
            if (level.squadIndex == 2)
            {
                wave.AddAction(0, CreateInvaderSquad);
            }
            FinalizeWave(wave);
        }

        public void WaveNinjaAsteroid(EnemyWaveSurvival wave)
        {
            // Variant 0 fires four asteroids a second apart, and variant 1 fires four at 0, 1.5, 3
            // and 4.5 seconds. Both set 20 hits. The reset lets variant 1's callbacks count 0 to
            // 3.
            level.congaIndex = 0;
            if (level.squadIndex == 0)
            {
                level.SetClusterHits(level.currentClusterID,20);

                wave.AddAction(0.0f, NinjaAsteroid);
                wave.AddAction(1.0f, NinjaAsteroid);
                wave.AddAction(2.0f, NinjaAsteroid);
                wave.AddAction(3f, NinjaAsteroid);
            }
            if (level.squadIndex == 1)
            {
                level.SetClusterHits(level.currentClusterID,20);

                wave.AddAction(0.0f, NinjaAsteroid);
                wave.AddAction(1.5f, NinjaAsteroid);
                wave.AddAction(3.0f, NinjaAsteroid);
                wave.AddAction(4.5f, NinjaAsteroid);
            }

            wave.FinalizeWave();
        }

        void NinjaAsteroid()
        {
            if (level.squadIndex == 0)
            {
                level.CreateAsteroidOffcenter(0.07f, level.currentClusterID);
            }
            if (level.squadIndex == 1)
            {
                // Each of the four calls uses its own start point and an angle pair 180 apart:
                // (2,0) with 45/225, (-2,0) with 225/45, (-2,0) with 135/315, and (2,0) with
                // 315/135. Variant 0 ignores congaIndex and uses off-centre asteroids instead.
                switch (level.congaIndex)
                {
                    case 0:
                        level.CreateAsteroidAtLength(new Vector2(2,0), 7.5f, 45, .07f, 225, true, true, .5f, level.currentClusterID);
                        break;
                    case 1:
                        level.CreateAsteroidAtLength(new Vector2(-2,0), 7.5f, 225, .07f, 45, true, true, .5f, level.currentClusterID);
                        break;
                    case 2:
                        level.CreateAsteroidAtLength(new Vector2(-2,0), 7.5f, 135, .07f, 315, true, true, .5f, level.currentClusterID);
                        break;
                    case 3:
                        level.CreateAsteroidAtLength(new Vector2(2,0), 7.5f, 315, .07f, 135, true, true, .5f, level.currentClusterID);
                        break;
                }
                level.congaIndex++;
            }
        }

        public void WaveInvaderConga(EnemyWaveSurvival wave)
        {
            // Four conga calls are queued. Variant 0 fires at 0.5, 2.5, 4.5 and 6.5 seconds (2 s
            // apart), and variant 1 at 0, 3, 6 and 9 (3 s apart). No cluster hits are set in this
            // builder.
            level.congaIndex = 0;
            if (level.squadIndex == 0)
            {
                wave.AddAction(0.5f, level.InvaderConga);
                wave.AddAction(2.5f, level.InvaderConga);
                wave.AddAction(4.5f, level.InvaderConga);
                wave.AddAction(6.5f, level.InvaderConga);
            }
            if (level.squadIndex == 1)
            {
                wave.AddAction(0.0f, level.InvaderConga);
                wave.AddAction(3.0f, level.InvaderConga);
                wave.AddAction(6.0f, level.InvaderConga);
                wave.AddAction(9.0f, level.InvaderConga);
            }
            FinalizeWave(wave);
        }

        public void WaveInvaderSpiral(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            if (level.squadIndex == 0)
            {
                level.SetClusterHits(level.currentClusterID,40);
                // Eight spiral calls 0.75 s apart starting at 0.5 s, so the last fires at 0.5 +
                // 0.75 × 7 = 5.75 s.
                for (int i = 0; i < 8; i++)
                {
                    wave.AddAction(0.5f + 0.75f * i, level.InvaderSpiral);
                }
            }
            // Variants 1 and 2 each queue a single spiral call but set different hit totals, 75
            // and 50.
            if (level.squadIndex == 1)
            {
                level.SetClusterHits(level.currentClusterID,75);
                wave.AddAction(0, level.InvaderSpiral);
            }
            if (level.squadIndex == 2)
            {
                level.SetClusterHits(level.currentClusterID,50);
                wave.AddAction(0, level.InvaderSpiral);
            }
            FinalizeWave(wave);
        }

        void CreateInvaderSquad()
        {
            // CountdownAsteroid runs on every call, before and regardless of which squad branch
            // follows.
            level.CountdownAsteroid();
            // Classic mode uses the LV1 invader prefab, and other modes use LV0.
            EnemyInvader invader = level.PreInvaderLV1;
            if (!GameInfo.isClassic)
                invader = level.PreInvaderLV0;
            // Variant 0 spawns two columns of three at x 0, spaced 1.25 apart. The Top column sits
            // at y 5, 6.25, 7.5 with mirroring, and the Bottom column at y -5, -6.25, -7.5
            // without. Each invader is worth 11 points. The isLast flag runs true, false, true on
            // top and false, true, false below.
            if (level.squadIndex == 0)
            {
                //CreateInvader(EnemyInvader _prefab, InvaderMovePattern _pattern,                  Vector2 _pos, ushort _points, bool _isLast, bool _mirror, bool _delayOne, int _clusterID)
                level.CreateInvader(invader,         InvaderMovePattern.Top, new Vector2(0, 5.0f), 11,      true,    true,    false,        level.currentClusterID);
                level.CreateInvader(invader,         InvaderMovePattern.Top, new Vector2(0, 6.25f), 11,      false,    true,    false,        level.currentClusterID);
                level.CreateInvader(invader,         InvaderMovePattern.Top, new Vector2(0, 7.5f), 11,      true,    true,    false,        level.currentClusterID);

                level.CreateInvader(invader, InvaderMovePattern.Bottom, new Vector2(0, -5.0f), 11, false, false, false, level.currentClusterID);
                level.CreateInvader(invader, InvaderMovePattern.Bottom, new Vector2(0, -6.25f), 11, true, false, false, level.currentClusterID);
                level.CreateInvader(invader, InvaderMovePattern.Bottom, new Vector2(0, -7.5f), 11, false, false, false, level.currentClusterID);
            }
            else if (level.squadIndex == 1)
            {
                // Variant 1 turns that layout sideways, with rows at x -4.25, -5.5, -6.75 and
                // 4.25, 5.5, 6.75. Each invader is worth 9 points, and all are mirrored with
                // delayOne set.
                level.CreateInvader(invader,           InvaderMovePattern.Left,  new Vector2(-4.25f, 0),  9,      true,    true,   true,      level.currentClusterID);
                level.CreateInvader(invader,           InvaderMovePattern.Left,  new Vector2(-5.5f, 0),  9,      false,    true,   true,         level.currentClusterID);
                level.CreateInvader(invader,           InvaderMovePattern.Left,  new Vector2(-6.75f, 0),  9,      true,    true,   true,       level.currentClusterID);

                level.CreateInvader(invader, InvaderMovePattern.Right, new Vector2(4.25f, 0), 9, false, true, true, level.currentClusterID);
                level.CreateInvader(invader, InvaderMovePattern.Right, new Vector2(5.5f, 0), 9, true, true, true, level.currentClusterID);
                level.CreateInvader(invader, InvaderMovePattern.Right, new Vector2(6.75f, 0), 9, false, true, true, level.currentClusterID);
            }
            else if(level.squadIndex == 2)
            {
                // Variant 2 is a single Square-pattern invader worth 107 points, created in
                // cluster currentClusterID + 1 rather than the current one.
                level.CreateInvader(invader,           InvaderMovePattern.Square,  new Vector2(0, 0),  107,      false,    false,   true,      level.currentClusterID+1);
            }
        }
    }

    /// <summary>
    /// Wave set with lvl 5 that registers only the level's drill wave, with arguments 1, 2 and 3.
    /// </summary>
    internal class WavesLV6 : Waves
    {
        public override void Init(LevelManager_Survival level)
        {
            base.Init(level);
            lvl = 5;

            AddWave(level.WaveNinjaDrill, 1);
            AddWave(level.WaveNinjaDrill, 2);
            AddWave(level.WaveNinjaDrill, 3);
        }
    }

    /// <summary>
    /// Mixed set with lvl 6. Its main list comes from InitFinalWave, which registers builders taken
    /// from the other wave sets. Those builders run on their own instances and use that instance's
    /// level reference and helpers.
    /// </summary>
    internal class WavesFinal : Waves
    {
        public override void Init(LevelManager_Survival level)
        {
            base.Init(level);
            lvl = 6;
        }

        WavesLV1 wavesLV1;
        WavesLV2 wavesLV2;
        WavesLV3 wavesLV3;
        WavesLV4 wavesLV4;
        WavesLV5 wavesLV5;
        WavesLV6 wavesLV6;
        /// <summary>
        /// Only stores the references. It must be called before InitFinalWave, which dereferences
        /// wavesLV1 to wavesLV5. The drill waves there come from level, so wavesLV6 is not read by
        /// it.
        /// </summary>
        public void SetWaves(WavesLV1 wavesLV1, WavesLV2 wavesLV2, WavesLV3 wavesLV3, WavesLV4 wavesLV4, WavesLV5 wavesLV5, WavesLV6 wavesLV6)
        {
            this.wavesLV1 = wavesLV1;
            this.wavesLV2 = wavesLV2;
            this.wavesLV3 = wavesLV3;
            this.wavesLV4 = wavesLV4;
            this.wavesLV5 = wavesLV5;
            this.wavesLV6 = wavesLV6;
        }

        /// <summary>
        /// Registers the borrowed builders in a fixed order: grinder and golden grinder variants
        /// 0–3 and fodder squad variants 0–7, then the level 2, dark, level 4 and ninja picks. It
        /// ends with the level's drill waves 1–3.
        /// </summary>
        public void InitFinalWave()
        {
            AddWave(wavesLV1.WaveGrinderLV1, 0);
            AddWave(wavesLV1.WaveGrinderLV1, 1);
            AddWave(wavesLV1.WaveGrinderLV1, 2);
            AddWave(wavesLV1.WaveGrinderLV1, 3);
            AddWave(wavesLV1.WaveGrinderLV1Golden, 0);
            AddWave(wavesLV1.WaveGrinderLV1Golden, 1);
            AddWave(wavesLV1.WaveGrinderLV1Golden, 2);
            AddWave(wavesLV1.WaveGrinderLV1Golden, 3);

            AddWave(wavesLV1.WaveFodderSquadLV1, 0);
            AddWave(wavesLV1.WaveFodderSquadLV1, 1);
            AddWave(wavesLV1.WaveFodderSquadLV1, 2);
            AddWave(wavesLV1.WaveFodderSquadLV1, 3);
            AddWave(wavesLV1.WaveFodderSquadLV1, 4);
            AddWave(wavesLV1.WaveFodderSquadLV1, 5);
            AddWave(wavesLV1.WaveFodderSquadLV1, 6);
            AddWave(wavesLV1.WaveFodderSquadLV1, 7);
            AddWave(wavesLV1.WaveSwooperLV1);

            //chainsawrangs
            AddWave(wavesLV2.WaveMedusaHexLob);
            AddWave(wavesLV2.WaveTotem);
            AddWave(wavesLV2.WaveChainARangSquad, 2);
            AddWave(wavesLV2.WaveFodderBoxLV2);
            AddWave(wavesLV2.WaveFodderWheelsLV2);
            AddWave(wavesLV2.WaveSwooperLV2);
            AddWave(wavesLV2.WaveSwooperLV2, 1);
            AddWave(wavesLV2.WaveMedusaHexTotem);

            //dark
            AddWave(wavesLV3.WaveFlailers);
            AddWave(wavesLV3.WaveDarkBatSquad);
            AddWave(wavesLV3.WaveBubbleTotemLV1);

            AddWave(wavesLV4.WaveBubbleBatsTrio);
            //level 4
            AddWave(wavesLV4.WaveFlailerBats);
            AddWave(wavesLV4.WaveScarecrow);
            AddWave(wavesLV4.WaveScarecrowsTotem);

            //ninja
            AddWave(wavesLV5.WaveInvaderSpiral);
            AddWave(wavesLV5.WaveInvaderSpiral, 1);
            AddWave(wavesLV5.WaveInvaderSpiral, 2);
            AddWave(wavesLV5.WaveNinjaAsteroid, 1);

            AddWave(level.WaveNinjaDrill, 1);
            AddWave(level.WaveNinjaDrill, 2);
            AddWave(level.WaveNinjaDrill, 3);
        }

        public void InitFinalWaveB()
        {

        }

        /// <summary>
        /// These private builders queue their own callbacks and finalize through level.FinalizeWave
        /// rather than this set's FinalizeWave.
        /// </summary>
        void WaveSwooperLV2(EnemyWaveSurvival wave)
        {
            wave.AddAction(0, SwooperLV2);
            level.FinalizeWave(wave);
        }

        void WaveChainARangSquad(EnemyWaveSurvival wave)
        {
            wave.AddAction(0, level.CreateChainARangSquadLV1);
            level.FinalizeWave(wave);
        }

        void SwooperLV2()
        {
            // left and right are always opposite indices into DodgeSpots. flipSide true gives left
            // 0 and right 1, and false gives 1 and 0.
            int left = level.flipSide ? 0 : 1;
            int right = left == 0 ? 1 : 0;

            // Variant 0 places one pendulum at each dodge spot, with opposite flip flags and the
            // values 90 and 180.
            if (level.squadIndex == 0)
            {
                level.SpawnSwooperPendulum(7, level.DodgeSpots[left], level.flipSide, 90, 0.75f, level.currentClusterID);
                level.SpawnSwooperPendulum(7, level.DodgeSpots[right], !level.flipSide, 180, 0.75f, level.currentClusterID);
            }

            if (level.squadIndex == 1)
            {
                float rotateSpeed = level.flipSide ? 0.1f : -0.1f;
                // Three circles start 120 degrees apart; the sign of rotateSpeed follows flipSide.
                level.SpawnSwooperCircle(7, Vector2.zero, 12, 0, rotateSpeed, true, 60, true, level.currentClusterID, .75f,-1);
                level.SpawnSwooperCircle(7, Vector2.zero, 12, 120, rotateSpeed, true, 120, true, level.currentClusterID, .75f,-1);
                level.SpawnSwooperCircle(7, Vector2.zero, 12, 240, rotateSpeed, true, 180, true, level.currentClusterID, .75f,-1);
            }

            if (level.squadIndex == 2)
            {
                // Variant 2 fires six lines from the origin at 25, 0 and -25, plus the same three
                // turned by 180 (180, 205, 155), giving a fan on each side.
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 25, false, 1.5f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 0, false, 1.5f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, -25, false, 1.5f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 180, false, 1.5f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 180 + 25, false, 1.5f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 180 - 25, false, 1.5f, true, level.currentClusterID);

            }

            if (level.squadIndex == 3)
            {
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 25, false, 1.0f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, -25, false, 91f, true, level.currentClusterID);
                level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 180, false, 46f, true, level.currentClusterID);
            }


        }

        void WaveFodderBoxLV2(EnemyWaveSurvival wave)
        {
            level.congaIndex = 0;
            if (level.squadIndex == 0)
            {
                wave.AddAction(0, FodderDoubleBox);
            }
            // Variant 1 queues four FodderSurround calls one second apart. They read congaIndex 0
            // to 3 thanks to the reset above.
            if (level.squadIndex == 1)
            {
                wave.AddAction(0, FodderSurround);
                wave.AddAction(1, FodderSurround);
                wave.AddAction(2, FodderSurround);
                wave.AddAction(3, FodderSurround);
            }
            FinalizeWave(wave);
        }

        void FodderDoubleBox()
        {
            // Two boxes at the origin facing 180 and 0, the second one in cluster currentClusterID
            // + 1.
            level.CreateEnemyBox(level.PreFodderFreeLV1, Vector2.zero, 3, 3, new Vector2(1, 1), 5, 180, 180, 1, level.currentClusterID);
            level.CreateEnemyBox(level.PreFodderFreeLV1, Vector2.zero, 3, 3, new Vector2(1, 1), 5, 0, 0, 1, level.currentClusterID + 1);
        }

        void FodderSurround()
        {
            float rot = 270;
            float rot2 = 90;
            Vector2 size = new Vector2(0.75f, 0.75f);
            // The total of 36 is set once, on the call where congaIndex is 0, and is not
            // re-applied by the three calls that follow.
            if(level.congaIndex == 0)
            level.SetClusterHits(level.currentClusterID,36);
            // Boxes alternate between x = 1.8 and -1.8 (1.3 + 0.5). The first two use rotation 270
            // and the last two use 90.
            switch (level.congaIndex)
            {
                case 0:
                    level.CreateEnemyBox(level.PreFodderFreeLV1, new Vector2(1.3f+0.5f, 0), 3, 3, size, 4, rot, rot, 1, level.currentClusterID);
                    break;
                case 1:
                    level.CreateEnemyBox(level.PreFodderFreeLV1, new Vector2(-1.3f-0.5f, 0), 3, 3, size, 4, rot, rot, 1, level.currentClusterID);
                    break;
                case 2:
                    level.CreateEnemyBox(level.PreFodderFreeLV1, new Vector2(1.3f + 0.5f, 0), 3, 3, size, 4, rot2, rot2, 1, level.currentClusterID);
                    break;
                case 3:
                    level.CreateEnemyBox(level.PreFodderFreeLV1, new Vector2(-1.3f - 0.5f, 0), 3, 3, size, 4, rot2, rot2, 1, level.currentClusterID);
                    break;
            }
            level.congaIndex++;
        }

        void WaveFodderWheelsLV2(EnemyWaveSurvival wave)
        {
            if (level.squadIndex == 0)
            {
                // Only variant 0 queues anything: two bursts of three wheels, at 0/0.25/0.5 s and
                // at 1.0/1.25/1.5 s. congaIndex is reset only inside this branch.
                level.congaIndex = 0;
                wave.AddAction(0, AddFodderWheelLv2);
                wave.AddAction(0.25f, AddFodderWheelLv2);
                wave.AddAction(0.50f, AddFodderWheelLv2);

                wave.AddAction(1.0f, AddFodderWheelLv2);
                wave.AddAction(1.25f, AddFodderWheelLv2);
                wave.AddAction(1.50f, AddFodderWheelLv2);
            }
            FinalizeWave(wave);
        }
        void AddFodderWheelLv2()
        {
            if (level.squadIndex == 0)
            {
                // Indices 0–2 place wheels at 180, 192.5 and 167.5 in the current cluster. Indices
                // 3–5 repeat the pattern at 0, 12.5 and -12.5 in cluster currentClusterID + 1. The
                // centre wheel of each burst takes 11 as its first argument and the side wheels
                // take 13.
                switch (level.congaIndex)
                {
                    case 0:
                        level.CreateFodderWheel(11, 180, 5, 0.75f, level.currentClusterID);
                        break;
                    case 1:
                        level.CreateFodderWheel(13, 180 + 12.5f, 5, 0.75f, level.currentClusterID);
                        break;
                    case 2:
                        level.CreateFodderWheel(13, 180 - 12.5f, 5, 0.75f, level.currentClusterID);
                        break;
                    case 3:
                        level.CreateFodderWheel(11, 0, 5, 0.75f, level.currentClusterID + 1);
                        break;
                    case 4:
                        level.CreateFodderWheel(13, 12.5f, 5, 0.75f, level.currentClusterID + 1);
                        break;
                    case 5:
                        level.CreateFodderWheel(13, -12.5f, 5, 0.75f, level.currentClusterID + 1);
                        break;
                }
                level.congaIndex++;
            }
        }
    }

    /// <summary>
    /// Test set whose Init runs only base.Init and registers no waves of its own.
    /// </summary>
    internal class WavesDEBUG : Waves
    {
        public override void Init(LevelManager_Survival level)
        {
            base.Init(level);
        }

        public void WaveFodderWall(EnemyWaveSurvival wave)
        {
            wave.AddAction(0, SpawnFodderWall);
            wave.FinalizeWave();
        }

        void SpawnFodderWall()
        {
            Vector2 boxSize = new Vector2(1, 1);
            // Six boxes in two columns at x -5 and -8. Rows sit at y 3, 0 and -3, angled 45, 0 and
            // -45, and all share the value 100 and the current cluster.
            level.CreateEnemyBoxAtPos(level.PreFodderFreeLV1, new Vector2(-5, 3), 3, 3, boxSize, 45, 100, level.currentClusterID);
            level.CreateEnemyBoxAtPos(level.PreFodderFreeLV1, new Vector2(-5, 0), 3, 3, boxSize, 0, 100, level.currentClusterID);
            level.CreateEnemyBoxAtPos(level.PreFodderFreeLV1, new Vector2(-5, -3), 3, 3, boxSize, -45, 100, level.currentClusterID);
            level.CreateEnemyBoxAtPos(level.PreFodderFreeLV1, new Vector2(-8, 3), 3, 3, boxSize, 45, 100, level.currentClusterID);
            level.CreateEnemyBoxAtPos(level.PreFodderFreeLV1, new Vector2(-8, 0), 3, 3, boxSize, 0, 100, level.currentClusterID);
            level.CreateEnemyBoxAtPos(level.PreFodderFreeLV1, new Vector2(-8, -3), 3, 3, boxSize, -45, 100, level.currentClusterID);

        }
    }

    #endregion
}
