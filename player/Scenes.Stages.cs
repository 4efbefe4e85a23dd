using System;
using System.Linq;
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>A stage: the level manager (and the boss object with its components), the game manager with its HUD, menus and services, the
    /// player (and the three Ralradex gunners, switched off, with their HUD) on the first of two dodge spots, standing on the two lifts where
    /// the stage has them.</summary>
    static void Stage(Type level, params Type[] boss)
    {
        Clips();
        Camera();
        var lm = Obj(level.Name, level).GetComponent<LevelManagerBase>();
        GameObject bossObj = boss.Length > 0 ? Obj(boss[0].Name, boss) : null;
        if (bossObj != null) bossObj.tag = "Boss";
        // Savant starts before GameManager, which switches him off in Ralradex mode.
        var savant = Obj("Savant", typeof(Savant), typeof(BoxCollider2D), typeof(CircleCollider2D)).GetComponent<Savant>();
        savant.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.8f);
        var manager = Obj("GameManager", typeof(GameManager)).GetComponent<GameManager>();
        foreach (Type t in new[] { typeof(SFX), typeof(FocusPoint), typeof(Powerbar), typeof(GrabChainBar), typeof(Crosshair), typeof(AutoAim), typeof(FlashEffect), typeof(BossHUD), typeof(CDPopup) })
            Obj(t.Name, t);
        // GameManager switches on the chosen gunner in Ralradex mode.
        var gunners = new[] { typeof(Geddy), typeof(Alphonse), typeof(Twig) }.Select(t => Obj(t.Name, t).GetComponent<PlayerBase>()).ToArray();
        (lm.PlayerGeddy, lm.PlayerAlphonse, lm.PlayerTwig) = (gunners[0], gunners[1], gunners[2]);
        Obj("HUDRalradex", typeof(HUDRalradex));
        Obj("Cutscene", typeof(Cutscene), typeof(Animator));

        var spots = new GameObject[2];
        bool lifts = typeof(LevelManager_Elevator).IsAssignableFrom(level);
        for (int i = 0; i < 2; i++)
        {
            float x = i == 0 ? -1.8f : 1.8f;
            spots[i] = Obj("DodgeSpot" + i, typeof(DodgeSpot));
            spots[i].transform.position = new Vector3(x, -1.2f);
            if (!lifts) continue;
            var lift = Obj("Elevator" + (i + 1), typeof(Elevator)).GetComponent<Elevator>();
            lift.transform.position = new Vector3(x, -1.68f);
            spots[i].transform.parent = lift.transform;
            lift.DodgeSpot = spots[i];
            Set(lift, "RotationFrames", new Sprite[11]);
            spots[i].GetComponent<DodgeSpot>().elevator = lift;
            lift.chain = Obj("Chain" + i, typeof(Chain)).GetComponent<Chain>();
            lift.chain.transform.parent = lift.transform;
        }
        lm.DodgeSpots = spots;
        lm.dodgespots = spots.Select(s => s.GetComponent<DodgeSpot>()).ToList();
        if (lifts)
        {
            lm.elevatorL = spots[0].GetComponent<DodgeSpot>().elevator;
            lm.elevatorR = spots[1].GetComponent<DodgeSpot>().elevator;
            ((LevelManager_Elevator)lm).chainL = lm.elevatorL.chain;
            ((LevelManager_Elevator)lm).chainR = lm.elevatorR.chain;
        }
        foreach (PlayerBase p in gunners.Prepend(savant))
        {
            p.DodgeSpotCurrent = spots[0];
            p.transform.position = spots[0].transform.position;
            p.gameObject.SetActive(p == savant);
        }
        // The points a gunner shoots from and Otus holds it by are its children, at its own position.
        foreach (PlayerBase p in gunners)
            foreach (string part in new[] { "bulletPointUp", "bulletPointDown", "bulletPointSide", "grabPoint", p is Alphonse ? "flameBurstPoint" : null }.OfType<string>())
                Set(p, part, Child(p.gameObject, part));

        // The endless scene's own object the samurai flies from, and the drill sounds' player of the endless and survival
        // scenes (their drillSFX gets it as the scene's object of its type).
        if (lm is LevelManager_Endless endless) endless.samuraiFlyOrigin = Obj("samuraiFlyOrigin");
        if (lm is LevelManager_Endless or LevelManager_Survival) Obj("DrillSFXer", typeof(DrillSFXer));

        if (level == typeof(LevelManager_VarioBoss))
        {
            var vario = Obj("Vario", typeof(BossVario), typeof(CircleCollider2D)).GetComponent<BossVario>();
            vario.dodgespots = spots.ToList();
            vario.gameObject.SetActive(false);
            bossObj.GetComponent<BossStone>().vario = vario;
        }

        var clear = Obj("ClearScreen", typeof(ClearScreen), typeof(Animator));
        clear.SetActive(false);
        Set(manager, "clearscreen", clear.GetComponent<ClearScreen>());
        Set(clear.GetComponent<ClearScreen>(), "anim", clear.GetComponent<Animator>());
        clear.GetComponent<ClearScreen>().tClear = Text(clear, "CLEAR");
        // The time-attack board beside it shows the five entries SteamScript fetches.
        GameObject board = Child(clear, "Leaderboard");
        Set(clear.GetComponent<ClearScreen>(), "leaderboardParent", board);
        foreach (string column in new[] { "tLeaderNames", "tLeaderScores" })
            Set(clear.GetComponent<ClearScreen>(), column, Enumerable.Range(0, 5).Select(i => Text(board, "", 1 - 0.6f * i, column == "tLeaderNames" ? -1.5f : 1.5f)).ToArray());
        PauseMenu(manager, level == typeof(LevelManager_Survival));
    }

    /// <summary>The pause menu: five buttons under a menu page, and the music player page with one song per disc.</summary>
    static void PauseMenu(GameManager manager, bool survival)
    {
        var pause = Obj("PauseMenu", typeof(PauseMenu)).GetComponent<PauseMenu>();
        manager.pauseMenu = pause;
        Set(pause, "isSurvival", survival);
        var menu = Child(pause.gameObject, "Menu");
        Set(pause, "menu", menu);
        var buttons = new[] { ("resume", PauseMenuButtonType.Resume), ("retry", PauseMenuButtonType.RetryStage),
            ("playlist", PauseMenuButtonType.Playlist), ("restart", PauseMenuButtonType.Restart), ("quitGame", PauseMenuButtonType.Quit) }
            .Select((b, i) => Button(menu, b.Item1, b.Item2, i, 1.2f - 0.6f * i)).ToArray();
        Set(pause, "buttons", buttons);

        var playlist = Child(pause.gameObject, "Playlist", 0, 0, typeof(PlaylistMenu)).GetComponent<PlaylistMenu>();
        pause.playlistMenu = playlist;
        var back = Button(playlist.gameObject, "back", PauseMenuButtonType.Resume, 0, -4f);
        Set(back, "sectionID", "playlist");
        Set(playlist, "btnBack", back);
        Set(playlist, "pausemenu", pause);
        var songs = Child(playlist.gameObject, "Songs");
        Set(playlist, "songlistParent", songs);
        playlist.songlist = Enumerable.Range(0, GameInfo.CDsMAX).Select(i =>
        {
            var song = Child(songs, "Song" + i, 0, 0, typeof(Song)).GetComponent<Song>();
            song.index = i;
            song.unlockCheckBonus = i;
            song.title = GameInfo.translation.GetText("cd" + i, "title");
            return song;
        }).ToList();
        playlist.gameObject.SetActive(false);
    }

    static PauseMenuButton Button(GameObject parent, string text, PauseMenuButtonType type, int index, float y)
    {
        var b = Child(parent, "Button" + index, 0, y, typeof(PauseMenuButton)).GetComponent<PauseMenuButton>();
        b.buttonType = type;
        b.btnIndex = index;
        Set(b, "scaleOrig", 1f);
        Set(b, "sectionID", "pause");
        Set(b, "textID", text);
        return b;
    }

    /// <summary>The animation events of the clips the stages play (clips are assets): seconds into the clip, method.</summary>
    static void Clips()
    {
        var clear = new (float, string)[] { (0f, "FadeBack"), (0.25f, "ShakeBig"), (0.5f, "ShakeSmall"),
            (2.5f, "ResetGameSpeed"), (2.5f, "FadeInBack"), (3f, "ActionOnClear") };
        foreach (string s in new[] { "clearStage", "clearBoss" })
            Animator.Events[s] = clear;
        // A time-attack clear stays on the stage's time and slides its board in: no return to play.
        var timeAttack = new (float, string)[] { (0f, "FadeBack"), (0.25f, "ShakeBig"), (0.5f, "ShakeSmall"), (1f, "ShowTimeScores") };
        foreach (string s in new[] { "clearStageTimeAttack", "clearStageWorldRecord" })
            Animator.Events[s] = timeAttack;
        Animator.Events["ripple"] = new (float, string)[] { (0.5f, "TurnOffCollision"), (1f, "DestroyRipple") };
        Animator.Events["introVarioBoss"] = new (float, string)[] { (1f, "StartMusicVarioIntro"), (2f, "FenceCorrection"),
            (5f, "IntroVarioBossEnd") };
        Animator.Events["stoneBroke"] = new (float, string)[] { (0.5f, "VarioSceneSpin"), (1.5f, "VarioSceneSpinComplete"),
            (2f, "VarioWhite"), (2.2f, "VarioFadeIn"), (3f, "VarioIntroLaugh"), (3.5f, "VarioSceneSpinEnd"),
            (4f, "StopSlosh"), (4.5f, "StartVarioFight") };
    }

    static void Movie(string next)
    {
        Camera();
        var player = Obj("IntroPlayer", typeof(IntroPlayer)).GetComponent<IntroPlayer>();
        Set(player, "nextScene", next);
        Set(player, "skippable", true);
    }
}
