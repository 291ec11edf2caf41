// Stand-in for UnityEngine.AudioClip and AudioSource: no sound device; playing records the clip and lasts the clip's length of game time.
using System.Collections.Generic;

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
        /// <summary>Every clip started by Play or PlayOneShot, in order, across all sources.</summary>
        public static readonly List<AudioClip> played = new List<AudioClip>();

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        // Game time until which something plays (infinity while a loop plays).
        float endTime = float.NegativeInfinity;

        public bool isPlaying { get { return Time.time < endTime; } }

        public void Play()
        {
            if (clip == null) return;
            played.Add(clip);
            endTime = loop ? float.PositiveInfinity : Time.time + clip.length;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            played.Add(clip);
            if (!float.IsPositiveInfinity(endTime)) endTime = System.Math.Max(endTime, Time.time + clip.length);
        }

        public void Stop() { endTime = float.NegativeInfinity; }
    }
}
