using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// What each scene holds, registered with the engine stand-in by the name the game loads it by: the game's own root
/// objects. Everything a scene or asset would also have held is left to the stand-in's blank placeholders.
/// </summary>
public static partial class Scenes
{
    public const string BootScene = "Boot";
    static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

    /// <summary>Registers every scene and loads the boot scene.</summary>
    public static void Boot()
    {
        Engine.Reset();
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "..", "MP3"));
        Register();
        Engine.Boot(BootScene);
    }

    public static void Register()
    {
        Engine.PrefabData = PrefabData;
        Engine.PrefabHolds = f => f.DeclaringType == typeof(Savant) && f.Name == "Prefab_BoltSuper" ? new[] { typeof(BoltSuper) }
            : f.DeclaringType == typeof(HudHeart) && f.Name == "Prefab_HeartDebris" ? new[] { typeof(HeartDebris) }
            // survival's shark ship (BossShipSurvival) comes without the endless stage's LaserSharkManager
            : f.DeclaringType == typeof(SharkShip) && f.Name == "sharkManager" ? Type.EmptyTypes : null;
        Engine.RegisterScene(BootScene, BuildBoot);
        Engine.RegisterScene("Menu", BuildMenu);
        Engine.RegisterScene("Trophies", BuildTrophies);
        Engine.RegisterScene("MovieIntro", () => Movie("Level01"));
        Engine.RegisterScene("MovieVarioDefeat", () => Movie("LevelEndless"));
        Engine.RegisterScene("MovingEnding", () => Movie("GameOverV2"));
        Engine.RegisterScene("MovingEndingSecret", () => Movie("GameOverV2"));
        Engine.RegisterScene("Level01", () => Stage(typeof(LevelManagerBase)));
        Engine.RegisterScene("Level02_Elevator", () => Stage(typeof(LevelManager_Elevator)));
        Engine.RegisterScene("LevelBossVario", () => Stage(typeof(LevelManager_VarioBoss), typeof(BossStone), typeof(CircleCollider2D), typeof(Animator)));
        Engine.RegisterScene("LevelEndless", () => Stage(typeof(LevelManager_Endless)));
        Engine.RegisterScene("Level_Survival", () => Stage(typeof(LevelManager_Survival)));
        Engine.RegisterScene("GameOverV2", BuildGameOver);
    }

    /// <summary>What a prefab holds that a blank placeholder lacks: an enemy's hit points and the tags the code finds objects by.</summary>
    static void PrefabData(Component c)
    {
        if (c is EnemyBase e && e.HP == 0) e.HP = 1;
        // A plain bullet is smaller than the kinds the code sizes itself (0.3 to 0.45).
        if (c is DangerBullet) c.GetComponent<CircleCollider2D>().radius = 0.2f;
        // A boss's first-phase health: the lasershark total is its buffer plus three sharks of 100.
        if (c is BossBase b) Set(b, "hpMAX", b is LaserSharkManager ? 400f : b is BossSamuraiEndless ? 400f : 500f);
        // A survival boss's health where its code sets none: the 150 the vario triplets and the shark set themselves.
        if (c is BossBaseSurvival sb) Set(sb, "hpMAX", 150f);
        // Each of the three sharks knows its place in the fight, and so its attack (survival's BREAKER, FLASH, BLITZ too).
        if (c is LaserSharkManager || c is BossSharkSurvival)
        {
            var list = (System.Collections.IList)c.GetType().GetField("sharks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
            for (int i = 0; i < list.Count; i++) ((BossLaserShark)list[i]).sharkID = i;
        }
        c.tag = c switch
        {
            BossBase or BossLaserShark or BossStone => "Boss",
            EnemyBase => "Enemy",
            DangerBullet => "DangerBullet",
            Hurtable => "Hurtable",
            Bolt => "Bolt",
            SpecialShot => "Bullet",
            EnemyCluster => "Cluster",
            PlatePiece => "PlatePiece",
            ScoreFX => "ScoreFX",
            _ => c.tag,
        };
    }

    static GameObject Obj(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static void Camera() => Obj("Main Camera", typeof(Camera)).tag = "MainCamera";

    static void Level(params Type[] roots)
    {
        Camera();
        foreach (Type t in roots) Obj(t.Name, t);
    }

    static void BuildBoot()
    {
        Camera();
        GameObject master = Obj("GameMaster", typeof(GameMaster), typeof(InputController), typeof(PlayerInput),
            typeof(TranslationMaster), typeof(MusicManager), typeof(SteamManager), typeof(SteamScript));

        InputActionAsset asset = InputActionAsset.FromJson(File.ReadAllText(DataFile("Controls.inputactions")));
        var input = master.GetComponent<InputController>();
        master.GetComponent<PlayerInput>().actions = asset;
        master.GetComponent<PlayerInput>().onControlsChanged += p => input.OnInputChanged();
        Set(input, "inputActions", asset);
        Wire(asset, "Move", input.SetMove);
        Wire(asset, "Look", input.SetAim);
        Wire(asset, "Grab", input.SetGrab);
        Wire(asset, "Power", input.SetPower);
        Wire(asset, "Jump", input.SetJump);
        Wire(asset, "Start", input.SetStart);
        Wire(asset, "Confirm", input.SetConfirm);
        Wire(asset, "Back", input.SetBack);
        Wire(asset, "Shoot", input.SetShoot);
        Wire(asset, "Repeat", input.SetRepeat);
        Wire(asset, "ResetPlaylist", input.SetResetPlaylist);

        master.GetComponent<TranslationMaster>().localizations = new[] { Localization("en", "English.txt"), Localization("no", "Norwegian.txt") };

        Obj("Logo", typeof(CalbeRiaLogo));
    }

    /// <summary>A language the Language button cycles through: its locale id and its text in TranslationMaster's format.</summary>
    static SO_Localization Localization(string id, string file)
    {
        var localization = ScriptableObject.CreateInstance<SO_Localization>();
        localization.localeID = id;
        localization.localization = new TextAsset(File.ReadAllText(DataFile(file)));
        return localization;
    }

    /// <summary>PlayerInput's "Invoke Unity Events" wiring, as the boot scene would hold it.</summary>
    static void Wire(InputActionAsset asset, string action, Action<InputAction.CallbackContext> handler)
    {
        InputAction a = asset["Player/" + action];
        a.started += handler;
        a.performed += handler;
        a.canceled += handler;
    }
}
