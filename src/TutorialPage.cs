/*
 * Fills a tutorial page with keyboard or gamepad text and art, and widens the page from 20% to
 * full width after Show is called.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TutorialPage : MonoBehaviour
{
    public string tutorialID;
    private float showFactor = 1f;

    public TextMeshPro txtTitle;
    public TextMeshPro txtDescription;
    public SpriteRenderer pageRender;
    [SerializeField] Sprite pageKeyboard;
    [SerializeField] Sprite pageGamepad;


    // Start is called before the first frame update
    void Start()
    {
    
    }

    public void Init()
    {
        TranslationMaster t = GameInfo.translation;
        txtTitle.text = t.GetText(tutorialID, "title");        

        // Any control type other than Keyboard gets the gamepad text and sprite.
        if (GameInfo.controlType == ControllerType.Keyboard)
        {
            txtDescription.text = t.GetText(tutorialID, "textKeyboard");
            pageRender.sprite = pageKeyboard;
        }
        else
        {
            txtDescription.text = t.GetText(tutorialID, "textGamepad");
            pageRender.sprite = pageGamepad;
        }
    }

    public void Show()
    {
        // Setting the scale here makes the page start at 0.2 width before its first Update.
        showFactor = 0f;

        float realShow = 0.2f + 0.8f * Tween.EaseOut(showFactor);
        transform.localScale = new Vector3(realShow,1,1);
    }

    // Update is called once per frame
    void Update()
    {
        
        if (showFactor < 1f)
        {
            // At 0.05 per frame, the x scale goes from 0.2 at factor 0 to 1.0 at factor 1 in about
            // 20 frames.
            showFactor.Step(0.05f, 1f);
            
            float realShow = 0.2f + 0.8f * Tween.EaseOut(showFactor);
            transform.localScale = new Vector3(realShow, 1, 1);
        }
    }
}
