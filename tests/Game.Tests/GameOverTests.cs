/*
 * Drives full game-over flows against a steam.json in each data folder, which the tests seed
 * beforehand and read back afterwards to see what was uploaded. GameOver boots, picks a board,
 * sets the run's results and loads the game-over scene. ToBoards then presses through the screens
 * until the board table shows, and Board pulls one board's entries from the file. Other tests
 * reach the same Steam jobs from the menu or through SteamScript directly.
 */
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The game-over screen and the game's Steam jobs: score upload, board table, retry/quit, achievements, time boards.</summary>
public class GameOverTests
{
    /// <summary>Boots into a data folder, picks the board as the menu's start does and ends a run with these results.</summary>
    static void GameOver(string data, int points, int hitsMax = 0, float stageTime = 42.5f, bool cheat = false)
    {
        VirtualInput.SetMousePosition(Vector2.zero);
        Game.Boot(data);
        Game.Frames(2);
        GameMaster m = GameInfo.gamemaster;
        // The first argument is the board name looked up in steam.json; the second is the title
        // that appears on screen.
        m.SetCurrentLeaderboard("NormalIII", "Normal - REMIX");
        Game.Frames(3);
        m.AddPoints(points);
        m.hitsMax = hitsMax;
        // Both times are set together. For example, 42.5 seconds is shown as 00:42:50 and is
        // uploaded as 42500 in the entry details.
        m.sessionTime = m.stageTime = stageTime;
        // Raising one check by 20000 puts the checks out of step with the points, which the cheat
        // test relies on.
        if (cheat) m.pointChecks[0] += 20000;
        GameInfo.CurrentStageName = "Level02_Elevator";
        // Lives start at zero; a retry is expected to bring them back to 3.
        GameInfo.CurrentLives = 0;
        SceneManager.LoadScene("GameOverV2");
        Game.Frames(2);
    }

    /// <summary>Skips the dead screen's wait and the tally, then continues to the boards.</summary>
    static void ToBoards()
    {
        // Each wait is followed by a single frame with space held, giving one press per screen.
        foreach (int wait in new[] { 40, 10, 80 })
        {
            Game.Frames(wait);
            Game.Frames(1, "space");
        }
        Game.Frames(40);
    }

