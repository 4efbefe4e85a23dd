/*
 * Boots with a data folder holding PlayerPrefs.json and checks that Boot first loads the stage
 * flags and the saved music volume, then reaches the menu within 200 frames with one shared
 * translation and the start prompt.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootReachesTheMenuWithProgressAndSettingsLoaded()
    {
        string data = Game.NewDataFolder();
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"musicvolume\":0.5}");
        Game.Boot(data);
        Game.Frames(2);
        Assert.Equal("Boot", Game.Scene);
        Assert.NotNull(GameInfo.StageFlags);
        Assert.Equal(0.5f, GameInfo.musicvolume);
        Game.Frames(200);
        Assert.Equal("Menu", Game.Scene);
        Assert.True(GameInfo.gamemaster != null);
        Assert.Same(GameInfo.translation, GameInfo.gamemaster.translation);
        Assert.Contains("Press any button", Program.Screen());
    }
}
