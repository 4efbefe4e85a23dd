/*
 * Runs the death screen: Start fills the localized labels and fonts, resets timeScale to 1 and
 * shows the cursor. Update then counts down scoreScreenDelay before calling scoreTable.Appear and
 * fading the background video out. A button press can cut the wait short.
 */
using UnityEngine;
using TMPro;

public class DeadScreen : MonoBehaviour
{
    [SerializeField] float scoreScreenDelay = 7.5f;
    float awayFactor = 1;
    public UnityEngine.Video.VideoPlayer video;
    [SerializeField] TextMeshPro txtResults;
    [SerializeField] TextMeshPro txtContinue;
    [SerializeField] TextMeshPro txtRetry;
    [SerializeField] TextMeshPro txtQuit;
    public ScoreTable scoreTable;
    void Start()
    {
        Debug.Log("You are dead."); 
        TranslationMaster tm = GameInfo.gamemaster.translation;
        video.SetDirectAudioVolume(0, GameInfo.mastervolume);
        Time.timeScale = 1;
        txtResults.text = tm.GetText("deadscreen", "results");
        txtContinue.text = tm.GetText("deadscreen", "continue");
        txtQuit.text = tm.GetText("deadscreen", "quit");
        if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
        {
            txtRetry.text = tm.GetText("deadscreen", "retryHardcore");
        }
        else
        {
            txtRetry.text = tm.GetText("deadscreen", "retry");
        }
        txtResults.font = tm.GetFontPirata();
        txtContinue.font = tm.GetFontPirata();
        txtQuit.font = tm.GetFontPirata();
        txtRetry.font = tm.GetFontPirata();

        Cursor.visible = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Scales per-frame rates to a 60 fps frame, so at 30 fps each step counts double.
        float tFactor = Time.deltaTime * 60f;
        if(awayFactor < 1)
        {
            awayFactor.Step(0.05f * tFactor, 1);
            // The fade runs only after the countdown sets awayFactor to 0, and the video is
            // stopped once it is fully faded.
            video.targetCameraAlpha = 1 - awayFactor;

            if(awayFactor >= 1)
            {
                video.Stop();
            }
        }

        if(scoreScreenDelay > 0)
        {
            var input = GameInfo.gamemaster.input;
            bool buttonSkip = input.btnConfirm.press || input.btnJump.press || input.btnGrab.press || input.btnStart.press;
            // Skipping is accepted only once the delay has dropped to 7, which with the default
            // 7.5 means after half a second.
            if (scoreScreenDelay <= 7)
            {
                if (buttonSkip)
                {
                    // A tiny positive value lets the subtraction below cross zero in this same
                    // frame, so the table appears immediately.
                    scoreScreenDelay = 0.001f;
                }
            }

            scoreScreenDelay -= Time.deltaTime;
            if(scoreScreenDelay <= 0)
            {
                scoreTable.Appear();
                awayFactor = 0;
            }
        }
    }
}
