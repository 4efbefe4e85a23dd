/*
 * Drives a scarecrow enemy that loops around the arena: it fades in on one side, attacks, leaves
 * along an arc and sweeps round to the opposite side, then repeats. Update runs either that
 * movement state machine or, once grabbed, a pull-in sequence that ends with the player stabbed,
 * and both reuse the shared action, moveDelay and moveFactor fields with different meanings. Init
 * or InitKing must run after spawn to set the level, start state and HP maximum; the king variant
 * has more HP, fires extra shots and can report to the boss HUD. Bolts and deflected bullets deal
 * damage through Collide and OnTriggerEnter2D.
 */
using UnityEngine;

public class EnemyScarecrow : EnemyBase
{
	private float turnFactor = 1f;
	private float turnDelay = 0f;
	private float moveDelay = 1f;
	private float moveFactor = 1f;
	private float shootDelay = 0f;
	private float shootFXFactor = 1f;
	[SerializeField]
	private SpriteRenderer renderShootCircle;
	[SerializeField]
	private SpriteRenderer renderGlow;
	[SerializeField]
	private EffectAnim PreHitSplode;
	[SerializeField]
	private Animator animGlow;

	private float speedFactor = 1f;
	private float speedFactorTarget = 1f;

    public override void Awake()
    {
        // One random phase is shared by the body and glow animators so the two layers stay in
        // step.
        float t = NumExtensions.Random(1f);
		anim.Play("scarecrowIdle", 0, t);
		animGlow.Play("scarecrowGlowIdle", 0, t);

		// pos is the logical position that movement writes; Update adds bob and shake on top of it
		// each frame.
		pos = transform.position;
		base.Awake();
		idleVoxDelay = 2f;

		render.material.SetFloat("_HSVRangeMin", 0f);
		render.material.SetFloat("_HSVRangeMax", 0.3f);
		render.material.SetVector("_HSVAAdjust", new Vector4(0f, 0f, 0f, 0f));
	}

	private int action = 0;
	public LevelManager_Elevator level;
	[SerializeField]
	private HPBar hpbar;
	private bool disableHPBar = false;
	private int hpMax = 0;

	public void Init(LevelManager_Elevator level, float shootDelay = 0.0001f)
	{
		this.level = level;
		// The delay argument lands in moveDelay, which action 0 counts down after the fade-in
		// before the first attack.
		moveDelay = shootDelay;

		// Snapshot of the starting HP, used by DecreaseHP to turn HP into a bar fraction.
		hpMax = HP;
		hpbar.Init(level.manager);
		// Spawning left of the origin marks the scarecrow as reversed, the same convention the
		// action 0 arc relies on (225 to 180 degrees ends on the left).
		if (transform.position.x < 0f)
		{
			render.flipX = true;
			reverse = true;
		}
		moveFactor = 0f;
		action = 0;
		Manager.sfx.PlayEnemyAttackB(sfxFadeIn, 1f, 1f, 0f);

		posOrig = transform.position;
		// Starts fully transparent; action 0 raises alpha as it slides in.
		render.color = new Color(1f, 1f, 1f, 0f);
		renderGlow.color = new Color(1f, 1f, 1f, 0f);
		render.material.SetFloat("_Alpha", 0f);
	}

	public void InitKing(BossBaseSurvival bossbase)
	{
		HP = 100;
		hpMax = HP;
		hitBonus = 50;
		// A non-null boss base means survival mode: the boss HUD replaces the floating HP bar.
		if (bossbase != null)
		{
			bossbase.SetHPMAX(HP);
			Manager.bossHUD.SetHPMax(HP);
			Manager.bossHUD.SetHP(HP);
			hpbar.gameObject.SetActive(false);
			isSurvival = true;
		}
		isKing = true;
		// Action -1 is the king-only entrance, which slides in from x = 8 or -8 before joining the
		// loop at the leave step.
		action = -1;
		moveFactor = 0f;
		moveDelay = 1f;
		if (!isSurvival)
		{
			moveDelay = 3f;
		}
		render.material.SetVector("_HSVAAdjust", new Vector4(0.85f, 0f, 0f, 0f));
		renderCrown.gameObject.SetActive(true);
	}

