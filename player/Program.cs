using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The start: boots the game through the engine stand-in and plays a script of held keys.
/// Usage: Player [--data DIR] SCRIPT. Each script line is "FRAMES [KEY...]"; '#' starts a comment.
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
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            VirtualInput.Hold(parts.Skip(1));
            for (int f = int.Parse(parts[0]); f > 0 && !Engine.QuitRequested; f--) Engine.Step();
            Console.WriteLine(Screen());
            if (Engine.QuitRequested) break;
        }
        return 0;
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
