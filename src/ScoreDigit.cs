/*
 * Makes a digit hop: Jump(delay) waits delay frames, then bobs it up and shrinks its scale from
 * 1.35 around the position captured at Start.
 */
using UnityEngine;

public class ScoreDigit : MonoBehaviour
{

    private Vector2 origpos;
    private float jumpfactor = 2f;

    private int jumpdelay;

    void Start()
    {
        origpos = (Vector2)transform.localPosition;
    }

    void Update()
    {
        if(jumpdelay > 0){
            jumpdelay--;
            if(jumpdelay <= 0){
                jumpfactor = 0f;
            }
        }
        if(jumpfactor < 2f){
            jumpfactor += 0.15f;
            transform.localPosition = origpos + new Vector2(0f, 0.1f * Tween.EaseInOut(jumpfactor));
            // jumpfactor rises 0.15 per frame from 0 for 14 steps, so scale runs from about 1.32
            // down to 0.9825 at 2.1.
            float sc = 1.35f - 0.35f * (jumpfactor/2f);
            transform.localScale = new Vector3(sc, sc, 1f);
        }
    }

    public void Jump(int delay){
        jumpdelay = delay;
    }
}
