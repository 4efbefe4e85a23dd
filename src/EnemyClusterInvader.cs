/*
 * Moves a group of EnemyInvader objects along one of several movement patterns chosen by
 * InvaderMovePattern. InitCluster, and for some patterns InitLine or InitCyclone, store the
 * settings. FinalizeCluster then copies the cluster's Enemies into enemyList and lays them out,
 * and Update moves them every frame. Spiral and Cyclone recompute each free invader's position
 * directly from a shrinking radius. The other patterns step a head position pos on a timer and
 * push it down the targetPositions trail, so invader i follows where the head was i steps earlier.
 * Invaders that reach the centre or cross the field's edge are removed without points.
 */
using UnityEngine;

public class EnemyClusterInvader : EnemyCluster {
    /// <summary>
    /// Time left before the next movement step. The Line patterns read it once as a start offset,
    /// InitCyclone sets the first wait, and it is reset to 0.75 after every step.
    /// </summary>
    float moveDelay = 0.75f;

    /// <summary>
    /// Base length L of the spiral formula. Update rewrites it during the Spiral intro and eases it
    /// toward spiralLengthTarget afterwards. For Cyclone, FinalizeCluster sets it to 15 plus
    /// spiralWidth.
    /// </summary>
    [SerializeField] float spiralLength = 30;
    [SerializeField] float spiralSpacing = 1.5f;
    /// <summary>
    /// Width term of the spiral formula. InitCyclone stores its length offset here instead.
    /// </summary>
    [SerializeField] float spiralWidth = 1;
    [SerializeField] float spiralAFactor = 0.1f;
    /// <summary>
    /// Progress of the Spiral intro. FinalizeCluster sets it to 0 for Spiral and Cyclone, but only
    /// the Spiral branch of Update raises it.
    /// </summary>
    float spawnFactor = 1;

    // For Line Formation
    //  Spacing between each invader
    float spacing = 0.75f;

    // Invader Movement Pattern
    InvaderMovePattern pattern;
    /// <summary>
    /// Head position of the stepped patterns; each step writes it into targetPositions[0].
    /// </summary>
    Vector2 pos;
    /// <summary>
    /// Trail of the last 20 head positions, newest first. Invader i is sent to slot i, so the 20
    /// slots cover up to 20 invaders.
    /// </summary>
    Vector2[] targetPositions;
    EnemyInvader[] enemyList;
    /// <summary>
    /// Enemy count at FinalizeCluster, held as a float so Enemies.Count / invadersMax is a float
    /// division.
    /// </summary>
    float invadersMax;

    // Movement Vars
    float moveDir;
    float moveSpeed;
    float moveLength;
    /// <summary>
    /// Angle in degrees that moveDir eases toward in Cyclone; each step lowers it by 15.
    /// </summary>
    float moveDirTarget;
    [SerializeField] float spiralLengthTarget;
    /// <summary>
    /// Difficulty that rises with elapsed steps, moved by 0.05 per step toward 1 and compared with
    /// the share of invaders lost.
    /// </summary>
    float moveDifficulty;
    bool goingUp;
    /// <summary>
    /// Straight moves left before the snake patterns start a U-turn.
    /// </summary>
    int movesTillTurn;
    /// <summary>
    /// Remaining turn in degrees; its sign picks the turn direction.
    /// </summary>
    int turnAmount;
    bool reverseStart;
    bool isVertical;
    bool flipInvaders;
    bool flipflopSFX;

    [SerializeField] AudioClip sfxMoveSideA;
    [SerializeField] AudioClip sfxMoveSideB;

    [SerializeField] AudioClip sfxMoveVertcialA;
    [SerializeField] AudioClip sfxMoveVerticalB;

    void Awake() {

    }

    public override void Init(string id, GameManager manager, int clusterID = -1) {
        base.Init(id, manager, clusterID);
        
    }

    /// <summary>
    /// Stores what FinalizeCluster reads, so it must run first. moveDir is in degrees, and
    /// FinalizeCluster overwrites it for the Right, Left, Top and Bottom patterns.
    /// </summary>
    public void InitCluster(InvaderMovePattern movepattern, bool reverseStart, float moveDir = -1f, bool isVertical = false, bool flipInvaders = false) {
        pattern = movepattern;
        this.reverseStart = reverseStart;
        this.moveDir = moveDir;
        this.flipInvaders = flipInvaders;
        this.isVertical = isVertical;
    }

