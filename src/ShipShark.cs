/*
 * Reacts when a projectile enters this shark's trigger: it plays the hurt clip, passes damage and
 * a flash to the linked SharkShip, shakes itself, adds to P1's super bar and destroys the
 * projectile. Init must run before Update, as it sets the manager, the shake and the rest
 * position. Voice lines other than stun and defeat are skipped while a stun clip is still playing.
 */
using UnityEngine;

public class ShipShark : SpriteAnimator {

	public int sharkID = 0;
	/// <summary>
	/// Counted down in manager.tStep units; FlashHurt(7) keeps the red-orange flash on until 7
	/// units have passed.
	/// </summary>
	float flashDelay = 0f;
	[SerializeField] SharkShip ship = null;
	Shake shake;
	GameManager manager;
	Vector2 bobfactors;
	bool greetFlip = false;
	/// <summary>
	/// Seconds left of the stun clip, counted down by Time.deltaTime.
	/// </summary>
	float stunVoxDelay = 0f;
	[Header("VOX")]
	[SerializeField] AudioClip voxLaugh = null;
	[SerializeField] AudioClip voxGreetA = null;
	[SerializeField] AudioClip voxGreetB = null;
	[SerializeField] AudioClip voxHit = null;
	[SerializeField] AudioClip voxStun = null;
	[SerializeField] AudioClip voxDefeatFinal = null;
	[SerializeField] AudioClip voxShark = null;

	void Awake () {
	}

	public void Init (GameManager manager) {
		this.manager = manager;
		pos = transform.localPosition;
		shake = new Shake();
		bobfactors.x = NumExtensions.Random(2f);
		bobfactors.y = NumExtensions.Random(2f);
	}

	void Update () {
		stunVoxDelay -= Time.deltaTime;
		if (flashDelay > 0f) {
			flashDelay -= manager.tStep;
			if (flashDelay <= 0f)
			render.material.SetFloat ("_FlashAmount", 0f);
		}
		shake.Update();
		transform.localPosition = pos + shake.offset;
	}

	/// <summary>
	/// Highest super volley that has damaged this shark, so each volley hits it at most once: after
	/// volley 3 lands, other shots of volley 3 are ignored.
	/// </summary>
	int volleyID = -1;
	void OnTriggerEnter2D (Collider2D collision) {
		Bolt p = collision.GetComponent<Bolt>();
		if (p != null) {
			HurtAnim();
			ship.Hurt(1, false);
			shake.SetShake(0.06f,0f, true,0.01f,0.01f);
			p.Destroy(true);
			FlashHurt(7);
			ship.Flash(7,0.15f);
			manager.P1.AddSuperBar(transform.position, 0.1f);
			return;
		}
		BoltSuper s = collision.GetComponent<BoltSuper>();
		if (s != null) {
			if (s.volleyID > volleyID) {
			// Ultrashots fall through here without damage and are neither destroyed nor recorded.
			if (!s.isUltrashot) {
			volleyID = s.volleyID;
			PlayStun();
			HurtAnim();
			manager.P1.AddSuperBar(transform.position,0.1f);
			ship.Hurt(s.GetDamage(20),true);
			shake.SetShake(0.06f,0f, true,0.01f,0.01f);
			s.Destroy(false);
			FlashHurt(12);
			ship.Flash(12,0.5f);
			}
			}
			return;
		}
	}

	protected void FlashHurt (int d) {
		flashDelay = d;
		render.material.SetFloat ("_FlashAmount", 0.5f);
		render.material.SetColor ("_FlashColor", new Color (1f, 0.15f, 0f));
	}

	/// <summary>
	/// Only sharkID 0, 1 and 2 have clips; any other ID plays nothing. time is the normalized start
	/// point of the clip.
	/// </summary>
	public void HurtAnim (float time = 0f) {
		if (sharkID == 0)
		anim.Play("shipSharkTeal", 0, time);
		if (sharkID == 1)
		anim.Play("shipSharkBlue", 0, time);
		if (sharkID == 2)
		anim.Play("shipSharkRed", 0, time);
	}

	public void DefeatAnim (float time = 0f) {
		if (sharkID == 0)
		anim.Play("shipSharkTealDefeat", 0, time);
		if (sharkID == 1)
		anim.Play("shipSharkBlueDefeat", 0, time);
		if (sharkID == 2)
		anim.Play("shipSharkRedDefeat", 0, time);
	}


	public void StopAnim () {
		anim.speed = 0f;
	}

	public void PlayGreet () {
		if (stunVoxDelay > 0f) return;
		// Alternates the greetings, so successive calls play A, B, A and so on.
		greetFlip = !greetFlip;
		if (greetFlip)
		manager.sfx.PlayEnemyA(voxGreetA);
		else
		manager.sfx.PlayEnemyA(voxGreetB);
	}

	public void PlayLaugh () {
		if (stunVoxDelay > 0f) return;
		manager.sfx.PlayEnemyA(voxLaugh);
	}

	public void PlayHit () {
		if (stunVoxDelay > 0f) return;
		manager.sfx.PlayEnemyA(voxHit);
	}

	public void PlayStun () {
		stunVoxDelay = voxStun.length;
		manager.sfx.PlayEnemyA(voxStun);
	}

	public void PlayDefeat (float pitch = 1f) {
		manager.sfx.PlayEnemyA(voxDefeatFinal, 1f, pitch);
	}

	public void PlaySharkVOX () {
		if (stunVoxDelay > 0f) return;
		manager.sfx.PlayEnemyA(voxShark);
	}

}
