/*
 * Shows one leaderboard row in five text fields. SetScore writes already formatted strings as
 * given, and ResetEntry shows the "---" placeholder in every field, matching
 * LeaderboardEntry.Reset.
 */
using UnityEngine;
using TMPro;

public class LeaderboardEntryDetailed : MonoBehaviour
{
    public TextMeshPro txtName;
    public TextMeshPro txtScore;
    public TextMeshPro txtChar;
    public TextMeshPro txtTime;
    public TextMeshPro txtHits;

    public void SetScore(string name, string score, string character, string time, string hits)
    {
        txtName.SetText(name);
        txtScore.SetText(score);
        txtChar.SetText(character);
        txtTime.SetText(time);
        txtHits.SetText(hits);
    }
    public void ResetEntry()
    {
        txtName.SetText("---");
        txtScore.SetText("---");
        txtChar.SetText("---");
        txtTime.SetText("---");
        txtHits.SetText("---");
    }
}