    static JsonElement Board(string data, string name)
    {
        // steam.json keeps every board under "boards", each with a name and an entries array; a
        // name that isn't found throws.
        var state = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "steam.json"))).RootElement;
        foreach (JsonElement b in state.GetProperty("boards").EnumerateArray())
            if (b.GetProperty("name").GetString() == name) return b.GetProperty("entries");
        throw new Exception("no board " + name);
    }

    [Fact]
    public void GameOverUploadsTheTotalAndShowsTheBoardRankedAsDownloaded()
    {
        string data = Game.NewDataFolder();
        // Seeded board: user 1 at 50000 and user 2 at 0, both without names.
        File.WriteAllText(Path.Combine(data, "steam.json"), """{"boards":[{"name":"NormalIII","sort":2,"entries":[{"user":1,"score":50000,"details":[]},{"user":2,"score":0,"details":[]}]}]}""");
        GameOver(data, 12345, hitsMax: 3);
        Assert.Contains("00:42:50", Program.Screen());
        ToBoards();
        string screen = Program.Screen();
        // The player's entry is expected second, below the 50000 entry. Its score, 15345, is 3000
        // above the 12345 points added. Its details hold the character mode, the time in
        // milliseconds and hitsMax.
        JsonElement mine = Board(data, "NormalIII")[1];
        Assert.Equal(15345, mine.GetProperty("score").GetInt32());
        Assert.Equal((int)GameInfo.charmode + ",42500,3", string.Join(",", mine.GetProperty("details").EnumerateArray()));
        Assert.Contains("1. [unknown]", screen);
        Assert.Contains("2. Player\n  <mspace=0.375em>15,345</mspace>", screen);
        // An entry without a name is listed as [unknown].
        Assert.Contains("  [unknown]\n", screen);
        Assert.Contains("Normal - REMIX", screen);
        Assert.Equal(15345, GameInfo.hiscore);
    }

    [Fact]
    public void ASurvivalRunsScoreReachesTheMenusBoardWithItsRank()
    {
        VirtualInput.SetMousePosition(Vector2.zero);
        Game.Boot();
        Game.Frames(220);
        Game.Keys("enter enter down enter enter");
        Game.Frames(60);
        Game.Keys("enter");
        Game.Frames(200);
        Assert.Equal("Level_Survival", Game.Scene);
        GameInfo.gamemaster.AddPoints(5000);
        // Three hurts in a row end the run, and the 300 frames that follow reach the game-over
        // screens.
        for (int i = 0; i < 3; i++) UnityEngine.Object.FindObjectOfType<Savant>().CheckHurt(true, null, true);
        Game.Frames(300);
        ToBoards();
        // From the boards, down and enter quit to the menu, and the later keys open the survival
        // board there.
        Game.Keys("down enter");
        Game.Frames(480);
        Game.Keys("enter down enter enter");
        Game.Frames(60);
        string screen = Program.Screen();
        Assert.Contains("SURVIVAL - Classic Daily", screen);
        Assert.Contains("1. Player\n", screen);
        Assert.Contains("<mspace=0.4em>5,000</mspace>", screen);
    }

    [Fact]
    public void PointsThatDisagreeWithTheirChecksAreNotUploaded()
    {
        string data = Game.NewDataFolder();
        GameOver(data, 30000, cheat: true);
        Game.Frames(5);
        Assert.Contains("Cheating Detected", Program.Screen());
        // The board exists after the lookup but holds no entry.
        Assert.Equal(0, Board(data, "NormalIII").GetArrayLength());
    }

    [Theory]
    [InlineData(false, "Level02_Elevator")]
    [InlineData(true, "Menu")]
    public void RetryReloadsTheStageAndQuitGoesToTheMenu(bool down, string scene)
    {
        GameOver(Game.NewDataFolder(), 100);
        ToBoards();
        if (down) Game.Frames(1, "down");
        Game.Frames(1);
        Game.Frames(1, "enter");
        Game.Frames(10);
        Assert.Equal(scene, Game.Scene);
        // A retry refills lives to 3, while quitting leaves them at zero.
        Assert.Equal(down ? 0 : 3, GameInfo.CurrentLives);
    }

    [Fact]
    public void TheMenuGrantsTheAchievementOfADiscUnlockedInTheSave()
    {
        string data = Game.NewDataFolder();
        // The data path is set before InitGameProgress and SaveProgress so the save is written
        // where Boot will read it.
        Engine.SetDataPath(data);
        GameInfo.InitGameProgress();
        GameInfo.CDUnlockListClassic[0] = true;
        GameInfo.SaveProgress();
        Game.Boot(data);
        Game.Frames(220);
        Assert.Equal("Menu", Game.Scene);
        string steam = File.ReadAllText(Path.Combine(data, "steam.json"));
        // Only the first disc is unlocked, so the newPowers achievement is granted but allPowers
        // is not.
        Assert.Contains("\"newPowers\"", steam);
        Assert.DoesNotContain("\"allPowers\"", steam);
    }

    [Fact]
    public void TimeBoardsForceAPlaceholderTimeAndATimeAttackClearShowsItsTimeOnTheBoard()
    {
        Game.Boot();
        Game.Frames(2);
        SteamScript steam = GameInfo.gamemaster.steamScript;
        // As the stage select looks the board up: the first look-up finds no time of the player's and uploads the placeholder.
        foreach (float best in new[] { float.MaxValue, 3599.999f })
        {
            steam.GetLeaderTimeAttack("TimeAttack1");
            Game.Frames(5);
            Assert.True(steam.timeFilled);
            // First pass gives float.MaxValue, meaning no time was found. Second pass gives the
            // uploaded placeholder of 3599.999 seconds.
            Assert.Equal(best, steam.currentWorldTime);
        }
        SceneManager.LoadScene("Level02_Elevator");
        Game.Frames(2);
        GameInfo.gameplaymode = GamePlayMode.TimeAttack;
        GameInfo.gamemaster.stageTime = 30.5f;
        UnityEngine.Object.FindObjectOfType<GameManager>().ClearScreen();
        Game.Frames(120);
        Assert.Contains("  Player\n  ---\n", Program.Screen());
        Assert.Contains("<mspace=0.4em>00:30:50</mspace>", Program.Screen());
        // 30.5 seconds beats the placeholder, so it becomes the player's board time.
        Assert.Equal(30.5f, steam.currentWorldTime);
    }

    [Fact]
    public void TheMenuCountsDownToTheNextServerDayAndSetsPresence()
    {
        string data = Game.NewDataFolder();
        Game.Boot(data);
        Game.Frames(460);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // days counts whole days since the Unix epoch.
        Assert.Equal(now / 86400, GameInfo.gamemaster.steamScript.days);
        // nextDay minus currentTime must match the seconds left until the next UTC midnight, with
        // up to 15 seconds allowed for frames already run. For example, with now % 86400 = 86000
        // the range is 385 to 401.
        Assert.InRange((GameInfo.nextDay - GameInfo.currentTime).TotalSeconds, 86400 - now % 86400 - 15, 86400 - now % 86400 + 1);
        Assert.Contains("\"steam_display\": \"#mainmenu\"", File.ReadAllText(Path.Combine(data, "steam.json")));
    }
}
