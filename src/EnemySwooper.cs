/*
 * Drives a sawblade enemy that sweeps back and forth along one of several paths, picked by
 * whichever Init or Prep method was called. Each of those methods stores its geometry in shared
 * fields and points the updatestate delegate at a matching routine. Update invokes that routine
 * every frame, then sets the animation speed and calls the base update. Most routines share one
 * cycle through SwoopState: Idle counts delay down, StartSaw winds up for half a second, and Swoop
 * advances swoopFactor from 0 to 1 while moving pos, then idles again for 1.5 seconds. Attack
 * shortens the current countdown, and a deflected bullet in OnTriggerEnter2D defeats the enemy.
 */
using UnityEngine;

using static Manager;

/// <summary>
/// An Init or Prep call must come before the first Update. updatestate starts null, and invoking a
/// null delegate throws.
/// </summary>
public class EnemySwooper : EnemyBase
{
    /// <summary>
    /// Current phase. Every mode starts in Idle; only the stone and scan modes use DeSpawn.
    /// </summary>
    private SwoopState state = SwoopState.Idle;
    /// <summary>
    /// Per-frame movement routine, chosen by the last Init or Prep call.
    /// </summary>
    private UpdateState updatestate;
    /// <summary>
    /// Progress of the current swoop, normally 0 to 1; the conveyor mode runs it from 0 to 2 and
    /// wraps. It is serialized, so PrepLine and PrepScan read its inspector value for the first
    /// placement.
    /// </summary>
    [SerializeField] float swoopFactor = 0f;
    /// <summary>
    /// Countdown in seconds. Init and PrepBossStone convert frames at 60 per second, so the default
    /// of 120 gives 2 seconds.
    /// </summary>
    private float delay;
    /// <summary>
    /// Direction of the next swoop. Most modes flip it at the end of each swoop; the ring and
    /// circle modes flip it at the end of the wind-up.
    /// </summary>
    private bool reverse;
    /// <summary>
    /// Angle in degrees. In the swing and pendulum modes it is measured from straight up, with sin
    /// giving x and cos giving y. In the stone and axe modes it is fed to Geom.ToVectorDeg.
    /// </summary>
    private float swingAngle;

    /// <summary>
    /// Anchor of the swing circle: the pivot sits 2.75 units above it and the radius is 3.
    /// </summary>
    public GameObject dodgespot;

    private BossStone stone;
    private Vector2 lineOrigin;
    /// <summary>
    /// lineLength and lineDirection mean different things per mode: half-length and angle of a
    /// line, ring radius and rotation, pendulum arm, or axe head offset.
    /// </summary>
    private float lineLength;
    private float lineDirection;
    /// <summary>
    /// Value that lineLength or length eases toward: the stone orbit radius, the pendulum arm or
    /// the axe head offset.
    /// </summary>
    private float targetLength;
    /// <summary>
    /// Current stone orbit radius, or the axe arm length from origin to spawn point.
    /// </summary>
    private float length;
    private int swoops;
    /// <summary>
    /// Scan drift per step, or the stone's outward speed while despawning. PrepBossStone leaves it
    /// at its default, so the stone starts from 0.
    /// </summary>
    private float moveSpeed;
    private float moveDir;
    private float directionOffset;
    private Vector2 centerPos;
    /// <summary>
    /// Only Init assigns this. The other modes add it in, but it stays zero unless Init ran first.
    /// </summary>
    private Vector2 offset;
    /// <summary>
    /// Full lateral width of the ring, circle and scan swoops, which span plus and minus half of
    /// it. In the conveyor mode it is the swoop radius.
    /// </summary>
    private float swoopLength;
    /// <summary>
    /// Degrees per step of ring and circle rotation, or the stone's angular speed.
    /// </summary>
    private float swingSpeed;
    /// <summary>
    /// Stone mode: true adds swingSpeed to the angle each step, false subtracts it.
    /// </summary>
    private bool swoopUpside;

    [SerializeField] AudioClip sfxSpawn;
    [SerializeField] AudioClip sfxAttack;
    /// <summary>
    /// In line mode, true spawns without the 45 degree angle offset. In circle mode it selects the
    /// 0.85 vertical squash instead of 0.65.
    /// </summary>
    private bool sqrunge;

    public override void Start()
    {
        base.Start();
        anim.Play("swooper_appear");
    }

    /// <summary>
    /// Sets up the swing mode. swingAngle starts at 270 when reverse and -270 otherwise; there sin
    /// is -1 or 1 and cos is 0, so the spawn point is the pivot shifted 3 left or right. For
    /// example, a dodgespot at (0,0) with zero offset and reverse false gives (3, 2.75). These
    /// angles match what UpdateSwingSwooper computes at the start of a swoop when the hop value
    /// reads 0.
    /// </summary>
    public void Init(GameObject dodgespot, float x, float y, float swoopdelay = 120f, bool reverse = false)
    {
        updatestate = UpdateSwingSwooper;
        this.dodgespot = dodgespot;
        offset = new Vector2(x, y);
        this.delay = swoopdelay / 60f;
        this.reverse = reverse;
        swingAngle = (reverse) ? 360 - 90f : -360 + 90f;
        render.flipX = (reverse) ? false : true;
        // Marked as already spawned, so Idle begins its countdown on the first frame.
        spawnFactor = 1f;

        // Without a dodgespot, pos and the transform keep their current values.
        if (dodgespot != null)
        {
            float angle = swingAngle * Mathf.Deg2Rad;
            float x2 = dodgespot.transform.position.x + 3f * Mathf.Sin(angle);
            float y2 = dodgespot.transform.position.y + 2.75f + 3f * Mathf.Cos(angle);
            pos = new Vector2(x2, y2) + offset;
            transform.position = pos;
            Manager.SparkFX(pos);
        }

        transform.localScale = new Vector3(0, 0, 1);
        bounce.SetBounce(BounceType.Soft);
        Flash(7);
    }

