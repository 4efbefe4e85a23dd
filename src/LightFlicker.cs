using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer render;

    [SerializeField]
    private float minFlick, maxFlick, flickSpeed;    

    [SerializeField]
    private float showFactor;

    private float flickerFactor;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The phase grows by a fixed amount per frame, so the flicker rate follows the frame rate.
        flickerFactor += flickSpeed;
        float alpha = minFlick + (maxFlick - minFlick) * Tween.EaseInOut(flickerFactor);        
        // showFactor scales the whole flicker range, so zero hides the sprite whatever the flicker
        // phase.
        render.color = new Color(1f, 1f, 1f, alpha * showFactor); 
    }

    public void SetShowFactor(float f)
    {
        showFactor = f;
    }
}
