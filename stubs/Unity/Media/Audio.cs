// Stand-in for the Unity engine: audio clips (samples kept in memory), sources and the listener.
// Nothing is heard: a source is "playing" for its clip's length, counted in game time from the engine's frames.
using System;

namespace UnityEngine
{
    // Game time of the media stand-ins, advanced by each engine frame: Now is not slowed by Time.timeScale
    // (audio), Scaled is (animation).
    internal static class MediaClock
    {
        static bool hooked;
        static double now;
        static double scaled;

        public static double Now
        {
            get
            {
                Hook();
                return now;
            }
        }

        public static double Scaled
        {
            get
            {
                Hook();
                return scaled;
            }
        }

        public static void Hook()
        {
            if (hooked)
                return;
            hooked = true;
            Engine.Frame += dt =>
            {
                now += Time.unscaledDeltaTime;
                scaled += Time.deltaTime;
            };
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        float[] data;

        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public AudioDataLoadState loadState
        {
            get { return AudioDataLoadState.Loaded; }
        }

        public bool preloadAudioData
        {
            get { return true; }
        }

        public bool LoadAudioData()
        {
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0)
                throw new ArgumentException("Number of channels must be greater than zero");
            if (frequency <= 0)
                throw new ArgumentException("Frequency must be greater than zero");
            if (lengthSamples <= 0)
                throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            AudioClip clip = Create(name, lengthSamples, channels, frequency, stream);
            pcmreadercallback?.Invoke(clip.data);
            return clip;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback);
        }

        // Copies samples from offsetSamples (a sample frame index) on, wrapping round at the end as Unity does.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0)
                return false;
            int start = (offsetSamples * channels) % this.data.Length;
            for (int i = 0; i < data.Length; i++)
                data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0)
                return false;
            int start = (offsetSamples * channels) % this.data.Length;
            int count = Math.Min(data.Length, this.data.Length);
            for (int i = 0; i < count; i++)
                this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public class AudioSource : Behaviour
    {
        double startedAt;
        double pausedAt;
        bool playing;
        bool paused;
        double oneShotEnd;
        float volumeValue = 1f;

        public AudioSource()
        {
            MediaClock.Hook();
        }

        public AudioClip clip { get; set; }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public int priority { get; set; } = 128;

        public float panStereo { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        public bool ignoreListenerPause { get; set; }

        public bool ignoreListenerVolume { get; set; }

        float ClipSeconds
        {
            get { return clip == null ? 0f : clip.length / Math.Max(Math.Abs(pitch), 0.0001f); }
        }

        // Seconds since the clip started, in game time.
        double Elapsed
        {
            get { return (paused ? pausedAt : MediaClock.Now) - startedAt; }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                    return false;
                if (MediaClock.Now < oneShotEnd)
                    return true;
                if (!playing || paused || clip == null)
                    return false;
                return loop || Elapsed < ClipSeconds;
            }
        }

        public float time
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0f)
                    return 0f;
                double t = Elapsed * pitch;
                if (loop)
                    t %= clip.length;
                return (float)Math.Min(t, clip.length);
            }
            set
            {
                double now = paused ? pausedAt : MediaClock.Now;
                startedAt = now - value / Math.Max(Math.Abs(pitch), 0.0001f);
            }
        }

        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(time * clip.frequency); }
            set { time = clip == null ? 0f : (float)value / clip.frequency; }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void Play(ulong delay)
        {
            PlayDelayed(delay / 44100f);
        }

        public void PlayDelayed(float delay)
        {
            if (clip == null)
                return;
            playing = true;
            paused = false;
            startedAt = MediaClock.Now + delay;
        }

        public void PlayScheduled(double time)
        {
            PlayDelayed((float)Math.Max(0.0, time - AudioSettings.dspTime));
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
                return;
            oneShotEnd = Math.Max(oneShotEnd, MediaClock.Now + clip.length / Math.Max(Math.Abs(pitch), 0.0001f));
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            oneShotEnd = 0;
        }

        public void Pause()
        {
            if (!playing || paused)
                return;
            paused = true;
            pausedAt = MediaClock.Now;
        }

        public void UnPause()
        {
            if (!paused)
                return;
            startedAt += MediaClock.Now - pausedAt;
            paused = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        public static bool pause { get; set; }
    }

    public static class AudioSettings
    {
        public static double dspTime
        {
            get { return MediaClock.Now; }
        }

        public static int outputSampleRate
        {
            get { return 48000; }
        }
    }
}
