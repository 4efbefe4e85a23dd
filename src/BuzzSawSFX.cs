/*
 * Plays the saw sound only for frames in which something has called SignalSawfaceLoop since the
 * last Update. Update clears the count each frame, so callers must signal every frame; the first
 * frame without a signal stops the sound.
 */
using UnityEngine;

public class BuzzSawSFX : MonoBehaviour
{
    [SerializeField] AudioSource srcSawFace;
    [SerializeField] AudioClip sfxSawfaceStart, sfxSawfaceLoop, sfxSawfaceStop;
    int sawfaceLoopSignals;
    LevelManagerBase level;

    public void Init(LevelManagerBase level)
    {
        this.level = level;
    }
    void Update()
    {
        if (sawfaceLoopSignals > 0)
        {
            // When starting, it plays the start clip once and schedules the loop clip to begin
            // right after it.
            if (!srcSawFace.isPlaying)
            {
                sawfaceVol = 0.6f;
                srcSawFace.volume = sawfaceVol;
                srcSawFace.PlayOneShot(sfxSawfaceStart);
                srcSawFace.clip = sfxSawfaceLoop;
                srcSawFace.PlayDelayed(sfxSawfaceStart.length);
            }
            else
            {
                // While the sound keeps playing, the volume moves by 0.005 per frame with 0.4 as
                // its limit.
                sawfaceVol.Step(0.005f, 0.4f);
                srcSawFace.volume = sawfaceVol;
            }
            sawfaceLoopSignals = 0;
        }
        else
        {
            srcSawFace.Stop();
        }
    }

    public void SignalSawfaceLoop()
    {
        sawfaceLoopSignals++;
    }

    float sawfaceVol = 1f;
}
