// Stand-in for UnityEngine.AudioClip and AudioSource: no sound device; playing lasts the clip's length of game time.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        int lengthSamples, frequency;

        /// <summary>Length in seconds.</summary>
        public float length { get { return frequency > 0 ? (float)lengthSamples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.lengthSamples = lengthSamples;
            clip.frequency = frequency;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        // Game time until which something plays (infinity while a loop plays).
        float endTime = float.NegativeInfinity;

        public bool isPlaying { get { return Time.time < endTime; } }

        public void Play()
        {
            if (clip == null) return;
            endTime = loop ? float.PositiveInfinity : Time.time + clip.length;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!float.IsPositiveInfinity(endTime)) endTime = System.Math.Max(endTime, Time.time + clip.length);
        }

        public void Stop() { endTime = float.NegativeInfinity; }
    }
}
