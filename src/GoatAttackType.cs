/// <summary>
/// Three goat attack kinds; Randomize is zero and therefore the default.
/// </summary>
public enum GoatAttackType
{
    Randomize,
    Row,
    Column
}
