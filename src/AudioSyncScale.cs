/*
 * Makes an object pulse with the beat. OnBeat restarts the MoveToScale coroutine, which lerps
 * localScale to beatScale over timeToBeat and then clears _isBeat. While _isBeat is false,
 * OnUpdate eases the scale back toward restScale.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Scales to beatScale on each beat, then eases back to restScale.
/// </summary>
public class AudioSyncScale : AudioSyncer
{
    public Vector3 beatScale;

    public Vector3 restScale;

    private IEnumerator MoveToScale(Vector3 target)
    {
        Vector3 current = this.transform.localScale;
        Vector3 initial = current;
        float timer = 0f;
        // Vector3.Lerp clamps its t to 1, so once timer passes timeToBeat, current equals target
        // exactly and the loop ends.
        while (current != target)
        {
            current = Vector3.Lerp(initial, target, timer / this.timeToBeat);
            timer += Time.deltaTime;
            this.transform.localScale = current;
            yield return null;
        }
        base._isBeat = false;
        yield break;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (this._isBeat)
        {
            return;
        }
        base.transform.localScale = Vector3.Lerp(base.transform.localScale, this.restScale, this.restSmoothTime * Time.deltaTime);
    }

    public override void OnBeat()
    {
        base.OnBeat();
        base.StopCoroutine("MoveToScale");
        base.StartCoroutine("MoveToScale", this.beatScale);
    }
}