    /// <summary>
    /// Sets up the stone mode. The enemy orbits its position at the time of this call, so it must
    /// already be placed. The orbit radius grows from 0 to length as spawnFactor rises. The angle
    /// starts at 0, or 180 when reverse, and directionOffset rotates the whole orbit.
    /// </summary>
    public void PrepBossStone(BossStone stone, float swoopdelay = 120f, float length = 5.5f, float directionOffset = 0f, bool reverse = false, bool swoopUpside = false)
    {
        updatestate = UpdateStoneSwooper;
        this.stone = stone;
        NoPoints = true;
        this.targetLength = length;
        centerPos = transform.position;
        pos = centerPos;
        delay = swoopdelay / 60f;
        this.reverse = reverse;
        this.directionOffset = directionOffset;
        this.swoopUpside = swoopUpside;
        swingAngle = (reverse) ? 180 : 0;
        render.flipX = (reverse) ? false : true;
        // UpdateStoneSwooper raises this to grow the orbit radius.
        spawnFactor = 0f;
        Manager.SparkFX(pos);
        transform.localScale = new Vector3(0, 0, 1);
        bounce.SetBounce(BounceType.Soft);
        Flash(7);
    }

    /// <summary>
    /// Sets up the line mode: sliding along a line of half-length lineLength through origin, at
    /// angle lineDirection. The start point is 2 units further out and, unless spawnStraight,
    /// turned by 45 degrees; UpdateLineSwooper eases both back to zero. For example, with
    /// lineLength 4, reverse false and a hop value of 0, the point sits 6 units from origin at
    /// lineDirection + 45.
    /// </summary>
    public void PrepLine(
        Vector2 origin,
        float lineLength,
        float lineDirection,
        bool reverse,
        bool spawnStraight
    )
    {
        this.lineOrigin = origin;
        this.lineLength = lineLength;
        this.lineDirection = lineDirection;
        this.reverse = reverse;
        sqrunge = spawnStraight;
        updatestate = UpdateLineSwooper;
        
        // Initial Position
        spawnFactor = 0f;
        float spawnPos = 2f;
        float spawnAngleOffset = 45f;

        if (spawnStraight) spawnAngleOffset = 0f;
		
		float finalAngle = lineDirection + spawnAngleOffset;
        // Not reversed, x runs from +lineLength toward -lineLength as the hop value goes from 0 to
        // 1. Reversed, it runs the other way.
        if (!reverse)
        {
            // Going right
            float x = lineLength - lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y;
            pos = offset + lineOrigin + Geom.ToVectorDeg(x + spawnPos, finalAngle);
        }
        else
        {
            // Going left
            float x = (-lineLength) + (lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y);
            pos = offset + lineOrigin + Geom.ToVectorDeg(x + spawnPos, finalAngle);
        }

        transform.position = pos;
        Manager.SparkFX(pos);
		spawnFactor = 0f;
	}

    /// <summary>
    /// Sets up the scan mode. centerPos drifts along moveDir every step, and the enemy sits on the
    /// perpendicular line at moveDir + 90, between minus and plus half of swoopLength. attackDelay
    /// is taken in seconds as given. reverse is not assigned here and keeps its earlier value. Only
    /// pos is set; the transform is not moved.
    /// </summary>
    public void PrepScan(
        Vector2 centerPos,
        float moveSpeed,
        float moveDir,
        float swoopLength,
        float attackDelay
        )
    {
        this.centerPos = centerPos;
        this.moveSpeed = moveSpeed;
        this.moveDir = moveDir;
        delay = attackDelay;
        this.swoopLength = swoopLength;
        spawnFactor = 0f;
        updatestate = UpdateScanSwooper;

        // Initial Position
        float x = 0;
        
        if (reverse)
        {
            // Going right
            x = swoopLength / 2f - swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y;
        }
        else
        {
            // Going left
            x = (-(swoopLength / 2f)) + (swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y);
        }
        pos = offset + centerPos + Geom.ToVectorDeg(x, moveDir + 90f);
    }

