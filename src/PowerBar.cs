/*
 * Draws a HUD power meter with three layers: a main charge bar, an overcharge bar and a
 * supercharge bar, each driven by a 0 to 1 factor. Each frame LateUpdate compares every factor
 * with its Prev copy and, on a change, calls the matching Update*Bar method, which turns the
 * factor into a whole count, scales the sprites, plays fill sounds and starts the flash pulse
 * through ChargeFX. LateUpdate also scrolls two fog sprites, eases the fill sprite toward the
 * white sprite, slides the prompt text, and applies the shake, the bounce and the shoot or charged
 * pulses to the overall scale. The Extract methods empty a layer and return its count to the
 * caller, and Init seeds the factors from GameInfo. PowerBarNub plays a short pop animation that
 * the overcharge and supercharge thresholds trigger.
 */
using UnityEngine;
using TMPro;

public class Powerbar : MonoBehaviour
{
    /// <summary>
    /// renderWhite is scaled straight to the raw charge factor, renderBar only to whole filled
    /// segments, and renderFill eases from its old width toward renderWhite's width.
    /// </summary>
    public SpriteRenderer render, renderFill, renderBar, renderWhite, renderOverchargeFill, renderOverchargeBar, renderSuperFill, renderSuperBar, renderRainbow;
    /// <summary>
    /// Number of segments in the main bar. PrepPowerbar positions four divider slots and enables
    /// maxPowerBars-1 of them, so it works for 1 to 5 bars.
    /// </summary>
    public int maxPowerBars = 3;

	[SerializeField] private SpriteRenderer renderNum;
	/// <summary>
	/// A partial count of n shows nums[n-1], and a full bar shows nums[4].
	/// </summary>
	[SerializeField] private Sprite[] nums;

	[SerializeField] private SpriteRenderer powerFogA, powerFogB;

    [SerializeField] private PowerBarNub[] nubs;
    /// <summary>
    /// Indexed 0 to 2 by the first, second and third overcharge or supercharge threshold.
    /// </summary>
    [SerializeField] private PowerBarNub[] nubsX3;

    [SerializeField] private SpriteRenderer[] dividers;
    [SerializeField] private GameObject wings;

    [SerializeField] private GameObject SpellBar;
    [SerializeField] private SpriteRenderer[] SpellSlots;
    [SerializeField] private SpriteRenderer[] SpellIcons;
    [SerializeField] private SpellSlot[] SpellSlotList;
    [SerializeField] private Sprite[] SpellSprites;

    /// <summary>
    /// Progress of the fill ease, where 1 means it is finished. Every Update*Bar call resets it to
    /// 0 so the ease restarts from the current fill width.
    /// </summary>
    private float fillFactor = 1;
    /// <summary>
    /// Seconds to wait before the fill ease starts. AddCharge sets it to 0.25 unless it fills
    /// instantly.
    /// </summary>
    private float fillDelay;
    private float origFillScale;

    /// <summary>
    /// Charged-pulse progress, where 1 means idle. ChargeFX restarts it at 0.
    /// </summary>
    private float fxFactor = 1;
    /// <summary>
    /// Shoot-pulse progress, where 1 means idle. The Extract methods restart it at 0, and it takes
    /// priority over the charged pulse.
    /// </summary>
    private float shootFXFactor = 1;

    public GameObject glowMask;

    [Range(0,1)]
    public float ChargeFactor;
    [Range(0,1)]
    public float OverchargeFactor;
    [Range(0,1)]
    public float SuperchargeFactor;

    private float rainbowFactor;

    /// <summary>
    /// Values from the last redraw. LateUpdate redraws a layer only when its factor differs, so
    /// methods that redraw directly also copy the new factor here to avoid a second pass.
    /// </summary>
    private float ChargeFactorPrev;
    private float OverchargeFactorPrev;
    private float SuperchargeFactorPrev;
    
    /// <summary>
    /// X scale of renderBar, which is 5.23 when full. For example, 4 bars with 2 charges give
    /// 5.23/4*2 = 2.615.
    /// </summary>
    private float powerbarScale;
    private float overchargeBarScale;
    private float superBarScale;

    private bool glowFade;
    /// <summary>
    /// Progress of the idle glow. It is reset to 0 when a shoot or charged pulse ends.
    /// </summary>
    private float fadeFactor;

    private float fogOffsetA;
    private float fogOffsetB;

