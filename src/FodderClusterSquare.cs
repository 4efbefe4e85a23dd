/*
 * Moves fodder enemies around a rotating diamond of precomputed points, bobs them with the beat,
 * then sends them to attack. FinalizeCluster builds the points, gathers the cluster's enemies and
 * hides them. After SquareDelay, Update reveals one more enemy per frame, eases each enemy's
 * outward offset away, positions and animates the enemies, and counts AttackDelay down. When the
 * delay expires, every non-null enemy attacks, and isAttack stops all further updates apart from
 * holding the transform at its spawn position.
 */
using UnityEngine;

public class FodderClusterSquare : EnemyCluster
{
    Vector2 pos;
    public float AttackDelay = 3.5f;
    private float rotateDelay = 1f;
    EnemyFodderFreeAttack[] enemyList;
    private FodderInfo[] enemyInfos;
    private int delayCheck;
 
    float rot;
    float rotFactor;
    float time;
    public float SquareDelay;
    bool reverseRot;
    public bool ReverseSquare;
    /// <summary>
    /// Enemy i uses points[i * indexStep], so the enemy count times indexStep must stay within the
    /// 32 points. With indexStep 4, up to 8 enemies are spread evenly.
    /// </summary>
    public int indexStep = 1;
    void Awake()
    {
        pos = transform.position;
    }
    public float SquareRadius = 5;
    Vector2[] points;
    bool isAttack = false;
    void Update()
    {
        float timeScale = manager.tg;
        float step = manager.tStep;
        time += manager.deltatime;
        float beatFactor = manager.BeatFactor;
        rotateDelay -= manager.deltatime;
        // Rotation waits for rotateDelay to run out, then advances only while beatFactor is
        // strictly between 0 and 1. It turns 1 degree per step, converted to radians, and
        // ReverseSquare turns it the other way.
        if (rotateDelay <= 0 && beatFactor > 0 && beatFactor < 1f)
        {
            if (ReverseSquare)
            rot -= 1 * step * Mathf.Deg2Rad;
            else
            rot += 1 * step * Mathf.Deg2Rad;
        }

        // delayCheck rises by one per frame once the delay has passed, and enemy i starts once
        // delayCheck exceeds i, so enemies appear one frame apart.
        if (time >= SquareDelay)
        {
            delayCheck++;
        }
        if (!isAttack)
        {
            for (int i = 0, length = enemyList.Length; i < length; i++)
            {
                if (enemyList[i] != null)
                {
                    if (delayCheck > i && time >= SquareDelay)
                    {
                        // enemyfactor is still 0 on the enemy's first active frame, which is the
                        // frame it is shown.
                        if (enemyInfos[i].enemyfactor <= 0)
                        {
                            enemyList[i].gameObject.SetActive(true);
                        }
                        enemyInfos[i].enemyfactor.Step(0.035f * manager.tStep, 1);
                    }
                    // Extra distance that starts at 0.5 and shrinks as EaseOut(enemyfactor) grows,
                    // so each enemy eases in from outside the diamond.
                    float factor = 0.5f - 0.5f * Tween.EaseOut(enemyInfos[i].enemyfactor);
                    float dist = Geom.Distance(Vector2.zero, points[i * indexStep]);
                    float direction = Geom.Direction(Vector2.zero,points[i * indexStep]);
                    float bobOffset = 0;
                    // Even-index enemies bob outward with beatFactor and odd ones do the reverse,
                    // so neighbours pulse in opposite phase.
                    if(enemyInfos[i].reverse)
                    {
                        bobOffset = 0.35f * beatFactor;
                    }else
                    {
                        bobOffset = 0.35f - 0.35f * beatFactor;
                    }
                    // The centre is the current transform position, which is reset to pos at the
                    // end of every frame.
                    Vector2 newPos = transform.position.XY() + Geom.ToVector(dist + factor+ bobOffset, direction + rot);
                    enemyList[i].SetPos(newPos);
                    // Facing is chosen by the sign of the world x coordinate, not by the position
                    // relative to the centre.
                    enemyList[i].Flip(newPos.x > 0);
                }
            }
            if (manager.Beat)
            {
                for (int i = 0; i < enemyList.Length; i++)
                {
                    if (enemyList[i] != null)
                    {
                        if (enemyInfos[i].reverse)
                        {
                            if (beatFactor > 0.5f)
                                enemyList[i].PlayAnim("fodder_movefront");
                            else
                                enemyList[i].PlayAnim("fodder_moveback");
                        }
                        else
                        {
                            if (beatFactor > 0.5f)
                                enemyList[i].PlayAnim("fodder_moveback");
                            else
                                enemyList[i].PlayAnim("fodder_movefront");
                        }
                    }
                }
            }
            if (manager.Beat)
            {
                reverseRot = !reverseRot;
            }
            if (AttackDelay > 0)
            {
                AttackDelay -= Time.deltaTime * timeScale;
                if (AttackDelay <= 0)
                {
                    isAttack = true;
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

    /// <summary>
    /// Per-enemy state kept alongside enemyList: spawn tween progress and bob phase.
    /// </summary>
    struct FodderInfo
    {
        public float enemyfactor;
        public bool reverse;
    }

    public override void FinalizeCluster()
    {
        points = new Vector2[32];
        UpdatePoints();
        enemyList = new EnemyFodderFreeAttack[Enemies.Count];
        enemyInfos = new FodderInfo[Enemies.Count];
        for (int i = 0; i < enemyList.Length; i++)
        {
            // Assumes every entry in Enemies is an EnemyFodderFreeAttack. Enemies stay hidden
            // until their turn comes in Update.
            enemyList[i] = Enemies[i] as EnemyFodderFreeAttack;
            enemyList[i].gameObject.SetActive(false);
            if (i % 2 == 0)
            {
                enemyInfos[i].reverse = true;
            }
        }
    }
    /// <summary>
    /// Corners sit on the axes at SquareRadius, at indices 0, 8, 16 and 24, and each edge gets
    /// seven points at eighths. With radius 5, points[1] is (5,0) + 0.125*(-5,-5) = (4.375,
    /// -0.625). Points change only when this runs, so a later change to SquareRadius takes effect
    /// only after another call.
    /// </summary>
    public void UpdatePoints()
    {
        points[0]=new Vector2(SquareRadius, 0);
        points[8] = new Vector2(0, -SquareRadius);
        points[16] = new Vector2(-SquareRadius, 0);
        points[24] = new Vector2(0, SquareRadius);
        FillPoints(0, 8);
        FillPoints(8, 16);
        FillPoints(16, 24);
        // The last edge wraps from index 24 back to corner 0 and fills indices 25 to 31.
        FillPoints(24, 0);

        void FillPoints(int indexA,int indexB)
        {
            Vector2 start = points[indexA];
            Vector2 step = points[indexB] - points[indexA];
            points[indexA + 1] = start + (step * 0.125f);
            points[indexA + 2] = start + (step * 0.25f);
            points[indexA + 3] = start + (step * 0.375f);
            points[indexA + 4] = start + (step * 0.5f);
            points[indexA+5] = start + (step * 0.625f);
            points[indexA + 6] = start + (step * 0.75f);
            points[indexA + 7] = start + (step * 0.875f);
        }
    }
}
