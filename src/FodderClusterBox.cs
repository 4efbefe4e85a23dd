/*
 * Holds a grid of fodder enemies in formation and releases them to attack after a delay.
 * InitCluster supplies the grid and its layout. Each frame, Update places every ungrabbed enemy in
 * its cell around an anchor offset from the spawn position, and counts AttackDelay down. Once the
 * delay reaches zero, every ungrabbed enemy is told to attack once and the cluster stops
 * positioning them.
 */
using UnityEngine;

public class FodderClusterBox : EnemyCluster
{
    Vector2 pos;
    public float AttackDelay = 3.5f;
    /// <summary>
    /// Extra distance along boxDirection that eases toward 0, so the grid slides in from 2 units
    /// farther out.
    /// </summary>
    float boxSpawnLength = 2f;
    EnemyFodderFreeAttack[,] enemyList;
    int columns;
    int rows;
    public Vector2 spacing;
    public float boxDirection;
    public float boxLength;
    Vector2 boxOffset;

    private void Awake()
    {
        pos = transform.position;
        boxOffset = new Vector2(0f, 0.25f);
    }


    private void Update()
    {
        boxSpawnLength = boxSpawnLength.EaseTowards(0.1f * manager.tStep, 0);
        if (AttackDelay > 0)
        {
            Vector2 boxOffsetFinal = Geom.ToVectorDeg(boxLength + boxSpawnLength, boxDirection) + boxOffset;
            // Centers the grid on the anchor. With 3 columns and a spacing.x of 1, the first
            // column sits 1 unit left, which gives columns at -1, 0 and +1.
            float posSX = pos.x + boxOffsetFinal.x - (((columns - 1) / 2f) * spacing.x);
            float posSY = pos.y + boxOffsetFinal.y - (((rows - 1) / 2f) * spacing.y);

            for (int j = 0; j < columns; j++)
            {
                for (int k = 0; k < rows; k++)
                {
                    EnemyFodderFreeAttack enemy = enemyList[j, k];
                    if (enemy != null)
                    {
                        if (!enemy.isGrabbed)
                        {
                            float posX = posSX + (j * spacing.x);
                            float posY = posSY + (k * spacing.y);
                            Vector2 newPos = new Vector2(posX, posY);
                            enemy.SetPos(newPos);
                        }
                    }
                }
            }
            if (AttackDelay > 0)
            {
                AttackDelay -= manager.deltatime;
                if (AttackDelay <= 0)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        for (int k = 0; k < rows; k++)
                        {
                            EnemyFodderFreeAttack enemy = enemyList[j, k];
                            if (enemy != null)
                            {
                                if (!enemy.isGrabbed)
                                {
                                    enemy.Attack();
                                }
                            }
                        }
                    }
                }
            }

        }
        // pos is captured in Awake, so the cluster object is held at its spawn position.
        transform.position = pos;
    }

    /// <summary>
    /// Column and row counts come from the array's first and second dimensions. Null cells are
    /// allowed and are skipped.
    /// </summary>
    public void InitCluster(EnemyFodderFreeAttack[,] enemies, Vector2 spacing,float length,float dir)
    {
        enemyList = enemies;
        columns = enemyList.GetLength(0);
        rows= enemyList.GetLength(1);
        this.spacing = spacing;
        boxLength = length;
        boxDirection = dir;
    }



    public override void FinalizeCluster()
    {

    }
}
