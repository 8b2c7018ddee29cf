/*
 * Saved sofa data: last interaction and play times, plus play count.
 */
using System;
using Undying.Actor;
using UnityEngine;

namespace Undying.Actors
{
    [Serializable]
    public class Sofa : GameActor
    {
        public uint lastInteractTimeStamp;
        public uint lastPlayTimeStamp;
        public uint counter;
    }
}
