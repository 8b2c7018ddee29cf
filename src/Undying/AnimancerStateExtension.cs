/*
 * Tears down the playable graph under an Animancer state. The public extension passes the state's
 * Playable to a private helper, which destroys every input depth-first and then the playable
 * itself.
 */
using Animancer;
using UnityEngine.Playables;

namespace Undying
{
    public static class AnimancerStateExtension
    {
        public static void DestroyPlayableRecursive(this AnimancerState state)
        {
            DestroyPlayableRecursive(state.Playable);
        }
        /// <summary>
        /// Destroy Playable及其中的所有Input。Destroy可以回收内存
        /// </summary>
        private static void DestroyPlayableRecursive(Playable playable)
        {
            if (playable.GetInputCount() > 0)
            {
                for (int i = 0; i < playable.GetInputCount(); i++)
                {
                    // Inputs are reached through the parent, so children are handled before the
                    // parent is destroyed.
                    DestroyPlayableRecursive(playable.GetInput(i));
                }
            }
            playable.Destroy();
        }
    }
}
