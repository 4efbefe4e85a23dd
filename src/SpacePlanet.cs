/*
 * Fades a planet in. FadeIn makes its body, ring and light sprites transparent white, then each
 * Update raises showFactor toward 1 and applies it to those colours and to the light flicker.
 */
using UnityEngine;

public class SpacePlanet : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (this.fadeIn && this.showFactor < 1f)
		{
			this.showFactor.Step(0.002f * this.level.manager.tStep, 1f);
			// Colour rises linearly while alpha follows EaseIn, e.g. showFactor 0.5 gives grey 0.5
			// with alpha EaseIn(0.5).
			Color color = new Color(this.showFactor, this.showFactor, this.showFactor, Tween.EaseIn(this.showFactor));
			this.render.color = color;
			this.renderRing.color = color;
			this.renderLight.color = color;
			this.flicker.SetShowFactor(this.showFactor);
		}
	}

	public void FadeIn()
	{
		this.fadeIn = true;
		Color color = new Color(1f, 1f, 1f, 0f);
		this.render.color = color;
		this.renderRing.color = color;
		this.renderLight.color = color;
	}

	private bool fadeIn;

	private float showFactor;

	[SerializeField]
	private SpriteRenderer render;

	[SerializeField]
	private SpriteRenderer renderRing;

	[SerializeField]
	private SpriteRenderer renderLight;

	[SerializeField]
	private LightFlicker flicker;

	[SerializeField]
	private LevelManager_Elevator level;
}
