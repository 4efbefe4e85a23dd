/*
 * Runs the cut scene's white screen fade on the level's fade renderer. Fade starts a fast fade-in
 * with growing shake; FadeOut starts a slow fade-out that destroys this object when it reaches 0.
 * The remaining public methods trigger flash, shake and sound through the level's manager and sfx.
 */
using UnityEngine;

public class SamuraiCutScene : MonoBehaviour
{
    [SerializeField] private LevelManager_Endless level;
    private bool fade;
    private float fadeFactor;
    [SerializeField] private AudioClip sfxCut, sfxSlice;

    private void Start()
    {

    }

    private void Update()
    {
        float timeStep = level.manager.tStep;
        if (fade)
        {
            if (fadeFactor < 1f)
            {
                // Shake grows with the fade, from 0 up toward 0.48 just before full white.
                float factorshake = 0.48f * (fadeFactor);
                level.manager.WildShake(factorshake, 0.05f, 3);

                float prevFade = fadeFactor;
                fadeFactor.Step(0.025f * timeStep, 1f);
                level.renderFade.color = new Color(1f, 1f, 1f, fadeFactor);
                // The prevFade check makes the asteroid reset run once, on the step that reaches
                // full white.
                if (fadeFactor >= 1f && prevFade < 1f)
                {
                    foreach (AsteroidBackground b in level.bgAsteroids)
                    {
                        if (b != null)
                        {
                            b.RevertPosition();
                        }
                    }
                }
            }
        }
        else
        {
            if (fadeFactor > 0f)
            {
                // With timeStep 1 the fade-in takes 40 steps and this fade-out about 286.
                fadeFactor.Step(0.0035f * timeStep, 0f);
                level.renderFade.color = new Color(1f, 1f, 1f, fadeFactor);
                // Self-destruction only happens after a fade-out that started above 0; calling
                // FadeOut at 0 leaves the object alive.
                if (fadeFactor <= 0f)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    public void SwordSheen()
    {
        level.manager.SetFlash(Color.white, 0.25f, 0.035f, 0f, "FlashLayer");
    }

    public void SwooshShake()
    {
        level.manager.WildShake(0.24f, 0.04f, 3);
    }

    public void Fade()
    {
        fade = true;
    }

    public void FadeOut()
    {
        fade = false;
    }

    public void PlayCutSFX()
    {
        level.sfx.PlayEnvironmentAOneShot(sfxCut);
    }

    public void PlaySliceSFX()
    {
        level.sfx.PlayEnvironmentAOneShot(sfxSlice);
    }
}
