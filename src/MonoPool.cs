/*
 * Keeps objects in an idle list and an active list. Get moves the oldest idle object to active and
 * returns null when none is idle, and Update returns disabled objects to idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoPool<T> where T : MonoBehaviour
{
    private List<T> poolList;
    private List<T> activeList;

    public MonoPool()
    {
        poolList = new List<T>();
        activeList = new List<T>();
    }

    public void Add(T o)
    {
        poolList.Add(o);
    }

    public void AddActive(T o)
    {
        activeList.Add(o);
    }

    public void IntoPool(T o)
    {
        activeList.Remove(o);
        poolList.Add(o);
    }

    public T Get()
    {
        if (poolList.Count > 0)
        {
            T o = poolList[0];
            poolList.RemoveAt(0);

            activeList.Add(o);
            return o;
        }
        else
        {
            return null;
        }
    }

    public void Update()
    {
        // Moves at most one disabled object per call; the break is required because the list was
        // just changed, and continuing the foreach would throw.
        foreach (T o in activeList)
        {
            if (!o.isActiveAndEnabled)
            {
                activeList.Remove(o);
                poolList.Add(o);
                break;
            }
        }
    }
}
