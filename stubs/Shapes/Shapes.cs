// Stand-in for the Shapes drawing library: shape components as state holders, no drawing.
using UnityEngine;

namespace Shapes
{
    public enum DiscType { Disc, Pie, Ring, Arc }

    public abstract class ShapeRenderer : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
        public int SortingLayerID { get; set; }
        public int SortingOrder { get; set; }
        public string SortingLayerName { get; set; } = "Default";
    }

    public class Disc : ShapeRenderer
    {
        public Color ColorInner { get; set; } = Color.white;
        public Color ColorOuter { get; set; } = Color.white;
        public DiscType Type { get; set; }
        public float AngRadiansEnd { get; set; } = Mathf.PI * 2f;
        public float Radius { get; set; } = 1f;
    }

    public class Line : ShapeRenderer
    {
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; } = new Vector3(1, 0, 0);
        public float Thickness { get; set; } = 0.125f;
    }

    /// <summary>
    /// These keep none of the library's own geometry properties, only the shared color and sorting
    /// state.
    /// </summary>
    public class Rectangle : ShapeRenderer { }

    public class Triangle : ShapeRenderer { }
}