    /// <summary>
    /// Whole filled segments of the main bar, from 0 to maxPowerBars.
    /// </summary>
    private int charges;
    private int overcharges;
    private int supercharges;

    private float powerFXFactor;

    [SerializeField] private GameManager manager;

    private Shake shake;
    private Vector2 pos;
    private Bounce bounce;

    [SerializeField] private TextMeshPro txtPowershot;
    private float textFactor, textFadeFactor;

    [SerializeField] private SpriteRenderer renderWingL, renderWingR;

	/// <summary>
	/// Base uniform scale. Awake reads it from the transform and SetScale replaces it. Pulses and
	/// bounce multiply it every frame.
	/// </summary>
	private float scale;
    private Vector2 fogPos;

	[SerializeField] private AudioClip sfxFill, sfxFull;
	[SerializeField] private AudioClip sfxFillA, sfxFillB, sfxFillC, sfxFillD;
	[SerializeField] private AudioClip sfxFillFinal;

	[SerializeField] private AudioClip sfxOverchargeA, sfxOverchargeB;
	[SerializeField] private AudioClip sfxOverchargeFinal;

	[SerializeField] private AudioClip sfxSuperchargeA, sfxSuperchargeB;
	[SerializeField] private AudioClip sfxSuperchargeFinal;

	private void Awake()
    {

        // The rest position. LateUpdate adds the shake offset to it each frame instead of
        // accumulating offsets.
        pos = transform.localPosition;
        shake = new Shake();
        bounce = new Bounce();
        bounce.bounceTick = 3;

        // Both fog sprites scroll from fog A's starting position.
        fogPos = powerFogA.transform.localPosition;
		scale = transform.localScale.x;
	}

	public void SetScale(float scl)
    {
        scale = scl;
    }

    public void SetLevel(int barsMAX)
    {
        maxPowerBars = barsMAX;
        // ChargeFactorPrev is left unchanged, so if it was below 1 the next LateUpdate takes the
        // full-bar branch of UpdateChargeBar, with its sound and pulse.
        ChargeFactor = 1;
        PrepPowerbar();
    }

    public void Init(GameManager manager)
    {
        this.manager = manager;

        // The prompt text depends on whether a controller is in use.
        if (GameInfo.UsingController)
        {
            txtPowershot.SetText(GameInfo.translation.GetText("hud", "hudPowershotGameplad"));
        }
        else
        {
            txtPowershot.SetText(GameInfo.translation.GetText("hud", "hudPowershotKeyboard"));
        }
        txtPowershot.font = GameInfo.translation.GetFontPirata();

        // Each factor and its Prev copy get the same value, so LateUpdate draws restored values
        // without playing gain sounds.
        ChargeFactor = GameInfo.CurrentPower;
        ChargeFactorPrev = GameInfo.CurrentPower;

        OverchargeFactor = GameInfo.CurrentOvercharge;
        OverchargeFactorPrev = GameInfo.CurrentOvercharge;

        SuperchargeFactor = GameInfo.CurrentSupercharge;
        SuperchargeFactorPrev = GameInfo.CurrentSupercharge;

        PrepPowerbar();

		// With fillFactor at 0 and origFillScale taken from the current fill width, the fill eases
		// from that width toward renderWhite.
		fillFactor = 0;
        origFillScale = renderFill.transform.localScale.x;

        // The glow mask follows renderBar's width, with a fixed height of 4.
        glowMask.transform.localScale = new Vector3( powerbarScale ,4);

	}