    /// <summary>
    /// Places a conveyor enemy at a given phase. swoopFactor here is a point in the 0 to 2 cycle of
    /// UpdateConveyorSwooper. For example, a phase of 0.5 falls in the 0.25 to 0.75 stretch, so y
    /// is -swoopRadius and, with the default 1.5, the enemy starts 1.5 below its centre point.
    /// </summary>
    public void PrepConveyor(
        Vector2 origin,
        float lineLength,
        float lineDirection,
        float swoopFactor,
        float swoopRadius = 1.5f
    )
    {
        lineOrigin = origin;
        this.lineLength = lineLength;
        this.lineDirection = lineDirection;
        this.swoopFactor = swoopFactor;
        updatestate = UpdateConveyorSwooper;
        // The conveyor scales its speed by spawnFactor, so it starts at rest.
        spawnFactor = 0f;
        swoopLength = swoopRadius;

        // Initial Position

        float x = lineLength - (lineLength * 2f * Tween.EaseInOut(swoopFactor));
        Vector2 center = lineOrigin + Geom.ToVectorDeg(x, lineDirection);
        float y = swoopRadius;
        float f = swoopFactor;

        // Same piecewise lateral curve that UpdateConveyorSwooper uses; the phases are listed
        // there.
        if (f > 1.75f || f < 0.25f)
        {
            if (f > 1.75f)
            {
                float sfac = NumExtensions.FindMidFactor(f, 1.75f, 2f);
                y = swoopRadius - swoopRadius * Tween.EaseIn(sfac);
            }
            else
            {
                float sfac = NumExtensions.FindMidFactor(f, 0f, 0.25f);
                y = -swoopRadius * Tween.EaseOut(sfac);
            }
        }
        else
        {
            if (f < 0.75f)
            {
                y = -swoopRadius;
            }
            else if (f < 1.25f)
            {
                float sfac = NumExtensions.FindMidFactor(f, 0.75f, 1.25f);
                y = (-swoopRadius) + (swoopRadius * 2f * Tween.EaseInOut(sfac));
            }
            else
            {
                y = swoopRadius;
            }
        }

        pos = center + new Vector2(0, y);
        transform.position = pos;
        Manager.SparkFX(pos);
    }

    /// <summary>
    /// Free mode keeps whatever pos the enemy already has and waits attackDelay seconds. The swoop
    /// line is fixed only when the wind-up ends. Unlike most modes, its Idle does not wait for
    /// spawnFactor.
    /// </summary>
    public void PrepFreeSwooper(float attackDelay)
    {
        updatestate = UpdateFreeSwooper;
        delay = attackDelay;
        bounce.SetBounce(BounceType.Soft);
        Flash(7);
    }

    /// <summary>
    /// Ring mode circles centerPos at radius linelength. The rotation advances by rotateSpeed
    /// degrees per step, and each swoop moves the enemy in and out along the radius by up to half
    /// of swoopLength. swoopFactor starts at 1, so the radial offset rests at the end of a swoop.
    /// delay is not set; on a fresh instance it is 0, so the first Idle frame begins the wind-up.
    /// </summary>
    public void PrepRingSwooper(
        Vector2 centerPos,
        float linelength,
        float swoopLength,
        float rotation,
        float rotateSpeed
        )
    {
        this.centerPos = centerPos;
        this.swoopLength = swoopLength;
        this.lineLength = linelength;
        lineDirection = rotation;
        this.swingSpeed = rotateSpeed;
        swoopFactor = 1f;
        updatestate = UpdateRingSwooper;
    }

    
    /// <summary>
    /// Like the ring mode but with no base radius: each swoop carries the enemy across centerPos
    /// from one side to the other while the line keeps rotating. sqrunge picks how much the y
    /// coordinate is flattened.
    /// </summary>
    public void PrepCircleSwooper(
        Vector2 centerPos,
        float swoopLength,
        float rotation,
        float rotateSpeed,
        bool sqrunge
        )
    {
        this.centerPos = centerPos;
        this.swoopLength = swoopLength;
        lineDirection = rotation;
        this.swingSpeed = rotateSpeed;
        swoopFactor = 1f;
        this.sqrunge = sqrunge;
        updatestate = UpdateCircleSwooper;
    }

    /// <summary>
    /// Pendulum mode hangs the enemy on an arm of length radius from a point on the swing circle.
    /// The arm starts 0.5 longer and UpdatePendulum eases it in. The dodgespot parameter is used
    /// only for this placement; UpdatePendulum reads the dodgespot field, which this method does
    /// not assign. swingAngle is read as it stands: on a fresh instance it is 0, and the pivot is
    /// 5.75 above the dodgespot.
    /// </summary>
    public void PrepPendulum(GameObject dodgespot, float radius, float angleOffset)
    {
        updatestate = UpdatePendulum;
        this.lineLength = radius + 0.5f;
        targetLength = radius;
        this.lineDirection = angleOffset;
        if (dodgespot != null)
        {
            float angle = swingAngle * Mathf.Deg2Rad;
            float x = dodgespot.transform.position.x + 3f * Mathf.Sin(angle);
            float y = dodgespot.transform.position.y + 2.75f + 3f * Mathf.Cos(angle);
            pos = new Vector2(x, y) + Geom.ToVectorDeg(lineLength, lineDirection);
            transform.position = pos;
            Manager.SparkFX(pos);
        }
    }

    /// <summary>
    /// Axe mode swings the enemy once around origin after a 2 second delay, then destroys it. The
    /// arm runs between origin and spawnPos, and its angle and distance are stored in moveDir and
    /// length. A head offset at radiusDir, easing from 1.25 to 0.75, is added on top. swingAngle is
    /// the total sweep in degrees.
    /// </summary>
    public void PrepAxe(Vector2 spawnPos, Vector2 origin, float radiusDir, float swingAngle)
    {
        updatestate = UpdateAxe;
        delay = 2f;
        this.lineOrigin = origin;
        this.lineLength = 1.25f;
        this.targetLength = 0.75f;
        this.swingAngle = swingAngle;
        this.lineDirection = radiusDir;
        
        pos = spawnPos + Geom.ToVectorDeg(lineLength, lineDirection);
        transform.position = pos;
        Manager.SparkFX(pos);
        moveDir = Geom.DegAngle(origin, spawnPos);
        length = Geom.Distance(origin, spawnPos);
        spawnFactor = 1f;
        transform.localScale = new Vector3(0, 0, 1);
        bounce.SetBounce(BounceType.Soft);
        Flash(7);
    }

