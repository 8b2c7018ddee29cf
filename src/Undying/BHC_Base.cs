/*
 * Base for conditions that need the legacy zombie/NPC character on the same game object, exposed
 * through a lazily fetched and cached user property.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    //Legacy
    public class BHC_Base: Conditional
    {
        private LegacyZombieAndNPCCharacter _user;

        public LegacyZombieAndNPCCharacter user
        {
            get
            {
                if (_user == null)
                {
                    _user = GetComponent<LegacyZombieAndNPCCharacter>();
                }

                return _user;
            }
        }
    }
}
