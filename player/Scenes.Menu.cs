using System;
using UnityEngine;

public static partial class Scenes
{
    static void BuildMenu() => Level(typeof(MenuManager));

    static void BuildTrophies() => Level(typeof(TrophyManager));
}