    void LateUpdate()
    {
        // Each Update*Bar call runs before its Prev copy is stored, because the method compares
        // the new factor against Prev to detect threshold crossings and losses.
        if (ChargeFactorPrev != ChargeFactor)
        {
            UpdateChargeBar();
            ChargeFactorPrev = ChargeFactor;
        }

        if (OverchargeFactor != OverchargeFactorPrev)
        {
            UpdateOverchargeBar();
            OverchargeFactorPrev = OverchargeFactor;
        }

        if (SuperchargeFactor != SuperchargeFactorPrev)
        {
            UpdateSuperchargeBar();
            SuperchargeFactorPrev = SuperchargeFactor;
        }

        if (isRainbow)
        {
            // The rainbow offset counts down and wraps from below 0 back into the 0 to 1 range.
            rainbowFactor -= 0.035f * manager.deltastepUnscaled;
            if (rainbowFactor < 0) 
            {
                rainbowFactor += 1;
            }
            renderBar.material.SetFloat("_RainbowOffset", rainbowFactor);
        }

        //Fog
        fogOffsetA += 0.07f * manager.deltastepUnscaled;
        // The offset wraps by subtracting 15.98, which keeps it between 0 and 15.98. Fog B scrolls
        // at half of fog A's speed.
        if (fogOffsetA > 15.98f)
        {
            fogOffsetA -= 15.98f;
        }

        fogOffsetB += 0.035f * manager.deltastepUnscaled;
        if (fogOffsetB > 15.98f)
        {
            fogOffsetB -= 15.98f;
        }

        powerFogA.transform.localPosition = fogPos + new Vector2(fogOffsetA, 0);
        powerFogB.transform.localPosition = fogPos + new Vector2(fogOffsetB, 0);



        if (fillFactor < 1)
        {
            // fillDelay counts down in real seconds through Time.deltaTime, while the ease itself
            // advances in manager steps.
            if (fillDelay > 0)
            {
                fillDelay -= Time.deltaTime;
            }
            else
            {
                fillFactor.Step(0.05f * manager.deltastepUnscaled, 1);

                // At fillFactor 0 this gives origFillScale, and at 1 it gives renderWhite's
                // current width.
                float scaleX = origFillScale + (renderWhite.transform.localScale.x - origFillScale) * Tween.EaseOut(fillFactor);
                renderFill.transform.localScale = new Vector3(scaleX, 1, 1);
            }
        }

        if (charges > 0) 
        {
            // The max-charge flash runs only after the charged pulse has finished. The fog alpha
            // goes from 0.4 when EaseInOut(powerFXFactor) is 0 up to 1.0 when it is 1.
            if (fxFactor >= 1 && charges >= 5) //Add FX on max charge
			{
				powerFXFactor += 0.1f * manager.tStep;

				float factor = 1 * Tween.EaseInOut(powerFXFactor);
				renderBar.material.SetFloat("_FlashAmount", factor);
				renderBar.material.SetColor("_FlashColor", Color.white);

				float fogValue = 0.4f + (0.6f * Tween.EaseInOut(powerFXFactor));
				powerFogA.color = new Color(1,1,1,fogValue);
				powerFogB.color = new Color(1,1,1,fogValue);
			}

            // Slides the prompt text in to y = -0.64 while fading it in. Once textFactor reaches
            // 1, the text dims by up to 25%, so the alpha goes from 1 down to 0.75.
            if (textFactor < 1)
            {
			    textFactor.Step(0.05f * manager.deltastepUnscaled, 1);

                float txtY = -0.64f * Tween.EaseOut(textFactor);
                txtPowershot.transform.localPosition = new Vector3(0, txtY, 0);
                txtPowershot.color = new Color(1, 1, 1, textFactor);
                textFadeFactor = 0;
            }
            else
            {
                textFadeFactor += 0.025f * manager.deltastepUnscaled;
                float textFade = 1 - (0.25f * Tween.EaseInOut(textFadeFactor));
			    txtPowershot.color = new Color(1, 1, 1, textFade);
            }
		} 
        else
        {
            // With no charges, the text slides back up and fades out on the same curve.
            if (textFactor > 0)
            {
                textFadeFactor = 0;
			    textFactor.Step(0.05f * manager.deltastepUnscaled, 0);

                float txtY = -0.64f * Tween.EaseOut(textFactor);
                txtPowershot.transform.localPosition = new Vector3(0, txtY, 0);
                txtPowershot.color = new Color(1, 1, 1, textFactor);
            }
        }

        shake.Update();
        transform.localPosition = pos + shake.offset;

        bounce.Update();

        float fxScale = 1;
        // During the shoot pulse the whole bar shrinks from 2x to 1x and the number from 3x to 1x.
        // Everything flashes from full down to none.
        if (shootFXFactor < 1) //POWERBAR SHOOT ANIM
        {
            shootFXFactor.Step(0.15f * manager.deltastepUnscaled, 1);
			fxScale = 2 - (1 * shootFXFactor);
            float numScale = 3 - (2 * Tween.EaseOut(shootFXFactor));
			renderNum.transform.localScale = new Vector3(numScale, numScale, 1);

			float flash = 1 - shootFXFactor;
			renderNum.material.SetFloat("_FlashAmount", flash);
			renderBar.material.SetFloat("_FlashAmount", flash);
			renderOverchargeBar.material.SetFloat("_FlashAmount", flash);
			render.material.SetFloat("_FlashAmount", flash);
            powerFogA.material.SetFloat("_FlashAmount", flash);
            powerFogB.material.SetFloat("_FlashAmount", flash);

            // Restarting fadeFactor lets the idle glow begin from zero after the pulse.
            if (shootFXFactor >= 1)
            {
                fadeFactor = 0;
            }
		}
		else if (fxFactor < 1) //POWERBAR CHARGED ANIM
        {
            fxFactor.Step(0.075f * manager.deltastepUnscaled, 1);
			fxScale = 1.15f - (0.15f * fxFactor);
            float numScale = 8 - (7 * Tween.EaseOut(fxFactor) );
			renderNum.transform.localScale = new Vector3(numScale, numScale, 1);

			float flash = 1 - fxFactor;
			renderNum.material.SetFloat("_FlashAmount", flash);
			renderBar.material.SetFloat("_FlashAmount", flash);
			renderOverchargeBar.material.SetFloat("_FlashAmount", flash);
			render.material.SetFloat("_FlashAmount", flash);
            powerFogA.material.SetFloat("_FlashAmount", flash);
            powerFogB.material.SetFloat("_FlashAmount", flash);

            if (fxFactor >= 1)
            {
                fadeFactor = 0;
            }
		}
        else
        {
            // fadeFactor advances only while the main bar has charges. The overcharge and
            // supercharge glows reuse it at half the strength, 0.25 instead of 0.5.
            if (charges > 0)
            {
                fadeFactor += 0.05f * manager.deltatimeUnscaled;
                float flash = 0.5f * Tween.EaseInOut(fadeFactor);
                renderBar.material.SetFloat("_FlashAmount", flash);
            }

            if (overcharges > 0)
            {
                float flashB = 0.25f * Tween.EaseInOut(fadeFactor);
                renderOverchargeBar.material.SetFloat("_FlashAmount", flashB);
            }

            if (supercharges > 0)
            {
                float flashC = 0.25f * Tween.EaseInOut(fadeFactor);
                renderSuperBar.material.SetFloat("_FlashAmount", flashC);
            }
		}

        // fxScale is 1 whenever no animation is running, so the resting scale is scale × bounce.
        float overallScale = scale * fxScale;
		transform.localScale = new Vector3(overallScale*bounce.scale.x, overallScale*bounce.scale.y,1);
    }

