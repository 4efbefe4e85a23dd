/*
 * Holds five ten-slot leaderboard tables together with the selected category name, category ID and
 * chart name. Init allocates the tables and fills every slot with the placeholder "---". The Reset
 * methods call Reset on each slot of one or more tables, and SetCurrentLeaderboard swaps the
 * selection. Init has to run before any Reset method, because the tables are allocated only there.
 */
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;

public class NintendoScript : MonoBehaviour
{

    public string CATEGORY_TYPE_NAME = "survivalweekly";
    public string CHART_NAME = "SampleChart";
    public LeaderboardEntry[] entriesTop;
    public LeaderboardEntry[] entriesFriends;
    public LeaderboardEntry[] entriesTime;
    public LeaderboardEntry[] entriesTimeFriends;
    public LeaderboardEntry[] entriesSpecial;
    private bool holderDataSet = false;
    public bool fetchedScores = true;
    public bool fetchedFriendScores = true;
    public bool fetchedTimes = true;
    public int CATEGORY_ID;

    private Task<bool> task;
    public bool taskComplete;
    public bool error;
    public LeaderLoadState loadstateFriendTimes;
    public float currentWorldTime;

    public int entriesCount;
    private bool enableLeaderboards;
    public uint serverTime;
    public int days;
    public int weeks;
    public int months;
    private bool cancelRequest;
    private System.Threading.CancellationTokenSource currentTokenSource;
    private System.Threading.CancellationToken currentCancellationToken;

    public void Init()
    {
        entriesTop = new LeaderboardEntry[10];
        entriesTime = new LeaderboardEntry[10];
        entriesTimeFriends = new LeaderboardEntry[10];
        entriesSpecial = new LeaderboardEntry[10];
        entriesFriends = new LeaderboardEntry[10];
        // Writing fields straight into elements of a new array works because LeaderboardEntry
        // elements exist as values as soon as the array is allocated.
        for (int i = 0; i < 10; i++)
        {
            entriesTop[i].name = "---";
            entriesTop[i].score = "---";
            entriesFriends[i].name = "---";
            entriesFriends[i].score = "---";
            entriesTime[i].name = "---";
            entriesTime[i].score = "---";
            entriesSpecial[i].name = "---";
            entriesSpecial[i].score = "---";
            entriesTimeFriends[i].name = "---";
            entriesTimeFriends[i].score = "---";
        }
    }

    public void ResetEntriesTop()
    {
        for (int i = 0; i < 10; i++)
        {
            entriesTop[i].Reset();
        }
    }


    /// <summary>
    /// Clears the global and friends time tables together.
    /// </summary>
    public void ResetEntriesTime()
    {
        for (int i = 0; i < 10; i++)
        {
            entriesTime[i].Reset();
            entriesTimeFriends[i].Reset();
        }
    }

    public void ResetEntriesSpecial()
    {
        for (int i = 0; i < 10; i++)
        {
            entriesSpecial[i].Reset();
        }
    }


    public void ResetFriendEntries()
    {
        for (int i = 0; i < 10; i++)
        {
            entriesFriends[i].Reset();
        }
    }


    /// <summary>
    /// Clears all five tables in a single pass over the ten slots.
    /// </summary>
    public void ResetEntriesAll()
    {
        for (int i = 0; i < 10; i++)
        {
            entriesTop[i].Reset();
            entriesTime[i].Reset();
            entriesSpecial[i].Reset();
            entriesFriends[i].Reset();
            entriesTimeFriends[i].Reset();
        }
    }

    /// <summary>
    /// Only stores the selection; categoryID and chartname fall back to 0 and "SampleChart" when
    /// omitted.
    /// </summary>
    public void SetCurrentLeaderboard(string categoryName, int categoryID = 0, string chartname = "SampleChart")
    {
        CATEGORY_TYPE_NAME = categoryName;
        CATEGORY_ID = categoryID;
        CHART_NAME = chartname;
    }
}
