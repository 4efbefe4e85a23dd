/*
 * Runs the game's title screen and front-end menus as one Unity component. It plays the logo
 * intro, then shows panels of buttons that slide sideways, and from them the player changes
 * settings, rebinds controls, picks a character and stage, browses online score tables and finally
 * starts a scene. Nearly all behaviour runs from Update: it reads input once per frame, gates it,
 * then routes it by menustate to the stage strip, the character row or the generic up/down button
 * list. Each Goto/Back method swaps ButtonsCurrent, sets a new slide target for ParentMaster and
 * queues the old panels, which UpdateMenu hides once the slide ends. Settings and progress live in
 * the static GameInfo, and leaderboard data arrives later from steamScript, which Update polls
 * through the WaitFor flags.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Frame-time scale where 1.0 equals one 60 fps frame (Time.deltaTime × 60). At 30 fps it is 2,
    /// so a per-frame step such as 0.1 × tstep covers the same distance per second whatever the
    /// frame rate. Update writes it first thing each frame, and everything after reads it.
    /// </summary>
    public float tstep { get; private set; }
    /// <summary>
    /// Decides which input branch of Update runs. Logo waits for the first press, Starting blocks
    /// menu input until the scene loads, StageSelect and CharacterSelect use left/right over
    /// portraits, and every other state navigates ButtonsCurrent up and down. Each Goto/Back method
    /// sets this together with ButtonsCurrent.
    /// </summary>
    MenuState menustate;
    enum MenuState
    {
        Logo,
        Main,
        Modes,
        Story,
        StageSelect,
        Settings,
        Extras,
        Audio,
        Starting,
        Survival,
        Credits,
        Display,
        Rebind,
        RebindGamepad,
        RebindKeyboard,
        CharacterSelect,
        OtherControls,
        LeaderboardDetailed
    }
    /// <summary>
    /// Chosen from the main list before character select. ClickCharacter reads it to decide whether
    /// the picked character leads to the story difficulty list, the survival list or time-attack
    /// stage select.
    /// </summary>
    enum PlayMode
    {
        StoryMode,
        Survival,
        TimeAttack
    }
    /// <summary>
    /// Selects which countdown UpdateEventTime writes into txtEventEnd. Randomized has no branch
    /// there, so that tab keeps the empty text its loader sets.
    /// </summary>
    enum EventEndType
    {
        Daily,
        Weekly,
        Monthly,
        Special,
        Randomized
    }
    PlayMode playmode;
    CharMode charmode;
    EventEndType eventEndType;
    [SerializeField] TextMeshPro txtPrompt;
    /// <summary>
    /// While true, txtPrompt slides in and promptDelay counts down. Once it is false, promptFactor
    /// runs back to 0 and the prompt is deactivated.
    /// </summary>
    bool showPrompt;
    float promptFactor;
    float promptDelay;
    /// <summary>
    /// Index into ButtonsCurrent of the highlighted button. ActivateButton, HoldButton and the
    /// left/right actions all read ButtonsCurrent[btnIndex], so it must be in range for whatever
    /// list is current, which is why every menu switch resets it.
    /// </summary>
    int btnIndex;
    public List<MenuButton> ButtonsMain;
    public List<MenuButton> ButtonsModes;
    public List<MenuButton> ButtonsCharacters;
    public List<MenuButton> ButtonsStory;
    public List<MenuButton> ButtonsStageSelect;
    public List<MenuButton> ButtonsSettings;
    public List<MenuButton> ButtonsExtras;
    public List<MenuButton> ButtonsAudio;
    public List<MenuButton> ButtonsRebind;
    public List<MenuButton> ButtonsSurvival;
    public List<MenuButton> ButtonsLeaderboardDetailed;
    public List<MenuButton> ButtonsCredits;
    public List<MenuButton> ButtonsDisplay;
    public List<MenuButton> ButtonsRebindKeyboard;
    public List<MenuButton> ButtonsRebindGamepad;
    public List<MenuButton> ButtonsOtherControls;
    public List<BtnLanguage> ButtonsLanguage;
    [SerializeField] GameObject parentConnecting;
    [SerializeField] ConnectingPrompt connectPrompt;
    float connectScale = 1f;
	float connectingAlpha;
    [SerializeField] GameObject connectMaster;
    [SerializeField] SpriteRenderer renderConnect;
    [SerializeField] SpriteRenderer renderConnectX;
    /// <summary>
    /// Seconds until the next event-countdown tick. UpdateEventTime sets it back to 1, so the
    /// countdown text refreshes about once a second after the first tick.
    /// </summary>
    float dateUpdateDelay = 1f;
    /// <summary>
    /// Delay before a leaderboard request is sent. SetLeaderboardToLoad sets it to 0.5 s and Update
    /// sends the request only when it runs out. Several tab changes within half a second therefore
    /// produce one request, for the last tab chosen.
    /// </summary>
    float loadScoresDelay;
    string leaderboardIDToLoad;
    string leaderboardIDCheck;
    string leaderboardNameToLoad;
    StringBuilder stringBuilder;
    /// <summary>
    /// If either waitForConnect is true or connectHideDelay is positive, Update drops navigation,
    /// confirm, any-button and touch presses for that frame.
    /// </summary>
    float connectHideDelay;
    bool waitForConnect;
    bool wasOnline;
    bool skippedIntro;
    [SerializeField] MenuButton BtnClearSave;
    [SerializeField] Clickable clickableClassicMode;
    [SerializeField] Clickable clickableDiscord;
    [SerializeField] GameObject leaderboardTimeAttack;
    [SerializeField] GameObject leaderboardTimeAttackFriends;
    [SerializeField] GameObject leaderboardSurvival;
    [SerializeField] TextMeshPro txtLeaderboardSurvialHeader;
    [SerializeField] TextMeshPro txtLeaderboardSurvialHeaderDetailed;
    [SerializeField] TextMeshPro[] tLeaderNames;
    [SerializeField] TextMeshPro[] tLeaderScores;
    [SerializeField] TextMeshPro[] tLeaderFriendNames;
    [SerializeField] TextMeshPro[] tLeaderFriendScores;
    [SerializeField] TextMeshPro[] survivalLeaderNames;
    [SerializeField] TextMeshPro[] survivalLeaderScores;
    [SerializeField] LeaderboardEntryDetailed[] entriesDetailed;
    public TextMeshPro txtVersion;
    /// <summary>
    /// Every button list except ButtonsLeaderboardDetailed, gathered in Awake so that Start and
    /// ToggleLanguage can refresh all translated labels in one loop.
    /// </summary>
    List<MenuButton> AllButtons;
    public bool WaitForTimeScores;
    public bool WaitForSurvivalScores;
    bool checkSurvivalID;
    /// <summary>
    /// Button positions remembered when a submenu opens. GotoMain and GotoModes restore btnIndex
    /// from mainIndex and BackToSettings restores it from settingsIndex, so leaving a submenu puts
    /// the highlight back on the button that opened it.
    /// </summary>
    int mainIndex;
    int settingsIndex;
    /// <summary>
    /// While either rebinding flag is set, Update polls the input controller each frame until its
    /// rebind finishes, then writes the new binding into the button at buttonIndexRebinding using
    /// rebindActionText.
    /// </summary>
    bool isRebindingKey;
    bool isRebindingGamepad;
    int buttonIndexRebinding;
    string rebindActionText;
    float addHeartDelay;
    /// <summary>
    /// Count of Insert presses in this scene. From the tenth press on, the extra key commands in
    /// Update stay active until the scene changes.
    /// </summary>
    int inserts;
    /// <summary>
    /// The list that up/down navigation walks through. It is null until the first menu opens, which
    /// is why ActivateButton, HoldButton and the left/right actions return early on null.
    /// </summary>
    List<MenuButton> ButtonsCurrent;
    [SerializeField] GameObject ParentMainMenu;
    [SerializeField] GameObject ParentMaster;
    [SerializeField] GameObject ParentMain;
    [SerializeField] GameObject ParentModes;
    [SerializeField] GameObject ParentStory;
    [SerializeField] GameObject ParentStageSelect;
    [SerializeField] GameObject ParentSettings;
    [SerializeField] GameObject ParentExtras;
    [SerializeField] GameObject ParentLeadeboardDetailed;
    [SerializeField] GameObject ParentAudio;
    [SerializeField] GameObject ParentSurvival;
    [SerializeField] GameObject ParentCredits;
    [SerializeField] GameObject ParentDisplay;
    [SerializeField] GameObject ParentRebind;
    [SerializeField] GameObject ParentRebindKeyboard;
    [SerializeField] GameObject ParentRebindGamepad;
    [SerializeField] GameObject ParentCharacterSelect;
    [SerializeField] GameObject ParentOtherControls;
    /// <summary>
    /// Panels to switch off after the current slide. UpdateMenu deactivates and clears them when
    /// menuFactor reaches 1, so the old and new panels are both visible while ParentMaster moves
    /// between them.
    /// </summary>
    List<GameObject> ParentsToDeactivate;
    [SerializeField] CharacterPortrait[] charPortraits;
    CharacterPortrait charHover;
    [SerializeField] GameObject StagePortraitParent;
    [SerializeField] StagePortrait[] stagePortraits;
    StagePortrait stageHover;
    [SerializeField] SpriteRenderer toddleL;
    [SerializeField] SpriteRenderer toddleR;
    [SerializeField] TextMeshPro headerStage;
    [SerializeField] KnobSlider KnobVolume;
    [SerializeField] KnobSlider KnobMusic;
    public SpriteRenderer ButtonBackground;
    [SerializeField] GameObject BG;
    [SerializeField] GameObject BGParent;
    /// <summary>
    /// Counts down by frame time. While it is positive, navigation and confirm are ignored. Menu
    /// switches set it to 0.2 s, so a quick second press does not act on the new list before it has
    /// moved in.
    /// </summary>
    float inputDelay;
    MenuButton currentButton;
    [SerializeField] SpriteRenderer buttonIcon;
    /// <summary>
    /// True once the mouse has moved. Mouse mode selects buttons by hovering and clicks them with
    /// the left button. Any navigation press sets it back to false, and the keyboard path then also
    /// handles left/right value changes.
    /// </summary>
    bool mouseActive;
    Vector3 mousePos;
    Vector3 mousePosWorld;
    [SerializeField] GameObject logoDemo;
    [SerializeField] TextMeshPro txtPush;
    [SerializeField] TextMeshPro txtTooltip;
    [SerializeField] MenuButton btnMusic;
    [SerializeField] MenuButton btnSFX;
    [SerializeField] MenuButton btnSurvival;
    [SerializeField] MenuButton btnTimeAttack;
    [SerializeField] MenuButton btnScreen;
    [SerializeField] MenuButton btnRes;
    [SerializeField] MenuButton btnMouseLock;
    [SerializeField] MenuButton btnVSync;
    [SerializeField] MenuButton btnScreenshake;
    [SerializeField] MenuButton btnSpecialEvent;
    [SerializeField] AudioMixer audioMixer;
    /// <summary>
    /// Seconds on the Logo screen before the push-play text starts fading in. Skipping the intro
    /// shortens it to 0.5.
    /// </summary>
    float pushDelay = 3f;
    float pushAlpha;
    [SerializeField] VideoPlayer LogoVideo;
    [SerializeField] AudioSource srcLogo;
    /// <summary>
    /// Intro countdown, starting at 4 s and running past zero into negative values. Reaching 0
    /// starts the menu music and logo animation. Crossing −1 hides the video, and until then Update
    /// returns before any menu handling unless the intro was skipped.
    /// </summary>
    float logoTransitionDelay = 4f;
    [SerializeField] Animator animLogo;
    /// <summary>
    /// Progress values that run from 0 to 1. flashFactor drives the white start flash, menuFactor
    /// drives the panel slide, and introFactor drives the fade-in after the logo. videoVol is the
    /// logo video's audio level, stepped down to 0 once the countdown ends.
    /// </summary>
    float flashFactor = 1f;
    float menuFactor = 1f;
    float videoVol = 1f;
    float introFactor;
    [SerializeField] SpriteRenderer renderFlash;
    [SerializeField] SpriteRenderer renderFadeIntro;
    [SerializeField] SpriteRenderer renderFade;
    [SerializeField] SpriteRenderer renderFadeCredits;
    Vector2 bgPos;
    float xFactorBG;
    float yFactorBG;
    [SerializeField] Sprite sprTutorialStage;
    [SerializeField] Sprite sprAllStage;
    float startDelay;
    string sceneToStart = "";
    [SerializeField] AudioClip ostMenu;
    [SerializeField] AudioSource srcSFX;
    [SerializeField] AudioSource srcSFXB;
    [SerializeField] AudioClip sfxPressPlay;
    [SerializeField] AudioClip sfxUp;
    [SerializeField] AudioClip sfxDown;
    [SerializeField] AudioClip sfxEnter;
    [SerializeField] AudioClip sfxBack;
    [SerializeField] AudioClip sfxAdjustUp;
    [SerializeField] AudioClip sfxAdjustDown;
    [SerializeField] AudioClip sfxSkipIntro;
    [SerializeField] AudioClip sfxLocked;
    [SerializeField] AudioClip sfxCharSelect;
    [SerializeField] AudioClip sfxCharNav;
    public Color colorSelect;
    float menuMoveDelay;
    /// <summary>
    /// menuPos is the live ParentMaster position, eased each frame from menuPosPrev to
    /// menuPosTarget by menuFactor. Each menu switch copies menuPos into menuPosPrev, so a slide
    /// that starts mid-slide continues from where the panels are.
    /// </summary>
    Vector2 menuPos;
    Vector2 menuPosPrev;
    Vector2 menuPosTarget;
    StagePortrait stageToLoadFrom;
    int currentStageIndex;
    int stageLoadIndex;
    /// <summary>
    /// Horizontal offset of the stage-portrait strip. Each stage takes 9 units, so the target is −9
    /// × stageIndex; for example, stage 3 gives −27. The live offset eases toward the target in
    /// Update.
    /// </summary>
    float stageOffset = -9f;
    float stageOffsetTarget = -9f;
    int stageIndex;
    int charIndex;
    string txtMusicVolume;
    string txtSFXVolume;
    /// <summary>
    /// cleartimes counts presses in the two-step clear-save confirmation. clearDelay is a countdown
    /// in frames during which the clear-save label blinks, with showclear as the current blink
    /// state.
    /// </summary>
    int cleartimes;
    int clearDelay;
    bool showclear;
    bool canSkipIntro;
    float fadeBack;
    [SerializeField] TextMeshPro txtLoading;
    [SerializeField] SpriteRenderer renderLoading;
    [SerializeField] GameObject loadingMaster;
    bool isLoadingLeaderboard;
    float loadFactor;
    float loadPressFactor;
    int currentResIndex;
    /// <summary>
    /// Display modes of at least 1280×720 and no larger than the current screen, filled in Start.
    /// ToggleResolution cycles through them using currentResIndex.
    /// </summary>
    List<Resolution> supportedResolutions;
    [SerializeField] TextMeshPro txtEventEnd;
    [SerializeField] TextMeshPro txtEntries;
    [SerializeField] TextMeshPro txtEntriesDetailed;
    /// <summary>
    /// holdClearDelay is how many seconds the clear-save button has been held; 1.5 s wipes the
    /// save. clearWipeDelay is a 0.1 s grace period: once HoldClear stops being called for that
    /// long, Update winds the held time back toward 0.
    /// </summary>
    float holdClearDelay;
    float clearWipeDelay;
    [SerializeField] GameObject clearDiscParent;
    [SerializeField] Shapes.Disc clearDisc;
    bool enableLeaderboards = true;
    /// <summary>
    /// Builds the combined button list and the panel queue before any Start runs, and remembers the
    /// background's rest position. Two random phases make the background drift start at a different
    /// point each time the scene loads.
    /// </summary>
    private void Awake()
    {
        ParentsToDeactivate = new List<GameObject>();
        // The intro fade cover starts fully opaque black. It is faded out later in Update by
        // introFactor.
        renderFadeIntro.color = new Color(0f, 0f, 0f, 1f);
        AllButtons = new List<MenuButton>();
        AllButtons.AddRange(ButtonsMain);
        AllButtons.AddRange(ButtonsModes);
        AllButtons.AddRange(ButtonsStory);
        AllButtons.AddRange(ButtonsStageSelect);
        AllButtons.AddRange(ButtonsSettings);
        AllButtons.AddRange(ButtonsExtras);
        AllButtons.AddRange(ButtonsAudio);
        AllButtons.AddRange(ButtonsCharacters);
        AllButtons.AddRange(ButtonsCredits);
        AllButtons.AddRange(ButtonsRebind);
        AllButtons.AddRange(ButtonsRebindKeyboard);
        AllButtons.AddRange(ButtonsRebindGamepad);
        AllButtons.AddRange(ButtonsSurvival);
        AllButtons.AddRange(ButtonsDisplay);
        AllButtons.AddRange(ButtonsOtherControls);
        AutosplitData.SetStageInfo(-1, "Menu");
        bgPos = BG.transform.localPosition;
        xFactorBG = NumExtensions.Random(2f);
        yFactorBG = NumExtensions.Random(2f);
    }
    // Start is called before the first frame update
    void Start()
    {
        Cursor.visible = true;
        // Progress and settings are loaded here, before anything below reads unlock lists,
        // volumes, stage flags or display options.
        GameInfo.gamemaster.steamScript.GetServerTime();
        GameInfo.gamemaster.steamScript.SetRichPresence("steam_display", "#mainmenu");
        GameInfo.gamemaster.ResetScore();
        GameInfo.LoadProgress();
        GameInfo.LoadSettings();
        // Grants achievements from loaded progress, so they are also granted for progress saved
        // before the achievement calls existed in a session.
        if (GameInfo.CDUnlockListClassic[0])
            GameInfo.gamemaster.steamScript.UnlockAchievement("newPowers");
        if (GameInfo.CDUnlockListClassic[8])
            GameInfo.gamemaster.steamScript.UnlockAchievement("allPowers");
        connectMaster.SetActive(false);
        srcLogo.volume = GameInfo.musicvolume;
        GameInfo.Init();
        stringBuilder = new StringBuilder();
        canSkipIntro = GameInfo.StageFlags.Contains("level1");
        txtMusicVolume = GameInfo.translation.GetText("main_new", "musicVolume");
        txtSFXVolume = GameInfo.translation.GetText("main_new", "sfxVolume");
        // Menu buttons are translated after GameInfo.Init and the settings load, so they use the
        // saved language.
        foreach (MenuButton menuButton in AllButtons)
        {
            menuButton.UpdateTranslation();
        }
        TranslationMaster translation = GameInfo.translation;
        BtnClearSave.SetText(translation.GetText("optionsClearSave", "clear1"), "", translation.GetFontPirata());
        // Each portrait learns its position in the array. ClickStage and Update compare that index
        // with stageIndex to tell whether a click or hover is on the selected stage.
        if (stagePortraits != null && stagePortraits.Length > 0)
        {
            for (int i = 0; i < stagePortraits.Length; i++)
            {
                stagePortraits[i].index = i;
                stagePortraits[i].InitTranslation();
            }
        }
        // Resets music pitch and volume, then AdjustMusic and AdjustSFX push the loaded volume
        // levels to the mixer and to the on-screen knobs.
        GameInfo.gamemaster.music.Init();
        GameInfo.gamemaster.music.Unmute();
        GameInfo.gamemaster.music.SetPitchA(1f);
        GameInfo.gamemaster.music.SetPitchB(1f);
        GameInfo.TimeAttackAll = false;
        AdjustMusic();
        AdjustSFX();
        txtTooltip.font = translation.GetFontStandard();
        if (currentButton != null)
        {
            txtTooltip.text = currentButton.tooltip;
        }
        else
        {
            txtTooltip.text = string.Empty;
        }
        txtPush.SetText(translation.GetText("main_new", "pushplay"));
        txtPush.font = translation.GetFontPirata();
        clickableClassicMode.InitClickable(GotoClassic);
        clickableDiscord.InitClickable(GotoDiscord);
        txtVersion.SetText("v" + Application.version + " - " + translation.GetText("description", "languageTranslated"));
        txtVersion.font = translation.GetFontStandard();
        btnSurvival.SetText(translation.GetText("main_new", "survival"), "", translation.GetFontPirata());
        // Until survival is unlocked (or in a development build), the Time Attack button shows a
        // placeholder label and gets ButtonType.None. ActivateButton has no case for None, and
        // Update hides the button icon for it, so the button cannot be activated.
        if (GameInfo.SurvivalUnlocked || Debug.isDebugBuild)
        {
            btnTimeAttack.SetText(translation.GetText("main_new", "timeattack"), "", translation.GetFontPirata());
        }
        else
        {
            btnTimeAttack.SetText(translation.GetText("main_new", "???"), "", translation.GetFontPirata());
            btnTimeAttack.buttonType = ButtonType.None;
        }
        // The window size is captured before the mode change, so the resolution re-applied and
        // shown on the button is the size the game started in, at a 60 Hz refresh rate.
        int defWidth = Screen.width;
        int defHeight = Screen.height;
        Screen.fullScreenMode = GameInfo.IsFullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        Screen.SetResolution(defWidth, defHeight, Screen.fullScreenMode, new RefreshRate() { numerator = 60u, denominator = 1u });
        supportedResolutions = new List<Resolution>();
        // Keeps only modes that are at least 1280 wide and 720 tall and fit within the current
        // screen. For example, on a 1920×1080 screen both 1280×720 and 1920×1080 pass, while
        // 1024×768 and 2560×1440 are dropped.
        for (int j = 0; j < Screen.resolutions.Length; j++)
        {
            Resolution r = Screen.resolutions[j];
            if (r.width >= 1280 && r.height >= 720)
            {
                if (r.width <= Screen.currentResolution.width)
                {
                    if (r.height <= Screen.currentResolution.height)
                    {
                        supportedResolutions.Add(r);
                    }
                }
            }
        }
        // Points currentResIndex at the entry matching the starting window size, so the first
        // ToggleResolution moves to the next mode. If nothing matches, the index stays 0.
        if (supportedResolutions.Count > 0)
        {
            for (int k = 0; k < supportedResolutions.Count; k++)
            {
                if (defWidth == supportedResolutions[k].width)
                {
                    if (defHeight == supportedResolutions[k].height)
                    {
                        currentResIndex = k;
                        break;
                    }
                }
            }
        }
        TMP_FontAsset pirataFont = GameInfo.translation.GetFontPirata();
        btnRes.SetFont(pirataFont);
        btnMouseLock.SetFont(pirataFont);
        btnScreen.SetFont(pirataFont);
        btnRes.SetText(translation.GetText("main_new", "resolution") + " " + defWidth.ToString() + "x" + defHeight.ToString());
        btnMouseLock.SetText(translation.GetText("main_new", GameInfo.LockMouse ? "lockON" : "lockOFF"));
        btnScreen.SetText(translation.GetText("main_new", GameInfo.IsFullscreen ? "displayFullscreen" : "displayWindowed"));
        btnVSync.SetText(GameInfo.VSync ? "VSYNC: ON" : "VSYNC: OFF");
        btnScreenshake.SetText(GameInfo.EnableScreenshake ? "SCREENSHAKE: ON" : "SCREENSHAKE: OFF");
        GameInfo.gamemaster.steamScript.GetLeaderboardSpecial();
        // Runs last, after all labels and audio are set up, because it jumps straight to the stage
        // strip, skipping the intro and the Logo state.
        if (GameInfo.ReturnToStageSelect)
            ReturnToStageSelect();
        PrepCustomSongs();
    }
    /// <summary>
    /// Runs the action of the highlighted button by its buttonType; types with no case do nothing.
    /// RebindKey and RebindGamepad receive btnIndex itself as the action slot, so the order of
    /// ButtonsRebindKeyboard and ButtonsRebindGamepad must match the slot tables in those methods
    /// and in InitRebindButtonsText.
    /// </summary>
    void ActivateButton()
    {
        if (ButtonsCurrent == null)
            return;
        switch (ButtonsCurrent[btnIndex].buttonType)
        {
            case ButtonType.EasyMode:
                GotoStageSelect(GamePlayMode.Easy);
                break;
            case ButtonType.NormalMode:
                GotoStageSelect(GamePlayMode.Normal);
                break;
            case ButtonType.HardcoreMode:
                GotoStageSelect(GamePlayMode.Hardcore);
                break;
            case ButtonType.SurvivalRandom:
                StartSurvival(SurvivalType.Random);
                break;
            case ButtonType.SurvivalDaily:
                StartSurvival(SurvivalType.Daily);
                break;
            case ButtonType.SurvivalWeekly:
                StartSurvival(SurvivalType.Weekly);
                break;
            case ButtonType.SurvivalMonthly:
                StartSurvival(SurvivalType.Monthly);
                break;
            case ButtonType.SurvivalSpecial:
                StartSurvival(SurvivalType.Special);
                break;
            case ButtonType.QuitGame:
                Application.Quit();
                break;
            case ButtonType.Trophies:
                SceneManager.LoadScene("Trophies");
                break;
            case ButtonType.Settings:
                GotoSettings();
                break;
            case ButtonType.Extras:
                GotoExtras();
                break;
            case ButtonType.Story:
                GotoCharacterSelect(PlayMode.StoryMode);
                break;
            case ButtonType.EndlessMode:
                GotoCharacterSelect(PlayMode.Survival);
                break;
            case ButtonType.TimeAttackMode:
                GotoCharacterSelect(PlayMode.TimeAttack);
                break;
            case ButtonType.BackToMain:
                GotoMain();
                break;
            case ButtonType.BackToSurvial:
                BackToSurvival();
                break;
            case ButtonType.BackToModes:
                GotoModes();
                break;
            case ButtonType.BackToDifficulty:
                BackToDifficulty();
                break;
            case ButtonType.BackToSettings:
                BackToSettings();
                break;

            case ButtonType.Music:
                AdjustMusic();
                break;
            case ButtonType.SFX:
                AdjustSFX();
                break;
            case ButtonType.Audio:
                GotoAudio();
                break;
            case ButtonType.Language:
                ToggleLanguage();
                break;
            case ButtonType.Credits:
                GotoCredits();
                break;
            case ButtonType.Window:
                ToggleDisplay();
                break;
            case ButtonType.Resolution:
                ToggleResolution();
                break;
            case ButtonType.LockMouse:
                ToggleLockMouse();
                break;
            case ButtonType.VSync:
                ToggleVSync();
                break;
            case ButtonType.Screenshake:
                ToggleScreenshake();
                break;
            case ButtonType.ResetDisplay:
                ResetDisplay();
                break;
            case ButtonType.Display:
                GotoDisplay();
                break;
            case ButtonType.Rebind:
                GotoRebind();
                break;
            case ButtonType.BackToRebind:
                GotoRebind(true);
                break;
            case ButtonType.RebindGamepad:
                GotoRebindGamepad();
                break;
            case ButtonType.RebindKeyboard:
                GotoRebindKeyboard();
                break;
            case ButtonType.RebindKey:
                RebindKey(btnIndex);
                break;
            case ButtonType.RebindGamepadButton:
                RebindGamepad(btnIndex);
                break;
            case ButtonType.ResetRebind:
                ResetRebind();
                break;
            case ButtonType.ResetRebindGamepad:
                ResetRebindGamepad();
                break;
            case ButtonType.GotoOther:
                GotoOther(); break;
        }
    }
    /// <summary>
    /// Called every frame that confirm or the left mouse button is held, after the inputDelay check
    /// in Update. The button's own OnHold decides what holding does.
    /// </summary>
    void HoldButton()
    {
        if (ButtonsCurrent == null)
            return;
        ButtonsCurrent[btnIndex].OnHold();
    }
    /// <summary>
    /// Only the Music and SFX buttons react to right/left. Update calls these only when the mouse
    /// is inactive, so value changes come from keyboard or gamepad.
    /// </summary>
    void ButtonRightAction()
    {
        if (ButtonsCurrent == null)
            return;
        switch (ButtonsCurrent[btnIndex].buttonType)
        {
            case ButtonType.Music:
                AdjustMusicUp();
                break;
            case ButtonType.SFX:
                AdjustSFXUp();
                break;
        }
    }
    void ButtonLeftAction()
    {
        if (ButtonsCurrent == null)
            return;
        switch (ButtonsCurrent[btnIndex].buttonType)
        {
            case ButtonType.Music:
                AdjustMusicDown();
                break;
            case ButtonType.SFX:
                AdjustSFXDown();
                break;
        }
    }
    /// <summary>
    /// Opens the Modes panel and sets the classic flag for later stage checks and leaderboard
    /// names. mainIndex is stored first so GotoMain can return to the same main button.
    /// </summary>
    void GotoModeMenu(bool isClassic = false)
    {
        mainIndex = btnIndex;
        DeselectButtons();
        GameInfo.isClassic = isClassic;
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Modes;
        ParentModes.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsModes);
        ParentsToDeactivate.Add(ParentMain);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-40f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    /// <summary>
    /// Opens the character row. The highlight is cleared (currentButton null, empty tooltip), so
    /// left/right move across portraits rather than buttons. A portrait is hovered straight away
    /// only with a controller; with a mouse, hover comes from CheckHover in Update.
    /// </summary>
    void GotoCharacterSelect(PlayMode playmode)
    {
        this.playmode = playmode;
        mainIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.CharacterSelect;
        ParentCharacterSelect.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsCharacters);
        ParentsToDeactivate.Add(ParentMain);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-40f, 0f);
        btnIndex = 0;
        currentButton = null;
        txtTooltip.text = "";
        charIndex = 0;
        for (int i = 0; i < charPortraits.Length; i++)
        {
            charPortraits[i].Show();
        }
        bool usingController = GameInfo.UsingController;
        if (usingController)
        {
            mouseActive = false;
            HoverChar(charPortraits[charIndex]);
        }
    }
    /// <summary>
    /// Locked portraits play a refusal effect and stop here. Otherwise every other portrait is
    /// hidden, the character's mode is stored in GameInfo, Classic turns on GameInfo.isClassic and
    /// Remix or Ralradex turn it off, and then playmode picks the next menu.
    /// </summary>
    public void ClickCharacter(CharacterPortrait character)
    {
        if (character.isLocked)
        {
            character.LockedFX();
            PlaySFX(sfxLocked);
            return;
        }
        for (int i = 0; i < charPortraits.Length; i++)
        {
            if (charPortraits[i] != character)
            {
                charPortraits[i].Hide();
            }
        }
        character.SelectFX();
        charmode = character.characterType;
        GameInfo.charmode = character.characterType;
        switch (charmode)
        {
            case CharMode.Classic:
                GameInfo.isClassic = true;
                break;
            case CharMode.Remix:
                GameInfo.isClassic = false;
                break;
            case CharMode.Ralradex:
                GameInfo.isClassic = false;
                break;
        }
        if (playmode == PlayMode.StoryMode)
        {
            GotoStoryMenu();
        }
        if (playmode == PlayMode.Survival)
        {
            GotoSurvivalMenu();
        }
        if (playmode == PlayMode.TimeAttack)
        {
            GotoStageSelect(GamePlayMode.TimeAttack);
        }
    }
    /// <summary>
    /// Opens the difficulty list with button 1 highlighted, at the −60 slide position. The sound is
    /// pitched to 1.65 to match the character-select sound used in GotoSurvivalMenu.
    /// </summary>
    void GotoStoryMenu()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxCharSelect, 1f, 1.65f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Story;
        ParentStory.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsStory);
        ParentsToDeactivate.Add(ParentCharacterSelect);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        btnIndex = 1;
        SelectButton(1);
    }
    void GotoSurvivalMenu()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxCharSelect, 1f, 1.65f, 0f);
        // Without an online connection or with the platform turned off, there are no event
        // leaderboards to choose from, so survival starts directly with a random run.
        if (!GameInfo.isOnline)
        {
            StartSurvival(SurvivalType.Random);
            return;
        }
        if (!GameInfo.EnableSteam)
        {
            StartSurvival(SurvivalType.Random);
            return;
        }
        // The special-event button is shown only when steamScript found an event. Otherwise it is
        // removed from ButtonsSurvival, so the list is renumbered without it in SetButtonsCurrent
        // and later visits this scene skip it too.
        if (GameInfo.gamemaster.steamScript.specialEventFound)
        {
            btnSpecialEvent.gameObject.SetActive(true);
        }
        else
        {
            btnSpecialEvent.gameObject.SetActive(false);
            ButtonsSurvival.Remove(btnSpecialEvent);
        }
        menuFactor = 0f;
        menustate = MenuState.Survival;
        ParentSurvival.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsSurvival);
        ParentsToDeactivate.Add(ParentCharacterSelect);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    /// <summary>
    /// Slides further to −80 to show the detailed leaderboard, queuing the survival panel to hide
    /// once the slide finishes.
    /// </summary>
    void GotoLeaderboardDetailed()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFX(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.LeaderboardDetailed;
        ParentLeadeboardDetailed.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsLeaderboardDetailed);
        ParentsToDeactivate.Add(ParentSurvival);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-80f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    /// <summary>
    /// Sets the header and first portrait for the mode. Hardcore starts straight away. Otherwise
    /// stage select opens only if the first stage has been cleared (flag "level1", with "Classic"
    /// appended in classic mode); without that flag StartGame runs with an empty sceneToStart,
    /// which loads MovieIntro.
    /// </summary>
    void GotoStageSelect(GamePlayMode gameplaymode)
    {
        
        TranslationMaster translation = GameInfo.gamemaster.translation;
        headerStage.font = translation.GetFontPirata();
        if (gameplaymode == GamePlayMode.TimeAttack)
        {
            headerStage.SetText(translation.GetText("main_new", "timeattack"));
            stagePortraits[0].SetPortrait(sprAllStage);
            if (enableLeaderboards)
            {
                leaderboardTimeAttack.gameObject.SetActive(true);
                leaderboardTimeAttackFriends.gameObject.SetActive(false);
            }
        }
        else
        {
            headerStage.SetText(translation.GetText("main_new", "stageselect"));
            stagePortraits[0].SetPortrait(sprTutorialStage);
            leaderboardTimeAttack.gameObject.SetActive(false);
            leaderboardTimeAttackFriends.gameObject.SetActive(false);
        }
        // Stored before any StartGame call, because StartGame reads GameInfo.gameplaymode to
        // choose lives, power and the leaderboard.
        GameInfo.gameplaymode = gameplaymode;
        if (gameplaymode == GamePlayMode.Hardcore)
        {
            StartGame();
            GameInfo.checkpointID = CheckPointID.None;
            return;
        }
        string stageFlag = "level1";
        if (GameInfo.isClassic)
            stageFlag += "Classic";
        if (GameInfo.StageFlags.Contains(stageFlag))
        {
            DeselectButtons();
            inputDelay = 0.2f;
            PlaySFXB(sfxEnter, 1f, 1f, 0f);
            menuFactor = 0f;
            menustate = MenuState.StageSelect;
            // Stage select opens on index 1. Index 0 holds the tutorial or all-stages portrait,
            // depending on the mode set above.
            stageIndex = 1;
            GameInfo.selectedStageIndex = stageIndex;
            for (int i = 0; i < stagePortraits.Length; i++)
            {
                stagePortraits[i].SetSelect(false);
                stagePortraits[i].CheckUnlocked();
            }
            if (!mouseActive)
            {
                HoverStage(stagePortraits[stageIndex]);
            }
            // The offset jumps straight to its target so the strip appears already centred on the
            // chosen stage instead of scrolling in.
            stageOffsetTarget = -9f * stageIndex;
            stageOffset = stageOffsetTarget;
            stagePortraits[stageIndex].SetSelect(true);
            ParentStageSelect.gameObject.SetActive(true);
            SetButtonsCurrent(ButtonsStageSelect);
            ParentsToDeactivate.Add(ParentStory);
            menuPosPrev = menuPos;
            menuPosTarget = new Vector2(-80f, 0f);
            btnIndex = 0;
            
            // No button is highlighted on entry, so left/right move along the stages. Up or down
            // later highlights button 0 of ButtonsStageSelect.
            currentButton = null;
            txtTooltip.text = "";
            return;
        }
        StartGame();
    }
    /// <summary>
    /// Rebuilds the stage-select screen directly after returning from a level. It clears the return
    /// flag first so this happens once, ends the intro as a skip would, restores the stored stage
    /// index, and places ParentMaster at −80 with menuFactor already 1, so nothing slides.
    /// </summary>
    void ReturnToStageSelect()
    {
        GameInfo.ReturnToStageSelect = false;
        TranslationMaster translation = GameInfo.gamemaster.translation;
        headerStage.font = translation.GetFontPirata();
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            headerStage.SetText(translation.GetText("main_new", "timeattack"));
            stagePortraits[0].SetPortrait(sprAllStage);
            if (enableLeaderboards)
            {
                leaderboardTimeAttack.gameObject.SetActive(true);
                leaderboardTimeAttackFriends.gameObject.SetActive(false);
            }
        }
        else
        {
            headerStage.SetText(translation.GetText("main_new", "stageselect"));
            stagePortraits[0].SetPortrait(sprTutorialStage);
        }
        logoTransitionDelay = 0f;
        // These assignments match the intro-skip branch in Update, so the video, push text timing
        // and logo animation look as if the player had skipped.
        LogoVideo.time = 4d;
        LogoVideo.gameObject.SetActive(false);
        skippedIntro = true;
        pushDelay = 0.5f;
        GameInfo.gamemaster.music.PlayMusicA(ostMenu, 0f, true);
        animLogo.enabled = true;
        animLogo.Play("logoDemoTransition", 0, 1f);
        GameInfo.checkpointID = CheckPointID.None;

        ParentMain.SetActive(false);
        txtPush.gameObject.SetActive(false);
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 1f;
        menustate = MenuState.StageSelect;
        stageIndex = GameInfo.selectedStageIndex;
        stageOffsetTarget = stageIndex * -9f;
        stageOffset = stageOffsetTarget;
        // The strip is positioned immediately here because the easing in Update runs only from the
        // next frame.
        StagePortraitParent.transform.localPosition = new Vector3(stageOffset, 0);
        for (int i = 0; i < stagePortraits.Length; i++)
        {
            stagePortraits[i].SetSelect(false);
            stagePortraits[i].CheckUnlocked();
        }
        if (!mouseActive)
        {
            HoverStage(stagePortraits[stageIndex]);
        }
        stageOffsetTarget = -9f * stageIndex;
        stageOffset = stageOffsetTarget;
        stagePortraits[stageIndex].SetSelect(true);
        ParentStageSelect.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsStageSelect);
        
        menuPosPrev = new Vector2(-80f, 0f);
        menuPosTarget = new Vector2(-80f, 0f);
        menuPos = new Vector2(-80f, 0f);
        ParentMaster.transform.position = menuPos;
        btnIndex = 0;
        currentButton = null;
        txtTooltip.text = "";
    }
    /// <summary>
    /// GotoSettings and GotoExtras follow the same pattern as the other Goto methods: remember the
    /// main index, deselect the old list, block input for 0.2 s, start a slide toward −40 from the
    /// current position, and highlight the first button.
    /// </summary>
    void GotoSettings()
    {
        mainIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Settings;
        ParentSettings.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsSettings);
        ParentsToDeactivate.Add(ParentMain);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-40f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    void GotoExtras()
    {
        mainIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Extras;
        ParentExtras.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentMain);
        SetButtonsCurrent(ButtonsExtras);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-40f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    /// <summary>
    /// Returns to the main list from any of its submenus. Every panel that might be showing is
    /// queued to hide, and the highlight goes back to mainIndex. Queuing a panel that is already
    /// inactive just deactivates it again.
    /// </summary>
    void GotoMain()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxBack, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Main;
        ParentMain.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsMain);
        ParentsToDeactivate.Add(ParentExtras);
        ParentsToDeactivate.Add(ParentStory);
        ParentsToDeactivate.Add(ParentSettings);
        ParentsToDeactivate.Add(ParentModes);
        ParentsToDeactivate.Add(ParentSurvival);
        ParentsToDeactivate.Add(ParentCharacterSelect);

        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-20f, 0f);
        btnIndex = mainIndex;
        SelectButton(btnIndex);
    }
    void BackToSurvival()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxBack, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Survival;
        ParentSurvival.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsSurvival);
        ParentsToDeactivate.Add(ParentLeadeboardDetailed);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(60f, 0f);
        btnIndex = 0;
        SelectButton(btnIndex);
    }
    void GotoModes()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxBack, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Modes;
        ParentModes.gameObject.SetActive(true);
        SetButtonsCurrent(ButtonsModes);
        ParentsToDeactivate.Add(ParentStory);
        ParentsToDeactivate.Add(ParentSurvival);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-20f, 0f);
        btnIndex = mainIndex;
        SelectButton(btnIndex);
    }
    /// <summary>
    /// Returns from the audio, display, credits or rebind panels to the settings list at
    /// settingsIndex, and saves settings, so any volume or display change made in those panels is
    /// written out on the way back.
    /// </summary>
    void BackToSettings()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxBack, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Settings;
        ParentSettings.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentAudio);
        ParentsToDeactivate.Add(ParentDisplay);
        ParentsToDeactivate.Add(ParentCredits);
        ParentsToDeactivate.Add(ParentRebind);
        SetButtonsCurrent(ButtonsSettings);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-40f, 0f);
        btnIndex = settingsIndex;
        SelectButton(btnIndex);
        GameInfo.SaveSettings();
    }
    /// <summary>
    /// Time Attack reached stage select from the main list without a difficulty step, so Back
    /// returns to main and hides the time leaderboards. Otherwise it returns to the difficulty
    /// list, highlighting the current btnIndex.
    /// </summary>
    void BackToDifficulty()
    {
        if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
        {
            GotoMain();
            ParentsToDeactivate.Add(ParentStageSelect);
            leaderboardTimeAttack.gameObject.SetActive(false);
            leaderboardTimeAttackFriends.gameObject.SetActive(false);
            return;
        }
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxBack, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Story;
        ParentStory.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentStageSelect);
        SetButtonsCurrent(ButtonsStory);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        SelectButton(btnIndex);
    }
    void GotoAudio()
    {
        settingsIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Audio;
        ParentAudio.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentSettings);
        SetButtonsCurrent(ButtonsAudio);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    void GotoDisplay()
    {
        settingsIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Display;
        ParentDisplay.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentSettings);
        SetButtonsCurrent(ButtonsDisplay);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    /// <summary>
    /// The rebind labels are rebuilt on entry to show the current bindings. When coming back from a
    /// keyboard, gamepad or other-controls page (returning = true), settingsIndex keeps the
    /// settings position that opened this menu.
    /// </summary>
    void GotoRebind(bool returning = false)
    {
        InitRebindButtonsText();
        if (!returning)
            settingsIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Rebind;
        ParentRebind.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentSettings);
        ParentsToDeactivate.Add(ParentRebindGamepad);
        ParentsToDeactivate.Add(ParentRebindKeyboard);
        ParentsToDeactivate.Add(ParentOtherControls);
        SetButtonsCurrent(ButtonsRebind);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    void GotoRebindKeyboard()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.RebindKeyboard;
        ParentRebindKeyboard.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentRebind);
        SetButtonsCurrent(ButtonsRebindKeyboard);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-80f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    void GotoRebindGamepad()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.RebindGamepad;
        ParentRebindGamepad.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentRebind);
        SetButtonsCurrent(ButtonsRebindGamepad);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-80f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    void GotoOther()
    {
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.OtherControls;
        ParentOtherControls.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentRebind);
        SetButtonsCurrent(ButtonsOtherControls);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-80f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    void GotoCredits()
    {
        settingsIndex = btnIndex;
        DeselectButtons();
        inputDelay = 0.2f;
        PlaySFXB(sfxEnter, 1f, 1f, 0f);
        menuFactor = 0f;
        menustate = MenuState.Credits;
        ParentCredits.gameObject.SetActive(true);
        ParentsToDeactivate.Add(ParentSettings);
        SetButtonsCurrent(ButtonsCredits);
        menuPosPrev = menuPos;
        menuPosTarget = new Vector2(-60f, 0f);
        btnIndex = 0;
        SelectButton(0);
    }
    /// <summary>
    /// Music volume steps by 0.1 toward 1 or toward 0, then AdjustMusic refreshes the label, the
    /// music player and the knob. For example, 0.5 becomes 0.6, shown as "60%".
    /// </summary>
    void AdjustMusicUp()
    {
        GameInfo.musicvolume.Step(0.1f, 1f);
        AdjustMusic();
    }
    void AdjustMusicDown()
    {
        GameInfo.musicvolume.Step(0.1f, 0f);
        AdjustMusic();
    }
    /// <summary>
    /// The same 0.1 steps applied to the master SFX volume. After the mixer is updated a sample
    /// sound plays, so the new level is heard at once.
    /// </summary>
    void AdjustSFXUp()
    {
        GameInfo.mastervolume.Step(0.1f, 1f);
        AdjustSFX();
        PlaySFX(sfxUp, 1f, 1f, 0f);
    }
    void AdjustSFXDown()
    {
        GameInfo.mastervolume.Step(0.1f, 0f);
        AdjustSFX();
        PlaySFX(sfxDown, 1f, 1f, 0f);
    }
    /// <summary>
    /// The label shows the volume rounded to a whole percent; for example, 0.3 shows "30%".
    /// </summary>
    void AdjustMusic()
    {
        btnMusic.SetText(txtMusicVolume + " - " + Mathf.Round(GameInfo.musicvolume * 100f).ToString() + "%");
        GameInfo.gamemaster.music.AdjustVolume();
        KnobMusic.AdjustPos(GameInfo.musicvolume);
    }
    /// <summary>
    /// Sets music volume from an outside value, such as the knob, without moving KnobMusic, since
    /// the knob is already where the value came from.
    /// </summary>
    public void SetMusicVolume(float vol)
    {
        GameInfo.musicvolume = vol;
        btnMusic.SetText(txtMusicVolume + " - " + Mathf.Round(vol * 100f).ToString() + "%");
        GameInfo.gamemaster.music.AdjustVolume();
    }
    /// <summary>
    /// Converts a 0–1 volume to decibels as 20·log10(v), with v held at no less than 0.0001 so zero
    /// becomes −80 dB instead of negative infinity. The normal buses get an extra −6·v dB. For
    /// example, v = 0.5 gives about −6.0 dB, so −9.0 dB on VolSFX and VolSFXMenu and −6.0 dB on
    /// VolSFXStrong.
    /// </summary>
    public void SetSFXVolume(float vol)
    {
        GameInfo.mastervolume = vol;
        float d = Mathf.Log10(Mathf.Clamp(vol, 0.0001f, 1f)) * 20f;
        float dip = d - 6f * vol;
        float peek = d;
        btnSFX.SetText(txtSFXVolume + " - " + Mathf.Round(vol * 100f).ToString() + "%");
        audioMixer.SetFloat("VolSFX", dip);
        audioMixer.SetFloat("VolSFXMenu", dip);
        audioMixer.SetFloat("VolSFXStrong", peek);
    }
    /// <summary>
    /// Maps master volume linearly from a −80 dB floor. The normal buses run from −80 to −6 dB and
    /// VolSFXStrong runs from −80 to 0 dB. For example, factor 0.5 gives −43 dB and −40 dB, and
    /// factor 1 gives −6 dB and 0 dB.
    /// </summary>
    void AdjustSFX()
    {
        float factor = GameInfo.mastervolume;
        float appliedmin = -80;
        float dip = appliedmin + (-6f - appliedmin) * factor;
        float peek = appliedmin + (0f - appliedmin) * factor;

        btnSFX.SetText(txtSFXVolume + " - " + Mathf.Round(factor * 100f).ToString() + "%");
        audioMixer.SetFloat("VolSFX", dip);
        audioMixer.SetFloat("VolSFXMenu", dip);
        audioMixer.SetFloat("VolSFXStrong", peek);
        KnobVolume.AdjustPos(GameInfo.mastervolume);
    }
    /// <summary>
    /// Writes "action: binding" labels for both rebind pages. The slot number passed first must
    /// match the button's position in its list and the slot handled by RebindKey or RebindGamepad,
    /// or a label will name a different action than the one the button rebinds.
    /// </summary>
    void InitRebindButtonsText()
    {
        InputController input = GameInfo.gamemaster.input;

        SetRebindButtonText(0, "shoot", input.GetShootButtonText(0));
        SetRebindButtonText(1, "autoshoot", input.GetaAutoShootButtonText());
        SetRebindButtonText(2, "powershot", input.GetPowershotButtonText(0));
        SetRebindButtonText(3, "powershotAlt", input.GetPowershotButtonText(1));
        SetRebindButtonText(4, "spell", input.GetSpellButtonText(0));
        SetRebindButtonText(5, "spellAlt", input.GetSpellButtonText(1));
        SetRebindButtonText(6, "pickup", input.GetGrabButtonText(0));
        SetRebindButtonText(7, "jump", input.GetJumpButtonText(0));
        SetRebindButtonText(8, "down", input.GetMoveButtonText(3));
        SetRebindButtonText(9, "left", input.GetMoveButtonText(5));
        SetRebindButtonText(10, "right", input.GetMoveButtonText(7));

        SetRebindGamepadButtonText(0, "shoot", input.GetShootButtonText(1));
        SetRebindGamepadButtonText(1, "aim", input.GetAimButtonText(0));
        SetRebindGamepadButtonText(2, "powershot", input.GetPowershotButtonText(2));
        SetRebindGamepadButtonText(3, "spell", input.GetSpellButtonText(2));
        SetRebindGamepadButtonText(4, "pickup", input.GetGrabButtonText(3));
        SetRebindGamepadButtonText(5, "jump", input.GetJumpButtonText(1));
        SetRebindGamepadButtonText(6, "move", input.GetMoveButtonText(9));
    }
    /// <summary>
    /// Builds the label by wrapping the translated action name in a TextMeshPro colour tag,
    /// followed by the current binding, and uses the action's translated tooltip.
    /// </summary>
    void SetRebindButtonText(int index, string actionID, string button)
    {
        TranslationMaster translation = GameInfo.translation;
        string desc = translation.GetText("rebind", actionID);
        string tooltip = translation.GetText("rebindTooltips", actionID);
        string text = "<color=#FB57B4>" + desc + ":</color> " + button;
        ButtonsRebindKeyboard[index].SetText(text, tooltip, GameInfo.translation.GetFontPirata());
    }
    void SetRebindGamepadButtonText(int index, string actionID, string button)
    {
        TranslationMaster translation = GameInfo.translation;
        string desc = translation.GetText("rebind", actionID);
        string tooltip = translation.GetText("rebindTooltips", actionID);
        string text = "<color=#FB57B4>" + desc + ":</color> " + button;
        ButtonsRebindGamepad[index].SetText(text, tooltip, GameInfo.translation.GetFontPirata());
    }
    /// <summary>
    /// Starts an interactive rebind for one keyboard slot. The label shows "..." until the input
    /// controller reports that rebinding has ended, at which point Update writes the new binding
    /// text and clears isRebindingKey. Slots outside 0–10 start no rebind.
    /// </summary>
    void RebindKey(int buttonIndex)
    {
        TranslationMaster translation = GameInfo.translation;
        if (buttonIndex == 0)
        {
            GameInfo.gamemaster.input.StartRebindShoot(0);
            rebindActionText = translation.GetText("rebind", "shoot");
        }
        if (buttonIndex == 1)
        {
            GameInfo.gamemaster.input.StartRebindAutoShoot();
            rebindActionText = translation.GetText("rebind", "autoshoot");
        }
        if (buttonIndex == 2)
        {
            GameInfo.gamemaster.input.StartRebindPower(0);
            rebindActionText = translation.GetText("rebind", "powershot");
        }
        if (buttonIndex == 3)
        {
            GameInfo.gamemaster.input.StartRebindPower(1);
            rebindActionText = translation.GetText("rebind", "powershotAlt");
        }
        if (buttonIndex == 4)
        {
            GameInfo.gamemaster.input.StartRebindSpell(0);
            rebindActionText = translation.GetText("rebind", "spell");
        }
        if (buttonIndex == 5)
        {
            GameInfo.gamemaster.input.StartRebindSpell(1);
            rebindActionText = translation.GetText("rebind", "spellAlt");
        }
        if (buttonIndex == 6)
        {
            GameInfo.gamemaster.input.StartRebindGrab(0);
            rebindActionText = translation.GetText("rebind", "pickup");
        }
        if (buttonIndex == 7)
        {
            GameInfo.gamemaster.input.StartRebindJump(0);
            rebindActionText = translation.GetText("rebind", "jump");

        }
        if (buttonIndex == 8)
        {
            GameInfo.gamemaster.input.StartRebindMove(3);
            rebindActionText = translation.GetText("rebind", "down");
        }
        if (buttonIndex == 9)
        {
            GameInfo.gamemaster.input.StartRebindMove(5);
            rebindActionText = translation.GetText("rebind", "left");
        }
        if (buttonIndex == 10)
        {
            GameInfo.gamemaster.input.StartRebindMove(7);
            rebindActionText = translation.GetText("rebind", "right");
        }
        ButtonsRebindKeyboard[buttonIndex].SetText("<color=#FB57B4>" + rebindActionText + ":</color> ..."
            , ButtonsRebindKeyboard[buttonIndex].tooltip, GameInfo.translation.GetFontPirata());
        isRebindingKey = true;
        buttonIndexRebinding = buttonIndex;
        PlaySFX(sfxUp);
    }
    /// <summary>
    /// Same flow as RebindKey for the gamepad page, using slots 0–6 and setting isRebindingGamepad
    /// so Update writes the result into ButtonsRebindGamepad.
    /// </summary>
    void RebindGamepad(int buttonIndex)
    {
        TranslationMaster translation = GameInfo.translation;
        if (buttonIndex == 0)
        {
            GameInfo.gamemaster.input.StartRebindShoot(1);
            rebindActionText = translation.GetText("rebind", "shoot");
        }
        if (buttonIndex == 1)
        {
            GameInfo.gamemaster.input.StartRebindAim();
            rebindActionText = translation.GetText("rebind", "aim");
        }
        if (buttonIndex == 2)
        {
            GameInfo.gamemaster.input.StartRebindPower(2);
            rebindActionText = translation.GetText("rebind", "powershot");
        }
        if (buttonIndex == 3)
        {
            GameInfo.gamemaster.input.StartRebindSpell(2);
            rebindActionText = translation.GetText("rebind", "spell");
        }
        if (buttonIndex == 4)
        {
            GameInfo.gamemaster.input.StartRebindGrab(3);
            rebindActionText = translation.GetText("rebind", "pickup");
        }
        if (buttonIndex == 5)
        {
            GameInfo.gamemaster.input.StartRebindJump(1);
            rebindActionText = translation.GetText("rebind", "jump");

        }
        if (buttonIndex == 6)
        {
            GameInfo.gamemaster.input.StartRebindMove(9);
            rebindActionText = translation.GetText("rebind", "move");
        }
        ButtonsRebindGamepad[buttonIndex].SetText("<color=#FB57B4>" + rebindActionText + ":</color> ..."
            , ButtonsRebindGamepad[buttonIndex].tooltip, GameInfo.translation.GetFontPirata());
        isRebindingGamepad = true;
        buttonIndexRebinding = buttonIndex;
        PlaySFX(sfxUp);
    }
    /// <summary>
    /// Resets the bindings of the "Player" action map, then rebuilds the labels on both rebind
    /// pages to show the restored bindings.
    /// </summary>
    void ResetRebind()
    {
        GameInfo.gamemaster.input.ResetKeyBindings("Player");
        PlaySFX(sfxAdjustDown);
        InitRebindButtonsText();
    }
    void ResetRebindGamepad()
    {
        GameInfo.gamemaster.input.ResetKeyBindings("Player");
        PlaySFX(sfxAdjustDown);
        InitRebindButtonsText();
    }
    /// <summary>
    /// Moves to the next language, wrapping after the last; with three localizations, index 2 goes
    /// back to 0. The choice is stored under "languageIndex", then every label, font and cached
    /// volume string is refreshed. Resetting cleartimes also restarts the clear-save confirmation.
    /// </summary>
    void ToggleLanguage()
    {
        GameInfo.translationIndex++;
        if (GameInfo.translationIndex > GameInfo.translation.localizations.Length - 1)
        {
            GameInfo.translationIndex = 0;
        }
        GameInfo.translation.Init(true);
        PlayerPrefs.SetInt("languageIndex", GameInfo.translationIndex);
        txtMusicVolume = GameInfo.translation.GetText("main_new", "musicVolume");
        txtSFXVolume = GameInfo.translation.GetText("main_new", "sfxVolume");
        AdjustMusic();
        AdjustSFX();
        foreach (MenuButton menuButton in AllButtons)
        {
            menuButton.UpdateTranslation();
        }
        cleartimes = 0;
        TranslationMaster translation = GameInfo.translation;
        BtnClearSave.SetText(translation.GetText("optionsClearSave", "clear1"), "", translation.GetFontPirata());
        for (int j = 0; j < stagePortraits.Length; j++)
        {
            stagePortraits[j].InitTranslation();
        }
        TMP_FontAsset fontPirata = GameInfo.translation.GetFontPirata();
        TMP_FontAsset fontStandard = GameInfo.translation.GetFontStandard();
        txtTooltip.font = fontStandard;
        txtTooltip.text = currentButton.tooltip;
        txtVersion.SetText("v" + Application.version + " - " + GameInfo.translation.GetText("description", "languageTranslated"));
        txtVersion.font = fontStandard;
        btnRes.SetFont(fontPirata);
        btnMouseLock.SetFont(fontPirata);
        btnScreen.SetFont(fontPirata);
        int width = Display.main.systemWidth;
        int height = Display.main.systemHeight;
        btnRes.SetText(translation.GetText("main_new", "resolution") + " " + width.ToString() + "x" + height.ToString());
        btnMouseLock.SetText(translation.GetText("main_new", GameInfo.LockMouse ? "lockON" : "lockOFF"));
        btnScreen.SetText(translation.GetText("main_new", GameInfo.IsFullscreen ? "displayFullscreen" : "displayWindowed"));
        if (GameInfo.SurvivalUnlocked || Debug.isDebugBuild)
        {
            btnTimeAttack.SetText(translation.GetText("main_new", "timeattack"), "", translation.GetFontPirata());
        }
        else
        {
            btnTimeAttack.SetText(translation.GetText("main_new", "???"), "", translation.GetFontPirata());
        }
        headerStage.font = translation.GetFontPirata();
        headerStage.SetText(translation.GetText("main_new", "stageselect"));
        btnVSync.SetText(GameInfo.VSync ? "VSYNC: ON" : "VSYNC: OFF");
        PlaySFXB(sfxBack, 1f, 1f, 0f);
    }
    /// <summary>
    /// Switches between borderless full-screen and windowed. Any mode other than FullScreenWindow,
    /// including windowed, goes to FullScreenWindow. GameInfo.IsFullscreen is then read back from
    /// the resulting mode.
    /// </summary>
    void ToggleDisplay()
    {
        Debug.Log(Screen.fullScreenMode.ToString());
        if (Screen.fullScreenMode == FullScreenMode.FullScreenWindow)
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
            btnScreen.SetText(GameInfo.translation.GetText("main_new", "displayWindowed"));
            PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
        }
        else
        {
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            btnScreen.SetText(GameInfo.translation.GetText("main_new", "displayFullscreen"));
            PlaySFX(sfxAdjustDown, 1f, 1f, 0f);
        }
        GameInfo.IsFullscreen = Screen.fullScreenMode == FullScreenMode.FullScreenWindow;
    }
    /// <summary>
    /// Toggles between a free cursor and one confined to the game window, keeping
    /// GameInfo.LockMouse and the label in step.
    /// </summary>
    void ToggleLockMouse()
    {
        if (GameInfo.LockMouse)
        {
            btnMouseLock.SetText(GameInfo.translation.GetText("main_new", "lockOFF"));
            Cursor.lockState = CursorLockMode.None;
            GameInfo.LockMouse = false;
            PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
        }
        else
        {
            GameInfo.LockMouse = true;
            Cursor.lockState = CursorLockMode.Confined;
            btnMouseLock.SetText(GameInfo.translation.GetText("main_new", "lockON"));
            PlaySFX(sfxAdjustDown, 1f, 1f, 0f);
        }
    }
    /// <summary>
    /// vSyncCount 1 syncs to every screen refresh and 0 turns syncing off. The flag is stored in
    /// GameInfo.VSync.
    /// </summary>
    void ToggleVSync()
    {
        GameInfo.VSync = !GameInfo.VSync;
        if (GameInfo.VSync)
        {
            QualitySettings.vSyncCount = 1;
            btnVSync.SetText("VSYNC: ON");
            PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            btnVSync.SetText("VSYNC: OFF");
            PlaySFX(sfxAdjustDown, 1f, 1f, 0f);
        }
    }
    void ToggleScreenshake()
    {
        GameInfo.EnableScreenshake = !GameInfo.EnableScreenshake;
        if (GameInfo.EnableScreenshake)
        {
            btnScreenshake.SetText("SCREENSHAKE: ON");
            PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
        }
        else
        {
            btnScreenshake.SetText("SCREENSHAKE: OFF");
            PlaySFX(sfxAdjustDown, 1f, 1f, 0f);
        }
    }
    /// <summary>
    /// Steps to the next filtered resolution, wrapping to the first after the last, at 60 Hz in the
    /// current screen mode. With an empty list nothing changes, but the sound still plays.
    /// </summary>
    void ToggleResolution()
    {
        if (supportedResolutions != null && supportedResolutions.Count > 0)
        {
            currentResIndex++;
            if (currentResIndex >= supportedResolutions.Count)
            {
                currentResIndex = 0;
            }
            int defWidth = supportedResolutions[currentResIndex].width;
            int defHeight = supportedResolutions[currentResIndex].height;
            btnRes.SetText(GameInfo.translation.GetText("main_new", "resolution") + " " + defWidth.ToString() + "x" + defHeight.ToString());
            Screen.SetResolution(defWidth, defHeight, Screen.fullScreenMode, new RefreshRate() { numerator = 60u, denominator = 1u });
        }
        PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
    }
    /// <summary>
    /// Applies the display's native size in borderless full-screen at 60 Hz, and turns vsync off.
    /// </summary>
    void ResetDisplay()
    {
        int defWidth = Display.main.systemWidth;
        int defHeight = Display.main.systemHeight;
        Screen.SetResolution(defWidth, defHeight, FullScreenMode.FullScreenWindow, new RefreshRate() { numerator = 60u, denominator = 1u });
        btnRes.SetText(GameInfo.translation.GetText("main_new", "resolution") + " " + defWidth.ToString() + "x" + defHeight.ToString());
        GameInfo.VSync = false;
        QualitySettings.vSyncCount = 0;
        btnVSync.SetText("VSYNC: OFF");
        PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
    }
    /// <summary>
    /// Two-press clear: the first press changes the label to a confirmation prompt and its
    /// description, and the second wipes the save, resets the counter and blinks the label for 30
    /// frames through clearDelay.
    /// </summary>
    void ClearSave()
    {
        cleartimes++;
        if (cleartimes == 1)
        {
            TranslationMaster translation = GameInfo.translation;
            BtnClearSave.SetText(translation.GetText("optionsClearSave", "clear2"), translation.GetText("optionsClearSave", "desc"), translation.GetFontPirata());
            PlaySFX(sfxAdjustUp, 1f, 1f, 0f);
        }
        if (cleartimes == 2)
        {
            cleartimes = 0;
            TranslationMaster translation = GameInfo.translation;
            BtnClearSave.SetText(translation.GetText("optionsClearSave", "clear3"), translation.GetText("optionsClearSave", "desc"), translation.GetFontPirata());
            GameInfo.ClearSave();
            clearDelay = 30;
            PlaySFX(sfxAdjustDown, 1f, 1f, 0f);
        }
    }
    /// <summary>
    /// Called when a stage is chosen for time leaderboards. It records the portrait and index and
    /// blanks both time tables until scores arrive.
    /// </summary>
    public void SetStageIndex(StagePortrait stageToLoadFrom, int stageIndex)
    {
        this.stageToLoadFrom = stageToLoadFrom;
        currentStageIndex = stageIndex;
        ResetTimeLeaderboardNames();
    }
    /// <summary>
    /// Records which stage's times are wanted and raises WaitForTimeScores. Update copies
    /// steamScript.entriesTime into the table once steamScript sets timeFilled.
    /// </summary>
    public void LoadStageTime(int stageIndex)
    {
        stageLoadIndex = stageIndex;
        WaitForTimeScores = true;
    }
    public void ResetTimeLeaderboardNames()
    {
        for (int j = 0; j < tLeaderNames.Length; j++)
        {
            tLeaderNames[j].SetText("---");
            tLeaderScores[j].SetText("---");
            tLeaderFriendNames[j].SetText("---");
            tLeaderFriendScores[j].SetText("---");
        }
    }
    /// <summary>
    /// Blanks the survival table and the detailed entries. The loop runs over survivalLeaderNames,
    /// so survivalLeaderScores and entriesDetailed need at least as many elements.
    /// </summary>
    public void ResetSurvivalScores()
    {
        for (int j = 0; j < survivalLeaderNames.Length; j++)
        {
            survivalLeaderNames[j].SetText("---");
            survivalLeaderScores[j].SetText("---");
            ResetEntryDetailed(j);
        }
    }
    /// <summary>
    /// Per-frame driver. It advances timers and animations, polls pending leaderboard and rebind
    /// results, reads and gates input, handles the intro, and then either counts down a game start
    /// or routes input to the current menu. The order matters: the early return after the escape
    /// handling keeps menu input off until the intro is finished or skipped.
    /// </summary>
    void Update()
    {
        inputDelay -= Time.deltaTime;
        tstep = Time.deltaTime * 60f;

        // The hold-to-clear ring winds back only after HoldClear has not run for clearWipeDelay
        // (0.1 s). The arc end is 90° − 360° × held / 1.5: 0 s gives 90°, 0.75 s gives −90°, and
        // 1.5 s gives −270°, one full turn.
        if (holdClearDelay > 0f)
        {
            clearWipeDelay -= Time.unscaledDeltaTime;
            if (clearWipeDelay <= 0f)
            {
                holdClearDelay.Step(Time.unscaledDeltaTime, 0f);
                clearDisc.AngRadiansEnd = (90f - 360f * (holdClearDelay / 1.5f)) * Mathf.Deg2Rad;
            }
        }
        // Keeps the ring to the right of the clear-save text every frame: its x offset is (text
        // half-width + 0.5) × button scale. A 2-unit half-width at scale 1 puts it 2.5 units right
        // of the button's centre.
        Bounds bounds = BtnClearSave.GetTextBounds();

        clearDiscParent.transform.position = BtnClearSave.transform.position + new Vector3((bounds.extents.x + 0.5f) * BtnClearSave.transform.localScale.x, 0, 0);
        clearDiscParent.transform.localScale = BtnClearSave.transform.localScale;

        renderConnect.color = renderConnectX.color;
        // The connect icon scale eases back toward 1, so anything that enlarges it shrinks back
        // over the following frames.
        float scale = connectMaster.transform.localScale.x;
        scale.Ease(0.15f, 1f);
        connectMaster.transform.localScale = new Vector3(scale, scale, 1);

        // When the one-second timer runs out during a leaderboard load, the tick is skipped and
        // the timer is not reset. The countdown then stays paused until the scores arrive and
        // UpdateEventTime runs again.
        if (dateUpdateDelay > 0f)
        {
            dateUpdateDelay -= Time.unscaledDeltaTime;
            if (dateUpdateDelay <= 0f && !isLoadingLeaderboard)
            {
                UpdateEventTime();
            }
        }
        // The delayed leaderboard request from SetLeaderboardToLoad is sent once, on the frame the
        // delay drops to zero or below.
        if (this.loadScoresDelay > 0f)
        {
            this.loadScoresDelay -= Time.deltaTime;
            if (this.loadScoresDelay <= 0f)
            {
                GameInfo.gamemaster.steamScript.SetCurrentLeaderboard(leaderboardIDToLoad, leaderboardNameToLoad);
            }
        }
        // The input icon sits left of the highlighted button's text, mirroring the clear-save
        // ring. For no selection or a None-type button it is moved off-screen to (−100, −100).
        if (currentButton != null)
        {
            if (currentButton.buttonType != ButtonType.None)
            {
                buttonIcon.sprite = currentButton.GetButtonIcon();
                Bounds bounds2 = currentButton.GetTextBounds();
                buttonIcon.transform.position = currentButton.transform.position + new Vector3(-(bounds2.extents.x + 0.5f) * currentButton.transform.localScale.x, 0);
                buttonIcon.transform.localScale = currentButton.transform.localScale;
            }
            else
            {
                buttonIcon.transform.position = new Vector3(-100f, -100f, 0f);
            }
        }
        else
        {
            buttonIcon.transform.position = new Vector3(-100f, -100f, 0f);
        }
        // The prompt slides in by 0.05 per frame, 20 frames, with x eased from −2 to 2.7. It stays
        // for promptDelay seconds, then slides back and is deactivated when the factor reaches 0.
        // This step is not scaled by tstep.
        if (showPrompt)
        {
            if (promptFactor < 1f)
            {
                promptFactor.Step(0.05f, 1f);
                txtPrompt.transform.localPosition = new Vector3(TweenPos.EaseOut(-2f, 2.7f, promptFactor), -0.9f, 0f);
            }
            promptDelay -= Time.unscaledDeltaTime;
            if (promptDelay <= 0f)
            {
                showPrompt = false;
            }
        }
        else if (promptFactor > 0f)
        {
            promptFactor.Step(0.05f, 0f);
            txtPrompt.transform.localPosition = new Vector3(TweenPos.EaseOut(-2f, 2.7f, promptFactor), -0.9f, 0f);
            if (promptFactor <= 0f)
            {
                txtPrompt.gameObject.SetActive(false);
            }
        }
        // While survival scores load, the spinner turns once per 100 steps of 0.01 × tstep, about
        // 1.7 s at 60 fps, and pulses its alpha between 0.25 and 0.4. The scale from a failed
        // start (loadPressFactor = 2) eases back to 1.
        if (this.WaitForSurvivalScores)
        {
            loadFactor += 0.01f * tstep;
            renderLoading.color = new Color(1f, 1f, 1f, 0.25f + 0.15f * Tween.EaseInOut(loadFactor));
            txtLoading.color = new Color(1f, 1f, 1f, 0.25f + 0.15f * Tween.EaseInOut(loadFactor));
            renderLoading.transform.localEulerAngles = new Vector3(0, 0, -360f * loadFactor);

            loadingMaster.transform.localScale = new Vector3(loadPressFactor, loadPressFactor, 1f);
            loadPressFactor.Ease(0.2f * tstep, 1f);
            // Waits for steamScript.leaderboardFilled, which LoadSurvivalScores clears. The first
            // frame it is set, the spinner is hidden, the entry counts and countdown are refreshed
            // and the rows are filled.
            if (GameInfo.gamemaster.steamScript.leaderboardFilled)
            {
                this.WaitForSurvivalScores = false;
                SteamScript steamScript = GameInfo.gamemaster.steamScript;
                isLoadingLeaderboard = false;
                txtLoading.gameObject.SetActive(false);
                renderLoading.gameObject.SetActive(false);
                txtEntries.SetText("# of entries: " + GameInfo.gamemaster.steamScript.entriesCount);
                txtEntriesDetailed.SetText("# of entries: " + GameInfo.gamemaster.steamScript.entriesCount);
                UpdateEventTime();
                for (int j = 0; j < survivalLeaderNames.Length; j++)
                {
                    // Rows with a positive score get a "rank. name" prefix, and other rows show
                    // the name alone. Scores are wrapped in a TextMeshPro monospace tag so the
                    // digits line up.
                    if (steamScript.entriesTop[j].scoreValue > 0)
                    {
                        survivalLeaderNames[j].SetText(steamScript.entriesTop[j].rank.ToString() + ". " + steamScript.entriesTop[j].name);
                    }
                    else
                    {
                        survivalLeaderNames[j].SetText(steamScript.entriesTop[j].name);
                    }
                    stringBuilder.Clear();
                    stringBuilder.Append("<mspace=0.4em>");
                    stringBuilder.Append(steamScript.entriesTop[j].score);
                    stringBuilder.Append("</mspace>");
                    survivalLeaderScores[j].SetText(stringBuilder.ToString());
                    SetEntryDetailed(j, steamScript.entriesTop[j]);
                }
            }
        }
        // Copies time-attack names and scores once steamScript reports them filled. Only
        // tLeaderNames.Length rows are read, so entriesTime needs at least that many entries.
        if (WaitForTimeScores && GameInfo.gamemaster.steamScript.timeFilled)
        {
            this.WaitForTimeScores = false;
            SteamScript steamScript2 = GameInfo.gamemaster.steamScript;
            for (int j = 0; j < tLeaderNames.Length; j++)
            {
                tLeaderNames[j].SetText(steamScript2.entriesTime[j].name);
                stringBuilder.Clear();
                stringBuilder.Append("<mspace=0.4em>");
                stringBuilder.Append(steamScript2.entriesTime[j].score);
                stringBuilder.Append("</mspace>");
                tLeaderScores[j].SetText(stringBuilder.ToString());
            }
        }
        // Finishes a rebind once the input controller has stopped rebinding. The new binding text
        // replaces the "..." label, both flags are cleared, and ResetButtonPushes runs before the
        // next menu input is read.
        if (isRebindingKey || isRebindingGamepad)
        {
            if (!GameInfo.gamemaster.input.isRebinding)
            {
                if (isRebindingKey)
                    ButtonsRebindKeyboard[buttonIndexRebinding].SetText("<color=#FB57B4>" + rebindActionText + ":</color> " + GameInfo.gamemaster.input.keyRebindDisplayText,
                        ButtonsRebindKeyboard[buttonIndexRebinding].tooltip, GameInfo.translation.GetFontPirata());
                else
                    ButtonsRebindGamepad[buttonIndexRebinding].SetText("<color=#FB57B4>" + rebindActionText + ":</color> " + GameInfo.gamemaster.input.keyRebindDisplayText,
                        ButtonsRebindGamepad[buttonIndexRebinding].tooltip, GameInfo.translation.GetFontPirata());
                isRebindingKey = false;
                isRebindingGamepad = false;
                GameInfo.gamemaster.input.ResetButtonPushes();
                PlaySFX(sfxDown, 1f, 1f, 0);
            }
        }
        InputController input = GameInfo.gamemaster.input;
        bool pressNavDown = input.navDownPress;
        bool pressNavUp = input.navUpPress;
        bool pressNavLeft = input.navLeftPress;
        bool pressNavRight = input.navRightPress;
        bool holdNavLeft = input.navLeft;
        // Confirm accepts Start or Confirm. The any-button press used for the intro and the Logo
        // screen also accepts Jump, Power and Back.
        bool pressConfirm = input.btnStart.press || input.btnConfirm.press;
        bool holdConfirm = input.btnStart.hold || input.btnConfirm.hold;
        bool pressAny = input.btnStart.press || input.btnJump.press || input.btnPower.press || input.btnConfirm.press || input.btnBack.press;

        // A touch counts as a press only on the frame the first touch begins.
        bool touchp = false;
        var touch = UnityEngine.InputSystem.Touchscreen.current;
        if (touch != null)
        {
            ReadOnlyArray<UnityEngine.InputSystem.Controls.TouchControl> touches = touch.touches;
            if (touches.Count > 0)
            {
                touches = touch.touches;
                touchp = touches[0].phase.ReadValue() == UnityEngine.InputSystem.TouchPhase.Began;
            }
        }
        bool pressEscape = false;
        bool pressInsert = false;
        bool pressDelete = false;
        // These flags are cleared while input is delayed or a connection is pending. Escape,
        // Insert and Delete are read after this gate and are not blocked by it. Held confirm is
        // not cleared here, but later it acts only when inputDelay is not positive.
        if (inputDelay > 0f || waitForConnect || connectHideDelay > 0f)
        {
            pressNavDown = false;
            pressNavUp = false;
            pressNavLeft = false;
            pressNavRight = false;
            pressConfirm = false;
            pressAny = false;
            touchp = false;
        }
        var keyboard = UnityEngine.InputSystem.Keyboard.current;
        if (keyboard != null)
        {
            pressEscape = keyboard.escapeKey.wasPressedThisFrame;
            pressInsert = keyboard.insertKey.wasPressedThisFrame;
            bool pressM = keyboard.mKey.wasPressedThisFrame;
            pressDelete = keyboard.deleteKey.wasPressedThisFrame;
            bool pressTab = keyboard.tabKey.wasPressedThisFrame;
        }

        // The previous value is kept so the crossing of −1 can be detected after this frame's
        // decrement.
        float prevLogoTransitionDelay = logoTransitionDelay;
        if (logoTransitionDelay > 0f)
        {
            logoTransitionDelay -= Time.deltaTime;
            bool fastIntro = false;
            // A skip is accepted only once 0.25 s have passed (the delay is 3.75 or lower). It
            // jumps the video to 4 s, hides it, marks the intro skipped and shortens the push-play
            // wait to 0.5 s.
            if (pressAny && logoTransitionDelay <= 3.75f)
            {
                logoTransitionDelay = 0f;
                LogoVideo.time = 4.0d;
                LogoVideo.gameObject.SetActive(false);
                skippedIntro = true;
                pushDelay = 0.5f;
                PlaySFX(sfxSkipIntro, 1f, 1f, 0f);
                fastIntro = true;
            }
            if (logoTransitionDelay <= 0f)
            {
                GameInfo.gamemaster.music.PlayMusicA(ostMenu, 0f, true);
                animLogo.enabled = true;
                // After a skip the logo animation is placed at its end (normalized time 1).
                // Without a skip it plays from the start.
                if (fastIntro)
                {
                    animLogo.Play("logoDemoTransition", 0, 1f);
                }
                else
                {
                    animLogo.Play("logoDemoTransition", 0, 0f);
                }
            }
        }
        else
        {
            logoTransitionDelay -= Time.deltaTime;
        }
        // A blink counted in frames, not seconds: from 30, the label toggles on and off each frame
        // for 29 frames, then is shown for good.
        if (clearDelay > 0)
        {
            clearDelay--;
            if (clearDelay <= 0)
            {
                BtnClearSave.EnableText(true);
            }
            else
            {
                showclear = !showclear;
                BtnClearSave.EnableText(showclear);
            }
        }
        // Once the countdown ends, the video's audio drops by 0.05 per frame and is silent after
        // 20 frames.
        if (logoTransitionDelay <= 0f)
        {
            videoVol.Step(0.05f, 0f);
            LogoVideo.SetDirectAudioVolume(0, videoVol);
        }
        if (prevLogoTransitionDelay > -1f && logoTransitionDelay <= -1f)
        {
            LogoVideo.gameObject.SetActive(false);
        }
        // StartGame and StartSurvival set flashFactor to 0, giving a white overlay at alpha 0.5 −
        // factor. It is invisible once the factor passes 0.5, which takes 10 frames at 0.05 ×
        // tstep.
        if (flashFactor < 1f)
        {
            flashFactor.Step(0.05f * tstep, 1f);
            float alpha = 0.5f - flashFactor;
            renderFlash.color = new Color(1, 1, 1, alpha);
        }
        // The intro cover fades out only after the video has ended (countdown at −1 or below) or
        // the intro was skipped. A skip fades white in 20 frames, while the normal path fades
        // black in 250 frames, about 4.2 s at 60 fps. Meanwhile the background grows from 0.8 to
        // full scale over the first three quarters of the fade.
        if (introFactor < 1f)
        {
            if (logoTransitionDelay <= -1f || skippedIntro)
            {
                if (skippedIntro)
                {
                    introFactor.Step(0.05f * tstep, 1f);
                    renderFadeIntro.color = new Color(1f, 1f, 1f, 1f - introFactor);
                }
                else
                {
                    introFactor.Step(0.004f * tstep, 1f);
                    renderFadeIntro.color = new Color(0f, 0f, 0f, 1f - introFactor);
                }
                float bgTime = introFactor.FindMidFactor(0f, 0.75f);
                bgTime = Tween.EaseOut(Tween.EaseOut(bgTime));
                float bgScale = 0.8f + 0.2f * bgTime;
                BGParent.transform.localScale = new Vector3(bgScale, bgScale, 1f);
            }
        }
        // The dark backdrop behind the menus eases to 0.65 alpha in every state except Logo and
        // Starting, where it eases back to 0.
        if (menustate != MenuState.Logo && menustate != MenuState.Starting)
        {
            fadeBack.Ease(0.05f * tstep, 0.65f);
            renderFadeCredits.color = new Color(0f, 0f, 0f, fadeBack);
        }
        else
        {
            fadeBack.Ease(0.05f * tstep, 0f);
            renderFadeCredits.color = new Color(0f, 0f, 0f, fadeBack);
        }
        var mouse = UnityEngine.InputSystem.Mouse.current;
        bool pressMouse = false;
        // While the mouse is inactive, it turns active when its screen position differs from
        // mousePos, the position stored last frame, and the highlight is dropped. Without a mouse
        // the test uses (0, −100).
        if (!mouseActive)
        {
            Vector2 pos = new Vector2(0f, -100f);
            if (mouse != null)
            {
                pos = mouse.position.ReadValue();
                pressMouse = mouse.leftButton.wasPressedThisFrame;
            }
            if (mousePos.XY() != pos)
            {
                mouseActive = true;
                currentButton = null;
            }
        }
        else if (mouse != null && menustate != MenuState.Starting)
        {
            Vector2 pos = mouse.position.ReadValue();
            Vector3 worldpos = Camera.main.ScreenToWorldPoint(pos);
            pressMouse = mouse.leftButton.wasPressedThisFrame;
            if (ButtonsCurrent != null)
            {
                // The hover box is ±4 units wide and ±0.3 units high around each button's centre
                // in world space. The first matching button that is not already highlighted gets
                // OnMouseEnter, and the search stops there.
                foreach (MenuButton b in ButtonsCurrent)
                {
                    if (worldpos.x < b.transform.position.x + 4f && worldpos.x > b.transform.position.x - 4f)
                    {
                        if (worldpos.y < b.transform.position.y + 0.3f && worldpos.y > b.transform.position.y - 0.3f)
                        {
                            if (currentButton != b)
                            {
                                b.OnMouseEnter();
                                break;
                            }
                        }
                    }
                }
            }
        }
        // Counts Insert presses. The tenth plays a sound, and the key commands below stay active
        // from then on.
        if (pressInsert)
        {
            inserts++;
            if (inserts == 10)
            {
                PlaySFX(sfxCharSelect, 1f, 1f, 0f);
            }
        }
        // With the key commands active, digits 2–9 set a checkpoint and load its scene. Comma, L,
        // U and B set unlock flags and save progress. Delete clears the secret CD pieces and saves
        // progress.
        if (inserts >= 10 && keyboard != null)
        {
            bool press2 = keyboard.digit2Key.wasPressedThisFrame;
            bool press3 = keyboard.digit3Key.wasPressedThisFrame;
            bool press4 = keyboard.digit4Key.wasPressedThisFrame;
            bool press5 = keyboard.digit5Key.wasPressedThisFrame;
            bool press6 = keyboard.digit6Key.wasPressedThisFrame;
            bool press7 = keyboard.digit7Key.wasPressedThisFrame;
            bool press8 = keyboard.digit8Key.wasPressedThisFrame;
            bool press9 = keyboard.digit9Key.wasPressedThisFrame;
            bool pressComma = keyboard.commaKey.wasPressedThisFrame;
            if (press2)
            {
                GameInfo.checkpointID = CheckPointID.Elevator;
                SceneManager.LoadScene("Level02_Elevator");
            }
            if (press3)
            {
                GameInfo.checkpointID = CheckPointID.BossVario;
                SceneManager.LoadScene("LevelBossVario");
            }
            if (press4)
            {
                GameInfo.checkpointID = CheckPointID.Assembly;
                SceneManager.LoadScene("LevelEndless");
            }
            if (press5)
            {
                GameInfo.checkpointID = CheckPointID.BossLasersharks;
                SceneManager.LoadScene("LevelEndless");
            }
            if (press6)
            {
                GameInfo.checkpointID = CheckPointID.Catacombs;
                SceneManager.LoadScene("LevelEndless");
            }
            if (press7)
            {
                GameInfo.checkpointID = CheckPointID.BossValchemist;
                SceneManager.LoadScene("LevelEndless");
            }
            if (press8)
            {
                GameInfo.checkpointID = CheckPointID.Space;
                SceneManager.LoadScene("LevelEndless");
            }
            if (press9)
            {
                GameInfo.checkpointID = CheckPointID.BossSamurai;
                SceneManager.LoadScene("LevelEndless");
            }
            if (pressComma)
            {
                ShowPrompt("SURVIVAL UNLOCKED", 3f);
                PlaySFX(sfxSkipIntro, 1f, 1f, 0f);
                GameInfo.SurvivalUnlocked = true;
                GameInfo.SaveProgress();
            }
            if (pressDelete)
            {
                ShowPrompt("SECRET CDs DELETED", 3f);
                for (int n = 0; n < GameInfo.CDPieceListSecret.GetLength(0); n++)
                {
                    GameInfo.CDPieceListSecret[n, 0] = false;
                    GameInfo.CDPieceListSecret[n, 1] = false;
                    GameInfo.CDPieceListSecret[n, 2] = false;
                    GameInfo.CDPieceListSecret[n, 3] = false;
                    GameInfo.SaveProgress();
                }
            }
            bool pressL = keyboard.lKey.wasPressedThisFrame;
            if (pressL)
            {
                ShowPrompt("STAGES UNLOCKED", 3f);
                PlaySFX(sfxSkipIntro, 1f, 1f, 0f);
                DebugAddStageFlag("level1");
                DebugAddStageFlag("level2");
                DebugAddStageFlag("level3");
                DebugAddStageFlag("level4");
                DebugAddStageFlag("level5");
                DebugAddStageFlag("bossVario");
                DebugAddStageFlag("bossLasersharks");
                DebugAddStageFlag("bossValchemist");
                DebugAddStageFlag("bossSamurai");
                GameInfo.SaveProgress();
            }
            bool pressU = keyboard.uKey.wasPressedThisFrame;
            if (pressU)
            {
                ShowPrompt("CDs UNLOCKED", 3f);
                PlaySFX(sfxSkipIntro, 1f, 1f, 0f);
                // Counters are rebuilt while every CD is filled in. nextUnlockPiece starts at 4
                // and gains 4 per CD, so it ends at 4 + 4 × N; for example, 40 with 9 entries.
                GameInfo.cdsUnlockedClassic = 0;
                GameInfo.nextUnlockPieceClassic = 4;
                for (int n = 0; n < GameInfo.CDUnlockListClassic.Length; n++)
                {
                    GameInfo.CDPieceListClassic[n, 0] = true;
                    GameInfo.CDPieceListClassic[n, 1] = true;
                    GameInfo.CDPieceListClassic[n, 2] = true;
                    GameInfo.CDPieceListClassic[n, 3] = true;

                    GameInfo.cdsUnlockedClassic++;
                    GameInfo.CDUnlockListClassic[n] = true;
                    GameInfo.nextUnlockPieceClassic += 4;
                }
                GameInfo.cdsUnlocked = 0;
                GameInfo.nextUnlockPiece = 4;
                for (int n = 0; n < GameInfo.CDUnlockList.Length; n++)
                {
                    GameInfo.CDPieceList[n, 0] = true;
                    GameInfo.CDPieceList[n, 1] = true;
                    GameInfo.CDPieceList[n, 2] = true;
                    GameInfo.CDPieceList[n, 3] = true;

                    GameInfo.cdsUnlocked++;
                    GameInfo.CDUnlockList[n] = true;
                    GameInfo.nextUnlockPiece += 4;
                }
                GameInfo.SaveProgress();
            }
            bool pressB = keyboard.bKey.wasPressedThisFrame;
            if (pressB)
            {
                ShowPrompt("STONE UNLOCKED", 3f);
                PlaySFX(sfxSkipIntro, 1f, 1f, 0f);
                GameInfo.UnlockStone = true;
                GameInfo.SaveProgress();
            }
        }
        // Escape activates the first back button in the current list, as if it were highlighted
        // and confirmed. There is no effect while a game is starting or when the list has no back
        // button.
        if (pressEscape && ButtonsCurrent != null)
        {
            if (menustate != MenuState.Starting)
            {
                for (int i = 0; i < ButtonsCurrent.Count; i++)
                {
                    if (ButtonsCurrent[i].IsBackButton)
                    {
                        btnIndex = i;
                        ActivateButton();
                        break;
                    }
                }
            }
        }
        // Until the video has passed −1 on the countdown, menu input is not handled unless the
        // intro was skipped.
        if (logoTransitionDelay > -1f && !skippedIntro)
        {
            return;
        }
        // After pushDelay the push-play text fades in as pushAlpha grows by 0.0075 × tstep,
        // reaching 1 after about 133 frames (2.2 s at 60 fps). Any button, touch or click then
        // opens the main menu.
        if (menustate == MenuState.Logo)
        {
            pushDelay -= Time.deltaTime;
            if (pushDelay <= 0f)
            {
                pushAlpha += 0.0075f * tstep;
                txtPush.color = new Color(1, 1, 1, Tween.EaseInOut(pushAlpha));
                if (pressAny | touchp | pressMouse)
                {
                    ParentMain.SetActive(true);
                    GotoMain();
                    txtPush.gameObject.SetActive(false);
                }
            }
        }
        // Counts startDelay down in real seconds. Over its last second the black fade rises from 0
        // to full. At zero, survival loads its own scene, a chosen stage loads sceneToStart, and
        // anything else loads the intro movie.
        if (menustate == MenuState.Starting)
        {
            if (startDelay > 0f)
            {
                startDelay.Step(Time.deltaTime, 0f);
            }
            if (startDelay <= 1f)
            {
                float fadeAlpha = 1f - startDelay.FindMidFactor(0f, 1f);
                renderFade.color = new Color(0, 0, 0, fadeAlpha);
            }
            if (startDelay <= 0f)
            {
                if (GameInfo.gameplaymode == GamePlayMode.Survival)
                {
                    SceneManager.LoadScene("Level_Survival");
                }
                else if (sceneToStart != "")
                {
                    SceneManager.LoadScene(sceneToStart);
                }
                else
                {
                    SceneManager.LoadScene("MovieIntro");
                }
            }
        }
        else
        {
            // The mouse position is stored each frame, so the movement check above can compare
            // against it next frame.
            bool pressMouse2 = false;
            bool holdMouse = false;
            mousePos = new Vector3(0f, -100f);
            if (mouse != null)
            {
                pressMouse2 = mouse.leftButton.wasPressedThisFrame;
                holdMouse = mouse.leftButton.isPressed;
                mousePos = mouse.position.ReadValue();
            }
            mousePosWorld = Camera.main.ScreenToWorldPoint(mousePos);

            // Any directional press hands control back to keyboard or gamepad.
            if (pressNavDown || pressNavUp || pressNavLeft || pressNavRight)
            {
                mouseActive = false;
            }
            if (mouseActive)
            {
                stageHover = null;
            }
            if (menustate == MenuState.StageSelect)
            {

                // With the mouse, every portrait checks hover at the pointer. A click acts only
                // when a stage is hovered, and ClickStage then either selects it or starts it.
                if (mouseActive)
                {
                    for (int i = 0; i < stagePortraits.Length; i++)
                    {
                        stagePortraits[i].CheckHover(mousePosWorld);
                    }
                    if (stageHover != null)
                    {
                        if (pressMouse)
                        {
                            stageHover.Click();
                        }
                    }
                }
                // While a button below the strip is highlighted, up or down leaves it and returns
                // to the selected stage, re-centring the strip.
                if (currentButton != null)
                {
                    if (pressNavUp || pressNavDown)
                    {
                        currentButton.Deselect();
                        currentButton = null;
                        ButtonBackground.enabled = false;
                        PlaySFX(sfxDown, 1f, 1f, 0f);
                        stageOffsetTarget = -9f * stageIndex;
                        for (int k = 0; k < stagePortraits.Length; k++)
                        {
                            stagePortraits[k].SetSelect(false);
                        }
                        stagePortraits[stageIndex].SetSelect(true);
                        HoverStage(stagePortraits[stageIndex]);
                    }
                }
                else
                {
                    // Left and right stop at the ends without wrapping. For example, index 0
                    // ignores left, and the last index ignores right.
                    if (pressNavLeft)
                    {
                        if (stageIndex > 0)
                        {
                            stageIndex--;
                            GameInfo.selectedStageIndex = stageIndex;
                            PlaySFX(sfxDown, 1f, 1f, 0f);
                            stageOffsetTarget = -9f * stageIndex;
                            for (int k = 0; k < stagePortraits.Length; k++)
                            {
                                stagePortraits[k].SetSelect(false);
                            }
                            stagePortraits[stageIndex].SetSelect(true);
                            HoverStage(stagePortraits[stageIndex]);
                        }
                    }
                    if (pressNavRight)
                    {
                        if (stageIndex < stagePortraits.Length - 1)
                        {
                            stageIndex++;
                            GameInfo.selectedStageIndex = stageIndex;
                            PlaySFX(sfxUp, 1f, 1f, 0f);
                            stageOffsetTarget = -9f * stageIndex;
                            for (int k = 0; k < stagePortraits.Length; k++)
                            {
                                stagePortraits[k].SetSelect(false);
                            }
                            stagePortraits[stageIndex].SetSelect(true);
                            HoverStage(stagePortraits[stageIndex]);
                        }
                    }
                    if (pressConfirm)
                    {
                        ClickStage(stagePortraits[stageIndex]);
                    }
                    // Up or down from the strip highlights button 0 of ButtonsStageSelect and
                    // clears the stage hover.
                    if (pressNavUp || pressNavDown)
                    {
                        for (int k = 0; k < stagePortraits.Length; k++)
                        {
                            stagePortraits[k].SetHover(false);
                        }
                        stageHover = null;
                        SelectButton(0);
                        PlaySFX(sfxDown, 1f, 1f, 0f);
                    }
                }
            }
            else if (menustate == MenuState.CharacterSelect)
            {
                // Same layout as stage select but for characters. Left/right move charIndex
                // without wrapping, confirm calls ClickCharacter, and up or down switches between
                // the portrait row and button 0.
                if (mouseActive)
                {
                    for (int i = 0; i < charPortraits.Length; i++)
                    {
                        charPortraits[i].CheckHover(mousePosWorld);
                    }
                    if (charHover != null)
                    {
                        if (pressMouse)
                        {
                            charHover.Click();
                        }
                    }
                }
                if (currentButton != null)
                {
                    if (pressNavUp || pressNavDown)
                    {
                        currentButton.Deselect();
                        currentButton = null;
                        ButtonBackground.enabled = false;
                        PlaySFX(sfxDown, 1f, 1f, 0f);
                        HoverChar(charPortraits[charIndex]);
                    }
                }
                else
                {
                    if (pressNavLeft)
                    {
                        if (charIndex > 0)
                        {
                            charIndex--;
                            PlaySFX(sfxDown, 1f, 1f, 0f);
                            HoverChar(charPortraits[charIndex]);
                        }
                    }
                    if (pressNavRight)
                    {
                        if (charIndex < charPortraits.Length - 1)
                        {
                            charIndex++;
                            PlaySFX(sfxUp, 1f, 1f, 0f);
                            HoverChar(charPortraits[charIndex]);
                        }
                    }
                    if (pressConfirm)
                    {
                        ClickCharacter(charPortraits[charIndex]);
                    }
                    if (pressNavUp || pressNavDown)
                    {
                        for (int i = 0; i < charPortraits.Length; i++)
                        {
                            charPortraits[i].SetHover(false);
                        }
                        charHover = null;
                        SelectButton(0);
                        PlaySFX(sfxDown, 1f, 1f, 0f);
                    }
                }
            }
            else
            {
                // Generic lists wrap. With four buttons, down from index 3 goes to 0 and up from 0
                // goes to 3. The highlight is redrawn only when the index changed.
                int prev = btnIndex;
                if (ButtonsCurrent != null && inputDelay <= 0f)
                {
                    if (pressNavDown)
                    {
                        btnIndex++;
                        if (btnIndex >= ButtonsCurrent.Count)
                        {
                            btnIndex = 0;
                        }
                        PlaySFX(sfxDown, 1f, 1f, 0f);
                    }
                    if (pressNavUp)
                    {
                        btnIndex--;
                        if (btnIndex < 0)
                        {
                            btnIndex = ButtonsCurrent.Count - 1;
                        }
                        PlaySFX(sfxUp, 1f, 1f, 0f);
                    }
                }
                if (prev != btnIndex)
                {
                    SelectButton(btnIndex);
                }
            }
            // Actions need a highlighted button and an expired inputDelay. In mouse mode a click
            // or confirm activates it; in keyboard or gamepad mode confirm activates it and
            // left/right adjust values. Holding in either mode calls HoldButton every frame.
            if (currentButton != null && inputDelay <= 0f)
            {
                if (mouseActive)
                {
                    if (pressMouse2 || pressConfirm)
                    {
                        ActivateButton();
                    }
                    if (holdMouse || holdConfirm)
                    {
                        HoldButton();
                    }
                }
                else
                {
                    if (pressConfirm)
                    {
                        ActivateButton();
                    }
                    if (holdConfirm)
                    {
                        HoldButton();
                    }
                    if (pressNavRight)
                    {
                        ButtonRightAction();
                    }
                    if (pressNavLeft)
                    {
                        ButtonLeftAction();
                    }
                }
            }
            UpdateMenu();
            // The demo logo stays at x = 0 until the menu slides past −20, then moves with it. For
            // example, ParentMaster at −40 puts the logo at −20.
            Vector3 logoPos = logoDemo.transform.position;
            if (ParentMaster.transform.position.x < -20f)
            {
                logoDemo.transform.position = new Vector3(ParentMaster.transform.position.x + 20f, logoPos.y, logoPos.z);
            }
            else
            {
                logoDemo.transform.position = new Vector3(0f, logoPos.y, logoPos.z);
            }
            if (menustate == MenuState.StageSelect)
            {
                // The strip eases toward its target by 0.1 × tstep each frame and is written to
                // the portrait parent.
                stageOffset.Ease(0.1f * tstep, stageOffsetTarget);
                StagePortraitParent.transform.localPosition = new Vector3(stageOffset, 0f);
            }
            // The side markers and background frame the stage title only when the hovered stage is
            // also the selected one. Otherwise they frame the highlighted button at ± its text
            // width, or are moved off-screen.
            if (menustate == MenuState.StageSelect && stageHover != null)
            {
                if (stageHover.index == stageIndex)
                {
                    float w = stageHover.GetTextWidth();
                    Vector2 pos = stageHover.GetTitlePos();

                    toddleL.transform.position = new Vector3(pos.x - w, pos.y, 0f);
                    toddleR.transform.position = new Vector3(pos.x + w, pos.y, 0f);
                    ButtonBackground.enabled = true;
                    ButtonBackground.transform.position = pos;
                }
                else
                {
                    toddleL.transform.position = new Vector3(0, -100f, 0);
                    toddleR.transform.position = new Vector3(0, -100f, 0);
                    ButtonBackground.enabled = false;
                }
            }
            else if (currentButton != null)
            {
                float w = currentButton.GetTextWidth();
                Vector3 pos = currentButton.transform.position;
                toddleL.transform.position = new Vector3(pos.x - w, pos.y, pos.z);
                toddleR.transform.position = new Vector3(pos.x + w, pos.y, pos.z);
                ButtonBackground.enabled = true;

                ButtonBackground.transform.position = currentButton.transform.position;
            }
            else
            {
                toddleL.transform.position = new Vector3(0, -100f, 0);
                toddleR.transform.position = new Vector3(0, -100f, 0);
                ButtonBackground.enabled = false;
            }
            // The background drifts on two slowly rising phases with slightly random speeds.
            // Offsets are 0.06 − 0.12 × eased x and 0.03 − 0.06 × eased y around the rest
            // position, so an eased value from 0 to 1 sweeps x from +0.06 to −0.06.
            if (menustate != MenuState.Starting)
            {
                xFactorBG += (0.002f + NumExtensions.Random(0.001f)) * tstep;
                yFactorBG += (0.001f + NumExtensions.Random(0.001f)) * tstep;
                float x = 0.06f - 0.12f * Tween.EaseInOut(xFactorBG);
                float y = 0.03f - 0.06f * Tween.EaseInOut(yFactorBG);
                BG.transform.localPosition = bgPos + new Vector2(x, y);
            }
        }
    }
    public void UnselectCharacters()
    {
        charHover = null;
        for (int i = 0; i < charPortraits.Length; i++)
        {
            charPortraits[i].SetHover(false);
        }
    }
    /// <summary>
    /// A click on a stage other than the selected one only selects it and scrolls the strip, with a
    /// higher or lower sound depending on direction. A click on the selected unlocked stage sets
    /// the scene and checkpoint, then starts the game. startDelay is cut to 1 afterwards, so the
    /// fade begins at once instead of after StartGame's 3 s.
    /// </summary>
    public void ClickStage(StagePortrait stage)
    {
        if (stageIndex == stage.index)
        {
            if (!stage.isLocked)
            {
                // In time attack, the portrait whose stageIndex is 9 runs all stages
                // (TimeAttackAll). Any other portrait puts its title in the rich-presence text.
                if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
                {
                    if (stage.stageIndex == 9)
                    {
                        GameInfo.TimeAttackAll = true;
                        GameInfo.gamemaster.steamScript.SetRichPresence("steam_display", "#timeattack");
                    }
                    else
                    {
                        GameInfo.gamemaster.steamScript.SetRichPresence("stage", stage.GetTitle());
                        GameInfo.gamemaster.steamScript.SetRichPresence("steam_display", "#timeattackWithStage");
                    }
                }
                sceneToStart = stage.stageGoto;
                GameInfo.checkpointID = stage.checkpointID;
                GameInfo.comingFromStageSelect = true;
                stage.Enter();
                StartGame();
                startDelay = 1f;
            }
        }
        else
        {
            int prev = stageIndex;
            stageIndex = stage.index;
            GameInfo.selectedStageIndex = stageIndex;
            stageOffsetTarget = -9f * stageIndex;
            if (stageIndex > prev)
                PlaySFX(sfxUp, 1f, 1f, 0);
            else
                PlaySFX(sfxDown, 1f, 1f, 0f);
            for (int k = 0; k < stagePortraits.Length; k++)
            {
                stagePortraits[k].SetSelect(false);
            }
            stagePortraits[stageIndex].SetSelect(true);
        }
    }
    /// <summary>
    /// Moves the hover mark to one stage and drops any highlighted button, so left/right and
    /// confirm act on the strip.
    /// </summary>
    public void HoverStage(StagePortrait stage)
    {
        foreach (StagePortrait s in stagePortraits)
        {
            s.SetHover(false);
        }
        stage.SetHover(true);
        stageHover = stage;
        if (currentButton != null)
        {
            currentButton.Deselect();
            currentButton = null;
            ButtonBackground.enabled = false;
        }
    }
    /// <summary>
    /// Re-hovering the same portrait does nothing. Otherwise a sound is pitched by character, 1 +
    /// 0.1 × charId (charId 2 gives 1.2), and the highlight moves from any button onto the
    /// portrait.
    /// </summary>
    public void HoverChar(CharacterPortrait character)
    {
        if (character != charHover)
        {
            PlaySFX(sfxCharNav, 1f, 1f + (character.charId * 0.1f), 0);
            foreach (CharacterPortrait s in charPortraits)
            {
                s.SetHover(false);
            }
            character.SetHover(true);
            charHover = character;
            if (currentButton != null)
            {
                currentButton.Deselect();
                currentButton = null;
                ButtonBackground.enabled = false;
            }
        }
    }
    /// <summary>
    /// Switches to the Starting state with a 3 s countdown, plays the start jingle and hides the
    /// menus. Easy gets 5 lives and power 1, Normal 3 and 1, Hardcore 3 and 0. Other modes keep 3
    /// lives and the current power. Each difficulty also picks a classic or remix leaderboard.
    /// </summary>
    void StartGame()
    {
        txtTooltip.gameObject.SetActive(false);
        startDelay = 3f;
        menustate = MenuState.Starting;
        flashFactor = 0f;
        GameInfo.songIndex = 0;
        GameInfo.gamemaster.music.StopMusic(true);
        GameInfo.gamemaster.music.PlayMusicB(sfxPressPlay, 0f, false);
        GameInfo.CurrentLives = 3;
        if (GameInfo.gameplaymode == GamePlayMode.Easy)
        {
            GameInfo.CurrentPower = 1f;
            GameInfo.CurrentLives = 5;
            if (GameInfo.isClassic)
            {
                GameInfo.gamemaster.SetCurrentLeaderboard("EasyClassic", "Easy - Classic");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#classicEasy");
            }
            else
            {
                GameInfo.gamemaster.SetCurrentLeaderboard("EasyIII", "Easy - REMIX");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#remixEasy");
            }
        }
        if (GameInfo.gameplaymode == GamePlayMode.Normal)
        {
            GameInfo.CurrentPower = 1f;
            GameInfo.CurrentLives = 3;
            if (GameInfo.isClassic)
            {
                GameInfo.gamemaster.SetCurrentLeaderboard("NormalClassic", "Normal - Classic");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#classicNormal");
            }
            else
            {
                GameInfo.gamemaster.SetCurrentLeaderboard("NormalIII", "Normal - REMIX");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#remixNormal");
            }
        }
        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
        {
            GameInfo.CurrentPower = 0f;
            GameInfo.CurrentLives = 3;
            if (GameInfo.isClassic)
            {
                GameInfo.gamemaster.SetCurrentLeaderboard("HardcoreClassic", "Hardcore - Classic");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#classicHard");
            }
            else
            {
                GameInfo.gamemaster.SetCurrentLeaderboard("HardcoreIII", "Hardcore - REMIX");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#remixHard");
            }
        }
        logoDemo.SetActive(false);
        ParentMainMenu.SetActive(false);
        if (ParentStageSelect != null)
        {
            ParentStageSelect.SetActive(false);
        }
    }
    /// <summary>
    /// Refused while a leaderboard is still loading: the spinner grows to twice its size, the
    /// button shows its fail effect and the locked sound plays. Otherwise the Starting state begins
    /// with 3 lives and no power, and the run's leaderboard and rich presence are set.
    /// </summary>
    void StartSurvival(SurvivalType survivalType)
    {
        if (isLoadingLeaderboard)
        {
            loadPressFactor = 2f;
            if (currentButton != null)
            {
                currentButton.Fail();
            }
            PlaySFX(sfxLocked);
            return;
        }
        txtTooltip.gameObject.SetActive(false);
        startDelay = 3f;
        menustate = MenuState.Starting;
        flashFactor = 0f;
        GameInfo.gamemaster.music.StopMusic(true);
        GameInfo.gamemaster.music.PlayMusicB(sfxPressPlay, 0f, false);
        GameInfo.CurrentLives = 3;
        GameInfo.gameplaymode = GamePlayMode.Survival;
        GameInfo.survivalType = survivalType;
        GameInfo.CurrentPower = 0f;
        if (GameInfo.isClassic)
        {
            if (survivalType == SurvivalType.Random)
            {
                string leaderboardName = "SurvivalClassic";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - Classic Randomized");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalRandom");
            }
            if (survivalType == SurvivalType.Daily)
            {
                // Event leaderboard ids combine a mode prefix with the current day, week or month
                // count from steamScript. For example, with days = 123 the classic daily id is
                // "DailyClassic123" and the remix id is "Daily123III". The Load*SurvivalScores
                // methods build the same ids.
                string leaderboardName = "DailyClassic" + GameInfo.gamemaster.steamScript.days;
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - Classic Daily");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalDaily");
            }
            if (survivalType == SurvivalType.Weekly)
            {
                string leaderboardName = "WeeklyClassic" + GameInfo.gamemaster.steamScript.weeks;
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - Classic Weekly");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalWeekly");
            }
            if (survivalType == SurvivalType.Monthly)
            {
                string leaderboardName = "MonthlyClassic" + GameInfo.gamemaster.steamScript.months;
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - Classic Monthly");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalMonthly");
            }
            if (survivalType == SurvivalType.Special)
            {
                string leaderboardName = "specialEvent";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, GameInfo.SpecialEventName);
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalSpecial");
            }
        }
        else
        {
            if (survivalType == SurvivalType.Random)
            {
                string leaderboardName = "SurvivalIII";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - REMIX Randomized");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalRandom");
            }
            if (survivalType == SurvivalType.Daily)
            {
                string leaderboardName = "Daily" + GameInfo.gamemaster.steamScript.days + "III";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - REMIX Daily");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalDaily");
            }
            if (survivalType == SurvivalType.Weekly)
            {
                string leaderboardName = "Weekly" + GameInfo.gamemaster.steamScript.weeks + "III";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - REMIX Weekly");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalWeekly");
            }
            if (survivalType == SurvivalType.Monthly)
            {
                string leaderboardName = "Monthly" + GameInfo.gamemaster.steamScript.months + "III";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - REMIX Monthly");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalMonthly");
            }
            if (survivalType == SurvivalType.Special)
            {
                string leaderboardName = "specialEvent";
                GameInfo.gamemaster.SetCurrentLeaderboard(leaderboardName, "SURVIVAL - SPECIAL EVENT");
                GameInfo.gamemaster.SetRichPresence("steam_display", "#survivalSpecial");
            }
        }
        logoDemo.SetActive(false);
        ParentMainMenu.SetActive(false);
    }
    /// <summary>
    /// Advances the panel slide once menuMoveDelay has run out. The position eases out from
    /// menuPosPrev to menuPosTarget over 10 frames at 60 fps (0.1 × tstep per frame). Queued panels
    /// are hidden only on the frame the slide completes.
    /// </summary>
    void UpdateMenu()
    {
        if (menuMoveDelay > 0f)
        {
            menuMoveDelay -= Time.unscaledDeltaTime;
            return;
        }
        if (menuFactor < 1f)
        {
            menuFactor.Step(0.1f * tstep, 1f);
            menuPos = menuPosPrev + (menuPosTarget - menuPosPrev) * Tween.EaseOut(menuFactor);
            ParentMaster.transform.position = menuPos;
            if (menuFactor >= 1f)
            {
                foreach (GameObject g in ParentsToDeactivate)
                {
                    g.SetActive(false);
                }
                ParentsToDeactivate.Clear();
            }
        }
    }
    /// <summary>
    /// Highlights one button of the current list and makes it currentButton, moving the background
    /// and tooltip to it. ButtonsCurrent must be set and index in range. Nothing changes while a
    /// game is starting.
    /// </summary>
    public void SelectButton(int index)
    {
        if (menustate == MenuState.Starting)
            return;
        {
            foreach (MenuButton b in ButtonsCurrent)
            {
                b.Deselect();
            }
            ButtonsCurrent[index].Select();
            ButtonBackground.enabled = true;
            ButtonBackground.transform.position = ButtonsCurrent[index].transform.position;
            currentButton = ButtonsCurrent[index];
            btnIndex = index;
            txtTooltip.text = currentButton.tooltip;
        }
    }
    void DeselectButtons()
    {
        if (ButtonsCurrent == null)
            return;
        {
            foreach (MenuButton b in ButtonsCurrent)
            {
                b.Deselect();
            }
        }
    }
    /// <summary>
    /// Maps a hovered button to its slot through buttonindex, which SetButtonsCurrent assigned, and
    /// plays a sound only when the highlight actually changes.
    /// </summary>
    public void MouseEnter(MenuButton btn)
    {
        if (currentButton != btn)
        {
            PlaySFX(sfxUp, 1f, 1f, 0);
            SelectButton(btn.buttonindex);
        }
    }
    /// <summary>
    /// Leaving the highlighted button clears the highlight. Leaving any other button changes
    /// nothing.
    /// </summary>
    public void MouseExit(MenuButton btn)
    {
        if (currentButton == btn)
        {
            currentButton.Deselect();
            currentButton = null;
            ButtonBackground.enabled = false;
        }
    }
    /// <summary>
    /// Two sources are used so that navigation sounds on srcSFX do not cut off enter and back
    /// sounds on srcSFXB. Each call replaces the clip on its source and restarts it.
    /// </summary>
    void PlaySFX(AudioClip clip, float vol = 1f, float pitch = 1f, float pan = 0f)
    {
        srcSFX.clip = clip;
        srcSFX.volume = vol;
        srcSFX.pitch = pitch;
        srcSFX.panStereo = pan;
        srcSFX.Play();
    }
    void PlaySFXB(AudioClip clip, float vol = 1f, float pitch = 1f, float pan = 0f)
    {
        srcSFXB.clip = clip;
        srcSFXB.volume = vol;
        srcSFXB.pitch = pitch;
        srcSFXB.panStereo = pan;
        srcSFXB.Play();
    }
    /// <summary>
    /// Renumbers the list so each button's buttonindex equals its position. MouseEnter relies on
    /// this to map a hovered button back to btnIndex.
    /// </summary>
    void SetButtonsCurrent(List<MenuButton> btns)
    {
        ButtonsCurrent = btns;
        for (int i = 0; i < ButtonsCurrent.Count; i++)
        {
            ButtonsCurrent[i].buttonindex = i;
        }
    }
    /// <summary>
    /// Registers every file in the MP3 folder beside the game's data folder as a custom song, named
    /// without its last four characters; for example, "song.mp3" becomes "song".
    /// </summary>
    void GetMP3FilesOverview()
    {
        GameInfo.gamemaster.music.customSongs.Clear();
        DirectoryInfo dir = new DirectoryInfo(Application.dataPath + "/../MP3/");
        foreach (FileInfo file in dir.GetFiles())
        {
            string name = file.Name;
            CustomSong song = new CustomSong(-1, name.Remove(name.Length - 4), file.Name);
            GameInfo.gamemaster.music.customSongs.Add(song);
        }
    }
    void PrepCustomSongs()
    {
        Debug.Log("Loading Custom Songs");
        GameInfo.gamemaster.music.customSongs.Clear();
        GetMP3FilesOverview();
    }

    #region CONNECTIVITY

    /// <summary>
    /// Opens a fixed external web page in the system browser. GotoDiscord does the same for a
    /// second link; both are wired to clickables in Start.
    /// </summary>
    void GotoClassic()
    {
        Application.OpenURL("https://store.steampowered.com/news/app/APP_ID?emclan=CLAN_ID&emgid=EVENT_ID");
    }
    void GotoDiscord()
    {
        Application.OpenURL("https://discord.gg/examplegame");
    }
    /// <summary>
    /// Clears the highlight completely and parks the button background off-screen at y = −100.
    /// </summary>
    public void UnselectButtons()
    {
        DeselectButtons();
        currentButton = null;
        ButtonBackground.transform.position = new Vector3(0f, -100f, 0f);
        ButtonBackground.enabled = false;
    }
    /// <summary>
    /// Starts a survival score load. Clearing leaderboardFilled makes Update wait for new data
    /// rather than show the last board. The rows are blanked, and the loading flag makes
    /// StartSurvival refuse to start until the board arrives.
    /// </summary>
    public void LoadSurvivalScores()
    {
        WaitForSurvivalScores = true;
        GameInfo.gamemaster.steamScript.leaderboardFilled = false;
        ResetSurvivalScores();
        isLoadingLeaderboard = true;
        txtLoading.gameObject.SetActive(true);
        renderLoading.gameObject.SetActive(true);
    }
    /// <summary>
    /// Does nothing offline or while a game is starting. It blanks the end and entry texts, which
    /// UpdateEventTime and the fill step in Update write again, and queues the daily board through
    /// SetLeaderboardToLoad with its half-second delay.
    /// </summary>
    public void LoadDailySurvivalScores()
    {
        if (!GameInfo.isOnline)
            return;
        if (menustate == MenuState.Starting)
            return;
        LoadSurvivalScores();
        eventEndType = EventEndType.Daily;
        txtEventEnd.SetText("");
        txtEntries.SetText("");
        string leaderboardName;
        if (GameInfo.isClassic)
        {
            leaderboardName = "DailyClassic" + GameInfo.gamemaster.steamScript.days.ToString();
            SetLeaderboardToLoad(leaderboardName, "SURVIVAL - Classic Daily", 0);
            return;
        }
        leaderboardName = "Daily" + (GameInfo.gamemaster.steamScript.days.ToString() + "III");
        SetLeaderboardToLoad(leaderboardName, "SURVIVAL - REMIX Daily", 0);
    }
    public void LoadWeeklySurvivalScores()
    {
        if (!GameInfo.isOnline)
            return;
        if (menustate == MenuState.Starting)
            return;
        LoadSurvivalScores();
        eventEndType = EventEndType.Weekly;
        txtEventEnd.SetText("");
        txtEntries.SetText("");
        string leaderboardName;
        if (GameInfo.isClassic)
        {
            leaderboardName = "WeeklyClassic" + GameInfo.gamemaster.steamScript.weeks.ToString();
            SetLeaderboardToLoad(leaderboardName, "SURVIVAL - Classic Weekly", 0);
            return;
        }
        leaderboardName = "Weekly" + (GameInfo.gamemaster.steamScript.weeks.ToString() + "III");
        SetLeaderboardToLoad(leaderboardName, "SURVIVAL - REMIX Weekly", 0);
    }
    public void LoadMonthlySurvivalScores()
    {

        if (!GameInfo.isOnline)
            return;
        if (menustate == MenuState.Starting)
            return;
        LoadSurvivalScores();
        eventEndType = EventEndType.Monthly;
        txtEventEnd.SetText("");
        txtEntries.SetText("");
        string leaderboardName;
        if (GameInfo.isClassic)
        {
            leaderboardName = "MonthlyClassic" + GameInfo.gamemaster.steamScript.months.ToString();
            SetLeaderboardToLoad(leaderboardName, "SURVIVAL - Classic Monthly", 0);
            return;
        }
        leaderboardName = "Monthly" + (GameInfo.gamemaster.steamScript.months.ToString() + "III");
        SetLeaderboardToLoad(leaderboardName, "SURVIVAL - REMIX Monthly", 0);
    }
    /// <summary>
    /// Same flow as the daily loader for the randomized board. There is no countdown for this type.
    /// </summary>
    public void LoadRandomizedSurvivalScores()
    {
        if (!GameInfo.isOnline)
            return;
        if (menustate == MenuState.Starting)
            return;
        eventEndType = EventEndType.Randomized;
        txtEventEnd.SetText("");
        txtEntries.SetText("");
        LoadSurvivalScores();
        if (GameInfo.isClassic)
        {
            SetLeaderboardToLoad("SurvivalClassic", "SURVIVAL - Classic Randomized", 0);
            return;
        }
        SetLeaderboardToLoad("SurvivalIII", "SURVIVAL - REMIX Randomized", 0);
    }
    /// <summary>
    /// Reads the special event's entries that steamScript already holds instead of sending a
    /// request. Clearing WaitForSurvivalScores and the loading flag lets the spinner hide at once
    /// and stops Update from refilling these rows from another board. The rows are filled only if
    /// specialFilled is set.
    /// </summary>
    public void LoadSpecialSurvivalScores()
    {
        if (!GameInfo.isOnline)
            return;
        WaitForSurvivalScores = false;
        ResetSurvivalScores();
        eventEndType = EventEndType.Special;
        txtEventEnd.SetText("");
        leaderboardIDToLoad = "specialEvent";
        leaderboardNameToLoad = GameInfo.SpecialEventName;
        txtLeaderboardSurvialHeader.SetText(GameInfo.SpecialEventName);
        txtLeaderboardSurvialHeaderDetailed.SetText(GameInfo.SpecialEventName);
        isLoadingLeaderboard = false;
        txtLoading.gameObject.SetActive(false);
        renderLoading.gameObject.SetActive(false);
        txtEntries.SetText("# of entries: " + GameInfo.gamemaster.steamScript.specialEntriesCount);
        txtEntriesDetailed.SetText("# of entries: " + GameInfo.gamemaster.steamScript.specialEntriesCount);
        UpdateEventTime();
        if (GameInfo.gamemaster.steamScript.specialFilled)
        {
            SteamScript steamScript = GameInfo.gamemaster.steamScript;
            for (int j = 0; j < survivalLeaderNames.Length; j++)
            {
                survivalLeaderNames[j].SetText(steamScript.entriesSpecial[j].name);
                stringBuilder.Clear();
                stringBuilder.Append("<mspace=0.4em>");
                stringBuilder.Append(steamScript.entriesSpecial[j].score);
                stringBuilder.Append("</mspace>");
                survivalLeaderScores[j].SetText(stringBuilder.ToString());
                SetEntryDetailed(j, steamScript.entriesSpecial[j]);
            }
        }
    }
    /// <summary>
    /// Sets the half-second delay and the board to request, and shows the board's display name in
    /// both headers straight away. categoryID is not read.
    /// </summary>
    void SetLeaderboardToLoad(string id, string name, int categoryID = 0)
    {
        this.loadScoresDelay = 0.5f;
        this.leaderboardIDToLoad = id;
        this.leaderboardIDCheck = id;
        this.leaderboardNameToLoad = name;
        txtLeaderboardSurvialHeader.SetText(name);
        txtLeaderboardSurvialHeaderDetailed.SetText(name);
    }
    /// <summary>
    /// Shows a message that slides in, stays for delay seconds and slides out, driven by Update. A
    /// new call restarts the slide from the beginning.
    /// </summary>
    public void ShowPrompt(string txt, float delay)
    {
        txtPrompt.gameObject.SetActive(true);
        txtPrompt.SetText(txt);
        promptFactor = 0f;
        promptDelay = delay;
        showPrompt = true;
    }
    /// <summary>
    /// Adds a stage flag and its "Classic" twin if they are missing, so the stage counts as cleared
    /// in both modes without duplicate entries.
    /// </summary>
    public void DebugAddStageFlag(string stageflag)
    {
        if (!GameInfo.StageFlags.Contains(stageflag))
        {
            GameInfo.StageFlags.Add(stageflag);
        }
        if (!GameInfo.StageFlags.Contains(stageflag + "Classic"))
        {
            GameInfo.StageFlags.Add(stageflag + "Classic");
        }
    }
    /// <summary>
    /// Formats one detailed row: monospace score, character name, time as
    /// minutes:seconds:hundredths (125 s gives "02:05:00"; mm holds only the minutes part, so 3700
    /// s shows "01:40:00"), and max hits. A time or hit count of zero or less shows "---".
    /// </summary>
    public void SetEntryDetailed(int index, LeaderboardEntry entry)
    {
        string charName = GameInfo.GetCharacterName(entry.charID);
        stringBuilder.Clear();
        stringBuilder.Append("<mspace=0.4em>");
        stringBuilder.Append(entry.score);
        stringBuilder.Append("</mspace>");
        string scoreName = stringBuilder.ToString();
        string timeName = "---";
        if (entry.time > 0)
        {
            timeName = TimeSpan.FromSeconds(entry.time).ToString(@"mm\:ss\:ff");
        }
        stringBuilder.Clear();
        stringBuilder.Append("<mspace=0.4em>");
        stringBuilder.Append(timeName);
        stringBuilder.Append("</mspace>");
        string timeName2 = stringBuilder.ToString();
        string hitsName = "---";
        if (entry.maxhits > 0)
            hitsName = entry.maxhits.ToString();
        entriesDetailed[index].SetScore(entry.name, scoreName, charName, timeName2, hitsName);
    }
    public void ResetEntryDetailed(int index)
    {
        entriesDetailed[index].ResetEntry();
    }
    /// <summary>
    /// Moves the locally held current time on by one second instead of asking the server again,
    /// then writes "Ends In - …" for the active event type. %h, %m and %s are the hour, minute and
    /// second parts of the TimeSpan; daily omits days, so 5 h 3 m 9 s left shows "5h : 3m : 9s".
    /// </summary>
    void UpdateEventTime()
    {
        dateUpdateDelay = 1f;
        GameInfo.currentTime = GameInfo.currentTime.AddSeconds(1);
        if (eventEndType == EventEndType.Daily)
        {
            TimeSpan ts = GameInfo.nextDay - GameInfo.currentTime;
            string dif = string.Format("{0:%h}h : {0:%m}m : {0:%s}s", ts);
            stringBuilder.Clear();
            stringBuilder.Append("Ends In - ");
            stringBuilder.Append(dif);
            txtEventEnd.SetText(stringBuilder.ToString());
        }
        if (eventEndType == EventEndType.Weekly)
        {
            TimeSpan ts = GameInfo.nextWeek - GameInfo.currentTime;
            string dif = string.Format("{0:%d}days : {0:%h}h : {0:%m}m : {0:%s}s", ts);
            stringBuilder.Clear();
            stringBuilder.Append("Ends In - ");
            stringBuilder.Append(dif);
            txtEventEnd.SetText(stringBuilder.ToString());
        }
        if (eventEndType == EventEndType.Monthly)
        {
            TimeSpan ts = GameInfo.nextMonth - GameInfo.currentTime;
            string dif = string.Format("{0:%d} days : {0:%h}h : {0:%m}m : {0:%s}s", ts);
            stringBuilder.Clear();
            stringBuilder.Append("Ends In - ");
            stringBuilder.Append(dif);
            txtEventEnd.SetText(stringBuilder.ToString());
        }
        if (eventEndType == EventEndType.Special)
        {
            TimeSpan ts = GameInfo.nextSpecial - GameInfo.currentTime;
            string dif = string.Format("{0:%d} days : {0:%h}h : {0:%m}m : {0:%s}s", ts);
            stringBuilder.Clear();
            stringBuilder.Append("Ends In - ");
            stringBuilder.Append(dif);
            txtEventEnd.SetText(stringBuilder.ToString());
        }
    }
    /// <summary>
    /// Called while the clear-save button is held. It adds this frame's time, keeps the 0.1 s grace
    /// period from expiring and redraws the ring. At 1.5 s it hides the ring, resets it, wipes the
    /// save and blinks the label. It does nothing while the ring is hidden.
    /// </summary>
    public void HoldClear()
    {
        if (clearDiscParent.activeSelf)
        {
            holdClearDelay += Time.unscaledDeltaTime;
            clearWipeDelay = 0.1f;
            clearDisc.AngRadiansEnd = (90f - 360f * (holdClearDelay / 1.5f)) * Mathf.Deg2Rad;
            if (holdClearDelay >= 1.5f)
            {
                HideClearDisc();
                holdClearDelay = 0f;
                clearDisc.AngRadiansEnd = 90f * Mathf.Deg2Rad;
                cleartimes = 0;
                TranslationMaster translation = GameInfo.translation;
                BtnClearSave.SetText(translation.GetText("optionsClearSave", "clear3"), "", translation.GetFontPirata());
                GameInfo.ClearSave();
                clearDelay = 30;
                PlaySFX(sfxAdjustDown, 1f, 1f, 0f);
            }
        }
    }
    public void HideClearDisc()
    {
        clearDiscParent.SetActive(false);
    }
    /// <summary>
    /// Shows the ring with no progress, so each new hold starts from zero.
    /// </summary>
    public void ShowClearDisc()
    {
        clearDiscParent.SetActive(true);
        holdClearDelay = 0f;
        clearDisc.AngRadiansEnd = 90f * Mathf.Deg2Rad;
    }
    #endregion
}
