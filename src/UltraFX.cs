/*
 * Draws the charge and ready aura around a Savant's body. While charging, SetShowFactor feeds a
 * glow level from 0 to 1. That level sets the overall scale and the speed of the looping ripple
 * and orbit effects. Once it reaches 1, the aura switches to the ready state. In the ready state,
 * two shimmers counter-rotate and settle from a large scale, and a circle pulses around the body.
 * Burst clears the ready state and hides the object. Update reads player.manager.tStep, so player
 * must be set.
 */
using UnityEngine;

public class UltraFX : MonoBehaviour
{
    [SerializeField] private Savant player;

    [SerializeField] private SpriteRenderer body;
    
    [SerializeField] private SpriteRenderer renderChargeRipple;

    [SerializeField] private SpriteRenderer renderChargeParticleA;
    [SerializeField] private SpriteRenderer renderChargeParticleB;

    [SerializeField] private SpriteRenderer renderReadyCircle;
    [SerializeField] private SpriteRenderer renderReadyBack;
    [SerializeField] private SpriteRenderer renderShimmerA;
    [SerializeField] private SpriteRenderer renderShimmerB;

    [SerializeField] private GameObject objCharge;
    [SerializeField] private GameObject objReady;

    private float glowFactor;
    private float chargeFXFactorA;
    /// <summary>
    /// Starts half a cycle ahead of A, so the two orbit particles never shrink in step.
    /// </summary>
    private float chargeFXFactorB = 0.5f;
    /// <summary>
    /// Only SetShowFactor resets this to 0. SetReady(true) called on its own skips the settle-in
    /// animation.
    /// </summary>
    private float readyFactor      = 1f;

    [HideInInspector] public bool isReady;

    private void Start()
    {
    }

    // enable / disable
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Burst()
    {
        SetReady(false);
        Hide();
    }

    public void SetShowFactor(float glowFactor)
    {
        this.glowFactor = glowFactor;

        // For example, glow 0 gives scale 0.5, glow 0.5 gives 0.875 and glow 1 gives 1.25. Ready
        // mode in Update then forces scale 1.
        float s    = 0.5f + 0.75f * glowFactor;
        transform.localScale = new Vector3(s,s,1f);

        // The isReady check makes the switch happen once. Repeated calls at full glow do not
        // restart readyFactor.
        if (!isReady && glowFactor >= 1f)
        {
            // ready
            readyFactor = 0f;
            SetReady(true);
        }
    }

    private void Update()
    {
        // correct transform
        transform.position = body.transform.position + new Vector3(body.flipX? 0.06f : -0.06f,0f);

        // Both factors loop through 0 to 1. Subtracting 1 rather than resetting keeps the
        // overshoot, and the loop gets faster as the glow rises.
        if (!isReady)
        {
            // glow animations
            
            float step = (0.05f + 0.025f * glowFactor.EaseIn()) * player.manager.tStep;

            chargeFXFactorA += step;
            if (chargeFXFactorA > 1f) chargeFXFactorA--;

            chargeFXFactorB += step;
            if (chargeFXFactorB > 1f) chargeFXFactorB--;

            // charge ripple
            float s = 1f - 1f * chargeFXFactorA;
            renderChargeRipple.transform.localScale = new Vector3(s,s,1f);
            // The ripple fades in over the first 0.35 of each cycle, up to 0.35 alpha. After that
            // its colour is not touched, so it keeps the last alpha set.
            if (chargeFXFactorA < 0.35f)
            {
                float f = chargeFXFactorA.FindMidFactor(0f, 0.35f);
                renderChargeRipple.color = new Color(1f,1f,1f, f*0.35f);
            }

            // orbit A
            
            s = 1f - 1f * chargeFXFactorA;
            renderChargeParticleA.transform.localScale = new Vector3(s,s,1f);
            
            // For example, at 0.1 the alpha is 0.4, and it reaches full alpha at 0.25. Like the
            // ripple, it keeps its last colour for the rest of the cycle.
            if (chargeFXFactorA < 0.25f)
            {
                renderChargeParticleA.color = new Color(1f,1f,1f, chargeFXFactorA*4f);
            }

            // orbit B

            s = 1f - 1f * chargeFXFactorB;
            renderChargeParticleB.transform.localScale = new Vector3(s,s,1f);
            
            if (chargeFXFactorB < 0.25f)
            {
                renderChargeParticleB.color = new Color(1f,1f,1f, chargeFXFactorB*4f);
            }
        }
        else
        {
            transform.localScale = Vector3.one;

            if (readyFactor < 1f)
            {
                readyFactor.Step(0.05f * player.manager.tStep, 1f);
            }

            // Ready mode uses a fixed, slower rate of 0.015 per tStep instead of the glow-based
            // step.
            chargeFXFactorA += 0.015f * player.manager.tStep;
            if (chargeFXFactorA > 1f) chargeFXFactorA--;
            chargeFXFactorB += 0.015f * player.manager.tStep;
            if (chargeFXFactorB > 1f) chargeFXFactorB--;

            // Both shimmers take their angle from factor A and turn in opposite directions,
            // starting 270 degrees apart.
            renderShimmerA.transform.eulerAngles = new Vector3(0f, 0f, 405f - 360f*chargeFXFactorA);
            renderShimmerB.transform.eulerAngles = new Vector3(0f, 0f, 135f + 360f*chargeFXFactorA);
            
            // The shimmers shrink from 3.5 toward 1 as readyFactor settles.
            float s = 3.5f - 2.5f * readyFactor.EaseOut();
            renderShimmerA.transform.localScale = new Vector3(s,s,1f);
            renderShimmerB.transform.localScale = new Vector3(s,s,1f);

            s = 1f + NumExtensions.Slingr(0.1f);
            // An extra 0.5 that falls to 0 as readyFactor goes from 0 to 1. The circle starts
            // larger and settles around 1 plus the Slingr term.
            s += 0.5f - 0.5f*readyFactor;
            renderReadyCircle.transform.localScale = new Vector3(s,s,1f);
        }
    }

    /// <summary>
    /// Turns on exactly one of the two child groups: objReady when ready, objCharge otherwise.
    /// </summary>
    public void SetReady(bool ready)
    {
        isReady = ready;

        if (ready)
        {
            objCharge.SetActive(false);
            objReady.SetActive(true);
        }
        else
        {
            objCharge.SetActive(true);
            objReady.SetActive(false);
        }
    }
}
