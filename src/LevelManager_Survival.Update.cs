/*
 * Drives the survival mode of the elevator level once per frame. It fades the scene and music in,
 * then counts down a challenge timer that ticks, pulses and switches biome at the 29.5 s mark.
 * When the timer runs out, it clears the field and starts the next challenge pattern. Between
 * challenges, CheckEnemySpawn walks the current wave pattern and creep clusters refill whenever
 * they report ready; during the final challenge, Update instead rotates scripted waves, creep
 * clusters and four scripted challenges using counters. The squad builders below are wave actions
 * that read squadIndex, flipSide and currentClusterID, which the spawn code sets just before
 * invoking them.
 */
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
public partial class LevelManager_Survival : LevelManager_Elevator
{
	/// <summary>
	/// Runs once per frame and returns early while the manager is paused, so every countdown here
	/// freezes with the pause. tStep scales the frame-based fades and tg scales the challenge
	/// timer.
	/// </summary>
	public override void Update ()
	{
		float tStep = manager.tStep;
		float tg = manager.tg;
		if(manager.IsPause)
		{
			return;
		}
		// Muffles the music while game time is slowed; the final-wave and fade-in blocks further
		// down call AdjustMusicCutoff again later in the same frame.
		if(manager.TimeFactor<0.9f)
		{
			GameInfo.gamemaster.music.AdjustMusicCutoff(1000f);
		}
		// Counts down with manager.deltatime; on the frame it crosses zero one secret chester is
		// created and secretChesterNum advances, after which this guard stays false.
		if(secretChesterDelay>0)
		{
			secretChesterDelay-=manager.deltatime;
			if(secretChesterDelay<= 0f)
			{
				CreateChesterSecret(secretChesterCDIndex,secretChesterNum, ChesterType.Secret, Geom.ToVectorDeg(100f,0f),NumExtensions.Chance(100f));
				secretChesterNum++;
			}
		}
		if(isFinalWave)
		{
			// Before the final creeps start, the remaining challenge time sets the mood: colFactor
			// is 1 minus the FindMidFactor of challengeDelay over 0 to 30, lowering both pitches
			// by up to half and darkening the overlay to at most 0.15 alpha. Example: a factor of
			// 0.4 gives cutoff 8800, pitch 0.7 and alpha 0.09.
			if(!finalCreepsStarted)
			{
				float factor = NumExtensions.FindMidFactor(challengeDelay,0,30);
				GameInfo.gamemaster.music.AdjustMusicCutoff(22000f*factor);
				float colFactor = 1f-factor;
				GameInfo.gamemaster.music.SetPitchA(1f-colFactor*0.5f);
				GameInfo.gamemaster.music.SetPitchB(1f-colFactor*0.5f);
				fade.enabled = true;
				fade.color = new Color(0,0,0,colFactor*0.15f);
			}
			else if(finalCreepFactor<1f)
			{
				// After the final creeps start, finalCreepFactor climbs toward 1 and undoes that
				// darkening: at 0 it matches the fully dark state (pitch 0.5, alpha 0.15, cutoff
				// 0) and at 1 it restores pitch 1, cutoff 22000 and a clear overlay.
				finalCreepFactor.Step(0.001f*manager.tStep,1f);
				GameInfo.gamemaster.music.AdjustMusicCutoff(22000f*finalCreepFactor);
				GameInfo.gamemaster.music.SetPitchA(0.5f+0.5f*finalCreepFactor);
				GameInfo.gamemaster.music.SetPitchB(0.5f+0.5f*finalCreepFactor);
				fade.color = new Color(0,0,0,0.15f-0.15f*finalCreepFactor);
			}
		}
		if(isSpecialEvent)
		{
			chaosWave.Update();
		}
		if(flashlightDelay>0f)
		{
			flashlightDelay-=manager.deltatime;
			if(flashlightDelay<=0f)
			{
				FlashlightFadeIn();
			}
		}
		
		// Keeps the space backdrop direction a quarter turn behind the elevator direction every
		// frame.
		space.direction = elevatorDirection-90f;
		// Opening fade from black: alpha falls as fadeFactor rises, and the cutoff opens from 1000
		// to 22000. The timer starts ticking only once the fade finishes, and only then does it
		// slide in via timerAppearFactor. Because this runs after the final-wave block, it
		// overwrites that block's fade colour while the fade is still running.
		if(fadeFactor<1)
		{
			NumExtensions.Step (ref fadeFactor,0.01f * tStep,1f);
			fade.color = new Color(0,0,0,1f-fadeFactor);
			GameInfo.gamemaster.music.AdjustMusicCutoff(1000f+21000f*fadeFactor);
			if(fadeFactor>=1f)
			{
				tickTime = true;
			}
		}
		else if(timerAppearFactor<1f)
		{
			NumExtensions.Step(ref timerAppearFactor,0.05f * tStep,1f);
			AdjustTimerPos();
		}

		// Timer
		if (tickTime)
		{
			// The countdown uses Unity's Time.deltaTime scaled by tg, not manager.deltatime;
			// preChallengeDelay keeps the old value for the one-frame crossing test below.
			if(challengeDelay >0)
			{
				float preChallengeDelay = challengeDelay;
				challengeDelay -= Time.deltaTime*tg;
				UpdateProgressBar();
				// The custom formats print only the seconds component and the hundredths, so a
				// delay of 75.25 shows 15 and 25.
				TimeSpan ts = TimeSpan.FromSeconds(challengeDelay);
				txtTimeSec.text = ts.ToString(@"ss");
				txtTimeMS.text = ts.ToString(@"ff");
				// timeFX is a one-second accumulator in real time. Each time it runs out, 1 is
				// added back, so any overshoot carries into the next second and the ticks keep a
				// steady rhythm. tickFactor is reset to restart the timer pulse. None of this runs
				// while tg is near zero.
				if(tg>0.0001f&&timeFX>0)
				{
					timeFX-=Time.deltaTime;
					if(timeFX<=0)
					{
						timeFX+=1f;
						tickFactor = 0f;
						// A tick sounds only when the remaining time has dropped to the next
						// whole-second threshold and that threshold is at least 1. The pitch is
						// 1.5 minus half the FindMidFactor of the threshold, so it rises toward
						// 1.5 as the factor falls. Final waves use a 0 to 29 range; normal ones
						// use 0 to 5 and also pulse the progress bar.
						if(isFinalWave)
						{
							if(challengeDelay<=tickThreshold&&tickThreshold>0.99f)
							{
								float pitch = 1.5f - 0.5f*NumExtensions.FindMidFactor(tickThreshold,0f,29f);
								manager.sfx.PlayStrong(sfxTickFinal,1f,pitch,0f);
								tickThreshold--;
							}
						}
						else if(challengeDelay<=tickThreshold&&tickThreshold>0.99f)
						{
							float pitch = 1.5f - 0.5f*NumExtensions.FindMidFactor(tickThreshold,0f,5f);
							manager.sfx.PlayStrong(sfxTick,1f,pitch,0f);
							tickThreshold--;
							progressPulse = true;
						}
					}
				}
				// This fires on exactly one frame, the one that crosses 29.5 s. Comparing against
				// the value before subtraction prevents a repeat. The first crossing is skipped so
				// the opening biome stays. No biome (None), or the biome already targeted, never starts
				// a transition.
				if(challengeDelay<=29.5f && preChallengeDelay>29.5f)
				{
					if(firstBiome == true)
					{
						firstBiome = false;
					}
					else
					{
						BiomeType nextBiome = currentChallengePattern.GetNextBiome();
						if((nextBiome!=BiomeType.None)&&(nextBiome != biomoToGoto))
						{
							StartBiomeTransition(nextBiome);
						}
					}
				}
				// In the last five seconds the timer grows: timerScaleBonus is 1.5 minus half the
				// FindMidFactor of the remaining time over 0 to 5, plus 0.1 on the final wave.
				if(challengeDelay<=5f)
				{
					timerScaleBonus = 1.5f-0.5f*NumExtensions.FindMidFactor(challengeDelay,0,5);
					if(isFinalWave)
					{
						timerScaleBonus+=0.1f;
					}
				}
				// Runs on the frame the delay reaches zero; afterwards the enclosing
				// challengeDelay>0 check is false, so it does not repeat. The field is emptied
				// (hits, wave, enemies, asteroids) before the challenge action runs, and the creep
				// cluster's delay is set to Int32.MaxValue.
				if(challengeDelay<=0)
				{
					isChallenge = true;
					// Each new wave or challenge moves currentClusterID up by 100. The squad
					// builders below add at most 2 to it, so ID blocks from different waves do not
					// overlap.
					currentClusterID+=100;
					HideTimer();
					progressPulse = false;
					renderProgressBar.color = new Color(0.8f,0.64f,0.5f);
					manager.WipeClassicHits();
					currentWave = null;
					ClearEnemies();
					ClearAsteroids();
					if(creepClusterA!=null)
					{
						creepClusterA.SetCreepDelay(System.Int32.MaxValue);
					}
					
					currentChallenge = currentChallengePattern.GetChallenge();
					currentChallenge.action();
					ShowChallengeTitle(currentChallenge.title,currentChallenge.titleDelay);
					// challengeLV advances only when the pattern reports CheckProceed, and is
					// clamped to the last pattern. waveLevel also advances by one per challenge up
					// to the last wave pattern, but takes effect only when CheckEnemySpawn next
					// loads wavePatterns[waveLevel].
					if(currentChallengePattern.CheckProceed())
					{
						challengeLV++;
						if(challengeLV>challengePatterns.Count-1)
						{
							challengeLV=challengePatterns.Count-1;
						}
						currentChallengePattern = challengePatterns[challengeLV];
					}
					if(waveLevel<wavePatterns.Count-1)
					{
						waveLevel++;
					}
				}
			}
		}
		// The title slides in while challengeTitleDelay is positive and slides out afterwards; the
		// factor steps per frame, not by tStep. With EaseOut at 0 the title sits at y 7.5 with
		// scale 0.75; at 1 it sits at y 3 with scale 0.35.
		if(challengeTitleDelay>0)
		{
			challengeTitleFactor.Step (0.035f,1f);
		}
		else
		{
			challengeTitleFactor.Step (0.05f,0f);
		}
		float titleY = 7.5f+-4.5f* Tween.EaseOut(challengeTitleFactor);
		txtTitle.transform.localPosition = new Vector3(0,titleY,0);
		float titleScale = 0.75f+-0.4f*Tween.EaseOut(challengeTitleFactor);
		txtTitle.transform.localScale =new Vector3(titleScale,titleScale,1);
		challengeTitleDelay -=Time.deltaTime;
		poolGoat.Update();
		
		// Timer pulse: after each tick tickFactor is 0, so the scale jumps to 1.1 times the bonus
		// and eases back as tickFactor returns to 1. The bonus is applied once more when the scale
		// is written to the transform.
		if(tickFactor<1f)
		{
			timerScale=(1.1f-0.1f*tickFactor)*timerScaleBonus;
			tickFactor.Step(0.1f,1f);
		}
		timer.transform.localScale = new Vector3(timerScale*timerScaleBonus,timerScale*timerScaleBonus);
		
		// Destroyed Unity objects compare equal to null. Only one dead asteroid is removed per
		// frame, and the loop must break right after Remove, because continuing to enumerate a
		// standard collection after changing it throws.
		if(asteroids!=null)
		{
			foreach(Asteroid asteroid in asteroids)
			{
				if(asteroid==null)
				{
					asteroids.Remove(asteroid);
					break;
				}
			}
		}
		UpdateLommelykt();
		CheckEnemySpawn();
		UpdateBackgroundStuff();
		UpdateLevelSFX();
		// finalTime counts time spent in the final challenge; once it reaches 60, creep refills
		// switch to the B layouts.
		if(isFinalChallenge)
		{			
			finalTime+=manager.deltatime;
			// Spawns one LoopDuLoop chester every 15 units of time. pieceIndex cycles 0 to 3 and
			// cdIndex advances after every fourth piece; once cdIndex reaches 15 the delay is not
			// re-armed, which ends the series. The ID is 10000000 + cdIndex*100 + pieceIndex, so
			// cdIndex 2, piece 3 gives 10000203.
			if(chesterDelay>0)
			{
				chesterDelay-=manager.deltatime;
				if(chesterDelay<=0)
				{
					CreateChesterLoopDuLoop(cdIndex,pieceIndex,ChesterType.LoopDuLoop,new Vector2(0,-100),NumExtensions.Random(100f)<50f,5f,0.01f,10000000+cdIndex*100+pieceIndex);
					pieceIndex++;
					if(pieceIndex>=4)
					{
						pieceIndex=0;
						cdIndex++;
					}
					if(cdIndex<15)
					{
						chesterDelay = 15;
					}
				}
			}
			// Takes one step only when no wave is running, the creep cluster is ready and no final
			// challenge is active. Every fifth step refills creeps three levels higher; the others
			// launch the next final challenge when its 3 + Random(3) counter runs out, or
			// otherwise play the next scripted wave. Starting a challenge or a wave sets
			// finalChallenge or currentWave, which blocks this branch.
			if(creepLvA>= 0&&currentWave==null)
			{
				if(creepClusterA.ReadyForNextWave&&!finalChallenge)
				{
					finalCreepStep--;
					if(finalCreepStep<=0)
					{
						creepLvA+=3;
						finalCreepStep=5;
						if(finalTime>=60)
						{
							NextCreepClusterB();
						}
						else
						{
							NextCreepClusterA();
						}
					}
					else
					{
						finalChallengeStep--;
						if(finalChallengeStep<=0)
						{
							finalChallengeStep=3+NumExtensions.Random(3);
							finalChallenge=true;
							// finalChallengeIndexes is read cyclically. Values 0 to 3 pick one of
							// four scripted challenges; any other value starts none while still
							// setting finalChallenge.
							int nextChallenge = finalChallengeIndexes[finalChallengeIndex];
							finalChallengeIndex++;
							if(finalChallengeIndex>=finalChallengeIndexes.Length)
							{
								finalChallengeIndex=0;
							}
							if(nextChallenge == 0)
							{
								FinalSharkShip();
							}
							if(nextChallenge == 1)
							{
								FinalVario();
							}
							if(nextChallenge == 2)
							{
								FinalValchemist(NumExtensions.Random(3));
							}
							if(nextChallenge == 3)
							{
								FinalLaserShark(NumExtensions.Random(3));
							}
						}
						else
						{
							currentClusterID+=100;
							// Final waves come from finalWavePattern in a loop. waveTime starts at
							// -0.5, so CheckSpawn first receives negative times.
							currentWave = new EnemyWaveSurvival();
							squadIndex = finalWavePattern[finalWaveIndex].squadID;
							finalWavePattern[finalWaveIndex].action(currentWave);
							finalWaveIndex++;
							if(finalWaveIndex>=finalWavePattern.Count)
							{
								finalWaveIndex = 0;
							}
							flipSide = !flipSide;
							waveTime = -0.5f;
						}
						
					}
					
				}
			}
		}
		else
		{
			// Outside the final challenge, a new random creep cluster is started whenever the
			// current one is ready.
			if(creepLvA>= 0&&creepClusterA.ReadyForNextWave)
			{
				NextCreepClusterA();
			}
		}
		UpdateBulletPool();
	}
	
