/*
 * Scrolls a space backdrop along a travel direction. Each frame, once kicked and after a delay,
 * the direction turns slowly. While speed is nonzero, a planet, a list of parallax layers and a
 * list of star clouds are shifted along that direction, and any that leave a fixed area are
 * wrapped to the opposite side.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpaceManager : MonoBehaviour
{
	[SerializeField]
	private LevelManagerBase level;

	[SerializeField]
	private ParaMove planetMove;

	[SerializeField]
	private List<ParaMove> paramoves;

	[SerializeField]
	private List<StarCloud> starclouds;

	public float speed;

	public float direction;

	/// <summary>
	/// Seconds, counted down with the game manager's deltatime, before a kicked direction starts
	/// turning.
	/// </summary>
	private float directionDelay = 3f;

	public bool spin = true;

	public bool isKicked;

	/// <summary>
	/// Seconds the planet keeps being pushed before it is deactivated. Once at or below zero, the
	/// planet is never moved again.
	/// </summary>
	private float planetHideDelay = 5f;

	[HideInInspector]
	public bool EnteredAsteroidField;

	[HideInInspector]
	public float asteroidfieldspeed = 1f;

	public float spacespeed;

	private void Start()
	{
	}

	private void Update()
	{
		if (this.isKicked && this.spin)
		{
			// Turning needs both isKicked and spin. The delay is never reset, so after the first
			// wait the direction turns on every frame that both flags hold.
			this.directionDelay -= this.level.manager.deltatime;
			if (this.directionDelay <= 0f)
			{
				// Direction is in degrees and wraps into 0 to 360, e.g. 0.05 minus 0.1 becomes
				// 359.95.
				this.direction -= 0.1f * this.level.manager.tStep;
				if (this.direction < 0f)
				{
					this.direction += 360f;
				}
			}
		}
		if (this.speed.Abs() > 0f)
		{
			// Scenery moves 25 times slower than star clouds: speed 50 at a tStep of 1 gives a
			// step of 2 for scenery and 50 for clouds.
			Vector2 sceneryStep = Geom.ToVectorDeg(this.speed * this.level.manager.tStep / 25f, this.direction);
			Vector2 cloudStep = Geom.ToVectorDeg(this.speed * this.level.manager.tStep, this.direction);
			if (this.planetHideDelay > 0f)
			{
				this.planetHideDelay -= this.level.manager.deltatime;
				// The planet moves five times as far as the other layers, e.g. a scenery step x of
				// 2 with scrollX 0.5 adds 15.
				float x = sceneryStep.x * 5f * (1f + this.planetMove.scrollX);
				float y = sceneryStep.y * 5f * (1f + this.planetMove.scrollY);
				this.planetMove.AddOffset(new Vector2(x, y));
				if (this.planetHideDelay <= 0f)
				{
					this.planetMove.gameObject.SetActive(false);
				}
			}
			using (List<ParaMove>.Enumerator enumerator = this.paramoves.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ParaMove paraMove = enumerator.Current;
					// The (1 + scroll) factor gives layers with higher scroll values a larger
					// share of the step.
					float x = sceneryStep.x * (1f + paraMove.scrollX);
					float y = sceneryStep.y * (1f + paraMove.scrollY);
					paraMove.AddOffset(new Vector2(x, y));
					Vector3 position = paraMove.transform.position;
					// Layers leaving the 50-wide horizontal band jump 50 units to the other side,
					// with offsetY reset through Slingr. Vertically, the band is 40 tall and the
					// jump is 40. Checks use the position read after AddOffset.
					if (position.x > 25f)
					{
						paraMove.offsetX -= 50f;
						paraMove.offsetY = 15f.Slingr();
					}
					else if (position.x < -25f)
					{
						paraMove.offsetX += 50f;
						paraMove.offsetY = 15f.Slingr();
					}
					if (position.y > 20f)
					{
						paraMove.offsetX = 15f.Slingr();
						paraMove.offsetY -= 40f;
					}
					else if (position.y < -20f)
					{
						paraMove.offsetX = 15f.Slingr();
						paraMove.offsetY += 40f;
					}
				}
			}
			using (List<StarCloud>.Enumerator enumerator = this.starclouds.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					StarCloud starCloud = enumerator.Current;
					float x = cloudStep.x * (1f + starCloud.scroll.x);
					float y = cloudStep.y * (1f + starCloud.scroll.y);
					starCloud.spaceOffset += new Vector2(x, y);
					Vector3 position = starCloud.transform.position;
					// Star clouds wrap the same way but inside a 50 by 50 square, reassigning the
					// other axis of spaceOffset through Slingr.
					if (position.x > 25f)
					{
						starCloud.spaceOffset.x -= 50f;
						starCloud.spaceOffset.y = 6f.Slingr();
					}
					else if (position.x < -25f)
					{
						starCloud.spaceOffset.x += 50f;
						starCloud.spaceOffset.y = 6f.Slingr();
					}
					if (position.y > 25f)
					{
						starCloud.spaceOffset.y -= 50f;
						starCloud.spaceOffset.x = 10f.Slingr();
					}
					else if (position.y < -25f)
					{
						starCloud.spaceOffset.y += 50f;
						starCloud.spaceOffset.x = 10f.Slingr();
					}
				}
			}
		}
	}
}
