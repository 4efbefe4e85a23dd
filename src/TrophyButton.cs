/*
 * A localized text button that reports pointer hover to TrophyManager and runs the action given to
 * SetAction when the manager calls CallAction. Init needs manager.translation to be set already.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class TrophyButton : MonoBehaviour
{
    public TrophyManager manager;


    private TextMeshPro text;
    [Header("Localization STUFF")]
    public string sectionID;
    public string keyID;
    private Action action;

    public void Init()
    {
        text = GetComponent<TextMeshPro>();
        text.text = manager.translation.GetText(sectionID, keyID);
        text.font = manager.translation.GetFontStandard();
    }

    public void SetAction(Action action)
    { 
        this.action = action;
    }


    public void CallAction() {
        action?.Invoke();
    }

    public void OnMouseOver()
    {
        manager.MouseOver(this);
    }

}
