using System;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Saved state of a world object: the hash of its object's name, the bytes of its Guid and where
    /// it stands.
    /// </summary>
    [Serializable]
    public class GameActor : IActor
    {
        public int ActorIdHash;
        public byte[] SerializeIdBytes;
        public Vector3 Position;

        public int GetActorId()
        {
            return ActorIdHash;
        }

        public byte[] GetSerializedId()
        {
            return SerializeIdBytes;
        }
    }
}
