// Stand-in for the Unity engine's audio and its file loading (UnityEngine.dll): clips as sample
// holders, an AudioSource that keeps what it was last asked to play in place of the sound device,
// and UnityWebRequest reading a file:/// path into a clip: a PCM WAV becomes its samples; of an
// Ogg Vorbis stream only the header and length are read, since its codec is the engine's.
using System;
using System.IO;
using System.Text;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, OGGVORBIS, WAV }

    public class AudioClip : Object
    {
        private float[] _data;
        private int _channels;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _channels = channels, _data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * _channels, Math.Min(data.Length, _data.Length - offsetSamples * _channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }

        // The stand-in's record of the last one-shot, in place of the sound device.
        public AudioClip LastPlayedClip { get; private set; }
        public float LastPlayedVolume { get; private set; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            LastPlayedClip = clip;
            LastPlayedVolume = volumeScale;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal readonly string _uri;
        internal readonly AudioType _type;
        internal AudioClip _clip;

        internal UnityWebRequest(string uri, AudioType type) { _uri = uri; _type = type; }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        // The file is read and decoded here, so the request is done when the coroutine resumes.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            byte[] bytes;
            try { bytes = File.ReadAllBytes(_uri.Substring("file:///".Length)); }
            catch (Exception e) { result = Result.ConnectionError; error = e.Message; return new UnityWebRequestAsyncOperation(); }
            string name = Path.GetFileNameWithoutExtension(_uri);
            _clip = _type == AudioType.WAV ? Wav(name, bytes) : (_type == AudioType.OGGVORBIS ? Ogg(name, bytes) : null);
            result = _clip != null ? Result.Success : Result.DataProcessingError;
            error = _clip != null ? null : "Unable to decode the audio data as " + _type;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }

        private static bool Tag(byte[] b, int at, string tag) => b.Length >= at + tag.Length && Encoding.ASCII.GetString(b, at, tag.Length) == tag;

        // RIFF/WAVE with integer PCM of 8 or 16 bits.
        private static AudioClip Wav(string name, byte[] b)
        {
            if (!Tag(b, 0, "RIFF") || !Tag(b, 8, "WAVE")) return null;
            int channels = 0, rate = 0, bits = 0;
            for (int at = 12; at + 8 <= b.Length; )
            {
                int size = BitConverter.ToInt32(b, at + 4);
                if (Tag(b, at, "fmt ") && BitConverter.ToInt16(b, at + 8) == 1)
                {
                    channels = BitConverter.ToInt16(b, at + 10);
                    rate = BitConverter.ToInt32(b, at + 12);
                    bits = BitConverter.ToInt16(b, at + 22);
                }
                else if (Tag(b, at, "data") && channels > 0 && (bits == 8 || bits == 16))
                {
                    int frames = Math.Min(size, b.Length - at - 8) / (bits / 8) / channels;
                    float[] data = new float[frames * channels];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = bits == 16 ? BitConverter.ToInt16(b, at + 8 + 2 * i) / 32768f : (b[at + 8 + i] - 128) / 128f;
                    AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }

        // The first page holds the Vorbis identification header; the last page's granule position
        // is the stream's length in samples.
        private static AudioClip Ogg(string name, byte[] b)
        {
            if (!Tag(b, 0, "OggS") || b.Length < 27) return null;
            int id = 27 + b[26];
            if (!Tag(b, id, "\u0001vorbis") || b.Length < id + 16) return null;
            int last = Encoding.ASCII.GetString(b).LastIndexOf("OggS", StringComparison.Ordinal);
            long length = BitConverter.ToInt64(b, last + 6);
            return AudioClip.Create(name, (int)Math.Max(1L, length), b[id + 11], BitConverter.ToInt32(b, id + 12), false);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, audioType);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www._clip;
    }
}
