/*
 * A ScriptableObject asset, created from the Undying/InsiderSteamIdConfigAsset menu, holding a
 * serializable list of name and steamId pairs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/InsiderSteamIdConfigAsset")]
    public class InsiderConfigAsset : ScriptableObject
    {
        [System.Serializable]
        public class ConfigItem
        {
            public string name;
            public string steamId;
        }

        public List<ConfigItem> configItems;
    }
}
