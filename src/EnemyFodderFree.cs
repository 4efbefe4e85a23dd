/*
 * Fodder that skips the orbit and attack logic, running only BaseUpdate each frame and starting
 * idle at a random frame.
 */
using System;
using UnityEngine;

public class EnemyFodderFree : EnemyFodder
{
    public override void Start()
    {
        anim.Play("idle", 0, NumExtensions.Random(1f));
        base.transform.localScale = Vector2.one;
    }

    public override void Update()
    {
        BaseUpdate();
    }

    public void SpawnFX()
    {
        anim.Play("fodder_spawn", 0, 0f);
    }
}
