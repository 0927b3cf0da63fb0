// Stand-in for the Unity engine's renderer side (UnityEngine.dll): camera, lights, shaders,
// materials, textures and meshes as plain holders of what the plug-in sets, since nothing draws here.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Camera : Behaviour
    {
        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.activeInHierarchy) return cam;
                }
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; }
        public LightShadows shadows { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
    }

    public class Shader : Object
    {
        private static readonly HashSet<string> BuiltIn = new HashSet<string> { "Sprites/Default", "Unlit/Transparent", "UI/Default" };

        public static Shader Find(string name) => BuiltIn.Contains(name) ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly int _width;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture { get; } = new Texture2D(1, 1, TextureFormat.RGBA32, false);

        public void SetPixel(int x, int y, Color color) { _pixels[y * _width + x] = color; }
        public void Apply() { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
