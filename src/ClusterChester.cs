/*
 * Moves the single Chester registered with RegisterChester along one of several paths, chosen by
 * SetChesterType and set up by the matching Init method. Each frame Update adds a bob offset and
 * routes the position through SetChesterPos, which does nothing while the Chester is grabbed. Most
 * patterns step an action counter through an entry phase, a timed or eased wait and an exit phase,
 * then call DoGone to remove both objects. The Circle and Secret patterns share moveStep with
 * Chester, which speeds it on hits, and the Secret orbit also scales by the Chester's evadeFactor.
 */
using System;
using UnityEngine;

public class ClusterChester : EnemyCluster {
  public ChesterType chesterType { get; private set; }
  private Chester chester;

  Vector2 pos;
  Vector2 posOrig;
  Vector2 posTarget;
  float length = 5f;
  float targetLength = 7.5f;

  float moveFactor;
  /// <summary>
  /// The orbit speed in revolutions per time step. Chester's Collide raises it, and UpdateCircle
  /// and UpdateSecret step it back with limit 0.0015.
  /// </summary>
  public float moveStep;
  int action;
  float actionDelay;
  bool reverse;

  float bobFactor;

  Vector2 bobOffset;

  void Awake() {
    bobFactor = NumExtensions.Random(2f);
  }

  void Update() {
    // Don't move at all if picked up!
    if (chester.isGrabbed) return;

    // The random starting phase keeps Chesters from bobbing in unison. The x bob runs at twice the
    // y rate, with amplitudes scaled by 0.10 and 0.20.
    bobFactor += 0.015f * manager.tStep;
    bobOffset.x = 0.05f - 0.10f * Tween.EaseInOut(bobFactor * 2 + 0.5f);
    bobOffset.y = 0.1f - 0.2f * Tween.EaseInOut(bobFactor);

    switch (chesterType) {
      case ChesterType.None: UpdateNormal(); break;
      case ChesterType.LoopDuLoop: UpdateLoopDuLoop(); break;
      case ChesterType.Vertical: UpdateVertical(); break;
      case ChesterType.Circle: UpdateCircle(); break;
      case ChesterType.InvaderSquare: UpdateInvaderSquare(); break;
      case ChesterType.Secret: UpdateSecret(); break;
    }
  }

  public void InitSecret() {
    // The Secret orbit holds for 14 units before widening out.
    actionDelay = 15 - 1;
    action = 0;
    length = 15f;
    targetLength = 7.5f;
    moveFactor = NumExtensions.Random(1f);
    moveStep = 0.0015f;
  }

  public void SetChesterType(ChesterType chestertype, bool reverse = false) {
    chesterType = chestertype;
    this.reverse = reverse;
    // Records the spawn position. InitInvaderSquare reads reverse, so this must be called first.
    posOrig = transform.position;
  }

  public void InitLoopDuLoop(float length, float vanishDelay = 0f) {
    actionDelay = vanishDelay;
    this.length = length;
  }

  public void InitVertical(Vector2 pos, float vanishDelay = 1f) {
    actionDelay = vanishDelay;
    posOrig = pos;
    // The Chester faces according to which side of x = 0 its column lies on.
    chester.Flip(pos.x > 0);
  }

  public void InitCircle(float targetLength = 7.5f, float vanishDelay = 15f, bool reverse = false) {
    action = 0;
    actionDelay = vanishDelay;
    length = 15f;
    this.targetLength = targetLength;
    moveFactor = NumExtensions.Random(1f);
    moveStep = 0.0015f;
  }

  public void InitInvaderSquare() {
    // The path runs (-4,15), (-4,4), (-4,-4), (4,-4), (4,4), (-4,4), (-15,4). Reverse negates each
    // point, and every leg after the entry waits 1 unit.
    pos = new Vector2(-4f, 15f);
    posTarget = new Vector2(-4f, 4f);

    if (reverse) {
      posTarget = new Vector2(4f, -4f);
      pos = new Vector2(4f, -15f);
    }

    SetChesterPos(pos);
    transform.position = pos;
    actionDelay = 1f;
    action = 0;
  }

