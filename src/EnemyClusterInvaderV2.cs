/*
 * Drives a chain of invaders that snakes across the field as one body. FinalizeCluster lays out
 * each member's starting slot for the chosen pattern, and Update advances a head position in fixed
 * 1.25-unit moves. targetPositions is the shared trail: on each move every slot takes the one
 * before it and slot 0 takes the new head, so member i follows where the head was i moves ago.
 * InitCluster must run before FinalizeCluster, and FinalizeCluster before Update, because each
 * reads what the previous one set. Moves get faster and the move sound rises in pitch as
 * difficulty climbs, and members whose slot crosses the edge bounds are removed.
 */
using UnityEngine;

public class EnemyClusterInvaderV2 : EnemyCluster
{
    InvaderMovePattern pattern;

    /// <summary>
    /// Scaled seconds until the next move. It starts at 0.75 and is recomputed from moveDifficulty
    /// after every move, so it falls from 0.75 to 0.25.
    /// </summary>
    float moveDelay = 0.75f;

    int difficultySteps = 3;

    /// <summary>
    /// Head position, which is also trail slot 0. InitCluster sets it, FinalizeCluster overwrites
    /// one axis (or all of it for Square), and Update advances it once per move.
    /// </summary>
    Vector2 pos;

    /// <summary>
    /// One target per member, in the same order as enemyList. The array shifts by one slot per move
    /// to form the trail.
    /// </summary>
    Vector2[] targetPositions;

    /// <summary>
    /// Typed view of Enemies, index-aligned with targetPositions. The array is never compacted, so
    /// surviving invaders keep their spacing along the trail.
    /// </summary>
    EnemyInvader[] enemyList;

    /// <summary>
    /// Heading of the head in degrees. Turns only add or subtract 90, and Update compares it with
    /// exact values (0, ±90, ±180, 270), so it must start at the values FinalizeCluster assigns.
    /// </summary>
    int moveDir;

    /// <summary>
    /// Straight-run length for the Square pattern. It drops by one on every second turn, which
    /// tightens the spiral.
    /// </summary>
    int squareMovesTillTurn = 6;

    /// <summary>
    /// Turns left before squareMovesTillTurn shrinks. Starting at 1 makes the very first turn
    /// shrink it; after that it resets to 2.
    /// </summary>
    int squareMovesTillShrink = 1;

    float invadersMax;

    /// <summary>
    /// Moves left on the current straight run. When it reaches zero, a new turn is queued in
    /// turnAmount.
    /// </summary>
    int movesTillTurn;

    /// <summary>
    /// Degrees of turning still to do, taken 90 per move. For example, -180 with moveDir 0 gives
    /// headings -90 and then -180 over two moves.
    /// </summary>
    int turnAmount;

    /// <summary>
    /// Ranges from 0 to 1 and scales the move delay, the move step and the sound pitch.
    /// </summary>
    float moveDifficulty;

    bool reverse;

    float DestroyDelay;

    bool isVertical;

    [SerializeField] AudioClip sfxMoveSideA;

    [SerializeField] AudioClip sfxMoveSideB;

    [SerializeField] AudioClip sfxMoveVertcialA;

    [SerializeField] AudioClip sfxMoveVerticalB;

    bool flipInvaders;

    bool flipflopSFX;

    void Awake()
    {
    }

    public override void Init(string id, GameManager manager, int clusterID = -1)
    {
        base.Init(id, manager, clusterID);
    }

    /// <summary>
    /// Only stores settings, so it must be called before FinalizeCluster. Top and Bottom keep just
    /// pos.y and Left and Right keep just pos.x, because FinalizeCluster overwrites the other axis.
    /// </summary>
    public void InitCluster(InvaderMovePattern movepattern, Vector2 pos, bool reverse, bool isVertical = false, bool flipInvaders = false)
    {
        this.pos = pos;
        this.pattern = movepattern;
        this.reverse = reverse;
        this.flipInvaders = flipInvaders;
        this.isVertical = isVertical;
    }

