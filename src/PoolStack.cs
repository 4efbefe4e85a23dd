/*
 * Keeps pooled objects on a stack, so Get hands back the most recently added one, activated, or
 * null when none is left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoolStack<T> where T : MonoBehaviour
{
    private Stack<T> poolList;

    public PoolStack()
    {
        poolList = new Stack<T>();
    }

    public void Add(T o)
    {
        poolList.Push(o);
    }

    public T Get()
    {
        // Destroyed Unity objects compare equal to null, so stale entries are popped and skipped
        // with a warning until a live one is found.
        while(poolList.Count > 0)
        {
            T o = poolList.Pop();
            if(o != null)
            {
                o.gameObject.SetActive(true);
                return o;
            }
            Debug.LogWarning("Found a null object in the pool. Has some code outside the pool destroyed it?");
        }
        
        return null;
    }
}
