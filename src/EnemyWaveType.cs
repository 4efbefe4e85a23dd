/// <summary>
/// Wave kinds with explicit numbers zero through six, so reordering keeps each value.
/// </summary>
public enum EnemyWaveType
{
    None = 0,
    WaveComplete = 1,
    FodderNormal = 2,
    FodderCircle = 3,
    FodderWheel = 4,
    FodderSerpent = 5,
    Action = 6
}
