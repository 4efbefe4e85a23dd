using UnityEngine;

public class StarCloud : MonoBehaviour {
  [SerializeField] LevelManager_Elevator level;
  [SerializeField] SpriteRenderer render;
  Vector2 pos;
  public Vector2 scroll;
  float speedFactor;
  public Vector2 spaceOffset;

  // Start is called before the first frame update
  void Start() {
    pos = transform.position;
    float factor = 1f.Random();
    // Size and speed share one factor, so bigger clouds drift faster: factor 0.5 gives scale 1 and
    // scroll 0.55.
    float scale = 0.5f + 1f * factor;
    float s = 0.4f + 0.3f * factor;
    scroll.x = s;
    scroll.y = s;
    speedFactor = s;
    transform.localScale = new(scale, scale, 1f);
  }

  // Update is called once per frame
  void Update() {
    Vector2 cPos = Camera.main.transform.position;
    // The cloud follows the camera by (1 - scroll): scroll 0.55 with camera x 10 gives offset 4.5.
    float offsetX = cPos.x - cPos.x * scroll.x;
    float offsetY = cPos.y - cPos.y * scroll.y;
    // Wrap limits are measured in pos space, where the drawn offset has been taken away.
    cPos -= new Vector2(offsetX, offsetY);

    // Move
    Vector2 move = Geom.ToVector(scroll.magnitude * level.manager.tStep * level.ElevatorSpeedFactor * speedFactor, (level.elevatorDirection - 90f) * Mathf.Deg2Rad);
    pos += move;

    if(pos.x < cPos.x - 20f) {
      // Respawning at 19 and 12, inside the 20 and 15 limits, keeps a wrapped cloud from tripping
      // the opposite edge next frame.
      pos.x = cPos.x + 19f;
      pos.y = cPos.y + (15f).Slingr();
      Transition();
    }else if(pos.x > cPos.x + 20f) {
      pos.x = cPos.x - 19f;
      pos.y = cPos.y + (15f).Slingr();
      Transition();
    }

    if(pos.y < cPos.y - 15f) {
      pos.y = cPos.y + 12f;
      pos.x = cPos.x + (18f).Slingr();
      Transition();
    }else if(pos.y > cPos.y + 15f) {
      pos.y = cPos.y - 12f;
      pos.x = cPos.x + (18f).Slingr();
      Transition();
    }

    // The offsets go into the drawn position; the wrap checks on pos already allow for them.
    transform.position = new Vector3(pos.x + offsetX, pos.y + offsetY) + spaceOffset.XYZ(0f);
  }

  void Transition() { }
}
