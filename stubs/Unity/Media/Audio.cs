// Stand-in for the Unity engine: audio clips (samples kept in memory), sources and the listener.
// Nothing is heard: a source is "playing" for its clip's length, counted in game time from the engine's frames.
using System;

namespace UnityEngine
{
    // Game time of the media stand-ins, advanced by each engine frame: Now is not slowed by Time.timeScale.
    internal static class MediaClock
    {
        static bool hooked;
        static double now;

        public static double Now
        {
            get
            {
                Hook();
                return now;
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
            };
        }
    }

    public sealed class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>
        /// The stream argument is ignored here, so every clip holds lengthSamples times channels
        /// floats in memory, whereas Unity uses it to create a streamed clip.
        /// </summary>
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

    public class AudioSource : Behaviour
    {
        double startedAt;
        bool playing;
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

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                    return false;
                if (MediaClock.Now < oneShotEnd)
                    return true;
                return playing && clip != null && MediaClock.Now - startedAt < clip.length;
            }
        }

        public void Play()
        {
            if (clip == null)
                return;
            playing = true;
            startedAt = MediaClock.Now;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
                return;
            oneShotEnd = Math.Max(oneShotEnd, MediaClock.Now + clip.length);
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = 0;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
