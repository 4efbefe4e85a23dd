/*
 * Runs a boss weak spot that orbits its offset at moveLength and moveAngle, bobs and fades in each
 * frame, and turns every kind of incoming hit into flash, shake, debris and super-bar gain before
 * passing the hit to the boss. Update rebuilds the position from the stored length and angle every
 * frame, so the setters only seed those values. Init must run before DefeatFX, which uses the
 * stored manager.
 */
using UnityEngine;

public class WeakSpotVario : WeakSpot {

	[SerializeField] private SpriteRenderer render;
	[SerializeField] private Animator anim;
	[SerializeField] private SpriteRenderer renderShimmer;
	[SerializeField] private SpriteRenderer renderGlow;
	[SerializeField] private Animator animGlow;
	private Shake shake;
	private float floatfactor = 0f;
	private float alpha;

	private float shimmerAlpha = 0.75f;
	private int shimmerInterval = 5;
	/// <summary>
	/// Last super-bolt volley that hit; it starts at 0, so a volley only registers if its volleyID
	/// is above the last one recorded.
	/// </summary>
	private int superboltID;

	// Pre-hit SFX and FX
	[SerializeField] private EffectAnim PreHitEffect;
	private int hitEffectCooldown;

	private float moveLength = 6f;
	private float moveAngle = 90;
	private Vector2 pos;
	private Vector2 offset;
	private int flashDelay;
	private int ticks = 0;

	[SerializeField] private Sprite[] debrisSprites;

	[SerializeField] private AudioClip[] sfxGlitchHits;
	private int hitindex;

	public bool move = false;

	GameManager manager;
	public void Init(GameManager manager) 
	{
		this.manager = manager;
		manager.AddAimable(this);
	}

	private void Awake() {
		// Seeds pos from the scene placement; the first Update overwrites it from moveLength and
		// moveAngle.
		pos = transform.position;
		shake = new Shake();
		anim.Play("stoneCrack4");
	}

	public void SetMoveLengthAndAngle(float l, float a)
    {
		moveLength = l;
		moveAngle = a;

		// Places the spot at once instead of waiting for the next Update.
		pos = Geom.ToVectorDeg(moveLength, moveAngle);
		transform.position = pos;
	}

	public void SetOffset(Vector2 offset) 
	{
		this.offset = offset;
	}

	public void UpdatePos() 
    {
		// Applies a new offset immediately without bob or shake; the next Update adds those back.
		transform.position = pos + offset;
	}
	protected override void Update() {
		base.Update();
		shake.Update();

		// Frame-based step scaled by Unity's time scale and the game's time factor; the per-frame
		// increments below multiply by it.
		float dtime = Time.timeScale * boss.manager.GetTimeFactor();

		if (move)
        {
			// Turns clockwise by 0.1 degrees per scaled frame, so a full turn takes 3600 frames at
			// dtime 1.
			moveAngle -= 0.1f * dtime;
		}

		pos = Geom.ToVectorDeg(moveLength, moveAngle);

		floatfactor += 0.015f * dtime;
		float floaty = 0.05f - 0.1f * Tween.EaseInOut(floatfactor);

		transform.position = pos + new Vector2(shake.offset.x, shake.offset.y + floaty) + offset;

		// Fades in from the default alpha of 0: at dtime 1 it takes 20 frames to reach 1, after
		// which the colour is no longer rewritten.
		if (alpha < 1f) {
			alpha += 0.05f * dtime;
			render.color = new Color(1f, 1f, 1f, alpha);
		}

		hitEffectCooldown--;

		// flashDelay counts unscaled Update calls, so a flash lasts 7 or 12 frames whatever the
		// time factor.
		if(flashDelay > 0) {
			flashDelay--;
			if(flashDelay <= 0) {
				render.material.SetFloat("_FlashAmount", 0f);
			}
		}

		ticks++;
		// Every 5th tick toggles the shimmer between 0.75 and 1; for example, tick 5 sets 1 and
		// tick 10 sets 0.75.
		if (ticks % shimmerInterval == 0) 
		{
			if (shimmerAlpha >= 1f)
			{
				shimmerAlpha = 0.75f;
			}
			else 
			{
				shimmerAlpha = 1f;
			}
			renderShimmer.color = new Color(1f, 1f, 1f, shimmerAlpha);
		}
	}

