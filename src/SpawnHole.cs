/*
 * Animates a spawn hole that opens, emits bombs and closes again. Init must run once to supply the
 * managers and create the bounce and shake helpers. Each call to Appear restarts a cycle that sets
 * life, spawn delay and bomb count. Update then grows appearFactor while life lasts and shrinks it
 * afterwards, deactivating the object at zero. Along the way it spawns bombs once when the spawn
 * delay elapses and keeps the hole bobbing, spinning and squashing throughout. The gust sprites
 * share one colour whose alpha follows appearFactor.
 */
using System.Linq;using System;
using Shapes;
using UnityEngine;

public class SpawnHole : MonoBehaviour
{
	/// <summary>
	/// Read-only access to the fade disc whose inner colour Update animates during a flash.
	/// </summary>
	public Disc discFader
	{
		get
		{
			return this.discFade;
		}
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Must run before the first Update, which uses shake, bounce and manager. The current local
	/// position becomes the rest point the bob is applied around.
	/// </summary>
	public void Init(GameManager manager, LevelManagerBase level)
	{
		this.level = level;
		this.manager = manager;
		this.pos = base.transform.localPosition;
		this.bounce = new Bounce();
		this.shake = new Shake();
	}

	/// <summary>
	/// Here pos is written to the world position, while Update writes it as localPosition each
	/// frame.
	/// </summary>
	public void SetPos(Vector2 p)
	{
		this.pos = p;
		base.transform.position = this.pos;
	}

	private void Update()
	{
		this.ticks++;
		float tStep = this.manager.tStep;
		this.shake.Update();
		this.bounce.Update();
		// Both gust layers spin at rates scaled by rotateSpeedFactor, which follows appearFactor
		// while opening and rises toward 2 while closing.
		this.superGustParent.transform.localEulerAngles += new Vector3(0f, 0f, 5f * tStep * this.rotateSpeedFactor);
		this.gustParent.transform.localEulerAngles += new Vector3(0f, 0f, 7.5f * tStep * this.rotateSpeedFactor);
		this.bobFactor += 0.005f * tStep;
		// The hole circles its rest point on a radius of 0.06 times appearFactor. Since bobFactor
		// gains 0.005 per step, it completes one turn every 200 time steps.
		this.bobPos = Geom.ToVector3Deg(0.06f * this.appearFactor, -this.bobFactor * 360f, 0f);
		base.transform.localPosition = (Vector3)(this.pos + this.bobPos + this.shake.offset);
		float appearScale;
		// The flash fades the fade disc's inner green from 0.75 to 0 over about 14 steps (0.075
		// per step), keeping its outer edge fully transparent.
		if (this.flashFactor < 1f)
		{
			this.flashFactor.Step(0.075f * tStep, 1f);
			float green = 0.75f - 0.75f * Tween.EaseOut(this.flashFactor);
			Color colorInner = new Color(0f, green, 0f, 1f);
			this.discFade.ColorInner = colorInner;
            this.discFade.ColorOuter = new Color(colorInner.r, colorInner.g, colorInner.b, 0f);
		}
		// Life is measured in seconds of manager deltatime. While life is positive the hole opens,
		// and afterwards it closes.
		this.life -= this.manager.deltatime;
		if (this.life <= 0f)
		{
			if (this.appearFactor > 0f)
			{
				// Closing runs at 0.035 per step, so a fully open hole shrinks in about 29 steps,
				// while rotateSpeedFactor goes from 1 to 2. If appearFactor is already 0 when life
				// runs out, this branch is skipped and the object stays active.
				this.appearFactor.Step(0.035f * tStep, 0f);
				this.rotateSpeedFactor = 1f + 1f * (1f - this.appearFactor);
				this.gustColor.a = 0.35f * this.appearFactor;
				SpriteRenderer[] array = this.gusts;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].color = this.gustColor;
				}
				this.gustSuper.color = this.gustColor;
				if (this.appearFactor <= 0f)
				{
					base.gameObject.SetActive(false);
				}
			}
		}
		else if (this.appearFactor < 1f)
		{
			// Opening runs at 0.01 per step, reaching full in 100 steps. The gusts start at three
			// times size and the super gust at twice, both easing down to 1, while gust alpha
			// rises to 0.35.
			this.appearFactor.Step(0.01f * tStep, 1f);
			this.rotateSpeedFactor = this.appearFactor;
			float gustScale = 3f - 2f * Tween.EaseOut(this.appearFactor);
			float superGustScale = 2f - 1f * Tween.EaseOut(this.appearFactor);
			this.gustParent.transform.localScale = new Vector3(gustScale, gustScale, 1f);
			this.superGustParent.transform.localScale = new Vector3(superGustScale, superGustScale, 1f);
			this.gustColor.a = 0.35f * this.appearFactor;
			SpriteRenderer[] array = this.gusts;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].color = this.gustColor;
			}
			this.gustSuper.color = this.gustColor;
		}
		// Spawning needs spawnDelay to be positive and Countdown to return true; Appear sets the
		// delay to 0.5.
		if (this.spawnDelay > 0f && this.spawnDelay.Countdown(this.manager.tg))
		{
			// A single bomb appears at the hole centre, while larger counts are spread around it.
			if (this.spawnAmount == 1)
			{
				SamuraiBomb samuraiBomb = UnityEngine.Object.Instantiate<SamuraiBomb>(this.PreBomb, base.transform.position, Quaternion.identity);
				samuraiBomb.Init(this.manager, this.level);
				samuraiBomb.SpawnFromBlackHole(base.transform.position);
			}
			else
			{
				Vector2 holePos = base.transform.position.XY();
				// Integer division gives 120 degrees for 3 bombs, 90 for 4 and 51 for 7. Each bomb
				// starts 0.1 from the centre at spreadAngle times j, and SpawnFromBlackHole
				// receives a point 1 unit out at 120 times j degrees.
				int spreadAngle = 360 / this.spawnAmount;
				for (int j = 0; j < this.spawnAmount; j++)
				{
					SamuraiBomb samuraiBomb2 = UnityEngine.Object.Instantiate<SamuraiBomb>(this.PreBomb, holePos + Geom.ToVectorDeg(0.1f, (float)(spreadAngle * j)), Quaternion.identity);
					samuraiBomb2.Init(this.manager, this.level);
					samuraiBomb2.SpawnFromBlackHole(holePos + Geom.ToVectorDeg(1f, (float)(120 * j)));
				}
			}
		}
		// appearScale runs from 0.15 when closed to 1 when open, matching the 0.15 scale Appear
		// sets.
		appearScale = 0.15f + 0.85f * this.appearFactor;
		this.scaleFactor += 0.01f * tStep;
		// X gets 0.97 at an eased value of 0 and 1.03 at 1, and y the reverse. The result is
		// multiplied by the bounce scale and then by appearScale.
		float squashX = 0.97f + 0.06f * Tween.EaseInOut(this.scaleFactor);
		float squashY = 1.03f - 0.06f * Tween.EaseInOut(this.scaleFactor);
		base.transform.localScale = new Vector3(squashX * this.bounce.bouncescale.x, squashY * this.bounce.bouncescale.y, 1f) * appearScale;
		this.rippleRot -= 10f * tStep;
		this.renderRipple.transform.localEulerAngles = new Vector3(0f, 0f, this.rippleRot);
		// A slow constant spin of -0.2 degrees per step, separate from the gust rotations.
		base.transform.localEulerAngles += new Vector3(0f, 0f, -0.2f * tStep);
	}

	/// <summary>
	/// Restarts the cycle. The amount is the bomb count, life gives 2.5 seconds before closing
	/// starts, and a 0.5 spawn delay is set. The gusts are made transparent so they match
	/// appearFactor 0.
	/// </summary>
	public void Appear(int amount)
	{
		this.spawnAmount = amount;
		this.appearFactor = 0f;
		base.transform.localScale = new Vector3(0.15f, 0.15f, 1f);
		this.bounce.SetBounce(BounceType.Soft);
		this.life = 2.5f;
		this.spawnDelay = 0.5f;
		this.gustColor.a = 0f;
		SpriteRenderer[] array = this.gusts;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].color = this.gustColor;
		}
		this.gustSuper.color = this.gustColor;
	}

	/// <summary>
	/// The fade disc sorts 200 above the given depth so it draws over the other discs and the
	/// ripple.
	/// </summary>
	public void SetDepth(int d)
	{
		this.discInner.SortingOrder = d;
		this.discOuter.SortingOrder = d;
		this.discFade.SortingOrder = d + 200;
		this.renderRipple.sortingOrder = d;
	}

	/// <summary>
	/// Update keeps writing the gusts' transforms and colours while they are hidden.
	/// </summary>
	public void HideGusts()
	{
		this.superGustParent.SetActive(false);
		this.gustParent.SetActive(false);
	}

	public GameManager manager;

	public SpriteRenderer renderRipple;

	[SerializeField]
	private Disc discInner;

	[SerializeField]
	private Disc discOuter;

	[SerializeField]
	private Disc discFade;

	private float rippleRot;

	public Bounce bounce;

	public Shake shake;

	private Vector2 pos;

	private Vector2 bobPos;

	private float bobFactor;

	private float scaleFactor;

	private float appearFactor;

	/// <summary>
	/// Starting at 1 skips the flash branch in Update.
	/// </summary>
	private float flashFactor = 1f;

	private int ticks;

	private float moveLength;

	private float moveAngle;

	private float moveDelay;

	private float moveStep;

	public bool DisableMove;

	private float life;

	private float rotateSpeedFactor = 1f;

	private float hurtFactor;

	private float spawnDelay;

	[SerializeField]
	private GameObject gustParent;

	[SerializeField]
	private GameObject superGustParent;

	[SerializeField]
	private SpriteRenderer[] gusts;

	[SerializeField]
	private SpriteRenderer gustSuper;

	/// <summary>
	/// One colour is shared by every gust sprite, and only its alpha is changed.
	/// </summary>
	private Color gustColor = Color.white;

	private LevelManagerBase level;

	/// <summary>
	/// The default of 1 spawns a single bomb at the centre.
	/// </summary>
	private int spawnAmount = 1;

	[SerializeField]
	private SamuraiBomb PreBomb;
}