  void UpdateNormal() {
    SetChesterPos(pos);
  }

  void UpdateLoopDuLoop() {
    float tStep = manager.tStep;

    if (action == 0) {
      // Swing in from the right side.
      moveFactor.Step(0.005f * manager.tStep, 1f);
      float factor = moveFactor.FindMidFactor(0f, 0.35f);
      // The center slides from x = 12 to 0 while moveFactor goes from 0 to 0.35. The Chester
      // swings from 270 to 90 degrees at radius length around it.
      pos = new Vector2(12 - 12 * Tween.EaseOut(factor), 0);

      float angle = 270 - 180 * Tween.EaseOut(moveFactor);
      if (reverse) {
        pos.x = -pos.x;
        angle = 270 + 180 * Tween.EaseOut(moveFactor);
      }
      SetChesterPos(pos + Geom.ToVectorDeg(length, angle));

      // The exit countdown begins only once the swing is 97.5% done.
      if (moveFactor >= 0.975f) {
        actionDelay -= manager.deltatime;
        if (actionDelay <= 0) {
          action = 1;
          moveFactor = 0;
        }
      }
    }

    if (action == 1) {
      // Swing out to the left side.
      moveFactor += 0.0075f * tStep;
      float factor = moveFactor.FindMidFactor(0.5f, 1f);
      // The center leaves toward x = -12 from moveFactor 0.5 onward, while the angle continues
      // from 90 down to -90.
      pos = new Vector2(-12 * Tween.EaseIn(factor), 0);

      float angle = 90 - 180 * Tween.EaseIn(moveFactor);
      if (reverse) {
        pos.x = -pos.x;
        angle = 90 + 180 * Tween.EaseIn(moveFactor);
      }

      SetChesterPos(pos + Geom.ToVectorDeg(length, angle));

      if (moveFactor >= 1f) {
        DoGone();
        return;
      }
    }

    // The cluster object follows the path center, not the Chester itself.
    transform.position = (Vector3)pos;
  }

  void UpdateCircle() {
    if (action == 0) {
      length.Ease(0.05f * manager.tStep, targetLength);

      // While counting down, the radius eases in from 15 toward targetLength. After that it eases
      // back toward 15, and the Chester leaves at 14 instead of waiting for the ease to reach 15.
      actionDelay.Countdown(manager.tg);
      if (actionDelay <= 0) {
        action = 1;
      }
    }

    if (action == 1) {
      length.Ease(0.05f * manager.tStep, 15f);
      if (length >= 14f) {
        DoGone();
        return;
      }
    }

    // One revolution per unit of moveFactor, which takes about 667 frames at moveStep 0.0015 and
    // tStep 1.
    moveFactor += moveStep * manager.tStep;
    moveStep.Step(0.0000250f * manager.tStep, 0.0015f);

    if (reverse) {
      pos = Geom.ToVectorDeg(length, moveFactor * 360);
    }
    else {
      pos = Geom.ToVectorDeg(length, -moveFactor * 360);
    }

    // Squish ellipsically.
    pos.y = pos.y * 0.65f;

    SetChesterPos(pos);
    transform.position = (Vector3)pos;
  }

  void UpdateVertical() {
    if (action == 0) {
      // Slide up.
      moveFactor.Step(0.015f, 1f);
      // The Chester enters from 4 above posOrig (4 below if reversed), waits out actionDelay, then
      // drops 12 along the same direction before leaving.
      float distY = 4 - 4 * Tween.EaseOut(moveFactor);
      if (reverse) distY = -distY;

      pos = posOrig + new Vector2(0, distY);

      if (moveFactor >= 1f) action = 1;
    }

    if (action == 1) {
      // Wait.
      if (actionDelay.Countdown(manager.tg)) {
        action = 2;
        moveFactor = 0;
      }
    }

    if (action == 2) {
      // Slide down.
      moveFactor.Step(0.01f, 1f);
      float distY = -12 * Tween.EaseIn(moveFactor);
      if (reverse) distY = -distY;

      pos = posOrig + new Vector2(0, distY);

      if (moveFactor >= 1f) {
        DoGone();
        return;
      }
    }

    SetChesterPos(pos);
    transform.position = (Vector3)pos;
  }

