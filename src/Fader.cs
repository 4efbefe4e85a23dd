/*
 * While alpha is positive, it is stepped toward zero by deltaTime/duration each frame, and the
 * rectangle is repainted white at that alpha.
 */
using UnityEngine;
using Shapes;

public class Fader : MonoBehaviour {

    public Shapes.Rectangle rect;
    float alpha = 1f;
    public float duration = 1f;

    void Start() {

    }

    void Update() {
        if (alpha > 0) {
            alpha.Step(Time.deltaTime / duration, 0f);
            rect.Color = new Color(1f, 1f, 1f, alpha);
        }
    }
}
