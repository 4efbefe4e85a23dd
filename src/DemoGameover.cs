/*
 * Runs the game-over screen, or with IsEndingScreen the ending screen: it slides in from below,
 * shows the formatted score and hiscore, fills the all-time and friends leaderboards from
 * steamScript, and lets the player pick retry or quit with navigation keys, confirm buttons or the
 * mouse. Leaderboard loading is chained: SetLoadingScore marks the all-time board as pending, and
 * Update polls until it is filled, then requests the friends board and polls for that. After a
 * choice, loadtime counts down briefly and Update loads the scene that the choice and game mode
 * call for.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using System.Text;
using UnityEngine.InputSystem;

public class DemoGameover : MonoBehaviour
{
    /// <summary>
    /// Index into btn; Update treats 0 as retry and 1 as quit.
    /// </summary>
    int selectIndex = 0;

    [SerializeField] GameObject parentLeaderboard;
    [SerializeField] TextMeshPro[] btn;
    [SerializeField] TextMeshPro txtScoreHeader;
    [SerializeField] TextMeshPro txtHiscoreHeader;
    [SerializeField] TextMeshPro txtFriendHeader;
    [SerializeField] TextMeshPro txtGlobalHeader;
    [SerializeField] TextMeshPro txtScore;
    [SerializeField] TextMeshPro txtHiscore;
    /// <summary>
    /// Above zero while a chosen action is pending; during that time menu input is not read.
    /// </summary>
    float loadtime = 0;
    System.Globalization.CultureInfo cultInfo;
    [SerializeField] SpriteRenderer renderFade;
    [SerializeField] SpriteRenderer renderSelector;
    [SerializeField] GameObject[] hideItems;
    bool quit = false;
    [SerializeField] bool IsEndingScreen = false;
    [SerializeField] AudioSource src, srcScore;
    [SerializeField] AudioClip sfxSwitch, sfxSelect, sfxConnect, sfxScoreSwoosh;
    /// <summary>
    /// Input is ignored for the first half second after the screen starts.
    /// </summary>
    float inputDelay = 0.5f;
    float appearFactor = 0;

    /// <summary>
    /// Hover is only checked when the mouse has moved, so a resting pointer does not override
    /// keyboard navigation.
    /// </summary>
    Vector3 prevMousePos;

    [SerializeField] TextMeshPro txtLeaderboardTitle;
    [SerializeField] ScorescreenEntry[] scoresGlobal, scoresFriends;
    [SerializeField] TextMeshPro[] txtNamesAllTime, txtScoresAllTime, txtNamesFriends, txtScoresFriends;
    StringBuilder stringBuilder;

    private void Awake()
    {
        stringBuilder = new StringBuilder();
        txtLeaderboardTitle.SetText(GameInfo.leaderboardTitle);

        if (IsEndingScreen)
        {
            // On the ending screen the buttons are relabelled as a hardcore retry and quit game.
            btn[0].SetText(GameInfo.gamemaster.translation.GetText("deadscreen", "retryHardcore"));
            btn[0].font = GameInfo.gamemaster.translation.GetFontPirata();
            btn[1].SetText(GameInfo.gamemaster.translation.GetText("pause", "quitGame"));
            btn[1].font = GameInfo.gamemaster.translation.GetFontPirata();
        }

        if (GameInfo.isOnline)
        {
            // Already online, so the connection indicator is hidden.
            wasOnline = true;
            connectMaster.SetActive(false);
        }
    }

    /// <summary>
    /// Both start true, meaning there is nothing to wait for; only SetLoadingScore starts the
    /// polling in Update.
    /// </summary>
    bool leaderboardAllTimeDownloaded = true;
    bool leaderboardFriendsDownloaded = true;
    bool triedReconnect = false;
    bool tryingToReconnect = false;

    public void SetLoadingScore()
    {
        leaderboardAllTimeDownloaded = false;
    }

    private void Start()
    {
        src.volume = GameInfo.mastervolume;
    }

    [SerializeField] ScoreTable scoretable;

    private void OnEnable()
    {
        cultInfo = new System.Globalization.CultureInfo("en-US");
        Cursor.visible = true;
    }


    /// <summary>
    /// The formatting relies on cultInfo, which OnEnable creates.
    /// </summary>
    public void SetScores(int score, int hiscore)
    {
        // The en-US N0 format groups thousands with commas, which are then swapped for periods, so
        // 1234567 becomes 1.234.567.
        string scorestr = score.ToString("N0", cultInfo);
        scorestr = scorestr.Replace(",", ".");
        string hiscorestr = hiscore.ToString("N0", cultInfo);
        hiscorestr = hiscorestr.Replace(",", ".");

        txtScoreHeader.Translate("deadscreen", "scoreHeader");
        txtHiscoreHeader.Translate("deadscreen", "hiscoreHeader");

        // Monospaced digits keep the number's width steady.
        txtScore.text = "<mspace=0.375em>" + scorestr + "</mspace>";
        txtHiscore.text = "<mspace=0.375em>" + hiscorestr + "</mspace>";

        txtFriendHeader.Translate("deadscreen", "friends");
        txtGlobalHeader.Translate("deadscreen", "global");
    }

    public void SetLeaderboardEntriesAllTime(LeaderboardEntry[] entry)
    {
        for(int i = 0; i < entry.Length; i++)
        {
            // At most the first five entries are shown, entries with no name are skipped, and the
            // rank prefix is added only when scoreValue is above zero.
            if (i < 5 && entry[i].name != null && entry[i].name.Length > 0)
            {
                if (entry[i].scoreValue > 0)
                {
                    txtNamesAllTime[i].SetText(entry[i].rank.ToString() + ". " + entry[i].name);
                }
                else
                {
                    txtNamesAllTime[i].SetText(entry[i].name);
                }

                stringBuilder.Clear();
                stringBuilder.Append("<mspace=0.375em>");
                stringBuilder.Append(entry[i].score);
                stringBuilder.Append("</mspace>");
                txtScoresAllTime[i].SetText(stringBuilder.ToString());

                // Each row gets a smaller first value and a later second one: row 0 gets 1 and
                // 1.5, and row 2 gets 0.76 and 1.7.
                scoresGlobal[i].Show(1 - (0.12f * i), 1.5f + i * 0.1f);
            }
        }
    }

    public void SetLeaderboardEntriesFriends(LeaderboardEntry[] entry)
    {
        for (int i = 0; i < entry.Length; i++)
        {
            // Same rules as the all-time board, writing to the friends rows.
            if (i < 5 && entry[i].name != null && entry[i].name.Length > 0)
            {
                if (entry[i].scoreValue > 0)
                {
                    txtNamesFriends[i].SetText(entry[i].rank.ToString() + ". " + entry[i].name);
                }
                else
                {
                    txtNamesFriends[i].SetText(entry[i].name);
                }

                stringBuilder.Clear();
                stringBuilder.Append("<mspace=0.375em>");
                stringBuilder.Append(entry[i].score);
                stringBuilder.Append("</mspace>");
                txtScoresFriends[i].SetText(stringBuilder.ToString());

                scoresFriends[i].Show(1 - (0.12f * i), 1.5f + i * 0.1f);
            }
        }
    }

    bool waitForConnect = false;

    [SerializeField] GameObject parentConnecting;
    [SerializeField] ConnectingPrompt connectPrompt;
    [SerializeField] GameObject connectMaster;
    [SerializeField] SpriteRenderer renderConnect;
    [SerializeField] SpriteRenderer renderConnectX;

    bool wasOnline = false;

    void Update()
    {
        // The connect icon copies the X icon's colour every frame.
        renderConnect.color = renderConnectX.color;

        float valConnectScale = connectMaster.transform.localScale.x;
        // connectMaster's scale is read, passed through Ease toward 1 and written back every
        // frame.
        valConnectScale.Ease(0.15f, 1);
        connectMaster.transform.localScale = new Vector3(valConnectScale, valConnectScale, 1);

        if (!leaderboardAllTimeDownloaded)
        {
            if (GameInfo.gamemaster.steamScript.leaderboardFilled)
            {
                leaderboardAllTimeDownloaded = true;
                SetLeaderboardEntriesAllTime(GameInfo.gamemaster.steamScript.entriesTop);
                // Friends are requested only after the all-time board arrives, so this screen
                // never has the two downloads running at once.
                leaderboardFriendsDownloaded = false;
                GameInfo.gamemaster.steamScript.DownloadCurrentLeaderboardFriends();
            }
        }

        if (!leaderboardFriendsDownloaded)
        {
            if(GameInfo.gamemaster.steamScript.leaderboardFilledFriends)
            {
                leaderboardFriendsDownloaded = true;
                SetLeaderboardEntriesFriends(GameInfo.gamemaster.steamScript.entriesTopFriends);
            }
        }



        if (appearFactor < 1)
        {
            appearFactor.Step(0.05f, 1);
            // Slides the screen from y = -12 to 0; appearFactor advances per frame, not per
            // second.
            float posY = -12 + 12f * Tween.EaseOut(appearFactor);
            transform.position = new Vector3(0, posY, 0);
        }

        // While a choice is pending only this countdown runs, and when it crosses zero the scene
        // for quit or retry is loaded.
        if (loadtime > 0)
        {
            loadtime -= Time.deltaTime;
            if(loadtime <= 0)
            {
                if (quit == true)
                {
                    // In survival the music is stopped before returning to the menu.
                    if(GameInfo.gameplaymode == GamePlayMode.Survival)
                    {
                        GameInfo.gamemaster.music.StopMusic(true);
                    }
                    SceneManager.LoadScene("Menu");
                }
                else
                {
                    // The ending screen always restarts from Level01 and returns, so no mode
                    // branch below also runs.
                    if(IsEndingScreen)
                    {
                        GameInfo.CurrentLives = 3;
                        GameInfo.CurrentPower = 1;
                        SceneManager.LoadScene("Level01");
                        return;
                    }

                    // Easy retries the current stage with 5 lives, Normal and Survival with 3, and
                    // Hardcore restarts from Level01 with 3; power is reset to 1 in each.
                    if (GameInfo.gameplaymode == GamePlayMode.Easy)
                    {
                        GameInfo.CurrentLives = 5;
                        GameInfo.CurrentPower = 1;
                        SceneManager.LoadScene(GameInfo.CurrentStageName);
                    }
                    if (GameInfo.gameplaymode == GamePlayMode.Normal)
                    {
                        GameInfo.CurrentPower = 1;
                        GameInfo.CurrentLives = 3;
                        SceneManager.LoadScene(GameInfo.CurrentStageName);
                    }
                    if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
                    {
                        GameInfo.CurrentLives = 3;
                        GameInfo.CurrentPower = 1;
                        SceneManager.LoadScene("Level01");
                    }
                    if (GameInfo.gameplaymode == GamePlayMode.Survival)
                    {
                        GameInfo.CurrentLives = 3;
                        GameInfo.CurrentPower = 1;
                        SceneManager.LoadScene(GameInfo.CurrentStageName);
                    }
                }
            }

        }
        else
        {
            var input = GameInfo.gamemaster.input;

            inputDelay -= Time.deltaTime;
            if(inputDelay <= 0)
            {

                bool inputUp = input.navUpPress;
                bool inputDown = input.navDownPress;
                bool inputSelect = input.btnConfirm.press || input.btnStart.press || input.btnPower.press;
                int prevSelectIndex = selectIndex;

                // Navigation wraps: up from the first button goes to the last, and down from the
                // last goes to the first.
                if (inputUp)
                {
                    selectIndex--;
                    if(selectIndex < 0)
                    {
                        selectIndex = btn.Length - 1;
                       
                    }
                }
                if (inputDown)
                {
                    selectIndex++;
                    if (selectIndex > btn.Length - 1)
                    {
                        selectIndex = 0;
                    }
                }

                // Far below the screen so that, with no mouse, no button's hit box can match.
                Vector3 mousePos = new Vector3(0, -1000);
                bool mouseClicked = false;

                Mouse mouse = Mouse.current;
                if (mouse != null)
                {
                    mousePos = Camera.main.ScreenToWorldPoint(mouse.position.ReadValue());
                    mouseClicked = mouse.leftButton.wasPressedThisFrame;
                }


                if (prevMousePos != mousePos)
                {
                    int index = 0;
                    foreach (TextMeshPro menuBtn in btn)
                    {
                        var pos = menuBtn.transform.position;
                        // The hit box is 4 units wide and 0.6 tall around each button's centre; if
                        // boxes overlap, the later button wins.
                        if ((mousePos.x < pos.x + 2 && mousePos.x > pos.x - 2) && (mousePos.y < pos.y + 0.3f && mousePos.y > pos.y - 0.3f))
                        {
                            selectIndex = index;
                        }
                        index++;
                    }

                    prevMousePos = mousePos;
                }

                // The sound and highlight update only when the index actually changed this frame,
                // whether by keys or by hover.
                if(prevSelectIndex != selectIndex)
                {
                    src.PlayOneShot(sfxSwitch);

                    // The old choice dims to 20% alpha and the selector moves just under the new
                    // one.
                    btn[prevSelectIndex].color = new Color(1, 1, 1, 0.2f);
                    btn[selectIndex].color = new Color(1, 1, 1, 1);

                    renderSelector.transform.position = btn[selectIndex].transform.position + new Vector3(0, -0.04f, 0);
                }

                if (inputSelect || mouseClicked)
                {
                    src.PlayOneShot(sfxSelect);
                    
                    if(selectIndex == 0)
                    {
                        // Sets a 0.1 second delay before the scene switch in the loadtime branch
                        // above.
                        loadtime = 0.1f;
                        quit = false;
                        Cursor.visible = false;
                    }
                    if (selectIndex == 1)
                    {
                        loadtime = 0.1f;
                        quit = true;
                        Cursor.visible = false;
                    }

                    // The buttons and extra items are hidden once a choice is made.
                    foreach(TextMeshPro b in btn)
                    {
                        b.gameObject.SetActive(false);
                    }
                    foreach(GameObject obj in hideItems)
                    {
                        obj.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    float connectHideDelay = 0;

    /// <summary>
    /// Uses srcScore rather than src, so the pitch change does not affect the menu sounds.
    /// </summary>
    public void PlaySwooshSFX(float pitch)
    {
        srcScore.pitch = pitch;
        srcScore.clip = sfxScoreSwoosh;
        srcScore.Play();
    }
}