	/// <summary>
	/// Hides the countdown text, the wave counter and the progress bar once a challenge begins.
	/// </summary>
	void HideTimer()
	{
		txtTimeSec.enabled = false;
		txtTimeMS.enabled = false;
		txtTimeMiddle.enabled = false;
		txtWavesRemain.enabled = false;
		progressBar.SetActive(false);
	}
	/// <summary>
	/// Starts the first wave from wavePatterns[waveLevel] when startWaveDelay runs out, then chains
	/// waves. A wave is replaced only once CheckSpawn reports WaveComplete and no object tagged
	/// Cluster remains. Later waves reuse currentWavePattern, so a raised waveLevel is picked up
	/// only at the next start delay. DEBUGNoSpawn stops new waves but still lets the current one
	/// finish.
	/// </summary>
	protected override void CheckEnemySpawn()
	{
		if(!manager.DEBUGNoSpawn)
		{
			if(startWaveDelay>0)
			{
				startWaveDelay-=manager.deltatime;
				if(startWaveDelay<=0)
				{
					currentClusterID+=100;
					currentWavePattern = wavePatterns[waveLevel];
					// The index is advanced before use and wraps to 0 at the end of the pattern.
					// squadIndex must be set before the action runs, because the squad builders
					// read it.
					currentWaveIndex++;
					if(currentWaveIndex>=currentWavePattern.Count)
					{
						currentWaveIndex = 0;
					}
					squadIndex = currentWavePattern[currentWaveIndex].squadID;
					currentWave = new EnemyWaveSurvival();
					currentWavePattern[currentWaveIndex].action(currentWave);
					flipSide = !flipSide;
				}
			}
		}
		if(currentWave!=null)
		{
			waveTime+=manager.deltatime;
			// CheckSpawn is evaluated every frame; the tag search runs only once it reports
			// completion.
			if(currentWave.CheckSpawn(waveTime)==EnemyWaveType.WaveComplete
				&&GameObject.FindGameObjectsWithTag("Cluster").Length<=0)
			{
				// During the final challenge, and when DEBUGNoSpawn is set, the finished wave is
				// dropped to null. During the final challenge this lets Update's final-challenge
				// branch choose the next step.
				if(isFinalChallenge==false&&!manager.DEBUGNoSpawn)
				{
					currentClusterID+=100;
					currentWaveIndex++;
					if(currentWaveIndex>=currentWavePattern.Count)
					{
						currentWaveIndex = 0;
					}
					squadIndex = currentWavePattern[currentWaveIndex].squadID;
					currentWave = new EnemyWaveSurvival();
					currentWavePattern[currentWaveIndex].action(currentWave);
					waveTime = -0.5f;
				}
				else
				{
					currentWave = null;
				}
			}
		}
	}
	#region Biomes
	/// <summary>
	/// Turns off all seven backgrounds and the flashlight, then enables the one for biomoToGoto.
	/// Every non-elevator biome also sets elevatorIsFree; the elevator biomes leave it as it is.
	/// None or an unlisted biome leaves every background off, and Catacombs uses BGDarkness.
	/// </summary>
	public override void SignalTransition ()
	{
		BGLevel3.SetActive(false);
		BGClockwork.SetActive(false);
		BGDarkness.SetActive(false);
		BGCatacombsUpper.SetActive(false);
		BGSpace.SetActive(false);
		BGElevator.SetActive(false);
		BGElevatorUpper.SetActive(false);
		TurnOffFlashlight();
		if(biomoToGoto==BiomeType.Elevator)
		{
			BGElevator.SetActive(true);
		}
		if(biomoToGoto==BiomeType.ElevatorUpper)
		{
			BGElevatorUpper.SetActive(true);
		}
		if(biomoToGoto==BiomeType.Assembly)
		{
			elevatorIsFree = true;
			BGLevel3.SetActive(true);
		}
		 if(biomoToGoto==BiomeType.ClockWork)
		{
			elevatorIsFree = true;
			BGClockwork.SetActive(true);
		}
		 if(biomoToGoto==BiomeType.Catacombs)
		{
			elevatorIsFree = true;
			BGDarkness.SetActive(true);
		}
		if(biomoToGoto==BiomeType.CatacombsUpper)
		{
			elevatorIsFree = true;
			BGCatacombsUpper.SetActive(true);
		}
		if(biomoToGoto==BiomeType.Space)
		{
			elevatorIsFree = true;
			BGSpace.SetActive(true);
		}
	}
	public override void SignalDrillLoop()
	{
		drillSignals++;
	}
	#endregion
	#region ChallengeTitle
	/// <summary>
	/// Sets the delay that Update uses to slide the title in, and writes the same text to the title
	/// and its shadow. The title slides out once the delay has run down.
	/// </summary>
	void ShowChallengeTitle(string txt,float titleDelay=3f)
	{
		challengeTitleDelay = titleDelay;
		txtTitle.SetText(txt,true);
		txtTitleShadow.SetText(txt,true);
	}
	

