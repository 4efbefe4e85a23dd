/*
 * Animates a title logo with a pooled stream of rising particle sprites, a pulsing background
 * gradient and two lights that flicker on staggered random timers. Init fills a pool of 100
 * particles once. On each fixed tick, PlaceParticle moves the first pooled particle into
 * activeParticles, and UpdateParticles returns at most one finished particle to the pool.
 * LogoParticle deactivates itself when it has faded out, and that is how a particle is known to be
 * finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class Logo : MonoBehaviour
{
    public LogoParticle PrefabParticle;
    private List<LogoParticle> particlePool;
    private List<LogoParticle> activeParticles;
    private int particleDelay;

    public Sprite[] particleSprites;

    // light
    public SpriteRenderer lightRenderLeft, lightRenderRight;
    public SpriteRenderer gradientRender;

    private int lightLeftDelay, lightRightDelay;
    private float gradientFactor;
    private float lightLeftA, lightRightA;

    private int ticks;

    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    public void Init()
    {
        particlePool = new List<LogoParticle>();
        activeParticles = new List<LogoParticle>();

        for (int i = 0; i < 100; i++)
        {
            // Pool particles are created 1000 units above the logo and parented to the logo's
            // parent, not to the logo, so they do not inherit the logo's own transform.
            LogoParticle p = Instantiate(PrefabParticle, transform.localPosition + new Vector3(0, 1000f, 0), Quaternion.identity);            
            p.transform.parent = transform.parent;            
            particlePool.Add(p);
        }

        // The right light first flickers after 300 fixed ticks and the left after 600. Each later
        // cycle picks 480 to 599 ticks, because the int Random.Range excludes its maximum.
        lightRightDelay = 300;
        lightLeftDelay = 600;
        lightRenderLeft.enabled = false;
        lightRenderRight.enabled = false;
    }

    private void FixedUpdate()
    {
        ticks++;

        particleDelay--;
        // particleDelay starts at 0, so the first tick spawns a particle, and after that one
        // spawns every 3 ticks. A particle lives about 214 to 286 ticks, so roughly 72 to 96 are
        // alive at once, which stays under the pool of 100.
        if(particleDelay <= 0)
        {
            PlaceParticle();
            particleDelay = 3;
        }

        UpdateParticles();


        // background light flicker
        gradientFactor += 0.01f;
        float a = 0.5f + 0.5f * Tween.EaseInOut(gradientFactor);
        gradientRender.color = new Color(1f, 1f, 1f, a);


        // light left
        lightLeftDelay--;
        // Near the end of the countdown the light toggles at 6, 4, 2 and 0, and alpha resets to 1
        // on each toggle. Otherwise alpha drops 0.035 per tick, taking about 29 ticks to go from 1
        // to 0. At 0 the block below forces the light back on.
        if(lightLeftDelay <= 6 && lightLeftDelay % 2 == 0)
        {
            lightRenderLeft.enabled = !lightRenderLeft.enabled;
            lightLeftA = 1f;
        }
        else
        {
            lightLeftA -= 0.035f;
        }
        
        if(lightLeftDelay <= 0)
        {
            lightRenderLeft.enabled = true;
            lightLeftDelay = Random.Range(480, 600);            
        }


        // light right
        lightRightDelay--;
        if (lightRightDelay <= 6 && lightRightDelay % 2 == 0)
        {
            lightRenderRight.enabled = !lightRenderRight.enabled;
            lightRightA = 1f;
        }
        else
        {
            lightRightA -= 0.035f;
        }

        if (lightRightDelay <= 0)
        {
            lightRenderRight.enabled = true;
            lightRightDelay = Random.Range(480, 600);
        }

        lightRenderLeft.color = new Color(1f, 1f, 1f, lightLeftA);
        lightRenderRight.color = new Color(1f, 1f, 1f, lightRightA);  
    }

    private bool PlaceParticle()
    {
        // When the pool is empty, no particle is placed and the method returns false.
        if(particlePool.Count > 0)
        {
            float xOffset = Random.Range(-3f, 3f);
            var pSprite = particleSprites[Random.Range(0, particleSprites.Length)];

            particlePool[0].Reset(transform.localPosition + new Vector3(xOffset, -2f, 0f), pSprite);
            activeParticles.Add(particlePool[0]);
            particlePool.RemoveAt(0);
            return true;
        }

        return false;
    }

    private void UpdateParticles()
    {
        // Removing from the list inside foreach works only because the method returns immediately
        // after the removal. As a result, at most one finished particle is recycled per tick.
        foreach(LogoParticle p in activeParticles)
        {
            if (!p.isActiveAndEnabled)
            {
                particlePool.Add(p);
                activeParticles.Remove(p);
                return;
            }
        }
    }
}
