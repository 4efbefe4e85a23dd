using System;
using UnityEngine;

public static partial class Scenes
{
    static void Stage(params Type[] roots)
    {
        Level(roots);
        Obj("GameManager", typeof(GameManager)).tag = "GameManager";
        foreach (Type t in new[] { typeof(SFX), typeof(FocusPoint), typeof(Powerbar), typeof(GrabChainBar), typeof(Crosshair), typeof(AutoAim), typeof(FlashEffect), typeof(BossHUD) })
            Obj(t.Name, t);
        Obj("Savant", typeof(Savant), typeof(CircleCollider2D));
        Obj("Cutscene", typeof(Cutscene));
    }

    static void Movie(string next)
    {
        Camera();
        var player = Obj("IntroPlayer", typeof(IntroPlayer)).GetComponent<IntroPlayer>();
        Set(player, "nextScene", next);
        Set(player, "skippable", true);
    }
}