    /// <summary>
    /// The mode routine runs first, so the animator speed uses this frame's animspeed, multiplied
    /// by tg.
    /// </summary>
    public override void Update()
    {
        updatestate();
        anim.speed = animspeed * tg;
        base.Update();
    }

    /// <summary>
    /// Spawn slide, then the shared idle, wind-up and swoop cycle. spawnPos and finalAngle are
    /// locals; once spawning is done they stay 0 and lineDirection, which is what the swoop uses.
    /// </summary>
    private void UpdateLineSwooper()
    {

        if (isGrabbed) return;
        
        // Spawn In
        float spawnPos = 0f;
        float spawnAngleOffset = 0f;

        float finalAngle = lineDirection + spawnAngleOffset;

        // Initial Position
        if (spawnFactor < 1f)
        {
            // At 0.025 per step, spawning takes 40 steps at tStep 1. Over that time spawnPos eases
            // from 2 to 0 and the angle offset from 45 to 0.
            NumExtensions.Step(ref spawnFactor, 0.025f * tStep, 1f);
            spawnPos = 2f - 2f * Tween.EaseOut(spawnFactor);
            spawnAngleOffset = 45f - 45f * Tween.EaseOut(spawnFactor);
            if (sqrunge) spawnAngleOffset = 0f;
            finalAngle = lineDirection + spawnAngleOffset;

            if (!reverse)
            {
                // Going right
                float x = lineLength - lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y;
                pos = offset + lineOrigin + Geom.ToVectorDeg(x + spawnPos, finalAngle);
            }
            else
            {
                // Going left
                float x = (-lineLength) + (lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y);
                pos = offset + lineOrigin + Geom.ToVectorDeg(x + spawnPos, finalAngle);
            }
        }

        switch (state)
        {
            // Counts down only after spawning has finished, then starts a fixed 0.5 second wind-up
            // with the attack sound.
            case SwoopState.Idle:
                if (spawnFactor >= 1f)
                {
                    delay -= Manager.deltatime;
                    if (delay <= 0f)
                    {
                        state = SwoopState.StartSaw;
                        anim.Play("swooper_sawstart");
                        delay = 0.5f;
                        Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                    }
                }
                break;
            case SwoopState.StartSaw:

                // animspeed climbs toward 3 by 0.025 per step. The loop clip takes over once it
                // passes 2, which is 40 steps when starting from 1.
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    // Restarting at 0 with reverse already flipped makes each swoop begin from the
                    // end where the last one stopped.
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;

            case SwoopState.Swoop:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    // At 0.009 per step, a swoop takes 112 steps at tStep 1.
                    swoopFactor += 0.009f * tStep;
                    if (!reverse)
                    {
                        // Going right
                        float x = lineLength - lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y;
                        pos = offset + lineOrigin + Geom.ToVectorDeg(x + spawnPos, finalAngle);
                    }
                    else
                    {
                        // Going left
                        float x = (-lineLength) + (lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y);
                        pos = offset + lineOrigin + Geom.ToVectorDeg(x + spawnPos, finalAngle);
                    }
                    
                    // End of swoop: flip direction so the next swoop comes back, then idle for 1.5
                    // seconds.
                    if (swoopFactor >= 1f)
                    {
                        bounce.BounceHardFast();
                        reverse = !reverse;
                        delay = 1.5f;
                        anim.Play("swooper_sawstop");
                        state = SwoopState.Idle;
                        animspeed = 1f;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Moves the pivot along the same circle as the swing mode, while the enemy hangs off it at
    /// lineDirection. During the later part of each swoop the arm direction keeps turning.
    /// </summary>
    private void UpdatePendulum()
    {
        if (isGrabbed) return;
        // Eases the arm from radius + 0.5 toward radius.
        NumExtensions.Ease(ref lineLength, 0.1f * Manager.tStep, targetLength);
        switch (state)
        {
            case SwoopState.Idle:
                if (spawnFactor >= 1f)
                {
                    delay -= Manager.deltatime;
                    if (delay <= 0f)
                    {
                        state = SwoopState.StartSaw;
                        anim.Play("swooper_sawstart");
                        delay = 0.5f;
                        Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                    }
                }
                break;
            case SwoopState.StartSaw:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;
            case SwoopState.Swoop:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    swoopFactor += 0.009f * tStep;
                    // reverse picks the side. The angle runs from -90 toward -270, or from 90
                    // toward 270, as the hop value goes from 0 to 1, so both paths pass the bottom
                    // of the circle at ±180.
                    if (reverse)
                    {
                        // Right
                        swingAngle = -90f - (180f * Manager.GetBezierHopInPoint(swoopFactor).y);
                    }
                    else
                    {
                        swingAngle = 90f + (180f * Manager.GetBezierHopInPoint(swoopFactor).y);
                    }
                    // From 20 percent of the swoop onward, the arm direction turns by 7.5 degrees
                    // per step times the eased factor. factor * 2 spans 0 to 2 over that stretch.
                    if (swoopFactor >= 0.2f && swoopFactor <= 1f)
                    {
                        // bouncy
                        float factor = NumExtensions.FindMidFactor(swoopFactor, 0.2f, 1f);
                        lineDirection += Tween.EaseOut(factor * 2f) * 7.5f * Manager.tStep;
                    }
                    if (swoopFactor >= 1f)
                    {
                        reverse = !reverse;
                        delay = 1.5f;
                        anim.Play("swooper_sawstop");
                        state = SwoopState.Idle;
                        animspeed = 1f;
                        bounce.BounceHardFast();
                    }
                }
                break;
        }

        // The pivot is recomputed every frame, Idle included, and the cluster is moved to it.
        float rad = swingAngle * Mathf.Deg2Rad;
        float x = dodgespot.transform.position.x + 3f * Mathf.Sin(rad);
        float y = dodgespot.transform.position.y + 2.75f + 3f * Mathf.Cos(rad);
        cluster.transform.position = new Vector3(x, y);

        // Local swoop
        pos = new Vector2(x, y) + Geom.ToVectorDeg(lineLength, lineDirection);
        
    }

    /// <summary>
    /// One swing, then the enemy is destroyed with no points. The arm angle is moveDir plus
    /// swingAngle times the hop value, so at a hop value of 0 the arm points where PrepAxe placed
    /// it.
    /// </summary>
    private void UpdateAxe()
    {
        if (isGrabbed) return;
        NumExtensions.Ease(ref lineLength, 0.1f * Manager.tStep, targetLength);
        switch (state)
        {
            case SwoopState.Idle:
                if (spawnFactor >= 1f)
                {
                    delay -= Manager.deltatime;
                    if (delay <= 0f)
                    {
                        state = SwoopState.StartSaw;
                        anim.Play("swooper_sawstart");
                        delay = 0.5f;
                        Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                    }
                }
                break;
            case SwoopState.StartSaw:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;
            case SwoopState.Swoop:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    // At 0.0075 per step, the swing takes about 134 steps at tStep 1.
                    swoopFactor += 0.0075f * tStep;

                    if (swoopFactor >= 1f)
                    {
                        NoPoints = true;
                        DestroyEnemy();
                    }
                }
                break;
        }

        
        float angle = moveDir + (swingAngle * Manager.GetBezierHopInPoint(swoopFactor).y);
        if (swoopFactor >= 0.2f && swoopFactor <= 1f)
        {
            // bouncy
            float factor = NumExtensions.FindMidFactor(swoopFactor, 0.2f, 1f);
            lineDirection += Tween.EaseOut(factor * 2f) * 7.5f * Manager.tStep;
        }
        Vector2 spot = Geom.ToVectorDeg(length, angle);
        // Local swoop
        pos = lineOrigin + new Vector2(spot.x * 0.85f, spot.y) + Geom.ToVectorDeg(lineLength, lineDirection);
        cluster.transform.position = pos;

    }

    /// <summary>
    /// Swoops along a line through the world origin, starting from wherever the enemy is when the
    /// wind-up ends.
    /// </summary>
    private void UpdateFreeSwooper()
    {
        if (isGrabbed) return;

        float tStep = Manager.tStep;

        switch (state)
        {
            case SwoopState.Idle:
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    state = SwoopState.StartSaw;
                    anim.Play("swooper_sawstart");
                    delay = 0.5f;
                    Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                }
                break;
            case SwoopState.StartSaw:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);

                    // The line is fixed from the current position: lineLength is its distance to
                    // the world origin, and x then runs from lineLength to -lineLength. For
                    // example, from (3, 4) the length is 5 and the swoop spans 10 units.
                    lineLength = Geom.Distance(pos, Vector2.zero);
                    lineDirection = Geom.DegAngle(pos, Vector2.zero) + 180f;
                }
                break;

