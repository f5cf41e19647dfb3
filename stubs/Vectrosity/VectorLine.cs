// Vectrosity VectorLine, LineType, Joins: plain stand-in for the line renderer. It keeps the line's settings and points
// on a GameObject with a MeshRenderer, active only while the line has a segment to draw; nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous
    }

    public enum Joins
    {
        Weld
    }

    public class VectorLine
    {
        public List<Vector3> points3;
        public Material material;
        public float lineWidth;
        public bool smoothColor;
        public float textureScale;
        public float textureOffset;
        public float maxWeldDistance;
        public List<Color32> colors = new List<Color32>();

        private readonly GameObject gameObject;

        private static Camera camera3D;

        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            points3 = points;
            lineWidth = width;
            maxWeldDistance = width * 2f;
            gameObject = new GameObject(name);
            gameObject.AddComponent<RectTransform>();
            gameObject.AddComponent<MeshRenderer>();
        }

        public RectTransform rectTransform { get { return gameObject.GetComponent<RectTransform>(); } }

        public static void SetCamera3D(Camera camera)
        {
            camera3D = camera;
        }

        public void SetColors(List<Color32> lineColors)
        {
            colors.Clear();
            colors.AddRange(lineColors);
        }

        public void Draw3D()
        {
            gameObject.SetActive(points3.Count > 1);
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null)
                Object.Destroy(line.gameObject);
            line = null;
        }
    }
}
