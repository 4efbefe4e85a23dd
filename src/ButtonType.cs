/// <summary>
/// Enumerates menu button kinds, from mode and difficulty choices to settings, display, key
/// rebinding and survival variants. Values run implicitly from zero with None as the default, so
/// inserting a member anywhere but the end renumbers every later one.
/// </summary>
public enum ButtonType
{
    None,

    NormalMode,
    EndlessMode,
    TimeAttackMode,

    QuitGame,

    Settings,
    Trophies,
    Extras,
    ModeMenu,

    BackToMain,

    Music,
    SFX,
    Audio,

    BackToSettings,

    HardcoreMode,

    Language,
    Story,

    Difficulty,

    BackToModes,
    BackToDifficulty,

    ClearSave,

    EasyMode,

    SurvivalDaily,
    SurvivalWeekly,
    SurvivalRandom,

    Credits,

    Display,
    Resolution,
    Window,

    ResetDisplay,

    Classic,
    Remix,

    Rebind,
    RebindKey,
    ResetRebind,

    RebindKeyboard,
    RebindGamepad,
    ResetRebindGamepad,
    RebindGamepadButton,
    BackToRebind,

    GotoCharacterSelect,
    GotoOther,

    LockMouse,
    SurvivalMonthly,

    VSync,

    Screenshake,
    SurvivalSpecial,
    BackToSurvial
}
