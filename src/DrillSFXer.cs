/*
 * Shares three drill audio sources among callers by counting signals. Each PlayDrill or
 * PlayDrillAsteroid call on an index adds a signal and restarts that source with its clip, and
 * StopDrill silences the source only when the count falls to zero. Start must run before any call,
 * since it builds the array.
 */
using UnityEngine;

public struct DrillSource
{
    public int signals;
    public AudioSource src;
    public DrillSource(AudioSource src)
    {
        signals = 0;
        this.src = src;
    }
}
public class DrillSFXer : MonoBehaviour
{
    [SerializeField] GameManager manager;
    [SerializeField] AudioSource srcA, srcB, srcC;

    [SerializeField] AudioClip sfxAttack;
    [SerializeField] AudioClip sfxAttackAsteroid;

    DrillSource[] dsources;


    // Start is called before the first frame update
    void Start()
    {
        dsources = new DrillSource[3];
        dsources[0] = new DrillSource(srcA);
        dsources[1] = new DrillSource(srcB);
        dsources[2] = new DrillSource(srcC);
    }

    public DrillSource PlayDrill(int index)
    {
        dsources[index].signals++;
        dsources[index].src.clip = sfxAttack;
        dsources[index].src.Play();
        // Returns a copy of the struct, so later signal changes are not seen in it.
        return dsources[index];
    }
    public DrillSource PlayDrillAsteroid(int index)
    {
        dsources[index].signals++;
        dsources[index].src.clip = sfxAttackAsteroid;
        dsources[index].src.Play();
        return dsources[index];
    }

    public void StopDrill(int index)
    {
        dsources[index].signals--;
        if (dsources[index].signals <= 0)
        {
            dsources[index].src.Stop();
        }
    }

    public void StopAll()
    {
        // Counts are zeroed so the next Play starts again from one.
        dsources[0].signals = 0;
        dsources[1].signals = 0;
        dsources[2].signals = 0;
        srcA.Stop();
        srcB.Stop();
        srcC.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        var t = manager.t;
        // Pitch follows the manager's t every frame.
        srcA.pitch = t;
        srcB.pitch = t;
        srcC.pitch = t;
    }
}
