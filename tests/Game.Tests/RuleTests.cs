/*
 * Checks rules of GameMaster scoring and of GameInfo's save file on a booted game.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

/// <summary>Rules of the game's shared state that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void PointsSaturateAtTwoBillionAndPinTheChecks()
    {
        Game.Boot();
        Game.Frames(2);
        GameMaster master = GameInfo.gamemaster;
        master.ResetScore();
        master.AddPoints(1999999990);
        master.AddPoints(50);
        // 1999999990 + 50 would reach 2000000040, but points stop at 2000000000.
        Assert.Equal(2000000000, master.points);
        // Every check is pinned to the same ceiling, so the points and the checks still agree.
        Assert.All(master.pointChecks, p => Assert.Equal(2000000000f, p));
        master.AddPoints(5);
        Assert.Equal(2000000000, master.points);
    }

    [Fact]
    public void ProgressSurvivesASaveAndLoad()
    {
        Game.Boot();
        Game.Frames(2);
        GameInfo.isClassic = true;
        GameInfo.AddStageFlag("level1");
        // In classic mode the flag is stored with a Classic suffix, and the repeated add leaves
        // only one copy.
        GameInfo.AddStageFlag("level1");
        GameInfo.isClassic = false;
        GameInfo.CDUnlockList[3] = true;
        GameInfo.SaveStageTime(2, 80f);
        // The slower second time doesn't replace 80.
        GameInfo.SaveStageTime(2, 90f);
        GameInfo.SaveProgress();
        GameInfo.LoadProgress();
        Assert.Equal(new[] { "level1Classic" }, GameInfo.StageFlags);
        Assert.True(GameInfo.CDUnlockList[3]);
        Assert.Equal(80f, GameInfo.stageTimes[2]);
    }

    [Fact]
    public void ASaveHoldingAForeignTypeIsRefused()
    {
        Game.Boot();
        Game.Frames(2);
        string path = UnityEngine.Application.persistentDataPath + "/save.dat";
        using (FileStream f = File.Create(path))
            new BinaryFormatter().Serialize(f, new System.Collections.ArrayList { 1 });
        Assert.Throws<SerializationException>(() => GameInfo.LoadProgress());
    }
}
