using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Lifts one trophy's frame while the pointer is over it and reports the hover to TrophyManager,
/// which shows the title and description that InitTrophy loads.
/// </summary>
public class Trophy : MonoBehaviour
{
    // We use this... to get the trophy information from. Maybe?
    public TrophyManager manager;

    public string achievementID;

    [HideInInspector] public string title;
    [HideInInspector] public string description;

    // Renderers
    public SpriteRenderer renderFrame;
    public SpriteRenderer renderIcon;
    public SpriteRenderer renderShadow;

    private bool hover;
    private float hoverfactor;

    // Update is called once per frame
    void Update()
    {
        if (hover)
        {
            if (hoverfactor < 1f)
            {
                // The factor moves 0.05 per frame with no time scaling, so the full 0.06-unit lift
                // takes about 20 frames.
                hoverfactor.Step(0.05f, 1f);
                renderFrame.transform.localPosition = new Vector3(0f, 0.06f * Tween.EaseOut(hoverfactor));
            }
        }
        else
        {
            if (hoverfactor > 0f)
            {
                hoverfactor.Step(0.05f, 0f);
                renderFrame.transform.localPosition = new Vector3(0f, 0.06f * Tween.EaseOut(hoverfactor));
            }
        }
        // Cleared every frame, so the lift holds only while OnMouseOver keeps setting it again.
        hover = false;
 
    }

    private void OnMouseOver()
    {
        hover = true;
        manager.HoverTrophy(this);
    }

    public void InitTrophy()
    {
        title = manager.translation.GetText("achievementTitles", achievementID);
        description = manager.translation.GetText("achievementInfo", achievementID);
    }
}
