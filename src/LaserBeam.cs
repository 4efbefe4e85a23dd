/*
 * Runs one laser shot: a 0.75 s charge, then a 0.75 s looping beam during which CanHurt is true,
 * then everything hides again. Shoot arms the sequence and resets the dome's vertical scale to
 * zero. Update grows the dome, counts down the charge, then animates and times the beam. Sprite
 * frames and dome growth advance with manager.tStep, while the charge and beam timers count down
 * with manager.deltatime.
 */
using UnityEngine;

public class LaserBeam : MonoBehaviour
{
    public GameManager manager;
    [SerializeField]
    private SpriteRenderer renderCharge;
    [SerializeField] 
    private Animator animCharge;
    [SerializeField]
    private SpriteRenderer renderDome;
    [SerializeField]
    private SpriteRenderer renderBeam;
    [SerializeField]
    private Sprite[] sprDome;
    [SerializeField]
    private Sprite[] sprBeam;
    [SerializeField]
    private Sprite sprDomeEnd;
    [SerializeField]
    private Sprite sprBeamEnd;

    /// <summary>
    /// Fractional index into sprDome and sprBeam, floored when choosing sprites.
    /// </summary>
    private float frame;
    private float shootDelay;
    private float endDelay;
    /// <summary>
    /// Dome growth progress from 0 to 1: the dome overshoots to 1.5 in height during the first
    /// 0.75, then settles back to 1.
    /// </summary>
    private float scaleFactor;
    private bool isShooting;
    /// <summary>
    /// True only between the end of the charge and the end of endDelay.
    /// </summary>
    public bool CanHurt;
    private float frameSpeed = 0.5f;
    /// <summary>
    /// Everything starts hidden until Shoot is called.
    /// </summary>
    private void Awake()
    {
        renderBeam.enabled = false;
        renderCharge.enabled = false;
        renderDome.enabled = false;
    }
    // Update is called once per frame
    void Update()
    {
        float dTime = manager.tStep;
        if (scaleFactor < 1f)
        {
            scaleFactor.Step(0.1f * manager.tStep, 1f);
            if (scaleFactor < 0.75f)
            {
                float factor = scaleFactor.FindMidFactor(0f, 0.75f);
                float f = 1.5f * factor.EaseOut();
                renderDome.transform.localScale = new Vector3(1f, f);
            }
            else
            {
                float factor = scaleFactor.FindMidFactor(0.75f, 1f);
                // At factor 0 this continues from the 1.5 where the first part ended, and it
                // reaches 1 at factor 1.
                float f = 1.5f - 0.50f * factor.EaseIn();
                renderDome.transform.localScale = new Vector3(1f, f);
            }

        }
        if (shootDelay > 0)
        {
            shootDelay -= manager.deltatime;
            if (shootDelay <= 0)
            {
                renderCharge.enabled = false;
                isShooting = true;
                renderDome.sprite = sprDome[0];
                renderBeam.sprite = sprBeam[0];
                CanHurt = true;
                endDelay = 0.75f;
            }
        }
        if (isShooting)
        {
            frame += frameSpeed * dTime;
            // Wraps back to frame 0 after passing the last dome sprite; sprBeam is read with the
            // same index, so it needs at least as many sprites as sprDome.
            if (frame > sprDome.Length - 1)
                frame = 0f;
            int f = frame.Floor();
            renderDome.sprite = sprDome[f];
            renderBeam.sprite = sprBeam[f];

            endDelay -= manager.deltatime;
            if (endDelay <= 0)
            {
                renderCharge.enabled = false;
                renderBeam.enabled = false;
                renderDome.enabled = false;
                isShooting = false;
                CanHurt = false;
            }
        }
    }
    /// <summary>
    /// Calling this again mid-beam restarts from the charge, and the beam cannot hurt until the new
    /// charge finishes.
    /// </summary>
    public void Shoot()
    {
        isShooting = false;
        shootDelay = 0.75f;
        renderDome.sprite = sprDomeEnd;
        renderBeam.sprite = sprBeamEnd;
        renderDome.enabled = true;
        renderBeam.enabled = true;
        renderCharge.enabled = true;
        animCharge.Play(0, -1, 0f);
        CanHurt = false;
        // Cleared here so the beam timer only starts when the charge ends.
        endDelay = 0f;

        scaleFactor = 0f;
        renderDome.transform.localScale = new Vector3(1f, 0f);
    }
}
