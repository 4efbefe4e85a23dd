/*
 * Holds one player's input state: key bindings, public per-frame press, hold and release flags for
 * directions, face buttons, confirm and back, trigger states, and two stick vectors with
 * previous-frame copies. Its own Start and Update are empty, so every flag keeps whatever value
 * another component writes into it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

public class Gamepad : MonoBehaviour
{

    enum ControllerType
    {
        Xbox,Nintendo,PS4
    }
    ControllerType controlType;

    public int gamepadID = -1, playerID;

    public KeyCode keyLeft, keyRight, keyUp, keyDown, keyConfirmA, keyConfirmB, keyBackA, keyBackB;
    [HideInInspector]
    public bool upPress, downPress, leftPress, rightPress, upHold, downHold, leftHold, rightHold, upRelease, downRelease, leftRelease, rightRelease;
    [HideInInspector]
    public bool aPress, bPress, xPress, yPress, aHold, bHold, xHold, yHold, aRelease, bRelease, xRelease, yRelease;
    [HideInInspector]
    public bool confirmPress, confirmHold, confirmRelease, backPress, backHold, backRelease;

    public Vector2 joyA, joyAPrev, joyB, joyBPrev;

    float ltPrev, rtPrev;
    public bool LT, LTPress, LTRelease, RT, RTPress, RTRelease;
    public bool grabPress;

    public bool powershotPress;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {

    }
}
