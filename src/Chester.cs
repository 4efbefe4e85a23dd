/*
 * A collectible golden enemy that drops a plate piece when defeated and, when picked up, records
 * that piece through the GameManager. It runs in one of two modes: the normal mode, set up by Init
 * with cdIndex/pieceIndex, and the secret mode, set up by InitSecret with
 * cdIndexSecret/pieceIndexSecret. The secret mode adds an HP bar, an evade factor, an aura and a
 * spell cast on a 3-unit timer. Its ClusterChester moves it, reads evadeFactor to speed up the
 * secret orbit and calls CancelSpell when the orbit ends. Hits from Bolt, BoltSuper, deflected
 * DangerBullet, ripples and splodes all lead to Defeat, which spawns the plate piece unless it was
 * already obtained.
 */
using System;
using UnityEngine;

public class Chester : EnemyBase {
  public PlatePiece Pre_PlatePiece;
  [SerializeField] private AudioSource srcLoop;
  [SerializeField] private AudioClip sfxLoop;
  [SerializeField] private AudioClip[] sfxSpawn;

  [HideInInspector] public int cdIndex;
  [HideInInspector] public int pieceIndex;
  /// <summary>
  /// A value of -1 marks normal mode. Any other value switches Update, Collide, Defeat, FXHit,
  /// DecreaseHP and HitBySplode to their secret behavior.
  /// </summary>
  [HideInInspector] public int cdIndexSecret = -1;
  [HideInInspector] public int pieceIndexSecret = -1;

  ClusterChester chesterCluster;
  bool isblue;
  bool cdObtained;
  /// <summary>
  /// Holds the highest super-bolt volley that has already damaged a secret Chester, so each volley
  /// deals its 20 damage once.
  /// </summary>
  int volleyID;
  float glowdelay = 0.25f;

  float HPMax;
  [SerializeField] private HPBar hpbar;

  [SerializeField] private GameObject evilAura;
  [SerializeField] private GameObject evilGust;
  [SerializeField] private GameObject evilVortex;

  [SerializeField] private LaserChargeFX laserFX;

  [SerializeField] private AudioClip sfxSpellCharge;
  [SerializeField] private AudioClip sfxSpell;

  /// <summary>
  /// Passed to ObliterateSplode in Defeat. It keeps this default unless a super bolt defeated the
  /// Chester, in which case it holds that bolt's volleyID.
  /// </summary>
  int superboltDefeatedID = 1000000;

  /// <summary>
  /// ClusterChester multiplies its secret orbit speed by this. It eases toward evadeFactorTarget,
  /// which hits raise, clamped to the range 1 to 3.5.
  /// </summary>
  public float evadeFactor = 1f;
  public float evadeFactorTarget = 1f;

  /// <summary>
  /// Counts down only while above 0. Only InitSecret starts it, so normal Chesters never cast, and
  /// CancelSpell stops the cycle by zeroing it.
  /// </summary>
  float spellDelay;

  public override void Awake() {
    base.Awake();

    IsGolden = true;

    // Faces the sprite by screen side, with flipX set when the Chester spawns right of x = 0.
    render.flipX = transform.position.x > 0; 
    pos = transform.position;
  }

  public override void Start() {
    base.Start();
  }

  public override int GetAimPriority() {
    return 75;
  }

  public void SetSortOrder(int order) {
    render.sortingOrder = order;
  }

  public override void HitByRipple(RippleEffect ripple) {
    // A ripple defeats the Chester outright at any HP, unless it is already dead, grabbed or still
    // in its hurt delay.
    if (isdead || HP <= 0 || isGrabbed || canHurtDelay > 0) return;
    if (!ripple.AwardPoints) NoPoints = true;
    SetHitAngle(Geom.DegAngle(ripple.transform.position, (Vector2)transform.position));
    Defeat();
  }

