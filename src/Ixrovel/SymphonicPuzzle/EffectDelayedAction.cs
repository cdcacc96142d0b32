/*
 * A delayed action that, when executed, takes the named effect object from the object pool; the
 * game context argument is not used.
 */
using UnityEngine;

namespace Ixrovel.SymphonicPuzzle
{
    public class EffectDelayedAction : DelayedAction
    {

        [SerializeThis]
        private string effectName;
        private float delay;

        protected EffectDelayedAction() { }

        public EffectDelayedAction(string effectName, float delay)
        {
            this.effectName = effectName;
            this.delay = delay;
        }

        public void Execute(GameContext gameContext)
        {
            ObjectPool.instance.GetObjectForType(effectName, false);
        }

        public float Delay
        {
            get { return delay; }
        }
    }
}
