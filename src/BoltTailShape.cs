using UnityEngine;
using Shapes;

/// <summary>
/// A bolt's tail: one line per step of the bolt's TailPos history, thinning and fading toward the
/// oldest point. It sits at the origin, so line points are world positions.
/// </summary>
public class BoltTailShape : MonoBehaviour
{
    [SerializeField] Line[] lines;
    [SerializeField] float thickness = 0.15f;
    Bolt bolt;

    public void Init(Bolt bolt)
    {
        this.bolt = bolt;
    }

    public void SetColor(Color c)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            lines[i].Color = new Color(c.r, c.g, c.b, c.a * Factor(i));
        }
    }

    /// <summary>
    /// Line 0 joins the newest two points (TailPos 13 and 14); later lines follow older ones.
    /// </summary>
    public void UpdatePositions()
    {
        Vector3[] p = bolt.TailPos;
        for (int i = 0; i < lines.Length && i < p.Length - 1; i++)
        {
            lines[i].Start = p[p.Length - 2 - i];
            lines[i].End = p[p.Length - 1 - i];
            lines[i].Thickness = thickness * Factor(i);
        }
    }

    void LateUpdate()
    {
        UpdatePositions();
    }

    float Factor(int i)
    {
        return 1f - (float)i / lines.Length;
    }
}
