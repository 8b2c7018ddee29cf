/*
 * Drives a standard NPC by swapping external behavior trees into the shared BehaviorTree _bt
 * according to the AI state, with raid, threat and special-wander logic on top. OnInitialize fills
 * _aiTreeLookUpDic with a tree for each state, where the Wait tree depends on the weapon id. It
 * then enables _bt and applies any AI state requested earlier. ChangeAI later loads the matching
 * tree through LoadBehavior, which seeds initPos and targetPos. Each frame UpdateAIBehavior ticks
 * _bt and runs the raid timer, the lock-on threat check and the wander-data refresh, but only
 * while no dialog is showing and the state machine is in Normal with the NPC alive and not down.
 */
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;

using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Service;
using SF;
using UnityEngine;

namespace Undying
{
    public class NPCControllerNormalAI : NPCController
    {
        #region AI_BehaviorTree
        /// <summary>
        /// Read by position in OnInitialize: element 1 becomes the Alarm tree, 2 Exit, 4 Escape and
        /// 5 Enter.
        /// </summary>
        [SerializeField] private ExternalBehaviorTree[] aiTrees;
        /// <summary>
        /// Becomes the Wait tree when WeaponId is one of the two ranged ids listed in OnInitialize;
        /// any other id gets meleeWeaponAI.
        /// </summary>
        [SerializeField] private ExternalBehaviorTree rangeWeaponAI;
        [SerializeField] private ExternalBehaviorTree meleeWeaponAI;
        /// <summary>
        /// Optional; every use in this class checks it for null first.
        /// </summary>
        [SerializeField] private NPCThreatenController _threatenController;
            /// <summary>
            /// Set through SetWanderData; while it is null, GetNPCWanderData returns null.
            /// </summary>
            private NPCSceneSpecialWanderData[] _wanderDatas;
        #endregion
        /// <summary>
        /// Last state passed to ChangeAI. It is stored even when _bt is null or the lookup is still
        /// empty, so initNPCAIBehaviour can replay it, and it is what GetCurrentAI returns.
        /// </summary>
        private NPCAIStateType _delayChangeAIId;
        /// <summary>
        /// When set, LoadBehavior uses its position as targetPos and GetPatrolRoot reads its
        /// SceneNPCMark.
        /// </summary>
        [HideInInspector] public Transform _2BT_NPCMark;
        /// <summary>
        /// Used as targetPos only while _2BT_NPCMark is null.
        /// </summary>
        [HideInInspector] public Vector3 _2BT_NPCMarkPoint;
        [HideInInspector] public Transform _2BT_EXIT_POINT;
        /// <summary>
        /// Set in Start when the parent object carries a PushableItem that this NPC has taken
        /// control of.
        /// </summary>
        public PushableItem _hasPushableItem;
        #region 搶劫行為
            /// <summary>
            /// Maximum 3D distance to the main player, in world units, at which the raid timer
            /// counts up.
            /// </summary>
            [SerializeField] private float _raidDistance = 4f;
            /// <summary>
            /// Seconds of accumulated time within _raidDistance, while raiding is allowed, before
            /// StartRaid is called.
            /// </summary>
            [SerializeField] private float _raidTime = 3f;
            /// <summary>
            /// _isTryRaid is set by TryRaid. _canRaid mirrors whether the search detector was
            /// Normal on the last check. countTime_raid restarts whenever _canRaid flips or TryRaid
            /// is called.
            /// </summary>
            protected bool _isTryRaid;
            protected bool _canRaid;
            protected float countTime_raid;
            /// <summary>
            /// StartRaid starts a coroutine only while this is null.
            /// </summary>
            private Coroutine coroutine_raid;
        #endregion

        /// <summary>
        /// Wander data chosen on the last update; OnUpdate_SpecialWander compares it by reference
        /// to detect a change.
        /// </summary>
        [System.NonSerialized]
        protected NPCSceneSpecialWanderData _currWanderData;

        protected override bool IsThreaten_Stink
        {
            get
            {
                // True only when a threaten controller exists and it reports the stink threat.
                return _threatenController != null && _threatenController.IsThreaten_Stink;
            }
        }

        public NPCQuestInfo[] QuestInfos {
            get;
            set;
        }

