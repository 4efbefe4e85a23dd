/// <summary>
/// Has two patterns; None is zero and therefore the default.
/// </summary>
public enum ClusterMovePattern
{
    None,
    FollowSavant
}