    /// <summary>
    /// Only the Line patterns use this value, and they use it as a radial offset in FinalizeCluster
    /// before moveDelay is reset to 0.75.
    /// </summary>
    public void InitLine(float moveDelay) {
        this.moveDelay = moveDelay;
    }

    /// <summary>
    /// For Cyclone, moveDelay is the wait before the first step and directionOffset is the starting
    /// angle shared by moveDir and its target. lengthOffset is stored in spiralWidth, and
    /// FinalizeCluster adds it to both the starting radius and the target radius.
    /// </summary>
    public void InitCyclone(float moveDelay, float lengthOffset, float directionOffset) {
        this.moveDelay = moveDelay;
        this.moveDir = directionOffset;
        this.moveDirTarget = moveDir;
        this.spiralWidth = lengthOffset;
        
    }

    public override void FinalizeCluster() {
        // Caches each enemy's EnemyInvader component. Index i also fixes the invader's place on
        // the spiral, the ring or the trail.
        enemyList = new EnemyInvader[Enemies.Count];

        for (int i = 0; i < enemyList.Length; i++) {
            enemyList[i] = Enemies[i].GetComponent<EnemyInvader>();
        }

        invadersMax = Enemies.Count;
        

        if(pattern == InvaderMovePattern.Spiral) {
            spawnFactor = 0;
            // b
            float rotationOffset = 5;
            // center
            Vector2 c = new Vector2(0, 0.5f);
            // Calculate apart of formula
            float akPart = spiralWidth / (2 * Mathf.PI);

            // Spiral places invader i at arc length L + S·i along an Archimedean spiral. With the
            // defaults, akPart is about 0.159, and invader 0 gets r = 30 and theta ≈ sqrt(60 /
            // 0.159) ≈ 19.4 radians.
            for (int i = 0; i < enemyList.Length; i ++) {
                EnemyInvader e = enemyList[i];

                if (e != null && e.isGrabbed == false) {
                    e.isFree = true;
                    // r = L + S * n
                    // n is the neasure of the growth ; L is length ; S is spacing

                    float r = spiralLength + spiralSpacing * i;

                    // theta = sqrt(2 * r / k)
                    // k is the measure of width of spiral ; r is the angle in radians

                    float theta = Mathf.Sqrt(2 * r / akPart);
                    // This is the polar point radius = akPart·theta. Its arc length grows with
                    // theta squared, which is why the square root above spaces the invaders evenly
                    // along the curve.
                    float x = akPart * theta * Mathf.Cos(theta);
                    float y = akPart * theta * Mathf.Sin(theta);

                    // The ToVector term adds a radius-5 offset at angle theta. Update shrinks that
                    // offset to 0 as the intro plays.
                    e.SetPos(c + Geom.ToVector(rotationOffset, theta) +  new Vector2(x, y));

                    e.SetFlip(reverseStart);
                }
            }

            // Spiral returns early, so it skips the trail setup and the flip/vertical loop at the
            // end.
            return;
        }
        else if(pattern == InvaderMovePattern.Cyclone) {
            spawnFactor = 0;
            // center
            Vector2 c = new Vector2(0, 0.5f);

            // With spiralWidth 0 the ring starts at radius 15 with a target of 5, so Update eases
            // it inward by 10 before the steps shrink the target further.
            spiralLength = 15 + spiralWidth;
            spiralSpacing = 0.5f;
            spiralLengthTarget = 5 + spiralWidth;
            for (int i = 0; i < enemyList.Length; i++) {
                EnemyInvader e = enemyList[i];

                if (e != null && e.isGrabbed == false) {
                    e.isFree = true;

                    // Parks every free invader far from the centre; the first Update frame moves
                    // them onto the ring.
                    e.SetPos(c + Geom.ToVector(50, 0));

                    e.SetFlip(!reverseStart);
                }
            }

            return;
        }

        // Right starts at x -10 on the bottom edge heading up at 90 degrees, or at the top heading
        // down when reverseStart is set, and makes 10 moves before its first U-turn. Left mirrors
        // this from x 10.
        if(pattern == InvaderMovePattern.Right){
            goingUp = !reverseStart;
            pos.y = goingUp ? -8.75f : 8.75f;
            pos.x = -10;
            movesTillTurn = 10;

            if(goingUp) {
                moveDir = 90;
            }else {
                moveDir = -90;
            }
        }
        if (pattern == InvaderMovePattern.Left) {
            goingUp = !reverseStart;
            pos.y = goingUp ? -8.75f : 8.75f;
            pos.x = 10;
            movesTillTurn = 10;

            if (goingUp) {
                moveDir = 90;
            } else {
                moveDir = -90;
            }
        }
        // Top and Bottom start a row at y 5 or -5 on the left edge heading right at 0 degrees, or
        // on the right edge heading left when reverseStart is set, with 16 moves before the first
        // turn.
        if (pattern == InvaderMovePattern.Top) {
            goingUp = !reverseStart;
            pos.y = 5;
            pos.x = goingUp ? -12.5f : 12.5f;
            movesTillTurn = 16;

            if (goingUp) {
                moveDir = 0;
            } else {
                moveDir = 180;
            }
        }
        if (pattern == InvaderMovePattern.Bottom) {
            goingUp = !reverseStart;
            pos.y = -5;
            pos.x = goingUp ? -12.5f : 12.5f;
            movesTillTurn = 16;

            if (goingUp) {
                moveDir = 0;
            } else {
                moveDir = 180;
            }
        }
        if(pattern == InvaderMovePattern.Line || pattern == InvaderMovePattern.LineRotation) {
            pos = new Vector2(0, 0.5f) + Geom.ToVectorDeg(moveLength, moveDir);

            // Because spacing is 0.75, this equals moveDelay. For example, InitLine(1.5) gives an
            // offset of 1.5 and a moveLength of 9.5, so the whole line starts and stops further
            // out.
            float moveOffset = (spacing * moveDelay) / 0.75f;

            moveLength = 8 + moveOffset;

            for (int i = 0; i < enemyList.Length; i++) {
                // Invader i flies inward along moveDir from radius 15 + 0.75i + offset to 8 +
                // 0.75i + offset, keeping a 0.75 gap between neighbours.
                Vector2 start = new Vector2(0, 0.5f) + Geom.ToVectorDeg(15 + (i * spacing) + moveOffset, moveDir);
                Vector2 end = new Vector2(0, 0.5f) + Geom.ToVectorDeg(8 + (i * spacing) + moveOffset, moveDir);

                // LineRotation fans the line out, turning each invader a further 7.5 degrees.
                // Invader 4 therefore sits 30 degrees from invader 0, positive when reverseStart
                // is set and negative otherwise.
                if(pattern == InvaderMovePattern.LineRotation) {
                    if (reverseStart) {
                        start = new Vector2(0, 0.5f) + Geom.ToVectorDeg(15 + (i * spacing) + moveOffset, moveDir + (i * 7.5f));
                        end = new Vector2(0, 0.5f) + Geom.ToVectorDeg(8 + (i * spacing) + moveOffset, moveDir + (i * 7.5f));
                    } else {
                        start = new Vector2(0, 0.5f) + Geom.ToVectorDeg(15 + (i * spacing) + moveOffset, moveDir + (i * -7.5f));
                        end = new Vector2(0, 0.5f) + Geom.ToVectorDeg(8 + (i * spacing) + moveOffset, moveDir + (i * -7.5f));
                    }
                }

                enemyList[i].transform.position = start;
                enemyList[i].SetPos(start);
                enemyList[i].SetTargetPos(end);
            }

            // Once the offset has been used, the step interval returns to the standard 0.75.
            moveDelay = 0.75f;
            transform.position = pos;

            targetPositions = new Vector2[20];

            // The trail is prefilled with the same radii and angles the invaders were sent to, so
            // the first steps continue the layout instead of pulling invaders toward the head.
            for(int i = 0; i < targetPositions.Length; i++) {
                if (pattern == InvaderMovePattern.LineRotation) {
                    if (reverseStart) {
                        targetPositions[i] = new Vector2(0, 0.5f) + Geom.ToVectorDeg(moveLength + (i * spacing), moveDir + (i * 7.5f));
                    } else {
                        targetPositions[i] = new Vector2(0, 0.5f) + Geom.ToVectorDeg(moveLength + (i * spacing), moveDir + (i * -7.5f));
                    }
                } else {
                    targetPositions[i] = new Vector2(0, 0.5f) + Geom.ToVectorDeg(moveLength + (i * spacing), moveDir);
                }
            }

        } else {
            // The snake patterns stack every invader on the start point. They spread out one step
            // at a time as the trail fills with new head positions.
            for(int i = 0; i < enemyList.Length; i++) {
                enemyList[i].transform.position = pos;
                enemyList[i].SetPos(pos);
                enemyList[i].SetTargetPos(pos);
            }

            transform.position = pos;

            targetPositions = new Vector2[20];

            for(int i = 0; i < targetPositions.Length; i++) {
                targetPositions[i] = pos;
            }
        }

        // Sprite flip and vertical orientation apply only to the Line and snake patterns, because
        // Spiral and Cyclone returned earlier.
        foreach (EnemyInvader e in enemyList) {
            e.SetFlip(flipInvaders);
            e.isVertical = isVertical;
        }

    }



