/// <summary>
/// Character modes named from the character select. No mode plays the ship, so PlayerShip is a
/// CharMode value GameInfo.charmode never takes.
/// </summary>
public static class CharacterSelect
{
    public static class CharMode
    {
        public const global::CharMode PlayerShip = (global::CharMode)3;
    }
}
