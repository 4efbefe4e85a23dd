/*
 * Runs a large totem enemy that fades in above a dodge spot, drops onto it, then hops back and
 * forth between the two dodge spots, tilting the elevator it lands on down and the other one up.
 * UpdateSpawn uses spawnAction 0 for the fade-in and 1 for the drop, then ends with spawnAction 2
 * and waitDelay 2, which hands control to the wait and jump cycle in Update. In Update, waitDelay
 * expiring starts a jump by resetting jumpFactor and swapping the target spot and both elevators;
 * jumpFactor reaching 1 lands it and sets waitDelay to 3. Once grabbed, Grab and UpdateGrabbed
 * reuse spawnAction, waitDelay and jumpFactor for a sequence that pulls the player in and ends in
 * a stab. Super bolts deal less damage on repeat hits from the same volley, and an HP bar shows
 * the ratio to the starting HP.
 */
using UnityEngine;
using Shapes;

public class EnemyTotem : EnemyBase {
	private float jumpFactor = 1;
    private float minijumpFactor = 1;

    private DodgeSpot dodgespot;
    private DodgeSpot dodgespotPrev;

	private Elevator elevator;
	private Elevator elevatorOpposite;

	private float sparkDelay = 0;

	private LevelManagerBase level;

    /// <summary>
    /// -1 until the first super bolt hits; later bolts from the same volley deal 5 instead of 10.
    /// </summary>
    int volleyID = -1;

    //state/internal
    Vector2 playerGrabPos;
    GrabChain chain;

	//state/jump
	Vector2 posOrig;
	Vector2 posTarget;

	//state/spawn
	int spawnAction = 0;
	float waitDelay = 0;
	Vector2 idleOffset;

    //sfx
    [SerializeField]
    AudioClip sfxSpawn;
    [SerializeField]
    AudioClip[] sfxJumps;
    [SerializeField]
    AudioClip[] sfxLands;
    [SerializeField]
    AudioClip sfxMiniLand;
    [SerializeField]
    AudioClip sfxGrab;

    [SerializeField]
    HPBar hpbar;
    /// <summary>
    /// Captured from HP at Init, so HP must already hold its starting value then; it is the
    /// denominator of the HP bar ratio.
    /// </summary>
    int maxHP;

    public override void Start() {
        base.Start();
    }

    public void Init(LevelManagerBase level, DodgeSpot spot) {
		this.level = level;
		Manager = level.manager;

        hpbar.Init(level.manager);

		dodgespot = spot;
		// The elevator on the spot's own side is the one tilted down on landing; the other is
		// raised.
		if (dodgespot.transform.position.x < 0) {
			elevator = level.elevatorL;
			elevatorOpposite = level.elevatorR;
		} else {
			elevator = level.elevatorR;
			elevatorOpposite = level.elevatorL;
		}
		dodgespotPrev = spot;

		// Starts 4 units above the spot and fully transparent; UpdateSpawn fades it in.
		transform.position = dodgespot.transform.position + new Vector3(0,4);
		pos = transform.position;
		render.flipX = pos.x < 0;

		render.color = new Color(1,1,1,0);

        idleOffset = new Vector2(0,0.315f);

        // Set to 1000 for the fade-in and cleared to 0 when the fade ends.
        canHurtDelay = 1000;

        Manager.sfx.PlayOneShot(sfxSpawn);
        anim.Play("spawn");
        maxHP = HP;
	}

