/*
 * Maps talk config ids to NpcTalkConfig entries. Each entry carries a talk definition, a Yarn
 * program held directly or through an Addressables reference, and a start node. InitDatabase
 * builds the lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    [System.Serializable]
    public class NpcTalkConfig
    {
        public string configId;
        public NPCData_TalkDef talkDef;
        public global::YarnProgram yarnProgram;
        public AssetReference yarnProgramRef;
        public string startNode;
    }

    [CreateAssetMenu(menuName = "Undying/NPC/NpcTalkConfigDatabase")]
    public class NpcTalkConfigDatabase : ScriptableObject
    {
        [SerializeField]
        NpcTalkConfig[] configs;

        private Dictionary<string, NpcTalkConfig> _lookUpDic = new ();

        public void InitDatabase()
        {
            _lookUpDic.Clear();

            foreach (var c in configs)
            {
                // Later entries with the same configId replace earlier ones. Before InitDatabase
                // runs, every lookup returns null.
                _lookUpDic[c.configId] = c;
            }
        }

        public NpcTalkConfig GetNpcTalkConfigData(string configId)
        {
            return _lookUpDic.TryGetValue(configId, out var result) ? result : null;
        }
    }
}
