/*
 * Wobbles the object around its starting local position: two phase factors advance by steps scaled
 * to 60 per second, and each eased phase maps to an offset from -shim to +shim.
 */
using UnityEngine;

public class ShimMovement : MonoBehaviour {

	public float shimX=0f;
	public float shimY=0f;
	public float shimFactorX=0f;
	public float shimFactorY=0f;
	public float shimStepX=0f;
	public float shimStepY=0f;
	Vector3 pos;

	void Start () {
		pos = transform.localPosition;
	}

	void Update () {
		shimFactorX += Time.deltaTime*60f*shimStepX;
		shimFactorY += Time.deltaTime*60f*shimStepY;
		float x = (-shimX+shimX*2f*Tween.EaseInOut(shimFactorX));
		float y = (-shimY+shimY*2f*Tween.EaseInOut(shimFactorY));
		transform.localPosition = pos + new Vector3(x,y);
	}

}