    public override void FinalizeCluster()
    {
        // Every member must be an EnemyInvader, because the casts are used below without a null
        // check.
        enemyList = new EnemyInvader[Enemies.Count];
        for (int i = 0; i < enemyList.Length; i++)
        {
            enemyList[i] = Enemies[i] as EnemyInvader;
        }

        invadersMax = Enemies.Count;

        transform.position = pos;

        // Every slot starts at the head, and each pattern block then overwrites the slots with its
        // own layout.
        targetPositions = new Vector2[enemyList.Length];
        for (int i = 0; i < targetPositions.Length; i++)
        {
            targetPositions[i] = pos;
        }
        // Example for Top, not reversed, with 5 members: slots sit at x = 6.25, 5, 3.75, 2.5 and
        // 1.25 on the given y. Reverse starts at -6.25 and extends toward +x instead.
        if (pattern == InvaderMovePattern.Top)
        {
            float stepDistance = 1.25f;
            pos.x = reverse ? -6.25f : 6.25f;
            
            for (int i = 0; i < enemyList.Length; i++)
            {
                Vector2 enemyPos = new Vector2(pos.x - stepDistance * i, pos.y);
                if (reverse)
                {
                    enemyPos = new Vector2(pos.x + stepDistance * i, pos.y);
                }

                // Each member is placed 15 units from the origin in the direction of its slot, and
                // that slot is handed to it as its target.
                float deg = Geom.DegAngle(Vector2.zero, enemyPos);
                Vector2 spawnPos = Geom.ToVectorDeg(15f, deg);
                Enemies[i].SetPos(spawnPos);
                Enemies[i].transform.position = spawnPos;

                targetPositions[i] = enemyPos;
                enemyList[i].SetTargetPos(enemyPos);
            }

            // A U-turn is queued from the start, so the first two moves each turn the head 90
            // degrees. Top passes through -90 between its headings of 0 and -180.
            turnAmount = reverse ? 180 : -180;
            moveDir = reverse ? -180 : 0;
        }
        if (pattern == InvaderMovePattern.Bottom)
        {
            float stepDistance = 1.25f;
            pos.x = reverse ? -6.25f : 6.25f;
            for (int i = 0; i < enemyList.Length; i++)
            {
                Vector2 enemyPos = new Vector2(pos.x - stepDistance * i, pos.y);
                if (reverse)
                {
                    enemyPos = new Vector2(pos.x + stepDistance * i, pos.y);
                }

                float deg = Geom.DegAngle(Vector2.zero, enemyPos);
                Vector2 spawnPos = Geom.ToVectorDeg(15f, deg);
                Enemies[i].SetPos(spawnPos);
                Enemies[i].transform.position = spawnPos;

                targetPositions[i] = enemyPos;
                enemyList[i].SetTargetPos(enemyPos);
            }
            // Bottom mirrors Top and passes through +90 between headings 0 and 180.
            turnAmount = reverse ? -180 : 180;
            moveDir = reverse ? 180 : 0;
        }
        if (pattern == InvaderMovePattern.Left)
        {
            float stepDistance = 1.25f;
            pos.y = reverse ? -5f : 5f;
            for (int i = 0; i < enemyList.Length; i++)
            {
                Vector2 enemyPos = new Vector2(pos.x, pos.y - stepDistance * i);
                if (reverse)
                {
                    enemyPos = new Vector2(pos.x, pos.y + stepDistance * i);
                }
                float deg = Geom.DegAngle(Vector2.zero, enemyPos);
                Vector2 spawnPos = Geom.ToVectorDeg(15f, deg);
                Enemies[i].SetPos(spawnPos);
                Enemies[i].transform.position = spawnPos;

                targetPositions[i] = enemyPos;
                enemyList[i].SetTargetPos(enemyPos);
            }
            // Left runs on ±90 headings and passes through 0 when it turns; Right passes through
            // 180 instead.
            turnAmount = reverse ? 180 : -180;
            moveDir = reverse ? -90 : 90;
        }
        if (pattern == InvaderMovePattern.Right)
        {
            float stepDistance = 1.25f;
            pos.y = reverse ? -5f : 5f;
            for (int i = 0; i < enemyList.Length; i++)
            {
                Vector2 enemyPos = new Vector2(pos.x, pos.y - stepDistance * i);
                if (reverse)
                {
                    enemyPos = new Vector2(pos.x, pos.y + stepDistance * i);
                }
                float deg = Geom.DegAngle(Vector2.zero, enemyPos);
                Vector2 spawnPos = Geom.ToVectorDeg(15f, deg);
                Enemies[i].SetPos(spawnPos);
                Enemies[i].transform.position = spawnPos;

                targetPositions[i] = enemyPos;
                enemyList[i].SetTargetPos(enemyPos);
            }
            turnAmount = reverse? -180 : 180 ;
            moveDir = reverse? 270 : 90;
        }
        // Lays members along an outward spiral whose sides are 5, 6, 6, 7, 7, … slots long. After
        // each side traverseDistanceInc toggles, every second side traverseDistanceMax grows by
        // one, and deg turns -90. The head takes the first slot, at (-2.5, 4.375).
        if (pattern == InvaderMovePattern.Square)
        {
            float unitDist = 1.25f;
            float unitDist2 = unitDist / 2;
            Vector2 current = new Vector2(0 - unitDist * 2, unitDist2 + 3.75f);
            float deg = 0;
            pos = current;
            int traverseDistanceInc = 1;
            int traverseDistance = Mathf.RoundToInt(5);
            int traverseDistanceMax = Mathf.RoundToInt(5);

            for (int i = 0; i < Enemies.Count; i++)
            {
                targetPositions[i] = current;
                enemyList[i].SetTargetPos(current);
                current += Geom.ToVectorDeg(unitDist, deg);

                traverseDistance--;
                if (traverseDistance <= 0)
                {
                    traverseDistanceInc++;
                    if (traverseDistanceInc >= 2)
                    {
                        traverseDistanceMax++;
                        traverseDistanceInc = 0;
                    }
                    traverseDistance = traverseDistanceMax;

                    deg -= 90;
                }

                float spawnDeg = Geom.DegAngle(Vector2.zero, current);
                Vector2 spawnPos = Geom.ToVectorDeg(15f, spawnDeg);
                Enemies[i].SetPos(spawnPos);
                Enemies[i].transform.position = spawnPos;
            }
            // No turn is queued yet, so the head first runs straight at 270 degrees for
            // squareMovesTillTurn moves.
            turnAmount = 0;
            moveDir = 270;
        }

        // The other patterns start at zero and get their first run length once the opening U-turn
        // completes.
        movesTillTurn = 0;
        if (pattern == InvaderMovePattern.Square)
        {
            movesTillTurn = squareMovesTillTurn;
        }

        foreach (EnemyInvader invader in enemyList)
        {
            invader.SetFlip(flipInvaders);
            invader.isVertical = isVertical;
        }
    }