	public void InitCD(int cdIndex, int pieceIndex)
	{
		this.cdIndex = cdIndex;
		this.pieceIndex = pieceIndex;
	}

	private float bobFactor = 0f;
	private Vector2 playerGrabPos;
	private GrabChain chain;
	private Vector2 posOrig;
	private Vector2 posTarget;
	private float offsetLength;
	private float offsetAngle;
	 
	[SerializeField]
	private SpriteRenderer renderCrown;

	public override void Update()
	{
		float tg = Manager.tg;
		float t = Manager.tStep;
		if (isGrabbed)
		{
			UpdateGrabbed();
		}
		else
		{
			UpdateMovement(tg, t);

			//shoot fx
			if (shootFXFactor < 1f)
			{
				// The ring effect only runs after ShootProjectile resets shootFXFactor to 0; it
				// advances 0.035 per step until it reaches 1.
				NumExtensions.Step(ref shootFXFactor, 0.035f * t, 1f);
				float t2 = NumExtensions.FindMidFactor(shootFXFactor, 0f, 0.35f);
				float ringScale = 0.25f + 0.65f * Tween.EaseOut(t2);
				// Past 0.35 this second formula replaces the first, so the ring grows from 0.25 to
				// 0.9 and then on to 1.05, while the alpha fades out from 0.35 to 1.
				if (shootFXFactor > 0.35f)
				{
					ringScale = 0.9f + 0.15f * Tween.EaseOut(NumExtensions.FindMidFactor(shootFXFactor, 0.35f, 0.75f));
				}
				float ringAlpha = 1f - 1f * Tween.EaseOut(NumExtensions.FindMidFactor(shootFXFactor, 0.35f, 1f));
				renderShootCircle.transform.localScale = new Vector3(ringScale, ringScale, 1f);
				renderShootCircle.color = new Color(1f, 1f, 1f, ringAlpha);
				if (shootFXFactor >= 1f)
				{
					renderShootCircle.enabled = false;
				}
			}
			// Bobbing pauses while grabbed, because this line sits in the non-grabbed branch.
			bobFactor += 0.01f * t;
		}
		if (isKing)
		{
			if (isSurvival)
			{
                Manager.bossHUD.SetHP(HP);
			}
			// The crown copies the body alpha so it fades in and out with the scarecrow.
			renderCrown.color = new Color(1f, 1f, 1f, render.color.a);
		}
		float bobY = 0.1f - 0.2f * Tween.EaseInOut(bobFactor);
		UpdateShake();
		transform.position = pos + shakeOffset + new Vector2(0f, bobY);
		canHurtDelay -= Manager.deltatime;
		bounce.Update();
		render.transform.localScale = bounce.scale;
		UpdateSpawn();
		renderGlow.flipX = render.flipX;
		// flashDelay counts frames, not seconds: one tick per Update, and the flash is cleared
		// when it reaches zero.
		if (flashDelay > 0)
		{
            flashDelay--;
			if (flashDelay <= 0)
			{
				render.material.SetFloat("_FlashAmount", 0f);
			}
        }
	}

