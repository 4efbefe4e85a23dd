/*
 * Produces a squash-and-stretch scale that an owner reads and applies each frame. A preset method
 * or SetBounce resets the step to 0 and applies the first shape at once. Update then advances one
 * step every bounceTick ticks of GameInfo.ticks until the step reaches 10. UpdateBounce maps the
 * preset and step to a scale. BubbleShield drives it by calling Update every frame and copying
 * scale into localScale.
 */
using UnityEngine;

public class Bounce
{

    /// <summary>
    /// Starting at 100 keeps Update idle until a bounce is requested. Advancing stops once the step
    /// reaches 10, leaving the last scale in place.
    /// </summary>
    public int bouncestep = 100;

    /// <summary>
    /// Ticks per step. With 5, the nine advances of the Hard preset take about 45 ticks.
    /// </summary>
    public int bounceTick = 5;

    /// <summary>
    /// In every preset, x and y move by equal amounts in opposite directions, so x plus y stays 2
    /// (for example 1.2 and 0.8).
    /// </summary>
    public Vector2 bouncescale = Vector2.one;

    public BounceType bounceType;

    public float x => bouncescale.x;
    public float y => bouncescale.y;
    public Vector2 scale => bouncescale;

    public void Update()
    {
        if(bouncestep < 10)
        {
            // The modulo ties steps to the global tick counter, so the first advance after a reset
            // can come sooner than bounceTick ticks, depending on the counter's phase.
            if (GameInfo.ticks % bounceTick == 0)
            {
                bouncestep++;
                UpdateBounce();
            }
        }
    }

    public void SetBounce(BounceType bounceType)
    {
        // Restarting mid-bounce jumps straight to step 0 and discards the current shape. Calling
        // UpdateBounce makes the new first shape visible without waiting for a tick.
        bouncestep = 0;
        this.bounceType = bounceType;
        UpdateBounce();
    }

    public void BounceSoft()
    {
        bouncestep = 0;
        bounceType = BounceType.Soft;
        UpdateBounce();
    }
    public void BounceMiniSoft()
    {
        bouncestep = 0;
        bounceType = BounceType.MiniSoft;
        UpdateBounce();
    }

    public void BounceHard()
    {
        bouncestep = 0;
        bounceType = BounceType.Hard;
        UpdateBounce();
    }

    public void BounceHardFast()
    {
        bouncestep = 0;
        bounceType = BounceType.HardFast;
        UpdateBounce();
    }

    public void BounceHardSoft()
    {
        bouncestep = 0;
        bounceType = BounceType.HardSoft;
        UpdateBounce();
    }

    public void BounceMini()
    {
        bouncestep = 0;
        bounceType = BounceType.Mini;
        UpdateBounce();
    }

    /// <summary>
    /// Each preset ends at scale (1,1) on its last step. Steps past the last one leave the scale
    /// unchanged, for example steps 4 to 9 of Mini.
    /// </summary>
    private void UpdateBounce()
    {
        // Mini, MiniSoft, Soft and HardFast open squashed, wider than tall. HardSoft and Hard open
        // stretched, taller than wide. The deviation shrinks over the steps: Soft goes 0.2, 0.2,
        // 0.1, then rest.
        if (bounceType == BounceType.Mini)
        {
            if (bouncestep == 0)
            {
                bouncescale = new Vector2(1.05f, 0.95f);
            }
            if (bouncestep == 1)
            {
                bouncescale = new Vector2(0.95f, 1.05f);
            }

            if (bouncestep == 2)
            {
                bouncescale = new Vector2(1.025f, 0.975f);
            }

            if (bouncestep == 3)
            {
                bouncescale = new Vector2(1f, 1f);
            }
        }
        else if (bounceType == BounceType.MiniSoft)
        {
            if (bouncestep == 0)
            {
                bouncescale = new Vector2(1.1f, 0.9f);
            }
            if (bouncestep == 1)
            {
                bouncescale = new Vector2(0.9f, 1.1f);
            }

            if (bouncestep == 2)
            {
                bouncescale = new Vector2(1.05f, 0.95f);
            }

            if (bouncestep == 3)
            {
                bouncescale = new Vector2(0.95f, 1.05f);
            }

            if (bouncestep == 4)
            {
                bouncescale = new Vector2(1f, 1f);
            }
        }
        else if (bounceType == BounceType.Soft)
        {
            if (bouncestep == 0)
            {
                bouncescale = new Vector2(1.2f, 0.8f);
            }
            if (bouncestep == 1)
            {
                bouncescale = new Vector2(0.8f, 1.2f);
            }

            if (bouncestep == 2)
            {
                bouncescale = new Vector2(1.1f, 0.9f);
            }

            if (bouncestep == 3)
            {
                bouncescale = new Vector2(1f, 1f);
            }
        }
        else if(bounceType == BounceType.HardFast)
        {
            if (bouncestep == 0)
            {
                bouncescale = new Vector2(1.5f, 0.5f);
            }
            if (bouncestep == 1)
            {
                bouncescale = new Vector2(0.5f, 1.5f);
            }

            if (bouncestep == 2)
            {
                bouncescale = new Vector2(1.25f, 0.75f);
            }

            if (bouncestep == 3)
            {
                bouncescale = new Vector2(0.75f, 1.25f);
            }

            if (bouncestep == 4)
            {
                bouncescale = new Vector2(1.15f, 0.85f);
            }
            if (bouncestep == 5)
            {
                bouncescale = new Vector2(1f, 1f);
            }
        }
        else if (bounceType == BounceType.HardSoft)
        {
            if (bouncestep == 0)
            {
                bouncescale = new Vector2(0.75f, 1.25f);
            }
            if (bouncestep == 1)
            {
                bouncescale = new Vector2(1.25f, 0.75f);
            }

            if (bouncestep == 2)
            {
                bouncescale = new Vector2(0.85f, 1.15f);
            }

            if (bouncestep == 3)
            {
                bouncescale = new Vector2(1.15f, 0.85f);
            }

            if (bouncestep == 4)
            {
                bouncescale = new Vector2(0.9f, 1.1f);
            }
            if (bouncestep == 5)
            {
                bouncescale = new Vector2(1f, 1f);
            }
        }
        else if(bounceType == BounceType.Hard)
        {
            if (bouncestep == 0)
            {
                bouncescale = new Vector2(0.75f, 1.25f);
            }
            if (bouncestep == 1)
            {
                bouncescale = new Vector2(1.25f, 0.75f);
            }

            if (bouncestep == 2)
            {
                bouncescale = new Vector2(0.9f, 1.1f);
            }

            if (bouncestep == 3)
            {
                bouncescale = new Vector2(1.25f, 0.75f);
            }

            if (bouncestep == 4)
            {
                bouncescale = new Vector2(0.9f, 1.1f);
            }

            if (bouncestep == 5)
            {
                bouncescale = new Vector2(1.05f, 0.95f);
            }
            if (bouncestep == 6)
            {
                bouncescale = new Vector2(0.95f, 1.05f);
            }

            if(bouncestep == 7)
            {
                bouncescale = new Vector2(1.05f, 0.95f);
            }

            if (bouncestep == 8)
            {
                bouncescale = new Vector2(0.95f, 1.05f);
            }

            if (bouncestep == 9)
            {
                bouncescale = new Vector2(1f, 1f);
            }
        }
    }
}
