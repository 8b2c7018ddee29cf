/*
 * Stores a list of talk lines as a Unity asset, identified by _header, which GetId returns
 * unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Data/GameEventTalkData")]
    public class GameEventTalkData : IGameData
    {
        public string _header;
        [SerializeField]
        public List<string> list_content;

        public override string GetId()
        {
            return _header;
        }
    }
}
