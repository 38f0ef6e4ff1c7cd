// Stand-in of Unity's AudioClip and AudioSource: a source records the clips it was asked to play.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public float length { get; set; } = 0.1f;
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Stand-in only: every clip played, in order.</summary>
        public List<AudioClip> Played { get; } = new List<AudioClip>();

        public void Play() { if (clip != null) { isPlaying = true; Played.Add(clip); } }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { if (c != null) { Played.Add(c); } }
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
    }
}