	public override void Update() {
        // While grabbed, UpdateGrabbed drives everything and the hop cycle is skipped.
        if (isGrabbed)
        {
            UpdateGrabbed();
            base.Update();
            return;
        }

		// At 0.015 per tStep, a hop takes about 67 steps at tStep 1. Both end points are re-read
		// every frame so the totem follows spots that move with the elevators; x eases out, y
		// moves linearly, and an eased term adds up to 4 units of height.
		if (jumpFactor < 1) {
			jumpFactor += 0.015f * Manager.tStep;
			posTarget = dodgespot.transform.position.XY() + idleOffset;
			posOrig = dodgespotPrev.transform.position.XY() + idleOffset;
			pos.x = posOrig.x + (posTarget.x - posOrig.x) * Tween.EaseOut(jumpFactor);
			pos.y = posOrig.y + (posTarget.y - posOrig.y) * jumpFactor;
			pos.y += 4 * Tween.EaseOut(jumpFactor * 2);
            

            // Landing tilts the landing-side elevator to -0.5 and the opposite one to 1, then
            // waits 3 seconds before the next hop.
            if (jumpFactor >= 1)
            {
                Manager.WildShake(0.2f, 0.02f, 3);
                elevator.LandFX();
                elevator.shake.SetShake(0.05f, 0.05f, false, 0.01f, 0.01f);

                elevator.SetTargetY(-0.5f, 10, 0.1f);
                elevatorOpposite.SetTargetY(1f, 10, 0.1f);
                waitDelay = 3;

                anim.Play("land");
                Manager.sfx.PlayEnemyC(sfxLands.RandomItem());
            }
        }

		// While waiting, the totem is pinned to its spot plus idleOffset.
		if (waitDelay > 0) {
			pos = dodgespot.transform.position.XY() + idleOffset;

			// The small hop runs only after minijumpFactor is reset to 0 (MiniJump does this); at
			// 0.0325 per tStep it lasts about 31 steps and peaks near 0.75 units.
			if (minijumpFactor < 1) {
				NumExtensions.Step(ref minijumpFactor, 0.0325f * Manager.tStep, 1f);
                pos.y += 0.75f * Tween.EaseOut(minijumpFactor * 2);
                if (minijumpFactor >= 1)
                {
                    elevator.LandFX();
                    Manager.WildShake(0.08f, 0.02f, 3);
                    Manager.sfx.PlaySFXC(sfxLands.RandomItem(), 0.75f, 1.25f);
				}
			} 

			float prevWaitDelay = waitDelay;
			// When the wait runs out, both elevators level back to 0 and the destination flips:
			// from a spot with negative x to dodgespots[1] with the right elevator, otherwise to
			// dodgespots[0] with the left.
			if (waitDelay.Countdown(Manager.tg)) {
				anim.Play("jump", 0, 0);
				elevator.shake.SetShake(0f, 0.05f, true, 0.01f, 0.01f);
				elevator.SetTargetY(0f, 10, 0.035f);
				elevatorOpposite.SetTargetY(0f, 10, 0.035f);

				jumpFactor = 0f;
                Manager.sfx.PlayEnemyC(sfxJumps.RandomItem());
                Manager.WildShake(0.1f, 0.035f, 3);
                SetShake(0f, 0.05f, 0.01f, false);
                bounce.SetBounce(BounceType.Soft);
				// The spot being left becomes the start point of the hop tween.
				dodgespotPrev = dodgespot;

				if (dodgespot.transform.position.x < 0) {
					dodgespot = level.dodgespots[1];
					elevator = level.elevatorR;
					elevatorOpposite = level.elevatorL;
				} else {
					dodgespot = level.dodgespots[0];
					elevator = level.elevatorL;
					elevatorOpposite = level.elevatorR;
				}
			}
			// Comparing with the previous value plays readyjump only once, on the frame the wait
			// drops through 1 second.
			if (waitDelay <= 1 && prevWaitDelay > 1) {
				anim.Play("readyjump");
			}
		}
		base.Update();
	}

	public override void UpdateSpawn() {
		// Fade-in: at 0.01 per tStep it lasts about 100 steps, with the white flash falling from 1
		// to 0 as alpha rises from 0 to 1 and a spark every 0.1 seconds within 0.65 units.
		if (spawnAction == 0) {
			NumExtensions.Step(ref spawnFactor, 0.01f * Manager.tStep, 1);
			
			render.material.SetFloat("_FlashAmount", 1 - spawnFactor);
			render.material.SetColor("_FlashColor", Color.white);

			render.color = new Color(1,1,1,spawnFactor);
			sparkDelay -= Manager.deltatime;
			if (sparkDelay <= 0) {
				Manager.SparkFX(transform.position.XY() + Geom.ToVectorDeg(NumExtensions.Random(0.65f), NumExtensions.Random(360)));
				sparkDelay = 0.1f;

                SetShake(0.03f, 0.03f, 0.01f, true);
			}

			// The end of the fade makes the totem able to hurt the player and grabbable, because
			// CanGrab tests spawnAction > 0.
			if (spawnFactor >= 1) {
				spawnAction = 1;
				spawnFactor = 0;

				SetShake(0.05f, 0.05f, 0.01f, true);
				bounce.BounceMiniSoft();
				Manager.WildShake(0.05f, 0.01f, 3);
                canHurtDelay = 0;

                anim.Play("jump", 0, 0);
            }

			pos = dodgespot.transform.position.XY() + new Vector2(0,4) + idleOffset;
		}

		// Drop: over the first 35% of spawnFactor the height eases from 4 up to 5, over the rest
		// it eases in from 5 down to 0, relative to the spot.
		if (spawnAction == 1) {
			NumExtensions.Step(ref spawnFactor, 0.015f * Manager.tStep, 1);
			
			float newy = 0;
			if (spawnFactor < 0.35f) {
				newy = 4 + 1 * Tween.EaseOut(spawnFactor.FindMidFactor(0, 0.35f));
			} else {
				newy = 5 - 5 * Tween.EaseIn(spawnFactor.FindMidFactor(0.35f, 1));
			}

			pos = dodgespot.transform.position.XY() + new Vector2(0,newy) + idleOffset;
			
			if (spawnFactor >= 1) {
                elevator.LandFX();
                elevator.shake.SetShake(0.05f, 0.05f, false, 0.01f, 0.01f);
                Manager.sfx.PlayEnemyC(sfxLands.RandomItem());
                Manager.WildShake(0.2f, 0.02f, 3);

                elevator.SetTargetY(-0.5f, 10, 0.1f);
                elevatorOpposite.SetTargetY(1f, 10, 0.1f);
                // The first wait is 2 seconds, shorter than the 3 used after each hop.
                waitDelay = 2;

                spawnAction = 2;

                anim.Play("landOnly", 0, 0);
            }
		}
	}

