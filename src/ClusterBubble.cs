/*
 * Runs a shielded group of enemies: a bubble carries them in a rotating ring, or bobs a lone
 * enemy, absorbs player shots, and finally bursts to expose them. FinalizeCluster snapshots the
 * enemies and makes them unhurtable and ungrabbable. A Prep method then chooses the movement
 * routine stored in updatestate, which Update invokes every frame. When the shield bursts, through
 * an expired attackDelay, shots or explosions, hurtDelay counts down in Update and then makes the
 * enemies hurtable and grabbable again. Every hit also feeds the player's classic-hit count or
 * super bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClusterBubble : EnemyCluster
{
	/// <summary>
	/// Per-frame movement routine; it starts as UpdateNormalMove and is replaced by each Prep
	/// method.
	/// </summary>
	private ClusterBubble.UpdateState updatestate;
	[SerializeField]
	private BubbleShield bubble;
	[SerializeField]
	private AudioClip[] sfxBubble;
	private bool shieldActive = true;
	private float hurtDelay;
	private int numEnemies;
	private EnemyBase[] enemyList;
	private EnemyBase followEnemy;
	private Vector2 pos;
	private Vector2 posOrig;
	private Vector2 posTarget;
	private Vector2 velocity;
	private float rot;
	private float rotSpeed;
	private float spawnLength;
	private float spawnDir;
	private float spawnFactor;
	private float clusterRotateSpeed;
	private float moveDir;
	private float moveSpeed;
	private float moveFactor;
	private float waveLength = 1.5f;
	private bool isAttack;
	private float attackDelay;
	private bool singleEnemy;
	private float bobFactor;
	private bool reverse;
	private bool invokeEnemyAttack = true;
	private int volleyID = -1;
	/// <summary>
	/// Spell IDs that have already burst or weakened this bubble, so one spell counts only once.
	/// </summary>
	private List<int> spellHitIDs;
	float hitDelay;

	// Awake is called when the script instance is being loaded.
	private void Awake()
	{
		this.bobFactor = 2f.Random();
		this.updatestate = this.UpdateNormalMove;
		this.spellHitIDs = new List<int>();
	}

	// Start is called before the first frame update
	private void Start()
	{

	}

	public override void FinalizeCluster()
	{
		// Registers the cluster with the manager; DoDestroy removes it again.
		this.manager.bubbleClusters.Add(this);
		this.pos = this.transform.position.XY();
		this.spawnLength = Geom.Distance(Vector2.zero, this.pos);
		this.spawnDir = Geom.DegAngle(Vector2.zero, this.pos);
		// The radius is spawnLength plus 3 minus 3 times the eased spawnFactor, so the extra 3
		// units shrink away as the eased value rises toward 1.
		this.pos = Geom.ToVectorDeg(this.spawnLength + 3f - 3f * this.spawnFactor.EaseOut(), this.spawnDir);
		this.bubble.transform.position = this.pos;
		this.bubble.Flip(this.pos.x < 0f);
		// enemyList is a fixed snapshot taken here; later loops check each entry for null instead
		// of shrinking the array.
		this.numEnemies = this.Enemies.Count;
		this.enemyList = new EnemyBase[this.Enemies.Count];
		this.bubble.Recover();
		this.bubble.transform.position = this.pos;
		for (int i = 0; i < this.Enemies.Count; i++)
		{
			this.enemyList[i] = this.Enemies[i];
			this.enemyList[i].Hurtable = false;
			this.enemyList[i].SetCanBeGrabbed(false);
			this.enemyList[i].StartSpawn();
		}
		// A lone enemy bobs at the centre in UpdateEnemyPositions instead of sitting on a ring.
		if (this.Enemies.Count == 1)
		{
			this.singleEnemy = true;
		}
		this.UpdateEnemyPositions();
	}

	/// <summary>
	/// Switches to a drift along moveDir with a sideways sweep whose size is set by waveLength;
	/// attackDelay arms the burst and attack.
	/// </summary>
	public void PrepWaveMove(float attackDelay, float moveDir, float waveLength = 1.5f)
	{
		this.attackDelay = attackDelay;
		this.moveDir = moveDir;
		this.waveLength = waveLength;
		this.updatestate = this.UpdateWaveMove;
		this.posOrig = this.transform.position.XY();
		this.pos = this.transform.position.XY();
		this.moveSpeed = 0.1f;
		this.bubble.Flip(this.pos.x < 0f);
	}

	private void Update()
	{
		// The state runs before the hurtDelay countdown, so a burst triggered this frame starts
		// its countdown on the next frame.
		this.updatestate.Invoke();
		if (this.hurtDelay > 0f)
		{
			this.hurtDelay -= this.manager.deltatime;
			if (this.hurtDelay <= 0f)
			{
				// Uses Enemies rather than the enemyList snapshot, and skips null entries.
				foreach (EnemyBase enemyBase in this.Enemies)
				{
					if (enemyBase != null)
					{
						enemyBase.Hurtable = true;
						enemyBase.SetCanBeGrabbed(true);
					}
				}
			}
		}
	}

	public void SetBubbleLVL(int lvl)
	{
		this.bubble.UpgradeShield(lvl);
	}

	private void UpdateNormalMove()
	{
		if (this.manager.Beat)
		{
			this.rotSpeed = 5f;
		}
		// A beat sets rotSpeed to 5 and this eases it back, so the ring spins in a pulse on each
		// beat.
		this.rotSpeed.Ease(0.1f * this.manager.tStep, 0f);
		this.rot += this.rotSpeed * this.manager.tStep;
		if (this.spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
		if (!this.isAttack)
		{
			// Orbits the whole cluster around the origin at clusterRotateSpeed, keeping its spawn
			// distance.
			this.spawnDir += this.clusterRotateSpeed * this.manager.tStep;
			Vector2 prevPos = this.pos;
			this.pos = Geom.ToVectorDeg(this.spawnLength + 3f - 3f * this.spawnFactor.EaseOut(), this.spawnDir);
			this.bubble.transform.position = this.pos;
			// Flips the bubble only on the frame pos crosses x = 0, not on every frame.
			if (this.pos.x < 0f && prevPos.x >= 0f)
			{
				this.bubble.Flip(true);
			}
			else if (this.pos.x > 0f && prevPos.x <= 0f)
			{
				this.bubble.Flip(false);
			}
			this.UpdateEnemyPositions();
			// An attackDelay of 0 never counts down, so the cluster never attacks on its own until
			// SetAttackDelay arms it.
			if (this.attackDelay > 0f)
			{
				this.attackDelay -= this.manager.deltatime;
				if (this.attackDelay <= 0f)
				{
					if (this.shieldActive)
					{
						this.bubble.Burst();
						this.hurtDelay = 0.1f;
						this.shieldActive = false;
						foreach (EnemyBase enemyBase in this.enemyList)
						{
							if (enemyBase != null)
							{
								enemyBase.SetShake(0.06f, 0.06f, 0.01f, true);
								enemyBase.bounce.SetBounce(BounceType.HardFast);
							}
						}
					}
					// Once isAttack is set, this state stops moving the cluster, and pos stays
					// where the attack began.
					this.isAttack = true;
					if (this.invokeEnemyAttack)
					{
						foreach (EnemyBase enemyBase2 in this.enemyList)
						{
							if (enemyBase2 != null)
							{
								enemyBase2.Attack();
							}
						}
					}
				}
			}
		}
		base.transform.position = this.pos;
	}

	private void UpdateWaveMove()
	{
		if (this.manager.Beat)
		{
			this.rotSpeed = 5f;
		}
		this.rotSpeed.Ease(0.1f * this.manager.tStep, 0f);
		this.rot += this.rotSpeed * this.manager.tStep;
		if (spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
		if (!this.isAttack)
		{
			// posOrig travels along moveDir, while moveFactor drives the sideways sweep at 0.375
			// of the travel speed.
			this.moveSpeed.Ease(0.05f * this.manager.tStep, 0.05f);
			this.posOrig += Geom.ToVectorDeg(this.moveSpeed * this.manager.tStep, this.moveDir);
			this.moveFactor += this.moveSpeed * 0.375f * this.manager.tStep;
			// The offset starts at +waveLength and falls as the eased factor rises; with
			// waveLength 1.5 and an eased value of 0.5 it is 1.5 - 3 * 0.5 = 0.
			float sideOffset = this.waveLength - this.waveLength * 2f * this.moveFactor.EaseInOut();
			this.pos = this.posOrig + Geom.ToVectorDeg(sideOffset, this.moveDir + 90f);
			this.bubble.transform.position = this.pos;
			this.UpdateEnemyPositions();
			// If shots have already burst the shield, the tiny delay makes the attack fire this
			// same frame.
			if (!this.shieldActive)
			{
				this.attackDelay = 0.001f;
			}
			if (this.attackDelay > 0f)
			{
				this.attackDelay -= this.manager.deltatime;
				if (this.attackDelay <= 0f)
				{
					if (this.shieldActive)
					{
						this.bubble.Burst();
						this.hurtDelay = 0.1f;
						this.shieldActive = false;
						foreach (EnemyBase enemyBase in this.enemyList)
						{
							if (enemyBase != null)
							{
								enemyBase.SetShake(0.06f, 0.06f, 0.01f, true);
								enemyBase.bounce.SetBounce(BounceType.HardFast);
							}
						}
					}
					this.isAttack = true;
					// Unlike UpdateNormalMove, the attack here ignores invokeEnemyAttack.
					foreach (EnemyBase enemyBase2 in this.enemyList)
					{
						if (enemyBase2 != null)
						{
							enemyBase2.Attack();
						}
					}
				}
			}
		}
		base.transform.position = this.pos;
	}

	public void PrepSerpentMove()
	{
		this.pos = this.transform.position.XY();
		this.posOrig = this.transform.position.XY();
		this.attackDelay = 2f;
		this.updatestate = this.UpdateSerpentMove;
		this.bubble.Flip(this.pos.x < 0f);
		// Picks a first target across the centre: a bubble at (5, 1) lies mostly sideways and
		// above, so it heads to (0, 2.5). A y of exactly 0 picks (0, -2.5).
		if (this.pos.x.Abs() > this.pos.y.Abs())
		{
			if (this.pos.y > 0f)
			{
				this.posTarget = new Vector2(0f, 2.5f);
			}
			else
			{
				this.posTarget = new Vector2(0f, -2.5f);
			}
		}
		else if (this.pos.x < 0f)
		{
			this.posTarget = new Vector2(-3f, 0f);
		}
		else
		{
			this.posTarget = new Vector2(3f, 0f);
		}
		this.moveDir = Geom.DegAngle(transform.position.XY(), this.posTarget);
		// The first velocity is 0.12 straight at the chosen target.
		this.velocity = Geom.ToVectorDeg(12f / 100f, this.moveDir);
		foreach (EnemyBase enemyBase in this.Enemies)
		{
			if (enemyBase != null)
			{
				enemyBase.Flip(this.pos.x > 0f);
			}
		}
	}

	private void UpdateSerpentMove()
	{
		Vector2 prevPos = this.pos;
		this.attackDelay -= this.manager.deltatime;
		// After 2 seconds the target tracks the player's position every frame.
		if (this.attackDelay <= 0f)
		{
			this.posTarget = this.manager.P1.transform.position.XY();
		}
		float maxSpeed = 0.1f;
		float speedStep = 0.1f / 100f * this.manager.tStep;
		// Each axis of velocity is stepped by speedStep toward +maxSpeed or -maxSpeed, depending
		// on which side of the target pos is on.
		if (this.pos.x > this.posTarget.x)
		{
			this.velocity.x.Step(speedStep, -maxSpeed);
		}
		else
		{
			this.velocity.x.Step(speedStep, maxSpeed);
		}
		if (this.pos.y > this.posTarget.y)
		{
			this.velocity.y.Step(speedStep, -maxSpeed);
		}
		else
		{
			this.velocity.y.Step(speedStep, maxSpeed);
		}
		this.pos += this.velocity * this.manager.tStep;
		this.transform.position = this.pos;
		this.bubble.transform.position = this.pos;
		// Flips only when pos crosses the target's x. The enemies always face the opposite way to
		// the bubble.
		if (this.pos.x < this.posTarget.x && prevPos.x >= this.posTarget.x)
		{
			this.bubble.Flip(true);
			foreach (EnemyBase enemyBase in this.Enemies)
			{
				if (enemyBase != null)
				{
					enemyBase.Flip(false);
				}
			}
		}
		else if (this.pos.x > this.posTarget.x && prevPos.x <= this.posTarget.x)
		{
			this.bubble.Flip(false);
			foreach (EnemyBase enemyBase2 in this.Enemies)
			{
				if (enemyBase2 != null)
				{
					enemyBase2.Flip(true);
				}
			}
		}
		if (this.manager.Beat)
		{
			this.rotSpeed = 5f;
		}
		this.rotSpeed.Ease(0.1f * this.manager.tStep, 0f);
		this.rot += this.rotSpeed * this.manager.tStep;
		if (this.spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
		this.UpdateEnemyPositions();
	}

	public void PrepMoveWithEnemy(EnemyBase enemy)
	{
		this.followEnemy = enemy;
		this.pos = enemy.transform.position.XY();
		this.transform.position = this.pos;
		this.bubble.transform.position = this.pos;
		this.updatestate = this.UpdateMoveWithEnemy;
		this.bubble.Flip(this.pos.x < 0f);
	}

	/// <summary>
	/// If the followed enemy is gone, the cluster stays where it last was, but spawnFactor still
	/// advances.
	/// </summary>
	private void UpdateMoveWithEnemy()
	{
		if (this.followEnemy != null)
		{
			Vector2 prevPos = this.pos;
			this.pos = this.followEnemy.transform.position.XY();
			this.transform.position = this.pos;
			this.bubble.transform.position = this.pos;
			if (this.pos.x < 0f && prevPos.x >= 0f)
			{
				this.bubble.Flip(true);
			}
			else if (this.pos.x > 0f && prevPos.x <= 0f)
			{
				this.bubble.Flip(false);
			}
		}
		if (this.spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
	}

	public void PrepMoveWithSelf()
	{
		this.pos = this.transform.position.XY();
		this.bubble.transform.position = this.pos;
		this.updatestate = this.UpdateMoveWithSelf;
		this.bubble.Flip(this.pos.x < 0f);
	}

	/// <summary>
	/// Something else moves this transform; this state only keeps the bubble on it and flips it
	/// when x crosses 0.
	/// </summary>
	private void UpdateMoveWithSelf()
	{
		Vector2 prevPos = this.pos;
		this.pos = this.transform.position.XY();
		this.bubble.transform.position = this.pos;
		if (this.pos.x < 0f && prevPos.x >= 0f)
		{
			this.bubble.Flip(true);
		}
		else if (this.pos.x > 0f && prevPos.x <= 0f)
		{
			this.bubble.Flip(false);
		}
		if (this.spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
	}

	/// <summary>
	/// posTarget is both the first destination and the home point saved in posOrig; waveLength is
	/// reused as the pause between attacks.
	/// </summary>
	public void PrepBatMove(Vector2 posTarget, float attackDelay, float attackInterval = 5f)
	{
		this.posTarget = posTarget;
		this.attackDelay = attackDelay;
		this.posOrig = posTarget;
		this.pos = this.transform.position.XY();
		// Stereo pan follows x, so x = 5 gives 0.5, and anything beyond ±10 clamps to ±1.
		float pan = (this.pos.x / 10f).Clamp(-1f, 1f);
		this.manager.sfx.PlayEnemyA(this.manager.sfx.sfxBatStep.RandomItem(), 1f, 1f, pan);
		this.updatestate = this.UpdateBatMove;
		this.bubble.Flip(this.pos.x < 0f);
		this.waveLength = attackInterval;
	}

	private void UpdateBatMove()
	{
		// The count is the snapshot length including null entries, so the layout keeps its slots
		// as bats disappear.
		int batCount = this.enemyList.Length;
		if (this.spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
		// Speeds up while more than 0.5 from the target and slows inside that radius, so the bats
		// settle in place.
		if (this.pos.DistanceTo(this.posTarget) > 0.5f)
		{
			this.moveSpeed.Step(0.05f / 100f * this.manager.tStep, 0.05f);
		}
		else
		{
			this.moveSpeed.Step(0.1f / 100f * this.manager.tStep, 0f);
		}
		this.pos = this.pos.EaseTowards(this.moveSpeed * this.manager.tStep, this.posTarget);
		this.transform.position = this.pos;
		this.bubble.transform.position = this.pos;
		if (batCount == 3)
		{
			this.rot += 1.5f * this.manager.tStep;
		}
		else
		{
			this.rot += 0.5f * this.manager.tStep;
		}
		this.attackDelay -= this.manager.deltatime;
		if (this.attackDelay <= 0f)
		{
			// The cycle alternates: the first expiry sends the bats to the dodge spot on their own
			// side for 3 seconds, and the next returns them home for waveLength seconds.
			if (!this.isAttack)
			{
				this.isAttack = true;
				if (this.pos.x > 0f)
				{
					// A cluster on the right (x > 0) uses dodge spot 1; anything else uses spot 0.
					this.posTarget = this.manager.P1.level.dodgespots[1].transform.position.XY();
				}
				else
				{
					this.posTarget = this.manager.P1.level.dodgespots[0].transform.position.XY();
				}
				this.attackDelay = 3f;
				float pan = (this.pos.x / 10f).Clamp(-1f, 1f);
				this.manager.sfx.PlayEnemyB(this.manager.sfx.sfxBatAttack, 1f, 1f, pan);
				for (int i = 0; i < this.enemyList.Length; i++)
				{
					if (this.enemyList[i] != null && !this.enemyList[i].isGrabbed)
					{
						// The cast expects every member of a bat cluster to be a CrystalBat.
						CrystalBat crystalBat = this.enemyList[i] as CrystalBat;
						crystalBat.AnimAttack();
						crystalBat.AttackFX();
					}
				}
			}
			else
			{
				this.isAttack = false;
				this.posTarget = this.posOrig;
				this.attackDelay = this.waveLength;
				float pan = (this.pos.x / 10f).Clamp(-1f, 1f);
				this.manager.sfx.PlayEnemyA(this.manager.sfx.sfxBatStep.RandomItem(), 1f, 1f, pan);
				for (int j = 0; j < this.enemyList.Length; j++)
				{
					if (this.enemyList[j] != null && !this.enemyList[j].isGrabbed)
					{
						CrystalBat crystalBat2 = this.enemyList[j] as CrystalBat;
						crystalBat2.AnimIdle();
					}
				}
			}
		}
		for (int k = 0; k < this.enemyList.Length; k++)
		{
			if (this.enemyList[k] != null && !this.enemyList[k].isGrabbed)
			{
				if (batCount == 3)
				{
					// Three bats share a ring of radius 0.55 spaced 120 degrees apart, spinning
					// three times as fast as other layouts.
					this.enemyList[k].SetPos(this.pos + Geom.ToVectorDeg(0.55f, this.rot + (float)(120 * k)));
				}
				else if (k == 0)
				{
					this.enemyList[k].SetPos(this.pos);
				}
				else
				{
					// With 4 bats, ringSpacing is 120, so ring offsets sit at rot+45, +165 and +285
					// degrees.
					float ringSpacing = 360f / (float)(batCount - 1);
					this.enemyList[k].SetPos(this.pos + Geom.ToVectorDeg(0.65f, this.rot + 45f + ringSpacing * (float)(k - 1)));
				}
			}
		}
	}

	/// <summary>
	/// Sends the cluster in a straight line at 0.03 per tStep and starts the attack animation at
	/// once.
	/// </summary>
	public void PrepBatLine(float moveDirection)
	{
		this.velocity = Geom.ToVectorDeg(0.03f, moveDirection);
		this.pos = this.transform.position.XY();
		float pan = (this.pos.x / 10f).Clamp(-1f, 1f);
		this.manager.sfx.PlayEnemyA(this.manager.sfx.sfxBatAttack, 1f, 1f, pan);
		this.updatestate = this.UpdateBatLine;
		this.bubble.Flip(this.pos.x < 0f);
		for (int i = 0; i < this.Enemies.Count; i++)
		{
			if (this.Enemies[i] != null && !this.Enemies[i].isGrabbed)
			{
				CrystalBat crystalBat = this.Enemies[i] as CrystalBat;
				crystalBat.AnimAttack();
				crystalBat.AttackFX();
			}
		}
	}

	private void UpdateBatLine()
	{
		int batCount = this.enemyList.Length;
		if (this.spawnFactor < 1f)
		{
			this.spawnFactor.Step(0.05f * this.manager.tStep, 1f);
		}
		this.pos += this.velocity * this.manager.tStep;
		this.transform.position = this.pos;
		this.bubble.transform.position = this.pos;
		this.rot += 0.5f * this.manager.tStep;
		for (int i = 0; i < this.enemyList.Length; i++)
		{
			if (this.enemyList[i] != null && !this.enemyList[i].isGrabbed)
			{
				if (i == 0)
				{
					this.enemyList[i].SetPos(this.pos);
				}
				else
				{
					float ringSpacing = 360f / (float)(batCount - 1);
					this.enemyList[i].SetPos(this.pos + Geom.ToVectorDeg(0.65f, this.rot + 45f + ringSpacing * (float)(i - 1)));
				}
			}
		}
		// Destroys the enemies once the cluster passes x = ±12 or y = ±9 on the side it is moving
		// toward.
		if (this.velocity.x > 0f && this.pos.x > 12f)
		{
			this.DestroyBubble();
		}
		if (this.velocity.x < 0f && this.pos.x < -12f)
		{
			this.DestroyBubble();
		}
		if (this.velocity.y > 0f && this.pos.y > 9f)
		{
			this.DestroyBubble();
		}
		if (this.velocity.y < 0f && this.pos.y < -9f)
		{
			this.DestroyBubble();
		}
	}

	/// <summary>
	/// Grabbed enemies are skipped and survive.
	/// </summary>
	private void DestroyBubble()
	{
		for (int i = 0; i < this.enemyList.Length; i++)
		{
			if (this.enemyList[i] != null && !this.enemyList[i].isGrabbed)
			{
				this.enemyList[i].DestroyEnemy();
			}
		}
	}

	private void UpdateEnemyPositions()
	{
		if (this.singleEnemy)
		{
			if (this.enemyList[0] != null && !this.enemyList[0].isGrabbed)
			{
				this.bobFactor += 0.015f * this.manager.tStep;
				// The x term runs at twice the rate of y with a 0.5 phase shift. x swings across
				// 0.1 and y across 0.2 of the eased range.
				float bobX = 0.05f - 0.1f * (this.bobFactor * 2f + 0.5f).EaseInOut();
				float bobY = 0.1f - 0.2f * this.bobFactor.EaseInOut();
				this.enemyList[0].SetPos(this.pos + new Vector2(bobX, bobY));
			}
			return;
		}
		else
		{
			// Enemies are spread evenly around the ring: with 4 they sit at rot + 0, 90, 180 and
			// 270 degrees, radius 0.675.
			float spacing = 360f / (float)this.numEnemies;
			for (int i = 0; i < this.numEnemies; i++)
			{
				if (this.enemyList[i] != null && !this.enemyList[i].isGrabbed)
				{
					this.enemyList[i].SetPos(this.pos + Geom.ToVectorDeg(0.675f, this.rot + spacing * (float)i));
				}
			}
			return;
		}
	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		// Once the shield is down, or before the cluster has half spawned in, overlaps are
		// ignored.
		if (!this.shieldActive || this.spawnFactor < 0.5f)
		{
			return;
		}
		this.hitDelay -= manager.deltatime;

		// The component checks run in order and the first match returns, so a collider counts as
		// only one kind of shot.
		Bolt bolt;
		if (collision.TryGetComponent(out bolt))
		{
			// A normal bolt never bursts the shield: it is consumed and feeds the meter, and the
			// bubble sound plays only if HitBounce reports a bounce.
			bool bounced = this.bubble.HitBounce();

			manager.HitFX(bolt.transform.position.XY());
			bolt.Destroy(true);
			if (this.manager.isClassic)
			{
				this.manager.P1.ReplenishClassicHit(base.transform.position.XY(), this.clusterID);
			}
			else
			{
				this.manager.P1.AddSuperBar(this.transform.position.XY(), 0.1f);
			}
			if (bounced)
			{
				this.manager.sfx.PlayImpactA(this.sfxBubble.RandomItem(), 1.2f + 0.2f.Random(), 1f, 0f);
			}
			return;
		}
		BoltSuper superBolt;
		if (collision.TryGetComponent(out superBolt))
		{
			// A super shot acts once per volley. Only a volleyID newer than the last one bursts
			// the bubble, and older or equal IDs are just destroyed. Ultrashots from a new volley
			// survive the hit.
			if (this.volleyID < superBolt.volleyID)
			{
				this.volleyID = superBolt.volleyID;
				this.BurstBubble(false, superBolt.isUltrashot);
				if (!superBolt.isUltrashot)
				{
					superBolt.Destroy(false);
					return;
				}
			}
			else
			{
				superBolt.Destroy(false);
			}
			return;
		}
		SpecialShot specialShot;
		if (collision.TryGetComponent(out specialShot))
		{
			// This trigger fires every physics step while a spell overlaps, so the ID list stops
			// one spell from bursting the shield repeatedly. OnImpact still runs each time.
			if (!this.spellHitIDs.Contains(specialShot.spellID))
			{
				hitDelay = 0.05f;
				this.spellHitIDs.Add(specialShot.spellID);
				this.BurstBubble(false, false);
			}
			specialShot.OnImpact();
			return;
		}
		DangerBullet d;
		if (collision.TryGetComponent<DangerBullet>(out d))
		{
			// A danger bullet bursts the bubble only when it both hurts enemies and is deflected.
			if (d.HurtEnemies && d.deflect)
			{
				this.BurstBubble(false);
			}
			return;
		}
		BulletBase bullet;
		if (collision.TryGetComponent(out bullet))
		{
			if (bullet.burstBubble)
			{
				this.BurstBubble(false);
			}
			bullet.OnBubbleHit(this);
			return;
		}
	}

	/// <summary>
	/// Without ignoreLVL or an ultrashot, a shield above level 0 loses one level instead of
	/// bursting. At level 2, two hits bring it to 0 and the third bursts it.
	/// </summary>
	public void BurstBubble(bool ignoreLVL, bool isUltraShot = false)
	{
		if (!ignoreLVL && this.bubble.lvl > 0 && !isUltraShot)
		{
			this.bubble.lvl--;
			this.bubble.DowngradeShield(this.bubble.lvl);
			this.bubble.Hit();
			this.bubble.SetBounce(BounceType.Soft);
			this.manager.WildShake(0.05f, 0.01f, 3);
		}
		else
		{
			this.shieldActive = false;
			this.bubble.Burst();
			this.manager.WildShake(0.1f, 0.01f, 3);
			// An ultrashot exposes the enemies at once; other bursts expose them after 0.15
			// seconds through Update.
			if (isUltraShot)
			{
				foreach (EnemyBase enemyBase in this.Enemies)
				{
					if (enemyBase != null)
					{
						enemyBase.Hurtable = true;
						enemyBase.SetCanBeGrabbed(true);
					}
				}
			}
			else
			{
				this.hurtDelay = 0.15f;
			}
			foreach (EnemyBase enemyBase2 in this.enemyList)
			{
				if (enemyBase2 != null)
				{
					enemyBase2.SetShake(0.06f, 0.06f, 0.01f, true);
					enemyBase2.bounce.SetBounce(BounceType.HardFast);
				}
			}
		}		
		// Both the downgrade and the burst reward the player.
		if (this.manager.isClassic)
		{
			this.manager.P1.ReplenishClassicHit(this.transform.position.XY(), this.clusterID);
			return;
		}
		this.manager.P1.AddSuperBar(this.transform.position.XY(), 0.1f);
	}

	/// <summary>
	/// invokeEnemyAttack is read only by UpdateNormalMove.
	/// </summary>
	public void SetAttackDelay(float d, bool invokeEnemyAttack = true)
	{
		this.attackDelay = d;
		this.invokeEnemyAttack = invokeEnemyAttack;
	}

	/// <summary>
	/// Shares spellHitIDs with the SpecialShot branch, so an explosion and a shot with the same
	/// spell ID burst the bubble only once.
	/// </summary>
	public void HitByExplosion(SpecialShot shot, int spellID)
	{
		if (!this.spellHitIDs.Contains(spellID))
		{
			hitDelay = 0.05f;
			this.spellHitIDs.Add(spellID);
			this.BurstBubble(false, false);
		}
	}

	public void SetClusterRotateSpeed(float spd)
	{
		this.clusterRotateSpeed = spd;
	}

	protected override void DoDestroy()
	{
		if (manager.bubbleClusters.Contains(this))
			manager.bubbleClusters.Remove(this);
		base.DoDestroy();
	}


	/// <summary>
	/// Signature shared by all per-frame movement routines stored in updatestate.
	/// </summary>
	private delegate void UpdateState();
}
