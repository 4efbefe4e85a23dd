// Stand-in for Unity's audio mixer, video player, web requests (local audio files) and UnityEvent.
using System;
using System.IO;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    /// <summary>Accepts the exposed parameters it is given; nothing is mixed.</summary>
    public class AudioMixer : Object
    {
        /// <summary>
        /// Always returns true, unlike Unity, which returns false for a parameter the mixer does
        /// not expose.
        /// </summary>
        public bool SetFloat(string name, float value) => true;
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        /// <summary>
        /// A clip made here always reports 3 seconds, unlike Unity, where a VideoClip's length is
        /// that of its video.
        /// </summary>
        internal double length = 3.0;
    }

    /// <summary>Plays nothing: it is prepared at once, plays on awake, and stops when the clip's length has passed (real time).</summary>
    public sealed class VideoPlayer : Behaviour, IEngineAwake
    {
        [NonSerialized] bool playing;
        [NonSerialized] float started;

        public VideoClip clip { get; set; } = new VideoClip();
        public bool isPrepared { get; private set; }
        public float targetCameraAlpha { get; set; } = 1f;
        public double length => clip?.length ?? 0;

        public double time
        {
            get => playing ? Math.Min(Time.unscaledTime - started, length) : 0;
            set => started = Time.unscaledTime - (float)value;
        }

        public bool isPlaying => playing && Time.unscaledTime - started < length;

        /// <summary>
        /// Plays on every awake, unlike Unity, where a VideoPlayer starts on awake only while
        /// playOnAwake is set.
        /// </summary>
        void IEngineAwake.Awake() => Play();
        public void Prepare() => isPrepared = true;
        public void Play()
        {
            if (isPlaying) return;
            isPrepared = true;
            playing = true;
            started = Time.unscaledTime;
        }
        public void Stop() => playing = false;
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip clip;
        public bool streamAudio { get; set; }
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>Reads a local file (a path or a file:// URI) when sent.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }

        internal string uri;
        public DownloadHandler downloadHandler { get; internal set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = uri.StartsWith("file://") ? new Uri(uri).LocalPath : uri;
            if (File.Exists(path))
            {
                result = Result.Success;
                ((DownloadHandlerAudioClip)downloadHandler).clip = new AudioClip { name = Path.GetFileName(path), clipLength = Mp3Length(path) };
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host: " + path;
            }
            return new UnityWebRequestAsyncOperation { isDone = true, progress = 1f };
        }

        static float Mp3Length(string path)
        {
            try
            {
                using var mp3 = new NLayer.MpegFile(path);
                return (float)mp3.Duration.TotalSeconds;
            }
            catch (Exception) { return 0f; }
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest { uri = uri, downloadHandler = new DownloadHandlerAudioClip() };
    }
}

namespace UnityEngine.Events
{
    public class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        event Action calls;
        /// <summary>
        /// No listener can be added here, so this calls nothing, unlike Unity, which runs every
        /// listener added.
        /// </summary>
        public void Invoke() => calls?.Invoke();
    }
}
