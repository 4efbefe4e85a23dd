/*
 * Turns touches and gamepad or keyboard input into an aim angle and length, and into one-frame
 * button press flags, while touch controls are on. Each Update sorts up to two active touches into
 * a left touch A and a right touch B. It places the virtual pad where touch B begins and measures
 * aim in screen pixels from that point, unless the gamepad aim stick takes over. Gamepad holds go
 * through the same Push methods other callers use, and UpdateBtnState turns each hold into press
 * and release flags read by the Check methods.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.Utilities;

using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;

/// <summary>
/// Applies virtual touch controls if they're enabled.
/// </summary>
public class TouchControlManager : MonoBehaviour
{
    [SerializeField] GameManager manager;
    [SerializeField] GameObject virtualPad;
    [SerializeField] GameObject virtualTouch;
    [SerializeField] HUDAnchor virualPadAnchor;
    [SerializeField] HUDAnchor buttonAnchor;

    [SerializeField] VirtualButton vbtnJump;
    [SerializeField] VirtualButton vbtnDodge;
    [SerializeField] VirtualButton vbtnPower;
    [SerializeField] VirtualButton vbtnGrab;

    GameObject[] cdPieces;

    /// <summary>
    /// Edge state for one button: hold is the level set by the Push methods, and prev is the level
    /// seen at the last UpdateBtnState. Press and release stay true only until the next
    /// UpdateBtnState.
    /// </summary>
    struct Btn
    {
        public bool press;
        public bool release;
        public bool hold;
        public bool prev;
    }

    [HideInInspector] Btn btnJump;
    [HideInInspector] Btn btnDodge;
    [HideInInspector] Btn btnPower;
    [HideInInspector] Btn btnGrab;

    private ReadOnlyArray<Touch> touches;

    Touch touch1, touch2, 
        touchA, touchB;

    [HideInInspector] public bool touchHoldA;
    [HideInInspector] public bool touchHoldB;

    [HideInInspector] public float aimAngle;
    public float aimLength;

    [HideInInspector] public Vector2 touchPosA;
    [HideInInspector] public Vector2 touchPosB;

    Vector2 virtualBasePos;

    bool gamepadConnected;

    /// <summary>
    /// Last seen hold of the jump, grab and power inputs, so each Push method is called only when
    /// that hold changes.
    /// </summary>
    bool apress;
    bool xpress;
    bool ltpress;

    private void Awake()
    {

        virtualBasePos = virtualPad.transform.position;

        float res = NumExtensions.FindMidFactor(Screen.height, 640, 2048);

        float scaleLowRes = 1.75f;
        float scaleHighRes = 1f;

        // Both anchors use a linear blend: res 0 gives 1.75, res 1 gives 1.0, and res 0.5 gives
        // 1.75 - 0.75 * 0.5 = 1.375.
        buttonAnchor.ScaleFactor = scaleLowRes + (scaleHighRes - scaleLowRes) * res;
        virualPadAnchor.ScaleFactor = scaleLowRes + (scaleHighRes - scaleLowRes) * res;

    }

    private void OnEnable()
    {
        // TouchSimulation lets mouse input appear as touches, and EnhancedTouchSupport must be on
        // for Touch.activeTouches to be read.
        TouchSimulation.Enable();
        EnhancedTouchSupport.Enable();
    }
    private void OnDisable()
    {
        TouchSimulation.Disable();
        EnhancedTouchSupport.Disable();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateInputSystem();
    }

    void UpdateInputSystem()
    {
        // With touch controls off nothing below runs, so aim, touch and button fields keep their
        // last values.
        if (!GameInfo.IsTouchControls)
            return;
        #region gamepad & keyboard input

        Vector2 gpAim = Vector2.zero;

        InputController inp = GameInfo.gamemaster.input;
        Touchscreen ts = Touchscreen.current;

        // Stick input of magnitude 0.1 or less counts as zero.
        if (inp.aim.magnitude > 0.1f)
        {
            gpAim.x = inp.aim.x;
            gpAim.y = inp.aim.y;
        }

        #endregion


        #region Touch controls

        touchPosA = Vector2.zero;
        touchPosB = Vector2.zero;

        Vector2 screenA = Vector2.zero;
        Vector2 screenB = Vector2.zero;

        touchHoldA = false;
        touchHoldB = false;


        if (ts != null)
        {

            touches = Touch.activeTouches;
            // With two or more touches only the first two are used; the one further left on screen
            // becomes A and the other becomes B.
            if (touches.Count > 1)
            {
                touchHoldA = true;
                touchHoldB = true;

                touch1 = touches[0];
                touch2 = touches[1];

                if (touch1.screenPosition.x < touch2.screenPosition.x)
                {
                    touchA = touch1;
                    touchB = touch2;
                }
                else
                {
                    touchA = touch2;
                    touchB = touch1;
                }
                screenA = touchA.screenPosition;
                screenB = touchB.screenPosition;

                touchPosA = Camera.main.ScreenToWorldPoint(screenA);
                touchPosB = Camera.main.ScreenToWorldPoint(screenB);

                // The pad moves only on the frame touch B begins, and only if that touch lands at
                // world x above 0.
                if (touchB.began && touchPosB.x > 0)
                {
                    float tx = touchPosB.x;
                    float ty = touchPosB.y;

                    float buff = 1f * virualPadAnchor.ScaleFactor;

                    // The pad is kept inside a box around the camera; for a screen 1920 pixels
                    // wide and ScaleFactor 1.375, the half-width is 9.6 - 1.375 = 8.225 units.
                    float capX = (Screen.width / 100f) / 2f - buff;
                    float capY = (Screen.height / 100f) / 2f - buff;
                    float upperX = Camera.main.transform.position.x + capX;
                    float lowerX = Camera.main.transform.position.x - capX;
                    float upperY = Camera.main.transform.position.y + capY;
                    float lowerY = Camera.main.transform.position.y - capY;

                    tx = tx.Clamp(lowerX, upperX);
                    ty = ty.Clamp(lowerY, upperY);

                    virtualPad.transform.position = new Vector3(
                    tx,
                    ty,
                     0
                    );
                    // The base is kept in screen pixels, the same space as screenB, because the
                    // aim below is measured between the two.
                    virtualBasePos = screenB;
                }
            }
            else if (touches.Count > 0)
            {
                Touch lastTouch = touches[0];

                Vector2 screenPos = lastTouch.screenPosition;
                // A single touch is assigned by which side of world x = 0 it falls on; on the
                // right it becomes B and moves the pad, without clamping, when it begins.
                if (Camera.main.ScreenToWorldPoint(screenPos).x < 0)
                {
                    touchA = lastTouch;
                    touchPosA = Camera.main.ScreenToWorldPoint(touchA.screenPosition);
                    touchHoldB = true;
                }
                else
                {
                    touchHoldA = true;

                    touchB = lastTouch;
                    screenB = touchB.screenPosition;

                    touchPosB = Camera.main.ScreenToWorldPoint(screenB);

                    if (lastTouch.began)
                    {
                        virtualPad.transform.position = touchPosB;
                        virtualBasePos = screenB;
                    }
                }
            }



        
        
        }
        Vector2 padPos = virtualPad.transform.position.XY();

        // Stick deflection above 0.25 takes over the aim, measured from the origin, and centres
        // the knob on the pad.
        if (gpAim.magnitude > 0.25f)
        {
            touchHoldA = true;

            aimAngle = Geom.DegAngle(Vector2.zero, gpAim);
            aimLength = Geom.Distance(Vector2.zero, gpAim);

            virtualTouch.transform.position = padPos;
        }
        else
        {
            aimAngle = Geom.DegAngle(virtualBasePos, screenB);
            // Aim length is the pixel drag divided by 100, so a 50-pixel drag gives 0.5. Only the
            // knob's shown offset is clamped to 0.3 * ScaleFactor; aimLength itself is not.
            aimLength = (Geom.Distance(virtualBasePos, screenB) / 100);

            virtualTouch.transform.position = padPos + Geom.ToVectorDeg(
                (aimLength.Clamp(0f, 0.3f * virualPadAnchor.ScaleFactor)),
                aimAngle
                );
        }

        #endregion

        // These run before the gamepad holds are pushed below, so a hold pushed this frame becomes
        // a press on the next Update.
        UpdateBtnState(ref btnJump);
        UpdateBtnState(ref btnDodge);
        UpdateBtnState(ref btnPower);
        UpdateBtnState(ref btnGrab);


        #region Button states

        bool jumpInput = inp.btnJump.hold;

        bool GrabInput = inp.btnGrab.hold;

        bool powerInput = inp.btnPower.hold;

        // Because PushJump is called only on a change, a hold set by another caller is not
        // overwritten every frame while the gamepad button stays up.
        if (jumpInput)
        {
            if (!apress)
            {
                apress = true;
                PushJump(true);
            }
        }
        else
        {
            if (apress)
            {
                apress = false;
                PushJump(false);
            }
        }

        if (GrabInput)
        {
            if (!xpress)
            {
                xpress = true;
                PushGrab(true);
            }
        }
        else
        {
            if (xpress)
            {
                xpress = false;
                PushGrab(false);
            }
        }

        if (powerInput)
        {
            if (!ltpress)
            {
                ltpress = true;
                PushPower(true);
            }
        }
        else
        {
            if (ltpress)
            {
                ltpress = false;
                PushPower(false);
            }

        }


        #endregion

        vbtnPower.SetShow(manager.Powerbar.GetCharges()>0);

        // Grab is shown only while at least one object tagged PlatePiece exists, and the search
        // runs every frame.
        cdPieces = GameObject.FindGameObjectsWithTag("PlatePiece");

        bool piecesFound = (cdPieces != null && cdPieces.Length != 0);

        vbtnGrab.SetShow(piecesFound);



    }

    /// <summary>
    /// Each call clears press and release, then sets one of them when hold differs from prev: true
    /// after false gives press, and false after true gives release.
    /// </summary>
    private void UpdateBtnState(ref Btn btn)
    {
        btn.press = false;
        btn.release = false;
        if (btn.hold)
        {
            if (!btn.prev)
            {
                btn.press = true;
                btn.prev = true;
            }
        }
        else
        {
            if (btn.prev)
            {
                btn.release = true;
                btn.prev = false;
            }

        }
    }

    public void PushDodge(bool push)
    {
        btnDodge.hold = push;
    }
    public void PushJump(bool push)
    {
         btnJump.hold = push;
    }
    public void PushPower(bool push)
    {

        btnPower.hold = push;
    }
    public void PushGrab(bool push)
    {

        btnGrab.hold = push;
    }
     public bool CheckJumpPress()
    {
        return btnJump.press;
    }

    public bool CheckDodgePress()
    {
        return btnDodge.press;
    }
    public bool CheckGrabPress()
    {
        return btnGrab.press;
    }
    public bool CheckPowerPress()
    {
        return btnPower.press;
    }
}
