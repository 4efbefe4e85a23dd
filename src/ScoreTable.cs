/*
 * Drives the end-of-session results screen. Start reads the session stats, fills the score, hits,
 * time and total rows, submits or rejects the score, records a new local high score and resets the
 * session score. Appear slides the table in and starts a short delay, after which the total row
 * counts up while input can skip ahead. When the count ends, sounds and a high score flash play,
 * then either the player confirms or, on a boss table, the table leaves on its own. Continue
 * slides the table out and then fades to the menu, opens the gameover menu, or restores the game's
 * time factor, depending on the table's flags.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScoreTable : MonoBehaviour
{
    [SerializeField]
    private ScoreLine lineScore;

    [SerializeField]
    private ScoreLine lineHits;

    [SerializeField]
    private ScoreLine lineTime;

    [SerializeField]
    private ScoreLine lineTotal;



    [SerializeField]
    private AudioSource src;

    [SerializeField]
    private AudioClip sfxTransition;

    [SerializeField]
    private AudioClip sfxTally;

    [SerializeField]
    private AudioClip sfxFinish;

    [SerializeField]
    private AudioClip sfxHiscore;

    [SerializeField]
    private AudioClip sfxAway;

    [SerializeField]
    private TextMeshPro txtContinue;

    [SerializeField]
    private TextMeshPro txtResults;

    [SerializeField]
    private SpriteRenderer renderLightCone;

    /// <summary>
    /// Objects detached from this table in Continue, so they stop following its transform.
    /// </summary>
    [SerializeField]
    GameObject[] leaveBehind;


    /// <summary>
    /// Seconds before the total starts counting; Appear sets it to 0.1.
    /// </summary>
    [SerializeField]
    private float tallyDelay;


    [SerializeField]
    private bool isEnding;


    [SerializeField]
    private bool isBossTable;

    [SerializeField]
    private bool isGameoverTable;

    [SerializeField]
    private DemoGameover demoMenu;


    [SerializeField]
    private GameManager manager;


     
    [SerializeField]
    private TextMeshPro txtPrompt;
    /// <summary>
    /// Prompt text slides in while showPrompt is set, waits promptDelay seconds of unscaled time,
    /// then slides out.
    /// </summary>
    private bool showPrompt;
    private float promptFactor;
    private float promptDelay;


    private bool tallyComplete;
    
    /// <summary>
    /// Seconds after the tally finishes before the player can continue, or before a boss table
    /// continues by itself.
    /// </summary>
    private float continueDelay;

    [SerializeField]
    private FlashEffect flash;

    /// <summary>
    /// Blink timer for the continue text, toggling it every 0.5 seconds.
    /// </summary>
    private float continueFade;
    private bool canContinue;

    
    /// <summary>
    /// Set by Continue; it stops all tally and input handling in Update.
    /// </summary>
    private bool isContinue;



    /// <summary>
    /// These factors start at 1, meaning idle; the methods that start each animation set them to 0.
    /// </summary>
    private float appearFactor = 1f;
    private float dissapearFactor = 1f;
    private float returnToMenuFactor = 1f;


    private int finalScore;
    private int hiscore;



    [SerializeField]
    private SpriteRenderer renderFade;


    private void Start()
    {
        GameMaster gamemaster = GameInfo.gamemaster;
        TranslationMaster translation = gamemaster.translation;

        // Hit bonus multiplier comes from hitsMax, or from multiplyer in classic mode.
        int hitMultiply = gamemaster.hitsMax;
        if (GameInfo.isClassic)
        {
            //classic
            hitMultiply = gamemaster.multiplyer;
        }

        src.volume = GameInfo.mastervolume;


        float sessionTime = gamemaster.sessionTime;
        int points = gamemaster.points;
        int bonusDefeats = gamemaster.bossDefeats;

        // With a multiplier of 7 the hit bonus is 7,000, and with 12,345 points the total becomes
        // 19,345.
        int sessionHitPoints = 1000 * hitMultiply;

        string pureText = translation.GetText("deadscreen", "hitsBonus").Replace("\r", string.Empty);


        // Both branches make the same calls in a different order, so the table looks the same in
        // either mode.
        if (GameInfo.gameplaymode == GamePlayMode.Survival)
        {
            TMP_FontAsset fontPirota = translation.GetFontPirata();
            lineScore.SetFont(fontPirota);
            lineHits.SetFont(fontPirota);
            lineTime.SetFont(fontPirota);
            lineTotal.SetFont(fontPirota);

            //survival  
            TimeSpan sessionTimeSpan = TimeSpan.FromSeconds(sessionTime);
            // mm is the minutes part of the span, so hours are dropped: 83.5 seconds gives
            // 01:23:50 and 3,700 seconds gives 01:41:40.
            string timeText = sessionTimeSpan.ToString(@"mm\:ss\:ff");

            lineTime.SetTitle(translation.GetText("deadscreen", "timeTotal"));
            lineTime.SetScoreText(timeText);



            lineScore.SetTitle(translation.GetText("deadscreen", "score"));
            lineScore.SetScore(points);

            lineHits.SetTitle(pureText + hitMultiply);
            lineHits.SetScore(sessionHitPoints);


            lineTotal.SetTitle(translation.GetText("deadscreen", "total"));
            finalScore = points + sessionHitPoints;
            lineTotal.SetFinalScore(finalScore);


            txtResults.SetText(translation.GetText("deadscreen", "results"));
            txtResults.font = GameInfo.translation.GetFontPirata();

            txtContinue.SetText(GameInfo.translation.GetText("deadscreen", "continue"));
            txtContinue.font = GameInfo.translation.GetFontPirata();
        }
        else
        {
            lineTime.SetTitle(translation.GetText("deadscreen", "timeTotal"));
            lineScore.SetTitle(translation.GetText("deadscreen", "score"));
            lineHits.SetTitle(pureText + hitMultiply);
            lineTotal.SetTitle(translation.GetText("deadscreen", "total"));


            TMP_FontAsset fontPirota = translation.GetFontPirata();
            lineScore.SetFont(fontPirota);
            lineHits.SetFont(fontPirota);
            lineTime.SetFont(fontPirota);
            lineTotal.SetFont(fontPirota);

            lineScore.SetScore(points);
            lineHits.SetScore(sessionHitPoints);

            TimeSpan sessionTimeSpan = TimeSpan.FromSeconds(sessionTime);
            string timeText = sessionTimeSpan.ToString(@"mm\:ss\:ff");
            lineTime.SetScoreText(timeText);

            finalScore = points + sessionHitPoints;
            lineTotal.SetFinalScore(finalScore);

            txtResults.SetText(translation.GetText("deadscreen", "results"));
            txtResults.font = GameInfo.translation.GetFontPirata();

            txtContinue.SetText(GameInfo.translation.GetText("deadscreen", "continue"));
            txtContinue.font = GameInfo.translation.GetFontPirata();
        }



        //check if has cheated
        bool checksPassed = true;
        float[] checkList = GameInfo.gamemaster.pointChecks;
        // Every entry in pointChecks must lie within 10,000 of points for the score to be
        // uploaded; an empty list passes.
        for (int q = 0; q < checkList.Length; q++)
        {
            float pt = checkList[q];
            
            if (Mathf.Abs(points - pt) > 10000)
            {
                checksPassed = false;
            }
        }

        if (checksPassed)
        {
            demoMenu.SetLoadingScore();
            gamemaster.steamScript.UploadScore(finalScore, (int)GameInfo.charmode, gamemaster.stageTime, hitMultiply);
        }
        else
        {
            ShowPrompt("Cheating Detected", 5f);
        }


        // The local high score is updated and saved whether or not the checks passed.
        if (finalScore > GameInfo.hiscore)
        {
            lineTotal.IsHighscore = true;

            GameInfo.hiscore = finalScore;

            GameInfo.SaveProgress();
        }





        // Called last, because the stats above are read from gamemaster first.
        gamemaster.ResetScore();
    }
    public void RetryUploadScore()
    {
    }
    /// <summary>
    /// delay is counted in unscaled seconds, so it elapses even when time scale is zero.
    /// </summary>
    public void ShowPrompt(string txt, float delay)
    {
        txtPrompt.gameObject.SetActive(true);
        txtPrompt.SetText(txt);

        promptFactor = 0f;
        promptDelay = delay;
        showPrompt = true;
    }

    public void Appear()
    {
        src.PlayOneShot(sfxTransition);

        tallyDelay = 0.1f;
        lineScore.Appear();
        lineHits.Appear();
        lineTime.Appear();
        lineTotal.Appear();

        appearFactor = 0f;

        if (isBossTable)
        {
            renderLightCone.color = new Color(1f, 1f, 1f, 0f);
        }
    }




    void Update()
    {
        // dt is in 60 fps frames, so a step of 0.05 * dt is 0.05 per frame at 60 fps.
        float dt = Time.deltaTime * 60f;

        if (showPrompt)
        {
            if (promptFactor < 1f)
            {

                promptFactor.Step(0.05f * dt, 1f);

                // The prompt moves horizontally between the two EaseOut endpoints while
                // promptFactor goes from 0 to 1, and moves back on the way out.
                txtPrompt.transform.localPosition = new Vector3(TweenPos.EaseOut(-2f, 3f + 0.05f, promptFactor), 4f);
            }
            promptDelay -= Time.unscaledDeltaTime;

            if (promptDelay <= 0f)
            {
                showPrompt = false;
            }
        }
        else if (promptFactor > 0f)
        {
            promptFactor.Step(0.05f * dt, 0f);

            txtPrompt.transform.localPosition = new Vector3(TweenPos.EaseOut(-2f, 3f + 0.05f, promptFactor), 4f);

            if (promptFactor <= 0f)
            {
                txtPrompt.gameObject.SetActive(false);
            }
        }

        if (isBossTable)
        {
            // The light cone is placed at the camera position pushed 10 units along z, every
            // frame.
            renderLightCone.transform.position = Camera.main.transform.position + new Vector3(0f, 0f, 10f);
        }

        if (appearFactor < 1f)
        {
            // Step is not scaled by frame time, so the slide-in takes 20 frames whatever the frame
            // rate; the table drops from y = 15 to 0.
            appearFactor.Step(0.05f, 1f);

            float offset = 15f - 15f * Tween.EaseOut(appearFactor);
            this.transform.localPosition = new Vector3(0f, offset);

            if (isBossTable)
            {
                renderLightCone.color = new Color(1f, 1f, 1f, appearFactor);
            }
        }

        if (dissapearFactor < 1f)
        {
            dissapearFactor.Step(0.05f, 1f);

            // Slide-out moves the table up to y = 12, while a boss table also fades its light cone
            // and lowers the dim overlay from 0.25 to 0.
            float offset = 12f * Tween.EaseOut(dissapearFactor);
            this.transform.localPosition = new Vector3(0f, offset);

            if (isBossTable)
            {
                renderLightCone.color = new Color(1f, 1f, 1f, 1f - dissapearFactor);
                renderFade.color = new Color(0f, 0f, 0f, 0.25f - 0.25f * dissapearFactor);
            }
        }

        if (!isBossTable && returnToMenuFactor < 1f)
        {
            // At 0.035 per 60 fps frame the fade to black takes about 29 frames, roughly half a
            // second, before the Menu scene loads.
            returnToMenuFactor.Step(0.035f * Time.deltaTime * 60f, 1f);

            renderFade.color = new Color(0f, 0f, 0f, returnToMenuFactor);

            if (returnToMenuFactor >= 1f)
            {
                if (GameInfo.gameplaymode == GamePlayMode.Survival)
                {
                    GameInfo.gamemaster.music.StopMusic(true);
                }

                SceneManager.LoadScene("Menu");
            }
        }




        if (!isContinue)
        {
            // tallyDelay counts down only while positive; a button press cuts it short, and the
            // tally starts once on the frame it reaches zero.
            if (tallyDelay > 0f)
            {
                InputController controller = GameInfo.gamemaster.input;

                tallyDelay -= Time.deltaTime;

                if (controller.btnStart.press || controller.btnJump.press || controller.btnGrab.press || controller.btnPower.press)
                {
                    tallyDelay = 0f;
                }

                if (tallyDelay <= 0f)
                {
                    src.PlayOneShot(sfxTally);

                    // Only the total row is given AddUp here; the 0.01 step counts it up over
                    // about 100 frames.
                    lineTotal.AddUp(0.01f);
                }
            }
            else
            {
                if (!tallyComplete)
                {
                    InputController controller = GameInfo.gamemaster.input;

                    // A press skips the count; SkipTally on the other rows has no visible effect
                    // because they were never given AddUp.
                    if (controller.btnStart.press || controller.btnJump.press || controller.btnGrab.press || controller.btnPower.press)
                    {
                        lineScore.SkipTally();
                        lineHits.SkipTally();
                        lineTime.SkipTally();
                        lineTotal.SkipTally();
                    }


                    if (lineTotal.IsFinished)
                    {
                        tallyComplete = true;

                        // Stops the tally sound, which plays on the same source, before the finish
                        // or high score sound.
                        src.Stop();

                        if (isBossTable)
                        {
                            // Boss tables wait 3 seconds and then continue by themselves; the
                            // others wait 1 second and then wait for input.
                            continueDelay = 3f;
                        }
                        else
                        {
                            continueDelay = 1f;
                        }

                        if (lineTotal.IsHighscore)
                        {
                            src.PlayOneShot(sfxHiscore);

                            flash.Flash(Color.white, 0.5f, 0.02f, 0f);
                        }
                        else
                        {
                            src.PlayOneShot(sfxFinish);
                        }

                    }
                }
            }

            if (continueDelay > 0f)
            {
                continueDelay -= Time.deltaTime;

                // Reaching zero either continues a boss table or shows the blinking continue text
                // and enables input.
                if (continueDelay <= 0f)
                {
                    if (isBossTable)
                    {
                        Continue();
                    }
                    else
                    {
                        txtContinue.enabled = true;
                        continueFade = 0.5f;
                        canContinue = true;
                    }
                }
            }

            if (continueFade > 0f)
            {
                continueFade -= Time.deltaTime;

                if (continueFade <= 0f)
                {
                    continueFade = 0.5f;

                    txtContinue.enabled = !txtContinue.enabled;
                }
            }


            if (canContinue)
            {
                InputController controller = GameInfo.gamemaster.input;

                if (controller.btnStart.press || controller.btnJump.press || controller.btnGrab.press || controller.btnPower.press)
                {
                    Continue();

                    // Continue has set isContinue, so nothing more in this frame needs to run.
                    return;
                }
            }
            else
            {
                if(isBossTable)
                {
                    // A boss table can be skipped with a press while its post-tally delay is still
                    // running.
                    if (continueDelay > 0)
                    {
                        InputController controller = GameInfo.gamemaster.input;

                        if (controller.btnStart.press || controller.btnJump.press || controller.btnGrab.press || controller.btnPower.press)
                        {
                            Continue();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the slide-out and picks what follows: non-boss ending tables fade to the menu, other
    /// non-boss tables clear the leaderboard flags, request a leaderboard download and open the
    /// gameover menu with the final and best scores, and boss tables restore the game's time factor
    /// when a manager is assigned.
    /// </summary>
    private void Continue()
    {
        src.PlayOneShot(sfxAway);

        isContinue = true;
        txtContinue.enabled = false;

        dissapearFactor = 0f;

        if (!isBossTable)
        {
            if (isEnding)
            {
                returnToMenuFactor = 0f;

            }
            else
            {
                GameInfo.gamemaster.steamScript.leaderboardFilled = false;
                GameInfo.gamemaster.steamScript.leaderboardFilledFriends = false;
                GameInfo.gamemaster.steamScript.DownloadCurrentLeaderboard();

                demoMenu.gameObject.SetActive(true);
                demoMenu.SetScores(finalScore, GameInfo.hiscore);
            }
        }
        else
        {
            if (manager != null)
            {
                manager.SetTimeFactor(0.01f, 1f, 0.0335f, 0f);
            }
        }



        // Clearing the parent lets these objects stay where they are while the table slides away.
        foreach (var item in leaveBehind)
        {
            item.transform.parent = null;
        }

    }

}