    void Update() {
        float gameSpeed = manager.tg;

        if(pattern == InvaderMovePattern.Spiral) {
            // Calculate apart of formula
            float rotationOffset = 5 - (5 * Tween.EaseOut(spawnFactor));

            if(spawnFactor < 1) {
                // At 0.015 per tStep, the intro lasts about 67 tSteps. During it, spiralLength is
                // 40 minus 15 times the eased factor, and the target follows it.
                spawnFactor += 0.015f * manager.tStep;

                spiralLength = (40 - 15 * Tween.EaseOut(spawnFactor));

                spiralLengthTarget = spiralLength;

                if(spawnFactor >= 1) {
                    // The first inward step happens 0.75 after the intro ends.
                    moveDelay = 0.75f;
                }
            } else {
                // Each time Countdown returns true, the target length drops by 2.5, the two
                // movement sounds alternate, and every free invader plays its step move and
                // effect.
                if (moveDelay > 0 && moveDelay.Countdown(manager.t)) {
                    spiralLengthTarget -= 2.5f;

                    moveDelay = 0.75f;

                    flipflopSFX = !flipflopSFX;

                    if (flipflopSFX) {
                        manager.sfx.PlayEnemyAttackA(sfxMoveSideA, 1, 1, 0);
                    }
                    else {
                        manager.sfx.PlayEnemyAttackA(sfxMoveSideB, 1, 1, 0);
                    }

                    for (int i = 0; i < enemyList.Length; i++) {
                        EnemyInvader e = enemyList[i];

                        if (e != null && e.isGrabbed == false) {
                            e.MoveForward();
                            e.MoveFX();
                        }
                    }
                }

                // Easing by 0.05 per tStep makes the invaders glide toward the shorter spiral
                // rather than jump.
                spiralLength.Ease(0.05f * manager.tStep, spiralLengthTarget);
            }

            // center
            Vector2 c = new Vector2(0, 0.5f);
            // Calculate apart of formula
            float akPart = spiralWidth / (2 * Mathf.PI);

            for (int i = 0; i < enemyList.Length; i++) {
                EnemyInvader e = enemyList[i];

                if (e != null && e.isGrabbed == false) {
                    // r = L + S * n
                    // n is the neasure of the growth ; L is length ; S is spacing

                    float r = spiralLength + spiralSpacing * i;
                    // With a positive spiralWidth, this becomes 0 or negative once spiralLength +
                    // spiralSpacing·i is no longer positive, which happens to invader 0 first.
                    // Such invaders are defeated with no points or power rather than placed.
                    float outerRoot = (2 * r / akPart);

                    if (outerRoot > 0) {
                        // theta = sqrt(2 * r / k)
                        // k is the measure of width of spiral ; r is the angle in radians

                        float theta = reverseStart ? -Mathf.Sqrt(outerRoot) : Mathf.Sqrt(outerRoot);
                        float x = akPart * theta * Mathf.Cos(theta);
                        float y = akPart * theta * Mathf.Sin(theta);

                        // When reverseStart is set, the negative theta winds the spiral the other
                        // way and the offset angle is shifted by 180.
                        e.SetPos(c + Geom.ToVector(rotationOffset, reverseStart ? theta + 180 : theta) + new Vector2(x, y));
                    } else if (e != null) {
                        e.NoPoints = true;
                        e.NoPower = true;
                        e.Defeat();
                    }
                }
            }

            return;
        }
        if (pattern == InvaderMovePattern.Cyclone) {
            Vector2 c = new Vector2(0, 0.5f);
            // Each step lowers the ring's target radius by 0.75 and its target angle by 15
            // degrees. spiralLength and moveDir then ease toward these targets every frame.
            if (moveDelay > 0 && moveDelay.Countdown(manager.t)) {
                spiralLengthTarget -= 0.75f;
                
                moveDirTarget -= 15;

                moveDelay = 0.75f;

                flipflopSFX = !flipflopSFX;

                if (flipflopSFX) {
                    manager.sfx.PlayEnemyAttackA(sfxMoveSideA, 1, 1, 0);
                } else {
                    manager.sfx.PlayEnemyAttackA(sfxMoveSideB, 1, 1, 0);
                }

                for (int i = 0; i < enemyList.Length; i++) {
                    EnemyInvader e = enemyList[i];

                    if (e != null && e.isGrabbed == false) {
                        e.MoveForward();
                        e.MoveFX();
                    }
                }
            }

            spiralLength.Ease(0.05f * manager.tStep, spiralLengthTarget);
            moveDir.Ease(0.05f * manager.tStep, moveDirTarget);

            float dir = moveDir;
            
            for (int i = 0; i < enemyList.Length; i++) {
                EnemyInvader e = enemyList[i];

                if (e != null && e.isGrabbed == false) {
                    // r = L + S * n
                    // n is the neasure of the growth ; L is length ; S is spacing
                    
                    float r = spiralLength + 0.25f * i;
                    // Invaders are spaced 12.5 degrees and 0.25 units apart, so invader 8 sits 100
                    // degrees round and 2 units further out than invader 0.
                    float angle = dir + 12.5f * i;
                    
                    // An invader whose radius reaches 0 is defeated with no points or power.
                    if (r > 0)
                        e.SetPos(c + Geom.ToVectorDeg(r, angle ));
                    else if (e != null) {
                        e.NoPoints = true;
                        e.NoPower = true;
                       e.Defeat();
                    }
                }
            }

            return;
        }

        // The stepped patterns count down with Time.deltaTime scaled by manager.tg, instead of
        // using Countdown.
        moveDelay -= Time.deltaTime * gameSpeed;

        if (moveDelay <= 0) {
            // Shifts the trail back one slot and drops the oldest entry. Slot 0 is refilled with
            // the new head further down, so invader i follows the head i steps behind.
            for (int i = targetPositions.Length - 1; i > 0; i--) {
                targetPositions[i] = targetPositions[i - 1];
            }

            // Horizontal
            if (pattern == InvaderMovePattern.Right || pattern == InvaderMovePattern.Left) {
                // A pending turn is applied as 90 degrees per step in the direction of
                // turnAmount's sign, so a U-turn is one sideways step followed by the reversed
                // heading. After a turn, movesTillTurn is reset to 7.
                if (turnAmount.Abs() > 0) {
                    if (turnAmount > 0) {
                        moveDir += 90;
                    } else {
                        moveDir -= 90;
                    }

                    turnAmount.Step(90, 0);

                    if (turnAmount <= 0) {
                        movesTillTurn = 7;
                    }
                }

                if (movesTillTurn > 0) {
                    movesTillTurn--;
                    // Right's U-turns always bend toward +x and Left's toward -x. For example,
                    // Right going up runs 90, then 0, then -90. goingUp flips so the next turn
                    // bends the same way.
                    if (movesTillTurn <= 0) {
                        if (pattern == InvaderMovePattern.Right)
                            turnAmount = goingUp ? -180 : 180;

                        if (pattern == InvaderMovePattern.Left)
                            turnAmount = goingUp ? 180 : -180;

                        goingUp = !goingUp;
                    }
                }
            }

            // And Top and bottom
            if (pattern == InvaderMovePattern.Top || pattern == InvaderMovePattern.Bottom) {
                if (turnAmount.Abs() > 0) {
                    if (turnAmount > 0) {
                        moveDir += 90;
                    } else {
                        moveDir -= 90;
                    }

                    turnAmount.Step(90, 0);

                    if (turnAmount <= 0) {
                        movesTillTurn = 12;
                    }
                }

                if (movesTillTurn > 0) {
                    movesTillTurn--;
                    if (movesTillTurn <= 0) {
                        // Top's U-turns bend toward -y and Bottom's toward +y. For example, Top
                        // going right runs 0, then -90, then -180.
                        if (pattern == InvaderMovePattern.Top)
                            turnAmount = goingUp ? -180 : 180;

                        if (pattern == InvaderMovePattern.Bottom)
                            turnAmount = goingUp ? 180 : -180;

                        goingUp = !goingUp;
                    }
                }
            }

            if(pattern == InvaderMovePattern.Line || pattern == InvaderMovePattern.LineRotation) {
                if(pattern == InvaderMovePattern.LineRotation) {
                    // The head turns 7.5 degrees per step against the fan's per-invader offset.
                    // The trail entry i steps old therefore lies where the initial fan put invader
                    // i.
                    moveDir += reverseStart ? -7.5f : 7.5f;
                }

                moveDifficulty.Step(0.05f, 1);

                // Whichever is larger wins: the step-based difficulty or the share of invaders
                // lost. For example, with 20 invaders and 5 left this is 0.75, giving a delay of
                // 0.375 and a move step of 0.2125.
                float difficulty = Mathf.Max(1 - Enemies.Count / invadersMax, moveDifficulty);

                // Over difficulty 0 to 1, the delay runs from 0.75 down to 0.25 and the move step
                // from 0.10 up to 0.25.
                moveDelay = 0.75f + -0.50f * difficulty;

                float moveSp = 0.10f + 0.15f * difficulty;

                foreach (EnemyInvader e in enemyList) {
                    if (e != null) {
                        e.SetMoveStep(moveSp);
                    }
                }

                // The head moves 0.75 inward per step, the same as the spacing, so the line keeps
                // its gaps as it closes on the centre.
                moveLength -= spacing;
                pos = new Vector2(0, 0.5f) + Geom.ToVectorDeg(moveLength, moveDir);
            } else {
                // compute new position with direction offset and move direction
                Vector2 moveOffset = Geom.ToVectorDeg(1.25f, moveDir);

                pos = pos + moveOffset;

                moveDifficulty.Step(0.05f, 1);
                
                float difficulty = Mathf.Max(1 - Enemies.Count / invadersMax, moveDifficulty);

                moveDelay = 0.75f + -0.50f * difficulty;

                float moveSp = 0.10f + 0.15f * difficulty;

                foreach (EnemyInvader e in enemyList) {
                    if (e != null) {
                        e.SetMoveStep(moveSp);
                    }
                }
            }

            targetPositions[0] = pos;

            for (int i = 0; i < enemyList.Length; i++) {
                if (enemyList[i] != null) {
                    Vector2 previousPos = enemyList[i].GetTargetPos();

                    // An invader is removed only on the step its target crosses x or y = ±15,
                    // judged against its previous target, so a target already outside does not
                    // trigger again.
                    bool isHorizontalOOB = (previousPos.x < 15 && targetPositions[i].x >= 15) || (previousPos.x > -15 && targetPositions[i].x <= -15);
                    bool isVerticalOOB = (previousPos.y < 15 && targetPositions[i].y >= 15) || (previousPos.y > -15 && targetPositions[i].y <= -15);

                    if (isHorizontalOOB || isVerticalOOB) {
                        ClearEnemy(i);
                    } else {
                        enemyList[i].SetTargetPos(targetPositions[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the invader as worth no points before destroying it, so leaving the field is never
    /// scored.
    /// </summary>
    void ClearEnemy(int index) {
        enemyList[index].NoPoints = true;
        enemyList[index].DestroyEnemy();
    }
}
