/*
 * Collects player input from a PlayerInput component into public fields that other code polls each
 * frame. Action callbacks and per-frame polling set each InputButton's hold. Update turns changes
 * in hold into one-frame press and release flags, and turns the move and navigate sticks into
 * held, pressed and released directions past a 0.8 threshold. The class also runs interactive
 * rebinding and reports the readable name of a binding. It saves, loads and clears binding
 * overrides on an action asset, using PlayerPrefs for storage.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using TMPro;


public class InputController : MonoBehaviour
{
    /// <summary>
    /// The hold value of each button is raw state; press and release are recomputed by
    /// UpdateBtnState on every Update.
    /// </summary>
    public InputButton btnGrab;
    public InputButton btnPower;
    public InputButton btnStart;
    public InputButton btnJump;
    public InputButton btnBack;
    public InputButton btnConfirm;
    public InputButton btnShoot;
    public InputButton btnRepeat;
    public InputButton btnResetPlaylist;
    public InputButton btnAutoshoot;
    public InputButton btnSpell;

    /// <summary>
    /// move is written by the SetMove callback. movePrev is copied at the end of Update, so each
    /// edge test compares against the previous frame.
    /// </summary>
    [HideInInspector] public Vector2 move;
    [HideInInspector] public Vector2 movePrev;
    [HideInInspector] public Vector2 aim;
    [HideInInspector] public Vector2 aimPrev;
    [HideInInspector] public Vector2 nav;
    [HideInInspector] public Vector2 navPrev;

    /// <summary>
    /// Set from move in Update; a direction counts only beyond 0.8 on its axis.
    /// </summary>
    [HideInInspector] public bool upPress;
    [HideInInspector] public bool upHold;
    [HideInInspector] public bool upRelease;

    [HideInInspector] public bool downPress;
    [HideInInspector] public bool downHold;
    [HideInInspector] public bool downRelease;

    [HideInInspector] public bool rightPress;
    [HideInInspector] public bool rightHold;
    [HideInInspector] public bool rightRelease;

    [HideInInspector] public bool leftPress;
    [HideInInspector] public bool leftHold;
    [HideInInspector] public bool leftRelease;

    /// <summary>
    /// Set from the polled Navigate action in UpdateInputs, using the same threshold and edge rules
    /// as the move directions.
    /// </summary>
    public bool navDown;
    public bool navUp;
    public bool navLeft;
    public bool navRight;
    public bool navDownPress;
    public bool navUpPress;
    public bool navLeftPress;
    public bool navRightPress;


    public Vector2 mousePosScreen;
    public Vector2 mousePosWorld;

    /// <summary>
    /// Looked up by name in Start. The update, rebind and text methods all use these references.
    /// </summary>
    InputAction actionShoot;
    InputAction actionJump;
    InputAction actionPower;
    InputAction actionAutoshoot;
    InputAction actionSpell;
    InputAction actionMove;
    InputAction actionGrab;
    InputAction actionAim;
    InputAction actionNav;
    InputAction actionRebind;

    InputActionRebindingExtensions.RebindingOperation rebindOperation;
    [SerializeField] PlayerInput playerInput;
    [HideInInspector] public bool isRebinding;

    /// <summary>
    /// -1 means no specific binding was requested; RebindComplete then reads the name of binding 0.
    /// </summary>
    int currentBindIndex;
    [HideInInspector] public string keyRebindDisplayText;

    /// <summary>
    /// Binding overrides are reset, saved and loaded through this asset.
    /// </summary>
    [SerializeField] InputActionAsset inputActions;

    void Start()
    {
        // The indexer needs each of these names to exist in the PlayerInput's actions; a missing
        // name throws here.
        actionShoot = playerInput.actions["Player/Shoot"];
        actionAutoshoot = playerInput.actions["Player/Autoshoot"];
        actionJump = playerInput.actions["Player/Jump"];
        actionPower = playerInput.actions["Player/Power"];
        actionSpell = playerInput.actions["Player/Spell"];
        actionMove = playerInput.actions["Player/Move"];
        actionGrab = playerInput.actions["Player/Grab"];
        actionAim = playerInput.actions["Player/Look"];
        actionNav = playerInput.actions["Player/Navigate"];
    }

    public void Init()
    {
    }

    public void OnInputChanged()
    {
        // Guarded version: when no PlayerInput or no current scheme exists, UsingController is
        // left unchanged.
        if (playerInput != null && playerInput.currentControlScheme != null)
        {
            GameInfo.UsingController = playerInput.currentControlScheme.Equals("Gamepad");
        }

    }

    public void CheckControlScheme()
    {
        // Unguarded: playerInput and its current control scheme must both be non-null here.
        GameInfo.UsingController = playerInput.currentControlScheme.Equals("Gamepad");
    }

    void Update()
    {
        // Example: move.x goes from -0.5 to -0.9. That frame sets leftHold and leftPress. If
        // move.x is still -0.9 next frame, only leftHold stays true.
        float lrThreshold = 0.8f;
        Keyboard keyboard = Keyboard.current;
        Mouse mouse = Mouse.current;

        leftHold = (move.x < -lrThreshold);
        rightHold = (move.x > lrThreshold);
        upHold = (move.y > lrThreshold);
        downHold = (move.y < -lrThreshold);

        leftPress = (move.x < -lrThreshold) && (movePrev.x >= -lrThreshold);
        rightPress = (move.x > lrThreshold) && (movePrev.x <= lrThreshold);
        upPress = (move.y > lrThreshold) && (movePrev.y <= lrThreshold);
        downPress = (move.y < -lrThreshold) && (movePrev.y >= -lrThreshold);

        // Release is the mirror test: for example, move.x going from 0.9 to 0.3 sets rightRelease
        // for one frame.
        leftRelease = (move.x > -lrThreshold) && (movePrev.x <= -lrThreshold);
        rightRelease = (move.x < lrThreshold) && (movePrev.x >= lrThreshold);
        upRelease = (move.y < lrThreshold) && (movePrev.y >= lrThreshold);
        downRelease = (move.y > -lrThreshold) && (movePrev.y <= -lrThreshold);

        // Mouse.current is null when no mouse is present. The world position also needs a main
        // camera.
        if (mouse != null) {
            mousePosScreen = mouse.position.ReadValue();

            if (Camera.main!=null)
            {
                mousePosWorld = Camera.main.ScreenToWorldPoint(mousePosScreen);
            }
        }

        // UpdateInputs runs first so autoshoot and spell have a fresh hold before their edges are
        // computed in the same frame. The other buttons get hold from callbacks.
        UpdateInputs();
        UpdateBtnState(ref btnGrab);
        UpdateBtnState(ref btnPower);
        UpdateBtnState(ref btnStart);
        UpdateBtnState(ref btnJump);
        UpdateBtnState(ref btnBack);
        UpdateBtnState(ref btnConfirm);
        UpdateBtnState(ref btnShoot);
        UpdateBtnState(ref btnRepeat);
        UpdateBtnState(ref btnAutoshoot);
        UpdateBtnState(ref btnResetPlaylist);
        UpdateBtnState(ref btnSpell);

        // Stored last, because the press and release tests above compare against the previous
        // frame's move.
        movePrev = move;
    }

    /// <summary>
    /// Autoshoot and spell are polled each frame here rather than set by callbacks. navPrev is
    /// updated inside this method, unlike movePrev.
    /// </summary>
    private void UpdateInputs()
    {
        btnAutoshoot.hold = actionAutoshoot.IsPressed();
        btnSpell.hold = actionSpell.IsPressed();

        float navThreshold = 0.8f;
        nav = actionNav.ReadValue<Vector2>();

        navRight = (nav.x > navThreshold);
        navLeft = (nav.x < -navThreshold);
        navUp = (nav.y > navThreshold);
        navDown = (nav.y < -navThreshold);

        navLeftPress = (nav.x < -navThreshold) && (navPrev.x >= -navThreshold);
        navRightPress = (nav.x > navThreshold) && (navPrev.x <= navThreshold);
        navUpPress = (nav.y > navThreshold) && (navPrev.y <= navThreshold);
        navDownPress = (nav.y < -navThreshold) && (navPrev.y >= -navThreshold);

        navPrev = nav;
    }



    public void SetMove(InputAction.CallbackContext context)
    {
        move = context.ReadValue<Vector2>();
    }
    public void SetAim(InputAction.CallbackContext context)
    {
        // aimPrev holds the value from the previous aim callback, not from the previous frame.
        aimPrev = aim;
        aim = context.ReadValue<Vector2>();
    }

    public void SetGrab(InputAction.CallbackContext context)
    {
        // IsPressed reflects the action's current state, so each callback phase updates hold. When
        // the action is no longer pressed, hold goes false and the next Update reports a release.
        btnGrab.hold = context.action.IsPressed();
    }
    public void SetPower(InputAction.CallbackContext context)
    {
        btnPower.hold = context.action.IsPressed();
    }
    public void SetJump(InputAction.CallbackContext context)
    {
        btnJump.hold = context.action.IsPressed();
    }

    public void SetStart(InputAction.CallbackContext context)
    {
        btnStart.hold = context.action.IsPressed();
    }

    public void SetConfirm(InputAction.CallbackContext context)
    {
        btnConfirm.hold = context.action.IsPressed();
    }

    public void SetBack(InputAction.CallbackContext context)
    {
        btnBack.hold = context.action.IsPressed();
    }

    public void SetShoot(InputAction.CallbackContext context)
    {
        btnShoot.hold = context.action.IsPressed();
    }
    public void SetRepeat(InputAction.CallbackContext context)
    {
        btnRepeat.hold = context.action.IsPressed();
    }
    public void SetResetPlaylist(InputAction.CallbackContext context)
    {
        btnResetPlaylist.hold = context.action.IsPressed();
    }


    /// <summary>
    /// Taken by ref because InputButton is a struct; changes to a copy would be lost. Example: hold
    /// true with prev false gives press and sets prev. The next frame with hold still true clears
    /// press. press and release stay true for one call only.
    /// </summary>
    private void UpdateBtnState(ref InputButton btn)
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

    /// <summary>
    /// Clears hold and prev as well. No release fires, and callback-fed buttons stay released until
    /// their callback next runs. Autoshoot and spell are polled again on the next Update.
    /// </summary>
    public void ResetButtonPushes()
    {
        btnGrab.ResetButton();
        btnPower.ResetButton();
        btnStart.ResetButton();
        btnJump.ResetButton();
        btnBack.ResetButton();
        btnConfirm.ResetButton();
        btnShoot.ResetButton();
        btnRepeat.ResetButton();
        btnAutoshoot.ResetButton();
        btnResetPlaylist.ResetButton();
        btnSpell.ResetButton();
    }

    public void StartRebindShoot(int bindIndex = 0)
    {
        RebindAction(actionShoot, bindIndex);
    }
    /// <summary>
    /// Aim and autoshoot pass no index, so they rebind with bindIndex -1.
    /// </summary>
    public void StartRebindAim()
    {
        RebindAction(actionAim);
    }

    public void StartRebindAutoShoot()
    {
        RebindAction(actionAutoshoot);
    }
    public void StartRebindPower(int bindIndex)
    {
        RebindAction(actionPower, bindIndex);
    }

    public void StartRebindSpell(int bindIndex)
    {
        RebindAction(actionSpell, bindIndex);
    }

    public void StartRebindGrab(int rebindIndex = 0)
    {
        RebindAction(actionGrab, rebindIndex);
    }
    public void StartRebindJump(int bindIndex = 0)
    {
        RebindAction(actionJump, bindIndex);
    }
    public void StartRebindMove(int bindIndex)
    {
        RebindAction(actionMove, bindIndex);
    }


    void RebindAction(InputAction action, int bindIndex = -1)
    {
        isRebinding = true;
        currentBindIndex = bindIndex;

        actionRebind = action;
        // The Input System does not allow interactive rebinding of an enabled action, so the
        // action is disabled here and re-enabled on complete or cancel.
        actionRebind.Disable();

        // Escape cancels the operation. Mouse position and delta and the listed keys and buttons
        // can never be bound. After a match, the operation waits 0.1 seconds for a better
        // candidate.
        rebindOperation = actionRebind.PerformInteractiveRebinding(bindIndex)
            .WithCancelingThrough("<Keyboard>/escape")
            .WithControlsExcluding("<Mouse>/position")
            .WithControlsExcluding("<Mouse>/delta")
            .WithControlsExcluding("<Gamepad>/Start")
            .WithControlsExcluding("<Gamepad>/Select")
            .WithControlsExcluding("<Keyboard>/p")
            .OnMatchWaitForAnother(0.1f)
            .OnCancel(operation => { RebindCancel(); })
            .OnComplete(operation => { RebindComplete(); })
            .Start();
    }

    private void RebindComplete()
    {

        actionRebind.Enable();
        isRebinding = false;

        // Needs at least one device paired with the PlayerInput.
        var device = playerInput.devices[0];

        if (currentBindIndex >= 0)
        {
            keyRebindDisplayText = InputControlPath.ToHumanReadableString(
            actionRebind.bindings[currentBindIndex].effectivePath,
            InputControlPath.HumanReadableStringOptions.OmitDevice,
            device);
        }
        else
        {
            keyRebindDisplayText = InputControlPath.ToHumanReadableString(
            actionRebind.bindings[0].effectivePath,
            InputControlPath.HumanReadableStringOptions.OmitDevice,
            device);
        }

        // Disposing releases the finished operation; isRebinding was cleared above so callers can
        // leave their waiting state.
        rebindOperation.Dispose();
    }

    private void RebindCancel()
    {
        // On cancel the previous binding and keyRebindDisplayText are left as they were.
        actionRebind.Enable();
        isRebinding = false;
        rebindOperation.Dispose();
    }

    /// <summary>
    /// Returns the bound control's readable name without the device prefix. The binding index must
    /// be within the action's bindings, and a device must be paired.
    /// </summary>
    public string GetShootButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionShoot.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }
    /// <summary>
    /// Always reads binding 0 of the autoshoot action.
    /// </summary>
    public string GetaAutoShootButtonText()
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionAutoshoot.bindings[0].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }
    public string GetPowershotButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionPower.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }

    public string GetSpellButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionSpell.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }

    public string GetGrabButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionGrab.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }
    public string GetJumpButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionJump.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }
    public string GetMoveButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionMove.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }

    public string GetAimButtonText(int binding)
    {
        var device = playerInput.devices[0];
        return InputControlPath.ToHumanReadableString(
        actionAim.bindings[binding].effectivePath,
        InputControlPath.HumanReadableStringOptions.OmitDevice,
        device);
    }





    public void ResetKeyBindings(string schemeName)
    {
        // Clears overrides on every action of every map in the asset, so all actions return to
        // their default bindings.
        foreach (InputActionMap map in inputActions.actionMaps)
        {
            foreach (InputAction action in map.actions)
            {
                action.RemoveAllBindingOverrides();
            }
        }


    }

    public void SaveKeyBindings()
    {
        // Stores only the overrides as JSON under the PlayerPrefs key "rebinds".
        string rebinds = inputActions.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebinds);
    }

    public void LoadKeyBindings()
    {
        string rebinds = PlayerPrefs.GetString("rebinds");

        // Nothing is loaded when no overrides were saved under that key.
        if (!string.IsNullOrEmpty(rebinds))
        {
            inputActions.LoadBindingOverridesFromJson(rebinds);
        }
    }


    /// <summary>
    /// prev is the hold value last seen by UpdateBtnState; press and release mark the frame on
    /// which hold changed.
    /// </summary>
    public struct InputButton
    {
        public bool press;
        public bool release;
        public bool hold;
        public bool prev;
        public void ResetButton()
        {
            press = false;
            release = false;
            hold = false;
            prev = false;
        }
    }
}
