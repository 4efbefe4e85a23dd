using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game through the start's scene registry in a fresh data folder and steps it.</summary>
public static class Game
{
    static readonly (FieldInfo, object)[] initial = typeof(GameInfo).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null) is Array a ? a.Clone() : f.GetValue(null))).ToArray();

    public static string NewDataFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void Boot(string data = null)
    {
        // A fresh start in this process: the game's static state back to its initial values.
        foreach (var (field, value) in initial) field.SetValue(null, value is Array a ? a.Clone() : value);
        Engine.SetDataPath(data ?? NewDataFolder());
        Scenes.Boot();
    }

    public static void Frames(int n, params string[] keys)
    {
        VirtualInput.Hold(keys);
        for (int i = 0; i < n; i++) Engine.Step();
    }

    /// <summary>Each key is pressed for one frame, then the game runs on for the given frames.</summary>
    public static void Keys(string keys, int after = 30)
    {
        foreach (string k in keys.Split(' '))
        {
            Frames(1, k);
            Frames(after);
        }
    }

    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>Boots to the menu, then loads a stage as the menu's shortcut keys do, and returns its GameManager.</summary>
    public static GameManager Stage(string scene = "Level02_Elevator")
    {
        Boot();
        Frames(200);
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        Frames(2);
        return UnityEngine.Object.FindObjectOfType<GameManager>();
    }
}
