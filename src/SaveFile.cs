/*
 * Serializable record of player progress: stage flags, unlock and piece grids, scores, tutorial
 * and mode unlocks, stage times and playlist order, plus the song entry type stored in its
 * playlist array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SaveFile {
    public List<string> StageFlags;
    public bool[] CDUnlockList;
    public bool[,] CDPieceList;
    public int nextUnlockPiece;
    public int cdsUnlocked;
    public int hiscore;
    public bool tutorialComplete;
    public bool SurvivalUnlocked;
    public bool StoneUnlocked;
    /// <summary>
    /// Classic-mode counterparts of the unlock list, piece grid and counters declared above.
    /// </summary>
    public bool[] CDUnlockListClassic;
    public bool[,] CDPieceListClassic;
    public int cdsUnlockedClassic;
    public int nextUnlockPieceClassic;
    public bool[,] CDPieceListSecret;
    public float[] stageTimes;
    public float[] stageTimesClassic;
    public PlaylistInfo[] playlistInfo;
}

[System.Serializable]
public class PlaylistInfo {
    public string songName;
    public int songOrder;

    /// <summary>
    /// With this constructor declared, C# gives no parameterless one, so each entry is built with
    /// both its name and order.
    /// </summary>
    public PlaylistInfo(string songName, int songOrder) {
        this.songName = songName;
        this.songOrder = songOrder;
    }
}
