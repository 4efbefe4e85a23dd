/*
 * Moves a serpent-like chain whose head accelerates toward a target. The target is first a point
 * near the centre chosen from the spawn side, then the player after 2 seconds. A 20-entry history
 * records the head every 0.15 seconds, and member i is drawn between entries i+1 and i,
 * interpolated by how far the current interval has run, so the body follows the head's path
 * smoothly. Init must run after Awake, and InitEnemyList before the first Update, which reads
 * enemyList. Because member i reads entry i+1, at most 19 members fit the history.
 */
using UnityEngine;

public class EnemyClusterSerpent : EnemyCluster
{
    Vector2[] positions;
    Vector2 pos;

    float changeDirectionDelay = 2;

    Vector2 velocity;

    float posUpdateInterval = 0.15f;

    float posUpdateDelay;

    Vector2 targetPos;

    EnemyBase[] enemyList;

    void Awake()
    {
        pos = transform.position;
        positions = new Vector2[20];
    }

    public override void Init(string id, GameManager manager, int clusterID = -1)
    {
        base.Init(id, manager, clusterID);
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = pos;
        }

        // Example: a spawn at (10, 3) has the larger x and a positive y, so the first target is
        // (0, 2), and the starting velocity is 0.12 per tStep toward it.
        if (Mathf.Abs(pos.x) > Mathf.Abs(pos.y))
        {
            if (pos.y > 0)
            {
                targetPos = new Vector2(0, 2);
            }
            else
            {
                targetPos = new Vector2(0, -2);
            }
        }
        else
        {
            if (pos.x < 0)
            {
                targetPos = new Vector2(-3, 0);
            }
            else
            {
                targetPos = new Vector2(3, 0);
            }
        }
        float deg = Geom.DegAngle(transform.position, targetPos);
        velocity = Geom.ToVectorDeg(0.12f, deg); ;
    }

    public void InitEnemyList()
    {
        enemyList = new EnemyBase[Enemies.Count];
        for (int i = 0; i < Enemies.Count; i++)
        {
            enemyList[i] = Enemies[i];
        }
    }

    void Update()
    {
        UpdateV2();
    }

    void UpdateV2()
    {
        posUpdateDelay -= manager.deltatime;
        if (posUpdateDelay <= 0)
        {
            posUpdateDelay = posUpdateInterval;
            for (int i = positions.Length - 1; i > 0; i--)
            {
                positions[i] = positions[i - 1];
            }
            positions[0] = pos;
        }

        // changeDirectionDelay is never reset, so after 2 seconds the target follows the player
        // every frame.
        changeDirectionDelay -= manager.deltatime;
        if (changeDirectionDelay <= 0)
        {
            targetPos = manager.P1.transform.position;
        }

        float accelTarget = 0.1f;
        float accel = 0.001f * manager.tStep;
        if (pos.x > targetPos.x) { NumExtensions.Step(ref velocity.x, accel, -accelTarget); }
        else { NumExtensions.Step(ref velocity.x, accel, accelTarget); }
        if (pos.y > targetPos.y) { NumExtensions.Step(ref velocity.y, accel, -accelTarget); }
        else { NumExtensions.Step(ref velocity.y, accel, accelTarget); }

        pos += velocity * manager.tStep;

        transform.position = pos;

        for (int i = 0; i < enemyList.Length; i++)
        {
            if (enemyList[i].IsActive() && !enemyList[i].isGrabbed)
            {
                EnemyBase enemy = enemyList[i];
                // gap runs from 0 to 1 between samples; just after a sample it is 0, and the
                // member sits on the older entry.
                float gap = 1 - posUpdateDelay / posUpdateInterval;
                Vector2 interPos = positions[i + 1] + (positions[i] - positions[i + 1]) * gap;
                Vector2 enemyPos = enemy.GetPos();
                enemy.SetPos(interPos);
                if (interPos.x < enemyPos.x - 0.01f) { enemy.Flip(true); }
                else if (interPos.x > enemyPos.x + 0.01f) { enemy.Flip(false); }
            }
        }
    }

    public void Launch(Vector2 velocity)
    {
        this.velocity = velocity;
    }
}
