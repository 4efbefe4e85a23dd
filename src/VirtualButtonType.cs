/// <summary>
/// Five virtual button kinds; Dodge is zero and therefore the default.
/// </summary>
public enum VirtualButtonType
{
    Dodge,
    Jump,
    Power,
    Grab,
    Pause
}
