/*
 * Fades a stage title, its two border sprites and a line in and out. ShowTitle sets the text, a
 * start delay, a visible span of 4 and a starting scale of 1.25. Once the delay runs out, Update
 * steps the scale toward 2, raises the shared alpha toward 1 while the span lasts, then lowers it
 * toward 0 and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shapes;

public class StageTitle : MonoBehaviour {
  [SerializeField] GameManager manager;
  [SerializeField] TextMeshPro tTitle;
  [SerializeField] SpriteRenderer renderBorderL;
  [SerializeField] SpriteRenderer renderBorderR;
  [SerializeField] Line line;
  float titleDelay;
  float showDelay;
  float showScale = 2f;
  float showFactor;

  // Start is called before the first frame update
  void Start() {
  }

  // Update is called once per frame
  void Update() {
    // Nothing below runs, the fade-out included, until the subtracted manager.tg values bring
    // titleDelay to zero or less.
    titleDelay -= manager.tg;
    if(titleDelay > 0f) {
      return;
    }

    if(showScale < 2f) {
      showScale.Step(0.00035f, 2f);
      this.transform.localScale = new(showScale, showScale, 1f);
    }

    if(showDelay > 0f) {
      showDelay.Countdown(manager.tg);

      if(showFactor < 1f) {
        showFactor.Step(0.005f * manager.tStep, 1f);
        Color c = new(1f, 1f, 1f, showFactor);
        tTitle.color = c;
        renderBorderL.color = c;
        renderBorderR.color = c;
        line.Color = c;
      }
    }else {
      if(showFactor > 0f) {
        showFactor.Step(0.005f * manager.tStep, 0f);
        Color c = new(1f, 1f, 1f, showFactor);
        tTitle.color = c;
        renderBorderL.color = c;
        renderBorderR.color = c;
        line.Color = c;
        
        if(showFactor <= 0f) {
          // Deactivating stops Update, so the title stays hidden until the object is activated
          // again.
          gameObject.SetActive(false);
        }
      }
    }
  }

  public void SetText(string t) {
    tTitle.text = t;
  }

  public void ShowTitle(string text, float titleDelay) {
    tTitle.text = text;
    this.titleDelay = titleDelay;
    showDelay = 4f;
    showScale = 1.25f;
    transform.localScale = new Vector3(showScale, showScale, 1f);
    tTitle.color = new Color(1f, 1f, 1f, 0f);
  }

  public void SetFont(TMP_FontAsset font) {
    tTitle.font = font;
  }
}
