using UnityEngine;
using Shapes;

/// <summary>
/// The anti-alchemist's black hole: grows in, pulls in every bolt that enters it, and can be held
/// small at the boss's arm, then launched at the player, where the chain can grab it.
/// </summary>
public class BlackHole : Aimable
{
    public GameManager manager;
    [SerializeField] Disc discInner;
    [SerializeField] Disc discOuter;
    [SerializeField] Disc discFade;
    public Disc discFader { get { return discFade; } }
    [SerializeField] GameObject gustParent;
    [SerializeField] GameObject superGustParent;
    // A bolt caught by the hole breaks free beyond this distance (at scale 1).
    [SerializeField] float collisionRadius = 1f;

    public bool DisableMove;
    public bool autoGrow;
    public bool isLaunched;
    public bool hasHurt;
    public bool isGrabbed;

    Bounce bounce;
    Vector2 pos;
    Vector2 bobPos;
    float bobFactor;
    float appearFactor;
    float appearStep;
    float size = 1f;
    float flashFactor = 1;
    float speed;
    float moveAngle;

    void Awake()
    {
        pos = transform.localPosition;
        bounce = new Bounce();
    }

    /// <summary>
    /// Grows in from nothing over duration seconds.
    /// </summary>
    public void Appear(float duration)
    {
        appearFactor = 0;
        appearStep = 1f / (60f * duration);
        transform.localScale = Vector3.zero;
    }

    public void SetMini()
    {
        size = 0.35f;
    }

    public void SetPos(Vector2 p)
    {
        pos = p;
        transform.position = pos;
    }

    /// <summary>
    /// The fade disc sits 200 sorting orders above the others; bolts drawn into the hole sort just
    /// below it.
    /// </summary>
    public void SetDepth(int d)
    {
        discInner.SortingOrder = d;
        discOuter.SortingOrder = d;
        discFade.SortingOrder = d + 200;
    }

    public void HideGusts()
    {
        superGustParent.SetActive(false);
        gustParent.SetActive(false);
    }

    /// <summary>
    /// Leaves the arm and flies at angle, starting at speed per step and speeding up. Only a
    /// launched hole is on the aim list, so only it can be grabbed.
    /// </summary>
    public void Launch(float speed, float angle)
    {
        transform.parent = null;
        pos = transform.position;
        this.speed = speed;
        moveAngle = angle;
        isLaunched = true;
        manager.AddAimable(this);
    }

    public void OnHitPlayer()
    {
        hasHurt = true;
    }

    public float GetCollisionRadius()
    {
        return collisionRadius * transform.localScale.x;
    }

    public void DrainBolt(Bolt bolt)
    {
        flashFactor = 0;
        bounce.SetBounce(BounceType.MiniSoft);
    }

    public void DrainSuperBolt(BoltSuper bolt)
    {
        flashFactor = 0;
        bounce.SetBounce(BounceType.Hard);
    }

    public void DestroyHole()
    {
        manager.RemoveAimable(this);
        Destroy(gameObject);
    }

    void Update()
    {
        float step = manager.tStep;
        bounce.Update();

        appearFactor.Step(appearStep * step, 1);
        if (autoGrow)
        {
            size += 0.002f * step;
        }

        // A drained bolt flashes the fade disc green, easing back at 0.075 per step.
        if (flashFactor < 1)
        {
            flashFactor.Step(0.075f * step, 1);
            float factor = 0.75f - 0.75f * Tween.EaseOut(flashFactor);
            Color col = new Color(0, factor, 0, 1);
            discFade.ColorInner = col;
            discFade.ColorOuter = new Color(col.r, col.g, col.b, 0);
        }

        if (isLaunched && !isGrabbed)
        {
            speed.Step(0.001f * step, 0.12f);
            pos += Geom.ToVectorDeg(speed * step, moveAngle);
            // Gone once far past the screen edge.
            if (pos.magnitude > 25)
            {
                DestroyHole();
                return;
            }
        }

        if (!DisableMove)
        {
            bobFactor += 0.005f * step;
            bobPos = Geom.ToVector3Deg(0.06f * appearFactor, -bobFactor * 360, 0);
        }
        // While grabbed, the chain places the hole through SetGrabPos.
        if (!isGrabbed)
        {
            transform.localPosition = pos + bobPos;
        }
        transform.localScale = bounce.bouncescale * (size * Tween.EaseOut(appearFactor));

        superGustParent.transform.localEulerAngles += new Vector3(0, 0, step * 5f);
        gustParent.transform.localEulerAngles += new Vector3(0, 0, step * 7.5f);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        Collide(collision);
    }

    public override void Collide(Collider2D collision)
    {
        if (collision.TryGetComponent(out Bolt bolt))
        {
            bolt.EnterBlackHole(this);
        }
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    /// <summary>
    /// Never auto-aimed or homed on, so bolts are not sent into it; the chain grab ignores
    /// priority.
    /// </summary>
    public override int GetAimPriority()
    {
        return -100000;
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return isLaunched;
    }

    /// <summary>
    /// A grabbed hole stops and no longer hurts the player.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        isGrabbed = true;
        hasHurt = true;
        return true;
    }

    public override void SetGrabPos(Vector2 p)
    {
        pos = p;
        transform.position = p;
    }

    public override void OnPickup(PlayerBase playable)
    {
        DestroyHole();
    }

    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        return false;
    }

    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
    }
}