	/// <summary>
	/// Levels both elevators, then places 10 debris pieces 36 degrees apart, each with up to 15
	/// degrees of jitter, 1 unit out, moving outward at 0.1 to 0.15, with a large explosion at each
	/// unjittered angle.
	/// </summary>
	public override void FXDefeat(bool noGravity=false) {

		elevator.SetTargetY(0, 10, 0.035f);
		elevatorOpposite.SetTargetY(0, 10, 0.035f);

		Manager.WildShake(0.32f, 0.02f, 3);

		Manager.SetFlash(Color.red, 0.15f, 0.01f);

		Manager.HitSplodeFX(transform.position, "hitsplode");

		Vector2 tpos = transform.position.XY();
		float maxdebris = 10;

		for (int i = 0; i < maxdebris; i++) {
			float angle = (360f/maxdebris) * i;
			float angleVariation = angle + NumExtensions.Slingr(15);
			float rad = 1f;
			Debris d = Manager.CreateDebris(tpos + Geom.ToVectorDeg(rad,angleVariation), DebrisSprites.RandomItem(), true, true, 30);
			
			if (d != null) {
				d.SetVelocity(Geom.ToVectorDeg(0.1f + NumExtensions.Random(0.05f), angleVariation));
			}

            Manager.SplodeFXBig(tpos + Geom.ToVectorDeg(rad,angle), 0.75f, 1);
		}
	}

	public override void OnDefeat() {
		// Blasts other enemies within 5.5 units and passes its own object to the call.
		Manager.SplodeEnemies(transform.position, 5.5f, true, gameObject);
		base.OnDefeat();
	}

	private void OnTriggerEnter2D(Collider2D collision) {
		Collide(collision);
	}

	public override void HitByBolt(bool noGravity=false) {
        base.HitByBolt(noGravity);
    }

    public override void HitBySuperBolt(BoltSuper superbolt)
    {
        // Does nothing when CheckEnemyHit returns true. Damage is GetDamage(5) for ultrashots or a
        // repeat volley and GetDamage(10) for a new volley: two bolts from volley 7 deal 10, then
        // 5.
        if (!superbolt.CheckEnemyHit(this))
        {
            SetShake(0.06f, 0, 0.01f, true);
            FlashHurt(7);
            if (superbolt.isUltrashot)
            {
                DecreaseHP(superbolt.GetDamage(5));
            }
            else
            {
                if (volleyID == superbolt.volleyID)
                {
                    DecreaseHP(superbolt.GetDamage(5));
                }
                else
                {
                    DecreaseHP(superbolt.GetDamage(10));
                }
            }
            volleyID = superbolt.volleyID;
            if (HP <= 0)
            {
                superbolt.OnHit(hitBonus);
                Defeat();
            }
            else
            {
                // A surviving totem consumes the bolt and rewards the player: classic mode
                // replenishes, other modes add 0.1 to the super bar.
                if (Manager.isClassic)
                {
                    Manager.P1.ReplenishClassicHit(transform.position, cluster.clusterID, false);
                }
                else
                {
                    level.manager.P1.AddSuperBar(transform.position, 0.1f);
                }
                superbolt.Destroy(false);
            }
        }
    }

