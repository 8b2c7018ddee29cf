/*
 * Component holding a single random weight, default 1, which GetRandomWeight returns unchanged.
 */
using UnityEngine;

namespace Undying
{
    public class RandomWeightConfig : MonoBehaviour
    {
        public uint randomWeight = 1;

        public uint GetRandomWeight()
        {
            return randomWeight;
        }
    }
}
