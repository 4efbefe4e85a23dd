/// <summary>
/// Stage and player state kept for an external speed-run autosplitter. levelIndex also picks the
/// stage's slot in GameInfo.stageTimes; the menu sets -1. The stage name its callers pass is not kept.
/// </summary>
public static class AutosplitData
{
    public static int levelIndex;
    public static bool canMove;
    public static bool isDead;

    public static void SetStageInfo(int levelIndex, string stageName)
    {
        AutosplitData.levelIndex = levelIndex;
    }
}
