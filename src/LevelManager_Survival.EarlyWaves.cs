/*
 * Defines the enemy waves for the survival mode's early levels as three nested wave sets. Each
 * set's Init registers wave builders with AddWave. A builder takes an EnemyWaveSurvival, schedules
 * spawn callbacks on it with AddAction(seconds, callback), and then finalizes it. The callbacks
 * run later and read state shared on the level: squadIndex picks a layout, flipSide or a local
 * coin flip picks a side, and currentClusterID groups the spawns. For conga waves, the builder
 * resets congaIndex and may set a cluster hit count, then schedules one step method several times;
 * each call advances congaIndex.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public partial class LevelManager_Survival : LevelManager_Elevator
{
	internal partial class WavesLV1 : LevelManager_Survival.Waves
	{
		/// <summary>
		/// Builds one of four grinder squads, chosen by squadIndex. mirrored flips the x sign, so
		/// each layout can appear on either side. Any squadIndex above 3 spawns nothing.
		/// </summary>
		private void CreateBuzzSawLV1()
		{
			// mirrored is drawn once per call, so every cluster in the chosen squad lands on the
			// same mirrored layout rather than each picking its own side.
			bool mirrored = 100f.Random() < 50f;
			if (this.level.squadIndex == 0)
			{
				// Three clusters stacked at y 2, 3 and 4 on one side, all under the current
				// cluster ID; the second argument climbs 0.5, 1.5, 2.5 in step with the height, a
				// pattern the other stacked layouts in this file repeat.
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 3.75f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 3f), 1.5f, this.level.currentClusterID, -1, 3.75f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 4f), 2.5f, this.level.currentClusterID, -1, 3.75f, false);
				// The fodder box takes the next cluster ID, so its hits are counted apart from the
				// grinders. Its two angles flip together with mirrored (0 or 180), which keeps the box
				// turned toward the same side as the grinders.
				this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, new Vector2(0f, 0.5f), 3, 3, new Vector2(1f, 1f), 5.5f, mirrored ? 0f : 180f, mirrored ? 0f : 180f, 3.5f, this.level.currentClusterID + 1);
			}
			if (this.level.squadIndex == 1)
			{
				// These two clusters sit on opposite sides: one at y -2 on the side mirrored picks,
				// one at y 2 on the other side.
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, -2f), 3f, this.level.currentClusterID, -1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 1.25f, false);
			}
			// Same stack as squad 0 but on the opposite side, with 1.25 in place of 3.75 and no
			// fodder box. For example, with mirrored false, squad 0 sits at x 5.5 and this squad
			// at x -5.5.
			if (this.level.squadIndex == 2)
			{
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 3f), 1.5f, this.level.currentClusterID, -1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 4f), 2.5f, this.level.currentClusterID, -1, 1.25f, false);
			}
			if (this.level.squadIndex == 3)
			{
				// Two columns, at x 5.5 and x 6.5, on the same side. They get opposite values (0/1
				// and 1/0) that also swap with mirrored, so the pair keeps its relation when mirrored.
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 0.5f), 0.5f, this.level.currentClusterID, mirrored ? 0 : 1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 1.5f), 1.5f, this.level.currentClusterID, mirrored ? 0 : 1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 2.5f), 2.5f, this.level.currentClusterID, mirrored ? 0 : 1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 6.5f : -6.5f, 0.5f), 0.5f, this.level.currentClusterID, mirrored ? 1 : 0, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 6.5f : -6.5f, 1.5f), 1.5f, this.level.currentClusterID, mirrored ? 1 : 0, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 6.5f : -6.5f, 2.5f), 2.5f, this.level.currentClusterID, mirrored ? 1 : 0, 1.25f, false);
			}
		}

		/// <summary>
		/// Builds the same four layouts as CreateBuzzSawLV1, with the same coordinates and values,
		/// except that the last argument is true for one cluster in squads 0, 2 and 3: the y 3
		/// cluster in squads 0 and 2 and the outer y 1.5 cluster in squad 3. Squad 1 has no true
		/// cluster. A layout change made in one method needs the same change here to keep the pair
		/// matched.
		/// </summary>
		private void CreateBuzzSawLV1Golden()
		{
			// Drawn once per call, as in CreateBuzzSawLV1, so the whole squad shares one side.
			bool mirrored = 100f.Random() < 50f;
			if (this.level.squadIndex == 0)
			{
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 3.75f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 3f), 1.5f, this.level.currentClusterID, -1, 3.75f, true);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 4f), 2.5f, this.level.currentClusterID, -1, 3.75f, false);
				this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, new Vector2(0f, 0.5f), 3, 3, new Vector2(1f, 1f), 5.5f, mirrored ? 0f : 180f, mirrored ? 0f : 180f, 3.5f, this.level.currentClusterID + 1);
			}
			if (this.level.squadIndex == 1)
			{
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, -2f), 3f, this.level.currentClusterID, -1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? -5.5f : 5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 1.25f, false);
			}
			if (this.level.squadIndex == 2)
			{
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 3f), 1.5f, this.level.currentClusterID, -1, 1.25f, true);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 4f), 2.5f, this.level.currentClusterID, -1, 1.25f, false);
			}
			if (this.level.squadIndex == 3)
			{
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 0.5f), 0.5f, this.level.currentClusterID, mirrored ? 0 : 1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 1.5f), 1.5f, this.level.currentClusterID, mirrored ? 0 : 1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 5.5f : -5.5f, 2.5f), 2.5f, this.level.currentClusterID, mirrored ? 0 : 1, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 6.5f : -6.5f, 0.5f), 0.5f, this.level.currentClusterID, mirrored ? 1 : 0, 1.25f, false);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 6.5f : -6.5f, 1.5f), 1.5f, this.level.currentClusterID, mirrored ? 1 : 0, 1.25f, true);
				this.level.CreateGrinderCluster(new Vector2(mirrored ? 6.5f : -6.5f, 2.5f), 2.5f, this.level.currentClusterID, mirrored ? 1 : 0, 1.25f, false);
			}
		}

		/// <summary>
		/// One fodder squad at time zero, finalized through the level rather than through this wave
		/// set.
		/// </summary>
		public void WaveFodderSquadLV1(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateFodderSquad));
			this.level.FinalizeWave(wave);
		}
	}

	internal class WavesLV2 : LevelManager_Survival.Waves
	{
		/// <summary>
		/// base.Init runs first, and only then are lvl and the wave list set. lvl is 1 here and 2
		/// in WavesLV3.
		/// </summary>
		public override void Init(LevelManager_Survival level)
		{
			base.Init(level);
			this.lvl = 1;
			// In testing mode only the fodder wheel wave is registered and Init returns early, so
			// none of the regular list below is added.
			if (level.DEBUG_IsTesting)
			{
				this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderWheelsLV2), 0, false);
				return;
			}
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveMedusaHexLob), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveMedusaCircleLV1), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderBubbleCongaLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderSquadLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveGoatSerpentsLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveMedusaHexTotem), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveChainARangFodderCircleLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveChainARangSquad), 0, false);
			// Registered a second time with 1 as the second argument. WaveChainARangSquad itself
			// has no squadIndex branch.
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveChainARangSquad), 1, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveTotem), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveTotem), 1, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderCircle), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveMedusaWyrmShield), 0, false);
			// CreateFodderBubble spawns only for squadIndex 0, and this wave is registered only
			// with 0.
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderBubble), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderWheelsLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderBoxLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFodderBoxLV2), 1, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveSwooperLV2), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveSwooperLV2), 1, false);
		}

		/// <summary>
		/// One step of a three-step conga. congaIndex 0, 1 and 2 give circles whose second argument
		/// is 5.5, 6.5 and 7.5, whose third is 0, 45 and 90, and whose sixth is 6, 7 and 8. Any
		/// other index spawns nothing.
		/// </summary>
		private void MedusaCircle()
		{
			switch (this.level.congaIndex)
			{
			case 0:
				this.level.CreateMedusaCircle(4, 5.5f, 0f, 90f, 3f, 6f, this.level.currentClusterID);
				break;
			case 1:
				this.level.CreateMedusaCircle(4, 6.5f, 45f, 90f, 3f, 7f, this.level.currentClusterID);
				break;
			case 2:
				this.level.CreateMedusaCircle(4, 7.5f, 90f, 90f, 3f, 8f, this.level.currentClusterID);
				break;
			}
			// The index advances even when no case matched, so extra calls keep counting past 2
			// without spawning.
			this.level.congaIndex++;
		}

		public void WaveMedusaHexLob(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateMedusaHexLob));
			this.level.FinalizeWave(wave);
		}

		/// <summary>
		/// The reset is required because congaIndex is shared. If an earlier wave left it at 3 or
		/// more, all three steps here would fall through MedusaCircle's switch and spawn nothing.
		/// </summary>
		private void WaveMedusaCircleLV1(EnemyWaveSurvival wave)
		{
			this.level.congaIndex = 0;
			// Three calls half a second apart consume cases 0, 1 and 2 in order, so each circle
			// appears once.
			wave.AddAction(0.5f, new Action(this.MedusaCircle));
			wave.AddAction(1f, new Action(this.MedusaCircle));
			wave.AddAction(1.5f, new Action(this.MedusaCircle));
			this.level.FinalizeWave(wave);
		}

		private void WaveFodderBubble(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.CreateFodderBubble));
			this.level.FinalizeWave(wave);
		}

		/// <summary>
		/// SwooperLV2 reads squadIndex and flipSide when the scheduled action runs, not at the time
		/// of scheduling.
		/// </summary>
		public void WaveSwooperLV2(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.SwooperLV2));
			this.level.FinalizeWave(wave);
		}

		/// <summary>
		/// Only squad 0 schedules anything. Any other squadIndex reaches FinalizeWave with no
		/// actions added.
		/// </summary>
		public void WaveFodderWheelsLV2(EnemyWaveSurvival wave)
		{
			if (this.level.squadIndex == 0)
			{
				this.level.congaIndex = 0;
				// The 30 hits match six wheel calls, each passing 5 as its third argument.
				this.level.SetClusterHits(this.level.currentClusterID, 30);
				// The six calls come in two bursts of three, a quarter second apart with a
				// half-second gap between bursts, and they line up with AddFodderWheelLv2 cases 0
				// to 5.
				wave.AddAction(0f, new Action(this.AddFodderWheelLv2));
				wave.AddAction(0.25f, new Action(this.AddFodderWheelLv2));
				wave.AddAction(0.5f, new Action(this.AddFodderWheelLv2));
				wave.AddAction(1f, new Action(this.AddFodderWheelLv2));
				wave.AddAction(1.25f, new Action(this.AddFodderWheelLv2));
				wave.AddAction(1.5f, new Action(this.AddFodderWheelLv2));
			}
			this.FinalizeWave(wave);
		}

		public void WaveFodderBoxLV2(EnemyWaveSurvival wave)
		{
			// congaIndex is reset for every squad, although only the squad 1 path uses it, through
			// FodderSurround.
			this.level.congaIndex = 0;
			if (this.level.squadIndex == 0)
			{
				wave.AddAction(0f, new Action(this.FodderDoubleBox));
			}
			if (this.level.squadIndex == 1)
			{
				// Four calls one second apart walk FodderSurround through cases 0 to 3; the first
				// of them also sets the cluster hit count.
				wave.AddAction(0f, new Action(this.FodderSurround));
				wave.AddAction(1f, new Action(this.FodderSurround));
				wave.AddAction(2f, new Action(this.FodderSurround));
				wave.AddAction(3f, new Action(this.FodderSurround));
			}
			this.FinalizeWave(wave);
		}

		private void SwooperLV2()
		{
			// The two indexes are 0 and 1, swapped by flipSide. With flipSide true, the first
			// pendulum takes DodgeSpots[0] with flip true and the second takes DodgeSpots[1] with
			// flip false, so DodgeSpots must hold at least two entries.
			int swooperSide = this.level.flipSide ? 0 : 1;
			int swooperSide2 = this.level.flipSide ? 1 : 0;
			if (this.level.squadIndex == 0)
			{
				this.level.SpawnSwooperPendulum(7, this.level.DodgeSpots[swooperSide], this.level.flipSide, 90f, 0.75f, this.level.currentClusterID);
				this.level.SpawnSwooperPendulum(7, this.level.DodgeSpots[swooperSide2], !this.level.flipSide, 180f, 0.75f, this.level.currentClusterID);
			}
			if (this.level.squadIndex == 1)
			{
				// The sign of the rotation speed follows flipSide, so all three circles turn the
				// same way.
				float rotateSpeed = this.level.flipSide ? 0.1f : -0.1f;
				// Three circles of 12 with starting angles 0, 120 and 240 are spaced evenly around
				// the centre; the seventh argument differs per circle at 60, 120 and 180.
				this.level.SpawnSwooperCircle(7, Vector2.zero, 12f, 0f, rotateSpeed, true, 60f, true, this.level.currentClusterID, 0.75f, -1);
				this.level.SpawnSwooperCircle(7, Vector2.zero, 12f, 120f, rotateSpeed, true, 120f, true, this.level.currentClusterID, 0.75f, -1);
				this.level.SpawnSwooperCircle(7, Vector2.zero, 12f, 240f, rotateSpeed, true, 180f, true, this.level.currentClusterID, 0.75f, -1);
			}
			if (this.level.squadIndex == 2)
			{
				// The six angles form mirror pairs θ and 180 − θ: 25 with 155, 0 with 180, and -25
				// with 205, so each line on one side has a twin on the other.
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 25f, false, 1.5f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 0f, false, 1.5f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, -25f, false, 1.5f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 180f, false, 1.5f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 205f, false, 1.5f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 155f, false, 1.5f, true, this.level.currentClusterID);
			}
			if (this.level.squadIndex == 3)
			{
				// A thinner version of squad 2: three lines at 25, -25 and 180, with the sixth
				// argument set to 1, 91 and 46 in place of a shared 1.5.
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 25f, false, 1f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, -25f, false, 91f, true, this.level.currentClusterID);
				this.level.SpawnSwooperLine(5, Vector2.zero, 5.5f, 180f, false, 46f, true, this.level.currentClusterID);
			}
		}

		private void FodderDoubleBox()
		{
			// Both boxes are centred at the origin with angles 180 and 0. The second takes the
			// next cluster ID, so the two boxes belong to different clusters.
			this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, Vector2.zero, 3, 3, new Vector2(1f, 1f), 5f, 180f, 180f, 1f, this.level.currentClusterID);
			this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, Vector2.zero, 3, 3, new Vector2(1f, 1f), 5f, 0f, 0f, 1f, this.level.currentClusterID + 1);
		}

		private void FodderSurround()
		{
			float rot = 270f;
			float rot2 = 90f;
			Vector2 scale = new Vector2(0.75f, 0.75f);
			// The hit count is set inside the step rather than by the builder, and only on the
			// first call, so one count of 36 covers all four boxes; 36 matches four boxes made
			// with the 3, 3 arguments.
			if (this.level.congaIndex == 0)
			{
				this.level.SetClusterHits(this.level.currentClusterID, 36);
			}
			// Cases 0 and 1 use angle 270 and cases 2 and 3 use 90. The x position alternates
			// between 1.8 and -1.8, so each angle gets one box on each side.
			switch (this.level.congaIndex)
			{
			case 0:
				this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, new Vector2(1.8f, 0f), 3, 3, scale, 4f, rot, rot, 1f, this.level.currentClusterID);
				break;
			case 1:
				this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, new Vector2(-1.8f, 0f), 3, 3, scale, 4f, rot, rot, 1f, this.level.currentClusterID);
				break;
			case 2:
				this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, new Vector2(1.8f, 0f), 3, 3, scale, 4f, rot2, rot2, 1f, this.level.currentClusterID);
				break;
			case 3:
				this.level.CreateEnemyBox(this.level.PreFodderFreeLV1, new Vector2(-1.8f, 0f), 3, 3, scale, 4f, rot2, rot2, 1f, this.level.currentClusterID);
				break;
			}
			this.level.congaIndex++;
		}

		private void AddFodderWheelLv2()
		{
			// The increment sits inside this check, so for any other squadIndex the step neither
			// spawns nor advances congaIndex.
			if (this.level.squadIndex == 0)
			{
				// Two fans of three: cases 0 to 2 centre on 180 (180, 192.5, 167.5) and cases 3 to
				// 5 centre on 0 (0, 12.5, -12.5). The centre wheel of each fan uses 11 and the
				// angled ones use 13.
				switch (this.level.congaIndex)
				{
				case 0:
					this.level.CreateFodderWheel(11f, 180f, 5, 0.75f, this.level.currentClusterID);
					break;
				case 1:
					this.level.CreateFodderWheel(13f, 192.5f, 5, 0.75f, this.level.currentClusterID);
					break;
				case 2:
					this.level.CreateFodderWheel(13f, 167.5f, 5, 0.75f, this.level.currentClusterID);
					break;
				case 3:
					this.level.CreateFodderWheel(11f, 0f, 5, 0.75f, this.level.currentClusterID);
					break;
				case 4:
					this.level.CreateFodderWheel(13f, 12.5f, 5, 0.75f, this.level.currentClusterID);
					break;
				case 5:
					this.level.CreateFodderWheel(13f, -12.5f, 5, 0.75f, this.level.currentClusterID);
					break;
				}
				this.level.congaIndex++;
			}
		}

		private void CreateFodderBubble()
		{
			// sign is -1 or 1, so the bubble group spawns at x 6 or -6 depending on flipSide.
			float sign = this.level.flipSide ? -1f : 1f;
			// Only squad 0 spawns. Any other squadIndex leaves this action with nothing to do.
			if (this.level.squadIndex == 0)
			{
				this.level.CreateBubbleFodders(this.level.PreFodderFreeLV1, new Vector2(6f * sign, 0.5f), 5, 0f, 3f, this.level.currentClusterID, 0);
			}
		}

		/// <summary>
		/// Schedules the level's CreateFodderBubbleLV2 at time zero and finalizes through this wave
		/// set.
		/// </summary>
		private void WaveFodderBubbleLV2(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateFodderBubbleLV2));
			this.FinalizeWave(wave);
		}

		/// <summary>
		/// Unlike the other builders, this one takes no wave argument and creates its own
		/// EnemyWaveSurvival, so its signature does not match the Action&lt;EnemyWaveSurvival&gt;
		/// that AddWave takes.
		/// </summary>
		private void WaveGrinderLV2()
		{
			EnemyWaveSurvival wave = new EnemyWaveSurvival();
			wave.AddAction(0f, new Action(this.level.CreateBuzzSawLV2));
			this.FinalizeWave(wave);
		}

		private void WaveFodderBubbleCongaLV2(EnemyWaveSurvival wave)
		{
			// Resets congaIndex and sets 30 hits before six calls, half a second apart, to the
			// level's FodderBubbleCongaLV2. This is the same setup the conga steps in this file
			// rely on.
			this.level.congaIndex = 0;
			this.level.SetClusterHits(this.level.currentClusterID, 30);
			wave.AddAction(0.5f, new Action(this.level.FodderBubbleCongaLV2));
			wave.AddAction(1f, new Action(this.level.FodderBubbleCongaLV2));
			wave.AddAction(1.5f, new Action(this.level.FodderBubbleCongaLV2));
			wave.AddAction(2f, new Action(this.level.FodderBubbleCongaLV2));
			wave.AddAction(2.5f, new Action(this.level.FodderBubbleCongaLV2));
			wave.AddAction(3f, new Action(this.level.FodderBubbleCongaLV2));
			this.level.FinalizeWave(wave);
		}

		private void WaveGoatSerpentsLV2(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateGoatSerpents));
			this.level.FinalizeWave(wave);
		}

		public void WaveTotem(EnemyWaveSurvival wave)
		{
			// Squad 0 is a lone totem. Squad 1 adds a fodder squad three seconds later, and any
			// other index finalizes an empty wave.
			if (this.level.squadIndex == 0)
			{
				wave.AddAction(0f, new Action(this.level.CreateTotem));
			}
			if (this.level.squadIndex == 1)
			{
				wave.AddAction(0f, new Action(this.level.CreateTotem));
				wave.AddAction(3f, new Action(this.level.CreateFodderSquad));
			}
			this.level.FinalizeWave(wave);
		}

		private void WaveFodderCircle(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateFodderCircle));
			this.level.FinalizeWave(wave);
		}

		private void WaveMedusaWyrmShield(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateMedusaWyrmShield));
			this.level.FinalizeWave(wave);
		}

		private void WaveFodderSquadLV2(EnemyWaveSurvival wave)
		{
			// The straight fodder squad follows one second after the first squad.
			wave.AddAction(0f, new Action(this.level.CreateFodderSquad));
			wave.AddAction(1f, new Action(this.level.CreateFodderSquadStraight));
			this.level.FinalizeWave(wave);
		}

		public void WaveMedusaHexTotem(EnemyWaveSurvival wave)
		{
			// The medusa hex follows three seconds after the totem.
			wave.AddAction(0f, new Action(this.level.CreateTotem));
			wave.AddAction(3f, new Action(this.level.CreateMedusaHex));
			this.level.FinalizeWave(wave);
		}

		private void WaveChainARangFodderCircleLV2(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateChainARangFodderCircle));
			this.level.FinalizeWave(wave);
		}

		public void WaveChainARangSquad(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateChainARangSquadLV1));
			this.level.FinalizeWave(wave);
		}
	}

	internal class WavesLV3 : LevelManager_Survival.Waves
	{
		/// <summary>
		/// This set has no testing branch: every wave below is always registered.
		/// </summary>
		public override void Init(LevelManager_Survival level)
		{
			base.Init(level);
			this.lvl = 2;
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveDarkBatSquad), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFlailers), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveChainARangSquadLV3), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveFlailerGoatSerpents), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveTotemLV3), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveBubbleTotemLV1), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveGrinderCongaLV3), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveGrinderBubbleCongaLV3), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveGrinderBubbleCongaLV3), 1, false);
			// Registered with 0, 1 and 2, one entry for each squadIndex case that SwooperLV3
			// handles.
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveSwooperLV3), 0, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveSwooperLV3), 1, false);
			this.AddWave(new Action<EnemyWaveSurvival>(this.WaveSwooperLV3), 2, false);
		}

		public void WaveSwooperLV3(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.SwooperLV3));
			// Finalizes through the wave object itself, where most builders here go through the
			// level or the wave set.
			wave.FinalizeWave();
		}

		private void SwooperLV3()
		{
			// These are the same swapped 0/1 indexes as in SwooperLV2. Squad 0 places a pendulum
			// at each dodge spot with opposite flip flags.
			int swooperSide = this.level.flipSide ? 0 : 1;
			int swooperSide2 = this.level.flipSide ? 1 : 0;
			if (this.level.squadIndex == 0)
			{
				this.level.SpawnBubbleSwooperPendulum(7, this.level.DodgeSpots[swooperSide], this.level.flipSide, 90f, 0.75f, this.level.currentClusterID, 0);
				this.level.SpawnBubbleSwooperPendulum(7, this.level.DodgeSpots[swooperSide2], !this.level.flipSide, 180f, 0.75f, this.level.currentClusterID, 0);
			}
			if (this.level.squadIndex == 1)
			{
				// Only one pendulum, at the flipSide-chosen spot, and its last argument is 2 where
				// squad 0 uses 0.
				this.level.SpawnBubbleSwooperPendulum(7, this.level.DodgeSpots[swooperSide], this.level.flipSide, 90f, 0.75f, this.level.currentClusterID, 2);
			}
			if (this.level.squadIndex == 2)
			{
				// The layout matches SwooperLV2's squad 1, with the seventh argument set to 60,
				// 150 and 240 and the last argument set to 0 instead of -1.
				float rotateSpeed = this.level.flipSide ? 0.1f : -0.1f;
				this.level.SpawnSwooperCircle(7, Vector2.zero, 12f, 0f, rotateSpeed, true, 60f, true, this.level.currentClusterID, 0.75f, 0);
				this.level.SpawnSwooperCircle(7, Vector2.zero, 12f, 120f, rotateSpeed, true, 150f, true, this.level.currentClusterID, 0.75f, 0);
				this.level.SpawnSwooperCircle(7, Vector2.zero, 12f, 240f, rotateSpeed, true, 240f, true, this.level.currentClusterID, 0.75f, 0);
			}
		}

		private void WaveChainARangSquadLV3(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.CreateChainARangSquadLV3));
			this.level.FinalizeWave(wave);
		}

		private void WaveTotemLV3(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateTotem));
			// Goat boxes follow three seconds after the totem.
			wave.AddAction(3f, new Action(this.level.CreateGoatBoxes));
			this.level.FinalizeWave(wave);
		}

		private void WaveGrinderCongaLV3(EnemyWaveSurvival wave)
		{
			this.level.congaIndex = 0;
			// Six hits, one for each of the six grinder clusters GrinderCongaLV3 spawns in cases 0
			// to 5, scheduled a quarter second apart.
			this.level.SetClusterHits(this.level.currentClusterID, 6);
			wave.AddAction(0.5f, new Action(this.GrinderCongaLV3));
			wave.AddAction(0.75f, new Action(this.GrinderCongaLV3));
			wave.AddAction(1f, new Action(this.GrinderCongaLV3));
			wave.AddAction(1.25f, new Action(this.GrinderCongaLV3));
			wave.AddAction(1.5f, new Action(this.GrinderCongaLV3));
			wave.AddAction(1.75f, new Action(this.GrinderCongaLV3));
			this.level.FinalizeWave(wave);
		}

		private void WaveGrinderBubbleCongaLV3(EnemyWaveSurvival wave)
		{
			this.level.congaIndex = 0;
			// Both squads run the same four GrinderCongaBubbleLV3 steps with 20 hits. Squad 0
			// spaces them evenly at 0.5 s, and squad 1 spreads them to 0.5, 1.15, 3 and 4.5 s.
			if (this.level.squadIndex == 0)
			{
				this.level.SetClusterHits(this.level.currentClusterID, 20);
				wave.AddAction(0.5f, new Action(this.GrinderCongaBubbleLV3));
				wave.AddAction(1f, new Action(this.GrinderCongaBubbleLV3));
				wave.AddAction(1.5f, new Action(this.GrinderCongaBubbleLV3));
				wave.AddAction(2f, new Action(this.GrinderCongaBubbleLV3));
			}
			if (this.level.squadIndex == 1)
			{
				this.level.SetClusterHits(this.level.currentClusterID, 20);
				wave.AddAction(0.5f, new Action(this.GrinderCongaBubbleLV3));
				wave.AddAction(1.15f, new Action(this.GrinderCongaBubbleLV3));
				wave.AddAction(3f, new Action(this.GrinderCongaBubbleLV3));
				wave.AddAction(4.5f, new Action(this.GrinderCongaBubbleLV3));
			}
			this.level.FinalizeWave(wave);
		}

		public void WaveBubbleTotemLV1(EnemyWaveSurvival wave)
		{
			wave.AddAction(0f, new Action(this.level.CreateBubbleTotemLV1));
			this.FinalizeWave(wave);
		}

		public void WaveDarkBatSquad(EnemyWaveSurvival wave)
		{
			// Four dark bat clusters one second apart, after congaIndex is reset and 20 hits are
			// set for the current cluster.
			this.level.congaIndex = 0;
			this.level.SetClusterHits(this.level.currentClusterID, 20);
			wave.AddAction(0f, new Action(this.level.CreateDarkBatCluster));
			wave.AddAction(1f, new Action(this.level.CreateDarkBatCluster));
			wave.AddAction(2f, new Action(this.level.CreateDarkBatCluster));
			wave.AddAction(3f, new Action(this.level.CreateDarkBatCluster));
			this.FinalizeWave(wave);
		}

		public void WaveFlailerGoatSerpents(EnemyWaveSurvival wave)
		{
			// Random.value lies between 0 and 1, so rounding yields a starting congaIndex of 0 or
			// 1, where WaveFlailers always starts from 0.
			this.level.congaIndex = Mathf.RoundToInt(UnityEngine.Random.value);
			// Forty hits cover the goat serpents at time zero and the two flailers that follow at
			// 0.5 and 1 s.
			this.level.SetClusterHits(this.level.currentClusterID, 40);
			wave.AddAction(0f, new Action(this.level.CreateGoatSerpents));
			wave.AddAction(0.5f, new Action(this.level.CreateFlailer));
			wave.AddAction(1f, new Action(this.level.CreateFlailer));
			this.FinalizeWave(wave);
		}

		public void WaveFlailers(EnemyWaveSurvival wave)
		{
			this.level.congaIndex = 0;
			this.level.SetClusterHits(this.level.currentClusterID, 20);
			wave.AddAction(0f, new Action(this.level.CreateFlailer));
			wave.AddAction(1f, new Action(this.level.CreateFlailer));
			this.FinalizeWave(wave);
		}

		public void CreateChainARangSquadLV3()
		{
			// One dodge spot is chosen, and all three chain-a-rangs in the squad use it.
			int spotIndex = 100f.Chance() ? 0 : 1;
			// The three are staggered by their third argument (1, 1.75, 2.5) and by a vertical
			// offset (y 0, 2, 4). Each takes its own cluster ID from currentClusterID up to
			// currentClusterID + 2.
			this.level.CreateChainaRang(this.level.dodgespots[spotIndex], false, 1f, new Vector2(0f, 0f), true, this.level.currentClusterID);
			this.level.CreateChainaRang(this.level.dodgespots[spotIndex], false, 1.75f, new Vector2(0f, 2f), true, this.level.currentClusterID + 1);
			this.level.CreateChainaRang(this.level.dodgespots[spotIndex], false, 2.5f, new Vector2(0f, 4f), true, this.level.currentClusterID + 2);
		}

		private void GrinderCongaLV3()
		{
			// A fixed order that ignores flipSide: the right stack at x 5.5 rises through y 2, 3
			// and 4, and then the left stack at x -5.5 does the same.
			switch (this.level.congaIndex)
			{
			case 0:
				this.level.CreateGrinderCluster(new Vector2(5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 1.25f, false);
				break;
			case 1:
				this.level.CreateGrinderCluster(new Vector2(5.5f, 3f), 1.5f, this.level.currentClusterID, -1, 1.25f, false);
				break;
			case 2:
				this.level.CreateGrinderCluster(new Vector2(5.5f, 4f), 2.5f, this.level.currentClusterID, -1, 1.25f, false);
				break;
			case 3:
				this.level.CreateGrinderCluster(new Vector2(-5.5f, 2f), 0.5f, this.level.currentClusterID, -1, 1.25f, false);
				break;
			case 4:
				this.level.CreateGrinderCluster(new Vector2(-5.5f, 3f), 1.5f, this.level.currentClusterID, -1, 1.25f, false);
				break;
			case 5:
				this.level.CreateGrinderCluster(new Vector2(-5.5f, 4f), 2.5f, this.level.currentClusterID, -1, 1.25f, false);
				break;
			}
			this.level.congaIndex++;
		}

		private void GrinderCongaBubbleLV3()
		{
			// sign is -1 or 1, so each case can swap sides with flipSide. Consecutive cases
			// alternate sides, with the order set by the sign.
			float sign = this.level.flipSide ? -1f : 1f;
			// With sign 1, squad 0 visits (5.5, -1), (-5.5, 2), (-5.5, -1) and (5.5, 2), covering
			// each side at both heights once.
			if (this.level.squadIndex == 0)
			{
				switch (this.level.congaIndex)
				{
				case 0:
					this.level.CreateBubbleGrinders(this.level.PreGrinder, new Vector2(5.5f * sign, -1f), 5, 2f, 0.5f, -1, 1.25f, 0f, this.level.currentClusterID);
					break;
				case 1:
					this.level.CreateBubbleGrinders(this.level.PreGrinder, new Vector2(-5.5f * sign, 2f), 5, 2f, 0.5f, -1, 1.25f, 0f, this.level.currentClusterID);
					break;
				case 2:
					this.level.CreateBubbleGrinders(this.level.PreGrinder, new Vector2(-5.5f * sign, -1f), 5, 2f, 0.5f, -1, 1.25f, 0f, this.level.currentClusterID);
					break;
				case 3:
					this.level.CreateBubbleGrinders(this.level.PreGrinder, new Vector2(5.5f * sign, 2f), 5, 2f, 0.5f, -1, 1.25f, 0f, this.level.currentClusterID);
					break;
				}
			}
			// Squad 1 sends two bubble grinder groups at y 0.5, then two bubble copter groups
			// built from the manager's medusa prefab at y 0, each pair on opposite sides.
			if (this.level.squadIndex == 1)
			{
				switch (this.level.congaIndex)
				{
				case 0:
					this.level.CreateBubbleGrinders(this.level.PreGrinder, new Vector2(5.5f * sign, 0.5f), 5, 2f, 0.5f, -1, 1.25f, 0f, this.level.currentClusterID);
					break;
				case 1:
					this.level.CreateBubbleGrinders(this.level.PreGrinder, new Vector2(-5.5f * sign, 0.5f), 5, 2f, 0.5f, -1, 1.25f, 0f, this.level.currentClusterID);
					break;
				case 2:
					this.level.CreateBubbleCopters(this.level.manager.Pre_Medusa, new Vector2(5.5f * sign, 0f), 5, 1.5f, 3f, this.level.currentClusterID, false);
					break;
				case 3:
					this.level.CreateBubbleCopters(this.level.manager.Pre_Medusa, new Vector2(-5.5f * sign, 0f), 5, 1.5f, 3f, this.level.currentClusterID, false);
					break;
				}
			}
			// The increment is outside both squad checks, so congaIndex advances on every call
			// whatever squadIndex is.
			this.level.congaIndex++;
		}
	}
}
