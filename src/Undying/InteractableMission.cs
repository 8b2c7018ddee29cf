/*
 * Defines the base for scene-placed missions tied to an NPC, their persisted state, and a
 * per-scene registry. InteractableMission keeps its main and sub-mission flags in a bound
 * save-data actor. After Bind, it waits for the NPC system to initialize and reactivates the
 * mission if the saved flag is set. Subclasses set NPCAnounceCallBack and LeaveSceneCallBack, and
 * TryAnounceNPC forwards a controller to the announce callback only while the sub-mission is
 * active. InteractableMissionCore indexes the missions under the scene's mission root by mission
 * id and by NPC id, so callers can activate, complete or announce missions by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using Undying;
using Undying.Actor;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// file naming: IM_ (used for mission trigger)
    /// </summary>
    [System.Serializable]
    public class InteractableMissionSaveData : GameActor
    {
        /// <summary>
        /// These two flags back the _missionActive and _subMissionActive properties.
        /// </summary>
        public string _missionId;
        public bool _mainMissionIsActive;
        public bool _subMissionIsActive;
    }

    public class InteractableMission : MonoActorBehaviour<InteractableMissionSaveData>
    {
        /// <summary>
        /// When set, Loaded forces the mission active regardless of the saved flag.
        /// </summary>
        public bool _debugActive = false;

        public InteractableMissionData _missionData;

        public NPCController npcController;

        NPCSystemCore.NPCSystemProxy _npcProxy;
        /// <summary>
        /// Looked up lazily by the mission's NPC id and cached; a failed lookup logs, returns null
        /// and is not cached, so the next access tries again.
        /// </summary>
        public NPCSystemCore.NPCSystemProxy npcProxy
        {
            get
            {
                if (_npcProxy == null)
                {
                    var proxy = NPCSystem.instance.GetNpcSystemProxy(_missionData._npcId);
                    if (proxy == null)
                    {
                        Debug.LogError("Cant Find Npc proxy with Id :" + _missionData._npcId);
                        return null;
                    }
                    _npcProxy = proxy;
                }
                return _npcProxy;
            }
        }

        [Header("CallBacks")]
        public Action LeaveSceneCallBack;
        /// <summary>
        /// Receives whatever controller TryAnounceNPC is given; StopMission clears it.
        /// </summary>
        public Action<NPCController> NPCAnounceCallBack;

        [SerializeField] private InteractableMissionSaveData _saveData;

        /// <summary>
        /// Loaded is async and may return at its first await, so the mission may not yet be
        /// reactivated when Bind returns.
        /// </summary>
        public override void Bind(InteractableMissionSaveData actor)
        {
            _saveData = actor;
            Loaded();
        }

        /// <summary>
        /// Fresh save data for a mission with no stored state; both flags start false.
        /// </summary>
        public override InteractableMissionSaveData Get_NewActor()
        {
            return new InteractableMissionSaveData()
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                _missionId = GetId()
            };
        }

        /// <summary>
        /// Both flag properties read and write the bound save data directly, so _saveData must be
        /// set before they are used.
        /// </summary>
        public bool _missionActive { get => _saveData._mainMissionIsActive; set => _saveData._mainMissionIsActive = value; }

        public bool _subMissionActive { get => _saveData._subMissionIsActive; set => _saveData._subMissionIsActive = value; }

        public void TryAnounceNPC(NPCController p)
        {
            if (NPCAnounceCallBack != null && _subMissionActive)
            {
                NPCAnounceCallBack(p);
            }
        }

        public virtual void OnAction()
        {
        }

        /// <summary>
        /// The base virtuals only set or clear flags; overrides call them first and add behaviour
        /// after.
        /// </summary>
        public virtual void ActiveMission()
        {
            _missionActive = true;
        }

        public virtual void StopMission()
        {
            _missionActive = false;
            NPCAnounceCallBack = null;
        }

        public virtual void ActiveSubMission()
        {
            _subMissionActive = true;
        }

        public virtual void StopSubMission()
        {
            _subMissionActive = false;
        }

        /// <summary>
        /// Friendship deltas for success and failure come from the mission data and apply to the
        /// NPC resolved through npcProxy.
        /// </summary>
        public virtual void SubMissionSuccess()
        {
            NPCService.NpcFriendshipChange(npcProxy.NpcId, _missionData._successMissionFriendly,false);
        }

        public virtual void SubMissionFail()
        {
            NPCService.NpcFriendshipChange(npcProxy.NpcId, _missionData._failMissionFriendly,false);
        }

        /// <summary>
        /// JSON shape used by OnSave and OnLoad, distinct from the save-data actor.
        /// </summary>
        public class InteractableMissionSave
        {
            public string _missionId;
            public bool _mainMissionIsActive;
            public bool _subMissionIsActive;
        }

        #region CallBack

        public string GetId()
        {
            return _missionData.GetId();
        }

        public bool CanSerializable()
        {
            return true;
        }

        public string OnSave()
        {
            // Fires first so a subclass can settle its state, for example by failing a pending
            // sub-mission, before the flags are captured.
            LeaveSceneCallBack?.Invoke();
            return JsonUtility.ToJson(new InteractableMissionSave()
            {
                _missionId = GetId(),
                _mainMissionIsActive = _missionActive,
                _subMissionIsActive = _subMissionActive
            });
        }

        /// <summary>
        /// Restores only the two flags; unlike Loaded, it does not call ActiveMission.
        /// </summary>
        public void OnLoad(string arg)
        {
            var save = JsonUtility.FromJson(arg,typeof(InteractableMissionSave)) as InteractableMissionSave;
            _missionActive = save._mainMissionIsActive;
            _subMissionActive = save._subMissionIsActive;
        }

        /// <summary>
        /// async void so Bind is not blocked; it yields repeatedly until NPCSystem.Inited, because
        /// ActiveMission overrides look up NPC controllers.
        /// </summary>
        public async void Loaded()
        {

            while (NPCSystem.Inited == false)
            {
                await Task.Yield();
            }
            if (_debugActive)
            {
                _missionActive = true;
            }
            
            if (_missionActive == true)
            {
                ActiveMission();
            }
        }

        #endregion

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        private string GetActorType()
        {
            return "InteractableMission";
        }
    }

    public class InteractableMissionCore
    {
        #region Singleton

        private static InteractableMissionCore _instance;
        public static InteractableMissionCore instance
        {
            get
            {
                // Created on first access; InitInteractableMissionCore runs once at that point.
                if (_instance == null)
                {
                    _instance = new InteractableMissionCore();
                    _instance.InitInteractableMissionCore();
                }
                return _instance;
            }
        }

        #endregion
        /// <summary>
        /// Mission id to mission, rebuilt by OnSceneInit.
        /// </summary>
        Dictionary<string, InteractableMission> _dicIM = new Dictionary<string, InteractableMission>();
        /// <summary>
        /// NPC id to the ids of its missions, in child order under the root.
        /// </summary>
        Dictionary<string, List<string>> _dicIM_NPC = new Dictionary<string, List<string>>();

        void InitInteractableMissionCore()
        {
        }

        public void OnSceneInit()
        {
            // Cleared first, so a scene without the root leaves both lookups empty; only direct
            // children of the root are scanned.
            _dicIM.Clear();
            _dicIM_NPC.Clear();
            GameObject missionRoot = SF.SUtils.FindSceneObject("InteractMissionRoot");
            if (missionRoot == null)
                return;
            Debug.Log("[InteractableMissionCore] Scene Init");
            var traRoot = missionRoot.transform;
            for (int i = 0; i < traRoot.childCount; i++)
            {
                InteractableMission mission = traRoot.GetChild(i).GetComponent<InteractableMission>();
                if (mission == null)
                    continue;

                //dicIM
                string iMissionId = mission._missionData._missionId;
                if (_dicIM.ContainsKey(iMissionId))
                {
                    // A duplicate mission id is logged, and the later mission is left out of both
                    // lookups.
                    Debug.LogError("[InteractableMissionCore] " + iMissionId + " Already Exist in Dictionary");
                }
                else
                {
                    _dicIM.Add(iMissionId, mission);

                    //dicIM_NPC
                    string npcId = mission._missionData._npcId;
                    if (!_dicIM_NPC.ContainsKey(npcId))
                    {
                        _dicIM_NPC.Add(npcId, new List<string>());
                    }
                    _dicIM_NPC[npcId].Add(iMissionId);
                }
            }
        }
        public void ActiveInteractMission(string id)
        {
            var _missionData = GetMission(id);
            // Unknown ids are logged by GetMission and ignored.
            if (!_missionData)
            {
                return;
            }

            _missionData.ActiveMission();
        }
        public void SubMissionSuccess(string id)
        {
            var _missionData = GetMission(id);
            if (!_missionData)
            {
                return;
            }

            _missionData.SubMissionSuccess();
        }

        /// <summary>
        /// 获得对应的mission通过Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        InteractableMission GetMission(string id)
        {
            // Missing ids log an error and yield null, which callers treat as a stop.
            if (!_dicIM.ContainsKey(id))
            {
                Debug.LogError("[InteractableMissionCore] Scene doest contain " + id);
                return null;
            }
            return _dicIM[id];
        }


        //npc系统发起时呼叫
        public void CheckHasInteractMission(string _npcId, NPCController p)
        {
            // Each mission registered for the NPC is offered the controller in order; a missing
            // mission ends the loop for the remaining ones.
            if (!_dicIM_NPC.ContainsKey(_npcId))
            {
                return;
            }
            for (int i = 0; i < _dicIM_NPC[_npcId].Count; i++)
            {
                string mId = _dicIM_NPC[_npcId][i];
                InteractableMission headMission = GetMission(mId);
                if (!headMission)
                {
                    return;
                }

                headMission.TryAnounceNPC(p);
            }
        }
    }
}
