/*
 * A pooled homing projectile that flies at a set speed and turns toward targets, keeping a short
 * trail for its tail object. LaunchBolt sets the starting heading, and Init picks the sprite,
 * color and scale and seeds the trail. After that, Update moves the bolt each frame, either under
 * a black hole's pull or through UpdateVelocity. UpdateVelocity first eases the heading from the
 * launch angle to a target angle, then homes on an Aimable it picks with GetAutoAimTargetNarrow.
 * Destroy and ResetBolt deactivate and reactivate the same object and its tail rather than freeing
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bolt : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;
    /// <summary>
    /// One sprite set per bolt level; Awake puts them in order into boltSprites, so a level number
    /// indexes them directly.
    /// </summary>
    [SerializeField]
    Sprite[] BoltSpritesLV1,
        BoltSpritesLV2,
        BoltSpritesLV3,
        BoltSpritesLV4,
        BoltSpritesLV5,
        BoltSpritesLV6,
        BoltSpritesLV7,
        BoltSpritesLV8;
    List<Sprite[]> boltSprites;
    public Color maincolor;

    Vector2 velocity;
    /// <summary>
    /// lifeDelay is consumed in tStep units, not seconds. angleFactor runs from 0 to 1 as the
    /// heading eases from origAngle to targetAngle.
    /// </summary>
    private float speed,
        lifeDelay = 45f,
        angleFactor,
        angleFactorPerStep = 0.1f,
        angle,
        origAngle,
        targetAngle;
    public float Angle => angle;
    public int damage { get; private set; }

    int lvl,
        damageMultiplyer = 1;
    public bool HasHit;

    /// <summary>
    /// Trail history of the last 15 positions, oldest first; index 14 is the newest.
    /// </summary>
    public Vector3[] TailPos;
    List<Vector3> tailPositions;

    public BoltTailShape PreTail;
    BoltTailShape tail;
    public GameManager manager;

    public bool enterBlackHole;
    BlackHole blackhole;
    /// <summary>
    /// blackHoleDelay does two jobs: it limits how long a bolt stays captured, and once it reaches
    /// zero it stops any further capture. travelDistanceAim is the distance budget left for homing.
    /// </summary>
    float blackHoleDelay = 0.5f,
        aimDelay = 0.25f,
        turnspeed = 0.5f,
        autoAimTurnSpeed = 3.5f,
        travelDistanceAim;

    Aimable aimedTarget;

    bool instaTarget,
        isExplosive,
        hadTarget;

    Color tailColor;

    /// <summary>
    /// The tail is instantiated once per bolt and kept for the bolt's lifetime; ResetBolt and
    /// Destroy only toggle it.
    /// </summary>
    private void Awake()
    {
        damage = 1;
        boltSprites = new List<Sprite[]>();
        boltSprites.Add(BoltSpritesLV1);
        boltSprites.Add(BoltSpritesLV2);
        boltSprites.Add(BoltSpritesLV3);
        boltSprites.Add(BoltSpritesLV4);
        boltSprites.Add(BoltSpritesLV5);
        boltSprites.Add(BoltSpritesLV6);
        boltSprites.Add(BoltSpritesLV7);
        boltSprites.Add(BoltSpritesLV8);
        tailPositions = new List<Vector3>();

        tail = Instantiate(PreTail, Vector3.zero, Quaternion.identity);
        tail.Init(this);
    }

    private void Start() { }

    /// <summary>
    /// Restores the per-flight state so a pooled bolt can be launched again. autoAimTurnSpeed and
    /// hadTarget are left as they are.
    /// </summary>
    public void ResetBolt()
    {
        gameObject.SetActive(true);
        tailPositions = new List<Vector3>();
        tail.gameObject.SetActive(true);
        damage = 1;
        aimedTarget = null;
        damageMultiplyer = 1;
        blackhole = null;
        blackHoleDelay = 0.5f;
        lifeDelay = 45f;
        enterBlackHole = false;
        turnspeed = 0.5f;
        aimDelay = 0.35f;
        travelDistanceAim = 0;
        HasHit = false;
        angleFactor = 0;
        angleFactorPerStep = 0.1f;
        instaTarget = false;
        isExplosive = false;
    }

    /// <summary>
    /// startAngle and targetAngle are in degrees. The velocity set here is not scaled by tStep, but
    /// UpdateVelocity replaces it with a tStep-scaled one on the first Update.
    /// </summary>
    public void LaunchBolt(
        float speed,
        float startAngle,
        float targetAngle,
        bool instaTarget = false,
        bool isExplosive = false)
    {
        this.speed = speed;
        angle = startAngle;
        origAngle = startAngle;
        this.targetAngle = targetAngle;
        this.instaTarget = instaTarget;
        // The random easing rate makes bolts in a volley curve toward targetAngle at slightly
        // different rates.
        angleFactorPerStep = Random.Range(0.035f, 0.05f);

        float radians = angle * Mathf.Deg2Rad;

        float x = Mathf.Cos(radians) * speed;
        float y = Mathf.Sin(radians) * speed;

        velocity = new Vector3(x, y);

        transform.eulerAngles = new Vector3(0, 0, angle);

        // The isExplosive argument is stored so Destroy can splash.
        this.isExplosive = isExplosive;
    }

    /// <summary>
    /// Must run after LaunchBolt has placed the bolt, because the trail is seeded from the current
    /// transform position.
    /// </summary>
    public void Init(GameManager manager, int lvl, Vector2 boltTailPos)
    {
        this.manager = manager;
        this.lvl = lvl;
        render.enabled = true;
        float scale;
        // Levels 0 to 7 use their own sprite set and color from manager.boltColors. Higher levels
        // reuse the set and color at an index chosen by 6.Random().
        if (lvl < 8)
        {
            render.sprite = boltSprites[lvl].RandomItem();
            maincolor = manager.boltColors[lvl];
        }
        else
        {
            int r = 6.Random();
            render.sprite = boltSprites[r].RandomItem();
            maincolor = manager.boltColors[r];
        }
        tailColor = maincolor;
        tail.SetColor(maincolor);
        // Scale grows by 0.1 per level; for example, level 3 gives 2 + 0.3 = 2.3.
        scale = 2 + (lvl / 10f);
        transform.localScale = new Vector3(scale, scale, 1.0f);
        TailPos = new Vector3[15];
        for (int i = 0; i < 15; i++)
        {
            Vector2 A = boltTailPos;
            Vector2 B = transform.position.XY();
            // Spreads the trail evenly from boltTailPos toward the bolt. i/15 stops at 14/15, so
            // the last point sits just short of the bolt itself.
            TailPos[i] = Vector2.Lerp(A, B, i / 15f);
        }
        tail.UpdatePositions();

        damage = 1;
    }

    public void SetMultiplyer(int m = 1)
    {
        damageMultiplyer = m;
    }

    public void SetAimedTarget(Aimable target)
    {
        if (target != null)
        {
            travelDistanceAim = Geom.Distance(transform.position, target.GetAimPos());
            aimedTarget = target;
            hadTarget = true;
        }
    }

    private void Update()
    {
        // Nothing moves and the trail does not shift while the game is paused.
        if (Time.timeScale <= 0)
            return;

        // Shifts the trail one slot toward the front so slot 14 can take the current position.
        for (int i = 0; i < 14; i++)
            TailPos[i] = TailPos[i + 1];
        TailPos[14] = transform.position;

        float t = manager.tStep;

        // While captured, the bolt steers toward the hole's center instead of running its normal
        // aiming logic.
        if (enterBlackHole && blackhole != null)
        {
            float ang = Geom.DegAngle(transform.position, blackhole.transform.position);
            angle = Mathf.MoveTowardsAngle(angle, ang, turnspeed * t);
            // Step is given 3 as its limit, so the pull on the heading tightens the longer the
            // bolt stays in.
            turnspeed.Step(0.5f * t, 3);
            velocity = (speed * t).ToVectorDeg(angle);

            transform.eulerAngles = new Vector3(0, 0, angle);
            transform.position += (Vector3)velocity;
            // Uses real delta time, so the capture limit is in seconds while lifeDelay is in tStep
            // units.
            blackHoleDelay -= manager.deltatime;

            float d = Vector2.Distance(transform.position, blackhole.transform.position);
            // Within 0.5 units the hole drains the bolt. Destroy(false) then deactivates it, and
            // any explosive splash still runs.
            if (d < 0.5f)
            {
                if (d < 0.5f)
                {
                    blackhole.DrainBolt(this);
                }
                Destroy(false);
            }
            else if (d > blackhole.GetCollisionRadius() || blackHoleDelay <= 0)
            {
                // Zeroing the delay makes EnterBlackHole ignore later holes until ResetBolt
                // restores it.
                blackHoleDelay = 0;
                blackhole = null;
                enterBlackHole = false;
            }
        }
        else
        {
            UpdateVelocity();
            transform.position += (Vector3)velocity;
        }

        // For example, with tStep at 1 per frame the bolt expires after 45 frames.
        lifeDelay -= t;
        if (lifeDelay <= 0)
            Destroy(false);
    }

    /// <summary>
    /// Deactivates the bolt instead of destroying it so a pool can reuse it through ResetBolt.
    /// </summary>
    public void Destroy(bool signalBoltHit = true)
    {
        if (isExplosive)
        {
            manager.HitSplodeFX(transform.position.XY(), "hitsplodeSmall");
            // Three big explosions 0.75 units out at 0°, 135° and 270° around the impact.
            for (int i = 0; i < 3; i++)
                manager.SplodeFXBig(transform.position.XY() + (0.75f).ToVectorDeg(i * 135), 0.6f, 0.8f);
            SplodeEnemies();
        }
        tail.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Each call does three things. It eases or homes the heading, drops a spent target and looks
    /// for another if it had one, and then rebuilds velocity for this frame from angle, speed and
    /// tStep.
    /// </summary>
    private void UpdateVelocity()
    {
        float t = manager.tStep;

        if (aimedTarget != null)
        {
            // With a target, easing stops early once it is 20% done, or at once for instaTarget,
            // and control passes to homing.
            if (instaTarget || angleFactor >= 0.2f)
            { // just end interp to enemy
                angleFactor = 1;
            }
        }

        if (angleFactor < 1)
        { // interp to target angle
            angleFactor.Step(angleFactorPerStep * t, 1f);
            // For example, origAngle 90, targetAngle 120 and angleFactor 0.5 give a heading of
            // 105.
            angle = origAngle + ((targetAngle - origAngle) * angleFactor);
        }
        else
        {
            if (aimedTarget != null)
            {
                Vector2 A = aimedTarget.GetAimPos();
                float spd = autoAimTurnSpeed * t;
                // Each homing frame raises the turn rate by 0.025, with 5 as its limit, so long
                // chases turn harder. This runs after spd is read, so the raise takes effect next
                // frame.
                autoAimTurnSpeed.Step(0.025f, 5);

                float ang = Geom.DegAngle(transform.position, A);
                angle = Mathf.MoveTowardsAngle(angle, ang, spd);

                float diff = Mathf.DeltaAngle(ang, angle).Abs();

                travelDistanceAim -= speed * t;
                // Homing ends when time runs out, when the bolt is within two frames' travel of
                // the target, when it is pointing within 5° of the target, or when the distance
                // budget from SetAimedTarget is used up.
                aimDelay -= manager.deltatime;

                /// END AIM
                if (aimDelay <= 0 ||
                    Geom.Distance(transform.position, A) < speed * 2 ||
                    diff <= 5 ||
                    travelDistanceAim <= 0)
                {
                    aimedTarget = null;
                }
            }
        }

        // A bolt that once had a target keeps looking within a 25° cone after losing it. hadTarget
        // goes false when nothing is found, so the search stops.
        if (hadTarget && aimedTarget == null)
        {
            aimedTarget = GetAutoAimTargetNarrow(25);
            hadTarget = aimedTarget != null;
        }

        float finalAngle = angle * Mathf.Deg2Rad;

        float x = Mathf.Cos(finalAngle) * (speed * t);
        float y = Mathf.Sin(finalAngle) * (speed * t);
        velocity = new Vector3(x, y);

        transform.eulerAngles = new Vector3(0, 0, angle);
    }

    public int GetDamage()
    {
        // For example, base damage 1 with a multiplier of 3 gives 3.
        return damage * damageMultiplyer;
    }

    public void EnterBlackHole(BlackHole hole)
    {
        // Only a bolt that has never left a hole during this flight can be captured.
        if (blackHoleDelay > 0)
        {
            blackhole = hole;
            enterBlackHole = true;
            render.sortingLayerName = blackhole.discFader.SortingLayerName;
            // Sorts the bolt one step below the hole's disc so it is drawn behind it.
            render.sortingOrder = blackhole.discFader.SortingOrder - 1;
            // Forces angleFactor to 1 so easing does not resume as soon as the bolt is released.
            angleFactor = 1;
            blackHoleDelay = 0.25f;
        }
    }

    /// <summary>
    /// Scans manager.aimables for targets within angleDelta degrees of the current heading. A
    /// target with priority -100000 or lower is skipped.
    /// </summary>
    public Aimable GetAutoAimTargetNarrow(float angleDelta = 15)
    {
        Aimable nearest = null;
        float nearestDiff = 1000f;
        // Priority must be above 0 to win, so targets with priority 0 or less are chosen only by
        // angular closeness.
        int topPriority = 0;

        Aimable priorityTarget = null;
        Vector2 boltPos = transform.position.XY();
        foreach (var aimable in manager.aimables)
        {
            int priority = aimable.GetAimPriority();
            if (priority > -100000)
            {
                float ang = Geom.DegAngle(boltPos, aimable.GetAimPos());
                float diff = Mathf.DeltaAngle(angle, ang).Abs();
                if (diff < angleDelta)
                {
                    if (diff < nearestDiff)
                    {
                        nearestDiff = diff;
                        nearest = aimable;
                    }
                    // A strictly greater check means the first target seen at the highest priority
                    // is kept.
                    if (priority > topPriority)
                    {
                        topPriority = priority;
                        priorityTarget = aimable;
                    }
                }
            }
        }

        // Any positive-priority target in the cone beats the angularly nearest one. The method
        // returns null when nothing is in the cone.
        if (priorityTarget != null)
            nearest = priorityTarget;

        return nearest;
    }

    /// <summary>
    /// Affects every object tagged "Enemy" within 3 units. For each one, only the first matching
    /// component type in this order is handled.
    /// </summary>
    void SplodeEnemies()
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Vector3 pos = transform.position;
        foreach (GameObject enemy in enemies)
        {
            if (Vector2.Distance(pos, enemy.transform.position) < 3)
            {
                EnemyBase enemyBase = enemy.GetComponent<EnemyBase>();
                if (enemyBase != null && enemyBase != this) // havent hit self
                {
                    enemyBase.HitBySplode(transform.position);
                    continue;
                }
                EnemyVarioBlock varioBlock = enemy.GetComponent<EnemyVarioBlock>();
                if (varioBlock != null)
                {
                    varioBlock.Defeat(true);
                    continue;
                }
                SamuraiOmniBody omniBody = enemy.GetComponent<SamuraiOmniBody>();
                if (omniBody != null)
                {
                    omniBody.Vanish();
                    continue;
                }
                SamuraiBomb sBomb = enemy.GetComponent<SamuraiBomb>();
                if (sBomb != null)
                {
                    sBomb.NoPoints = true;
                    sBomb.Defeat(true);
                    continue;
                }
                ValchemistBlock valcBlock = enemy.GetComponent<ValchemistBlock>();
                if (valcBlock != null)
                {
                    valcBlock.Defeat();
                    continue;
                }
            }
        }
    }
}
