/*
 * Lines fodder enemies up along a ray from a centre point and releases them to attack after a
 * delay. InitCluster sets spacing, distance and direction, SetCenterPos sets the origin, and
 * SetRot optionally turns the line on the beat. Each frame, Update eases the line in from a
 * farther, rotated start, positions the ungrabbed enemies along it and counts AttackDelay down.
 * When the delay expires, every non-null enemy attacks once and positioning stops.
 */
using UnityEngine;

public class FodderClusterLine : EnemyCluster
{
    Vector2 pos;
    public float AttackDelay = 3.5f;
    float spawnLength = 2f;
    EnemyFodderFreeAttack[] enemyList;
    public float spacing;
    public float lineDirection;
    public float lineLength;
    Vector2 offset;
    float spawnFactor;
    public bool doRot = false;
    public bool reverseDirection = false;
    float rot;
    float rotOrig;
    float rotFactor = 1f;
    float rotTarget;
    float rotIncrement;
    /// <summary>
    /// Origin of the line. It stays at zero unless SetCenterPos is called, and enemy positions do
    /// not use pos.
    /// </summary>
    Vector2 centerPos;

    private void Awake()
    {
        pos = transform.position;
        offset = new Vector2(0f, 0.25f);
    }
    public void SetCenterPos(Vector2 p)
    {
        centerPos = p;
    }
    private void Update()
    {
        float step = manager.tStep;
        float beatFactor = manager.BeatFactor;
        bool beat = manager.Beat;
        if (doRot)
        {
            // Rotation steps start only after the spawn tween ends. Each beat then restarts a
            // tween from the current angle to a target moved by rotIncrement.
            if (beat && spawnFactor >= 1f)
            {
                rotFactor = 0f;
                rotOrig = rot;
                rotTarget += rotIncrement * step;
            }

            if (rotFactor < 1f)
            {
                rotFactor.Step(0.05f * step, 1);
                rot = rotOrig + ((rotTarget - rotOrig) * Tween.EaseInOut(rotFactor));
            }
        }

        spawnFactor.Step(0.025f * step, 1);
        // spawnLength and angleoffset equal 2 units and 45 degrees, each scaled by 1 -
        // EaseOut(spawnFactor). As spawnFactor climbs to 1 at 0.025 per step, the line swings and
        // slides into place.
        spawnLength = 2 - 2 * Tween.EaseOut(spawnFactor);
        float angleoffset = 45f - 45f * Tween.EaseOut(spawnFactor);

        float lineDir = lineDirection + angleoffset +rot;
        float bonusLength = 0.35f * Tween.EaseInOut(manager.BeatFactor);
        if (AttackDelay > 0)
        {
            Vector2 lineOffset = centerPos + Geom.ToVectorDeg(lineLength + spawnLength+bonusLength, lineDir) + offset;
            for (int i = 0; i < enemyList.Length; i++)
            {
                if (enemyList[i] != null)
                {
                    if (!enemyList[i].isGrabbed)
                    {
                        // Enemy i sits spacing * i farther along the same direction, so index 0 is
                        // nearest the centre.
                        Vector2 newPos = lineOffset + Geom.ToVectorDeg(spacing * i, lineDir);
                        enemyList[i].SetPos(newPos);
                    }
                }
            }
            if (AttackDelay > 0)
            {
                AttackDelay -= manager.deltatime;
                if (AttackDelay <= 0)
                {
                    for (int i = 0; i < enemyList.Length; i++)
                    {
                        if (enemyList[i] != null)
                        {
                            enemyList[i].Attack();
                        }
                    }
                }
            }
        }
        transform.position = pos;
    }

    public void InitCluster(EnemyFodderFreeAttack[] enemies, float spacing, float length, float dir)
    {
        enemyList = enemies;
        this.spacing = spacing;
        lineLength = length;
        lineDirection = dir;
    }

    public override void FinalizeCluster()
    {

    }
    /// <summary>
    /// Turns rotation on. rotIncrement is in degrees per beat, scaled by tStep.
    /// </summary>
    public void SetRot(float rotIncrement)
    {
        doRot = true;
        this.rotIncrement = rotIncrement;
    }
}
