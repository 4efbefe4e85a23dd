using UnityEngine;

/// <summary>
/// Cog that orbits the parent at radius 0.64 while spinning. Each beat kicks angleSpeed to 5,
/// shakes the cog and plays the next cog sound in turn.
/// </summary>
public class ClockCog : MonoBehaviour
{
	public float angle;
	public float angleSpeed;
	public float anglePerStep = 0.5f;
	public GameManager manager;
	public Shake shake;
	private int sfxIndex;
	[SerializeField]
	private AudioClip[] sfxCog;

	// Start is called before the first frame update
	private void Start()
	{
		this.shake = new Shake();
	}

	// Update is called once per frame
	private void Update()
	{
		// Scales per-frame steps to 60 fps. At 30 fps frameSteps is 2, so each frame covers two steps.
		float frameSteps = Time.deltaTime * 60f;
		if (this.angleSpeed > 0f)
		{
			this.angleSpeed = this.angleSpeed.StepTowards(this.anglePerStep * frameSteps, 0f);
		}
		this.angle += this.angleSpeed * frameSteps;
		this.shake.Update();
		this.transform.localPosition = Geom.ToVectorDeg(0.64f, this.angle) + this.shake.offset;
		// Self-rotation runs at four times the orbit speed.
		base.transform.localEulerAngles += new Vector3(0f, 0f, this.angleSpeed * 4f * frameSteps);
		if (manager.Beat && !manager.LevelComplete)
		{
			this.shake.SetShake(0.02f, 0.02f, true, 0.01f, 0.01f);
			this.angleSpeed = 5f;
			this.manager.sfx.PlayEnvironmentAOneShot(NumExtensions.StepIndex(ref this.sfxIndex, this.sfxCog), 0.25f, 1f, 0f);
		}
	}
}
