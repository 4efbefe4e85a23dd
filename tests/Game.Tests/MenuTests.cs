/*
 * Drives the main menu and its pages with keys through Game.Keys and reads the result back as
 * trimmed screen lines from Shown. ToMain boots, waits out the intro and passes the title.
 * Unlocked prepares a data folder with a save and a seeded steam.json before the boot. Script
 * feeds raw lines to Program.Step for mouse work. Tests that boot again on the same data folder
 * check what the menu saved.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The menu's jobs, driven by keys (and the mouse) through the start's Menu and Trophies scenes.</summary>
public class MenuTests
{
    static string[] Shown => Program.Screen().Split('\n').Select(l => l.Trim()).ToArray();

    /// <summary>Boots, skips the intro and leaves the title screen.</summary>
    static void ToMain(string data = null)
    {
        VirtualInput.SetMousePosition(Vector2.zero);
        Game.Boot(data);
        Game.Frames(220);
        Game.Keys("enter enter");
    }

    /// <summary>A data folder whose save has survival (so time attack) and the first classic stage unlocked.</summary>
    static string Unlocked(string steam)
    {
        string data = Game.NewDataFolder();
        // Set before InitGameProgress and SaveProgress so the save lands in the new folder the
        // boot will load.
        Engine.SetDataPath(data);
        GameInfo.InitGameProgress();
        GameInfo.SurvivalUnlocked = true;
        GameInfo.StageFlags.Add("level1Classic");
        GameInfo.SaveProgress();
        // steam is the raw contents of the boards array, so an empty string gives an empty list.
        File.WriteAllText(Path.Combine(data, "steam.json"), "{\"boards\":[" + steam + "]}");
        return data;
    }

    /// <summary>Runs lines of the start's script.</summary>
    static void Script(params string[] lines)
    {
        foreach (string line in lines) Program.Step(line);
    }

    [Fact]
    public void MainMenuShowsItsButtonsAndLockedTimeAttackIsInert()
    {
        ToMain();
        // Skip(2) drops the first two screen lines, and the locked entry shows as ???.
        Assert.Equal(new[] { "Play the story.", "Story", "Survival", "???", "Settings", "Extras", "Quit" }, Shown.Skip(2).ToArray());
        // down down lands on the locked entry, and enter opens nothing: the main list stays and no
        // CLASSIC page appears.
        Game.Keys("down down enter");
        Assert.Contains("Quit", Shown);
        Assert.DoesNotContain("CLASSIC", Shown);
    }

    [Fact]
    public void NewStoryGameOnFreshDataPlaysTheIntroThenLevel01()
    {
        ToMain();
        Game.Keys("enter enter enter");
        Game.Frames(200);
        Assert.Equal("MovieIntro", Game.Scene);
        Game.Frames(300, "enter");
        Assert.Equal("Level01", Game.Scene);
    }

    [Fact]
    public void ButtonsOpenTheirPagesAndEscapeGoesBack()
    {
        ToMain();
        // Each step starts from the page the previous one left open, so every key string is
        // relative to it.
        foreach (var (keys, page) in new[] {
            ("up up up enter", "Clear save"), ("enter", "Music - 100%"), ("escape down enter", "VSYNC: OFF"),
            ("escape down enter", "Other controls"), ("enter", "<color=#FB57B4>Jump:</color> Space"),
            ("escape down enter", "<color=#FB57B4>Aim:</color> Right Stick"), ("escape escape escape down enter", "Trophies"),
            ("escape up up up up enter", "RALRADEX"), ("enter", "Hardcore"), ("escape", "Survival"), ("up enter", "Quit") })
        {
            Game.Keys(keys);
            Assert.Contains(page, Shown);
        }
        Assert.DoesNotContain("Easy", Shown);
    }

    [Fact]
    public void ARebindTakesTheNextKeyAndIsReadBackNextRun()
    {
        string data = Game.NewDataFolder();
        ToMain(data);
        // The keys reach the Shoot binding on the controls page, and the k pressed after that
        // becomes the binding.
        Game.Keys("up up up enter down down enter enter enter k");
        Assert.Contains("<color=#FB57B4>Shoot:</color> K", Shown);
        Game.Keys("escape escape");
        Game.Boot(data);
        Game.Frames(220);
        Assert.Equal("K", GameInfo.gamemaster.input.GetShootButtonText(0));
    }

    [Fact]
    public void AudioVolumesAndWindowedDisplayChangeAndAreSaved()
    {
        string data = Game.NewDataFolder();
        ToMain(data);
        // Each left lowers a volume by 10%: two on music give 80%, and one on sound gives 90%.
        Game.Keys("up up up enter enter left left down left");
        Assert.Contains("Music - 80%", Shown);
        Assert.Contains("Sound - 90%", Shown);
        Game.Keys("escape down enter enter");
        Assert.Contains("Display: windowed", Shown);
        Game.Keys("escape");
        ToMain(data);
        Game.Keys("up up up enter enter");
        Assert.Contains("Music - 80%", Shown);
        // Sound at 90% is kept as mastervolume 0.9.
        Assert.Equal(0.9f, GameInfo.mastervolume, 3);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
    }

    [Fact]
    public void LanguageShowsTheMenuInNorwegianKeepsItNextBootAndReturnsToEnglish()
    {
        string data = Game.NewDataFolder();
        ToMain(data);
        Game.Keys("up up up enter down down down enter");
        Assert.Contains("Endre språket.", Shown);
        ToMain(data);
        Assert.Contains("Innstillinger", Shown);
        Game.Keys("up up up enter down down down enter");
        Assert.Contains("Change the language.", Shown);
    }

    [Fact]
    public void SurvivalPageDownloadsTheSelectedBoardWithRanks()
    {
        // The board name carries today's day count since the Unix epoch, which the current daily
        // board uses. The second entry has no name and is expected to show as Player.
        string data = Unlocked("{\"name\":\"DailyClassic" + System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400 + "\",\"sort\":2,\"entries\":[{\"user\":5,\"name\":\"Rival\",\"score\":900,\"details\":[2,65000,12]}," +
            "{\"user\":76561197960265729,\"score\":500,\"details\":[]}]}");
        ToMain(data);
        Game.Keys("down enter enter");
        Game.Frames(30);
        string[] shown = Shown;
        Assert.Contains("SURVIVAL - Classic Daily", shown);
        Assert.Contains("# of entries: 2", shown);
        // Ranked by score, 900 above 500, with --- after the last entry.
        Assert.Equal(new[] { "1. Rival", "2. Player", "---" }, shown.SkipWhile(l => !l.StartsWith("1.")).Take(3).ToArray());
        Assert.Contains("<mspace=0.4em>900</mspace>", shown);
    }

    [Fact]
    public void TimeAttackStageSelectShowsTheStageBoardAndStartsTheStage()
    {
        string data = Unlocked("{\"name\":\"TimeAttack0Classic\",\"sort\":1,\"entries\":[{\"user\":5,\"score\":61500,\"details\":[]}]}");
        ToMain(data);
        Game.Keys("down down enter enter");
        Assert.Contains("Stage 1 - Altar", Shown);
        // A time score of 61500 shows as 01:01:50: 61.5 seconds is 1 minute, 1 second and 50
        // hundredths.
        Assert.Contains("<mspace=0.4em>01:01:50</mspace>", Shown);
        Game.Keys("enter");
        Game.Frames(40);
        Assert.Equal("Level01", Game.Scene);
        Assert.Equal(CheckPointID.Altar, GameInfo.checkpointID);
    }

    [Fact]
    public void HoldingConfirmOnClearSaveClearsTheProgress()
    {
        ToMain(Unlocked(""));
        Game.Keys("up up up enter down down down down down");
        // Confirm is held for 100 frames rather than pressed once.
        Game.Frames(100, "enter");
        Assert.Contains("Save cleared", Shown);
        Assert.Empty(GameInfo.StageFlags);
        Assert.False(GameInfo.SurvivalUnlocked);
    }

    [Fact]
    public void TrophiesOpenByMouseShowTheirTextsAndDoneReturnsToTheMenu()
    {
        ToMain();
        Game.Keys("up up enter");
        // Screen pixels of world points: Trophies (0, 3), the first two trophies (-7.7, 3) and (-6.3, 3), Done (7, -4).
        Script("mouse 960 864", "2", "1 mouseleft", "2");
        Assert.Equal("Trophies", Game.Scene);
        Assert.Contains("Discs collected", Shown);
        Script("mouse 128 864", "2");
        Assert.Contains("Air Shot", Shown);
        Assert.Contains("Land 10 air shots.", Shown);
        Script("mouse 279 864", "2");
        Assert.Contains("Unlock the last power.", Shown);
        Script("mouse 1716 108", "2", "1 mouseleft", "2");
        Assert.Equal("Menu", Game.Scene);
    }
}
