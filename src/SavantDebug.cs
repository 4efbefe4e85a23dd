/// <summary>
/// Global tuning values; SavantDebugger overwrites four of them every frame.
/// </summary>
public static class SavantDebug {
    public static float MissileSpread = 35f;
    public static bool UseMissileTail = true;
    public static bool SpawnEnemies = true;
    public static int SpawnDelay = 300;
}
