/// <summary>
/// Player states; Idle is zero, so a default value reads as Idle.
/// </summary>
public enum PlayerState
{
    Idle,
    Charge,
    Shoot,
    Dodge,
    Jump,
    Crouch,
    Chain,
    Dead,
    Cutscene,
    Warning,
    ChargeAir,
    ShootAir,
    GrabFail
}
