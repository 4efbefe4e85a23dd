// Stand-in for Steamworks.NET's SteamUserStats, SteamFriends, SteamUser and SteamUtils, served from SteamAPI's state file.
using System;
using System.Collections.Generic;
using System.Linq;
using static Steamworks.SteamAPI;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static Board Find(SteamLeaderboard_t board)
        {
            List<Board> boards = Server.boards;
            ulong i = board.m_SteamLeaderboard;
            // Board handles in this stub are the board's position in the saved list, counting from
            // 1, so handle 0 or one past the end gives null; Steam's handles are opaque values.
            return i >= 1 && i <= (ulong)boards.Count ? boards[(int)i - 1] : null;
        }

        static int RankOf(Board b, ulong user) => b.entries.FindIndex(e => e.user == user) + 1;

        static SteamAPICall_t Found(int index) => Call(new LeaderboardFindResult_t
        {
            m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)(index + 1)),
            m_bLeaderboardFound = (byte)(index < 0 ? 0 : 1)
        });

        /// <summary>
        /// The boards the game only looks up are set up on the server: the time boards (lowest first) are made on first
        /// find; "specialEvent" exists only while an event runs (none does: add it to steam.json to run one).
        /// </summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) => pchLeaderboardName == "specialEvent"
            ? Found(Server.boards.FindIndex(b => b.name == pchLeaderboardName))
            : FindOrCreateLeaderboard(pchLeaderboardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            List<Board> boards = Server.boards;
            if (!boards.Exists(b => b.name == pchLeaderboardName))
            {
                boards.Add(new Board { name = pchLeaderboardName, sort = eLeaderboardSortMethod });
                Save();
            }
            return Found(boards.FindIndex(b => b.name == pchLeaderboardName));
        }

        public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard) => Find(hSteamLeaderboard)?.name ?? "";

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard) => Find(hSteamLeaderboard)?.entries.Count ?? 0;

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
            Board b = Find(hSteamLeaderboard);
            if (b != null)
            {
                ulong me = SteamUser.GetSteamID().m_SteamID;
                int rank = RankOf(b, me);
                bool ascending = b.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
                int old = rank > 0 ? b.entries[rank - 1].score : 0;
                if (rank == 0 || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate || (ascending ? nScore < old : nScore > old))
                {
                    b.entries.RemoveAll(e => e.user == me);
                    b.entries.Add(new Entry { user = me, score = nScore, details = pScoreDetails?[..cScoreDetailsCount] ?? [] });
                    b.entries = (ascending ? b.entries.OrderBy(e => e.score) : b.entries.OrderByDescending(e => e.score)).ToList();
                    Save();
                    result.m_bScoreChanged = 1;
                }
                result.m_bSuccess = 1;
                result.m_nGlobalRankPrevious = rank;
                result.m_nGlobalRankNew = RankOf(b, me);
            }
            return Call(result);
        }

        static SteamAPICall_t Download(SteamLeaderboard_t board, Func<int, Entry, bool> pick)
        {
            List<Entry> entries = Find(board)?.entries ?? new List<Entry>();
            var list = entries.Select((e, i) => (rank: i + 1, entry: e)).Where(x => pick(x.rank, x.entry)).ToList();
            ulong handle = (ulong)downloads.Count + 1;
            downloads[handle] = list;
            return Call(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = board,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle),
                m_cEntryCount = list.Count
            });
        }

        /// <summary>Global takes ranks nRangeStart..nRangeEnd, Friends the user's own entry (there are no friends).</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            ulong me = SteamUser.GetSteamID().m_SteamID;
            return Download(hSteamLeaderboard, eLeaderboardDataRequest switch
            {
                ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal => (r, e) => r >= nRangeStart && r <= nRangeEnd,
                _ => (r, e) => e.user == me
            });
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers) =>
            Download(hSteamLeaderboard, (r, e) => prgUsers.Take(cUsers).Contains(new CSteamID(e.user)));

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            if (!downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var list) || index < 0 || index >= list.Count)
                return false;
            var (rank, e) = list[index];
            pLeaderboardEntry = new LeaderboardEntry_t { m_steamIDUser = new CSteamID(e.user), m_nGlobalRank = rank, m_nScore = e.score, m_cDetails = e.details.Length };
            if (pDetails != null)
                Array.Copy(e.details, pDetails, Math.Min(cDetailsMax, e.details.Length));
            return true;
        }

        /// <summary>
        /// Any name is stored and saved at once, and the result is always true, whereas Steam
        /// returns false for a name the app does not define and keeps the change until StoreStats.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (!Server.achievements.Contains(pchName))
            {
                Server.achievements.Add(pchName);
                Save();
            }
            return true;
        }

        /// <summary>
        /// This only rewrites the file and posts no stored-stats callback, unlike Steam.
        /// </summary>
        public static bool StoreStats()
        {
            Save();
            return true;
        }

        /// <summary>
        /// This always reports one player, where Steam reports how many people are playing now.
        /// </summary>
        public static SteamAPICall_t GetNumberOfCurrentPlayers() => Call(new NumberOfCurrentPlayers_t { m_bSuccess = 1, m_cPlayers = 1 });
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => Server.name;

        /// <summary>The local player's name, else the name a board entry of that user carries, else Steam's "[unknown]".</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => steamIDFriend == SteamUser.GetSteamID() ? Server.name
            : Server.boards.SelectMany(b => b.entries).FirstOrDefault(e => e.user == steamIDFriend.m_SteamID && e.name != null)?.name ?? "[unknown]";

        /// <summary>An empty value clears the key.</summary>
        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchValue))
                Server.presence.Remove(pchKey);
            else
                Server.presence[pchKey] = pchValue;
            Save();
            return true;
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// Every run gets this one fixed ID, so entries saved by earlier runs still belong to the
        /// local user; Steam returns the signed-in user's ID.
        /// </summary>
        public static CSteamID GetSteamID() => new CSteamID(76561197960265729);
    }

    public static class SteamUtils
    {
        /// <summary>
        /// This reads the local clock, not Steam's servers.
        /// </summary>
        public static uint GetServerRealTime() => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
