using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// How a thrown missile flies (its speed) and what it does on given events (hitting the ground).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Item/MissileData")]
    public class MissileData : ScriptableObject
    {
        public enum MissileActionTriggerType
        {
            OnGroundHit
        }

        [Serializable]
        public class MissileAction
        {
            public MissileActionTriggerType _triggerType;

            public string _actionType;
        }

        public float MoveRate = 1f;

        /// <summary>
        /// The model's resource name under the item path, and its scale on top of the prefab's.
        /// </summary>
        public string ModelId;

        public float ModelScale = 1f;

        [SerializeField]
        private List<MissileAction> actions = new List<MissileAction>();

        /// <summary>
        /// The first action for the trigger, or null when there is none.
        /// </summary>
        public MissileAction FindAction(MissileActionTriggerType triggerType)
        {
            return actions.Find(x => x != null && x._triggerType == triggerType);
        }
    }
}
