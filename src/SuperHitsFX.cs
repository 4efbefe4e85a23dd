/*
 * Shows a floating "N HITS" combo counter whose life is set by a countdown. Show starts a counter
 * at a position, and AddHit, AddBar, ResetCooldown and SetRush refill barTime to barTimeMax. Once
 * the short depleteDelay grace has run out, Update drains barTime, blinks the text as it runs low
 * and starts a fade at zero, unless the player is airborne or chaining. CheckLVL and
 * DetermineColor link a bolt level to a text gradient, font material, sound and the player's own
 * bolt level, and Hide clears these and deactivates the object. Init must run before the first
 * Update, since every frame reads the manager.
 */
using UnityEngine;
using Shapes;
using TMPro;


public class SuperHitsFX : MonoBehaviour {

    [SerializeField] private TextMeshPro text;
    [SerializeField] private Material font;
    [SerializeField] private Material fontRush;
    [SerializeField] private Material fontRainbow;

    float hideDelay = 0f;

    /// <summary>
    /// Pop-in progress, from 0 after a hit up to 1 at rest; below 1 it enlarges the text.
    /// </summary>
    float addFactor = 1f;
	/// <summary>
	/// Extra scale per bolt level, added to the pop scale while addFactor is below 1.
	/// </summary>
	float bonusScale = 0f;

    [SerializeField] private SpriteRenderer bar;
    [SerializeField] private Sprite barSprite;
    [SerializeField] private Sprite barSpriteSuper;
    float blinkDelay = 2f;

	/// <summary>
	/// Seconds left before the counter expires; refilled to barTimeMax on every hit or refill.
	/// </summary>
	float barTime = 0f;
    float barTimeMax = 3f;

	float depleteFactor = 1f;
	/// <summary>
	/// Grace period after a refill before barTime starts draining again.
	/// </summary>
	float depleteDelay = 0f;

	float stopFadeDelay = 0f;

    bool fade = false;
    float fadeFactor = 0f;

	/// <summary>
	/// Shine burst progress; 1 means idle, and lower values play the burst.
	/// </summary>
	float shineFactor = 1f;

	Vector2 fadeOffset = Vector2.zero;

	bool noshow = false;
	float stopFadeFXFactor = 0f;

	GameManager manager;

	int boltLVL = 0;

	bool isRush = false;

	[SerializeField] private SpriteRenderer renderShine;

	Vector2 pos;
	Vector2 targetPos;
	Vector2 scale;

	void Start () {
		
	}

	public void Init (GameManager manager) {
		this.manager = manager;
		this.Hide();
	}

