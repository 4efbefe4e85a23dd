/*
 * Runs a destructible block that can be aimed at and grabbed. It sleeps for wakeDelay seconds,
 * wobbles when it wakes, and after StartMoving steers toward the player at a capped speed. Init
 * must come before Update, since it supplies the manager used every frame and registers the block
 * as aimable; Defeat unregisters it and destroys the object. Bolts and bullets subtract HP and
 * cycle through sfxHits, while super bolts and explosions destroy it outright. A grabbed block
 * stops its own behaviour, and pickup ends it without debris.
 */
using UnityEngine;

public class EnemyVarioBlock : Aimable {
	public int HP;

	private GameManager manager;
	private LevelManagerBase level;

	public bool isGrabbed = false;

	/// <summary>
	/// Logical position; the rendered position adds the shake offset each frame.
	/// </summary>
	private Vector2 pos;

    public Shake shake;
	public EffectAnim Prefab_DestroyEffect;

	/// <summary>
	/// Counted in frames, not seconds.
	/// </summary>
	protected int flashDelay = 0;

	private float wakeDelay = 2;

	protected SpriteRenderer render;
	protected Animator anim;

	private bool isMoving = false;
	private Vector2 velocity;

	private float rotateShake = 0;
	private float rotateOffset = 0;

    private float animspeed = 1;

    /// <summary>
    /// Guards Defeat so it runs its effects, points and destruction once.
    /// </summary>
    public bool isdead { get; protected set; } = false;

    private int ticks = 0;

    public float ChargeAmount = 0.03f;
	public int numDebris = 15;
	[SerializeField]
	private Sprite[] debrisSprites;
	[SerializeField]
	private EffectAnim debrisEndFX;

    public bool NoPoints = false;

    public AudioClip[] sfxHits;
    public AudioClip sfxDestroy;
    int hitIndex = 0;

    bool isSurvival = false;

    public virtual void Awake() {
        shake = new Shake();
        render = GetComponent<SpriteRenderer>();
        anim = GetComponent<Animator>();
		pos = transform.position;
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return true;
    }

    public override int GetAimPriority()
    {
        return 100;
    }

    public virtual void Start() {
        
	}

	public void Init(GameManager manager, LevelManagerBase level) {
		this.manager = manager;
		this.level = level;
		manager.AddAimable(this);
	}

	public void SetWakeDelay(float w) {
		wakeDelay = w;
	}

	public virtual void Update() {
        shake.Update();
        transform.position = pos + shake.offset;

		if (flashDelay > 0) {
			flashDelay--;

			if (flashDelay <= 0) {
				render.material.SetFloat("_FlashAmount", 0);
			}
		}

		// A grabbed block still flashes and shakes but no longer wakes, moves or wobbles.
		if (isGrabbed) return;

		if (wakeDelay > 0) {
			wakeDelay -= manager.deltatime;
			if (wakeDelay <= 0) {
				// Waking starts a wobble of strength 5 with the first offset at 12.
				rotateShake = 5;
				rotateOffset = 12;
                shake.SetShake(0.05f, 0.05f, true, 0.01f, 0.01f);
            }
		}

		if (isMoving) {
			// Each axis accelerates by 0.00025 per tStep toward the player on its own and is
			// capped at 0.12 per tStep: from rest, an axis reaches the cap after 480 tStep units
			// of steady pursuit.
			float acceleration = 0.0025f*0.1f;

            float trackx = manager.P1.transform.position.x;
            float tracky = manager.P1.transform.position.y;

            if (pos.x > trackx) {
				velocity.x -= acceleration * manager.tStep;
			} else {
				velocity.x += acceleration * manager.tStep;
			}
			
			if (pos.y > tracky) {
				velocity.y -= acceleration * manager.tStep;
			} else {
				velocity.y += acceleration * manager.tStep;
			}

			velocity.x = Mathf.Clamp(velocity.x, -0.0025f*48, 0.0025f*48);
			velocity.y = Mathf.Clamp(velocity.y, -0.0025f*48, 0.0025f*48);

            pos += velocity * manager.tStep;

			// animspeed rises 0.001 per frame, not scaled by time, up to 3; anim.speed then scales
			// it by tg.
			if (animspeed < 3) {
				animspeed += 0.0001f * 10;
			}
		}
		anim.speed = animspeed * manager.tg;

		// Each pass lowers rotateShake by 0.5 and flips rotateOffset's sign at the new strength,
		// so starting from 5 the wobble ends after 10 passes and plays varioblockReady.
		if (ticks % 3 == 0 && rotateShake > 0) {
			rotateShake -= 0.5f;
			if (rotateShake <= 0) {
				rotateShake = 0;
				rotateOffset = 0;
				anim.Play("varioblockReady");
				anim.speed = 1;
			} else {
				if (rotateOffset > 0) {
					rotateOffset = -rotateShake;
				} else {
					rotateOffset = rotateShake;
				}
			}
		}
	}

