using UnityEngine;

/// <summary>
/// Inspector panel whose field values overwrite the static SavantDebug settings every frame, so
/// edits made in play mode take effect immediately.
/// </summary>
public class SavantDebugger : MonoBehaviour {

    public float MissileSpread = 35f;
    public bool UseMissileTail = true;
    public bool UseKamehameAnimation = true;
    public bool SpawnEnemies = true;
    public int SpawnDelay = 300;
    public bool PlayMusic = true;
    public bool UseElevators = true;
    public bool MoveElevators = true;

    // Start is called before the first frame update
    private void Start() {
    }

    // Update is called once per frame
    private void Update() {
        // Only these four fields are pushed; the animation, music and elevator switches never
        // reach SavantDebug from here.
        SavantDebug.UseMissileTail = this.UseMissileTail;
        SavantDebug.MissileSpread = this.MissileSpread;
        SavantDebug.SpawnEnemies = this.SpawnEnemies;
        SavantDebug.SpawnDelay = this.SpawnDelay;
    }
}