	void Update () {
		
		float tf = manager.GetTimeFactor();

		// The grace timer here and the drain below are both frozen during rush or after StopFade,
		// so the counter holds full time until SetRush(false) or StartFade.
		if (!isRush && !stopFade){
			depleteDelay -= manager.deltatime;
		}

		stopFadeDelay -= manager.deltatime;
		
		depleteFactor = 1f;
		if (manager.Level.PlayerSavant.spindashFactor > 0.01f){
			depleteFactor = 0.35f;
		}

		// With barTimeMax 3 and a 0.5 grace, an untouched counter starts its fade after about 3.5
		// seconds.
		if (barTime > 0f && depleteDelay <= 0f){
			UpdateBar();
			depleteFactor = 1f;
			if (!isRush && !stopFade){
				barTime -= manager.deltatime*depleteFactor;
			}
		}
		
		
		// landed records that expiry has been decided; blinking and the expiry check stop until
		// AddHit or Show clears it.
		if (!landed){
			// Blinking starts in the last 2 seconds and speeds up. The text toggles after waits of
			// 5, 3, 2 or 1 tStep units once barTime falls to 2, 1.5, 1 or 0.5. For example, with
			// barTime 0.8 the next toggle waits 2.
			if (barTime < 2f){
				blinkDelay -= manager.tStep;
				if (blinkDelay <= 0f){
					blinkDelay = 5f;
					if (barTime <= 1.5f){
						blinkDelay = 3f;
					}
					if (barTime <= 1f){
						blinkDelay = 2f;
					}
					if (barTime <= 0.5f){
						blinkDelay = 1f;
					}
					text.enabled = !text.enabled;
				}
			}

			if (barTime <= 0f){
				// An expired counter is kept while the player is in Jump, ChargeAir, ShootAir,
				// Chain or Warning, and any other state lands it and starts the fade.
				switch(manager.P1.pstate){
				case PlayerState.Jump:
					break;
				case PlayerState.ChargeAir:
					break;
				case PlayerState.ShootAir:
					break;
				case PlayerState.Chain:
					break;
				case PlayerState.Warning:
					break;
				default:
					landed = true;
                    fade = true;
					break;
				}
			}
		}

		if (addFactor < 1f){
			addFactor.Step(0.1f*manager.tStep, 1f);
			// A fresh hit starts at scale 0.3 plus bonusScale and shrinks back to 0.2 as addFactor
			// reaches 1. Changes to bonusScale only show up during a pop.
			float s = 0.2f + (1f-addFactor)*0.1f;
			scale = new Vector3(s + bonusScale, s + bonusScale, 1f);

		}
		float factorScale = 1f;
		// factorScale multiplies the whole counter, from 2.5 at the start of a shine down to 1
		// when it ends.
		if (shineFactor < 1f){
			shineFactor.Step(0.035f*manager.tStep, 1f);
			factorScale = 2.5f-1.5f*shineFactor.EaseOut();

			// Over the first quarter of the shine, the flash sprite fades in and grows to 7 by 2.
			// Over the rest it fades out and its height shrinks to 0.
			if (shineFactor < 0.25f){
				float factorFade = shineFactor.FindMidFactor(0f, 0.25f);
				renderShine.color = new Color(1f,1f,1f, factorFade);
				renderShine.transform.localScale = new Vector3(7f*factorFade.EaseOut(), 2f*factorFade.EaseOut(), 1f);
			}else{
				float factorFade = shineFactor.FindMidFactor(0.25f, 1f);
				float fade = 1f-1f*factorFade;
				renderShine.color = new Color(1f,1f,1f, fade);
				renderShine.transform.localScale = new Vector3(7f, 2f-2f*factorFade, 1f);
			}

		}

		
		// The fade slides the text down by up to 0.5 units while its alpha drops, and Hide runs
		// when it completes. text.enabled is forced on so a blink cannot hide the fade.
		if (fade){
            fadeFactor.Step(0.075f*manager.tStep, 1f);
            fadeOffset.y = -0.5f*fadeFactor.EaseIn();
            text.color = new Color(1f, 1f, 1f, 1f-fadeFactor);
			text.enabled = true;
            if (fadeFactor >= 1f){
                Hide();
            }
		}else{
			// Restores full alpha if a fade was cut short, for example by AddHit.
			if (fadeFactor > 0f){
				text.color = new Color(1f, 1f, 1f, 1f);
			}
			fadeFactor = 0f;
			fadeOffset.y = 0f;
			// StopFade(true) sets this to 5. Alpha only follows it once it falls to 1, so the text
			// stays as it is at first and then fades from opaque to clear.
			if (stopFadeFXFactor > 0f){
				stopFadeFXFactor.Step(0.035f*manager.tStep, 0f);
				if (stopFadeFXFactor <= 1f){
					text.color = new Color(1f, 1f, 1f, stopFadeFXFactor);
					text.enabled = true;
				}
			}
		}

		if (pos.DistanceTo(targetPos) > 0.01f){
			pos = pos.EaseTowards(0.2f*manager.tStep, targetPos);
		}

		Vector2 vscale = scale*factorScale;
		this.transform.localScale = vscale;

		this.transform.position = pos + fadeOffset;
	}

    /// <summary>
    /// Forces the fade to start at once, and does nothing if a fade is already running.
    /// </summary>
    public void Deplete(){
        if (!fade){
            fade = true;
            barTime = 0f;
            landed = true;
			depleteDelay = 0f;
        }
    }

	public void SetText(string t){
		text.text = t;
		text.enabled = true;
	}

