/*
 * Groups enemies so they are tracked and cleared together: AddEnemy counts each enemy, raises the
 * manager's max hit count in classic mode when clusterID is not -1, and registers the enemy for
 * aiming. When RemoveEnemy takes out the last enemy, the cluster stops the attack sound and
 * destroys its own GameObject. Init must run first, since manager is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyCluster : MonoBehaviour
{
    [HideInInspector]
    public List<EnemyBase> Enemies;
    protected GameManager manager;
    public int clusterID;
    public int maxEnemies;
    protected bool NoPoints;

    public virtual void Init(string id, GameManager manager, int clusterID = -1)
    {
        name = id;
        this.manager = manager;
        this.clusterID = clusterID;
    }

    public void AddEnemy(EnemyBase enemy)
    {
        if (Enemies == null)
        {
            Enemies = new List<EnemyBase>();
        }
        maxEnemies++;
        if (manager.isClassic && clusterID != -1)
        {
            manager.AddMaxHit(clusterID);
        }
        manager.AddAimable(enemy);
        Enemies.Add(enemy);
    }

    public void AddEnemyNoAim(EnemyBase enemy)
    {
        maxEnemies++;
        if (manager.isClassic && clusterID != -1)
        {
            manager.AddMaxHit(clusterID);
        }
        Enemies.Add(enemy);
    }

    /// <summary>
    /// NoPoints latches: once any removed enemy had NoPoints, it stays true.
    /// </summary>
    public virtual void RemoveEnemy(EnemyBase enemy)
    {
        if (!NoPoints)
        {
            NoPoints = enemy.NoPoints;
        }
        Enemies.Remove(enemy);

        if (Enemies.Count <= 0)
        {
            DoDestroy();
            Destroy(gameObject);
        }
    }

    protected virtual void DoDestroy()
    {
        manager.sfx.StopEnemyAttackA();
    }

    public virtual void FinalizeCluster()
    {

    }
}
