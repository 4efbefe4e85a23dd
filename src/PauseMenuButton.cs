/*
 * A world-space menu button that selects itself when the mouse moves over it and reports hover and
 * unhover to whichever of its pause or playlist menus is assigned. Each frame it grows its scale
 * and text opacity while selected and shrinks them otherwise. Menus call ActivateButton when
 * showing it, InitTranslation to load its label, FreezeButton and UnfreezeButton to grey it out,
 * and Deselect to reset it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class PauseMenuButton : MonoBehaviour
{
    public PauseMenuButtonType buttonType;
    public System.Action action;
    [SerializeField]
    PauseMenu pause;
    [SerializeField]
    PlaylistMenu playlist;
    public bool isSelected;

    public int btnIndex;
    [SerializeField]
    float scaleOrig;
    float scaleFactor;
    Vector2 prevMousePos;

    [SerializeField]
    TextMeshPro text;
    public bool isFrozen = false;

    [SerializeField]
    string sectionID;
    [SerializeField]
    string textID;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Records the current mouse position as the previous one, so the next Update sees no movement
    /// and a pointer that is not moving does not change the selection. An already selected button
    /// jumps straight to full size.
    /// </summary>
    public void ActivateButton()
    {
        Vector3 mouseGamePos = new Vector3(0, -1000);
        Vector2 mousePosScreen = new Vector2(0,0);
        Mouse mouse = Mouse.current;
        if (mouse != null)
        {
            mouseGamePos = Camera.main.ScreenToWorldPoint(mouse.position.ReadValue());
            mousePosScreen = mouse.position.ReadValue();
        }
        prevMousePos = mousePosScreen;
        if (isSelected)
        {
            scaleFactor = 1f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 mouseGamePos = new Vector3(0,-1000);
        Vector2 mousePosScreen = new Vector2(0,0);
        Mouse mouse = Mouse.current;
        if (mouse != null)
        {
            mouseGamePos = Camera.main.ScreenToWorldPoint(mouse.position.ReadValue());
            mousePosScreen = mouse.position.ReadValue();
        }

        // Hover is only tested again when the pointer has moved on screen, so a selection made
        // elsewhere survives while the mouse is still. With no mouse, both positions stay at their
        // defaults and nothing is tested.
        if (prevMousePos != mousePosScreen)
        {
            bool isMouseOverYPos = mouseGamePos.y < transform.position.y + 0.3f && mouseGamePos.y > transform.position.y - 0.3f;
            // The hit box is 4 units wide and 0.6 tall, centred on the button in world space.
            if (mouseGamePos.x < transform.position.x + 2f && mouseGamePos.x > transform.position.x - 2f && isMouseOverYPos)
            {
                if (!isSelected)
                {
                    isSelected = true;
                    if (pause != null) { pause.HoverButton(this); }
                    if (playlist != null) { playlist.HoverButton(this); }
                }
            }
            else
            {
                if (isSelected)
                {
                    isSelected = false;
                    if (pause != null) { pause.Unhover(this); }
                    if (playlist != null) { playlist.Unhover(this); }
                }
            }
        }

        if (isSelected) { scaleFactor.Step(0.1f, 1f); }
        else { scaleFactor.Step(0.1f, 0f); }
        // At scaleFactor 0 the scale is scaleOrig and the text alpha is 0.5; at 1 the scale is
        // scaleOrig + 0.02 and the alpha is 1.
        float scale = scaleOrig + 0.02f * scaleFactor;
        transform.localScale = new Vector3(scale, scale, 1f);

        if (!isFrozen){
            text.color = new Color(1f, 1f, 1f, 0.5f + 0.5f*scaleFactor);
        }
        prevMousePos = mousePosScreen;
    }

    public void InitTranslation()
    {
        text.SetText(GameInfo.translation.GetText(sectionID,textID));
        text.font = GameInfo.translation.GetFontPirata();
    }
    public void FreezeButton()
    {
        // Frozen text stays grey because Update and Deselect skip the colour while isFrozen is
        // set.
        text.color = new Color(0.5f,0.5f,0.5f,0.5f);
        isFrozen = true;
    }
    public void UnfreezeButton()
    {
        // Only clears the flag; the next Update restores the colour.
        isFrozen = false;
    }  

    public void Deselect()
    {
        // Resets straight to the unselected look without notifying either menu.
        isSelected = false;
        scaleFactor = 0f;
        float scale = scaleOrig + 0.02f * scaleFactor;
        transform.localScale = new Vector3(scale, scale, 1f);

        if (!isFrozen){
            text.color = new Color(1f, 1f, 1f, 0.5f + 0.5f*scaleFactor);
        }
    }
}
