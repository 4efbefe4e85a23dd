/*
 * Runs the three-stage ultimate beam: Shoot arms a 0.15 s charge, Update then switches to the
 * looping beam and dome sprites, and 0.4 s later it shrinks the dome away and hides it. All timing
 * lives in Update: separate timers for the charge, the damage delay and the beam length, plus one
 * factor for the dome's pop-in scale and one for its fade-out. CanHurt is the only hit flag it
 * exposes; it turns on 0.05 s into the beam and off when the beam ends. Shoot must be called to
 * start a cycle, and manager must be assigned before Update first runs.
 */
using UnityEngine;

public class UltimateLaser : MonoBehaviour
{
    public GameManager manager;

    [SerializeField] private SpriteRenderer renderCharge;
    [SerializeField] private Animator animCharge;

    [SerializeField] private SpriteRenderer renderDome;
    [SerializeField] private SpriteRenderer renderBeam;

    [SerializeField] private Sprite[] sprDome;
    [SerializeField] private Sprite[] sprBeam;

    [SerializeField] private Sprite sprDomeEnd;
    [SerializeField] private Sprite sprBeamEnd;

    private float frame;
    /// <summary>
    /// Sprite frames advanced per tStep; at 0.5 each sprite shows for two frames when tStep is 1.
    /// </summary>
    private float frameSpeed   = 0.5f;
    private float shootDelay;
    private float endDelay;
    private float hurtDelay;
    /// <summary>
    /// Stays at 1 while idle; Update runs the fade-out branch only while this is below 1, and Shoot
    /// sets it back to 1.
    /// </summary>
    private float endFactor    = 1f;
    private float flashFactor  = 1f;
    /// <summary>
    /// Zero after Shoot, and Update runs the pop-in branch only while it is below 1. At 0.1 per
    /// tStep it takes about ten steps, so the pop-in usually ends well inside the 0.4 s beam.
    /// </summary>
    private float scaleFactor;
    private bool isShooting;

    public bool CanHurt;

    [SerializeField] private AudioClip sfxLoop;
    [SerializeField] private AudioClip sfxEnd;

    /// <summary>
    /// Everything starts hidden; Shoot enables the renderers and the end fade disables them again.
    /// </summary>
    private void Awake()
    {
        renderBeam.enabled   = false;
        renderCharge.enabled = false;
        renderDome.enabled   = false;
    }

    private void Update()
    {
        float tStep = manager.tStep;

        if (scaleFactor < 1f)
        {
            // The first 0.75 of this range makes the dome overshoot and the last 0.25 settles it.
            // For example, at scaleFactor 0.375 the first branch passes f = 0.5 to EaseOut.
            scaleFactor.Step(0.1f*tStep, 1f);
            if (scaleFactor < 0.75f)
            {
                // 0 -> 1.5
                float f = scaleFactor.FindMidFactor(0f, 0.75f);
                float s = 1.5f * f.EaseOut();
                renderDome.transform.localScale = new Vector3(1f, s);
            }
            else
            {
                // 1.5 -> 1
                float f = scaleFactor.FindMidFactor(0.75f, 1f);
                float s = 1.5f - 0.5f * f.EaseIn();
                renderDome.transform.localScale = new Vector3(1f, s);
            }
        }

        if (shootDelay > 0f)
        {
            // Counted in real seconds with Time.deltaTime, not in tStep, so the 0.15 s charge does
            // not follow the game's time scale.
            shootDelay -= Time.deltaTime;
            if (shootDelay <= 0f)
            {
                renderCharge.enabled = false;
                isShooting = true;

                renderDome.sprite = sprDome[0];
                renderBeam.sprite = sprBeam[0];

                // Damage starts 0.05 s after the beam appears, and the beam lasts 0.4 s in total.
                hurtDelay = 0.05f;
                endDelay = 0.4f;

                manager.ShakeCam(0.2f, 0.2f, true, 0.02f, 0.2f);
                manager.SetFlash(Color.white, 0.25f, 0.01f, 0.25f, "FlashLayer", 0);
                
                // Clears the white flash that Shoot put on both materials for the charge phase.
                renderBeam.material.SetFloat("_FlashAmount", 0f);
                renderDome.material.SetFloat("_FlashAmount", 0f);

                renderDome.color   = new Color(1f, 1f, 1f, 1f);
                renderBeam.color   = new Color(1f, 1f, 1f, 1f);
            }
        }

        if (hurtDelay > 0f)
        {
            // Counted with manager.deltatime, a different clock from the other two timers.
            hurtDelay.Step(manager.deltatime, 0f);
            if (hurtDelay <= 0f) CanHurt = true;
        }

        if (isShooting)
        {
            frame += frameSpeed*tStep;
            // Wraps before flooring, so index stays between 0 and sprDome.Length-1. For example,
            // with 4 sprites a frame of 3.5 resets to 0. sprBeam must have at least as many
            // entries as sprDome.
            if (frame > sprDome.Length-1) frame = 0f;
            int index = frame.Floor();
            renderDome.sprite = sprDome[index];
            renderBeam.sprite = sprBeam[index];

            endDelay -= Time.deltaTime;
            if (endDelay <= 0f)
            {
                renderCharge.enabled = false;
                endFactor = 0f;
                isShooting = false;
                CanHurt = false;

                // Both clips go through the same PlayEnemyC channel that Shoot used for the loop
                // sound.
                manager.sfx.PlayEnemyC(sfxEnd);
            }
        }

        if (endFactor < 1f)
        {
            // end fade-out
            endFactor.Step(0.1f*tStep, 1f);
            // Shrinks the dome's height from 1 toward 0. This runs after the pop-in block, so its
            // scale takes effect if both blocks run in the same frame.
            float s = 1f - 1f * endFactor.EaseOut();
            renderDome.transform.localScale = new Vector3(1f, s);
            
            // The renderers are hidden only once the fade completes, so the dome stays visible
            // while it shrinks.
            if (endFactor >= 1f)
            {
                renderBeam.enabled = false;
                renderDome.enabled = false;
            }
        }
    }

    public void Shoot()
    {
        // Update counts this down before switching to the beam sprites.
        shootDelay = 0.15f;

        // begin shoot
        renderDome.sprite = sprDomeEnd;
        // During the charge the end sprites are shown at half alpha with a full white flash. The
        // beam start in Update restores full alpha and clears the flash.
        renderBeam.sprite = sprBeamEnd;

        renderDome.enabled = true;
        renderBeam.enabled = true;

        renderCharge.enabled = true;
        animCharge.Play(0, -1, 0f);

        renderDome.color   = new Color(1f, 1f, 1f, 0.5f);
        renderBeam.color   = new Color(1f, 1f, 1f, 0.5f);

        flashFactor = 0f;

        renderBeam.material.SetFloat("_FlashAmount", 1f);
        renderBeam.material.SetColor("_FlashColor",  Color.white);

        renderDome.material.SetFloat("_FlashAmount", 1f);
        renderDome.material.SetColor("_FlashColor",  Color.white);

        scaleFactor = 0f;
        endFactor   = 1f;
        // Starts with zero height so the pop-in in Update grows it from nothing.
        renderDome.transform.localScale = new Vector3(1f, 0f);

        manager.sfx.PlayEnemyC(sfxLoop);
    }
}
