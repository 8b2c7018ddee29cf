/*
 * Lowers friendship with linked NPCs when items vanish from a storage spot between opening and
 * closing it. Awake fetches the storage component on the same object, Start subscribes to its open
 * and close events, and OnDestroy unsubscribes. Opening records the item count; closing compares
 * against it, and a lower count counts as theft.
 */
using System.Collections.Generic;
using Undying;
using Undying.Actor;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class StorageSpotExtention_NPC : MonoBehaviour
    {
        [SerializeField]
        private List<string> _linkedNpcId;

        /// <summary>
        /// storage只用于绑定事件，不进行其他操作
        /// </summary>
        private IStorageSpot storage;

        /// <summary>
        /// Item count at the last open; a close with no prior open compares against 0 and finds no
        /// theft.
        /// </summary>
        private int tempStorage;

        private void Awake()
        {
            storage = GetComponent<IStorageSpot>();
        }

        private void OnDestroy()
        {
            storage.OnOpened -= CheckStorageOnOpen;
            storage.OnClosed -= CheckStorageOnClose;
        }

        private void Start()
        {
            storage.OnOpened += CheckStorageOnOpen;
            storage.OnClosed += CheckStorageOnClose;
        }

        public void CheckStorageOnOpen()
        {
            if (_linkedNpcId.Count == 0) return;
            tempStorage = storage.GetAllItem().Length;
        }

        public void CheckStorageOnClose()
        {
            if (_linkedNpcId.Count == 0) return;
            if (storage.GetAllItem().Length >= tempStorage)
            {
                // 打开容器后未发生偷窃行为
            }
            else
            {
                var config = SingletonData.NpcConfig;
                // Each linked NPC with a live controller loses friendship by the configured stolen
                // amount and gets a BeStolen event; the Cody affection event fires once per such
                // NPC.
                for (int i = 0; i < _linkedNpcId.Count; i++)
                {
                    string npcId = _linkedNpcId[i];
                    if (NPCSystem.instance.GetNPCController(npcId) == null)
                        continue;
                    NPCService.NpcFriendshipChange(npcId, (int)config._frindship_stolen);
                    NPCSystem.instance.GetNPCSystemSceneContext().FindNpc(npcId)?.TriggerEvent("BeStolen");
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.Event_CII, false);
                }
            }
        }
    }
}
