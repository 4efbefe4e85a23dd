/*
 * Runs two overlapping fades: the alpha of a set of sprite renderers (darknessAlpha) and the alpha
 * of a black Shapes rectangle cover (coverAlpha). TurnOn, TurnOnInstant, FadeIn, FadeOut and
 * TurnOff only set flags and starting alphas. Update then steps both values each frame and
 * deactivates either the rectangle or the whole object when a fade finishes.
 */
using Shapes;
using UnityEngine;


public class Lommelykt : MonoBehaviour
{
    [SerializeField]
    private Rectangle rectCover;
    [SerializeField]
    private SpriteRenderer[] renders;

    private float coverAlpha = 1f;
    private float darknessAlpha = 1f;

    private bool cover;
    /// <summary>
    /// Counted down with Time.deltaTime and assigned only here, never restored, so the 0.25 second
    /// wait before uncovering happens once per component lifetime.
    /// </summary>
    private float fadeDelay = 0.25f;
    
    private bool instant;
    private bool fadeIn;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // darknessAlpha is stepped toward 1 or toward 0 once per frame. Reaching 0 in the fade-out
        // branch deactivates the whole object, which also stops the cover logic below.
        if(fadeIn)
        {
            if(darknessAlpha < 1f)
            {
                darknessAlpha.Step(0.015f, 1f);
                
                foreach (SpriteRenderer s in renders)
                {
                    s.color = new Color(1f, 1f, 1f, darknessAlpha);
                }
            }
        }
        else
        {
            if(darknessAlpha > 0f)
            {
                darknessAlpha.Step(0.015f, 0f);

                foreach (SpriteRenderer s in renders)
                {
                    s.color = new Color(1f, 1f, 1f, darknessAlpha);
                }

                if(darknessAlpha <= 0f)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        if (!cover)
        {
            // The instant path hides the cover as soon as the delay runs out, without fading it.
            if(instant)
            {
                if(fadeDelay > 0f)
                {
                    fadeDelay -= Time.deltaTime;
                    if(fadeDelay <= 0f)
                    {
                        rectCover.gameObject.SetActive(false);
                        return;
                    }
                }
            }
            else
            {
                fadeDelay -= Time.deltaTime;
                if (fadeDelay <= 0)
                {
                    // The cover loses 0.015 alpha per frame, so from 1 it fades out in about 67
                    // frames no matter how long each frame takes.
                    if (coverAlpha > 0f)
                    {
                        coverAlpha -= 0.015f;
                        rectCover.Color = new Color(0f, 0f, 0f, coverAlpha);

                        if (coverAlpha <= 0f)
                        {
                            rectCover.gameObject.SetActive(false);
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            // When cover is set, the rectangle darkens back to opaque at the same 0.015 per frame,
            // and then the whole object is deactivated.
            if(coverAlpha < 1f)
            {
                coverAlpha += 0.015f;
                rectCover.Color = new Color(0f, 0f, 0f, coverAlpha);

                if (coverAlpha >= 1f)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    public void TurnOff()
    {
        // Shows the rectangle at the current coverAlpha, so the darkening continues from wherever
        // a fade stopped.
        cover = true;
        rectCover.gameObject.SetActive(true);
        rectCover.Color = new Color(0f, 0f, 0f, coverAlpha);
    }

    public void TurnOn()
    {
        cover = false;
        instant = false;
        gameObject.SetActive(true);        
        fadeIn = true;
        darknessAlpha = 1f;

        foreach (SpriteRenderer s in renders)
        {
            s.color = new Color(1f, 1f, 1f, darknessAlpha);
        }
    }

    /// <summary>
    /// Unlike TurnOn, this does not activate the game object, so Update only runs if the object is
    /// already active.
    /// </summary>
    public void TurnOnInstant()
    {
        cover = false;
        instant = true;
        fadeIn = true;
        darknessAlpha = 1f;

        foreach (SpriteRenderer s in renders)
        {
            s.color = new Color(1f, 1f, 1f, darknessAlpha);
        }
    }

    /// <summary>
    /// FadeIn and FadeOut hide the cover outright and animate only the renderers' alpha.
    /// </summary>
    public void FadeIn()
    {
        gameObject.SetActive(true);
        rectCover.gameObject.SetActive(false);

        darknessAlpha = 0f;
        fadeIn = true;

        foreach (SpriteRenderer s in renders)
        {
            s.color = new Color(1f, 1f, 1f, darknessAlpha);
        }
    }

    public void FadeOut()
    {
        gameObject.SetActive(true);
        rectCover.gameObject.SetActive(false);

        darknessAlpha = 1f;
        fadeIn = false;

        foreach (SpriteRenderer s in renders)
        {
            s.color = new Color(1f, 1f, 1f, darknessAlpha);
        }
    }
}