  void UpdateInvaderSquare() {
    // Each stage waits 1 unit and then retargets the next corner. Stage 5 ends the pattern.
    if (action == 0 && actionDelay.Countdown(manager.tg)) {
      posTarget = new Vector2(-4f, -4f);

      if (reverse) {
        posTarget = new Vector2(4f, 4f);
      }

      actionDelay = 1f;
      action = 1;
    }

    if (action == 1 && actionDelay.Countdown(manager.tg)) {
      posTarget = new Vector2(4f, -4f);

      if (reverse) {
        posTarget = new Vector2(-4f, 4f);
      }
      actionDelay = 1f;
      action = 2;
    }

    if (action == 2 && actionDelay.Countdown(manager.tg)) {
      posTarget = new Vector2(4f, 4f);

      if (reverse) {
        posTarget = new Vector2(-4f, -4f);
      }

      actionDelay = 1f;
      action = 3;
    }

    if (action == 3 && actionDelay.Countdown(manager.tg)) {
      posTarget = new Vector2(-4f, 4f);

      if (reverse) {
        posTarget = new Vector2(4f, -4f);
      }

      actionDelay = 1f;
      action = 4;
    }

    if (action == 4 && actionDelay.Countdown(manager.tg)) {
      posTarget = new Vector2(-15f, 4f);

      if (reverse) {
        posTarget = new Vector2(15f, -4f);
      }

      actionDelay = 1f;
      action = 5;
    }

    if (action == 5 && actionDelay.Countdown(manager.tg)) {
      DoGone();
    }

    // The position eases toward the target and stops within 0.01.
    if (Geom.DistanceTo(pos, posTarget) > 0.01f) {
      pos = pos.EaseTowards(0.1f * manager.tStep, posTarget);
    }

    SetChesterPos(pos);
    transform.position = (Vector3)pos;
  }

  public void RegisterChester(Chester chester) {
    this.chester = chester;
  }

  public void SetChesterPos(Vector2 p) {
    // Don't move at all if picked up!
    if (chester.isGrabbed) return;
    chester.SetPos(p + bobOffset);
  }

  void DoGone() {
    // A Chester that leaves by itself gives no points. It is removed from the cluster before both
    // objects are destroyed.
    chester.NoPoints = true;
    RemoveEnemy(chester);
    chester.DestroyEnemy();
    Destroy(gameObject);
  }

  public override void FinalizeCluster() {
    if (chesterType == ChesterType.None) {
      // A stationary Chester stays at the cluster's position and faces toward x = 0.
      pos = transform.position;
      SetChesterPos(transform.position);
      chester.Flip(pos.x > 0f);
    }
    base.FinalizeCluster();
  }

  void UpdateSecret() {
    if (action == 0) {
      length.Ease(0.05f * manager.tStep, targetLength);

      actionDelay.Countdown(manager.tg);
      if (actionDelay <= 0) {
        action = 1;
        chester.CancelSpell();
      }
    }

    if (action == 1) {
      // The secret exit widens toward 21 and vanishes at 20, further out than Circle's 15 and 14.
      length.Ease(0.035f * manager.tStep, 15f + 6f);
      if (length >= 20f) {
        DoGone();
        return;
      }
    }

    // The evade factor, which is 1 at rest and up to 3.5 after hits, multiplies the orbit speed.
    moveFactor += moveStep * chester.evadeFactor * manager.tStep;
    moveStep.Step(0.0000250f * manager.tStep, 0.0015f);

    if (reverse) {
      pos = Geom.ToVectorDeg(length, moveFactor * 360);
    }
    else {
      pos = Geom.ToVectorDeg(length, -moveFactor * 360);
    }

    // Squish ellipsically.
    pos.y = pos.y * 0.65f;

    SetChesterPos(pos);
    transform.position = (Vector3)pos;
  }
}
