/*
 * Serializable GameActor that also stores a current hit-point value and a destroyed flag.
 */
using System;
using Undying;
using Undying.Service;
using Undying.World;
using Undying.Actor;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [Serializable]
    public class DestroyableActor : GameActor
    {
        public float _currHp;

        public bool _destroy;
    }
}
