/// <summary>
/// Lists chester kinds with None as the zero default value.
/// </summary>
public enum ChesterType
{
    None,
    LoopDuLoop,
    Circle,
    Vertical,
    InvaderSquare,
    Secret
}
