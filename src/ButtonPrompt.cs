/*
 * Shows or hides a prompt sprite, sets its alpha over a white tint, and plays a named animation
 * state from its start on layer 0.
 */
using UnityEngine;

public class ButtonPrompt : MonoBehaviour
{
    [SerializeField] SpriteRenderer render;
    [SerializeField] Animator anim;

    [SerializeField] bool isV2;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    public void Show()
    {
        render.enabled = true;
    }

    public void Hide()
    {
        render.enabled = false;
    }

    public void SetAlpha(float a)
    {
        render.color = new Color(1,1,1,a);
    }

    public void SetButton(string animID)
    {
        anim.Play(animID,0,0f);
    }
}