	/// <summary>
	/// The action checks are separate ifs in order -1, 0, 1, 2, 3, 4, so a state that switches to a
	/// later one runs that state's code in the same frame.
	/// </summary>
	private void UpdateMovement(float tg, float t)
	{
		//move
		if (action == -1)
		{
            // This step ignores t, so the entrance speed is per frame rather than scaled.
            NumExtensions.Step(ref moveFactor, 0.01f, 1f);
			if (pos.x < 0)
			{
				reverse = true;
				pos.x = -8f + 1f * Tween.EaseOut(moveFactor);
			}
			else
			{
                reverse = false;
				pos.x = 8f - 1f * Tween.EaseOut(moveFactor);
			}
			pos.y = 0f;

			float a = 1f * NumExtensions.FindMidFactor(moveFactor, 0f, 1f);
            render.color = new Color(1f, 1f, 1f, a);
            renderGlow.color = new Color(1f, 1f, 1f, a);
            render.material.SetFloat("_Alpha", a);

			// When the entrance delay runs out the king goes straight to the leave step (action
			// 3), so its first attack comes only after a full lap.
			if (NumExtensions.Countdown(ref moveDelay, tg))
			{
				canGrab = true;
				level.TurnOnFlashlight();
				//start
				posOrig = pos;
				moveFactor = 0f;
				action = 3;
				Manager.sfx.PlayEnemyAttackB(sfxFadeOut, 1f, 1f, 0f);
                reverse = !reverse;

                if (isSurvival) 
				{
					Manager.bossHUD.Show();
				}
			}
		}
		if (action == 0)
		{
            if (moveFactor < 1f)
            {
                // Position lies on a circle of radius |posOrig.x|: a reversed scarecrow moves from
                // 225 to 180 degrees and ends on the left, others from 45 to 0 and end on the
                // right.
                moveFactor += 0.01f * t;
				if (reverse)
				{
                    pos = Geom.ToVectorDeg(posOrig.x.Abs(), 225f - 45f * Tween.EaseOut(moveFactor));
                }
                else 
				{
                    pos = Geom.ToVectorDeg(posOrig.x.Abs(), 45f - 45f * Tween.EaseOut(moveFactor));
				}

                float a = 0.2f + 0.8f * NumExtensions.FindMidFactor(moveFactor, 0f, 1f);
                render.color = new Color(1f, 1f, 1f, a);
                renderGlow.color = new Color(1f, 1f, 1f, a);
                render.material.SetFloat("_Alpha", a);
                // The player can grab it only once it is more than half visible.
                if (a > 0.5f)
                {
                    canGrab = true;
                }
            }
			else
			{
                // Once in place it waits out moveDelay, using Manager.deltatime here rather than
                // the tg countdown used in other states.
                moveDelay = moveDelay - Manager.deltatime;
                if (moveDelay <= 0f)
                {
					//attack
					action = 1;
					moveDelay = 1f;
					anim.Play("scarecrowAttack", 0, 0f);
					animGlow.Play("scarecrowGlowAttack", 0, 0f);
					anim.speed = 1f;
					bounce.BounceMini();
					Manager.sfx.PlayEnemyAttackB(sfxAttack, 1f, 1f, 0f);
				}
            }
        }
		// Action 1 holds for one tg-second while the attack animation plays, then action 2 waits
		// another before leaving.
		if (action == 1)
		{
			if (NumExtensions.Countdown(ref moveDelay, tg))
			{
				action = 2;
				moveDelay = 1f;
            }
		}

		if (action == 2)
		{
			if (NumExtensions.Countdown(ref moveDelay, tg))
            {
				posOrig = pos;
				moveFactor = 0f;
                action = 3;
                Manager.sfx.PlayEnemyAttackB(sfxFadeOut, 1f, 1f, 0f);
                // Flipping reverse picks the exit arc: a scarecrow on the left exits from 180
                // toward 135 degrees (up), one on the right from 360 toward 315 (down).
                reverse = !reverse;
            }
		}

		if (action == 3)
		{
            moveFactor += 0.02f * t;
            hpbar.Hide();
            // While it is away the bar stays hidden and DecreaseHP stops updating it.
            disableHPBar = true;

            //leave
            if (reverse)
            {
                pos = Geom.ToVectorDeg(posOrig.x, 360f - 45f * Tween.EaseIn(moveFactor));
            }
            else
            {
                pos = Geom.ToVectorDeg(posOrig.x.Abs(), 180f - 45f * Tween.EaseIn(moveFactor));
            }

            if (moveFactor < 0.25f)
            {
                // Alpha drops from 1 to 0.2 over the first quarter of the exit; after that it can
                // no longer be grabbed.
                float a = 1f - 0.8f * NumExtensions.FindMidFactor(moveFactor, 0f, 0.25f);
                render.color = new Color(1f, 1f, 1f, a);
                renderGlow.color = new Color(1f, 1f, 1f, a);
                render.material.SetFloat("_Alpha", a);
            }
            else
            {
                canGrab = false;
            }

            if (moveFactor >= 1f)
            {
				action = 4;
				moveDelay = 1f;
				moveFactor = 0f;
            }
		}

		if (action == 4)
		{
			float prevDelay = moveDelay;
			// t2 rises from 0 to 1 as moveDelay counts down, sweeping 90 degrees round the circle:
			// over the top from 135 to 45, or under the bottom from 315 to 225.
			float t2 = 1f - NumExtensions.FindMidFactor(moveDelay, 0f, 1f);


            if (reverse)
            {
                pos = Geom.ToVectorDeg(posOrig.x, 315f - 90f * t2);
            }
            else
            {
                pos = Geom.ToVectorDeg(posOrig.x.Abs(), 135f - 90f * t2);
            }

            if (NumExtensions.Countdown(ref moveDelay, tg))
			{
                // Negating posOrig.x moves the anchor to the other side; reverse is left
                // unchanged, so action 0 next ends on that opposite side.
                posOrig.x = -posOrig.x;
                action = 0;
				disableHPBar = false;
                Manager.sfx.PlayEnemyAttackB(sfxFadeIn, 1f, 1f, 0f);
            }

			// Comparing with the previous delay flips the sprite only once, on the frame the delay
			// crosses 0.5, halfway round the sweep.
			if (moveDelay < 0.5f && prevDelay >= 0.5)
			{
				render.flipX = !render.flipX;
			}
        }
	}

