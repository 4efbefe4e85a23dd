using UnityEngine;

/// <summary>
/// This script shouldn't have a name this specific, but whatever.
/// </summary>
public class EnterArc : MonoBehaviour {

    public ParaMove para;

    void Start() {

    }

    void Update() {
        // Sinks one unit per frame regardless of frame time; once the stored height drops below
        // -12 the whole object is destroyed.
        para.origY--;
        if (para.origY < -12f) {
            Destroy(gameObject);
        }
    }

}
