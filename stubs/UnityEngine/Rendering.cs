// Plain stand-in for Unity's rendering side (Camera, Canvas, renderers, meshes, materials, TextMesh, Resources,
// Gizmos): nothing is drawn; meshes and materials from Resources are blank placeholders named after their path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public const float FieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main =>
            FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>Unprojects a pixel (x, y) at depth z in front of the camera (perspective, 60 degrees vertical).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = (float)Math.Tan(FieldOfView / 2 * Mathf.Deg2Rad) * position.z;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width * 2 - 1) * halfWidth, (position.y / Screen.height * 2 - 1) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public sealed class Canvas : Behaviour { }

    public sealed class Mesh : Object
    {
        internal Vector3 boundsCenter = Vector3.zero;
        internal Vector3 boundsSize = Vector3.one * 0.01f;
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material(Material source) { name = source.name; color = source.color; }
        internal Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        private Material _instance;
        public Material[] materials { get => m_Materials.ToArray(); set { m_Materials = value.ToArray(); _instance = null; } }
        /// <summary>The renderer's own copy of its first material, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (_instance == null)
                {
                    _instance = m_Materials.Length > 0 && m_Materials[0] != null ? new Material(m_Materials[0]) : new Material("Default-Material");
                    if (m_Materials.Length == 0) m_Materials = new Material[1];
                    m_Materials[0] = _instance;
                }
                return _instance;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public FontStyle fontStyle { get; set; }
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1;
        public int fontSize { get; set; }
    }

    public sealed class Resources
    {
        private static readonly Dictionary<(Type, string), Object> _loaded = new Dictionary<(Type, string), Object>();

        /// <summary>The art is not in this repo: a blank placeholder Mesh or Material named after the path.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!_loaded.TryGetValue((typeof(T), path), out var asset))
            {
                if (typeof(T) == typeof(Mesh)) asset = new Mesh { name = path };
                else if (typeof(T) == typeof(Material)) asset = new Material(path);
                else return null;
                _loaded[(typeof(T), path)] = asset;
            }
            return (T)asset;
        }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