    public override void DecreaseHP(int value)
    {
        base.DecreaseHP(value);
        // The bar is updated only while HP stays above zero, so a killing hit leaves its last
        // value.
        if (HP > 0)
        {
            hpbar.SetHPFactor((float)HP/maxHP);
        }
    }

    public override void FXHit() {
		FlashHurt(7);
		SetShake(0.03f, 0, 0.01f, true);
	}

	private void Flip() {
		render.flipX = !render.flipX;
	}

	private void MiniJump() {
		minijumpFactor = 0;
	}

    /// <summary>
    /// Grabbing always succeeds here but reports GrabFail to the chain and the player. It makes the
    /// totem fully visible and resets spawnAction to 0, waitDelay to 0.35 and jumpFactor to 0 so
    /// UpdateGrabbed can reuse them.
    /// </summary>
    public override bool Grab(GrabChain chain) {
        isGrabbed = true;
        chain.GrabFail();
        level.PlayerSavant.GrabFail();

        render.sortingOrder = 100;
        render.color = new Color(1,1,1,1);
        render.material.SetFloat("_FlashAmount", 0);
        this.chain = chain;
        spawnAction = 0;
        waitDelay = 0.35f;
        jumpFactor = 0;
        render.enabled = true;
        render.color = new Color(1f,1f,1f,1f);
        anim.enabled = false;
        

        playerGrabPos = Manager.P1.transform.position;
        SetShake(0.06f, 0.06f, 0.01f, true);
        Manager.sfx.StopAll();
        Manager.sfx.PlayOneShotStrong(sfxGrab);

        return true;
    }

    /// <summary>
    /// Left empty so the base pickup behaviour does not run.
    /// </summary>
    public override void OnPickup(PlayerBase player)
    {
        
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        // Grabbing needs the big-enemy unlock and a finished fade-in, and the grab is flagged to
        // kill the totem.
        if (!GameInfo.CanGrabBigEnemies)
        {
            dieOnGrab = false;
            return false;
        }

        dieOnGrab = true;
        return spawnAction > 0;
    }

    /// <summary>
    /// Uses unscaled time, so the sequence runs at full speed under slowdown. Phase 0 waits 0.35
    /// seconds; phase 1 pulls the player and the chain end from the grab position toward the totem,
    /// easing in at 0.05 per unscaled step.
    /// </summary>
    private void UpdateGrabbed() {
		if (spawnAction == 0) {
			waitDelay -= Manager.deltatimeUnscaled;
			if (waitDelay <= 0) {
				spawnAction = 1;
				waitDelay = 0;
			}
		}

        if (spawnAction == 1)
        {
            NumExtensions.Step(ref jumpFactor, 0.05f * Manager.deltastepUnscaled, 1);
            Vector2 newpos = playerGrabPos + (pos - playerGrabPos) * Tween.EaseIn(jumpFactor);
            Manager.P1.SetPosExternal(newpos);
            chain.SetPosExternal(newpos);
            chain.SetLengthExternal(Geom.Distance(newpos, pos));

            // At 95% the player is stabbed: the tag is cleared, the player is set beside the
            // totem, 0.8 units to the side and 0.25 up, and spawnAction 2 stops further pulling.
            if (jumpFactor >= 0.95f)
            {
                gameObject.tag = "Untagged";
                Manager.Level.PlayerSavant.Stab(!render.flipX, 0.75f);
                Manager.Level.PlayerSavant.SetDeadVelocity(new Vector2((render.flipX) ? 0.09f : -0.09f, 0.09f));
                Manager.SetFlash(Color.red, 0.25f, 0.01f, 0.1f);
                Manager.WildShake(0.24f, 0.03f, 3);
                Manager.sfx.PlayStrong(Manager.sfx.sfxFinalStab);
                Manager.P1.SetPosExternal(new Vector2((render.flipX == true)?pos.x-0.8f : pos.x+0.8f, pos.y+0.25f));
                Manager.Level.TurnOffFlashlight();
                Manager.Level.PlayerSavant.HideChains();

                bounce.BounceHardFast();

                spawnAction = 2;
                anim.enabled = true;
                anim.Play("crash", 0, 0);
                SetShake(0.12f, 0.12f, 0.03f, false);
                render.sortingLayerName = "FrontLayer";
                render.sortingOrder = 2;
                transform.localEulerAngles = Vector3.zero;
            }
        }
	}
}
