/*
 * Animates one row of a results table: a title and a value that fade in and slide in from the
 * sides after a per-row delay, and can count the value up from zero. Callers fill the row with
 * SetTitle, SetFont, SetScore or SetScoreText, then call Appear to start the slide-in and AddUp to
 * start the count. IsFinished is raised on the frame the count reaches its end. The row then
 * stretches vertically and settles back, and if IsHighscore was set, the title switches to
 * translated text and both texts blink for a fixed number of frames.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreLine : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro txtTitle;

    [SerializeField]
    private TextMeshPro txtScore;

    [SerializeField]
    private float appearDelay;

    /// <summary>
    /// Progress of the slide-in, driven only once appear is set by Appear and appearDelay has run
    /// out.
    /// </summary>
    private float appearFactor;
    private bool appear;

    private Color color;


    /// <summary>
    /// Per-frame tally increment at 60 fps, replaced by AddUp; 0.01 gives about 100 frames, roughly
    /// 1.7 seconds.
    /// </summary>
    private float tallyStep = 0.05f;
    /// <summary>
    /// Starting at 1 keeps the tally idle until AddUp resets it to 0.
    /// </summary>
    private float scoreFactor = 1f;
    private bool addUp;

    /// <summary>
    /// Stays at 1 while idle; set to 0 when the tally ends to start the stretch.
    /// </summary>
    private float flashFactor = 1f;

    private int score;

    public bool IsFinished;

    [HideInInspector]
    public bool IsHighscore;
    /// <summary>
    /// Frame countdown for the high score blink, counted in frames rather than seconds.
    /// </summary>
    private int highscoreStep;

    private void Awake()
    {
    }

    private void Start()
    {
        // Captures the title colour before alpha is zeroed, so the fade-in can restore the same
        // tint on both texts.
        color = txtTitle.color;

        txtTitle.color = new Color(0f, 0f, 0f, 0f);
        txtScore.color = new Color(0f, 0f, 0f, 0f);
    }

    public int GetScore()
    {
        return score;
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        if (!appear)
        {
            return;
        }

        appearDelay -= dt;

        // appearDelay keeps falling below zero; only its sign matters here.
        if (appearDelay <= 0f)
        {
            if (appearFactor < 1f)
            {
                appearFactor.Step(0.05f * 60 * dt, 1f);

                // Offset runs from 7 when EaseOut returns 0 down to 0 when it returns 1, so the
                // title moves from x = -10 to -3 and the score from 10 to 3.
                float offset = 5f + 2f - (2f + 5f) * Tween.EaseOut(appearFactor);
                float alphaFactor = NumExtensions.FindMidFactor(appearFactor, 0f, 0.5f);

                Color alphaColor = new Color(color.r, color.g, color.b, alphaFactor);

                txtScore.color = alphaColor;
                txtTitle.color = alphaColor;



                txtTitle.transform.localPosition = new Vector3(-3f - offset, 0f, 0f);
                txtScore.transform.localPosition = new Vector3(3f + offset, 0f, 0f);
            }
        }

        if (addUp)
        {
            if (scoreFactor < 1f)
            {
                // Scaling by 60 * dt keeps the count speed the same at any frame rate.
                scoreFactor.Step(tallyStep * 60f * dt, 1f);

                // The displayed value is a fraction of the target; with score 19,345 and
                // scoreFactor 0.5 it shows 9,672 or 9,673 after N0 rounding. At 0 the old text is
                // kept.
                float dTally = score * scoreFactor;
                if (dTally > 0f)
                {
                    string newScore = dTally.ToString("N0", GameInfo.cultInfo);
                    // The mspace tag gives digits a fixed width, so the number does not jitter as
                    // it changes.
                    txtScore.text = "<mspace=0.375em>" + newScore + "</mspace>";
                }

                // Tested inside the scoreFactor < 1 block, so this runs only on the frame the
                // tally reaches 1.
                if (scoreFactor >= 1f)
                {
                    IsFinished = true;

                    flashFactor = 0f;

                    if (IsHighscore)
                    {
                        TranslationMaster trans = GameInfo.gamemaster.translation;

                        txtTitle.text = trans.GetText("deadscreen", "gotHiscore");
                        txtTitle.font = trans.GetFontPirata();

                        // Starting at 30 gives 15 toggles, on the even counts 30, 28, ..., 2, and
                        // the block below ends the blink with both texts visible.
                        highscoreStep = 30;
                    }
                }




            }
        }

        if (highscoreStep > 0)
        {
            if (highscoreStep % 2 == 0)
            {
                
                txtScore.enabled = !txtScore.enabled;
                txtTitle.enabled = !txtTitle.enabled;
            }

            highscoreStep--;

            if (highscoreStep <= 0)
            {
                txtScore.enabled = true;
                txtTitle.enabled = true;
            }
        }

        if (flashFactor < 1f)
        {
            flashFactor.Step(6f * dt, 1f);

            // Vertical scale goes from 1.5 at flashFactor 0 to 1.0 at flashFactor 1.
            float scaleY = 1.5f - 0.5f * flashFactor;

            this.transform.localScale = new Vector3(1f, scaleY, 1f);
        }
    }


    public void SetScore(int score)
    {
        this.score = score;

        // A zero or negative score leaves whatever text is already shown.
        if (score > 0)
        {
            string newScore = score.ToString("N0", GameInfo.cultInfo);
            txtScore.text = "<mspace=0.375em>" + newScore + "</mspace>";
        }
    }

    public void SetScoreText(string scoreText)
    {
        txtScore.text = scoreText;
    }

    /// <summary>
    /// Stores only the target for AddUp without touching the text, so the value is shown only once
    /// the tally starts.
    /// </summary>
    public void SetFinalScore(int score)
    {
        this.score = score;
    }

    public void SkipTally()
    {
        // Leaves only a tiny remainder, so the next frame of an active tally completes it and runs
        // the finish logic; a row without AddUp stays idle.
        scoreFactor = 0.999f;
    }

    public void AddUp(float tallyStep)
    {
        this.tallyStep = tallyStep;
        addUp = true;

        scoreFactor = 0f;
    }


    
    public void SetTitle(string title)
    {
        txtTitle.text = title;
    }
    public void SetFont(TMP_FontAsset font)
    {
        txtTitle.font = font;
    }

    public void Appear()
    {
        appear = true;
    }
}
