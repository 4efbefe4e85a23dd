/*
 * Tracks a boss's health in endless mode and mirrors it onto a BossHUD. InitBoss must run before
 * Hurt, since it assigns the HUD and level that Hurt and Defeat use. Defeat asks the level to
 * fast-forward only when a positive time was passed to SetTimeToFastforward. As an Aimable, the
 * boss reports its own position and a fixed priority, and it turns down grabs, bullet hits and
 * explosions.
 */
using UnityEngine.UI;
using UnityEngine;

public class BossBase : Aimable
{
    protected BossHUD bossHUD;

    public LevelManager_Endless level;
    [SerializeField] protected float hpMAX;
    protected float hp;
    public GameManager manager { get; protected set; }

    private void Awake()
    {
    }

    public virtual void InitBoss(GameManager manager, LevelManager_Endless level, BossHUD hud)
    {
        this.level = level;
        this.manager = manager;
        bossHUD = hud;

        // hp refills to the serialized maximum on every init. The HUD gets truncated ints, so an
        // hpMAX of 99.9 shows as 99.
        hp = hpMAX;
        bossHUD.SetHPMax((int)hpMAX);
        bossHUD.SetHP((int)hpMAX);
    }

    /// <summary>
    /// -1 means no fast-forward. Defeat checks for a value above 0, so 0 also skips it.
    /// </summary>
    private float timeToFastforward = -1;
    public void SetTimeToFastforward(float t)
    {
        timeToFastforward = t;
    }

    public virtual void Hit(GameObject hit)
    {

    }

    public virtual void Hurt(int dmg)
    {
        hp -= dmg;
        // Clamps at zero, so hp 5 hit for 8 becomes 0, not -3.
        if (hp < 0)
            hp = 0;

        bossHUD.SetHP((int)hp);
    }

    public virtual void Defeat()
    {
        if(timeToFastforward>0)
            level.FastForward(timeToFastforward);
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public override int GetAimPriority()
    {
        return -1000;
    }

    public override bool Grab(GrabChain chain)
    {
        return false;
    }
    public override void SetGrabPos(Vector2 p)
    {

    }

    public override void OnPickup(PlayerBase playable)
    {
    }

    public override bool CanGrab(out bool dieOnGrab)
    {
        dieOnGrab = false;
        return false;
    }

    /// <summary>
    /// This always returns false, so in this class hp only drops through Hurt.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        return false;
    }

    public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
    {
    }

    public override void Collide(Collider2D collision)
    {
    }
}
