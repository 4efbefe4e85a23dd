/// <summary>
/// GameObject tag names.
/// </summary>
public static class Tags
{
    public const string DangerBullet = "DangerBullet";
}
