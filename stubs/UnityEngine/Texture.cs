// Stand-in for Unity's Texture2D, Sprite, TextAsset, Resources, ScreenCapture, WebCamTexture and WWW (System.Drawing, WebClient): not Unity.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live only in managed Color32 arrays that System.Drawing decodes and encodes. Rows are
    /// flipped between the bitmap's top-down order and Unity's bottom-up one. Loaded files, camera
    /// frames and downloads come from disk, from a file named by an environment variable, and from
    /// WebClient.
    /// </summary>
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Pixels kept as Color32 in Unity's order: rows from bottom to top.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
        }

        public TextureFormat format { get; }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// Takes an array of any length, without the size check that Unity makes.
        /// </summary>
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        /// <summary>
        /// Empty because the pixel array is the only storage, while Unity's Apply uploads edited
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes PNG/JPG bytes; the texture takes the picture's size. False when not a picture.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var bmp = new Bitmap(new MemoryStream(data)))
                {
                    pixels = ReadPixels(bmp);
                    width = bmp.Width;
                    height = bmp.Height;
                }
                return true;
            }
            catch (ArgumentException) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            // The format given to the constructor is ignored here, so the output is always 32-bit
            // with alpha, even for RGB24.
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (var ms = new MemoryStream())
            {
                var bytes = new byte[width * height * 4];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        var c = pixels[(height - 1 - y) * width + x];
                        int i = (y * width + x) * 4;
                        bytes[i] = c.b; bytes[i + 1] = c.g; bytes[i + 2] = c.r; bytes[i + 3] = c.a;
                    }
                var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++) Marshal.Copy(bytes, y * width * 4, bd.Scan0 + y * bd.Stride, width * 4);
                bmp.UnlockBits(bd);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        internal static Color32[] ReadPixels(Bitmap source)
        {
            int w = source.Width, h = source.Height;
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.DrawImage(source, 0, 0, w, h);
                var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var bytes = new byte[w * 4];
                var result = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, bytes, 0, w * 4);
                    for (int x = 0; x < w; x++)
                        result[(h - 1 - y) * w + x] = new Color32(bytes[x * 4 + 2], bytes[x * 4 + 1], bytes[x * 4], bytes[x * 4 + 3]);
                }
                bmp.UnlockBits(bd);
                return result;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] data) { bytes = data; }
        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
    }

    public static class Resources
    {
        /// <summary>Reads Resources/&lt;path&gt;.* beside the program: .png/.jpg → Texture2D, other files → TextAsset; missing → null.</summary>
        public static Object Load(string path)
        {
            var full = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "Resources", path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            var data = File.ReadAllBytes(file);
            var name = Path.GetFileNameWithoutExtension(file);
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                var tex = new Texture2D(2, 2) { name = name };
                return tex.LoadImage(data) ? tex : null;
            }
            return new TextAsset(data) { name = name };
        }
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank 64x64 white PNG (relative paths: under Application.persistentDataPath).</summary>
        public static void CaptureScreenshot(string filename)
        {
            var tex = new Texture2D(64, 64);
            tex.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 64 * 64).ToArray());
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), tex.EncodeToPNG());
        }
    }

    /// <summary>The device camera: shows the PNG named by the environment variable MIVEREL_CAMERA_PNG
    /// (re-read when that file changes); without it Play() does not start the camera.</summary>
    public class WebCamTexture : Texture
    {
        public const string CameraVariable = "MIVEREL_CAMERA_PNG";
        Color32[] frame;
        string loadedFile;
        DateTime loadedTime;

        public bool isPlaying { get; private set; }
        public override int width { get => frame == null ? 16 : base.width; set { } }
        public override int height { get => frame == null ? 16 : base.height; set { } }

        public void Play() => isPlaying = Load();
        public void Stop() => isPlaying = false;

        public Color32[] GetPixels32()
        {
            if (isPlaying) Load();
            return (Color32[])(frame ?? new Color32[16 * 16]).Clone();
        }

        bool Load()
        {
            var file = Environment.GetEnvironmentVariable(CameraVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return frame != null && isPlaying;
            var time = File.GetLastWriteTimeUtc(file);
            if (file == loadedFile && time == loadedTime) return true;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(file))) return false;
            frame = tex.pixels;
            base.width = tex.width;
            base.height = tex.height;
            loadedFile = file;
            loadedTime = time;
            return true;
        }
    }

    /// <summary>Downloads url in the background; yield it to wait until isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() =>
            {
                try
                {
                    using (var client = new WebClient()) bytes = client.DownloadData(url);
                }
                catch (WebException e) when (e.Response is HttpWebResponse r)
                {
                    error = $"{(int)r.StatusCode} {r.StatusDescription}";
                }
                catch (Exception e) { error = e.Message; }
                done = true;
            });
        }

        public string url { get; }
        public bool isDone => done;
        /// <summary>
        /// Jumps from 0 to 1 when the download ends, while Unity's progress also passes through
        /// values in between.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public string error { get; private set; }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public override bool keepWaiting => !done;
        /// <summary>
        /// Empty, so the background download keeps running, whereas Unity's Dispose aborts it.
        /// </summary>
        public void Dispose() { }
    }
}
