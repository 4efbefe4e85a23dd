/*
 * Tracks a survival-mode boss's health and shows it on one of two displays. Normal bosses use the
 * shared BossHUD, and the final boss uses its own HPBar. InitBoss picks the display from isFinal,
 * and Hurt follows the same choice, so isFinal should stay the same between them. SetHPMAX writes
 * to bossHUD, so it only fits non-final bosses after InitBoss has assigned the HUD. Defeat ends
 * the level's challenge. The Aimable overrides return fixed values and turn down grabs and bullet
 * hits.
 */
using UnityEngine.UI;
using UnityEngine;

public class BossBaseSurvival : Aimable
{
    protected BossHUD bossHUD;

    public LevelManager_Survival level;
    [SerializeField] protected float hpMAX;
    protected float hp;
    public GameManager manager { get; protected set; }
    public bool isFinal;
    public HPBar hpbar;

    protected int volleyID = -1;
    private void Awake()
    {
    }

    /// <summary>
    /// Refills hp to the new maximum as well as resetting the HUD, so calling it mid-fight restores
    /// full health.
    /// </summary>
    public void SetHPMAX(int hp)
    {
        hpMAX = hp;
        this.hp = hpMAX;
        bossHUD.SetHPMax((int)hpMAX);
        bossHUD.SetHP((int)hpMAX);
    }
    public virtual void InitBoss(GameManager manager, LevelManager_Survival level, BossHUD hud, bool isFinal = false)
    {
        this.level = level;
        this.manager = manager;
        this.isFinal = isFinal;
        // hp starts full on both paths. Only the display setup differs.
        hp = hpMAX;
        if (!isFinal)
        {
            // The HUD reference is stored only for non-final bosses. A final boss leaves bossHUD
            // as it was.
            bossHUD = hud;
            bossHUD.SetHPMax((int)hpMAX);
            bossHUD.SetHP((int)hpMAX);
        }
        else
        {
            
            // Without an hpbar, a final boss still loses hp but shows nothing.
            if (hpbar != null)
            {
                hpbar.Init(manager);
                hpbar.gameObject.SetActive(true);
                hpbar.SetHPFactor(1);
            }
        }
    }

    public virtual void Hit(GameObject hit)
    {

    }
    public virtual bool HitByBullet(BulletBase bullet)
    {
        return false;
    }

    public virtual void Hurt(int dmg)
    {
        hp -= dmg;
        if (hp < 0)
            hp = 0;

        if (!isFinal)
        {
            bossHUD.SetHP((int)hp);
        }
        else
        {
            if (hpbar != null)
            {
                // At zero the bar is hidden instead of drawn empty. Otherwise it shows a fraction,
                // for example hp 30 of 120 gives 0.25.
                if(hp <= 0)
                {
                    hpbar.HideObject();
                }else
                    hpbar.SetHPFactor(hp / hpMAX);
            }
        }
    }

    public virtual void Defeat()
    {
        level.EndChallenge();
    }


    public override Vector2 GetAimPos()
    {
        // Unlike the endless boss, the aim point is the world origin, not this object's position.
        return Vector2.zero;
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
