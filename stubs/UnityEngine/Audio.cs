// Stand-in for UnityEngine.AudioSource (no audio device): PlayOneShot prints "[Audio] <source>: <clip>".
using System;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            Console.WriteLine($"[Audio] {name}: {clip.name}");
        }
    }
}