    public override void Defeat()
	{
		Manager.HitSplodeFX(transform.position, "hitsplode");
		Manager.sfx.StopEnemyC();
		if (isKing)
		{
			Manager.CreateRipple(transform.position, true, true, true, 1000000);
			Manager.UnlockAchievement("scarecrowKing");

			if (isSurvival)
			{
				Manager.bossHUD.Hide();
				level.TurnOffFlashlight();
				// The extra flash, warning and scoring apply only when the level is a
				// LevelManager_Survival.
				if (level as LevelManager_Survival != null)
				{
					Manager.SetFlash(Color.white, 0.5f, 0.05f, 0f, "FlashLayer", 0);
					level.manager.P1.StartWarning();
					level.SetWarningDelay(1.5f);
					Manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);

					if (Manager.isClassic)
					{
						Manager.P1.AddMultiplyerBonus(transform.position, 100);
						GameInfo.gamemaster.AddPoints(Manager.CalculatePoints(100));
					}
					else
					{
						Manager.P1.AddSuperHit(transform.position, -1, 100);
						// Outside classic mode the score scales with the player's superbolt hit
						// count, 1000 points per hit.
						GameInfo.gamemaster.AddPoints(1000 * Manager.P1.superboltHits);
					}
				}
            }
			else if (cdIndex != -1)
			{
				Instantiate(PrePlatePiece, base.transform.position, Quaternion.identity).Init(Manager, cdIndex, pieceIndex);
			}
		}
        base.Defeat();
	}

	public override void OnDefeat()
	{
		if (!isKing)
		{
			// Only regular scarecrows blow up nearby enemies, within radius 5.5.
			Manager.SplodeEnemies(transform.position, 5.5f, true, base.gameObject);
		}
		base.OnDefeat();
	}

	public override void FXDefeat(bool noGravity = false)
	{
		// Every active DangerBullet is silenced and deactivated, which clears the scarecrow's
		// shots from the screen.
		GameObject[] array = GameObject.FindGameObjectsWithTag("DangerBullet");
		foreach (GameObject gameObject in array)
		{
			DangerBullet bullet;
			if (gameObject.TryGetComponent<DangerBullet>(out bullet))
			{
				bullet.StopSound();
				gameObject.SetActive(false);
			}
		}
		Manager.WildShake(0.06f, 0.06f, 3);
		Vector2 center = transform.position.XY();

		float burstCount = 10f;
		// Ten bursts at 36-degree spacing on a ring of radius 1; each debris piece gets a random
		// angle offset from Slingr(15f) and flies outward along that angle.
		for (int i = 0; i < burstCount; i++)
		{
			float burstAngle = 360f / burstCount * i;
			float debrisAngle = burstAngle + NumExtensions.Slingr(15f);
			float burstRadius = 1f;
			Debris debris = Manager.CreateDebris(center + Geom.ToVectorDeg(burstRadius, debrisAngle), DebrisSprites.RandomItem(), showstone: true, smoketrail: true, 100);
			// CreateDebris can return null, and then that piece gets no velocity.
			if (debris != null)
			{
				debris.SetVelocity(Geom.ToVectorDeg(0.1f + NumExtensions.Random(0.05f), debrisAngle));
			}
			Manager.SplodeFXBig(center + Geom.ToVectorDeg(burstRadius, burstAngle), 0.75f, 1f);
		}
	}

	[SerializeField]
	private AudioClip sfxAttack;
	[SerializeField]
	private AudioClip sfxCharge;
	[SerializeField]
	private AudioClip sfxGrab;
	[SerializeField]
	private AudioClip sfxGrabVox;
	[SerializeField]
	private AudioClip sfxFadeIn;
	[SerializeField]
	private AudioClip sfxFadeOut;
	private int voxHurtIndex;

	private float idleVoxDelay;
	private int idleVoxIndex;
	private int hurtVoxIndex;
	public bool IsFirst = false;
	private bool ostPlayed = false;
	private bool reverse;
	private bool isKing = false;
	private bool canGrab;
	private bool isSurvival = false;

	protected void OnTriggerEnter2D(Collider2D collision)
	{
		Collide(collision);
		DangerBullet bullet;
		if (collision.TryGetComponent<DangerBullet>(out bullet))
		{
			if (!isdead)
			{
				if (bullet.HurtEnemies)
				{
					// Only a bullet that hurts enemies and has been deflected kills the scarecrow
					// outright, whatever its HP.
					if (bullet.deflect)
					{
						powerdeath = true;
						Defeat();
						Manager.WildShake(0.12f, 0.03f, 3);
					}
				}
				else
				{
					return;
				}
			}
			return;
		}
	}

	public override void Collide(Collider2D collision)
	{
	    // Stops damage and defeat from repeating after HP has already run out.
	    if (HP <= 0) return;//hp error prevention gate
        if (!Hurtable) return;
		
		Bolt bolt = collision.GetComponent<Bolt>();
		if (!(bolt != null))
		{
			BoltSuper superBolt = collision.GetComponent<BoltSuper>();
			if (!(superBolt != null))
			{
				return;
			}
			if (!superBolt.CheckEnemyHit(this))
			{
				int damage = 10;
				// The king takes half damage (5 instead of 10) from a second hit by the same
				// super-bolt volley, matched through the stored volleyID.
				if (isKing && volleyID == superBolt.volleyID)
				{
					damage = 5;
				}
				DecreaseHP(superBolt.GetDamage(damage));
				volleyID = superBolt.volleyID;
				if (HP <= 0)
				{
					superBolt.OnHit(hitBonus);
					powerdeath = true;
					hitBoltSuper = superBolt;
					// A killing super-bolt hands off to HitBySuperBolt instead of calling Defeat
					// here.
					HitBySuperBolt(superBolt);
				}
				else
				{
                    if (Manager.isClassic)
                    {
                        Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID, false);
                    }
                    else
                    {
                        Manager.P1.AddSuperBar(transform.position, 0.1f);
                    }
                    FXHit();
					superBolt.Destroy(false);
				}
				return;
			}
			return;
		}
		FXHit();
		DecreaseHP(bolt.GetDamage());
		hitBolt = bolt;
    
        // A regular bolt gives meter before the HP check, so it also gives meter on the killing
        // hit; a super bolt gives meter only on a non-lethal hit.
        if (Manager.isClassic)
        {
            Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID, false);
        } else {
            Manager.P1.AddSuperBar(transform.position, 0.1f);
        }
        if (HP <= 0)
		{
			Defeat();
		}
		else
		{
			Manager.HitFX(bolt.transform.position);
			HitByBolt();
			bolt.Destroy();
		}
	}
	

	public override void HitByBolt(bool noGravity = false)
	{
		Manager.sfx.PlayImpactA(sfxHits.RandomItem(), 1f, 1f, 0f);
		// Each surviving hit raises speedFactorTarget by 0.2, capped at 3: ten hits from 1 reach
		// the cap.
		speedFactorTarget += 0.2f;
		speedFactorTarget = speedFactorTarget.Clamp(1f, 3f);
    }

	private void OnTriggerStay2D(Collider2D collision)
	{
		// Runs once, for the first scarecrow only, when a Lommelykt overlaps it; the theme starts
		// only on an endless level.
		if (IsFirst && !ostPlayed && collision.GetComponent<Lommelykt>() != null)
		{
			ostPlayed = true;
			if (level as LevelManager_Endless != null)
			{
				(level as LevelManager_Endless).StartCatacombeTheme();
			}
		}
	}

	private int volleyID = -1;
	private int cdIndex = -1;
	private int pieceIndex = -1;
	[SerializeField]
	private PlatePiece PrePlatePiece;


	private void ShootProjectile()
	{
		shootFXFactor = 0f;
		renderShootCircle.enabled = true;
		renderShootCircle.transform.localPosition = new Vector3(render.flipX ? 0.35f : (-0.35f), 0f);
		renderShootCircle.flipX = render.flipX;
		float num = 0.02f;
		float x = 0.55f;
		float z = 0f;
		// When not flipped, the muzzle offset and angle mirror, from +0.55 and 0 degrees to -0.55
		// and 180.
		if (!render.flipX)
		{
			num = 0f - num;
			x = 0f - x;
			z = 180f;
		}
		// GetBullet may return null, and then that shot is skipped.
		DangerBullet bullet = level.GetBullet();
		if (bullet != null)
		{
			bullet.LaunchScarecrowBullet(base.transform.position.XY() + new Vector2(x, 0f), z, render.flipX);
			bullet.SetLayer("FrontLayer", 10);
		}
		// The king adds two more shots at 65 degrees either side of the main one.
		if (isKing)
		{
			DangerBullet bullet2 = level.GetBullet();
			if (bullet2 != null)
			{
				bullet2.LaunchScarecrowBullet(base.transform.position.XY() + new Vector2(x, 0f), z + 65f, render.flipX);
				bullet2.SetLayer("FrontLayer", 10);
			}
			DangerBullet bullet3 = level.GetBullet();
			if (bullet3 != null)
			{
				bullet3.LaunchScarecrowBullet(base.transform.position.XY() + new Vector2(x, 0f), z - 65f, render.flipX);
				bullet3.SetLayer("FrontLayer", 10);
			}
		}
		SetShake(0.06f, 0.06f, 0.01f, true);
		bounce.BounceSoft();
	}

    public override bool Grab(GrabChain chain)
	{
		isGrabbed = true;
		// The grab always succeeds from the scarecrow's side: the chain and the player are told it
		// failed, and the scarecrow then takes over.
		chain.GrabFail();
		Manager.Level.PlayerSavant.GrabFail();
        render.sortingOrder = 100;
        render.color = new Color(1f, 1f, 1f, 1f);
        render.material.SetFloat("_FlashAmount", 0f);
        this.chain = chain;
		// These reset the shared state fields for UpdateGrabbed: a 0.35 s pause, then a pull from
		// 0 to 1.
		action = 0;
		moveDelay = 0.35f;
		moveFactor = 0f;
		render.material.SetFloat("_Alpha", 1f);
        render.color = new Color(1f, 1f, 1f, 1f);
        renderGlow.color = new Color(1f, 1f, 1f, 0f);
        // Both animators stop so the sprite holds still until the bite animation restarts at the
        // end of the pull.
        anim.enabled = false;
		animGlow.enabled = false;
		
		// The player's position at grab time is the start point of the pull.
		playerGrabPos = Manager.P1.transform.position;
		SetShake(0.06f, 0.06f, 0.01f, true);

		Manager.sfx.StopAll();
		Manager.sfx.PlayOneShotStrong(sfxGrab, 1f);
		return true;
	}

	public override void OnPickup(PlayerBase player)
	{
		
	}

	public override bool CanGrab(out bool dieOnGrab)
	{
		if (!GameInfo.CanGrabBigEnemies)
		{
			dieOnGrab = false;
			return false;
		}
		// When grabbing big enemies is allowed, a grab always kills, but it only succeeds while
		// canGrab is set, which the movement states turn on and off as it fades.
		dieOnGrab = true;
		return canGrab;
	}

	private void UpdateGrabbed()
	{
		if (action == 0)
		{
			// Unscaled time keeps the sequence running even if the time scale is slowed.
			moveDelay = moveDelay - Manager.deltatimeUnscaled;
			if (moveDelay <= 0f)
			{
				action = 1;
				moveDelay = 0f;	
			}
		}

		if (action == 1)
		{
			NumExtensions.Step(ref moveFactor, 0.05f * Manager.deltastepUnscaled, 1f);
			// The player and chain end are eased from the grab point toward pos, and the chain
			// length shrinks to the remaining distance.
			Vector2 pullPos = playerGrabPos + (pos - playerGrabPos) * Tween.EaseIn(moveFactor);
			Manager.P1.SetPosExternal(pullPos);
			chain.SetPosExternal(pullPos);
			chain.SetLengthExternal(Geom.Distance(pullPos, pos));

			// At 0.95 the sequence ends: the tag is cleared, the player is stabbed, flung and
			// placed 0.8 to the side and 0.25 above, and action 2 leaves UpdateGrabbed doing
			// nothing more.
			if (moveFactor >= 0.95f)
			{
				base.gameObject.tag = "Untagged";
				Manager.Level.PlayerSavant.Stab(!render.flipX, 0.75f);
                Manager.Level.PlayerSavant.SetDeadVelocity(new Vector2(render.flipX ? 0.09f : (-0.09f), 0.09f));
                Manager.Level.PlayerSavant.HideChains();
				Manager.SetFlash(Color.red, 0.25f, 0.01f, 0.1f, "FlashLayer", 0);
				Manager.WildShake(0.24f, 0.03f, 3);
                Manager.sfx.PlayStrong(Manager.sfx.sfxFinalStab, 1f, 1f, 0f, -1);
                Manager.sfx.PlayOneShotStrong(sfxGrabVox, 1f);
                Manager.P1.SetPosExternal(new Vector2(render.flipX ? (pos.x - 0.8f) : (pos.x + 0.8f), pos.y + 0.25f));
				Manager.Level.TurnOffFlashlight();
				bounce.BounceHardFast();

                action = 2;
				anim.enabled = true;
				anim.Play("scarecrowBite", 0, 0f);
                SetShake(0.12f, 0.12f, 0.03f, false);
				render.sortingLayerName = "FrontLayer";
				render.sortingOrder = 2;
				transform.localEulerAngles = Vector3.zero;
            }
		}
	}

	public override void DecreaseHP(int value)
	{
		base.DecreaseHP(value);
		// The bar fraction is HP over the max stored in Init or InitKing, and it is skipped while
		// the bar is hidden or HP is gone.
		if (!disableHPBar && HP > 0)
		{
			hpbar.SetHPFactor((float)HP / hpMax);
		}
	}
}
