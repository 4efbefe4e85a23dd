/*
 * Schedules timed enemy spawns and scripted callbacks for a wave, and hands them out one at a time
 * as the game clock advances. Callers fill a wave with AddSpawn and AddAction, call FinalizeWave
 * to sort both queues by time, then poll CheckSpawn each frame. Each poll uses up at most one
 * entry that has come due. EnemyWave measures entry times from its startTime, while
 * EnemyWaveSurvival compares them with the clock directly and can run a completion callback once
 * its queue is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;


public class EnemyWave
{
    private float startTime;
    private float duration;
    private float endTime;
    private List<SpawnInfo> spawnList;
    private List<ActionInfo> actionList;
    /// <summary>
    /// Stays at -1 until FinalizeWave stores the value passed to it.
    /// </summary>
    public float fastforwardTime = -1;

    public EnemyWave(float startTime)
    {
        this.startTime = startTime;
        spawnList = new List<SpawnInfo>();
        actionList = new List<ActionInfo>();
    }

    public float GetTime()
    {
        return startTime;
    }
    
    /// <summary>
    /// time is an offset from startTime, not an absolute clock value. Entries may be added in any
    /// order because FinalizeWave sorts them.
    /// </summary>
    public void AddSpawn(float time, EnemyWaveType spawnType)
    {

        SpawnInfo spawnInfo = new SpawnInfo();
        spawnInfo.spawnTime = time;
        spawnInfo.spawnType = spawnType;
        spawnList.Add(spawnInfo);
    }

    public void AddAction(float time, Action action)
    {

        ActionInfo actionInfo = new ActionInfo();
        actionInfo.spawnTime = time;
        actionInfo.spawnAction = action;
        actionList.Add(actionInfo);
    }

    /// <summary>
    /// Must run before CheckSpawn, because CheckSpawn only looks at index 0 and assumes it is the
    /// earliest entry. List.Sort is not stable, so entries with equal times may swap order.
    /// </summary>
    public void FinalizeWave(float fastforwardTime)
    {
        this.fastforwardTime = fastforwardTime;
        if (spawnList.Count > 0)
        {
            //First we sort the spawn list safety
            spawnList.Sort((SpawnInfo a, SpawnInfo b) => a.spawnTime.CompareTo(b.spawnTime));
        }
        if (actionList.Count > 0)
        {
            //First we sort the spawn list safety
            actionList.Sort((ActionInfo a, ActionInfo b) => a.spawnTime.CompareTo(b.spawnTime));
        }
        // Duration is the later of the last spawn offset and the last action offset. For example,
        // spawns at 1 and 4 and an action at 6 give a duration of 6, so a wave starting at 10 ends
        // at 16. An empty list contributes 0.
        float spawnduration = 0;
        float actionduration = 0;
        if (spawnList.Count > 0)
        {
            spawnduration = spawnList[spawnList.Count - 1].spawnTime;
        }
        if (actionList.Count > 0)
        {
            actionduration = actionList[actionList.Count - 1].spawnTime;
        }
        this.duration = Math.Max(spawnduration, actionduration);

        //Calculate End time
        this.endTime = startTime + duration;
    }

    /// <summary>
    /// Returns the spawn type, Action after running a callback, None if nothing is due yet, or
    /// WaveComplete once both queues are empty. Spawns are checked first, so when a spawn and an
    /// action are both due, the action waits for a later call. The comparison is strict: an entry
    /// at offset 2 in a wave starting at 10 fires only once time exceeds 12.
    /// </summary>
    public EnemyWaveType CheckSpawn(float time)
    {
        int actionlen = actionList.Count;
        int spawnlen = spawnList.Count;
        if (spawnlen <= 0 && actionlen <= 0) { return EnemyWaveType.WaveComplete; }
        //Check if Spawn should spawn
        if (spawnlen > 0 && time > startTime + spawnList[0].spawnTime)
        {
            EnemyWaveType spawnType = spawnList[0].spawnType;
            spawnList.RemoveAt(0);
            return spawnType;
        }

        if (actionlen > 0 && time > startTime + actionList[0].spawnTime)
        {
            // The callback runs before its entry is removed. An exception thrown here leaves the
            // entry at the head of the queue, so it runs again on the next poll.
            actionList[0].spawnAction();
            actionList.RemoveAt(0);
            return EnemyWaveType.Action;
        }
        return EnemyWaveType.None;
    }
}

public class EnemyWaveSurvival
{
    private List<ActionInfo> actionList;

    public EnemyWaveSurvival()
    {
        actionList = new List<ActionInfo>();
    }

    public void AddAction(float time, Action action)
    {
        ActionInfo actionInfo = new ActionInfo();
        actionInfo.spawnTime = time;
        actionInfo.spawnAction = action;
        actionList.Add(actionInfo);
    }

    Action ActionOnComplete;
    bool complete = false;

    /// <summary>
    /// Resetting complete lets the completion callback fire again if the wave is refilled and
    /// reused.
    /// </summary>
    public void FinalizeWave()
    {
        complete = false;
        if (actionList.Count > 0)
        {
            //First we sort the spawn list safety
            actionList.Sort((ActionInfo a, ActionInfo b) => a.spawnTime.CompareTo(b.spawnTime));
        }
    }

    public void SetActionOnComplete(Action oncomplete)
    {
        ActionOnComplete = oncomplete;
        
    }

    /// <summary>
    /// Unlike EnemyWave, action times are compared with time directly. When the queue is empty, the
    /// completion callback runs on the first such call only; later calls just return WaveComplete.
    /// </summary>
    public EnemyWaveType CheckSpawn(float time)
    {
        int actionlen = actionList.Count;
        if (actionlen <= 0) { 
            if (!complete)
            {
                complete = true; 
                if(ActionOnComplete != null)
                {
                    ActionOnComplete();
                }
            }
                return EnemyWaveType.WaveComplete;
                }

        if (actionlen > 0 && time > actionList[0].spawnTime)
        {
            actionList[0].spawnAction();
            actionList.RemoveAt(0);
            return EnemyWaveType.Action;
        }
        return EnemyWaveType.None;
    }
}
