/*
 * Acts as an aim target on a boss. It passes any trigger contact to whichever boss references are
 * set and declines every other Aimable interaction. Aim priority is fixed at 1, it cannot be
 * grabbed, and the bullet, explosion and collide hooks do nothing. Start, Update and the trigger
 * are virtual so subclasses can add behaviour.
 */
using UnityEngine;

public class WeakSpot : Aimable
{
    [SerializeField]
    protected BossBaseSurvival boss;

    [SerializeField]
    protected BossBase bossBase;

    // Start is called before the first frame update
    protected virtual void Start()
    {
        
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        
    }

    /// <summary>
    /// The two references are checked separately, so if both are set, both bosses receive the hit.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if(boss != null)
            boss.Hit(collision.gameObject);

        if(bossBase != null)
            bossBase.Hit(collision.gameObject);
    }

    public override Vector2 GetAimPos()
    {
        return transform.position;
    }

    public override int GetAimPriority()
    {
        return 1;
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

    /// <summary>
    /// Refuses the grab and reports that grabbing would not destroy it.
    /// </summary>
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
