/// <summary>
/// Holds a single member, Scrap, which is also its zero default value.
/// </summary>
enum ChallangeType
{
    Scrap
}
