// Stand-in for Unity's UnityEngine.Animation, Animator and AnimatorStateInfo (plain stand-in, nothing
// moves): calls are accepted and every state reports finished (normalizedTime 1).
namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        public bool Play()
        {
            return true;
        }

        public void Stop()
        {
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime
        {
            get { return 1f; }
        }

        public float length
        {
            get { return 0f; }
        }
    }

    public sealed class Animator : Behaviour
    {
        public float speed = 1f;

        public void Play(int stateNameHash)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }
    }
}
