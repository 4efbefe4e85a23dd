/// <summary>
/// Survival kinds numbered zero to four in order; Daily is the default.
/// </summary>
public enum SurvivalType
{
    Daily,
    Weekly,
    Random,

    Monthly,
    Special
}
