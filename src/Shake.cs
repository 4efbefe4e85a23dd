/*
 * Produces 2D jitter offsets; callers call Update each frame and then read offset or Offset.
 * Shake, ShakeUnscaled and ShakeStandalone flip each axis between plus and minus its amplitude on
 * every tick and shrink that amplitude by a per-step amount until it reaches zero. They differ
 * only in what drives a tick: GameInfo.isShakeTick, GameInfo.isShakeTickUnscaled, or a private
 * counter that fires every third Update. WildShake instead points its offset in a random direction
 * each interval, with a decaying length. SetShake starts a shake; only Shake and ShakeUnscaled
 * keep a stronger shake that is already running.
 */
using Shapes;
using UnityEngine;

public class Shake
{
    /// <summary>
    /// Remaining amplitude per axis. It is zero or positive, because SetShake stores absolute
    /// values.
    /// </summary>
    Vector2 shake;
    public Vector2 offset = new Vector2();
    Vector2 shakePerStep = new Vector2(0.01f, 0.01f);




    public void Update()
    {
        //---------CAMERA SHAKE---------
        if (GameInfo.isShakeTick)
        {
            // With SetShake(0.05f) and the default step, successive ticks leave offset.x at -0.05,
            // 0.04, -0.03, 0.02, and then 0 once shake.x has dropped to zero or below. Float
            // rounding can shift that end by a tick.
            if (shake.x > 0)
            {
                if (offset.x > 0)
                {
                    offset.x = -shake.x;
                }
                else
                {
                    offset.x = shake.x;
                }

                shake.x -= shakePerStep.x;

                if (shake.x <= 0)
                {
                    offset.x = 0;
                }
            }



            if (shake.y > 0)
            {
                if (offset.y > 0)
                {
                    offset.y = -shake.y;
                }
                else
                {
                    offset.y = shake.y;
                }

                shake.y -= shakePerStep.y;

                if (shake.y <= 0)
                {
                    offset.y = 0;
                }
            }
        }

    }



    public void SetShake(float x = 0, float y = 0,
        bool randomize = true, float xPerStep = 0.01f, float yPerStep = 0.01f)
    {


        // Only a larger amplitude replaces the current one, and the step rate is replaced with it;
        // a weaker request during stronger shaking is ignored. The sign of x is dropped, so -0.1
        // and 0.1 start the same shake.
        if (NumExtensions.Abs(x) > NumExtensions.Abs(shake.x))
        {
            shake.x = NumExtensions.Abs(x);
            offset.x = shake.x;

            // When Chance(100f) returns true, the first offset is negative instead of positive.
            if (randomize)
            {
                if (NumExtensions.Chance(100f))
                {
                    offset.x = -shake.x;
                }
            }

            // Amount removed per tick; it must be positive for the shake to end.
            shakePerStep.x = xPerStep;
        }



        if (NumExtensions.Abs(y) > NumExtensions.Abs(shake.y))
        {
            shake.y = NumExtensions.Abs(y);
            offset.y = shake.y;

            if (randomize)
            {
                if (NumExtensions.Chance(100f))
                {
                    offset.y = -shake.y;
                }
            }

            shakePerStep.y = yPerStep;
        }

    }



}



/// <summary>
/// Same logic as Shake; only the tick flag that drives Update differs.
/// </summary>
public class ShakeUnscaled
{
    Vector2 shake;
    public Vector2 offset = new Vector2();
    Vector2 shakePerStep = new Vector2(0.01f, 0.01f);




    public void Update()
    {
        //---------CAMERA SHAKE---------
        if (GameInfo.isShakeTickUnscaled)
        {
            if (shake.x > 0)
            {
                if (offset.x > 0)
                {
                    offset.x = -shake.x;
                }
                else
                {
                    offset.x = shake.x;
                }

                shake.x -= shakePerStep.x;

                if (shake.x <= 0)
                {
                    offset.x = 0;
                }
            }



            if (shake.y > 0)
            {
                if (offset.y > 0)
                {
                    offset.y = -shake.y;
                }
                else
                {
                    offset.y = shake.y;
                }

                shake.y -= shakePerStep.y;

                if (shake.y <= 0)
                {
                    offset.y = 0;
                }
            }
        }

    }



