/*
 * Runs survival-mode waves of one-HP creeps taken from an enemy pool and drives their movement
 * toward the player. InitCreeps stores the level, pool and creep level, clears the wave state,
 * then invokes a caller-supplied action. Each Prep method sets speed, counts and timers and puts
 * its matching update method into updatestate; some also spawn their whole formation at once.
 * Update invokes updatestate, which only the Prep methods assign, so one of them must run before
 * the first frame. Each frame Update also counts down the timers and sets ReadyForNextWave once
 * the wave is over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyClusterCreeper : EnemyCluster
{
    private MonoPoolEnemy<EnemyBase> enemyPool;
    private LevelManager_Survival level;
    /// <summary>
    /// Countdown set by SetCreepDelay. While it is above zero, the creeper, wheel, ring, box and
    /// stream updates return early, so nothing spawns or moves. Update only lowers it after the
    /// state has run.
    /// </summary>
    private float creepDelay;
    /// <summary>
    /// Creeps still to be released one at a time or one wheel at a time. Update will not flag the
    /// wave done while this is above zero.
    /// </summary>
    private int creepsToSpawn;
    private float spawnDelay;
    /// <summary>
    /// Distance moved per tStep. Each Prep recomputes it from creepLV, e.g. PrepCreepers with
    /// creepLV 2 gives 0.005 + 0.003 = 0.008.
    /// </summary>
    private float creepSpeed = 0.005f;
    private int creepLV;
    /// <summary>
    /// Minimum wave length in seconds. The ring, rotator, box and stream Prep methods set it to 30,
    /// or 5 in the final challenge, so the wave cannot end early even if every creep dies.
    /// </summary>
    private float duration;
    private int numSpawns;
    /// <summary>
    /// No Prep method resets it, so the every-fifth and every-tenth checks count all spawns this
    /// cluster has made.
    /// </summary>
    private int creepsSpawned;
    /// <summary>
    /// Angle in degrees at which the next creep or wheel enters, 12 units from the origin. The
    /// rotator updates reuse it as the ring's spin angle.
    /// </summary>
    private float spawnDir;
    /// <summary>
    /// Ring radius for the rotator formations. It starts at 12.
    /// </summary>
    private float spawnLength;
    /// <summary>
    /// Per-frame behaviour picked by the last Prep call.
    /// </summary>
    private UpdateState updatestate;

    /// <summary>
    /// Polled from outside to learn that the wave has ended. InitCreeps clears it and Update sets
    /// it.
    /// </summary>
    public bool ReadyForNextWave;
    /// <summary>
    /// Selects which of the two spawn sides, based on 65° or 245°, the next group uses. The bases
    /// are 180° apart, so toggling it swaps to the opposite side.
    /// </summary>
    private bool flip;
    /// <summary>
    /// In UpdateCreepers, picks whether spawnDir steps +5° or -5° per creep.
    /// </summary>
    private bool flipRot;

    /// <summary>
    /// Hub of the rotator rings. It eases toward the player each frame, so the ring follows the
    /// player with a lag.
    /// </summary>
    Vector2 centerPos;

    private delegate void UpdateState();

    void Awake()
    {

    }

    public override void Init(string id, GameManager manager, int clusterID = -1)
    {
        base.Init(id, manager, clusterID);
    }

    /// <summary>
    /// PrepAction runs last, after Enemies is cleared and creepsToSpawn is zeroed, so a Prep that
    /// sets counts or spawns a formation is not undone.
    /// </summary>
    public void InitCreeps(LevelManager_Survival level, MonoPoolEnemy<EnemyBase> enemyPool, int creepLV, Action PrepAction)
    {
        this.level = level;
        this.creepLV = creepLV;
        this.enemyPool = enemyPool;

        ReadyForNextWave = false;
        creepsToSpawn = 0;
        Enemies.Clear();
        PrepAction.Invoke();
    }

    void Update()
    {
        // Counted down before the state runs and with no floor, so a duration of 0 is negative
        // after one frame and only the other three conditions matter.
        duration -= manager.deltatime;

        updatestate.Invoke();

        creepDelay -= manager.deltatime;

        // All four conditions must hold together. Enemies empty alone is not enough while spawns
        // or the minimum duration remain.
        if (Enemies.Count <= 0 && duration <= 0f && creepsToSpawn <= 0 && creepDelay <= 0f)
        {
            ReadyForNextWave = true;
        }
    }
    
    public void PrepCreepers()
    {
        // The trickle pattern: 50 creeps, or 20 in the final challenge. The first creep spawns on
        // the first eligible frame because spawnDelay starts at 0.
        creepSpeed = (0.005f + 0.0015f * (float)creepLV);
        creepsToSpawn = 50;
        spawnDelay = 0f;
        duration = 0f;

        flipRot = 100f.Chance();

        updatestate = UpdateCreepers;

        if(level.isFinalChallenge)
        {
            creepsToSpawn = 20;
        }

        flip = 100f.Chance();

        if (flip)
        {
            spawnDir = 65f - 130f.Random();
        }
        else
        {
            spawnDir = 245f - 130f.Random();
        }
    }

    public void UpdateCreepers()
    {
        // Returning here also freezes movement of creeps already on the field, not just spawning.
        if (creepDelay > 0f) return;

        if (creepsToSpawn > 0)
        {
            spawnDelay -= manager.deltatime;

            if ( spawnDelay <= 0f )
            {
                creepsToSpawn--;
                // One creep every 0.35 s, so 50 creeps take about 17.5 s of undelayed time to
                // release.
                spawnDelay = 0.35f;

                Vector2 spawn = Geom.ToVectorDeg(12f, spawnDir);
                // Spawn points sweep along the arc in 5° steps.
                spawnDir += flipRot ? 5f : -5f;
                creepsSpawned++;

                // After each fifth creep, the next group comes from the opposite side with a new
                // random start and sweep direction.
                if (creepsSpawned % 5 == 0)
                {
                    flip = !flip;
                    flipRot = 100f.Chance();

                    if (flip)
                    {
                        spawnDir = 65f - 130f.Random();
                    }
                    else
                    {
                        spawnDir = 245f - 130f.Random();
                    }
                }

                EnemyBase creep = enemyPool.Get();
                creep.HP = 1;
                creep.transform.position = spawn;
                // Faces the creep by which side of the origin it spawned on.
                creep.Flip(spawn.x > 0);
                creep.SetPos(spawn);
                creep.SetLVL(creepLV);
                creep.InitEnemy(manager, this);
            }
        }

        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                Vector2 pos = enemy.GetPos();
                float angle = Geom.DegAngle(pos, pPos);
                // Steers straight at the player's current position. Each step is creepSpeed *
                // tStep long, so speed scales with the manager's time step.
                pos += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(pos);
            }
        }
    }

    public void PrepCreeperWheel()
    {
        creepSpeed = (0.005f + 0.0015f * (float)creepLV);
        // Five wheels in total, one every 3 s, each made of five creeps.
        creepsToSpawn = 5;
        spawnDelay = 0f;
        duration = 0f;

        flipRot = 100f.Chance();

        updatestate = UpdateCreeperWheel;

        flip = 100f.Chance();

        if (flip)
        {
            spawnDir = 65f - 130f.Random();
        }
        else
        {
            spawnDir = 245f - 130f.Random();
        }
    }

    public void UpdateCreeperWheel()
    {
        if (creepDelay > 0f) return;

        if (creepsToSpawn > 0)
        {
            spawnDelay -= manager.deltatime;

            if (spawnDelay <= 0f)
            {
                creepsToSpawn--;
                spawnDelay = 3f;

                Vector2 spawnPos = Geom.ToVectorDeg(12f, spawnDir);

                for(int i = 0; i < 5; i++)
                {
                    EnemyBase creep = enemyPool.Get();

                    creep.HP = 1;
                    // Phase around the hub: i/5 gives 0, 0.2 … 0.8, i.e. 0°, 72°, 144°, 216°,
                    // 288°.
                    creep.specialFactor = i / 5f;
                    // posSpecial holds the wheel hub. The creep's visible position is the hub plus
                    // a 0.85-unit spoke.
                    creep.posSpecial = spawnPos;
                    Vector2 spawn = spawnPos + Geom.ToVectorDeg(0.85f, creep.specialFactor * 360f);
                    
                    creep.transform.position = spawn;
                    creep.SetPos(spawn);
                    // Uses the hub's x rather than each creep's, so the whole wheel faces one way.
                    creep.Flip(spawnPos.x > 0);
                    creep.SetLVL(creepLV);
                    creep.InitEnemy(manager, this);

                }

                flip = !flip;
                flipRot = 100f.Chance();

                if (flip)
                {
                    spawnDir = 65f - 130f.Random();
                }
                else
                {
                    spawnDir = 245f - 130f.Random();
                }
            }
        }

        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                float angle = Geom.DegAngle(enemy.posSpecial, pPos);
                // Adds 0.015 × 360 = 5.4° of spin per tStep. Only the hub is steered at the
                // player; the spoke keeps orbiting around it.
                enemy.specialFactor += 0.015f * manager.tStep;
                enemy.posSpecial += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(enemy.posSpecial + Geom.ToVectorDeg(0.85f, enemy.specialFactor * 360f));
            }
        }
    }

    public void PrepCreepWheelRing()
    {
        // Eight wheels of five creeps, 45° apart on the radius-12 circle, all spawned immediately.
        // duration and creepsToSpawn are not set here.
        creepSpeed = (0.005f + 0.001f * (float)creepLV);

        updatestate = UpdateCreepWheelRing;

        for(int k = 0; k < 8; k++)
        {
            Vector2 spawnPos = Geom.ToVectorDeg(12f, 45f * k);

            for(int i = 0; i < 5; i++)
            {
                EnemyBase creep = enemyPool.Get();

                creep.HP = 1;
                creep.specialFactor = i / 5f;
                creep.posSpecial = spawnPos;
                Vector2 spawn = spawnPos + Geom.ToVectorDeg(0.85f, creep.specialFactor * 360f);
                creep.transform.position = spawn;
                creep.SetPos(spawn);
                creep.Flip(spawnPos.x > 0);
                creep.SetLVL(creepLV);
                creep.InitEnemy(manager, this);
            }
        }
    }

    /// <summary>
    /// No creepDelay check, so these wheels move even while the delay runs.
    /// </summary>
    public void UpdateCreepWheelRing()
    {
        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                float angle = Geom.DegAngle(enemy.posSpecial, pPos);
                enemy.specialFactor += 0.015f * manager.tStep;
                enemy.posSpecial += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(enemy.posSpecial + Geom.ToVectorDeg(0.85f, enemy.specialFactor * 360f));
            }
        }
    }

    public void PrepCreeperRing()
    {
        duration = 30f;

        if (level.isFinalChallenge)
        {
            duration = 5f;
        }

        updatestate = UpdateCreeperRing;

        creepSpeed = (0.005f + 0.001f * (float)creepLV);
        float offset = 15f;

        // 24 creeps at 15° spacing form a full 360° circle of radius 12 around the origin, all
        // closing in on the player.
        for(int i = 0; i < 24; i++)
        {
            Vector2 spawn = Geom.ToVectorDeg(12f, i * offset);

            EnemyBase creep = enemyPool.Get();

            creep.HP = 1;
            creep.transform.position = spawn;
            creep.Flip(spawn.x > 0);
            creep.SetPos(spawn);
            creep.SetLVL(creepLV);
            creep.InitEnemy(manager, this);
        }
    }

    public void UpdateCreeperRing()
    {
        if (creepDelay > 0f) return;

        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                Vector2 pos = enemy.GetPos();
                float angle = Geom.DegAngle(pos, pPos);
                pos += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(pos);
            }
        }
    }

    public void PrepCreeperRotator()
    {
        duration = 30f;

        if (level.isFinalChallenge)
        {
            duration = 5f;
        }

        // Unlike the ring, this formation is centred on the player's position at spawn time, not
        // on the origin.
        centerPos = manager.P1.transform.position;

        updatestate = UpdateCreeperRotator;

        spawnDir = 0f;
        spawnLength = 12f;
        creepSpeed = (0.0025f + 0.001f * (float)creepLV);
        float offset = 15f;

        for (int i = 0; i < 24; i++)
        {
            Vector2 spawn = centerPos + Geom.ToVectorDeg(12f, i * offset);

            EnemyBase creep = enemyPool.Get();

            creep.HP = 1;
            creep.transform.position = spawn;
            creep.Flip(spawn.x > 0);
            creep.SetPos(spawn);
            creep.SetLVL(creepLV);
            // enemyIndex fixes each creep's slot on the ring. The update places creeps from it
            // instead of from their own position.
            creep.enemyIndex = i;
            creep.InitEnemy(manager, this);
        }
    }

    public void UpdateCreeperRotator()
    {
        Vector3 pPos = manager.P1.transform.position;

        // The hub moves partway toward the player each frame instead of jumping there.
        centerPos = centerPos.EaseTowards(0.025f * manager.tStep, pPos);

        spawnLength.Step(creepSpeed * manager.tStep, 1.5f);

        // Spin in degrees per tStep. It is 0.5 plus creepSpeed, so higher creep levels spin
        // marginally faster.
        spawnDir += (0.5f + creepSpeed) * manager.tStep;

        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                // The slot angle is 360/24 = 15° × enemyIndex, so the ring keeps its shape and
                // turns as one. This update ignores creepDelay.
                enemy.SetPos(centerPos + Geom.ToVectorDeg(spawnLength, spawnDir + 360f / 24f * enemy.enemyIndex));
            }
        }
    }

    public void PrepCreeperRotatorLV2()
    {
        duration = 30f;

        if (level.isFinalChallenge)
        {
            duration = 5f;
        }

        centerPos = manager.P1.transform.position;

        updatestate = UpdateCreeperRotatorLV2;

        spawnDir = 0f;
        spawnLength = 12f;
        creepSpeed = (0.0025f + 0.001f * (float)creepLV);
        float offset = 15f;

        for (int i = 0; i < 24; i++)
        {
            Vector2 spawn = centerPos + Geom.ToVectorDeg(12f, i * offset);

            EnemyBase creep = enemyPool.Get();

            creep.HP = 1;
            creep.transform.position = spawn;
            creep.Flip(spawn.x > 0);
            creep.SetPos(spawn);
            creep.SetLVL(creepLV);
            creep.enemyIndex = i;

            creep.InitEnemy(manager, this);
        }

        // A second ring of 24 at radius 13.5. Indices 24–47 let the update tell the two rings
        // apart.
        for (int i = 0; i < 24; i++)
        {
            Vector2 spawn = centerPos + Geom.ToVectorDeg(13.5f, i * offset);

            EnemyBase creep = enemyPool.Get();

            creep.HP = 1;
            creep.transform.position = spawn;
            creep.Flip(spawn.x > 0);
            creep.SetPos(spawn);
            creep.SetLVL(creepLV);
            creep.enemyIndex = i + 24;

            creep.InitEnemy(manager, this);
        }

    }

    public void UpdateCreeperRotatorLV2()
    {
        Vector3 pPos = manager.P1.transform.position;

        centerPos = centerPos.EaseTowards(0.025f * manager.tStep, pPos);

        spawnLength.Step(creepSpeed * manager.tStep, 1.5f);

        spawnDir += (0.5f + creepSpeed) * manager.tStep;

        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                if (enemy.enemyIndex >= 24)
                {
                    // Outer ring: radius spawnLength + 1.5 and a negated angle, so it turns
                    // opposite to the inner ring. For index 24 + i the slot is 360 + 15i, which is
                    // the same direction as 15i.
                    enemy.SetPos(centerPos + Geom.ToVectorDeg(spawnLength + 1.5f, -(spawnDir + 360f / 24f * enemy.enemyIndex)));
                }
                else
                {
                    enemy.SetPos(centerPos + Geom.ToVectorDeg(spawnLength, spawnDir + 360f / 24f * enemy.enemyIndex));
                }
            }
        }
    }

    public void PrepCreeperBox()
    {
        duration = 30f;

        if (level.isFinalChallenge)
        {
            duration = 5f;
        }

        updatestate = UpdateCreeperBox;

        creepSpeed = (0.005f + 0.001f * (float)creepLV);

        // Four 3×3 blocks of creeps on unit spacing (36 in all), centred 12 units out at 45°,
        // 135°, 225° and 315°.
        for (int i = 0; i < 4; i++)
        {
            Vector2 spawn = Geom.ToVectorDeg(12f, 45f + i * 90f);
            for (int k = 0; k < 3; k++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Offsets of -1, 0, +1 on each axis around the block centre.
                    Vector2 pos = spawn + new Vector2(-1f + 1f * k, -1f + 1f * j);

                    EnemyBase creep = enemyPool.Get();

                    creep.HP = 1;
                    creep.transform.position = pos;
                    creep.Flip(pos.x > 0);
                    creep.SetPos(pos);
                    creep.SetLVL(creepLV);
                    creep.InitEnemy(manager, this);
                }
            }
        }
    }

    public void UpdateCreeperBox()
    {
        if (creepDelay > 0f) return;

        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                Vector2 pos = enemy.GetPos();
                float angle = Geom.DegAngle(pos, pPos);
                pos += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(pos);
            }
        }
    }

    public void PrepCreeperStream()
    {
        numSpawns = 0;
        // Faster base speed than the other patterns: 0.01 + 0.001 per level. numSpawns is only
        // reset here.
        creepSpeed = (0.01f + 0.001f * (float)creepLV);
        creepsToSpawn = 50;
        spawnDelay = 0f;
        duration = 30f;
        updatestate = UpdateCreeperStream;

        if(level.isFinalChallenge)
        {
            duration = 5f;
            creepsToSpawn = 20;
        }

        flip = 100f.Chance();

        if (flip)
        {
            spawnDir = 65f - 130f.Random();
        }
        else
        {
            spawnDir = 245f - 130f.Random();
        }
    }

    public void UpdateCreeperStream()
    {
        if (creepDelay > 0f) return;

        if (creepsToSpawn > 0)
        {
            spawnDelay -= manager.deltatime;

            if (spawnDelay <= 0f)
            {
                creepsToSpawn--;
                // 0.2 s between creeps inside a burst.
                spawnDelay = 0.2f;

                // Jitters each creep around spawnDir, so a burst arrives as a loose stream rather
                // than a single file.
                Vector2 spawn = Geom.ToVectorDeg(12f, spawnDir  + 10f.Slingr() );

                EnemyBase creep = enemyPool.Get();
                creep.HP = 1;
                creep.transform.position = spawn;
                creep.Flip(spawn.x > 0);
                creep.SetPos(spawn);
                creep.SetLVL(creepLV);
                creep.InitEnemy(manager, this);

                creepsSpawned++;
                // Every tenth creep ends a burst. The next one waits 3 s (0.5 s in the final
                // challenge) and comes from the opposite side.
                if (creepsSpawned % 10 == 0)
                {
                    spawnDelay = 3f;

                    if (level.isFinalChallenge)
                    {
                        spawnDelay = 0.5f;
                    }

                    flip = !flip;

                    if (flip)
                    {
                        spawnDir = 65f - 130f.Random();
                    }
                    else
                    {
                        spawnDir = 245f - 130f.Random();
                    }
                }
            }
        }

        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                Vector2 pos = enemy.GetPos();
                float angle = Geom.DegAngle(pos, pPos);
                pos += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(pos);
            }
        }
    }

    public void PrepCreeperArrows()
    {
        creepSpeed = (0.005f + 0.001f * (float)creepLV);
        spawnDelay = 0f;
        duration = 0f;

        updatestate = UpdateCreeperArrows;

        // Four arrows from 30°, -30°, 150° and 210°, i.e. two on each side of the origin.
        CreateCreeperArrow(30f);
        CreateCreeperArrow(-30f);
        CreateCreeperArrow(210f);
        CreateCreeperArrow(150f);
    }

    /// <summary>
    /// Builds an arrow of 15 creeps. Each of 5 rows has a tip creep 1.5 × i along dir and two wing
    /// creeps 0.75 further along, 0.75 to either side. Row 0 sits nearest the origin, so each arrow
    /// points inward.
    /// </summary>
    void CreateCreeperArrow(float dir)
    {
        // This local hides the centerPos field, so the rotator hub is left alone.
        Vector2 centerPos = Geom.ToVectorDeg(12f, dir);

        List<EnemyBase> enemyList = new List<EnemyBase>();

        for (int i = 0; i < 5; i++)
        {
            EnemyBase creep = enemyPool.Get();
            creep.SetPos(centerPos + Geom.ToVectorDeg(1.5f * i, dir));
            EnemyBase creep2 = enemyPool.Get();
            creep2.SetPos(centerPos + Geom.ToVectorDeg(1.5f * i + 0.75f, dir) + Geom.ToVectorDeg(0.75f, dir + 90f));
            EnemyBase creep3 = enemyPool.Get();
            creep3.SetPos(centerPos + Geom.ToVectorDeg(1.5f * i + 0.75f, dir) + Geom.ToVectorDeg(0.75f, dir - 90f));

            enemyList.Add(creep);
            enemyList.Add(creep2);
            enemyList.Add(creep3);
        }

        // Positions are placed first with SetPos and read back here, so the transform, facing and
        // InitEnemy use the final arrow layout.
        foreach (EnemyBase creep in enemyList)
        {
            Vector2 pos = creep.GetPos();

            creep.HP = 1;
            creep.transform.position = pos;
            creep.Flip(pos.x > 0);
            creep.SetLVL(creepLV);
            creep.InitEnemy(manager, this);
        }
    }

    public void UpdateCreeperArrows()
    {
        Vector3 pPos = manager.P1.transform.position;
        foreach (EnemyBase enemy in Enemies)
        {
            if (enemy != null && !enemy.isGrabbed)
            {
                Vector2 pos = enemy.GetPos();
                float angle = Geom.DegAngle(pos, pPos);
                pos += Geom.ToVectorDeg(creepSpeed * manager.tStep, angle);
                enemy.SetPos(pos);
            }
        }
    }

    /// <summary>
    /// A later call replaces the current countdown rather than adding to it.
    /// </summary>
    public void SetCreepDelay(float creepDelay)
    {
        this.creepDelay = creepDelay;
    }

    public override void RemoveEnemy(EnemyBase enemy)
    {
        // NoPoints only latches on: once any removed creep carried it, the cluster keeps it until
        // reset elsewhere.
        if(!NoPoints)
            NoPoints = enemy.NoPoints;
        Enemies.Remove(enemy);
    }
}
