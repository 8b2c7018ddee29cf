/*
 * Saved nest state: animal count, accumulated restock seconds, last check time, trap flag.
 */
using System;
using Undying.Actor;
using UnityEngine;

namespace Undying.Animal
{
    [Serializable]
    public class Nest : GameActor
    {
        public uint count; //动物数量

        public uint deltaTime; //补货时间
        public uint checkTimeStamp; //巡逻（/补货）结束时间戳

        public bool hasTrapPlaced;
    }
}
