/*
 * Animates one leaderboard row. Start records the inspector colors and resting scale and makes all
 * four texts transparent. After appearDelay, Update fades the row in while shrinking it to its
 * resting scale, then counts the score up to its target. A row marked isWinner then pulses in
 * scale. The 10000-second default delay keeps the row hidden until SetAppearDelay is called.
 */
using UnityEngine;
using TMPro;

public class TopScoreEntry : MonoBehaviour
{
    public TextMeshPro txtName;

    public TextMeshPro txtScore;

    public TextMeshPro txtNameShade;

    public TextMeshPro txtScoreShade;

    private int score;

    private int scoreTarget;

    private float scoreFactor;

    private float scoredelay;

    private float scoreStep;

    private float appearDelay = 10000f;

    private float appearFactor;

    private float scaleTarget;

    private Color color;
    private Color colorShade;

    private float winnerFactor = 0f;
    [SerializeField]
    private bool isWinner = false;

    void Start()
    {
        color = txtName.color;
        colorShade = txtNameShade.color;
        txtName.color = new Color(1,1,1,0f);
        txtNameShade.color = new Color(1,1,1,0f);
        txtScore.color = new Color(1,1,1,0f);
        txtScoreShade.color = new Color(1,1,1,0f);
        scaleTarget = this.transform.localScale.x;
    }
	
	void Update()
    {
        // Frame multiplier that makes the per-frame steps below match 60 frames per second.
        float tf = Time.deltaTime*60f;

        if (appearDelay > 0f)
        {
            appearDelay -= Time.deltaTime;
        }
        else
        {

            if (appearFactor < 1f)
            {
                appearFactor.Step(0.05f*tf, 1f);

                Color c = color;
                c.a = appearFactor;
                txtName.color = c;
                txtScore.color = c;

                Color c2 = colorShade;
                c2.a = appearFactor;
                txtNameShade.color = c2;
                txtScoreShade.color = c2;

                // The row shrinks from 0.5 above its resting scale down to it as it fades in.
                float s = scaleTarget + 0.5f - 0.5f * appearFactor;
                this.transform.localScale = new Vector3(s, s, 1f);
            }

            // A target of 0 or less never enters this branch, so the score text is never set.
            if (score < scoreTarget)
            {
                scoredelay -= Time.deltaTime;
                if (scoredelay <= 0f)
                {
                    scoreFactor.Step(scoreStep * tf, 1f);
                    // The eased factor is scaled to the target and rounded up; for example, target
                    // 1000 with an eased 0.5 gives 500. Rounding up lets the count reach the
                    // target exactly.
                    score = (int)Mathf.Ceil(scoreTarget * scoreFactor.EaseOut());
                    if (score >= scoreTarget)
                    {
                        // Snaps the factor to 1 so the winner pulse below can start.
                        scoreFactor = 1f;
                    }

                    // "N0" formats the score as a whole number with group separators, using
                    // GameInfo.cultInfo.
                    string final = score.ToString("N0", GameInfo.cultInfo);

                    txtScore.SetText(final, true);
                    txtScoreShade.SetText(final, true);
                }
            }
            
        }

        // Once counting is done, the winner's scale replaces the appear scale: scaleTarget plus
        // 0.1 times the eased winnerFactor, which grows by 0.035 per 60 fps frame.
        if (scoreFactor >= 1f && isWinner)
        {
            winnerFactor += 0.035f*tf;
            float s = scaleTarget + 0.1f * winnerFactor.EaseInOut();
            this.gameObject.transform.localScale = new Vector3(s, s, 1f);
        }
	}

    public void SetAppearDelay(float delay)
    {
        appearDelay = delay;
    }

    public void SetName(string name)
    {
        txtName.SetText(name, true);
        txtNameShade.SetText(name, true);
    }

    /// <summary>
    /// delay is in seconds, before counting starts. scoreStep is the factor gained per 60 fps
    /// frame, so 0.01 takes about 100 frames, roughly 1.7 seconds.
    /// </summary>
    public void SetScoreTarget(int score, float delay, float scoreStep)
    {
        scoreTarget = score;
        scoredelay = delay;
        this.scoreStep = scoreStep;
    }
}
