/*
 * Pairs an Action delegate with a float time in one value-type record.
 */
using System;

struct ActionInfo
{
    public Action spawnAction;
    public float spawnTime;
}
