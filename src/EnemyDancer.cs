/*
 * Animates an enemy that dances to the music on a circle around the world origin. InitSpawn sets
 * the manager, circle radius, start angle and direction. UpdateSpawn counts spawnFactor up to 1
 * and then bounces, flashes and sparks once. After that, Update moves the enemy along the circle,
 * pulses the distance from the center and tilts the sprite with the manager's BeatFactor. It plays
 * a dance move whenever BeatFactor leaves 0 or leaves 1.
 */
using UnityEngine;

public class EnemyDancer : EnemyBase
{

    protected float moveAngle;
    protected float moveAnglePerStep = 1;
    private bool isIdle = true;
    protected float moveLength;
    protected float beatFactorLast = 0;

    [SerializeField] string danceMoveID;
    protected bool isReverse;
    protected float attackdelay;
    protected float destroydelay;
    protected float attackspeed;
    protected float attackangle;

    public override void Awake()
    {
        base.Awake();
        transform.localScale = new Vector3(1, 1, 1);
        bounce = new Bounce();
    }

    public override void UpdateSpawn()
    {
        if (spawnFactor < 1)
        {
            // The step scales with both Unity's time scale and the manager's time factor, so at 1
            // and 1 spawning takes about 23 calls.
            spawnFactor += 0.045f * Time.timeScale * Manager.GetTimeFactor();
            if (spawnFactor >= 1)
            {
                spawnFactor = 1;
                bounce.SetBounce(BounceType.Soft);
                transform.localScale = new Vector3(1, 1, 1);
                Flash(12);
                Manager.SparkFX(transform.position);
            }

            float x_pos = transform.position.x;
            // The sprite is flipped when the enemy is right of the origin.
            render.flipX = x_pos > 0;

            
        }
    }

    /// <summary>
    /// Start runs after Awake and before the first Update, so a step set through SetMoveAngleStep
    /// before that point is reset to 1.
    /// </summary>
    public override void Start()
    {
        attackdelay = 300;
        moveAnglePerStep = 1;
    }

    public void SetMoveAngle(float a)
    {
        moveAngle = a;
    }

    public override void Update()
    {
        float timeFactor = Manager.GetTimeFactor();

        if (isIdle)
        {
            if (spawnFactor >= 1)
            {
                // The angle only advances while a beat is in progress; at timeFactor 1 and step 1
                // that is 1 degree per frame.
                if (Manager.BeatFactor > 0 && Manager.BeatFactor < 1)
                {
                    moveAngle += moveAnglePerStep * Manager.GetTimeFactor();
                }

                if (Manager.Beat)
                {
                    Manager.sfx.signalMoveSfx = true;
                }
            }


            float beatrange = 0.5f;
            float rad = 0;
            // Reverse runs the pulse backward, so at BeatFactor 0.25 the extra distance is 0.375
            // with a tilt of 5, against 0.125 and -5 otherwise.
            if (isReverse)
            {
                float bf = Manager.BeatFactor;
                rad = beatrange - (beatrange * bf);
                transform.eulerAngles = new Vector3(0, 0, 10 - (20 * bf));
            }
            else
            {
                float bf = Manager.BeatFactor;
                rad = beatrange * bf;
                transform.eulerAngles = new Vector3(0, 0, -10 + (20 * bf));
            }


            Vector2 centerPos = Vector2.zero;
            // Sine gives x and cosine gives y, so angle 0 is straight up from the origin and angle
            // 90 lies on the positive x axis.
            float ang = moveAngle * Mathf.Deg2Rad;
            float x = centerPos.x + (moveLength + rad) * Mathf.Sin(ang);
            float y = centerPos.y + (moveLength + rad) * Mathf.Cos(ang);
            pos = new Vector3(x, y, 0);
            if (spawnFactor >= 1)
            {
                if (!isReverse)
                {
                    // These checks catch BeatFactor leaving 0 and leaving 1, so a dance move plays
                    // twice per beat cycle.
                    if (beatFactorLast <= 0 && Manager.BeatFactor > 0)
                    {
                        render.flipX = x > 0;
                        DanceMove();
                    }

                    if (beatFactorLast >= 1 && Manager.BeatFactor < 1)
                    {
                        render.flipX = x > 0;
                        DanceMove();
                    }
                } else
                {
                    if (beatFactorLast <= 0 && Manager.BeatFactor > 0)
                    {
                        render.flipX = x > 0;
                        DanceMove();
                    }

                    if (beatFactorLast >= 1 && Manager.BeatFactor < 1)
                    {
                        render.flipX = x > 0;
                        DanceMove();
                    }
                }
                
                // This value is only stored after spawning, so the first check after spawn
                // compares against its last stored value.
                beatFactorLast = Manager.BeatFactor;
                
            }
        }

        base.Update();
    }

    public void SetReverse(bool reverse)
    {
        isReverse = reverse;
    }

    void DanceMove()
    {
        bounce.BounceSoft();
        // If no move ID is set, only the soft bounce plays.
        if (danceMoveID != null && danceMoveID.Length > 0)
        {
            anim.Play(danceMoveID);
        }
    }

    protected override void UpdateBounceScale()
    {
        bounce.Update();
        transform.localScale = bounce.bouncescale;
    }

    /// <summary>
    /// The scale is reset to 1 here; UpdateBounceScale then drives it from the bounce each frame.
    /// </summary>
    public virtual void InitSpawn(GameManager Manager, float length, float angle, bool reverse)
    {
        this.Manager = Manager;
        moveLength = length;
        moveAngle = angle;
        isReverse = reverse;
        transform.localScale = new Vector3(1, 1, 1);
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision);
    }

    public void SetMoveAngleStep(float a)
    {
        moveAnglePerStep = a;
    }

}