  public override void Update() {
    float tStep = Manager.GetTimeFactor();

    // Lower volume of loop when it gets further from Y axis onscreen.
    float nearWallX = 1f;
    if (transform.position.x.Abs() > 7f) {
      // Volume fades between |x| = 7 and 10. nearWallY does the same between |y| = 4 and 7.
      nearWallX = 1f - transform.position.x.Abs().FindMidFactor(7f, 10f);
    }

    // Secret-mode-only animation: the gust and vortex spin, the sprite refaces as the orbit
    // crosses x = 0, and the evade factor relaxes.
    if (cdIndexSecret != -1) {
      evilGust.transform.localEulerAngles += new Vector3(0, 0, 1) * Manager.tStep;
      evilVortex.transform.localEulerAngles += new Vector3(0, 0, 1.5f) * Manager.tStep;

      render.flipX = transform.position.x > 0; 
      evadeFactor = evadeFactor.EaseTowards(0.05f * Manager.tStep, evadeFactorTarget);
      // The target is stepped by 0.005 per time step with limit 1, so the speed-up from hits fades
      // once hits stop.
      evadeFactorTarget.Step(0.005f * Manager.tStep, 1f);
    }

    if (spellDelay > 0) {
      float oldSpellDelay = spellDelay;
      spellDelay -= Manager.deltatime;

      // This fires only on the frame the timer crosses 1, so the charge sound and laser effect
      // play once per cycle, about 2 units after each reset to 3.
      if (oldSpellDelay > 1f && spellDelay <= 1f) {
        // Stereo pan follows screen x. For example, x = 5 gives 0.5, and x = -12 clamps to -1.
        float player1Pan = transform.position.x / 10f;
        Manager.sfx.PlayHUDStrong(sfxSpellCharge, 0.5f, 0.8f, player1Pan.Clamp(-1, 1));

	      laserFX.gameObject.SetActive(true);
        laserFX.SetSpeed(0.7f);
        laserFX.PlayFX();
      }

      if (spellDelay <= 0) {
        CastSpell();

        float player1Pan = transform.position.x / 10f;
        Manager.sfx.PlayHUDStrong(sfxSpell, 0.85f, 1f, player1Pan.Clamp(-1, 1));

        // Restarting at 3 repeats the cycle: the charge plays at 1, then the cast at 0.
        spellDelay = 3;
      }
    }

    // Lower volume of loop when it gets further from X axis onscreen.
    float nearWallY = 1f;
    if (transform.position.y.Abs() > 4f) {
      nearWallY = 1f - transform.position.y.Abs().FindMidFactor(4f, 7f);
    }

    // The quieter of the two edge factors wins, so a Chester near either edge fades.
    srcLoop.volume = Mathf.Min(nearWallX, nearWallY);

    // The first glow appears after 0.25, then one every 0.5, placed at a random offset around the
    // body.
    glowdelay -= Manager.deltatime;
    if (glowdelay <= 0f) {
      glowdelay = 0.5f;
      EffectAnim fx = Manager.GlowFX(transform.position + new Vector3(NumExtensions.Slingr(0.6f), NumExtensions.Slingr(0.45f)));
      fx.SetScale(1f);
      fx.SetOrder(30001);
    }

    // Fades in from white. With spawnFactor starting at 0 and tStep at 1, spawnFactor reaches 1
    // after 23 frames (1 / 0.045 ≈ 22.2). Then the flash and alpha end, the bounce turns soft and
    // a spark plays.
    if (spawnFactor < 1) {
      spawnFactor += 0.045f * Manager.tStep;
      render.material.SetFloat("_FlashAmount", 1 - spawnFactor);
      render.material.SetColor("_FlashColor", Color.white);
      render.color = new Color(1f, 1f, 1f, spawnFactor);

      if (spawnFactor >= 1) {
        spawnFactor = 1f;
        bounce.SetBounce(BounceType.Soft);
        transform.localScale = new Vector3(1f, 1f, 1f);
        Manager.SparkFX(transform.position);
      }
    }

    base.Update();
  }

  public void Init(GameManager Manager, ClusterChester cluster, int cdIndex, int pieceIndex) {
    chesterCluster = cluster;
    this.Manager = Manager;
    this.cdIndex = cdIndex;
    this.pieceIndex = pieceIndex;
    Manager.sfx.PlayOneShot(sfxSpawn.RandomItem<AudioClip>(), 1f);
    // Clearing the hurt delay makes a new Chester hittable at once.
    canHurtDelay = 0;
  }

