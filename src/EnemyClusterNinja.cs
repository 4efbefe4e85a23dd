/*
 * Gives a cluster of ninjas one shared drill sound channel: the first attack or asteroid drill
 * plays it once, and destruction stops it.
 */
using UnityEngine;

public class EnemyClusterNinja : EnemyCluster
{
    EnemyNinja[] enemylist;

    DrillSFXer drillSFX;

    int drillSource;

    bool playedAttackSFX;
    /// <summary>
    /// A null drillSFX is ignored here. The play methods use drillSFX without a check, so a
    /// non-null one must be passed in first.
    /// </summary>
    public void InitCluster(DrillSFXer drillSFX, int drillSource)
    {
        if (drillSFX != null)
        {
            this.drillSFX = drillSFX;
            this.drillSource = drillSource;
        }
    }

    public void PlayNinjaAttack()
    {
        // playedAttackSFX is shared with PlayAsteroidDrill and never reset, so only the first of
        // the two calls makes a sound.
        if (!playedAttackSFX)
        {
            playedAttackSFX = true;
            drillSFX.PlayDrill(drillSource);
        }
    }

    public void PlayAsteroidDrill()
    {
        if (!playedAttackSFX)
        {
            playedAttackSFX = true;
            drillSFX.PlayDrillAsteroid(drillSource);
        }
    }

    public override void Init(string id, GameManager manager, int clusterID = -1)
    {
        base.Init(id, manager, clusterID);
    }

    public override void FinalizeCluster()
    {
        base.FinalizeCluster();
        enemylist = new EnemyNinja[Enemies.Count];
        for (int i = 0; i < Enemies.Count; i++)
        {
            enemylist[i] = Enemies[i] as EnemyNinja;
        }
    }
    protected override void DoDestroy()
    {
        if (drillSFX != null)
        {
            drillSFX.StopDrill(drillSource);
        }
    }
}
