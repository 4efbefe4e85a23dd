/*
 * Builds and runs a reorderable playlist of Song objects shown inside the pause menu. The first
 * InitPlaylist call adds custom songs and unlocked secret songs to the serialized songlist and
 * snapshots that load order in songlistOriginalOrder. It then applies saved orders from
 * GameInfo.playlistInfo, adding placeholder songs for saved titles that were not loaded, and sorts
 * songlist by orderIndex. Each frame, Update reads gamepad and keyboard navigation and calls
 * CheckHover for mouse hover, clicks, song grabbing, reset, back and the scrollbar. Songs are
 * drawn from scrollY, which eases toward scrollYTarget. PlayNextSong and PlayPrevSong step
 * playingSongIndex through songlist, and ReturnToPauseMenu writes the current orders back into
 * GameInfo.playlistInfo.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.HID;

public class PlaylistMenu : MonoBehaviour
{
    [SerializeField]
    private Song PrefabSong;
    [SerializeField]
    private GameObject songlistParent;

    [SerializeField]
    private Sprite sprIconNormal;
    [SerializeField]
    private Sprite sprIconSecret;
    [SerializeField]
    private Sprite sprIconCustom;

    /// <summary>
    /// Display order of the playlist, sorted by Song.orderIndex after InitPlaylist; songIndex and
    /// playingSongIndex both index into this list.
    /// </summary>
    public List<Song> songlist;
    /// <summary>
    /// Load order captured once, on the first build. ResetOrder restores it and ReturnToPauseMenu
    /// saves it paired with the current orders; null means the playlist has not been built yet.
    /// </summary>
    private List<Song> songlistOriginalOrder;
    /// <summary>
    /// Position in songlist of the keyboard/gamepad highlight; while stepping it can briefly reach
    /// -1 or songlist.Count, which hands the highlight to the back button.
    /// </summary>
    private int songIndex;
    /// <summary>
    /// True while the highlight is on a song and false while it is on the back button; it picks
    /// which branch of Update runs and whether a click in CheckHover fires the back action.
    /// </summary>
    private bool isSonglistSelected;

    [SerializeField]
    private AudioClip sfxSongMoveUp;
    [SerializeField]
    private AudioClip sfxSongMoveDown;
    [SerializeField]
    private AudioClip sfxReset;
    [SerializeField]
    private AudioClip sfxRepeat;

    public List<Song> secretSongs;

    [SerializeField]
    private PauseMenu pausemenu;
    [SerializeField]
    private PauseMenuButton btnBack;

    [SerializeField]
    private SpriteRenderer renderHighlight;
    /// <summary>
    /// Navigation in Update runs only while this is at or below zero; it starts at zero, so input
    /// is taken from the first frame.
    /// </summary>
    float inputDelay = 0f;

    private Vector3 prevMousePos;
    /// <summary>
    /// Scale of the scrollbar grabber, eased toward 2 while the mouse is near or dragging it and
    /// toward 1 otherwise.
    /// </summary>
    float grabSize = 1f;
    /// <summary>
    /// Seconds the reset-playlist button must be held before ResetOrder fires; it is restored to
    /// 0.5 on release.
    /// </summary>
    float resetDelay = 0.5f;
    /// <summary>
    /// Largest scroll offset. InitPlaylist and ResetOrder recompute it from the song count, so the
    /// 10 set here is replaced.
    /// </summary>
    public float playlistHeight = 10f;

    /// <summary>
    /// Song under the mouse, found by the hit test in CheckHover or set by gamepad navigation.
    /// </summary>
    private Song hoversong;
    /// <summary>
    /// Song that currently owns the selection highlight; null while the back button is selected.
    /// </summary>
    private Song highlightSong;
    /// <summary>
    /// Song being dragged by its grab handle; it is released as soon as the left button is no
    /// longer held.
    /// </summary>
    private Song grabbedSong;
    private Song repeatSong;

    /// <summary>
    /// Current scroll offset applied to every song; it eases toward scrollYTarget each frame unless
    /// the scrollbar is being dragged.
    /// </summary>
    private float scrollY;
    private float scrollYTarget;
    public GameObject line;
    public GameObject grabber;
    /// <summary>
    /// True while the scrollbar grabber is held with the mouse; it suspends wheel scrolling and
    /// easing.
    /// </summary>
    private bool isGrabbed;
    private bool isHoverGrab;

    [SerializeField]
    private TextMeshPro tHeader;
    [SerializeField]
    private TextMeshPro tNowPlaying;
    [SerializeField]
    private TextMeshPro tReset;

    [SerializeField]
    private TextMeshPro tGamepadReset;
    [SerializeField]
    private TextMeshPro tGamepadRepeat;
    [SerializeField]
    private TextMeshPro tGamepadTilt;
    /// <summary>
    /// Grows by 0.01 per frame and feeds Tween.EaseInOut to fade in the "now playing" and reset
    /// prompts.
    /// </summary>
    private float displayAlpha;

    public Vector2 mousePos;

    /// <summary>
    /// Auto-repeat timers for the aim and move sticks: 0.3 seconds before the first repeat, then
    /// 0.05 seconds between repeats.
    /// </summary>
    private float tiltDelay = 0.3f;
    private float moveDelay = 0.3f;
    private Vector2 tiltVector;

    /// <summary>
    /// Frames left in the "PLAYLIST RESET" blink started by ResetOrder.
    /// </summary>
    int resetFXDelay = 0;

    public int playingSongIndex; // index for song that is playing

    private void Start()
    {
        // Resumes from the song index kept in GameInfo.
        playingSongIndex = GameInfo.songIndex;
    }

    void OnEnable()
    {
        // Passes false, so only the first enable builds the playlist and later enables keep the
        // existing list.
        InitPlaylist(false);
    }

    bool initialInit = false;
    /// <summary>
    /// Builds or rebuilds the song list and reconciles it with saved playlist data. Custom and
    /// secret songs are appended only while songlistOriginalOrder is still null, so a forced call
    /// reuses the existing songs.
    /// </summary>
    public void InitPlaylist(bool force = true)
    {
        if (!force && initialInit)
            return;
        initialInit = true;

        // Reset here; the real height is computed at the end from the final song count.
        playlistHeight = 10f;
        // Titles of every song actually present, used below to spot saved entries that have no
        // loaded song.
        List<string> LoadedSongs = new List<string>();
        if (songlistOriginalOrder == null)
        {
            // add the actual orders
            int customIndex = 23;
            if (GameInfo.gamemaster.music.customSongs != null && GameInfo.gamemaster.music.customSongs.Count > 0)
            {
                for (int i = 0; i < GameInfo.music.customSongs.Count; ++i)
                {
                    // Spawned at y -13.2 and then parented under songlistParent so they scroll
                    // with the list.
                    var cSong = Song.Instantiate(PrefabSong, new Vector3(0, -13.2f), Quaternion.identity);
                    cSong.transform.parent = songlistParent.transform;
                    var song = GameInfo.gamemaster.music.customSongs[i];
                    cSong.InitCustomSong(song.title, song.path, customIndex++, this);
                    cSong.SetIcon(sprIconCustom);
                    songlist.Add(cSong);
                }
            }
            // Secret songs are added only if unlocked, after all custom songs, so they come last
            // in the load order.
            foreach (Song song in secretSongs)
            {
                song.CheckUnlocked(false);
                if (song.unlocked)
                {
                    songlist.Add(song);
                    song.gameObject.SetActive(true);
                    song.Init();
                    song.SetIcon(sprIconSecret);
                }
            }
            songlistOriginalOrder = new List<Song>();
            songlistOriginalOrder.AddRange(songlist);
            // Each song's order is set to its load position, so the first build starts from orders
            // 0..Count-1.
            for (int i = 0; i < songlistOriginalOrder.Count; ++i)
                songlistOriginalOrder[i].SetOrder(i, true);
        }
        foreach (Song song in songlist)
        {
            song.Init();
            LoadedSongs.Add(song.title);
        }
        
        foreach (Song song in songlist)
            song.CheckUnlocked(false);
        // The first song in load order is checked with true while every other song gets false;
        // this needs at least one song in the list.
        songlistOriginalOrder[0].CheckUnlocked(true);

        // load playlist save data here
        if (GameInfo.playlistInfo != null)
        {
            for (int i = 0; i < GameInfo.playlistInfo.Length; ++i)
            {
                // A saved title with no loaded song gets a placeholder (isDummy) so the saved
                // layout keeps its slot. For example, saved entries A@0, X@1, B@2 with X not
                // loaded insert the placeholder at position 1; an order past the end appends it.
                if (!LoadedSongs.Contains(GameInfo.playlistInfo[i].songName))
                {
                    Song fakeSong = Song.Instantiate(PrefabSong, new Vector3(0, -13.2f), Quaternion.identity);
                    fakeSong.transform.parent = songlistParent.transform;
                    fakeSong.InitDummySong(GameInfo.playlistInfo[i].songName, GameInfo.playlistInfo[i].songOrder, this);
                    fakeSong.SetIcon(sprIconCustom);

                    if (GameInfo.playlistInfo[i].songOrder < songlistOriginalOrder.Count)
                        songlistOriginalOrder.Insert(GameInfo.playlistInfo[i].songOrder, fakeSong);
                    else
                        songlistOriginalOrder.Add(fakeSong);
                }
            }
            // Orders are paired by position: entry i of songlistOriginalOrder takes the saved
            // order at index i of playlistInfo, and entries beyond the saved array keep their own
            // position as order.
            for (int i = 0; i < songlistOriginalOrder.Count; ++i)
            {
                if (i < GameInfo.playlistInfo.Length)
                {
                    songlistOriginalOrder[i].SetOrder(GameInfo.playlistInfo[i].songOrder, true);
                    // UpdateScroll(0) places each song at its unscrolled position for its new
                    // order.
                    songlistOriginalOrder[i].UpdateScroll(0);
                }
                else
                {
                    songlistOriginalOrder[i].SetOrder(i, true);
                    songlistOriginalOrder[i].UpdateScroll(0);
                }
            }
            songlist.Clear();
            songlist.AddRange(songlistOriginalOrder);
            // Only songlist is sorted; songlistOriginalOrder keeps load order for ResetOrder and
            // for saving.
            songlist.Sort((x, y) => x.orderIndex.CompareTo(y.orderIndex));
        }
        else
        {
            // With no save data, an identity order (title i at order i) is written and persisted
            // at once.
            GameInfo.playlistInfo = new PlaylistInfo[songlistOriginalOrder.Count];
            for (int i = 0; i < songlistOriginalOrder.Count; ++i)
                GameInfo.playlistInfo[i] = new PlaylistInfo(songlistOriginalOrder[i].title, i);
            songlist.Clear();
            songlist.AddRange(songlistOriginalOrder);
            for (int i = 0; i < songlist.Count; i++)
                songlist[i].SetOrder(i, true);

            GameInfo.SaveProgress();
        }

        // One extra row of 0.7 units per song beyond 24. For example, 30 songs give 10.7 + 0.7 * 6
        // = 14.9; fewer than 9 songs would give a negative height.
        playlistHeight = 10.7f + 0.7f * (songlist.Count - 24);
    }

    /// <summary>
    /// Opens the playlist with the first song highlighted and the list scrolled to the top.
    /// SelectSong reads songlist[0], so the list must not be empty.
    /// </summary>
    public void EnterPlaylist()
    {
        songIndex = 0;
        scrollY = 0;
        scrollYTarget = 0;
        SelectSong();

        // While the playlist is open, the back button resumes the game rather than running its
        // previous action.
        btnBack.action = pausemenu.Resume;

        if (songlistOriginalOrder == null)
        {
            songlistOriginalOrder = new List<Song>();
            songlistOriginalOrder.AddRange(songlist);
        }

        tHeader.SetText(GameInfo.translation.GetText("playlist", "playlistHeader"));
        tHeader.font = GameInfo.translation.GetFontPirata();
        tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying"));
        tNowPlaying.font = GameInfo.translation.GetFontStandard();

        // Controller users see Xbox-style prompts plus the repeat and tilt hints; keyboard and
        // mouse users see only the reset prompt.
        if (GameInfo.UsingController)
        {
            tReset.gameObject.SetActive(true);
            tReset.SetText(GameInfo.translation.GetText("playlist", "resetXbox"));
            tReset.font = GameInfo.translation.GetFontStandard();

            tGamepadReset.gameObject.SetActive(false);
            tGamepadRepeat.gameObject.SetActive(true);
            tGamepadTilt.gameObject.SetActive(true);
            tGamepadRepeat.SetText(GameInfo.translation.GetText("playlist", "repeatXbox"));
            tGamepadRepeat.font = GameInfo.translation.GetFontStandard();
            tGamepadTilt.SetText(GameInfo.translation.GetText("playlist", "tiltMove"));
            tGamepadTilt.font = GameInfo.translation.GetFontStandard();
        }
        else
        {
            tReset.gameObject.SetActive(true);
            tReset.SetText(GameInfo.translation.GetText("playlist", "reset"));
            tReset.font = GameInfo.translation.GetFontStandard();

            tGamepadReset.gameObject.SetActive(false);
            tGamepadRepeat.gameObject.SetActive(false);
            tGamepadTilt.gameObject.SetActive(false);
        }

        btnBack.InitTranslation();
    }

    /// <summary>
    /// Handles gamepad and keyboard navigation each frame: stepping the highlight, selecting,
    /// repeating and reordering songs, and moving between the songs and the back button.
    /// </summary>
    private void Update()
    {
        InputController input = GameInfo.gamemaster.input;

        bool btnMoveUp = false;
        bool btnMoveDown = false;
        // Jump or power selects a song; the repeat button plays the highlighted song on repeat.
        bool btnSelectSong = input.btnJump.press || input.btnPower.press;
        bool btnRepeatSong = input.btnRepeat.press;

        float moveY = 0;
        float tiltY = 0;
        // Stick values inside ±0.5 reset the repeat timer. When the stick is held, the first frame
        // fires because tiltDelay is still 0.3, then nothing fires until 0.3 seconds pass, and
        // after that it fires every 0.05 seconds.
        if (input.aim.y < 0.5f && input.aim.y > -0.5f)
            tiltDelay = 0.3f;
        else
        {
            if (tiltDelay >= 0.3f)
                tiltY = input.aim.y;

            tiltDelay -= Time.unscaledDeltaTime;
            if (tiltDelay <= 0)
            {
                tiltDelay = 0.05f;
                tiltY = input.aim.y;
            }
        }

        // Same auto-repeat scheme for the move stick, which drives highlight navigation rather
        // than reordering.
        if (input.move.y < 0.5f && input.move.y > -0.5f)
            moveDelay = 0.3f;
        else
        {
            if (moveDelay >= 0.3f)
                moveY = input.move.y;

            moveDelay -= Time.unscaledDeltaTime;
            if (moveDelay <= 0)
            {
                moveDelay = 0.05f;
                moveY = input.move.y;
            }
        }
        
        // Space or Enter selects, O moves the highlighted song up and L moves it down.
        if (Keyboard.current != null)
        {
            btnSelectSong |= Keyboard.current.spaceKey.wasPressedThisFrame;
            btnSelectSong |= Keyboard.current.enterKey.wasPressedThisFrame;
            btnMoveDown = Keyboard.current.lKey.wasPressedThisFrame;
            btnMoveUp = Keyboard.current.oKey.wasPressedThisFrame;
        }

        // World-space mouse position kept in a public field; CheckHover reads its own local copy.
        if (Mouse.current != null)
        {
            mousePos = (Vector2)Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue());
        }

        displayAlpha += 0.01f;
        float alpha = 1.0f;
        alpha *= Tween.EaseInOut(displayAlpha);
        tNowPlaying.color = new Color(1, 1, 1, alpha);
        tReset.color = new Color(1, 1, 1, alpha);
        // Mouse handling runs before the navigation below, so a mouse hover can change songIndex
        // and the highlight earlier in the same frame.
        CheckHover();

        // Counts down one step per frame and toggles visibility on even counts, so the 60 frames
        // set by ResetOrder give 30 toggles; at zero the normal prompt comes back and stays
        // visible.
        if (resetFXDelay > 0)
        {
            resetFXDelay--;
            if (resetFXDelay % 2 == 0)
                tReset.enabled = !tReset.enabled;
            
            tReset.color = Color.white;
            if (resetFXDelay <= 0)
            {
                if (GameInfo.UsingController)
                    tReset.SetText(GameInfo.translation.GetText("playlist", "resetXbox"));
                else
                    tReset.SetText(GameInfo.translation.GetText("playlist", "reset"));
                tReset.enabled = true;
            }
        }

        if (isSonglistSelected)
        {
            // With no highlighted song, the highlight sprite is parked far below the view.
            if (highlightSong != null)
                renderHighlight.transform.position = highlightSong.transform.position;
            else
                renderHighlight.transform.position = new Vector3(0f, -100);

            inputDelay -= Time.fixedUnscaledDeltaTime;
            if (inputDelay <= 0)
            {
                // up / left
                if (moveY > 0.5f)
                {
                    // Steps upward past locked songs. Stepping above index 0 clears all hovers and
                    // hands the highlight to the back button.
                    while (songIndex >= 0)
                    {
                        songIndex--;
                        if (songIndex < 0)
                        {
                            foreach (Song song in songlist)
                                song.isHovered = false;
                            hoversong = null;
                            SelectBackButton();
                            break;
                        }

                        if (songlist[songIndex].unlocked)
                        {
                            // Keeps the selection four rows below the top: indices 5 to Count-4
                            // scroll to (index-4)*0.7, so index 10 gives 4.2, and indices 0 to 4
                            // scroll to 0. For the last three rows, when Count-8 is not negative,
                            // the target is (Count-8)*0.7; with 30 songs that is 15.4.
                            if (songIndex > 4 && songIndex < songlist.Count - 3)
                                scrollYTarget = (songIndex - 4) * 0.7f;
                            else if (songIndex <= 4)
                                scrollYTarget = 0;
                            else if (songIndex >= songlist.Count - 8)
                                scrollYTarget = (songlist.Count - 8) * 0.7f;

                            SelectSong();
                            foreach (Song song in songlist)
                                song.isHovered = false;
                            hoversong = highlightSong;
                            hoversong.isHovered = true;
                            break;
                        }
                    }
                }

                // down / right
                if (moveY < -0.5f)
                {
                    // Steps downward past locked songs; passing the last song moves the highlight
                    // to the back button. Going down, only the middle-range scroll rule is
                    // applied.
                    while (songIndex < songlist.Count)
                    {
                        songIndex++;
                        if (songIndex >= songlist.Count)
                        {
                            foreach (Song song in songlist)
                                song.isHovered = false;
                            hoversong = null;
                            SelectBackButton();
                            break;
                        }

                        if (songlist[songIndex].unlocked)
                        {
                            if (songIndex > 4 && songIndex < songlist.Count - 3)
                                scrollYTarget = (songIndex - 4) * 0.7f;
                            SelectSong();
                            foreach (Song song in songlist)
                                song.isHovered = false;
                            hoversong = highlightSong;
                            hoversong.isHovered = true;
                            break;
                        }
                    }
                }

                // select song
                if ((btnSelectSong) && highlightSong != null)
                {
                    // Clears every song's repeat flag before plain playback.
                    ClearRepeat(null);
                    highlightSong.ClickSong();
                    tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + highlightSong.title);
                    PlaySong(highlightSong, false);
                }
                if (btnRepeatSong && highlightSong != null)
                {
                    pausemenu.manager.sfx.PlayHUDA(sfxRepeat, 1f, 1.5f, 0);
                    // Keeps the repeat flag only on this song.
                    ClearRepeat(highlightSong);
                    highlightSong.ClickRepeatBtn();
                    tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + highlightSong.title);
                    repeatSong = highlightSong;
                    PlaySong(highlightSong, true);
                }

                // move song pos
                if (btnMoveUp || tiltY > 0.5f)
                {
                    if (highlightSong != null)
                    {
                        // MoveSongUp changes the song's own orderIndex, so songIndex is read back
                        // from it to keep the highlight on the moved song.
                        highlightSong.MoveSongUp();
                        pausemenu.manager.sfx.PlayHUDA(sfxSongMoveDown, 1f, 1f, 0);
                        songIndex = highlightSong.orderIndex;
                        SelectSong();
                        if (songIndex > 4 && songIndex < songlist.Count - 3)
                            scrollYTarget = (songIndex - 4) * 0.7f;
                        else if (songIndex <= 4)
                            scrollYTarget = 0;
                        else if (songIndex >= songlist.Count - 8)
                            scrollYTarget = (songlist.Count - 8) * 0.7f;

                        foreach (Song song in songlist)
                            song.isHovered = false;
                        hoversong = highlightSong;
                        hoversong.isHovered = true;
                    }
                }
                if ((btnMoveDown || tiltY < -0.5f) && highlightSong != null)
                {
                    highlightSong.MoveSongDown();
                    pausemenu.manager.sfx.PlayHUDA(sfxSongMoveUp, 1f, 1f, 0);
                    // The index is read back from the moved song for the same reason as in the
                    // move-up case.
                    songIndex = highlightSong.orderIndex;
                    SelectSong();
                    if (songIndex > 4 && songIndex < songlist.Count - 3)
                        scrollYTarget = (songIndex - 4) * 0.7f;

                    foreach (Song song in songlist)
                        song.isHovered = false;
                    hoversong = highlightSong;
                    hoversong.isHovered = true;
                }
            }
        }
        else
        {
            // when the back button is highlighted

            if (moveY > 0.5f)
            {
                // From the back button, moving up enters the list at the last unlocked song,
                // scrolling as in the upward step.
                songIndex = songlist.Count;
                while (songIndex > 0)
                {
                    songIndex--;
                    if (songlist[songIndex].unlocked)
                    {
                        if (songIndex > 4 && songIndex < songlist.Count - 3)
                            scrollYTarget = (songIndex - 4) * 0.7f;
                        else if (songIndex <= 4)
                            scrollYTarget = 0;
                        else if (songIndex >= songlist.Count - 8)
                            scrollYTarget = (songlist.Count - 8) * 0.7f;

                        SelectSong();
                        foreach (Song song in songlist)
                            song.isHovered = false;
                        hoversong = highlightSong;
                        hoversong.isHovered = true;
                        break;
                    }
                }
            }
            if (moveY < -0.5f)
            {
                // Moving down from the back button starts at -1 so the first increment checks
                // index 0, and scrolls to index * 0.7 for the first unlocked song found.
                songIndex = -1;
                while (songIndex < songlist.Count)
                {
                    songIndex++;
                    if (songlist[songIndex].unlocked)
                    {
                        scrollYTarget = (songIndex) * 0.7f;

                        SelectSong();
                        foreach (Song song in songlist)
                            song.isHovered = false;
                        hoversong = highlightSong;
                        hoversong.isHovered = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the selection to the back button: every song is unselected and highlightSong is
    /// cleared.
    /// </summary>
    private void SelectBackButton()
    {
        foreach (Song song in songlist)
            song.Unselect();
        renderHighlight.transform.position = btnBack.transform.position;
        isSonglistSelected = false;
        highlightSong = null;
    }
    /// <summary>
    /// Selects songlist[songIndex] alone and moves the highlight to its row; songIndex must be a
    /// valid index here.
    /// </summary>
    private void SelectSong()
    {
        isSonglistSelected = true;
        foreach (Song song in songlist)
            song.Unselect();
        songlist[songIndex].Select();
        renderHighlight.transform.position = new Vector3(0, songlist[songIndex].transform.position.y, 0);
        highlightSong = songlist[songIndex];

        
    }

    public void HoverSong(Song song)
    {
    }
    /// <summary>
    /// Hovering a pause-menu button hands control to the back-button branch of Update; leaving it
    /// gives control back to the song list.
    /// </summary>
    public void HoverButton(PauseMenuButton btn)
    {
        isSonglistSelected = false;
    }
    public void Unhover(PauseMenuButton btn)
    {
        isSonglistSelected = true;
    }

    /// <summary>
    /// Mouse-side input each frame: hold or R to reset, back or Escape to resume, hit-testing songs
    /// and their sub-zones, click actions, song grabbing, wheel scrolling and dragging the
    /// scrollbar grabber.
    /// </summary>
    public void CheckHover() // hover check for mouse
    {
        var input = GameInfo.gamemaster.input;
        bool btnBack = input.btnBack.press || input.btnStart.press;
        bool btnSelect = input.btnJump.press || input.btnPower.press;

        // resetDelay counts down only while the reset button is held and fires ResetOrder once
        // when it crosses zero. It then stays at or below zero, so holding longer does nothing
        // until release sets it back to 0.5.
        if (input.btnResetPlaylist.hold)
        {
            if (resetDelay > 0)
            {
                resetDelay -= Time.unscaledDeltaTime;
                if (resetDelay <= 0)
                {
                    ResetOrder();
                }
            }
        }
        else
            resetDelay = 0.5f;


        bool mouseDown = false;
        bool mouseNoRelease = false;
        // Without a mouse the position stays far off-screen, so no song and no grabber matches.
        Vector3 mousePos = new Vector3(0, -1000);

        float scrollWheel = 0;
        bool btnRestart = false;
        bool btnRestartSong = false;

        if (Mouse.current != null)
        {
            scrollWheel = Mouse.current.scroll.y.ReadValue();
            mouseDown = Mouse.current.leftButton.wasPressedThisFrame;
            mouseNoRelease = Mouse.current.leftButton.isPressed;
            mousePos = Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue());
        }

        if (Keyboard.current != null)
        {
            btnRestart = Keyboard.current.rKey.wasPressedThisFrame;
            btnRestartSong = Keyboard.current.escapeKey.wasPressedThisFrame;
        }
        if (btnRestart)
            ResetOrder();
        if (btnRestartSong || btnBack)
            pausemenu.Resume();

        // While the back button is selected, any mouse click or select press triggers its action
        // and skips the rest of the method.
        if ((mouseDown || btnSelect) && !isSonglistSelected) // back button
        {
            this.btnBack.action();
            return;
        }


        Song prevHoverSong = hoversong;

        // Songs are hit-tested only when the mouse moved since the last frame. The box spans 6.5
        // units left to 4.2 units right of the song and ±0.3 vertically; the first hoverable match
        // wins.
        if (prevMousePos != mousePos)
        {
            // only run check for songs if the mouse moved.
            hoversong = null;
            foreach (Song song in songlist)
            {
                Vector3 pos = song.transform.position;
                bool oksongx = mousePos.x < pos.x + 4.2f && mousePos.x > pos.x - 6.5f;
                bool oksongy = mousePos.y < pos.y + 0.3f && mousePos.y > pos.y - 0.3f;
                bool oksong = oksongx && oksongy;
                if (oksong && song.CanHover)
                {
                    hoversong = song;
                    break;
                }
            }
        }
        

        if (prevHoverSong != null && hoversong != prevHoverSong)
            prevHoverSong.isHovered = false;

        // A drag ends as soon as the left button is no longer held.
        if (grabbedSong != null && mouseNoRelease == false)
        {
            grabbedSong.ReleaseGrab();
            grabbedSong = null;
        }

        // Hover effects and clicks are ignored while a song is being dragged. Hovering an
        // unlocked, non-placeholder song also moves the keyboard highlight to it.
        if (hoversong != null && grabbedSong == null)
        {
            hoversong.isHovered = true;
            prevHoverSong = hoversong;
            if (hoversong.orderIndex != songIndex && hoversong.unlocked && hoversong.isDummy == false)
            {
                songIndex = hoversong.orderIndex;
                SelectSong();
            }

            // Horizontal zones measured from the song's position: repeat button x+3.4..x+4.2, icon
            // x-3.2..x-2.6, grab handle x-4.8..x-4.3, and anything else is the main button. For
            // example, the mouse at x+3.8 counts as the repeat button.
            Vector3 hoverPos = hoversong.transform.position;
            bool hoveringRepeatBtn = mousePos.x > hoverPos.x + 3.4f && mousePos.x < hoverPos.x + 4.2f;
            bool hoveringIcon = mousePos.x > hoverPos.x - 3.2f && mousePos.x < hoverPos.x - 2.6f;
            bool grabArea = mousePos.x < hoverPos.x - 4.3f && mousePos.x > hoverPos.x - 4.8f;
            bool hoveringButton = !hoveringRepeatBtn && !grabArea && !hoveringIcon;

            if (grabArea)
            {
                hoversong.HoverGrab();
            }
            if (hoveringIcon)
            {
                hoversong.HoverIcon();
            }
            if (hoveringRepeatBtn && hoversong.unlocked)
            {
                hoversong.HoverRepeat();
            }

            // Clicks act only on unlocked songs, and each zone runs its own action.
            if (mouseDown && hoversong.unlocked)
            {
                if (hoveringIcon)
                {
                    hoversong.ClickIcon();
                }
                if (hoveringRepeatBtn)
                {
                    ClearRepeat(hoversong);
                    hoversong.ClickRepeatBtn();
                    tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + hoversong.title);
                    repeatSong = hoversong;
                    PlaySong(hoversong, true);
                }
                if (hoveringButton)
                {
                    ClearRepeat(null);
                    hoversong.ClickSong();
                    tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + hoversong.title);
                    PlaySong(hoversong, false);
                }
                if (grabArea)
                {
                    hoversong.Grab();
                    grabbedSong = hoversong;
                }
            }

        }

        // Wheel delta is divided by 200, so a reading of 120 scrolls 0.6 units; the target is kept
        // within 0..playlistHeight.
        if (!isGrabbed)
        {
            if (NumExtensions.Abs(scrollWheel) > 0.01f)
            {
                scrollYTarget -= scrollWheel / 200;
                scrollYTarget = scrollYTarget.Clamp(0, playlistHeight);
            }

            // Eases scrollY toward the target and snaps once it is within 0.005; songs are
            // repositioned only while the offset changes.
            if (Geom.Distance(scrollY, scrollYTarget) > 0.001f)
            {
                scrollY = scrollY.EaseTowards(0.1f, scrollYTarget);
                if (Geom.Distance(scrollY, scrollYTarget) < 0.005f)
                    scrollY = scrollYTarget;
                UpdateScroll();
            }


            float scrollRatio = scrollY.FindMidFactor(0, playlistHeight);
            // Maps the scroll ratio onto the scrollbar: a ratio of 0 puts the grabber at local y 3
            // (top) and a ratio of 1 at -3 (bottom).
            float grabberPos = 3 - 6 * scrollRatio;
            grabber.transform.localPosition = new Vector3(0, grabberPos, 0);
            // The grabber grows when the mouse is within 0.32 units, and a click there starts a
            // drag.
            if (Geom.Distance((Vector2)mousePos, (Vector2)grabber.transform.position) < 0.32f)
            {
                grabSize.Ease(0.1f, 2);
                if (mouseDown)
                    isGrabbed = true;
            }
            else
                grabSize.Ease(0.1f, 1);
        }
        else
        {
            grabSize.Ease(0.1f, 2);
            Vector3 linePos = line.transform.position;
            // While dragging, the grabber follows the mouse within ±3 of the line, and scrollY is
            // recomputed by inverting the mapping above. The target is set equal to it, so no
            // easing runs after release.
            Vector3 grabberPos = new Vector3(linePos.x, mousePos.y.Clamp(linePos.y - 3, linePos.y + 3), 0);
            grabber.transform.position = grabberPos;
            scrollY = (1 - (grabber.transform.localPosition.y + 3).FindMidFactor(0, 6)) * playlistHeight;
            scrollYTarget = scrollY;
            UpdateScroll();

            if (!mouseNoRelease)
                isGrabbed = false;
        }

        grabber.transform.localScale = new Vector3(grabSize, grabSize, 1);

        if (highlightSong != null)
        {
            // The highlight is hidden while its song is scrolled outside the visible band, local y
            // from -2.7 to 2.9.
            if (highlightSong.transform.localPosition.y > 2.9f)
                renderHighlight.color = new Color(1, 1, 1, 0);
            else if (highlightSong.transform.localPosition.y < -2.7f)
                renderHighlight.color = new Color(1, 1, 1, 0);
            else
                renderHighlight.color = new Color(1, 1, 1, 1);
        }
        // Stored for the moved-mouse test on the next frame.
        prevMousePos = mousePos;
    }


    /// <summary>
    /// Scrolls a song back into view when it lies outside local y -2.1..2.8, using the same
    /// four-rows-from-top target rule as keyboard navigation.
    /// </summary>
    public void SignalScroll(Song song)
    {
        bool needScroll = false;
        int orderIndex = song.orderIndex;
        if (song.transform.localPosition.y > 2.8f)
        {
            needScroll = true;
        }
        else if (song.transform.localPosition.y < -2.1f)
        {
            needScroll = true;
        }
        if (needScroll)
        {
            if (orderIndex > 4 && orderIndex < songlist.Count - 3)
                scrollYTarget = (orderIndex - 4) * 0.7f;
            else if (orderIndex <= 4)
                scrollYTarget = 0;
            else if (orderIndex >= songlist.Count - 8)
                scrollYTarget = (songlist.Count - 8) * 0.7f;
        }
    }

    private void UpdateScroll()
    {
        foreach (Song song in songlist)
        {
            song.UpdateScroll(scrollY);
        }
    }

    /// <summary>
    /// Clears the repeat state on every song except songToIgnore; passing null clears them all.
    /// </summary>
    public void ClearRepeat(Song songToIgnore)
    {
        foreach (Song song in songlist)
        {
            if (song != songToIgnore)
                song.ClearRepeat();
        }
    }

    /// <summary>
    /// Placeholder songs have nothing to play and are ignored; otherwise the current music is
    /// stopped before the song starts.
    /// </summary>
    public void PlaySong(Song song, bool repeat)
    {
        if (!song.isDummy)
        {
            GameInfo.gamemaster.music.StopMusic(true);
            song.Play(repeat);
        }
    }

    /// When returning to playlist screen
    public void ResumePlaylist()
    {
        // Builds the playlist first if it was never enabled.
        if (!initialInit)
        {
            InitPlaylist(false);
        }
        playingSongIndex = GameInfo.songIndex;
        // Clamps the stored index into songlist's range and writes it back to GameInfo; the list
        // must not be empty.
        if (playingSongIndex < 0)
        {
            playingSongIndex = 0;
            GameInfo.songIndex = 0;
        }
        if (playingSongIndex >= songlist.Count)
        {
            playingSongIndex = songlist.Count - 1;
            GameInfo.songIndex = playingSongIndex;
        }
        Song song = songlist[playingSongIndex];
        tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + song.title);
        GameInfo.gamemaster.music.StopMusic(true);
        song.Play(false);
    }
    /// When the song ends, play the next song
    public void PlayNextSong()
    {
        // Wraps past the end to -1 so the scan starts at index 0. It skips locked and placeholder
        // songs; when the last index is reached with no match, it falls back to index 0. For
        // example, from index 2 with songs 3 and 4 locked, it ends at 0.
        if (playingSongIndex >= songlist.Count - 1)
            playingSongIndex = -1;
        while (playingSongIndex < songlist.Count - 1)
        {
            playingSongIndex++;
            if (songlist[playingSongIndex].unlocked && songlist[playingSongIndex].isDummy == false)
            {
                break;
            }
            else if (playingSongIndex >= songlist.Count - 1)
            {
                playingSongIndex = 0;
                break;
            }
        }
        GameInfo.songIndex = playingSongIndex;
        Song song = songlist[playingSongIndex];
        tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + song.title);
        GameInfo.gamemaster.music.StopMusic(true);
        song.Play(false);
    }
    /// Go back to the previous song
    public void PlayPrevSong()
    {
        // Wraps below zero to Count and scans backward for an unlocked, non-placeholder song; the
        // scan stops at index 0 whether or not that song matches.
        if (playingSongIndex <= 0)
            playingSongIndex = songlist.Count;
        while (playingSongIndex > 0)
        {
            playingSongIndex--;
            if (songlist[playingSongIndex].unlocked && songlist[playingSongIndex].isDummy == false)
            {
                break;
            }
        }
        GameInfo.songIndex = playingSongIndex;
        Song song = songlist[playingSongIndex];
        tNowPlaying.SetText(GameInfo.translation.GetText("playlist", "nowplaying").Replace("\r", "") + " - " + song.title);
        GameInfo.gamemaster.music.StopMusic(true);
        song.Play(false);
    }

    public void ReturnToPauseMenu()
    {
        // Saves each title in load order with its current orderIndex, the positional pairing that
        // InitPlaylist reads back; nothing is persisted here.
        GameInfo.playlistInfo = new PlaylistInfo[songlistOriginalOrder.Count];
        for (int i = 0; i < songlistOriginalOrder.Count; ++i)
            GameInfo.playlistInfo[i] = new PlaylistInfo(songlistOriginalOrder[i].title, songlistOriginalOrder[i].orderIndex);

        pausemenu.ClosePlaylist();
    }

    /// Update the order of each song
    public void UpdateOrder()
    {
        // Reapplies each song's existing orderIndex.
        for (int i = 0; i < songlist.Count; i++)
        {
            songlist[i].SetOrder(songlist[i].orderIndex, false);
        }
    }
    /// Initialize all the orders
    public void InitOrders()
    {
        for (int i = 0; i < songlist.Count; i++)
        {
            // Sets each song's order to its current position in songlist.
            songlist[i].SetOrder(i, false);
        }
    }
    /// Move all songs below the moved song down by one
    public void PlaylistMoveDown(int index)
    {
        // Renumbers songs from index to the end of the list so their orders match their positions.
        for (int i = index; i < songlist.Count; i++)
        {
            songlist[i].SetOrder(i, false);
        }
    }
    /// Move all songs above the moved song up by one
    public void PlaylistMoveUp(int index)
    {
        // Renumbers songs before index so their orders match their positions.
        for (int i = 0; i < index; i++)
        {
            songlist[i].SetOrder(i, false);
        }
    }

    /// <summary>
    /// Restores load order. It removes and destroys placeholder songs from songlistOriginalOrder,
    /// rebuilds songlist from it with orders 0..Count-1, starts the 60-frame reset blink and
    /// recomputes the scroll height.
    /// </summary>
    public void ResetOrder()
    {
        pausemenu.manager.sfx.PlayHUDA(sfxReset, 1f, 1f, 0);
        songlist.Clear();
        List<Song> deletables = new List<Song>();
        foreach (Song song in songlistOriginalOrder)
        {
            if (song.isDummy)
                deletables.Add(song);
        }
        foreach(Song song in deletables)
        {
            songlistOriginalOrder.Remove(song);
            Destroy(song.gameObject);
        }
        songlist.AddRange(songlistOriginalOrder);
        for (int i = 0; i < songlist.Count; ++i)
        {
            songlist[i].SetOrder(i, false);
        }
        tReset.text = "PLAYLIST RESET";
        resetFXDelay = 60;
        playlistHeight = 10.7f + 0.7f * (songlist.Count - 24);
    }

    public void SignalRemoveDummy(Song song)
    {
    }
}
