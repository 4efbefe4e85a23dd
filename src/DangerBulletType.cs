/// <summary>
/// Lists danger bullet kinds; Regular is zero and therefore the default.
/// </summary>
public enum DangerBulletType
{
    Regular,
    Bouncer,
    Homer,
    Flailer,
    ScarecrowBullet,
    ChainBullet,
    Chopper,
    Bat
}
