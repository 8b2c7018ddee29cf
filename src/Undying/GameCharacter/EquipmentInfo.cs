/*
 * Holds one serializable GUID, set at construction, and exposes it as System.Guid through
 * SerializableGuid's implicit conversion.
 */
using System;
using UnityEngine;

namespace Undying.GameCharacter
{
    [System.Serializable]
    public class EquipmentInfo
    {
        [SerializeField]
        private SerializableGuid guid;

        public Guid Guid => guid;

        public EquipmentInfo(SerializableGuid theGuid)
        {
            guid = theGuid;
        }
    }
}
