using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootReachesTheMenuWithProgressAndSettingsLoaded()
    {
        Game.Boot();
        Game.Frames(2);
        Assert.Equal("Boot", Game.Scene);
        Assert.NotNull(GameInfo.gamemaster);
        Assert.NotNull(GameInfo.StageFlags);
        Game.Frames(600);
        Assert.Equal("Menu", Game.Scene);
        Assert.True(GameInfo.gamemaster != null);
        Assert.Same(GameInfo.translation, GameInfo.gamemaster.translation);
    }
}