  public void InitSecret(GameManager Manager, ClusterChester cluster, int cdIndex, int pieceIndex, int hp) {
    chesterCluster = cluster;
    this.Manager = Manager;
    this.cdIndexSecret = cdIndex;
    this.pieceIndexSecret = pieceIndex;
    Manager.sfx.PlayOneShot(sfxSpawn.RandomItem<AudioClip>(), 1f);
    canHurtDelay = 0;
    // Secret Chesters cannot be grabbed. They must be worn down through HP instead.
    SetCanBeGrabbed(false);

    // Recolors the sprite through the material's HSV range and adjust properties.
    render.material.SetFloat("_HSVRangeMin", 0f);
    render.material.SetFloat("_HSVRangeMax", 0.384f);
    Vector4 hsvaAdjust = new Vector4(4.24f, 0f, 0f, 0f);
    render.material.SetVector("_HSVAAdjust", hsvaAdjust);

    HP = hp;
    // HPMax is a float, so HP / HPMax gives a fractional bar fill rather than an integer quotient.
    HPMax = hp;
    hpbar.gameObject.SetActive(true);
    hpbar.Init(Manager);

    evilAura.gameObject.SetActive(true);

    // Starts the spell timer. The first charge comes about 2 units later, and the first cast after
    // 3.
    spellDelay = 3;
  }

  void OnTriggerEnter2D(Collider2D collision) {
    Collide(collision);
  }

  public override void Collide(Collider2D collision) {
    // Dead, unhurtable or recently hit Chesters ignore every collision type.
    if (HP <= 0 || !Hurtable || canHurtDelay > 0) return;
    {
      if (collision.GetComponent<Bolt>() is Bolt bolt && bolt != null) {
        FXHit();

        DecreaseHP(bolt.GetDamage());
        if (cdIndexSecret != -1) hpbar.SetHPFactor(HP / HPMax);

        hitBolt = bolt;
        
        // In the Circle pattern, each bolt hit steps the cluster's orbit speed by 0.0005 per time
        // step toward 0.005. ClusterChester steps it back toward 0.0015.
        if (chesterCluster != null && chesterCluster.chesterType == ChesterType.Circle) {
          chesterCluster.moveStep.Step(0.0005f * Manager.tStep, 0.005f);
        }

        // A surviving Chester reacts and destroys the bolt. A fatal hit goes to Defeat and leaves
        // the bolt alone.
        if (HP <= 0) {
          Defeat();
        }
        else {
          HitByBolt(false);
          bolt.Destroy(true);
        }
      }
      else if (collision.GetComponent<BoltSuper>() is BoltSuper superBolt && superBolt != null) {
        // In secret mode a super bolt only deals 20 damage, once per volley. For example, two
        // bolts of volley 5 count once, while volley 6 hits again. Only a fatal hit counts as a
        // super-bolt defeat.
        if (cdIndexSecret != -1) {
          if (volleyID < superBolt.volleyID) {
            volleyID = superBolt.volleyID;
            DecreaseHP(20);

            FXHit();
            hpbar.SetHPFactor(HP / HPMax);
            // Together with the 0.2 that FXHit adds, a super-bolt hit raises the evade target by
            // 1.0. For example, 1 goes to 2.0, and further hits cap at 3.5.
            evadeFactorTarget += 0.8f;
            evadeFactorTarget = evadeFactorTarget.Clamp(1f, 3.5f);

            if (chesterCluster != null && chesterCluster.chesterType == ChesterType.Circle) {
              chesterCluster.moveStep.Step(0.0005f * Manager.tStep, 0.005f);
            }
          
            if (HP <= 0) {
              powerdeath = true;
              superboltDefeatedID = superBolt.volleyID;
              hitBoltSuper = superBolt;
              superBolt.OnHit(1);
              HitBySuperBolt(superBolt);
            }
            else {
              superBolt.Destroy(false);
            }
          }
        }
        else {
          // A normal Chester falls to any super bolt regardless of HP.
          powerdeath = true;
          superboltDefeatedID = superBolt.volleyID;
          hitBoltSuper = superBolt;
          superBolt.OnHit(1);
          HitBySuperBolt(superBolt);
        }

      }
      else if (collision.TryGetComponent<DangerBullet>(out DangerBullet b)) {
        // Only bullets that were deflected and flagged to hurt enemies defeat it, at any HP.
        if (b.deflect && b.HurtEnemies) {
          Defeat();
        }
      }
    }
  }

