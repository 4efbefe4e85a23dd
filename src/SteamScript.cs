/*
 * Wraps Steam leaderboards, achievements, rich presence and server time, and hands results to
 * other scripts through public fields and flags they poll. Each request is asynchronous: a public
 * method issues a SteamUserStats call and passes the returned SteamAPICall_t to a CallResult
 * created in OnEnable. The matching handler then fills arrays such as entriesTop or entriesTime
 * and sets a flag like leaderboardFilled. Handlers chain the next request, so finding the main
 * board leads to the player's own row and then the top ten, and time attack runs from top five to
 * the player's time. Several handlers write the shared m_SteamLeaderboardEntries handle, so it
 * holds whichever of those downloads finished last.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using Steamworks;

public class SteamScript : MonoBehaviour
{
	/// <summary>
	/// Held in fields so the registrations made in OnEnable stay referenced for as long as this
	/// component lives.
	/// </summary>
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
	public LeaderboardEntry[] entriesDaily;
	public LeaderboardEntry[] entriesWeekly;
	public LeaderboardEntry[] entriesMonthly;
	public LeaderboardEntry[] entriesRandom;
	public LeaderboardEntry[] entriesTop;
	public LeaderboardEntry[] entriesSpecial;
	public LeaderboardEntry[] entriesTopFriends;
	/// <summary>
	/// Top five time-attack rows, rebuilt by each time-attack download; each row's score holds a
	/// formatted mm:ss:ff string rather than a number.
	/// </summary>
	public LeaderboardEntry[] entriesTime;
	private CallResult<NumberOfCurrentPlayers_t> m_NumberOfCurrentPlayers;
	/// <summary>
	/// Board name sent to FindOrCreateLeaderboard by Update on the frame after
	/// SetCurrentLeaderboard stores it.
	/// </summary>
	private string currentLeaderBoardID = "Normal";
	/// <summary>
	/// SetCurrentLeaderboard clears this and Update sets it back as it sends the find, so each
	/// change triggers one request. Starting as true means nothing is sent at startup. Two calls in
	/// one frame send a single find, for the last ID.
	/// </summary>
	private bool leaderboardFind = true;
	private SteamLeaderboard_t m_SteamLeaderboard;
	private SteamLeaderboard_t m_TimeAttackLeaderboard;
	private SteamLeaderboard_t m_SpecialLeaderboard;
	private SteamLeaderboardEntries_t m_SpecialEntries;
	/// <summary>
	/// Written by the user-score, score-only, user-time, top-ten and time-attack handlers;
	/// GetLeaderboardEntry reads whichever of these downloads arrived last.
	/// </summary>
	private SteamLeaderboardEntries_t m_SteamLeaderboardEntries;
	private SteamLeaderboardEntries_t m_SteamLeaderboardEntriesFriends;
	/// <summary>
	/// Each Filled or Uploaded flag is cleared when its request is sent and set in its handler, so
	/// true means a response came back, not that rows were found.
	/// </summary>
	public bool leaderboardFilled = false;
	public bool leaderboardFilledFriends = false;
	public bool specialFilled = false;
	public bool scoreUploaded = false;
	public bool timeUploaded = false;
	public bool timeFilled = false;
	/// <summary>
	/// Best time on the current time-attack board, in seconds. It is reset to float.MaxValue per
	/// request and stays there when the board has no first entry, so any real time compares lower.
	/// </summary>
	public float currentWorldTime = float.MaxValue;
	/// <summary>
	/// Player's best time in seconds; 3599.999 is just under an hour, since the mm:ss:ff display
	/// drops whole hours.
	/// </summary>
	public float currentUserTime = 3599.999f;
	public int entriesCount;
	/// <summary>
	/// Fixed en-US so N0 grouping does not follow the player's locale, e.g. 1234567 becomes
	/// "1,234,567"; it is only created in OnEnable when Steam is enabled.
	/// </summary>
	private CultureInfo cultInfo;
	public bool specialEventFound = false;
	public string currentTimeBoardID { get; private set; }
	public string specialName { get; private set; }
	public int specialEntriesCount { get; private set; }
	/// <summary>
	/// Set by UploadScore before Steam confirms, and overwritten by the user-score downloads, which
	/// store -1 when the player has no entry.
	/// </summary>
	public int currentScore { get; private set; }
	public int currentSpecialScore { get; private set; }
	public LeaderboardEntry userEntry;
	public LeaderboardEntry userEntrySpecial;
	private CallResult<LeaderboardFindResult_t> OnLeaderboardFindResultCallResult;
	private CallResult<LeaderboardFindResult_t> OnTimeAttackFoundLeaderboard;
	private CallResult<LeaderboardFindResult_t> OnSpecialLeaderboardFound;
	private CallResult<LeaderboardScoresDownloaded_t> OnLeaderboardScoresDownloadedCallResult;
	private CallResult<LeaderboardScoresDownloaded_t> OnSpecialScoresDownloadedCallResult;
	private CallResult<LeaderboardScoresDownloaded_t> OnLeaderboardScoresDownloadedCallResultFriends;
	private CallResult<LeaderboardScoresDownloaded_t> OnUserScoreDownloadCallResult;
	private CallResult<LeaderboardScoresDownloaded_t> OnSpecialUserScoreDownloadCallResult;
	private CallResult<LeaderboardScoresDownloaded_t> OnUserTimeDownloadCallResult;
	private CallResult<LeaderboardScoresDownloaded_t> OnUserScoreOnlyDownloadCallResult;
	private CallResult<LeaderboardScoresDownloaded_t> OnTimeAttackDownloadResult;
	private CallResult<LeaderboardScoreUploaded_t> OnScoreUploadCallResult;
	private CallResult<LeaderboardScoreUploaded_t> OnTimeUploadCallResult;
	private CallResult<LeaderboardUGCSet_t> OnLeaderboardUGCSetCallResult;
	public uint serverTime;
	public int days;
	public int weeks;
	public int months;
	/// <summary>
	/// Makes OnEnable's setup run once. It is set even when SteamManager was not initialized, so a
	/// later enable does not retry creating the CallResults.
	/// </summary>
	private bool init = false;

	/// <summary>
	/// Logs the player's Steam name once at startup, only when Steam is enabled and running.
	/// </summary>
	private void Start()
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		if (SteamManager.Initialized)
		{
			UnityEngine.Debug.Log(SteamFriends.GetPersonaName());
		}
	}

	// Use this for initialization
	void OnEnable()
	{
		// OnEnable runs on every enable; without this guard the placeholder rows and CallResults
		// would be rebuilt each time.
		if (init)
		{
			return;
		}

		if (!GameInfo.EnableSteam)
		{
			return;
		}


		cultInfo = new CultureInfo("en-US");

		// Placeholder rows let a display show "---" before the first download fills them; each
		// array holds exactly the ten rows the top-ten handlers write.
		entriesTop = new LeaderboardEntry[10];
		entriesTopFriends = new LeaderboardEntry[10];
		entriesSpecial = new LeaderboardEntry[10];
		for (int i = 0; i < 10; i++)
		{
			entriesTop[i].name = "---";
			entriesTop[i].score = "---";
			entriesTopFriends[i].name = "---";
			entriesTopFriends[i].score = "---";
			entriesSpecial[i].name = "---";
			entriesSpecial[i].score = "---";
		}

		// The CallResults exist only if SteamManager initialized. The request methods call Set on
		// them, so those methods need this branch to have run.
		if (SteamManager.Initialized)
		{
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create( OnGameOverlayActivated );
			m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);

			//************ LEADERBOARD ************
			OnLeaderboardFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
			OnTimeAttackFoundLeaderboard = CallResult<LeaderboardFindResult_t>.Create(OnTimeAttackFindResult);
			OnSpecialLeaderboardFound = CallResult<LeaderboardFindResult_t>.Create(OnSpecialLeaderboardFindResult);

			// Each request kind has its own CallResult because a CallResult tracks one pending
			// call; setting it again replaces the earlier call, so only the latest result of that
			// kind reaches its handler.
			OnLeaderboardScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
			OnSpecialScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnSpecialScoresDownloaded);
			OnLeaderboardScoresDownloadedCallResultFriends = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedFriends);
			OnUserScoreDownloadCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnUserScoreDownload);
			OnSpecialUserScoreDownloadCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnSpecialScoreDownload);
			OnUserScoreOnlyDownloadCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnUserScoreOnlyDownload);
			OnUserTimeDownloadCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnUserTimeDownload);
			OnTimeAttackDownloadResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnTimeAttackDownload);
			OnScoreUploadCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnScoreUploaded);
			OnTimeUploadCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnTimeUploaded);
			OnLeaderboardUGCSetCallResult = CallResult<LeaderboardUGCSet_t>.Create(OnLeaderboardUGCSet);
		}

		init = true;
	}

	/// <summary>
	/// Defers the find to the next Update instead of calling Steam here; the title is stored in
	/// GameInfo straight away for display.
	/// </summary>
	public void SetCurrentLeaderboard(string leaderboardID, string leaderboardTitle)
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		leaderboardFind = false;
		currentLeaderBoardID = leaderboardID;
		GameInfo.leaderboardTitle = leaderboardTitle;
	}

	public void UploadScore(int score, int characterID, float stageTime, int maxHits)
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		// Detail layout read back by the entry getters: [0] character, [1] stage time in
		// milliseconds, [2] max hits. For example, a stageTime of 83.456 is stored as 83456 and
		// read back as 83.456.
		int[] tags = new int[3];
		tags[0] = characterID;
		tags[1] = (int)(stageTime * 1000.0f);
		tags[2] = maxHits;
		// This records the attempted score, which may differ from what the board keeps when an
		// older higher score exists.
		currentScore = score;
		scoreUploaded = false;
		DebugLog("Uploading to leaderboard: " + SteamUserStats.GetLeaderboardName(m_SteamLeaderboard));
		// KeepBest on this descending board leaves the stored entry unchanged when the new score
		// is lower.
		SteamAPICall_t steamAPICall = SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, tags, tags.Length);
		OnScoreUploadCallResult.Set(steamAPICall, null);
	}

	void OnScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
	{
		// Set whenever the response arrives; m_bSuccess is only logged.
		scoreUploaded = true;

		DebugLog("[" + 1106 + " - LeaderboardScoreUploaded] - Success: " + pCallback.m_bSuccess + " -- Leaderboard ID: " + pCallback.m_hSteamLeaderboard + " -- New Score: " + pCallback.m_nScore + " -- Prev Score: " + pCallback.m_bScoreChanged + " -- Rank: " + pCallback.m_nGlobalRankNew + " -- Prev Rank: " + pCallback.m_nGlobalRankPrevious);

	}

	/// <summary>
	/// Times are stored as whole milliseconds, e.g. 65.5 seconds becomes 65500, with no detail
	/// tags.
	/// </summary>
	public void UploadTime(float sec, bool force = false)
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		timeUploaded = false;

		if (force)
		{
			// ForceUpdate overwrites the stored value even when it is better; OnUserTimeDownload
			// uses this to give a player with no time the fallback entry.
			SteamAPICall_t steamAPICall2 = SteamUserStats.UploadLeaderboardScore(m_TimeAttackLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, (int)(sec * 1000.0f), null, 0);
			OnTimeUploadCallResult.Set(steamAPICall2, null);
			return;
		}

		SteamAPICall_t steamAPICall = SteamUserStats.UploadLeaderboardScore(m_TimeAttackLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int)(sec * 1000.0f), null, 0);
		OnTimeUploadCallResult.Set(steamAPICall, null);
	}

	void OnTimeUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
	{
		timeUploaded = true;
		DebugLog("[" + 1106 + " - LeaderboardScoreUploaded] - Success: " + pCallback.m_bSuccess + " -- Leaderboard ID: " + pCallback.m_hSteamLeaderboard + " -- New Score: " + pCallback.m_nScore + " -- Prev Score: " + pCallback.m_bScoreChanged + " -- Rank: " + pCallback.m_nGlobalRankNew + " -- Prev Rank: " + pCallback.m_nGlobalRankPrevious);
	}


	/// <summary>
	/// Requests global ranks 1 to 10; this also runs automatically after the player's own score
	/// arrives.
	/// </summary>
	public void DownloadCurrentLeaderboard()
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		leaderboardFilled = false;

		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 10);
		OnLeaderboardScoresDownloadedCallResult.Set(steamAPICall, null);
	}

	/// <summary>
	/// Same ten-row global request as the main board, but against the special-event board and its
	/// own handler.
	/// </summary>
	public void DownloadSpecialEntries()
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		specialFilled = false;
		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntries(m_SpecialLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 10);
		OnSpecialScoresDownloadedCallResult.Set(steamAPICall, null);
	}

	/// <summary>
	/// Friends-only ranking of the main board; its handler copies the first ten rows into
	/// entriesTopFriends.
	/// </summary>
	public void DownloadCurrentLeaderboardFriends()
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		leaderboardFilledFriends = false;

		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 1, 10);
		OnLeaderboardScoresDownloadedCallResultFriends.Set(steamAPICall, null);
	}

	/// <summary>
	/// Requests only the local player's row, so the handler reads index 0; this is called from
	/// OnLeaderboardFindResult once the board handle is known.
	/// </summary>
	public void DownloadUserScore()
	{
		CSteamID[] users = { SteamUser.GetSteamID() };
		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SteamLeaderboard, users, users.Length);
		OnUserScoreDownloadCallResult.Set(steamAPICall, null);
	}

	public void DownloadSpecialScore()
	{
		CSteamID[] users = { SteamUser.GetSteamID() };
		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SpecialLeaderboard, users, users.Length);
		OnSpecialUserScoreDownloadCallResult.Set(steamAPICall, null);
	}

	public void DownloadUserTime()
	{
		CSteamID[] users = { SteamUser.GetSteamID() };
		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_TimeAttackLeaderboard, users, users.Length);
		OnUserTimeDownloadCallResult.Set(steamAPICall, null);
	}

	/// <summary>
	/// Builds userEntry from the player's row and then starts the top-ten download. Detail fields
	/// stay 0 from new() when the entry was uploaded without tags.
	/// </summary>
	void OnUserScoreDownload(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
		int[] tags = new int[3];
		LeaderboardEntry_t entry;
		// Index 0 is the only row, because the request named just the local player.
		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, 0, out entry, tags, tags.Length))
		{
			currentScore = entry.m_nScore;
			userEntry = new LeaderboardEntry();
			userEntry.name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
			userEntry.scoreValue = currentScore;
			userEntry.score = currentScore.ToString("N0", cultInfo);
			userEntry.rank = entry.m_nGlobalRank;
			if (entry.m_cDetails > 0 && tags != null && tags.Length > 1)
			{
				userEntry.charID = tags[0];
				userEntry.time = tags[1] / 1000.0f;
				userEntry.maxhits = tags[2];
			}
		}
		else
		{
			// -1 marks "no entry"; userEntry keeps whatever it held before.
			currentScore = -1;
		}

		// Chained here so the top ten is fetched only after this response, whether or not the
		// player had an entry.
		DownloadCurrentLeaderboard();
	}

	/// <summary>
	/// Mirrors OnUserScoreDownload for the special board but keeps the score in a local, so
	/// currentScore is untouched, and chains the special top ten.
	/// </summary>
	void OnSpecialScoreDownload(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		m_SpecialEntries = pCallback.m_hSteamLeaderboardEntries;
		int[] tags = new int[3];
		LeaderboardEntry_t entry;
		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SpecialEntries, 0, out entry, tags, tags.Length))
		{
			int newScore = entry.m_nScore;
			userEntrySpecial = new LeaderboardEntry();
			userEntrySpecial.name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
			userEntrySpecial.scoreValue = newScore;
			userEntrySpecial.score = newScore.ToString("N0", cultInfo);
			userEntrySpecial.rank = entry.m_nGlobalRank;

			if (entry.m_cDetails > 0 && tags != null && tags.Length > 1)
			{
				userEntrySpecial.charID = tags[0];
				userEntrySpecial.time = tags[1] / 1000.0f;
				userEntrySpecial.maxhits = tags[2];

				// Example: a time of 83.456 seconds formats as "01:23:45", minutes, seconds and
				// hundredths.
				TimeSpan t = TimeSpan.FromSeconds(userEntrySpecial.time);

				string answer = t.ToString(@"mm\:ss\:ff");

				DebugLog("User Score found for Special Event: " + entry.m_nScore.ToString() + " - Time: " + answer);
			}
			else
			{
				DebugLog("User Score found for Special Event: " + entry.m_nScore.ToString());
			}
		}
		else
		{
			DebugLog("No User Score found for Special Event");
		}

		// The special top ten is requested only after the player's own special row is handled.
		DownloadSpecialEntries();
	}

	/// <summary>
	/// Last step of the time-attack chain: reads the player's time, or falls back to just under an
	/// hour when none exists.
	/// </summary>
	void OnUserTimeDownload(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		// On I/O failure currentUserTime keeps its previous value and nothing is uploaded.
		if (bIOFailure)
		{
			return;
		}

		m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
		LeaderboardEntry_t entry;

		// Time entries carry no detail tags, so no buffer is passed.
		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, 0, out entry, null, 0))
		{
			// Milliseconds back to seconds: 65500 becomes 65.5.
			currentUserTime = entry.m_nScore / 1000.0f;

			TimeSpan t1 = TimeSpan.FromSeconds(currentUserTime);
			//Here backslash is must to tell that colon is
			//not the part of format, it just a character that we want in output.
			string answer1 = t1.ToString(@"mm\:ss\:ff");

			DebugLog("Personal Time: " + answer1);
		}
		else
		{
			// Fallback used when the player has no time. It matches the field's initial value and
			// is force-uploaded when the download returned no entry, so the player gets an entry.
			currentUserTime = 3599.999f;
			TimeSpan t1 = TimeSpan.FromSeconds(currentUserTime);
			string answer1 = t1.ToString(@"mm\:ss\:ff");
			DebugLog("No Time found for user - uploading time " + answer1);
			if (pCallback.m_cEntryCount == 0)
			{
				UploadTime(currentUserTime, true);
			}
		}
	}

	/// <summary>
	/// Refreshes currentScore alone without touching userEntry or chaining the top ten. A zero
	/// handle means no board has been found yet, so no request is made.
	/// </summary>
	public void DownloadUserScoreOnly()
	{
		if (m_SteamLeaderboard != new SteamLeaderboard_t(0))
		{
			CSteamID[] users = { SteamUser.GetSteamID() };
			SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SteamLeaderboard, users, users.Length);

			OnUserScoreOnlyDownloadCallResult.Set(steamAPICall, null);
		}
	}

	/// <summary>
	/// Unlike OnUserScoreDownload, this only updates currentScore, with -1 when the player has no
	/// row.
	/// </summary>
	void OnUserScoreOnlyDownload(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
		int[] tags = new int[3];
		LeaderboardEntry_t entry;


		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, 0, out entry, tags, tags.Length))
		{
			currentScore = entry.m_nScore;
		}
		else
		{
			currentScore = -1;
		}
	}

	/// <summary>
	/// Requests global ranks 1 to 5 of the time-attack board; its handler fills entriesTime and
	/// then asks for the player's time.
	/// </summary>
	public void DownloadTimeLeader()
	{
		CSteamID[] users = { SteamUser.GetSteamID() };

		SteamAPICall_t steamAPICall = SteamUserStats.DownloadLeaderboardEntries(m_TimeAttackLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 5);

		OnTimeAttackDownloadResult.Set(steamAPICall, null);

		DebugLog("SteamUserStats.DownloadLeaderboardEntriesForUsers(" + m_SteamLeaderboard + ", " + users + ", " + users.Length + ") : " + steamAPICall);
	}

	/// <summary>
	/// Fills one display row from the last download held in m_SteamLeaderboardEntries. An index
	/// past the downloaded count yields the "---" row.
	/// </summary>
	public void GetLeaderboardEntry(int index, out LeaderboardEntry entry)
	{
		// All fields get defaults first, as an out struct requires, so a failed read returns "---"
		// with -1 numbers and an empty nplnID.
		entry.name = "---";
		entry.score = "---";
		entry.time = -1f;
		entry.charID = -1;
		entry.scoreValue = -1;
		entry.maxhits = -1;
		entry.rank = -1;
		entry.nplnID = "";

		int[] tags = new int[3];
		LeaderboardEntry_t newEntry;
		// Converts the raw entry into display text; the score is formatted with cultInfo, so
		// 1234567 appears as "1,234,567".
		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, index, out newEntry, tags, tags.Length))
		{
			CSteamID userID = newEntry.m_steamIDUser;
			int newScore = newEntry.m_nScore;
			entry.name = SteamFriends.GetFriendPersonaName(userID);
			entry.score = newScore.ToString("N0", cultInfo);
			entry.scoreValue = newScore;
			entry.rank = newEntry.m_nGlobalRank;
			// m_cDetails is 0 for entries uploaded without tags, such as forced time uploads;
			// those keep -1 for character, time and hits.
			if (newEntry.m_cDetails > 0 && tags != null && tags.Length > 1)
			{
				entry.charID = tags[0];
				entry.time = tags[1] / 1000.0f; ;
				entry.maxhits = tags[2];
			}
		}
	}

	/// <summary>
	/// Same as GetLeaderboardEntry but reads the special-event download.
	/// </summary>
	public void GetSpecialEntry(int index, out LeaderboardEntry entry)
	{
		entry.name = "---";
		entry.score = "---";
		entry.time = -1f;
		entry.charID = -1;
		entry.scoreValue = -1;
		entry.maxhits = -1;
		entry.rank = -1;
		entry.nplnID = "";

		int[] tags = new int[3];
		LeaderboardEntry_t newEntry;
		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SpecialEntries, index, out newEntry, tags, tags.Length))
		{
			CSteamID userID = newEntry.m_steamIDUser;
			int newScore = newEntry.m_nScore;
			entry.name = SteamFriends.GetFriendPersonaName(userID);
			entry.score = newScore.ToString("N0", cultInfo);
			entry.scoreValue = newScore;
			entry.rank = newEntry.m_nGlobalRank;
			if (newEntry.m_cDetails > 0 && tags != null && tags.Length > 1)
			{
				entry.charID = tags[0];
				entry.time = tags[1] / 1000.0f; ;
				entry.maxhits = tags[2];
			}
		}

	}

	/// <summary>
	/// Same as GetLeaderboardEntry but reads the friends download.
	/// </summary>
	public void GetLeaderboardEntryFriends(int index, out LeaderboardEntry entry)
	{
		entry.name = "---";
		entry.score = "---";
		entry.time = -1f;
		entry.charID = -1;
		entry.scoreValue = -1;
		entry.maxhits = -1;
		entry.rank = -1;
		entry.nplnID = "";

		int[] tags = new int[3];
		LeaderboardEntry_t newEntry;
		if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntriesFriends, index, out newEntry, tags, tags.Length))
		{
			CSteamID userID = newEntry.m_steamIDUser;
			int newScore = newEntry.m_nScore;
			entry.name = SteamFriends.GetFriendPersonaName(userID);
			entry.score = newScore.ToString("N0", cultInfo);
			entry.scoreValue = newScore;
			entry.rank = newEntry.m_nGlobalRank;
			if (newEntry.m_cDetails > 0 && tags != null && tags.Length > 1)
			{
				entry.charID = tags[0];
				entry.time = tags[1] / 1000.0f; ;
				entry.maxhits = tags[2];
			}
		}
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
	}

	/// <summary>
	/// Reports the current player count from a request made in Update; a failed request only logs
	/// an error.
	/// </summary>
	private void OnNumberOfCurrentPlayers(NumberOfCurrentPlayers_t pCallback, bool bIOFailure)
	{
		if ((pCallback.m_bSuccess != 1) || bIOFailure)
		{
			UnityEngine.Debug.Log("There was an error retrieving the NumberOfCurrentPlayers.");
			return;
		}

		UnityEngine.Debug.Log("The number of players playing your game: " + pCallback.m_cPlayers);
	}

	// Update is called once per frame
	void Update()
	{
		// Keyboard.current is null when no keyboard is connected, so the P-key query is simply
		// skipped.
		bool queryPlayerCount = false;
		if (Keyboard.current != null)
        {
			var keyboard = Keyboard.current;
			queryPlayerCount = keyboard.pKey.wasPressedThisFrame;
		}

		// The CallResult is null when Steam did not initialize, which blocks the request.
		if (queryPlayerCount && m_NumberOfCurrentPlayers != null)
		{
			SteamAPICall_t steamAPICall = SteamUserStats.GetNumberOfCurrentPlayers();
			m_NumberOfCurrentPlayers.Set(steamAPICall);
			UnityEngine.Debug.Log("Called GetNumberOfCurrentPlayers()");
		}

		// Sends the find deferred by SetCurrentLeaderboard; the flag is set back first so the
		// request goes out once.
		if (!leaderboardFind)
		{
			leaderboardFind = true;
			// Creates the board if it is missing, sorted descending so higher scores rank first.
			SteamAPICall_t steamAPICall = SteamUserStats.FindOrCreateLeaderboard(currentLeaderBoardID, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
			OnLeaderboardFindResultCallResult.Set(steamAPICall, null);
		}
	}

	/// <summary>
	/// Starts the time-attack chain. FindLeaderboard does not create boards, so a missing one
	/// leaves timeFilled false.
	/// </summary>
	public void GetLeaderTimeAttack(string leaderboardID)
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		timeFilled = false;

		// Reset so a value left from a previous board cannot be mistaken for this board's record.
		currentWorldTime = float.MaxValue;
		currentTimeBoardID = leaderboardID;
		SteamAPICall_t steamAPICall = SteamUserStats.FindLeaderboard(leaderboardID);
		OnTimeAttackFoundLeaderboard.Set(steamAPICall, null);
		DebugLog("Current Leaderboard: " + leaderboardID);
	}

	public void GetLeaderboardSpecial()
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		specialEventFound = false;

		// The special board is looked up by a fixed name; specialEventFound stays false when it
		// does not exist.
		SteamAPICall_t steamAPICall = SteamUserStats.FindLeaderboard("specialEvent");
		OnSpecialLeaderboardFound.Set(steamAPICall, null);
	}

	void OnGUI()
	{
	}

	/// <summary>
	/// Stores the main board handle and starts the player-score, top-ten chain; when the board is
	/// not found the chain stops and no flag changes.
	/// </summary>
	private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		if (pCallback.m_bLeaderboardFound != 0)
		{
			m_SteamLeaderboard = pCallback.m_hSteamLeaderboard;

			// Total entries on the whole board, not just the ten that get downloaded.
			entriesCount = SteamUserStats.GetLeaderboardEntryCount(m_SteamLeaderboard);

			DebugLog("Leaderboard Loaded: " + SteamUserStats.GetLeaderboardName(m_SteamLeaderboard) + " - # of Entries: " + entriesCount.ToString());

			DownloadUserScore();
		}
	}

	private void OnTimeAttackFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		if (pCallback.m_bLeaderboardFound != 0)
		{
			m_TimeAttackLeaderboard = pCallback.m_hSteamLeaderboard;

			DownloadTimeLeader();
		}
		DebugLog("[" + 1104 + " - LeaderboardFindResult] - Leaderboard ID: " + pCallback.m_hSteamLeaderboard + " -- Leaderboard Found: " + pCallback.m_bLeaderboardFound);
	}

	private void OnSpecialLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		if (pCallback.m_bLeaderboardFound != 0)
		{
			specialEventFound = true;
			m_SpecialLeaderboard = pCallback.m_hSteamLeaderboard;
			// The download is asynchronous, so reading the name and entry count afterwards still
			// happens before its handler runs.
			DownloadSpecialScore();

			specialName = SteamUserStats.GetLeaderboardName(m_SpecialLeaderboard);
			specialEntriesCount = SteamUserStats.GetLeaderboardEntryCount(m_SpecialLeaderboard);

			DebugLog("Current Event: " + specialName + " (" + specialEntriesCount.ToString() + " entries)");
		}
		DebugLog("[" + 1104 + " - LeaderboardFindResult] - Leaderboard ID: " + pCallback.m_hSteamLeaderboard + " -- Special Leaderboard Found: " + pCallback.m_bLeaderboardFound);
	}

	/// <summary>
	/// Copies ranks 1 to 10 into entriesTop; when fewer entries exist, the remaining rows get the
	/// "---" defaults from GetLeaderboardEntry.
	/// </summary>
	private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		DebugLog("[" + 1105 + " - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- Entries: " + pCallback.m_cEntryCount);

		m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;

		leaderboardFilled = true;

		// The handle must be stored before these reads, because GetLeaderboardEntry reads it from
		// the field.
		GetLeaderboardEntry(0, out entriesTop[0]);
		GetLeaderboardEntry(1, out entriesTop[1]);
		GetLeaderboardEntry(2, out entriesTop[2]);
		GetLeaderboardEntry(3, out entriesTop[3]);
		GetLeaderboardEntry(4, out entriesTop[4]);
		GetLeaderboardEntry(5, out entriesTop[5]);
		GetLeaderboardEntry(6, out entriesTop[6]);
		GetLeaderboardEntry(7, out entriesTop[7]);
		GetLeaderboardEntry(8, out entriesTop[8]);
		GetLeaderboardEntry(9, out entriesTop[9]);
	}

	private void OnSpecialScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		DebugLog("[" + 1105 + " - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);

		m_SpecialEntries = pCallback.m_hSteamLeaderboardEntries;

		specialFilled = true;

		GetSpecialEntry(0, out entriesSpecial[0]);
		GetSpecialEntry(1, out entriesSpecial[1]);
		GetSpecialEntry(2, out entriesSpecial[2]);
		GetSpecialEntry(3, out entriesSpecial[3]);
		GetSpecialEntry(4, out entriesSpecial[4]);
		GetSpecialEntry(5, out entriesSpecial[5]);
		GetSpecialEntry(6, out entriesSpecial[6]);
		GetSpecialEntry(7, out entriesSpecial[7]);
		GetSpecialEntry(8, out entriesSpecial[8]);
		GetSpecialEntry(9, out entriesSpecial[9]);

	}

	/// <summary>
	/// Same pattern as OnLeaderboardScoresDownloaded, using the friends handle and
	/// entriesTopFriends.
	/// </summary>
	private void OnLeaderboardScoresDownloadedFriends(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		m_SteamLeaderboardEntriesFriends = pCallback.m_hSteamLeaderboardEntries;
		leaderboardFilledFriends = true;
		GetLeaderboardEntryFriends(0, out entriesTopFriends[0]);
		GetLeaderboardEntryFriends(1, out entriesTopFriends[1]);
		GetLeaderboardEntryFriends(2, out entriesTopFriends[2]);
		GetLeaderboardEntryFriends(3, out entriesTopFriends[3]);
		GetLeaderboardEntryFriends(4, out entriesTopFriends[4]);
		GetLeaderboardEntryFriends(5, out entriesTopFriends[5]);
		GetLeaderboardEntryFriends(6, out entriesTopFriends[6]);
		GetLeaderboardEntryFriends(7, out entriesTopFriends[7]);
		GetLeaderboardEntryFriends(8, out entriesTopFriends[8]);
		GetLeaderboardEntryFriends(9, out entriesTopFriends[9]);
	}

	/// <summary>
	/// Rebuilds entriesTime from the top-five download, records the best time and then requests the
	/// player's own time.
	/// </summary>
	private void OnTimeAttackDownload(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;

		// A new array per download, so references held elsewhere keep the old rows.
		entriesTime = new LeaderboardEntry[5];

		for (int i = 0; i < 5; i++)
		{
			LeaderboardEntry_t entry;
			bool getEntry = SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, i, out entry, null, 0);
			entriesTime[i] = new LeaderboardEntry();
			entriesTime[i].name = "---";
			entriesTime[i].score = "---";
			if (getEntry)
			{
				CSteamID userID = entry.m_steamIDUser;
				entriesTime[i].name = SteamFriends.GetFriendPersonaName(userID);
				float newScore = entry.m_nScore / 1000.0f;
				// Index 0 is rank 1, the board's best time.
				if (i == 0)
				{
					currentWorldTime = newScore;
				}
				TimeSpan t = TimeSpan.FromSeconds(newScore);

				string answer = t.ToString(@"mm\:ss\:ff");
				entriesTime[i].score = answer;
			}
		}

		timeFilled = true;

		// Runs last, so m_SteamLeaderboardEntries is soon replaced by the user-time download.
		DownloadUserTime();
	}

	private void OnLeaderboardUGCSet(LeaderboardUGCSet_t pCallback, bool bIOFailure)
	{
	}


	/// <summary>
	/// Marks the achievement locally, then StoreStats sends it to Steam; the returned status is
	/// only logged.
	/// </summary>
	public void UnlockAchievement( string id )
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		bool status = SteamUserStats.SetAchievement( id );
		SteamUserStats.StoreStats();
		UnityEngine.Debug.Log( "Achievement Unlocked: " + id + " (" + status + ")");
	}

	/// <summary>
	/// Turns Steam's server clock into day, week and month counters plus the next reset times
	/// stored in GameInfo.
	/// </summary>
	public void GetServerTime()
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		serverTime = SteamUtils.GetServerRealTime();
		DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		epochStart = epochStart.AddSeconds(serverTime).ToLocalTime();
		// Whole days since the epoch: 172800 seconds gives 2.
		days = (int)(Mathf.Floor(serverTime / 86400u));
		// Week w covers days 7w-3 to 7w+3. For example, days 4 to 10 give week 1 and days 11 to 17
		// give week 2.
		weeks = (days + 3) / 7;
		months = epochStart.Month;
		GameInfo.currentTime = epochStart;
		DateTime dateOffset = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		DateTime todayUTC = DateTime.Today.ToUniversalTime();
		// Midnight UTC at the start of the next day, converted to local time.
		GameInfo.nextDay = dateOffset.AddDays(days + 1).ToLocalTime();
		// Day 7w+4 is the first day of the next week; this value is not converted with
		// ToLocalTime, unlike nextDay.
		GameInfo.nextWeek = dateOffset.AddDays((weeks * 7) + 4);
		// Based on the local machine clock rather than serverTime; it gives the first day of the
		// following month.
		GameInfo.nextMonth = new DateTime(todayUTC.Year, todayUTC.Month, 1).AddMonths(1);
		GameInfo.nextSpecial = new DateTime(2024, 9, 30, 11, 0, 0, 0, System.DateTimeKind.Utc);

		DebugLog("Secs since 1st Jan. 1970 is " + serverTime.ToString());
		DebugLog("Days since 1st Jan. 1970 is " + days.ToString());
		DebugLog("Weeks since 1st Jan. 1970 is " + weeks.ToString());

		DebugLog("Current Month: " + epochStart.ToString("MMMM"));
		DebugLog("Next Month: " + GameInfo.nextMonth.ToString("MMMM"));

	}

	private void DebugLog(String debugString)
	{
	}

	/// <summary>
	/// Passes the key and value straight to Steam; the success result is only logged.
	/// </summary>
	public void SetRichPresence(String key, String value)
	{
		if (!GameInfo.EnableSteam)
		{
			return;
		}

		bool _bIsRichPresenceSet = SteamFriends.SetRichPresence(key, value);

		DebugLog("SteamFriends.SetRichPresence(" + key + ", " + value + ") : " + _bIsRichPresenceSet);
	}
}
