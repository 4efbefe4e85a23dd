/// <summary>
/// Spell kinds with None as zero default; values follow declaration order.
/// </summary>
public enum SpellType
{
    None,

    Fireball,
    Ghost,
    Chainsaw,
    Meteor,
    Homer,
    LightningBall,
    Bomb,
    BatBullet,
    VarioBlock
}
