/*
 * A selectable menu entry that shows translated text and smoothly grows or shrinks toward a
 * selected or unselected scale. It also recolors its text and side sprites, and fires
 * Inspector-assigned events on select, hold and deselect. MenuManager drives it through Select and
 * Deselect, and mouse enter and exit are forwarded back to menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.UI;


public class MenuButton : MonoBehaviour
{
    public ButtonType buttonType;
    
    [HeaderAttribute("Translation Stuff")]
    [SerializeField]
    protected string keySection = "main_new";

    [HideInInspector]
    public bool isSelected;
    public int buttonindex;

    [SerializeField]
    private TextMeshPro txt;
    public string tooltip;

    public MenuManager menu;
    protected float scale;

    [SerializeField]
    protected float scaleSelect, scaleUnselected;

    [SerializeField]
    protected Color colorSelect, colorUnselect;

    [SerializeField]
    protected string keyID, tooltipKey;

    [SerializeField]
    protected Sprite buttonIcon;
    [SerializeField]
    private SpriteRenderer toddleL, toddleR;

    public bool isLocked;
    public bool IsBackButton;
    [SerializeField]
    private UnityEvent eventOnSelect, eventOnHold, eventOnDeselect;

    protected bool updated;

    // Start is called before the first frame update
    protected virtual void Start()
    {
        // updated is set by UpdateTranslation, so if it was already called this skips redoing the
        // translation. The base scale is read from the transform afterwards.
        if (!updated)
            UpdateTranslation();        

        scale = transform.localScale.x;        
    }

    public virtual void UpdateTranslation()
    {
        TranslationMaster t = GameInfo.gamemaster.translation;        
        updated = true;

        // An empty keyID leaves the text and font as set in the scene or by SetText. A tooltip is
        // looked up only when tooltipKey is set.
        if (keyID != null && keyID != "")
        {
            txt.text = t.GetText(keySection, keyID);
            txt.font = t.GetFontPirata();
        }            

        if (tooltipKey != null && tooltipKey != "")
            tooltip = t.GetText("tooltips_new", tooltipKey);
    }

    public virtual void SetText(string text, string tooltipText, TMP_FontAsset font)
    {
        txt.text = text;
        txt.font = font;
        tooltip = tooltipText;
    }

    public virtual void EnableText(bool show)
    {
        txt.enabled = show;
    }
    
    public virtual void Init()
    {
        
    }

    public virtual void OnHold()
    {
        eventOnHold?.Invoke();
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        // scale eases every frame toward scaleSelect or scaleUnselected, so selection changes and
        // Fail animate rather than jump.
        if (isSelected)
        {
            scale.Ease(0.35f, scaleSelect);
            transform.localScale = new Vector3(scale, scale, 1);
        }
        else
        {
            scale.Ease(0.35f, scaleUnselected);
            transform.localScale = new Vector3(scale, scale, 1);
        }
    }

    public void Fail()
    {
        // Drops scale to 75% of the selected size; Update then eases it back up, giving a short
        // shrink pulse.
        scale = scaleSelect * 0.75f;
    }

    public virtual float GetTextWidth()
    {
        // Multiplied by the current animated scale, so the result changes while a selection change
        // is still easing.
        return txt.textBounds.size.x * scale;
    }

    public Bounds GetBounds()
    {
        return txt.bounds;
    }

    public Bounds GetTextBounds()
    {
        return txt.textBounds;
    }

    public virtual void Select()
    {
        // eventOnSelect fires only on the transition from unselected, so repeated Select calls
        // stay quiet, while Deselect invokes eventOnDeselect on every call.
        if (!isSelected)
            OnSelect();

        isSelected = true;
        txt.color = colorSelect;

        if (toddleL != null) toddleL.color = colorSelect;
        if (toddleR != null) toddleR.color = colorSelect;
    }

    private void OnSelect()
    {
        eventOnSelect?.Invoke();
    }

    public virtual void Deselect()
    {
        isSelected = false;
        txt.color = colorUnselect;

        if (toddleL != null) toddleL.color = colorUnselect;
        if (toddleR != null) toddleR.color = colorUnselect;

        eventOnDeselect?.Invoke();
    }

    /// <summary>
    /// Unity calls OnMouseEnter and OnMouseExit when the pointer crosses this object's collider,
    /// and menu must be assigned for the forwarding to work.
    /// </summary>
    public virtual void OnMouseEnter()
    {
        menu.MouseEnter(this);
    }

    public virtual void OnMouseExit()
    {
        menu.MouseExit(this);
    }

    public void SetText(string text)
    {
        txt.text = text;
    }

    public void SetFont(TMP_FontAsset font)
    {
        txt.font = font;
    }

    public Sprite GetButtonIcon()
    {
        return buttonIcon;
    }
}
