using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The start: boots the game through the engine stand-in and plays a script of held keys.
/// Usage: Player [--data DIR] SCRIPT. Each script line is "FRAMES [KEY...]" or "mouse X Y"; '#' starts a comment.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int i = 0;
        string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
        if (args.Length > 1 && args[0] == "--data") { data = args[1]; i = 2; }
        if (args.Length <= i)
        {
            Console.Error.WriteLine("usage: Player [--data DIR] SCRIPT");
            return 2;
        }
        Engine.SetDataPath(data);
        Scenes.Boot();
        foreach (string raw in File.ReadAllLines(args[i]))
        {
            if (!Step(raw)) continue;
            Console.WriteLine(Screen());
            if (Engine.QuitRequested) break;
        }
        return 0;
    }

    /// <summary>
    /// Runs one script line: "FRAMES [KEY...]" holds the keys for that many frames; "mouse X Y" places the mouse at
    /// that screen pixel (1920x1080, 0 0 bottom left) until the next mouse line. True when frames ran.
    /// </summary>
    public static bool Step(string raw)
    {
        string line = raw.Split('#')[0].Trim();
        if (line.Length == 0) return false;
        string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts[0] == "mouse")
        {
            VirtualInput.SetMousePosition(new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture)));
            return false;
        }
        VirtualInput.Hold(parts.Skip(1));
        for (int f = int.Parse(parts[0]); f > 0 && !Engine.QuitRequested; f--) Engine.Step();
        return true;
    }

    /// <summary>What the screen shows: the frame, the scene and the text of every active TextMeshPro.</summary>
    public static string Screen()
    {
        var texts = UnityEngine.Object.FindObjectsOfType<TextMeshPro>()
            .Where(t => t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text))
            .Select(t => "  " + t.text.Replace("\n", " / "));
        return $"frame {Time.frameCount}  scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}\n" + string.Join("\n", texts);
    }
}
