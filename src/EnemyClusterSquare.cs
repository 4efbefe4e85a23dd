/*
 * Arranges a cluster's enemies on a diamond of 32 points around the cluster's fixed position,
 * turning slowly. FinalizeCluster snapshots Enemies into a fixed array with a per-enemy progress
 * factor. Update staggers each enemy's slide from 12 units out down to its point, and after a
 * delay shrinks the diamond toward radius 1.
 */
using UnityEngine;
using G =Geom;

public class EnemyClusterSquare : EnemyCluster{

	Vector2 pos;
	public float SquareRadius = 5;
	EnemyBase[] enemyList;
	float[] enemyFactors;
	/// <summary>
	/// Counted in tSteps, not seconds.
	/// </summary>
	float ShrinkDelay = 240;
	/// <summary>
	/// i * indexStep must stay below 32: for example, 8 enemies with a step of 4 use points 0 to
	/// 28.
	/// </summary>
	public int indexStep = 1;
	int delayCheck = 0; 
	
	float rotation = 0;
	
	public float SquareDelay=0f;
	
	Vector2[] points;
	
	float time;
	void Awake(){
		
		pos = this.transform.position;
	}
	
	/// <summary>
	/// Needs FinalizeCluster first, since it reads enemyList and points.
	/// </summary>
	public void SetInstant(){
		int length = enemyList.Length;
		for(int i = 0; i < length; i ++){
			enemyFactors[i] = 1;
			float distance = 12-12*Tween.EaseOut(enemyFactors[i]);
			
			float radius = Geom.Distance(Vector2.zero, points[i*indexStep]);
			float angdir = Geom.Direction(Vector2.zero, points[i*indexStep]);
			
			Vector2 newPos = NumExtensions.XY(transform.position) + Geom.ToVector(radius+distance,angdir+rotation);
			
			enemyList[i].SetPos(newPos);
			enemyList[i].Flip(newPos.x>0);
			manager.SparkFX(newPos);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		float tickAmount = manager.tStep;
		time += manager.deltatime;
		rotation += 0.1f*tickAmount*Mathf.Deg2Rad;
		
		// Grows by one each frame after SquareDelay, so enemy i starts moving in about i frames
		// after that.
		if(time >= SquareDelay){delayCheck++;}

		ShrinkDelay-=1*tickAmount;
		if(ShrinkDelay<=0){	
			NumExtensions.Step(ref SquareRadius, 0.005f*tickAmount ,1);
			UpdatePoints();
		}

		
		int length = enemyList.Length;
		for(int i = 0; i < length; i ++){
			if(enemyList[i]!=null && !enemyList[i].isGrabbed){
				if (delayCheck > i && time >= SquareDelay){
					NumExtensions.Step(ref enemyFactors[i], 0.015f*tickAmount ,1);
				}
				
				// The extra distance is 12 while the factor is 0 and shrinks as the factor rises.
				float distance = 12-12*Tween.EaseOut(enemyFactors[i]);
				
				float radius = Geom.Distance(Vector2.zero, points[i*indexStep]);
				float angdir = Geom.Direction(Vector2.zero, points[i*indexStep]);
				
				Vector2 newPos = NumExtensions.XY(transform.position) + Geom.ToVector(radius+distance,angdir+rotation);
				
				enemyList[i].SetPos(newPos);
				enemyList[i].Flip(newPos.x>0);
			}
		}
		
		// Resets the transform each frame to the position captured in Awake, which pins the
		// cluster in place.
		transform.position = pos;
	}
	
	public override void FinalizeCluster(){
		points = new Vector2[32];
		UpdatePoints();
		enemyList = new EnemyBase[Enemies.Count];
		enemyFactors = new float[Enemies.Count];
		for(int i = 0; i < enemyList.Length; i ++){
			enemyList[i] = Enemies[i];
			enemyFactors[i] = 0;
		}
	}
	
	public void UpdatePoints(){
		
		void FillPoints(int indexA, int indexB){
			
			Vector2 a = points[indexA];
			Vector2 range = points[indexB] - points[indexA];
			points[indexA+1] = a + range*0.125f;
			points[indexA+2] = a + range*0.25f;
			points[indexA+3] = a + range*0.375f;
			points[indexA+4] = a + range*0.5f;
			points[indexA+5] = a + range*0.625f;
			points[indexA+6] = a + range*0.75f;
			points[indexA+7] = a + range*0.875f;
			
			
		};
		
		
		
		// The four corners lie on the axes, so the shape is a square turned 45 degrees.
		points[0] = new Vector2(SquareRadius,0);
		points[8] = new Vector2(0,-SquareRadius);
		points[16] = new Vector2(-SquareRadius,0);
		points[24] = new Vector2(0,SquareRadius);
		
		// Each call fills the seven points between two corners in eighths. The last call wraps
		// around from 24 back to 0.
		FillPoints(0,8);
		FillPoints(8,16);
		FillPoints(16,24);
		FillPoints(24,0);
	}
}