	public void SetRush(bool rush){
		isRush = rush;
		// On leaving rush, the plain font comes back and bonusScale goes up 0.025 per bolt level
		// for levels 1 to 5 (level 3 gives 0.075), and is 0 for any other level.
		if (!isRush){
			bonusScale = 0f;
            text.fontMaterial = font;
			if (boltLVL == 1){
				bonusScale = 0.025f;
			}
			if (boltLVL == 2){
				bonusScale = 0.05f;
			}
			if (boltLVL == 3){
				bonusScale = 0.075f;
			}
			if (boltLVL == 4){
				bonusScale = 0.1f;
			}
			if (boltLVL == 5){
				bonusScale = 0.125f;
			}
        }else{

            text.fontMaterial = fontRush;
            barTime = barTimeMax;
			text.enabled = true;
			depleteDelay = 0.5f;
		}
	}

	/// <summary>
	/// Only stores the level; the color and material change on the next DetermineColor call.
	/// </summary>
	public void SetBoltLVL(int lvl){
		boltLVL = lvl;
	}

	/// <summary>
	/// Starts a new counter. The text drifts 0.5 units up when vspeed is positive and 0.5 down
	/// otherwise, including at zero. When loading, CheckLVL is skipped, so there is no sound or
	/// shine and only the stored level is recolored, and NoShow keeps the text invisible until the
	/// next AddHit or AddBar.
	/// </summary>
	public void Show(int hits, Vector2 pos, float vspeed, int lvl, bool isLoad){
		bonusScale = 0f;
		this.pos = pos;
		this.transform.position = pos;
		text.fontMaterial = font;
		SetText(hits.ToString() + " HITS");
		bar.sprite = barSprite;
		depleteFactor = 1f;

        landed = false;
        fade = false;
		barTime = barTimeMax;
		depleteDelay = 0.5f;
		UpdateBar();
		
		text.enabled = true;

		scale = new Vector3(0.2f, 0.2f, 1f);
		addFactor = 0f;

		targetPos = pos;
		if (vspeed > 0f){
			targetPos = pos + new Vector2(0f, 0.5f);
		}else{
			targetPos = pos + new Vector2(0f, -0.5f);
		}
		targetPos.x.Clamp(-5f, 5f);
		targetPos.y.Clamp(-4f, 4f);

		if (isLoad == false){
			CheckLVL(lvl);
		}else{
			DetermineColor();
		}
		if (isLoad){
			this.NoShow();
		}
	}

	/// <summary>
	/// Sets the text to a white top and a per-level bottom color. Levels outside 1 to 8 stay all
	/// white, and level 8 and above use the rainbow material.
	/// </summary>
	void DetermineColor(){
		Color c1 = new Color(1f, 1f, 1f, 1f);
		Color c2 = new Color(1f, 1f, 1f, 1f);
		switch(boltLVL){
			case 1:
				//teal blue
				c2 = new Color(0.1f, 0.75f, 0.9f, 1f);
				break;
			case 2:
				//green
				c2 = new Color(0f, 1f, 0f, 1f);
				break;
			case 3:
				//yellow
				c2 = new Color(1f, 1f, 0f, 1f);
				break;
			case 4:
				//orange
				c2 = new Color(1f, 0.5f, 0f, 1f);
				break;
			case 5:
				//red
				c2 = new Color(1f, 0f, 0f, 1f);
				break;
			case 6:
				//silver
				c2 = new Color(0.75f, 0.75f, 0.75f, 1f);
				break;
			case 7:
				//dark
				c2 = new Color(0.35f, 0.35f, 0.35f, 1f);
				break;
			case 8:
				//rainbow
				c2 = new Color(1f, 1f, 1f, 1f);
				break;
		}
		Material m = font;
		if (boltLVL >= 8){
			m = fontRainbow;
		}
		text.colorGradient = new VertexGradient(c1, c1, c2, c2);
		text.fontMaterial = m;
	}

	/// <summary>
	/// Retargets only when the new position is more than 1 unit away, and restarts the pop when it
	/// does.
	/// </summary>
	public void Move(Vector2 pos, float vspeed){
		if (pos.DistanceTo(this.pos) > 1f){
			targetPos = pos;
			targetPos.x.Clamp(-5f, 5f);
			targetPos.y.Clamp(-4f, 4f);
			scale = new Vector3(0.2f, 0.2f, 1f);
			addFactor = 0f;

			if (vspeed > 0f){
				targetPos = pos + new Vector2(0f, 0.5f);
			}else{
				targetPos = pos + new Vector2(0f, -0.5f);
			}
		}
	}

