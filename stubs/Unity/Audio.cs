// Stand-in of Unity's AudioClip and AudioSource: a source records the clips it was asked to play.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        /// <summary>Stand-in only: every clip played, in order.</summary>
        public List<AudioClip> Played { get; } = new List<AudioClip>();

        public void PlayOneShot(AudioClip c) { if (c != null) { Played.Add(c); } }
    }
}
