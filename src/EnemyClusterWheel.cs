/*
 * Places a set of enemies evenly on a ring around a moving center and flies that center either
 * toward player one or in an orbit around a guard point or guarded object. FinalizeCluster must
 * run before Update, because Update reads the enemy array and angle spacing it builds. Each frame
 * Update moves the center, pulses the ring radius on the beat, fades in a horde spawn, and then
 * places and flips every free enemy. Once an attack delay runs out, every free enemy is told to
 * attack and all later updates return straight away.
 */
using UnityEngine;

public class EnemyClusterWheel : EnemyCluster
{
    //Enemy cluster that rotates around a center
    //Can spawn towards, scaling from 0 to 1

    private Vector2 pos;
    private Vector2 posOrig;
	private Vector2 posTarget;
    /// <summary>
    /// Extra speed toward the player, stepped toward 0 by initstep times tStep each frame and added
    /// to movespeed.
    /// </summary>
    private float initspeed; //movespeed when just spawned
    private float initstep; //speedstep per frame
    private float rotation = 0;
    private float increment;
    private bool pulseMovement = false;
    /// <summary>
    /// When above 0 the cluster rotates but never moves toward the player; when it reaches 0 or
    /// below, the attack is fired and the cluster stops.
    /// </summary>
    private float attackDelay = 0;
    private bool isAttack = false;
    private bool isGuard = false;

    //guarding
    private Vector2 centerPos;
    private float guardLength;
    private float guardDir;

    private float spawnFactor = 1; //start from 0 to indicate not yet fully spawned in
    private float movespeed = 0.01f;
    private float rotSpeed = 7.5f;
    private float radius = 0.85f;
    private EnemyBase[] enemyList;

    /// <summary>
    /// Stays at 1 at rest; a beat sets it to 0, adding an outward radius pulse that fades as it
    /// steps back to 1.
    /// </summary>
    private float beatFactor = 1;
    /// <summary>
    /// HordeSpawnFX sets this to 0; it then scales both the ring radius and the enemies' alpha back
    /// toward 1.
    /// </summary>
    private float hordeSpawnFactor = 1;

    private GameObject guardedObject;
    private bool reverse;

	void Awake()
	{
		pos = transform.position;
	}
    
    public void InitTarget(Vector2 targetPos)
    {
        posTarget = targetPos;
        posOrig = transform.position;
        pos = transform.position;
        spawnFactor = 0;
    }

    public void SetPulse() {
        pulseMovement = true;
    }

    public void SetReverse(bool rev) {
        reverse = rev;
    }

    public void SetAttackDelay(float delay) {
        attackDelay = delay;
    }

