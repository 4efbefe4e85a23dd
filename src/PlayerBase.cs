/*
 * Holds the shared state and default behaviour of a playable character: links to its sprites, arm,
 * bullet spawn points and the game manager, plus the aim, focus, dodge, jump and hurt values that
 * subclasses drive. Init must run before the first Update, because it builds the PlayerController
 * that Update polls each frame and that UpdateFocus reads to pick the input mode. Most gameplay
 * hooks are empty virtual methods for subclasses to fill. A few public helpers forward to the
 * GameManager or set the state, time scale and transform directly.
 */
using UnityEngine;

public class PlayerBase : MonoBehaviour
{
    public PlayableType playableType;
    public PlayerState pstate;
    protected PlayerState pstatePrev;

    protected PlayerController controls;
    [SerializeField]
    protected Animator anim;
    public SpriteRenderer render;
    [SerializeField]
    protected GameObject arm;
    [SerializeField]
    protected Animator animArm;
    [SerializeField]
    protected SpriteRenderer renderArm;
    [SerializeField]
    protected GameObject bulletPointUp;
    [SerializeField]
    protected GameObject bulletPointDown;
    [SerializeField]
    protected GameObject bulletPointSide;
    protected GameObject bulletPoint;

    public GameManager manager;
    public LevelManagerBase level;
    public FocusPoint focus;
    protected int flashDelay;
    protected float flashAmount;
    protected float dodgeFactor = 1f;
    /// <summary>
    /// Blend weight between focusPosOrig and the focus position taken from the player; UpdateFocus
    /// steps it back toward 1 whenever it is below 1.
    /// </summary>
    protected float focusFactor = 1f;
    /// <summary>
    /// Passed to the focus object as the step toward its target in UpdateFocus.
    /// </summary>
    protected float focusStep = 0.1f;
    [SerializeField]
    protected float focusMaxLength = 2f;
    public GameObject DodgeSpotCurrent;
    protected GameObject dodgeSpotLast;
    public bool canmove = true;

    protected float dashDelay;
    protected int dodgeSpotIndex;
    protected float jumpStep = 0.035f;
    protected float jumpHeight = 2.5f;
    protected Vector2 jumpPos;

    protected Vector2 pos;
    protected Vector2 aimPos;
    [HideInInspector]
    public float joyx;
    [HideInInspector]
    public float joyy;
    protected Vector2 focusPos;
    protected Vector2 focusPosOrig;
    protected float hurtdelay;
    protected bool isdead;
    protected float armAngle;
    protected float aimAngle;
    protected bool rollFlip;
    protected bool isJumping;
    protected Shake shake;
    protected SFX sfx;
    public int superboltHits;
    public int superboltHitsMAX;
    public Vector3 magnetPos;


    [HideInInspector]
    public Bounce bounce { get; private set; }

    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {

    }

    public int GetDodgeSpotIndex()
    {
        return dodgeSpotIndex;
    }

    /// <summary>
    /// Links the player to the manager and must run before Update, which calls into the controller
    /// built here. pos and pstatePrev start from the current transform and state, so later
    /// comparisons begin from the spawn values.
    /// </summary>
    public virtual void Init(GameManager manager)
    {
        this.manager = manager;
        bulletPoint = bulletPointSide;

        controls = new PlayerController(this, manager);
        if (controls.usingGamepad)
        {
            // When a gamepad scheme is active at start, aim begins far out along positive x.
            aimPos = new Vector2(1000f, 0.5f);
        }
        sfx = manager.sfx;
        pos = transform.position;
        pstatePrev = pstate;
        shake = new Shake();
        bounce = new Bounce();
        bounce.bounceTick = 3;
    }

    protected virtual void Update()
    {
        controls.Update();
    }
   