	public override void Collide(Collider2D collision) {
		// The Bolt and BoltSuper checks are independent, so a collider carrying both runs both
		// branches.
		Bolt bolt = collision.GetComponent<Bolt>();
		if (bolt != null) {
			render.material.SetFloat("_FlashAmount", 1);
			flashDelay = 7;
			shake.SetShake(0.03f, 0.03f);
			DebrisFX(1);
			boss.Hit(collision.gameObject);
			boss.manager.P1.AddSuperBar((Vector2)transform.position, 0.1f);
			// The bolt is destroyed after crediting the hit, so each bolt lands once.
			bolt.Destroy(true);
		}

		BoltSuper superBolt = collision.GetComponent<BoltSuper>();
		// Only a volley newer than the last recorded one counts, so repeated contacts from one
		// super bolt hit once per volley.
		if(superBolt != null && superboltID < superBolt.volleyID) {
			superBolt.OnHit(1);
			superboltID = superBolt.volleyID;
			render.material.SetFloat("_FlashAmount", 1);
			flashDelay = 12;
			boss.manager.SetFlash(Color.white, 0.2f);
			shake.SetShake(0.07f, 0.07f);
			DebrisFX(15);
			boss.manager.P1.AddSuperBar((Vector2)transform.position, 0.1f);
			boss.Hit(collision.gameObject);
		}
	}

	override protected void OnTriggerEnter2D(Collider2D collision) {
		// Collide already passes the hit to the boss, so the base handler would hit it twice.
		Collide(collision);
	}

	private void SplodeFX(int amount, float radius) {
		for(int i = 0; i < amount; i++) {
			Vector2 dir = Geom.ToVectorDeg(radius.Random(), 360f.Random());
			boss.manager.SplodeFXSmall(transform.position + dir.XYZ());
		}
	}

	private void DebrisFX(int amount) {
		for(int i = 0; i < amount; i++) {
			// Scatters debris at a random angle within a small radius around the spot.
			Vector2 dir = Geom.ToVectorDeg(0.16f.Random(), 360f.Random());
			boss.manager.CreateDebris(transform.position + dir.XYZ(), debrisSprites.RandomItem(), true, true);
		}
	}

	public void DefeatFX() 
	{
		// Stops the spot being targeted before the effects play.
		manager.RemoveAimable(this);
		float count = 10f;
		Vector2 p = transform.position.XY();
		for(int i = 0; i < count; i++)
        {
			// Ten evenly spaced directions, 36 degrees apart; debris is jittered off each
			// direction while the explosions stay on it.
			float angle = (360f / count) * i;
			float arcangle = angle + 15f.Slingr();
			float dist = 1f;
			Debris d = boss.level.manager.CreateDebris(p + Geom.ToVectorDeg(dist, arcangle), debrisSprites.RandomItem(), true, true);
			if(d != null) 
			{
				d.SetVelocity(Geom.ToVectorDeg((0.1f + 0.05f.Random()), arcangle));
			}
			boss.level.manager.SplodeFXBig(p + Geom.ToVectorDeg(dist, angle), 0.75f, 1f);
		}
	}

	public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot) {
		render.material.SetFloat("_FlashAmount", 1);
		flashDelay = 12;
		boss.manager.SetFlash(Color.white, 0.2f);
		shake.SetShake(0.07f, 0.07f);
		DebrisFX(15);
		boss.manager.P1.AddSuperBar((Vector2)transform.position, 0.1f);
		// Uses the same heavy feedback as a super bolt, then forwards the explosion details to the
		// boss.
		boss.HitByExplosion(hitpos, damage, specialShot);
	}

	public override bool HurtByBullet(BulletBase bullet, int damage) {
		render.material.SetFloat("_FlashAmount", 1);
		flashDelay = 7;
		shake.SetShake(0.03f, 0.03f);
		DebrisFX(1);
		boss.HitByBullet(bullet);
		boss.manager.P1.AddSuperBar((Vector2)transform.position, 0.1f);
		// Always reports the bullet as absorbed.
		return true;
	}
}
