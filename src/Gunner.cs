/// <summary>
/// Lists gunners with None as the zero default value.
/// </summary>
public enum Gunner
{
    None,
    Geddy,
    Alphonse,
    Twig
}