	#endregion
	#region Creeps
	/// <summary>
	/// Creates the creep cluster with ID -1 and fills it straight away. NextCreepClusterA and
	/// NextCreepClusterB then reuse this one object, so it must exist before they run.
	/// </summary>
	void StartCreepClusterA()
	{
		creepClusterA = Instantiate(PreClusterCreep,Vector2.zero,Quaternion.identity);
		creepClusterA.Init("CreepCluster",manager,-1);
		NextCreepClusterA();
	}
	/// <summary>
	/// Picks one of five creep layouts at random and builds it at level creepLvA; the delegates are
	/// bound to the current creepClusterA.
	/// </summary>
	void NextCreepClusterA()
	{
		List<Action> actions = new List<Action>();
		actions.Add(new Action(creepClusterA.PrepCreepers));
		actions.Add(new Action(creepClusterA.PrepCreeperBox));
		actions.Add(new Action(creepClusterA.PrepCreeperRing));
		actions.Add(new Action(creepClusterA.PrepCreeperWheel));
		actions.Add(new Action(creepClusterA.PrepCreeperRotator));
		creepClusterA.InitCreeps(this,poolGoat,creepLvA,actions.RandomItem());
		creepClusterA.FinalizeCluster();
	}
	/// <summary>
	/// Works like NextCreepClusterA but draws from four layouts; the final challenge uses it once
	/// finalTime reaches 60.
	/// </summary>
	void NextCreepClusterB()
	{
		List<Action> actions = new List<Action>();

		actions.Add(new Action(creepClusterA.PrepCreeperWheel));
		actions.Add(new Action(creepClusterA.PrepCreepWheelRing));
		actions.Add(new Action(creepClusterA.PrepCreeperArrows));
		actions.Add(new Action(creepClusterA.PrepCreeperRotatorLV2));
		creepClusterA.InitCreeps(this,poolGoat,creepLvA,actions.RandomItem());
		creepClusterA.FinalizeCluster();
	}
	#endregion
	/// <summary>
	/// Finalizes the wave, flips the side and installs the wave as currentWave, so CheckEnemySpawn
	/// drives it from the next frame on.
	/// </summary>
	void FinalizeWave(EnemyWaveSurvival wave)
	{
		wave.FinalizeWave();
		flipSide = !flipSide;
		currentWave = wave;
	}
	#region Waves
	void WaveGrinderLV3()
	{
		EnemyWaveSurvival wave = new EnemyWaveSurvival();
		wave.AddAction(0,CreateBuzzSawLV3);
		FinalizeWave(wave);
	}
	void CreateFodderSquad()
	{
		Vector2 pos = new Vector2(0f,0.5f);
		int pairCount = 3;
		float offset = 45;
		if(squadIndex==0)
		{
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,0+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,90+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,180+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,270+offset,3.5f,false,0,currentClusterID+1);
		}
		if(squadIndex==1)
		{
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,0+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,10+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,-10+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,90+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,100+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,80+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,180+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,190+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,170+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,270+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,280+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,260+offset,3.5f,false,0,currentClusterID+1);
		}
		if(squadIndex==2)
		{
			offset = 0f;
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,0+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,10+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,-10+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,180+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,190+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,170+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,90+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,100+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,80+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,270+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,280+offset,3.5f,false,0,currentClusterID+1);
			CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,260+offset,3.5f,false,0,currentClusterID+1);
		}
		// Squads 3 to 5 place two 3x3 boxes 180 degrees apart: 0/180, 30/210 and 150/330.
		if(squadIndex==3)
		{
			Vector2 offsetPos = new Vector2(1f,1f);
			CreateEnemyBox(PreFodderFreeLV1,pos,3,3,offsetPos,6f,180,180,1,currentClusterID+1);
			CreateEnemyBox(PreFodderFreeLV1,pos,3,3,offsetPos,6f,0,0,1,currentClusterID+1);
		}
		if(squadIndex==4)
		{
			Vector2 offsetPos = new Vector2(1f,1f);
			CreateEnemyBox(PreFodderFreeLV1,pos,3,3,offsetPos,5.5f,30f,30f,1,currentClusterID+1);
			CreateEnemyBox(PreFodderFreeLV1,pos,3,3,offsetPos,5.5f,210f,210f,1,currentClusterID+1);
		}
		if(squadIndex==5)
		{
			Vector2 offsetPos = new Vector2(1f,1f);
			CreateEnemyBox(PreFodderFreeLV1,pos,3,3,offsetPos,5.5f,150,150,1,currentClusterID+1);
			CreateEnemyBox(PreFodderFreeLV1,pos,3,3,offsetPos,5.5f,330f,330f,1,currentClusterID+1);
		}
		// Squads 6 and 7 place fodder groups at a random angle shifted by seed*360; squad 7
		// repeats the three groups at 120 and 240 degrees further on.
		if(squadIndex==6)
		{
			float angle = NumExtensions.Random(360f)+seed*360;
			CreateFodderGroup(3,4,angle,12.5f,currentClusterID);
			CreateFodderGroup(3,5,angle,12.5f,currentClusterID);
			CreateFodderGroup(3,6,angle,12.5f,currentClusterID);
		}
		if(squadIndex==7)
		{
			float angle = NumExtensions.Random(360f)+seed*360;
			CreateFodderGroup(3,4,angle,12.5f,currentClusterID);
			CreateFodderGroup(3,5,angle,12.5f,currentClusterID);
			CreateFodderGroup(3,6,angle,12.5f,currentClusterID);
			CreateFodderGroup(3,4,angle+120,12.5f,currentClusterID);
			CreateFodderGroup(3,5,angle+120,12.5f,currentClusterID);
			CreateFodderGroup(3,6,angle+120,12.5f,currentClusterID);
			CreateFodderGroup(3,4,angle+240,12.5f,currentClusterID);
			CreateFodderGroup(3,5,angle+240,12.5f,currentClusterID);
			CreateFodderGroup(3,6,angle+240,12.5f,currentClusterID);
		}
		
	}
	/// <summary>
	/// Only squad 0 is defined: two bubbles mirrored at x = ±6.
	/// </summary>
	void CreateFodderBubbleLV2()
	{
		if(squadIndex==0)
		{
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(6,0.5f),5,0,3f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(-6,0.5f),5,0,3f,currentClusterID);
		}
	}
	void CreateFodderBubbleLV3()
	{
		// sideSign mirrors the X positions; it is -1 when flipSide is set.
		float sideSign = flipSide?-1:1;
		// Squad 0 ignores flipSide and fills both sides, each side under its own cluster ID, with
		// the last float argument rising by 0.25 per call. Squad 1 puts all five bubbles on the
		// side chosen by sideSign.
		if(squadIndex==0)
		{
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(4.5f,0),5,0f,1.5f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(7.5f,1.5f),5,0f,1.75f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(7.5f,-1.5f),5,0f,2f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(-4.5f,0),5,0f,2.25f,currentClusterID+1);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(-7.5f,1.5f),5,0f,2.5f,currentClusterID+1);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(-7.5f,-1.5f),5,0f,2.75f,currentClusterID+1);
		}
		if(squadIndex==1)
		{
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(sideSign*4.5f,0),5,0,1.5f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(sideSign*7.5f,1.5f),5,0,1.75f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(sideSign*7.5f,-1.5f),5,0,2f,currentClusterID);
			
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(sideSign*4.5f,3f),5,0,1.5f,currentClusterID);
			CreateBubbleFodders(PreFodderFreeLV1,new Vector2(sideSign*4.5f,-3f),5,0,1.75f,currentClusterID);
		}
	}
	void CreateBuzzSawLV2()
	{
		float sideSign = flipSide?-1:1;
		// Grinders go on the sideSign side and swoopers on the opposite side (x negated), with the
		// swoopers under their own cluster ID.
		if(squadIndex==0)
		{
			// grinder blocks
			CreateGrinderCluster(new Vector2(sideSign*5.5f,3f),3,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*5.5f,4f),4,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*5.5f,5f),5,currentClusterID,-1,3.75f,false);
			// grid blocks
			CreateGrinderCluster(new Vector2(sideSign*5.5f,-2f),3,currentClusterID+1,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*5.5f,-3f),4,currentClusterID+1,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*5.5f,-4f),5,currentClusterID+1,-1,3.75f,false);

			CreateBubbleSwoopers(manager.Pre_Swooper,new Vector2(sideSign*-5.5f,0),5,4f,0f,currentClusterID+2);
			CreateBubbleSwoopers(manager.Pre_Swooper,new Vector2(sideSign*-8.0f,1.5f),5,4f,0f,currentClusterID+2);
			CreateBubbleSwoopers(manager.Pre_Swooper,new Vector2(sideSign*-8.0f,-1.5f),5,4f,0f,currentClusterID+2);
		}
		// Squad 1 zig-zags grinders between x 5.5 and 6.5 on both sides. The second argument rises
		// by 0.75 per grinder, from 0.5 to 3.5 above and from 3 to 6 below.
		if(squadIndex==1)
		{
			CreateGrinderCluster(new Vector2(sideSign*5.5f,2f),0.5f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*6.5f,2.5f),1.25f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*5.5f,3f),2f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*6.5f,3.5f),2.75f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*5.5f,4f),3.5f,currentClusterID,-1,3.75f,false);
			
			CreateGrinderCluster(new Vector2(sideSign*-5.5f,-2f),3,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*-6.5f,-2.5f),3.75f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*-5.5f,-3f),4.5f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*-6.5f,-3.5f),5.25f,currentClusterID,-1,3.75f,false);
			CreateGrinderCluster(new Vector2(sideSign*-5.5f,-4f),6f,currentClusterID,-1,3.75f,false);
			
			CreateBubbleSwoopers(manager.Pre_Swooper,new Vector2(sideSign*-5.5f,0),5,4f,0f,currentClusterID+2);
			CreateBubbleSwoopers(manager.Pre_Swooper,new Vector2(sideSign*-8.0f,1.5f),5,4f,0f,currentClusterID+2);
			CreateBubbleSwoopers(manager.Pre_Swooper,new Vector2(sideSign*-8.0f,-1.5f),5,4f,0f,currentClusterID+2);
		}
	}
	void CreateBuzzSawLV3()
	{
		// Only squad 0 is defined.
		if(squadIndex==0)
		{
			CreateBubbleGrinders(PreGrinder,new Vector2(5.5f,3.5f),5,1.5f,1.5f,-1,1.25f,0,currentClusterID);
		}
	}
	/// <summary>
	/// Four axis-aligned fodder lines under cluster ID +2; squadIndex is not read.
	/// </summary>
	void CreateFodderSquadStraight()
	{
		Vector2 pos = new Vector2(0f,0.5f);
		int pairCount = 3;
		float offset = 0;
		
		CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,0+offset,3.5f,false,0,currentClusterID+2);
		CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,90+offset,3.5f,false,0,currentClusterID+2);
		CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,180+offset,3.5f,false,0,currentClusterID+2);
		CreateEnemyLine(PreFodderFreeLV1,pos,pairCount,0.750f,4.5f,270+offset,3.5f,false,0,currentClusterID+2);
			
	}
	/// <summary>
	/// Spawns a ring of single fodders whose size and HP grow with fodderLevel. There are 16 +
	/// 4*fodderLevel fodders, spaced 360/count degrees apart, each with 1 + fodderLevel HP.
	/// Example: level 2 gives 24 fodders 15 degrees apart with 3 HP each.
	/// </summary>
	void CreateFodderCircle()
	{
		
		Vector2 pos = new Vector2(0f,0.5f);
		int pairCount = 16+4*fodderLevel;
		float radius = 5;
		for(int i=0;i<pairCount;i++)
		{
			float angle = (360f/pairCount)*i;
			EnemyCluster cluster = CreateEnemyLine(PreFodderFreeLV1,pos,1,0.0f,radius,angle,3.5f,false,0,currentClusterID);
			foreach(EnemyBase enemy in cluster.Enemies)
			{
				enemy.HP = 1+fodderLevel;
			}
		}
		// fodderLevel is stepped toward 5 and set back to 1 once it reaches 4, so a circle built
		// right after this call uses a level below 4.
		fodderLevel.Step(1,5);
		if(fodderLevel>=4)fodderLevel=1;
	}
	/// <summary>
	/// A fodderNum of 0 or less spawns nothing, because the angle is computed only inside the loop.
	/// </summary>
	void CreateFodderCircle(int fodderNum,float circleRadius=5,int lvl=1)
	{
		
		Vector2 pos = new Vector2(0f,0.5f);
		int pairCount = fodderNum;
		float radius = circleRadius;
		for(int i=0;i<pairCount;i++)
		{
			float angle = (360f/pairCount)*i;
			EnemyCluster cluster = CreateEnemyLine(PreFodderFreeLV1,pos,1,0.0f,radius,angle,3.5f,false,0,currentClusterID);
			foreach(EnemyBase enemy in cluster.Enemies)
			{
				enemy.HP = 1+lvl;
			}
		}
	}
	#region Extra Stuff
	/// <summary>
	/// Builds a totem 4.5 units above one of the two dodge spots: index 0 when flipSide is set,
	/// index 1 otherwise. The totem is initialised before its cluster is finalized.
	/// </summary>
	void CreateTotem()
	{
		EnemyCluster cluster = Instantiate(PrefabCluster,Vector2.zero,Quaternion.identity);
		cluster.Init("TotemCluster",manager,currentClusterID);
		DodgeSpot dodgeSpot = dodgespots[0];
		if(!flipSide)
		{
			dodgeSpot = dodgespots[1];
		}
		EnemyTotem totem = Instantiate(PreTotem,dodgeSpot.transform.position+new Vector3(0, 4.5f),Quaternion.identity);
		totem.Init(this,dodgeSpot);
		totem.InitEnemy(manager,cluster);
		cluster.FinalizeCluster();
	}
	#endregion
	#endregion
}
