/// <summary>
/// Lists bounce variants, numbered from zero in declared order, so Mini is the default.
/// </summary>
public enum BounceType
{
    Mini,
    MiniSoft,
    Soft,
    Hard,
    HardSoft,
    HardFast
}
