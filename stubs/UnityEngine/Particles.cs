// Stand-in for Unity 4's UnityEngine.ParticleSystem (plain stand-in, nothing is emitted): values are
// kept; isPlaying/isPaused follow Play, Pause and Stop, but a system is never alive (no particles), so
// code that waits for IsAlive() to turn false goes on at once.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool playing;
        bool paused;

        public float time;
        public float duration = 5f;
        public bool loop = true;
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public float emissionRate = 10f;

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isPaused
        {
            get { return paused; }
        }

        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void Play(bool withChildren)
        {
            Play();
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            paused = playing || paused;
            playing = false;
        }

        public void Pause(bool withChildren)
        {
            Pause();
        }

        public void Clear()
        {
        }

        public bool IsAlive()
        {
            return false;
        }

        public bool IsAlive(bool withChildren)
        {
            return false;
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            time = restart ? t : time + t;
        }
    }
}