  public override void Defeat() {
    if (isdead) return;
    bool isClassic = Manager.isClassic;

    srcLoop.Stop();

    // A Chester that was picked up has already given its piece, so it drops no plate.
    if (!cdObtained) {
      Vector3 platepos = transform.position;
      // Keeps the dropped plate on screen. For example, a Chester at (11, -6) drops its plate at
      // (9.6, -5.4).
      platepos.x = Mathf.Clamp(platepos.x, -9.6f, 9.6f);
      platepos.y = Mathf.Clamp(platepos.y, -5.4f, 5.4f);
      PlatePiece plate = GameObject.Instantiate(Pre_PlatePiece, platepos, Quaternion.identity);
      if (cdIndexSecret != -1) {
        plate.InitSecret(Manager, cdIndexSecret, pieceIndexSecret);
      }
      else {
        plate.Init(Manager, cdIndex, pieceIndex);
      }
      // Add an effect additionally for the Foe Ripple to expand out of last.
      RippleEffect ripple = Manager.P1.ObliterateSplode(platepos, superboltDefeatedID);
      ripple.rippleScale = 1.5f;
    }
    base.Defeat();
  }

  /// <summary>
  /// Shows the classic hit 1.5 above the Chester, or 1.5 below it when it is above y = 4, so the
  /// display stays on screen.
  /// </summary>
  protected override void AddClassicHit() {
    float bonusY = 1.5f;
    if (transform.position.y > 4) {
      bonusY = -1.5f;
    }
    Manager.P1.AddClassicHit(transform.position + new Vector3(0, bonusY), cluster.clusterID, hitBonus, true);
  }

  /// <summary>
  /// Returns true if the platepiece represents a duplicate.
  /// </summary>
  public bool ObtainPieceGrab() {
    // isblue is read from the secret table, or from the normal table, where the classic table
    // replaces it in classic mode except in Survival.
    if (cdIndexSecret != -1) {
      isblue = GameInfo.CDPieceListSecret[cdIndexSecret, pieceIndexSecret];
    }
    else {
      isblue = GameInfo.CDPieceList[cdIndex, pieceIndex];
      if (GameInfo.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival) {
	      isblue = GameInfo.CDPieceListClassic[cdIndex, pieceIndex];
      }
    }

    Manager.P1.ObliterateSplode(Manager.P1.transform.position, 75000);

    bool retVal = false;
    // When the table entry is false, the result comes from the Manager's obtain call and
    // obtainDelay is 0.25. When it is true, the method returns false and obtainDelay is 0.01.
    if (!isblue) {
      if (cdIndexSecret != -1) {
        retVal = Manager.ObtainPlatePieceSecret(cdIndexSecret, pieceIndexSecret);
      }
      else {
    	  retVal = Manager.ObtainPlatePiece(cdIndex, pieceIndex);
      }
      Manager.P1.level.obtainDelay = 0.25f;
    }
    else {
      Manager.P1.level.obtainDelay = 0.01f;
    }

    // A pickup grants a life only when AddHeartsOnPickup is set and the mode is not Hardcore.
    if (GameInfo.AddHeartsOnPickup && GameInfo.gameplaymode != GamePlayMode.Hardcore) {
      Manager.GainLife();
    }

    Manager.sfx.PlayHUDC(Manager.sfx.sfxPickup, 1f, 1f, 0f);
    Manager.P1.SetHurtDelay(180);
    Manager.AddPower(1f, false);
    Manager.AddGlow(1f);

    Vector3 p1Pos = Manager.P1.transform.position;
    // Twenty glow bursts of random size and speed surround the player. They ignore the time
    // factor, so slow motion does not stretch them.
    for (int i = 0; i < 20; i++) {
      float fxX = p1Pos.x + NumExtensions.Slingr(0.48f);
      float fxY = p1Pos.y + NumExtensions.Slingr(0.64f);

      EffectAnim fx = Manager.GlowFX(new Vector2(fxX, fxY));
      fx.SetScale(1 + NumExtensions.Random(0.5f));
      fx.SetSpeed(1 + NumExtensions.Random(1f));
      fx.ignoreTimeFactor = true;
    }

    return retVal;
  }

