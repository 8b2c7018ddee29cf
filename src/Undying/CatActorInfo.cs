/*
 * Serializable game actor with one extra task flag.
 */
using System;
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class CatActorInfo : GameActor
    {
        public bool triggeredTask;
    }
}
