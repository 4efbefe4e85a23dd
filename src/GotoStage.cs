/// <summary>
/// Stage targets with None as zero default; numbering follows declaration order.
/// </summary>
public enum GotoStage
{
    None,
    Debug,

    Level1,
    Level2,

    Assembly,
    Catacombs,
    Space,

    VarioBoss,
    LaserSharkBoss,
    ValchemistBoss,
    SamuraiBoss,

    CatacombsEmpty
}
