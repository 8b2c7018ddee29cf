/*
 * Serializable pair of rain tuning values for particle emission and sound weight.
 */
using System;

namespace Undying.Weather
{
    [Serializable]
    public class RainEffectConfig
    {
        public int rainParticleEmissionRate;    //雨滴specter的冒出数量，越高越多
        public float volumeWeight;  //雨滴的声音整体上升(算到世界天气的声音出现权重上)
    }
}
