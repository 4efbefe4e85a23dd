/*
 * Moves a rectangular block of EnemyInvader objects one fixed step at a time in a single
 * direction. InitCluster stores the direction, grid size, spacing and timing. FinalizeCluster lays
 * out a rows-by-columns grid centred on the cluster's position and sends each invader in from
 * radius 15. Update then shifts every grid slot 1.25 units along moveDir each time the delay runs
 * out. Invaders whose slot crosses the field edge are removed without points, and each step plays
 * one of two alternating sounds panned by the first slot's x.
 */
using UnityEngine;

public class EnemyClusterInvaderBox : EnemyCluster {
    float moveDelay = 1;

    EnemyInvader[] enemyList;
    Vector2[] targetPositions;
    float invadersMax;

    // Movement Vars
    float moveDir;
    float moveDifficulty;
    int rows;
    int columns;
    /// <summary>
    /// When positive, this is a fixed interval between steps and keeps the move step at 0.1;
    /// otherwise both scale with difficulty.
    /// </summary>
    float forceMoveDelay = -1;
    float spacing = 1;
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

    public void InitCluster(float moveDirection, int rows, int columns, float forceMoveDelay = -1f, float moveWaitDelay = 1, bool isVertical = false, bool flipInvaders = false, float spacing = 1) {
        moveDir = moveDirection;
        this.rows = rows;
        this.columns = columns;
        this.forceMoveDelay = forceMoveDelay;
        this.moveDelay = moveWaitDelay;
        this.spacing = spacing;
        this.flipInvaders = flipInvaders;
        this.isVertical = isVertical;

        // A forced delay above 99 makes the first step wait 10000, holding the block in place.
        if(forceMoveDelay > 99) {
            this.moveDelay = 10000;
        }
    }

    public override void FinalizeCluster() {
        enemyList = new EnemyInvader[Enemies.Count];
        targetPositions = new Vector2[Enemies.Count];

        invadersMax = Enemies.Count;

        // Centres the grid on the cluster. For example, with 3 columns, 2 rows, spacing 1 and
        // position (0, 0), the first slot is (-1, -0.5).
        float startX = transform.position.x - (((float)columns - 1) / 2f * spacing);
        float startY = transform.position.y - (((float)rows - 1) / 2f * spacing);

        Vector2 startPos = new Vector2(startX, startY);

        // Slots are filled column by column, so slot index = column·rows + row. This expects
        // Enemies.Count to equal rows·columns.
        int index = 0;
        for (int i = 0; i < columns; i++) {
            for (int j = 0; j < rows; j++) {
                targetPositions[index] = startPos + new Vector2(i * spacing, j * spacing);
                index++;
            }
        }

        for (int i = 0; i < enemyList.Length; i++) {
            enemyList[i] = Enemies[i] as EnemyInvader;

            // Each invader starts 15 units from the world origin, in the direction of its slot.
            float ang = Geom.DegAngle(Vector2.zero, targetPositions[i]);
            Vector2 start = Geom.ToVectorDeg(15, ang);

            enemyList[i].transform.position = start;
            enemyList[i].SetPos(start);
            enemyList[i].SetTargetPos(targetPositions[i]);
        }

        foreach (EnemyInvader e in enemyList) {
            e.SetFlip(flipInvaders);
            e.isVertical = isVertical;
        }
    }

    void Update() {
        float gameSpeed = manager.tg;

        moveDelay -= Time.deltaTime * gameSpeed;

        if (moveDelay <= 0) {
            float moveSp = 0.1f;

            // compute new position with direction offset and move direction

            if (forceMoveDelay > 0) {
                moveDelay = forceMoveDelay;
            } else {
                moveDifficulty.Step(0.05f, 1);

                // Same difficulty rule as the other invader cluster: the larger of the step-based
                // difficulty and the share of invaders lost.
                float difficulty = Mathf.Max(1 - Enemies.Count / invadersMax, moveDifficulty);

                moveDelay = 0.75f + -0.50f * difficulty;

                moveSp = 0.10f + 0.15f * difficulty;
            }

            for (int i = 0; i < targetPositions.Length; i++) {
                Vector2 previousPos = targetPositions[i];

                // Every slot advances, even for removed invaders, so the grid keeps its shape.
                targetPositions[i] += Geom.ToVectorDeg(1.25f, moveDir);

                if (enemyList[i] != null) {
                    // A slot is cleared only on the step it crosses x = ±14 or y = ±10.
                    bool isHorizontalOOB = (previousPos.x < 14 && targetPositions[i].x >= 14) || (previousPos.x > -14 && targetPositions[i].x <= -14);
                    bool isVerticalOOB = (previousPos.y < 10 && targetPositions[i].y >= 10) || (previousPos.y > -10 && targetPositions[i].y <= -10);

                    if (isHorizontalOOB || isVerticalOOB) {
                        ClearEnemy(i);
                    } else {
                        enemyList[i].SetTargetPos(targetPositions[i]);
                        enemyList[i].SetMoveStep(moveSp);
                    }
                }
            }

            // The first slot's x divided by 10, clamped to -1..1, pans the step sound.
            float pan = Mathf.Clamp(targetPositions[0].x / 10, -1, 1);

            flipflopSFX = !flipflopSFX;

            if(flipflopSFX == true) {
                manager.sfx.PlayEnemyAttackA(sfxMoveSideA, 1, 1, pan);
            }else {
                manager.sfx.PlayEnemyAttackA(sfxMoveSideB, 1, 1, pan);
            }
        }
    }

    void ClearEnemy(int index) {
        enemyList[index].NoPoints = true;
        enemyList[index].DestroyEnemy();
    }
}
