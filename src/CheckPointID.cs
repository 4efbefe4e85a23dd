/// <summary>
/// Checkpoint identifiers with None as the zero default; numbering is implicit, so inserting a
/// member before the end shifts every later value.
/// </summary>
public enum CheckPointID
{
    None,
    Altar,
    Elevator,
    BossVario,
    Assembly,
    BossLasersharks,
    Catacombs,
    BossValchemist,
    Space,
    BossSamurai,

    ElevatorSectionB,
    AssemblySectionB,
    CatacombsSectionB,

    Tutorial,
    ElevatorPart1,
    ElevatorPart2,
    Level1A,
    Level1B,
    AssemblyA,
    AssemblyB,
    CatacombsPart1,
    CatacombsPart2
}
