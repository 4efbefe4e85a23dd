/*
 * Falls under gravity scaled by Time.timeScale, with gravity doubled once falling, spins by
 * horizontal speed, and on expired life spawns a glitch effect and destroys itself.
 */
using UnityEngine;

public class VarioBlockDebris : Debris
{
	public GameObject endEffect;

	protected override void Update()
	{
		var ts = Time.timeScale;
		velocity.y-=gravity*ts;
		if (velocity.y<0) gravity=gravityOrig*2f;

		pos+=velocity*ts;
		transform.position=pos;

		angle+=velocity.x*200*ts;
		transform.eulerAngles=new Vector3(0,0,angle);

		life-=Time.deltaTime;
		if (life<=0)
		{
			manager.FXGlitchHit(transform.position);
			Destroy(gameObject);
		}
	}
}
