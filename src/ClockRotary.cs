using UnityEngine;

/// <summary>
/// Spins by rotStep after each beat and eases back toward zero. Both steps scale with the manager
/// time factor and Time.timeScale, so a timeScale of 0 stops it.
/// </summary>
public class ClockRotary : MonoBehaviour
{
	[SerializeField]
	private GameManager manager;
	[SerializeField]
	private float rotStep;
	private float rotSpeed;

	// Start is called before the first frame update
	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
		float timeFactor = manager.GetTimeFactor() * Time.timeScale;
		if (this.manager.Beat)
		{
			this.rotSpeed = this.rotStep;
		}
		this.rotSpeed = this.rotSpeed.EaseTowards(100f / 1000f * timeFactor, 0f);
		base.transform.localEulerAngles += new Vector3(0f, 0f, this.rotSpeed * timeFactor);
	}
}
