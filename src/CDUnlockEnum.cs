/// <summary>
/// Indexes GameInfo.CDUnlockList. Ultimate is the last of the GameInfo.CDsMAX discs.
/// </summary>
public enum CDUnlockEnum
{
    Ultimate = 14
}
