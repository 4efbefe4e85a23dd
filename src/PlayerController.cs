/*
 * Polls the Input System and the game's own input and touch layers once per frame, and flattens
 * them into public flags and stick values that the owning player reads. The gamepad mode latches:
 * strong aim-stick movement switches it on and a left click switches it off. When the player
 * cannot move or film time is nearly stopped, most action flags are forced false after being read.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController
{

    GameManager manager;
    PlayerBase player;

    public float joyAimX;
    public float joyAimY;
    public float joyx;
    public float joyy;
    public Vector2 joyAim;

    public bool usingGamepad;

    public bool mousePress;
    public bool mouseHold;
    public bool mbRightPress;


    public bool btnShootHeld;
    public bool btnShootPress;
    public bool btnShootReleased;

    public bool btnSpecialPressed;

    public bool btnSpellPress;

    public bool left;
    public bool right;
    public bool down;

    public bool downHold;
    public bool leftHold;
    public bool rightHold;

    public bool downReleased;

    public bool pressNum1;
    public bool pressNum2;
    public bool pressNum3;

    public bool usingTouch;

    public bool touchDodge;
    public bool touchSpecial;

    public bool up;

    public bool autoshoot;

    public bool isAutoshooting;

    public Vector2 inputMousePos;

    public PlayerController(PlayerBase player, GameManager manager)
    {
        this.player = player;
        this.manager = manager;
        // The first gamepad mode comes from the active control scheme when one is set; otherwise
        // it stays false until Update sees stick input.
        if (GameInfo.gamemaster.playerinput.currentControlScheme != null)
        {
            usingGamepad = GameInfo.gamemaster.CheckGamepadScheme();
        }
    }

    public void Update()
    {
        usingTouch = GameInfo.IsTouchControls;
        // Get input details
        var input = manager.master.input;
        var mouse = Mouse.current;
        var keyboard = Keyboard.current;
        if (keyboard != null)
        {
            pressNum1 = keyboard.digit1Key.wasPressedThisFrame;
            pressNum2 = keyboard.digit2Key.wasPressedThisFrame;
            pressNum3 = keyboard.digit3Key.wasPressedThisFrame;
        }

        joyAimX = input.aim.x;
        joyAimY = input.aim.y;
        joyx = joyAimX;
        joyy = joyAimY;
        // A 0.25 deadzone keeps small stick drift from flipping the mode to gamepad.
        if (input.aim.magnitude > 0.25f)
        {
            usingGamepad = true;
        }
        mousePress = false;
        mouseHold = false;
        mbRightPress = false;
        inputMousePos = Vector2.zero;
        if (mouse != null)
        {
            inputMousePos = Mouse.current.position.ReadValue();
            mousePress = mouse.leftButton.wasPressedThisFrame;
            mouseHold = mouse.leftButton.IsPressed();
            mbRightPress = mouse.rightButton.wasPressedThisFrame;
        }
        if (mousePress)
        {
            usingGamepad = false;
        }


        if (input.btnAutoshoot.press)
        {
            // autoshoot carries across frames as the player's toggle, while isAutoshooting is the
            // per-frame copy that the lock below can clear.
            autoshoot = !autoshoot;
            if (autoshoot)
            {
                manager.ShowPrompt("AUTO-SHOOT: ON", 2f);
            }
            else
            {
                manager.ShowPrompt("AUTO-SHOOT: OFF", 2f);
            }
        }
        isAutoshooting = autoshoot;


        joyAim = new Vector3(joyAimX, joyAimY, 0f);
        // Shooting counts as held when the aim stick is past 0.25 in any direction or the shoot
        // button is held, so twin-stick aiming fires too.
        btnShootHeld = Geom.Distance(Vector2.zero, joyAim) > 0.25f || input.btnShoot.hold;
        btnShootPress = input.btnShoot.press;
        btnShootReleased = input.btnShoot.release;


        btnSpecialPressed = input.btnPower.press;
        btnSpellPress = input.btnSpell.press;
        left = input.leftPress;
        right = input.rightPress;
        down = input.downPress;
        // This must run before downHold is refreshed. It compares last frame's hold with this
        // frame's, so the release is true only on the frame the hold ends.
        downReleased = downHold && !input.downHold;
        downHold = input.downHold;
        leftHold = input.leftHold;
        rightHold = input.rightHold;
        up = input.btnJump.press || input.upPress;

        if (usingTouch)
        {
            btnShootHeld = manager.touch.touchHoldA;
            btnSpecialPressed = false;
        }
        touchDodge = manager.touch.CheckDodgePress();
        touchSpecial = manager.touch.CheckPowerPress();

        // Clearing here leaves autoshoot as it is, so the toggle takes effect again once movement
        // or time returns.
        if (!player.canmove || manager.FilmTimeFactor <= 0.01f)
        {
            btnShootHeld = false;
            btnSpecialPressed = false;
            btnSpellPress = false;
            touchSpecial = false;
            touchDodge = false;
            left = false;
            right = false;
            rightHold = false;
            leftHold = false;
            up = false;
            downHold = false;
            isAutoshooting = false;
            pressNum1 = false;
            pressNum2 = false;
            pressNum3 = false;
            downReleased = false;
        }
    }


    
}