            case SwoopState.Swoop:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    swoopFactor += 0.009f * tStep;

                    float x = lineLength - lineLength * 2f * Manager.GetBezierHopInPoint(swoopFactor).y;
                    // pos has no base point here, so the path is always centred on the world
                    // origin.
                    pos = Geom.ToVectorDeg(x, lineDirection);

                    if (swoopFactor >= 1f)
                    {
                        bounce.BounceHardFast();
                        reverse = !reverse;
                        delay = 1.5f;
                        anim.Play("swooper_sawstop");
                        state = SwoopState.Idle;
                        animspeed = 1f;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Swings along the circle of radius 3 around the point 2.75 above dodgespot. The angle changes
    /// only during Swoop, but the position is rebuilt every frame, so it follows a moving
    /// dodgespot.
    /// </summary>
    private void UpdateSwingSwooper()
    {
        if (isGrabbed) return;

        float tStep = Manager.tStep;

        switch (state)
        {
            case SwoopState.Idle:
                if (spawnFactor >= 1f)
                {
                    delay -= Manager.deltatime;
                    if (delay <= 0f)
                    {
                        state = SwoopState.StartSaw;
                        anim.Play("swooper_sawstart");
                        delay = 0.5f;
                        Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                    }
                }
                break;
            case SwoopState.StartSaw:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;
            case SwoopState.Swoop:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");
                
                if (swoopFactor < 1f)
                {
                    swoopFactor += 0.009f * tStep;
                    // Same side choice as the pendulum: the angle passes the bottom of the circle
                    // on its way from one side to the other.
                    if (reverse)
                    {
                        // Right
                        swingAngle = -90f - (180f * Manager.GetBezierHopInPoint(swoopFactor).y);
                    }
                    else{
                        // Left
                        swingAngle = 90f + (180f * Manager.GetBezierHopInPoint(swoopFactor).y);
                    }
                    if (swoopFactor >= 1f)
                    {
                        reverse = !reverse;
                        delay = 1.5f;
                        anim.Play("swooper_sawstop");
                        state = SwoopState.Idle;
                        animspeed = 1f;
                        bounce.BounceHardFast();
                    }
                }
                break;
        }

        float angle = swingAngle * Mathf.Deg2Rad;
        float x = dodgespot.transform.position.x + 3f * Mathf.Sin(angle);
        float y = dodgespot.transform.position.y + 2.75f + 3f * Mathf.Cos(angle);

        // Local swoop
        pos = new Vector2(x, y) + offset;
        
    }

    /// <summary>
    /// Orbits centerPos. The radius grows during spawn, and the wind-up is followed by 1.75 seconds
    /// of accelerating rotation. The stone then flies outward, still spinning, and is defeated once
    /// the radius passes 15.
    /// </summary>
    private void UpdateStoneSwooper()
    {
        if (isGrabbed) return;
        float tStep = Manager.tStep;
        float tg = Manager.tg;

        if (state == SwoopState.DeSpawn)
        {
            // Outward speed rises by 0.01 per frame up to 0.5. From the default radius of 5.5, the
            // stone passes 15 after about 44 frames at tStep 1.
            NumExtensions.Step(ref moveSpeed, 0.01f, 0.5f);
            length += moveSpeed * Manager.tStep;
            if (length > 15f)
            {
                PlayDeathSFX = false;
                NoPower = true;
                Manager.SparkFX(pos);
                Defeat();
            }
        }
        else
        {
            float lastFactor = spawnFactor;
            // This step of 0.025 per frame is not scaled by tStep, so spawning takes 40 frames.
            // The HardSoft bounce fires once, on the frame spawning completes.
            NumExtensions.Step(ref spawnFactor, 0.025f, 1f);
            if (lastFactor < 1 && spawnFactor >= 1f)
            {
                bounce.SetBounce(BounceType.HardSoft);
            }
            length = targetLength * Tween.EaseOut(spawnFactor);
        }

        switch (state)
        {
            case SwoopState.Idle:
                if (spawnFactor >= 1f)
                {
                    // This countdown uses Time.deltaTime times tg directly, while the other
                    // countdowns use Manager.deltatime.
                    delay -= Time.deltaTime * tg;
                    if (delay <= 0f)
                    {
                        state = SwoopState.StartSaw;
                        anim.Play("swooper_sawstart");
                        delay = 0.5f;
                        Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                    }
                }
                break;
            case SwoopState.StartSaw:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tg, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    // swingSpeed starts at -1 and steps toward 2.5 by 0.045 per step. The stone
                    // first backs up for about 22 steps and reaches full speed after about 78.
                    swingSpeed = -1f;
                    delay = 1.75f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;
            case SwoopState.Swoop:
            // DeSpawn shares this case, so the stone keeps rotating while it flies out. Once delay
            // is spent the state stays DeSpawn.
            case SwoopState.DeSpawn:
                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tg, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");
                NumExtensions.Step(ref swingSpeed, 0.045f * tStep, 2.5f);
                if (swoopUpside)
                    swingAngle += swingSpeed * tStep;
                else
                    swingAngle -= swingSpeed * tStep;
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    state = SwoopState.DeSpawn;
                }
                break;
        }

        // Stone position
        pos = centerPos + Geom.ToVectorDeg(length, swingAngle + directionOffset);
    }

