using UnityEngine;

/// <summary>
/// Counts down in real seconds and, once the delay has run out, asks the survival level to spawn a
/// chaos wave. Update does not restart the countdown, so SpawnChaosWave is called on every later
/// Update until SetDelay or Init sets a new delay.
/// </summary>
public class ChaosWave
{
    private GameManager manager;
    private LevelManager_Survival level;
    float spawnDelay;

    public void Init(GameManager manager, LevelManager_Survival level)
    {
        spawnDelay = 5f;
        this.manager = manager;
        this.level = level;
    }

    public void Update()
    {
        spawnDelay -= manager.deltatime;
        if (spawnDelay <= 0)
            level.SpawnChaosWave();
    }

    public void SetDelay(float delay)
    {
        spawnDelay = delay;
    }
}
