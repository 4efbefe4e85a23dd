/*
 * Holds one leaderboard row, with the score both as display text and as a number; Reset fills it
 * with the "---" placeholders and zeros of an empty row.
 */
using Steamworks;
using UnityEngine;
public struct LeaderboardEntry
{
    public string name;
    public string score;
    public int scoreValue;
    public int charID;
    public float time;
    public int maxhits;
    public int rank;
    public string nplnID;
    public void Reset()
    {
        name = "---";
        score = "---";
        scoreValue = 0;
        charID = 0;
        time = 0f;
        maxhits = 0;
        rank = 0;
        nplnID = "";
    }
}
