using UnityEngine;

/// <summary>
/// Base of the music-synced visuals: a beat is the spectrum value rising past bias.
/// </summary>
public class AudioSyncer : MonoBehaviour
{
    public float bias;
    public float timeToBeat;
    public float restSmoothTime;

    float previousValue;
    protected bool _isBeat;

    void Update()
    {
        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
        float value = AudioSpectrum.spectrumValue;
        if (previousValue <= bias && value > bias)
        {
            OnBeat();
        }
        previousValue = value;
    }

    public virtual void OnBeat()
    {
        _isBeat = true;
    }
}
