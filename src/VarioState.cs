/// <summary>
/// Five states; Spawn is zero and therefore the default value.
/// </summary>
public enum VarioState
{
    Spawn,
    Push,
    Idle,
    HorizontalStomp,
    VerticalStomp
}