    bool isRainbow;
    /// <summary>
    /// LateUpdate scrolls the rainbow offset only while this is on. The shader flag is set to 1 or
    /// 0 to match.
    /// </summary>
    public void SetRainbow(bool rainbow)
    {
        isRainbow = rainbow;
        if (!isRainbow)
        {
            renderBar.material.SetFloat("_RainbowON", 0);
            return;
        }
        renderBar.material.SetFloat("_RainbowON", 1);
    }

    public int GetCharges()
    {
        return charges;
    }

    public int GetOvercharges()
    {
        return overcharges;
    }

    public int GetSupercharges()
    {
        return supercharges;
    }

    /// <summary>
    /// Returns the charge count before emptying the main bar. It hides the number, moves the wings
    /// to the inner position and starts the shoot pulse.
    /// </summary>
    public int ExtractCharges()
    {
        int c = charges;
        charges = 0;
        ChargeFactor = 0;
        // Prev is zeroed together with the factor, so the UpdateChargeBar call below finds no
        // crossing, and the next LateUpdate finds no change.
        ChargeFactorPrev = 0;
        powerbarScale = 0;
        powerFXFactor = 0;
        renderBar.material.SetFloat("_FlashAmount", 0);
        renderNum.enabled = false;
        renderWingL.transform.localPosition = new Vector3(-0.95f, 0.66f);
        renderWingR.transform.localPosition = new Vector3(0.95f, 0.66f);
        fillDelay = 0;
        shootFXFactor = 0;
        UpdateChargeBar();

        // The bar sprites are zeroed directly after UpdateChargeBar has captured origFillScale.
        renderWhite.transform.localScale = new Vector3(0,1,1);
        renderBar.transform.localScale = new Vector3(0,1,1);
        renderFill.transform.localScale = new Vector3(0,1,1);
        return c;
    }

