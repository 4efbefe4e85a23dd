using UnityEngine;
using Steamworks;

/// <summary>
/// Starts Steam, runs its callbacks every frame and shuts it down when destroyed. Only the first
/// instance does so: a copy that comes with a reloaded scene leaves Steam alone.
/// </summary>
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_Instance;

    public static bool Initialized => s_Instance != null;

    private void Awake()
    {
        if (s_Instance == null && SteamAPI.Init())
        {
            s_Instance = this;
        }
    }

    private void Update()
    {
        if (s_Instance == this)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
            SteamAPI.Shutdown();
        }
    }
}
