/*
 * Once delay seconds have passed, asks the Steam script to load the leaderboard by ID and title.
 * It then waits for leaderboardFilled and fills the entries a single time. Each entry reads
 * entriesTop at its own index, so there must be at least as many results as entries.
 */
using UnityEngine;

public class TopScore : MonoBehaviour
{
    public float delay = 1f;

    [SerializeField]
    private TopScoreEntry[] entries;

    [SerializeField]
    private string leaderboardID;

    [SerializeField]
    private string leaderboardTitle;

    private bool scoresFilled = false;

	void Start()
    {

	}
	
	void Update()
    {
        if (delay > 0f)
        {
            delay -= Time.deltaTime;
            if (delay <= 0f)
            {
                GameInfo.gamemaster.steamScript.SetCurrentLeaderboard(
                    leaderboardID, leaderboardTitle
                );
            }
        }
        else
        {

            // scoresFilled makes sure entries are filled only once, even though leaderboardFilled
            // stays true.
            if (!scoresFilled && GameInfo.gamemaster.steamScript.leaderboardFilled)
            {
                scoresFilled = true;
                SteamScript steamScript = GameInfo.gamemaster.steamScript;
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i].SetName(steamScript.entriesTop[i].name);

                    // A smaller step makes the count-up slower, so first place (0.0035) finishes
                    // last and entries from the fourth on use 0.010.
                    if (i == 0)
                    {
                        entries[i].SetScoreTarget(steamScript.entriesTop[i].scoreValue, 0.1f, 0.0035f);
                    }
                    else if (i == 1){
                        entries[i].SetScoreTarget(steamScript.entriesTop[i].scoreValue, 0.1f, 0.006f);
                    }else if (i == 2){
                        entries[i].SetScoreTarget(steamScript.entriesTop[i].scoreValue, 0.1f, 0.007f);
                    }else{
                        entries[i].SetScoreTarget(steamScript.entriesTop[i].scoreValue, 0.1f, 0.010f);
                    }
                    // Staggers entries in reverse order: entry 0 appears after 1.1 seconds, entry
                    // 1 after 1.0 and entry 3 after 0.8.
                    entries[i].SetAppearDelay(1.10f - 0.1f*i);
                }
            }
            
        }
        
	}
}
