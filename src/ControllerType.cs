/// <summary>
/// Two controller kinds; Gamepad is zero and therefore the default value.
/// </summary>
public enum ControllerType
{
    Gamepad,
    Keyboard
}
