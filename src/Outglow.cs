/*
 * Draws a glowing aura of petal sprites, an orb and a spinning rainbow around a followed object.
 * In normal mode, UpdateV2 runs each petal through a repeating grow cycle. Its speed, size and
 * spin scale with intensityFactor, and a ChargeFX call briefly inflates the petals. Burst()
 * switches to a one-shot mode in which SetBurstFactor fans the petals out along a direction and
 * fades them. When the burst ends, Update hides the object. Init must run first because it creates
 * glowInfo and bounce.
 */
using UnityEngine;

public class Outglow : MonoBehaviour
{
	/// <summary>
	/// Per-petal phase within its grow cycle, kept in [0, 1) by the wrap in UpdateV2.
	/// </summary>
	private struct OutglowStruct
	{
		public float growFactor;
	}

	[SerializeField]
	private PlayerBase player;

	[SerializeField]
	private GameObject followObject;

	[SerializeField]
	private SpriteRenderer[] glows;

	[SerializeField]
	private SpriteRenderer orb;

	[SerializeField]
	private AnimationCurve curveBurst;

	private OutglowStruct[] glowInfo;

	[SerializeField]
	private Sprite sprRed;

	[SerializeField]
	private Sprite sprYellow;

	[SerializeField]
	private Sprite sprOrbRed;

	[SerializeField]
	private Sprite sprOrbYellow;

	[SerializeField]
	private SpriteRenderer renderRainbow;

	private float orbFactor;

	private bool strobe;

	public bool burst;

	private float intensityFactor;

	private float burstFactor;

	private float fxFactor;

	private float fxScale;

	private float burstDirection;

	private GameManager manager;

	private Bounce bounce;

	public void Init(GameManager manager)
	{
		this.manager = manager;
		bounce = new Bounce();
		glowInfo = new OutglowStruct[glows.Length];
		for (int i = 0; i < glows.Length; i++)
		{
			// Staggers the starting phases by 0.125 so the petals don't grow in unison; with 8
			// petals this covers one whole cycle.
			glowInfo[i].growFactor = 0.125f * i;
			glows[i].color = new Color(1f, NumExtensions.Random(1f), 1f);
		}
	}

	public void SetIntensityFactor(float intensity)
	{
		intensityFactor = intensity.Clamp(0f, 1f);
	}

	public void ChargeFX(float fxScale)
	{
		fxFactor = 0f;
		this.fxScale = fxScale;
	}

	private void Update()
	{
		if (burst)
		{
			if (burstFactor < 1f)
			{
				// With a deltastep of 1, the burst lasts 40 frames (1 / 0.025).
				burstFactor.Step(0.025f * manager.deltastep, 1f);
				SetBurstFactor(burstFactor);
				if (burstFactor >= 1f)
				{
					burst = false;
					Hide();
					// Deactivating the object stops further Update calls until Show re-enables it.
					orb.sprite = sprOrbRed;
				}
			}
		}
		else
		{
			UpdateV2();
		}
	}

