/*
 * Creatable asset that holds a single DevSaveData_User value.
 */
using UnityEngine;

namespace Undying{
    [CreateAssetMenu(menuName = "Undying/Dream/DreamConfig")]
    public class DreamConfig : ScriptableObject
    {
        public DevSaveData_User userData;
    }
}
