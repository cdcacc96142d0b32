// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (plain stand-in, nothing is heard): values
// are kept and every sound reports finished (isPlaying is false).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length
        {
            get { return 0f; }
        }

        public bool isReadyToPlay
        {
            get { return true; }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;
        public float time;
        public int timeSamples;

        /// <summary>Always false: the stand-in plays nothing, so every sound has already finished.</summary>
        public bool isPlaying
        {
            get { return false; }
        }

        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }
    }
}
