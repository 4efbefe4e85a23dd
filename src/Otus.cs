/*
 * Animates a companion sprite that idles with a bob and can fly onto a player's grab point. Update
 * advances the bob offset and the bounce scale. LateUpdate runs the grab: it eases the position
 * from where the sprite was toward the grab point while spinning, then sticks to it. UpdatePos
 * then writes the result to the transform. Init must run before Update, Grab or Drop, because they
 * use the shake and bounce objects it creates.
 */
using UnityEngine;

public class Otus : MonoBehaviour
{
	public GameManager manager;

	[SerializeField]
	private SpriteRenderer render;

	[SerializeField]
	private Animator anim;

	public bool isGrabbing;

	private PlayerRalradex playerGrabbed;

	[SerializeField]
	private Vector2 pos;

	private Vector2 posPrev = default(Vector2);

	private Vector2 posTarget = default(Vector2);

	private Vector2 bob = default(Vector2);

	private float bobFactor;

	private float grabFactor;

	private Shake shake;

	private Bounce bounce;

	private float rollFactor = 1f;

	private bool flipRoll;

	public void Init()
	{
		shake = new Shake();
		pos = base.transform.position;
		bounce = new Bounce();
	}

	private void Update()
	{
		float tStep = manager.tStep;
		// bobFactor grows without bound and feeds the easing calls below. The y term uses twice
		// the factor plus 0.5, so it runs at a different rate and phase from x.
		bobFactor += 0.0075f * tStep;
		// While grabbing, the bob amplitude is halved: 0.1 and 0.05 instead of 0.2 and 0.1.
		if (isGrabbing)
		{
			bob.x = 0.1f - 0.2f * Tween.EaseInOut(bobFactor);
			bob.y = 0.05f - 0.1f * Tween.EaseInOut(0.5f + bobFactor * 2f);
		}
		else
		{
			bob.x = 0.2f - 0.4f * Tween.EaseInOut(bobFactor);
			bob.y = 0.1f - 0.2f * Tween.EaseInOut(0.5f + bobFactor * 2f);
		}
		bounce.Update();
		base.transform.localScale = bounce.bouncescale;
	}

	private void LateUpdate()
	{
		if (isGrabbing && playerGrabbed != null)
		{
			if (grabFactor < 1f)
			{
				// With a tStep of 1, grabFactor climbs 0.2 per frame and is capped at 1, so the
				// fly-in takes 5 frames and spins through one full 360°.
				grabFactor.Step(0.2f * manager.tStep, 1f);
				base.transform.eulerAngles = new Vector3(0f, 0f, 360f * grabFactor);
				posTarget = playerGrabbed.grabPoint.transform.position;
				// The grab point is read again every frame, so the ease still lands on a player
				// who moves during the fly-in.
				pos = posPrev + (posTarget - posPrev) * Tween.EaseOut(grabFactor);
				render.flipX = posTarget.x < pos.x;
				// Once the fly-in finishes, the rotation is reset to upright and the carried
				// animation starts. After that, the else branch keeps the sprite locked to the
				// grab point.
				if (grabFactor >= 1f)
				{
					anim.Play("flyGrab");
					base.transform.eulerAngles = Vector3.zero;
				}
			}
			else
			{
				pos = playerGrabbed.grabPoint.transform.position;
			}
		}
		UpdatePos();
	}

	public void Grab(PlayerRalradex player)
	{
		isGrabbing = true;
		playerGrabbed = player;
		grabFactor = 0f;
		PlayAnim("roll", 0f);
		// Snapshots the current position so LateUpdate eases from here toward the grab point.
		posPrev = pos;
		posTarget = playerGrabbed.grabPoint.transform.position;
		bounce.SetBounce(BounceType.Soft);
	}

	public void Roll(bool flip)
	{
		PlayAnim("dodgeFlap", 0f);
		rollFactor = 0f;
	}

	public void Drop()
	{
		isGrabbing = false;
		playerGrabbed = null;
		grabFactor = 1f;
		PlayAnim("throw", 0f);
		shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);
		bounce.SetBounce(BounceType.MiniSoft);
	}

	private void UpdatePos()
	{
		if (isGrabbing)
		{
			base.transform.position = pos + shake.offset;
		}
		else
		{
			base.transform.position = pos + bob + shake.offset;
		}
		// The shake advances after its offset is applied, so each frame shows the offset computed
		// on the previous frame.
		shake.Update();
	}

	public Vector2 GetBob()
	{
		return bob;
	}

	public void PlayAnim(string id, float time = 0f)
	{
		anim.Play(id, 0, time);
	}

	public void Flip(bool flip)
	{
		render.flipX = flip;
	}
}
