/*
 * Spins the cog each frame by 15 × angleFactor × ElevatorSpeedFactor × tStep degrees, in
 * decreasing angle.
 */
using UnityEngine;

public class Cog : MonoBehaviour {
  public GameManager Manager;
  public LevelManager_Elevator level;

  public float angleFactor = 1f;
  float angle;

  void Update() {
    angle -= 15 * angleFactor * level.ElevatorSpeedFactor * Manager.tStep;
    transform.eulerAngles = new Vector3(0f, 0f, angle);
  }
}