    private void UpdateRingSwooper()
    {
        if (isGrabbed) return;

        float tStep = Manager.tStep;
        
        // Rotation and position update every frame before the state switch, so the enemy circles
        // in every phase; only the radial offset waits for the swoop.
        lineDirection += swingSpeed * Manager.tStep;

        float x = 0;
        if (reverse)
        {
            // Going right
            x = swoopLength / 2f - swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y;
        }
        else
        {
            // Going left
            x = (-(swoopLength / 2f)) + (swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y);
        }

        pos = offset + centerPos + Geom.ToVectorDeg(lineLength + x, lineDirection);

        switch (state)
        {
            case SwoopState.Idle:
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    state = SwoopState.StartSaw;
                    anim.Play("swooper_sawstart");
                    delay = 0.5f;
                    Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                }
                break;
            case SwoopState.StartSaw:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    // Flipped before the swoop, so each swoop runs opposite to the last.
                    reverse = !reverse;
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;
            case SwoopState.Swoop:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    swoopFactor += 0.009f * tStep;
                    
                    if (swoopFactor >= 1f)
                    {
                        bounce.BounceHardFast();
                        delay = 1.5f;
                        anim.Play("swooper_sawstop");
                        state = SwoopState.Idle;
                        animspeed = 1f;
                    }
                }
                break;
        }
    }
    
    void UpdateCircleSwooper()
    {
        if (isGrabbed) return;
        lineDirection += swingSpeed * Manager.tStep;

        float x = 0;
        if (reverse)
        {
            // Going right
            x = swoopLength / 2f - swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y;
        }
        else
        {
            // Going left
            x = (-(swoopLength / 2f)) + (swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y);
        }

        // x is a signed distance along the rotating direction, so the path crosses centerPos.
        Vector2 finalPos = centerPos + Geom.ToVectorDeg(x, lineDirection);
        // Removes a tiny bit of the Y value because of how the perspective works
        if (sqrunge) finalPos.y = finalPos.y * 0.85f;
        else finalPos.y = finalPos.y * 0.65f;
        // The cluster follows the point without offset; pos adds offset.
        cluster.transform.position = finalPos;
        pos = finalPos + offset;

        switch (state)
        {
            case SwoopState.Idle:
                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    state = SwoopState.StartSaw;
                    anim.Play("swooper_sawstart");
                    delay = 0.5f;
                    Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                }
                break;
            case SwoopState.StartSaw:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * Manager.tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    reverse = !reverse;
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;
            case SwoopState.Swoop:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * Manager.tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    swoopFactor += 0.009f * Manager.tStep;
                    
                    if (swoopFactor >= 1f)
                    {
                        bounce.BounceHardFast();
                        delay = 1.5f;
                        anim.Play("swooper_sawstop");
                        state = SwoopState.Idle;
                        animspeed = 1f;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Drifts with centerPos and slides in 1.5 units from the side while spawning. It then makes
    /// one swoop across the perpendicular line, slides 1.5 units out, and is destroyed, failing the
    /// classic combo.
    /// </summary>
    private void UpdateScanSwooper()
    {
        if (isGrabbed) return;
        centerPos = centerPos + Geom.ToVectorDeg(moveSpeed * Manager.tStep, moveDir);
        float x = 0;
        if (state != SwoopState.DeSpawn)
        {
            // At 0.05 per step, the slide in from 1.5 to 0 takes 20 steps at tStep 1.
            NumExtensions.Step(ref spawnFactor, 0.05f * Manager.tStep, 1f);
            x = 1.5f - 1.5f * Tween.EaseOut(spawnFactor);
        }
        else
        {
            // DeSpawn restarts spawnFactor at 0, so x moves from 0 to -1.5, the side opposite the
            // entry.
            x = -1.5f * Tween.EaseOut(spawnFactor);
        }
        // reverse false mirrors the slide to the other side.
        if (!reverse)
        {
            x = -x;
        }
        
        float y = 0;
        if (reverse)
        {
            // Going right
            y = swoopLength / 2f - swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y;
        }
        else
        {
            // Going left
            y = (-(swoopLength / 2f)) + (swoopLength * Manager.GetBezierHopInPoint(swoopFactor).y);
        }
        pos = offset + centerPos + Geom.ToVectorDeg(y + x, moveDir + 90f);
        switch (state)
        {
            case SwoopState.Idle:
                // A delay of 0 or less never counts down. A scan enemy prepared with attackDelay
                // of 0 or less waits until Attack sets a positive delay.
                if (delay > 0f)
                {
                    delay -= Manager.deltatime;
                    // Stargazing time
                    if (delay <= 0f)
                    {
                        state = SwoopState.StartSaw;
                        anim.Play("swooper_sawstart");
                        delay = 0.5f;
                        Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.05f, 0f);
                    }
                }
                break;

            case SwoopState.StartSaw:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                delay -= Manager.deltatime;
                if (delay <= 0f)
                {
                    swoopFactor = 0f;
                    state = SwoopState.Swoop;
                    bounce.SetBounce(BounceType.Soft);
                }
                break;

            case SwoopState.Swoop:

                animspeed = NumExtensions.StepTowards(animspeed, 0.025f * tStep, 3f);
                if (animspeed >= 2f) anim.Play("swooper_sawloop");

                if (swoopFactor < 1f)
                {
                    swoopFactor += 0.009f * tStep;
                    
                    if (swoopFactor >= 1f)
                    {
                        bounce.BounceHardFast();
                        anim.Play("swooper_sawstop");
                        state = SwoopState.DeSpawn;
                        spawnFactor = 0f;
                        animspeed = 1f;
                    }
                }
                break;

            case SwoopState.DeSpawn:
                // The pause runs only while delay is positive. After the wind-up delay is already
                // spent, so normally the slide out starts at once.
                if (delay > 0f)
                {
                    delay -= Manager.deltatime;
                    if (delay <= 0f)
                    {
                        bounce.BounceMiniSoft();
                    }
                }
                else
                {
                    NumExtensions.Step(ref spawnFactor, 0.05f * Manager.tStep, 1f);
                    if (spawnFactor >= 1f)
                    {
                        Manager.SparkFX(pos);
                        FailClassicCombo();
                        DestroyEnemy();
                    }
                }
                break;
        }

    }

    /// <summary>
    /// One full cycle is swoopFactor 0 to 2. The centre point slides along the line through
    /// lineOrigin, while the enemy moves sideways at lineDirection + 90 following the piecewise
    /// curve below. Clips and sounds fire when swoopFactor crosses set marks, detected by comparing
    /// against lastFactor.
    /// </summary>
    void UpdateConveyorSwooper()
    {
        if (isGrabbed) return;

        // Saw-Loop Animations
        float lastFactor = swoopFactor;

        // Base speed is 0.005 per step. Inside each half of the cycle, 0.005 times EaseInOut of
        // the phase within that half is added; at exactly 0, 1 or 2 nothing is added.
        float speedUpValue = 0f;
        if (swoopFactor > 0f && swoopFactor < 1f)
        {
            // Mid-point (0.5) Sin-Pingpong mode
            float fact = NumExtensions.FindMidFactor(swoopFactor, 0f, 1f) * 2f;
            speedUpValue = 0.005f * Tween.EaseInOut(fact);
        }
        if (swoopFactor > 1f && swoopFactor < 2f)
        {
            // Mid-point (0.5) Sin-Pingpong mode
            float fact = NumExtensions.FindMidFactor(swoopFactor, 1f, 2f) * 2f;
            speedUpValue = 0.005f * Tween.EaseInOut(fact);
        }

        float speed = (0.005f + (speedUpValue));

        // spawnFactor rises by 0.015 per step, taking about 67 steps. It scales the speed, so the
        // enemy starts still and speeds up.
        NumExtensions.Step(ref spawnFactor, 0.015f * Manager.tStep, 1f);

        swoopFactor += speed * Manager.tStep * spawnFactor;
        float x = lineLength - (lineLength * 2f * Tween.EaseInOut(swoopFactor));
        Vector2 center = lineOrigin + Geom.ToVectorDeg(x, lineDirection);
        
        // 0.75 = -swoopRadius
        // 1.25 = +swoopRadius
        // 1.75 -> 2.0 = swoopRadius -> 0

        
        float y = swoopLength;
        float f = swoopFactor;

        // Lateral offset by phase: from 0 to 0.25 it eases out from 0 to -swoopLength, from 0.25
        // to 0.75 it holds, from 0.75 to 1.25 it swings to +swoopLength, from 1.25 to 1.75 it
        // holds, and from 1.75 to 2 it eases back.
        if (f > 1.75f || f < 0.25f)
        {
            if (f > 1.75f)
            {
                float sfac = NumExtensions.FindMidFactor(f, 1.75f, 2f);
                y = swoopLength - swoopLength * Tween.EaseIn(sfac);
            }
            else
            {
                float sfac = NumExtensions.FindMidFactor(f, 0f, 0.25f);
                y = -swoopLength * Tween.EaseOut(sfac);
            }
        }
        else
        {
            if (f < 0.75f)
            {
                y = -swoopLength;
            }
            else if (f < 1.25f)
            {
                float sfac = NumExtensions.FindMidFactor(f, 0.75f, 1.25f);
                y = (-swoopLength) + (swoopLength * 2f * Tween.EaseInOut(sfac));
            }
            else
            {
                y = swoopLength;
            }
        }

        pos = center + Geom.ToVectorDeg(y, lineDirection + 90f);

        // Subtracting 2 carries any overshoot into the next cycle; this frame's position was
        // already computed with the unwrapped value. The attack sound here plays only once
        // spawning has finished.
        if (swoopFactor >= 2f)
        {
            swoopFactor -= 2f;
            anim.Play("swooper_sawstart");
            if (spawnFactor >= 1f)
            {
                Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.25f, 0f);
            }
        }
        if (lastFactor < 0.25f && swoopFactor >= 0.25f)
        {
            anim.Play("swooper_sawloop");
        }
        if (swoopFactor >= 0.25f && swoopFactor < 0.75f)
        {
            NumExtensions.Ease(ref animspeed, 0.1f * Manager.tStep, 2f);
        }
        // Unlike the wrap, the sound at the midpoint plays even while still spawning.
        if (lastFactor < 1f && swoopFactor >= 1f)
        {
            anim.Play("swooper_sawstart");
            Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1.25f, 0f);
        }
        if (lastFactor < 0.75f && swoopFactor >= 0.75f)
        {
            bounce.BounceHardFast();
            anim.Play("swooper_sawstop");
            animspeed = 1f;
        }
        if (lastFactor < 1.25f && swoopFactor >= 1.25f)
        {
            anim.Play("swooper_sawloop");
        }
        if (swoopFactor >= 1.25f && swoopFactor < 1.75f)
        {
            NumExtensions.Ease(ref animspeed, 0.1f * Manager.tStep, 2f);
        }
        if (lastFactor < 1.75f && swoopFactor >= 1.75f)
        {
            // Final point
            bounce.BounceHardFast();
            anim.Play("swooper_sawstop");
            animspeed = 1f;
        }
    }
    /// <summary>
    /// Phases of the shared cycle: Idle waits on delay, StartSaw is the half-second wind-up, Swoop
    /// moves, and DeSpawn is the exit used by the stone and scan modes.
    /// </summary>
    enum SwoopState
    {
        Idle,
        StartSaw,
        Swoop,
        SwoopStop,
        SwoopLoop,
        DeSpawn
    }
    /// <summary>
    /// Signature of the per-mode routines stored in updatestate.
    /// </summary>
    private delegate void UpdateState();

    /// <summary>
    /// Collide handles the hit first. A bullet that is deflected and allowed to hurt enemies then
    /// defeats a living swooper, with powerdeath set.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision);
        if (collision.TryGetComponent(out DangerBullet db))
        {
            if (!isdead && db.deflect && db.HurtEnemies)
            {
                powerdeath = true;
                Defeat();
            }
            return;
        }
    }

    /// <summary>
    /// Cuts the current countdown to almost nothing, so the next countdown step ends it. In Idle
    /// that starts the wind-up once spawned, in StartSaw it starts the swoop, and in the stone's
    /// Swoop phase it starts DeSpawn.
    /// </summary>
    public override void Attack()
    {
        delay = 0.001f;
    }

}
