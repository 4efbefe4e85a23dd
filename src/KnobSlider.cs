/*
 * Drags a volume knob along a fixed horizontal track and reports the resulting 0..1 level to the
 * menu manager, as music or sound-effect volume depending on isMusic. Update checks hover and grab
 * each frame, and AdjustPos moves the knob and resizes the fill bar for a given level.
 */
using UnityEngine;
using UnityEngine.InputSystem;
public class KnobSlider : MonoBehaviour
{
    [SerializeField]
    private MenuManager manager;
    [SerializeField]
    private MenuButton button;
    [SerializeField]
    private bool isMusic;
    [SerializeField]
    private SpriteRenderer bar;

    private float scale = 1f;
    private bool isGrabbed;
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 pos = GameInfo.gamemaster.input.mousePosWorld;
        // Hover means the cursor is within 0.75 world units of the knob.
        bool hovering = Geom.Distance(transform.position, pos) < 0.75f;
        bool mouseIsPressed = false;
        bool mousePressedThisFrame = false;
        if (Mouse.current != null)
        {
            mouseIsPressed = Mouse.current.leftButton.isPressed;
            mousePressedThisFrame = Mouse.current.leftButton.wasPressedThisFrame;
        }
        if (hovering || isGrabbed)
        {
            scale.Ease(0.2f, 1.25f);
            if (!isGrabbed)
            {
                // A grab starts only on the frame the button goes down while hovering, so moving
                // onto the knob with the button already held does not grab it.
                isGrabbed = mousePressedThisFrame;
                // Hovering also moves the menu selection to this slider's button index (0 for
                // music, 1 for sound effects).
                if (isMusic)
                    manager.SelectButton(0);
                else
                    manager.SelectButton(1);
            }
            else
            {
                // Once grabbed, the knob stays held while the button is down, even if the cursor
                // leaves the radius; with no mouse present it is released.
                isGrabbed = mouseIsPressed;
            }
        }
        else
        {
            scale.Ease(0.2f, 1f);
            
        }
        transform.localScale = new Vector3(scale, scale, 1f);
        if (isGrabbed)
        {
            // The cursor's x is clamped to the track -4.05..4 before conversion, the same range
            // AdjustPos spans with its width of 8.05.
            float factor = pos.x.Clamp(-4.05f, 4f).FindMidFactor(-4.05f, 4f);
            AdjustPos(factor);
            if (isMusic)
                manager.SetMusicVolume(factor);
            else
                manager.SetSFXVolume(factor);
            
        }

    }
    public void AdjustPos (float factor)
    {
        // Example: factor 0.5 gives x = -4.05 + 4.025 = -0.025, and factor 1 gives 4.
        float x = -4.05f + 8.05f * factor;
        transform.localPosition = new Vector3(x, transform.localPosition.y, 0f);
        // The fill bar keeps a tiny non-zero width at factor 0 and is 8.2 wide at factor 1.
        bar.size = new Vector2(0.0001f + 8.2f * factor, 0.55f);
    }

}
