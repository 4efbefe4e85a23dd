/*
 * Animates a cyclone effect from one main sprite and two sets of gust sprites. Init must run
 * first, since Update reads the manager's time values and walks the gust arrays Init builds
 * alongside the renderer arrays. Gusts spin, wait out staggered delays, then fade in; FadeGusts
 * fades them out instead, and ShowMain starts the main sprite spinning in.
 */
using UnityEngine;

public class CycloneManager : MonoBehaviour
{
	/// <summary>
	/// Per-gust state, held by value in arrays matched by index to the renderer arrays.
	/// </summary>
	private struct Gust
	{
		public float rotspeed;

		public float rot;

		public float alpha;

		public float showdelay;
	}

	private GameManager manager;

	[SerializeField]
	private SpriteRenderer renderCyclone;

	[SerializeField]
	private SpriteRenderer[] renderGustsSmall;

	[SerializeField]
	private SpriteRenderer[] renderGustsLarge;

	private Gust[] gustsSmall;

	private Gust[] gustsLarge;

	private bool showMain;

	private bool fadeGusts;

	private float mainAlpha;

	public void Init(GameManager manager)
	{
		this.manager = manager;
		gustsLarge = new Gust[renderGustsLarge.Length];
		gustsSmall = new Gust[renderGustsSmall.Length];
		for (int i = 0; i < gustsLarge.Length; i++)
		{
			// Starting from the sprite's placed rotation keeps its scene angle; delays step by
			// half a second, so the large gust at index 2 waits 3.5 seconds.
			gustsLarge[i].rot = renderGustsLarge[i].transform.localEulerAngles.z;
			gustsLarge[i].rotspeed = 2.5f;
			gustsLarge[i].showdelay = 2.5f + 0.5f * i;
		}
		for (int j = 0; j < gustsSmall.Length; j++)
		{
			gustsSmall[j].rot = renderGustsSmall[j].transform.localEulerAngles.z;
			gustsSmall[j].rotspeed = 3.5f;
			gustsSmall[j].showdelay = 2f + 0.5f * j;
		}
	}

	private void Update()
	{
		float timeFactor = manager.GetTimeFactor();
		float tStep = manager.tStep;
		for (int i = 0; i < gustsSmall.Length; i++)
		{
			Gust gust = gustsSmall[i];
			SpriteRenderer spriteRenderer = renderGustsSmall[i];
			// The angle is applied before rot advances, so the sprite shows the previous frame's
			// value.
			spriteRenderer.transform.localEulerAngles = new Vector3(0f, 0f, gust.rot);
			gust.rot += gust.rotspeed * tStep;
			if (fadeGusts)
			{
				gust.alpha.Step(0.005f * tStep, 0f);
			}
			else
			{
				// The delay counts scaled seconds, while rotation and fading use the manager's
				// step.
				gust.showdelay -= Time.deltaTime * timeFactor;
				if (gust.showdelay <= 0f)
				{
					gust.alpha.Step(0.0035f * tStep, 0.5f);
				}
			}
			spriteRenderer.color = new Color(1f, 1f, 1f, gust.alpha);
			// Gust is a struct, so the edited copy must be written back or this frame's changes
			// are lost.
			gustsSmall[i] = gust;
			renderGustsSmall[i] = spriteRenderer;
		}
		for (int j = 0; j < gustsLarge.Length; j++)
		{
			Gust gust = gustsLarge[j];
			SpriteRenderer spriteRenderer = renderGustsLarge[j];
			spriteRenderer.transform.localEulerAngles = new Vector3(0f, 0f, gust.rot);
			gust.rot += gust.rotspeed * tStep;
			if (fadeGusts)
			{
				gust.alpha.Step(0.005f * tStep, 0f);
			}
			else
			{
				gust.showdelay -= Time.deltaTime * timeFactor;
				if (gust.showdelay <= 0f)
				{
					gust.alpha.Step(0.0035f * tStep, 0.5f);
				}
			}
			spriteRenderer.color = new Color(1f, 1f, 1f, gust.alpha);
			gustsLarge[j] = gust;
			renderGustsLarge[j] = spriteRenderer;
		}
		if (showMain)
		{
			mainAlpha.Step(0.005f * tStep, 0.35f);
			renderCyclone.color = new Color(1f, 1f, 1f, mainAlpha);
			renderCyclone.transform.localEulerAngles += new Vector3(0f, 0f, 5f * tStep);
		}
	}

	public void ShowMain()
	{
		showMain = true;
	}

	public void FadeGusts()
	{
		fadeGusts = true;
	}

	public void SetMainScale(float s)
	{
		renderCyclone.transform.localScale = new Vector3(s, s, 1f);
	}
}
