/*
 * Runs a two-stage stone boss fight and its ending from a single per-frame Update. The stone
 * starts at 200 hp and spawns enemy waves until it reaches zero. A 480-tick collapse then breaks
 * the glass and raises Vario, and the stone restarts at 250 hp in an orbiting second stage. Bolts,
 * bullets and explosions all reach the shared Hurt method, which drives every stage change. The
 * fight ends on a white fade and a scene load, either from defeat in the second stage or from the
 * grab-and-pickup path through Grab, OnPickup and UpdateObtained.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class BossStone : Aimable
{
    public int DEBUG_BonusDamage;

    public GameManager manager;
	public LevelManagerBase level;
    public LevelManager_VarioBoss levelVario;
    public Cutscene cutscene;
    public SpriteRenderer render;
    public Animator anim;
	/// <summary>
	/// Step of the pickup sequence in UpdateObtained: 0 waits, 1 fades the screen, 2 shows the
	/// text, 3 waits for a button, 4 fades out and loads the next scene.
	/// </summary>
	private int action;


	[SerializeField] TextMeshPro txtObtained;
	public SpriteRenderer renderShimmer;
	public SpriteRenderer renderStreakA;
	public SpriteRenderer renderStreakB;

	[SerializeField] EnemyCluster PreCluster;
	[SerializeField] FodderClusterCircle PreClusterCircle;
	[SerializeField] EnemyFodderFreeAttack PreFodder;
	[SerializeField] EnemySwooper PreSwooper;
	/// <summary>
	/// Clusters from the current wave. Entries turn null once Unity destroys the cluster, and the
	/// wave only advances when the list is empty.
	/// </summary>
	List<EnemyCluster> currentClusters;
	public SpriteRenderer renderGlass;
	[SerializeField] Sprite[] glassSprites;

	private float angleSpeed;
	/// <summary>
	/// Runs from 0 up to 1 after BangGlass; the glass overlay alpha is 1 - glassFactor, so the
	/// crack sprite fades out.
	/// </summary>
	private float glassFactor = 1f;
	private bool isObtained;
	private float obtainDelay;
	private float obtainEffectDelay = 0.5f;
	private float obtainEffectDelayMax = 0.5f;
	private float ambienceFactor = 1f;
	public int hp = 200;
	/// <summary>
	/// Last super-bolt volley that hit the stone, so an ultrashot volley deals damage only once.
	/// </summary>
	private int volleyID = -1;
	private int waveIndex;
	private int ticks;
	/// <summary>
	/// Frames left on the white hit flash; 7 after each hit.
	/// </summary>
	private int flashDelay;
	private float varioSpawnSceneDelay;
	private float spawnDelay = 3f;
	private float shimmerAlpha =0.75f;
	private int shimmerInterval = 5;
	private float powerAmount = 0.02f;
	private Bounce varioBounce;
	public BossHUD bossHUD;
	private float pushFactor = 1f;
	private bool hurtable = true;
	private bool fadeInSpeed;
	private Shake shake;
	private float floatFactor;
    private Vector2 pos;
	private float spawnFactor;
	public SpriteRenderer renderGlow;
	public Animator animGlow;
    private bool active;
	private bool isMoving;
	private float varioY;
	private float alpha;
	private float varioAlpha;
	private Vector2 varioOffset;
	public BossVario vario;
	private bool isDead;
	/// <summary>
	/// Collapse countdown in ticks, set to 480 at the first-stage defeat; the crack events fire at
	/// 360, 240, 120 and 0.
	/// </summary>
	private int deathDelay;
	private bool isBattle;
	private bool isBroken;
    public Vector2 phaseBCenterPoint;
	private float phaseBAngle;
    private float phaseBLength;
	private float volDelay = 5f;
	private float varioFadeInFactor = 1f;
	public EffectAnim PreHitEffect;
	private int hitEffectCooldown;
	private float phaseBDelay;
	private float fadeOutDelay;
	private float fadeOutAlpha;
	private float nextSceneDelay;
	public SpriteRenderer renderScreenFade;
	public SpriteRenderer renderWhiteCircle;
	private int wyrmNumber;
	private float wyrmNumberDelay;
	[SerializeField] Sprite[] debrisSprites;
	[SerializeField] AudioSource src;
	[SerializeField] AudioClip sfxLoop;
	[SerializeField] AudioClip sfxDefeatPhaseA;
	[SerializeField] AudioClip sfxDefeatPhaseB;
	[SerializeField] AudioClip[] sfxSpawns;
	int spawnindex;
	[SerializeField] AudioClip[] sfxHits;
	[SerializeField] AudioClip[] sfxGlitchHits;
	int hitindex;
	[SerializeField] AudioClip sfxPulseA;
	[SerializeField] AudioClip sfxPulseB;
	[SerializeField] AudioClip sfxGrab;
	[SerializeField] AudioClip sfxObtained;
	[SerializeField] AudioClip ostVarioAppears;
	[SerializeField] AudioClip ostVarioLoop;
	[SerializeField] AudioClip ostVarioDefeat;

    [SerializeField] SpriteRenderer renderSky;
    [SerializeField] SpriteRenderer renderAurora;
    [SerializeField] SpriteRenderer renderSkyLight;
	[SerializeField] AuroraVario aurora;

	[SerializeField] Animator orbFXA;
	[SerializeField] Animator orbFXB;
	[SerializeField] Animator animFX;
	[SerializeField] SpriteRenderer renderVarioCutscene;
	[SerializeField] Animator animVarioCutscene;
	[SerializeField] OrbSlosh PreSlosh;
	[SerializeField] Sprite[] SloshSprites;
	int sloshIndex;
	private float sloshDelay;
	private float pulseDelay;
	private float hazeDelay;
	[SerializeField] AudioClip voxSpawn;
	private float volLoop;
	private float battleTime;
	private bool isGrabbed;

	/// <summary>
	/// The HUD bar is sized from the starting hp of 200, so the first-stage thresholds at 150, 100
	/// and 50 fall at three quarters, half and one quarter of the bar.
	/// </summary>
	void Awake()
	{
		pos = transform.position;
		shake = new Shake();
		bossHUD.SetHPMax(this.hp);
		bossHUD.SetHP(this.hp);
		bossHUD.HideInstant();
		pulseDelay = 2.5f;
		hazeDelay = 2f;
		varioBounce = new Bounce();
		currentClusters = new List<EnemyCluster>();
	}

	// Use this for initialization
	void Start()
	{
		manager.AddAimable(this);
	}

	/// <summary>
	/// Never grabbable in TimeAttack mode; in every other mode it can be grabbed and does not die
	/// from the grab.
	/// </summary>
	public override bool CanGrab(out bool dieOnGrab)
	{
		if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
		{
			dieOnGrab = false;
			return false;
		}
		dieOnGrab = false;
		return true;
	}

	public void StartPhaseB()
	{
		cutscene.EndCutscene();
		isMoving = true;
        // Records the current radius and angle around phaseBCenterPoint as the starting point for
        // the orbit in UpdatePhaseB.
        phaseBLength = Geom.Distance(pos, phaseBCenterPoint);
        phaseBAngle = Geom.Direction(phaseBCenterPoint, pos);
		bossHUD.Show();
		manager.SetTimerActive(true);
	}

	public override int GetAimPriority()
	{
		return 100;
	}

	public override Vector2 GetAimPos()
	{
		return transform.position;
	}

	void Update()
	{
		// ticks only counts frames while manager.tick is not -1, so shimmer timing and Vario
		// jitter freeze along with it.
		if(manager.tick != -1)
		{
			ticks++;
		}
        shake.Update();
		varioBounce.Update();
        renderVarioCutscene.transform.localScale = new Vector3(varioBounce.x, varioBounce.y, 1f);

		// Runs before the grab check, so the pickup sequence keeps advancing while isGrabbed pins
		// the stone in place.
		if(isObtained)
		{
			UpdateObtained();
		}


        // While grabbed, the stone sits at pos, which is set through SetGrabPos, and all combat,
        // float and effect logic is skipped.
        if (isGrabbed)
        {
			transform.position = pos;
			return;
		}

		float dt = manager.deltatime;

		if(glassFactor < 1f)
		{
            glassFactor.Step(0.015f * manager.tStep, 1f);
			renderGlass.color = new Color(1f, 1f, 1f, 1f - glassFactor);
		}

		// Once StartSlosh arms this, it spawns a slosh sprite roughly every 0.335 s at a random
		// point 0.12 units from the centre, cycling through SloshSprites.
		if(sloshDelay > 0)
		{
			sloshDelay -= dt;
			if(sloshDelay <= 0f)
			{
				OrbSlosh s = Instantiate(PreSlosh, transform.position.XY() + Geom.ToVectorDeg(0.12f, NumExtensions.Random(360f)), Quaternion.identity);
				s.SetSprite(SloshSprites.StepIndex(ref sloshIndex));
				sloshDelay = 0.33f + 0.005f;
			}
		}

		// After VarioFadeIn sets this to 0, the cutscene sprite's flash runs from full white down
		// to none over 100 steps.
		if(varioFadeInFactor < 1f)
		{
            varioFadeInFactor.Step(0.01f * manager.tStep, 1f);
			renderVarioCutscene.material.SetColor("_FlashColor", Color.white);
			renderVarioCutscene.material.SetFloat("_FlashAmount", 1f - varioFadeInFactor);
		}
		if(varioSpawnSceneDelay > 0)
		{
			varioSpawnSceneDelay -= manager.deltatime;
			if(varioSpawnSceneDelay <= 0f)
			{
				animFX.Play("spawnvario", 0, 0f);
			}
		}

		// Pulse effects pause during the collapse and after death; hp is set back to 250 at the
		// end of the collapse, so they resume in the second stage.
		if(deathDelay <= 0 && hp > 0)
		{
			
			// Pulse volume drops with vertical distance from the camera. At 4 units away it plays
			// at 0.5, and at 8 or more units it is silent after the clamp.
			float tDist = 1f - (Geom.Distance(pos.y, Camera.main.transform.position.y) / 8f);
			tDist = Mathf.Clamp(tDist, 0f, 1f);
			
			pulseDelay -= dt;
			if(pulseDelay <= 0f)
			{
				pulseDelay = 3f;
				orbFXA.Play("circlePulse", 0, 0f);
				orbFXA.transform.localEulerAngles = new Vector3(0f, 0f, NumExtensions.Random(360f));
				manager.sfx.PlayOneShot(sfxPulseA, tDist);
			}
			hazeDelay -= dt;
			if(hazeDelay <= 0f)
			{
				hazeDelay = 3f;
				orbFXB.Play("hazePulse", 0, 0f);
				orbFXB.transform.localEulerAngles = new Vector3(0f, 0f, NumExtensions.Random(360f));
				manager.sfx.PlayOneShot(sfxPulseB, tDist);
			}
		}

		// The ambient loop stays at its initial volume for 5 s of real time, then rises toward
		// 0.5.
		this.volDelay -= Time.deltaTime;
		if(this.volDelay <= 0)
		{
			this.volLoop.Step(0.005f * manager.tStep, 0.5f);
			this.src.volume = this.volLoop;
		}
		
		if(isBattle)
		{
			this.wyrmNumberDelay -= Time.deltaTime;
			if(this.wyrmNumberDelay <= 0)
			{
				// FindObjectsOfType scans the whole scene, so the wyrm count is refreshed only
				// once per second; the wave spawner reads it to cap wyrms at 3.
				this.wyrmNumber = FindObjectsOfType<EnemyWyrm>().Length;
				this.wyrmNumberDelay = 1f;
			}
		}

		// Death outro. After a 4 s hold, fadeOutAlpha climbs toward 1 at 0.0025 per step,
		// whitening the screen and lowering music B and the ambience. An 8 s timer, started when
		// the hold ends, then stops the audio, restores the volumes and loads the defeat movie.
		if(isDead)
		{
			this.anim.speed = manager.tg;
			this.animGlow.speed = manager.tg;
			if(this.fadeOutDelay > 0f)
			{
				this.fadeOutDelay -= manager.deltatime;
				if(this.fadeOutDelay <=0f)
				{
					this.nextSceneDelay = 8f;
				}
			}
			else
			{
				this.fadeOutAlpha.Step(0.0025f * manager.tStep, 1f);
				this.renderScreenFade.color = new Color(1f, 1f, 1f, this.fadeOutAlpha);
				GameInfo.gamemaster.music.srcB.volume = (1f - this.fadeOutAlpha) * GameInfo.musicvolume;
				GameInfo.gamemaster.music.AdjustAmbienceVolume(0.7f - (0.7f * this.fadeOutAlpha));
			}

			if(this.nextSceneDelay > 0f)
			{
				this.nextSceneDelay -= Time.deltaTime;
				if(this.nextSceneDelay <= 0f)
				{
					GameInfo.gamemaster.music.StopMusic(true);
					GameInfo.gamemaster.music.StopAmbience();
					GameInfo.gamemaster.music.srcB.volume = (1f) * GameInfo.musicvolume;
					GameInfo.gamemaster.music.srcAmbience.volume = 1f;
					SceneManager.LoadScene("MovieVarioDefeat");
				}
			}



			// Every 5th tick, while time moves at more than 0.1 scale, adds a small shake, debris
			// and an explosion so the stone keeps crumbling.
			if(manager.tg > 0.1f && manager.tick % 5 == 0)
			{
				shake.SetShake(0.04f, 0.04f);
				DebrisFX(1);
				SplodeFX(1, 0.48f);
			}

			// The early return skips the phase updates, the float and the shimmer, so the dead
			// stone only shakes.
			transform.position = pos + shake.offset;
			return;
		}

		// Counts down without a floor and is never read in this class.
		this.hitEffectCooldown--;
		if(flashDelay > 0)
		{
			if(manager.tick != -1)
			{
				flashDelay--;
			}
			if(flashDelay <= 0)
			{
				render.material.SetFloat("_FlashAmount", 0f);
			}
		}

		if(isBattle)
        {
			if(hp > 0 && !manager.cutscene.IsCutscene)
			{
				battleTime += manager.deltatime;
			}


			// isBroken is set at the end of the collapse countdown, which switches from the wave
			// stage to the orbiting stage.
			if(!isBroken)
			{
				UpdatePhaseA();
			}
			else
			{
				UpdatePhaseB();
			}
		}
    


		
		if(this.hp > 0)
		{
			floatFactor += 0.015f * manager.tStep;
		}
		// floatFactor goes through Tween.EaseInOut to give a vertical offset that starts at +0.05
		// and moves toward -0.05 as floatFactor nears 1.
		float yOffset = 0.05f - (0.1f * Tween.EaseInOut(floatFactor));

		// Freezes the float during the collapse countdown.
		if(deathDelay > 0 && phaseBDelay <= 0f)
		{
			yOffset = 0f;
		}

		transform.position = pos + shake.offset + new Vector2(0f, yOffset);

		// Every shimmerInterval ticks the shimmer alternates between alpha 0.75 and 1. Hurt lowers
		// the interval from 5 to 4 and then 3, so the flicker speeds up as hp falls.
		if(ticks % this.shimmerInterval == 0)
		{
			if(this.shimmerAlpha >= 1f)
			{
				this.shimmerAlpha = 0.75f;
			}
			else
			{
				this.shimmerAlpha = 1f;
			}
			renderShimmer.color = new Color(1f, 1f, 1f, this.shimmerAlpha);
		}
    }

	private void UpdatePhaseA()
	{
		float step = manager.tStep;

		// Raises the ambience from 0 toward 0.7 over the first stage as ambienceFactor falls from
		// 1 to 0.
		if(ambienceFactor > 0f)
		{
            ambienceFactor.Step(0.001f * manager.tStep, 0f);
			GameInfo.gamemaster.music.AdjustAmbienceVolume(0.7f - (0.7f * ambienceFactor));
		}

		if(hp > 0)
		{
			// Removes at most one destroyed cluster per frame. The break exits the foreach right
			// after Remove so that the list is not enumerated after it changes.
			if(currentClusters.Count > 0)
			{
				foreach (EnemyCluster c in currentClusters)
				{
					if(c == null)
					{
						currentClusters.Remove(c);
						break;
					}
				}
				// With the wave cleared, the next wave starts 0.1 s later: fodder rings (0) lead
				// to swoopers (1), which lead to the wyrm (2). No cluster is registered for the
				// wyrm, so that wave resets itself when it spawns.
				if(currentClusters.Count <= 0)
				{
					if(waveIndex == 0)
					{
						spawnDelay = 0.1f;
						waveIndex = 1;
					}
					else if (waveIndex == 1)
					{
						spawnDelay = 0.1f;
						waveIndex = 2;
					}
				}
			}

			if(spawnDelay > 0f)
			{
				spawnDelay -= manager.deltatime;
				if(spawnDelay <= 0f)
				{

					// With 3 or more wyrms alive, the spawn is retried every second instead of
					// starting the warm-up.
					if(wyrmNumber < 3)
					{
						spawnFactor = 1f;
						renderWhiteCircle.transform.localScale = new Vector3(3f, 3f, 1f);
						renderWhiteCircle.enabled = true;
						renderStreakA.enabled = true;
						renderStreakB.enabled = true;
						renderStreakA.transform.localEulerAngles = new Vector3(0f, 0f, NumExtensions.Random(360f));

						manager.sfx.PlaySFXC(sfxSpawns.StepIndex(ref spawnindex), 1f, 1f, 0f);
					}
					else{spawnDelay = 1f;}
				}
			}
			if(spawnFactor > 0f)
			{
				// The warm-up lasts 2.5 s as spawnFactor falls from 1 to 0. The white circle
				// shrinks from scale 3 toward 0 and fades in, the streak shrinks from 1.75 toward
				// 0.25, and the wave spawns when it reaches 0.
				spawnFactor -= (manager.deltatime / 2.5f);

				float circleAlpha = 1f - Tween.EaseOut(spawnFactor);
				float circleFactor = 3f * Tween.EaseOut(spawnFactor);
				renderWhiteCircle.transform.localScale = new Vector3(circleFactor, circleFactor, 1f);
				renderWhiteCircle.color = new Color(1f, 1f, 1f, circleAlpha);
				renderWhiteCircle.transform.localEulerAngles += new Vector3(0f, 0f, 180f * manager.deltatime);

				float streakFactor = 0.25f + (1.5f * Tween.EaseOut(spawnFactor));
				renderStreakA.transform.localScale = new Vector3(streakFactor, streakFactor, 1f);
				renderStreakA.color = new Color(1f, 1f, 1f, circleAlpha);
				renderStreakB.color = new Color(1f, 1f, 1f, circleAlpha);

				if(spawnFactor <= 0f)
				{
					animFX.Play("spawnsplode", 0, 0f);
					manager.SetFlash(Color.white, 0.25f, 0.005f, 0f, "FlashLayer", 0);
					renderWhiteCircle.enabled = false;
					renderStreakA.enabled = false;
					renderStreakB.enabled = false;

					if(waveIndex == 0)
					{
						SpawnFodderCircle();
					}
					if(waveIndex == 1)
					{
						SpawnSwoopers();
					}
					if(waveIndex == 2)
					{
						SpawnWyrm();
						spawnDelay = 5f;
						waveIndex = 0;
					}
				}
			}


		}
		else
		{
			
			// First-stage defeat: deathDelay counts down from 480 ticks. The sky alpha is
			// deathDelay / 480, so at 240 the sky and the aurora are each at 0.5 while the two
			// crossfade.
			if(GameInfo.ticks != -1)
			{
				this.deathDelay--;
			}
			float skyAlpha = this.deathDelay / 480f;
            renderSky.color = new Color(1f, 1f, 1f, skyAlpha);
            renderAurora.color = new Color(1f, 1f, 1f, (1f - skyAlpha));


			if(deathDelay == 360)
			{
				BangGlass(0);
				anim.Play("stoneCrack2");
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				SplodeFX(10, 0.64f);
				DebrisFX(20);
			}
			
			if(deathDelay <= 360f && deathDelay > 0)
			{
				// The camera shake fades linearly with the countdown: 0.06 at tick 360 and 0.03 at
				// tick 180. It fires every third tick.
				float tShake = (0.06f * deathDelay) / 360f;
				if(manager.tick % 3 == 0)
				{
					manager.WildShake(tShake, 0.01f, 3);
				}
			}
			if(deathDelay == 240)
			{
				BangGlass(1);
				anim.Play("stoneCrack3");
				vario.Appear();
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				SplodeFX(20, 1.28f);
				DebrisFX(25);
			}
			if(deathDelay == 120)
			{
				BangGlass(2);
				anim.Play("stoneCrack4");
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				DebrisFX(30);
				SplodeFX(10, 2.56f);
			}

			// Runs once, because isBroken becomes true here and the next frame goes to
			// UpdatePhaseB. It switches the stone to its broken form and gives the second stage a
			// fresh bar of 250 hp.
			if(deathDelay <= 0)
			{
				SplodeFX(15, 1.28f);
				DebrisFX(50);
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				shake.SetShake(0.08f, 0.08f);

				hazeDelay = 5.5f;
				pulseDelay = 5f;
				floatFactor = 1.5f;

				anim.Play("stoneBroke");
				isBroken = true;
				hurtable = true;
				hp = 250;
				bossHUD.SetHP(hp);
				bossHUD.SetHPMax(hp);
                this.renderSky.gameObject.SetActive(false);
                aurora.enabled = true;

			}
		}
		{
			// This block sits outside the hp check. From tick 240, when vario.Appear runs, Vario
			// rises 0.005 per step above the stone and jitters up to ±0.06 every other tick.
			if(deathDelay <= 240 && deathDelay > 0)
			{
				varioY += 0.005f * step;
				if(ticks % 2 == 0)
				{
					varioOffset = new Vector2(0.06f - NumExtensions.Random(0.12f), 0.06f - NumExtensions.Random(0.12f));
				}
				vario.pos = pos + new Vector2(varioOffset.x, varioY + varioOffset.y);
			}
		}
	}

    private void UpdatePhaseB()
    {
	    float step = manager.tStep;

		// When phaseBDelay counts down past 0, StartPhaseB runs once and the orbit begins.
		if(this.phaseBDelay > 0f)
		{
			phaseBDelay -= manager.deltatime;
			if(phaseBDelay <= 0f)
			{
				StartPhaseB();
			}
		}

        if (this.alpha < 1f)
        {
            alpha += 0.05f * step;
            render.color = new Color(1f, 1f, 1f, alpha);
			this.renderGlow.color = new Color(1f, 1f, 1f, this.alpha);
        } 
        if(!isDead)
		{
	        if (this.pushFactor < 1f)
	        {
                pushFactor.Step(0.01f * step, 1f);
                // As pushFactor eases to 1, x moves out to -4.
                this.pos.x =  -4f * Tween.EaseOut(pushFactor);
	        }

			if(isMoving)
			{
                // Orbit motion: the radius steps toward 4 at 0.0025 per step and the angle drops
                // 0.1° per step. The new pos is computed from these around Geom.ToVector's origin.
                phaseBLength.Step(0.0025f * step, 4f);
                phaseBAngle -= 0.1f * step * Mathf.Deg2Rad;
                pos = Geom.ToVector(phaseBLength, phaseBAngle);
			}
		}
		else
		{
			if(this.render.enabled && GameInfo.ticks % 5 == 0)
			{
				SplodeFX(1, 0.48f);
				DebrisFX(1);
				shake.SetShake(0.04f, 0.04f);
			}
		}
   }

    private void SplodeFX(int amount, float radius)
	{
		for(int i = 0; i < amount; i++)
		{
			// Each explosion lands at a random point within a disc of the given radius around the
			// stone.
			Vector2 explodePos = Geom.ToVectorDeg(NumExtensions.Random(radius), NumExtensions.Random(360f));
			manager.SplodeFXBig(transform.position + explodePos.XYZ(), 0.6f, 0.8f);
		}
	}

	private void DebrisFX(int amount)
	{
		for(int i = 0; i < amount; i++)
		{
			// Debris starts on a thin ring 0.32–0.36 units from the centre, at a random angle.
			Vector2 explodePos = Geom.ToVectorDeg(0.32f + NumExtensions.Random(0.04f), NumExtensions.Random(360f));
			manager.CreateDebris(transform.position + explodePos.XYZ(), debrisSprites.RandomItem(), true, false, 10);
		}
	}
    /// <summary>
    /// OnTriggerStay2D fires every physics step while overlapping, so Collide relies on Bolt.HasHit
    /// to apply each bolt only once.
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
		Collide(collision);
    }


    public override void Collide(Collider2D collision)
    {
        Bolt bolt = collision.GetComponent<Bolt>();
		if(bolt != null)
		{
			if(!bolt.HasHit)
			{
				bolt.HasHit = true;
				Hit(bolt);
			}
		}  
        BoltSuper boltSuper = collision.GetComponent<BoltSuper>();
        if(boltSuper != null)
        {
            HitBySuperBolt(boltSuper);
        }
    }

	/// <summary>
	/// The hit feedback plays only if the stone survives the damage.
	/// </summary>
	public override void HitByExplosion(Vector2 hitpos, int damage, SpecialShot specialShot)
	{
		Hurt(damage);

		if(this.hp > 0)
		{
			DebrisFX(5);
			manager.sfx.PlayImpactA(sfxHits.StepIndex(ref hitindex), 1f, 1f, 0f);
			render.material.SetFloat("_FlashAmount", 1f);
			flashDelay = 7;
			shake.SetShake(0.03f, 0.03f);
		}
	}

    /// <summary>
    /// Always reports the bullet as having hit, even when Hurt ignores the damage during the
    /// collapse or after death.
    /// </summary>
    public override bool HurtByBullet(BulletBase bullet, int damage)
    {
        render.material.SetFloat("_FlashAmount", 1f);
        shake.SetShake(0.03f, 0.03f);
        flashDelay = 7;
        DebrisFX(1);
		Hurt(damage);
		manager.sfx.PlayImpactA(sfxHits.StepIndex(ref hitindex), 1f, 1f, 0f);
        
        return true;
    }

    public void Hit(Bolt bolt)
    {
        render.material.SetFloat("_FlashAmount", 1f);
        flashDelay = 7;
        shake.SetShake(0.03f, 0.03f);
        DebrisFX(1);
		// A regular bolt always deals exactly 1 damage and is destroyed.
		Hurt(1);		
		manager.sfx.PlayImpactA(sfxHits.StepIndex(ref hitindex), 1f, 1f, 0f);
		
		bolt.Destroy(true);
    }

    public void HitBySuperBolt(BoltSuper bolt)
	{
		// In the second stage, the first super bolt of a new volley adds extra debris.
		if(this.isBroken)
		{
			if(bolt.volleyID > this.volleyID)
			{
				DebrisFX(15);
			}
		}
        render.material.SetFloat("_FlashAmount", 1f);
        flashDelay = 7;
        shake.SetShake(0.07f, 0.07f);

        // An ultrashot deals damage only for a volley ID higher than the last one recorded. Other
        // bolts from the same volley flash the stone but deal no damage; non-ultrashot super bolts
        // always deal damage.
        if(bolt.isUltrashot)
        {
            if(volleyID < bolt.volleyID)
            {
                Hurt(bolt.GetDamage(10));
            }
        }
        else
        {
            Hurt(bolt.GetDamage(10));
        }

        volleyID = bolt.volleyID;
        bolt.Destroy(false);
    }

	private void Hurt(int d)
	{
		// Together these two guards block all damage while hurtable is false and after hp reaches
		// 0, so the collapse and death sequences cannot be re-triggered.
		if(!hurtable && hp > 0)
			return;
		if (hp <= 0)
			return;

		int prevhp = hp;
		hp -= d;
		bossHUD.SetHP(hp);

    	manager.P1.AddSuperBar(transform.position, 0.1f);
		
		// A second-stage defeat ends the fight: it awards 1000 points per superbolt hit and
		// unlocks achievements. vario64 needs battleTime of 64 s or less, and battleTime only
		// counts while hp > 0 and no cutscene is playing.
		if(isBroken)
		{
			if(hp <= 0)
			{
				isDead = true;
				GameInfo.gamemaster.bossDefeats++;
				GameInfo.gamemaster.AddPoints(1000 * manager.P1.superboltHits);
				if(GameInfo.gameplaymode == GamePlayMode.Hardcore)
				{
					manager.UnlockAchievement("varioHC");	
				}
				else
				{
					manager.UnlockAchievement("variotime");	
				}
            	

				if(battleTime <= 64f)
				{
					manager.UnlockAchievement("vario64");
				}
				if(!GameInfo.isClassic)
				{
					manager.P1.SaveCombo();
				}
				
				manager.SetFlash(Color.white, 0.75f, 0.05f, 0f, "FlashLayer", 0);
				manager.WildShake(0.2f, 0.02f);
				render.sortingLayerName = "PauseLayer";
				render.sortingOrder = -1;

                // Starts the death outro in Update: a 4 s hold, then the white fade.
                this.fadeOutDelay = 4f;
                
              	manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);
                cutscene.StartCutscene();
                bossHUD.Hide();
				manager.sfx.StopAll();
				GameInfo.gamemaster.music.StopMusic(true);

				// In a single-boss Time Attack the screen is cleared with the music stopped;
				// otherwise the defeat track and loop play.
				if(GameInfo.gameplaymode == GamePlayMode.TimeAttack && (!GameInfo.TimeAttackAll))
				{
					manager.ClearScreen(null);	
					manager.master.music.StopMusic(true);
				}
				else
				{
					GameInfo.gamemaster.music.PlayMusicA(ostVarioDefeat, 0f, false);
					GameInfo.gamemaster.music.PlayMusicB(sfxDefeatPhaseB, 0f, true);
				}
				
				if(vario != null)
				{
					vario.Defeat();
					Destroy(vario.gameObject);
				}
                
				EnemyVarioBlock[] vBlocks = FindObjectsOfType<EnemyVarioBlock>();
				if(vBlocks != null)
				{
					foreach (EnemyVarioBlock vBlock in vBlocks)
					{
						vBlock.Defeat(true);
					}
				}

			}
		}
		else
		{

		
			//phase 2
			if(hp <= 150 && prevhp > 150)
			{
				anim.Play("stonePhase2");
				this.shimmerInterval = 4;
				this.animGlow.speed = 1.25f;
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				DebrisFX(50);
			}
			
			if(hp <= 100 && prevhp > 100)
			{
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				DebrisFX(50);
			}

			//phase 3
			if(hp <= 50 && prevhp > 50)
			{
				anim.Play("stonePhase3");
				this.shimmerInterval = 3;
				this.animGlow.speed = 1.5f;
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);
				for(int i = 0; i < 50; i++)
				{
					Vector2 explodePos = Geom.ToVectorDeg(NumExtensions.Random(0.16f), NumExtensions.Random(360f));
					manager.CreateDebris(transform.position + explodePos.XYZ(), debrisSprites.RandomItem(), true, false, 10);
				}
			}
	
			// First-stage defeat: starts the 480-tick collapse in UpdatePhaseA and makes the stone
			// unhurtable for its whole length. It begins the Vario spawn animation 2 s later and
			// defeats every other object tagged Enemy.
			if(hp <= 0)
			{	
				bossHUD.Hide();
				if(!GameInfo.isClassic)
				{
					manager.P1.SaveCombo();
				}
				
				src.Stop();
				level.master.music.PauseMusic();
				anim.Play("stoneCrack1");
				renderWhiteCircle.enabled = false;
				renderStreakA.enabled = false;
				renderStreakB.enabled = false;

                this.StartSlosh();

				this.varioSpawnSceneDelay = 2f;
				this.deathDelay = 480;
                // The aurora is switched on but not yet enabled, and the sky is drawn above it, so
                // the collapse countdown can crossfade between them before the aurora is enabled
                // when the stone breaks.
                this.aurora.gameObject.SetActive(true);
                this.aurora.enabled = false;
                this.renderSkyLight.sortingOrder = 1;
                this.renderSky.sortingOrder = 2;
                this.renderSkyLight.color = new Color(1f, 1f, 1f, 1f);
                this.renderAurora.color = new Color(1f, 1f, 1f, 0f);
                cutscene.StartCutscene();
				manager.FocusPoint.SetFocusTarget(new Vector2(0f, 5f), 0.1f);
				manager.sfx.StopAll();
				GameInfo.gamemaster.music.StopMusic(true);
				GameInfo.gamemaster.music.PlayMusicA(ostVarioAppears, 0f, true);
				manager.sfx.PlayOneShot(sfxDefeatPhaseA, 1f);
				this.hurtable = false;

				DebrisFX(50);
				manager.SetFlash(Color.white, 0.35f, 0.05f, 0f, "FlashLayer", 0);

				List<GameObject> l = new List<GameObject>(GameObject.FindGameObjectsWithTag("Enemy"));
                foreach(GameObject g in l)
                {
                    EnemyBase e;
                    if (g.TryGetComponent<EnemyBase>(out e))
                    {
                        e.Defeat();
                    }
                }
			}
		}
	}
 
    public void StartBattle()
    {
	    isBattle = true;
        bossHUD.Show();
        // The first wave starts its 2.5 s warm-up after 2.65 s.
        this.spawnDelay = 2.65f;
		manager.SetTimerActive(true);
    }

    private void VarioSceneSpin()
    {
		animVarioCutscene.Play("VarioSpin", 0, 0f);
		manager.FocusPoint.SetFocusTarget(new Vector2(0f, 6f), 0.05f);
    }
    private void VarioSceneSpinComplete()
    {
		animVarioCutscene.Play("VarioSpinComplete", 0, 0f);
    }

    private void VarioSceneSpinEnd()
    {
		animVarioCutscene.Play("VarioSpinEnd", 0, 0f);
    }

    private void VarioWhite()
    {
		renderVarioCutscene.material.SetColor("_FlashColor", Color.white);
		renderVarioCutscene.material.SetFloat("_FlashAmount", 1f);
    }

    private void VarioFadeIn()
    {
        // Update then fades the white flash off the cutscene Vario.
        varioFadeInFactor = 0f;
    }


    private void StartSlosh()
    {
        // A small positive value makes the slosh spawner in Update fire on the next frame.
        sloshDelay = 0.01f;
    }

    private void StopSlosh()
    {
        sloshDelay = 0f;
    }

    private void VarioIntroLaugh()
    {
        manager.sfx.PlayOneShot(voxSpawn, 1f);
        // Sets up a soft bounce that Update applies each frame to the cutscene sprite's scale.
        varioBounce.bounceTick = 3;
        varioBounce.SetBounce(BounceType.Soft);
    }

    private void StartVarioFight()
    {
		vario.gameObject.SetActive(true);
        vario.StartBattleV2();


        renderVarioCutscene.gameObject.SetActive(false);
    }

	/// <summary>
	/// index selects one of the three crack stages the collapse uses (0, 1 and 2). The overlay
	/// appears fully opaque, then fades as glassFactor climbs.
	/// </summary>
	private void BangGlass(int index)
	{
		glassFactor = 0f;
		renderGlass.color = new Color(1f, 1f, 1f, 1f);
		renderGlass.sprite = glassSprites[index];
	}

	protected void CreateFodderCircle(Vector2 p, int num, float length, float direction, float attackDelay = 3.5f, float rotIncrement = 0f, bool reverse = false)
	{
		FodderClusterCircle cluster = Instantiate(PreClusterCircle, p, Quaternion.identity);
		cluster.Init("ClusterCircle", manager, -1);
		EnemyFodderFreeAttack[] fodders = new EnemyFodderFreeAttack[num];
		
		for(int i = 0; i < num; i++)
		{
			// Each fodder is created at (0, -100) with 3 hp and awards no points; InitFodderCircle
			// then hands it to the cluster with the ring radius and rotation.
			EnemyFodderFreeAttack fodder = Instantiate(PreFodder, new Vector3(0f, -100f), Quaternion.identity);
			fodder.InitEnemy(manager, cluster);
			fodder.HP = 3;
            fodder.NoPoints = true;
			fodders[i] = fodder;
		}

		// The cluster is registered in currentClusters, so its destruction counts toward clearing
		// the wave.
		cluster.InitFodderCircle(fodders, 0.25f, length, direction, rotIncrement, attackDelay);
		cluster.FinalizeCluster();
		currentClusters.Add(cluster);
	}

    private void SpawnWyrm()
    {
        // The wyrm is not added to currentClusters; instead the wave spawner caps it through
        // wyrmNumber.
        EnemyWyrm wyrm = level.CreateWyrmAtPos(pos, -1);
        wyrm.turnDelay = 5f;
        wyrm.isVarioWyrm = true;
		wyrm.NoPoints = true;
		src.Stop();
    }

    private void SpawnFodderCircle()
    {
		Vector3 center = transform.position;
		int fodderNumber = 8;
		float attackDelay = 2.5f;
		// Three rings of 8 fodders (24 in all) at radii 1.25, 2 and 2.75, alternating ±45 rotation
		// increments and direction.
		CreateFodderCircle(center, fodderNumber, 1.25f, 0f, attackDelay, 45f, true);
		CreateFodderCircle(center, fodderNumber, 2f, 0f, attackDelay, -45f, false);
		CreateFodderCircle(center, fodderNumber, 2.75f, 0f, attackDelay, 45f, true);
    }

	private void SpawnSwoopers()
	{
		bool upside = NumExtensions.Chance(100f);
		
		// Eight clusters, four lengths from 5.5 to 7 in each direction, all sharing the same
		// upside value.
		CreateSwoopers(5, true, 5.5f, 30f, upside);
		CreateSwoopers(5, true, 6f, 30f, upside);
		CreateSwoopers(5, true, 6.5f, 30f, upside);
		CreateSwoopers(5, true, 7f, 30f, upside);
		CreateSwoopers(5, false, 5.5f, 30f, upside);
		CreateSwoopers(5, false, 6f, 30f, upside);
		CreateSwoopers(5, false, 6.5f, 30f, upside);
		CreateSwoopers(5, false, 7f, 30f, upside);
	}

	protected void CreateSwoopers(int num, bool reverse, float length = 5.5f, float attackDelay = 90f, bool upside = false)
	{
		EnemyCluster cluster = Instantiate(PreCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("SwooperCluster", manager, -1);

        for (int i = 0; i < 3; i++)
        {
			EnemySwooper swooper = Instantiate(PreSwooper, transform.position.XY(), Quaternion.identity).GetComponent<EnemySwooper>();
            swooper.SetManager(manager);
            // For i = 0, 1 and 2, PrepBossStone gets -7, 0 and 7, one value per swooper in the
            // cluster.
            swooper.PrepBossStone(this, attackDelay, length, 7 * (i - 1), reverse, upside);
            swooper.SetCluster(cluster);
			swooper.HP = 3;
        }
		currentClusters.Add(cluster);
	}


    /// <summary>
    /// Only the first grab succeeds. It silences the audio, hides the HUD and moves the stone,
    /// shimmer and glow to HUDLayer (glow 10009, stone 10010, shimmer 10011) so they stay above the
    /// ripple effect.
    /// </summary>
    public override bool Grab(GrabChain chain)
    {
        if (isGrabbed == false)
        {
            isGrabbed = true;
            this.src.Stop();
            manager.master.music.StopMusic(true);
            manager.sfx.PlayOneShotStrong(sfxGrab, 1f);
            manager.CreateRipple(this.transform.position, true, true, false, 1000000);
            shake.SetShake(0.03f, 0.03f);

            this.render.sortingLayerName = "HUDLayer";
            this.render.sortingOrder = 10010;
            this.renderShimmer.sortingLayerName = "HUDLayer";
            this.renderShimmer.sortingOrder = 10011;
            this.renderGlow.sortingLayerName = "HUDLayer";
            this.renderGlow.sortingOrder = 10009;

			this.bossHUD.Hide();
            cutscene.StartCutscene();
			return true;
        }
        return false;
    }

    public override void SetGrabPos(Vector2 p)
    {
        pos = p;
        transform.position = p;	
    }

    public override void OnPickup(PlayerBase player)
    {
        manager.UnlockStone();
        GameInfo.SaveProgress();
		isObtained = true;
        this.obtainDelay = 2f;
		action = 0;

		
        // The stone is placed 0.24 units to one side of the player, the side set by flipX, and
        // 0.06 below.
        float sideOffset = player.render.flipX ? 0.24f : -0.24f;
        pos = player.transform.position + new Vector3(sideOffset, -0.06f);
		transform.position = pos;

		manager.FocusPoint.SetFocusTarget(transform.position, 0.1f);
		player.ObtainStone();

    }

	private void UpdateObtained()
	{

		if(action == 0)
		{
			// Pickup timing uses unscaled time, so it advances no matter how game time is scaled.
			obtainDelay -= Time.unscaledDeltaTime;
			if(obtainDelay <= 0f)
			{
				action = 1;
				this.fadeOutAlpha = 0f;
			}
		}

		if(action == 1)
		{
			fadeOutAlpha.Step(0.0035f * manager.deltastepUnscaled, 1f);
            renderScreenFade.color = new Color(1f, 1f, 1f, fadeOutAlpha);
            GameInfo.gamemaster.music.srcB.volume = (1f-fadeOutAlpha) * GameInfo.musicvolume;

			if(this.fadeOutAlpha >= 1f)
			{
				manager.sfx.PlayOneShotStrong(sfxObtained, 1f);

				txtObtained.gameObject.SetActive(true);
				action = 2;
				this.fadeOutAlpha = 0f;
			}

		}
		
		if(action == 2)
		{
			fadeOutAlpha.Step(0.05f * manager.deltastepUnscaled, 1f);

			txtObtained.color = new Color(0f, 0f, 0f, fadeOutAlpha);
			// The text slides from y = 4 down to 2.27 and shrinks from scale 3 to 1 as it fades
			// in.
			float move = 4f - (1.73f * Tween.EaseOut(fadeOutAlpha));
			txtObtained.transform.localPosition = new Vector3(0f, move);
			
			float scaleFactor = 3f - (2f * Tween.EaseOut(fadeOutAlpha));
			txtObtained.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);

			if(fadeOutAlpha >= 1f)
			{
				action = 3;

			}
		}

		if(action == 3)
		{
			InputController input = manager.master.input;
			// Any of the four buttons starts the fade-out; until one is pressed the sequence stays
			// at step 3.
			if(input.btnConfirm.press || input.btnJump.press || input.btnPower.press || input.btnShoot.press)
			{
				action = 4;
				fadeOutAlpha = 1f;
			}
		}

		if(action == 4)
		{
			// Fades the stone, shimmer, text and ambience back to 0. The glow is capped at 0.35,
			// and the defeat movie loads once the fade is complete.
			fadeOutAlpha.Step(0.01f * manager.deltastepUnscaled, 0f);

			renderShimmer.color = new Color(1f, 1f, 1f, fadeOutAlpha);
			render.color = new Color(1f, 1f, 1f, fadeOutAlpha);
			txtObtained.color = new Color(0f, 0f, 0f, fadeOutAlpha);
            GameInfo.gamemaster.music.AdjustAmbienceVolume(0.7f * fadeOutAlpha);
			renderGlow.color = new Color(1f, 1f, 1f, 0.35f * fadeOutAlpha);

			if(fadeOutAlpha <= 0f)
			{
				GameInfo.gamemaster.music.StopMusic(true);
                GameInfo.gamemaster.music.StopAmbience();
                GameInfo.gamemaster.music.srcB.volume = (1f) * GameInfo.musicvolume;
                GameInfo.gamemaster.music.srcAmbience.volume = 1f;

				SceneManager.LoadScene("MovieVarioDefeat");
			}
		}

	}
}
