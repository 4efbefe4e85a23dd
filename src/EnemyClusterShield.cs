/*
 * Keeps members evenly spaced on a ring around pos. Once per unit of scaled time, it turns the
 * ring by half a spacing with an eased motion and counts down each member's attack delay. A member
 * whose delay reaches zero leaves the ring and dashes inward along its angle at that moment,
 * starting fast and slowing down. InitShield must run before FinalizeCluster, which uses its
 * attackDelay and reverse to set the spacing and stagger the delays 3 steps apart. When all
 * tracked wyrms are gone, every pending attack moves to the next step.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyClusterShield : EnemyCluster
{
    EnemyBase[] enemyList;
    EnemyInfo[] enemyInfos;
    Vector2 pos;

    [SerializeField] float circleRadius;
    [SerializeField] float circleRotation;
    float circleRadiusTarget;
    float circleRadiusStart;
    float increment;

    float rotateFactor = 1f;
    float rotateStep = 0.05f;

    bool reverse;

    float movedelay;

    float rotatePrev;

    EnemyWyrm[] wyrms;

    int attackDelay = 10;

    bool allOut;

    bool isFodderShield;

    void Awake()
    {
        pos = transform.position;
    }

    /// <summary>
    /// The attackDelay parameter sets the number of ticks before the first member attacks.
    /// </summary>
    public void InitShield(float circleRadiusStart, float circleRadiusTarget, bool reverse, int attackDelay = 10, bool isFodderShield = false)
    {
        circleRadius = circleRadiusStart;
        this.circleRadiusStart = circleRadiusStart;
        this.circleRadiusTarget = circleRadiusTarget;
        this.reverse = reverse;
        this.attackDelay = attackDelay;
        this.isFodderShield = isFodderShield;
    }

    public void SetWyrms(EnemyWyrm[] wyrms)
    {
        this.wyrms = wyrms;
    }

    void Update()
    {
        float runSpeed = manager.tg;
        float tStep = manager.tStep;

        // A non-positive tStep freezes the ring completely, including the step timer.
        if (tStep <= 0)
        {
            return;
        }

        // Reads exactly wyrms[0] to wyrms[2], so SetWyrms needs at least three entries; destroyed
        // wyrms compare equal to null. The tiny movedelay makes the next step fire almost at once.
        if (!allOut && wyrms != null)
        {
            allOut = wyrms[0] == null && wyrms[1] == null && wyrms[2] == null;
            if (allOut)
            {
                movedelay = 0.001f;
            }
        }

        int enemies = enemyList.Length;

        movedelay -= Time.deltaTime * runSpeed;
        // movedelay starts at 0, so the first step happens on the first frame.
        if (movedelay <= 0)
        {
            // Resetting rotateFactor starts the eased turn from the current angle. For example,
            // with 8 members the spacing is 45 degrees and each step turns 22.5.
            rotateFactor = 0;
            rotatePrev = circleRotation;
            movedelay = 1f;
            for (int i = 0; i < enemies; i++)
            {

                if (enemyList[i] != null)
                {
                    enemyList[i].bounce.SetBounce(BounceType.Soft);

                    if (allOut)
                    {
                        // Pending delays become 1 so the decrement below fires them this step.
                        // Members that have already fired are at 0 or below and are left alone.
                        if (enemyInfos[i].attackDelay > 0)
                        {
                            enemyInfos[i].attackDelay = 1;
                        }
                    }

                    enemyList[i].Flip(enemyList[i].transform.position.x > 0);

                    // Only the step that reaches exactly 0 starts an attack; later steps push the
                    // count negative, so the attack never repeats.
                    enemyInfos[i].attackDelay--;
                    if (enemyInfos[i].attackDelay == 0)
                    {
                        //Initiate attack.
                        enemyInfos[i].attack = true;
                        enemyInfos[i].attackRotation = circleRotation + (i * increment);
                        enemyInfos[i].attackSpeedFactor = 8;

                        enemyList[i].Flash(7);
                        enemyList[i].SetShake(0.06f, 0.06f);

                        // Fodder members must be EnemyFodderFreeAttack. Once attacking, they are
                        // no longer placed by the ring.
                        if (isFodderShield)
                        {
                            (enemyList[i] as EnemyFodderFreeAttack).Attack();
                        }
                    }
                }
            }
        }

        for (int i = 0; i < enemies; i++)
        {
            if (enemyList[i] != null)
            {
                if (!enemyInfos[i].attack)
                {
                    float enemyRotation = circleRotation + (i * increment);
                    Vector2 enemyPos = pos + Geom.ToVectorDeg(circleRadius, enemyRotation);
                    enemyList[i].SetPos(enemyPos);
                }
                else
                {
                    if (!isFodderShield)
                    {
                        float attackLength = enemyInfos[i].attackLength;
                        float rot = enemyInfos[i].attackRotation;

                        //This is the attacking version.
                        enemyInfos[i].attackLength += rotateFactor * 0.01f * enemyInfos[i].attackSpeedFactor * tStep;
                        // Dash speed starts at 8 and steps toward 1 by 0.15 per tStep. Because
                        // rotateFactor resets to 0 on each step, the dash stalls and picks up
                        // again along with the ring's turn.
                        NumExtensions.Step(ref enemyInfos[i].attackSpeedFactor, 0.15f * tStep, 1);

                        // Subtracting attackLength from the radius moves the member inward along
                        // its fixed attack angle.
                        Vector2 enemyPos = pos + Geom.ToVectorDeg(circleRadius - attackLength, rot);
                        enemyList[i].SetPos(enemyPos);
                    }
                }

            }
        }

        transform.position = pos;

        // rotateFactor climbs 0.05 per tStep, so each half-spacing turn takes 20 tStep units.
        if (rotateFactor < 1f)
        {
            NumExtensions.Step(ref rotateFactor, rotateStep * tStep, 1f);
            float newRot = rotatePrev + (increment / 2 * Tween.EaseOut(rotateFactor));
            if (reverse)
            {
                newRot = rotatePrev - (increment / 2 * Tween.EaseOut(rotateFactor));
            }
            circleRotation = newRot;
        }

        // The radius eases from circleRadiusStart toward circleRadiusTarget at a rate of 0.025 per
        // tStep.
        circleRadius = NumExtensions.EaseTowards(circleRadius, 0.025f * tStep, circleRadiusTarget);
    }

    public override void FinalizeCluster()
    {
        enemyList = Enemies.ToArray();
        enemyInfos = new EnemyInfo[enemyList.Length];

        List<int> randomOrder = new List<int>();

        increment = 360f / enemyList.Length;
        for (int i = 0; i < enemyList.Length; i++)
        {
            if (enemyList[i] != null)
            {
                enemyList[i].Flip(reverse);
            }

            EnemyInfo enemyinfo = new EnemyInfo();

            enemyInfos[i] = enemyinfo;

            randomOrder.Add(i);
        }

        int inc = 0;
        // Example with attackDelay 10 and 4 members: delays of 10, 13, 16 and 19 go to the members
        // in the order drawn, so one attacks every 3 steps from the 10th step on.
        while (randomOrder.Count > 0)
        {
            int index = randomOrder.RandomItem();
            enemyInfos[index].attackDelay = attackDelay + (inc * 3);

            randomOrder.Remove(index);
            inc++;
        }
    }

    /// <summary>
    /// A struct held in an array, so fields are changed through enemyInfos[i] directly; copying an
    /// entry to a local would change only the copy.
    /// </summary>
    struct EnemyInfo
    {
        public bool attack;
        public float attackSpeedFactor;
        public int attackDelay;
        public float attackLength;
        public float attackRotation;
    }
}
