/*
 * Animates one shard of a broken heart. Launch sets velocity and spin direction. Each frame Update
 * adds gravity, moves the local position, rotates the shard and counts down its life. It destroys
 * the object after 60 frames.
 */
using System;
using UnityEngine;

public class HeartDebris : MonoBehaviour
{
	private void Start()
	{
		this.pos = base.transform.localPosition;
	}

	public void SetDebrisSprite(int index)
	{
		base.GetComponent<SpriteRenderer>().sprite = this.DebrisSprites[index];
	}

	private void Update()
	{
		// Gravity of 0.0035 per frame is applied only while vy is above −0.09, so the fall speed
		// stops growing near that value.
		if (this.velocity.y > -0.09f)
		{
			this.velocity.y = this.velocity.y - 0.0035f;
		}
		this.pos += this.velocity;
		base.transform.localPosition = this.pos;
		if (this.velocity.x > 0f)
		{
			this.velocity.x = this.velocity.x - 0.1f;
		}
		if (this.velocity.x < 0f)
		{
			this.velocity.x = this.velocity.x + 0.1f;
		}
		this.angle += this.angleSpeed;
		base.transform.eulerAngles = new Vector3(0f, 0f, this.angle);
		this.life--;
		if (this.life <= 0)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void Launch(float speed, float angle)
	{
		// angle is in degrees and converted to radians for Geom.ToVector.
		this.velocity = Geom.ToVector(speed, angle * Mathf.Deg2Rad);
		// Shards launched below 180° spin clockwise (negative z), and the rest spin
		// counter-clockwise.
		if (angle < 180f)
		{
			this.angleSpeed = -2.5f;
			return;
		}
		this.angleSpeed = 2.5f;
	}

	public Sprite[] DebrisSprites;

	private Vector2 velocity;

	private Vector2 pos;

	private int life = 60;

	private float angle;

	private float angleSpeed;
}
