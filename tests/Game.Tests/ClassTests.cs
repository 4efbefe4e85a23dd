/*
 * Runs a black hole and a time-attack stage clear on a stage built by Game.Stage, and checks what
 * each does to a bolt and to the saved stage times.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The game's own classes that src/ lacked, reached the way the game reaches them.</summary>
public class ClassTests
{
    [Fact]
    public void BlackHoleDrainsABoltThatEntersIt()
    {
        GameManager gm = Game.Stage();
        var hole = new GameObject("hole").AddComponent<BlackHole>();
        hole.gameObject.AddComponent<CircleCollider2D>();
        hole.manager = gm;
        hole.SetPos(new Vector2(3, 3));
        // The bolt prefab is read by reflection from the Prefab_Bolt field of the scene's Savant,
        // public or not. The copy is placed 0.3 units from the hole's centre.
        Bolt prefab = (Bolt)typeof(Savant).GetField("Prefab_Bolt", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Object.FindObjectOfType<Savant>());
        Bolt bolt = Object.Instantiate(prefab, new Vector3(3.3f, 3), Quaternion.identity);
        bolt.Init(gm, 0, bolt.transform.position);
        Game.Frames(20);
        // Passes if the bolt was deactivated or destroyed within the 20 frames.
        Assert.False(bolt.gameObject.activeSelf && bolt != null);
    }

    [Fact]
    public void TimeAttackClearSavesTheTimeOfTheStageTheLevelNamed()
    {
        GameManager gm = Game.Stage();
        GameInfo.gameplaymode = GamePlayMode.TimeAttack;
        Assert.Equal(1, AutosplitData.levelIndex);
        GameInfo.gamemaster.stageTime = 42f;
        gm.ClearScreen();
        Assert.Equal(42f, GameInfo.stageTimes[1]);
        // The sum shows the clear wrote only into slot 1, the index that AutosplitData holds.
        Assert.Equal(42f, GameInfo.stageTimes.Sum());
    }
}