    /// <summary>
    /// Returns the overcharge count before emptying that layer. It also clears the supercharge bar
    /// sprites and factor, and starts the shoot pulse.
    /// </summary>
    public int ExtractOvercharges()
    {
        int c = overcharges;
        overcharges = 0;
        OverchargeFactor = 0;
        OverchargeFactorPrev = 0;
        overchargeBarScale = 0;
        renderOverchargeBar.material.SetFloat("_FlashAmount", 0);
        renderOverchargeBar.transform.localScale = new Vector3(0,1,1);
        // A fill height of 1.34 matches the height that UpdateOverchargeBar uses.
        renderOverchargeFill.transform.localScale = new Vector3(0,1.34f,1);

        renderSuperBar.transform.localScale = new Vector3(0, 1, 1);
        renderSuperFill.transform.localScale = new Vector3(0, 1, 1);
        SuperchargeFactor = 0;
        SuperchargeFactorPrev = 0;

        shootFXFactor = 0;

        return c;
    }

    /// <summary>
    /// Returns the supercharge count before emptying that layer and starts the shoot pulse.
    /// </summary>
    public int ExtractSupercharges()
    {
        int c = supercharges;
        supercharges = 0;
        SuperchargeFactor = 0;
        SuperchargeFactorPrev = 0;
        superBarScale = 0;
        renderSuperBar.material.SetFloat("_FlashAmount", 0);
        renderSuperBar.transform.localScale = new Vector3(0, 1, 1);
        renderSuperFill.transform.localScale = new Vector3(0, 1.34f, 1);
        shootFXFactor = 0;
        return c;
    }

    /// <summary>
    /// Removes one segment. For example, with 4 bars and a factor of 1, the factor drops to 0.75,
    /// and the loss branch of UpdateChargeBar recounts charges as floor(0.75*4) = 3.
    /// </summary>
    public int ExtractOneCharge()
    {
        int c = charges;
        charges--;
        ChargeFactor -= 1f/maxPowerBars;
        if (ChargeFactor < 0)
            ChargeFactor = 0;
        if (charges < 0)
            charges = 0;
        powerbarScale = 0;
        powerFXFactor = 0;
        renderBar.material.SetFloat("_FlashAmount", 0);
        if (charges <= 0)
        {
            renderNum.enabled = false;
        }
        renderWingL.transform.localPosition = new Vector3(-0.95f, 0.66f);
        renderWingR.transform.localPosition = new Vector3(0.95f, 0.66f);
        fillDelay = 0;
        UpdateChargeBar();

        // Prev is stored only after UpdateChargeBar, which needs the old value to take the loss
        // branch.
        ChargeFactorPrev = ChargeFactor;
        shootFXFactor = 0;

        // The count before removal maps to 2c-1 for counts 1 to 5, so 5 gives 9, 3 gives 5 and 1
        // gives 1. A count of 0 returns 0.
        if (c == 5)
            return 9;
        if (c == 4)
            return 7;
        if (c == 3)
            return 5;
        if (c == 2)
            return 3;
        if (c == 1)
            return 1;
        return c;
    }

    /// <summary>
    /// c is measured against a three-bar meter. With 3 bars c = 0.5 adds 0.5, and with 5 bars it
    /// adds 0.5*0.6 = 0.3. The result is clamped to 0 to 1 and saved in GameInfo.CurrentPower.
    /// </summary>
    public void AddCharge(float c, bool instafill = false)
    {
        float chargeStep = 3f / maxPowerBars;

        ChargeFactor += c* chargeStep;
        ChargeFactor = ChargeFactor.Clamp(0, 1);
        GameInfo.CurrentPower = ChargeFactor;

        UpdateChargeBar();

        ChargeFactorPrev = ChargeFactor;

        // Instafill applies the fill width at once using the current fillFactor. Otherwise
        // LateUpdate eases the fill after a 0.25 s delay.
        if (instafill)
        {
            float scaleX = origFillScale + (renderWhite.transform.localScale.x - origFillScale) * Tween.EaseOut(fillFactor);
            renderFill.transform.localScale = new Vector3(scaleX, 1, 1);
        }
        else
        {
            fillDelay = 0.25f;
        }
    }

