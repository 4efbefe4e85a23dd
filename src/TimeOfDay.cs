/// <summary>
/// Wave lighting, passed on as the bubble level of the bats' shield: Dark (classic) gives level 1.
/// </summary>
public static class TimeOfDay
{
    public const int Day = 0;
    public const int Dark = 1;
}
