/*
 * Collects extension helpers for vectors, numbers, text and lists, plus a cubic Bezier evaluator.
 * Most numeric helpers move a value toward a target: the Ease variants close a fraction of the
 * remaining gap per call, and the Step variants move a fixed amount. The float, quaternion and
 * Step forms clamp at the target, while the Vector2 and Vector3 eases apply no clamp. The ref
 * overloads change the caller's variable in place, and the others return a new value. The random
 * helpers wrap UnityEngine.Random.Range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public static class NumExtensions
{
    /// <summary>
    /// Scales x and y by 20 and keeps z; DespCoord applies the inverse factor 0.05, so (3, 4, z)
    /// becomes (60, 80, z) and back.
    /// </summary>
    public static Vector3 EqualAxis(this Vector3 pos)
    {
        return new Vector3(pos.x * 20f, pos.y * 20f, pos.z);
    }

    public static Vector3 DespCoord(this Vector3 pos)
    {
        float scale = 0.05f;
        return new Vector3(pos.x * scale, pos.y * scale, pos.z);
    }

    /// <summary>
    /// Throws instead of returning a default, so empty, null or non-numeric text raises an
    /// exception.
    /// </summary>
    public static int AsInt(this string val)
    {
        int result;
        if (int.TryParse(val, out result))
        {
            return result;
        }
        throw new Exception("Expected an integer.");
    }

    /// <summary>
    /// Always four decimals with a dot separator; 1.5f gives "1.5000" in any locale.
    /// </summary>
    public static string Format(this float val)
    {
        return val.ToString("0.0000", CultureInfo.InvariantCulture);
    }

    public static Vector2 InvertY(this Vector2 vec)
    {
        return new Vector2(vec.x, -vec.y);
    }

    public static Vector2 XY(this Vector3 src)
    {
        return new Vector2(src.x, src.y);
    }

    public static Vector2 XZ(this Vector3 src)
    {
        return new Vector2(src.x, src.z);
    }

    /// <summary>
    /// Looks the text up through GameInfo.translation; when the result is null or empty, the label
    /// keeps its current text and font.
    /// </summary>
    public static void Translate(this TextMeshPro txt, string sectionID, string keyID, bool isPirata = true)
    {
        TranslationMaster translation = GameInfo.translation;
        string text = translation.GetText(sectionID, keyID);
        if (!string.IsNullOrEmpty(text))
        {
            txt.SetText(text, true);
            if (isPirata)
            {
                txt.font = translation.GetFontPirata();
            }
            else
            {
                txt.font = translation.GetFontStandard();
            }
        }
    }

    public static Vector2 YZ(this Vector3 src)
    {
        return new Vector2(src.y, src.z);
    }

    public static Vector3 XYZ(this Vector2 src, float z = 0f)
    {
        return new Vector3(src.x, src.y, z);
    }

    public static Vector3 X(this Vector3 src, float x)
    {
        return new Vector3(x, src.y, src.z);
    }

    public static Vector3 Y(this Vector3 src, float y)
    {
        return new Vector3(src.x, y, src.z);
    }

    public static Vector3 Z(this Vector3 src, float z)
    {
        return new Vector3(src.x, src.y, z);
    }

    public static Vector3 Plus(this Vector3 src, float x, float y, float z)
    {
        return src + new Vector3(x, y, z);
    }

    /// <summary>
    /// Treats pos as the centre and size as half extents: pos (2, 3) with size (1, 1) gives a rect
    /// at (1, 2) with width and height 2.
    /// </summary>
    public static Rect WithInflate(this Vector2 pos, Vector2 size)
    {
        return new Rect(pos.x - size.x, pos.y - size.y, size.x + size.x, size.y + size.y);
    }

    public static Rect WithInflate(this Vector2 pos, float x, float y)
    {
        return new Rect(pos.x - x, pos.y - y, x + x, y + y);
    }

    /// <summary>
    /// Float Range includes both ends, so the result lies in [0, num].
    /// </summary>
    public static float Random(this float num)
    {
        return UnityEngine.Random.Range(0f, num);
    }

    /// <summary>
    /// For a positive num this is about a 50% chance, whatever num is.
    /// </summary>
    public static bool HalfAndHalf(this float num)
    {
        return UnityEngine.Random.Range(0f, num) < num / 2f;
    }

    /// <summary>
    /// Computes the same test as HalfAndHalf.
    /// </summary>
    public static bool Chance(this float num)
    {
        return UnityEngine.Random.Range(0f, num) < num / 2f;
    }

    /// <summary>
    /// Int Range excludes the upper bound and gives 0 to num - 1, so the result can serve as a list
    /// or array index.
    /// </summary>
    public static int Random(this int num)
    {
        return UnityEngine.Random.Range(0, num);
    }

    public static float Slingr(this float num)
    {
        return UnityEngine.Random.Range(-num, num);
    }

    public static float Abs(this float num)
    {
        return Mathf.Abs(num);
    }

    public static int Abs(this int num)
    {
        return Mathf.Abs(num);
    }

    public static int Floor(this float num)
    {
        return (int)Mathf.Floor(num);
    }

    public static int Clamp(this int num, int min, int max)
    {
        if (num < min)
        {
            return min;
        }
        if (num > max)
        {
            return max;
        }
        return num;
    }

    public static float Clamp(this float num, float min, float max)
    {
        if (num < min)
        {
            return min;
        }
        if (num > max)
        {
            return max;
        }
        return num;
    }

    public static bool IsClose(this float value, float target, float delta = 0.01f)
    {
        return Geom.Distance(value, target) < delta;
    }

    /// <summary>
    /// Moves ratio of the remaining gap and clamps at the target; value 0, target 10, ratio 0.25
    /// gives 2.5, then 4.375.
    /// </summary>
    public static float EaseTowards(this float value, float ratio, float target)
    {
        float step = Abs((target - value) * ratio);
        if (target > value)
        {
            value += step;
            value = Mathf.Min(target, value);
        }
        else if (target < value)
        {
            value -= step;
            value = Mathf.Max(target, value);
        }
        return value;
    }

    /// <summary>
    /// Steps distance * ratio along the direction from value to target, both computed by Geom, and
    /// applies no clamp.
    /// </summary>
    public static Vector2 EaseTowards(this Vector2 value, float ratio, Vector2 target)
    {
        float distance = Geom.Distance(value, target);
        float direction = Geom.Direction(value, target);
        float step = distance * ratio;
        return value + Geom.ToVector(step, direction);
    }

    /// <summary>
    /// Unclamped linear step; ratio 1 lands exactly on target, and larger ratios overshoot it.
    /// </summary>
    public static Vector3 EaseTowards(this Vector3 value, float ratio, Vector3 target)
    {
        Vector3 step = (target - value) * ratio;
        return value + step;
    }

    public static Quaternion Ease(this Quaternion value, float ratio, Quaternion target)
    {
        return value.EaseTowards(ratio, target);
    }

    /// <summary>
    /// Rotates by ratio of the remaining angle; two rotations 90 degrees apart with ratio 0.1 turn
    /// 9 degrees, and RotateTowards never passes the target.
    /// </summary>
    public static Quaternion EaseTowards(this Quaternion value, float ratio, Quaternion target)
    {
        float step = Quaternion.Angle(value, target) * ratio;
        return Quaternion.RotateTowards(value, target, step);
    }

    public static float StepTowards(this float value, float step, float target)
    {
        if (target < value)
        {
            value -= step;
            if (value < target)
            {
                value = target;
            }
        }
        else if (target > value)
        {
            value += step;
            if (value > target)
            {
                value = target;
            }
        }
        return value;
    }

    /// <summary>
    /// Returns true whenever value differed from target before the call, including the call that
    /// lands on it, and false once they are equal.
    /// </summary>
    public static bool Step(this ref float value, float step, float target)
    {
        bool changed = false;
        if (target < value)
        {
            value -= step;
            if (value < target)
            {
                value = target;
            }
            changed = true;
        }
        else if (target > value)
        {
            value += step;
            if (value > target)
            {
                value = target;
            }
            changed = true;
        }
        return changed;
    }

    public static void Step(this ref int value, int step, int target)
    {
        if (target < value)
        {
            value -= step;
            if (value < target)
            {
                value = target;
            }
        }
        else if (target > value)
        {
            value += step;
            if (value > target)
            {
                value = target;
            }
        }
    }

    /// <summary>
    /// In-place form of the float EaseTowards, with the same clamping.
    /// </summary>
    public static void Ease(this ref float value, float ratio, float target)
    {
        float step = Abs((target - value) * ratio);
        if (target > value)
        {
            value += step;
            value = Mathf.Min(target, value);
        }
        else if (target < value)
        {
            value -= step;
            value = Mathf.Max(target, value);
        }
    }

    /// <summary>
    /// Counts down by scaled frame time and returns true only on the call that crosses zero; values
    /// already at or below zero stay untouched and give false.
    /// </summary>
    public static bool Countdown(this ref float value, float timeFactor)
    {
        if (value > 0f)
        {
            value -= Time.deltaTime * timeFactor;
            if (value <= 0f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the negation without changing value, despite the ref parameter.
    /// </summary>
    public static float Flip(this ref float value, bool doFlip)
    {
        if (doFlip)
        {
            return -value;
        }
        return value;
    }

    public static void Reset(this ref Vector3 value)
    {
        value = Vector3.zero;
    }

    /// <summary>
    /// Unlike Step, returns true only on the call that reaches target: 0.9 stepping 0.25 toward 1
    /// becomes 1 and returns true. If value already equals target, it returns false.
    /// </summary>
    public static bool StepCheck(this ref float value, float step, float target)
    {
        if (target < value)
        {
            value -= step;
            if (value <= target)
            {
                value = target;
                return true;
            }
        }
        else if (target > value)
        {
            value += step;
            if (value >= target)
            {
                value = target;
                return true;
            }
        }
        return false;
    }

    public static Vector2 StepTowards(this Vector2 value, float stepX, float stepY, Vector2 target)
    {
        value.x = value.x.StepTowards(stepX, target.x);
        value.y = value.y.StepTowards(stepY, target.y);
        return value;
    }

    public static Vector2 EaseOut(this Vector2 value, Vector2 start, Vector2 end, float factor)
    {
        value = start + (end - start) * Tween.EaseOut(factor);
        return value;
    }

    public static Vector2 EaseIn(this Vector2 value, Vector2 start, Vector2 end, float factor)
    {
        value = start + (end - start) * Tween.EaseIn(factor);
        return value;
    }

    public static Vector2 Linear(this Vector2 value, Vector2 start, Vector2 end, float factor)
    {
        value = start + (end - start) * factor;
        return value;
    }

    public static Quaternion StepTowards(this Quaternion value, float step, Quaternion target)
    {
        return Quaternion.RotateTowards(value, target, step);
    }

    /// <summary>
    /// Maps value into 0..1 across [min, max] and clamps outside that range; 0.75 in [0.5, 1] gives
    /// 0.5.
    /// </summary>
    public static float FindMidFactor(this float value, float min, float max)
    {
        if (value < min)
        {
            return 0f;
        }
        if (value > max)
        {
            return 1f;
        }
        return (value - min) / (max - min);
    }

    /// <summary>
    /// Advances first and then wraps past the last index to 0. With length 3, index 2 yields
    /// element 0, and a start of -1 yields element 0 on the first call.
    /// </summary>
    public static T StepIndex<T>(this ref int value, T[] sfxArray)
    {
        value++;
        if (value > sfxArray.Length - 1)
        {
            value = 0;
        }
        return sfxArray[value];
    }

    /// <summary>
    /// Same advance-and-wrap as the other StepIndex, with the array as the receiver.
    /// </summary>
    public static T StepIndex<T>(this T[] sfxArray, ref int value)
    {
        value++;
        if (value > sfxArray.Length - 1)
        {
            value = 0;
        }
        return sfxArray[value];
    }
}

public static class ListExtensions
{
    /// <summary>
    /// Removes in constant time by moving the last item into index, so list order is not kept; a
    /// negative index does nothing.
    /// </summary>
    public static void FastRemove<T>(this List<T> list, int index)
    {
        if (index >= 0)
        {
            list[index] = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
    }

    public static T RandomItem<T>(this List<T> list)
    {
        // An empty list makes Count.Random() return 0, and indexing with it throws.
        return list[list.Count.Random()];
    }

    public static T RandomRemove<T>(this List<T> list)
    {
        T item = list[list.Count.Random()];
        // List.Remove deletes the first item equal to the picked one, which holds the same value
        // even when duplicates exist.
        list.Remove(item);
        return item;
    }

    public static T RandomItem<T>(this T[] array)
    {
        return array[array.Length.Random()];
    }
}

public static class Bezier
{
    /// <summary>
    /// Cubic Bezier with Bernstein weights that sum to 1: factor 0 returns a, factor 1 returns d,
    /// and 0.5 weights the points 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    public static Vector2 GetCurvePoint(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float factor)
    {
        float weightA = Mathf.Pow(1f - factor, 3f);
        float weightB = 3f * factor * Mathf.Pow(1f - factor, 2f);
        float weightC = 3f * Mathf.Pow(factor, 2f) * (1f - factor);
        float weightD = Mathf.Pow(factor, 3f);
        float x = a.x * weightA + b.x * weightB + c.x * weightC + d.x * weightD;
        float y = a.y * weightA + b.y * weightB + c.y * weightC + d.y * weightD;
        return new Vector2(x, y);
    }
}
