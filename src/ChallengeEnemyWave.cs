/*
 * Tracks a list of enemy clusters and defeats itself once none remain, running an optional
 * callback and then destroying its game object. A cluster must be added before the first Update,
 * because Update reads the list's Count without creating it. Each frame drops at most one null or
 * destroyed entry, and the break stops the loop right after the list changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeEnemyWave : BossBaseSurvival
{
	public void Update()
	{
		foreach (EnemyCluster enemyCluster in this.clusters)
		{
			if (enemyCluster == null)
			{
				this.clusters.Remove(enemyCluster);
				break;
			}
		}
		if (this.clusters.Count <= 0)
		{
			this.Defeat();
		}
	}

	public void AddCluster(EnemyCluster c)
	{
		if (this.clusters == null)
		{
			this.clusters = new List<EnemyCluster>();
		}
		this.clusters.Add(c);
	}

	public void AddClusters(List<EnemyCluster> c)
	{
		if (this.clusters == null)
		{
			this.clusters = new List<EnemyCluster>();
		}
		this.clusters.AddRange(c);
	}

	public override void Defeat()
	{
		if (this.actionOnDefeat != null)
		{
			this.actionOnDefeat();
		}
		UnityEngine.Object.Destroy(base.gameObject);
		base.Defeat();
	}

	public void SetActionOnEnd(Action action)
	{
		this.actionOnDefeat = action;
	}

	private List<EnemyCluster> clusters;

	private Action actionOnDefeat;
}
