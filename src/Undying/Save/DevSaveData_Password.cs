using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Save
{
    /// <summary>
    /// The codes a new world gets: each fixed, or drawn at random per world.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Save/DevSaveData_Password")]
    public class DevSaveData_Password : ScriptableObject
    {
        [Serializable]
        public class PasswordData
        {
            public string pwdId;
            public int num1;
            public int num2;
            public int num3;
            public bool generateRandom;
        }

        [SerializeField] private List<PasswordData> passwords = new List<PasswordData>();

        public IReadOnlyList<PasswordData> GetPasswords()
        {
            return passwords;
        }
    }
}
