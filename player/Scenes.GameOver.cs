using TMPro;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The dead screen's texts, the score table's four lines (above the screen until it drops in) and the game-over menu
    /// (hidden until the table is continued): its two buttons (retry, quit) and five global and five friends rows.
    /// </summary>
    static void BuildGameOver()
    {
        Level(typeof(FlashEffect));
        var dead = Obj("DeadScreen", typeof(DeadScreen)).GetComponent<DeadScreen>();
        GameObject table = Obj("ScoreTable", typeof(ScoreTable)), menu = Obj("DemoGameover", typeof(DemoGameover));
        table.transform.position = new Vector3(0, 15, 0);
        var score = table.GetComponent<ScoreTable>();
        TextMeshPro results = Text(table, "", 3), next = Text(table, "", -3);
        next.enabled = false;
        Set(score, "isGameoverTable", true);
        foreach (var (field, text) in new[] { ("txtResults", results), ("txtContinue", next) })
        {
            Set(score, field, text);
            Set(dead, field, text);
        }
        string[] lines = { "lineScore", "lineHits", "lineTime", "lineTotal" };
        for (int i = 0; i < lines.Length; i++)
            Set(score, lines[i], Child(table, lines[i], 0, 1.5f - i, typeof(ScoreLine)).GetComponent<ScoreLine>());

        var demo = menu.GetComponent<DemoGameover>();
        TextMeshPro retry = Text(menu, "", -2.5f), quit = Text(menu, "", -3.2f);
        Set(demo, "btn", new[] { retry, quit });
        Set(dead, "txtRetry", retry);
        Set(dead, "txtQuit", quit);
        Rows(demo, "Global", "AllTime", -4);
        Rows(demo, "Friends", "Friends", 4);
        menu.SetActive(false);
    }

    /// <summary>Five ScorescreenEntry rows whose name and score texts are also the menu's text rows.</summary>
    static void Rows(DemoGameover demo, string entries, string texts, float x)
    {
        var rows = new ScorescreenEntry[5];
        TextMeshPro[] names = new TextMeshPro[5], scores = new TextMeshPro[5];
        for (int i = 0; i < 5; i++)
        {
            GameObject row = Child(demo.gameObject, entries + i, x, 2 - 0.6f * i, typeof(ScorescreenEntry));
            rows[i] = row.GetComponent<ScorescreenEntry>();
            Set(rows[i], "txtName", names[i] = Text(row, "", 0, -1.5f));
            Set(rows[i], "txtScore", scores[i] = Text(row, "", 0, 1.5f));
        }
        Set(demo, "scores" + entries, rows);
        Set(demo, "txtNames" + texts, names);
        Set(demo, "txtScores" + texts, scores);
    }
}
