/// <summary>
/// Four attack phases; Wait is zero and therefore the default value.
/// </summary>
public enum VarioAttackState
{
    Wait,
    Appear,
    Attack,
    End
}
