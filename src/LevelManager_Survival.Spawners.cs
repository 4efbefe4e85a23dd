/*
 * Builds the survival level's enemy formations. Most factories create a cluster object (or take
 * goats from poolGoat) and call Init on it with a name, the manager and a cluster id. Each member
 * enemy then joins through InitEnemy with that cluster, and the cluster is configured and usually
 * sealed with FinalizeCluster. Several spawners share mutable fields: congaIndex picks the side,
 * angle or case for successive calls, and ninjaIndex picks the drill stage. asteroidDirection,
 * asteroidDepth and drillIndex advance with each asteroid. WaveNinjaDrill queues timed
 * CreateNinjaDrill calls and advances ninjaIndex when the wave completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelManager_Survival : LevelManager_Elevator
{
	/// <summary>
	/// Each invader gets its index as a fraction of num, so num 10 gives 0, 0.1 … 0.9. With num 0
	/// the loop is skipped, no division happens, and an empty cluster is finalized.
	/// </summary>
	private void CreateInvaderLine(EnemyInvader preInvader, InvaderMovePattern movepattern, bool startTop, int num = 10, float attackDir = -1f, bool reverse = false, bool flipInvaders = false, bool isVertical = false, int clusterID = -1)
	{
		sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
		// The cluster and its invaders are created at (0, -100) rather than at a spawn point.
		EnemyClusterInvader enemyClusterInvader = UnityEngine.Object.Instantiate(PreClusterInvader, new Vector3(0f, -100f), Quaternion.identity);
		enemyClusterInvader.Init("ClusterInvader", manager, clusterID);
		enemyClusterInvader.InitCluster(movepattern, reverse, attackDir);
		for (int i = 0; i < num; i++)
		{
			EnemyInvader enemyInvader = UnityEngine.Object.Instantiate(preInvader, new Vector3(0f, -100f), Quaternion.identity);
			enemyInvader.Init(this, (float)i / num);
			enemyInvader.InitEnemy(manager, enemyClusterInvader);
		}
		// Sealed only after every invader has joined through InitEnemy.
		enemyClusterInvader.FinalizeCluster();
	}

	/// <summary>
	/// Spawns five dark bats around spawnPos. Bat 0 sits on spawnPos and bats 1–4 sit 0.85 units
	/// out at 45°, 90°, 135° and 180°. The cluster is initialized twice: first with name, manager
	/// and id, then with the level and attackDelay once the bats are added. The move delay is set
	/// after FinalizeCluster, and the cluster is returned so callers can drive it further.
	/// </summary>
	public EnemyClusterBat CreateDarkBats(Vector2 spawnPos, int attackDelay = 3, bool noPoints = false, float moveDelay = 3.696f, int clusterID = -1)
	{
		EnemyClusterBat enemyClusterBat = UnityEngine.Object.Instantiate(PreClusterBat, spawnPos, Quaternion.identity);
		enemyClusterBat.Init("BatCluster", manager, clusterID);
		for (int i = 0; i < 5; i++)
		{
			Vector2 batPos = spawnPos;
			if (i >= 1)
			{
				batPos = spawnPos + Geom.ToVectorDeg(0.85f, 45 * i);
			}
			CrystalBat crystalBat = UnityEngine.Object.Instantiate(PreBat, batPos, Quaternion.identity);
			crystalBat.InitEnemy(manager, enemyClusterBat);
			crystalBat.Init(this, isDarkBat: true, 0.1f);
			// noPoints is copied onto every bat in this cluster.
			crystalBat.NoPoints = noPoints;
			enemyClusterBat.AddBat(crystalBat);
		}
		enemyClusterBat.Init(this, attackDelay);
		enemyClusterBat.FinalizeCluster();
		enemyClusterBat.SetMoveDelay(moveDelay);
		return enemyClusterBat;
	}

	/// <summary>
	/// Places four serpent clusters 12 units from the origin at 0°, 90°, 180° and 270°. Each takes
	/// five pooled goats with 2 HP, all starting on the serpent's spawn point with one spark per
	/// goat. The serpent is closed with InitEnemyList instead of FinalizeCluster.
	/// </summary>
	private void CreateGoatSerpents()
	{
		int numSerpents = 4;
		int goatsPerSerpent = 5;
		float angleStep = 360f / numSerpents;
		for (int i = 0; i < numSerpents; i++)
		{
			float angle = angleStep * i;
			Vector3 spawnPos = Geom.ToVector3Deg(12f, angle);
			EnemyClusterSerpent enemyClusterSerpent = UnityEngine.Object.Instantiate(PreClusterSerpent, spawnPos, Quaternion.identity);
			enemyClusterSerpent.Init("ClusterSerpent", manager, currentClusterID);
			for (int j = 0; j < goatsPerSerpent; j++)
			{
				EnemyBase enemyBase = poolGoat.Get();
				// The pooled goat's position is set both on its transform and through SetPos, as
				// in the other pooled-goat spawners here.
				enemyBase.transform.position = spawnPos;
				enemyBase.SetPos(spawnPos);
				enemyBase.HP = 2;
				enemyBase.InitEnemy(manager, enemyClusterSerpent);
				manager.SparkFX(spawnPos);
			}
			enemyClusterSerpent.InitEnemyList();
		}
	}

	/// <summary>
	/// Queues the drill spawns for the current ninjaIndex and resets congaIndex first, because each
	/// queued CreateNinjaDrill call reads congaIndex and then increments it. For stage 1, the calls
	/// at 0, 0.3 and 0.6 s see congaIndex 0, 1 and 2 and spawn drills at -30°, 0° (golden) and 30°.
	/// A ninjaIndex outside 0–3 queues nothing but still sets the completion action and finalizes
	/// the wave.
	/// </summary>
	private void WaveNinjaDrill(EnemyWaveSurvival wave)
	{
		if (ninjaIndex == 0)
		{
			congaIndex = 0;
			// Cluster hit counts per stage are 10, 15, 15 and 20.
			SetClusterHits(currentClusterID, 10);
			wave.AddAction(0f, delegate
			{
				CreateNinjaDrill();
			});
			wave.AddAction(1.5f, delegate
			{
				CreateNinjaDrill();
			});
		}
		if (ninjaIndex == 1)
		{
			congaIndex = 0;
			SetClusterHits(currentClusterID, 15);
			wave.AddAction(0f, delegate
			{
				CreateNinjaDrill();
			});
			wave.AddAction(0.3f, delegate
			{
				CreateNinjaDrill();
			});
			wave.AddAction(0.6f, delegate
			{
				CreateNinjaDrill();
			});
		}
		if (ninjaIndex == 2)
		{
			congaIndex = 0;
			SetClusterHits(currentClusterID, 15);
			wave.AddAction(0f, delegate
			{
				CreateNinjaDrill();
			});
			wave.AddAction(0.3f, delegate
			{
				CreateNinjaDrill();
			});
			wave.AddAction(0.6f, delegate
			{
				CreateNinjaDrill();
			});
		}
		if (ninjaIndex == 3)
		{
			congaIndex = 0;
			SetClusterHits(currentClusterID, 20);
			wave.AddAction(0f, delegate
			{
				CreateNinjaDrill();
			});
		}
		// Advancing the stage only on completion keeps every queued call of this wave on the same
		// ninjaIndex.
		wave.SetActionOnComplete(delegate
		{
			IncreaseNinjaIndex();
		});
		FinalizeWave(wave);
	}

	public override void SignalChainarang()
	{
		// Only counts signals; whatever reads chainLoopSignals decides what a count means.
		chainLoopSignals++;
	}

	public override void SignalChainBullet()
	{
		chainBulletSignals++;
	}

	private void ResetFodderLVL()
	{
		fodderLevel = 1;
	}

	private void StartBiomeTransition(BiomeType biome)
	{
		// The target biome is stored before the arc starts, so it is available when the transition
		// proceeds.
		biomoToGoto = biome;
		manager.sfx.PlayEnvironmentB(manager.sfx.sfxSwoosh, 1f, 1.25f, 0f);
		// The arc is parked at (0, 30) and activated before StartTransition runs on it.
		transitionArc.transform.position = new Vector3(0f, 30f);
		transitionArc.gameObject.SetActive(value: true);
		transitionArc.StartTransition(0.1f);
	}

	public void ClearAsteroids()
	{
		// Unity's overloaded null check also skips asteroids already destroyed, so Defeat is only
		// called on live ones.
		foreach (Asteroid asteroid in asteroids)
		{
			if (asteroid != null)
			{
				asteroid.Defeat();
			}
		}
		// The list is emptied even for entries that were skipped, so destroyed references do not
		// pile up.
		asteroids.Clear();
	}

	private void CreateScarecrow()
	{
		// congaIndex parity alternates the side: even spawns at x = -7, odd at x = 7, both at y =
		// 0.
		float sideX = 7f;
		Vector2 spawnPos = new Vector2
		{
			x = ((congaIndex % 2 == 0) ? (0f - sideX) : sideX),
			y = 0f
		};
		EnemyCluster enemyCluster = UnityEngine.Object.Instantiate(PrefabCluster, spawnPos, Quaternion.identity);
		enemyCluster.Init("ClusterScarecrow", manager, currentClusterID);
		EnemyScarecrow enemyScarecrow = UnityEngine.Object.Instantiate(PreScarecrow, spawnPos, Quaternion.identity);
		enemyScarecrow.InitEnemy(manager, enemyCluster);
		enemyScarecrow.Init(this, 0.0001f);
		enemyCluster.FinalizeCluster();
		congaIndex++;
	}

	private void CreateDarkBatCluster()
	{
		// congaIndex 0, 1, 2, 3 gives -45°, 45°, 135° and 225°, one per diagonal, at 10 units from
		// the origin. The angle is converted to radians because Geom.ToVector is called with
		// Mathf.Deg2Rad applied.
		float angle = 90 * congaIndex - 45;
		Vector2 spawnPos = Geom.ToVector(10f, angle * Mathf.Deg2Rad);
		EnemyClusterBat enemyClusterBat = UnityEngine.Object.Instantiate(PreClusterBat, spawnPos, Quaternion.identity);
		enemyClusterBat.Init("BatCluster", manager, currentClusterID);
		for (int i = 0; i < 5; i++)
		{
			// All five bats start on the same point, unlike CreateDarkBats, which fans them out.
			CrystalBat crystalBat = UnityEngine.Object.Instantiate(PreBat, spawnPos, Quaternion.identity);
			crystalBat.InitEnemy(manager, enemyClusterBat);
			crystalBat.Init(this, isDarkBat: true, 0f);
			enemyClusterBat.AddBat(crystalBat);
		}
		enemyClusterBat.Init(this, 3);
		enemyClusterBat.FinalizeCluster();
		congaIndex++;
	}

	private void CreateFlailer()
	{
		// Even congaIndex spawns at x = -15, odd at x = 15, with y taken from 3f.Slingr().
		Vector2 spawnPos = new Vector2
		{
			x = ((congaIndex % 2 == 0) ? (-15f) : 15f),
			y = 3f.Slingr()
		};
		EnemyCluster enemyCluster = UnityEngine.Object.Instantiate(PrefabCluster, spawnPos, Quaternion.identity);
		enemyCluster.Init("FlailCluster", manager, currentClusterID);
		EnemyFlailer enemyFlailer = UnityEngine.Object.Instantiate(PreFlailer, spawnPos, Quaternion.identity);
		enemyFlailer.InitEnemy(manager, enemyCluster);
		enemyFlailer.Init(this, isFirst: false, isStationary: false);
		enemyCluster.FinalizeCluster();
		congaIndex++;
	}

	private void CreateGoatBoxes()
	{
		// Two mirrored 3×3 boxes on either side of the origin (x = ±2.75), facing 0° and 180° with
		// opposite attack directions. They have attack delays of 2 and 2.75 and share cluster id
		// currentClusterID + 1.
		CreateGoatBox(new Vector2(2.75f, -0.25f), 3, 3, new Vector2(1f, 1f), 3f, 0f, GoatAttackType.Randomize, 180f, 2f, 1.5f, currentClusterID + 1);
		CreateGoatBox(new Vector2(-2.75f, -0.25f), 3, 3, new Vector2(1f, 1f), 3f, 180f, GoatAttackType.Randomize, 0f, 2.75f, 1.5f, currentClusterID + 1);
	}

	/// <summary>
	/// Fills a rows × columns grid with pooled goats parked at (0, -100) with 2 HP. The grid,
	/// spacing, length and direction go to InitCluster before FinalizeCluster. PrepAttack is called
	/// once per goat with identical arguments, so rows × columns calls repeat the same settings.
	/// </summary>
	public void CreateGoatBox(Vector2 pos, int rows, int columns, Vector2 spacing, float length, float direction, GoatAttackType attackType, float attackDir, float attackDelay, float attackInterval, int clusterID)
	{
		ClusterGoatBox clusterGoatBox = UnityEngine.Object.Instantiate(PreClusterGoatBox, pos, Quaternion.identity);
		clusterGoatBox.Init("ClusterBox", manager, clusterID);
		EnemyGoat[,] goats = new EnemyGoat[rows, columns];
		int goatCount = 0;
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				EnemyBase enemyBase = poolGoat.Get();
				enemyBase.transform.position = new Vector3(0f, -100f);
				enemyBase.SetPos(new Vector2(0f, -100f));
				enemyBase.InitEnemy(manager, clusterGoatBox);
				// direction 0 gives Flip(true) and direction 180 gives Flip(false).
				enemyBase.Flip(direction < 180f);
				enemyBase.HP = 2;
				clusterGoatBox.PrepAttack(attackType, attackDir, attackDelay, attackInterval);
				// The `as` cast leaves a null entry if the pooled object is not an EnemyGoat.
				goats[i, j] = enemyBase as EnemyGoat;
				goatCount++;
			}
		}
		clusterGoatBox.InitCluster(goats, spacing, length, direction);
		clusterGoatBox.FinalizeCluster();
	}

	/// <summary>
	/// Chooses the drill by stage and call count. In stages 0–2, congaIndex picks one rotation per
	/// call, and values past the listed cases spawn nothing but still advance congaIndex. Stage 3
	/// ignores congaIndex and spawns four drills at once, at -30°, 30°, 150° and 210°.
	/// </summary>
	private void CreateNinjaDrill()
	{
		if (ninjaIndex == 0)
		{
			switch (congaIndex)
			{
			case 0:
				SpawnNinjaDrill(Vector2.zero, 5, 6f, 0f, 0, currentClusterID);
				break;
			case 1:
				SpawnNinjaDrill(Vector2.zero, 5, 6f, 180f, 1, currentClusterID);
				break;
			}
		}
		if (ninjaIndex == 1)
		{
			switch (congaIndex)
			{
			case 0:
				SpawnNinjaDrill(Vector2.zero, 5, 5f, -30f, 0, currentClusterID);
				break;
			case 1:
				SpawnNinjaDrill(Vector2.zero, 5, 5f, 0f, 1, currentClusterID, addGolden: true);
				break;
			case 2:
				SpawnNinjaDrill(Vector2.zero, 5, 5f, 30f, 2, currentClusterID);
				break;
			}
		}
		if (ninjaIndex == 2)
		{
			switch (congaIndex)
			{
			case 0:
				SpawnNinjaDrill(Vector2.zero, 5, 5f, 150f, 0, currentClusterID);
				break;
			case 1:
				SpawnNinjaDrill(Vector2.zero, 5, 5f, 180f, 1, currentClusterID, addGolden: true);
				break;
			case 2:
				SpawnNinjaDrill(Vector2.zero, 5, 5f, 210f, 2, currentClusterID);
				break;
			}
		}
		if (ninjaIndex == 3)
		{
			SpawnNinjaDrill(Vector2.zero, 5, 5f, -30f, 0, currentClusterID);
			SpawnNinjaDrill(Vector2.zero, 5, 5f, 30f, 0, currentClusterID);
			SpawnNinjaDrill(Vector2.zero, 5, 5f, 150f, 0, currentClusterID);
			SpawnNinjaDrill(Vector2.zero, 5, 5f, 210f, 0, currentClusterID);
		}
		congaIndex++;
	}

	/// <summary>
	/// Builds one drill. The ninja ring sits 15 units out along rot, while the teleport center is
	/// length units from pos along rot. For rot 0 and length 6 that is a ring at (15, 0) and a
	/// teleport point at (6, 0).
	/// </summary>
	private void SpawnNinjaDrill(Vector2 pos, int number, float length, float rot, int drillSource, int clusterID, bool addGolden = false)
	{
		EnemyClusterNinja enemyClusterNinja = UnityEngine.Object.Instantiate(PreClusterNinja, Vector2.zero, Quaternion.identity);
		enemyClusterNinja.Init("NinjaPlatformCluster", manager, clusterID);
		enemyClusterNinja.InitCluster(drillSFX, drillSource);
		// The cluster's attack sound is started here, before any ninja is attached.
		enemyClusterNinja.PlayNinjaAttack();
		Vector2 ringCenter = Geom.ToVectorDeg(15f, rot);
		Vector2 teleportCenter = pos + Geom.ToVectorDeg(length, rot);
		if (addGolden)
		{
			// With addGolden, number is ignored. Four ninjas go at 45°, 135°, 225° and 315° on a
			// 2.5-unit ring with delays 0, 0.15, 0.3 and 0.45, and a gold ninja sits at the ring
			// center with delay 0.6.
			for (float i = 0f; i < 4f; i += 1f)
			{
				float fraction = i / 4f;
				float angle = 45f + fraction * 360f;
				EnemyNinja enemyNinja = UnityEngine.Object.Instantiate(PreNinja, ringCenter + Geom.ToVectorDeg(2.5f, angle), Quaternion.identity);
				enemyNinja.SetTeleportCenterPos(teleportCenter);
				enemyNinja.Init(this, PreClusterNinja, null, fraction, null, i * 0.15f, 0.85f, 45f);
				enemyNinja.InitEnemy(manager, enemyClusterNinja);
			}
			EnemyNinja goldNinja = UnityEngine.Object.Instantiate(PreNinja, ringCenter, Quaternion.identity);
			goldNinja.SetTeleportCenterPos(teleportCenter);
			goldNinja.SetGold();
			goldNinja.Init(this, PreClusterNinja, null, 0f, null, 0.6f, 0.75f, 0f);
			goldNinja.InitEnemy(manager, enemyClusterNinja);
		}
		else
		{
			// Ninjas are spread evenly around the ring with a 0.15 s stagger. number 5 gives
			// angles 0°, 72°, 144°, 216° and 288° and delays 0 to 0.6.
			for (float i = 0f; i < number; i += 1f)
			{
				float fraction = i / number;
				float angle = fraction * 360f;
				EnemyNinja enemyNinja = UnityEngine.Object.Instantiate(PreNinja, ringCenter + Geom.ToVectorDeg(2.5f, angle), Quaternion.identity);
				enemyNinja.SetTeleportCenterPos(teleportCenter);
				enemyNinja.Init(this, PreClusterNinja, null, fraction, null, i * 0.15f, 0.75f, 0f);
				enemyNinja.InitEnemy(manager, enemyClusterNinja);
			}
		}
		enemyClusterNinja.FinalizeCluster();
	}

	public EnemyWyrm CreateWyrmXMAS(float length, float dir, bool warnPlayer, float forceDirection = -10000f, int clusterID = -1)
	{
		EnemyCluster enemyCluster = UnityEngine.Object.Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		// Incrementing before use gives each wyrm cluster a distinct name such as "WyrmCluster3".
		wyrmClusterId++;
		enemyCluster.Init("WyrmCluster" + wyrmClusterId.ToString(), manager, clusterID);
		Vector2 spawnPos = Geom.ToVectorDeg(length, dir);
		EnemyWyrm enemyWyrm = UnityEngine.Object.Instantiate(PreWyrmXmas, Vector3.zero, Quaternion.identity);
		enemyWyrm.SetCluster(enemyCluster);
		enemyWyrm.Init(manager, spawnPos, gatherInCenter: false, stoneSpawn: false, forceDirection);
		if (warnPlayer)
		{
			P1.StartWarning();
			SetWarningDelay(1.5f);
			// The camera focus moves to the midpoint between the origin and the spawn point;
			// spawnPos (10, 0) focuses on (5, 0).
			manager.FocusPoint.SetFocusTarget(new Vector2(spawnPos.x / 2f, spawnPos.y / 2f), 0.05f);
		}
		return enemyWyrm;
	}

	/// <summary>
	/// Cycles 0 → 1 → 2 → 3 → 1, so stage 0 is played only once and later waves loop through stages
	/// 1–3.
	/// </summary>
	private void IncreaseNinjaIndex()
	{
		ninjaIndex++;
		if (ninjaIndex > 3)
		{
			ninjaIndex = 1;
		}
	}

	public void ShowHordeHole(int index)
	{
		// index must be within hordeHoles. The hole is activated before Appear is called on it.
		hordeHoles[index].gameObject.SetActive(value: true);
		hordeHoles[index].Appear();
	}

	public void HideHordeHole(int index)
	{
		// Only calls Vanish; the object is not deactivated here.
		hordeHoles[index].Vanish();
	}

	/// <summary>
	/// Uses one delay for the player warning, the cutscene bar and the spell fade so all three line
	/// up.
	/// </summary>
	private void StartChallengeFX(float delay)
	{
		P1.StartWarning();
		SetWarningDelay(delay);
		cutscene.SetShowBarDelay(delay);
		manager.spellFadeDelay = delay;
	}

	protected void CreateGrinderCluster(Vector2 pos, float attackLength = 4f, int clusterID = -1, int forceElevator = -1, float pushPower = 1.25f, bool isGolden = false)
	{
		EnemyCluster enemyCluster = UnityEngine.Object.Instantiate(PrefabCluster, Vector2.zero, Quaternion.identity);
		enemyCluster.Init("grindercluster", manager, clusterID);
		EnemyGrinder enemyGrinder = UnityEngine.Object.Instantiate(PreGrinder, pos, Quaternion.identity);
		// The fifth argument is fixed at 1f, in the slot where CreateBubbleGrinders passes each
		// grinder's staggered delay.
		enemyGrinder.Init(this, attackLength, forceElevator, pushPower, 1f);
		enemyGrinder.InitEnemy(manager, enemyCluster);
		if (isGolden)
		{
			enemyGrinder.SetGolden();
		}
		enemyCluster.FinalizeCluster();
	}

	/// <summary>
	/// Stacks num grinders in one bubble. Grinder i attacks at attackY + 0.75·i after attackDelay +
	/// 0.05·i, so num 3, attackY 2 and delay 1 give heights 2, 2.75 and 3.5 and delays 1, 1.05 and
	/// 1.1. The bubble's own delay is attackDelay + 1, with invokeEnemyAttack false.
	/// </summary>
	protected ClusterBubble CreateBubbleGrinders(EnemyGrinder PreEnemy, Vector2 pos, int num, float attackY, float attackDelay, int elevatorID = -1, float pushPower = 1.25f, float rotateSpeed = 0f, int clusterID = -1)
	{
		PlaySpawnSFX();
		ClusterBubble clusterBubble = UnityEngine.Object.Instantiate(PreClusterBubble, pos, Quaternion.identity);
		clusterBubble.Init("ClusterBubble", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			// Instantiated from the caller's prefab, so grinder variants can share this layout.
			EnemyGrinder grinder = UnityEngine.Object.Instantiate(PreEnemy, pos, Quaternion.identity).GetComponent<EnemyGrinder>();
			grinder.Init(this, attackY + 0.75f * i, elevatorID, pushPower, attackDelay + i * 0.05f);
			grinder.InitEnemy(manager, clusterBubble);
			grinder.PrepFreeGrinder();
		}
		clusterBubble.SetAttackDelay(attackDelay + 1f, invokeEnemyAttack: false);
		clusterBubble.SetClusterRotateSpeed(rotateSpeed);
		clusterBubble.FinalizeCluster();
		return clusterBubble;
	}

	protected ClusterBubble CreateBubbleBats(int num, Vector2 targetPos, float attackDelay, float attackInterval = 5f, int clusterID = -1)
	{
		ClusterBubble clusterBubble = UnityEngine.Object.Instantiate(PreClusterBubble, targetPos, Quaternion.identity);
		clusterBubble.Init("ClusterBubbleBats", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			CrystalBat crystalBat = UnityEngine.Object.Instantiate(PreBat, targetPos, Quaternion.identity);
			crystalBat.InitEnemy(manager, clusterBubble);
			crystalBat.Init(this, isDarkBat: false, 0f);
			crystalBat.InitFreeBat(isDarkbat: false);
			// Bats face according to which side of x = 0 the target lies on.
			crystalBat.InitFlip(targetPos.x > 0f);
			crystalBat.batIndex = i;
			// Bat 0 becomes leader and is drawn above the rest; with num 0 the bubble has no
			// leader.
			if (i == 0)
			{
				crystalBat.IsLeader = true;
				crystalBat.SetSortOrder(1);
			}
		}
		clusterBubble.PrepBatMove(targetPos, attackDelay, attackInterval);
		clusterBubble.FinalizeCluster();
		return clusterBubble;
	}

	protected ClusterBubble CreateFireBatsBubble(int num, Vector2 targetPos, float attackDelay, float attackInterval = 5f, int clusterID = -1, int bubbleLvl = 0)
	{
		ClusterBubble clusterBubble = UnityEngine.Object.Instantiate(PreClusterBubble, targetPos, Quaternion.identity);
		clusterBubble.Init("ClusterBubbleBats", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			CrystalBat crystalBat = UnityEngine.Object.Instantiate(PreBat, targetPos, Quaternion.identity);
			crystalBat.InitEnemy(manager, clusterBubble);
			crystalBat.Init(this, isDarkBat: true, 0f);
			crystalBat.InitFreeBat(isDarkbat: false);
			// Each bat carries its own shooting timing, while the bubble gets 10000 for its delay
			// and interval below.
			crystalBat.InitShoot(attackDelay, attackInterval, false);
			crystalBat.batIndex = i;
			if (i == 0)
			{
				crystalBat.IsLeader = true;
				crystalBat.SetSortOrder(1);
			}
		}
		clusterBubble.PrepBatMove(targetPos, 10000f, 10000f);
		clusterBubble.FinalizeCluster();
		// The bubble level is applied after FinalizeCluster and only when positive, so 0 keeps the
		// default.
		if (bubbleLvl > 0)
		{
			clusterBubble.SetBubbleLVL(bubbleLvl);
		}
		return clusterBubble;
	}

	protected EnemyClusterBat CreateFireBats(int num, Vector2 targetPos, float attackDelay, float attackInterval = 5f, int clusterID = -1)
	{
		EnemyClusterBat enemyClusterBat = UnityEngine.Object.Instantiate(PreClusterBat, targetPos, Quaternion.identity);
		enemyClusterBat.Init("ClusterFireBats", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			// Bats start at y = -50 below the target's x and are moved by the cluster via
			// PrepFirebats.
			CrystalBat crystalBat = UnityEngine.Object.Instantiate(PreBat, new Vector3(targetPos.x, -50f), Quaternion.identity);
			crystalBat.InitEnemy(manager, enemyClusterBat);
			crystalBat.Init(this, isDarkBat: true, 0f);
			crystalBat.InitFreeBat(isDarkbat: false);
			crystalBat.InitFlip(targetPos.x > 0f);
			crystalBat.InitShoot(attackDelay, attackInterval, false);
			crystalBat.batIndex = i;
			if (i == 0)
			{
				crystalBat.IsLeader = true;
				crystalBat.SetSortOrder(1);
			}
		}
		enemyClusterBat.PrepFirebats(targetPos, 0f, 0f, 0f);
		enemyClusterBat.FinalizeCluster();
		return enemyClusterBat;
	}

	/// <summary>
	/// Unlike CreateInvaderLine, the V2 cluster receives the position, vertical and flip options,
	/// and invaders spawn directly at pos. Each invader's fraction is i / num.
	/// </summary>
	protected void CreateInvader(EnemyInvader preInvader, InvaderMovePattern movepattern, Vector2 pos, int num = 10, bool reverse = false, bool flipInvaders = false, bool isVertical = false, int clusterID = -1)
	{
		sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
		EnemyClusterInvaderV2 invaderCluster = UnityEngine.Object.Instantiate(PreClusterInvaderV2, new Vector3(0f, -100f), Quaternion.identity);
		invaderCluster.Init("ClusterInvader", manager, clusterID);
		invaderCluster.InitCluster(movepattern, pos, reverse, isVertical, flipInvaders);
		for (int i = 0; i < num; i++)
		{
			EnemyInvader enemyInvader = UnityEngine.Object.Instantiate(preInvader, pos, Quaternion.identity);
			enemyInvader.Init(this, (float)i / num);
			enemyInvader.InitEnemy(manager, invaderCluster);
		}
		invaderCluster.FinalizeCluster();
	}

	private void CreateFodderWheel(float length, float direction, int num, float radius = 0.75f, int clusterID = -1)
	{
		// The wheel and all its fodder start at one point, length units out along direction.
		Vector3 spawnPos = Geom.ToVector3Deg(length, direction);
		EnemyClusterWheel enemyClusterWheel = UnityEngine.Object.Instantiate(PreClusterWheel, spawnPos, Quaternion.identity);
		enemyClusterWheel.Init("WheelCluster", manager, clusterID);
		enemyClusterWheel.SetInitSpeed(0.35f, 0.01f);
		enemyClusterWheel.SetMoveSpeed(0.005f);
		for (int i = 0; i < num; i++)
		{
			UnityEngine.Object.Instantiate(PreFodderFreeLV1, spawnPos, Quaternion.identity).InitEnemy(manager, enemyClusterWheel);
		}
		// Radius and pulse are set after the members join and before the wheel is sealed.
		enemyClusterWheel.SetRadius(radius);
		enemyClusterWheel.SetPulse();
		enemyClusterWheel.FinalizeCluster();
	}

	/// <summary>
	/// Starts the final creep phase at creep level 10. finalCreepStep is 5 when the A cluster had
	/// to be created here and 0 when it already existed. SetCreepDelay is called on creepClusterA
	/// in both branches, so after StartCreepClusterA it must hold a cluster.
	/// </summary>
	public void StartFinalCreepWave()
	{
		creepLvA = 10;
		if (creepClusterA == null)
		{
			StartCreepClusterA();
			finalCreepStep = 5;
		}
		else
		{
			finalCreepStep = 0;
		}
		creepClusterA.SetCreepDelay(5f);
		finalCreepsStarted = true;
	}

	/// <summary>
	/// Spawns five pooled 1-HP goats on a wheel, marked unhurtable, with three sparks 0.35 units
	/// out at 0°, 120° and 240°. A clusterIndex of -1 also removes their points.
	/// </summary>
	public void SpawnGoatWheelHorde(Vector2 pos, float moveSpeed = 0.005f, int clusterIndex = -1)
	{
		EnemyClusterWheel enemyClusterWheel = UnityEngine.Object.Instantiate(PreClusterWheel, pos, Quaternion.identity);
		enemyClusterWheel.Init("WheelCluster", manager, clusterIndex);
		enemyClusterWheel.SetInitSpeed(0f, 0f);
		enemyClusterWheel.SetMoveSpeed(moveSpeed);
		enemyClusterWheel.HordeSpawnFX();
		for (int i = 0; i < 5; i++)
		{
			EnemyBase enemyBase = poolGoat.Get();
			enemyBase.transform.position = pos;
			enemyBase.SetPos(pos);
			enemyBase.HP = 1;
			if (clusterIndex == -1)
			{
				enemyBase.NoPoints = true;
			}
			enemyBase.InitEnemy(manager, enemyClusterWheel);
			enemyBase.Hurtable = false;
		}
		for (int j = 0; j < 3; j++)
		{
			manager.SparkFX(pos + Geom.ToVectorDeg(0.35f, 120 * j));
		}
		enemyClusterWheel.FinalizeCluster();
	}

	protected void CreateAsteroidRandom(float spawnLength, float moveSpeed, bool addNinja = false, bool isOnFlames = false, float forceScale = -1f, int clusterID = -1)
	{
		// Each call turns the spawn direction about 90° plus a 15f.Slingr() term, so successive
		// asteroids come from rotating sides. If both Slingr terms are zero, direction 90 spawns
		// at (0, spawnLength) and moves at 270°, straight through the origin.
		asteroidDirection += 90f + 15f.Slingr();
		Vector2 spawnPos = Geom.ToVectorDeg(spawnLength, asteroidDirection);
		float moveDirection = asteroidDirection + 180f + 15f.Slingr();
		CreateAsteroidAtPos(spawnPos, moveSpeed, moveDirection, addNinja, isOnFlames, forceScale, clusterID);
	}

	/// <summary>
	/// The asteroid starts 10 units behind pos along moveDirection and is given pos as its target.
	/// pos (0, 6) with moveDirection 270 starts it at (0, 16).
	/// </summary>
	protected void CreateAsteroidAtPos(Vector2 pos, float moveSpeed, float moveDirection, bool addNinja = false, bool isOnFlames = false, float forceScale = -1f, int clusterID = -1)
	{
		Vector2 startPos = pos + Geom.ToVectorDeg(10f, moveDirection + 180f);
		Asteroid asteroid = UnityEngine.Object.Instantiate(PreAsteroidLarge, startPos, Quaternion.identity);
		float scale = 0.7f + (0.3f).Random();
		// Any positive forceScale overrides the random scale of 0.7 plus (0.3f).Random().
		if (forceScale > 0f)
		{
			scale = forceScale;
		}
		// Each asteroid gets the current asteroidDepth, which then rises by 100, so later
		// asteroids get larger depth values.
		asteroid.Init(this, asteroidDepth, moveSpeed, moveDirection, scale, spawnNinjas, clusterID);
		asteroid.SetTargetPos(pos);
		// Tracked so ClearAsteroids can defeat it later.
		asteroids.Add(asteroid);
		asteroidDepth += 100;
		if (!addNinja)
		{
			return;
		}
		EnemyClusterNinja enemyClusterNinja = UnityEngine.Object.Instantiate(PreClusterNinja, Vector2.zero, Quaternion.identity);
		enemyClusterNinja.Init("NinjaCluster", manager, clusterID);
		enemyClusterNinja.InitCluster(drillSFX, drillIndex);
		// The drill sound index cycles 0, 1, 2, 0 across ninja asteroids.
		drillIndex++;
		if (drillIndex > 2)
		{
			drillIndex = 0;
		}
		for (int i = 0; i < 5; i++)
		{
			// Five ninjas get fractions 0, 0.2, 0.4, 0.6 and 0.8 and are bound to this asteroid
			// through Init.
			float fraction = i / 5f;
			EnemyNinja enemyNinja = UnityEngine.Object.Instantiate(PreNinja, new Vector3(0f, -100f), Quaternion.identity);
			enemyNinja.Init(this, enemyClusterNinja, asteroid, fraction, null, 0f, 0.75f, 0f);
			enemyNinja.InitEnemy(manager, enemyClusterNinja);
		}
		asteroid.SetSpeed(moveSpeed);
		asteroid.SetNinja();
		enemyClusterNinja.FinalizeCluster();
	}

	protected void CreateInvaderSpiral(EnemyInvader preInvader, int num = 50, bool reverse = false, float moveDelay = 0.75f, int clusterID = -1)
	{
		sfx.PlayEnemyAttackA(sfxInvaderAppear.RandomItem());
		EnemyClusterInvader enemyClusterInvader = UnityEngine.Object.Instantiate(PreClusterInvader, new Vector3(0f, -100f), Quaternion.identity);
		enemyClusterInvader.Init("ClusterInvader", manager, clusterID);
		enemyClusterInvader.InitCluster(InvaderMovePattern.Spiral, reverse, -1f);
		for (int i = 0; i < num; i++)
		{
			EnemyInvader enemyInvader = UnityEngine.Object.Instantiate(preInvader, new Vector3(0f, -100f), Quaternion.identity);
			enemyInvader.Init(this, (float)i / num);
			enemyInvader.InitEnemy(manager, enemyClusterInvader);
		}
		// The line's move delay is set after all invaders are attached and before FinalizeCluster.
		enemyClusterInvader.InitLine(moveDelay);
		enemyClusterInvader.FinalizeCluster();
	}

	private void CountdownAsteroid()
	{
		// Spawns an asteroid when the counter reaches zero and resets it to 3, so after each spawn
		// the next comes on the third call. These use cluster id currentClusterID + 50.
		asteroidDelay--;
		if (asteroidDelay <= 0)
		{
			asteroidDelay = 3;
			CreateAsteroidRandom(6f, 0.01f, addNinja: false, isOnFlames: false, -1f, currentClusterID + 50);
		}
	}

	protected void CreateAsteroidOffcenter(float moveSpeed, int clusterID = -1)
	{
		asteroidDirection += 90f + 15f.Slingr();
		Vector2 spawnPos = Geom.ToVectorDeg(6f, asteroidDirection);
		// The aim point is 90° from the spawn direction at 6 plus 3f.Random() units. Moving from
		// spawnPos toward it sends the asteroid past the center rather than through it.
		Vector2 toPos = Geom.ToVectorDeg(6f + 3f.Random(), asteroidDirection + 180f - 90f);
		float moveDirection = Geom.DegAngle(spawnPos, toPos);
		// Off-center asteroids always carry ninjas, burn and have scale 0.5.
		CreateAsteroidAtPos(spawnPos, moveSpeed, moveDirection, addNinja: true, isOnFlames: true, 0.5f, clusterID);
	}

	protected void CreateAsteroidAtLength(Vector2 center, float spawnLength, float spawnDirection, float moveSpeed, float moveDirection, bool addNinja = false, bool isOnFlames = false, float forceScale = -1f, int clusterID = -1)
	{
		// Offsets the target point from an arbitrary center instead of the origin.
		Vector2 pos = center + Geom.ToVectorDeg(spawnLength, spawnDirection);
		CreateAsteroidAtPos(pos, moveSpeed, moveDirection, addNinja, isOnFlames, forceScale, clusterID);
	}

	/// <summary>
	/// Always builds eight wheels at 45° steps starting from direction; num only sets the goats per
	/// wheel. Each wheel spawns 5 units beyond its target and moves in. With length 4 and direction
	/// 0, the first wheel spawns at (9, 0) and targets (4, 0).
	/// </summary>
	private List<EnemyCluster> CreateGoatWheelCircle(int num, float length, float direction, float radius = 0.75f, float attackDelay = 3f, bool reverse = false, float moveSpeed = 0.005f, int clusterID = -1)
	{
		List<EnemyCluster> wheels = new List<EnemyCluster>();
		for (int i = 0; i < 8; i++)
		{
			float angle = direction + i * 45f;
			Vector3 targetPos = Geom.ToVector3Deg(length, angle);
			Vector3 spawnPos = Geom.ToVector3Deg(length + 5f, angle);
			EnemyClusterWheel enemyClusterWheel = UnityEngine.Object.Instantiate(PreClusterWheel, spawnPos, Quaternion.identity);
			enemyClusterWheel.Init("WheelCluster", manager, clusterID);
			enemyClusterWheel.SetMoveSpeed(moveSpeed);
			for (int j = 0; j < num; j++)
			{
				poolGoat.Get().InitEnemy(manager, enemyClusterWheel);
			}
			enemyClusterWheel.InitTarget(targetPos);
			enemyClusterWheel.SetRadius(radius);
			enemyClusterWheel.SetPulse();
			enemyClusterWheel.SetAttackDelay(attackDelay);
			enemyClusterWheel.SetReverse(reverse);
			enemyClusterWheel.FinalizeCluster();
			// One spawn sound plays per wheel, so eight per call.
			PlaySpawnSFX();
			wheels.Add(enemyClusterWheel);
		}
		return wheels;
	}

	protected EnemyCluster CreateGoatSquare(int number = 16, float squareRadius = 5f, float squareDelay = 0f, int clusterID = -1, bool instant = false)
	{
		EnemyClusterSquare enemyClusterSquare = UnityEngine.Object.Instantiate(PreClusterSquare, Vector3.zero, Quaternion.identity);
		enemyClusterSquare.Init("ClusterSquare", manager, clusterID);
		for (int i = 0; i < number; i++)
		{
			EnemyBase enemyBase = poolGoat.Get();
			// Goats are parked at (0, -100) with 1 HP; the square cluster places them.
			enemyBase.transform.position = new Vector3(0f, -100f);
			enemyBase.SetPos(new Vector3(0f, -100f));
			enemyBase.HP = 1;
			enemyBase.InitEnemy(manager, enemyClusterSquare);
		}
		enemyClusterSquare.SquareRadius = squareRadius;
		enemyClusterSquare.SquareDelay = squareDelay;
		enemyClusterSquare.FinalizeCluster();
		// SetInstant is applied only after FinalizeCluster.
		if (instant)
		{
			enemyClusterSquare.SetInstant();
		}
		return enemyClusterSquare;
	}
}
