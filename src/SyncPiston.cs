/*
 * Moves the object to beatPos on each beat and eases it back toward restPos between beats. On a
 * beat, a coroutine lerps the local position over timeToBeat. While _isBeat is set, OnUpdate
 * leaves the position to that coroutine, which clears the flag once it arrives.
 */
using System.Collections;
using UnityEngine;

public class SyncPiston : AudioSyncer
{
    public Vector3 beatPos;

    public Vector3 restPos;

    private IEnumerator MoveToScale(Vector3 target)
    {
        Vector3 current = this.transform.localPosition;
        Vector3 initial = current;
        float timer = 0f;
        // Vector3.Lerp clamps t at 1, so once timer reaches timeToBeat the position equals target
        // exactly and the loop ends.
        while (current != target)
        {
            current = Vector3.Lerp(initial, target, timer / this.timeToBeat);
            timer += Time.deltaTime;
            this.transform.localPosition = current;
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
        // Frame-rate dependent smoothing: each frame closes a restSmoothTime times deltaTime share
        // of the gap to restPos.
        base.transform.localPosition = Vector3.Lerp(base.transform.localPosition, this.restPos, this.restSmoothTime * Time.deltaTime);
    }

    public override void OnBeat()
    {
        base.OnBeat();
        // Unity only stops a coroutine by name if it was started by name, which is why both calls
        // use the string form. This makes a new beat restart the move from the current position.
        base.StopCoroutine("MoveToScale");
        base.StartCoroutine("MoveToScale", this.beatPos);
    }
}
