using UnityEngine;


/// <summary>
/// Circle cluster is generic simple circle-style boss.
/// </summary>
public class EnemyClusterCircle : EnemyCluster
{
    private float enemyLength = 15f;
    public float RadiusBorder = 5f;
    public float rotationSpeed = 0.1f;
    public float CircleDelay;

    private Vector2 pos;
    private EnemyBase[] enemyList;

    /// <summary>
    /// Current rotation global value
    /// </summary>
    public float rotation;
    /// <summary>
    /// Angle increment that forms circle.
    /// </summary>
    private float angleIncrement;

    private void Awake()
    {
        pos = transform.position;
    }

    private void Update()
    {
        float dt = manager.tStep;

        // prevent jump from halting the game.
        if (dt <= 0f)
        {
            return;
        }

        // Rotation advances with the game step, but the delay counts down in real time, so the
        // shrink starts even when the game step is scaled.
        rotation += rotationSpeed * dt;

        CircleDelay -= Time.deltaTime;
        if (CircleDelay <= 0f)
        {
            // Once the delay passes, ease the radius from 15 down toward just under RadiusBorder.
            // After it falls below the border, it grows back toward 1 at 0.01 per step.
            if (enemyLength > RadiusBorder)
            {
                enemyLength = enemyLength.EaseTowards(0.05f * dt, RadiusBorder - 0.05f);
            }
            else
            {
                NumExtensions.Step(ref enemyLength, 0.01f * dt, 1f);
            }
        }

        int count = enemyList.Length;
        for (int i = 0; i < count; i++)
        {
            if (enemyList[i] != null && !enemyList[i].isGrabbed)
            {
                // progresses through all angles for the circle.
                float angle = rotation + i * angleIncrement;
                Vector2 pos = this.pos + Geom.ToVectorDeg(enemyLength, angle);

                enemyList[i].SetPos(pos);
                // Each enemy faces according to which side of x = 0 it is on.
                enemyList[i].Flip(pos.x > 0f);
            }
        }

        base.transform.position = pos;
    }

    public override void FinalizeCluster()
    {
        enemyList = Enemies.ToArray();
        // Enemies are spread evenly around the ring, for example 4 enemies sit 90 degrees apart.
        // With no enemies this divides by zero.
        angleIncrement = 360f / enemyList.Length;
    }
}
