/*
 * Shows one name and score entry on the scoreboard. Show hides both texts and arms a delay,
 * measured in unscaled time so it runs while the game is paused. When the delay ends, a swoosh
 * plays if pitch is above 0.01, and the texts fade in while rising from y = 1.21 to 1.31. When the
 * fade completes, any sparkle objects are turned on.
 */
using TMPro;
using UnityEngine;

public class ScorescreenEntry : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro txtName;

    [SerializeField]
    private TextMeshPro txtScore;

    private float showFactor = 1f;
    private float showDelay;

    [SerializeField]
    private DemoGameover gameover;
    private float pitch;


    [SerializeField]
    private HighscoreSparke[] sparkles;


    private void Start()
    {

    }

    void Update()
    {
        if (showFactor < 1f)
        {
            if (showDelay > 0f)
            {
                showDelay -= Time.unscaledDeltaTime;
                // This fires only on the frame the delay crosses zero, so the swoosh plays once;
                // Show with a delay of 0 never plays it.
                if (showDelay <= 0f && pitch > 0.01f)
                {
                    gameover.PlaySwooshSFX(pitch);

                }
            }

            if (showDelay <= 0f)
            {
                showFactor.Step(0.05f * Time.unscaledDeltaTime * 60f, 1f);


                txtName.color = new Color(txtName.color.r, txtName.color.g, txtName.color.b, showFactor);
                txtScore.color = new Color(txtScore.color.r, txtScore.color.g, txtScore.color.b, showFactor);

                float origin = 1.31f - 0.10f;

                txtName.transform.localPosition = new Vector3(txtName.transform.localPosition.x, origin + 0.1f * Tween.EaseOut(showFactor));
                txtScore.transform.localPosition = new Vector3(txtScore.transform.localPosition.x, origin + 0.1f * Tween.EaseOut(showFactor));


                // This runs only on the frame showFactor reaches 1, because the outer check then
                // fails on later frames.
                if (showFactor >= 1f)
                {
                    if (sparkles != null && sparkles.Length > 0)
                    {
                        foreach (HighscoreSparke sparke in sparkles)
                        {
                            sparke.gameObject.SetActive(true);
                        }

                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// pitch at or below 0.01 makes the entry appear silently.
    /// </summary>
    public void Show(float showDelay, float pitch)
    {
        this.pitch = pitch;

        this.showDelay = showDelay;
        showFactor = 0f;

        txtName.color = new Color(txtName.color.r, txtName.color.g, txtName.color.b, 0f);
        txtScore.color = new Color(txtScore.color.r, txtScore.color.g, txtScore.color.b, 0f);
    }
}
