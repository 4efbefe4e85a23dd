/*
 * Gives each face and piston on a ring a staggered bias, then spins the ring in pulses. Every
 * beatInterval seconds beatFactor jumps to 1 and eases back toward 0, and the rotation speed
 * follows it.
 */
using UnityEngine;

public class VarioFaceRing : MonoBehaviour
{
    [SerializeField]
    AudioSyncScale[] variofaces;

    [SerializeField]
    SyncPiston[] pistons;

    [SerializeField]
    float biasStart;

    [SerializeField]
    float biasStep;

    float beatFactor;

    [SerializeField]
    float rotateStep;

    [SerializeField]
    float beatTime;

    [SerializeField]
    float beatInterval;
    
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < variofaces.Length; i++)
        {
            // With biasStart 0 and biasStep 0.1, the entries get 0, 0.1, 0.2 and so on.
            variofaces[i].bias = biasStart + biasStep * i;
            // Rings with a larger z get a lower sorting order. The random offset from 100.Random()
            // breaks ties between faces.
            variofaces[i].GetComponent<SpriteRenderer>().sortingOrder = -(int)(transform.position.z * 1000f) + 100.Random();
        }

        for (int i = 0; i < pistons.Length; i++)
        {
            pistons[i].bias = biasStart + biasStep * i;
        }
    }

    // Update is called once per frame
    void Update()
    {
        beatFactor.Ease(0.1f, 0f);

        beatTime -= Time.deltaTime;
        if(beatTime <= 0f)
        {
            beatFactor = 1f;
            // Adds the interval instead of resetting it, so any overshoot carries over and beats
            // do not drift.
            beatTime += beatInterval;
        }

        // Degrees per second is 120 × rotateStep × beatFactor. For example, rotateStep 0.5 at the
        // peak of a beat gives 60°/s.
        transform.localEulerAngles += new Vector3(0f, 0f, Time.deltaTime * 60f * rotateStep * 2f * beatFactor);
    }
}