        public override bool IsWandering {
            get {
                // Reflects the tree's live state: true as soon as any active task of _bt is a
                // BHA_Wander.
                foreach (Task task in _bt.GetActiveTasks()) {
                    if (task is BHA_Wander) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// Maps AI states to the external tree that ChangeAI should load. It is filled in
        /// OnInitialize, and an entry may hold null when aiTrees is too short. ChangeAI ignores
        /// states that have no entry.
        /// </summary>
        private Dictionary<NPCAIStateType, ExternalBehaviorTree> _aiTreeLookUpDic = new Dictionary<NPCAIStateType, ExternalBehaviorTree>();

        private void Start () {
            PushableItem _pushItem;
            // If the parent has a PushableItem, the NPC takes control of it and keeps the
            // reference.
            if(this.transform.parent.TryGetComponent<PushableItem>(out _pushItem)) {
                _pushItem.NpcTakeControl();
                _hasPushableItem = _pushItem;
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A switch on a null or empty WeaponId falls to default, so an unarmed NPC also gets
            // the melee Wait tree.
            switch (WeaponId) {
                case "Range_Handgun_T01":
                case "Range_Shotgun_T01":
                    _aiTreeLookUpDic[NPCAIStateType.NPCAI_Wait] = rangeWeaponAI;
                    break;
                default:
                    _aiTreeLookUpDic[NPCAIStateType.NPCAI_Wait] = meleeWeaponAI;
                    break;
            }
            // The length guards store null for trees that are missing. For example, with three
            // trees Alarm and Exit are set, but Escape and Enter are null.
            _aiTreeLookUpDic[NPCAIStateType.NPCAI_Alarm] = aiTrees.Length > 1 ? aiTrees[1] : null;
            _aiTreeLookUpDic[NPCAIStateType.NPCAI_Exit] = aiTrees.Length > 2 ? aiTrees[2] : null;
            _aiTreeLookUpDic[NPCAIStateType.NPCAI_Escape] = aiTrees.Length > 4 ? aiTrees[4] : null;
            _aiTreeLookUpDic[NPCAIStateType.NPCAI_Enter] = aiTrees.Length > 5 ? aiTrees[5] : null;

            // _bt is enabled here only if an external tree is already assigned; otherwise
            // ChangeAI's LoadBehavior enables it.
            if(_bt != null && _bt.ExternalBehavior != null ) {
                _bt.EnableBehavior();
            }
            // Runs after the lookup is filled, so a state requested earlier through ChangeAI can
            // now resolve to a tree.
            this.initNPCAIBehaviour();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            // Tick Behavior Tree
            this.UpdateAIBehavior();
        }

        protected override void UpdateDialogueBubble(float deltaTime) {
            base.UpdateDialogueBubble(deltaTime);
            // Auto-talk runs only when there is no dialogue bubble behaviour.
            if(_dialogueBubbleBehaviour == null) {
                this.UpdateAutoTalk(NpcBlackboard);
            }
        }

        /// <summary>
        /// Starts an ambient talk group when the main player is within NpcTalkDef._talkDistance on
        /// the XZ plane. The group is chosen from this NPC's relationship to its actor and from the
        /// time of day.
        /// </summary>
        private void UpdateAutoTalk(NPC_Blackboard blackboard) {
            if(NpcTalkDef == null) {
                return;
            }

            IMainPlayer _mainPlayer = CharacterService.GetMainPlayer();
            if(_mainPlayer == null) {
                return;
            }

            if(SUtils.GetDistance_XZ(this.transform, _mainPlayer.GetTransform() ) >= NpcTalkDef._talkDistance) {
                return;
            }

            NPCRelationship nPCRelationship = RTD_NPCExtension.GetNPCRelationship(Actor);
            // Priority always comes from the Normal group, even when After_Level or SeeEnemy is
            // requested below.
            int priority = NPCSystemAutoTalk.GetPriority((int)nPCRelationship, NPCTalkGroup.Normal);
            NPCTalkGroup requestGroup = NPCTalkGroup.Normal;
            NPCData_TalkGroup targetTalkGroup = null;
            uint currentTime = TimeService.GetDayTotalSeconds();
            // 12 * 60 * 60 is twelve hours in seconds added to the level's herd-over time. For
            // example, a herd-over time of 3600 gives 46800, and any day time below that requests
            // After_Level instead of Normal.
            uint nightToMorningTime = LevelService.GetLevelHerdOverTime("Level_" + LevelService.GetCurrentLevelId()) + 12 * 60 * 60;
            if (currentTime < nightToMorningTime) {
                requestGroup = NPCTalkGroup.After_Level;
            }
            targetTalkGroup = NpcTalkDef.GetTalkGroup((int)nPCRelationship, requestGroup);

            // Self and Cody talk only while the detector has no target. Mobster talks only while
            // it has one, and uses the SeeEnemy group. Other relationships start no talk here.
            switch(nPCRelationship) {
                case NPCRelationship.Self:
                    // 自己
                    {
                        if(GetDetector.CurrTargetTrans == null) {
                            // 沒有目標
                            blackboard._autoTalk.StartTalk_Group(this.transform, targetTalkGroup, priority);
                        }
                    }
                    break;
                case NPCRelationship.Cody:
                    // 匡迪
                    {
                        if(GetDetector.CurrTargetTrans == null) {
                            blackboard._autoTalk.StartTalk_Group(this.transform, targetTalkGroup, priority);
                        }
                    }
                    break;
                case NPCRelationship.Mobster:
                    // 魔佐者
                    {
                        if(GetDetector.CurrTargetTrans != null) {
                            blackboard._autoTalk.StartTalk_Group(this.transform,
                                NpcTalkDef.GetTalkGroup((int)nPCRelationship, NPCTalkGroup.SeeEnemy), priority);
                        }
                    }
                    break;
            }
        }

        public override void OnEnterDead()
        {
            base.OnEnterDead();
            // Clears threat state before the tree is disabled; each step is skipped when its
            // component is missing.
            if(_threatenController != null) {
                _threatenController.ForceClear();
            }
            if (_bt)
            {
                _bt.DisableBehavior();
            }
        }

        public override Transform GetPatrolRoot () {
            if (!_2BT_NPCMark) {
                return null;
            }
            // Assumes the mark object carries a SceneNPCMark.
            return _2BT_NPCMark.GetComponent<SceneNPCMark>().patrolPointsRoot;
        }

        public InteractableMission InteractableMission {
            get;
            set;
        }

        public void SetInteractableMissionActive(bool value) {
            NpcBlackboard._subInteractMissionActive = value;
        }

        // 斷掉 AI
        public void DisableBT() {
            if(_bt != null) {
                _bt.DisableBehavior();
            }
        }

        #region AI
        public void UpdateAIBehavior () {
            // 停止 AI 控制 - Dialog Show
            if(GameUI.GetShowingDialogCount() > 0) {
                return;
            }
            // The tree is ticked before the detector's SearchUpdate, and the raid, threat and
            // wander steps run after it, so those steps read the detector state from this frame.
            if(_stateMachine.ActiveState.name == "Normal" && Dead == false && IsDown() == false) {
                BehaviorManager.instance.Tick(_bt);
                if (GetSearchDetector != null && GetSearchDetector.enabled) {
                    GetSearchDetector.SearchUpdate(Time.deltaTime);
                }
                OnUpdate_TryRaid();
                OnUpdate_BeingThreat();
                OnUpdate_SpecialWander();

                if (_threatenController != null) {
                    _threatenController.OnUpdate_Threat();
                }
            }
        }

        public void AI_StartToEscape() {
            // Does nothing while _cantMove is set. Otherwise it only sets _npcAIState and loads no
            // tree here.
            if (this._cantMove) {
                return;
            }
            this._npcAIState = NPCAIState.Escape;
        }

        public void AI_StartToExit() {
            Debug.Log("AI_StartToExit");
            // Like AI_StartToEscape, it is blocked by _cantMove and only sets _npcAIState.
            if (this._cantMove) {
                return;
            }
            this._npcAIState = NPCAIState.Exit;
        }

        protected override void OnDetectStateChange(SearchDetectState state)
        {
            base.OnDetectStateChange(state);
            // Only the two active states add behaviour here: an NPC with no weapon id starts
            // escaping when it is searching or has found its target.
            switch (state) {
                case SearchDetectState.Normal:
                    
                    break;
                case SearchDetectState.Passive_Found:
                    
                    break;
                case SearchDetectState.Active_Search:
                    {
                        if (string.IsNullOrEmpty(WeaponId)) {
                            AI_StartToEscape();
                        }
                    }
                    break;
                case SearchDetectState.Active_Found:
                    if (string.IsNullOrEmpty(WeaponId)) {
                        AI_StartToEscape();
                    }
                    break;
            }
        }
        #endregion
        public bool _behaviourFlag_weaponMoveTo {
            get {
                // True while either threatening or trying to raid.
                return _isThreatening || _isTryRaid;
            }
        }

        #region TryRaid
        /// <summary>
        /// Resetting _canRaid lets OnUpdate_TryRaid re-read the detector on its next run. With
        /// start true and the detector Normal, the Raid event fires again at once.
        /// </summary>
        public void TryRaid(bool start) {
            _canRaid = false;
            _isTryRaid = start;
            countTime_raid = 0;
        }

        public void StartRaid() {
            // Repeated calls, such as the per-frame calls from OnUpdate_TryRaid once the timer is
            // full, start at most one coroutine while coroutine_raid is set.
            if (coroutine_raid == null) {
                coroutine_raid = StartCoroutine(IE_Raid());
            }
        }

        /// <summary>
        /// Looks up the scene mark that generated this NPC and runs its raid data. It completes the
        /// configured quest task if one is named and shows the Yarn conversation, with the title
        /// chosen by the main player's member type. It then waits until no dialog is showing.
        /// Without a mark or raid data it ends at once.
        /// </summary>
        private IEnumerator IE_Raid() {
            SceneNPCMark npcMark = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(NpcId).Generator;
            if(npcMark != null) {
                RaidData _raidData = npcMark.GetRaidData;
                if(_raidData != null) {
                    if(string.IsNullOrEmpty(_raidData._passTaskWhenTrigger) == false) {
                        _raidData._questGraph.CompleteTask(_raidData._passTaskWhenTrigger);
                    }
                    var _removeItems = RaidData.GetConsumeList(_raidData).ToArray();
                    string _yarnTitle = CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling ? _raidData._yarnTitle : _raidData._yarnTitle_CodyMain;
                    GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(_raidData._yarnProgram, _yarnTitle);

                    yield return new WaitForSeconds(0.2f);
                    // UpdateAIBehavior also returns while a dialog is showing, so the NPC's tree
                    // and raid timer stay frozen during this conversation.
                    while (GameUI.GetShowingDialogCount() > 0) {
                        yield return null;
                    }

                    TryRaid(false);

                    // Once this flag is set, NPCRaidAreaBehaviour stops passing trigger enter and
                    // exit to TryRaid.
                    NpcBlackboard._raidFlag = true;
                    yield break;
                }
            }
        }
        #endregion

        public NPCSceneSpecialWanderData GetCurrWanderData {
            get {
                return _currWanderData;
            }
        }

        private void initNPCAIBehaviour() {
            // Records the spawn position as the fallback target point, then applies any AI state
            // requested before initialisation.
            this._2BT_NPCMarkPoint = this.transform.position;
            this.ChangeAI(this._delayChangeAIId);
        }

        public NPCAIStateType GetCurrentAI () {
            return _delayChangeAIId;
        }

        /// <summary>
        /// Stores the request before the _bt check, so a call made before _bt exists, or before the
        /// lookup is filled, is replayed later by initNPCAIBehaviour.
        /// </summary>
        public void ChangeAI (NPCAIStateType aiId) {
            this._delayChangeAIId = aiId;
            if (this._bt == null) {
                return;
            }
            // 舊 BT
            if (_aiTreeLookUpDic.TryGetValue(aiId, out ExternalBehaviorTree _aiExtTree)) {
                Debug.Log("ChangeAI: " + aiId);
                LoadBehavior(_aiExtTree);
            }
        }

        public void AI_StartToNormal (bool force = false) {
            // Always sets the Normal AI state; only a forced call on a living NPC also reloads the
            // Wait tree.
            _npcAIState = NPCAIState.Normal;
            if (force && Dead == false) {
                this.ChangeAI(NPCAIStateType.NPCAI_Wait);
            }
        }

        /// <summary>
        /// _canRaid follows whether the search detector is Normal: each flip restarts the timer,
        /// and a flip to true fires the Raid event. For example, with _raidTime 3 the player must
        /// spend 3 accumulated seconds within _raidDistance while the detector stays Normal.
        /// Stepping outside the radius pauses the count but does not reset it.
        /// </summary>
        private void OnUpdate_TryRaid () {
            if (_isTryRaid == false) {
                return;
            }
            bool _raidCondition = GetSearchDetector.GetCurrentDetectState == SearchDetectState.Normal;
            if (_raidCondition != _canRaid) {
                _canRaid = _raidCondition;
                countTime_raid = 0;
                if (_canRaid) {
                    this.TriggerEvent("Raid");
                }
            }
            if (_canRaid && Vector3.Distance(this.transform.position, CharacterService.GetMainPlayer().GetTransform().position) <= this._raidDistance) {
                countTime_raid += Time.deltaTime;
                if (countTime_raid >= _raidTime) {
                    StartRaid();
                }
            }
        }

        private void OnUpdate_BeingThreat() {
            // Players that are not IPlayerControlledMainCharacter are ignored.
            IPlayerControlledMainCharacter player = CharacterService.GetMainPlayer() as IPlayerControlledMainCharacter;
            if(player == null) {
                return;
            }

            // Keeps Normal-type threat detection in step with lock-on: it is switched on when the
            // player locks onto this NPC while aiming, and off once either stops.
            if(_threatenController) {
                if (_threatenController.IsThreaten_LockedOn) {
                    if (_isLockedByPlayer == false || player.Aiming == false) {
                        this.EnableThreatenDetect(false, NPCThreatenType.Normal);
                        return;
                    }
                } else if (_isLockedByPlayer && player.Aiming) {
                    this.EnableThreatenDetect(true, NPCThreatenType.Normal);
                    return;
                }
            }
        }

        private void OnUpdate_SpecialWander() {
            var newData = this.GetNPCWanderData();
            // The reference comparison also catches changes to or from null. On a change, the
            // wander type is refreshed, the timeline stopped and a new move issued.
            if(_currWanderData != newData) {
                _currWanderData = newData;
                // 刷新移動方式
                _enemyAiController.RefreshWanderType();
                // 停止對話
                StopTimeline();
                // 刷新移動目的地
                this.callEnemy("move");
            }
        }

        public void SetWanderData(NPCSceneSpecialWanderData[] data) {
            this._wanderDatas = data;
        }

        public void EnableThreatenDetect(bool enable, NPCThreatenType _type) {
            // Does nothing without a threaten controller; enabling also stops the current timeline
            // first.
            if (this._threatenController) {
                if (enable) {
                    this.StopTimeline();
                    this._threatenController.EnableDetect(_type);
                } else {
                    this._threatenController.DisableDetect(_type);
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose start and end task conditions pass and whose hour window
        /// holds the current hour; an empty or null condition id skips that check. The window
        /// includes its start but not its end, so availableTime (8, 18) matches hours 8 to 17.
        /// </summary>
        public NPCSceneSpecialWanderData GetNPCWanderData() {
            if(_wanderDatas == null) {
                return null;
            }

            uint _time = TimeService.GetCurrentHour();
            foreach(var data in _wanderDatas) {
                // Has start & end conditions
                if(data.StartTaskConditionId != null && data.StartTaskConditionId.Length > 0) {
                    // start
                    if(data.CheckStartTaskCondition()) {
                        // end
                        if(data.EndTaskConditionId != null && data.EndTaskConditionId.Length > 0) {
                            // end
                            if (data.CheckEndTaskCondition()) {
                                // time
                                if(_time >= data.availableTime.x && _time < data.availableTime.y) {
                                    return data;
                                }
                            }
                        } else {
                            // time
                            if (_time >= data.availableTime.x && _time < data.availableTime.y) {
                                return data;
                            }
                        }
                    }
                } else {
                    // end
                    if (data.EndTaskConditionId != null && data.EndTaskConditionId.Length > 0) {
                        // end
                        if (data.CheckEndTaskCondition()) {
                            // time
                            if (_time >= data.availableTime.x && _time < data.availableTime.y) {
                                return data;
                            }
                        }
                    } else {
                        // time
                        if (_time >= data.availableTime.x && _time < data.availableTime.y) {
                            return data;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Disables the tree before swapping it and re-enables it after seeding variables. The new
        /// tree starts with initPos at the current position and targetPos at the mark, or at the
        /// stored fallback point when there is no mark. Variables the tree does not declare are
        /// skipped.
        /// </summary>
        private void LoadBehavior (ExternalBehaviorTree extBT) {
            _bt.DisableBehavior();
            _bt.ExternalBehavior = extBT;
            if (_bt.GetVariable("initPos") != null) {
                _bt.SetVariableValue("initPos", transform.position);
            }
            if (_bt.GetVariable("targetPos") != null) {
                _bt.SetVariableValue("targetPos", (this._2BT_NPCMark != null ? this._2BT_NPCMark.transform.position : this._2BT_NPCMarkPoint));
            }
            _bt.EnableBehavior();
        }

        public void SetMark (SceneNPCMark mark) {
            // Only stores the transform; its position becomes targetPos on the next LoadBehavior.
            _2BT_NPCMark = mark.transform;
        }
    }
}
