/*
 * Moves a group of bats as one cluster, either hopping around a squashed orbit as a flock or
 * spinning in a ring on the way to a target point. Init selects UpdateNormal and PrepFirebats
 * selects UpdateFireBats, and Update calls whichever delegate is stored each frame. The shared
 * center pos drives everything: in normal mode bat 0 targets it and bats 1 to 4 target offsets
 * around it. In fire mode the enemies are placed on a ring around it. AddBat must fill the list
 * before FinalizeCluster runs, because normal mode indexes bats 0 to 4 directly.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Special enemy cluster that handles the boss fight with the elevator's guardian.
/// This cluster is a swarm of bats that whirl around the player but will occasionally
/// drop down to ground level, in an attempt to dodge your attack.
///
/// Implementation piggy-backs off of the CrystalBat code. We have 5 bats that are
/// part of a mini swarm, each using a similar flocking technique to each other, 
/// relative to the swarm leader.
/// </summary>
public class EnemyClusterBat : EnemyCluster
{
    private Vector2 pos;
    private List<CrystalBat> bats;
    private EnemyBase[] enemyList;
    /// <summary>
    /// Cursor that StepIndex advances so step sounds play in sequence instead of at random.
    /// </summary>
    private int stepIndex;

    private float spawnFactor = 1f;
    private float moveDelay;
    private float moveSpeed;
    private int attackDelay = 3;
    private float radius;
    private float direction;
    private float flockDir;
    private float rotateSpeed;
    private Vector2 posTarget;

    LevelManager_Elevator level;

    private delegate void UpdateState();
    private UpdateState updatestate;

    private int numBats;
    private bool sparked;

    private void Awake()
    {
        pos = transform.position;
        bats = new List<CrystalBat>();
        // The heading of the spawn point from the world origin seeds the orbit angle.
        direction = Geom.DegAngle(Vector2.zero, pos);
    }

    public void Init(LevelManager_Elevator level, int attackDelay = 3)
    {
        this.level = level;
        this.attackDelay = attackDelay;
        updatestate = UpdateNormal;
    }

    /// <summary>
    /// A positive radius starts spawnFactor at 0, so the ring begins 1.5 units wider and eases in.
    /// Otherwise the cluster is pushed 3 units farther from the origin along its bearing, for
    /// example (4,0) becomes (7,0).
    /// </summary>
    public void PrepFirebats(Vector2 posTarget, float radius, float startDirection, float rotateSpeed)
    {
        updatestate = UpdateFireBats;

        this.posTarget = posTarget;
        pos = transform.position;
        if (radius > 0)
        {
            spawnFactor = 0f;
        }
        else
        {
            float d = Geom.Distance(Vector2.zero, pos);
            float deg = Geom.DegAngle(Vector2.zero, pos);
            pos = Geom.ToVectorDeg(d + 3f, deg);
            transform.position = pos;
        }
        
        // Stereo pan follows screen x, for example x=5 gives 0.5 and x=-15 clamps to -1.
        float pan = (pos.x / 10f).Clamp(-1f, 1f);
        manager.sfx.PlayEnemyA(manager.sfx.sfxBatStep.RandomItem(), 1f, 1f, pan);

        updatestate = UpdateFireBats;
        this.radius = radius;
        this.direction = startDirection;
        this.rotateSpeed = rotateSpeed;
    }

    private void Update()
    {
        updatestate();
    }

    private void UpdateNormal()
    {
        moveDelay -= manager.deltatime;
        if (moveDelay <= 0f)
        {
            // The next hop comes after 0.24*15.4 = 3.696 time units.
            moveDelay = 0.24f * 15.4f;
            // if time to do an atteack, then current flock behaves differently.
            if (attackDelay <= 0)
            {
                // The countdown reached zero, so this hop is an attack drop instead of an orbit
                // move.
                radius = 0.5f + NumExtensions.Random(0.5f);

                // Combined with the decrement below, this leaves 2, giving two orbit hops (2→1,
                // 1→0) before the next attack.
                attackDelay = 3;

                float pan = (pos.x / 10f).Clamp(-1f, 1f);
                manager.sfx.PlayEnemyB(manager.sfx.sfxBatAttack, 1f, 1f, pan);

                // immediately drop down left or right.
                if (pos.x > 0)
                {
                    // A swarm on the positive-x side drops to dodgespots[1] and any other swarm to
                    // dodgespots[0], 0.75 above the spot. The transform is not moved here.
                    pos = level.dodgespots[1].transform.position + new Vector3(0, 0.75f);
                }
                else
                {
                    pos = level.dodgespots[0].transform.position + new Vector3(0, 0.75f);
                }

                // The hop after an attack comes sooner, at 2.772.
                moveDelay = 0.18f * 15.4f;
                foreach (CrystalBat c in bats)
                {
                    if (c != null)
                    {
                        c.AnimAttack();
                        c.AttackFX();
                    }
                }
            }
            else
            {
                radius = 6f + NumExtensions.Random(2f);
                // The swarm turns 45 to 70 degrees, left or right with even odds.
                float rot = 45f + NumExtensions.Random(25f);

                direction += NumExtensions.Random(100f) < 50f ? -rot : rot;
                
                pos = (Vector2)Geom.ToVector3Deg(radius, direction, 0f);

                // squash the circle on the Y axis slightly
                pos.y *= 0.65f;

                transform.position = pos;

                float pan = (pos.x / 10f).Clamp(-1f, 1f);
                manager.sfx.PlayEnemyA(manager.sfx.sfxBatStep.StepIndex(ref stepIndex), 1f, 1f, pan);
                foreach (CrystalBat c in bats)
                {
                    if (c != null)
                    {
                        c.AnimIdle();
                    }
                }
            }

            attackDelay--;

            for (int i = 0; i < bats.Count; i++)
            {
                // Delays of 0, 0.1, 0.2 and so on make the bats set off one after another rather
                // than together.
                bats[i].SetMoveDelay(0.1f * (float)i);
            }

            // The flock pattern turns 45 degrees per hop. Bats 1 to 4 sit 90 degrees apart with
            // jitter, 0.65 to 0.9 units from the leader.
            flockDir += 45f;
            bats[1].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 45f + 15f.Slingr());
            bats[2].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 135f + 15f.Slingr());
            bats[3].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 225f + 15f.Slingr());
            bats[4].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 315f + 15f.Slingr());
        }

        // Targets are rebuilt every frame from the current pos and each bat's stored offset, so
        // the flock stays attached to the leader's destination.
        bats[0].SetTargetPos(pos);
        bats[1].SetTargetPos(pos + Geom.ToVectorDeg(bats[1].flockDist, bats[1].flockDir));
        bats[2].SetTargetPos(pos + Geom.ToVectorDeg(bats[2].flockDist, bats[2].flockDir));
        bats[3].SetTargetPos(pos + Geom.ToVectorDeg(bats[3].flockDist, bats[3].flockDir));
        bats[4].SetTargetPos(pos + Geom.ToVectorDeg(bats[4].flockDist, bats[4].flockDir));

        // One-time spark on each bat on the first update after the state starts.
        if (!sparked)
        {
            sparked = true;
            for (int i = 0; i < bats.Count; i++)
            {
                if (bats[i] != null)
                {
                    manager.SparkFX(bats[i].GetPos());
                }
            }
        }
    }

    private void UpdateFireBats()
    {
        // Speed climbs toward 0.05 while more than 0.5 from the target and falls back to 0 once
        // inside that distance.
        if (Geom.DistanceTo(pos, posTarget) > 0.5f)
        {
            NumExtensions.Step(ref moveSpeed, 0.0005f * manager.tStep, 0.05f);
        }
        else
        {
            NumExtensions.Step(ref moveSpeed, 0.001f * manager.tStep, 0f);
        }

        pos = pos.EaseTowards(moveSpeed * manager.tStep, posTarget);

        direction += rotateSpeed * manager.tStep;

        NumExtensions.Step(ref spawnFactor, 0.015f * manager.tStep, 1f);
        // decayDist shrinks from 1.5 to 0 as spawnFactor rises 0.015 per step, which takes about
        // 67 steps.
        float decayDist = 1.5f - 1.5f * Tween.EaseOut(spawnFactor);
        Vector2 centerOffset = Geom.ToVectorDeg(radius + decayDist, direction);
        // The ring center orbits pos at radius plus decayDist while pos itself travels toward
        // posTarget.
        Vector2 ringCenter = pos + centerOffset;

        float prevX = transform.position.x;
        transform.position = ringCenter;

        float flip = 0f;

        // Crossing x=0 leftward sets flip to 1, which calls Flip(false). Crossing rightward sets
        // -1, which calls Flip(true).
        if (transform.position.x <= 0f && prevX > 0f)
        {
            flip = 1f;
        }
        if (transform.position.x >= 0f && prevX < 0f)
        {
            flip = -1f;
        }

        // A three-member ring spins three times faster than larger groups.
        if (numBats == 3)
        {
            flockDir += 1.5f * manager.tStep;
        }
        else
        {
            flockDir += 0.5f * manager.tStep;
        }

        for (int i = 0; i < enemyList.Length; i++)
        {
            // Grabbed enemies are left where they are and keep no ring slot update.
            if (enemyList[i] != null && !enemyList[i].isGrabbed)
            {
                if (numBats == 3)
                {
                    CrystalBat bat = enemyList[i] as CrystalBat;
                    // Three members sit 120 degrees apart at 0.55 units, pushed outward by up to
                    // 0.5 as kickbackFactor grows.
                    enemyList[i].SetPos(ringCenter + Geom.ToVectorDeg(
                        0.55f + 0.5f * Tween.EaseInOut(bat.kickbackFactor * 2f), flockDir + 120f * (float)i));
                }
                else
                {
                    if (i == 0)
                    {
                        enemyList[i].SetPos(ringCenter);
                    }
                    else
                    {
                        // The first member holds the center and the rest share a full circle. With
                        // 5 members each gap is 90 degrees.
                        float delta = 360f / (float)(numBats - 1);
                        enemyList[i].SetPos(ringCenter + Geom.ToVectorDeg(0.65f, flockDir + 45f + delta * (float)(i - 1)));
                    }
                }

                if (flip < 0f)
                {
                    enemyList[i].Flip(true);
                }

                if (flip > 0f)
                {
                    enemyList[i].Flip(false);
                }
            }
        }

        if (!sparked)
        {
            sparked = true;
            for (int i = 0; i < enemyList.Length; i++)
            {
                if (enemyList[i] != null)
                {
                    manager.SparkFX(enemyList[i].GetPos());
                    CrystalBat bat = enemyList[i] as CrystalBat;

                    if (bat != null)
                    {
                        // Each bat's initial facing is set from the side of x=0 it starts on.
                        bat.InitFlip(bat.GetPos().x > 0f);
                    }
                }
            }
        }
    }

    public void SetMoveDelay(float movedelay)
    {
        this.moveDelay = movedelay;
    }

    public override void FinalizeCluster()
    {
        // The list is copied into an array so the update loops index a fixed snapshot, and numBats
        // counts every enemy in it.
        enemyList = new EnemyBase[Enemies.Count];

        for (int i = 0; i < Enemies.Count; i++)
        {
            enemyList[i] = Enemies[i];
        }

        numBats = enemyList.Length;

        // Only normal mode needs this initial placement. Fire mode positions its members on its
        // first update.
        if (updatestate == UpdateNormal)
        {
            float pan = (pos.x / 10f).Clamp(-1f, 1f);
            manager.sfx.PlayEnemyA(manager.sfx.sfxBatStep.StepIndex(ref stepIndex), 1f, 1f, pan);
            // Bat 0 is marked leader and drawn above the others.
            bats[0].SetSortOrder(1);
            bats[0].IsLeader = true;

            moveDelay = 0.24f * 15.4f;
            radius = 6f + NumExtensions.Random(2f);
            direction = Geom.DegAngle(Vector2.zero, pos);
            // The first orbit point keeps the spawn bearing but uses a new random radius of 6 to
            // 8.
            pos = (Vector2)Geom.ToVector3Deg(radius, direction, 0f);

            // squash the circle on the Y axis slightly
            pos.y *= 0.65f;

            transform.position = pos;

            for (int i = 0; i < bats.Count; i++)
            {
                bats[i].SetMoveDelay(0.1f * (float)i);
            }

            flockDir += 45f;
            bats[1].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 45f + 15f.Slingr());
            bats[2].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 135f + 15f.Slingr());
            bats[3].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 225f + 15f.Slingr());
            bats[4].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 315f + 15f.Slingr());

            bats[0].SetTargetPos(pos);
            bats[1].SetTargetPos(pos + Geom.ToVectorDeg(bats[1].flockDist, bats[1].flockDir));
            bats[2].SetTargetPos(pos + Geom.ToVectorDeg(bats[2].flockDist, bats[2].flockDir));
            bats[3].SetTargetPos(pos + Geom.ToVectorDeg(bats[3].flockDist, bats[3].flockDir));
            bats[4].SetTargetPos(pos + Geom.ToVectorDeg(bats[4].flockDist, bats[4].flockDir));
        }
    }

    public void AddBat(CrystalBat bat)
    {
        bats.Add(bat);
    }

    /// <summary>
    /// Re-rolls the flock offsets around the current pos without turning the pattern, unlike a hop,
    /// which adds 45 degrees first.
    /// </summary>
    public void SetPos()
    {
        bats[1].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 45f + 15f.Slingr());
        bats[2].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 135f + 15f.Slingr());
        bats[3].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 225f + 15f.Slingr());
        bats[4].SetFlockPos(0.65f + NumExtensions.Random(0.25f), flockDir + 315f + 15f.Slingr());
        bats[0].SetTargetPos(pos);
        bats[1].SetTargetPos(pos + Geom.ToVectorDeg(bats[1].flockDist, bats[1].flockDir));
        bats[2].SetTargetPos(pos + Geom.ToVectorDeg(bats[2].flockDist, bats[2].flockDir));
        bats[3].SetTargetPos(pos + Geom.ToVectorDeg(bats[3].flockDist, bats[3].flockDir));
        bats[4].SetTargetPos(pos + Geom.ToVectorDeg(bats[4].flockDist, bats[4].flockDir));
    }
}
