/*
 * Marks a scene spot where an NPC is spawned and set up. On Awake the mark can spawn its NPC at
 * once, but only when the NPC's current scene id matches the current level; either way it snaps
 * itself to the ground after two frames. CreateNPC loads the NPC's template and runtime data and
 * spawns the NPC at the mark. It then hands the NPC the mark's escape point, wander data and quest
 * info, plus whatever helper components sit on the same GameObject. GetNPCWanderData picks the
 * first wander entry whose task conditions and hour window currently hold.
 */
using System;
using System.Collections;
using Undying.Dialogue;
using Undying.Service;
using Undying.Utils;
using UnityEngine;

namespace Undying
{

    /// <summary>
    /// Pairs a quest graph with the task ids watched in it; SceneNPCMark passes its array of these
    /// to normal-AI NPCs as QuestInfos.
    /// </summary>
    [System.Serializable]
    public class NPCQuestInfo
    {
        [Tooltip("Quest 有优先顺序，ID找的是当前等待状态，按顺序确认")]
        public QuestGraph _questGraph;
        public string[] _taskId;
    }

    [System.Serializable]
    public class TaskPassedCondition
    {
        public TaskPassedConditionType conditionType;
        public int Counter;
        public int ChangedValue;
    }

    public class SceneNPCMark : MonoBehaviour
    {
        public bool _createOnAwake;
        public string _npcId;
        public NPCTemplate _npcData;
        
        public NPCQuestInfo[] _questInfo;
        public Transform _secondPos;

        [Header("Exit&EscapePoint")] public Transform exitEnterPoint;
        public Transform escapePoint;
        
        [Header("Patrol")]
        public Transform patrolPointsRoot;
        
        [Header("Raid")] 
        public RaidData[] _raidData;
        /// <summary>
        /// Returns the first raid entry, or null when the array is empty; later entries are not
        /// read here.
        /// </summary>
        public RaidData GetRaidData
        {
            get
            {
                if (_raidData.Length == 0)
                    return null;
                return _raidData[0];
            }
        }
        
        
        /// <summary>
        /// Time-windowed wander entries; they are handed to normal-AI NPCs and scanned in array
        /// order by GetNPCWanderData.
        /// </summary>
        [SerializeField] private NPCSceneSpecialWanderData[] _wanderDatas;

        public NPCSceneSpecialWanderData[] GetWanderData { get { return _wanderDatas; } }
        
        public QuestGraph FDFU_QuestGraph;
        public string FDFU_TaskID;
        
        
        
        public TaskPassedCondition[] _taskPassedCondition;

        private void Awake()
        {
            // Spawns only when NpcWorldManager places the NPC in the scene whose id equals the
            // current level id.
            if (_createOnAwake)
            {
                if (NpcWorldManager.GetNpcCurrentSceneId(_npcId) == LevelService.GetCurrentLevelId())
                {
                    create_npc();
                }
            }

            // The ground snap runs whether or not an NPC was spawned.
            StartCoroutine(ground_init());
        }

        /// <summary>
        /// Waits for the end of two frames, then moves the mark onto the ground with a 0.1 offset,
        /// so the snap comes after Awake and the first frames have run.
        /// </summary>
        private IEnumerator ground_init()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            GameUtils.ModifyTargetOnGround(transform, 0.1f);
        }

        /// <summary>
        /// Set by the first exception that escapes CreateNPC and never cleared here, so every later
        /// call on this mark returns null.
        /// </summary>
        private bool _failed;
        
