/*
 * Animates one of a pair of hanging platforms. Each frame it picks a swing sprite from an idle
 * ease plus a decaying landing wobble, and it eases a push offset back. It either rises with
 * growing speed while GoingUp, or moves toward a random height near baseY, damps out and retargets
 * on a timer. Rider weight is shared with elevatorOpposite: the loaded platform sinks and the
 * other one rises. TurnToStone switches on InSpace, which adds a slow tilt and gentler, capped
 * movement.
 */
using UnityEngine;

public class Elevator : MonoBehaviour
{
    public Cog cog;
    public Chain chain;
    [SerializeField] SpriteRenderer Render;
    [SerializeField] SpriteRenderer RenderCog;
    [SerializeField] SpriteRenderer RenderChain;
    [SerializeField] SpriteRenderer RenderChainAttachement; 
    [SerializeField] SpriteRenderer renderStone;
    [SerializeField] Sprite[] RotationFrames;
    Chain chainMove;
    public Vector2 pos;
    public Vector2 posOrig;
    public Vector2 posOffset;
    private bool reachedTarget = true;
    float yTargetDelay;
    float yspeed;
    float yTarget;

    bool isHeavy;
    float landFactor = 1f;

    float baseY = -1.68f;
    float offsetMax = 0.35f;
    float offsetMin = 0.75f;
    float movespeedTarget = 0.0001f;


    public GameManager Manager;
    public LevelManager_Elevator level;
    [SerializeField] Elevator elevatorOpposite;
    public bool GoingUp;
    public GameObject chainParent;
    float landRotFactor;
    float landRotLength;
    float idleRotFactor;

    public bool InSpace;
    float rotFactor;
    float rotAmount;
    float rotStep;
    public Shake shake;
    public bool LockedInPlace;
    Vector2 pushOffset;
    bool isPushed;
    float movespeed;

    public GameObject DodgeSpot;