    /// <summary>
    /// Works out where the camera focus object should head. focusPos blends from focusPosOrig
    /// toward half the player's x and its full y, and newTarget adds an aim offset from touch,
    /// gamepad or mouse. While focusFactor is below 1, it steps toward 1 by 0.02 per call in Chain
    /// state and by 0.01 otherwise.
    /// </summary>
    protected virtual void UpdateFocus()
    {
        // Copies last frame's focusPos, so a gamepad branch that skips assignment keeps the
        // previous focus as its target.
        Vector2 newTarget = focusPos;
        if (focusFactor < 1f)
        {
            if (pstate == PlayerState.Chain)
            {
                focusFactor = focusFactor.StepTowards(0.02f, 1f);
            }
            else
            {
                focusFactor = focusFactor.StepTowards(0.01f, 1f);
            }
        }
        float ease = Tween.EaseInOut(focusFactor);
        // Example: with focusPosOrig.x at 0, player x at 4 and ease at 1, focusPos.x is 2; with
        // ease at 0 the origin is kept.
        focusPos.x = focusPosOrig.x + ((transform.position.x / 2f) - focusPosOrig.x) * ease;
        focusPos.y = focusPosOrig.y + (transform.position.y - focusPosOrig.y) * ease;


        if (controls.usingTouch)
        {
            if (manager.touch.touchHoldA)
            {
                float angle = manager.touch.aimAngle;
                float length = manager.touch.aimLength.Clamp(0f, focusMaxLength);
                newTarget = focusPos + Geom.ToVectorDeg(length, angle);
            }
            else
            {
                newTarget = focusPos;
            }
        }
        else if (controls.usingGamepad)
        {
            if (controls.joyAim.magnitude > 0.05f)
            {
                // Stick aim is ignored during the first half second of the stage, which leaves
                // newTarget at the previous frame's focusPos.
                if (manager.master.stageTime > 0.5)
                {
                    float dir = Geom.Direction(Vector2.zero, controls.joyAim);
                    // Offset length is the stick magnitude clamped to 1 and then doubled, so a
                    // full tilt reaches 2 units whatever focusMaxLength is.
                    newTarget = focusPos + Geom.ToVector(controls.joyAim.magnitude.Clamp(0f, 1f) * 2f, dir);

                }
            }
            else
            {
                newTarget = focusPos;
            }
        }
        else
        {
            Vector2 mousePos = controls.inputMousePos;

            // Mouse position maps to -1..1 across the screen. At three quarters of the width, px
            // is 0.75 and xx is 0.5; positions off screen clamp to the edge value.
            float px = mousePos.x / Screen.width;
            float py = mousePos.y / Screen.height;

            float xx = (px * 2f) - 1f;
            float yy = (py * 2f) - 1f;
            xx = xx.Clamp(-1f, 1f);
            yy = yy.Clamp(-1f, 1f);

            newTarget.x = focusPos.x + (focusMaxLength * Tween.EaseOut(xx));
            newTarget.y = focusPos.y + (focusMaxLength * Tween.EaseOut(yy));
        }

        if (focusStep < 0.1f)
        {
            focusStep.Step(0.0025f, 0.1f);
        }
        // Move Focus Object to mouse pointer
        if (manager.DEBUGCenterFocus)
        {
            // The debug flag pins the focus at the origin and skips the normal target.
            focus.SetFocusTarget(Vector2.zero, 0.1f);
            return;
        }
        // When movement is locked, no new target is sent to the focus object this frame.
        if (canmove)
        {
            focus.SetFocusTarget(newTarget, focusStep);
        }
    }


    public virtual void ObtainEnemy(Aimable enemy)
    {

    }
    public virtual void ObtainPiece(bool cdUnlocked, bool isBlue)
    {

    }
    public virtual void ObtainSpell(SpellType spellType, bool obtainFX = true)
    {

    }

    public virtual void ObtainStone()
    {

    }

    public virtual void DeactivateChain(GrabChain chain)
    {

    }

    public virtual void ReturnToGameplayState()
    {

    }

    public virtual void CheckChains()
    {

    }

    public virtual void SignalChainPull()
    {

    }