    /// <summary>
    /// Picks one of three cases: reaching full, gaining past the next segment, or losing charge. It
    /// then rescales the white bar, the filled bar and the glow mask, and restarts the fill ease.
    /// </summary>
    void UpdateChargeBar()
    {
        bool skip = ChargeFactor < ChargeFactorPrev; //Lose Charge 

        float CFactor = ChargeFactor * 5.23f;

		// Reaching 1 sets the full count and number index 4, moves the wings outward, and plays
		// the final sound with a full pulse.
		if (ChargeFactorPrev < 1 && ChargeFactor >= 1)
        {
            charges = maxPowerBars;
			powerbarScale = 5.23f;
            renderNum.sprite = nums[4];
            renderNum.enabled = true;
            renderWingL.transform.localPosition = new Vector3(-1.65f, 0.66f);
            renderWingR.transform.localPosition = new Vector3( 1.65f, 0.66f);
		    manager.sfx.PlayHUDB(sfxFillFinal, 1f, 1, 0f);
            ChargeFX(true);
		}
		else if (!skip)
        {
            // A gain only acts when it crosses the next segment's threshold. For example, with 4
            // bars and 1 charge, next is 0.5. A change from 0.4 to 0.6 gives floor(2.4) = 2
            // charges, a bar scale of 2.615 and a sound pitch of 1.2. Gains within one segment
            // only move renderWhite.
            float next = ((float)charges+1) / (float)maxPowerBars;

            if (ChargeFactorPrev < next && ChargeFactor >= next)
            {
                charges = Mathf.FloorToInt(ChargeFactor*maxPowerBars);

                if (charges > 0)
                {
                    renderNum.sprite = nums[charges-1];
                    renderNum.enabled = true;
			    }
                else
                {
                    renderNum.enabled = false;
			    }

                powerbarScale = 5.23f / maxPowerBars * charges;

                if (manager != null)
				{
					manager.sfx.PlayHUDB(sfxFillA , 0.4f, 1 + (0.1f * charges), 0f);
				}
                ChargeFX();
            }
        }
        else
        {
			// A loss recounts the charges directly, without a sound or a pulse.
			charges = Mathf.FloorToInt(ChargeFactor * maxPowerBars);

			if (charges > 0)
			{
				renderNum.sprite = nums[charges - 1];
				renderNum.enabled = true;
			}
			else
			{
				renderNum.enabled = false;
			}

			powerbarScale = 5.23f / maxPowerBars * charges;
		}

		// The white bar follows the raw factor, while renderBar shows only whole segments.
		renderWhite.transform.localScale = new Vector3(CFactor,1,1);
        renderBar.transform.localScale = new Vector3(powerbarScale, 1, 1);
        fillFactor = 0;
        origFillScale = renderFill.transform.localScale.x;
        glowMask.transform.localScale = new Vector3(powerbarScale,4);
    }

    /// <summary>
    /// Counts and bar widths change only when there are 3 main bars. The thresholds 1.78 and 3.52
    /// sit at about 34% and 66% of the 5.3 width, and the fill sprite is scaled in every case.
    /// </summary>
    void UpdateOverchargeBar()
    {
        bool skip = false;
		float OCFactor = OverchargeFactor * 5.3f;
		float OCFactorPrev = OverchargeFactorPrev * 5.3f;

        if (OCFactor < OCFactorPrev)
        {
            skip = true;
        }

        if (maxPowerBars == 3)
        {
			// The checks run in ascending order, so a jump from 0 to 1 passes all three. It ends
			// at 3 overcharges with number index 4 and the wings moved outward.
			if (OCFactor >= 1.78f && OCFactorPrev < 1.78f)
			{
				overchargeBarScale = 1.78f;
				overcharges = 1;
				renderNum.sprite = nums[0];
				renderNum.enabled = true;

                if (!skip)
                {
				    manager.sfx.PlayHUDB(sfxOverchargeA, 0.3f, 1f, 0f);
                    ChargeFX();
                    nubsX3[0].NubFX();
                }
			}
			if (OCFactor >= 3.52f && OCFactorPrev < 3.52f)
			{
				overchargeBarScale = 3.52f;
				overcharges = 2;
				renderNum.sprite = nums[1];
				renderNum.enabled = true;

                if (!skip)
                {
				    manager.sfx.PlayHUDB(sfxOverchargeB, 0.4f, 1f, 0f);
                    ChargeFX();
                    nubsX3[1].NubFX();
                }
			}

			if (OverchargeFactor >= 1 && OverchargeFactorPrev < 1)
			{
				overchargeBarScale = 5.3f;
				overcharges = 3;
				renderNum.sprite = nums[4];
				renderNum.enabled = true;
				renderWingL.transform.localPosition = new Vector3(-1.65f, 0.66f);
				renderWingR.transform.localPosition = new Vector3(1.65f, 0.66f);

				if (!skip)
				{
				    manager.sfx.PlayHUDB(sfxOverchargeFinal, 1f, 1f, 0f);
                    ChargeFX(true);
                    nubsX3[2].NubFX();
                }
			}
		}

        renderOverchargeBar.transform.localScale = new Vector3(overchargeBarScale, 1, 1);
        fillFactor = 0;
        origFillScale = renderFill.transform.localScale.x;
        // The glow mask keeps the main bar's width, not the overcharge width.
        glowMask.transform.localScale = new Vector3(powerbarScale,4);

        renderOverchargeFill.transform.localScale = new Vector3(OCFactor,1.34f,1);
    }

