/*
 * Floating score text that rises at 0.12 per frame, with the speed stepping down by 0.015 per
 * frame. Once speed falls below 0.04, after six steps, it counts 60 frames, blinks over the last
 * 10 and destroys itself.
 */
using UnityEngine;
using TMPro;

public class ScoreFX : MonoBehaviour
{
    private float vspeed = 0.12f;

    [SerializeField]
    private TextMeshPro text;

    void Start()
    {
        
    }

    private int destroyDelay = 60;

    void Update()
    {
        if(vspeed > 0f){
            vspeed.Step(0.015f, 0f);
        }
        if(vspeed < 0.04f){
            destroyDelay--;
            if(destroyDelay <= 0){
                Destroy(this.gameObject);
            }
            if(destroyDelay <= 10){
                if(destroyDelay % 2 == 0){
                    text.enabled = !text.enabled;
                }
            }
        }

        transform.position = transform.position + new Vector3(0f, vspeed, 0f);
    }

    public void SetText(string t){
        text.text = t;
    }
}
