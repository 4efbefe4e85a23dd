using System;
using UnityEngine;

public static partial class Scenes
{
    static void BuildGameOver() => Level(typeof(DeadScreen), typeof(ScoreTable), typeof(DemoGameover));
}
