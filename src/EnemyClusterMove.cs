/*
 * Each frame, FollowSavant moves the cluster toward manager.P1 by movespeed scaled by time scale
 * and the manager's time factor.
 */
using UnityEngine;

public class EnemyClusterMove : EnemyCluster
{
    public ClusterMovePattern movepattern;
    public float movespeed;

    protected void Update()
    {
        if (movepattern == ClusterMovePattern.FollowSavant)
        {
            transform.position = Vector3.MoveTowards(transform.position, manager.P1.transform.position, movespeed * Time.timeScale * manager.GetTimeFactor());
        }
    }
}
