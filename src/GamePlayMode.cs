/// <summary>
/// Lists play modes; Normal is zero and therefore the default value.
/// </summary>
public enum GamePlayMode
{
    Normal,
    Hardcore,
    Survival,
    Impossible,
    Easy,
    TimeAttack
}
