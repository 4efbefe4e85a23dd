/// <summary>
/// Pause menu choices; Resume is zero and therefore the default value.
/// </summary>
public enum PauseMenuButtonType
{
    Resume,
    Restart,
    Playlist,
    Quit,
    RetryStage
}