	private void UpdateV2()
	{
		float tStep = player.manager.tStep;
		// The rainbow spins a fixed number of degrees per frame, not scaled by tStep: 2.5° at
		// scale 0.5 below full intensity, and 5° at scale 1.5 at full intensity.
		if (intensityFactor < 1f)
		{
			float spinStep = 2.5f;
			float rainbowScale = 0.5f;
			renderRainbow.transform.localEulerAngles += new Vector3(0f, 0f, spinStep);
			renderRainbow.transform.localScale = new Vector3(rainbowScale, rainbowScale, 1f);
		}
		else
		{
			float spinStep = 5f;
			float rainbowScale = 1.5f;
			renderRainbow.transform.localEulerAngles += new Vector3(0f, 0f, spinStep);
			renderRainbow.transform.localScale = new Vector3(rainbowScale, rainbowScale, 1f);
		}
		if (fxFactor < 1f)
		{
			// fxFactor runs from 0 to 1 in about 14 steps at a tStep of 1. This makes fxGrow on
			// the petals fall from fxScale back to 0, a pop that shrinks back.
			fxFactor.Step(0.075f * manager.tStep, 1f);
		}
		for (int i = 0; i < glowInfo.Length; i++)
		{
			SpriteRenderer glow = glows[i];
			// The cycle rate goes from 0.01 per step at zero intensity to 0.04 at full intensity,
			// which is 100 versus 25 steps per cycle.
			glowInfo[i].growFactor += (0.01f + 0.03f * intensityFactor) * manager.tStep;
			if (glowInfo[i].growFactor >= 1f)
			{
				// Subtracting 1 keeps any overshoot. Each new cycle gets a random hue at alpha 0,
				// so the petal reappears from invisible.
				glowInfo[i].growFactor -= 1f;
				Color color = Color.HSVToRGB(NumExtensions.Random(1f), 1f, 1f);
				glow.color = new Color(color.r, color.g, color.b, 0f);
			}
			float growFactor = glowInfo[i].growFactor;
			float turnSpeed = 1f + 5f * Tween.EaseIn(intensityFactor);
			// Even-indexed petals turn one way and odd ones the other. The turn speed ranges from
			// 1 to 6 degrees per step with intensity.
			if (i % 2 == 0)
			{
				glow.transform.eulerAngles += new Vector3(0f, 0f, turnSpeed * manager.tStep);
			}
			else
			{
				glow.transform.eulerAngles -= new Vector3(0f, 0f, turnSpeed * manager.tStep);
			}
			Color glowColor = glow.color;
			glowColor.a = Tween.EaseInOut(growFactor * 2f);
			glow.color = glowColor;
			float intensityGrow = 0.35f * intensityFactor;
			float petalWidth = (0.25f + intensityGrow) * Tween.EaseOut(growFactor * 2f);
			// Petals are three times taller than wide. At full intensity the width peaks at 0.6
			// and the height at 1.8, plus any fxGrow.
			float petalHeight = petalWidth * 3f;
			float fxGrow = fxScale - fxScale * Tween.EaseOut(fxFactor);
			glow.transform.localScale = new Vector3(petalWidth + fxGrow, petalHeight + fxGrow);
			// Each petal is pushed out up to 0.3 units along its own current rotation, so it
			// drifts outward as it spins.
			glow.transform.localPosition = (0.3f * Tween.EaseOut(growFactor)).ToVectorDeg(glow.transform.eulerAngles.z);
		}
		// orbFactor advances 0.15 to 0.3 per tStep and wraps at 2. The first wrap sets strobe,
		// which no method in this class clears, and widens the pulse from 0.1 to 0.25.
		orbFactor += 0.15f * (1f + intensityFactor) * tStep;
		if (orbFactor > 2f)
		{
			orbFactor -= 2f;
			strobe = true;
		}
		float orbPulse = 0.75f + 0.1f * Tween.EaseInOut(orbFactor);
		if (strobe)
		{
			orbPulse = 0.75f + 0.25f * Tween.EaseInOut(orbFactor);
		}
		// At zero intensity the orb is 0.35 of its pulse size and fully transparent; at intensity
		// 1 it is full size and opaque.
		float orbScale = orbPulse * (0.35f + 0.65f * intensityFactor);
		orb.transform.localScale = new Vector3(orbScale, orbScale, 1f);
		orb.color = new Color(1f, 1f, 1f, intensityFactor);
		base.transform.position = followObject.transform.position;
		bounce.Update();
		base.transform.localScale = bounce.scale;
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		// Showing starts the orb invisible and gives the petals fresh random hues at alpha 0, so
		// the aura fades in through UpdateV2.
		orb.color = new Color(1f, 1f, 1f, 0f);
		for (int i = 0; i < glows.Length; i++)
		{
			Color color = Color.HSVToRGB(NumExtensions.Random(1f), 1f, 1f);
			glows[i].color = new Color(color.r, color.g, color.b, 0f);
		}
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	public void SetColor(Color color)
	{
		for (int i = 0; i < glows.Length; i++)
		{
			SpriteRenderer spriteRenderer = glows[i];
			// Only the RGB is replaced; each petal keeps its current alpha so its fade cycle is
			// not disturbed.
			spriteRenderer.color = new Color(color.r, color.g, color.b, spriteRenderer.color.a);
		}
	}

	public void SetRainbow()
	{
		// Spreads the hues evenly around the colour wheel; with 8 petals they are 0, 0.125, 0.25
		// and so on.
		float hueStep = 1f / glows.Length;
		for (int i = 0; i < glows.Length; i++)
		{
			SpriteRenderer spriteRenderer = glows[i];
			Color color = Color.HSVToRGB(hueStep * i, 1f, 1f);
			spriteRenderer.color = new Color(color.r, color.g, color.b, spriteRenderer.color.a);
		}
	}

	public void Burst(float burstDirection)
	{
		this.burstDirection = burstDirection;
		burstFactor = 0f;
		burst = true;
		intensityFactor = 0f;
		for (int i = 0; i < glowInfo.Length; i++)
		{
			float h = (float)i / glowInfo.Length;
			// HSVToRGB returns alpha 1, so every petal starts the burst fully opaque before
			// SetBurstFactor applies its alpha.
			glows[i].color = Color.HSVToRGB(h, 1f, 1f);
		}
		SetBurstFactor(burstFactor);
	}

	public void SetBurstFactor(float fac)
	{
		intensityFactor = 0f;
		// The curve is sampled at the burstFactor field. The fac argument only decides the fade
		// branch and the end check.
		float time = curveBurst.Evaluate(burstFactor);
		float rainbowScale = 2f + 3f * time;
		renderRainbow.transform.localScale = new Vector3(rainbowScale, rainbowScale, 1f);
		// Alpha stays 1 while fac is at most 0.5. After that, it is 1 minus the FindMidFactor of
		// burstFactor over 0.5–1.
		float alpha = ((fac > 0.5f) ? (1f - burstFactor.FindMidFactor(0.5f, 1f)) : 1f);
		renderRainbow.color = new Color(1f, 1f, 1f, alpha);
		float petalScale = 0.05f + 1.5f * time;
		// The petals fan out around burstDirection in 18.75° steps from −75°. With 9 petals they
		// span −75° to +75° symmetrically.
		float startAngle = burstDirection - 75f;
		for (int i = 0; i < glowInfo.Length; i++)
		{
			float z = startAngle + 18.75f * i;
			// The spread rises with the index, so later petals travel farther and are drawn wider.
			float spread = 1f + Tween.EaseOut(i / 4f);
			glows[i].transform.localPosition = (0.25f + 1.5f * spread * time).ToVectorDeg(z);
			glows[i].transform.localScale = new Vector3(petalScale * spread, petalScale * 2f, 1f);
			glows[i].transform.eulerAngles = new Vector3(0f, 0f, z);
			Color color = glows[i].color;
			color.a = alpha;
			glows[i].color = color;
		}
		// When the burst ends, the rainbow and petal layout are reset so UpdateV2 can take over
		// cleanly.
		if (fac >= 1f)
		{
			burst = false;
			renderRainbow.color = Color.white;
			renderRainbow.transform.localScale = new Vector3(1f, 1f, 1f);
			for (int j = 0; j < glowInfo.Length; j++)
			{
				glows[j].transform.localPosition = Vector3.zero;
			}
		}
	}
}