    /// <summary>
    /// The trail shift must happen before targetPositions[0] is rewritten; otherwise slot 1 would
    /// receive the new head instead of the old one.
    /// </summary>
    void Update()
    {
        float runSpeed = manager.tg;
        DestroyDelay -= manager.deltatime;
        // Move timing uses Time.deltaTime scaled by manager.tg, so a tg of zero halts the march.
        moveDelay -= Time.deltaTime * runSpeed;
        
        if (moveDelay <= 0)
        {
            // Laid-out slots and moves are both 1.25 apart, so on the first moves the body slides
            // along its own starting shape.
            for (int i = targetPositions.Length - 1; i > 0; i--)
            {
                targetPositions[i] = targetPositions[i - 1];
            }

            //Same logic for Right and Left.
            if (pattern == InvaderMovePattern.Right || pattern == InvaderMovePattern.Left)
            {
                // Trace for Right, not reversed: turnAmount 180 with moveDir 90 gives headings 180
                // and then 270, and the counter is set to 8. The head then holds each heading for
                // 8 moves, counting the turn's second move. A negative turn also sets the counter
                // on its first step, but the second step sets it again, so both signs give the
                // same run.
                if (Mathf.Abs(turnAmount) > 0)
                {
                    if (turnAmount > 0) { moveDir += 90; }
                    else { moveDir -= 90; }

                    NumExtensions.Step(ref turnAmount, 90, 0);
                    if (turnAmount <= 0)
                    {
                        movesTillTurn = 8;
                    }
                }
                if (movesTillTurn > 0)
                {
                    movesTillTurn--;
                    if (movesTillTurn <= 0)
                    {
                        if (pattern == InvaderMovePattern.Right)
                        {
                            if (moveDir == 90) { turnAmount = 180; }
                            if (moveDir == 270) { turnAmount = -180; }
                        }
                        if (pattern == InvaderMovePattern.Left)
                        {
                            if (moveDir == 90) { turnAmount = -180; }
                            if (moveDir == -90) { turnAmount = 180; }
                        }
                    }
                }
            }

            //Same logic for Top and Bottom.
            if (pattern == InvaderMovePattern.Top || pattern == InvaderMovePattern.Bottom)
            {
                // Runs here are 10 moves long. Top alternates between headings 0 and -180, and
                // Bottom between 0 and 180.
                if (Mathf.Abs(turnAmount) > 0)
                {
                    if (turnAmount > 0) { moveDir += 90; }
                    else { moveDir -= 90; }

                    NumExtensions.Step(ref turnAmount, 90, 0);
                    if (turnAmount <= 0)
                    {
                        movesTillTurn = 10;
                    }
                }
                if (movesTillTurn > 0)
                {
                    movesTillTurn--;
                    if (movesTillTurn <= 0)
                    {
                        if (pattern == InvaderMovePattern.Top)
                        {
                            if (moveDir == 0) { turnAmount = -180; }
                            if (moveDir == -180) { turnAmount = 180; }
                        }
                        if (pattern == InvaderMovePattern.Bottom)
                        {
                            if (moveDir == 0) { turnAmount = 180; }
                            if (moveDir == 180) { turnAmount = -180; }
                        }
                    }
                }
            }

            // Square turns only by +90. From the start: 6 moves at 270, then the turn sets the run
            // to 5 because squareMovesTillShrink starts at 1, giving runs of 6, 5, 5, 4, 4 and so
            // on. Once squareMovesTillTurn reaches 0, movesTillTurn stays 0, no further turn is
            // queued, and the head keeps its last heading.
            if (pattern == InvaderMovePattern.Square)
            {
                if (Mathf.Abs(turnAmount) > 0)
                {
                    if (turnAmount > 0) { moveDir += 90; }
                    else { moveDir -= 90; }

                    NumExtensions.Step(ref turnAmount, 90, 0);
                    if (turnAmount <= 0)
                    {
                        squareMovesTillShrink--;
                        if (squareMovesTillShrink <= 0)
                        {
                            squareMovesTillShrink = 2;
                            squareMovesTillTurn--;
                        }

                        movesTillTurn = squareMovesTillTurn;
                    }
                }
                if (movesTillTurn > 0)
                {
                    movesTillTurn--;
                    if (movesTillTurn <= 0)
                    {
                        turnAmount = 90;
                    }
                }
            }

            // The head always moves 1.25 units, the same spacing as the laid-out slots.
            Vector2 stepAmount = Geom.ToVectorDeg(1.25f, moveDir);
            pos += stepAmount;

            // Pitch rises from 1 to 1.5 as moveDifficulty goes from 0 to 1.
            float pitch = 1 + 0.5f * moveDifficulty;

            // Toggled on every move so the two side-move clips alternate.
            flipflopSFX = !flipflopSFX;
            if (flipflopSFX)
            {
                manager.sfx.PlayEnemyAttackA(sfxMoveSideA, 1, pitch);
            }
            else
            {
                manager.sfx.PlayEnemyAttackA(sfxMoveSideB, 1, pitch);
            }

            // Every third move, moveDifficulty steps 0.2 toward its cap of 1, so it is full after
            // 15 moves.
            difficultySteps--;
            if (difficultySteps <= 0)
            {
                NumExtensions.Step(ref moveDifficulty, 0.2f, 1f);
                difficultySteps = 3;
            }

            // Example at moveDifficulty 0.2: the next move comes in 0.65, with move step 0.13 and
            // pitch 1.1; at 1 the delay and step are both 0.25. The delay is assigned rather than
            // added, so any overshoot past zero is dropped.
            float diff = moveDifficulty;
            moveDelay = 0.75f + -0.5f * diff;
            float moveStep = 0.1f + 0.15f * diff;

            targetPositions[0] = pos;
            for (int i = 0; i < enemyList.Length; i++)
            {
                // A destroyed invader compares equal to null under Unity's object equality. Its
                // slot is skipped but still shifts along the trail.
                if (enemyList[i] != null)
                {
                    Vector2 invaderPos = enemyList[i].GetTargetPos();
                    // Removal triggers only when the new slot crosses x = ±15 or y = ±12 while the
                    // member's current target is still inside that bound.
                    bool leavesX = invaderPos.x < 15f && targetPositions[i].x >= 15f || invaderPos.x > -15f && targetPositions[i].x <= -15f;
                    bool leavesY = invaderPos.y < 12f && targetPositions[i].y >= 12f || invaderPos.y > -12f && targetPositions[i].y <= -12f;
                    if (leavesX || leavesY)
                    {
                        ClearEnemy(i);
                    }
                    else
                    {
                        enemyList[i].SetTargetPos(targetPositions[i]);
                        enemyList[i].SetMoveStep(moveStep);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets NoPoints before calling DestroyEnemy, so the flag is already in place when the destroy
    /// runs. It is used only for members leaving the bounds.
    /// </summary>
    void ClearEnemy(int index)
    {
        enemyList[index].NoPoints = true;
        enemyList[index].DestroyEnemy();
    }
}
