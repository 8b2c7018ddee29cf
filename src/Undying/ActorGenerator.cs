/*
 * Serializable actor record holding only a count and a time stamp.
 */
using System;
using Undying.Actor;
using Undying.Entity;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Undying
{
    [Serializable]
    public class ActorGenerator : GameActor
    {
        public int count;
        public int timeStamp;
    }
}
