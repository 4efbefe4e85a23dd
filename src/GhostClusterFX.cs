/*
 * Every 0.2 s plus NumExtensions.Random(0.1) of manager deltatime, starting after 0.1 s, it spawns
 * a ghost effect at a random enemy of the cluster. Init must run before the first Update.
 */
using System;
using UnityEngine;

public class GhostClusterFX : MonoBehaviour
{
	public void Init(GameManager manager, EnemyCluster cluster)
	{
		this.manager = manager;
		this.cluster = cluster;
	}

	private void Update()
	{
		this.ghostFXDelay -= this.manager.deltatime;
		if (this.ghostFXDelay <= 0f)
		{
			this.ghostFXDelay = 0.2f + NumExtensions.Random(0.1f);
			EnemyBase enemyBase = this.cluster.Enemies.RandomItem<EnemyBase>();
			this.manager.FXGhost(enemyBase.transform.position);
		}
	}

	private EnemyCluster cluster;

	private GameManager manager;

	private float ghostFXDelay = 0.1f;
}
