/*
 * Moves the object around its starting local position by adding a shake and a slide along moveDir,
 * both kicked on each manager beat until the level completes. On a beat with move set, moveSpeed
 * jumps to moveStep; moveFactor accumulates that speed, so the offset grows toward moveDistance
 * and snaps back when the factor wraps.
 */
using UnityEngine;

public class ClockChain : MonoBehaviour
{
	public GameManager manager;
	public Shake shake;
	private Vector2 pos;
	private Vector2 offset;
	private float moveFactor;
	[SerializeField]
	private float moveStep = 65f / 1000f;
	[SerializeField]
	private bool move;
	[SerializeField]
	private float moveDir;
	[SerializeField]
	private float moveDistance;
	private float moveSpeed;

	// Start is called before the first frame update
	private void Start()
	{
		this.pos = this.transform.localPosition;
		this.shake = new Shake();
	}

	// Update is called once per frame
	private void Update()
	{
		this.shake.Update();
		this.transform.localPosition = this.pos + this.shake.offset + this.offset;
		if (this.manager.Beat&&!this.manager.LevelComplete)
		{
			if (this.move)
			{
				this.moveSpeed = this.moveStep;
			}
			this.shake.SetShake(0f, 0.03f, true, 0.01f, 0.01f);
		}
		this.moveSpeed.Step(2.5f / 1000f, 0f);
		this.moveFactor += this.moveSpeed;
		if (this.moveFactor > 1f)
		{
			// Wrap keeps the factor in range, so 1.03 becomes 0.03 and the offset jumps back to
			// near zero.
			this.moveFactor -= 1;
		}
		this.offset = Geom.ToVectorDeg(this.moveDistance * this.moveFactor, this.moveDir);
	}
}
