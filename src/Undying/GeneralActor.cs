using System;
using Undying.Actor;

namespace Undying
{
    /// <summary>
    /// Serializable game actor that carries a blackboard of keyed values.
    /// </summary>
    [Serializable]
    public class GeneralActor : GameActor
    {
        public SimpleBlackboard.Blackboard blackboard;
    }
}
