// Stand-in for the Unity engine (not the real engine): textures, sprites, audio clips and the web request
// that loads an audio file. Nothing is decoded or drawn: a PNG or JPEG header gives a texture its size, and
// an audio file is accepted when its container matches the audio type asked for.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }

        internal void Resize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public static class ImageConversion
    {
        /// <summary>Reads the size from a PNG or JPEG header; any other bytes leave the texture alone and give false.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                tex.Resize(BigEndian(data, 16), BigEndian(data, 20));
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                // Walks the JPEG segments to the frame header, which holds height then width.
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
                {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        tex.Resize(data[i + 7] << 8 | data[i + 8], data[i + 5] << 8 | data[i + 6]);
                        return true;
                    }
                    i += 2 + (data[i + 2] << 8 | data[i + 3]);
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect };
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object { }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal string Uri;
        internal AudioType Type;
        internal AudioClip Clip;

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        /// <summary>Reads the file behind a file:// address at once; the operation is done when it returns.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = new System.Uri(Uri).LocalPath;
            if (!File.Exists(path)) { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
            else if (!Matches(File.ReadAllBytes(path), Type)) { result = Result.DataProcessingError; error = "Unable to decode the data as " + Type; }
            else { result = Result.Success; Clip = new AudioClip(); }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        static bool Matches(byte[] d, AudioType type)
        {
            bool At(int i, string s) { if (d.Length < i + s.Length) return false; for (int k = 0; k < s.Length; k++) if (d[i + k] != s[k]) return false; return true; }
            switch (type)
            {
                case AudioType.OGGVORBIS: return At(0, "OggS") && At(29, "vorbis");
                case AudioType.WAV: return At(0, "RIFF") && At(8, "WAVE");
                case AudioType.MPEG: return At(0, "ID3") || (d.Length > 1 && d[0] == 0xFF && (d[1] & 0xE0) == 0xE0);
                default: return false;
            }
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { Uri = uri, Type = audioType };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.Clip;
    }
}
