/// <summary>
/// Four playable kinds; Alchemist is zero and therefore the default.
/// </summary>
public enum PlayableType
{
    Alchemist,
    Geddy,
    Alphonse,
    Twig
}
