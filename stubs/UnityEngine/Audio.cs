/* Stand-in for Unity's audio: AudioClip holds its samples, AudioSource its settings and whether it plays
   (a clip plays for its length at its pitch, in unscaled time); nothing is heard. */
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }
    }

    public class AudioBehaviour : Behaviour { }
    public class AudioListener : AudioBehaviour { }

    public class AudioSource : AudioBehaviour
    {
        bool playing; float startedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying => playing && clip != null && isActiveAndEnabled && (loop || Time.unscaledTime - startedAt < clip.length / Math.Max(Math.Abs(pitch), 1e-3f));
        public void Play() { playing = true; startedAt = Time.unscaledTime; }
        public void Stop() => playing = false;
    }
}

namespace UnityEngine.Audio
{
    // The game imports this namespace but uses nothing from it; the mixer group type keeps the namespace present.
    public class AudioMixerGroup : Object { }
}
