// Stand-in for Steamworks.NET's client core: SteamAPI, call results and callbacks, handle and result types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Steamworks
{
    public record struct CSteamID(ulong m_SteamID);
    public record struct SteamAPICall_t(ulong m_SteamAPICall);
    public record struct SteamLeaderboard_t(ulong m_SteamLeaderboard);
    public record struct SteamLeaderboardEntries_t(ulong m_SteamLeaderboardEntries);

    public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal, k_ELeaderboardDataRequestFriends }
    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending }
    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1 }
    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate }

    public struct LeaderboardEntry_t { public CSteamID m_steamIDUser; public int m_nGlobalRank, m_nScore, m_cDetails; }
    public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
    public struct LeaderboardScoresDownloaded_t { public SteamLeaderboard_t m_hSteamLeaderboard; public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
    public struct LeaderboardScoreUploaded_t { public byte m_bSuccess, m_bScoreChanged; public SteamLeaderboard_t m_hSteamLeaderboard; public int m_nScore, m_nGlobalRankNew, m_nGlobalRankPrevious; }
    public struct LeaderboardUGCSet_t { }
    public struct NumberOfCurrentPlayers_t { public byte m_bSuccess; public int m_cPlayers; }
    public struct GameOverlayActivated_t { }

    /// <summary>Delivers the result of one call, on the first RunCallbacks after it was made. A new Set drops the call set before.</summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate func;
        SteamAPICall_t call;

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T> { func = func };

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) this.func = func;
            call = hAPICall;
            // Results in this stub always arrive with bIOFailure false, while Steamworks.NET can
            // report true when the request failed.
            SteamAPI.waiting[hAPICall.m_SteamAPICall] = r => { if (call == hAPICall) { call = default; this.func?.Invoke((T)r, false); } };
        }
    }

    /// <summary>There is no overlay, so nothing ever posts GameOverlayActivated_t.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        /// <summary>
        /// The handler is dropped and never called, unlike Steamworks.NET, which registers it for
        /// every callback of that type.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();
    }

    public static class SteamAPI
    {
        internal class Entry { public ulong user; public string name; public int score; public int[] details; }
        internal class Board { public string name; public ELeaderboardSortMethod sort; public List<Entry> entries = new(); }
        internal class State
        {
            public string name = "Player";
            public List<string> achievements = new();
            public Dictionary<string, string> presence = new();
            public List<Board> boards = new();
        }

        static readonly JsonSerializerOptions json = new() { IncludeFields = true, WriteIndented = true };
        static string path;
        static State state;
        static ulong lastCall;
        static List<(ulong, object)> done = new();
        internal static Dictionary<ulong, Action<object>> waiting = new();
        internal static Dictionary<ulong, List<(int rank, Entry entry)>> downloads = new();

        /// <summary>Read from steam.json under persistentDataPath, again whenever that folder changes.</summary>
        internal static State Server
        {
            get
            {
                string p = Path.Combine(Application.persistentDataPath, "steam.json");
                if (state == null || p != path)
                {
                    path = p;
                    state = File.Exists(p) ? JsonSerializer.Deserialize<State>(File.ReadAllText(p), json) : new State();
                }
                return state;
            }
        }

        internal static void Save()
        {
            State s = Server;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(s, json));
        }

        internal static SteamAPICall_t Call(object result)
        {
            done.Add((++lastCall, result));
            return new SteamAPICall_t(lastCall);
        }

        /// <summary>
        /// This always succeeds and first empties the cached state and all queued calls, whereas
        /// Steamworks.NET returns false when the Steam client is not running.
        /// </summary>
        public static bool Init()
        {
            Shutdown();
            return true;
        }

        public static void RunCallbacks()
        {
            var ready = done;
            done = new();
            foreach (var (call, result) in ready)
                if (waiting.Remove(call, out var deliver)) deliver(result);
        }

        public static void Shutdown()
        {
            state = null;
            done.Clear();
            waiting.Clear();
            downloads.Clear();
        }
    }
}
