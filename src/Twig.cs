/*
 * Player character that moves between the level's dodge spots by rolling or jumping, aims from
 * touch, gamepad or mouse, and either fires bullets or throws a held bomb. Update handles timers,
 * movement input, aiming, shooting and the motion of the current dodge or jump. LateUpdate reads
 * the special button and sends pooled grab chains at every aimable near the aim line. A chain's
 * arrival calls ObtainEnemy, which arms the bomb, and DeactivateChain returns chains to the pool.
 * Init must run before Update, because it captures the bullet-point offsets that Update mirrors.
 * Start must run before any grab, because it creates the chain lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class Twig : PlayerRalradex
{
	/// <summary>
	/// When true, each jump, and each dodge made while canmove is set, adds 0.02 power.
	/// </summary>
	bool PowerOnAction=true;
	int shots=5;
	float powerShotDelay;
	/// <summary>
	/// A bullet fires only while this is zero or below; a bullet sets it to 0.5, a bomb throw to
	/// 0.1, and releasing the shoot input clears it. LateUpdate blocks grabs while it is positive.
	/// </summary>
	float shootDelay;
	/// <summary>
	/// Seconds that the jump arc is held after a mid-air shot; while it is positive the arm sprite
	/// stays visible.
	/// </summary>
	float fallDelay;
	[SerializeField] private BulletTwig PreBullet;
	[SerializeField] private BombTwig  PreBomb;

	public GrabChain       Pre_GrabChain;
	/// <summary>
	/// Chains in flight. DeactivateChain moves them to the pool below, and GrabEnemy reuses pool
	/// entries before instantiating new ones.
	/// </summary>
	private List<GrabChain> grabchainsActive;
	private List<GrabChain> grabchainsPool;

	/// <summary>
	/// Cleared on every grab, so the bounce and shake in ObtainEnemy play once even if several
	/// chains deliver.
	/// </summary>
	private bool enemyObtainFX;
	private bool isEnemyGrab;

	/// <summary>
	/// Set by ObtainEnemy. While true, the shoot or special input throws a bomb instead of firing,
	/// and new grabs are blocked.
	/// </summary>
	private bool hasBomb;

	/// <summary>
	/// Unflipped local offsets of the three bullet points; Update negates their x while the sprite
	/// is flipped.
	/// </summary>
	private Vector2 bOffsetUp;
	private Vector2 bOffsetSide;
	private Vector2 bOffsetDown;

	public override void Init(GameManager manager)
	{
		base.Init(manager);

		pos=transform.localPosition;

		bOffsetSide = bulletPointSide.transform.localPosition;
		bOffsetUp   = bulletPointUp.transform.localPosition;
		bOffsetDown = bulletPointDown.transform.localPosition;
	}

	protected override void Start()
	{
		base.Start();

		anim.Play("idle");

		grabchainsPool   = new List<GrabChain>();
		grabchainsActive = new List<GrabChain>();
	}

	protected override void Update()
	{
		base.Update();

		// Cutscene, warning and pause freeze everything, including the flash fade.
		if ( pstate == PlayerState.Cutscene ||
			 pstate == PlayerState.Warning ||
		     manager.IsPause ) return;

		// flashDelay counts down one per frame. After that, flashAmount is stepped with 0.02*tStep
		// toward 0 and written to the body and arm materials.
		if (flashDelay>0)
		{
			flashDelay--;
		}
		else if (flashAmount>0) 
		{
			flashAmount.Step(0.02f*manager.tStep, 0f);
			render.material.SetFloat("_FlashAmount",flashAmount);
			renderArm.material.SetFloat("_FlashAmount",flashAmount);
		}

		// A dead player keeps fading the flash but skips all movement and input.
		if ( pstate == PlayerState.Dead ) return;

		// Mirror the muzzle points across the body, so an offset of (0.3, 0.1) becomes (-0.3, 0.1)
		// when flipped.
		if (!render.flipX)
		{
			bulletPointSide.transform.localPosition = bOffsetSide;
			bulletPointUp.transform.localPosition   = bOffsetUp;
			bulletPointDown.transform.localPosition = bOffsetDown;
		}
		else
		{
			bulletPointSide.transform.localPosition = new Vector3(-bOffsetSide.x,bOffsetSide.y);
			bulletPointUp.transform.localPosition   = new Vector3(-bOffsetUp.x,bOffsetUp.y);
			bulletPointDown.transform.localPosition = new Vector3(-bOffsetDown.x,bOffsetDown.y);
		}

		if ( pstate != PlayerState.Chain )
		{
			if (fallDelay<=0)
			{
				renderArm.enabled=false;
			}

			if ( pstate != PlayerState.Dodge &&
			     pstate != PlayerState.Jump )
			{
				// The index is captured before any change, so a touch dodge from spot 1 to spot 0
				// cannot also pass the right-hand touch test in the same frame. Touch therefore
				// toggles between spots 0 and 1.
				int touchSpotIndex=dodgeSpotIndex;
				if ( controls.left || (controls.touchDodge && touchSpotIndex == 1) )
				{
					if ( dodgeSpotIndex > 0 )
					{
						dodgeSpotIndex--;
						Dodge();
					}
				}

				if ( controls.right || (controls.touchDodge && touchSpotIndex == 0) )
				{
					if ( dodgeSpotIndex<level.DodgeSpots.Length-1 )
					{
						dodgeSpotIndex++;
						Dodge();
					}
				}
			}

			// A jump advances to the next spot and wraps around. With 3 spots, index 2 jumps to 0.
			// It is allowed during a dodge as well.
			if ( controls.up && !isJumping )
			{
				dodgeSpotIndex++;
				if ( dodgeSpotIndex>=level.DodgeSpots.Length )
				{
					dodgeSpotIndex=0;
				}
				Jump();
			}
		}

		UpdateAim();
		UpdateFocus();

		if (hasBomb)
		{
			// The bomb starts 0.95 units above the player and is thrown at the mouse's world
			// position.
			if (controls.btnShootPress || controls.btnSpecialPressed)
			{
				var mousepos = Camera.main.ScreenToWorldPoint(controls.inputMousePos);
				var bomb=Instantiate(PreBomb,transform.position+new Vector3(0,0.95f),Quaternion.identity);
				bomb.Init(manager,0.65f);
				bomb.Throw(mousepos);

				shootDelay=0.1f;

				hasBomb=false;

				// A throw in mid-air holds the arc for 0.15 s and shows the arm in its aim pose.
				if ( pstate == PlayerState.Jump )
				{
					fallDelay=0.15f;
					shake.SetShake(0,0.03f,true);
					renderArm.enabled=render.enabled;
					UpdateAim();
					UpdateAimSprite();
				}
				else
				{
					anim.Play("idle");
				}
			}
		}
		else
		{
			if (controls.btnShootHeld || controls.isAutoshooting)
			{
				if (shootDelay<=0) 
				{
					shootDelay=0.5f;
					var bullet=Instantiate(PreBullet,bulletPoint.transform.position,Quaternion.identity);
					bullet.Init(manager);
					// The arm is rotated so that its up axis points along aimPos, so adding 90
					// gives the aim direction. Aiming right gives z = 270, which becomes 360, that
					// is 0 degrees.
					var armAngle=arm.transform.localEulerAngles.z+90;
					bullet.Launch(Geom.ToVectorDeg(0.65f,armAngle));
	
					if ( pstate == PlayerState.Jump )
					{
						fallDelay=0.15f;
						shake.SetShake(0,0.03f,true);
						renderArm.enabled=render.enabled;
						UpdateAim();
						UpdateAimSprite();
					}
				}
			}
			else if (shootDelay>0)
			{
				shootDelay=0;
			}
		}

		switch (pstate)
		{
			case PlayerState.Dodge:
			case PlayerState.Jump:
			{
				if (pstate == PlayerState.Dodge)
				{
					// At tStep 1, dodgeFactor reaches 1 after about 29 frames. The position is
					// eased, and the body spins one full turn: clockwise when moving right.
					dodgeFactor+=0.035f*manager.tStep;
					var initPos=dodgeSpotLast.transform.position;
					var endPos=DodgeSpotCurrent.transform.position;
					pos=initPos+(endPos-initPos)*Tween.EaseOut(dodgeFactor);

					if (endPos.x>initPos.x) render.transform.eulerAngles=new Vector3(0,0,-dodgeFactor*360);
					else                    render.transform.eulerAngles=new Vector3(0,0,dodgeFactor*360);
					
					// Snap exactly onto the target spot, notify it, and return to Idle.
					if ( dodgeFactor>=1f )
					{
						pos=DodgeSpotCurrent.transform.position;

						DodgeSpot comp = DodgeSpotCurrent.GetComponent<DodgeSpot>();
						if ( comp != null )
						{
							comp.OnDodge(true);
						}

						anim.Play("idle");
						manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandRoll.RandomItem());

						render.transform.eulerAngles=new Vector3(0,0,0);

						pstate=PlayerState.Idle;
					}
				}
				else
				{
					// A held arc counts down in real delta time, then resumes the jump animation
					// and hides the arm.
					if (fallDelay>0)
					{
						fallDelay-=manager.deltatime;
						if (fallDelay<=0)
						{
							anim.Play("jump");
							renderArm.enabled=false;
						}
					}
					else
					{
						// The second half of the jump advances at 0.75 speed. Horizontal motion is
						// linear, and height adds jumpHeight*EaseOut(2*factor). The landing snaps
						// the position to the spot.
						if (dodgeFactor<0.5f)
						{
							dodgeFactor+=jumpStep*manager.tStep;
						}
						else
						{
							dodgeFactor+=jumpStep*0.75f*manager.tStep;
						}

						var initPos=jumpPos;
						var endPos=DodgeSpotCurrent.transform.position.XY();
						var newPos=initPos+(endPos-initPos)*dodgeFactor;
						newPos.y+=jumpHeight*Tween.EaseOut(dodgeFactor*2);

						pos=newPos;

						if (dodgeFactor>=1f)
						{
							manager.sfx.PlaySFXPlayer(manager.sfx.sfxLandJump.RandomItem());
							
							isJumping=false;
							pos=DodgeSpotCurrent.transform.position;
							// Restore the default jump speed and height; Jump overrides them with
							// 0.020 and 3.75.
							jumpStep=0.035f;
							jumpHeight=2.5f;

							anim.Play("idle");

							render.transform.eulerAngles=new Vector3(0,0,0);

							pstate=PlayerState.Idle;

							DodgeSpot comp = DodgeSpotCurrent.GetComponent<DodgeSpot>();
							if ( comp != null )
							{
								comp.OnLand(false);
							}
						}
					}
				}
			}
			break;
										
			case PlayerState.Chain:
			default:
			{
				// In Idle and other grounded states the player is pinned to the current spot,
				// while Chain, ShootAir and ChargeAir keep pos as it is.
				if ( pstate != PlayerState.Chain &&
					 pstate != PlayerState.ShootAir &&
					 pstate != PlayerState.ChargeAir )
				{
					pos=DodgeSpotCurrent.transform.position;
				}
			}
			break;
		}

		shake.Update();
		// Shake is added only to the transform, so pos itself stays unshaken.
		transform.position=pos+shake.offset;
	}

	/// <summary>
	/// dodgeSpotIndex must already point at the target spot. The last spot is notified of leaving,
	/// the two roll sounds alternate, and the sprite faces the direction of travel.
	/// </summary>
	void Dodge()
	{
		dodgeSpotLast=DodgeSpotCurrent;
		DodgeSpotCurrent=level.DodgeSpots[dodgeSpotIndex];

		DodgeSpot last = dodgeSpotLast.GetComponent<DodgeSpot>();
		if ( last != null )
		{
			last.OnDisembark();
		}

		dodgeFactor=0;
		pstate=PlayerState.Dodge;
		powerShotDelay=0;
		anim.Play("roll");

		focusPosOrig=focusPos;
		focusFactor=0;
		dashDelay=0.05f;

		level.MonitorDodges();

		if (canmove && PowerOnAction) manager.AddPower(0.02f);

		if (rollFlip) manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[0],1,1.2f);
		else          manager.sfx.PlaySFXPlayer(manager.sfx.sfxRolls[1],1,1.2f);
		rollFlip=!rollFlip;

		render.flipX=DodgeSpotCurrent.transform.position.x < dodgeSpotLast.transform.position.x;
	}

	/// <summary>
	/// Like Dodge, but it starts from the current transform position (shake included), uses a
	/// higher, slower arc, and adds power regardless of canmove.
	/// </summary>
	void Jump()
	{
		dodgeSpotLast=DodgeSpotCurrent;
		DodgeSpotCurrent=level.DodgeSpots[dodgeSpotIndex];

		DodgeSpot last = dodgeSpotLast.GetComponent<DodgeSpot>();
		if ( last != null )
		{
			last.OnDisembark();
		}

		dodgeFactor=0;
		jumpPos=transform.position;
		pstate=PlayerState.Jump;
		anim.Play("jump");

		focusPosOrig=focusPos;
		focusFactor=0;
		powerShotDelay=0;
		dashDelay=0.05f;

		jumpHeight=3.75f;

		jumpStep=0.020f;
		isJumping=true;

		if (PowerOnAction) manager.AddPower(0.02f);

		level.MonitorJumps();

		if (rollFlip) manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumps[0],1,1);
		else          manager.sfx.PlaySFXPlayer(manager.sfx.sfxJumps[1],1,1);
		rollFlip=!rollFlip;
	}

	/// <summary>
	/// Aim source priority: touch gives an angle at radius 3; a gamepad stick beyond 0.25 is scaled
	/// by 4; otherwise the mouse is used, relative to a point 0.25 above pos. A gamepad with an
	/// idle stick keeps the previous aimPos.
	/// </summary>
	void UpdateAim()
	{
		var pos=this.pos+new Vector2(0,0.25f);
		Vector3 mousepos=new Vector2();
		bool flipped=false;
		if (controls.usingTouch)
		{
			aimPos=Geom.ToVectorDeg(3,manager.touch.aimAngle);
			flipped=aimPos.x<0;
		}
		else if (controls.joyAim.magnitude>0.25f) 
		{
			aimPos=new Vector2(controls.joyAim.x*4,controls.joyAim.y*4);
			flipped=aimPos.x<0;
		}
		else
		{
			mousepos = Camera.main.ScreenToWorldPoint(controls.inputMousePos);

			if (!controls.usingGamepad)
			{
				aimPos=new Vector2(mousepos.x-pos.x,mousepos.y-pos.y);
				flipped=mousepos.x<this.pos.x;
			}
			else
			{
				flipped=aimPos.x<0;
			}
		}
		render.flipX=flipped;

		var armflip=new Vector2(-0.005f,0.035f);
		if (Mathf.Abs(aimPos.x)>Mathf.Abs(aimPos.y)) armflip=new Vector2(-0.005f,0.035f);
		else if (aimPos.y>0)                       armflip=new Vector2(-0.005f,0.035f);
		else                                         armflip=new Vector2(-0.005f,0.035f);

		renderArm.flipX=render.flipX;
		if (render.flipX) armflip.x=-armflip.x;
		arm.transform.position=this.pos+armflip;
		arm.transform.rotation=Quaternion.LookRotation(Vector3.forward, aimPos);

		// Mouse users also pass the cursor and its angle from the player to the manager.
		var mpos = Camera.main.ScreenToWorldPoint(controls.inputMousePos);
		if (!controls.usingGamepad)
		{
			var angle = Geom.DegAngle(transform.position,mpos);
			manager.UpdateAim(mpos,angle);
		}
	}

	/// <summary>
	/// Chooses the side pose when horizontal aim dominates; ties go to up or down. For example,
	/// aimPos (1, -3) selects aimDown and the down bullet point.
	/// </summary>
	void UpdateAimSprite()
	{
		renderArm.enabled=render.enabled;

		if (Mathf.Abs(aimPos.x)>Mathf.Abs(aimPos.y))
		{
			anim.Play("aimSide");
			animArm.Play("armSide");
			bulletPoint=bulletPointSide;
		}
		else if (aimPos.y>0)
		{
			anim.Play("aimUp");
			animArm.Play("armUp");
			bulletPoint=bulletPointUp;
		}
		else
		{
			anim.Play("aimDown");
			animArm.Play("armDown");
			bulletPoint=bulletPointDown;
		}
	}

	/// <summary>
	/// Runs after Update, so it sees this frame's aimPos and shootDelay.
	/// </summary>
	void LateUpdate()
	{
        var input=level.master.input;
        var keyboard = UnityEngine.InputSystem.Keyboard.current;

		bool btnQPress = input.btnGrab.press;
		bool btnEPressed = controls.btnSpecialPressed;
		if (keyboard!=null)
		{
			if (!btnQPress) btnQPress=keyboard.qKey.wasPressedThisFrame;
			if (!btnEPressed) btnEPressed=keyboard.eKey.wasPressedThisFrame;
		}

		manager.touch.CheckGrabPress();

		if ( !hasBomb &&
			 shootDelay<=0 && pstate != PlayerState.Chain &&
			 pstate != PlayerState.Cutscene && pstate != PlayerState.Dead &&
			 pstate != PlayerState.Warning && !manager.IsPause )
		{
			if (btnEPressed)
			{
				if (manager.aimables!=null && manager.aimables.Count>0)
				{
					List<Aimable> candidates=new List<Aimable>();

					var ppos = transform.position.XY();
					// Angles are measured from a point 0.5 units behind the player, opposite the
					// aim. Every aimable within 25 degrees of the aim target, as seen from that
					// point, gets its own chain.
					var angle = Geom.DegAngle(ppos,ppos+aimPos);
					var npos = ppos+Geom.ToVectorDeg(0.5f,angle+180f);
					var grabAimAngle = Geom.DegAngle(npos,ppos+aimPos);
					foreach (var aimable in manager.aimables)
					{
						var aimableAngle = Geom.DegAngle(npos,aimable.GetAimPos());
						
						if ((Mathf.DeltaAngle(grabAimAngle,aimableAngle)).Abs()<25) candidates.Add(aimable);
					}

					foreach (var aimable in candidates)
					{
						GrabEnemy(aimable);
					}
				}
			}
		}
	}

	/// <summary>
	/// The first grab saves the previous state, enters Chain, cancels the CD pause and plays the
	/// shake and hookshot sound. Further grabs while chaining only add chains.
	/// </summary>
	public void GrabEnemy(Aimable enemy)
	{
		powerShotDelay=0;

		enemyObtainFX=false;

		bool isnew = false;
		if ( pstate != PlayerState.Chain )
		{
			isnew = true;

			pstatePrev=pstate;
			pstate=PlayerState.Chain;
			isEnemyGrab=true;

			manager.CDPauseFactor=0;
			manager.CDPauseFactorTarget=0;

			if (GameInfo.EnableScreenshake) manager.ShakeCam(0.06f);

			sfx.StopAll();

			sfx.PlaySFXShootOneShot(sfx.sfxHookshot,1,1.5f);
		}

		float angle = 0;
		if (grabchainsPool.Count>0)
		{
			var grabChain=grabchainsPool[0];
			grabChain.transform.position=bulletPoint.transform.position;
			grabChain.Init(this,null,enemy,null);
			// The arm is turned to the chain's angle minus 90, matching the arm's up-axis
			// convention, but only on the first grab.
			angle=grabChain.GrabAngle()-90;

			grabchainsActive.Add(grabChain);
			grabchainsPool.RemoveAt(0);
		}
		else
		{
			var grabChain=Instantiate(Pre_GrabChain,bulletPoint.transform.position,Quaternion.identity);
			grabChain.Init(this,null,enemy,null);
			angle=grabChain.GrabAngle()-90;

			grabchainsActive.Add(grabChain);
		}

		if ( isnew )
		{
			render.flipX=enemy.transform.position.x < pos.x;
			renderArm.flipX=render.flipX;
			renderArm.enabled=render.enabled;

			render.transform.localEulerAngles=new Vector3(0,0,0);

			arm.transform.localEulerAngles=new Vector3(0,0,angle);

			UpdateAimSprite();
		}
	}

	/// <summary>
	/// Hides the chain and parks it in the pool for GrabEnemy to reuse.
	/// </summary>
	public override void DeactivateChain(GrabChain chain)
	{
		chain.gameObject.SetActive(false);
		grabchainsActive.Remove(chain);
		grabchainsPool.Add(chain);
	}

	/// <summary>
	/// Ramps the CD pause back from 0.2 toward 1 after a 0.3 delay, restores the pre-grab state,
	/// and arms the bomb. The impact effects play only once per grab.
	/// </summary>
	public override void ObtainEnemy(Aimable aimable)
	{
		manager.CDPauseFactorTarget=1;
		manager.CDPauseFactor=0.2f;
		manager.CDPauseDelay=0.3f;

		ReturnToGameplayState();

		if (!enemyObtainFX)
		{
			enemyObtainFX=true;
			bounce.SetBounce(BounceType.HardFast);
			shake.SetShake(0.06f,0.06f,true);
			manager.WildShake(0.16f,0.03f,3);
		}

		anim.Play("grabBall");
		hasBomb=true;
	}

	/// <summary>
	/// Only Idle and Jump reset the arm and animation; other restored states keep their current
	/// sprites.
	/// </summary>
	public override void ReturnToGameplayState()
	{
		pstate=pstatePrev;
		if (pstate==PlayerState.Idle)
		{
			renderArm.enabled=false;

			anim.Play("idle");
		}
		if (pstate==PlayerState.Jump)
		{
			renderArm.enabled=false;

			anim.Play("jump");
		}
	}
}