    /// <summary>
    /// Uses the same thresholds and order as UpdateOverchargeBar, drives the supercharge sprites,
    /// and plays the second sound at pitch 1.2.
    /// </summary>
    void UpdateSuperchargeBar()
    {
        bool skip = false;
        float SCFactor = SuperchargeFactor * 5.3f;
        float SCFactorPrev = SuperchargeFactorPrev * 5.3f;

        if (SCFactor < SCFactorPrev)
        {
            skip = true;
        }

        if (maxPowerBars == 3)
        {
            if (SCFactor >= 1.78f && SCFactorPrev < 1.78f)
            {
                superBarScale = 1.78f;
                supercharges = 1;
                renderNum.sprite = nums[0];
                renderNum.enabled = true;

                if (!skip)
                {
                    manager.sfx.PlayHUDB(sfxSuperchargeA, 0.3f, 1f, 0f);
                    ChargeFX();
                    nubsX3[0].NubFX();
                }
            }
            if (SCFactor >= 3.52f && SCFactorPrev < 3.52f)
            {
                superBarScale = 3.52f;
                supercharges = 2;
                renderNum.sprite = nums[1];
                renderNum.enabled = true;

                if (!skip)
                {
                    manager.sfx.PlayHUDB(sfxSuperchargeB, 0.4f, 1.2f, 0f);
                    ChargeFX();
                    nubsX3[1].NubFX();
                }
            }

            if (SuperchargeFactor >= 1 && SuperchargeFactorPrev < 1)
            {
                superBarScale = 5.3f;
				supercharges = 3;
                renderNum.sprite = nums[4];
                renderNum.enabled = true;
                renderWingL.transform.localPosition = new Vector3(-1.65f, 0.66f);
                renderWingR.transform.localPosition = new Vector3(1.65f, 0.66f);

                if (!skip)
                {
                    manager.sfx.PlayHUDB(sfxSuperchargeFinal, 1f, 1f, 0f);
                    ChargeFX(true);
                    nubsX3[2].NubFX();
                }
            }
        }

        renderSuperBar.transform.localScale = new Vector3(superBarScale, 1, 1);
        fillFactor = 0;
        origFillScale = renderFill.transform.localScale.x;
        glowMask.transform.localScale = new Vector3(powerbarScale, 4);

        renderSuperFill.transform.localScale = new Vector3(SCFactor, 1.34f, 1);
    }

    /// <summary>
    /// Restarts the charged pulse and sets powerFXFactor to 1 for the max-charge flash.
    /// </summary>
    public void ChargeFX(bool isFull = false)
    {
        fxFactor = 0;
        powerFXFactor = 1;
    }

    /// <summary>
    /// Sets the rest position that LateUpdate adds the shake offset to.
    /// </summary>
    public void SetPos(Vector2 p)
    {
        pos = p;
    }

    void PrepPowerbar()
    {
        float CFactor = ChargeFactor * 5.23f;
		
        // Spreads the dividers across x from -4 to 4 in steps of 8/maxPowerBars. With 3 bars they
        // sit at about -1.33 and 1.33, and only the first maxPowerBars-1 dividers are shown.
        for (int i = 0; i < 4; i++)
        {
            dividers[i].enabled = false;
            float px = 8f / maxPowerBars;
            dividers[i].transform.localPosition = new Vector3(-4 + (px*(i+1)), 0.07f);
		}

		for (int i = 0; i < maxPowerBars-1; i++)
        {
            dividers[i].enabled = true;
        }

        // Rebuilds the count and bar width from ChargeFactor without sounds or pulses. A full
        // factor shows number index 4 with the wings moved outward.
        charges = Mathf.FloorToInt(ChargeFactor*maxPowerBars);
        powerbarScale = 5.23f / maxPowerBars * charges;

        if (ChargeFactor >= 1)
        {
            renderNum.sprite = nums[4];
            renderNum.enabled = true;
            renderWingL.transform.localPosition = new Vector3(-1.65f, 0.66f);
            renderWingR.transform.localPosition = new Vector3(1.65f, 0.66f);
        }
        else if (charges > 0)
        {
            renderNum.sprite = nums[charges-1];
            renderNum.enabled = true;
            renderWingL.transform.localPosition = new Vector3(-0.95f, 0.66f);
            renderWingR.transform.localPosition = new Vector3(0.95f, 0.66f);
        }

        renderWhite.transform.localScale = new Vector3(CFactor,1,1);
        renderBar.transform.localScale = new Vector3(powerbarScale, 1, 1);
    }

