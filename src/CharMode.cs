/// <summary>
/// Lists three character modes; Classic, being first, is the default value.
/// </summary>
public enum CharMode
{
    Classic,
    Remix,
    Ralradex
}
