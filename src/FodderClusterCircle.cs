/*
 * Arranges fodder enemies evenly on a ring around the spawn position, turns the ring on the beat,
 * then releases the enemies to attack. InitFodderCircle must first be called with the enemies and
 * ring settings. Update then tweens the radius from the start length to the target, adds a beat
 * pulse, positions every ungrabbed enemy and counts AttackDelay down. When the delay expires, each
 * ungrabbed enemy attacks once and positioning stops.
 */
using UnityEngine;

public class FodderClusterCircle : EnemyCluster
{
    Vector2 pos;
    private float AttackDelay = 3.5f;

    EnemyFodderFreeAttack[] enemyList;
    int numEnemies;
    /// <summary>
    /// attackDelay overrides the field default of 3.5. rot and rotIncrement are in degrees, since
    /// positions go through Geom.ToVectorDeg.
    /// </summary>
    public void InitFodderCircle(EnemyFodderFreeAttack[] enemies,float startLength,float targetLength,float rot,float rotIncrement,float attackDelay=3.5f)
    {
        enemyList = enemies;
        numEnemies = enemyList.Length;
        length= startLength;
        lengthStart = startLength;
        lengthTarget = targetLength;
        this.rot = rot;
        this.rotIncrement = rotIncrement;
        AttackDelay = attackDelay;
    }

    private void Awake()
    {
        pos = transform.position;
    }
    float length;
    float lengthStart;
    float lengthTarget;
    float spawnFactor;

    float rot;
    float rotTarget;
    float rotIncrement;
    private void Update()
    {
        float timeScale = manager.tg;
        // Each beat raises rotTarget by rotIncrement scaled by tStep, and rot then eases toward
        // it, so the ring turns in smooth steps rather than jumping.
        if (manager.Beat)
        {
            rotTarget += rotIncrement * manager.tStep;
        }
        rot.Ease(0.15f* manager.tStep, rotTarget);

        // spawnFactor climbs to 1 at 0.05 per step and drives the radius tween from lengthStart
        // toward lengthTarget through Tween.EaseOut.
        spawnFactor.Step(0.05f * manager.tStep, 1);
        length = lengthStart + ((lengthTarget - lengthStart) * Tween.EaseOut(spawnFactor));

        // Adds up to 0.35 units to the radius, following the beat factor, so the ring pulses.
        float bonusLength = 0.35f * Tween.EaseInOut(manager.BeatFactor);
        float rotCurr = rot;
        if (AttackDelay > 0)
        {
            float newLength = length + bonusLength;
            // Spread evenly: 5 enemies sit 72 degrees apart; an empty array gives numEnemies 0 and
            // no loop iterations.
            float angleStep = 360f / numEnemies;
            for (int i = 0; i < numEnemies; i++)
            {
                if (enemyList[i] != null)
                {
                    if (!enemyList[i].isGrabbed)
                    {
                    Vector2 newPos = pos + Geom.ToVectorDeg(newLength, rotCurr + (angleStep * i));
                    enemyList[i].SetPos(newPos);
                    }
                }
            }
            if (AttackDelay > 0)
            {
                // Counts down with Time.deltaTime times manager.tg rather than with
                // manager.deltatime.
                AttackDelay -= Time.deltaTime * timeScale;
                if (AttackDelay <= 0)
                {
                    for (int i = 0; i < enemyList.Length; i++)
                    {
                        if (enemyList[i] != null)
                        {
                            if (!enemyList[i].isGrabbed)
                            {
                                enemyList[i].Attack();
                            }
                        }
                    }
                }
            }
        }
        transform.position = pos;
    }


    public override void FinalizeCluster()
    {

    }
}
