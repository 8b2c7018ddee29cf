using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The starting attributes of the team's members in a new world (Anling first, then Cody).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Save/DevSaveData_User")]
    public class DevSaveData_User : ScriptableObject
    {
        [Serializable]
        public class MemberData
        {
            public RTD_UserAttributes _UserAttributes;
        }

        public List<MemberData> _members = new List<MemberData>();
    }
}
