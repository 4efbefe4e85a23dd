/// <summary>
/// Pop-up placement modes with None as the zero default value.
/// </summary>
public enum PopUpMode
{
    None,
    OnScreen,
    OnHUD
}
