/*
 * Keeps one NPC's friendship value as serializable data, changed through add and reduce helpers
 * that clamp it.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class RTD_NPCState
    {
        public float _friendshipValue;
        
        /// <summary>
        /// Caps the value at 100, so 95 plus 10 gives 100.
        /// </summary>
        public void AddFriendShip(float delta)
        {
            _friendshipValue += delta;
            if(_friendshipValue > 100)
                _friendshipValue = 100;
        }
        
        /// <summary>
        /// Floors the value at 0, so 3 minus 5 gives 0.
        /// </summary>
        public void ReduceFriendShip(float delta)
        {
            _friendshipValue -= delta;
            if(_friendshipValue < 0)
                _friendshipValue = 0;
        }
                
    }
}
