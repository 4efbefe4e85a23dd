/*
 * A collectible plate piece that floats, spins and sheds glow effects around its base position
 * until grabbed. It then shakes in place until Obtain reports it to the GameManager, rewards the
 * player and destroys it. Init or InitSecret must run before the first Update, because Update
 * reads its timing from the manager. InitSecret also sets cdIndexSecret, which stays -1 for normal
 * pieces and decides which animation Grab plays and which obtain call Obtain makes. Timed pieces
 * blink and remove themselves when the timer runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatePiece : MonoBehaviour
{
    int cdIndex;
    int pieceIndex;

    int cdIndexSecret = -1;
    int pieceIndexSecret;

    [SerializeField]
    Animator anim;
    [SerializeField]
    SpriteRenderer render;

    public bool blue = false;

    float floatfactor = 0f;
    float angle = 0f;

    Vector3 origPos;
    Shake shake;

    List<EffectAnim> glows;
    public CircleSplode PreSplode;
    GameManager manager;
    bool isGrab = false;
    float buttonPromptFactor = 0f;
    [SerializeField]
    ButtonPrompt buttonPrompt;

    float vanishDelay = 0;
    float glowdelay = 0.25f;
    float blinkDelay = 0f;

    public void Init(GameManager manager, int cdIndex, int pieceIndex)
    {
        shake = new Shake();
        this.manager = manager;
        this.cdIndex = cdIndex;
        this.pieceIndex = pieceIndex;

        glows = new List<EffectAnim>();

        //Vanish 
        if (GameInfo.gameplaymode == GamePlayMode.Survival || GameInfo.charmode == CharMode.Ralradex)
        {
            // Only Survival or the Ralradex character give pieces a time limit; otherwise
            // vanishDelay stays 0 and the piece never vanishes.
            if (GameInfo.gameplaymode == GamePlayMode.Survival)
            {
                vanishDelay = 15f;
            }
            else{
                vanishDelay = 5f;
            }
        }

        // Blue is read from the classic or the regular piece table by CD and piece index, and
        // Survival always uses the regular table. Blue pieces play the blue animation at 0.65
        // alpha; other pieces show red in classic and gold otherwise.
        if (manager.isClassic && GameInfo.gameplaymode != GamePlayMode.Survival)
        {
            blue = GameInfo.CDPieceListClassic[cdIndex, pieceIndex];
            if (blue)
            {
                anim.Play("PlateBlue");
                render.color = new Color(1f, 1f, 1f, 0.65f);
            }
            else
            {
                anim.Play("PlateRed");
            }
        }
        else
        {
            blue = GameInfo.CDPieceList[cdIndex, pieceIndex];
            if (blue)
            {
                anim.Play("PlateBlue");
                render.color = new Color(1f, 1f, 1f, 0.65f);
            }
            else
            {
                anim.Play("PlateGold");
            }
        }

        origPos = transform.position;
    }

    public void InitSecret(GameManager manager, int cdIndex, int pieceIndex)
    {
        shake = new Shake();
        this.manager = manager;
        this.cdIndexSecret = cdIndex;
        this.pieceIndexSecret = pieceIndex;

        glows = new List<EffectAnim>();

        //Vanish 
        vanishDelay = 5f;

        // Secret pieces use their own table and show green when not blue.
        blue = GameInfo.CDPieceListSecret[cdIndexSecret, pieceIndexSecret];
        if (blue)
        {
            anim.Play("PlateBlue");
            render.color = new Color(1f, 1f, 1f, 0.65f);
        }
        else
        {
            anim.Play("PlateGreen");
        }

        origPos = transform.position;
    }

    void Awake()
    {

    }

    void Update()
    {
        float tg = manager.tg;
        float tStep = manager.tStep;

        // A timer of zero means the piece never vanishes. In the last 2 seconds the renderer
        // toggles every 0.1 s, and in the last second every 0.05 s. At 0 the piece is destroyed
        // and the rest of Update is skipped.
        if (vanishDelay > 0f)
        {
            vanishDelay -= manager.deltatime;

            blinkDelay -= manager.deltatime;
            if (vanishDelay < 1f)
            {
                if (blinkDelay <= 0f)
                {
                    render.enabled = !render.enabled;
                    blinkDelay = 0.05f;
                }
            }
            else if (vanishDelay < 2f)
            {
                if (blinkDelay <= 0f)
                {
                    render.enabled = !render.enabled;
                    blinkDelay = 0.1f;
                }
            }
            if (vanishDelay <= 0f)
            {
                Destroy(gameObject);
                return;
            }
        }


        floatfactor += 0.01f * tStep;
        float floatOffset = 0.01f - 0.02f * Tween.EaseInOut(floatfactor);
        anim.speed = manager.GetTimeFactor();

        shake.Update();

        // While grabbed, the piece sits at origPos plus the shake, with no bobbing, spin, glows or
        // aim checks.
        if (isGrab)
        {
            transform.position = origPos + shake.offset.XYZ(0f);
        }
        else
        {
            // Pieces more than 6.5 units from the origin ease back toward the point 6.475 units
            // out along the same direction, with y squashed by 0.75. For example, origPos (8, 0)
            // heads for (6.475, 0), while (0, 8) heads for (0, 4.856).
            if (Geom.Distance(origPos, Vector2.zero) > 6.5f)
            {
                Vector2 push = Geom.ToVectorDeg(6.475f, Geom.DegAngle(Vector2.zero, origPos));
                push.y = push.y * 0.75f;
                origPos = origPos.EaseTowards(0.05f, push);
            }
            transform.position = origPos.XY() + shake.offset + new Vector2(0f, floatOffset);
            angle += 2f * tStep;
            render.transform.localEulerAngles = new Vector3(0, 0, angle);


            // Every 0.25 s a glow spawns 0.24 units from the centre at a random angle and is
            // tracked so Grab can remove it.
            glowdelay -= manager.deltatime;
            if (glowdelay <= 0f)
            {
                glowdelay = 0.25f;
                EffectAnim thisglow = manager.GlowFX(transform.position + Geom.ToVector3Deg(0.24f, NumExtensions.Random(360), 0f));
                glows.Add(thisglow);
            }

            if (!GameInfo.IsTouchControls)
            {
                // Without touch controls, a pointer within 0.96 world units makes this piece the
                // crosshair and aim target.
                if (Geom.DistanceTo(GameInfo.gamemaster.input.mousePosWorld, transform.position) < 0.96f)
                {
                    manager.UpdateCrosshair(gameObject);
                    manager.Level.PlayerSavant.SetAimPiece(this);
                }
            }
        }

        // Removes at most one finished glow per frame; the break is needed because changing the
        // list inside foreach would throw.
        foreach (EffectAnim e in glows)
        {
            if (!e.gameObject.activeInHierarchy)
            {
                glows.Remove(e);
                break;
            }
        }
    }

    public void Grab()
    {
        isGrab = true;
        // Stops any vanish countdown and turns the renderer back on in case a blink left it
        // hidden. origPos is reset so the shake centres on the current spot.
        vanishDelay = 0f;
        render.enabled = true;
        origPos = transform.position;
        buttonPrompt.gameObject.SetActive(false);
        if (blue){anim.Play("PlateBlueGrab");}
        else if (cdIndexSecret != -1) { anim.Play("PlateGreenGrab"); }
        else
        {
            if (manager.isClassic){ anim.Play("PlateRedGrab");}
            else{ anim.Play("PlateGoldGrab"); }
        }
        shake.SetShake(0.03f, 0.03f, true, 0.01f, 0.01f);

        foreach (EffectAnim glow in glows)
        {
            if (glow.gameObject.activeInHierarchy)
            {
                glow.DoDestroy();
            }
        }
        glows.Clear();
    }

    public bool Obtain()
    {
        bool achieve = false;
        // Only non-blue pieces are reported to the manager, which supplies the returned value.
        // Blue pieces leave it false and set a shorter obtainDelay.
        if (!blue)
        {
            if (cdIndexSecret != -1)
            {
                achieve = manager.ObtainPlatePieceSecret(cdIndexSecret, pieceIndexSecret);
            }
            else
            {
                achieve = manager.ObtainPlatePiece(cdIndex, pieceIndex);
            }
            manager.P1.level.obtainDelay = 0.25f;
        }
        else
        {
            manager.P1.level.obtainDelay = 0.01f;
        }

        // The extra life on pickup is off in Hardcore and Survival.
        if (GameInfo.AddHeartsOnPickup)
        {
            if (GameInfo.gameplaymode != GamePlayMode.Hardcore && GameInfo.gameplaymode != GamePlayMode.Survival)
            {
                manager.GainLife();
            }
        }
        manager.sfx.PlayHUDC(manager.sfx.sfxPickup);
        
        manager.P1.SetHurtDelay(180);

        manager.AddGlow(1f);
        manager.AddPower(1f);

        Vector3 pos = manager.P1.transform.position;

        // Twenty glows burst around the player's position and run regardless of the time factor.
        for (int i = 0; i < 20; i++)
        {
            EffectAnim glow = manager.GlowFX(new Vector2(pos.x + NumExtensions.Slingr(0.48f), pos.y + NumExtensions.Slingr(0.64f)));
            glow.SetScale(1.5f);
            glow.SetSpeed(1f + NumExtensions.Random(1f));
            glow.ignoreTimeFactor = true;
        }
        // The piece is destroyed here, so callers must not use it after Obtain returns.
        Destroy(gameObject);

        return achieve;
    }

    public void SetPos(Vector2 p)
    {
        origPos = p;
    }
}
