/// <summary>
/// Pairs an enemy wave type with a float time; defaults to None at zero.
/// </summary>
struct SpawnInfo
{
    public EnemyWaveType spawnType;
    public float spawnTime;
}
