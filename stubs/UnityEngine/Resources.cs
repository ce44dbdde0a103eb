// Stand-in for Unity's Resources: reads src/Resources/<path>.* copied beside the build. Text and
// bytes come back as TextAsset, art as a blank Sprite or Texture2D.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] artExtensions = { ".png", ".jpg", ".jpeg", ".psd", ".tga" };

        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest { asset = Load<T>(path) };
            // Completed before it is returned, unlike Unity, where the request finishes on a later
            // frame.
            request.Complete();
            return request;
        }

        /// <summary>
        /// Does nothing, unlike Unity, which unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) {}

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        private static Object Load(string path, Type type)
        {
            string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*")
                .Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta"))
                .OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            string name = Path.GetFileName(full);
            // Image files give a blank 1-by-1 Texture2D or an empty Sprite, never the picture's
            // pixels as Unity would.
            if (artExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
            {
                if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = name };
                return new Sprite { name = name };
            }
            return new TextAsset(File.ReadAllBytes(file)) { name = name };
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(byte[] data) { this.data = data; }

        public byte[] bytes { get { return data; } }
        public string text { get { return new System.Text.UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) {}
    }

    // A blank picture.
    public class Sprite : Object {}
}
