/*
 * Flashes a sprite in one color and fades it out. Flash enables the renderer at the given alpha.
 * Update then waits fadeDelay seconds before subtracting fadePerStep each frame, not scaled by
 * time, and hides the renderer once alpha reaches zero.
 */
using UnityEngine;

public class FlashEffect : MonoBehaviour {

    float fadedelay;
    float fadeAmount;
    float fadePerStep;

    Color color;
    SpriteRenderer render;

    private void Awake() {
        render = GetComponent<SpriteRenderer>();
    }

    private void Update() {
        if (fadedelay > 0) {
            fadedelay -= Time.deltaTime;
            return;
        }

        if (fadeAmount > 0)
        {
            fadeAmount -= fadePerStep;
            render.color = new Color(color.r, color.g, color.b, fadeAmount);
            if (fadeAmount <= 0) {
                render.enabled = false;
            }
        }
        
    }

    /// <summary>
    /// The amount argument replaces the color's own alpha as the starting opacity.
    /// </summary>
    public void Flash(Color color, float amount, float fadePerStep, float fadeDelay)
    {
        render.enabled = true;
        render.color = color;
        this.color = color;
        fadeAmount = amount;
        render.color = new Color(color.r, color.g, color.b, fadeAmount);
        this.fadePerStep = fadePerStep;
        fadedelay = fadeDelay;
    }

    public void SetLayer(string layerName, int sortOrder) {
        render.sortingLayerName = layerName;
        render.sortingOrder = sortOrder;
    }
}