  public override void OnPickup(PlayerBase player) {
    // Set before the pickup is processed, so that any later Defeat skips spawning a second plate
    // piece.
    cdObtained = true;
    base.OnPickup(player);

    bool duplicate = ObtainPieceGrab();

    player.ObtainPiece(duplicate, isblue);
  }

  /// <summary>
  /// Keeps the secret HP bar in step with every damage path. It skips a fatal hit, which leads into
  /// Defeat.
  /// </summary>
  public override void DecreaseHP(int value) {
    base.DecreaseHP(value);

    if (cdIndexSecret != -1 && HP > 0) {
      hpbar.SetHPFactor(HP / HPMax);
    }
  }

  /// <summary>
  /// Picks one of three attacks at random. Each takes a bullet from the level pool and does nothing
  /// if GetBullet returns null.
  /// </summary>
  void CastSpell() {
    Vector2 pos = transform.position.XY();
    int spell = NumExtensions.Random(3);
    switch (spell) {
      case 0: {
        // Spawn chopper circle thing.
        for (int i = 0; i < 5; i++) {
          DangerBullet db = Manager.Level.GetBullet();
          if (db != null) {
            // Every attack drifts toward the side the sprite faces, with flipX giving a negative x
            // velocity.
            float vx = render.flipX ? -0.05f : 0.05f;
            float vy = 0.14f;
	          // Five choppers start on a 0.75 ring spaced 72 degrees apart (5 × 72 = 360), all
	          // sharing the same launch velocity.
	          db.LaunchChopper(pos + Geom.ToVectorDeg(0.75f, 72 * i), new Vector2(vx, vy), -0.0025f);
	          db.SetLayer("FrontLayer", 10);
          }
        }

        break;
      }
      case 1: {
        // Spawn flailer.
        DangerBullet db = Manager.Level.GetBullet();
        if (db != null) {
          float startX = render.flipX ? -0.15f : 0.15f;
          float dir = render.flipX ? -0.05f : 0.05f;
          db.LaunchFlailer(transform.position.XY() + new Vector2(startX, 0f), new Vector2(dir, 0f));
	        db.SetLayer("FrontLayer", 10);

          float maxSpeed = 2f;
          float shrinkRate = 0.015f;
          // Picks a first argument of 0 or 1 with equal chance.
          db.SetFlailerPrince(NumExtensions.Random(100f) < 50f ? 0f : 1f, shrinkRate, maxSpeed);
        }

        break;
      }
      case 2: {
        // Spawn chain hurtlers.
        DangerBullet db = Manager.Level.GetBullet();
        if (db != null) {
          db.LaunchChain(transform.position + new Vector3(render.flipX ? -0.1f : 0.1f, 0, 0), 
                         render.flipX, 
                         true,
                         null);
        }

        break;
      }
    }
  }

  public override void FXHit() {
    // In secret mode each hit effect also raises the evade target by 0.2, clamped to the range 1
    // to 3.5.
    if (cdIndexSecret != -1) {
      evadeFactorTarget += 0.2f;
      evadeFactorTarget = evadeFactorTarget.Clamp(1f, 3.5f);
    }
    base.FXHit();
  }

  public void CancelSpell() {
    spellDelay = 0f;
  }

  /// <summary>
  /// Normal Chesters take the base splode handling. Secret ones take 25 damage: a surviving one
  /// gains 0.8 evade target, and a fatal hit sets the hit angle from the splode and defeats it.
  /// </summary>
  public override void HitBySplode(Vector2 hitPos, bool AwardPoints) {
    if (cdIndexSecret == -1) {
      base.HitBySplode(hitPos, AwardPoints);
      return;
    }

    if (isdead || HP <= 0 || isGrabbed) return;
    if (!AwardPoints) NoPoints = true;
    DecreaseHP(25);
    if (HP > 0) {
      hpbar.SetHPFactor(HP / HPMax);
      evadeFactorTarget += 0.8f;
      evadeFactorTarget = evadeFactorTarget.Clamp(1f, 3.5f);
    }
    else {
      SetHitAngle(Geom.DegAngle(hitPos, (Vector2)transform.position));
      Defeat();
    }
  }
}
