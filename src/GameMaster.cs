/*
 * Persistent singleton that starts the shared systems and keeps the run's score. Awake claims
 * GameInfo.gamemaster or destroys a duplicate. Start loads saved progress and settings,
 * initialises translation, music and input, publishes them through GameInfo and keeps the object
 * across scene loads. ResetScore zeroes the score fields and AddPoints grows them, while
 * leaderboard and rich-presence calls are forwarded to steamScript.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GameMaster : MonoBehaviour
{
    public InputController input;
    public PlayerInput playerinput;

    public TranslationMaster translation;
    public MusicManager music;

    [HideInInspector]
    public int multiplyer, points, hits, bossDefeats, hitsMax;

    [HideInInspector]
    public float sessionTime, stageTime;

    public float[] pointChecks;

    public SteamManager steamManager;
    public bool tryingToConnect;
    private bool waitForConnect;
    public SteamScript steamScript;

    private void Awake()
    {
        // A later instance destroys itself and returns, so the first one stays registered in
        // GameInfo.
        if (GameInfo.gamemaster != null)
        {
            Destroy(gameObject);
            return;
        }

        GameInfo.gamemaster = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        GameInfo.LoadProgress();
        GameInfo.LoadSettings();
        translation.Init(false);
        music.Init();
        input.Init();

        GameInfo.translation = translation;
        GameInfo.music = music;

        DontDestroyOnLoad(gameObject);
    }

    public bool CheckGamepadScheme()
    {
        // True only for a scheme named exactly Gamepad, since the comparison is case-sensitive.
        if(playerinput.currentControlScheme.Equals("Gamepad"))
        {
            return true;
        }

        return false;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    #region Score Functions

    public void ResetScore()
    {
        multiplyer = 0;
        points = 0;
        // Five fresh zeroed counters, which AddPoints raises by the same amount as points.
        pointChecks = new float[5];
        hits = 0;
        sessionTime = 0;
        bossDefeats = 0;
        hitsMax = 0;

        GameInfo.exp = 0;
        GameInfo.superhits = 0;
        GameInfo.CurrentSpells = new SpellType[GameInfo.MaxSpells];
    }
    public void AddPoints(int p)
    {
        // Scores cap at 2,000,000,000, below int's limit, so a capped score ignores further
        // points. For example, 1,999,999,900 + 500 clamps to the cap and sets every counter to the
        // cap as well.
        if (points < 2000000000)
        {
            points += p;

            if (points > 2000000000)
            {
                points = 2000000000;

                for (int i = 0; i < pointChecks.Length; i++)
                {
                    pointChecks[i] = 2000000000;
                }
            }
            else
            {
                for (int i = 0; i < pointChecks.Length; i++)
                {
                    pointChecks[i] += p;
                }
            }
        }
    }

    #endregion

    #region Steamworks

    public void SetCurrentLeaderboard(string leaderboardID, string leaderboardTitle)
    {
        GameInfo.currentLeaderBoardID = leaderboardID;
        GameInfo.leaderboardTitle = leaderboardTitle;

        steamScript.SetCurrentLeaderboard(leaderboardID, leaderboardTitle);
    }

    public void SetRichPresence(string key, string value)
    {
        steamScript.SetRichPresence(key, value);
    }

    #endregion
}
