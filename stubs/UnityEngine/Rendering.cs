// Stand-in for the Unity engine's rendering side: textures, sprites, materials, the camera's
// projection and the canvas components. Nothing is drawn; each keeps the state the engine would.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, _pixels, _pixels.Length);

        /// <summary>There is no GPU to upload to; a texture made unreadable drops its CPU copy.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) _pixels = null;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        /// <summary>Nothing draws here, so the sprite keeps only its name.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) => new Sprite();
    }

    public class Material : Object { }

    public class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Resources.FindObjectsOfTypeAll<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy) return c;
                return null;
            }
        }

        /// <summary>Perspective projection onto the screen in pixels; z is the depth along the facing,
        /// negative behind the camera (whose x and y then come out mirrored).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 f = transform.forward.normalized;
            Vector3 right = new Vector3(f.z, 0f, -f.x).normalized;
            Vector3 up = new Vector3(f.y * right.z - f.z * right.y, f.z * right.x - f.x * right.z, f.x * right.y - f.y * right.x);
            Vector3 d = position - transform.position;
            float z = Vector3.Dot(d, f);
            float k = Screen.height * 0.5f / MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f) / z;
            return new Vector3(Screen.width * 0.5f + Vector3.Dot(d, right) * k, Screen.height * 0.5f + Vector3.Dot(d, up) * k, z);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>The topmost canvas above (or at) this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        private float _alpha = 1f;

        public void SetAlpha(float alpha) => _alpha = alpha;
        public float GetAlpha() => _alpha;
    }
}
