/*
 * Pools enemies of one prefab type in idle and active lists. Get reuses the oldest idle enemy,
 * reactivating it and calling PoolReset, or instantiates a fresh one when none is idle. Update
 * moves disabled enemies back to idle, one per call.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoPoolEnemy<T> where T : EnemyBase
{
    private List<T> poolList;
    private List<T> activeList;
    private T EnemyPrefab;
    private GameManager manager;

    public MonoPoolEnemy(GameManager manager, T EnemyPrefab)
    {
        this.manager = manager;
        poolList = new List<T>();
        activeList = new List<T>();
        this.EnemyPrefab = EnemyPrefab;
    }

    public T GetPrefab()
    {
        return EnemyPrefab;
    }

    /// <summary>
    /// Each created enemy is flagged as pooled, given the manager and counted as active straight
    /// away.
    /// </summary>
    public EnemyBase Create(Vector2 pos)
    {
        T enemy = GameObject.Instantiate(EnemyPrefab, pos, Quaternion.identity);
        enemy.IsPooled = true;
        enemy.Manager = manager;
        activeList.Add(enemy);
        return enemy;
    }

    public void Add(T o)
    {
        poolList.Add(o);
    }

    public void AddActive(T o)
    {
        activeList.Add(o);
    }

    public T Get()
    {
        if (poolList.Count > 0)
        {
            T o = poolList[0];
            poolList.RemoveAt(0);
            // Reactivated before PoolReset, so the reset runs on an active object.
            o.gameObject.SetActive(true);
            activeList.Add(o);
            o.PoolReset();
            return o;
        }
        else
        {
            // New enemies spawn at (-100, -100); the cast is needed because Create returns the
            // base type.
            return Create(new Vector2(-100, -100)) as T;
        }
    }

    public void Update()
    {
        // Stops after one move because removing from the list being enumerated would make the next
        // iteration throw.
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