    public void SetShake(float x = 0, float y = 0,
        bool randomize = true, float xPerStep = 0.01f, float yPerStep = 0.01f)
    {


        if (NumExtensions.Abs(x) > NumExtensions.Abs(shake.x))
        {
            shake.x = NumExtensions.Abs(x);
            offset.x = shake.x;

            if (randomize)
            {
                if (NumExtensions.Chance(100f))
                {
                    offset.x = -shake.x;
                }
            }

            shakePerStep.x = xPerStep;
        }



        if (NumExtensions.Abs(y) > NumExtensions.Abs(shake.y))
        {
            shake.y = NumExtensions.Abs(y);
            offset.y = shake.y;

            if (randomize)
            {
                if (NumExtensions.Chance(100f))
                {
                    offset.y = -shake.y;
                }
            }

            shakePerStep.y = yPerStep;
        }

    }



}




/// <summary>
/// Moves offset to a random direction, at a shrinking length, every tickInterval unscaled ticks.
/// </summary>
public class WildShake
{
    float length;
    public Vector2 offset = new Vector2();
    float decay = 0.01f;
    public int tickInterval = 3; //default settings

    public void Update()
    {
        // tickInterval is used as a modulus, so it must not be 0. Updates stop once length is no
        // longer positive.
        if (length > 0 && GameInfo.ticksUnscaled % tickInterval == 0)
        {
            length.Step(decay, 0);

            offset = Geom.ToVectorDeg(length, NumExtensions.Random(360f));
        }
    }


    /// <summary>
    /// Always replaces the current shake, even with a smaller length. It also sets a random offset
    /// at once, so the shake shows before the next interval tick.
    /// </summary>
    public void SetShake(float length, float decay, int interval = 3)
    {
        offset = Geom.ToVectorDeg(length, NumExtensions.Random(360f));

        this.length = length;
        this.decay = decay;
        this.tickInterval = interval;
    }
}





/// <summary>
/// Counts its own Update calls instead of reading a GameInfo tick, so its pace follows how often
/// the owner calls Update.
/// </summary>
public class ShakeStandalone
{
    Vector2 shake;
    Vector2 shakePerStep;
    int ticks;
    public Vector2 Offset;


    public ShakeStandalone()
    {
        shakePerStep = new Vector2(0.01f, 0.01f);
    }




    public void Update()
    {
        ticks += 1;

        if (ticks % 3 == 0)
        {
            //---------CAMERA SHAKE---------
            if (shake.x > 0)
            {
                if (Offset.x > 0)
                {
                    Offset.x = -shake.x;
                }
                else
                {
                    Offset.x = shake.x;
                }

                shake.x -= shakePerStep.x;

                if (shake.x <= 0)
                {
                    Offset.x = 0;
                }
            }



            if (shake.y > 0)
            {
                if (Offset.y > 0)
                {
                    Offset.y = -shake.y;
                }
                else
                {
                    Offset.y = shake.y;
                }

                shake.y -= shakePerStep.y;

                if (shake.y <= 0)
                {
                    Offset.y = 0;
                }
            }
        }

    }



    public void SetShake(float x = 0, float y = 0,
        bool randomize = true, float xPerStep = 0.01f, float yPerStep = 0.01f)
    {
        // Both axes are replaced unconditionally, unlike Shake.SetShake; passing 0 for an axis
        // stops that axis at once, with its offset set to 0.
        shake = new Vector2(x, y);
        Offset = shake;


        if (randomize)
        {
            // Random.Range with int arguments excludes the upper bound, so the sign flips for 50
            // of the 100 values 0 to 99: even odds per axis.
            if (Random.Range(0, 100) < 50)
            {
                Offset.x = -shake.x;
            }


            if (Random.Range(0, 100) < 50)
            {
                Offset.y = -shake.y;
            }
        }


        shakePerStep = new Vector2(xPerStep, yPerStep);
    }

}
