/// <summary>
/// Three keyboard layouts; QWERTY is zero and therefore the default.
/// </summary>
public enum KeyboardLayout
{
    QWERTY,
    AZERTY,
    QZERTY
}
