/*
 * A popup that counts hits in one cluster. Init places it and shows "N HITS". AddHit and Replenish
 * restart its 1.5-second timer and may move it, SetClear turns it into an "xN" bonus, and Fail
 * squashes it away. Update runs the timer, fade, pop-in, shine and easing toward the target. When
 * the fade ends, it asks the manager to deplete the cluster's hits unless that already happened or
 * is not wanted, then destroys itself.
 */
using UnityEngine;
using TMPro;

public class HitsFX : MonoBehaviour
{
    GameManager manager;

    [SerializeField]
    private SpriteRenderer renderShine;
    [SerializeField]
    private TextMeshPro text, textFlair;
    [SerializeField]
    private Material font, fontClear;

    float hideDelay, fadeFactor, addFactor = 1, bonusScale = 1;
    Vector2 fadeOffset, pos, targetPos, scale;

    public int clusterID, hits;
    public bool failed;
    private bool isClear, superFail;
    float shineFactor = 1, moveDelay;
    bool instant;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Init(GameManager manager, int id, int hits, Vector2 pos, bool forcePosition, bool instant = false)
    {
        this.manager = manager;
        clusterID = id;
        this.hits = hits;
        this.instant = instant;

        // Unforced positions are clamped to x in [-5, 5] and y in [-4, 4]. Forced ones also lock
        // out unforced moves for one second.
        if (!forcePosition)
        {
            pos.x = pos.x.Clamp(-5, 5);
            pos.y = pos.y.Clamp(-4, 4);
        }

        if (forcePosition)
        {
            moveDelay = 1;
        }

        this.pos = pos;
        targetPos = pos;

        transform.position = pos;

        text.fontMaterial = font;

        hideDelay = 1.5f;

        SetText(hits.ToString() + " HITS");

        scale = new Vector3(0.2f, 0.2f, 1);
        // addFactor 0 starts the pop, with scale easing from about 0.3 back to 0.2, and fadeOffset
        // -0.5 makes the popup rise into place.
        addFactor = 0;
        fadeOffset.y = -0.5f;

        if (manager.DEBUGHidePopups)
        {
            text.enabled = false;
            textFlair.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        moveDelay -= manager.deltatime;

        hideDelay -= manager.deltatime;
        if (hideDelay <= 0)
        {
            // Cleared and failed popups fade at 0.05 per step and timed-out ones at 0.015, about
            // 20 versus 67 steps; the extra 0.01 for a fail brings it to about 17.
            if (isClear || superFail)
            {
                fadeFactor.Step(0.05f * manager.tStep, 1);
            }
            else
            {
                fadeFactor.Step(0.015f * manager.tStep, 1);
            }

            if (superFail)
            {
                fadeFactor.Step(0.01f * manager.tStep, 1);

                float offsetFactorX = Tween.EaseOut(fadeFactor);

                Color fadeYellow = new Color(1, 1 - fadeFactor, 1 - fadeFactor, 1 - fadeFactor);
                text.color = fadeYellow;
                textFlair.color = fadeYellow;
                // A fail stretches the width to 0.7 and squashes the height to nearly zero.
                scale.x = 0.2f + (0.5f) * offsetFactorX;
                scale.y = 0.2f - (0.19990f) * offsetFactorX;
            }
            else
            {
                float offsetFactorY = Tween.EaseIn(fadeFactor);
                // A timeout drifts up 0.5 and shrinks to half size while green, blue and alpha
                // fall together.
                fadeOffset.y = 0.5f * offsetFactorY;

                Color fadeYellow = new Color(1, 1 - fadeFactor, 1 - fadeFactor, 1 - fadeFactor);
                text.color = fadeYellow;
                textFlair.color = fadeYellow;
                scale.x = 0.2f - (0.10f) * offsetFactorY;
                scale.y = 0.2f - (0.10f) * offsetFactorY;
            }

            if (fadeFactor >= 1)
            {
                // SetClear has already depleted a cleared cluster, a failed one is not depleted,
                // and instant popups never deplete.
                if (!isClear && !superFail && !instant)
                {
                    manager.DepleteClassicHits(clusterID);
                }
                Destroy(gameObject);
            }
        }
        else
        {
            fadeOffset.y.Ease(0.15f * manager.tStep, 0);
        }

        float shineScaleX = 1;

        // shineFactor starts at 1, so the shine only plays after SetClear resets it.
        if (shineFactor < 1)
        {
            shineFactor.Step(0.15f * manager.deltastep, 1);

            // Scales the popup from 3x back to 1x as the shine plays.
            shineScaleX = 3 - 2 * Tween.EaseOut(shineFactor);

            // The first quarter grows the shine to 10 by 2.5 and brings it to full alpha; the rest
            // fades it out and flattens its height.
            if (shineFactor < 0.25f)
            {
                float shineValue = shineFactor.FindMidFactor(0, 0.25f);
                renderShine.color = new Color(1, 1, 1, shineValue);
                renderShine.transform.localScale = new Vector3(10 * Tween.EaseOut(shineValue), 2.5f * Tween.EaseOut(shineValue), 1);
            }
            else
            {
                float shineValue = shineFactor.FindMidFactor(0.25f, 1);

                float shineAlpha = 1 - (1 * shineValue);
                renderShine.color = new Color(1, 1, 1, shineAlpha);
                renderShine.transform.localScale = new Vector3(10, 2.5f - 2.5f * shineValue, 1);
            }
        }

        // Add scale
        if (addFactor < 1)
        {
            addFactor.Step(0.1f * manager.tStep, 1);
            float scaleFactor = 0.2f + 0.1f * (1 - addFactor);
            scale = new Vector3(scaleFactor, scaleFactor, 1);
        }

        // Move towards target position
        if(Geom.Distance(pos, targetPos) > 0.01f)
        {
            pos = pos.EaseTowards(0.2f * manager.tStep, targetPos);
        }

        Vector2 currentScale = scale * shineScaleX;
        transform.localScale = currentScale * bonusScale;
        transform.position = pos + fadeOffset;
    }

    public void SetText(string t)
    {
        text.text = t;
    }

    public void AddHit(int hitsToAdd, Vector2 pos, bool forcePosition)
    {
        // Hits stop counting once the popup has failed or cleared.
        if (failed || isClear)
        {
            return;
        }

        if (moveDelay <= 0 | forcePosition)
        {
            Vector2 posTest = pos;
            // Hits more than 1.5 from the player are pushed 1.75 further along the angle
            // Geom.DegAngle gives from the hit to the player.
            if (!forcePosition)
            {
                Vector3 playerpos = manager.P1.transform.position;
                if (Geom.Distance(pos, playerpos) > 1.5f)
                {
                    float tempAngle = Geom.DegAngle(pos, playerpos);
                    posTest += Geom.ToVectorDeg(1.75f, tempAngle);
                }
            }

            // Retargets only when the new spot is more than 3.5 away, so nearby hits don't make
            // the popup wander.
            if (Geom.Distance(posTest, targetPos) > 3.5f)
            {
                targetPos = posTest;

                if (!forcePosition)
                {
                    targetPos.x = targetPos.x.Clamp(-5, 5);
                    targetPos.y = targetPos.y.Clamp(-4, 4);
                }
            }
        }

        if (forcePosition)
        {
            moveDelay = 1;
        }

        hits = hits + hitsToAdd;

        SetText(hits.ToString() + " HITS");

        // Each hit restarts the popup: no fade, a full 1.5 s, white text and a new pop.
        fadeFactor = 0;

        hideDelay = 1.5f;

        text.color = Color.white;
        textFlair.color = Color.white;

        addFactor = 0;
    }

    public void Fail()
    {
        hideDelay = 0;
        failed = true;
        superFail = true;
    }

    /// <summary>
    /// Works like AddHit but without changing the count or offsetting from the player; it keeps the
    /// popup alive and may move it.
    /// </summary>
    public void Replenish(Vector2 pos, bool forcePosition)
    {
        if (failed || isClear)
        {
            return;
        }

        if(moveDelay <= 0 | forcePosition)
        {
            if (Geom.Distance(pos, targetPos) > 3.5f)
            {
                targetPos = pos;

                if (!forcePosition)
                {
                    targetPos.x = targetPos.x.Clamp(-5, 5);
                    targetPos.y = targetPos.y.Clamp(-4, 4);
                }
            }
        }
        

        fadeFactor = 0;
        hideDelay = 1.5f;

        text.color = Color.white;

        addFactor = 0;
    }

    public void SetClear()
    {
        hideDelay = 0.5f;
        isClear = true;
        manager.AddMultiplyer(hits);
        if (!instant)
        {
            manager.DepleteClassicHits(clusterID);
        }

        SetText("x" + hits.ToString());
        text.fontMaterial = fontClear;

        // With popups hidden for debugging, the shine and sound are skipped, but the rest of the
        // clear still happens.
        if (!manager.DEBUGHidePopups)
        {
            shineFactor = 0;
            renderShine.color = new Color(1, 1, 1, 1);
            manager.sfx.PlayStrong(manager.sfx.sfxClusterBonus, 0.7f, 1.75f, 0, -1);
        }

        bonusScale = 1.35f;
        textFlair.gameObject.SetActive(true);
        textFlair.color = Color.white;

        text.color = Color.white;
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
