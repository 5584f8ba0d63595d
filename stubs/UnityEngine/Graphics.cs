// Stand-in for the Unity engine (UnityEngine): textures with real pixels, blits, cameras and devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    /// <summary>Pixels are kept as RGBA32 bytes, row 0 at the bottom as in Unity.</summary>
    public class Texture : Object
    {
        internal int w;
        internal int h;
        private byte[] data;

        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }

        internal virtual bool HasAlpha { get { return true; } }

        /// <summary>The RGBA32 pixels (width * height * 4), made on first use.</summary>
        internal byte[] Pixels
        {
            get
            {
                int n = width * height * 4;
                if (data == null || data.Length != n)
                {
                    data = new byte[n];
                    if (!HasAlpha)
                    {
                        Fill(0, 0, 0, 255);
                    }
                }
                return data;
            }
            set { data = value; }
        }

        internal void Fill(byte r, byte g, byte b, byte a)
        {
            System.Runtime.InteropServices.MemoryMarshal.Cast<byte, uint>(Pixels.AsSpan()).Fill(BitConverter.ToUInt32(new[] { r, g, b, a }, 0));
        }

        /// <summary>Draws src scaled to this texture's size (nearest pixel); blends by src alpha if asked.</summary>
        internal void Draw(Texture src, bool blend)
        {
            byte[] d = Pixels;
            byte[] s = src.Pixels;
            int sw = src.width;
            int sh = src.height;
            if (sw == 0 || sh == 0)
            {
                return;
            }
            if (!blend && sw == w && sh == h && src.HasAlpha == HasAlpha)
            {
                Buffer.BlockCopy(s, 0, d, 0, d.Length);
                return;
            }
            for (int y = 0; y < h; y++)
            {
                int sy = (int)((long)y * sh / h);
                for (int x = 0; x < w; x++)
                {
                    int si = (sy * sw + (int)((long)x * sw / w)) * 4;
                    int di = (y * w + x) * 4;
                    if (!blend)
                    {
                        Buffer.BlockCopy(s, si, d, di, 4);
                        continue;
                    }
                    int a = s[si + 3];
                    if (a == 0)
                    {
                        continue;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        d[di + k] = (byte)((s[si + k] * a + d[di + k] * (255 - a) + 127) / 255);
                    }
                }
            }
            if (!HasAlpha)
            {
                for (int i = 3; i < d.Length; i += 4)
                {
                    d[i] = 255;
                }
            }
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored, so this stub never makes mip levels; in Unity, passing true gives
        /// the texture a full mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        internal override bool HasAlpha
        {
            get { return format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.Alpha8; }
        }

        /// <summary>Copies a block of RenderTexture.active (the blank screen when none) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            byte[] s = rt != null ? rt.Pixels : null;
            byte[] d = Pixels;
            int sx0 = (int)source.x;
            int sy0 = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int dx = destX + x;
                    int dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h)
                    {
                        continue;
                    }
                    int di = (dy * w + dx) * 4;
                    int sx = sx0 + x;
                    int sy = sy0 + y;
                    if (s != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height)
                    {
                        Buffer.BlockCopy(s, (sy * rt.width + sx) * 4, d, di, 4);
                    }
                    else
                    {
                        d[di] = d[di + 1] = d[di + 2] = 0;
                        d[di + 3] = 255;
                    }
                    if (!HasAlpha)
                    {
                        d[di + 3] = 255;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing here, because every read and encode goes straight to Pixels; in Unity,
        /// Apply uploads the changed pixels to the GPU, and until then drawing shows the old ones.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>Decodes PNG/JPG bytes; the texture takes the image's size. False if not an image.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (img == null || img.Data == null)
            {
                return false;
            }
            w = img.Width;
            h = img.Height;
            bool alpha = img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || img.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Pixels = Flip(img.Data, w, h);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return Encode(false, 0);
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            return Encode(true, quality);
        }

        private byte[] Encode(bool jpg, int quality)
        {
            byte[] top = Flip(Pixels, w, h);
            bool alpha = HasAlpha && !jpg;
            var comp = alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
            byte[] src = alpha ? top : Raw(top, 3);
            using (var ms = new MemoryStream())
            {
                var writer = new ImageWriter();
                if (jpg)
                {
                    writer.WriteJpg(src, w, h, comp, ms, Mathf.Clamp(quality, 1, 100));
                }
                else
                {
                    writer.WritePng(src, w, h, comp, ms);
                }
                return ms.ToArray();
            }
        }

        /// <summary>The pixels in the texture's own format (RGB24: 3 bytes, RGB565: 2, RGBA32: 4 a pixel).</summary>
        public byte[] GetRawTextureData()
        {
            switch (format)
            {
                case TextureFormat.RGB24:
                    return Raw(Pixels, 3);
                case TextureFormat.Alpha8:
                    return Raw(Pixels, 1);
                case TextureFormat.RGB565:
                    byte[] p = Pixels;
                    byte[] r = new byte[p.Length / 2];
                    for (int i = 0, j = 0; i < p.Length; i += 4, j += 2)
                    {
                        int v = ((p[i] >> 3) << 11) | ((p[i + 1] >> 2) << 5) | (p[i + 2] >> 3);
                        r[j] = (byte)v;
                        r[j + 1] = (byte)(v >> 8);
                    }
                    return r;
                case TextureFormat.ARGB32:
                    byte[] a = (byte[])Pixels.Clone();
                    for (int i = 0; i < a.Length; i += 4)
                    {
                        (a[i], a[i + 1], a[i + 2], a[i + 3]) = (a[i + 3], a[i], a[i + 1], a[i + 2]);
                    }
                    return a;
                default:
                    return (byte[])Pixels.Clone();
            }
        }

        // Keeps the first n channels of RGBA (n = 1 keeps alpha).
        private static byte[] Raw(byte[] rgba, int n)
        {
            byte[] r = new byte[rgba.Length / 4 * n];
            for (int i = 0, j = 0; i < rgba.Length; i += 4, j += n)
            {
                if (n == 1)
                {
                    r[j] = rgba[i + 3];
                    continue;
                }
                Buffer.BlockCopy(rgba, i, r, j, n);
            }
            return r;
        }

        private static byte[] Flip(byte[] rgba, int w, int h)
        {
            byte[] r = new byte[rgba.Length];
            int row = w * 4;
            for (int y = 0; y < h; y++)
            {
                Buffer.BlockCopy(rgba, y * row, r, (h - 1 - y) * row, row);
            }
            return r;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
        }

        public static RenderTexture active { get; set; }
    }

    public static class Graphics
    {
        /// <summary>For Player.Reset: clears the graphics and GUI statics.</summary>
        internal static void ResetStatics()
        {
            RenderTexture.active = null;
            GUI.Reset();
        }

        /// <summary>Copies source into dest, scaled to dest's size; dest becomes the active render texture.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            if (source != null && dest != null)
            {
                dest.Draw(source, false);
            }
        }

        /// <summary>Draws source (as the material's main texture) over dest by its alpha, scaled to dest.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture.active = dest;
            if (mat != null)
            {
                mat.mainTexture = source;
            }
            if (source != null && dest != null)
            {
                dest.Draw(source, true);
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, even one that does not exist; Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.TryGetValue(name, out Texture t) ? t : null;
        }
    }

    public class Renderer : Component
    {
        private Material mat;

        public bool enabled { get; set; } = true;

        /// <summary>The renderer's own material, made on first use.</summary>
        public Material material
        {
            get { return mat ?? (mat = new Material(Shader.Find("Standard"))); }
            set { mat = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        private RenderTexture frameSrc;
        private RenderTexture frameDst;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>The first active, enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c != null && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float hh = pixelHeight / 2f;
            float t = TanHalfFov;
            Vector3 local = new Vector3((position.x - pixelWidth / 2f) / hh * t, (position.y - hh) / hh * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = pixelHeight / 2f;
            float k = Math.Abs(l.z) < 1e-6f ? 0 : hh / (l.z * TanHalfFov);
            return new Vector3(pixelWidth / 2f + l.x * k, hh + l.y * k, l.z);
        }

        /// <summary>Renders a blank (opaque black) frame into the target texture.</summary>
        public void Render()
        {
            if (targetTexture != null)
            {
                targetTexture.Fill(0, 0, 0, 255);
            }
        }

        /// <summary>
        /// Called by Player.Step once a frame before OnGUI: starts the GUI frame, then for every
        /// active camera calls OnRenderImage(src, dest) of its enabled components that have one,
        /// with src a blank frame of the camera's size and dest its target (or a screen buffer).
        /// Both buffers are reused from frame to frame.
        /// </summary>
        internal static void RenderAll()
        {
            GUI.BeginFrame();
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            {
                if (cam == null || !cam.isActiveAndEnabled)
                {
                    continue;
                }
                var effects = new List<KeyValuePair<Component, MethodInfo>>();
                foreach (Component c in cam.GetComponents<Component>())
                {
                    MethodInfo m = FindRenderImage(c.GetType());
                    if (m != null && !(c is Behaviour b && !b.enabled))
                    {
                        effects.Add(new KeyValuePair<Component, MethodInfo>(c, m));
                    }
                }
                if (effects.Count == 0)
                {
                    continue;
                }
                int w = cam.pixelWidth;
                int h = cam.pixelHeight;
                if (cam.frameSrc == null || cam.frameSrc.width != w || cam.frameSrc.height != h)
                {
                    cam.frameSrc = new RenderTexture(w, h, 24);
                    cam.frameDst = new RenderTexture(w, h, 24);
                }
                cam.frameSrc.Fill(0, 0, 0, 255);
                RenderTexture dest = cam.targetTexture ?? cam.frameDst;
                foreach (var e in effects)
                {
                    try
                    {
                        e.Value.Invoke(e.Key, new object[] { cam.frameSrc, dest });
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException);
                    }
                }
            }
        }

        private static MethodInfo FindRenderImage(Type t)
        {
            var types = new[] { typeof(RenderTexture), typeof(RenderTexture) };
            for (; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Only logs the call; no state is entered and nothing animates, as it would in Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1)
        {
            Debug.Log("Animator " + name + " Play " + stateName);
        }

        /// <summary>
        /// Only logs; the parameter is not stored and no transition follows, unlike Unity.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            Debug.Log("Animator " + this.name + " SetBool " + name + " " + value);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        /// <summary>
        /// Only logs the clip's name; no sound is played, unlike Unity.
        /// </summary>
        public void Play()
        {
            Debug.Log("AudioSource " + name + " Play " + (clip != null ? clip.name : "(no clip)"));
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>A camera device: 16x16 until first played, then 640x480 of blank frames.</summary>
    public class WebCamTexture : Texture
    {
        private bool played;

        public WebCamTexture(string deviceName)
        {
            this.deviceName = deviceName;
        }

        /// <summary>
        /// Always the same two fixed devices, whatever the machine has; Unity lists the cameras
        /// actually attached.
        /// </summary>
        public static WebCamDevice[] devices
        {
            get
            {
                return new[]
                {
                    new WebCamDevice { name = "Camera 0", isFrontFacing = false },
                    new WebCamDevice { name = "Camera 1", isFrontFacing = true }
                };
            }
        }

        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always 0 here, while Unity reports the device's rotation.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        /// <summary>
        /// requestedWidth and requestedHeight are ignored, so after Play the size is always
        /// 640x480; Unity tries to match the requested size.
        /// </summary>
        public override int width { get { return played ? 640 : 16; } }
        public override int height { get { return played ? 480 : 16; } }

        public void Play()
        {
            played = true;
            isPlaying = true;
            Debug.Log("WebCamTexture " + deviceName + " Play");
        }

        public void Pause()
        {
            isPlaying = false;
            Debug.Log("WebCamTexture " + deviceName + " Pause");
        }

        public void Stop()
        {
            isPlaying = false;
            Debug.Log("WebCamTexture " + deviceName + " Stop");
        }
    }
}
