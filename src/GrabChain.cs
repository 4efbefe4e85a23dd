/*
 * A grab chain stretched toward a plate piece, enemy or bullet and then reeled in. Init measures
 * the distance and angle to the target, sizes and rotates the sprite and arms a short retract
 * delay. Update counts the delay down, shrinks the chain with an ease-out and keeps the held
 * object pinned at the chain's tip. At zero length it hands the object to the owning PlayerBase
 * and calls DeactivateChain and CheckChains on it. GrabFail and StopGrab let callers stall the
 * reel-in or drop what is held.
 */
using UnityEngine;

public class GrabChain : MonoBehaviour
{
    float length, lengthOrig, angle, retractDelay;
    bool retract;
    public bool grabFail;
    PlatePiece platepiece;
    Aimable enemyGrabbed;
    DangerBullet bulletGrabbed;
    bool enemyChain;

    [SerializeField]
    private Animator anim;
    [SerializeField]
    private SpriteRenderer render;

    Shake shake;
    Vector2 pos;

    PlayerBase playable;

    private void Awake()
    {
        pos = transform.localPosition;
        shake = new Shake();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private float retractFactor = 1;

    public float GetRetract()
    {
        return retractFactor;
    }

    // Update is called once per frame
    void Update()
    {
        if (retractDelay > 0)
        {
            // retractDelay is in seconds and only counts while positive, so the pull signal fires
            // once per delay.
            retractDelay -= Time.deltaTime;
            if (retractDelay <= 0)
            {
                retract = true;
                playable.SignalChainPull();
            }

        }

        if (retract && retractFactor > 0)
        {
            float tStep = Time.deltaTime * 60;
            // At 0.05 per 60-per-second step, the factor goes from 1 to 0 in 20 steps, about a
            // third of a second.
            retractFactor = NumExtensions.StepTowards(retractFactor, 0.05f * tStep, 0);

            length = lengthOrig * Tween.EaseOut(retractFactor);

            render.size = new Vector2(length, 0.64f);
            // Delivery runs once, on the frame the eased length reaches zero.
            if (length <= 0)
            {
                // Enemy and bullet grabs put the player back into gameplay and set the manager's
                // pause values, except on the unlock screen.
                if(enemyChain && !playable.manager.IsUnlockScreen )
                {
                    playable.manager.CDPauseFactorTarget = 1f;
                    playable.manager.CDPauseFactor = 0.2f;
                    playable.manager.CDPauseDelay = 0.3f;
                    playable.ReturnToGameplayState();
                }

                if (platepiece != null)
                {
                    bool blue = platepiece.Obtain();
                    playable.ObtainPiece(blue, platepiece.blue);
                    platepiece = null;
                }
                if (enemyGrabbed != null)
                {
                    playable.ObtainEnemy(enemyGrabbed);
                    enemyGrabbed.OnPickup(playable);
                    enemyGrabbed = null;
                }
                if (bulletGrabbed != null)
                {
                    // A grabbed bullet becomes a spell only when bullet grabbing is unlocked, and
                    // bullet types missing from the switch give nothing. When it is locked, the
                    // player is checked for damage instead.
                    if(GameInfo.UnlockBulletGrab)
                    {
                        SpellType grabreward = SpellType.None;
                        switch (bulletGrabbed.bulletType) {
                            case DangerBulletType.Bouncer:
                            case DangerBulletType.Flailer:
                                grabreward = SpellType.LightningBall;
                                break;
                            case DangerBulletType.Regular:
                            case DangerBulletType.Chopper:
                                grabreward = SpellType.Fireball;
                                break;
                            case DangerBulletType.Bat:
                                grabreward = SpellType.BatBullet;
                                break;
                            case DangerBulletType.ScarecrowBullet:
                                grabreward = SpellType.Ghost;
                                break;
                            case DangerBulletType.Homer:
                                grabreward = SpellType.Homer;
                                break;
                            case DangerBulletType.ChainBullet:
                                grabreward = SpellType.Chainsaw;
                                break;
                        }

                        if (grabreward != SpellType.None)
                        {
                            ObtainSpell(grabreward);
                        }
                    }
                    else
                    {
                        playable.manager.P1.CheckHurt();
                    }

                    // The bullet is handed its pickup in both cases.
                    bulletGrabbed.OnPickup(playable);
                    bulletGrabbed = null;
                }

                // Deactivation comes last, after every reward has been delivered.
                playable.DeactivateChain(this);
                playable.CheckChains();
            }
        }

        // Check for collected objects
        if(platepiece != null)
        {
            // Held objects follow the tip, placed at the chain's world position plus length along
            // angle in degrees, so they ride in as length shrinks.
            platepiece.SetPos(transform.position.XY() + Geom.ToVectorDeg(length, angle));
        }
        if (enemyGrabbed != null)
        {
            enemyGrabbed.SetGrabPos(transform.position.XY() + Geom.ToVectorDeg(length, angle));
        }
        if (bulletGrabbed != null)
        {
            bulletGrabbed.SetPos(transform.position.XY() + Geom.ToVectorDeg(length, angle));
        }

        shake.Update();
        transform.localPosition = pos + shake.offset;
    }

    public void Init(PlayerBase playable, PlatePiece piece, Aimable enemy = null, DangerBullet bullet = null)
    {
        this.playable = playable;

        pos = transform.localPosition;

        gameObject.SetActive(true);

        enemyChain = false;

        // Only targets that are passed in are set; if more than one is given, the last one's
        // distance and angle win.
        if (piece != null)
        {
            platepiece = piece;
            platepiece.Grab();
            // Calculate payload distance and angle
            length = Geom.DistanceTo(transform.position, piece.transform.position);
            angle = Geom.Direction(transform.position, piece.transform.position) * Mathf.Rad2Deg;
        }

        if(enemy != null)
        {
            enemyGrabbed = enemy;
            enemyGrabbed.Grab(this);
            enemyChain = true;

            Vector2 enemyPos = enemy.GetAimPos();
            length = Geom.DistanceTo(transform.position, enemyPos);
            angle = Geom.Direction(transform.position, enemyPos) * Mathf.Rad2Deg;
        }

        if (bullet != null)
        {
            bulletGrabbed = bullet;
            bulletGrabbed.Grab();
            enemyChain = true;
            length = Geom.DistanceTo(transform.position, bullet.transform.position);
            angle = Geom.Direction(transform.position, bullet.transform.position) * Mathf.Rad2Deg;
        }

        retract = false;
        retractFactor = 1;

        // The full length the reel-in scales down from.
        lengthOrig = length;

        anim.Play("grabchain", 0, 0);

        // If grabFail is already set, Init leaves retractDelay as it was.
        if (!grabFail)
        {
            retractDelay = 0.4f;
            // Enemy and bullet grabs reel in after 0.15 s instead of 0.4 s.
            if (enemyChain)
            {
                retractDelay = 0.15f;
            }
        }

        render.size = new Vector2(length, 0.64f);
        transform.localEulerAngles = new Vector3(0, 0, angle);
        shake.SetShake(0, 0.05f);
    }

    public Vector2 GrabPos()
    {
        // Relative to the chain's origin, not in world space.
        return Geom.ToVectorDeg(length, angle);
    }
    public float GrabAngle()
    {
        return angle;
    }

    /// <summary>
    /// lengthOrig is untouched, so once the chain is retracting, the next frame recomputes length
    /// from lengthOrig and overrides this value.
    /// </summary>
    public void SetLengthExternal(float length) {
        this.length = length;
        render.size = new Vector2(length, 0.64f);
    }

    public void SetPosExternal(Vector2 p) {
        pos = p;
        transform.localPosition = pos + shake.offset;
    }

    public void GrabFail()
    {
        grabFail = true;
        // A 10000-second delay keeps the chain from pulling on its own.
        retractDelay = 10000;
        retract = false;
    }

    public void StopGrab()
    {
        // The chain still reels in, but nothing is positioned or delivered.
        platepiece = null;
        enemyGrabbed = null;
        bulletGrabbed = null;
    }

    private void ObtainSpell(SpellType spelltype)
    {
        playable.ObtainSpell(spelltype, true);
    }
}