        /// <summary>
        /// Returns the spawned NPC's controller. It returns null when the mark has failed before,
        /// is inactive or disabled, or the spawn helper returns nothing. Exceptions are rethrown
        /// after _failed is set.
        /// </summary>
        public NPCController CreateNPC()
        {
            if (_failed)
                return null;
            if (!isActiveAndEnabled)
                return null;
            try
            {
                // Replaces the serialized template with the database entry for _npcId, so the
                // inspector value is not what gets spawned here.
                _npcData = SingletonData.NpcTemplateDatabase.GetData(_npcId);
                var rtdData = NPCSystem.instance.GetNPC_RTDData(_npcId);
                var recover = NPCSpawnHelper.CreateNPC(_npcData, rtdData, transform);
                if (recover == null)
                    return null;
                // Later steps assume the spawned object has an NPCController somewhere in its
                // hierarchy.
                var npcController = recover.GetComponentInChildren<NPCController>();
                npcController.EscapePoint = escapePoint;
                if (npcController is NPCControllerNormalAI nCnAi)
                {
                    nCnAi.SetWanderData(GetWanderData);
                    // The mark's own position becomes the NPC's normal wander point.
                    nCnAi.SetNormalWanderPoint(transform.position);
                    nCnAi.SetMark(this);
                    nCnAi.QuestInfos = _questInfo;
                }

                
                // Each block from here on is optional and reads a helper component on this mark's
                // GameObject.
                if (transform.TryGetComponent<HelpDataProvider>(out var helpDataProvider))
                    npcController.HelpData = helpDataProvider.data;
               
                // Each AddNpcInteract adds the IInteractTarget found on its target object as a sub
                // interaction.
                var interacts = GetComponents<AddNpcInteract>();
                if (interacts != null)
                {
                    foreach (var item in interacts)
                    {
                        Interaction.IInteractTarget interact = item.GetInteractTarget().GetComponent<Interaction.IInteractTarget>();
                        npcController.AddSubInteractTarget(interact);
                    }
                }

                var conversations = GetComponents<AddNpcConversationInteract>();
                if (conversations != null)
                {
                    foreach (var conversation in conversations)
                    {
                        conversation.Setup(npcController);
                    }
                }
                if(transform.TryGetComponent<AddForceDetectTarget>(out var addForceDetect))
                {
                    foreach (var item in addForceDetect.Targets)
                    {
                        npcController.AddForceDetectTarget(item);
                    }
                }

                if (transform.TryGetComponent<AddDialogueBubbleBehaviour>(out var bubble) && bubble.Behaviour != null)
                {
                    npcController.AddDialogueBubbleBehaviour(bubble.Behaviour);
                }
                
                // Repeats the earlier child search, so it returns the same first NPCController.
                return recover.GetComponentInChildren<NPCController>();
            }
            catch (Exception)
            {
                // Set before rethrowing, so a mark that broke once stops trying to spawn.
                _failed = true;
                
                throw;
            }
           
        }

        /// <summary>
        /// Spawns with the serialized _npcData rather than a database lookup, then forces the
        /// spawned object onto this mark's position and rotation.
        /// </summary>
        void create_npc()
        {
            var rtdData = NPCSystem.instance.GetNPC_RTDData(_npcId);
            var recover = NPCSpawnHelper.CreateNPC(_npcData, rtdData, transform);
            SLog.Print("trans "+recover.name+"  position = "+transform.position);
            recover.transform.position = transform.position;
            recover.transform.rotation = transform.rotation;
            
        }

        /// <summary>
        /// Returns the first entry, in array order, that passes both condition lists and the hour
        /// window, or null. A non-empty start list needs at least one passed task. A non-empty end
        /// list needs none passed. An empty or null list is skipped. The window is half open: with
        /// availableTime (8, 18), hours 8 to 17 match and 18 does not.
        /// </summary>
        public NPCSceneSpecialWanderData GetNPCWanderData()
        {
            //处理NPCSceneSpecialWanderData数据
            var currentHour = TimeService.GetCurrentHour();
            foreach (var wanderData in GetWanderData)
            {
                if (wanderData.StartTaskConditionId != null && wanderData.StartTaskConditionId.Length > 0)
                {
                    if (wanderData.CheckStartTaskCondition())
                    {
                        if (wanderData.EndTaskConditionId != null && wanderData.EndTaskConditionId.Length > 0)
                        {
                            if (wanderData.CheckEndTaskCondition() && currentHour >= wanderData.availableTime.x && currentHour < wanderData.availableTime.y)
                            {
                                return wanderData;
                            }
                        }
                        else
                        {
                            if (currentHour >= wanderData.availableTime.x && currentHour < wanderData.availableTime.y)
                            {
                                return wanderData;
                            }
                        }
                    }
                }
                else
                {
                    if (wanderData.EndTaskConditionId != null && wanderData.EndTaskConditionId.Length > 0)
                    {
                        if (wanderData.CheckEndTaskCondition() && currentHour >= wanderData.availableTime.x && currentHour < wanderData.availableTime.y)
                        {
                            return wanderData;
                        }
                    }
                    else
                    {
                        if (currentHour >= wanderData.availableTime.x && currentHour < wanderData.availableTime.y)
                        {
                            return wanderData;
                        }
                    }
                }
            }
            
            return null;
        }
    }

    [System.Serializable]
    public class NPCSceneSpecialWanderData
    {
        /// <summary>
        /// x is the first hour the entry applies; y is the first hour it no longer does.
        /// </summary>
        public Vector2 availableTime;
        public Transform targetPos;
        public string targetTimeline;
        public string[] StartTaskConditionId;
        public string[] EndTaskConditionId;
        /// <summary>
        /// True as soon as any listed task has passed; false for an empty list.
        /// </summary>
        public bool CheckStartTaskCondition()
        {
            if (StartTaskConditionId.Length > 0)
            {
                for (int i = 0; i < StartTaskConditionId.Length; i++)
                {
                    if(StorylineService.CheckTaskPassed(StartTaskConditionId[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// False as soon as any listed task has passed; true when none has or the list is empty.
        /// </summary>
        public bool CheckEndTaskCondition()
        {
            if (EndTaskConditionId.Length > 0)
            {
                for (int i = 0; i < EndTaskConditionId.Length; i++)
                {
                    if (StorylineService.CheckTaskPassed(EndTaskConditionId[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }



}
