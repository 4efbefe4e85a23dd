/*
 * Drives whole stages through the start's scene registry with virtual keys, mouse and pad input,
 * then checks scenes, points, screen text and GameInfo's static state. Every test boots first,
 * through Load or Game.Boot, so it starts from GameInfo's initial statics in a fresh or given data
 * folder. Private fields and methods are reached by reflection to move timers, pick a challenge or
 * fire a bolt straight into a weak spot instead of waiting for play to get there. FramesUntil and
 * Play step frames until a condition holds or a count runs out, and the assertions after them
 * check the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The stages' jobs through the start's scenes: loaded as the menu's shortcut keys load them, then keys.</summary>
public class StageTests
{
    /// <summary>
    /// Calls Program.Screen on each access, so a read after more frames sees the current text.
    /// </summary>
    static string Shown => Program.Screen();
    /// <summary>
    /// Unity returns null when no such object is active, which the `is` patterns and null checks
    /// below rely on.
    /// </summary>
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static object Field(object o, string name)
    {
        // Walks from the object's own type up through its base types until one declares the field,
        // public or not; if none does, t reaches null and the next GetField call throws.
        for (Type t = o.GetType(); ; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) is FieldInfo f) return f.GetValue(o);
    }

    /// <summary>Boots into a fresh story game and loads the stage at a checkpoint.</summary>
    static void Load(string scene, CheckPointID checkpoint, Action setup = null, string data = null)
    {
        // Boot puts GameInfo's statics back to their initial values, so the mode and checkpoint
        // below must be set after it or they would be undone.
        Game.Boot(data);
        Game.Frames(2);
        GameInfo.gameplaymode = GamePlayMode.Normal;
        GameInfo.isClassic = false;
        GameInfo.checkpointID = checkpoint;
        // Runs after the defaults above, so a setup can override isClassic or other fields before
        // the scene reads them.
        setup?.Invoke();
        SceneManager.LoadScene(scene);
        Game.Frames(2);
    }

    static void FramesUntil(int max, Func<bool> done)
    {
        // Tests done before each frame and stops at max frames without failing; the caller's
        // assertion afterwards decides.
        for (int i = 0; i < max && !done(); i++) Game.Frames(1);
    }

    [Fact]
    public void ElevatorWavesComeAndTheMouseShootsThemForPoints()
    {
        Load("Level02_Elevator", CheckPointID.Elevator);
        UnityEngine.InputSystem.VirtualInput.SetMousePosition(new Vector2(960, 900));
        // The left button is held on every one of the 600 frames.
        Game.Frames(600, "mouseleft");
        Assert.True(GameInfo.gamemaster.points > 0);
        // The score is formatted with thousands separators in GameInfo.cultInfo and must stand
        // alone on a screen line, indented two spaces.
        Assert.Contains("\n  " + GameInfo.gamemaster.points.ToString("N0", GameInfo.cultInfo) + "\n", Shown);
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Enemy"));
    }

    [Fact]
    public void InRalradexModeGeddyShootsTheElevatorsEnemiesForPoints()
    {
        Load("Level02_Elevator", CheckPointID.Elevator, () => GameInfo.charmode = CharMode.Ralradex);
        Assert.IsType<Geddy>(Find<GameManager>().P1);
        // Charge with the mouse on an enemy, then let go to fire.
        for (int shot = 0; shot < 20 && GameInfo.gamemaster.points == 0; shot++)
        {
            // 30 frames of holding the left button while the cursor follows the first enemy found;
            // the 5 released frames after them fire, and the outer loop stops once any points are
            // scored or after 20 shots.
            for (int f = 0; f < 30; f++)
            {
                if (Find<EnemyBase>() is EnemyBase e)
                    UnityEngine.InputSystem.VirtualInput.SetMousePosition((Vector2)(e.transform.position - Camera.main.transform.position) * 108 + new Vector2(960, 540));
                Game.Frames(1, "mouseleft");
            }
            Game.Frames(5);
        }
        Assert.True(GameInfo.gamemaster.points > 0);
        // The last wave shot, the stage completes: the clear screen shows.
        Find<LevelManager_Elevator>().OnLevelComplete();
        Game.Frames(120);
        Assert.Contains("CLEAR", Shown);
    }

    /// <summary>Plays as a pad player would until done: fire, sweeping the aim round every other time and else at what
    /// the game aims at, dodge, power and grab.</summary>
    static void Play(int rounds, Func<bool> done)
    {
        // On even rounds each 5-frame step holds two neighbouring directions: a = 0 gives up+up, a
        // = 1 up+right, a = 2 right+right, and a = 7 left+up, so the aim goes round through the
        // diagonals.
        string[] aims = { "up", "right", "down", "left" };
        for (int i = 0; i < rounds && !done(); i++)
        {
            for (int a = 0; a < 8; a++)
                Game.Frames(5, i % 2 == 1 ? new[] { "rightTrigger" } : new[] { "rightTrigger", "rightStick/" + aims[a / 2], "rightStick/" + aims[(a + 1) / 2 % 4] });
            // Dodges left in rounds 0 and 1 of every four and right in rounds 2 and 3, still
            // firing; each round is 40 + 4 + 3 = 47 frames.
            Game.Frames(4, "rightTrigger", i % 4 < 2 ? "leftStick/left" : "leftStick/right");
            // rightShoulder on every third round, buttonWest on the others.
            Game.Frames(3, i % 3 == 0 ? "rightShoulder" : "buttonWest");
        }
    }

    [Fact]
    public void ElevatorPlayedThroughItsLastWavesClearsThenRidesUpToTheVarioFight()
    {
        // The classic stage from its last checkpoint, with the first disc's power shot that bursts the bubbles.
        Load("Level02_Elevator", CheckPointID.ElevatorPart2, () => (GameInfo.isClassic, GameInfo.CDUnlockListClassic[(int)UnlockID.Powerbar1]) = (true, true));
        // God mode keeps the player alive however long the scripted play takes to finish the
        // waves.
        Find<GameManager>().DEBUGGodMode = true;
        Play(150, () => Find<GameManager>().LevelComplete);
        Assert.Contains("CLEAR", Shown);
        // Up to 900 frames for the clear screen to hand over to the next scene.
        FramesUntil(900, () => Game.Scene != "Level02_Elevator");
        Assert.Equal("LevelBossVario", Game.Scene);
    }

    [Fact]
    public void AnEndlessStageSkipsToItsBossOnceItsLastWaveIsShot()
    {
        Load("LevelEndless", CheckPointID.Assembly);
        var level = Find<LevelManager_Endless>();
        // The waves list is read and changed in place by reflection.
        var waves = (System.Collections.IList)Field(level, "waves");
        // From the goat squares on: shot down, the clear screen and the lasersharks come at once, not 50000 s later.
        while ((float)Field(waves[0], "startTime") < 50000f) waves.RemoveAt(0);
        // waveTime is set just under the 50000 cutoff, below the start time of every wave that was
        // kept.
        typeof(LevelManager_Endless).GetField("waveTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(level, 49999f);
        Find<GameManager>().DEBUGGodMode = true;
        // Plays until the laser shark boss object exists, or 100 rounds at most.
        Play(100, () => Find<LaserSharkManager>() != null);
        Assert.NotNull(Find<LaserSharkManager>());
    }

    [Fact]
    public void AnIdlePlayerIsHurtByTheWavesUntilTheGameIsOver()
    {
        Load("Level02_Elevator", CheckPointID.Elevator);
        // No input at all; up to 6000 frames for the waves to use up the lives and leave the
        // stage.
        FramesUntil(6000, () => Game.Scene != "Level02_Elevator");
        Assert.Equal("GameOverV2", Game.Scene);
    }

    [Fact]
    public void StoneFightBreaksToVarioAndItsDefeatPlaysTheMovieThenEndless()
    {
        Load("LevelBossVario", CheckPointID.None);
        var stone = Find<BossStone>();
        var savant = Find<Savant>();
        // The player cannot move at the start of the fight and gains control within 600 frames.
        Assert.False(savant.canmove);
        FramesUntil(600, () => savant.canmove);
        FramesUntil(400, () => GameObject.FindGameObjectsWithTag("Enemy").Length > 0);
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Enemy"));
        // The first explosion breaks the stone: control is taken away again until Vario is active
        // and the player can move once more.
        stone.HitByExplosion(Vector2.zero, 200, null);
        Assert.False(savant.canmove);
        FramesUntil(1200, () => savant.canmove);
        Assert.True(savant.canmove);
        Assert.True(Find<BossVario>().isActiveAndEnabled);
        // The second explosion ends the fight and leads to the defeat movie, which then gives way
        // to the endless stage.
        stone.HitByExplosion(Vector2.zero, 250, null);
        FramesUntil(900, () => Game.Scene != "LevelBossVario");
        Assert.Equal("MovieVarioDefeat", Game.Scene);
        FramesUntil(300, () => Game.Scene != "MovieVarioDefeat");
        Assert.Equal("LevelEndless", Game.Scene);
    }

    [Theory]
    [InlineData(CheckPointID.Assembly, "level3")]
    [InlineData(CheckPointID.BossLasersharks, "bossLasersharks")]
    [InlineData(CheckPointID.Catacombs, "level4")]
    [InlineData(CheckPointID.BossValchemist, "bossValchemist")]
    [InlineData(CheckPointID.Space, "level5")]
    [InlineData(CheckPointID.BossSamurai, "bossSamurai")]
    public void EachEndlessCheckpointStartsItsStageOrBoss(CheckPointID checkpoint, string section)
    {
        Load("LevelEndless", checkpoint);
        // Holding the right stick keeps the player busy for 300 frames while the section starts.
        Game.Frames(300, "rightStick/up");
        // Only the section started marks itself reached (the stage select's flag); a boss section is a boss fight.
        Assert.Equal(new[] { section }, GameInfo.StageFlags);
        Assert.Equal(section.StartsWith("boss"), Find<GameManager>().IsBossFight);
    }

    [Fact]
    public void SurvivalWavesRepeatForTheSameSeed()
    {
        // Lists the method name of each wave's action delegate across all pattern lists, joined by
        // commas, so two builds of the waves compare as one string.
        string Waves()
        {
            var patterns = (System.Collections.IEnumerable)Field(Find<LevelManager_Survival>(), "wavePatterns");
            return string.Join(",", patterns.Cast<System.Collections.IEnumerable>().SelectMany(l => l.Cast<object>())
                .Select(w => ((Delegate)w.GetType().GetField("action").GetValue(w)).Method.Name));
        }
        // Weekly survival takes its seed from the week number on the Steam script, so the same
        // week should give the same waves.
        void Week(int week) { GameInfo.survivalType = SurvivalType.Weekly; GameInfo.gamemaster.steamScript.weeks = week; }
        Load("Level_Survival", CheckPointID.None, () => Week(2900));
        string first = Waves();
        Assert.Contains("WAVES REMAIN", Shown);
        Load("Level_Survival", CheckPointID.None, () => Week(2900));
        Assert.Equal(first, Waves());
        // The next week number must give a different list.
        Load("Level_Survival", CheckPointID.None, () => Week(2901));
        Assert.NotEqual(first, Waves());
        // Puts the survival type back to Random once the checks are done.
        GameInfo.survivalType = SurvivalType.Random;
    }

    [Fact]
    public void ASurvivalBossChallengeEndsWhenItsBossIsBeatenAndTheWavesCountOn()
    {
        Load("Level_Survival", CheckPointID.None, () => GameInfo.survivalType = SurvivalType.Random);
        var level = Find<LevelManager_Survival>();
        object pattern = Field(level, "currentChallengePattern");
        var order = (System.Collections.IList)Field(pattern, "challengesRandomized");
        // Points the randomized challenge order at the challenge titled VARIO TIME; FindIndex
        // gives -1 when no title matches.
        pattern.GetType().GetField("currentRandomIndex").SetValue(pattern, order.Cast<object>().ToList().FindIndex(c => (string)Field(c, "title") == "VARIO TIME"));
        // A tiny delay makes the challenge start within a few frames instead of after the usual
        // wait.
        typeof(LevelManager_Survival).GetField("challengeDelay", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(level, 0.01f);
        Find<GameManager>().DEBUGGodMode = true;
        FramesUntil(300, () => Find<BossVarioEndless>() != null);
        var vario = Find<BossVarioEndless>();
        Assert.NotNull(vario);
        // A bolt that enters the weak spot takes one hp.
        float hp = (float)Field(vario, "hp");
        var spot = Find<WeakSpotVario>();
        // Takes a bolt from the player's private pool, placed at the weak spot.
        var bolt = (Bolt)typeof(Savant).GetMethod("GetBolt", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find<Savant>(), new object[] { (Vector2)spot.transform.position });
        // Calls the trigger handler directly with the bolt's collider, so the hit does not depend
        // on physics stepping.
        typeof(WeakSpotVario).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(spot, new object[] { bolt.GetComponent<Collider2D>() });
        Assert.Equal(hp - 1, (float)Field(vario, "hp"));
        // Plays until the level reports the challenge is over, or 150 rounds at most.
        Play(150, () => !(bool)Field(level, "isChallenge"));
        Assert.Null(Find<BossVarioEndless>());
        Assert.Contains("WAVES REMAIN: 8", Shown);
    }

    [Fact]
    public void SkippingAMovieFadesOutToItsNextSceneBeforeTheClipEnds()
    {
        Load("MovieVarioDefeat", CheckPointID.None);
        Game.Frames(62);
        // An after of 0: the enter key is held for that single frame and the game is not run on
        // any further.
        Game.Keys("enter", 0);
        FramesUntil(170, () => Game.Scene != "MovieVarioDefeat");
        Assert.Equal("LevelEndless", Game.Scene);
        // The frame count at the scene change bounds when the fade ended, before the clip would
        // have run out.
        Assert.InRange(Time.frameCount, 160, 175);
    }

    [Fact]
    public void EscapePausesAndResumesAndQuitGoesToTheMenu()
    {
        Load("Level02_Elevator", CheckPointID.Elevator);
        Game.Frames(60);
        Game.Keys("escape", 10);
        var manager = Find<GameManager>();
        Assert.True(manager.IsPause);
        Assert.Contains("Paused", Shown);
        Assert.Contains("Quit game", Shown);
        Game.Keys("escape", 10);
        Assert.False(manager.IsPause);
        Assert.Equal(1f, Time.timeScale);
        Game.Keys("escape", 10);
        Game.Keys("upArrow", 10);
        Game.Keys("enter", 10);
        Assert.Equal("Menu", Game.Scene);
    }

    [Fact]
    public void MusicPlayerListsAnMp3FromTheMp3FolderAndLoadsItWhenChosen()
    {
        string data = Game.NewDataFolder();
        // The music player looks for songs in an MP3 folder inside the data folder passed to Boot.
        Directory.CreateDirectory(Path.Combine(data, "MP3"));
        byte[] frame = new byte[417];
        frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90;
        // The file is 100 copies of the same 417-byte frame.
        File.WriteAllBytes(Path.Combine(data, "MP3", "Tiny Tune.mp3"), Enumerable.Repeat(frame, 100).SelectMany(f => f).ToArray());
        Game.Boot(data);
        Game.Frames(460);
        // Ten presses of insert, each held one frame with one frame after it.
        for (int i = 0; i < 10; i++) Game.Keys("insert", 1);
        // The 2 key is the menu's shortcut into the elevator stage.
        Game.Keys("2", 60);
        Assert.Equal("Level02_Elevator", Game.Scene);
        Game.Keys("escape", 10);
        Game.Keys("downArrow", 10);
        Game.Keys("downArrow", 10);
        // From the pause menu, two steps down and enter open the playlist, where the file is
        // listed by its name without extension.
        Game.Keys("enter", 10);
        Assert.Contains("Tiny Tune", Shown);
        Game.Keys("downArrow", 10);
        Game.Keys("enter", 10);
        Assert.Contains("Now playing - Tiny Tune", Shown);
        AudioClip clip = GameInfo.gamemaster.music.srcA.clip;
        // The clip keeps the file name with its extension.
        Assert.Equal("Tiny Tune.mp3", clip.name);
        Assert.InRange(clip.length, 2.5f, 2.7f);
    }

    [Fact]
    public void APlaylistOrderSetWithTheMoveKeysOutlastsRetryAndANewBoot()
    {
        string data = Game.NewDataFolder();
        Load("Level02_Elevator", CheckPointID.Elevator, null, data);
        // Keys splits on spaces: each word is pressed for one frame, then 10 frames pass before
        // the next.
        Game.Keys("escape down down enter l escape escape down enter", 10);
        Game.Keys("escape down down enter", 10);
        Assert.Equal("Disc 1", Find<PlaylistMenu>().songlist[1].title);
        // Load reboots with the same data folder, and Boot resets GameInfo's static fields, so the
        // order kept here is not carried by those fields.
        Load("Level02_Elevator", CheckPointID.Elevator, null, data);
        Game.Keys("escape down down enter", 10);
        Assert.Equal("Disc 1", Find<PlaylistMenu>().songlist[1].title);
    }

    [Fact]
    public void ADiscsLastPieceOpensItsPowerMenuAndAKeyResumesWithThePower()
    {
        Load("Level02_Elevator", CheckPointID.Elevator, () => GameInfo.isClassic = true);
        Game.Frames(60);
        var manager = Find<GameManager>();
        // Classic play starts with no power bar level unlocked.
        Assert.Equal(0, GameInfo.UnlockPowerBarLV);
        for (int i = 0; i < 4; i++)
        {
            // The four pieces of plate 0 are obtained one at a time, 60 frames apart.
            manager.P1.ObtainPiece(manager.ObtainPlatePiece(0, i), false);
            Game.Frames(60);
        }
        FramesUntil(300, () => Shown.Contains("Power shot"));
        Assert.Contains("Disc 1", Shown);
        Assert.True(manager.IsPause);
        Assert.Equal(1, GameInfo.UnlockPowerBarLV);
        GameInfo.gamemaster.multiplyer = 5;
        manager.classicHits = 3;
        // With a multiplier of 5 and 3 classic hits, 100 base points are expected to come to 180.
        Assert.Equal(180, manager.CalculatePoints(100));
        Game.Frames(150);
        Game.Keys("enter", 10);
        Assert.False(manager.IsPause);
        Assert.True(manager.P1.canmove);
        // Sets classic mode back off at the end of the test.
        GameInfo.isClassic = false;
    }

    [Fact]
    public void ACheckpointShowsItsMarkerAndRetryFromThePauseMenuResumesThere()
    {
        Load("Level02_Elevator", CheckPointID.Elevator);
        Game.Frames(60);
        // The true argument makes the checkpoint show its on-screen marker.
        Find<GameManager>().SetCheckpoint(CheckPointID.ElevatorSectionB, true);
        Game.Frames(2);
        Assert.Contains("Checkpoint", Shown);
        Game.Keys("escape", 10);
        Game.Keys("downArrow", 10);
        // One step down from the top of the pause menu and enter choose retry.
        Game.Keys("enter", 2);
        Assert.Equal(CheckPointID.ElevatorSectionB, GameInfo.checkpointID);
        // The retried stage starts its wave clock at the checkpoint's time, not from zero.
        Assert.True((float)Field(Find<LevelManager_Elevator>(), "waveTime") >= 4997f);
    }

    [Fact]
    public void AClassicPlayersExperienceGivesTheSameLevelInTheNextStage()
    {
        // 53,600 is past level 8's threshold as LevelUp counts it (1,000, then steps of 1,500 more each level).
        Load("Level02_Elevator", CheckPointID.Elevator, () => (GameInfo.isClassic, GameInfo.exp) = (true, 53600f));
        // The level is read from the player's private boltLVL field right after the scene loads.
        Assert.Equal(8, (int)Field(Find<Savant>(), "boltLVL"));
        GameInfo.isClassic = false;
    }

    [Fact]
    public void APooledBulletLaunchedAgainAfterAChainIsSpentByItsHit()
    {
        Load("Level02_Elevator", CheckPointID.Elevator);
        DangerBullet bullet = Find<LevelManagerBase>().GetBullet();
        bullet.LaunchChain(Vector2.zero, false, false, null);
        // The same pooled bullet is launched as a chain, then relaunched as a regular shot before
        // any hit.
        bullet.LaunchRegular(Vector2.zero, new Vector2(0.1f, 0f));
        bullet.OnHit();
        // One hit must return the bullet to the pool inactive.
        Assert.False(bullet.gameObject.activeSelf);
    }

    [Fact]
    public void PointsLivesCheckpointsAndRetriesFollowTheMode()
    {
        Load("Level02_Elevator", CheckPointID.Elevator);
        var manager = Find<GameManager>();
        manager.P1.superboltHits = 2;
        // Two superbolt hits are expected to triple the base points: 100 becomes 300.
        Assert.Equal(300, manager.CalculatePoints(100));
        foreach (var (mode, cap) in new[] { (GamePlayMode.Normal, 5), (GamePlayMode.Easy, 7), (GamePlayMode.Hardcore, 3) })
        {
            GameInfo.gameplaymode = mode;
            manager.CurrentLives = 3;
            // Starting from 3 lives, six gains would give 9, more than each mode's cap of 5, 7 or
            // 3.
            for (int i = 0; i < 6; i++) manager.GainLife();
            Assert.Equal(cap, manager.CurrentLives);
            GameInfo.checkpointID = CheckPointID.Elevator;
            manager.SetCheckpoint(CheckPointID.ElevatorPart1);
            // Hardcore keeps the checkpoint it had; the other modes take the new one.
            Assert.Equal(mode == GamePlayMode.Hardcore ? CheckPointID.Elevator : CheckPointID.ElevatorPart1, GameInfo.checkpointID);
        }
        GameInfo.gameplaymode = GamePlayMode.Easy;
        GameInfo.CurrentLives = 1;
        // Easy mode with 1 life left is expected to retry with 5 lives.
        manager.RetryStage();
        Assert.Equal(5, GameInfo.CurrentLives);
        // Sets the mode back to Normal once the checks are done.
        GameInfo.gameplaymode = GamePlayMode.Normal;
    }
}
