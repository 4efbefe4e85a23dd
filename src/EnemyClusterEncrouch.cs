/*
 * Moves a group of enemies in a rotating circle around the cluster's spawn position and slowly
 * pulls them inward. FinalizeCluster copies Enemies into a fixed array and must run before Update,
 * since Update indexes that array; SetSurvival, if used, must follow FinalizeCluster.
 */
using UnityEngine;

public class EnemyClusterEncrouch : EnemyCluster
{
    Vector2 pos;
    EnemyBase[] enemyList;
    float[] enemyLengths;
    float delayCheck;
    float rotation;
    float delayIncrement = 0.1f;

    private void Awake()
    {
        pos = base.transform.position;
    }

    private void Update()
    {
        float tStep = manager.tStep;

        rotation += 0.1f * tStep;
        // Counts real Time.deltaTime, not the manager's scaled time, so the stagger ignores tStep.
        delayCheck += Time.deltaTime;

        int arrlength = enemyList.Length;

        for (int i = 0; i < arrlength; i++)
        {
            if(enemyList[i] != null && !enemyList[i].isGrabbed)
            {
                // Enemy i starts moving only after i × 0.1 s, so the group moves in one at a time.
                if (delayCheck > i * delayIncrement)
                {
                    // While farther than 5.5, an enemy eases fast toward 5.45 and becomes
                    // hurtable. Closer than that, it switches to the slow step.
                    if (enemyLengths[i] > 5.5f)
                    {
                        enemyLengths[i] = enemyLengths[i].EaseTowards(0.05f * tStep, 5.45f);

                        enemyList[i].Hurtable = true;
                    }
                    else
                    {
                        enemyLengths[i].Step(0.005f * tStep, 1f);
                    }
                }

                // Each enemy sits 10° further round than the one before.
                float r = rotation + i * 10f;

                Vector2 p = pos + Geom.ToVectorDeg(enemyLengths[i], r);

                enemyList[i].SetPos(p);
                enemyList[i].Flip(p.x > 0f);
            }
        }

        base.transform.position = pos;
    }

    public override void FinalizeCluster()
    {
        enemyList = new EnemyBase[Enemies.Count];
        enemyLengths = new float[Enemies.Count];

        for (int i = 0; i < enemyList.Length; i++)
        {
            enemyList[i] = Enemies[i];
            enemyList[i].Hurtable = false;
            enemyLengths[i] = 15f;
        }
    }

    public void SetSurvival()
    {
        delayIncrement = 0.1f;

        for (int i = 0; i < enemyList.Length; i++)
        {
            // Starts enemies in a spiral (i = 0 at 6, i = 7 at 9.5). Only those under radius 10
            // get a spark at their start point.
            enemyLengths[i] = 6f + 0.5f * i;

            if (enemyLengths[i] < 10f)
            {
                float r = rotation + i * 10f;

                Vector2 p = pos + Geom.ToVectorDeg(enemyLengths[i], r);
                manager.SparkFX(p);
            }
        }
    }
}
