/// <summary>
/// The classic power discs, in the order CDMenu.UnlockPower unlocks them; the value indexes
/// GameInfo.CDUnlockListClassic.
/// </summary>
public enum UnlockID
{
    Powerbar1,
    DoubleJump,
    UltraShot,
    SpinKick,
    Chain,
    Powerbar2,
    Bullet,
    AirShot,
    Powerbar3,
    AutoFill
}
