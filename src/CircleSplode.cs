/*
 * Plays a circle burst animation from its first frame on creation. Its disc can be recoloured and
 * moved to another sorting layer. After SetHurtTime, playback runs at 1.5 times the game manager's
 * time factor, and DestroySelf removes the object.
 */
using System;
using Shapes;
using UnityEngine;

public class CircleSplode : MonoBehaviour
{
	private void Awake()
	{
		this.anim.Play("circleSplode", 0, 0f);
	}

	public void SetColor(Color c)
	{
		this.disc.Color = c;
	}

	private void Update()
	{
		if (this.hurtTime)
		{
			this.anim.speed = 1.5f * this.manager.GetTimeFactor();
		}
	}

	public void SetLayer(string layer, int sortIndex)
	{
		int layerID = SortingLayer.NameToID(layer);
		this.disc.SortingLayerID = layerID;
		this.disc.SortingOrder = sortIndex;
	}

	public void SetHurtTime(GameManager manager)
	{
		this.manager = manager;
		this.hurtTime = true;
	}

	private void DestroySelf()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	[SerializeField]
	private Disc disc;

	[SerializeField]
	private Animator anim;

	private GameManager manager;

	private bool hurtTime;
}