    /// <summary>
    /// Moves the main bar's renderers, nubs, dividers, fog and prompt text onto one sorting layer.
    /// </summary>
    public void SetLayer(int sortID)
    {
        render.sortingLayerID = sortID;
        renderNum.sortingLayerID = sortID;
        renderWingL.sortingLayerID = sortID;
        renderWingR.sortingLayerID = sortID;
        foreach (var item in nubs)
        {
            item.render.sortingLayerID = sortID;
        }
        foreach (var item in nubsX3)
        {
            item.render.sortingLayerID = sortID;
        }
        foreach (var item in dividers)
        {
            item.sortingLayerID = sortID;
        }
        renderFill.sortingLayerID  = sortID;
        renderBar.sortingLayerID  = sortID;
        renderWhite.sortingLayerID  = sortID;
        powerFogA.sortingLayerID  = sortID;
        powerFogB.sortingLayerID  = sortID;
        txtPowershot.sortingLayerID  = sortID;
    }

    #region Spell Bar
    public void HideSpellBar()
    {
        SpellBar.SetActive(false);
    }
    public void ShowSpellBar()
    {
        // Shifts the number and the wings to x = 1.8 before showing the spell bar.
        renderNum.transform.localPosition = new Vector3(1.8f, 0.48f);
        wings.transform.localPosition = new Vector3(1.8f, 0);
        SpellBar.SetActive(true);
    }

    public void EmptySpellslot(int index)
    {
        SpellIcons[index].enabled = false;
    }

    /// <summary>
    /// index addresses the parallel arrays SpellIcons and SpellSlotList, and spriteIndex addresses
    /// SpellSprites. The slot plays its obtain effect.
    /// </summary>
    public void SetSpellSlotIcon(int index, int spriteIndex)
    {
        SpellIcons[index].enabled = true;
        SpellIcons[index].sprite = SpellSprites[spriteIndex];
        SpellSlotList[index].ObtainFX();
    }
    #endregion
}
/// <summary>
/// Plays a short pop on one nub. nubFactor steps by 0.075 per frame, so the pop lasts about 14
/// frames regardless of time scale.
/// </summary>
public class PowerBarNub : MonoBehaviour
{
    public SpriteRenderer render;
    float nubFactor = 1;

    void Start()
    {

    }

    void Update()
    {
        if (nubFactor < 1)
        {
            nubFactor.Step( 0.075f, 1);

            // Three factors from overlapping parts of nubFactor (0 to 0.65, 0.5 to 1 and 0.25 to
            // 1) drive the vertical stretch, the horizontal squeeze and the fade, so the three
            // overlap.
            float factorA = nubFactor.FindMidFactor(0f, 0.65f);
            float yScale = 1 + 5 * Tween.EaseOut( Tween.EaseOut(factorA) );

            float factorB = nubFactor.FindMidFactor(0.5f, 1f);
            transform.localScale = new Vector3(1 - Tween.EaseInOut(factorB), yScale, 1);

            float factorC = nubFactor.FindMidFactor(0.25f, 1f);
            float alpha = 1 - (1 * Tween.EaseIn(factorC));
            render.color = new Color(1, 1, 1, alpha);

            // At the end the nub is hidden until the next NubFX call.
            if (nubFactor >= 1)
            {
                render.enabled = false;
            }
        }
    }
	
    /// <summary>
    /// Restores full alpha, unit scale and visibility before restarting the pop at 0.
    /// </summary>
    public void NubFX()
    {
        nubFactor = 0;
        render.color = new Color(1, 1, 1, 1);
        transform.localScale = new Vector3(1,1,1);
        render.enabled = true;
    }
}
