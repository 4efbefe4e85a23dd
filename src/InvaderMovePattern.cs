/// <summary>
/// Eleven movement patterns; Right is zero and therefore the default value.
/// </summary>
public enum InvaderMovePattern
{
    Right,
    Left,
    Top,
    Bottom,
    Square,
    Line,
    LineRotation,
    Box,
    Spiral,
    Cyclone,
    Slinky
}