	public void StartMoving() {
		isMoving = true;
	}

	public void SetSurvival() {
		isSurvival = true;
	}

    private void OnTriggerEnter2D(Collider2D collision) {
        Collide(collision);
	}

	public override void Collide(Collider2D collision) {
		// Hits on an already destroyed block are ignored. A plain Bolt is checked first and deals
		// its damage; a BoltSuper kills at once with NoPoints set, so no power is awarded.
		if (HP <= 0) return;

        Bolt b = collision.GetComponent<Bolt>();
        if (b != null)
        {
            shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);
            b.Destroy(true);

            manager.P1.AddSuperBar(transform.position, 0.1f);
            Flash(7);
            HP -= b.GetDamage();
            if (HP <= 0) {
                manager.sfx.PlayEnemyDefeatSingle(sfxDestroy);
                Defeat(true);
            } else {
                AudioClip sfx = sfxHits.StepIndex(ref hitIndex);
                manager.sfx.PlayImpactA(sfx);
            }
            return;
        }

        if (collision.GetComponent<BoltSuper>() != null)
        {
            NoPoints = true;
            manager.sfx.PlayPowerDeath(sfxDestroy);
            manager.P1.AddSuperBar(transform.position, 0.1f);
            Defeat(true);
            return;
        }
	}

	public void Flash(int delay) {
		flashDelay = delay;
		render.material.SetFloat("_FlashAmount", 1);
	}

	/// <summary>
	/// Sets HP to 0 before the effects so later hits are ignored. With fx, it spawns numDebris
	/// pieces living 0.5 to 1.25 seconds and the destroy effect if one is assigned.
	/// </summary>
	public virtual void Defeat(bool fx = true) {
		if (isdead) {
			return;
		}
		HP = 0;
		isdead = true;


		if (fx) {
			for (int i = 0; i < numDebris; i++) {
				Debris d = manager.CreateDebris(transform.position, debrisSprites.RandomItem(), true, true, 10);
				if (d != null) {
					d.SetLife(0.5f + NumExtensions.Random(0.75f));
					d.SetGlitchOnEnd();
				}
			}

			if (Prefab_DestroyEffect != null)
			{
				EffectAnim ea = Instantiate(Prefab_DestroyEffect,transform.position,Quaternion.identity);
				ea.manager = manager;
			}
		}

        // Power is awarded on every defeat except those flagged NoPoints, including pickup.
        if (!NoPoints)
        {
            manager.AddPower(ChargeAmount);
        }

        manager.RemoveAimable(this);
		Destroy(gameObject);
	}

    public override bool Grab(GrabChain chain)
    {
        isGrabbed = true;
        return true;
    }

	/// <summary>
	/// The VarioBlock spell is granted only when bullet grabbing is unlocked; the block is then
	/// removed without debris.
	/// </summary>
	public override void OnPickup(PlayerBase player) {
        if (GameInfo.UnlockBulletGrab)
        {
            player.ObtainSpell(SpellType.VarioBlock);
        }
        Defeat(false);
    }

	/// <summary>
	/// Sets both positions, so the next Update adds its shake offset to the grab point.
	/// </summary>
	public override void SetGrabPos(Vector2 p) {
		pos = p;
		transform.position = p;
	}

    /// <summary>
    /// Returns false with no effect once HP is at or below zero, and true after applying the
    /// damage.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
	{
        if (HP <= 0) return false;
		shake.SetShake(0.06f, 0.06f, true, 0.01f, 0.01f);

		manager.P1.AddSuperBar(transform.position, 0.1f);
		Flash(7);
		HP -= damage;
		if (HP <= 0) {
            manager.sfx.PlayEnemyDefeatSingle(sfxDestroy);
			Defeat(true);
		} else {
			AudioClip sfx = sfxHits.StepIndex(ref hitIndex);
			manager.sfx.PlayImpactA(sfx);
		}
        return true;
	}

    /// <summary>
    /// Ignores the damage value and always destroys the block, still awarding power unless NoPoints
    /// was set earlier.
    /// </summary>
    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
        manager.P1.AddSuperBar(transform.position, 0.1f);
        HP = 0;
        manager.sfx.PlayEnemyDefeatSingle(sfxDestroy);
        Defeat(true);
    }
}
