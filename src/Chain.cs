/*
 * A chain sprite that trembles with the elevator, fades in or out, and flashes when damaged.
 * Update builds the position from a random sideways jitter, a Shake offset and the level's
 * vertical chain offset, then moves alpha and the damage flash. DepleteHP starts the flash and HP
 * recovery, Shake sends impulses, and Hide or SetAlpha set alpha directly.
 */
using UnityEngine;

public class Chain : MonoBehaviour
{
    public GameManager Manager;
    public LevelManager_Elevator level;
    public Vector2 pos;
    float shakeX, sawShakeX;
    public bool Fade;
    [SerializeField] SpriteRenderer render;

    float alpha = 1;
    float hpFactor = 1;
    float shakeDelay = 1, flashBobFactor;

    Shake shake;
    bool attacked;

    private void Start()
    {
        shake = new Shake();
    }

    void Update()
    {
        float t = Manager.tStep;
        shake.Update();
        // Reads shake.offset, which depends on Start having created shake first.
        transform.localPosition = new Vector2(shakeX + shake.offset.x, level.ChainOffsetY + shake.offset.y);

        // A new random jitter is picked once per tStep unit, but only while the elevator moves;
        // its range is ±0.02 × ElevatorSpeedFactor.
        if (level.ElevatorSpeedFactor > 0.01f)
        {
            shakeDelay -= Manager.tStep;
            if (shakeDelay <= 0)
            {
                shakeDelay = 1;
                shakeX = Random.Range(-0.02f * level.ElevatorSpeedFactor, 0.02f * level.ElevatorSpeedFactor);
            }
        }

        if (Fade)
        {
            if (alpha > 0)
            {
                // Fades out at 0.0035 per tStep and fades back in at 0.005, ending once alpha
                // passes 0 or 1.
                alpha -= 0.0035f * Manager.tStep;
                render.color = new Color(1, 1, 1, alpha);
            }
        }
        else if (alpha < 1)
        {
            alpha += 0.005f * Manager.tStep;
            render.color = new Color(1, 1, 1, alpha);
        }

        // Any HP loss starts a flash whose strength, from 0 to 0.25, follows an eased
        // flashBobFactor.
        if (hpFactor < 1)
        {
            float diff = 1 - hpFactor;
            float t1 = 0, t2 = 0.25f;
            float f = t1 + (t2 - t1) * Tween.EaseInOut(flashBobFactor);
            render.material.SetFloat("_FlashAmount", f);

            if (attacked)
            {
                // A hit advances the flash more the lower the HP; for example, hpFactor 0.6 at t 1
                // adds 0.025 + 0.175 × 0.4 = 0.095.
                flashBobFactor += 0.025f + 0.175f * diff * t;
                attacked = false;
            }
            else
            {
                // In frames with no hit, HP recovers by 0.02 × t, with 1 as its limit. The flash
                // is cleared once it reaches 1.
                hpFactor.Step(0.02f * t, 1f);
                if (hpFactor >= 1)
                    render.material.SetFloat("_FlashAmount", 0);
            }
        }
    }

    public void Shake(float x, float y, float decay)
    {
        shake.SetShake(x, y, true, decay, decay);
    }

    public void DepleteHP(float deplete)
    {
        // Lowers hpFactor without a lower bound; Update then handles the flash and recovery.
        hpFactor -= deplete;
        render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
        attacked = true;
    }

    public void SetAlpha(float a)
    {
        alpha = a;
        render.color = new Color(1, 1, 1, alpha);
    }

    public void Hide()
    {
        Fade = true;
        SetAlpha(0);
    }
}
