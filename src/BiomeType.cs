/// <summary>
/// Names the biome kinds, with None first so a default value means no biome.
/// </summary>
enum BiomeType
{
    None,
    Elevator,
    ElevatorUpper,
    Assembly,
    Catacombs,
    Space,
    ClockWork,
    CatacombsUpper
}
