/*
 * A Unity base component for one stage: it holds scene references and gives subclasses shared
 * services, mostly by delegating to the cached GameManager in `manager`, which must be set before
 * any spawner, bullet or flashlight call runs. Start records the active scene name and fetches the
 * game master; Update and the Monitor and Signal hooks are empty virtuals that subclasses may
 * override. The spawners build a fresh cluster for each group of enemies and name it from a
 * per-kind counter. A wyrm warning sets warningDelay, and UpdateLommelykt counts it down and then
 * ends the player's warning, alongside easing the flashlight cone toward the aim.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManagerBase : MonoBehaviour
{
	[SerializeField] protected bool DEBUG_IsTesting;

	// Avatar Prefabs----------------
	public Savant PlayerSavant;
	public PlayerBase PlayerAlphonse;
	public PlayerBase PlayerGeddy;
	public PlayerBase PlayerTwig;

	//page
	public Otus otus;

	// === HUD ==========
	[SerializeField] HUDRalradex hudRalradex;
	public HUDRalradex HUDRalradex { get { return hudRalradex; } }

	// cache
	public GameManager manager;

	// === STAGE SETUP =====
	public int levelIndex;
	public string stageName;
	[HideInInspector]
	public GameMaster master;
	// Stage Audio SFX
	public SFX sfx;
	// player variable

	public Savant P1;

	// === DODGESPOTS =======
	public List<DodgeSpot> dodgespots;

	public Elevator elevatorL;
	public Elevator elevatorR;
	// === GAMEOBJEECT SPAWNERS ===========


	protected float waveTime;

	public GameObject[] DodgeSpots;
	protected bool SwooperReverse;


	// ** SPAWN AREA ********
	public Vector2 SpawnPos;
	[HideInInspector]
	public int SpawnTimer;

	protected int foddersToSpawn;
	protected int swooperToSpawn;
	protected int medusaToSpawn;
	protected float fodderSpawnAngle = 90.0f;
	protected bool MedusaReverse = true;

	protected int enemySpawnDelay = 180;

	// ==== GAMEOBJECT PREFABS =======================

	public EnemyCluster PrefabCluster;

	// === logging =========
	protected int fodderClusterId;
	protected int swooperClusterId;
	protected int medusaClusterId;
	protected int goldenClusterId;
	protected int wyrmClusterId;

	/// <summary>
	/// Seconds left until P1.EndWarning is called; counted down only by UpdateLommelykt, and only
	/// while positive.
	/// </summary>
	protected float warningDelay;
	[HideInInspector]
	public bool WaveComplete;
	[HideInInspector]
	public bool LevelComplete;


	// === AUDIO SFX CALLS==========
	[SerializeField] public AudioClip ostClear;
	protected int spawnSFXIndex;




	public float obtainDelay;

	// === OBJECT POOLING ==========
	public DangerBullet PreBullet;
	[HideInInspector]
	public List<DangerBullet> bulletPool;
	[HideInInspector]
	public List<DangerBullet> bulletPoolActive;

	// BuzzsawSFX
	[HideInInspector]
	public BuzzSawSFX buzzsawsSFX;
	public BuzzSawSFX PreBuzzsawSFX;




	private void Awake()
	{
		// Runs after field initializers, so the 90 set on the field is replaced and -12.5 is the
		// value seen from here on.
		fodderSpawnAngle = -12.5f;
	}
	/// <summary>
	/// Replaces any existing pool list with 30 fresh bullets parked inactive at (0,-20), each bound
	/// to the manager and this level, so at most 30 can be handed out by GetBullet before some are
	/// returned.
	/// </summary>
	protected void PrepBullets()
	{

		bulletPool = new List<DangerBullet>();
		for (int i = 0; i < 30; i++)
		{
			DangerBullet bullet = Instantiate(PreBullet, new Vector3(0.0f, -20.0f), Quaternion.identity);
			bullet.Init(this.manager, this);
			bullet.gameObject.SetActive(false);
			bulletPool.Add(bullet);
		}
	}
	// Buzzsaw Sound SFX hooks ==================
	public virtual void SignalDrillLoop() { }

	/// <summary>
	/// Created on first request, initialized once with this level, then the same instance is
	/// returned on every later call.
	/// </summary>
	public BuzzSawSFX GetBuzzsawSFX()
	{
		if (buzzsawsSFX == null)
		{
			buzzsawsSFX = Instantiate(PreBuzzsawSFX, Vector2.zero, Quaternion.identity);
			buzzsawsSFX.Init(this);
		}
		return buzzsawsSFX;
	}

	public virtual void Start()
	{
		GameInfo.CurrentStageName = SceneManager.GetActiveScene().name;
		GetMaster();
	}

	protected void GetMaster()
	{
		master = GameInfo.gamemaster;
	}
	public void SetWarningDelay(float warningdelay)
	{
		this.warningDelay = warningdelay;
	}
	// Update is called once per frame
	public virtual void Update() {}

	// === FLASHLIGHT ==================
	[SerializeField] Lommelykt lommelykt;
	public Lommelykt Lommelykt { get { return lommelykt; } }

	[SerializeField] GameObject lommelyktPoint;
	private float lightconeAngle;

	/// <summary>
	/// The warning countdown runs even with no flashlight assigned. For example, a 1.5 s delay at
	/// 60 fps lasts about 90 frames; EndWarning fires once, on the frame the value drops to zero or
	/// below, because the check sits inside the positive branch.
	/// </summary>
	protected void UpdateLommelykt()
	{
		if (warningDelay > 0.0f)
		{
			warningDelay -= Time.deltaTime;
			if (warningDelay <= 0.0f)
			{
				P1.EndWarning();
			} 
		}
		if (lommelykt != null)
		{
			// The pivot follows the player and is rotated so its up axis points along AimPos; the
			// cone angle is then read back from the pivot's z rotation.
			lommelyktPoint.transform.position = manager.P1.transform.position;
			lommelyktPoint.transform.rotation = Quaternion.LookRotation(Vector3.forward, manager.P1.AimPos);


			// Cone rotation is held while the player cannot move unless an override target is set;
			// only its non-null state is checked here. Position still follows the player on every
			// frame.
			if (manager.P1.canmove || lommelyktTargetOverride != null)
			{
				float targetAngle = lommelyktPoint.transform.localEulerAngles.z + 90;

				// Step size is 15% of the remaining gap, so a 40 degree gap gives a 6 degree step
				// (scaled by time factor and timeScale); large gaps close fast, small ones slowly,
				// and MoveTowardsAngle keeps it from overshooting.
				float factor = (Mathf.DeltaAngle(targetAngle, lightconeAngle) * 0.15f).Abs();

				lightconeAngle = Mathf.MoveTowardsAngle(lightconeAngle, targetAngle, factor * manager.GetTimeFactor() * Time.timeScale);
				lommelykt.transform.eulerAngles = new Vector3(0.0f, 0.0f, lightconeAngle);
			}
			lommelykt.transform.position = manager.P1.transform.position;

		}
	}
	/// <summary>
	/// The only flashlight call that tolerates an unassigned lommelykt; the others dereference it
	/// directly.
	/// </summary>
	public void TurnOffFlashlight()
	{
		if (lommelykt != null)
		{
			lommelykt.TurnOff();
		}
	}
	public void TurnOnFlashlight()
	{
		lommelykt.gameObject.SetActive(true);
		lommelykt.TurnOn();
		
		// Detached from its parent with scale reset so UpdateLommelykt can place it in world space
		// by itself.
		lommelykt.transform.parent = null;
		lommelykt.transform.localScale = Vector3.one;
	}

	public void FlashlightFadeIn()
	{
		lommelykt.gameObject.SetActive(true);
		lommelykt.FadeIn();

		lommelykt.transform.parent = null;
		lommelykt.transform.localScale = Vector3.one;
	}

	public void FlashlightFadeOut()
	{
		lommelykt.gameObject.SetActive(true);
		lommelykt.FadeOut();

		lommelykt.transform.parent = null;
		lommelykt.transform.localScale = Vector3.one;
	}

	public void DeactivateFlashlight()
	{
		lommelykt.gameObject.SetActive(false);
	}

	public void TurnOnFlashlightInstant()
	{
		lommelykt.gameObject.SetActive(true);
		lommelykt.TurnOnInstant();

		lommelykt.transform.parent = null;
		lommelykt.transform.localScale = Vector3.one;
	}

	GameObject lommelyktTargetOverride;
	public void SetConeTargetOverride(GameObject coneTarget)
	{
		lommelyktTargetOverride = coneTarget;
	}
	public virtual void OnLevelComplete()
	{
		this.manager.OnLevelComplete();
	}
	// === ENEMY SPAWNER =========
	protected virtual void CheckEnemySpawn()
	{        
		if (this.manager.DEBUGNoSpawn)
		{ }
	}
	/// <summary>
	/// Each wyrm gets its own new cluster. Length and dir are polar coordinates in degrees turned
	/// into a position. With warnPlayer, the camera focus moves to the midpoint between origin and
	/// spawn, e.g. spawn (8,4) gives focus (4,2), and the warning ends 1.5 s later through
	/// UpdateLommelykt.
	/// </summary>
	public EnemyWyrm CreateWyrm(float length, float dir, bool warnPlayer, float forceDirection = -10000.0f, int clusterID = -1)
	{
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		wyrmClusterId++;
		cluster.Init("WyrmCluster" + wyrmClusterId, this.manager, clusterID);

		Vector2 spawnPos = Geom.ToVectorDeg(length, dir);
		EnemyWyrm wyrm = Instantiate<EnemyWyrm>(manager.Pre_Wyrm, Vector3.zero, Quaternion.identity);
		wyrm.SetCluster(cluster);
		wyrm.Init(this.manager, spawnPos, false, false, forceDirection);

		if (warnPlayer)
		{
			P1.StartWarning();
			SetWarningDelay(1.5f);
			this.manager.FocusPoint.SetFocusTarget(new Vector2(spawnPos.x / 2.0f, spawnPos.y / 2.0f), 0.05f);
		}
		return wyrm;
	}

	/// <summary>
	/// Same cluster and wyrm setup as CreateWyrm but at a given position, with the fixed -10000
	/// force direction and no warning or return value.
	/// </summary>
	public void LaunchWyrm(Vector2 spawnPos, float speed, float direction, int clusterID)
	{
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		wyrmClusterId++;
		cluster.Init("WyrmCluster" + wyrmClusterId, this.manager, clusterID);

		EnemyWyrm wyrm = Instantiate<EnemyWyrm>(manager.Pre_Wyrm, Vector3.zero, Quaternion.identity);
		wyrm.SetCluster(cluster);
		wyrm.Init(this.manager, spawnPos, false, false, -10000.0f);
	}

	/// <summary>
	/// Like LaunchWyrm but passes true for both Init flags and returns the wyrm.
	/// </summary>
	public EnemyWyrm CreateWyrmAtPos(Vector3 spawnPos, int clusterID)
	{
		EnemyCluster cluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		wyrmClusterId++;
		cluster.Init("WyrmCluster" + wyrmClusterId, this.manager, clusterID);

		EnemyWyrm wyrm = Instantiate<EnemyWyrm>(manager.Pre_Wyrm, Vector3.zero, Quaternion.identity);
		wyrm.SetCluster(cluster);
		wyrm.Init(this.manager, spawnPos, true, true, -10000.0f);
		return wyrm;
	}
	public virtual void SignalTransition()
	{

	}

	/// <summary>
	/// Takes the front bullet of the free pool, activates it and moves it to the active list; an
	/// empty pool makes the index access throw.
	/// </summary>
	public DangerBullet GetBullet()
	{
		DangerBullet bullet = bulletPool[0];
		bullet.gameObject.SetActive(true);
		bulletPool.RemoveAt(0);
		bulletPoolActive.Add(bullet);
		return bullet;
	}

	/// <summary>
	/// Moves at most one deactivated bullet back per call; the return right after Remove also ends
	/// the foreach before it would continue over the changed list.
	/// </summary>
	protected void UpdateBulletPool()
	{
		foreach (var v in bulletPoolActive)
		{
			if (!v.gameObject.activeSelf)
			{
				bulletPool.Add(v);
				bulletPoolActive.Remove(v);
				return;
			}
		}
	}
	public void SetCheckpoint(CheckPointID checkpoint, bool showMarker)
	{
		manager.SetCheckpoint(checkpoint, showMarker);
	}
	public void SetFocusNudge(float x, float y)
	{
		this.manager.FocusPoint.SetFocusNudge(new Vector2(x, y));
	}
	public void ResetFocusNudge()
	{
		this.manager.FocusPoint.ResetFocusNudge();
	}

	public virtual void MonitorDodges()
	{
	}

	public virtual void MonitorJumps()
	{
	}

	public virtual void MonitorDoubleJumps()
	{
	}

	public virtual void MonitorSideJumps()
	{
	}

	public void _DEBUG_WAVE_TIME_(float time)
	{
	}

	/// <summary>
	/// Only moves waveTime forward: with waveTime 10, a call with 5 leaves it at 10, while 12 sets
	/// it to 12.
	/// </summary>
	public void FastForward(float t)
	{
		if (t > waveTime)
		{
			waveTime = t;
		}

	}

	/// <summary>
	/// Plays the spawn clips in turn and wraps to the start, so with three clips the index runs 0,
	/// 1, 2, 0.
	/// </summary>
	protected void PlaySpawnSFX()
	{
		manager.sfx.PlayEnemyA(manager.sfx.sfxEnemySpawns[spawnSFXIndex], 0.5f, 1.0f, 0.0f);
		spawnSFXIndex++;
		if (spawnSFXIndex > manager.sfx.sfxEnemySpawns.Length - 1)
		{
			spawnSFXIndex = 0;
		}
	}

	/// <summary>
	/// The cluster is placed at pos while the chester starts at (0,-100); the chester is registered
	/// and the cluster finalized before any guards are added, so the guards join through SetCluster
	/// afterward. Each call uses the next goldenClusterId in its name.
	/// </summary>
	protected ClusterChester CreateChester(int cdIndex, int pieceIndex, ChesterType chesterType, Vector2 pos, bool reverse = false, bool addGuards = false, int clusterID = -1)
	{
		ClusterChester cluster = Instantiate<ClusterChester>(manager.PreChesterCluster, pos, Quaternion.identity);
		goldenClusterId++;
		cluster.Init("ChesterCluster" + goldenClusterId, manager, clusterID);

		cluster.SetChesterType(chesterType, reverse);

		PlaySpawnSFX();

		Chester chester = GameObject.Instantiate<Chester>(manager.PreChester, new Vector3(0.0f, -100.0f), Quaternion.identity);
		chester.Init(manager, cluster, cdIndex, pieceIndex);
		chester.InitEnemy(manager, cluster);
		cluster.RegisterChester(chester);
		cluster.FinalizeCluster();

		if (addGuards)
		{
			// Four guards sit 0.8 units from pos at 45, 135, 225 and 315 degrees, move outward
			// along that angle, guard the chester and match its flip.
			for (int i = 0; i < 4; i++)
			{
				float angle = 45.0f + (i * 90);
				float dist = 0.8f;

				EnemyFodder f = Instantiate(manager.PreFodderGuard, pos + Geom.ToVectorDeg(dist, angle), Quaternion.identity);
				f.InitSpawn(manager, 0.7f, angle, true);
				f.SetCluster(cluster);
				f.GuardedObject = chester.gameObject;
				f.SetMoveAngle(angle);
				f.Flip(chester.IsFlipped());
			}
		}
		return cluster;
	}

	/// <summary>
	/// Converts polar length and direction in degrees to a position and defers to the positional
	/// overload.
	/// </summary>
	protected ClusterChester CreateChester(int cdIndex, int pieceIndex, ChesterType chesterType, float length, float direction, bool reverse = false, bool addGuards = false, int clusterID = -1)
	{
		Vector2 pos = Geom.ToVectorDeg(length, direction);
		return CreateChester(cdIndex, pieceIndex, chesterType, pos, reverse, addGuards, clusterID);
	}

	/// <summary>
	/// Circle-type chester; by default it targets a length of 7.5 and vanishes after 15.
	/// </summary>
	protected void CreateChesterCircle(int cdIndex, int pieceIndex, Vector2 pos, float targetLength = 7.5f, float vanishDelay = 15.0f, int clusterID = -1)
	{
		ClusterChester chester = CreateChester(cdIndex, pieceIndex, ChesterType.Circle, pos, false, false, clusterID);
		chester.InitCircle(targetLength, vanishDelay, false);
	}

	protected void CreateChesterLoopDuLoop(int cdIndex, int pieceIndex, ChesterType chesterType, Vector2 pos, bool reverse, float length, float vanishDelay = 0.0f, int clusterID = -1)
	{
		ClusterChester chester = CreateChester(cdIndex, pieceIndex, chesterType, pos, reverse, false, clusterID);
		chester.InitLoopDuLoop(length, vanishDelay);
	}

	protected void CreateChesterVertical(int cdIndex, int pieceIndex, ChesterType chesterType, Vector2 pos, bool reverse, float vanishDelay = 1.0f, int clusterID = -1)
	{
		ClusterChester chester = CreateChester(cdIndex, pieceIndex, chesterType, pos, reverse, false, clusterID);
		chester.InitVertical(pos, vanishDelay);
	}

	protected void CreateChesterSquare(int cdIndex, int pieceIndex, Vector2 pos, bool reverse, int clusterID = -1)
	{
		ClusterChester chester = CreateChester(cdIndex, pieceIndex, ChesterType.InvaderSquare, pos, reverse, false, clusterID);
		chester.InitInvaderSquare();
	}


	/// <summary>
	/// Spaces number fodders evenly on a ring: the default 16 gives 22.5 degrees apart. Flip is
	/// toggled before first use, so the first fodder gets false and they alternate. With number 0
	/// the loop does not run but the cluster is still made and the spawn sound still plays.
	/// </summary>
	protected void CreateFodderCircle(int number = 16, float spawnLength = 3.75f, float baseDirection = 0.0f, int clusterID = -1)
	{
		bool flip = true;

		EnemyCluster fodderCluster = Instantiate(PrefabCluster, Vector3.zero, Quaternion.identity);
		fodderClusterId++;
		fodderCluster.Init("FodderCircleCluster" + fodderClusterId, this.manager, clusterID);
		PlaySpawnSFX();
		float offAngle = 360.0f / number;
		for (int i = 0; i < number; i++)
		{
			flip = !flip;
			// Geom.ToVectorDeg here, as the other spawners use.
			Vector2 spawnPos = Geom.ToVectorDeg(spawnLength, baseDirection + offAngle * i);
			EnemyFodder fodder = Instantiate(manager.Pre_Fodder, spawnPos, Quaternion.identity);
			fodder.InitSpawn(manager, spawnLength, baseDirection + offAngle * i, flip);
			// Every ring fodder is set to 1 HP, regardless of what the prefab holds.
			fodder.HP = 1;
			fodder.InitEnemy(manager, fodderCluster);
		}
	}

	public void SetClusterHits(int clusterID, int maxHits)
	{
		manager.SetMaxHit(clusterID, maxHits);
	}

	public void StartTimer()
	{
		manager.SetTimerActive(true);
	}

}
