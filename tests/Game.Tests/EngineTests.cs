using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The engine's part as the game's own classes go through it.</summary>
public class EngineTests
{
    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void GameMasterSurvivesASceneLoadWhileTheSceneGoes()
    {
        Game.Boot();
        GameMaster master = Object.FindObjectOfType<GameMaster>();
        CalbeRiaLogo logo = Object.FindObjectOfType<CalbeRiaLogo>();
        Game.Frames(200);
        Assert.Equal("Menu", Game.Scene);
        Assert.True(logo == null);
        Assert.Same(master, GameInfo.gamemaster);
        Assert.True(master != null && master.music != null);
    }

    [Fact]
    public void InstantiatedBoltIsItsOwnCopyAndAwakeRunsAtOnce()
    {
        GameManager gm = Game.Stage();
        Bolt prefab = Field<Bolt>(Object.FindObjectOfType<Savant>(), "Prefab_Bolt");
        Bolt bolt = Object.Instantiate(prefab, new Vector3(1, 2), Quaternion.identity);
        Assert.Equal(new Vector3(1, 2), bolt.transform.position);
        // Awake made the bolt's tail at once, and the bolt's renderer is in the copy, not the prefab's.
        Assert.True(Field<BoltTailShape>(bolt, "tail") != null);
        SpriteRenderer render = Field<SpriteRenderer>(bolt, "render");
        Assert.Same(bolt.transform, render.transform.parent ?? render.transform);
        Assert.NotSame(Field<SpriteRenderer>(prefab, "render"), render);
    }

    [Fact]
    public void BoltEnteringAnEnemyHitsIt()
    {
        GameManager gm = Game.Stage();
        Game.Frames(120);
        EnemyBase enemy = Object.FindObjectsOfType<EnemyBase>().First(e => e.HP > 0);
        int hp = enemy.HP;
        Bolt bolt = Object.Instantiate(Field<Bolt>(Object.FindObjectOfType<Savant>(), "Prefab_Bolt"), enemy.transform.position, Quaternion.identity);
        bolt.Init(gm, 0, enemy.transform.position);
        Game.Frames(1);
        Assert.True(enemy.HP < hp);
    }

    [Fact]
    public void SettingsWrittenInOneRunAreReadInTheNext()
    {
        string data = Game.NewDataFolder();
        Game.Boot(data);
        Game.Frames(200);
        GameInfo.musicvolume = 0.25f;
        GameInfo.SaveSettings();
        GameInfo.musicvolume = 1f;
        Game.Boot(data);
        Game.Frames(200);
        Assert.Equal(0.25f, GameInfo.musicvolume);
    }
}
