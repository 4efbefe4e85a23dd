/*
 * On-screen button hint. Show sets the tip text, activates the object and restarts its flash
 * animation, while the Play methods restart a named button animation from its first frame. Every
 * frame the outline copies the button's current sprite and pulses in scale and opacity.
 */
using UnityEngine;
using TMPro;

public class GamepadTip : MonoBehaviour
{
    [SerializeField]
    private Animator animFlash, animButton;
    [SerializeField]
    private SpriteRenderer render, renderOutline;
    [SerializeField]
    private TextMeshPro text;
    float scaleFactor;

    // Start is called before the first frame update
    void Start()
    {
        renderOutline.material.SetFloat("_FlashAmount", 1);
    }

    // Update is called once per frame
    void Update()
    {
        renderOutline.sprite = render.sprite;
        // Scaled to 60 frames per second, so the pulse phase grows by 1.5 per second regardless of
        // frame rate.
        scaleFactor += 0.025f * Time.deltaTime * 60;
        renderOutline.transform.localScale = Vector3.one * (1.1f + 0.05f * Tween.EaseInOut(scaleFactor));
        renderOutline.color = new Color(1, 1, 1, 1 * Tween.EaseInOut(scaleFactor));
    }

    public void Show(string tip) {
        text.SetText(tip, true);
        gameObject.SetActive(true);
        animFlash.Play("flash", 0, 0);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void PlayRight()
    {
        animButton.Play("btnSwitchRightRegular", 0, 0);
    }
    public void PlayLeft()
    {
        animButton.Play("btnSwitchLeftRegular", 0, 0);
    }
    public void PlayUp()
    {
        animButton.Play("btnSwitchUpRegular", 0, 0);
    }
    public void PlayAim()
    {
        animButton.Play("stickSwitchR", 0, 0);
    }
    public void PlayPowerShot()
    {
        animButton.Play("btnSwitchRRegular", 0, 0);
    }
}
