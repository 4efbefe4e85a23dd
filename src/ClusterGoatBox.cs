/*
 * Arranges a grid of goats around a center set off from the cluster's position by boxLength along
 * boxDirection, plus an extra spawn length that eases from 2 to 0 so the box slides in.
 * InitCluster supplies the grid and FinalizeCluster copies Enemies into the attack list.
 * PrepAttack arms a delay after which goats leave the grid, one random goat, one row or one column
 * at a time, repeating every attackInterval while the attack list still holds goats. Goats that
 * are attacking or grabbed are no longer positioned by the grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClusterGoatBox : EnemyCluster {
  GoatAttackType attackType;

  Vector2 pos;

  EnemyGoat[,] enemyList;
  List<EnemyBase> enemyAttackList;
  int columns;
  int rows;

  [HideInInspector] public Vector2 spacing;
  [HideInInspector] public float boxDirection;
  [HideInInspector] public float boxLength;
  float boxSpawnLength = 2f;
  Vector2 boxOffset;

  float attackDirection;
  float attackDelay;
  float attackInterval;
  int attackRow;
  int pitchIndex;

  void Awake() {
    pos = transform.position;
    boxOffset = new Vector2(0f, 0.25f);
  }

  void Update() {
    boxSpawnLength = boxSpawnLength.EaseTowards(0.1f * manager.tStep, 0);

    Vector2 centerOffset = Geom.ToVectorDeg(boxLength + boxSpawnLength, boxDirection) + boxOffset;

    // Centers the grid. For example, with 3 columns at spacing 1 the offsets are -1, 0 and 1.
    float startX = pos.x + centerOffset.x - (columns - 1) / 2f * spacing.x;
    float startY = pos.y + centerOffset.y - (rows - 1) / 2f * spacing.y;

    for (int _x = 0; _x < columns; _x++) {
      for (int _y = 0; _y < rows; _y++) {
        EnemyGoat enemy = enemyList[_x, _y];
        if (enemy != null && !enemy.isAttack && !enemy.isGrabbed) {
          float x = startX + _x * spacing.x;
          float y = startY + _y * spacing.y;

          Vector2 p = new Vector2(x, y);
          enemyList[_x, _y].SetPos(p);
        }
      }
    }

    if (attackDelay > 0) {
      attackDelay -= manager.deltatime;
      if (attackDelay <= 0) {
        if (enemyAttackList.Count > 0) {
          if (attackType == GoatAttackType.Randomize) {
            // Randomize mode always removes the picked goat, even a grabbed one, so the list keeps
            // shrinking. Each attack's pitch rises by 3%.
            EnemyBase randEnemy = enemyAttackList.RandomItem<EnemyBase>();
            if (!randEnemy.isGrabbed) {
              // Pitch rises by 3% per attack. For example, the fifth pick (pitchIndex 4) plays at
              // 1.12.
              randEnemy.GetComponent<EnemyGoat>().StartAttack(attackDirection, 1 + 0.03f * pitchIndex);
            }
            enemyAttackList.Remove(randEnemy);
            pitchIndex++;

            if (enemyAttackList.Count > 0) attackDelay = attackInterval;
          }

          if (attackType == GoatAttackType.Row) { // Required to be square.
            // attackRow counts rows here and columns in Column mode. Grabbed goats stay in the
            // list, so the delay restarts while any remain.
            if (attackRow < rows) {
              for (int _x = 0; _x < columns; _x++) {
                EnemyGoat enemy = enemyList[_x, attackRow];
                if (enemy != null && !enemy.isGrabbed) {
	                enemy.StartAttack(attackDirection, 1f);
                  enemyAttackList.Remove(enemy);
                }
              }
            }
            attackRow++;

            if (enemyAttackList.Count > 0) attackDelay = attackInterval;
          }

          if (attackType == GoatAttackType.Column) {
            if (attackRow < columns) {
              for (int _y = 0; _y < rows; _y++) {
                EnemyGoat enemy = enemyList[attackRow, _y];
                if (enemy != null && !enemy.isGrabbed) {
	                enemy.StartAttack(attackDirection, 1f);
                  enemyAttackList.Remove(enemy);
                }
              }
            }
            attackRow++;

            if (enemyAttackList.Count > 0) attackDelay = attackInterval;
          }

        }
      }
    }

    transform.position = (Vector3)pos;
  }

  public override void RemoveEnemy(EnemyBase enemy) {
    // Keeps the attack list in step, so removed goats are never picked to attack.
    if (enemyAttackList.Contains(enemy)) {
      enemyAttackList.Remove(enemy);
    }
    base.RemoveEnemy(enemy);
  }

  public void PrepAttack(GoatAttackType attackType, float attackDirection, float attackDelay, float attackInterval) {
    this.attackType = attackType;
    this.attackDirection = attackDirection;
    this.attackDelay = attackDelay;
    this.attackInterval = attackInterval;
  }

  public void InitCluster(EnemyGoat[,] enemies, Vector2 spacing, float length, float dir) {
    enemyList = enemies;
    columns = enemyList.GetLength(0);
    rows = enemyList.GetLength(1);
    this.spacing = spacing;
    boxLength = length;
    boxDirection = dir;

    // On the left side both spacing components are negated, which mirrors the grid so index 0 sits
    // on the opposite corner.
    if (pos.x < 0) {
      this.spacing.x = -this.spacing.x;
      this.spacing.y = -this.spacing.y;
    }
  }

  public override void FinalizeCluster() {
    enemyAttackList = new List<EnemyBase>();
    enemyAttackList.AddRange(Enemies);
  }
}