    void Update ()
	{
        // Once the attack has fired, the cluster no longer moves, rotates or repositions its
        // enemies.
        if (isAttack) { //stop all behavior

            return;
        }

		Vector3 tar = manager.P1.transform.position;

        // In guard mode the center orbits centerPos at distance guardLength, and guardDir advances
        // by movespeed times tStep each frame.
        if (isGuard)
        {
            if (pulseMovement)
            {
                if (manager.Beat)
                {
                    rotSpeed = 15;
                    movespeed = 5;
                    beatFactor = 0;
                }
                rotSpeed.Ease(0.1f * manager.tStep, 0f);
                movespeed.Ease(0.1f * manager.tStep, 0f);
            } else { //always move
                movespeed = 3;
            }

            rotation += rotSpeed * manager.tStep;

            guardDir += movespeed * manager.tStep;

            //follow the guarded object
            if (guardedObject != null) {
                centerPos = guardedObject.transform.position;
            }

            pos = centerPos + (guardLength).ToVectorDeg(guardDir);
        } else {
            // While spawning in, the center is eased from posOrig toward posTarget, so a factor of
            // 0.5 sets the position at posOrig plus the eased value of 0.5 times the offset.
            if (spawnFactor < 1)
            {
                spawnFactor.Step(0.05f, 1f);
                pos = posOrig + ((posTarget - posOrig) * spawnFactor.EaseOut());
            } else {

                if (pulseMovement)
                {
                    if (manager.Beat)
                    {
                        rotSpeed = 15;
                        movespeed = 0.025f;
                        beatFactor = 0;
                        // Only the value set on the beat is negated, so a reversed wheel spins the
                        // other way between beats.
                        if (reverse) { rotSpeed = -rotSpeed; }
                    }

                    rotation += rotSpeed * manager.tStep;
                    rotSpeed.Ease(0.1f * manager.tStep, 0f);
                    movespeed.Ease(0.05f * manager.tStep, 0f);
                }
                else
                {
                    rotation += rotSpeed * manager.tStep;
                }

                // With no attack delay set, the center homes on the player.
                if (attackDelay <= 0) 
                {
                    initspeed.Step(initstep * manager.tStep, 0f);
                    pos = Vector3.MoveTowards(pos, tar, (movespeed + initspeed) * manager.tStep);
                }
            }
        }

        if (hordeSpawnFactor < 1) 
        {
            hordeSpawnFactor.Step(0.05f * manager.tStep, 1f);
            Color newColor = new Color(1,1,1, hordeSpawnFactor);
            foreach (EnemyBase enemy in Enemies)
            {
                enemy.SetColor(newColor);
                // Enemies can only be hurt once the fade has fully finished.
                if (hordeSpawnFactor >= 1) { enemy.Hurtable = true; }
            }
        }
        beatFactor.Step(0.1f * manager.tStep, 1f);
        float beatRadius = (0.15f * (beatFactor * 2).EaseOut());
        // Worked case: radius 0.85 with hordeSpawnFactor 0.5 gives 0.425, plus the beat pulse.
        float rad = radius * hordeSpawnFactor + beatRadius;
        //enemy positions
        for (int i=0; i<enemyList.Length; i++)
		{
			if (enemyList[i] != null && !enemyList[i].isGrabbed)
			{
                // Each enemy gets a fixed angle offset from the shared rotation, so 4 enemies sit
                // 90 degrees apart.
                float currentrot = rotation + (increment * i);
                Vector2 enemypos = pos + rad.ToVectorDeg(currentrot);
                enemyList[i].SetPos(enemypos);
                // Flipping depends on whether the center is right of the player, so every enemy in
                // the ring faces the same way.
                enemyList[i].Flip(pos.x > tar.x);
            }
		}

        if (attackDelay > 0) {
            attackDelay -= manager.deltatime;
            if (attackDelay <= 0) {
                isAttack = true;
                //enemy positions
                for (int i=0; i<enemyList.Length; i++)
		        {
			        if (enemyList[i] != null && !enemyList[i].isGrabbed)
			        {
                        enemyList[i].Attack();
                    }
		        }
            }
        }

        transform.position = pos;
	}

    public void HordeSpawnFX() {
        hordeSpawnFactor = 0;
    }

	public override void FinalizeCluster()
	{
		// Taking a snapshot of Enemies here fixes the ring's size and slot order.
		enemyList = Enemies.ToArray();
		increment = 360f / enemyList.Length;

        // Enemies are moved straight to their ring slots at full radius, and transform.position is
        // also set directly.
        if(hordeSpawnFactor > 0) { 
            for (int i=0; i<enemyList.Length; i++)
		    {
			    if (enemyList[i] != null && !enemyList[i].isGrabbed)
			    {
                    float currentrot = rotation + (increment * i);
                    Vector2 enemypos = pos + radius.ToVectorDeg(currentrot);
                    enemyList[i].SetPos(enemypos);
                    enemyList[i].transform.position = enemypos;
                }
		    }
        }
	}

	public void SetMoveSpeed(float movespeed = 0.01f)
	{
		this.movespeed = movespeed;
	}

    public void SetInitSpeed(float initspeed, float initstep)
	{
		this.initspeed = initspeed;
        this.initstep = initstep;
	}

    public void SetRadius(float r) {
        radius = r;
    }

    public void SetGuard(Vector2 centerPos, float guardLength, float guardDir) {
        isGuard = true;
        this.centerPos = centerPos;
        this.guardLength = guardLength;
        this.guardDir = guardDir;
    }

    /// <summary>
    /// The center is refreshed from the object's position each guard update, while guardLength and
    /// guardDir keep their current values.
    /// </summary>
    public void SetGuard(GameObject obj) {
        isGuard = true;
        centerPos = obj.transform.position;
        guardedObject = obj;
    }
}
