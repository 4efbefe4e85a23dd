/*
 * Runs one stage. On start it builds a timed list of EnemyWave objects: the classic schedule, the
 * remix schedule, or a single dance wave. Each frame it advances waveTime, lets every pending wave
 * run its due actions, and scrolls the chain and background offsets. Most Wave* methods wrap a
 * Create* or Spawn* call in a closure and queue it through AddWave with a start time and an
 * optional fast-forward time. Those creators instantiate a cluster, attach enemy clones to it and
 * finalize it. Checkpoint resumes set waveTime while scheduling so PurgeSkip can drop earlier
 * waves, and an empty list with no enemies left starts the cutscene, elevator and fade that load
 * the boss scene.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class LevelManager_Elevator : LevelManagerBase {

	public Chain chainL;
	public Chain chainR;

	/// <summary>
	/// Container prefabs for the different cluster shapes; the Create* methods instantiate one of
	/// these first and then attach enemy clones to it.
	/// </summary>
	[SerializeField]
	protected FodderClusterBox PreClusterBox;

	[SerializeField]
	protected ClusterBubble PreClusterBubble;

	[SerializeField]
	private FodderClusterLine PreClusterLine;

	[SerializeField]
	protected EnemyClusterWheel PreClusterWheel;

	/// <summary>
	/// Fodder prefab that the line, box, bubble, sun, cross and wheel creators receive or use
	/// directly.
	/// </summary>
	[SerializeField]
	public EnemyFodderFreeAttack PreFodderFreeLV1;

	[SerializeField]
	protected EnemyFodderFreeAttack PreFodderFreeLV2;

	/// <summary>
	/// Dancer prefabs, used only by CreateFodderDance when the debug dance mode replaces the
	/// schedule.
	/// </summary>
	[SerializeField]
	private EnemyDancer PreDanceGoat;

	[SerializeField]
	private EnemyDancer PreDanceMedusa;

	/// <summary>
	/// The two background sections are switched as a pair, one off and the other on, both when a
	/// checkpoint resumes past the transition and in SignalTransition.
	/// </summary>
	[SerializeField]
	private GameObject BGSectionOne;

	[SerializeField]
	private GameObject BGSectionTwo;

	/// <summary>
	/// Activated and started by TransitionToUpperLevel; SignalTransition finishes the section
	/// switch.
	/// </summary>
	[SerializeField]
	protected TransitionArc transitionArc;

	public EnemyClusterShield PreClusterShield;

	public EnemyWyrm PreWyrmCircle;

	public EnemyGoat PreGoat;

	public Cutscene cutscene;

	/// <summary>
	/// Once true, Update fades the screen to black each frame and counts transitionStageDelay down
	/// to the boss scene load; only TransitionToBoss sets it.
	/// </summary>
	protected bool transitionToBoss;

	public SpriteRenderer renderFade;

	/// <summary>
	/// Alpha of renderFade, stepped from its current value toward 1 by 0.015 per frame during the
	/// boss transition.
	/// </summary>
	protected float fadeFactor;

	/// <summary>
	/// Seconds left before the boss scene loads, reduced by Time.deltaTime rather than the
	/// manager's delta.
	/// </summary>
	protected float transitionStageDelay;

	/// <summary>
	/// Update lowers this each unpaused frame and adds 3.36 whenever it reaches -3.36 or below.
	/// Starting from 0, it therefore stays between about -3.36 and 0 as long as each step is
	/// smaller than 3.36.
	/// </summary>
	public float ChainOffsetY { get; protected set; }

	/// <summary>
	/// Raised each frame and reduced by 7.2 once it reaches 7.2, so it cycles within 0 to 7.2 while
	/// steps stay below that size.
	/// </summary>
	public float BackgroundOffsetY { get; protected set; }

	public float elevatorDirection;

	/// <summary>
	/// Multiplies the chain scroll, the background scroll and the chain sound pitch in Update.
	/// </summary>
	public float ElevatorSpeedFactor = 1;

	protected bool elevatorIsFree = true;

	public AudioSource srcChain;
	public AudioSource srcWind;

	/// <summary>
	/// Per-frame amount by which windVol moves toward windTargetVol; FadeWind overwrites it
	/// together with the target.
	/// </summary>
	private float windVolStep = 1 * 0.01f;

	/// <summary>
	/// Current wind pitch, its target and the per-frame step; FadeWindPitch sets the last two and
	/// Update moves the first.
	/// </summary>
	private float windPitch = 1;
	private float windTargetPitch = 1;
	private float windPitchStep = 1 * 0.01f;

	/// <summary>
	/// Current wind volume and its target; Update writes srcWind.volume only on frames where the
	/// stepped value changes.
	/// </summary>
	private float windVol;
	private float windTargetVol;

	/// <summary>
	/// Set to 3 by EndLevel and reduced by manager.deltatime. Crossing 1.75 plays the player's
	/// look-up animation, and reaching 0 calls TransitionToBoss.
	/// </summary>
	private float transitionBossDelay;

	public AudioClip ostLevel;
	public AudioClip ostLevelIntro;
	public AudioClip ostLevelComplete;

    /// <summary>
    /// Pending waves in the order they were added. CheckEnemySpawn removes each one when it reports
    /// completion, and an empty list is the trigger for level completion.
    /// </summary>
    protected List<EnemyWave> waves;

    /// <summary>
    /// When a completed wave carries a positive fast-forward time, that value is stored here and
    /// waitForFastforward stays set until the screen is clear or another wave reports activity.
    /// </summary>
    protected bool waitForFastforward;
	protected float fastforwardTime;

	/// <summary>
	/// These elevator fields are written by SetElevatorTargetDirection and
	/// SetElevatorTargetByFactor.
	/// </summary>
	protected float elevatorDirectionDelay = 15;

	protected float elevatorDirectionFactor = 1;

	protected float elevatorStep = 0.01f;

	public float elevatorRotateSpeed = 0.1f;

	public Vector2 chainarangKillPos;

	protected float elevatorDirectionTarget;

	private int numGoldens;

	/// <summary>
	/// Unity calls Awake before Start, so the stage info and PrepBullets run before any wave is
	/// scheduled.
	/// </summary>
	void Awake()
	{
		AutosplitData.SetStageInfo(1, "Elevator");
		PrepBullets();
	}

	public override void Start()
	{
		base.Start();

		SpawnPos = new Vector2(0, 0);
		// The list has to exist before PrepStage or WaveDance, because every AddWave appends to
		// it.
		waves = new List<EnemyWave>();

		// The stage title is shown when the player arrives from stage select, or when the
		// checkpoint is neither Elevator nor ElevatorSectionB. The stage-select flag is cleared so
		// the next load does not see it again.
		bool instaTitle = false;
		if (GameInfo.comingFromStageSelect)
        {
			instaTitle = true;
			GameInfo.comingFromStageSelect = false;
		}

        if (GameInfo.checkpointID != CheckPointID.Elevator && GameInfo.checkpointID != CheckPointID.ElevatorSectionB)
        {
			instaTitle = true;
		}

		if (instaTitle)
		{
			manager.ShowStageTitle("stage02", 1.0f);
		}

        GameInfo.AddStageFlag("level2");

        // The debug dance mode replaces the whole schedule with one dance wave at time 3.
        if (manager.DEBUGDance)
        {
            WaveDance(3);
        }
        else
        {
            PrepStage();
        }

		// The as-cast gives null unless this object is a LevelManager_Endless, so checkpoint and
		// music setup run only for the regular stage.
		if(this as LevelManager_Endless == null)
		{
			// Resuming from section B keeps that checkpoint; every other start records Elevator
			// without showing a marker.
			if (GameInfo.checkpointID != CheckPointID.ElevatorSectionB)
			{
				manager.SetCheckpoint(CheckPointID.Elevator, false);
			}
			// When music is carried over from the previous scene it keeps playing. The flag is
			// reset afterwards so the next load starts its own music.
			if (!GameInfo.CarryOverMusic)
			{
				master.music.StopMusic(true);
				// Track A gets the looping level music with the intro clip's length as its second
				// argument, and track B plays the intro with 0. The third argument is true only
				// for the loop.
				master.music.PlayMusicA(ostLevel, ostLevelIntro.length, true);
				master.music.PlayMusicB(ostLevelIntro, 0, false);
			}
			GameInfo.CarryOverMusic = false;
		}

		// This has to run after PrepStage, because the checkpoint branches inside the schedule set
		// waveTime, and PurgeSkip drops waves timed before it.
		PurgeSkip();

		if (GameInfo.SceneToUnload != null)
		{
			int numScenes = GameInfo.SceneToUnload.Length;
		}
	}

	private void PrepStage()
	{
		// Exactly one of the two schedules is built, chosen by the classic flag.
		if (GameInfo.isClassic)
        {
			PrepClassicStage();
			return;
        }
		PrepRemixStage();
	}

	/// <summary>
	/// Builds the classic timeline in waveTime units. Each call gives a start time and a
	/// fast-forward time, and -1 means none, because CheckEnemySpawn stores only positive values.
	/// Calls sharing a cluster ID form one group. Usually only the last call of a group carries the
	/// fast-forward target, such as 9.75 on the third 10000 group.
	/// </summary>
	private void PrepClassicStage()
    {
		WaveStartTimer(1);
		// Three rings of fodder at lengths 3.75, 4.75 and 5.75. With spawnDir 225 - 200 = 25,
		// three fodders and 12.5 spacing, the angles are 25, 37.5 and 50.
		WaveFodderGroup(1, -1, 3, 3.75f, 225 - 200, 12.5f, 10000);
		WaveFodderGroup(1, -1, 3, 4.75f, 225 - 200, 12.5f, 10000);
		WaveFodderGroup(1, 9.75f, 3, 5.75f, 225 - 200, 12.5f, 10000);

		WaveFodderGroup(10, -1, 4, 3.75f, 5 + 200, 12.5f, 10001);
		WaveFodderGroup(10, -1, 4, 4.75f, 5 + 200, 12.5f, 10001);
		WaveFodderGroup(10, 29.75f, 4, 5.75f, 5 + 200, 12.5f, 10001);

		WaveFodderGroup(30, -1, 5, 3.75f, 175 - 200, 12.5f, 10002); 
		WaveFodderGroup(30, -1, 5, 4.75f, 175 - 200, 12.5f, 10002);
		WaveFodderGroup(30, -1, 5, 5.75f, 175 - 200, 12.5f, 10002);

		WaveFodderGroup(30, -1, 5, 3.75f, 155, 12.5f, 10003);
		WaveFodderGroup(30, -1, 5, 4.75f, 155, 12.5f, 10003);
		WaveFodderGroup(30, 99.5f, 5, 5.75f, 155, 12.5f, 10003);

		// Each triple uses its ID and the next three (50000 to 50003, then 51000 to 51003), so the
		// two calls never share a cluster ID.
		WaveSecondTripple(100, 199.5f, 3, 0, 50000);
		WaveSecondTripple(200, 299.5f, 3, 45, 51000);

		WaveSun(300, 399.5f, 3, 10005);

		WaveChester(400, 499.0f, 2, 0, 5.5f, 0, false, 99990);

		// The camera nudge at 500 and the reset at 700 bracket the three pendulum swooper waves.
		WaveNudgeCam(500, 0, 0.75f);
		WaveSwooperPendulum(500, 599.5f, 7, DodgeSpots[1], false, 90.00f, 0.75f, 21000);
		WaveSwooperPendulum(600, 601, 7, DodgeSpots[0], true, 90.00f, 0.75f, 21001);
		WaveSwooperPendulum(601.5f, 699.0f, 7, DodgeSpots[1], false, 90.00f, 0.75f, 21002);
		WaveNudgeReset(700);

		WaveSwooperLine(700, 799.0f, 3, new Vector2(0, 0.5f), 4.5f, 180, false, 1.0f, false, 19205);

		WaveSwooperCross(800, 899, 3, new Vector2(0, 1.25f), 5, 45, false, 10006);
		// SetClusterHits is called before the waves that use the ID. Here 10 matches the two lines
		// of 5 swoopers tagged 10007.
		SetClusterHits(10007, 10);
		WaveSwooperLine(900, -1, 5, new Vector2(0, 0.25f), 4.5f, 180, false, 1.0f, false, 10007);
		WaveSwooperLine(900.1f, 999.0f, 5, new Vector2(0, 1.25f), 4.5f, 0, false, 1.0f, false, 10007);

		WaveChester(1000, 1099, 2, 1, 5.5f, 180, false, 99991);

		// Resuming at ElevatorPart1 sets waveTime to 1097. PurgeSkip then removes waves timed
		// below it, and play restarts about 3 units before the checkpoint wave at 1100. The value
		// is set mid-schedule but is not read until PrepStage has returned.
		if (GameInfo.checkpointID == CheckPointID.ElevatorPart1)
		{
			waveTime = 1097;
		}
		// The checkpoint is itself a wave, so it is recorded when play reaches 1100, not while
		// scheduling.
		WaveCheckpoint(1100, CheckPointID.ElevatorPart1, true);

		// 18 matches six scans of 3 swoopers under 10008.
		SetClusterHits(10008, 18);
		WaveSwooperScan(1100, -1, 3, Vector2.zero, 5.5f, 90, 0.035f, 0.5f, true, 10008);
		WaveSwooperScan(1100.75f, -1, 3, Vector2.zero, 5.5f, 90, 0.035f, 0.5f, false, 10008);
		WaveSwooperScan(1101.5f, -1, 3, Vector2.zero, 5.5f, 90, 0.035f, 0.5f, true, 10008);
		WaveSwooperScan(1102.25f, -1, 3, Vector2.zero, 5.5f, 90, 0.035f, 0.5f, false, 10008);
		WaveSwooperScan(1103.0f, -1, 3, Vector2.zero, 5.5f, 90, 0.035f, 0.5f, true, 10008);
		// The last scan of the group jumps to 1200, where the next group of six starts.
		WaveSwooperScan(1103.75f, 1200, 3, Vector2.zero, 5.5f, 90, 0.035f, 0.5f, false, 10008);

		SetClusterHits(10009, 18);
		WaveSwooperScan(1200, -1, 3, new Vector2(0, 0.5f), (5.5f + 1.25f), 0, 0.035f, 0.5f, false, 10009);
		WaveSwooperScan(1200.75f, -1, 3, new Vector2(0, 0.5f), (5.5f + 1.25f), 180, 0.035f, 0.5f, true, 10009);
		WaveSwooperScan(1201.50f, -1, 3, new Vector2(0, 0.5f), (5.5f + 1.25f), 0, 0.035f, 0.5f, false, 10009);
		WaveSwooperScan(1202.25f, -1, 3, new Vector2(0, 0.5f), (5.5f + 1.25f), 180, 0.035f, 0.5f, true, 10009);
		WaveSwooperScan(1203.0f, -1, 3, new Vector2(0, 0.5f), (5.5f + 1.25f), 0, 0.035f, 0.5f, false, 10009);
		WaveSwooperScan(1203.75f, 1300, 3, new Vector2(0, 0.5f), (5.5f + 1.25f), 180, 0.035f, 0.5f, true, 10009);

		// 12 matches four scans of 3 swoopers.
		SetClusterHits(10010, 12);
		WaveSwooperScan(1300, -1, 3, Vector2.zero, 5.50f, 90, 0.035f, 0.5f, true, 10010);
		// 180 * 15 is 2700 degrees, which equals 180 modulo 360.
		WaveSwooperScan(1300.75f, -1, 3, Vector2.zero, 5.50f, 180 * 15, 0.035f, 0.5f, false, 10010);
		WaveSwooperScan(1301.50f, -1, 3, new Vector2(0, 0.5f), (5.50f + 1.25f), 0, 0.035f, 0.5f, false, 10010);
		WaveSwooperScan(1302.25f, 1399.5f, 3, new Vector2(0, 0.5f), (5.50f + 1.25f), 180, 0.035f, 0.5f, true, 10010);

		// Three circles at 0, 120 and 240 degrees share ID 10011, each with swoop length 4.5 + 5.5
		// = 10.
		WaveSwooperCircle(1400, -1, 3, new Vector2(0, 0), (4.5f + 5.5f), 0, -0.35f, true, 60, true, 10011);
		WaveSwooperCircle(1400, -1, 3, new Vector2(0, 0), (4.5f + 5.5f), 120, -0.35f, true, 120, true, 10011);
		WaveSwooperCircle(1400, 1499.5f, 3, new Vector2(0, 0), (4.5f + 5.5f), 240, -0.35f, true, 90 * 2, true, 10011);

		WaveSwooperCircle(1500, -1, 3, new Vector2(0.5f, 0.5f), (4.5f + 5.5f), 0, -0.25f, true, 60, true, 10012);
		WaveSwooperCircle(1500, -1, 3, new Vector2(0.5f, -0.5f), (4.5f + 5.5f), 90, -0.25f, true, 90 * 2f, true, 10012);
		WaveSwooperCircle(1500, -1, 3, new Vector2(-0.5f, -0.5f), (4.5f + 5.5f), 180, -0.25f, true, 60, true, 10012);
		WaveSwooperCircle(1500, 1599.5f, 3, new Vector2(-0.5f, 0.5f), (4.5f + 5.5f), 270, -0.25f, true, 90 * 2, true, 10012);

		// The six lines of 5 swoopers account for 30 of the 35 hits set for 10013.
		SetClusterHits(10013, 35);
		WaveSwooperLine(1600, -1, 5, new Vector2(0, 0.25f), 4.5f, 45, false, 90, false, 10013);
		WaveSwooperLine(1600, -1, 5, new Vector2(0, 0.25f), 4.5f, 135, false, 90, false, 10013);
		WaveSwooperLine(1600, -1, 5, new Vector2(0, 0.25f), 4.5f, 225, false, 90, false, 10013);
		WaveSwooperLine(1600, -1, 5, new Vector2(0, 0.25f), 4.5f, 315, false, 90, false, 10013);
		WaveSwooperLine(1600, -1, 5, new Vector2(0, 0.25f), 4.5f, 0, false, 90, false, 10013);
		WaveSwooperLine(1600, -1, 5, new Vector2(0, 0.25f), 4.5f, 180, false, 90, false, 10013);
		WaveChester(1600, 1799.5f, 2, 2, 3.25f, 180 -90, false, 10013);

		WaveSwooperLine(1800, -1, 5, Vector2.zero, 4, 0, false, 1.0f, true, 10014);
		// Two wheels of 5 at direction 20 and -20, 12 units out, share 10014 with a straight
		// swooper line.
		WaveFodderWheel(1800, -1, 5, 12, 20, 10014);
		WaveFodderWheel(1800, 1850, 5, 12, -20, 10014);

		WaveFodderWheelGuard(1850, -1, 5, new Vector2(-6, 0), 2, 0, true, 10015);
		WaveFodderWheelGuard(1850, -1, 5, new Vector2(-6, 0), 2, 120, true, 10015);
		WaveFodderWheelGuard(1850, -1, 5, new Vector2(-6, 0), 2, 240, true, 10015);
		WaveSwooperLine(1850, 1900, 5, Vector2.zero, 6, 0, true, 90, true, 10015);

		WaveSwooperConveyor(1900, 2049.5f, 5, new Vector2(0, (1.25f + 0.25f)), 6.50f, 0, 1.0f, true, 2, 10016);

		// 27 matches four wheels of 5 (20) plus the 7-swooper conveyor that also uses 10017.
		SetClusterHits(10017, 27);
		WaveFodderWheelTarget(2050, -1, 5, 5, 35, 3, 10017);
		WaveFodderWheelTarget(2050, -1, 5, 5, -35, 4, 10017);
		WaveFodderWheelTarget(2050, -1, 5, 5, 180 + 35, 5, 10017);
		WaveFodderWheelTarget(2050, -1, 5, 5, 180 - 35, 6, 10017);

		WaveSwooperConveyor(2050.25f, 2099.5f, 7, Vector2.zero, 5, 90, 0, false, 2, 10017);

		// 5 + 2 * 10 is 25, of which the four conveyors of 5 give 20.
		SetClusterHits(10018, 5 + 2 * 10);
		WaveSwooperConveyor(2100, -1, 5, Vector2.zero, 5.50f, 45, 0, false, 3.75f, 10018);
		WaveSwooperConveyor(2100, -1, 5, Vector2.zero, 5.50f, 45, 1, false, 3.75f, 10018);
		WaveSwooperConveyor(2100, -1, 5, Vector2.zero, 5.50f, 135, 0, false, 3.75f, 10018);
		WaveSwooperConveyor(2100, -1, 5, Vector2.zero, 5.50f, 135, 1, false, 3.75f, 10018);
		// In time attack the chester wave fast-forwards to 2198 and the section transition starts
		// at 2198. Otherwise the values are 2196 and 2197.
		if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
		{
			WaveChester(2100.25f, 2198, 2, 3, 3.25f, 90, false, 10018);
			WaveTransitionUpperLevel(2198);
		}
		else
		{
			WaveChester(2100.25f, 2196, 2, 3, 3.25f, 90, false, 10018);
			WaveTransitionUpperLevel(2197);
		}

		// Resuming at section B sets waveTime to 2197 and shows the second background at once,
		// because the earlier waves are purged before they can run.
		if(GameInfo.checkpointID == CheckPointID.ElevatorSectionB)
		{
			waveTime = 2197;
			BGSectionOne.SetActive(false);
			BGSectionTwo.SetActive(true);
		}

		// 3 * 3 + 3 = 12 matches four bubbles of 3 fodders.
		SetClusterHits(10019, 3 * 3 + 3);
		WaveBubbleFodders(2200, -1, 3, new Vector2(4.5f, 1.35f), 0, 10, 10019);
		WaveBubbleFodders(2200.1f, -1, 3, new Vector2(4.5f, -1.35f), 0, 10, 10019);
		WaveBubbleFodders(2200.2f, -1, 3, new Vector2(7.5f, 1.35f), 0, 10, 10019);
		WaveBubbleFodders(2200.3f, 2299.5f, 3, new Vector2(7.5f, -1.35f), 0, 10, 10019);
		// 4 * 5 = 20 matches four bubbles of 5 swoopers.
		SetClusterHits(10020, 4 * 5);
		WaveBubbleSwoopersPos(2300.1f, -1, 5, new Vector2(-4.5f, 1.35f), 5, 10020);
		WaveBubbleSwoopersPos(2300.2f, -1, 5, new Vector2(-4.5f, -1.35f), 5, 10020);
		WaveBubbleSwoopersPos(2300.3f, -1, 5, new Vector2(-7.5f, 1.35f), 5, 10020);
		// The last bubble fast-forwards to 3099.5, past the long span up to the next wave at 3100.
		WaveBubbleSwoopersPos(2300.4f, 3099.5f, 5, new Vector2(-7.5f, -1.35f), 5, 10020);

		WaveNudgeCam(3100, 0, 0.75f);
		WaveMedusa(3100, 3200, new Vector2(6, 0), 3, 3, 10021);
		WaveNudgeCam(3200, 0, 0);
		WaveMedusa(3200, 3207, new Vector2(-6, 0), 3, 1, 10022);
		WaveFodderBox(3207, 3299.5f, Vector2.zero, 5, 5, new Vector2(1.0f, 1.0f), 5.5f, 0, 0, 6.5f, 10023);

		WaveNudgeCam(3300, 0, 0.75f);
		WaveMedusaLob(3300, 3303, new Vector2(-7.5f, 0), 5, 3, 1.0f, 10024);
		WaveMedusaLob(3303, 3306, new Vector2(7.5f, 0), 5, 3, 1.0f, 10025);
		WaveNudgeCam(3306, 0, 0);

		WaveFodderBox(3306, 3307.5f, Vector2.zero, 3, 3, new Vector2(0.85f, 0.85f), 5.5f, 45, 45, 3.5f, 10026);
		WaveFodderBox(3307.5f, 3349.5f, Vector2.zero, 3, 3, new Vector2(0.85f, 0.85f), 5.5f, 135, 135, 3.5f, 10027);

		WaveBubbleCopters(3350, -1, 5, new Vector2(6, 0), 0.5f, 1.5f, 10028);
		WaveChesterBubble(3350, 3399.5f, 3, 0, new Vector2(-6, 0), false, -1);

		WaveBubbleCopters(3400, -1, 3, new Vector2(-6, -0.5f), 3, 4, 10029);
		WaveBubbleCopters(3400, -1, 3, new Vector2(6, 2.5f), 1, 4, 10030);
		WaveBubbleFodders(3400, -1, 3, new Vector2(-6, 2.5f), 0, 3, 10029);
		WaveBubbleFodders(3400, 3499.5f, 3, new Vector2(6, -0.5f), 0, 3, 10030);

		WaveNudgeCam(3500, 0, 0.75f);
		// 3 * 3 = 9 matches 3 medusas, 3 swoopers and 3 medusas under 10031.
		SetClusterHits(10031, 3 * 3);
		WaveMedusa(3500, 3501.5f, new Vector2(6, 0), 3, 1, 10031);
		WaveSwooper(3501.5f, 3503f, 3, DodgeSpots[0], true, 90, 0.4f, 1, 10031);
		WaveMedusa(3503f, 3510, new Vector2(-6, 0), 3, 1, 10031);
		WaveNudgeCam(3510, 0, 0);

		// 1 * 3 + 2 * 3 = 9 matches one medusa group of 3 and two swooper lines of 3.
		SetClusterHits(10032, 1 * 3 + 2 * 3);
		WaveMedusa(3510, 3511, new Vector2(6, 0), 3, 1, 10032);
		WaveSwooperLine(3511, 3512, 3, new Vector2(-1.8f, 1), 4f, 90, false, 90, false, 10032);
		WaveSwooperLine(3512.5f, 4999.5f, 3, new Vector2(1.8f, 1), 4f, 90, false, 90, false, 10032);

		// The three medusa circles of 4 give 12 of the 17 hits; the chester circle also uses
		// 10033.
		SetClusterHits(10033, 17);
		WaveMedusaCircle(5000, -1, 4, 5.5f, 0, 90, 3, 5, 10033);
		WaveMedusaCircle(5000, -1, 4, 6.5f, -2.5f, 90, 3, 5, 10033);
		WaveMedusaCircle(5000, 5005, 4, 7.5f, 2.5f, 90, 3, 5, 10033);
		WaveChesterCircle(5005, 5049.5f, 3, 1, 3.5f, 10033);
		// Resuming at ElevatorPart2 sets waveTime to 5047, 3 units before the checkpoint wave at
		// 5050, and switches to the second background.
		if (GameInfo.checkpointID == CheckPointID.ElevatorPart2)
		{
			waveTime = 5047;
			BGSectionOne.SetActive(false);
			BGSectionTwo.SetActive(true);
		}
		WaveCheckpoint(5050, CheckPointID.ElevatorPart2, true);

		WaveBubbleSwoopers(5050, -1, 5, 5.5f, 90, 3, -0.5f, 10034);
		WaveBubbleSwoopers(5050, -1, 5, 5.5f, 270, 3.5f, -0.5f, 10034);
		WaveBubbleCoptersRotate(5050, -1, 5, 5.5f, 180, 1, 3,-0.5f, 10034);
		WaveBubbleCoptersRotate(5050, 5099.5f, 5, 5.5f, 0, 2.5f, 3, -0.5f, 10034);

		WaveBubbleSwoopers(5100, -1, 3, new Vector2(4.5f, 1.5f), 5, 0, 10035);
		WaveBubbleFodders(5100, -1, 3, new Vector2(4.5f, -1.5f), 0, 3, 10035);
		WaveBubbleCopters(5100, -1, 3, new Vector2(7.25f, 0), 1, 3, 10035);
		WaveBubbleSwoopers(5100, -1, 3, new Vector2(-4.5f, -1.5f), 5 + 1, 0, 10036);
		WaveBubbleFodders(5100, -1, 3, new Vector2(-4.5f, 1.5f), 0, 1 + 3, 10036);
		// The last call of this mixed group fast-forwards to 8006.5, so clearing it skips to the
		// fodder circles at 8007.
		WaveBubbleCopters(5100, 8006.5f, 3, new Vector2(-7.25f, 0), 2, 3, 10036);

		WaveFodderCircle(8007, -1, 12, 4.5f + 0.25f, 0, 10037);
		WaveFodderCircle(8007, -1, 12, 4.5f + (0.25f + 0.5f), 15, 10037);
		WaveFodderCircle(8007, -1, 12, 4.5f + (0.25f + 1), 0, 10037);
		WaveMedusaLob(8007, -1, new Vector2(-(6.5f + 1.5f), 0), 5, 3, 1, 10037);
		WaveMedusaLob(8007, 8199.5f, new Vector2(6.5f + 1.5f, 0), 5, 3.5f, 1, 10037);

		WyrmWave(8200, 8499.5f, 10, 45, true, 10038);

		SetClusterHits(10039, 20);
		WyrmWave(8500, -1, 10, 135, true, 10039);
		WaveMedusaLob(8501, 8505, new Vector2(6, 1.5f), 5, 1, 3, 10039);
		WaveChesterCircle(8505, 8515, 3, 2, 5.5f, 10039);

		SetClusterHits(10040, 35);
		WyrmWave(8515, -1, 10, 307.5f, true, 10040);
		WyrmWave(8515, -1, 10, 322.5f, false, 10040);
		WaveSwooperCross(8517, 8600, 5, new Vector2(0, 1.25f), 5, 45, false, 10040);
		WaveChesterCircle(8600, 8699.5f, 3, 3, 5.5f, 10040);

		SetClusterHits(10042, 30);
		WyrmWave(8700f, -1, 10, 210, false, 10042);
		WyrmWave(8700f, -1, 10, 225, true, 10042);
		WyrmWave(8700f, -1, 10, 240, false, 10042);
		// Each waving bubble has its own ID (10043 to 10046) and is released 2.5 units after the
		// previous one.
		WaveBubbleFoddersWaving(8702.5f, 8705, 5, new Vector2(9, 0), 180, 5, 1, 10043);
		WaveBubbleFoddersWaving(8705, 8707.5f, 5, new Vector2(-9, 5), 0, 5, 1, 10044);
		WaveBubbleFoddersWaving(8707.5f, 8710f, 5, new Vector2(9, -3.5f), 180, 5, 1, 10045);
		WaveBubbleFoddersWaving(8710, 8799.5f, 5, new Vector2(-9, 0), 0, 5, 1.5f, 10046);

		SetClusterHits(10049, 40);
		WyrmWave(8800, -1, 9, 22.5f, false, 10049);
		WyrmWave(8800, -1, 9, 37.5f, true, 10049);
		WyrmWave(8800, -1, 9, 52.5f, false, 10049);
		WyrmWave(8800, 8999f, 9, 67.5f, false, 10049);

		SetClusterHits(10050, 50);
		// The final wave uses start 9000 and fast-forward 9010 under ID 10050.
		WaveFinal(9000, 9010, 10050);
	}

	/// <summary>
	/// The remix timeline passes no cluster IDs, so every group uses the default of -1. In
	/// hardcore, fodderNum is 6 instead of 1 and is handed to the chester waves as their cdIndex
	/// argument.
	/// </summary>
	private void PrepRemixStage()
    {
		int fodderNum = 1;
		if(GameInfo.gameplaymode == GamePlayMode.Hardcore)
        {
			fodderNum = 6;
		}
		WaveStartTimer(1);
		// Four fodder bursts of 3, 4, 5 and 6 fast-forward to 200, 400, 600 and 2000, so clearing
		// each one jumps straight to the next.
		WaveFirst(1f, 200, 3);
		WaveFirst(200f, 400, 4);
		WaveFirst(400f, 600, 5);
		WaveFirst(600f, 2000, 6);

		WaveSecond(2000, 2099.9f, 3, 0);
		WaveSecond(2100, 2199.9f, 3, 45);

		WaveSun(2200, 2299, 3);

		WaveChester(2300, 2399, fodderNum, 0, 5.5f, 0);

		WaveNudgeCam(2400, 0, 0.75f);
		WaveSwooper(2400, 2499, 3, DodgeSpots[1], false, 1);
		WaveSwooper(2500, 2501.49f, 3, DodgeSpots[0], true, 1);
		WaveSwooper(2501.5f, 2599, 3, DodgeSpots[1], false, 1);
		// The nudge reset is scheduled at 2559, inside the span of the last swooper wave.
		WaveNudgeReset(2559);

		WaveSwooperLine(2600, 2699, 3, new Vector2(0, 0.5f), 4.5f, 180, false, 1);

		WaveSwooperCross(2700, 2799, 3, new Vector2(0, 1.25f), 5, 45, false);
		WaveSwooperLine(2800, -1, 5, new Vector2(0, 0.25f), 4.5f, 180, false, 1);
		WaveSwooperLine(2800.1f, 2899, 5, new Vector2(0, 1.25f), 4.5f, 0, false, 1);

		WaveChester(2900, 2999, fodderNum, 1, 5.5f, 180);

		WaveFodderSwoopCross(3000, 3099.9f);

        WaveNudgeCam(3100, 0, 0.75f);
        WaveMedusa(3100, 3200, new Vector2(6f, 0), 3, 3);
        WaveNudgeCam(3200, 0, 0);
        WaveMedusa(3200, 3207, new Vector2(-6f, 0), 3, 1);
        WaveFodderBox(3207, -1, Vector2.zero, 3, 3, new Vector2(1.0f, 1.0f), 5.5f, 45, 45, 6.5f);
        WaveFodderBox(3207, -1, Vector2.zero, 3, 3, new Vector2(1.0f, 1.0f), 5.5f, 0, 0, 3.5f);
        WaveFodderBox(3207, 3299.5f, Vector2.zero, 3, 3, new Vector2(1.0f, 1.0f), 5.5f, -45, -45, 5f);

        WaveNudgeCam(3300, 0, 0.75f);
        WaveMedusa(3300, -1, new Vector2(6f, 0), 1, 3);
		WaveMedusa(3300.5f, -1, new Vector2(-6f, 0), 1, 3);
		WaveMedusa(3301f, -1, new Vector2(5f, 0), 1, 3);
		WaveMedusa(3301.5f, -1, new Vector2(-5f, 0), 1, 3);
		WaveMedusa(3302, -1, new Vector2(4f, 0), 1, 3);
		WaveMedusa(3302.5f, -1, new Vector2(-4f, 0), 1, 3);
		WaveNudgeCam(3306, 0, 0);

        WaveFodderBox(3306, -1, Vector2.zero, 3, 3, new Vector2(0.85f, 0.85f), 5.5f, 45, 45, 3.5f);
        WaveFodderBox(3307.5f, 3499.5f, Vector2.zero, 3, 3, new Vector2(0.85f, 0.85f), 5.5f, 135, 135, 3.5f);

        WaveNudgeCam(3500, 0, 0.75f);
        WaveMedusa(3500, 3501.5f, new Vector2(6f, 0), 3, 1);
        WaveSwooper(3501.5f, 3503f, 3, DodgeSpots[0], true, 90, 0.4f);
        WaveMedusa(3503f, 3510, new Vector2(-6f, 0), 3, 1);
        WaveNudgeCam(3510, 0, 0);

        WaveMedusa(3510, 3511, new Vector2(6f, 0), 3, 1);
        WaveSwooperLine(3511, 3512, 3, new Vector2(-1.8f, 1), 4f, 90, false, 90, false);
		// Same time-attack split as the classic schedule: the last line fast-forwards to 4998 and
		// the transition starts at 4998, against 4996 and 4997 otherwise.
		if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
		{
			WaveSwooperLine(3512.5f, 4998, 3, new Vector2(1.8f, 1), 4f, 90, false, 90, false);
			WaveTransitionUpperLevel(4998);
		}
		else
		{
			WaveSwooperLine(3512.5f, 4996, 3, new Vector2(1.8f, 1), 4f, 90, false, 90, false);
			WaveTransitionUpperLevel(4997);
		}

		// Resuming at section B starts from 4997 with the second background showing.
		if (GameInfo.checkpointID == CheckPointID.ElevatorSectionB)
		{
			waveTime = 4997;
			BGSectionOne.SetActive(false);
			BGSectionTwo.SetActive(true);
		}

        WaveMedusaCircle(5000, -1, 4, 5.5f, 0, 90, 3, 6);
        WaveMedusaCircle(5001.5f, -1, 4, 6.5f, 45, 90, 3, 6);
        WaveMedusaCircle(5003, -1, 4, 7.5f, 90, 90, 3, 6);

        // The chester circle fast-forwards to 8006.5, skipping to the fodder circle and medusas at
        // 8007.
        WaveChesterCircle(5007, 8006.5f, fodderNum, 2, 5.5f);
		WaveFodderCircle(8007, -1, 16, 4.5f + 0f, 0);
		WaveMedusa(8008, -1, new Vector2(6f, 0), 1, 3);
		WaveMedusa(8008.5f, -1, new Vector2(-6f, 0), 1, 3);
		WaveMedusa(8009, -1, new Vector2(5f, 0), 1, 3);
		WaveMedusa(8009.5f, -1, new Vector2(-5f, 0), 1, 3);
		WaveMedusa(8010, -1, new Vector2(4f, 0), 1, 3);
		WaveMedusa(8010.5f, 8199.5f, new Vector2(-4f, 0), 1, 3);

		WyrmWave(8200, 8499.5f, 10, 45, true);

		WyrmWave(8500, -1, 10, 135, true);
		WaveMedusa(8501, -1, new Vector2(6f, 0), 1, 3);
		WaveMedusa(8502, -1, new Vector2(-6f, 0), 1, 3);
		WaveMedusa(8503, -1, new Vector2(7.5f, 0), 1, 3);
		WaveMedusa(8504, -1, new Vector2(-7.5f, 0), 1, 3);
		WaveChesterCircle(8505, 8515, fodderNum, 3, 5.5f);

		WyrmWave(8515, -1, 10, 307.5f + 2.5f, true);
		WyrmWave(8515, -1, 10, 322.5f + 2.5f, false);
		WaveSwooperCross(8517, 8600, 5, new Vector2(0, 1.25f), 5, 45, false);

		WyrmWave(8600, -1, 10, 105, false);
		WyrmWave(8600, -1, 10, 90, true);
		WyrmWave(8600, -1, 10, 75, false);
		// Seven fodder bursts growing from 3 to 9 are released every 2 units. The last has no
		// fast-forward target, so it ends the remix list.
		WaveFirst(8602, 8604, 3);
		WaveFirst(8604, 8606, 4);
		WaveFirst(8606, 8608, 5);
		WaveFirst(8608, 8610, 6);
		WaveFirst(8610, 8612, 7);
		WaveFirst(8612, 8614, 8);
		WaveFirst(8614, -1, 9);
	}

	/// <summary>
	/// Empty virtual hooks here; a derived manager can override them.
	/// </summary>
	public virtual void SignalChainarang()
    {
    
    }

	public virtual void SignalChainBullet()
    {

    }

    /// <summary>
    /// When waveTime is above zero, removes every wave whose GetTime() is below it. A List cannot
    /// be changed inside foreach, so each pass removes one wave, breaks and starts the scan again
    /// until a pass removes nothing. For example, with waveTime 1097, the start-timer wave at 1 and
    /// everything up to the chester at 1000 are removed, and the checkpoint at 1100 stays.
    /// </summary>
    void PurgeSkip()
	{
		if(waveTime > 0)
		{
			bool restart = true;
			while(restart)
			{
				restart = false;
				foreach(EnemyWave wave in waves)
				{
					if(wave.GetTime() < waveTime)
					{
						waves.Remove(wave);
						restart = true;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// While paused nothing advances, including waves, offsets, wind fades and both transition
	/// countdowns.
	/// </summary>
	public override void Update()
	{
		if (manager.IsPause)
		{
			return;
		}

		// The chain sound pitch follows the manager time factor, Unity's time scale and the
		// elevator speed, so slowing the game lowers the chain sound too.
		srcChain.pitch = manager.GetTimeFactor() * Time.timeScale * ElevatorSpeedFactor;
		GameInfo.gamemaster.music.AdjustAmbiencePitch(manager.GetTimeFactor() * Time.timeScale);

		// Spawning is processed before the scroll offsets move on this frame.
		CheckEnemySpawn();
		UpdateLommelykt();

		// The offsets move by fixed amounts per frame, scaled by time factor and speed, not by
		// deltaTime. At factor 1 and speed 1, a chain offset of -3.25 becomes -3.5 and wraps to
		// -0.14.
		if (manager.GetTimeFactor() > 0)
		{
			ChainOffsetY -= 0.25f * manager.GetTimeFactor() * ElevatorSpeedFactor;
			if (ChainOffsetY <= -3.36f)
			{
				ChainOffsetY += 3.36f;
			}
			BackgroundOffsetY += 0.3f * manager.GetTimeFactor() * ElevatorSpeedFactor;
			if (BackgroundOffsetY >= 7.2f)
			{
				BackgroundOffsetY -= 7.2f;
			}
		}

		float prevWindVol = windVol;
		// NumExtensions.Step moves windVol toward its target. Comparing with the previous value
		// means the AudioSource is written only while a fade is in progress.
		NumExtensions.Step(ref windVol, windVolStep, windTargetVol);
		if (windVol != prevWindVol)
		{
			srcWind.volume = windVol;
		}

		float prevWindPitch = windPitch;
		NumExtensions.Step(ref windPitch, windPitchStep, windTargetPitch);
		if (windPitch != prevWindPitch)
		{
			srcWind.pitch = windPitch;
		}

		// During the boss transition fadeFactor climbs 0.015 per frame, about 67 frames from 0 to
		// 1, and the chain volume falls from 0.15 to 0 in step. After 5 seconds of Time.deltaTime
		// the boss scene is loaded.
		if (transitionToBoss)
		{
			fadeFactor = NumExtensions.StepTowards(fadeFactor, 0.015f, 1);
			renderFade.color = new Color(0, 0, 0, fadeFactor);
			srcChain.volume = 0.15f - 0.15f * fadeFactor;
			transitionStageDelay -= Time.deltaTime;
			if (transitionStageDelay <= 0)
			{
				SceneManager.LoadScene("LevelBossVario", LoadSceneMode.Single);
			}
		}
		else if (transitionBossDelay > 0)
		{
			float prevDelay = transitionBossDelay;
			transitionBossDelay -= manager.deltatime;
			// The animation plays only on the frame the delay crosses 1.75, so it fires once, 1.25
			// units after EndLevel sets the delay to 3.
			if (prevDelay > 1.75f && transitionBossDelay <= 1.75f)
			{
				P1.SetAnim("lookUp");
			}
			if (transitionBossDelay <= 0)
			{
				TransitionToBoss();
			}
		}

		// Bullets and the base update run last, after waves and offsets are handled for this
		// frame.
		UpdateBulletPool();
		base.Update();
	}

	/// <summary>
	/// Runs once when CheckEnemySpawn finds no waves and no enemies. ClearScreen receives EndLevel
	/// as its callback, so the elevator and boss countdown start only when the manager calls it
	/// back.
	/// </summary>
	public override void OnLevelComplete()
	{
		cutscene.StartCutscene();
		manager.ClearScreen(EndLevel, false);
		master.music.StopMusic(true);
		base.OnLevelComplete();
	}

	/// <summary>
	/// The elevator on the player's side goes up: a dodge spot with x below 0 picks elevatorL, and
	/// x at 0 or above picks elevatorR. The 3-unit delay then drives the look-up animation and the
	/// boss transition in Update.
	/// </summary>
	void EndLevel()
	{
		cutscene.EndLevel2();
		if (P1.DodgeSpotCurrent.transform.position.x < 0)
		{
			elevatorL.GoingUp = true;
		}
		else
		{
			elevatorR.GoingUp = true;
		}
		transitionBossDelay = 3;
	}

	void TransitionToBoss()
	{
		// The guard keeps repeated calls from restarting the 5-second countdown once the fade has
		// begun.
		if (!transitionToBoss)
		{
			transitionToBoss = true;
			transitionStageDelay = 5;
		}
	}

	/// <summary>
	/// obtainDelay counts down even when spawning is stopped, so it has expired by the time a
	/// fast-forward check needs it. waveTime advances by Time.deltaTime scaled by the manager's
	/// time factor, so a factor of 0 freezes the schedule.
	/// </summary>
	protected override void CheckEnemySpawn()
	{
		obtainDelay -= manager.deltatime;
		if (LevelComplete || manager.DEBUGNoSpawn)
		{
			return;
		}

		waveTime += Time.deltaTime * manager.GetTimeFactor();

		if (waves.Count > 0)
		{
			// Every pending wave is checked each frame in insertion order. A completed wave is
			// removed and the method returns at once, so at most one wave completes per frame and
			// the enumerator is not used after the list changes.
			foreach (EnemyWave wave in waves)
			{
				EnemyWaveType waveType = wave.CheckSpawn(waveTime);
				if (waveType == EnemyWaveType.WaveComplete)
				{
					// Only positive fast-forward times start a wait, so -1 or 0 completes a wave
					// without jumping.
					if (wave.fastforwardTime > 0)
					{
						waitForFastforward = true;
						fastforwardTime = wave.fastforwardTime;
					}
					waves.Remove(wave);
					return;
				}

				// Calls CheckSpawn again while it reports Action, so every action due at this
				// waveTime runs in the same frame.
				while (waveType == EnemyWaveType.Action)
				{
					waveType = wave.CheckSpawn(waveTime);
				}

				// While waiting, any wave reporting something other than None cancels the jump.
				// Otherwise the jump happens once no Enemy or PlatePiece tagged objects remain and
				// obtainDelay has run out. The tag searches scan the scene on every frame of the
				// wait.
				if (waitForFastforward)
				{
					if (waveType != EnemyWaveType.None)
					{
						waitForFastforward = false;
					}
					else
					{
						int enemyCount = GameObject.FindGameObjectsWithTag("Enemy").Length;
						int plateCount = GameObject.FindGameObjectsWithTag("PlatePiece").Length;
						if (enemyCount <= 0 && plateCount <= 0 && obtainDelay <= 0)
						{
							waitForFastforward = false;
							FastForward(fastforwardTime);
						}
					}
				}
			}
		}
		else if (!manager.gameover && GameObject.FindGameObjectsWithTag("Enemy").Length == 0)
		{
			LevelComplete = true;
			manager.LevelComplete = true;
			OnLevelComplete();
		}
	}
	
	/// <summary>
	/// Every Wave* helper follows this pattern: a closure captures the arguments, is added as an
	/// action at offset 0 of a new wave, and AddWave finalizes and queues it. The spawn runs when
	/// the schedule reaches startTime, not when the helper is called.
	/// </summary>
	void WaveFirst(float startTime, float fastforwardTime = -1, int fodderNum = 3)
	{
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			CreateFodderAtLength(fodderNum, 4.5f); 
		};
		wave.AddAction (0, ac1);
		AddWave (wave, fastforwardTime);
	}

    /// <summary>
    /// Unlike WaveFirst, the ring keeps the given direction instead of turning the shared spawn
    /// angle.
    /// </summary>
    void WaveFodderGroup(float startTime, float fastforwardTime = -1, int fodderNum = 3, float spawnLength = 3.75f, float spawnDir = 0, float angleSpacing = 12.5f, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			CreateFodderGroup(fodderNum, spawnLength, spawnDir, angleSpacing, clusterID); 
		};
		wave.AddAction (0, ac1);
		AddWave (wave, fastforwardTime);
	}

    /// <summary>
    /// The checkpoint is set when play reaches startTime, and the wave has no fast-forward target.
    /// </summary>
    protected void WaveCheckpoint(float startTime, CheckPointID checkpoint, bool showMarker = true)
	{
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			SetCheckpoint(checkpoint, showMarker);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, -1);
	}

	/// <summary>
	/// Used only by the debug dance mode in Start.
	/// </summary>
	void WaveDance(float startTime)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateFodderDance();
		};
		wave.AddAction(0, ac1);
		AddWave(wave, -1);
	}

	/// <summary>
	/// Queues a full ring of fodders through CreateFodderCircle at the given radius and angle
	/// offset.
	/// </summary>
	void WaveFodderCircle(float startTime, float fastforwardTime = -1, int num = 16, float radius = 4.5f, float offsetDir = 0, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateFodderCircle(num, radius, offsetDir, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

	void WaveFodder(float startTime, float fastforwardTime = -1, int fodderNum = 3, float length = 4.5f)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateFodderAtLength(fodderNum, length);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// Four lines of fodders, 90 degrees apart and rotated by dirOffset. An offset of 45 gives
    /// directions 45, 135, 225 and 315.
    /// </summary>
    void WaveSecond(float startTime, float fastforwardTime = -1, int fodderNum = 3, float dirOffset = 0)
	{
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, new Vector2(0, 0), fodderNum, 0.85f, 4.5f, 0 + dirOffset, 3.5f); 
		};
		System.Action ac2 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, new Vector2(0, 0), fodderNum, 0.85f, 4.5f, 90 + dirOffset, 3.5f); 
		};
		System.Action ac3 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, new Vector2(0, 0), fodderNum, 0.85f, 4.5f, 180 + dirOffset, 3.5f); 
		};
		System.Action ac4 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, new Vector2(0, 0), fodderNum, 0.85f, 4.5f, 270 + dirOffset, 3.5f); 
		};
		wave.AddAction (0, ac1);
		wave.AddAction (0, ac2);
		wave.AddAction (0, ac3);
		wave.AddAction (0, ac4);
		AddWave (wave, fastforwardTime);
	}

    /// <summary>
    /// Three parallel lines in each of the four directions. The 0 and 180 directions shift the
    /// center to y 0.5, 1.35 and -0.35, and the 90 and 270 directions shift x by 0 and ±0.85. Each
    /// direction gets its own ID, clusterID through clusterID + 3.
    /// </summary>
    void WaveSecondTripple(float startTime, float fastforwardTime = -1, int fodderNum = 3, float dirOffset = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        System.Action ac1 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, 0 + 0.5f), fodderNum, 0.85f, 4.5f, 0 + dirOffset, 3.5f, false, 0, clusterID);
        };
        System.Action ac2 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, 1.25f + 0.1f), fodderNum, 0.85f, 4.5f, 0 + dirOffset, 3.5f, false, 0, clusterID);
        };
        System.Action ac3 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, -0.25f - 0.1f), fodderNum, 0.85f, 4.5f, 0 + dirOffset, 3.5f, false, 0, clusterID);
        };
        System.Action ac4 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, 0f), fodderNum, 0.85f, 4.5f, 90 + dirOffset, 3.5f, false, 0, clusterID + 1);
        };
        System.Action ac5 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0.85f, 0 + 0f), fodderNum, 0.85f, 4.5f, 90 + dirOffset, 3.5f, false, 0, clusterID + 1);
        };
        System.Action ac6 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(-0.85f, 0f), fodderNum, 0.85f, 4.5f, 90 + dirOffset, 3.5f, false, 0, clusterID + 1);
        };
        System.Action ac7 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, 0 + 0.5f), fodderNum, 0.85f, 4.5f, 180 + dirOffset, 3.5f, false, 0, clusterID + 2);
        };
        System.Action ac8 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, 1.25f + 0.1f), fodderNum, 0.85f, 4.5f, 180 + dirOffset, 3.5f, false, 0, clusterID + 2);
        };
        System.Action ac9 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, -0.25f - 0.1f), fodderNum, 0.85f, 4.5f, 180 + dirOffset, 3.5f, false, 0, clusterID + 2);
        };
        System.Action ac10 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0.85f, 0f), fodderNum, 0.85f, 4.5f, 270 + dirOffset, 3.5f, false, 0, clusterID + 3);
        };
        System.Action ac11 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(0, 0f), fodderNum, 0.85f, 4.5f, 270 + dirOffset, 3.5f, false, 0, clusterID + 3);
        };
        System.Action ac12 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, new Vector2(-0.85f, 0f), fodderNum, 0.85f, 4.5f, 270 + dirOffset, 3.5f, false, 0, clusterID + 3);
        };
        wave.AddAction(0, ac1);
        wave.AddAction(0, ac2);
        wave.AddAction(0, ac3);
        wave.AddAction(0, ac4);
        wave.AddAction(0, ac5);
        wave.AddAction(0, ac6);
        wave.AddAction(0, ac7);
        wave.AddAction(0, ac8);
        wave.AddAction(0, ac9);
        wave.AddAction(0, ac10);
        wave.AddAction(0, ac11);
        wave.AddAction(0, ac12);
        AddWave(wave, fastforwardTime);
    }

    void WaveBubbleFodders(float startTime, float fastforwardTime, int fodderNum, Vector2 pos, float clusterRotateSpeed = 0, float attackDelay = 3, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateBubbleFodders(PreFodderFreeLV1, pos, fodderNum, clusterRotateSpeed, attackDelay, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// Three actions share one wave: the wyrm shield at offset 0, then circles of 10 fodders at
    /// radius 6.5 at 0.5 and at radius 7.5 at 0.75. The offsets 500 and 600 equal 140 and 240
    /// modulo 360.
    /// </summary>
    void WaveFinal(float startTime, float fastforwardTime, int clusterID)
    {
        EnemyWave wave = new EnemyWave(startTime);
        System.Action ac1 = () =>
        {
            CreateWyrmShield(clusterID);
        };
        wave.AddAction(0, ac1);

        System.Action ac2 = () =>
        {
            CreateFodderCircle(10, 4.5f + 2, 500, clusterID);
        };
        wave.AddAction(0.5f, ac2);

        System.Action ac3 = () =>
        {
            CreateFodderCircle(10, 4.5f + 3, 600, clusterID);
        };
        wave.AddAction(0.75f, ac3);

        AddWave(wave, fastforwardTime);
    }

    /// <summary>
    /// Copter bubbles use the manager's medusa prefab; the creator staggers their shots by
    /// shootInterval.
    /// </summary>
    void WaveBubbleCopters(float startTime, float fastforwardTime, int fodderNum, Vector2 pos, float shootDelay, float shootInterval, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateBubbleCopters(manager.Pre_Medusa, pos, fodderNum, shootDelay, shootInterval, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// Same as WaveBubbleCopters, but the bubble is placed by length and direction and rotates at
    /// rotateSpeed.
    /// </summary>
    void WaveBubbleCoptersRotate(float startTime, float fastforwardTime, int fodderNum, float length, float direction, float shootDelay, float shootInterval, float rotateSpeed, int clusterID)
    {
        EnemyWave wave = new EnemyWave(startTime);
        System.Action ac1 = () =>
        {
            CreateBubbleCoptersRotate(manager.Pre_Medusa, length, direction, fodderNum, shootDelay, shootInterval, rotateSpeed, clusterID);
        };
        wave.AddAction(0, ac1);
        AddWave(wave, fastforwardTime);
    }

    /// <summary>
    /// This overload places the bubble at a point; the next one places it by length and direction
    /// from the origin.
    /// </summary>
    void WaveBubbleSwoopers(float startTime, float fastforwardTime, int num, Vector2 pos, float attackDelay, float rotateSpeed = 0, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateBubbleSwoopers(manager.Pre_Swooper, pos, num, attackDelay, rotateSpeed, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

    void WaveBubbleSwoopers(float startTime, float fastforwardTime, int num, float length, float direction, float attackDelay, float rotateSpeed = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        System.Action ac1 = () =>
        {
            CreateBubbleSwoopers(manager.Pre_Swooper, length, direction, num, attackDelay, rotateSpeed, clusterID);
        };
        wave.AddAction(0, ac1);
        AddWave(wave, fastforwardTime);
    }

    void WaveBubbleSwoopersPos(float startTime, float fastforwardTime, int num, Vector2 pos, float attackDelay, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        System.Action ac1 = () =>
        {
            CreateBubbleSwoopersPos(manager.Pre_Swooper, pos, num, attackDelay, clusterID);
        };
        wave.AddAction(0, ac1);
        AddWave(wave, fastforwardTime);
    }

    /// <summary>
    /// Two fodder lines at 0 and 180 degrees and two swooper lines at 90 and 270 degrees all start
    /// from (0, 0.5). The swooper lines get attack delay 90 + 120 = 210.
    /// </summary>
    void WaveFodderSwoopCross(float startTime, float fastforwardTime = -1, float dirOffset = 0)
    {
        EnemyWave wave = new EnemyWave(startTime);
        Vector2 pos = new Vector2(0, 0.5f);
        System.Action ac1 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, pos, 3, 1f, 3.75f, 0 + dirOffset, 3.5f);
        };
        System.Action ac2 = () =>
        {
            CreateEnemyLine(PreFodderFreeLV1, pos, 3, 1f, 3.75f, 180 + dirOffset, 3.5f);
        };
        wave.AddAction(0, ac1);
        wave.AddAction(0, ac2);

        System.Action ac3 = () =>
        {
            SpawnSwooperLine(3, pos, 3.75f, 90, false, 90 + 120);
        };
        System.Action ac4 = () =>
        {
            SpawnSwooperLine(3, pos, 3.75f, 270, false, 90 + 120);
        };
        wave.AddAction(0, ac3);
        wave.AddAction(0, ac4);
        AddWave(wave, fastforwardTime);
    }

    void WaveSwooperBox(float startTime, float fastforwardTime, Vector2 centerPos, int columns, int rows, float spacing, float spawnLength, float spawnDirection, float attackDelay, bool reverse, int clusterID)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateSwooperBox(centerPos, columns, rows, spacing, spawnLength, spawnDirection, attackDelay,reverse, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// The shoot interval passed on is fixed at 5.
    /// </summary>
    void WaveMedusa(float startTime, float fastforwardTime, Vector2 pos, int num, float shootDelay = 3, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateMedusa(pos, num, shootDelay, 5, clusterID);
		};

		wave.AddAction(0f, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// The nudge and the reset run when play reaches the given time, so they bracket the waves
	/// scheduled between them.
	/// </summary>
	void WaveNudgeCam(float startTime, float x, float y)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			SetFocusNudge(x, y);
		};
		wave.AddAction(0f, ac1);

		AddWave(wave, -1);
	}

	void WaveNudgeReset(float startTime)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			ResetFocusNudge();
		};
		wave.AddAction(0f, ac1);

		AddWave(wave, -1);
	}

    void WaveMedusaCircle(float startTime, float fastforwardTime, int num, float length, float angleBase, float angleInterval, float shootDelay = 3, float shootInterval = 5, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);

        System.Action ac1 = () =>
        {
            CreateMedusaCircle(num, length, angleBase, angleInterval, shootDelay, shootInterval, clusterID);
        };

        wave.AddAction(0f, ac1);
        AddWave(wave, fastforwardTime);
    }

    /// <summary>
    /// Queues one wyrm through CreateWyrm with the given length, angle and warning flag, passing
    /// -10000 as its fourth argument.
    /// </summary>
    void WyrmWave(float startTime, float fastforwardTime, float length, float angle, bool warnPlayer, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateWyrm(length, angle, warnPlayer, -10000, clusterID);
		};

		wave.AddAction(0f, ac1);
		AddWave(wave, fastforwardTime);
	}

	void WaveWyrmRing(float startTime, float fastforwardTime, float rotation, bool playSFX)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateWyrmRing(rotation, playSFX);
		};

		wave.AddAction(0f, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// One circling wyrm at the origin, rotated by the given angle; playSFX decides whether it
	/// plays its sound.
	/// </summary>
	protected void CreateWyrmRing(float rotation, bool playSFX)
	{
		EnemyWyrm clone = Instantiate(PreWyrmCircle, new Vector3(0,0), Quaternion.identity);
		clone.SetCircleRotation(rotation);
		clone.InitWyrmCircle(manager, playSFX);
	}

	/// <summary>
	/// Three circling wyrms at 0, 120 and 240 degrees form one cluster. Only the first plays its
	/// sound, so the three spawns do not stack audio.
	/// </summary>
	protected void CreateWyrmShield(int clusterID)
	{
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("ClusterWyrmShield", manager, clusterID);

		EnemyWyrm[] wyrms = new EnemyWyrm[3];
		for (int i = 0; i < 3; i++)
		{
			EnemyWyrm clone = Instantiate(PreWyrmCircle, new Vector3(0, 0), Quaternion.identity);
			clone.SetCircleRotation(i * 120);
			clone.InitWyrmCircle(manager, i == 0);

			clone.InitEnemy(manager, cluster);
			wyrms[i] = clone;
		}
		cluster.FinalizeCluster();
	}

	/// <summary>
	/// Clones are created at (0, -100) and joined to the cluster before InitShield receives the
	/// radii, direction and delay. FinalizeCluster runs last.
	/// </summary>
	protected EnemyClusterShield CreateEnemyShield(EnemyBase PreEnemy, int number = 16, float radiusStart = 16, float radiusTarget = 5, bool reverse = false, int attackDelay = 10, bool isFodderShield = false, int clusterID = -1)
    {
		
		EnemyClusterShield cluster = Instantiate (PreClusterShield, Vector3.zero, Quaternion.identity);
		cluster.Init ("ClusterShield", manager, clusterID);

		for (int i = 0; i < number; i++) {
			EnemyBase clone = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
			clone.InitEnemy (manager, cluster);
		}
		cluster.InitShield (radiusStart, radiusTarget, reverse, attackDelay, isFodderShield);
		cluster.FinalizeCluster ();
		return cluster;
	}


	/// <summary>
	/// Queues a swooper ring around the dodge spot; delayIncrement staggers each swooper's attack.
	/// </summary>
	void WaveSwooper(float startTime, float fastforwardTime = -1, int swoopers = 3, GameObject dodgespot = null, bool reverse = false, float attackDelay = 90, float radius = 0.4f, float delayIncrement = 1f, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			SpawnSwoopers(swoopers, dodgespot, reverse, attackDelay, radius, delayIncrement, clusterID);
		};
		wave.AddAction (0, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// Queues swoopers that swing around the dodge spot, spaced evenly in phase.
	/// </summary>
	void WaveSwooperPendulum(float startTime, float fastforwardTime = -1, int swoopers = 3, GameObject dodgespot = null, bool reverse = false, float attackDelay = 90, float radius = 0.4f, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			SpawnSwooperPendulum(swoopers, dodgespot, reverse, attackDelay, radius, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// Queues a line of swoopers from origin along lineDirection.
	/// </summary>
	void WaveSwooperLine(float startTime, float fastforwardTime, int swoopers, Vector2 origin, float lineLength, float lineDirection, bool reverse, float attackDelay = 90, bool spawnStraight = false, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			SpawnSwooperLine(swoopers, origin, lineLength, lineDirection, reverse, attackDelay, spawnStraight, clusterID);
		};
		wave.AddAction (0, ac1);
		AddWave(wave, fastforwardTime);
	}

	void WaveSwooperRing(float startTime, float fastforwardTime, int num, Vector2 centerPos, float length, float direction, float swoopLength, float rotateSpeed, bool reverse, float attackDelay = 90, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			SpawnSwooperRing(num, centerPos, length, swoopLength, direction, rotateSpeed, reverse, attackDelay, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// Queues swoopers that sweep across the screen from a point spawnLength out along spawnDir.
	/// </summary>
	void WaveSwooperScan(float startTime, float fastforwardTime, int num, Vector2 centerPos, float spawnLength, float spawnDir, float moveSpeed, float attackDelay, bool reverse, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			SpawnSwooperScan(num, centerPos, spawnLength, spawnDir, moveSpeed, attackDelay, reverse, clusterID);
		};
		wave.AddAction (0, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// Queues a swooper conveyor; the creator staggers each swooper's swoop factor by 0.035.
	/// </summary>
	void WaveSwooperConveyor(float startTime, float fastforwardTime, int num, Vector2 centerPos, float spawnLength, float spawnDir, float swoopFactorStart, bool reverse, float radius = 1.5f, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			SpawnSwooperConveyor(num, centerPos, spawnLength, spawnDir, swoopFactorStart, reverse, radius, clusterID);
		};
		wave.AddAction (0, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// Queues swoopers circling centerPos that all share one attack delay.
	/// </summary>
	void WaveSwooperCircle(float startTime, float fastforwardTime, int num, Vector2 centerPos, float swoopLength, float direction, float rotateSpeed, bool reverse, float attackDelay = 90, bool sqrunge = true, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave (startTime);
		System.Action ac1 = () =>  
		{
			SpawnSwooperCircle(num, centerPos, swoopLength, direction, rotateSpeed, reverse, attackDelay, sqrunge, clusterID);
		};
		wave.AddAction (0, ac1);
		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// Spawns two lines at fixed directions 15 and 165 with attack delays 30 and 90; the
    /// lineDirection argument is not forwarded.
    /// </summary>
    protected void WaveSwooperCross(float startTime, float fastforwardTime, int swoopers, Vector2 origin, float lineLength, float lineDirection, bool reverse, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			SpawnSwooperLine(swoopers, origin, lineLength, 15, reverse, 30, false, clusterID);
		};
		System.Action ac2 = () =>
		{
			SpawnSwooperLine(swoopers, origin, lineLength, 165, reverse, 90, false, clusterID);
		};
		wave.AddAction(0, ac1);
		wave.AddAction(0, ac2);
		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// Six lines from (0, 0.5): three fanned 10 degrees apart around 0 and three around 180. Each
    /// uses attack delay 5 and rotation step 22.5.
    /// </summary>
    void WaveSun(float startTime, float fastforwardTime = -1, int fodderNum = 3, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave(startTime);
		Vector2 pos = new Vector2(0, 0.5f);
		System.Action ac1 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, pos, fodderNum, 0.85f, 4.5f, -10, 5, true, 22.5f, clusterID); 
		};
		System.Action ac2 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, pos, fodderNum, 0.85f, 4.5f, 0, 5, true, 22.5f, clusterID); 
		};
		System.Action ac3 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, pos, fodderNum, 0.85f, 4.5f, 10, 5, true, 22.5f, clusterID); 
		};
		System.Action ac4 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, pos, fodderNum, 0.85f, 4.5f, 180 - 10, 5, true, 22.5f, clusterID); 
		};
		System.Action ac5 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, pos, fodderNum, 0.85f, 4.5f, 180, 5, true, 22.5f, clusterID); 
		};
		System.Action ac6 = () =>  
		{
			CreateEnemyLine (PreFodderFreeLV1, pos, fodderNum, 0.85f, 4.5f, 180 + 10, 5, true, 22.5f, clusterID); 
		};
		wave.AddAction (0, ac1);
		wave.AddAction (0, ac2);
		wave.AddAction (0, ac3);
		wave.AddAction (0, ac4);
		wave.AddAction (0, ac5);
		wave.AddAction (0, ac6);
		AddWave (wave, fastforwardTime);
	}

	/// <summary>
	/// FinalizeWave receives the fast-forward time before the wave joins the list, and the list
	/// order is the order CheckEnemySpawn checks waves.
	/// </summary>
	void AddWave(EnemyWave wave, float fastforwardTime)
	{
		wave.FinalizeWave(fastforwardTime);
		waves.Add (wave);
	}

	/// <summary>
	/// Each call turns the shared fodderSpawnAngle by 90, so successive calls start a quarter turn
	/// apart. With the angle at 90, three fodders sit at 90, 102.5 and 115. dirMod flips before
	/// each use, so the first fodder gets false, then true, then false.
	/// </summary>
	protected EnemyCluster CreateFodderAtLength(int number = 3, float spawnLength = 3.75f, int clusterID = -1, float angleSpacing = 12.5f)
    {
		Vector2 center = new Vector2 (0, 0);
		fodderSpawnAngle = fodderSpawnAngle + 90;

		bool dirMod = true;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		// The counter gives each fodder cluster a distinct name; the clusterID argument is passed
		// separately.
		fodderClusterId += 1;
		cluster.Init("FodderCluster" + fodderClusterId.ToString(), manager, clusterID);

		PlaySpawnSFX ();

		for (int i = 0; i < number; i++) 
		{
			dirMod = !dirMod;
			float angle = fodderSpawnAngle + angleSpacing * i;

			Vector2 pos = center + Geom.ToVectorDeg(spawnLength, angle);
			EnemyFodder Clone = Instantiate (manager.Pre_Fodder, pos, Quaternion.identity);
			Clone.InitSpawn (manager, spawnLength, angle, dirMod);
			Clone.InitEnemy (manager, cluster);
		}
		return cluster;
	}

	/// <summary>
	/// Unlike CreateFodderGroup, dirMod is true for even indexes, so the first fodder gets true.
	/// </summary>
	protected EnemyCluster CreateFodderGang(int number, float spawnLength, float spawnDir, float angleSpacing, int clusterID)
    {
		Vector2 center = new Vector2(0, 0);

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("FodderGang", manager, clusterID);

		PlaySpawnSFX();

		for (int i = 0; i < number; i++)
		{
			float angle = spawnDir + angleSpacing * i;

			Vector2 pos = center + Geom.ToVectorDeg(spawnLength, angle);
			EnemyFodder Clone = Instantiate(manager.Pre_Fodder, pos, Quaternion.identity);
			Clone.InitSpawn(manager, spawnLength, angle, i % 2 == 0);
			Clone.InitEnemy(manager, cluster);
		}
		return cluster;
	}

	/// <summary>
	/// Uses the given direction and leaves fodderSpawnAngle alone, so it does not shift later
	/// CreateFodderAtLength rings.
	/// </summary>
	protected EnemyCluster CreateFodderGroup(int number = 3, float spawnLength = 3.75f, float spawnDirection = 0, float spacingAngle = 12.5f, int clusterID = -1)
	{
		Vector2 center = new Vector2(0, 0);
		bool dirMod = true;
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		fodderClusterId += 1;
		cluster.Init("FodderCluster" + fodderClusterId.ToString(), manager, clusterID);

		PlaySpawnSFX();

		for (int i = 0; i < number; i++)
		{
			dirMod = !dirMod;
			float angle = spawnDirection + spacingAngle * i;

			Vector2 pos = center + Geom.ToVectorDeg(spawnLength, angle);
			EnemyFodder Clone = Instantiate(manager.Pre_Fodder, pos, Quaternion.identity);
			Clone.InitSpawn(manager, spawnLength, angle, dirMod);
			Clone.InitEnemy(manager, cluster);
		}
		return cluster;
	}


	/// <summary>
	/// Same turning-angle ring as CreateFodderAtLength, with the level-2 fodder prefab and fixed
	/// 12.5 spacing; it returns nothing.
	/// </summary>
	protected void CreateFodderAtLengthLV2(int number = 3, float spawnLength = 3.75f, int clusterID = -1)
    {
		Vector2 center = new Vector2(0, 0);
		fodderSpawnAngle = fodderSpawnAngle + 90;

		bool dirMod = true;
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		fodderClusterId += 1;
		cluster.Init("FodderCluster" + fodderClusterId.ToString(), manager, clusterID);

		PlaySpawnSFX();

		for (int i = 0; i < number; i++) {
			dirMod = !dirMod;
			float angle = fodderSpawnAngle + 12.5f * i;

			Vector2 pos = center + Geom.ToVectorDeg(spawnLength, angle);
			EnemyFodder Clone = Instantiate (manager.PreFodderLV2, pos, Quaternion.identity);
			Clone.InitSpawn (manager, spawnLength, angle, dirMod);
			Clone.InitEnemy (manager, cluster);
		}
	}

    /// <summary>
    /// Clones are parked at (0, -100) and handed to the cluster through InitCluster, which gets
    /// spacing, length and direction. AttackDelay and center are set afterwards, the rotation only
    /// when doRot is set, and FinalizeCluster comes last.
    /// </summary>
    protected FodderClusterLine CreateEnemyLine(EnemyFodderFreeAttack PreEnemy, Vector2 pos, int num, float spacing, float length, float direction, float attackDelay = 3.5f, bool doRot = false, float rotIncrement = 0, int clusterID = -1)
	{
		FodderClusterLine cluster = Instantiate(PreClusterLine, pos, Quaternion.identity);
		cluster.Init("ClusterBox", manager, clusterID);

		PlaySpawnSFX();

		EnemyFodderFreeAttack[] fodders = new EnemyFodderFreeAttack[num];
		for (int c = 0; c < num; c++)
		{
			EnemyFodderFreeAttack clone = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
			clone.InitEnemy(manager, cluster);
			fodders[c] = clone;
		}
		cluster.InitCluster(fodders, spacing, length, direction);
		cluster.AttackDelay = attackDelay;
		cluster.SetCenterPos(pos);
		if(doRot)
        {
			cluster.SetRot(rotIncrement);
        }
		cluster.FinalizeCluster();
		return cluster;
	}

	/// <summary>
	/// Lays swoopers on a centered grid. With 3 columns and spacing 1, columnBase is -1, so offsets
	/// are -1, 0 and 1. Each swooper's attack delay is 2 more than the last in column-major order,
	/// so a 3 by 3 box starting at 90 ends at 106.
	/// </summary>
	void CreateSwooperBox(Vector2 centerPos, int columns, int rows, float spacing, float spawnLength, float spawnDirection, float attackDelay, bool reverse, int clusterID)
    {
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("ClusterSwooperBox", manager, clusterID);

		PlaySpawnSFX();

		float columnBase = -(((columns - 1) / 2f) * spacing);
		float rowBase = -(((rows - 1) / 2f) * spacing);
		for (int c = 0; c < columns; c++)
		{
			for (int r = 0; r < rows; r++)
			{
				float columnOffset = columnBase + c * spacing;
				float rowOffset = rowBase + r * spacing;

				Vector2 pos = new Vector2(columnOffset, rowOffset);

				EnemySwooper clone = Instantiate(manager.Pre_Swooper, new Vector3(0, -100), Quaternion.identity);
				clone.Init(null, 0, 0, attackDelay, reverse);
				clone.InitEnemy(manager, cluster);

				clone.PrepLine(centerPos + pos, spawnLength, spawnDirection, reverse, true);
				attackDelay += 2;
			}
		}
		cluster.FinalizeCluster();
	}

	/// <summary>
	/// All fodders join one bubble at pos; the bubble gets rotation speed and attack delay before
	/// FinalizeCluster, and a level only when bubbleLv is above 0.
	/// </summary>
	protected ClusterBubble CreateBubbleFodders(EnemyFodderFreeAttack PreEnemy, Vector2 pos, int num, float clusterRotateSpeed = 0, float attackDelay = 3, int clusterID = -1, int bubbleLv = 0)
    {
		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);

		PlaySpawnSFX();

		for (int c = 0; c < num; c++)
		{
			EnemyFodderFreeAttack clone = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
			clone.InitEnemy(manager, cluster);
		}
		cluster.SetClusterRotateSpeed(clusterRotateSpeed);
		cluster.SetAttackDelay(attackDelay, true);
		cluster.FinalizeCluster();
		if(bubbleLv > 0)
        {
			cluster.SetBubbleLVL(bubbleLv);
        }
		return cluster;
	}

	/// <summary>
	/// Shots are staggered so the copters fire in turn: with delay 0.5, interval 1.5 and 5 copters,
	/// first shots come at 0.5, 2, 3.5, 5 and 6.5. Each copter then repeats every 7.5.
	/// </summary>
	protected ClusterBubble CreateBubbleCopters(EnemyMedusa PreEnemy, Vector2 pos, int num, float startShootDelay, float shootInterval, int clusterID = -1, bool lob = true)
    {
		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);

		PlaySpawnSFX();

		for (int c = 0; c < num; c++)
		{
			EnemyMedusa clone = Instantiate(PreEnemy, pos, Quaternion.identity);
			clone.InitEnemy(manager, cluster);
			clone.Init(manager, this, Vector2.zero, 0, startShootDelay + shootInterval * c, shootInterval* num, EnemyMedusa.MedusaType.Free);
			clone.SetLobShot(lob);
			clone.SetBobLength(0.5f);
		}
		cluster.FinalizeCluster();
		return cluster;
	}

	/// <summary>
	/// pos is length along direction from the origin, and the copters fire flat, with lob off.
	/// </summary>
	protected ClusterBubble CreateBubbleCoptersRotate(EnemyMedusa PreEnemy, float length, float direction, int num, float startShootDelay, float shootInterval, float rotateSpeed, int clusterID)
	{
		Vector2 pos = Geom.ToVectorDeg(length, direction);
		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);

		PlaySpawnSFX();

		for (int c = 0; c < num; c++)
		{
			EnemyMedusa clone = Instantiate(PreEnemy, pos, Quaternion.identity);
			clone.InitEnemy(manager, cluster);
			clone.Init(manager, this, Vector2.zero, 0, startShootDelay + shootInterval * c, shootInterval * num, EnemyMedusa.MedusaType.Free);
			clone.SetLobShot(false);
			clone.SetBobLength(0.5f);
		}
		cluster.SetClusterRotateSpeed(rotateSpeed);
		cluster.FinalizeCluster();
		return cluster;
	}

	/// <summary>
	/// Each swooper's delay is 0.05 later than the previous one, so five released at 3 attack from
	/// 3.0 to 3.2.
	/// </summary>
	protected ClusterBubble CreateBubbleSwoopers(EnemySwooper PreEnemy, Vector2 pos, int num, float attackDelay, float rotateSpeed = 0, int clusterID = -1)
	{
		PlaySpawnSFX();

		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			EnemySwooper clone = Instantiate(PreEnemy, pos, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.InitEnemy(manager, cluster);
			clone.PrepFreeSwooper(attackDelay + i * 0.05f);
		}
		cluster.SetAttackDelay(attackDelay, true);
		cluster.SetClusterRotateSpeed(rotateSpeed);
		cluster.FinalizeCluster();
		return cluster;
	}

	protected ClusterBubble CreateBubbleSwoopers(EnemySwooper PreEnemy, float length, float direction, int num, float attackDelay, float rotateSpeed = 0, int clusterID = -1)
	{
		PlaySpawnSFX();

		Vector2 pos = Geom.ToVectorDeg(length, direction);
		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			EnemySwooper clone = Instantiate(PreEnemy, pos, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.InitEnemy(manager, cluster);
			clone.PrepFreeSwooper(attackDelay + i * 0.05f);
		}
		cluster.SetAttackDelay(attackDelay, true);
		cluster.SetClusterRotateSpeed(rotateSpeed);
		cluster.FinalizeCluster();
		return cluster;
	}

	protected ClusterBubble CreateBubbleSwoopersPos(EnemySwooper PreEnemy, Vector2 pos, int num, float attackDelay, int clusterID = -1)
	{
		PlaySpawnSFX();

		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);
		for (int i = 0; i < num; i++)
		{
			EnemySwooper clone = Instantiate(PreEnemy, pos, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.InitEnemy(manager, cluster);
			clone.PrepFreeSwooper(attackDelay + i * 0.05f);
		}
		cluster.SetAttackDelay(attackDelay, true);
		cluster.FinalizeCluster();
		return cluster;
	}

	/// <summary>
	/// Swoopers are spread evenly around the dodge spot starting at 180 degrees. With 3 and radius
	/// 0.4 the offsets are (0, -0.4), (-0.35, 0.2) and (0.35, 0.2). Attack delays rise by
	/// delayIncerment per swooper.
	/// </summary>
	protected void SpawnSwoopers(int num, GameObject dodgespot, bool reverse, float attackDelay = 90, float radius = 0.4f, float delayIncerment = 1, int clusterID = -1)
    {
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		swooperClusterId += 1;
		cluster.Init("SwooperCluster" + swooperClusterId.ToString(), manager, clusterID);

		float spaceAngle = 360f / NUMOFSWOOPERS;
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.SetManager (manager);

			float angle = Mathf.Deg2Rad * (180f + (i * spaceAngle));
			float offsetX = radius * Mathf.Sin(angle);
			float offsetY = radius * Mathf.Cos(angle);

			clone.Init(dodgespot, offsetX, offsetY, attackDelay + i * delayIncerment, reverse);
			clone.InitEnemy(manager, cluster);
		}
	}

	/// <summary>
	/// All swoopers get zero offset and the same attack delay; they differ only in the pendulum
	/// phase, 360/num degrees apart.
	/// </summary>
	protected void SpawnSwooperPendulum(int num, GameObject dodgespot, bool reverse, float attackDelay = 90, float radius = 0.4f, int clusterID = -1)
	{
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		swooperClusterId += 1;
		cluster.Init("SwooperCluster" + swooperClusterId.ToString(), manager, clusterID);

		float spaceAngle = 360f / NUMOFSWOOPERS;
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.SetManager(manager);
			clone.Init(dodgespot, 0, 0, attackDelay, reverse);
			clone.PrepPendulum (dodgespot, radius, spaceAngle * i);
			clone.InitEnemy(manager, cluster);
		}
	}

	/// <summary>
	/// The bubble sits 2.75 above the dodge spot and 3 to its right, or to its left when reversed.
	/// A spot at (2, 0) gives (5, 2.75), or (-1, 2.75) reversed. The cluster gets attackDelay
	/// divided by 60, while each swooper gets the raw value.
	/// </summary>
	protected void SpawnBubbleSwooperPendulum(int num, GameObject dodgespot, bool reverse, float attackDelay = 90, float radius = 0.4f, int clusterID = -1, int bubbleLV = 0)
	{
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		Vector2 pos = dodgespot.transform.position.XY() + new Vector2(0, 2.75f) + Geom.ToVectorDeg(3f, reverse ? 180f :0f);

		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init ("BubbleSwooperPendulum", manager, clusterID);

		float spaceAngle = 360f / NUMOFSWOOPERS;
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.SetManager(manager);
			clone.Init(dodgespot, 0, 0, attackDelay, reverse);
			clone.PrepPendulum(dodgespot, radius, spaceAngle * i);
			clone.InitEnemy(manager, cluster);
		}
		cluster.PrepMoveWithSelf();
		cluster.SetAttackDelay(attackDelay / 60f, true);
		cluster.FinalizeCluster();
		if(bubbleLV > 0)
        {
			cluster.SetBubbleLVL(bubbleLV);
        }
	}

	/// <summary>
	/// Swoopers get ring offsets of radius 0.4 and delays rising by 1 each, and all follow the same
	/// line from origin.
	/// </summary>
	protected void SpawnSwooperLine(int num, Vector2 origin, float lineLength, float lineDirection, bool reverse, float attackDelay, bool spawnStraight = false, int clusterID = -1)
    {
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		swooperClusterId += 1;
		cluster.Init("SwooperClusterLine" + swooperClusterId.ToString(), manager, clusterID);
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity).GetComponent<EnemySwooper>();
			clone.SetManager (manager);

			float angle = Mathf.Deg2Rad * (180f + (i * (360f / NUMOFSWOOPERS)));
			float offsetX = 0.4f * Mathf.Sin(angle);
			float offsetY = 0.4f * Mathf.Cos(angle);

			clone.Init(null, offsetX, offsetY, attackDelay + i * 1, reverse);
			clone.PrepLine (origin, lineLength, lineDirection, reverse, spawnStraight);
			clone.InitEnemy(manager, cluster);
		}
	}

	protected void SpawnSwooperRing(int num, Vector2 centerPos, float length, float swoopLength, float rotation, float rotateSpeed, bool reverse, float attackDelay, int clusterID)
    {
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("SwooperClusterRing", manager, clusterID);
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity);
			clone.InitEnemy(manager, cluster);
			
			float angle = Mathf.Deg2Rad * (180f + (i * (360f / NUMOFSWOOPERS)));
			float offsetX = 0.4f * Mathf.Sin(angle);
			float offsetY = 0.4f * Mathf.Cos(angle);

			clone.Init(null, offsetX, offsetY, attackDelay + i * 1, reverse);
			clone.PrepRingSwooper(centerPos, length, swoopLength, rotation, rotateSpeed);
		}
	}

	/// <summary>
	/// With bubbleLV above -1 the cluster comes from the bubble prefab, so the later cast to
	/// ClusterBubble matches. A value of 0 uses a bubble without setting its level. Every swooper
	/// shares one attack delay here.
	/// </summary>
	protected void SpawnSwooperCircle(int num, Vector2 centerPos, float swoopLength, float rotation, float rotateSpeed, bool reverse, float attackDelay, bool sqrunge, int clusterID = -1, float circleRadius = 0.4f, int bubbleLV = -1)
	{
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster PreCluster = PrefabCluster;
		if(bubbleLV > -1)
        {
			PreCluster = PreClusterBubble;
		}

		EnemyCluster cluster = Instantiate(PreCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("SwooperClusterRing", manager, clusterID);
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, Vector3.zero, Quaternion.identity);
			clone.InitEnemy(manager, cluster);

			float angle = Mathf.Deg2Rad * (180f + (i * (360f / NUMOFSWOOPERS)));
			float offsetX = circleRadius * Mathf.Sin(angle);
			float offsetY = circleRadius * Mathf.Cos(angle);

			clone.Init(null, offsetX, offsetY, attackDelay, reverse);
			clone.PrepCircleSwooper(centerPos, swoopLength, rotation, rotateSpeed, sqrunge);
		}
		if (bubbleLV > -1)
		{
            ClusterBubble bub = (ClusterBubble)cluster;
            bub.PrepMoveWithSelf();
            if (bubbleLV > 0)
            {
                bub.SetBubbleLVL(bubbleLV);
            }
		}


		cluster.FinalizeCluster();
	}

	/// <summary>
	/// Swoopers are created at (0, 25) and each scans from centerPos plus spawnLength along
	/// spawnDir, heading at spawnDir + 180. Init gets attack delays rising by 1, while PrepScan
	/// gets delays rising by 0.05.
	/// </summary>
	protected void SpawnSwooperScan(int num, Vector2 centerPos, float spawnLength, float spawnDir, float moveSpeed, float attackDelay, bool reverse, int clusterID = -1)
	{
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("SwooperClusterScan", manager, clusterID);
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, new Vector3(0, 25, 0), Quaternion.identity);
			clone.InitEnemy(manager, cluster);

			float angle = Mathf.Deg2Rad * (180f + (i * (360f / NUMOFSWOOPERS)));
			float offsetX = 0.4f * Mathf.Sin(angle);
			float offsetY = 0.4f * Mathf.Cos(angle);

			clone.Init(null, offsetX, offsetY, attackDelay + i * 1, reverse);
			clone.PrepScan(centerPos + Geom.ToVectorDeg(spawnLength, spawnDir), moveSpeed, spawnDir + 180, 8f, attackDelay + i*0.05f);
		}
	}

	/// <summary>
	/// Each swooper's starting factor is 0.75 + swoopFactorStart plus 0.035 per index. A start of 1
	/// with 5 swoopers gives 1.75 up to 1.89. Init gets attack delay 0.
	/// </summary>
	protected void SpawnSwooperConveyor(int num, Vector2 centerPos, float spawnLength, float spawnDir, float swoopFactorStart, bool reverse, float radius = 1.5f, int clusterID = -1)
    {
		PlaySpawnSFX();

		int NUMOFSWOOPERS = num;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("SwooperClusterScan", manager, clusterID);
		for (int i = 0; i < NUMOFSWOOPERS; i++)
		{
			EnemySwooper clone = Instantiate(manager.Pre_Swooper, new Vector3(0, 25, 0), Quaternion.identity);
			clone.InitEnemy(manager, cluster);

			float angle = Mathf.Deg2Rad * (180f + (i * (360f / NUMOFSWOOPERS)));
			float offsetX = 0.4f * Mathf.Sin(angle);
			float offsetY = 0.4f * Mathf.Cos(angle);

			clone.Init(null, offsetX, offsetY, 0, reverse);
			clone.PrepConveyor(centerPos, spawnLength, spawnDir, (0.75f + swoopFactorStart) + i * 0.035f, radius);
		}
	}

	/// <summary>
	/// Picks a random direction at length 10, warns the player for 1.5, and points the camera focus
	/// at the spawn point.
	/// </summary>
	public void SpawnWyrm(int clusterID)
	{
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		wyrmClusterId += 1;
		cluster.Init("WyrmCluster" + wyrmClusterId.ToString(), manager, clusterID);

		float length = 10;
		float direction = NumExtensions.Random(360f);
		Vector2 pos = Geom.ToVectorDeg(length, direction);
		EnemyWyrm Clone = Instantiate(manager.Pre_Wyrm, Vector3.zero, Quaternion.identity);
		Clone.SetCluster(cluster);
		Clone.Init(manager, pos, false, false, -10000);
		P1.StartWarning();
		SetWarningDelay(1.5f);

		manager.FocusPoint.SetFocusTarget(pos, 0.05f);
	}

	/// <summary>
	/// Queues a box of fodders at pos through CreateEnemyBox; timeSkip serves as the fast-forward
	/// time.
	/// </summary>
	void WaveFodderBox(float startTime, float timeSkip, Vector2 pos, int columns, int rows, Vector2 spacing, float length, float dir, float attackAngle = -1, float attackDelay = 3.5f, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateEnemyBox(PreFodderFreeLV1, pos, columns, rows, spacing, length, dir, attackAngle, attackDelay, clusterID);
		};

		wave.AddAction(0f, ac1);

		AddWave(wave, timeSkip);
	}

	/// <summary>
	/// forceAttackAngle comes in as degrees and is stored on each fodder in radians. AttackDelay is
	/// assigned after FinalizeCluster here, while CreateEnemyLine assigns it before.
	/// </summary>
	protected EnemyCluster CreateEnemyBox(EnemyFodderFreeAttack PreEnemy, Vector2 pos, int columns, int rows, Vector2 spacing, float length, float direction, float forceAttackAngle = -1, float attackDelay = 3.5f, int clusterID = -1)
    {
		FodderClusterBox cluster = Instantiate(PreClusterBox, pos, Quaternion.identity);
		cluster.Init ("ClusterBox", manager, clusterID);

		PlaySpawnSFX();

		EnemyFodderFreeAttack[,] fodders = new EnemyFodderFreeAttack[columns, rows];
		for (int j = 0; j < columns; j++)
		{
			for (int i = 0; i < rows; i++)
			{
				EnemyFodderFreeAttack clone = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
				clone.InitEnemy(manager, cluster);
				clone.forceAttackAngle = forceAttackAngle * Mathf.Deg2Rad;
				fodders[j, i] = clone;
			}
		}


		cluster.InitCluster(fodders, spacing, length, direction);
		cluster.FinalizeCluster();
		cluster.AttackDelay = attackDelay;
		return cluster;
	}

	/// <summary>
	/// The box cluster is created at the origin, and pos becomes a length and angle for
	/// InitCluster. For example, pos (3, 4) gives length 5.
	/// </summary>
	protected EnemyCluster CreateEnemyBoxAtPos(EnemyFodderFreeAttack PreEnemy, Vector2 pos, int columns, int rows, Vector2 spacing, float forceAttackAngle = -1, float attackDelay = 3.5f, int clusterID = -1)
    {
		FodderClusterBox cluster = Instantiate(PreClusterBox, Vector2.zero, Quaternion.identity);
		cluster.Init("ClusterBox", manager, clusterID);

		PlaySpawnSFX();

		EnemyFodderFreeAttack[,] fodders = new EnemyFodderFreeAttack[columns, rows];
		for (int j = 0; j < columns; j++)
		{
			for (int i = 0; i < rows; i++)
			{
				EnemyFodderFreeAttack clone = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
				clone.InitEnemy(manager, cluster);
				clone.forceAttackAngle = forceAttackAngle * Mathf.Deg2Rad;
				fodders[j, i] = clone;
			}
		}


		float length = Geom.Distance(pos, Vector2.zero);
		float direction = Geom.DegAngle(pos, Vector2.zero);
		cluster.InitCluster(fodders, spacing, length, direction);
		cluster.FinalizeCluster();
		cluster.AttackDelay = attackDelay;
		return cluster;
	}

	/// <summary>
	/// offsetX starts at 2 and drops by 1 per chopper (2, 1 and 0 for three). It goes to
	/// NumExtensions.Flip with whether pos.x is negative, and the height adds
	/// NumExtensions.Slingr(2) to 0.5. First shots are 1.25 apart, or 0.5 while filming. Each call
	/// toggles the shared MedusaReverse.
	/// </summary>
	protected void CreateMedusa(Vector2 pos, int number, float shootDelay = 3, float shootInterval = 5, int clusterID = -1)
    {
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		medusaClusterId += 1;
		cluster.Init("MedusaCluster" + medusaClusterId.ToString(), manager, clusterID);

		for (int i = 0; i < number; i++)
		{
			float offsetX = 2 - 1 * (i);
			Vector2 chopperPos = pos + new Vector2(NumExtensions.Flip(ref offsetX, pos.x < 0), 0.5f + NumExtensions.Slingr(2));
			EnemyMedusa Clone = Instantiate (manager.Pre_Medusa, chopperPos, Quaternion.identity).GetComponent<EnemyMedusa>();
			float offsetTime = i * 1.25f;
			if(manager.DEBUGIsFilming)
            {
				offsetTime = i * 0.5f;
            }
			float posx = chopperPos.x;
			float posy = 0.5f + NumExtensions.Random(1);
			Clone.Init(manager, this, new Vector2(posx, posy), i * 0.15f, shootDelay + offsetTime, shootInterval, EnemyMedusa.MedusaType.SideChopper);
			Clone.InitEnemy (manager, cluster);
		}
		MedusaReverse = !MedusaReverse;
	}

	/// <summary>
	/// Each chopper spawns 15 units from (0, 0.5) and is given a target length units out on the
	/// same angle. With base 0, step 90 and length 5.5, the first spawns at (15, 0.5) with target
	/// (5.5, 0.5).
	/// </summary>
	protected void CreateMedusaCircle(int number, float length, float baseAngle, float angleInterval, float shootDelay = 3, float shootInterval = 5, int clusterID = -1)
    {
        EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
        medusaClusterId += 1;
        cluster.Init("MedusaCluster" + medusaClusterId.ToString(), manager, clusterID);

        Vector2 centerPos = new Vector2(0, 0.5f);
        for (int i = 0; i < number; i++)
        {
            Vector2 localPos = centerPos + Geom.ToVectorDeg(15, baseAngle + angleInterval * i);
            Vector2 targetPos = centerPos + Geom.ToVectorDeg(length, baseAngle + angleInterval * i);
            EnemyMedusa Clone = Instantiate(manager.Pre_Medusa, localPos, Quaternion.identity).GetComponent<EnemyMedusa>();
            float offsetTime = i * 1.25f;
            Clone.Init(manager, this, targetPos, 0, shootDelay + offsetTime, shootInterval, EnemyMedusa.MedusaType.CircleChopper);
            Clone.InitEnemy(manager, cluster);
        }
        MedusaReverse = !MedusaReverse;
    }

    /// <summary>
    /// Queues one chester through CreateChester with the given indexes, length and direction.
    /// </summary>
    protected void WaveChester(float startTime, float fastforwardTime, int cdIndex, int pieceIndex, float length, float direction, bool addGuards = true, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateChester(cdIndex, pieceIndex, ChesterType.None, length, direction,false, addGuards, clusterID);
		};

		wave.AddAction(0f, ac1);

		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// The chester circle starts at (0, -100) and gets target length and 1000 as its remaining
	/// arguments.
	/// </summary>
	void WaveChesterCircle(float startTime, float fastforwardTime, int cdIndex, int pieceIndex, float targetLength = 7.5f, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateChesterCircle(cdIndex, pieceIndex, new Vector2(0, -100), targetLength, 1000, clusterID);
		};

		wave.AddAction(0f, ac1);

		AddWave(wave, fastforwardTime);
	}

	public void WaveChesterBubble(float startTime, float fastforwardTime, int cdIndex, int pieceIndex, Vector2 pos, bool addGuards = true, int clusterID = -1)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateChesterBubble(cdIndex, pieceIndex, ChesterType.None, pos, false, addGuards, clusterID);
		};

		wave.AddAction(0f, ac1);

		AddWave(wave, fastforwardTime);
	}

    /// <summary>
    /// Queues a ring of lobbing medusas through CreateMedusaHexLob.
    /// </summary>
    void WaveMedusaLob(float startTime, float fastforwardTime, Vector2 pos, int num, float startShootDelay, float shootInterval, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			CreateMedusaHexLob(pos, num, startShootDelay, shootInterval, clusterID);
		};

		wave.AddAction(0f, ac1);

		AddWave(wave, fastforwardTime);
	}

	void WaveFodderWheel(float startTime, float fastforwardTime, int num, float length, float dir, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		wave.AddAction(0, () =>
		{
			CreateFodderWheel(length,  dir, num, clusterID);
		});
		AddWave(wave, fastforwardTime);
	}

    void WaveFodderWheelTarget(float startTime, float fastforwardTime, int num, float length, float dir, float attackDelay = 0, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () =>
        {
            CreateFodderWheelTarget(length, dir, num, attackDelay, clusterID);
        });
        AddWave(wave, fastforwardTime);
    }

    void WaveFodderWheelGuard(float startTime, float fastforwardTime, int num, Vector2 centerPos, float length, float dir, bool smooth = false, int clusterID = -1)
    {
        EnemyWave wave = new EnemyWave(startTime);
        wave.AddAction(0, () =>
        {
            CreateFodderWheelGuard(length, dir, num, centerPos, smooth, clusterID);
        });
        AddWave(wave, fastforwardTime);
    }

    /// <summary>
    /// The wheel is created length units out along direction. Its fodders spawn at the same point,
    /// and it gets pulse, radius 0.75 and the speeds before FinalizeCluster.
    /// </summary>
    void CreateFodderWheel(float length, float direction, int num, int clusterID = -1)
    {
        Vector3 pos = Geom.ToVector3Deg(length, direction, 0);
		EnemyClusterWheel cluster = Instantiate(PreClusterWheel, pos, Quaternion.identity);
		cluster.Init("WheelCluster", manager, clusterID);
		cluster.SetInitSpeed(0.35f, 0.01f);
		cluster.SetMoveSpeed(0.005f);

		for (int i = 0; i < num; i++)
		{
			EnemyFodderFreeAttack clone = Instantiate(PreFodderFreeLV1, pos, Quaternion.identity);
			clone.InitEnemy(manager, cluster);
		}
		cluster.SetRadius(0.75f);
		cluster.SetPulse();

		cluster.FinalizeCluster();
	}

    /// <summary>
    /// The wheel spawns 5 units beyond its target and is given the nearer point through InitTarget,
    /// along with an attack delay.
    /// </summary>
    void CreateFodderWheelTarget(float length, float direction, int num, float attackDelay = 0, int clusterID = -1)
    {
		Vector3 localPos = Geom.ToVector3Deg(length, direction, 0);
		Vector3 spawnPos = Geom.ToVector3Deg(length + 5, direction, 0);
		EnemyClusterWheel cluster = Instantiate(PreClusterWheel, spawnPos, Quaternion.identity);
		cluster.Init("WheelCluster", manager, clusterID);
		cluster.SetMoveSpeed(0.005f);

		for (int i = 0; i < num; i++)
		{
			EnemyFodderFreeAttack clone = Instantiate(PreFodderFreeLV1, spawnPos, Quaternion.identity);
			clone.InitEnemy(manager, cluster);
		}
		cluster.InitTarget(localPos);
		cluster.SetRadius(0.75f);
		cluster.SetPulse();
		cluster.SetAttackDelay(attackDelay);

		cluster.FinalizeCluster();
	}

	/// <summary>
	/// At offset 0 the wind fades up toward volume 1 and pitch 1.2, 0.01 per frame, so about 100
	/// frames from silence. At offset 1 TransitionToUpperLevel starts the arc.
	/// </summary>
	void WaveTransitionUpperLevel(float startTime)
	{
		EnemyWave wave = new EnemyWave(startTime);

		System.Action ac1 = () =>
		{
			FadeWind(1, 0.01f); 
		};
		wave.AddAction(0f, ac1);

		System.Action ac2 = () =>
		{
			FadeWindPitch(1.2f, 0.01f);
		};
		wave.AddAction(0f, ac2);

		System.Action ac3 = () =>
		{
			TransitionToUpperLevel();
		};
		wave.AddAction(1f, ac3);

		AddWave(wave, -1);
	}

    /// <summary>
    /// Pulse is skipped when smooth is set; SetGuard receives centerPos, length and direction.
    /// </summary>
    void CreateFodderWheelGuard(float length, float direction, int num, Vector2 centerPos, bool smooth = false, int clusterID = -1)
    {
        Vector2 pos = centerPos + Geom.ToVectorDeg(length, direction);
		EnemyClusterWheel cluster = Instantiate(PreClusterWheel, pos, Quaternion.identity);
		cluster.Init("WheelCluster", manager, clusterID);

		for (int i = 0; i < num; i++)
        {
			EnemyFodderFreeAttack clone = Instantiate(PreFodderFreeLV1, pos, Quaternion.identity);
			clone.InitEnemy(manager, cluster);
		}
		cluster.SetRadius(0.75f);
		if(!smooth)
        {
			cluster.SetPulse();
		}
		cluster.SetGuard(centerPos, length, direction);
		cluster.FinalizeCluster();
	}

	/// <summary>
	/// Sets transitionToSectionTwo so the next SignalTransition completes the switch, then plays
	/// the swoosh and starts the arc.
	/// </summary>
	void TransitionToUpperLevel()
	{
		manager.sfx.PlayEnvironmentB(manager.sfx.sfxSwoosh, 1, 1, 0);
		transitionToSectionTwo = true;
        transitionArc.gameObject.SetActive(true);
		transitionArc.StartTransition(0.5f);
	}

	/// <summary>
	/// Sets only the target and step; Update moves the volume a step per frame.
	/// </summary>
	void FadeWind(float volTarget, float step)
    {
		windTargetVol = volTarget;
		windVolStep = step;
    }
    
    void FadeWindPitch(float target, float step)
    {
		windTargetPitch = target;
		windPitchStep = step;
    }

	bool transitionToSectionTwo = false;
	/// <summary>
	/// Acts only while the flag is set and clears it, so repeat signals do nothing. The checkpoint
	/// moves to section B, the wind fades out at 0.0005 per frame (2000 frames from 1), its pitch
	/// returns toward 1, and the backgrounds switch.
	/// </summary>
	public override void SignalTransition()
    {
		if(transitionToSectionTwo)
        {
			SetCheckpoint(CheckPointID.ElevatorSectionB, true);
			FadeWind(0, 0.0005f);
			FadeWindPitch(1, 0.01f);
			transitionToSectionTwo = false;
			BGSectionOne.SetActive(false);
			BGSectionTwo.SetActive(true);
		}
    }

	/// <summary>
	/// Records the target, delay and speed and sets the factor to 1. The by-factor variant below
	/// sets it to 0 and records the starting direction.
	/// </summary>
	public void SetElevatorTargetDirection(float dir, float delay, float speed = 0.1f)
	{
		elevatorDirectionTarget = dir;
		elevatorDirectionDelay = delay;
		elevatorRotateSpeed = speed;
		elevatorDirectionFactor = 1;
	}

	protected float elevatorDirectionOrig;

	public void SetElevatorTargetByFactor(float dir, float delay, float step)
	{
		elevatorDirectionOrig = elevatorDirection;
		elevatorDirectionTarget = dir;
		elevatorDirectionDelay = delay;
		elevatorStep = step;
		elevatorDirectionFactor = 0;
	}

	/// <summary>
	/// Virtual, so a derived manager can extend how the cutscene ends.
	/// </summary>
	public virtual void EndCutscene()
    {
		cutscene.EndCutscene();
	}

    /// <summary>
    /// Places 16 spots, every 22.5 degrees. Each spot has a fodder at radius 3, a goat dancer at
    /// 4.5 with opposite dirMod and angle step -1, and a medusa dancer at 6 with step 1. The
    /// fodders get attack delay 100000.
    /// </summary>
    protected void CreateFodderDance(int clusterID = -1)
    {
		Vector2 center = new Vector2(0, 0);
		float spawnLength = 3f;

		bool dirMod = true;

		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		cluster.Init("FodderDanceCluster", manager, clusterID);

		for (float i = 0; i < 360; i += 22.5f)
		{
			dirMod = !dirMod;

			Vector2 pos = center + Geom.ToVectorDeg(spawnLength, i);
			EnemyFodder Clone = Instantiate(manager.Pre_Fodder, pos, Quaternion.identity);
			Clone.InitSpawn(manager, spawnLength, i, dirMod);
			Clone.SetCluster(cluster);
			Clone.SetAttackDelay(100000);

			EnemyDancer goatDancer = Instantiate(PreDanceGoat, pos, Quaternion.identity);
			goatDancer.InitSpawn(manager, spawnLength + 1.5f, i, !dirMod);
			goatDancer.SetCluster(cluster);
			goatDancer.SetMoveAngleStep(-1);

			EnemyDancer medusaDancer = Instantiate(PreDanceMedusa, pos, Quaternion.identity);
			medusaDancer.InitSpawn(manager, spawnLength + 3, i, dirMod);
			medusaDancer.SetCluster(cluster);
			medusaDancer.SetMoveAngleStep(1);
		}
	}

    /// <summary>
    /// One chester inside a bubble at pos, with sort order 999; goldenClusterId gives the cluster a
    /// distinct name.
    /// </summary>
    void CreateChesterBubble(int cdIndex, int pieceIndex, ChesterType chesterType, Vector2 pos, bool reverse = false, bool addGuards = false, int clusterID = -1)
    {
		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		goldenClusterId += 1;
		cluster.Init("ChesterCluster" + goldenClusterId.ToString(), manager, clusterID);

		PlaySpawnSFX();

		Chester Clone = Instantiate(manager.PreChester, pos, Quaternion.identity);
		Clone.Init(manager, null, cdIndex, pieceIndex);
		Clone.InitEnemy(manager, cluster);
		Clone.SetSortOrder(999);
		cluster.FinalizeCluster();
	}

	/// <summary>
	/// Choppers sit on a 1.25 radius ring at equal angles; 5 gives 0, 72, 144, 216 and 288. First
	/// lob shots are shootInterval apart, and each then repeats every shootInterval times num.
	/// </summary>
	EnemyCluster CreateMedusaHexLob(Vector2 chopperPos, int num, float startShootDelay, float shootInterval, int clusterID = -1)
    {
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		medusaClusterId += 1;
		cluster.Init("MedusaCluster" + medusaClusterId.ToString(), manager, clusterID);

		Vector2 centerPos = chopperPos;
		for (int i = 0; i < num; i++)
		{
			float angle = ((float)i / num) * 360f;
			Vector2 pos = centerPos + Geom.ToVectorDeg(1.25f, angle);
			EnemyMedusa Clone = Instantiate(manager.Pre_Medusa, pos, Quaternion.identity).GetComponent<EnemyMedusa>();
			Clone.Init(manager, this, pos, 0, startShootDelay + shootInterval * i, shootInterval * num, EnemyMedusa.MedusaType.Hex);
			Clone.SetHexPos(centerPos, angle);
			Clone.SetLobShot(true);
			Clone.SetCluster(cluster);
		}
		cluster.FinalizeCluster();
		return cluster;
	}

    void WaveBubbleFoddersWaving(float startTime, float fastforwardTime, int fodderNum, Vector2 pos, float moveDir, float attackDelay, float waveLength = 1, int clusterID = -1)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			CreateBubbleFoddersWaving(PreFodderFreeLV1, pos, fodderNum, attackDelay, moveDir, waveLength, clusterID);
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}

	/// <summary>
	/// The fodders are parked at (0, -100), and PrepWaveMove gives the bubble its attack delay,
	/// direction and wave length before FinalizeCluster.
	/// </summary>
	public ClusterBubble CreateBubbleFoddersWaving(EnemyFodderFreeAttack PreEnemy, Vector2 pos, int num, float attackDelay, float moveDir, float waveLength = 1.5f, int clusterID = -1)
	{
		ClusterBubble cluster = Instantiate(PreClusterBubble, pos, Quaternion.identity);
		cluster.Init("ClusterBubble", manager, clusterID);

		PlaySpawnSFX();

		for (int c = 0; c < num; c++)
		{
			EnemyFodderFreeAttack clone = Instantiate(PreEnemy, new Vector3(0, -100), Quaternion.identity);
			clone.InitEnemy(manager, cluster);
		}
		cluster.PrepWaveMove(attackDelay, moveDir, waveLength);
		cluster.FinalizeCluster();
		return cluster;
	}

    /// <summary>
    /// Queues StartTimer at startTime; the fast-forward value passed is the class field of that
    /// name, not a parameter.
    /// </summary>
    void WaveStartTimer(float startTime)
    {
		EnemyWave wave = new EnemyWave(startTime);
		System.Action ac1 = () =>
		{
			StartTimer();
		};
		wave.AddAction(0, ac1);
		AddWave(wave, fastforwardTime);
	}
}
