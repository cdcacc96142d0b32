// Stand-in for Unity 4's UnityEngine.ParticleSystem (plain stand-in, nothing is emitted): values are
// kept; time runs on the engine clock (Time.time) from Play(), or from Instantiate when the system plays
// on awake; isPlaying/isPaused follow Play, Pause and Stop, and a system that doesn't loop stops playing
// once it has run for its duration. A system is never alive (no particles), so code that waits for
// IsAlive() to turn false goes on at once.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool playing;
        bool paused;
        float startedAt;
        float stoppedTime;

        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public float emissionRate = 10f;

        /// <summary>Seconds since Play (wrapped by duration when looping, held at duration when not).</summary>
        public float time
        {
            get
            {
                if (!playing)
                {
                    return stoppedTime;
                }
                float t = Time.time - startedAt;
                return loop ? t % duration : System.Math.Min(t, duration);
            }
            set
            {
                stoppedTime = value;
                startedAt = Time.time - value;
            }
        }

        public bool isPlaying
        {
            get { return playing && (loop || Time.time - startedAt < duration); }
        }

        public bool isPaused
        {
            get { return paused; }
        }

        /// <summary>Starts from 0, or goes on from where Pause left it; a system already playing goes on.</summary>
        public void Play()
        {
            if (!isPlaying)
            {
                startedAt = Time.time - (paused ? stoppedTime : 0f);
            }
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
            stoppedTime = 0f;
        }

        public void Pause()
        {
            if (playing)
            {
                stoppedTime = time;
            }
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

        /// <summary>A clone made by Instantiate starts stopped, and plays when it plays on awake.</summary>
        internal void Instantiated()
        {
            Stop();
            if (playOnAwake)
            {
                Play();
            }
        }
    }
}
