/*
 * Runs one of several scripted enemy-wave patterns, picked by calling one Prep method that sets
 * the timers and assigns updatestate to the matching routine. Update calls that delegate every
 * frame, so a Prep must run before the first Update. Fields such as spawndelay, duration,
 * spawnDirection, spawnIndex, tick and reverse are shared, and each pattern gives them its own
 * meaning. The routines count down with manager.deltatime and end the cluster by calling DoDestroy
 * and destroying its GameObject. The removeType set by a Prep decides how RemoveEnemy drops
 * enemies and sets NoPoints.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using N=NumExtensions;
using G=Geom;
using TMPro;

public class EnemyClusterSpecial:EnemyCluster{
	
	/// <summary>
	/// Defaults to Normal, the first enum value, so a Prep that leaves it unset falls through to
	/// base.RemoveEnemy.
	/// </summary>
	RemoveType removeType;
	delegate void UpdateState();
	/// <summary>
	/// The per-pattern routine that Update runs each frame; only the Prep methods assign it.
	/// </summary>
	UpdateState updatestate;
	
	enum RemoveType{
		Normal,
		RemoveNoDestroy,
		RemoveNoPoints,
	}
	
	Vector2 velocity;
	float spawndelay;
	float spawnDirection;
	float spawnFactor;
	float completeDelay;
	/// <summary>
	/// Some patterns end when this reaches zero. Others keep spawning only while it is at least
	/// 2.5, which leaves the last 2.5 seconds free of spawns.
	/// </summary>
	float duration = 15;
	float difficultyFactor;
	int spawns;
	Vector2 prevPos;
	
	EnemyBase PreEnemy;
	EnemyCluster PreCluster;
	List<EnemyCluster> clusters;
	List<int> patternList;
	int spawnIndex;
	bool reverse;
	MonoPoolEnemy<EnemyBase> enemyPool;
	
	bool centerGoat;
	
	int tick;
	GameObject miniboss;
	LevelManager_Survival level;
	/// <summary>
	/// Counts down with Time.deltaTime rather than manager.deltatime, so it runs on Unity frame
	/// time.
	/// </summary>
	public float bossHUDDelay;

	/// <summary>
	/// Stored by InitCluster and run by FinalizeCluster in place of the base finalization.
	/// </summary>
	System.Action prepAction;
	

	[SerializeField]AudioClip sfxSpawnInvader;

	void Awake(){
	}

	void Update(){

		updatestate();
		
		// The HUD is shown only on the frame the countdown crosses zero, so each ShowBossHUD call
		// shows it once.
		if(this.bossHUDDelay>0){
			this.bossHUDDelay-= Time.deltaTime;
			if(this.bossHUDDelay<=0){
				this.manager.bossHUD.Show();
			}
		}		
		
		// Unity's == treats destroyed clusters as null. At most one is pruned per frame, and the
		// loop breaks because changing a list while a foreach walks it throws.
		if(clusters!=null){
			foreach(EnemyCluster cluster in clusters){
				if(cluster==null){
					clusters.Remove(cluster);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Because FinalizeCluster runs prepAction, this must be called before the cluster is
	/// finalized.
	/// </summary>
	public void InitCluster(string id, GameManager manager, LevelManager_Survival level, System.Action prepAction){
		
		this.level = level;
		Init(id, manager);
		this.prepAction = prepAction;
	
	}
	
	public void ShowBossHUD(float delay){
		this.bossHUDDelay = delay;
	}
	
	public override void FinalizeCluster(){
		
		prepAction();
		
	}
	
	public void SetEnemyPrefab(EnemyBase EnemyPrefab){
		this.PreEnemy = EnemyPrefab;
	}
	
	public void SetEnemyPool(MonoPoolEnemy<EnemyBase> enemyPool){
		this.enemyPool = enemyPool;
	}
	
	public void SetClusterPrefab(EnemyCluster cluster){
		this.PreCluster = cluster;
	}

	public void PrepWyrms(){		
		updatestate = new UpdateState(UpdateWyrms);
	}

	public void PrepSaturnNight(){
		// The angle points from the world origin to the cluster's own position.
		spawnDirection = G.DegAngle(Vector2.zero, this.transform.position);
		removeType = RemoveType.RemoveNoDestroy;
		updatestate = new UpdateState(UpdateSaturnNight);
		duration = 20;
	}

	public void PrepBubbleTrouble(){
		updatestate = new UpdateState(UpdateBubbleTrouble);
		duration = 15;
	}

	
	public void PrepUpDownLeftRight(){
		updatestate = new UpdateState(UpdateUpDownLeftRight);
		duration = 15;
	}

	/// <summary>
	/// Drops at most one stale entry per frame, breaking so the enumeration stays valid. The
	/// cluster ends once Enemies is empty.
	/// </summary>
	public void UpdateWyrms(){
		foreach(EnemyBase enemy in Enemies){
			
			if(enemy.IsPooled){
				if(enemy.gameObject.activeInHierarchy || enemy!=null){
					continue;
				}else{
					Enemies.Remove(enemy);
					break;
				}
			}else if(enemy==null){
				Enemies.Remove(enemy);
				break;
			}

			
		}
		
		if(Enemies.Count <= 0){
			DoDestroy();
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Stacks the existing enemies upward in a column starting at y 7, one unit apart: the third
	/// enemy sits at y 9.
	/// </summary>
	public void PrepRainCluster(){
		removeType = RemoveType.RemoveNoDestroy;
		updatestate = new UpdateState(UpdateRain);
		velocity = new Vector2(0,-0.07f);
		spawndelay = 1;
		duration = 10f;
		float counter = 7; 
		centerGoat = false;
		foreach(EnemyBase enemy in Enemies){
			enemy.SetPos(new Vector2(N.Slingr(9),counter));
			enemy.transform.localEulerAngles = new Vector3(0,0,N.Slingr(35));
			counter +=1;
		}
	}

	public void PrepGoatRift(){
		updatestate = new UpdateState(UpdateGoatRift);
		spawndelay = 1;
		duration = 0;
		level.ShowHordeHole(0);
		level.ShowHordeHole(1);
		level.ShowHordeHole(2);
		level.ShowHordeHole(3);
	}

	public void PrepBatSupport(){
		removeType = RemoveType.RemoveNoPoints;
		updatestate = new UpdateState(UpdateBatSupport);
		spawndelay = 2;
		spawnDirection = 45 + 90*N.Random(4);
	}

	public void PrepBatHole(){
		removeType = RemoveType.RemoveNoPoints;
		updatestate = new UpdateState(UpdateBatHole);
		spawndelay = 3;
		clusters = new List<EnemyCluster>();
	}

	public void PrepBatsEverywhere(){
		spawnDirection = G.DegAngle(Vector2.zero, this.transform.position);
		removeType = RemoveType.RemoveNoDestroy;
		updatestate = new UpdateState(UpdateBatsEverywhere);
		spawnIndex = 0;
	}
	
	void UpdateRain(){
		
		// The fall speed grows by 0.00025 per tStep and is capped at -0.12 per tStep.
		velocity.y -= 0.00025f*manager.tStep;
		if(velocity.y<-0.12){
			velocity.y=-0.12f;	
		}
		foreach(EnemyBase enemy in Enemies){
			
			Vector2 tpos = enemy.GetPos();
			
			float speedFactor = 1;
			// Enemies farther than 4 from the center fall and spin faster: at x 6 the factor is 1
			// + 2 * 0.25 = 1.5.
			if (N.Abs(tpos.x) > 4){
				speedFactor = 1+(N.Abs(tpos.x)-4)*0.25f;
			}
			
			tpos+=velocity*speedFactor*manager.tStep;
			enemy.SetPos(tpos);
			
			float spin = 0.25f*manager.tStep*speedFactor;
			enemy.transform.localEulerAngles += new Vector3(0,0,enemy.IsFlipped()?spin:-spin);
			
			// Only one enemy is destroyed per frame. The loop stops there, so enemies after it in
			// the list skip movement this frame.
			if(tpos.y < -12){
				enemy.DestroyEnemy();
				break;
			}
		}
		
		duration -= manager.deltatime;
		// The rain ends only once the spawn window has passed and every enemy is gone.
		if(duration <= 0 && Enemies.Count <= 0){
			DoDestroy();
			Destroy(this.gameObject);
			return;
		}

		if(duration > 0){
			spawndelay -= manager.deltatime;
			if(spawndelay<=0){
				// The first drop waits the 1 second set in Prep, then drops follow every 0.05
				// seconds.
				spawndelay = 0.05f;
				
				float x = N.Slingr(3);
				
				// By default the x comes from 3 + N.Random(6f) and may be mirrored; the
				// N.Slingr(3) value is kept only when centerGoat is set.
				if(!centerGoat){
					x = 3+N.Random(6f);
					if(N.Chance(100)){
						x = -x;
					}
				}
				
				Vector2 startPos = new Vector2(x,9);
				
				
				EnemyBase newEnemy = enemyPool.Get();
				newEnemy.HP = 1;
				// A pooled enemy keeps its old state, so HP and position are reset before
				// InitEnemy.
				newEnemy.transform.position = startPos;
				newEnemy.SetPos(startPos);
				newEnemy.Flip(N.Chance(100));
				newEnemy.InitEnemy(manager,this);
				newEnemy.transform.localEulerAngles = new Vector3(0,0,N.Slingr(35));

				tick++;
				// centerGoat is set after a spawn, so it applies to the next one: after the 5th,
				// 10th and later multiples of 5.
				if(tick%5==0){
					centerGoat=true;
				}else{
					centerGoat=false;
				}
			}
		}
		
		
	}
	
	void UpdateBatSupport(){

		spawndelay-=manager.deltatime;
		if(spawndelay<=0){

			// The first group comes after the 2 seconds set in Prep, then one every 7 seconds.
			spawndelay = 7;

			// Unity's int Random.Range excludes the upper bound, so this turns 90 or 180 degrees.
			spawnDirection += 90*Random.Range(1,3);
			Vector2 spawnPos = Geom.ToVectorDeg(12, spawnDirection);

			EnemyClusterBat bcluster = Instantiate(PreCluster, spawnPos, Quaternion.identity) as EnemyClusterBat;
			bcluster.Init("BatCluster", manager);
			for(int i = 0; i < 5; i ++) {
				Vector2 tempPos = spawnPos;
				// The first bat sits at spawnPos and the other four ring it at 0.85, at 45, 90,
				// 135 and 180 degrees.
				if(i >= 1){
					tempPos = spawnPos+ Geom.ToVectorDeg(0.85f, 45*i);
				}
				CrystalBat newEnemy = Instantiate(PreEnemy, tempPos, Quaternion.identity) as CrystalBat;
				newEnemy.InitEnemy(manager,bcluster);
				newEnemy.Init(level,true,0.1f);
				newEnemy.NoPoints = true;
				bcluster.AddBat(newEnemy);
			}
			
			bcluster.Init(level,3);
			bcluster.FinalizeCluster();
			bcluster.SetMoveDelay(3);

		}

		// Unity's null check also holds when the miniboss is destroyed or was never set, so
		// SetMiniboss must be called before the first frame.
		if(miniboss == null){
			DoDestroy();
			Destroy(this.gameObject);
		}

	}
	void UpdateBatHole(){

		N.Step(ref spawnFactor, 0.005f * manager.tStep, 1f); 
		// The turn rate scales with spawnFactor, so the hole spins faster as spawnFactor grows.
		spawnDirection += 0.2f * spawnFactor * manager.tStep;
		// The orbit radius is 7 when spawnFactor is 0 and 5 when it is 1.
		Vector2 spawnPos = Geom.ToVectorDeg(7-2*spawnFactor, spawnDirection);

		Vector2 tPos = new Vector2(spawnPos.x, spawnPos.y);
		

		level.hordeHoles[0].SetPos(tPos);

		spawndelay-=manager.deltatime;
		if(spawndelay<=0){

			spawndelay = 7;

			// The cap counts live clusters, and Update frees slots as destroyed ones are pruned.
			// The delay resets even at the cap, so the next try comes 7 seconds later.
			if(clusters.Count < 5){
				EnemyClusterBat bcluster = Instantiate(PreCluster, tPos, Quaternion.identity) as EnemyClusterBat;
				bcluster.Init("BatCluster", manager);
				for(int i = 0; i < 5; i ++) {
					Vector2 newPos = tPos;
					if(i >= 1){
						newPos = tPos+ Geom.ToVectorDeg(0.85f, 45*i);
					}
					CrystalBat newEnemy = Instantiate(PreEnemy, newPos, Quaternion.identity) as CrystalBat;
					newEnemy.InitEnemy(manager,bcluster);
					newEnemy.Init(level,true,0.1f);
					newEnemy.NoPoints = true;
					bcluster.AddBat(newEnemy);
					manager.SparkFX(newPos);
				}
				level.hordeHoles[0].Bounce(BounceType.Soft);
				manager.HitSplodeFX(tPos, "hitsplodeSmall");
				bcluster.Init(level,3);
				bcluster.FinalizeCluster();
				bcluster.SetMoveDelay(3);
				clusters.Add(bcluster);
			}

		}

		if(miniboss == null){
			level.hordeHoles[0].Vanish();
			DoDestroy();
			Destroy(this.gameObject);
		}

	}
	
	void UpdateGoatRift(){

		N.Step(ref spawnFactor, 0.025f*manager.tStep ,1);
		N.Step(ref difficultyFactor, 0.001f*manager.tStep ,1);

		// The four holes stay 90 degrees apart while the whole ring turns faster as
		// difficultyFactor rises.
		float speed = 0.2f+1f*difficultyFactor;

		spawnDirection += speed*manager.tStep;


		// With spawnFactor and difficultyFactor both at 0 the holes sit at distance 10.
		float holeDistance = 10 - 3*Tween.EaseOut(spawnFactor) - 1.5f*difficultyFactor;

		for(int i = 0; i < 4; i ++){
			level.hordeHoles[i].SetPos(Geom.ToVectorDeg(holeDistance, spawnDirection + 90*i));
		}


		// Once the last wave leaves spawndelay at or below zero without a reset, this block is
		// skipped for good.
		if(spawndelay>0){

			spawndelay-=manager.deltatime;
			if(spawndelay<=0){

				// Difficulty rises with the wave count: at wave 6, difficultyMod is 0.5 and
				// waveDifficulty is 0.01 + 0.01 = 0.02.
				float difficultyMod = spawns/12f;

				float waveDifficulty = 0.01f+0.02f*difficultyMod;


				if(spawns < 4){

					int attempts;
					int prevIndex;
					
					// Draws up to 100 times until the hole differs from the previous one.
					// spawnIndex starts at 0, so the first wave rarely uses hole 0.
					for(prevIndex = spawnIndex, attempts = 0; prevIndex == spawnIndex && attempts < 100; attempts++){
						spawnIndex = N.Random(4);
					}
					
					Vector3 holePos = level.hordeHoles[spawnIndex].transform.position;
					level.SpawnGoatWheelHorde(holePos, waveDifficulty, level.currentClusterID);
					manager.HitSplodeFX(holePos, "hitsplodeSmall");
					level.hordeHoles[spawnIndex].Bounce(BounceType.Soft);
				}

				// Each wave gets a block of 10 IDs, so the +0 to +3 offsets used below never
				// overlap the next wave's.
				level.currentClusterID += 10;


				// Waves 4 to 10 alternate between the opposite pairs 0/2 and 1/3.
				if(spawns >= 4 && spawns < 11){

					if(reverse){
						
						level.SpawnGoatWheelHorde(level.hordeHoles[0].transform.position, waveDifficulty, level.currentClusterID);
						manager.HitSplodeFX(level.hordeHoles[0].transform.position, "hitsplodeSmall");
						level.hordeHoles[0].Bounce(BounceType.Soft);
						level.SpawnGoatWheelHorde(level.hordeHoles[2].transform.position, waveDifficulty, level.currentClusterID+1);
						manager.HitSplodeFX(level.hordeHoles[2].transform.position, "hitsplodeSmall");
						level.hordeHoles[2].Bounce(BounceType.Soft);
					}else{

						level.SpawnGoatWheelHorde(level.hordeHoles[1].transform.position, waveDifficulty, level.currentClusterID);
						manager.HitSplodeFX(level.hordeHoles[1].transform.position, "hitsplodeSmall");
						level.hordeHoles[1].Bounce(BounceType.Soft);
						level.SpawnGoatWheelHorde(level.hordeHoles[3].transform.position, waveDifficulty, level.currentClusterID+1);
						manager.HitSplodeFX(level.hordeHoles[3].transform.position, "hitsplodeSmall");
						level.hordeHoles[3].Bounce(BounceType.Soft);

					}
					
					reverse = !reverse;

				}

				// Only the last wave, number 11, opens all four holes.
				if(spawns >= 11){

					for(int i = 0; i < 4; i ++){			
						level.SpawnGoatWheelHorde(level.hordeHoles[i].transform.position, waveDifficulty, level.currentClusterID+i);
						manager.HitSplodeFX(level.hordeHoles[i].transform.position, "hitsplodeSmall");
						level.hordeHoles[i].Bounce(BounceType.Soft);
					}

				}

				spawns++;

				// Twelve waves in total (4 single, 7 paired, 1 full), then 3 seconds pass before
				// the holes vanish.
				if(spawns>=12){
					completeDelay = 3;
				}else{
					spawndelay = 1.5f;
				}
				
				
			}
		}
		
		if(completeDelay>0){
			completeDelay-=manager.deltatime;
			if(completeDelay<=0){
				level.hordeHoles[0].Vanish();
				level.hordeHoles[1].Vanish();
				level.hordeHoles[2].Vanish();
				level.hordeHoles[3].Vanish();
				DoDestroy();
				Destroy(this.gameObject);
			}
		}
		
		
	}

	/// <summary>
	/// spawndelay defaults to 0, so the first group comes on the first frame, then one every 1.75
	/// seconds. The cluster ends after the 8th group.
	/// </summary>
	void UpdateBatsEverywhere(){

		spawndelay -= manager.deltatime;
		
		if(spawndelay <= 0){
			spawndelay = 1.75f;
			
			Vector2 spawnPos = Geom.ToVectorDeg(12,spawnDirection) + new Vector2(0,0.50f);
			

			EnemyCluster spawnpatch = Instantiate(PreCluster, spawnPos, Quaternion.identity);
			spawnIndex ++;
			spawnpatch.Init("BatCluster",manager, level.currentClusterID+spawnIndex);
			

			// The bats charge back across the screen, opposite to where they spawn, with random
			// spread.
			float newSpawnDirection = spawnDirection+180+N.Slingr(15);
			
			for(int i = 0; i < 5; i ++) {
				
				// The bats line up 0.75 apart, pointing outward along spawnDirection, each shifted
				// a random distance to one side.
				Vector2 tSpawnPos = spawnPos + G.ToVectorDeg(0.75f*i, spawnDirection) + G.ToVectorDeg(0.25f + N.Slingr(0.5f), spawnDirection + (N.Chance(100)?90:270)) ;
				
				CrystalBat newEnemy = Instantiate(PreEnemy, tSpawnPos, Quaternion.identity) as CrystalBat;

				newEnemy.InitEnemy(manager,spawnpatch);
				// Later bats in the line go slightly faster: bat 0 uses 2.5 and bat 4 uses 2.7.
				newEnemy.InitChargeBat(level,0.15f,newSpawnDirection,2.5f+0.05f*i,false);
				newEnemy.IsLeader = i == 0;
				manager.SparkFX(tSpawnPos);
			}

			// Stereo pan from the x position: x 12 gives 1.2, which is clamped to 1.
			float sfxPos = N.Clamp(spawnPos.x/10f, -1f,1f);
			manager.sfx.PlayEnemyB(manager.sfx.sfxBatSpawn,1f,1f,sfxPos);


			spawnpatch.FinalizeCluster();

			spawnDirection += 90 + N.Random(180f);

			if(spawnIndex>= 8){
				manager.Level.FlashlightFadeOut();
				DoDestroy();
				Destroy(this.gameObject);
			}
			
			
			
		}
	}

	public void PrepBatWall(){
		duration = 7;
		spawndelay = 0;
		spawnDirection = G.DegAngle(Vector2.zero, this.transform.position);
		removeType = RemoveType.RemoveNoDestroy;
		// The wall moves toward the opposite direction of its spawn angle, at 0.05 per tStep.
		velocity = G.ToVectorDeg(0.05f,spawnDirection+180);
		updatestate = new UpdateState(UpdateBatWall);
		spawnIndex = 0;

		// The row runs outward on the cluster's own side. With the cluster at x 8, the bats sit at
		// x 8, 8.75 and on up to 29.75.
		float xDir = -0.75f;

		if(transform.position.x>0){
			xDir = 0.75f;
		}

		for(int i = 0; i < 30; i ++){

			Vector3 spawnPos = this.transform.position+new Vector3 (xDir*i, N.Slingr(6));
			// Only the first bat, while tick is still 0, is placed at world y 0 instead of using
			// the random offset.
			if(tick==0){
				spawnPos.y = 0;
			}

			CrystalBat newEnemy = Instantiate(PreEnemy, spawnPos, Quaternion.identity) as CrystalBat;

			newEnemy.InitEnemy(manager,this);
			newEnemy.Init(level, false, 0);
			newEnemy.InitFreeBat(false);
			newEnemy.InitFlip(transform.position.x>0);
			newEnemy.batIndex = 0;
			newEnemy.AnimAttack();

			manager.SparkFX(spawnPos);

			tick++;
		}

	}

	void UpdateBatWall(){

		
		foreach(EnemyBase enemy in Enemies){

			Vector2 tpos = enemy.GetPos();

			tpos+=velocity*manager.tStep;
			enemy.SetPos(tpos);


			// Bats are destroyed once they pass x 12 on the side opposite the start, one per
			// frame.
			if(transform.position.x>0){
				if(tpos.x<-12){
					enemy.DestroyEnemy();
					break;
				}
			}else{
				if(tpos.x>12){
					enemy.DestroyEnemy();
					break;
				}
			}
		}
		
		duration -= manager.deltatime;
		if(duration <= 0 && Enemies.Count <= 0){
			manager.Level.FlashlightFadeOut();
			DoDestroy();
			Destroy(this.gameObject);
		}

	}
	
	public void PrepGoatPhallanx(){
		spawndelay = 0;
		removeType = RemoveType.RemoveNoDestroy;
		spawns = 15;
		// -100 never matches a row index, so the first draw is never compared against a real
		// previous row.
		spawnIndex = -100;
		tick = 0;
		updatestate = new UpdateState(UpdateGoatPhallanx);

		reverse = N.Random(100f) < 50;
		this.patternList = new List<int>();
		// 0 is left out at first because the first row always uses 0. The refill below includes
		// it.
		patternList.Add(-3);
		patternList.Add(-2);
		patternList.Add(-1);
		patternList.Add(1);
		patternList.Add(2);
		patternList.Add(3);
	}
	
	void UpdateGoatPhallanx(){
		

		if(spawns>0){
			spawndelay -= manager.deltatime;
			if(spawndelay<=0){
				// The delay shrinks as rows go by, down to a floor of 0.5: tick 4 gives 0.8, and
				// tick 10 or more gives 0.5.
				spawndelay = 1f-tick*0.05f;
				
				if(spawndelay<0.5f){
					spawndelay = 0.5f;
				}
				
				int newIndex = 0;
				
				if(tick > 0){
					newIndex = patternList.RandomRemove();
					// Draws once more if the row repeats the last one; a second repeat is kept.
					if(newIndex==spawnIndex){
						newIndex = patternList.RandomRemove();
					}
				}
				
				spawnIndex = newIndex;
				
				tick++;
				// Rows alternate between x 3 and x -3 with mirrored angles.
				if(reverse){
					level.CreateGoatBox(new Vector2(3,spawnIndex),5,1, new Vector2(0.85f,0.85f), 3, 0,GoatAttackType.Row,180,0.25f,0, level.currentClusterID);
				}else{
					level.CreateGoatBox(new Vector2(-3,spawnIndex),5,1,new Vector2(0.85f,0.85f), 3, 180, GoatAttackType.Row,0,0.25f,0, level.currentClusterID);
				}
				
				if(patternList.Count <= 0){
					patternList.Add(-3);
					patternList.Add(-2);
					patternList.Add(-1);
					patternList.Add(0);
					patternList.Add(1);
					patternList.Add(2);
					patternList.Add(3);
				}
				reverse = !reverse;
				
				spawns--;
				if(spawns<=0){
					duration = 2.5f;
				}
			}
		}
		
		// duration counts down whenever it is positive, including its starting value, and the
		// cluster ends when it reaches zero. After the last row it is set to 2.5.
		if(duration>0){
			duration-=manager.deltatime;
			if(duration<=0){
				DoDestroy();
				Destroy(this.gameObject);
			}
		}
		
	}
	
	void UpdateSaturnNight(){

		if(duration>=2.5f){

			spawndelay-=manager.deltatime;
			if(spawndelay <= 0){

				// The first wave comes on the first frame, since spawndelay starts at 0, then one
				// every 2.75 seconds.
				spawndelay = 2.75f;
				
				Vector2 spawnPos = Geom.ToVectorDeg(5,spawnDirection);
				Vector2 spawnOffset = new Vector2(1.8f,0);
				
				if(N.Chance(100)){
					spawnOffset.x = -1.8f;
				}
				// The target lies at distance 9 along spawnDirection, shifted 1.8 to a random
				// side.
				Vector2 spawnTarget = spawnOffset + Geom.ToVectorDeg(9,spawnDirection);
				
				spawnIndex++;
				level.CreateInvaderBoxLV1(spawnTarget, spawnDirection+180, 3,3, 0.5f, 0.01f, spawnOffset.x>0, Mathf.Abs(spawnPos.y)>1, level.currentClusterID + spawnIndex);
				manager.sfx.PlayOneShotStrong(sfxSpawnInvader,0.7f);
			
				
				
				// The next wave turns by a multiple of 90 degrees in a random direction.
				if(N.Chance(100)){
					spawnDirection += 90 + 90*N.Random(3);
				}else{
					spawnDirection -= 90 + 90*N.Random(3);
				}
			
			
				
				
			}
		}
		
		duration-=manager.deltatime;
		if(duration<=0){
			manager.Level.FlashlightFadeOut();
			DoDestroy();
			Destroy(this.gameObject);
		}
	}
	
	void UpdateBubbleTrouble(){

		if(duration>=2.5f){

			spawndelay-=manager.deltatime;

			if(spawndelay <= 0){


				spawndelay = 1;
				float xPos = N.Slingr(8);
				int attempts = 0;
				float yPos = 9;
				float yAngle = 270f;
				// reverse starts false, so waves start at the bottom (y -9, heading 90) and then
				// alternate with the top.
				if(!reverse){
					yPos = -9;
					yAngle = 90f;
				}
				reverse = !reverse;
				// Rerolls up to 100 times while xPos is within 2.5 of prevPos.x. prevPos is not
				// assigned in this class, so the check is against x 0.
				for(; N.Abs(prevPos.x-xPos) < 2.5f && attempts < 100; xPos = N.Slingr(8), attempts++){

				}
				
				spawnIndex++;
				level.CreateBubbleFoddersWaving(level.PreFodderFreeLV1, new Vector2(xPos, yPos), 5 ,4,yAngle,1.5f,level.currentClusterID+spawnIndex);
			}
		}

		duration-=manager.deltatime;
		if(duration<=0){
			
			DoDestroy();
			Destroy(this.gameObject);
		}
	}
	
	void UpdateUpDownLeftRight(){

		if(duration>=2.5f){

			spawndelay-=manager.deltatime;

			if(spawndelay <= 0){


				spawndelay = 1;
				
				Vector2 spawnPos = Vector2.zero;
				int spawnAngle = 0;
				
				float spawnVelocity = 4;
				
				// spawnIndex selects one of four scripted waves, one per second, and relies on
				// starting at 0.
				if(spawnIndex == 0){
					spawnPos = new Vector2(5.5f,0);
					spawnAngle = 180;
				}
				
				if(spawnIndex == 1){
					spawnPos = new Vector2(-3.5f,2);
					spawnAngle = 0;
					spawnVelocity = 4;
				}
				
				if(spawnIndex == 2){
					spawnPos = new Vector2(1.8f,3.75f);
					spawnAngle = 270;
					spawnVelocity = 3;
				}
				
				if(spawnIndex == 3){
					spawnPos = new Vector2(-1.8f,-3.75f);
					spawnAngle = 90;
					// The fourth wave pushes the next spawn past the remaining 5 seconds, so the
					// cluster ends with no further waves.
					spawndelay = 30;
					duration = 5;
					spawnVelocity = 2f;
				}
				
				spawnIndex++;
				level.CreateBubbleFoddersWaving(level.PreFodderFreeLV1, spawnPos,5,spawnVelocity,spawnAngle+0f,0.5f, level.currentClusterID+spawnIndex);
			}
		}

		duration -=manager.deltatime;
		if(duration<=0){
			DoDestroy();
			Destroy(this.gameObject);
		}

	}
	
	public override void RemoveEnemy(EnemyBase enemy){
		
		// NoPoints becomes true once any removed enemy has NoPoints, and then stays true. The base
		// removal is skipped.
		if(removeType == RemoveType.RemoveNoDestroy){
			if(!NoPoints){
				NoPoints = enemy.NoPoints;
			}

			Enemies.Remove(enemy);
			return;
		}
		
		// Every removal forces NoPoints on, whatever the enemy had.
		if(removeType == RemoveType.RemoveNoPoints){
			NoPoints = true;
			Enemies.Remove(enemy);
			return;
		}
		
		base.RemoveEnemy(enemy);
		
	}

	public void SetMiniboss(GameObject miniboss){

		this.miniboss = miniboss;

	}

	public void SetSpawnDirection(float dir){
		this.spawnDirection = dir;
	}
}
