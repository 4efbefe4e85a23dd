/*
 * Drives a segmented snake enemy: a head WyrmPiece plus an ordered list of body parts that trail
 * behind it. Each frame, Update picks one of three movement modes: a ring rotating around the
 * origin, an orbiting wyrmoid that swings in and out on a radius with a side-to-side bob, or a
 * default chase that pulses toward the player. The wyrmoid and chase modes set head.pos and then
 * call UpdateSnake to drag the parts along at fixed spacing. Bolts, super bolts, ripples, special
 * shots and grabs all feed Damage, which lowers HP, sheds front segments on the large wyrm, and on
 * death runs explosions, scoring and Defeat. Init or InitWyrmCircle must run before Update,
 * because they assign Manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Parts run from the segment nearest the head (index 0) to the tail (last index); UpdateSnake,
/// UpdateWyrmoid and the ring layout index parts[0] or parts[Count-1], so the list needs at least
/// one part.
/// </summary>
public class EnemyWyrm : EnemyBase
{
	/// <summary>
	/// Positive while a stun is sliding the wyrm; UpdateWyrmMovement decays it toward 0.
	/// </summary>
	public float StunSpeed
	{
		get
		{
			return this.stunSpeed;
		}
	}

	public override Vector2 GetAimPos()
	{
		// Without a head, the aim point is the fixed point (1000, 0) rather than a live position.
		if (this.head == null)
		{
			return new Vector2(1000f, 0f);
		}
		return this.head.transform.position;
	}

	public override int GetAimPriority()
	{
		// Every wyrm returns the same priority of 50.
		return 50;
	}

	public override void Awake()
	{
		// HPLeft starts at full HP and is the mark that Damage compares against when deciding to
		// shed a segment.
		this.HPLeft = this.HP;
		this.hpMax = this.HP;
	}

	public override void Start()
	{
	}

	/// <summary>
	/// Places the head at pos, sets its heading and lays out the body. The default forceDirection
	/// of -10000 means "none": any larger value becomes the heading, so forceDirection 90 gives
	/// directionTarget 90; otherwise the head aims at the player.
	/// </summary>
	public void Init(GameManager manager, Vector3 pos, bool gatherInCenter = false, bool stoneSpawn = false, float forceDirection = -10000f)
	{
		this.Manager = manager;
		// Angle from the spawn point to the player; parts are laid at this angle + 180, on the
		// side away from the player.
		float spawnAngle = Geom.DegAngle(pos, this.Manager.P1.transform.position);
		this.Manager.DEBUG_MAXHit += 10;
		this.wyrmoidPos = pos;
		this.head.pos = pos;
		this.head.transform.localPosition = pos;
		// Sprites spawned right of x = 0 are flipped vertically.
		this.head.render.flipY = (pos.x > 0f);
		if (forceDirection > -10000f)
		{
			this.directionTarget = forceDirection;
		}
		else
		{
			this.directionTarget = Geom.DegAngle(this.head.transform.position, this.Manager.P1.transform.position);
		}
		this.direction = this.directionTarget;
		this.head.transform.localEulerAngles = new Vector3(0f, 0f, this.direction);
		float wyrmCountFactor = NumExtensions.FindMidFactor(UnityEngine.Object.FindObjectsOfType<EnemyWyrm>().Length, 0f, 3f);
		// volumeFactor = 1 - 0.5 × factor, so a factor of 1 plays the spawn sound at half the 0.75
		// base, about 0.375.
		float volumeFactor = 1f - wyrmCountFactor * 0.5f;
		if (!this.isMiniWyrm)
		{
			manager.sfx.PlayHUDA(this.sfxSpawn, 0.75f * volumeFactor, 1f, 0f);
		}
		// Stacks every part on the head and hides it; UpdateSnake shows each part once it is
		// pulled out beyond the follow spacing.
		if (gatherInCenter)
		{
			foreach (WyrmPiece part in this.parts)
			{
				part.pos = pos;
				part.transform.localPosition = part.pos;
				part.Hide();
			}
		}
		else
		{
			int index = 1;
			foreach (WyrmPiece part in this.parts)
			{
				// Part n sits 0.42 × n behind the head, so the third part is 1.26 units away; 0.42
				// matches the gap that UpdateSnake keeps between parts.
				part.pos = pos + Geom.ToVector3Deg(0.42f * index, spawnAngle + 180f, 0f);
				part.transform.localPosition = part.pos;
				part.render.flipY = (pos.x > 0f);
				if (part.renderBack != null)
				{
					part.renderBack.flipY = (pos.x > 0f);
				}
				index++;
			}
		}
		// Normalized time 1 parks each move clip at its end until the first movement pulse
		// restarts it at 0.
		this.animHead.Play("wyrmheadMove", 0, 1f);
		this.animTail.Play("wyrmTailMove", 0, 1f);
		foreach (WyrmPiece part in this.parts)
		{
			if (part.animFront != null)
			{
				part.animFront.Play("wyrmPieceFrontMove", 0, 1f);
				part.animBack.Play("wyrmPieceBackMove", 0, 1f);
			}
		}
	}

	/// <summary>
	/// Reads wyrmoidPos set by Init, so Init must run first. reverse starts wyrmoidAttackFactor at
	/// -1, which makes both the orbit direction and the radius scaling begin mirrored.
	/// </summary>
	public void InitWyrmoid(int attackDelay, int attackInterval, float radiusTarget, bool reverse)
	{
		this.wyrmoidBob = 0f;
		this.wyrmoidReverse = reverse;
		this.reverseMoveRadius = reverse;
		this.wyrmoidAttackFactor = (reverse ? -1f : 1f);
		// Picks one of two fixed x offsets, -1.8 or 1.8, through NumExtensions.Chance; the offset
		// is added to the head position every frame.
		this.wyrmoidOffsetPos = new Vector2(NumExtensions.Chance(100f) ? -1.8f : 1.8f, 0f);
		this.wyrmoidAttackDelay = attackDelay;
		this.wyrmoidAttackInterval = attackInterval;
		float angleToPlayer = Geom.DegAngle(this.wyrmoidPos, this.Manager.P1.transform.position);
		this.wyrmoidMoveDirection = angleToPlayer;
		// Angular orbit speed: 0.5 plus NumExtensions.Random(0.25).
		this.wyrmoidMoveDirectionSpeed = 0.5f + NumExtensions.Random(0.25f);
		// The orbit starts at the spawn point's distance from the origin.
		this.wyrmoidMoveRadius = Geom.Distance(Vector2.zero, this.wyrmoidPos);
		this.wyrmoidMoveRadiusTarget = radiusTarget;
	}

	/// <summary>
	/// Parks the head and all parts at local (0, -50); UpdateWyrmCircle then puts them onto the
	/// ring at ringRadius. speed 3 gives an initial spin before the first pulse 2 time units later.
	/// </summary>
	public void InitWyrmCircle(GameManager manager, bool playsfx)
	{
		this.Manager = manager;
		this.speed = 3f;
		this.moveDelay = 2f;
		if (playsfx)
		{
			manager.sfx.PlayHUDA(this.sfxSpawn, 0.65f, 1f, 0f);
		}
		this.pos = base.transform.position;
		Vector2 startPos = new Vector2(0f, -50f);
		this.head.pos = startPos;
		this.head.transform.localPosition = startPos;
		foreach (WyrmPiece part in this.parts)
		{
			part.pos = startPos;
			part.transform.localPosition = startPos;
		}
		this.animHead.Play("wyrmheadMove", 0, 1f);
		this.animTail.Play("wyrmTailMove", 0, 1f);
		foreach (WyrmPiece part in this.parts)
		{
			if (part.animFront != null)
			{
				part.animFront.Play("wyrmPieceFrontMove", 0, 1f);
				part.animBack.Play("wyrmPieceBackMove", 0, 1f);
			}
		}
	}

	public override void Update()
	{
		// Counts down in every mode; HitByRipple ignores ordinary ripples until this reaches 0,
		// which takes 1 unit of Manager.deltatime from spawn.
		this.rippleImmuneDelay -= this.Manager.deltatime;
		// Ring mode wins over wyrmoid mode. Stun clears isWyrmCircle, dropping a ringed wyrm into
		// the chase mode.
		if (this.isWyrmCircle)
		{
			this.UpdateWyrmCircle();
			return;
		}
		if (this.isWyrmoid)
		{
			this.UpdateWyrmoid();
			return;
		}
		this.UpdateWyrmMovement();
	}

	/// <summary>
	/// Spins the ring in bursts. Each pulse raises speed to at least 1, it decays by 0.025 per
	/// tStep, and it is subtracted from ringRotation, so the angle decreases. The head and parts
	/// are placed directly on the circle without UpdateSnake.
	/// </summary>
	private void UpdateWyrmCircle()
	{
		if (this.isGrabbed || this.isdead)
		{
			return;
		}
		this.stunSFXDelay--;
		float tg = this.Manager.tg;
		float tStep = this.Manager.tStep;
		this.moveDelay -= Time.deltaTime * tg;
		if (this.moveDelay <= 0f)
		{
			if (this.speed < 1f)
			{
				this.speed = 1f;
			}
			this.moveDelay = 1f;
			float volume = 0.35f;
			float camDistance = Vector2.Distance(NumExtensions.XY(this.Manager.Camera.transform.position), NumExtensions.XY(this.head.transform.position));
			// Volume drops 0.1 per unit beyond 8 from the camera: at 10 units it is 0.35 - 0.2 =
			// 0.15, and from 11.5 units on it clamps to 0.
			if (camDistance > 8f)
			{
				volume = 0.35f - (camDistance - 8f) * 0.1f;
				volume = NumExtensions.Clamp(volume, 0f, 1f);
			}
			this.animHead.Play("wyrmheadMove", 0, 0f);
			this.animTail.Play("wyrmTailMove", 0, 0f);
			this.head.shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
			foreach (WyrmPiece part in this.parts)
			{
				part.shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
				if (part.animFront != null)
				{
					part.animFront.Play("wyrmPieceFrontMove", 0, 0f);
					part.animBack.Play("wyrmPieceBackMove", 0, 0f);
				}
			}
			this.Manager.sfx.PlayEnemyA(this.sfxMove, volume, 1f, 0f);
			this.firstMove = false;
		}
		if (this.speed > 0f)
		{
			NumExtensions.Step(ref this.speed, 0.025f * tStep, 0f);
			this.ringRotation -= this.speed * tStep;
		}
		// The radius eases toward its target only while it is more than 0.1 above it, so the ring
		// only ever contracts.
		if (this.ringRadius > this.ringRadiusTarget + 0.1f)
		{
			this.ringRadius = NumExtensions.EaseTowards(this.ringRadius, 0.025f * tStep, this.ringRadiusTarget);
		}
		this.head.pos = Geom.ToVectorDeg(this.ringRadius, this.ringRotation);
		this.head.transform.localEulerAngles = new Vector3(0f, 0f, this.ringRotation - 90f);
		// Flooring the radius at 1 keeps radiusScale at about 0.174 or more, so the spacing
		// divisions below stay bounded.
		if (this.ringRadius < 1f)
		{
			this.ringRadius = 1f;
		}
		// Angular spacing scales inversely with radius, so the arc distance stays fixed: at radius
		// 5.75 parts sit 5° apart with the first 3° behind the head; at 11.5 they sit 2.5° and
		// 1.5° apart.
		float radiusScale = this.ringRadius / 5.75f;
		float pieceSpacing = 5f / radiusScale;
		float headGap = 3f / radiusScale;
		float pieceAngle = 0f;
		int i = 0;
		while (i < this.parts.Count - 1)
		{
			pieceAngle = this.ringRotation + headGap + pieceSpacing * i;
			this.parts[i].pos = Geom.ToVectorDeg(this.ringRadius, pieceAngle);
			this.parts[i].transform.localEulerAngles = new Vector3(0f, 0f, pieceAngle - 90f);
			i++;
		}
		// The tail gets an extra 3 / radiusScale beyond the last body part placed by the loop.
		pieceAngle += 3f / radiusScale;
		this.parts[this.parts.Count - 1].pos = Geom.ToVectorDeg(this.ringRadius, pieceAngle);
		this.parts[this.parts.Count - 1].transform.localEulerAngles = new Vector3(0f, 0f, pieceAngle - 90f);
	}

	/// <summary>
	/// Lunge-and-glide chase. Each pulse resets speed to 0.16, which decays by 0.0075 per tStep.
	/// The next pulse comes after 1 unit, 0.5 if the head is over 12 from (0, 0.5), or 0.35 for
	/// wyrmoids. Push is applied first; an active stun then overrides steering and returns early.
	/// </summary>
	private void UpdateWyrmMovement()
	{
		if (this.isGrabbed || this.isdead)
		{
			return;
		}
		this.turnDelay -= Time.deltaTime;
		this.stunSFXDelay--;
		this.moveDelay -= Time.deltaTime * this.Manager.GetTimeFactor();
		if (this.moveDelay <= 0f)
		{
			this.speed = 0.16f;
			this.moveDelay = 1f;
			if (Geom.Distance(new Vector2(0f, 0.5f), this.head.transform.position) > 12f)
			{
				this.moveDelay = 0.5f;
			}
			float volume = 0.5f;
			float camDistance = Vector2.Distance(NumExtensions.XY(this.Manager.Camera.transform.position), NumExtensions.XY(this.head.transform.position));
			if (camDistance > 8f)
			{
				volume = 0.5f - (camDistance - 8f) * 0.1f;
				volume = NumExtensions.Clamp(volume, 0f, 1f);
			}
			if (this.isWyrmoid)
			{
				this.moveDelay = 0.35f;
			}
			// Skips the pulse effects on the first pulse after spawning.
			if (!this.firstMove)
			{
				this.animHead.Play("wyrmheadMove", 0, 0f);
				this.animTail.Play("wyrmTailMove", 0, 0f);
				this.head.shake.SetShake(0.04f, 0.04f, true, 0.01f, 0.01f);
				foreach (WyrmPiece part in this.parts)
				{
					if (part != null)
					{
						part.MoveFX();
					}
				}
				float wyrmCountFactor = NumExtensions.FindMidFactor(UnityEngine.Object.FindObjectsOfType<EnemyWyrm>().Length, 0f, 3f);
				float volumeFactor = 1f - wyrmCountFactor * 0.5f;
				this.Manager.sfx.PlayEnemyA(this.sfxMove, volume * volumeFactor, 1f, 0f);
			}
			this.firstMove = false;
		}
		// Push moves the head and every part by the same vector, shifting the body rigidly while
		// pushSpeed decays by 0.025 per tStep.
		if (this.pushSpeed > 0f)
		{
			float tStep = this.Manager.tStep;
			NumExtensions.Step(ref this.pushSpeed, 0.025f * tStep, 0f);
			Vector2 pushVector = Geom.ToVectorDeg(this.pushSpeed, this.pushDir);
			this.head.pos += pushVector * tStep;
			foreach (WyrmPiece part in this.parts)
			{
				part.pos += pushVector * tStep;
			}
		}
		// While stunned, the head slides along stunDirection and faces it, and normal speed is
		// zeroed.
		if (this.stunSpeed > 0f)
		{
			this.head.pos += Geom.ToVectorDeg(this.stunSpeed * this.Manager.tStep, this.stunDirection);
			this.head.transform.localEulerAngles = new Vector3(0f, 0f, this.stunDirection);
			this.direction = this.stunDirection;
			this.speed = 0f;
			float centerDistance = Geom.Distance(new Vector2(0f, 0.5f), this.head.transform.position);
			// Deceleration is 0.005 plus 0.01 × FindMidFactor of the distance from (0, 0.5)
			// between 6 and 8.
			float stunSlowdown = 0.005f + 0.01f * NumExtensions.FindMidFactor(centerDistance, 6f, 8f);
			NumExtensions.Step(ref this.stunSpeed, stunSlowdown * this.Manager.tStep, 0f);
			if (this.stunSpeed <= 0f)
			{
				// When the stun ends, the next pulse waits a full unit.
				this.moveDelay = 1f;
			}
			this.UpdateSnake();
			return;
		}
		if (this.speed > 0f)
		{
			this.speed = NumExtensions.StepTowards(this.speed, 0.0075f * this.Manager.tStep, 0f);
			// turnSpeed is only recomputed after turnDelay expires: 2.5 plus up to 5 ×
			// FindMidFactor of the distance between 8 and 12.
			if (this.turnDelay <= 0f)
			{
				float centerDistance = Geom.Distance(new Vector2(0f, 0.5f), this.head.pos);
				this.turnSpeed = 2.5f + 5f * NumExtensions.FindMidFactor(centerDistance, 8f, 12f);
			}
			this.head.pos += Geom.ToVectorDeg(this.speed * this.Manager.tStep, this.direction);
			this.head.transform.localEulerAngles = new Vector3(0f, 0f, this.direction);
			this.directionTarget = Geom.DegAngle(this.head.transform.position, this.Manager.P1.transform.position);
			this.direction = Mathf.MoveTowardsAngle(this.direction, this.directionTarget, this.turnSpeed * this.Manager.tStep);
			// Once the heading is within 5° of the player, turning stops and turnDelay is set to 2
			// seconds of Time.deltaTime, so the wyrm holds a straight line until it runs out.
			if (NumExtensions.Abs(Mathf.DeltaAngle(this.direction, this.directionTarget)) < 5f && this.turnDelay < 2f)
			{
				this.turnDelay = 2f;
				this.turnSpeed = 0f;
			}
			this.UpdateSnake();
		}
	}

	/// <summary>
	/// Orbits the origin. wyrmoidAttackFactor moves between -1 and 1 and scales both the orbit
	/// radius (through Tween.EaseOut) and the angular direction. Each flip of reverseMoveRadius
	/// sends the factor through 0, collapsing the orbit toward the offset point and reversing its
	/// spin. Stun and push are zeroed here, so they have no effect in this mode.
	/// </summary>
	private void UpdateWyrmoid()
	{
		if (this.isGrabbed || this.isdead)
		{
			return;
		}
		this.turnDelay -= Time.deltaTime;
		this.stunSFXDelay--;
		this.pushSpeed = 0f;
		this.stunSpeed = 0f;
		// wyrmoidAttackDelay drops once per bob cycle; when it reaches 0 it reloads from the
		// interval and the factor's target flips sign.
		if (this.wyrmoidAttackDelay <= 0f)
		{
			this.reverseMoveRadius = !this.reverseMoveRadius;
			this.wyrmoidAttackDelay = this.wyrmoidAttackInterval;
		}
		bool moveOutward = false;
		if (this.reverseMoveRadius)
		{
			float previousFactor = this.wyrmoidAttackFactor;
			NumExtensions.Step(ref this.wyrmoidAttackFactor, 0.02f * this.Manager.tStep, -1f);
			if (this.wyrmoidAttackFactor < 0f)
			{
				moveOutward = true;
			}
			// Comparing with previousFactor flips wyrmoidReverse only on the frame the factor
			// first reaches its end, which swaps the bob side once per swing.
			if (this.wyrmoidAttackFactor <= -1f && previousFactor > -1f)
			{
				this.wyrmoidReverse = !this.wyrmoidReverse;
			}
		}
		else
		{
			float previousFactor = this.wyrmoidAttackFactor;
			NumExtensions.Step(ref this.wyrmoidAttackFactor, 0.02f * this.Manager.tStep, 1f);
			if (this.wyrmoidAttackFactor > 0f)
			{
				moveOutward = true;
			}
			if (this.wyrmoidAttackFactor >= 1f && previousFactor < 1f)
			{
				this.wyrmoidReverse = !this.wyrmoidReverse;
			}
		}
		// The cast makes this a float division. With interval 5: delay 5 gives 1 and a radius
		// target of 8.5; delay 1 gives 0.2 and 6.1. The orbit therefore tightens as the attack
		// approaches, and the interval must be nonzero.
		float attackProgress = (float)this.wyrmoidAttackDelay / this.wyrmoidAttackInterval;
		this.wyrmoidMoveRadiusTarget = 5.5f + 3f * attackProgress;
		if (moveOutward)
		{
			NumExtensions.Ease(ref this.wyrmoidMoveRadius, 0.05f * this.Manager.tStep, this.wyrmoidMoveRadiusTarget);
		}
		float moveRadius = this.wyrmoidMoveRadius * Tween.EaseOut(this.wyrmoidAttackFactor);
		this.wyrmoidMoveDirection += this.wyrmoidMoveDirectionSpeed * this.wyrmoidAttackFactor * this.Manager.tStep;
		this.wyrmoidPos = Geom.ToVectorDeg(moveRadius, this.wyrmoidMoveDirection);
		// Squashing y by 0.85 turns the circle into an ellipse.
		this.wyrmoidPos.y = this.wyrmoidPos.y * 0.85f;
		this.direction = this.wyrmoidMoveDirection + 90f;
		float previousBob = this.wyrmoidBob;
		// The bob phase runs from 0 to 2 and wraps; at 0.0175 per tStep, one cycle is about 114
		// tSteps. Crossing 0.5 and crossing 1.5 each trigger a pulse.
		this.wyrmoidBob += 0.0175f * this.Manager.tStep;
		if (this.wyrmoidBob > 2f)
		{
			this.wyrmoidBob -= 2f;
		}
		if (previousBob < 0.5f && this.wyrmoidBob >= 0.5f)
		{
			this.wyrmoidAttackDelay--;
			this.animHead.Play("wyrmheadMove", 0, 0f);
			this.animTail.Play("wyrmTailMove", 0, 0f);
			foreach (WyrmPiece part in this.parts)
			{
				if (part != null)
				{
					part.MoveFX();
				}
			}
			if (this.wyrmoidAttackDelay == 1)
			{
				// The last argument is x clamped to ±10 and divided by 10, so x = 5 gives 0.5 and
				// x = -20 gives -1.
				this.Manager.sfx.PlayEnemyAttackA(this.sfxAttackCharge, 1f, 0.65f, NumExtensions.Clamp(this.wyrmoidPos.x, -10f, 10f) / 10f);
				this.head.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
				foreach (WyrmPiece part in this.parts)
				{
					part.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
				}
			}
			if (this.wyrmoidAttackDelay == 0)
			{
				this.Manager.sfx.PlayEnemyAttackC(this.sfxAttack, 1f, 0.85f, NumExtensions.Clamp(this.wyrmoidPos.x, -10f, 10f) / 10f);
			}
		}
		if (previousBob < 1.5f && this.wyrmoidBob >= 1.5f)
		{
			this.animHead.Play("wyrmheadMove", 0, 0f);
			this.animTail.Play("wyrmTailMove", 0, 0f);
			foreach (WyrmPiece part in this.parts)
			{
				if (part != null)
				{
					part.MoveFX();
				}
			}
		}
		// Amplitude is 0.75 × FindMidFactor(|factor|, 0.5, 1). bobOffset = -amp +
		// 2·amp·EaseInOut(bob), so an eased value of 0 gives -amp and 1 gives +amp, applied
		// perpendicular to the orbit.
		float bobAmplitude = 0.75f * NumExtensions.FindMidFactor(NumExtensions.Abs(this.wyrmoidAttackFactor), 0.5f, 1f);
		float bobOffset = -bobAmplitude + bobAmplitude * 2f * Tween.EaseInOut(this.wyrmoidBob);
		Vector2 bobVector = Geom.ToVectorDeg((!this.wyrmoidReverse) ? bobOffset : (-bobOffset), this.direction + 90f);
		this.head.pos = this.wyrmoidPos + bobVector + this.wyrmoidOffsetPos;
		// The head faces away from parts[0], hence the +180.
		float headAngle = Geom.DegAngle(this.head.transform.position, this.parts[0].transform.position);
		this.head.transform.localEulerAngles = new Vector3(0f, 0f, headAngle + 180f);
		this.UpdateSnake();
		this.UpdateShake();
		// The whole object is moved to the shake output after the pieces have been positioned.
		base.transform.position = this.shake;
		// From the charge step on, the pieces flash every 6th tick.
		if (this.wyrmoidAttackDelay <= 1f && this.Manager.tick % 6f == 0f)
		{
			this.SetShake(0.03f, 0.03f, 0.01f, true);
			this.head.FlashAttack();
			foreach (WyrmPiece part in this.parts)
			{
				part.FlashAttack();
			}
		}
	}

	/// <summary>
	/// Follow-the-leader chain. The chain only moves once the head is more than 0.32 from parts[0].
	/// Any follower farther than 0.42 from its leader is pulled onto the line toward its old spot
	/// at exactly that gap and rotated to face the leader. Hidden followers are shown when first
	/// pulled.
	/// </summary>
	private void UpdateSnake()
	{
		if (Geom.Distance(this.head.pos, this.parts[0].pos) > 0.32f)
		{
			float firstDirection = Geom.Direction(this.head.pos, this.parts[0].pos);
			this.parts[0].pos = this.head.pos + Geom.ToVector(0.32f, firstDirection);
			// 57.29578 is 180/π; it turns the radian result of Geom.Direction into degrees for the
			// Euler angle.
			this.parts[0].transform.localEulerAngles = new Vector3(0f, 0f, firstDirection * 57.29578f + 180f);
			this.parts[0].Show();
			int i = 0;
			while (i < this.parts.Count - 1)
			{
				WyrmPiece leader = this.parts[i];
				WyrmPiece follower = this.parts[i + 1];
				if (Geom.Distance(leader.pos, follower.pos) > 0.42f)
				{
					float followDirection = Geom.Direction(leader.pos, follower.pos);
					follower.pos = leader.pos + Geom.ToVector(0.42f, followDirection);
					follower.transform.localEulerAngles = new Vector3(0f, 0f, followDirection * 57.29578f + 180f);
					if (follower.isHidden)
					{
						follower.Show();
					}
				}
				i++;
			}
		}
	}

	public override void FXHit()
	{
	}

	/// <summary>
	/// Ordinary bolt hit. Clearing hitbysuperbolt lets a kill or a segment shed grant power. Hits
	/// with dmg above 1 use the head clips, a stronger shake and sparks; single-damage hits cycle
	/// through sfxHits with hitIndexSFX.
	/// </summary>
	public void Hit(Bolt bolt, WyrmPiece piece, int dmg = 1)
	{
		this.hitbysuperbolt = false;
		bolt.Destroy(true);
		if (dmg > 1)
		{
			this.Manager.sfx.PlayImpactA(ListExtensions.RandomItem<AudioClip>(this.sfxHitHead), 0.65f, 1f, 0f);
			this.head.shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);
			foreach (WyrmPiece part in this.parts)
			{
				part.shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);
			}
			this.Manager.SparkFX(this.head.transform.position);
		}
		else
		{
			AudioClip audioClip = NumExtensions.StepIndex<AudioClip>(ref this.hitIndexSFX, this.sfxHits);
			this.Manager.sfx.PlayImpactA(audioClip, 0.65f, 1f, 0f);
			this.head.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
			foreach (WyrmPiece part in this.parts)
			{
				part.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
			}
		}
		if (this.Damage(dmg * this.damageMultiplyer, piece))
		{
			this.Manager.AddGlowOnEnemyDestroy();
		}
	}

	public void HitBySuperBolt(BoltSuper bolt, WyrmPiece piece)
	{
		// Each volley counts once, because a bolt only registers if its volleyID exceeds the last
		// one stored. Non-wyrmoids must also be nearly unpushed (pushSpeed < 0.1).
		if ((this.isWyrmoid && bolt.volleyID > this.volleyID) || (this.pushSpeed < 0.1f && bolt.volleyID > this.volleyID))
		{
			this.volleyID = bolt.volleyID;
			this.hitbysuperbolt = true;
			bolt.OnHit(1);
			float hitAngle = Geom.DegAngle(this.Manager.P1.transform.position, this.head.transform.position);
			// The stun heads away from the player, turned 45° to one side chosen by Chance.
			float angleOffset = NumExtensions.Chance(100f) ? 45f : -45f;
			this.Stun(bolt.isUltrashot ? 0.32f : 0.24f, hitAngle + angleOffset);
			bool allShown = true;
			foreach (WyrmPiece part in this.parts)
			{
				if (part.isHidden)
				{
					allShown = false;
				}
			}
			// Push only applies when no part is still hidden, i.e. once the body has fully
			// unfurled.
			if (allShown)
			{
				this.Push(bolt.isUltrashot ? 0.35f : 0.3f, Geom.DegAngle(this.Manager.P1.transform.position, piece.transform.position));
			}
			this.hitBoltSuper = bolt;
			int damage = bolt.GetDamage(40);
			if (this.isWyrmoid)
			{
				this.SuperBoltHitFX();
			}
			this.Damage(damage, piece);
			if (!bolt.isUltrashot)
			{
				this.Manager.AddGlowOnEnemyDestroy();
			}
		}
	}

	private void SuperBoltHitFX()
	{
		this.SetShake(0.03f, 0.03f, 0.01f, true);
		this.head.FlashHurt();
		this.head.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
		foreach (WyrmPiece part in this.parts)
		{
			part.FlashHurt();
			part.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
		}
	}

	/// <summary>
	/// Stun clears ring mode first, so the !isWyrmCircle check below holds. The sound is throttled:
	/// stunSFXDelay drops by 1 per frame in the update methods, so the clip plays at most once per
	/// 30 such frames.
	/// </summary>
	public void Stun(float stunSpeed = 0.24f, float stunDir = 0f)
	{
		this.isWyrmCircle = false;
		this.turnDelay = 0f;
		this.head.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
		this.stunSpeed = stunSpeed;
		this.stunDirection = stunDir;
		foreach (WyrmPiece part in this.parts)
		{
			part.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
		}
		if (this.stunSFXDelay <= 0 && !this.isWyrmCircle)
		{
			this.stunSFXDelay = 30;
			this.Manager.sfx.PlayPowerDeath(this.sfxStun, 0.65f, 1f, 0f);
			this.src.Stop();
		}
	}

	public void Push(float speed = 0.3f, float dir = 0f)
	{
		this.pushSpeed = speed;
		this.pushDir = dir;
	}

	/// <summary>
	/// Returns true on a kill or a segment shed and false otherwise, including when HP is already 0
	/// or less. Kills give 0.1 power unless hitbysuperbolt is set.
	/// </summary>
	private bool Damage(int dmg, WyrmPiece hitPiece)
	{
		if (this.HP > 0)
		{
			this.DecreaseHP(dmg);
			if (this.HP <= 0)
			{
				if (!this.hitbysuperbolt)
				{
					this.Manager.AddPower(0.1f, false);
				}
				Vector2 headPos = NumExtensions.XY(this.head.transform.position);
				// Smaller variants explode at three parts: index 0, Count/3 and 2·Count/3, clamped
				// to the last part, at angles 0, 120 and 240. With 9 parts that is indices 0, 3
				// and 6; with 2 parts Count/3 is 0, so all three use part 0.
				if (this.isWyrmoid || this.isMiniWyrm)
				{
					this.Manager.SetHurtTime(0.1f, 0.1f);
					if (this.Manager.isClassic)
					{
						this.Manager.P1.AddMultiplyerBonus(this.head.transform.position, 5);
						GameInfo.gamemaster.AddPoints(this.Manager.CalculatePoints(10));
					}
					else
					{
						this.Manager.P1.AddSuperHit(this.head.transform.position, -1, 5);
						GameInfo.gamemaster.AddPoints(10 * this.Manager.P1.superboltHits);
					}
					int i = 0;
					int partIndex = 0;
					while (i < 3)
					{
						Vector2 partPos = NumExtensions.XY(this.parts[partIndex].transform.position);
						float splodeAngle = 120f * i;
						float debrisAngle = splodeAngle + NumExtensions.Slingr(15f);
						float dist = 0.35f;
						Debris debris = this.Manager.CreateDebris(partPos + Geom.ToVectorDeg(dist, debrisAngle), ListExtensions.RandomItem<Sprite>(this.DebrisSprites), true, true, 10);
						if (debris != null)
						{
							debris.SetVelocity(Geom.ToVectorDeg(0.1f + NumExtensions.Random(0.05f), debrisAngle));
						}
						this.Manager.SplodeFXBig(partPos + Geom.ToVectorDeg(0.35f, splodeAngle), 0.75f, 1f);
						partIndex += this.parts.Count / 3;
						if (partIndex > this.parts.Count - 1)
						{
							partIndex = this.parts.Count - 1;
						}
						i++;
					}
					this.Manager.WildShake(0.06f, 0.01f, 3);
					this.Manager.sfx.PlayEnemyDefeat(this.sfxDeath, 1f, 1f, 0f);
				}
				else
				{
					// The large wyrm scatters 15 debris bursts 24° apart around the head, adds
					// three staggered explosions, and spawns a ripple that clears enemies and
					// danger bullets.
					this.Manager.SetHurtTime(0.001f, 0.15f);
					for (int j = 0; j < 15; j++)
					{
						float splodeAngle = 360f / 15f * j;
						float debrisAngle = splodeAngle + NumExtensions.Slingr(15f);
						float dist = 1.65f;
						Debris debris = this.Manager.CreateDebris(headPos + Geom.ToVectorDeg(dist, debrisAngle), ListExtensions.RandomItem<Sprite>(this.DebrisSprites), true, true, 10);
						if (debris != null)
						{
							debris.SetVelocity(Geom.ToVectorDeg(0.1f + NumExtensions.Random(0.05f), debrisAngle));
						}
						this.Manager.SplodeFXBig(headPos + Geom.ToVectorDeg(1.5f, splodeAngle), 0.75f, 1f);
					}
					float baseAngle = NumExtensions.Random(360f);
					this.Manager.SplodeFXBig(headPos + Geom.ToVectorDeg(0.32f, baseAngle), 1.25f, 1.25f).Play("explodeMedium", 0.2f, 1.25f);
					this.Manager.SplodeFXBig(headPos + Geom.ToVectorDeg(0.32f, baseAngle + 120f), 1.35f, 1.35f).Play("explodeMedium", 0.25f, 1.5f);
					this.Manager.SplodeFXBig(headPos + Geom.ToVectorDeg(0.32f, baseAngle + 240f), 1.45f, 1.45f).Play("explodeMedium", 0.1f, 1.75f);
					RippleEffect rippleEffect = UnityEngine.Object.Instantiate<RippleEffect>(this.Manager.PreRipple, headPos, Quaternion.identity);
					rippleEffect.manager = this.Manager;
					rippleEffect.ObliterateEnemies = true;
					rippleEffect.ObliterateDangerbullets = true;
					rippleEffect.AwardPoints = true;
					if (GameInfo.gameplaymode == GamePlayMode.Survival)
					{
						rippleEffect.animfactor = 1.5f;
					}
					// A vario wyrm's ripple and its own score award are both withheld.
					if (this.isVarioWyrm)
					{
						rippleEffect.AwardPoints = false;
						this.NoPoints = true;
					}
					this.Manager.WildShake(0.12f, 0.01f, 3);
					this.Manager.SetFlash(Color.white, 0.25f, 0.01f, 0f, "FlashLayer", 0);
					this.Manager.sfx.StopAll();
					this.Manager.sfx.PlayOneShot(ListExtensions.RandomItem<AudioClip>(this.sfxDeath), 1f);
					this.Manager.SetFlash(Color.red, 0.1f, 0.02f, 0f, "FlashLayer", 0);
					this.Manager.ShakeCam(0.12f, 0.12f, true, 0.01f, 0.01f);
				}
				if (this.Manager.isClassic)
				{
					this.Manager.P1.ReplenishClassicHit(this.head.transform.position, this.cluster.clusterID, false);
				}
				else
				{
					this.Manager.P1.AddSuperBar(this.head.transform.position, 0.1f);
				}
				// Super-bolt kills credit that bolt's volley; other kills credit -1 and also grant
				// ChargeAmount power unless NoPower is set.
				if (this.hitBoltSuper != null)
				{
					if (!this.NoPoints)
					{
						this.Manager.P1.AddSuperHit(this.head.transform.position, this.hitBoltSuper.volleyID, 10);
					}
				}
				else
				{
					if (!this.NoPoints)
					{
						this.Manager.P1.AddSuperHit(this.head.transform.position, -1, 10);
					}
					if (!this.NoPower)
					{
						this.Manager.AddPower(this.ChargeAmount, false);
					}
				}
				if (!this.NoPoints)
				{
					int points = this.Manager.CalculatePoints(this.score);
					this.Manager.ScoreFX(this.pos, points);
					this.Manager.master.AddPoints(points);
				}
				this.hitBoltSuper = null;
				this.Defeat();
				return true;
			}
			// Large wyrm shedding: when HP falls more than 7 below HPLeft, HPLeft drops by 7 and
			// parts[0] is destroyed. Because the body returns, a single call removes one part: HP
			// 80 from HPLeft 100 leaves HPLeft at 93.
			if (!this.isWyrmoid && !this.isMiniWyrm)
			{
				while (this.HP < this.HPLeft - 7)
				{
					this.HPLeft -= 7;
					if (!this.hitbysuperbolt)
					{
						this.Manager.AddPower(0.025f, false);
					}
					if (hitPiece != null)
					{
						hitPiece.DestroyFX(3);
					}
					if (this.Manager.isClassic)
					{
						this.Manager.P1.ReplenishClassicHit(this.head.transform.position, this.cluster.clusterID, false);
					}
					else
					{
						this.Manager.P1.AddSuperBar(this.head.transform.position, 0.1f);
					}
					WyrmPiece removedPiece = this.parts[0];
					this.parts.RemoveAt(0);
					UnityEngine.Object.Destroy(removedPiece.gameObject);
					this.UpdateSnake();
					return true;
				}
			}
		}
		return false;
	}

	public bool BulletHit(BulletBase bullet, int damage, WyrmPiece piece)
	{
		// Bullet damage is not scaled by damageMultiplyer, and the bullet's impact runs whether or
		// not the hit kills.
		if (this.Damage(damage, piece))
		{
			this.Manager.AddGlowOnEnemyDestroy();
		}
		bullet.OnImpact();
		return true;
	}

	public override void Defeat()
	{
		// Repeated Defeat calls do nothing once isdead is set. A classic hit is only awarded when
		// the wyrm belongs to a cluster (clusterID not -1).
		if (this.isdead)
		{
			return;
		}
		if (GameInfo.isClassic && this.cluster.clusterID != -1)
		{
			this.AddClassicHit();
		}
		this.isdead = true;
		if (this.src != null && this.src.isPlaying)
		{
			this.src.Stop();
		}
		this.DestroyEnemy();
	}

	protected override void AddClassicHit()
	{
		this.Manager.P1.AddClassicHit(this.head.transform.position, this.cluster.clusterID, this.hitBonus, false);
	}

	/// <summary>
	/// Sets the ring angle that UpdateWyrmCircle advances from.
	/// </summary>
	public void SetCircleRotation(float rot)
	{
		this.ringRotation = rot;
	}

	public override void HitByRipple(RippleEffect ripple)
	{
		// A rainbow ripple deals 1000 damage, regardless of immunity, distance or push.
		if (ripple.isRainbowRipple)
		{
			this.Damage(1000, null);
		}
		else if (this.rippleImmuneDelay <= 0f && Geom.Distance(ripple.transform.position, this.head.transform.position) < 3.5f && this.pushSpeed < 0.1f)
		{
			this.hitbysuperbolt = true;
			float rippleAngle = Geom.DegAngle(ripple.transform.position, this.head.transform.position);
			this.Stun(0.12f, rippleAngle);
			bool allShown = true;
			foreach (WyrmPiece part in this.parts)
			{
				if (part.isHidden)
				{
					allShown = false;
				}
			}
			if (allShown)
			{
				this.Push(0.1f, Geom.DegAngle(ripple.transform.position, this.head.transform.position));
			}
		}
	}

	/// <summary>
	/// Finds the first part within radius of the shot. Every branch breaks out of the loop, so at
	/// most one part is hit per call.
	/// </summary>
	public void CheckSpecialShotCollision(SpecialShot shot, int dmg = 1, float radius = 1f)
	{
		foreach (WyrmPiece wyrmPiece in this.parts)
		{
			if (Geom.Distance(wyrmPiece.transform.position, shot.transform.position) < radius)
			{
				// A fireball deals a fixed 50, ignoring dmg, and knocks the wyrm away from the
				// player unless it is already being pushed.
				if (shot.specialType == SpellType.Fireball)
				{
					this.Damage(50, wyrmPiece);
					this.Manager.AddGlowOnEnemyDestroy();
					if (this.pushSpeed < 0.1f)
					{
						this.hitbysuperbolt = true;
						float hitAngle = Geom.DegAngle(this.Manager.P1.transform.position, this.head.transform.position);
						this.Stun(0.12f, hitAngle);
						bool allShown = true;
						foreach (WyrmPiece part in this.parts)
						{
							if (part.isHidden)
							{
								allShown = false;
							}
						}
						if (allShown)
						{
							this.Push(0.2f, Geom.DegAngle(this.Manager.P1.transform.position, this.head.transform.position));
						}
					}
					break;
				}
				else
				{
					// Other shot types refill the player's meter before damage is applied.
					if (this.Manager.isClassic)
					{
						this.Manager.P1.ReplenishClassicHit(base.transform.position, this.cluster.clusterID, false);
					}
					else
					{
						this.Manager.P1.AddSuperBar(base.transform.position, 0.1f);
					}
					AudioClip audioClip = NumExtensions.StepIndex<AudioClip>(ref this.hitIndexSFX, this.sfxHits);
					this.Manager.sfx.PlayImpactA(audioClip, 0.65f, 1f, 0f);
					this.head.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
					foreach (WyrmPiece part in this.parts)
					{
						part.shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
					}
					if (this.Damage(dmg, wyrmPiece))
					{
						this.Manager.AddGlowOnEnemyDestroy();
						break;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Every wyrm can be grabbed and never dies from the grab itself.
	/// </summary>
	public override bool CanGrab(out bool dieOnGrab)
	{
		dieOnGrab = false;
		return true;
	}

	public override bool Grab(GrabChain chain)
	{
		// isGrabbed halts all three update modes; grabAngle stores the player-to-head angle used
		// when the wyrm is thrown.
		this.isGrabbed = true;
		this.grabAngle = Geom.DegAngle(this.Manager.P1.transform.position, this.head.transform.position);
		return base.Grab(chain);
	}

	public override void SetGrabPos(Vector2 p)
	{
		// Moves only the head; UpdateSnake drags the body after it.
		this.head.pos = p;
		this.UpdateSnake();
	}

	public override void OnPickup(PlayerBase player)
	{
		if (this.head != null)
		{
			// Below 75 HP the wyrm is killed outright without granting power. Otherwise it is
			// thrown 35–50° off the grab angle, pushed if fully unfurled, and takes 100 damage.
			if (this.HP < 75)
			{
				this.NoPower = true;
				this.Damage(100000, this.head);
			}
			else
			{
				float throwOffset = 35f + NumExtensions.Random(15f);
				this.Stun(0.25f, this.grabAngle + (NumExtensions.Chance(100f) ? (-throwOffset) : throwOffset));
				this.Manager.sfx.PlayEnemyA(this.sfxStunScream, 1f, 1.15f, 0f);
				bool allShown = true;
				foreach (WyrmPiece part in this.parts)
				{
					if (part.isHidden)
					{
						allShown = false;
					}
				}
				if (allShown)
				{
					this.Push(0.35f, this.grabAngle + throwOffset);
				}
				this.Damage(100, this.head);
			}
		}
		// Clearing isGrabbed lets the update methods run again.
		this.isGrabbed = false;
	}

	/// <summary>
	/// Leader piece that every body part follows.
	/// </summary>
	public WyrmPiece head;

	/// <summary>
	/// Ordered body segments; the large wyrm loses parts[0] each time it sheds.
	/// </summary>
	public List<WyrmPiece> parts;

	/// <summary>
	/// Selects UpdateWyrmoid; like isMiniWyrm, it also gives the small death burst and disables
	/// segment shedding.
	/// </summary>
	[SerializeField]
	private bool isWyrmoid;

	[SerializeField]
	private bool isMiniWyrm;

	/// <summary>
	/// Ring mode flag; Stun clears it.
	/// </summary>
	public bool isWyrmCircle;

	/// <summary>
	/// Forward speed in chase mode; angular step per tStep in ring mode.
	/// </summary>
	private float speed;

	private float direction;

	private float directionTarget;

	private float turnSpeed;

	private float stunSpeed;

	private float stunDirection;

	private float moveDelay;

	private int hpMax;

	/// <summary>
	/// HP mark that is lowered in steps of 7 as segments are shed.
	/// </summary>
	private int HPLeft;

	/// <summary>
	/// Starts at 1 so ordinary ripples are ignored right after spawn.
	/// </summary>
	private float rippleImmuneDelay = 1f;

	private bool firstMove = true;

	/// <summary>
	/// The ring starts wide at 16 and eases down toward ringRadiusTarget.
	/// </summary>
	[SerializeField]
	private float ringRadius = 16f;

	[SerializeField]
	private float ringRadiusTarget = 5.5f;

	[SerializeField]
	private int damageMultiplyer = 1;

	public bool isVarioWyrm;

	[HideInInspector]
	public float turnDelay;

	/// <summary>
	/// Starting at -1 lets the first volley with any ID of 0 or more register.
	/// </summary>
	private int volleyID = -1;

	[SerializeField]
	private Sprite[] debrisHead;

	[SerializeField]
	private Sprite[] debrisTail;

	[SerializeField]
	private AudioSource src;

	[SerializeField]
	private AudioClip[] sfxHitHead;

	[SerializeField]
	private AudioClip sfxSpawn;

	[SerializeField]
	private AudioClip sfxMove;

	[SerializeField]
	private AudioClip sfxStun;

	[SerializeField]
	private AudioClip sfxStunScream;

	[SerializeField]
	private AudioClip sfxBreak;

	[SerializeField]
	private AudioClip sfxAttack;

	[SerializeField]
	private AudioClip sfxAttackCharge;

	/// <summary>
	/// Frame countdown that gates the stun sound.
	/// </summary>
	private int stunSFXDelay;

	/// <summary>
	/// Cycles through sfxHits for single-damage hits.
	/// </summary>
	private int hitIndexSFX;

	public Animator animHead;

	public Animator animTail;

	private float grabAngle;

	[SerializeField]
	private float ringRotation;

	/// <summary>
	/// When set, a kill or shed grants no AddPower.
	/// </summary>
	private bool hitbysuperbolt;

	private float pushSpeed;

	private float pushDir;

	/// <summary>
	/// Bob pulses left before the wyrmoid attack swing; a value of 1 triggers the charge cue and 0
	/// the attack cue.
	/// </summary>
	private int wyrmoidAttackDelay = 3;

	private int wyrmoidAttackInterval = 5;

	private float wyrmoidMoveRadius = 6.5f;

	private float wyrmoidMoveRadiusTarget = 6.5f;

	private Vector2 wyrmoidPos;

	/// <summary>
	/// Fixed x offset of ±1.8 added to the head position.
	/// </summary>
	private Vector2 wyrmoidOffsetPos;

	/// <summary>
	/// Bob phase in the range 0 to 2.
	/// </summary>
	private float wyrmoidBob;

	private float wyrmoidMoveDirection;

	private float wyrmoidMoveDirectionSpeed = 0.65f;

	private bool reverseMoveRadius;

	private bool wyrmoidReverse;

	/// <summary>
	/// Ranges from -1 to 1 and scales both the orbit radius and the spin direction.
	/// </summary>
	private float wyrmoidAttackFactor = 1f;
}
