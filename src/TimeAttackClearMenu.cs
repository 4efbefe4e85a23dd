/*
 * Runs a two-button menu after a time attack clear. Button 0 retries the whole run when
 * TimeAttackAll is set, or only the stage otherwise, and button 1 returns to stage select. Update
 * merges mouse hover and up/down navigation into indexSelected, where -1 means nothing is
 * selected. Moving the mouse switches to mouse mode and shows the cursor, and any navigation press
 * hides it. Confirming runs the chosen action and deactivates the menu. InitMenuTexts sets the
 * fonts and labels and indexes buttons 0 and 1 directly.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using TMPro;

public class TimeAttackClearMenu : MonoBehaviour
{
    [SerializeField]
    private GameManager manager;

    [SerializeField]
    private TextMeshPro[] buttons;

    [SerializeField]
    private SpriteRenderer highlight;

    /// <summary>
    /// -1 means no button is selected; otherwise it indexes buttons.
    /// </summary>
    private int indexSelected = -1;

    private bool usingMouse = false;
    /// <summary>
    /// Screen-space mouse position from the last frame, used to detect real mouse movement.
    /// </summary>
    private Vector2 prevMousePos = Vector2.zero;

    private void Start()
    {

    }

    public void InitMenuTexts()
    {
        TranslationMaster translation = GameInfo.gamemaster.translation;

        buttons[0].font = translation.GetFontPirata();
        buttons[1].font = translation.GetFontPirata();
        
        if (GameInfo.TimeAttackAll)
        {
            buttons[0].SetText(translation.GetText("pause", "retryRun"), true);
        }else{
            buttons[0].SetText(translation.GetText("pause", "retry"), true);
        }
        buttons[1].SetText(translation.GetText("pause", "stageSelect"), true);

    }

    private void Update()
    {
        InputController input = GameInfo.gamemaster.input;

        // When no mouse is present, the default point is far below the buttons so no hover test
        // can match.
        Vector3 mousePos = new Vector3(0f, -1000f);
        Vector2 mousePosReg = Vector2.zero;
        bool mousePressed = false;

        Mouse mouse = UnityEngine.InputSystem.Mouse.current;
        if(mouse != null)
        {
            mousePos = Camera.main.ScreenToWorldPoint(mouse.position.ReadValue());
            mousePosReg = mouse.position.ReadValue();
            mousePressed = mouse.leftButton.wasPressedThisFrame;
        }

        // Hover is only rechecked when the mouse moves, so a still cursor does not override a
        // keyboard selection.
        if (prevMousePos != mousePosReg)
        {
            if (!usingMouse)
            {
                usingMouse = true;
                Cursor.visible = true;
            }
            for (int i = 0; i < buttons.Length; i++)
            {

                Vector3 vec = buttons[i].transform.position;
                // Each button's hit box is 8 world units wide and 1.3 tall, centered on its
                // position.
                bool isX = mousePos.x < vec.x + 4f && mousePos.x > vec.x - 4f;
                bool isY = mousePos.y < vec.y + 0.65f && mousePos.y > vec.y - 0.65f;
                if (isX && isY)
                {
                    if (indexSelected != i)
                    {
                        manager.sfx.PlayHUDB(manager.sfx.sfxMenuDown, 1f, 1f, 0f);
                        SelectButton(i);
                    }
                }
                else
                {
                    // Moving off the selected button clears the selection instead of keeping it.
                    if (indexSelected == i)
                    {
                        UnselectButton(i);
                    }
                }
            }

        }
        prevMousePos = mousePosReg;

        bool sel = false;
        // With nothing selected, up picks the first button and down the second. Otherwise either
        // direction swaps between the two, so this logic assumes exactly two buttons.
        if (indexSelected == -1)
        {
            if (input.navUpPress)
            {
                sel = true;
                indexSelected = 0;
                manager.sfx.PlayHUDB(manager.sfx.sfxMenuUp, 1f, 1f, 0f);
            }
            else if (input.navDownPress)
            {
                sel = true;
                indexSelected = 1;
                manager.sfx.PlayHUDB(manager.sfx.sfxMenuDown, 1f, 1f, 0f);
            }
        }
        else
        {
            if (input.navDownPress)
            {
                sel = true;
                manager.sfx.PlayHUDB(manager.sfx.sfxMenuDown, 1f, 1f, 0f);
                if (indexSelected == 0)
                {
                    indexSelected = 1;
                }
                else
                {
                    indexSelected = 0;
                }
            }
            if (input.navUpPress)
            {
                sel = true;
                manager.sfx.PlayHUDB(manager.sfx.sfxMenuUp, 1f, 1f, 0f);
                if (indexSelected == 1)
                {
                    indexSelected = 0;
                }
                else
                {
                    indexSelected = 1;
                }
            }
        }

        if (sel)
        {
            usingMouse = false;
            Cursor.visible = false;
            SelectButton(indexSelected);
        }

        // A click only confirms in mouse mode, and confirming with nothing selected does nothing.
        if (input.btnConfirm.press || (usingMouse && mousePressed))
        {
            if (indexSelected != -1)
            {
                if (indexSelected == 0)
                {
                    if (GameInfo.TimeAttackAll)
                    {
                        manager.RestartGame();
                    }
                    else
                    {
                        manager.RetryStage();
                    }
                }
                else
                {
                    manager.ReturnToStageSelect();
                }
                this.gameObject.SetActive(false);
            }
        }

        // The selected button eases toward scale 1 and the others toward 0.9.
        for (int i = 0; i < buttons.Length; i++)
        {
            float s = buttons[i].transform.localScale.x;
            if (i == indexSelected)
            {
                s.Ease(0.15f, 1f);
            }
            else
            {
                s.Ease(0.15f, 0.90f);
            }
            buttons[i].transform.localScale = new Vector3(s, s, 1f);
        }
    }

    /// <summary>
    /// Dims every button to half-transparent white, then colors the chosen one and moves the
    /// highlight onto it.
    /// </summary>
    private void SelectButton(int index)
    {
        indexSelected = index;

        foreach (TextMeshPro btn in buttons)
        {
            btn.color = new Color(1f, 1f, 1f, 0.5f);
        }

        TextMeshPro button = buttons[indexSelected];
        button.color = new Color(0.97f, 0.88f, 0f, 1f);

        highlight.transform.localPosition = button.transform.localPosition;
    }

    private void UnselectButton(int index)
    {
        indexSelected = -1;
        // Parks the highlight far off-screen to hide it.
        highlight.transform.localPosition = new Vector2(-1000f, -1000f);

        foreach (TextMeshPro btn in buttons)
        {
            btn.color = new Color(1f, 1f, 1f, 0.5f);
        }
    }
}
