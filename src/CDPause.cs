/*
 * Drives one disc in the pause menu playlist. Init reads its unlock flag from
 * GameInfo.CDUnlockList and dims locked discs to a quarter alpha. If the disc is the current CD,
 * Init or Start puts it in the playing pose. Clicking an unlocked, hovered disc either starts it
 * through pause.ClickCD or stops the music. The playing state lifts and spins the disc.
 */
using UnityEngine;

public class CDPause : MonoBehaviour
{
    public int cdIndex;
    public bool IsUnlocked;

    public AudioClip ost;

    public GameManager manager;
    public PauseMenu pause;

    public SpriteRenderer renderWhole;
    public SpriteRenderer renderShine;
    public SpriteRenderer renderOverlay;
    public SpriteRenderer renderShadow;

    [HideInInspector]
    public string cdTitle;
    [HideInInspector]
    public string cdAbility;
    [HideInInspector]
    public string cdDescription;

    /// <summary>
    /// Cleared at the end of every Update, so a click counts only if hover was set again since the
    /// last frame.
    /// </summary>
    public bool hover;

    private bool isplaying;

    private Vector2 pos;

    private float playFactor;
    private float cdRotation;
    private float cdRotationSpeed;

    void Start()
    {
        pos = transform.localPosition;

        if (GameInfo.CurrentCDIndex == cdIndex)
        {
            isplaying = true;
            playFactor = 1f;
            cdRotationSpeed = 15f;
            pause.HoverCD(this);
        }
    }

    public void Init()
    {
        // The shadow keeps its colour; only the other three renderers are dimmed.
        IsUnlocked = GameInfo.CDUnlockList[cdIndex];

        float alpha = 0.25f;
        if (IsUnlocked)
        {
            alpha = 1f;
        }

        renderOverlay.color = new Color(1f, 1f, 1f, alpha);
        renderShine.color = new Color(1f, 1f, 1f, alpha);
        renderWhole.color = new Color(1f, 1f, 1f, alpha);

        if (GameInfo.CurrentCDIndex == cdIndex)
        {
            isplaying = true;
            playFactor = 1f;
            cdRotationSpeed = 15f;
            pause.HoverCD(this);
        }
    }

    private void Update()
    {
        if (hover && IsUnlocked && Input.GetMouseButtonDown(0))
        {
            if (!isplaying)
            {
                pause.ClickCD(this);
                isplaying = true;
            }
            else
            {
                StopPlaying();
            }
        }

        if (isplaying)
        {
            // Steps are per frame, independent of frame time. Playing spins up to 15 degrees per
            // frame and lifts the disc by up to 0.12.
            cdRotationSpeed.Step(0.25f, 15f);
            playFactor.Step(0.05f, 1f);
        }
        else
        {
            cdRotationSpeed.Step(0.5f, 0f);
            playFactor.Step(0.05f, 0f);
        }


        var ease = 0.12f * Tween.EaseOut(playFactor);

        transform.localPosition = pos + new Vector2(0f, ease);

        cdRotation += cdRotationSpeed;

        renderWhole.transform.localEulerAngles = new Vector3(0f, 0f, cdRotation);
        renderOverlay.transform.localEulerAngles = new Vector3(0f, 0f, cdRotation);
        // The shadow offset grows from -0.08 to -0.2 as the disc rises.
        renderShadow.transform.localPosition = new Vector3(0f, -(0.08f + 0.12f * Tween.EaseOut(playFactor)), 0f);

        hover = false;
    }

    void OnMouseOver()
    {
        pause.HoverCD(this);
    }

    public void StopPlaying()
    {
        // Only stops the music if this disc was playing.
        if (isplaying)
        {
            isplaying = false;
            GameInfo.music.StopMusic();
        }
    }

}
