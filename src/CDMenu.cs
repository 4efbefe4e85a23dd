/*
 * Runs the screen shown when a CD power is unlocked, and grants that power. Init parents the menu
 * to the main camera and must run before Update, which reads manager and shake. UnlockCD plays a
 * sound, fills the texts from translation tables keyed by the index, schedules a tip and calls
 * UnlockPower, which grants the ability and queues a clip. Update then drives the tip and video
 * panel animations and fades in the pane. After that it waits 1.5 s, blinks the prompt and lets
 * any button, mouse click or key call manager.UnPauseForCD. Close hides the tip and video.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Video;

public class CDMenu : MonoBehaviour
{
    private GameManager manager;

    private float moveDelay;
    /// <summary>
    /// Progress of the opening fade. It rests at 1, UnlockCD sets it to 0, and when Update brings
    /// it back to 1 it starts the 1.5 s exit wait.
    /// </summary>
    private float movefactor = 1f;

    private bool unlockedPowerbar;

	[SerializeField] private TextMeshPro txtTitle;
    [SerializeField] private TextMeshPro txtAbility;
    [SerializeField] private TextMeshPro txtDescription;
    [SerializeField] private TextMeshPro txtPressAny;
    [SerializeField] private TextMeshPro txtTip;
    
    [SerializeField] private Animator anim;

    [SerializeField] private GameObject VideoParent;
    [SerializeField] private VideoPlayer VideoPlayer;
    [Header("CLIPS"), SerializeField] private VideoClip
        videoDoubleJump, 
        videoPowershot, videoSpinDash, videoPowerLV2, 
        videoPowerLV3, videoAirShot, videoChain, videoSpellbook, videoUltraShot;

    /// <summary>
    /// Counts down in unscaled seconds. After the first expiry it reloads to 0.5, so the prompt
    /// toggles every half second.
    /// </summary>
    private float anyDelay;
    private bool canExit;

    [SerializeField] private SO_CDInfo cdinfo;

    [SerializeField] private SpriteRenderer pane;

    private WildShake shake;
    
    private int unlockedCDIndex;



    // TIP
    private bool showTip;
    /// <summary>
    /// Progress of the tip fade, read as fade-in while showTip is true and fade-out while it is
    /// false. It starts at 1, so nothing moves until a tip is scheduled.
    /// </summary>
    private float tipFactor = 1f;
    /// <summary>
    /// Resting position of the tip. It slides in from 0.25 to its left and drifts 0.25 to its right
    /// when hiding.
    /// </summary>
    private Vector3 tipPos;
    private float tipDelay;

    // VIDEO
    private bool showVideo;
    private float videoFactor = 1f;
    /// <summary>
    /// Seconds left before the video panel starts sliding in. Like tipDelay, it is counted down
    /// with Time.deltaTime rather than the unscaled clock used for anyDelay.
    /// </summary>
    private float videoDelay;

    /// <summary>
    /// Camera-relative home position. The shake offset is added to it each frame, and z is
    /// rewritten as 10.
    /// </summary>
    private Vector2 pos;

    void Start()
    {

    }

    public void Init(GameManager manager)
    {

        transform.parent = Camera.main.transform;
        // Keeps the menu 10 units in front of the camera, so it follows the view.
        transform.localPosition = new Vector3(0f, 1.65f, 10f);
        pos = transform.localPosition;


        this.manager = manager;
        shake = new WildShake();
    }

    private void Update()
    {
        UpdateTip();
        UpdateVideo();

        if (movefactor < 1f)
        {
            // Advances 0.035 per unit of deltastepUnscaled, so the fade takes about 29 units.
            movefactor.Step(0.035f * manager.deltastepUnscaled, 1f);
            if (movefactor >= 1f)
            {
                // Set in the same frame the fade completes, so the block below starts counting
                // immediately.
                anyDelay = 1.5f;
            }
        }

        if (anyDelay > 0f)
        {
            anyDelay -= Time.unscaledDeltaTime;
            if (anyDelay <= 0f)
            {
                txtPressAny.enabled = !txtPressAny.enabled;
                anyDelay = 0.5f;
                // Stays true until the next UnlockCD resets it, so input is accepted on every
                // later frame.
                canExit = true;

            }
        }

        if (canExit)
        {
            InputController input = GameInfo.gamemaster.input;

            bool mouse = false;
            bool key = false;

            // Mouse.current and Keyboard.current are null when no such device exists, so each is
            // read only if present.
            if (UnityEngine.InputSystem.Mouse.current != null)
            {
                mouse = UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame ||
                        UnityEngine.InputSystem.Mouse.current.rightButton.wasPressedThisFrame;
            }

            if (UnityEngine.InputSystem.Keyboard.current != null)
            {
                var k = UnityEngine.InputSystem.Keyboard.current;
                key = k.enterKey.wasPressedThisFrame ||
                      k.spaceKey.wasPressedThisFrame ||
                      k.escapeKey.wasPressedThisFrame;
            }

            if (input.btnBack.press ||
                input.btnConfirm.press ||
                input.btnGrab.press ||
                input.btnJump.press ||
                input.btnPower.press ||
                input.btnShoot.press ||
                mouse || key)
            {
                manager.UnPauseForCD();
            }
        }

        shake.Update();
        // Shake is applied after the exit check, so the menu keeps moving while waiting for input.
        transform.localPosition = new Vector3(pos.x + shake.offset.x, pos.y + shake.offset.y, 10f);
    }

    public void UnlockCD(int cdIndex)
    {
        manager.sfx.PlayOneShotStrong(manager.sfx.sfxPowerUnlocked);
        // CDPause reads this index at Start and Init to mark that disc as already playing.
        GameInfo.CurrentCDIndex = cdIndex;
        unlockedCDIndex = cdIndex;

        // Squeezed to 0.2 width and stretched to 1.5 height as the starting pose of the reveal.
        pane.transform.localScale = new Vector3(0.2f, 1.5f, 1f);
        movefactor = 0f;

        anyDelay = 0f;
        canExit = false;

        TranslationMaster translator = GameInfo.translation;

        txtTitle.font = translator.GetFontPirata();
        txtAbility.font = translator.GetFontPirata();
        txtDescription.font = translator.GetFontPirata();
        txtPressAny.font = translator.GetFontPirata();

        txtTitle.SetText(manager.pauseMenu.playlistMenu.songlist[cdIndex].title);
        // Keys are built by appending the index, so index 3 reads "title3", "info3" and "protip3".
        txtAbility.SetText(translator.GetText("powerupTitles", "title" + cdIndex.ToString()));

        // Controller players get description text from a separate gamepad table.
        if (GameInfo.UsingController)
        {
            txtDescription.SetText(translator.GetText("powerupInfoGamepad", "info" + cdIndex.ToString()));
        }
        else
        {
            txtDescription.SetText(translator.GetText("powerupInfo", "info" + cdIndex.ToString()));
        }

        txtPressAny.text = translator.GetText("misc", "pressAny");

        // The tip appears at (-5.8, -5.8) two seconds after the unlock.
        ShowTip(translator.GetText("powerupProtip", "protip" + cdIndex.ToString()), new Vector2(-5.8f, -5.8f), 2f);

        anim.Play("newpower", 0, 0f);

        // Title, ability and description start fully transparent, and the prompt stays hidden
        // until the first blink.
        var trans = new Color(1f, 1f, 1f, 0f);
        txtTitle.color = trans;
        txtAbility.color = trans;
        txtDescription.color = trans;
        txtPressAny.enabled = false;

        UnlockPower();
    }

    public void Close()
    {
        txtTip.color = new Color(1f, 1f, 1f, 0f);
        txtTip.gameObject.SetActive(false);
        VideoParent.gameObject.SetActive(false);
        // Puts the panel back at x 14, the same x where the slide-in starts.
        VideoParent.transform.localPosition = new Vector3(14f, -3.32f);
        showVideo = false;
        showTip = false;
    }

    /// <summary>
    /// Maps each index from 0 to 9 to one grant; an index outside that range grants nothing.
    /// Indexes 0, 5 and 8 raise the power bar to levels 1, 2 and 3. Indexes 0 and 8 also unlock
    /// achievements. Every index except 9 queues a clip two seconds out.
    /// </summary>
    public void UnlockPower()
    {
        if (unlockedCDIndex == 0)
        {
            manager.UnlockPowerbarLV(1);
            ShowVideo(videoPowershot, 2f);
            manager.UnlockAchievement("newPowers");
        }

        if (unlockedCDIndex == 1)
        {
            manager.UnlockDoubleJump(3);
            ShowVideo(videoDoubleJump, 2f);
        }

        if (unlockedCDIndex == 2)
        {
            manager.UnlockUltraShot();
            manager.Level.P1.AddGlow(1f);
            ShowVideo(videoUltraShot, 2f);
        }

        if (unlockedCDIndex == 3)
        {
            manager.UnlockSpinDash();
            ShowVideo(videoSpinDash, 2f);
        }
        
        if (unlockedCDIndex == 4)
        {
            manager.UnlockChains();
            ShowVideo(videoChain, 2f);
        }

        if (unlockedCDIndex == 5)
        {
            manager.UnlockPowerbarLV(2);
            ShowVideo(videoPowerLV2, 2f);
        }

        if (unlockedCDIndex == 6)
        {
            manager.UnlockBulletGrab();
            ShowVideo(videoSpellbook, 2f);
        }

        if (unlockedCDIndex == 7)
        {
            manager.UnlockAirshot();
            ShowVideo(videoAirShot, 2f);
        }

        if (unlockedCDIndex == 8)
        {
            manager.UnlockPowerbarLV(3);
            ShowVideo(videoPowerLV3, 2f);
            manager.UnlockAchievement("allPowers");
        }

        if (unlockedCDIndex == 9)
        {
            manager.UnlockAutoFill();
        }
    }

    public void ShakeScreen()
    {
        shake.SetShake(0.24f, 0.05f);
    }

    /// <summary>
    /// The pos parameter hides the field of the same name, so only tipPos is changed here. The tip
    /// appears after showDelay seconds.
    /// </summary>
    public void ShowTip(string text, Vector2 pos, float showDelay)
    {
        txtTip.SetText(text);
        txtTip.font = GameInfo.translation.GetFontPirata();
        tipPos = pos;
        tipDelay = showDelay;
    }

    public void ShowVideo(VideoClip videoclip, float videoDelay)
    {
        // The panel is activated at once, but its slide-in waits for videoDelay.
        VideoParent.gameObject.SetActive(true);
        VideoPlayer.clip = videoclip;
        this.videoDelay = videoDelay;
    }

    private void UpdateTip()
    {
        if (tipDelay > 0f)
        {
            tipDelay -= Time.deltaTime;
            // On expiry the tip is placed 0.25 left of its target, made transparent and its
            // fade-in begins.
            if (tipDelay <= 0f)
            {
                txtTip.gameObject.SetActive(true);
                txtTip.transform.localPosition = tipPos + new Vector3(-0.25f, 0f);
                txtTip.color = new Color(1f, 1f, 1f, 0f);
                showTip = true;
                tipFactor = 0f;
            }
        }

        if (showTip)
        {
            if (tipFactor < 1f)
            {
                // Advances 0.02 per unit of deltastepUnscaled, so each fade spans 50 units. At a
                // factor of 0.5 the alpha is 0.375.
                tipFactor.Step(0.02f * manager.deltastepUnscaled, 1f);
                txtTip.color = new Color(0.75f, 0.75f, 0.75f, 0.75f * tipFactor);
                txtTip.transform.localPosition = tipPos + new Vector3(-0.25f + 0.25f * Tween.EaseOut(tipFactor), 0f);
            }
        }
        else
        {
            if (tipFactor < 1f)
            {
                tipFactor.Step(0.02f * manager.deltastepUnscaled, 1f);
                // Fades alpha from 0.75 to 0 and eases 0.25 to the right, then deactivates the tip
                // at the end.
                txtTip.color = new Color(0.75f, 0.75f, 0.75f, 0.75f - 0.75f * tipFactor);
                txtTip.transform.localPosition = tipPos + new Vector3(0.25f * Tween.EaseIn(tipFactor), 0f);

                if (tipFactor >= 1f)
                {
                    txtTip.gameObject.SetActive(false);
                }
            }
        }

    }

    private void UpdateVideo()
    {
        if (videoDelay > 0f)
        {
            videoDelay -= Time.deltaTime;
            if (videoDelay <= 0f)
            {
                showVideo = true;
                videoFactor = 0f;
            }
        }

        if (showVideo)
        {
            if (videoFactor < 1f)
            {
                // Advances 0.0425 per unit of deltastepUnscaled, so each slide takes about 23.5
                // units.
                videoFactor.Step(0.0425f * manager.deltastepUnscaled, 1f);

                float startx = 14f;
                float stopx = 6.1f;
                float eased = Tween.EaseOut(videoFactor);
                float dist = (stopx - startx);
                // Eased slide from x 14 to 6.1 at y -5.
                float posx = startx + dist * eased;
                VideoParent.transform.localPosition = new Vector3(posx, -5f, -1f);

                // The panel starts 35% larger and settles as it arrives. X scale goes from 0.7425
                // to 0.55 and z scale from about 0.4178 to 0.3095, while y scale stays fixed.
                float scaleX = 0.55f + (0.55f * 0.35f) * (1f-eased);
                float scaleZ = 0.3095f + (0.3095f * 0.35f) * (1f-eased);
                VideoParent.transform.localScale = new Vector3(scaleX, 0.4421222f, scaleZ);
            }
        }
        else
        {
            if (videoFactor < 1f)
            {
                videoFactor.Step(0.0425f * manager.deltastepUnscaled, 1f);

                // The panel drops from -3.32 to -8 while shrinking 35%.
                float starty = -3.32f;
                float stopy = -8f;
                float eased = Tween.EaseIn(videoFactor);
                float dist = (stopy - starty);
                float posy = starty + dist * eased;
                VideoParent.transform.localPosition = new Vector3(6.1f, posy, -1f);

                // X scale ends at 0.4225 and z at about 0.2377. The panel is deactivated once the
                // factor reaches 1.
                float scaleX = 0.65f - 0.35f * 0.65f * eased;
                float scaleZ = 0.3657f - 0.3657f * 0.35f * eased;
                VideoParent.transform.localScale = new Vector3(scaleX, 0.522508f, scaleZ);

                if (videoFactor >= 1f)
                {
                    VideoParent.gameObject.SetActive(false);
                }
            }
        }

    }

}