	public void AddHit(int hits, int lvl, bool glitz){
		SetText(hits.ToString() + " HITS");
		landed = false;
		fade = false;
		// A glitz shine starts at 0.35 instead of 0, so it is shorter. If CheckLVL below runs with
		// lvl 1 or more, it resets the shine to 0.
		if (glitz){
			shineFactor = 7f*0.05f;
			renderShine.color = new Color(1f,1f,1f,1f);
			manager.sfx.PlayStrong(manager.sfx.sfxMegahit, 0.9f, (1.25f), 0f);
		}

		if (noshow){
			noshow = false;
			text.color = new Color(1f, 1f, 1f, 1f);
		}

		CheckLVL(lvl);

		addFactor = 0f;
		barTime = barTimeMax;

		
		text.enabled = true;
		depleteDelay = 0.5f;
		UpdateBar();
	}

	/// <summary>
	/// A lvl below 1 leaves the current level untouched. The hit sound's pitch rises by 0.05 per
	/// level, so level 5 plays at 1.2.
	/// </summary>
	void CheckLVL(int lvl){

		if (lvl >= 1){

			boltLVL = lvl;
			bonusScale = 0.025f;
			shineFactor = 0f;
			renderShine.color = new Color(1f,1f,1f,1f);
			bar.sprite = barSpriteSuper;

			DetermineColor();

			manager.sfx.PlayStrong(manager.sfx.sfxMegahit, 0.9f, (1f+(lvl-1)*0.05f), 0f);

			manager.Level.PlayerSavant.SetBoltLVL(boltLVL);

			depleteFactor = 1f;
		}
	}

	public void AddBar(float time = 0.1f){
		// Restarts a smaller pop only when the current one is nearly done: 0.7 gives a scale of
		// 0.23 plus bonusScale.
		if (addFactor > 0.7f){
			addFactor = 0.7f;
		}

		if (noshow){
			noshow = false;
			text.color = new Color(1f, 1f, 1f, 1f);
		}

        // Raises the grace period to 0.5 but never shortens a longer one.
        if (depleteDelay < 0.5){
            depleteDelay = 0.5f;
        }
		
		text.enabled = true;
		barTime = barTimeMax;
		UpdateBar();
	}

	public void ResetCooldown(){
		if (barTime < barTimeMax){
			barTime = barTimeMax;
			depleteDelay = 0.5f;
			UpdateBar();
		}
	}

	/// <summary>
	/// The player's bolt level is cleared here except in classic mode, and the player's
	/// superboltHits is reset as well. Init calls this, so the counter starts inactive.
	/// </summary>
	public void Hide(){
		if (!GameInfo.isClassic){
			manager.Level.PlayerSavant.SetBoltLVL(0);
		}
		Color c1 = new Color(1f, 1f, 1f, 1f);
		Color c2 = new Color(1f, 1f, 1f, 1f);
		text.colorGradient = new VertexGradient(c1, c1, c2, c2);
		text.fontMaterial = font;
		boltLVL = 0;
		manager.P1.superboltHits = 0;
		this.gameObject.SetActive(false);
	}

	bool stopFade = false;
	/// <summary>
	/// Refills the counter and pauses draining. StartFade cannot resume it for the next 3 seconds.
	/// </summary>
	public void StopFade(bool withFX){
		barTime = barTimeMax;
		depleteDelay = 0.5f;
		stopFade = true;
		stopFadeDelay = 3f;
		if (withFX == true){
			stopFadeFXFactor = 5f;
		}
	}

	/// <summary>
	/// Ignored while the 3-second lock is running, so a caller must call again later for draining
	/// to resume.
	/// </summary>
	public void StartFade(){
		if (stopFade && stopFadeDelay <= 0f){
			text.color = new Color(1f, 1f, 1f, 1f);
			stopFade = false;
		}
	}

	/// <summary>
	/// Makes the text fully transparent; the noshow flag lets AddHit or AddBar restore full alpha.
	/// </summary>
	public void NoShow(){
		noshow = true;
		text.color = new Color(1f, 1f, 1f, 0f);
	}

	bool landed = false;

	void UpdateBar(){
	}
}
