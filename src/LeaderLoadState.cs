/// <summary>
/// Load states from None through Complete; None is the zero default.
/// </summary>
public enum LeaderLoadState
{
    None,
    Loading,
    Loaded,
    Failed,
    Complete
}