    /// <summary>
    /// The base version never registers a hit and returns false.
    /// </summary>
    public virtual bool CheckHurt(bool ignoreDodge = false, AudioClip sfxHitSpecial = null, bool ignoreHurtDelay = false)
    {
        return false;
    }

    /// <summary>
    /// Updates both the cached pos and the transform, so code reading either one sees the same
    /// position.
    /// </summary>
    public void SetPosExternal(Vector2 pos)
    {
        this.pos = pos;
        transform.position = pos;
    }

    public virtual void SetAngleExternal(float a)
    {
        transform.localEulerAngles = new Vector3(0f, 0f, a);
    }

    public virtual void SetScaleExternal(float s)
    {
        transform.localScale = new Vector3(s, s, 1f);
    }

    public Vector2 AimPos
    {
        get { return aimPos; }
    }

    public bool UsingGamepad()
    {
        return controls.usingGamepad;
    }

    public void SetCanMove(bool canmove)
    {
        this.canmove = canmove;
    }

    public virtual void Defeat()
    {

    }

    public void HideScorePopUps()
    {
        // Destroys every active object tagged ScoreFX in the scene, not only those spawned by this
        // player.
        var scorefx = GameObject.FindGameObjectsWithTag("ScoreFX");
        foreach(var fx in scorefx)
        {
            Destroy(fx.gameObject);
        }
    }

    public virtual void AddSuperBar(Vector2 p, float v = 0.1f)
    {

    }

    public void SetHurtDelay(int d)
    {
        hurtdelay = d;
    }

    /// <summary>
    /// Enters the Warning state and asks the manager to slow time toward 0.03 with a step of 0.05.
    /// The early return for Warning or Chain keeps pstatePrev from being overwritten with Warning,
    /// so it still holds the state from before the warning began.
    /// </summary>
    public virtual void StartWarning()
    {
        if ((pstate == PlayerState.Warning) || (pstate == PlayerState.Chain))
        {
            return;
        }
        manager.TimeFactorTarget = 0.03f;
        manager.TimeFactorStep = 0.05f;
        manager.sfx.PlayEnvironmentAOneShot(manager.sfx.sfxTimeDown, 1f, 1f, 0f);
        pstatePrev = pstate;
        pstate = PlayerState.Warning;
    }

    public virtual void AddSuperHit(Vector2 pos, int volleyID = -1, int amount = 1)
    {

    }

    public virtual void SaveCombo()
    {

    }


    public void AddMultiplyerBonus(Vector2 pos, int multiplyers)
    {
        manager.AddMultiplyerBonus(pos, multiplyers);
    }

    public void ReplenishClassicHit(Vector2 pos, int clusterID, bool forcePosition = false)
    {
        manager.ReplenishClassicHit(pos, clusterID, forcePosition);
    }

    public void AddClassicHit(Vector2 pos, int clusterID, int hits = 1, bool forcePosition = false)
    {
        manager.AddClassicHit(pos, clusterID, hits, forcePosition);
    }
    /// <summary>
    /// Shakes and flashes the screen, then spawns a ripple at p set to clear enemies and danger
    /// bullets and to award points. The ripple is returned so callers can adjust it further.
    /// </summary>
    public RippleEffect ObliterateSplode(Vector2 p, int hitBonusID = 1000000)
    {

        manager.WildShake(0.16f, 0.01f, 2);
        manager.SetFlash(Color.white, 0.25f, 0.01f);

        var rip = Instantiate(manager.PreRipple, p, Quaternion.identity);
        rip.manager = manager;
        rip.ObliterateEnemies = true;
        rip.ObliterateDangerbullets = true;
        rip.AwardPoints = true;
        rip.hitBonusID = hitBonusID;
        return rip;
    }

    /// <summary>
    /// Leaving a cutscene always sets Idle rather than restoring pstatePrev.
    /// </summary>
    public virtual void SetCutscene(bool iscutscene, bool hideHits)
    {
        if (iscutscene)
        {
            pstate = PlayerState.Cutscene;
        }
        else
        {
            pstate = PlayerState.Idle;
        }
    }
}
