// Stand-in for Unity's rendering types (meshes, materials, renderers, lights, cameras, textures,
// sprites) and a few UI-module types, written from the calls the plug-in and the game stand-in
// make. No geometry is drawn: a camera render only clears its target.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderTextureFormat { ARGB32, Default }
    public enum TextureFormat { RGBA32, ARGB32, RGB24 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class ScriptableObject : Object
    {
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        // One shader per name, made on first request.
        public static Shader Find(string name)
        {
            // Any name gives a shader here, even one that exists nowhere, so a lookup never fails;
            // Unity's Shader.Find gives null for a name it can't find.
            if (!s_Found.TryGetValue(name, out Shader s) || !Alive(s))
            {
                s = new Shader { name = name };
                s_Found[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                Material[] mats = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                mats[0] = value;
                m_Materials = mats;
            }
        }

        // Copies both ways, so edits to a fetched array only apply once assigned back.
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // World axis-aligned box around the mesh's local box (its 8 corners transformed).
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds local = mf.sharedMesh.bounds;
                Vector3 lo = local.min, hi = local.max;
                var world = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public int cullingMask { get; set; } = -1;
    }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        // No geometry is drawn; what remains of a render is the solid-colour clear of the target.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor)
            {
                targetTexture.Fill(backgroundColor);
            }
        }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color[] m_Pixels;

        public int width => m_Width;
        public int height => m_Height;
        public TextureWrapMode wrapMode { get; set; }

        internal void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
        }

        internal bool Contains(int x, int y) => x >= 0 && y >= 0 && x < m_Width && y < m_Height;

        internal void Fill(Color c)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
        }
    }

    public sealed class Texture2D : Texture
    {
        // What Apply uploaded: the copy the GPU would sample when drawing (nothing draws here).
        internal Color[] m_Uploaded;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The mipChain argument is ignored and only the full-size level is kept; in Unity,
            // true also allocates mipmap levels below it.
            Allocate(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here whatever wrapMode says; Unity
            // clamps or repeats them according to the texture's wrap mode.
            if (Contains(x, y)) m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void Apply() => m_Uploaded = (Color[])m_Pixels.Clone();

        // Copies a block from RenderTexture.active; with none active (no screen here) it reads blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    if (!Contains(destX + x, destY + y)) continue;
                    // A block reaching past the source reads as clear here without a message;
                    // Unity logs an error when asked to read pixels out of bounds.
                    bool inSource = src != null && src.Contains(sx + x, sy + y);
                    m_Pixels[(destY + y) * m_Width + destX + x] = inSource ? src.m_Pixels[(sy + y) * src.m_Width + sx + x] : Color.clear;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height);
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        // Releasing the hardware surface loses its contents.
        public void Release() => Array.Clear(m_Pixels, 0, m_Pixels.Length);
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        // In pixels within rect, as the engine reports it (Create takes it normalized).
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
