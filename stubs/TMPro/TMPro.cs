// Stand-in for TextMesh Pro: text components as state holders. Their text is what the start prints as the screen.
using UnityEngine;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject { }

    public class TMP_FontAsset : TMP_Asset { }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3;
        }
    }

    public abstract class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public Material fontMaterial { get; set; }
        public VertexGradient colorGradient { get; set; }

        /// <summary>Plain estimate of the laid-out text: half an em per character, one em per line.</summary>
        public Bounds textBounds
        {
            get
            {
                string[] lines = text.Split('\n');
                int longest = 0;
                foreach (string l in lines) longest = System.Math.Max(longest, l.Length);
                float em = fontSize / 10f;
                return new Bounds(transform.position, new Vector3(longest * em * 0.5f, lines.Length * em, 0));
            }
        }

        public Bounds bounds => textBounds;

        public void SetText(string sourceText) => text = sourceText ?? "";
        public void SetText(string sourceText, bool syncTextInputBox) => SetText(sourceText);
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingLayerID { get; set; }
    }
}
