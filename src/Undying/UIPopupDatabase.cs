using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The popup prefabs by name, from which UIPopup.Get makes popups. The game data system sets
    /// Instance when it loads.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/UI/UIPopupDatabase")]
    public class UIPopupDatabase : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string name;
            public UIPopup prefab;
        }

        public static UIPopupDatabase Instance;

        [SerializeField] private List<Entry> popups = new List<Entry>();

        /// <summary>
        /// The popup prefab with the name, or null.
        /// </summary>
        public UIPopup Find(string popupName)
        {
            foreach (var entry in popups)
            {
                if (entry != null && entry.name == popupName)
                {
                    return entry.prefab;
                }
            }

            return null;
        }
    }
}
