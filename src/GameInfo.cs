/*
 * Keeps game-wide state in static fields that the rest of the game reads and writes directly, and
 * persists two parts of it. Settings go to PlayerPrefs under fixed keys: LoadSettings and
 * SaveSettings mirror each other, and both reach key bindings through gamemaster.input. Progress
 * is copied into a SaveFile and serialized to save.dat under persistentDataPath. LoadProgress
 * resets progress through InitGameProgress and then copies the saved values back, with a binder
 * limiting which types the stream may contain. SaveStageTime, AddStageFlag and ClearSave rewrite
 * the file as soon as they change something, and Init sets the number culture, logging and display
 * at startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;


public static class GameInfo
{
    /// <summary>
    /// These display and audio defaults hold until LoadSettings overwrites them from PlayerPrefs;
    /// ResWidth and ResHeight are not among the saved keys.
    /// </summary>
    static public bool IsFullscreen = true;
    static public int ResWidth = 1920;
    static public int ResHeight = 1080;

    static public bool canContinueToMenu = true;
    static public bool UseAimAssist = false;

    static public string currentLeaderBoardID = "normal";
    static public string leaderboardTitle = "Normal";

    static public bool CarryOverMusic;
    static public StringBuilder stringBuilder;
    static public KeyboardLayout keyboardLayout;

    static public string SpecialEventName = "<sprite name=fire>SURVIVAL - WYRM SEASON<sprite name=fire>";
    static public int SpecialEventSeed = 252359;
    static public ControllerType controlType = ControllerType.Keyboard;
    static public GamePlayMode gameplaymode = GamePlayMode.Normal;

    static public GotoStage gotostage;
    static public CheckPointID checkpointID;


    static public CharMode charmode;
    static public Gunner currentGunner;

    static public bool TimeAttackAll = false;

    static public SurvivalType survivalType = SurvivalType.Daily;

    static public bool IsTutorial = true;
    static public bool AddHeartsOnPickup = true;

    static public bool LockMouse = false;
    static public bool VSync = false;

    static public bool EnableSteam = true;

    static public bool UsingController = false;

    static public float mastervolume = 1;
    static public float musicvolume = 1;


    static public bool isClassic;
    static public bool CanGrabBigEnemies = false;

    static public bool comingFromStageSelect;

    static public bool ReturnToStageSelect;

    //Bonus Music Disks

    static public int CDsMAX = 15;
    static public int CDsMAXClassic = 10;

    /// <summary>
    /// Static initializers run in source order, so CDsMAX and CDsMAXClassic must stay above these
    /// arrays; declared below them, the arrays would be created with length 0.
    /// </summary>
    static public bool[] CDUnlockList = new bool[CDsMAX];
    /// <summary>
    /// The second dimension holds four pieces per CD; nextUnlockPiece starts at 4 and LoadProgress
    /// raises any smaller saved value back to 4.
    /// </summary>
    static public bool[,] CDPieceList = new bool[CDsMAX, 4];
    static public int nextUnlockPiece = 4;


    static public bool[] CDUnlockListClassic = new bool[CDsMAXClassic];
    static public bool[,] CDPieceListClassic = new bool[CDsMAXClassic, 4];
    static public int nextUnlockPieceClassic = 4;

    /// <summary>
    /// Two secret CDs with four pieces each; unlike the other CD arrays, InitGameProgress and
    /// ClearCDs do not recreate it, and it is only overwritten on load.
    /// </summary>
    static public bool[,] CDPieceListSecret = new bool[2, 4];

    /// <summary>
    /// Best clear time per stage index; a value of 0 or less means no time has been recorded yet,
    /// which SaveStageTime relies on.
    /// </summary>
    static public float[] stageTimes = new float[10];
    static public float[] stageTimesClassic = new float[10];

    //Unlockables
    static public bool UnlockAll = true;
    static public bool IsFilming = false;
    static public bool DevMode = false;

    static public bool IsTouchControls = false;

    static public float shootVolume = .9f;

    static public bool UnlockBarrage = true;
    static public bool UnlockAutoFill = true;

    static public int CurrentCDIndex = -1;

    static public System.Globalization.CultureInfo cultInfo;

    static public int translationIndex = 0;
    static public string translationID = "en";

    static public bool godMode;

    static public int selectedStageIndex;
    static public string CurrentStageName = "Level02_Elevator";
    static public string SceneToUnload;

    static public string OSTname = "musicVario";

    static public int particleFX = 1;

    static public List<string> StageFlags;

    static public int MaxSpells = 3;
    /// <summary>
    /// Sized from MaxSpells when the class initializes; assigning MaxSpells later does not resize
    /// this array.
    /// </summary>
    static public SpellType[] CurrentSpells = new SpellType[MaxSpells];

    static public int cdsUnlocked;
    static public int cdsUnlockedClassic;

    static public bool tutorialComplete;

    static public PlaylistInfo[] playlistInfo;

    static public bool EnableScreenshake = true;
    static public bool EnableSuperboltArmPos = true;

    static public PopUpMode PopUpMode = PopUpMode.OnScreen;

    static public int airshots;
    static public int backflips;

    static public int UnlockPowerBarLV;
    static public bool UnlockSplitBolts;
    static public bool UnlockPremonition;
    static public int UnlockedJumps;
    static public bool UnlockAirShot;
    static public bool UnlockSpinDash;
    static public bool UnlockUltraShot;
    static public bool UnlockChains;
    static public bool UnlockBulletGrab;
    static public bool UnlockStone;

    static public bool UnlockOvercharge;
    static public bool UnlockSupercharge;
    static public bool UnlockJumpBolt;

    static public float exp;
    static public int superhits;

    static public int songIndex = 0;

    static public AudioClip currentOST;
    /// <summary>
    /// Must be assigned before LoadSettings or SaveSettings runs, since both call into
    /// gamemaster.input for key bindings.
    /// </summary>
    static public GameMaster gamemaster;
    static public TranslationMaster translation;
    static public MusicManager music;

    static public bool SurvivalUnlocked;
    static public bool IsPaused;

    static public int CurrentLives;

    static public float CurrentPower;
    static public float CurrentOvercharge;
    static public float CurrentSupercharge;

    static public bool TutorialShown;

    static public int hiscore;

    static public int ticks;
    static public int ticksUnscaled;

    static public bool isShakeTick;
    static public bool isShakeTickUnscaled;

    static public DateTime currentTime;
    static public DateTime nextDay;
    static public DateTime nextWeek;
    static public DateTime nextMonth;
    static public DateTime nextSpecial;
    static public bool isOnline = true;

    /// <summary>
    /// Booleans are stored as ints (1 true, 0 false). Missing keys fall back to fullscreen on, full
    /// volume, screenshake on, mouse unlocked and vsync off.
    /// </summary>
    static public void LoadSettings()
    {
        IsFullscreen = (PlayerPrefs.GetInt("isfullscreen", 1) == 1) ? true : false;
        mastervolume = PlayerPrefs.GetFloat("mastervolume", 1f);
        musicvolume = PlayerPrefs.GetFloat("musicvolume", 1f);
        keyboardLayout = (KeyboardLayout)PlayerPrefs.GetInt("keyboardLayout", 0);
        translationIndex = PlayerPrefs.GetInt("languageIndex", 0);
        EnableScreenshake = (PlayerPrefs.GetInt("screenshake", 1) == 1) ? true : false;

        // The cursor lock and vsync are applied here, not just stored, so loaded settings take
        // effect without a restart.
        LockMouse = (PlayerPrefs.GetInt("lockmouse", 0) == 1) ? true : false;
        Cursor.lockState = (LockMouse) ? CursorLockMode.Locked : CursorLockMode.None;

        VSync = (PlayerPrefs.GetInt("vsync", 0) == 1) ? true : false;
        if (VSync) QualitySettings.vSyncCount = 1;
        else QualitySettings.vSyncCount = 0;

        gamemaster.input.LoadKeyBindings();
    }

    /// <summary>
    /// Writes the same keys LoadSettings reads, in the same int encoding, so a save followed by a
    /// load round-trips every setting.
    /// </summary>
    static public void SaveSettings()
    {
        PlayerPrefs.SetInt("isfullscreen", IsFullscreen ? 1 : 0);
        PlayerPrefs.SetInt("keyboardLayout", (int)keyboardLayout);
        PlayerPrefs.SetFloat("mastervolume", mastervolume);
        PlayerPrefs.SetFloat("musicvolume", musicvolume);
        PlayerPrefs.SetInt("languageIndex", translationIndex);
        PlayerPrefs.SetInt("lockmouse", LockMouse ? 1 : 0);
        PlayerPrefs.SetInt("vsync", VSync ? 1 : 0);
        PlayerPrefs.SetInt("screenshake", EnableScreenshake ? 1 : 0);
        gamemaster.input.SaveKeyBindings();
        // Writes the modified preferences to disk now rather than leaving them pending.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Replaces the CD arrays with fresh all-false arrays and an empty flag list, so later writes
    /// never touch arrays shared with an earlier save. Split bolts and premonition are switched on
    /// here for every new or loaded game.
    /// </summary>
    static public void InitGameProgress()
    {
        UnlockSplitBolts = true;
        UnlockPremonition = true;

        StageFlags = new List<string>();
        CDUnlockList = new bool[CDsMAX];
        CDPieceList = new bool[CDsMAX, 4];
        nextUnlockPiece = 4;
        cdsUnlocked = 0;

        CDUnlockListClassic = new bool[CDsMAXClassic];
        CDPieceListClassic = new bool[CDsMAXClassic, 4];
        nextUnlockPieceClassic = 4;
        cdsUnlockedClassic = 0;
    }

    static void WriteSwitchData(BinaryWriter writer)
    {

    }

    static void ReadSwitchData(BinaryReader reader)
    {

    }

    /// <summary>
    /// Opens save.dat or creates it, then serializes a SaveFile built from the current progress
    /// fields in one pass and closes the stream.
    /// </summary>
    static public void SaveProgress()
    {
        string path = Application.persistentDataPath + "/save.dat";
        FileStream fileStream;

        if (File.Exists(path))
        {
            fileStream = File.OpenWrite(path);
        }
        else
        {
            fileStream = File.Create(path);
        }

        SaveFile save = new SaveFile {
            CDUnlockList = GameInfo.CDUnlockList,
            CDPieceList = GameInfo.CDPieceList,
            cdsUnlocked = GameInfo.cdsUnlocked,
            nextUnlockPiece = GameInfo.nextUnlockPiece,

            CDUnlockListClassic = GameInfo.CDUnlockListClassic,
            CDPieceListClassic = GameInfo.CDPieceListClassic,
            cdsUnlockedClassic = GameInfo.cdsUnlockedClassic,
            nextUnlockPieceClassic = GameInfo.nextUnlockPieceClassic,

            CDPieceListSecret = GameInfo.CDPieceListSecret,
            StoneUnlocked = GameInfo.UnlockStone,
            hiscore = GameInfo.hiscore,
            StageFlags = GameInfo.StageFlags,
            tutorialComplete = GameInfo.tutorialComplete,
            SurvivalUnlocked = GameInfo.SurvivalUnlocked,
            stageTimes = GameInfo.stageTimes,
            stageTimesClassic = GameInfo.stageTimesClassic,
            playlistInfo = GameInfo.playlistInfo,
        };

        // BinaryFormatter writes the whole SaveFile graph, including the flag list and playlist
        // objects, into the stream.
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(fileStream, save);
        fileStream.Close();
    }

    /// <summary>
    /// Progress is always reset first, so with no save file the method returns leaving default
    /// progress rather than stale values.
    /// </summary>
    static public void LoadProgress()
    {
        InitGameProgress();

        string path = Application.persistentDataPath + "/save.dat";
        FileStream fileStream;

        if (File.Exists(path))
        {
            fileStream = File.OpenRead(path);
        }
        else 
        {
            return;
        }

        BinaryFormatter formatter = new BinaryFormatter();
        // The binder runs for every type named in the stream; a disallowed type makes Deserialize
        // throw, and this method does not catch it.
        formatter.Binder = new SaveFileBinder();
        SaveFile save = (SaveFile)formatter.Deserialize(fileStream);
        fileStream.Close();

        hiscore = save.hiscore;
        StageFlags = save.StageFlags;

        tutorialComplete = save.tutorialComplete;
        SurvivalUnlocked = save.SurvivalUnlocked;
        UnlockStone = save.StoneUnlocked;

        cdsUnlocked = save.cdsUnlocked;
        nextUnlockPiece = save.nextUnlockPiece;
        // A saved value below 4, such as 0, becomes 4, matching the starting value
        // InitGameProgress sets.
        if (nextUnlockPiece < 4) nextUnlockPiece = 4;

        cdsUnlockedClassic = save.cdsUnlockedClassic;
        nextUnlockPieceClassic = save.nextUnlockPieceClassic;
        if (nextUnlockPieceClassic < 4) nextUnlockPieceClassic = 4;

        // Copies element by element into the arrays InitGameProgress just allocated, looping over
        // the saved length; a null field leaves the fresh all-false array in place.
        if (save.CDUnlockList != null)
        {
            for (int i = 0; i < save.CDUnlockList.Length; i++)
            {
                CDUnlockList[i] = save.CDUnlockList[i];
            }
        }

        if (save.CDPieceList != null)
        {
            for (int i = 0; i < save.CDPieceList.GetLength(0); i++)
            {
                // The inner bound is fixed at 4 pieces per CD, matching the second dimension every
                // piece array is created with.
                for (int j = 0; j < 4; j++)
                {
                    CDPieceList[i, j] = save.CDPieceList[i, j];
                }
            }
        }

        if (save.CDPieceListSecret != null)
        {
            for (int i = 0; i < save.CDPieceListSecret.GetLength(0); i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    CDPieceListSecret[i, j] = save.CDPieceListSecret[i, j];
                }
            }
        }

        if (save.CDUnlockListClassic != null)
        {
            for (int i = 0; i < save.CDUnlockListClassic.Length; i++)
            {
                CDUnlockListClassic[i] = save.CDUnlockListClassic[i];
            }
        }

        if (save.CDPieceListClassic != null)
        {
            for (int i = 0; i < save.CDPieceListClassic.GetLength(0); i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    CDPieceListClassic[i, j] = save.CDPieceListClassic[i, j];
                }
            }
        }

        // Unlike the CD arrays, stage times are not reset by InitGameProgress, so entries beyond
        // the saved length keep their previous values.
        if (save.stageTimes != null)
        {
            for (int i = 0; i < save.stageTimes.Length; i++)
            {
                stageTimes[i] = save.stageTimes[i];
            }
        }

        if (save.stageTimesClassic != null)
        {
            for (int i = 0; i < save.stageTimesClassic.Length; i++)
            {
                stageTimesClassic[i] = save.stageTimesClassic[i];
            }
        }

        // With no saved playlist, playlistInfo keeps whatever value it held before loading.
        if(save.playlistInfo != null)
        {
            playlistInfo = save.playlistInfo;
        }
    }

    // Only lets the save file resolve the game's own types and plain data types.
    sealed class SaveFileBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves the type named in the stream and throws a SerializationException unless
        /// IsAllowed accepts it, which stops LoadProgress.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Type not allowed in save file: " + typeName);
            return type;
        }

        /// <summary>
        /// Checks recursively. bool[,] reduces to bool, a primitive, so it is accepted.
        /// List&lt;string&gt; passes the generic-collection branch because its argument, string, is
        /// accepted. Dictionary&lt;string, object&gt; fails because object is neither primitive nor
        /// in the game's assembly.
        /// </summary>
        static bool IsAllowed(Type type)
        {
            if (type.IsArray) return IsAllowed(type.GetElementType());
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)) return true;
            // Any type compiled into the same assembly as SaveFile is accepted, including SaveFile
            // itself.
            if (type.Assembly == typeof(SaveFile).Assembly) return true;
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic" && type.Assembly == typeof(List<string>).Assembly)
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!IsAllowed(arg)) return false;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Keeps only improvements in the table for the current mode. With a stored 0 and time 42.5,
    /// 42.5 is stored and saved. With a stored 40 and time 42.5, nothing changes and nothing is
    /// written.
    /// </summary>
    static public void SaveStageTime(int index, float time)
    {
        if (isClassic)
        {
            if (stageTimesClassic[index] <= 0f || time < stageTimesClassic[index])
            {
                stageTimesClassic[index] = time;
                SaveProgress();
            }
        }
        else
        {
            if (stageTimes[index] <= 0f || time < stageTimes[index])
            {
                stageTimes[index] = time;
                SaveProgress();
            }
        }
    }

    /// <summary>
    /// Allocates new arrays instead of clearing the old ones, and resets the unlock counters to the
    /// same starting values InitGameProgress uses.
    /// </summary>
    static public void ClearCDs()
    {
        CDUnlockList = new bool[CDsMAX];
        CDPieceList = new bool[CDsMAX, 4];
        cdsUnlocked = 0;
        nextUnlockPiece = 4;

        CDUnlockListClassic = new bool[CDsMAXClassic];
        CDPieceListClassic = new bool[CDsMAXClassic, 4];
        cdsUnlockedClassic = 0;
        nextUnlockPieceClassic = 4;
    }

    /// <summary>
    /// Resets score, CDs, flags, tutorial, survival and stone, then saves at once. Stage times,
    /// secret pieces and the playlist stay as they are. StageFlags must already exist, as it does
    /// after InitGameProgress or LoadProgress.
    /// </summary>
    static public void ClearSave()
    {
        hiscore = 0;
        ClearCDs();
        StageFlags.Clear();
        tutorialComplete = false;
        SurvivalUnlocked = false;
        UnlockStone = false;
        SaveProgress();
    }

    /// <summary>
    /// Flags are kept per mode: in classic mode "Boss" is stored as "BossClassic". A flag already
    /// present is ignored, so the file is rewritten only when a new flag is added.
    /// </summary>
    static public void AddStageFlag(string flag)
    {
        string str = flag;
        if (isClassic) str = flag + "Classic";

        if (!StageFlags.Contains(str))
        {
            StageFlags.Add(str);
            SaveProgress();
        }
    }

    static public void Init()
    {
        // Formats numbers as in "en-US" but with the separators swapped, so 1234.5 printed with
        // "N1" becomes "1.234,5".
        cultInfo = new System.Globalization.CultureInfo("en-US");
        cultInfo.NumberFormat.NumberDecimalSeparator = ",";
        cultInfo.NumberFormat.NumberGroupSeparator = ".";

        // After this, Debug.Log calls made through the Unity logger, including Logger.Log, produce
        // no output.
        Debug.unityLogger.logEnabled = false;
        if (stringBuilder == null)
            stringBuilder = new StringBuilder();

		InitDisplay();
    }

    /// <summary>
    /// Applies the current VSync field (one sync per vertical blank or none) and requests 60 frames
    /// per second.
    /// </summary>
    static public void InitDisplay()
    {
        if (VSync) QualitySettings.vSyncCount = 1;
        else QualitySettings.vSyncCount = 0;

        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Maps ids 0, 1 and 2 to display names; any other id, including negatives, returns "---".
    /// </summary>
    static public string GetCharacterName(int id)
    {
        string str = "---";

        switch (id)
        {
            case 0:
                str = "CLASSIC";
                break;
            case 1:
                str = "REMIX";
                break;
            case 2:
                str = "RALRADEX";
                break;
        }
        return str;
    }
}

static public class Logger
{
    /// <summary>
    /// Passes the text straight to Debug.Log, so Init's logging switch silences it too.
    /// </summary>
    static public void Log(string log)
    {
        UnityEngine.Debug.Log(log);
    }
}
