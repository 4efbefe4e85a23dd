/*
 * Builds the menu and trophy scenes in code. BuildMenu creates the MenuManager, then lays out each
 * page with Page, that page's buttons with Buttons and its score columns with Board. BuildTrophies
 * fills a TrophyManager with a grid of trophies, a row of discs and a done button. Page, Buttons
 * and Board all pass what they make to Set on the shared menu field, so BuildMenu must assign that
 * field before its first page. Every object comes from Child, which parents it and places it by
 * local position, and Text adds a TextMeshPro child the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public static partial class Scenes
{
    /// <summary>
    /// Shared with Page, Buttons and Board, which all write onto it. It stays null until BuildMenu
    /// sets it, and it points at the newest MenuManager if BuildMenu runs again.
    /// </summary>
    static MenuManager menu;

    /// <summary>
    /// The menu: one panel per page under ParentMaster, placed where MenuManager slides to show it (main at 20,
    /// its submenus at 40, theirs at 60 and 80), holding the page's buttons, portraits and leaderboard rows.
    /// </summary>
    static void BuildMenu()
    {
        Camera();
        menu = Obj("MenuManager", typeof(MenuManager)).GetComponent<MenuManager>();
        GameObject root = Obj("MainMenu"), master = Child(root, "Master");
        Set(menu, "ParentMainMenu", root);
        Set(menu, "ParentMaster", master);

        // Each row is read as Buttons describes: "EndlessMode survival btnSurvival" makes a
        // ButtonType.EndlessMode button with key survival and also hands it to the menu as
        // btnSurvival.
        Buttons(Page(master, "ParentMain", 20), "ButtonsMain", "Story story", "EndlessMode survival btnSurvival",
            "TimeAttackMode timeattack btnTimeAttack", "Settings settings", "Extras extras", "QuitGame quit");
        // The story and survival pages go back to the modes page, in the main page's place, at the main index.
        Buttons(Page(master, "ParentModes", 20), "ButtonsModes", "Story story", "EndlessMode survival", "BackToMain back");

        GameObject chars = Page(master, "ParentCharacterSelect", 40);
        Buttons(chars, "ButtonsCharacters", "BackToMain back");
        // Portraits sit at x = 4i - 4, so Classic, Remix and Ralradex land at -4, 0 and 4, and
        // charId is each one's place in this array.
        Set(menu, "charPortraits", new[] { CharMode.Classic, CharMode.Remix, CharMode.Ralradex }.Select((c, i) =>
        {
            var p = Child(chars, c.ToString(), 4 * i - 4, 0, typeof(CharacterPortrait), typeof(Rigidbody2D), typeof(BoxCollider2D)).GetComponent<CharacterPortrait>();
            p.GetComponent<BoxCollider2D>().size = new Vector2(3, 5);
            p.charId = i;
            p.characterType = c;
            Set(p, "txtCharacter", Text(p.gameObject, c.ToString().ToUpper()));
            return p;
        }).ToArray());

        Buttons(Page(master, "ParentStory", 60), "ButtonsStory", "EasyMode easy", "NormalMode normal", "HardcoreMode hardcore", "BackToModes back");

        GameObject stages = Page(master, "ParentStageSelect", 80), row = Child(stages, "Portraits");
        Buttons(stages, "ButtonsStageSelect", "BackToDifficulty back");
        Set(menu, "headerStage", Text(stages, "", 4));
        Set(menu, "StagePortraitParent", row);
        Set(menu, "stagePortraits", new[] { "Level01 Tutorial level1 9 -", "Level01 Altar level1 0 stage01",
            "Level02_Elevator Elevator level2 1 stage02", "LevelBossVario BossVario bossVario 2 bossVario",
            "LevelEndless Assembly level3 3 stage03", "LevelEndless BossLasersharks bossLasersharks 4 bossLasersharks",
            "LevelEndless Catacombs level4 5 stage04", "LevelEndless BossValchemist bossValchemist 6 bossValchemist",
            "LevelEndless Space level5 7 stage05", "LevelEndless BossSamurai bossSamurai 8 bossSamurai" }.Select((s, i) =>
        {
            // Each entry is "scene checkpoint flag index translationID". For example,
            // "Level02_Elevator Elevator level2 1 stage02" gives stageGoto Level02_Elevator,
            // CheckPointID.Elevator, flag level2, index 1, key stage02 and the board ID
            // TimeAttack1.
            string[] f = s.Split(' ');
            var p = Child(row, f[1], 9 * i, 0, typeof(StagePortrait)).GetComponent<StagePortrait>();
            p.stageGoto = f[0];
            // Enum.Parse throws on a name that is not a CheckPointID member, as int.Parse does on
            // a fourth field that is not a number, so a mistyped entry ends BuildMenu with an
            // exception.
            p.checkpointID = Enum.Parse<CheckPointID>(f[1]);
            p.stageFlag = f[2];
            p.stageIndex = int.Parse(f[3]);
            p.stageTranslationID = f[4];
            p.timeattackLeaderboardID = "TimeAttack" + f[3];
            return p;
        }).ToArray());
        // Both time-attack boards start hidden, since shown defaults to false. Each has five rows,
        // and both are stacked at the same spot 6 units up the page.
        Board(Child(stages, "TimeAttack", 6), "leaderboardTimeAttack", 5, "tLeaderNames", "tLeaderScores");
        Board(Child(stages, "TimeAttackFriends", 6), "leaderboardTimeAttackFriends", 5, "tLeaderFriendNames", "tLeaderFriendScores");

        GameObject survival = Page(master, "ParentSurvival", 60), board = Child(survival, "Leaderboard", 6);
        List<MenuButton> types = Buttons(survival, "ButtonsSurvival", "SurvivalDaily daily", "SurvivalWeekly weekly",
            "SurvivalMonthly monthly", "SurvivalRandom random", "SurvivalSpecial special btnSpecialEvent", "BackToModes back");
        Action[] loads = { menu.LoadDailySurvivalScores, menu.LoadWeeklySurvivalScores, menu.LoadMonthlySurvivalScores,
            menu.LoadRandomizedSurvivalScores, menu.LoadSpecialSurvivalScores };
        // Pairs loads with types by position, so only the first five survival buttons get a loader
        // and the back button gets none. Reordering the rows above would attach the wrong scores.
        for (int i = 0; i < loads.Length; i++) Set(types[i], "eventOnSelect", Event(loads[i]));
        // Unlike the time-attack boards, this one starts shown, with ten rows running from y 3
        // down to y -2.4.
        Board(board, "leaderboardSurvival", 10, "survivalLeaderNames", "survivalLeaderScores", true);
        Set(menu, "txtLeaderboardSurvialHeader", Text(board, "", 4));
        Set(menu, "txtEventEnd", Text(board, "", 3.5f));
        Set(menu, "txtEntries", Text(board, "", -4));

        GameObject detailed = Page(master, "ParentLeadeboardDetailed", 80);
        Buttons(detailed, "ButtonsLeaderboardDetailed", "BackToSurvial back");
        Set(menu, "txtLeaderboardSurvialHeaderDetailed", Text(detailed, "", 4));
        Set(menu, "txtEntriesDetailed", Text(detailed, "", -4));
        // Ten entries stacked 0.6 apart from y 3, the same spacing Board uses, ending at y -2.4.
        Set(menu, "entriesDetailed", Enumerable.Range(0, 10).Select(i => Child(detailed, "Entry", 0, 3 - 0.6f * i, typeof(LeaderboardEntryDetailed))
            .GetComponent<LeaderboardEntryDetailed>()).ToArray());

        List<MenuButton> settings = Buttons(Page(master, "ParentSettings", 40), "ButtonsSettings", "Audio audio", "Display display",
            "Rebind controls", "Language language", "Credits credits", "ClearSave - BtnClearSave", "BackToMain back");
        // settings[5] is the ClearSave button only while it stays the sixth row. Selecting it,
        // leaving it and holding it call ShowClearDisc, HideClearDisc and HoldClear.
        Set(settings[5], "eventOnSelect", Event(menu.ShowClearDisc));
        Set(settings[5], "eventOnDeselect", Event(menu.HideClearDisc));
        Set(settings[5], "eventOnHold", Event(menu.HoldClear));

        GameObject audio = Page(master, "ParentAudio", 60);
        List<MenuButton> volumes = Buttons(audio, "ButtonsAudio", "Music - btnMusic", "SFX - btnSFX", "BackToSettings back");
        foreach (var (field, i) in new[] { ("KnobMusic", 0), ("KnobVolume", 1) })
        {
            // Each knob sits at the y that Buttons gave its button and is linked to that button.
            // isMusic is true only for the first knob, which is on the Music row.
            var knob = Child(audio, field, 0, volumes[i].transform.localPosition.y, typeof(KnobSlider)).GetComponent<KnobSlider>();
            Set(knob, "button", volumes[i]);
            Set(knob, "isMusic", i == 0);
            Set(menu, field, knob);
        }
        Buttons(Page(master, "ParentDisplay", 60), "ButtonsDisplay", "Window - btnScreen", "Resolution - btnRes",
            "LockMouse - btnMouseLock", "VSync - btnVSync", "Screenshake - btnScreenshake", "ResetDisplay resetDisplay", "BackToSettings back");
        Buttons(Page(master, "ParentCredits", 60), "ButtonsCredits", "BackToSettings back");
        Buttons(Page(master, "ParentRebind", 60), "ButtonsRebind", "RebindKeyboard keyboard", "RebindGamepad gamepad",
            "GotoOther other", "ResetRebind resetControls", "BackToSettings back");
        // The menu writes the binding slots' texts; their order is that of its RebindKey/RebindGamepad cases.
        Buttons(Page(master, "ParentRebindKeyboard", 80), "ButtonsRebindKeyboard",
            Enumerable.Repeat("RebindKey", 11).Concat(new[] { "ResetRebind resetControls", "BackToRebind back" }).ToArray());
        Buttons(Page(master, "ParentRebindGamepad", 80), "ButtonsRebindGamepad",
            Enumerable.Repeat("RebindGamepadButton", 7).Concat(new[] { "ResetRebindGamepad resetControls", "BackToRebind back" }).ToArray());
        Buttons(Page(master, "ParentOtherControls", 80), "ButtonsOtherControls", "BackToRebind back");
        Buttons(Page(master, "ParentExtras", 40), "ButtonsExtras", "Trophies trophies", "BackToMain back");
    }

    /// <summary>The trophy room: one trophy per achievement, one disc per CD and the done button, under the mouse.</summary>
    static void BuildTrophies()
    {
        Camera();
        var manager = Obj("TrophyManager", typeof(TrophyManager)).GetComponent<TrophyManager>();
        // The thirty-six IDs fill a grid of 12 per row. x = -7.7 + 1.4 (i % 12) spans -7.7 to 7.7,
        // and y = 3 - 1.4 (i / 12) gives rows at 3, 1.6 and 0.2. For example, goingup, at index
        // 12, starts the second row at (-7.7, 1.6).
        manager.trophies = ("airshot allPowers ascent assembly backflip blitz breaker catacombs danceoff elusive flailerPrince flash " +
            "goingup hardcore hit100 hit200 hit300 hit400 hit500 hit1000 lasersharks lasersharksHC newPowers samurai scarecrowKing " +
            "sharkship spectralBurst thisendsnow tothetop ultimate valchemist valchemistHC vario64 varioHC variobros variotime")
            .Split(' ').Select((id, i) =>
            {
                var t = Child(manager.gameObject, id, -7.7f + 1.4f * (i % 12), 3 - 1.4f * (i / 12), typeof(Trophy), typeof(BoxCollider2D)).GetComponent<Trophy>();
                t.achievementID = id;
                return t;
            }).ToArray();
        // One disc per index below GameInfo.CDsMAX, placed 1 unit apart from x -7 on a row at y
        // -1.5, below the trophy grid.
        manager.cds = Enumerable.Range(0, GameInfo.CDsMAX).Select(i =>
        {
            var cd = Child(manager.gameObject, "CD", -7 + i, -1.5f, typeof(CDTrophy), typeof(BoxCollider2D)).GetComponent<CDTrophy>();
            cd.cdIndex = i;
            return cd;
        }).ToArray();
        manager.btnDone = Child(manager.gameObject, "Done", 7, -4, typeof(TrophyButton), typeof(BoxCollider2D)).GetComponent<TrophyButton>();
        manager.btnDone.sectionID = "optionsAch";
        manager.btnDone.keyID = "done";
    }

    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, params Type[] components)
    {
        GameObject go = Obj(name, components);
        // Assigning transform.parent keeps the world position, so localPosition is set afterwards
        // to place the object relative to its parent, with z at 0.
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    static TextMeshPro Text(GameObject parent, string text, float y = 0, float x = 0)
    {
        var t = Child(parent, "Text", x, y, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
        t.text = text;
        return t;
    }

    /// <summary>A page panel, hidden until the menu shows it.</summary>
    static GameObject Page(GameObject master, string field, float x)
    {
        GameObject page = Child(master, field, x);
        page.SetActive(false);
        Set(menu, field, page);
        return page;
    }

    /// <summary>
    /// The page's buttons, top down (over the screen, and apart enough for the volume knobs), as "ButtonType
    /// [translation key, - for none: the menu writes the text] [the menu's field for it]". Back types answer escape.
    /// </summary>
    static List<MenuButton> Buttons(GameObject page, string field, params string[] rows)
    {
        List<MenuButton> list = rows.Select((row, i) =>
        {
            string[] f = row.Split(' ');
            // The step between rows is 1.5 or 8 / count, whichever is smaller. Up to five rows sit
            // 1.5 apart from y 3, and longer pages compress: seven rows step about 1.14, ending
            // near y -3.9.
            var b = Child(page, row, 0, 3 - Mathf.Min(1.5f, 8f / rows.Length) * i, typeof(MenuButton)).GetComponent<MenuButton>();
            // Enum.Parse throws when the first word names no ButtonType. The whole spec string
            // also becomes the button object's name.
            b.buttonType = Enum.Parse<ButtonType>(f[0]);
            b.IsBackButton = f[0].StartsWith("BackTo");
            // A missing second word or "-" gives an empty key, which is used for both the label
            // and the tooltip.
            string key = f.Length > 1 && f[1] != "-" ? f[1] : "";
            Set(b, "keyID", key);
            Set(b, "tooltipKey", key);
            Set(b, "scaleSelect", 1.1f);
            Set(b, "scaleUnselected", 1f);
            Set(b, "colorSelect", new Color(1f, 0.8f, 0f));
            Set(b, "colorUnselect", Color.white);
            // A third word names the menu field for this single button, in addition to the list
            // handed over under field.
            if (f.Length > 2) Set(menu, f[2], b);
            return b;
        }).ToList();
        Set(menu, field, list);
        return list;
    }

    /// <summary>A leaderboard panel with a name and a score column of the given rows.</summary>
    static void Board(GameObject board, string field, int rows, string names, string scores, bool shown = false)
    {
        board.SetActive(shown);
        Set(menu, field, board);
        // Names and scores are two parallel arrays of text objects at the same heights, from 3
        // down in steps of 0.6, so row i of each lines up.
        Set(menu, names, Enumerable.Range(0, rows).Select(i => Text(board, "", 3 - 0.6f * i)).ToArray());
        Set(menu, scores, Enumerable.Range(0, rows).Select(i => Text(board, "", 3 - 0.6f * i)).ToArray());
    }

    /// <summary>A UnityEvent holding one persistent call, as the scene would.</summary>
    static UnityEvent Event(Action call)
    {
        var e = new UnityEvent();
        Set(e, "calls", call);
        return e;
    }
}