    void Start()
    {
        shake = new Shake();
        yTargetDelay = 0.5f + NumExtensions.Random(1.5f);
        pos = transform.position;
        posOrig = pos;
        yTarget = pos.y;
        chainMove = chain.GetComponent<Chain>();
        // The x set here replaces the scene x in pos, while posOrig keeps the scene position; the
        // object's name decides the side.
        if (name == "Elevator1")
        {
            pos.x = -1.8f;
        }
        else
        {
            pos.x = 1.8f;
        }

        rotFactor = NumExtensions.Random(2f);
        idleRotFactor = NumExtensions.Random(2f);
    }
    public void SetMaxOffsets(float min = 0.75f, float max = 0.35f)
    {
        offsetMax = max;
        offsetMin = min;
    }
    void Update()
    {
        float tStep = Manager.tStep;
        float tg = Manager.tg;


        chainParent.transform.localEulerAngles = new Vector3(0, 0, level.elevatorDirection);

        shake.Update();

        landRotFactor += 0.04f * tStep;

        landRotLength.Step(0.15f, 1f);
        if (landRotLength <= 2)
            landRotLength = 0;

        idleRotFactor += (0.01f + NumExtensions.Random(0.003f)) * tStep;
        // If EaseOut returns 0.25, sin is 1.5; land swings from +landRotLength to -landRotLength
        // as EaseInOut goes from 0 to 1, and it is 0 at 0.5.
        float sin = 3f - 6 * Tween.EaseOut(idleRotFactor);
        float land =  landRotLength - (landRotLength*2) * Tween.EaseInOut(landRotFactor);

        float cog = 0;
        float rot = (land  * 0.75f) + (cog) + (sin);

        // Tilt size is truncated and clamped to 0..10, so RotationFrames needs eleven entries, and
        // negative tilt reuses them mirrored. For example, land 9 with sin 1.5 gives rot 8.25 and
        // shows frame 8.
        int frame = (int)(rot).Abs().Clamp(0, 10);
        Render.sprite = RotationFrames[frame];
        Render.flipX = rot < 0;


        // Push sets isPushed for a single frame, so the offset holds only while Push is called
        // every frame; after that it eases back toward zero.
        if (!isPushed)
        {
            if (pushOffset.x.Abs() > 0)
                pushOffset.x.Ease(0.015f * tStep, 0);

            if (pushOffset.y.Abs() > 0)
                pushOffset.y.Ease(0.015f * tStep, 0);
        }
        else
        {
            isPushed = false;
        }


        if (InSpace)
        {
            this.cog.angleFactor.Step(0.002f * tStep, 0);

            // rotFactor advances twice per frame, once with a random extra share, and rotStep and
            // rotAmount are stepped toward 0.001 and 3, so the tilt grows in both speed and size.
            rotFactor += rotStep * (1f + NumExtensions.Random(0.25f)) * tStep;
            rotStep.Step(0.00001f * tStep, 0.001f);


            rotFactor += rotStep * tStep;
            rotAmount.Step(0.001f * tStep, 3f);

            float tiltAngle = rotAmount * Tween.EaseInOut(rotFactor);
            transform.localEulerAngles = new Vector3(0, 0, tiltAngle);

        }

        if (GoingUp)
        {
            // Speed grows without a clamp while GoingUp, and the height targeting below is
            // skipped.
            yspeed += 0.00035f * tStep;

            pos.y += yspeed * tStep;
        }
        else
        {
            if (!LockedInPlace)
            {

            
            if (!reachedTarget)
            {
                // In space the acceleration is a tenth of movespeed, and speed is capped at 0.005
                // instead of 0.01.
                float acceleration = movespeed * tStep;
                if(InSpace)
                {
                    acceleration = (movespeed/10) * tStep;
                }
                if (pos.y > yTarget)
                {
                    yspeed -= acceleration;
                    
                    pos.y += yspeed * tStep;
                    
                    reachedTarget = pos.y <= yTarget;
                    
                }
                if (pos.y < yTarget)
                {
                    yspeed += acceleration;
                    pos.y += yspeed * tStep;
                    
                    reachedTarget = pos.y >= yTarget;
                }
            }
            else
            {
                // After arrival the speed loses 0.0002 per step and snaps to 0 below 0.0005, so
                // the platform coasts past the target before it settles.
                if (yspeed > 0)
                {
                    yspeed -= 0.0002f * tStep;
                }
                if (yspeed < 0)
                {
                    yspeed += 0.0002f * tStep;
                }
                if (Mathf.Abs(yspeed) <= 0.0005f)
                    yspeed = 0;

                pos.y += yspeed * tStep;
            }

            yspeed = Mathf.Clamp(yspeed, -0.01f, 0.01f);
            if(InSpace)
            {
                    yspeed = yspeed.Clamp(-0.005f, 0.005f);
            }
            }

            // Retargeting runs even when LockedInPlace, but a new target only takes effect once
            // the platform is unlocked; the timer is scaled by tg.
            yTargetDelay -= Manager.deltatime * tg;
            if (yTargetDelay <= 0)
            {
                reachedTarget = false;
                yTargetDelay = 3f + NumExtensions.Random(2f);
                if (InSpace)
                {
                    yTarget = Random.Range(baseY - 0.1f, baseY + 0.1f);
                }
                else
                {
                    yTarget = Random.Range(baseY - 0.1f, baseY + 0.1f);
                }
            }
        }
        movespeed.Ease(0.1f, 0.0001f);
        Vector2 bruteoff = Vector2.zero;

        if (InSpace)
        {
            playerOffset.Ease(0.01f * tStep, 0f);
        }
        else if (isPlayerOnTop)
        {
            // A spin-dashing rider or a heavy load sinks the platform deeper and faster, to -1.85
            // instead of -0.75.
            if ((Manager.Level.PlayerSavant.spindashFactor > 0.001f && Manager.Level.PlayerSavant.spinDown) || isHeavy)
            {
                landFactor = 2;
                playerOffset.Ease(0.075f * tStep, -1.85f);
            }
            else
            {
                playerOffset.Ease(0.0225f * tStep, -0.75f);
            }
        }
        else if (elevatorOpposite.isPlayerOnTop)
        {
            playerOffset.Ease(0.0225f * tStep, 0.35f);
        }
        else
        {
            // With no rider on either platform, the return speed ramps up from 0, which
            // SetPlayerOnTop resets when the rider leaves, so the platform settles back gently.
            easeSpeed.Step(0.0005f * tStep, 0.01f);
            playerOffset.Ease(easeSpeed * tStep, 0f);
        }
      

        Vector2 targetPos = pos + bruteoff + posOffset;

        transform.position = targetPos + shake.offset + pushOffset + new Vector2(0, playerOffset);
    }


    public void LandFX()
    {
        landFactor = 0f;
        if (transform.position.x < 0)
        {
            landRotFactor = 0.5f;
        }
        else
        {
            landRotFactor = 1.5f;
        }
        landRotLength = 9;
    }

    public void Push(float targetX, float targetY)
    {

        pushOffset.x.Ease(0.025f * Manager.tStep, targetX);
        pushOffset.y.Ease(0.025f * Manager.tStep, targetY);

        isPushed = true;
    }


    public void TurnToStone()
    {
        InSpace = true;
        renderStone.enabled = true;
        RenderChain.enabled = false;
        Render.enabled = false;
        RenderCog.enabled = false;
        RenderChainAttachement.enabled = false;
    }

    public void SetTargetY(float targetOffset, float targetDelay, float movespeed)
    {
        // The target is relative to baseY, and clearing reachedTarget starts movement toward it
        // with the given acceleration.
        yTarget = baseY + targetOffset;
        yTargetDelay = targetDelay;
        this.movespeed = movespeed;
        reachedTarget = false;
    }

    float easeSpeed;
    float playerOffset;
    [SerializeField] bool isPlayerOnTop;
    public void SetPlayerOnTop(bool top, bool isHeavy = false)
    {
        this.isHeavy = isHeavy;
        isPlayerOnTop = top;
        if (isPlayerOnTop)
            isHeavy = false;
        if (!isPlayerOnTop)
        {
            easeSpeed = 0;
        }

    }

}
