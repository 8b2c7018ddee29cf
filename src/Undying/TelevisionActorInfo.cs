/*
 * Saved state for a television actor, adding a single needPower flag.
 */
using System;
using Undying.Actor;

namespace Undying
{
    [Serializable]
    public class TelevisionActorInfo : GameActor
    {
        public bool needPower;
    }
}
