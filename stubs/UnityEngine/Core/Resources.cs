// Stand-in for the Unity engine (headless): Resources, loaded from the Resources folder that the game ships.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() { text = ""; }
        public TextAsset(string text) { this.text = text; }
        /// <summary>A file's asset: its text, and its bytes as they are (a picture's too).</summary>
        internal TextAsset(string text, byte[] bytes) { this.text = text; _bytes = bytes; }
        readonly byte[] _bytes;
        public string text { get; }
        public byte[] bytes => _bytes ?? System.Text.Encoding.UTF8.GetBytes(text);
    }

    public static class Resources
    {
        /// <summary>The folder that holds the game's resources: Resources beside the game's assembly.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static IEnumerable<string> Files(string path, bool folder)
        {
            var full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (folder) return Directory.Exists(full) ? Directory.GetFiles(full).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            var dir = Path.GetDirectoryName(full);
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Only two kinds of asset are read: any file as a TextAsset, and a .wav file as an
        /// AudioClip. Other types give null. Unity, unlike this stub, imports pictures, prefabs and
        /// other assets as their own types and gives a TextAsset only for text-type files.
        /// </summary>
        static Object Read(string file, Type type)
        {
            Object o = null;
            if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file));
            else if (type.IsAssignableFrom(typeof(AudioClip)) && file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) o = Wav.Read(file);
            if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        /// <summary>The asset at the path (without extension), or null where there is none of that type.</summary>
        public static T Load<T>(string path) where T : Object
            => Files(path, false).Select(f => Read(f, typeof(T))).OfType<T>().FirstOrDefault();

        public static T[] LoadAll<T>(string path) where T : Object
            => Files(path, true).Select(f => Read(f, typeof(T))).OfType<T>().ToArray();

        /// <summary>
        /// Unlike Unity, which returns the engine's built-in asset, this makes an empty instance of
        /// T named after the path. It goes through the non-public constructor.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }

        /// <summary>
        /// Does nothing here, whereas Unity frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    /// <summary>Reads a PCM wave file (8, 16 or 32-bit) into an AudioClip.</summary>
    static class Wav
    {
        internal static AudioClip Read(string file)
        {
            var b = File.ReadAllBytes(file);
            int channels = 1, rate = 44100, bits = 16, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(b, pos + 10); rate = BitConverter.ToInt32(b, pos + 12); bits = BitConverter.ToInt16(b, pos + 22); }
                else if (id == "data")
                {
                    int step = bits / 8, n = Math.Min(size, b.Length - pos - 8) / step;
                    var data = new float[n];
                    for (int i = 0; i < n; i++)
                    {
                        int at = pos + 8 + i * step;
                        data[i] = bits == 8 ? (b[at] - 128) / 128f : bits == 16 ? BitConverter.ToInt16(b, at) / 32768f : BitConverter.ToInt32(b, at) / 2147483648f;
                    }
                    var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), n / Math.Max(1, channels), channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Scenes are not loaded headless: the game builds its world in code.</summary>
    public static class SceneManager { }
}
