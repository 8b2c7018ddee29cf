/*
 * Drives the game's storyline by running a top-level storyline graph and one sub-graph per quest,
 * binding saved quest and task state onto the graph nodes, and ticking behavior trees attached to
 * task nodes. OnLoad builds the graph processors, registers the trigger handler and the
 * StorylineService delegates, and gathers mission tip configs. OnStartRunning then attaches save
 * data to every node, waits for the singleton scene, binds scene behavior trees or creates global
 * ones, and runs one graph step. After that, OnFixedUpdate advances graphs and trees on a cooldown
 * while the game is Running or ModalResult. Mission-tip lists for the UI, trade counting and the
 * Anling choice countdown that ends in game over are handled here too.
 */
using System;
using System.Threading.Tasks;
using BehaviorDesigner.Runtime;
using Cysharp.Threading.Tasks;
using GraphProcessor;
using Sirenix.Serialization;
using UnityAtomsCustom;
using UnityEngine;
using Undying.GameSystem;
using Undying.GameData;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Save;
using Undying.Service;
using Undying.World;
using Debug = UnityEngine.Debug;

namespace Undying.Storyline
{
    [CreateAssetMenu(menuName = "Undying/Systems/StorylineSystem")]
    public class StorylineSystem : GameSystemBase
    {
        /// <summary>
        /// Assigned in OnLoad, so it points at the most recently loaded instance.
        /// </summary>
        public static StorylineSystem Instance;
        
        #region GraphProcessor
        
        /// <summary>
        /// Runs the top-level storyline graph. It is null before OnLoad and after OnUnload, and
        /// UpdateGraphState returns early while it is null.
        /// </summary>
        private GraphProcessor.ProcessGraphProcessor _mainProcessor;

        /// <summary>
        /// Holds one processor per QuestNode whose questGraph is set; nodes with a null questGraph
        /// are logged in OnLoad and get no entry. UpdateGraphState runs only the entries whose
        /// quest is Running.
        /// </summary>
        private System.Collections.Generic.Dictionary<QuestNode, GraphProcessor.ProcessGraphProcessor>
            _questProcessorMap;

        #endregion
        
        #region 运行时绑定

        //绑定的BehaviorTreeNode节点

        private System.Collections.Generic.Dictionary<TaskBaseNode, BehaviorDesigner.Runtime.BehaviorTree>
            _behaviorTreeNodeMap;
        
        /// <summary>
        /// Created in OnLoad from storylineGraph. The stop, reset and state-setting methods below
        /// all go through it.
        /// </summary>
        private Undying.StorylinePublicAPI storylinePublicAPI;

        #endregion

        /// <summary>
        /// Returns the serialized graph asset itself, which is the same graph the processors were
        /// built from.
        /// </summary>
        public StorylineGraph CurrentStorylineGraph
        {
            get => storylineGraph;
        }

        /// <summary>
        /// Source graph whose QuestNodes define the quests, their sub-graphs and their mission tip
        /// configs.
        /// </summary>
        [SerializeField]
        private StorylineGraph storylineGraph;
        
        /// <summary>
        /// When true, the graphs run on every cooldown pass; when false, they run only after
        /// MarkMissionStateChanged has set _missionStateChanged.
        /// </summary>
        [SerializeField]
        private bool updateGraphState;

        /// <summary>
        /// When true, bound behavior trees are ticked on every cooldown pass in addition to the
        /// single tick at the end of OnStartRunning.
        /// </summary>
        [SerializeField]
        private bool updateBehaviorTree;

        /// <summary>
        /// Seconds between two storyline updates.
        /// </summary>
        [SerializeField]
        private float updateInterval = 1f;

        /// <summary>
        /// Passed as increasePercent of the movement buff when Anling chooses Human.
        /// </summary>
        [UnityEngine.SerializeField]
        private float movementSpeedIncrease  = 0.5f;

        /// <summary>
        /// Passed to the attack power buff on the Human choice.
        /// </summary>
        [UnityEngine.SerializeField]
        private float attackPowerIncrease = 0.5f;
        
        /// <summary>
        /// Passed to the damage-taken buff on the Human choice.
        /// </summary>
        [UnityEngine.SerializeField]
        private float damageTakenReduce = 0.5f;
        
        /// <summary>
        /// Event raised by OnTrade once the trade counter reaches 3.
        /// </summary>
        [SerializeField]
        private StringConstant tradeTaskTrigger;

        /// <summary>
        /// Flattened MissionTipConfigs of all quest graphs in node order; after OnLoad,
        /// missionTips[i] wraps _missionTipConfigs[i].
        /// </summary>
        private readonly System.Collections.Generic.List<MissionTipConfig> _missionTipConfigs = new System.Collections.Generic.List<Undying.Storyline.MissionTipConfig>();
        /// <summary>
        /// Scratch list shared by ActiveMissionTips and ActiveMainMissionTips. Each getter clears
        /// it, so a list returned by one getter is overwritten by the next call to either.
        /// </summary>
        private readonly System.Collections.Generic.List<ConfigBasedMissionTip> _activeMissionTips = new System.Collections.Generic.List<Undying.Storyline.ConfigBasedMissionTip>();

        /// <summary>
        /// Day seconds seen at the previous OnUpdatePerSixtyTick, used to detect when the clock
        /// crosses 79200.
        /// </summary>
        private uint _lastUpdateDaySeconds;

        /// <summary>
        /// One tip per config after OnLoad. ClearAllMission replaces it with a one-element array in
        /// the ending prison level.
        /// </summary>
        private ConfigBasedMissionTip[] missionTips;

        public System.Collections.Generic.List<ConfigBasedMissionTip> ActiveMissionTips
        {
            // Rebuilt from scratch on every read. In the ending prison level the tips are first
            // reduced to the single evacuation tip.
            get
            {
                _activeMissionTips.Clear();
                // 结局监狱没active的任务，清掉任务列表
                if (LevelService.GetCurrentLevelId() == LevelIdDefinition.Prison_Ending_01)
                    ClearAllMission();
                // Depends on OnLoad having filled missionTips.
                foreach (ConfigBasedMissionTip item in missionTips)
                {
                    if (item.Active)
                    {
                        _activeMissionTips.Add(item);
                    }
                }

                return _activeMissionTips;
            }
        }
        
        // 用于 任务列表 排序
        private System.Collections.Generic.List<ConfigBasedMissionTip> _sortedActiveMissionTips = new System.Collections.Generic.List<Undying.Storyline.ConfigBasedMissionTip>();
        private System.Collections.Generic.List<ConfigBasedMissionTip> _justFinishedMissionTips = new System.Collections.Generic.List<Undying.Storyline.ConfigBasedMissionTip>();

        /// <summary>
        /// Replaces every tip with one tip built from the config whose title is the
        /// evacuation-point quest term. The array replacement lasts until OnLoad runs again.
        /// </summary>
        private void ClearAllMission()
        {
            missionTips = new ConfigBasedMissionTip[1];
            var config =
                _missionTipConfigs.Find(x =>
                    x.title == TextTerm.QuestTerm_HurryToEvacuationPoint
                    );
            missionTips[0] = new ConfigBasedMissionTip(config,storylinePublicAPI);
        } 

        // 获取排序后的激活任务列表
        public System.Collections.Generic.List<ConfigBasedMissionTip> SortedActiveMissionTips
        {
            // Unlike the other lists, _sortedActiveMissionTips persists between reads. New active
            // tips in unlocked locations are inserted at the front, so newer ones appear first.
            // Example: with an empty list and active tips A then B, i=0 gives [A] and i=1 gives
            // [B, A]. A later read leaves both in place and keeps the user's ordering from
            // TopSortedActiveMissionTips.
            get
            {
                // Just-finished tips are reported per read, so the previous read's results are
                // dropped here.
                _justFinishedMissionTips.Clear();
                LevelService.GetCurrentLevelId();
                // 结局监狱没active的任务，清掉任务列表
                if (LevelService.GetCurrentLevelId() == LevelIdDefinition.Prison_Ending_01)
                    ClearAllMission();

                // Before OnLoad there are no tips, so whatever the sorted list already holds is
                // returned unchanged.
                if (missionTips == null)
                {
                    return _sortedActiveMissionTips;
                }

                for (int i = 0; i < missionTips.Length; i++)
                {
                    if (missionTips[i].Active && GameWorldBase.Instance.hasUnlockedLocations.Contains(missionTips[i].LocationId))
                    {
                        // Duplicates are detected by TitleTerm rather than by reference, so two
                        // configs sharing a title show up as one tip.
                        if (_sortedActiveMissionTips.Find(x => x.TitleTerm == missionTips[i].TitleTerm) == null)
                        {
                            _sortedActiveMissionTips.Insert(0, missionTips[i]);
                        }
                    }
                    
                }
                // 追踪任务注入
                var trackTip = _sortedActiveMissionTips.Find(x => x.Config is TrackTipConfig);
                // The current track is mirrored into the list as a tip backed by TrackTipConfig.
                // TrackTipConfig tips are exempt from both removal filters below, so they stay
                // until the track goes away.
                var track = TrackProgressSystem.CurrentTrack;
                if (track != null)
                {
                    if (trackTip == null)
                    {//插入
                        // No track tip exists yet, so one is built from the track's title and
                        // description with no tasks and no API, and put at the front.
                        var normalTip = new ConfigBasedMissionTip(new TrackTipConfig()
                        {
                            title = track.GetTrackTitle(),
                            des = track.GetTrackDescription(),
                            tasks = Array.Empty<string>()
                        },null);
                        _sortedActiveMissionTips.Insert(0,normalTip);
                    }
                    else if(trackTip.TitleTerm != track.GetTrackTitle())
                    {//切换
                        // The title changed, so a new tip takes the old one's slot and keeps its
                        // position in the ordering.
                        int index = _sortedActiveMissionTips.IndexOf(trackTip);
                        var normalTip = new ConfigBasedMissionTip(new TrackTipConfig()
                        {
                            title = track.GetTrackTitle(),
                            des = track.GetTrackDescription(),
                            tasks = Array.Empty<string>()
                        },null);
                        _sortedActiveMissionTips[index] = normalTip;
                    }
                    else
                    {//title相等，刷新描述
                        // Same title: the config is updated in place, but only when the new
                        // description is non-empty; otherwise the previous text stays.
                        if (!string.IsNullOrEmpty(track.GetTrackDescription()))
                        {
                            int index = _sortedActiveMissionTips.IndexOf(trackTip);
                            _sortedActiveMissionTips[index].Config.title = track.GetTrackTitle();
                            _sortedActiveMissionTips[index].Config.des = track.GetTrackDescription();
                        }
                    }
                }
                else
                {
                    if(trackTip != null)
                    {//移除
                        // With no current track, the track tip is removed, stamped with the track
                        // system's finished flag, and reported as just finished.
                        _sortedActiveMissionTips.Remove(trackTip);
                        var trackConfig = trackTip.Config as TrackTipConfig;
                        if (trackConfig != null)
                        {
                            trackConfig.isFinished = TrackProgressSystem.Instance.IsFinished;
                        }

                        _justFinishedMissionTips.Add(trackTip);
                    }
                }

                // 把已经完成的过滤出来
                for (int i = 0; i < _sortedActiveMissionTips.Count; i++)
                {
                    // Inactive regular tips are reported as just finished before the removal below
                    // drops them.
                    if (!_sortedActiveMissionTips[i].Active && !(_sortedActiveMissionTips[i].Config is TrackTipConfig))
                    {
                        _justFinishedMissionTips.Add(_sortedActiveMissionTips[i]);
                    }
                }
                // This also removes tips whose location is no longer unlocked. Those tips are
                // dropped without being reported in _justFinishedMissionTips unless they are also
                // inactive.
                _sortedActiveMissionTips.RemoveAll(tip => (!tip.Active  || !GameWorldBase.Instance.hasUnlockedLocations.Contains(tip.LocationId)) && !(tip.Config is TrackTipConfig));
                return _sortedActiveMissionTips;
            }
        }

        /// <summary>
        /// Filled only as a side effect of reading SortedActiveMissionTips, so it is only
        /// meaningful right after that read.
        /// </summary>
        public System.Collections.Generic.List<ConfigBasedMissionTip> JustFinishedMissionTips
        {
            get { return _justFinishedMissionTips; }
        }

        /// <summary>
        /// Moves the tip to the front of the persistent sorted list. If the tip was not in the
        /// list, Remove does nothing and the tip is still inserted.
        /// </summary>
        public void TopSortedActiveMissionTips(ConfigBasedMissionTip missionTip)
        {
            _sortedActiveMissionTips.Remove(missionTip);
            _sortedActiveMissionTips.Insert(0, missionTip);
        }

        /// <summary>
        /// Active tips that are main missions or tracked, collected into the same scratch list as
        /// ActiveMissionTips.
        /// </summary>
        public System.Collections.Generic.List<ConfigBasedMissionTip> ActiveMainMissionTips
        {
            get
            {
                _activeMissionTips.Clear();
                foreach (var item in missionTips)
                {
                    if (item.IsMainMission || item.IsTracked)
                    {
                        if (item.Active)
                        {
                            _activeMissionTips.Add(item);
                        }
                    }
                }

                return _activeMissionTips;
            }
        }

        /// <summary>
        /// Set through StorylineService.MarkMissionStateChangedImpl and consumed on the next
        /// cooldown pass of OnFixedUpdate, which also raises MissionStateChanged.
        /// </summary>
        private bool _missionStateChanged;

        /// <summary>
        /// Built in OnLoad from updateInterval and gates the work in OnFixedUpdate.
        /// </summary>
        private Undying.Cooldown _updateCooldown;
        
        private void Awake()
        {
            StorylineSystemHasLoaded = false;
        }

        /// <summary>
        /// Becomes true only at the very end of OnLoad, after processors, delegates and tips exist.
        /// </summary>
        bool StorylineSystemHasLoaded = false;
        /// <summary>
        /// Becomes true once OnStartRunning has attached save data to all nodes. OnTrigger ignores
        /// every trigger before that point.
        /// </summary>
        private bool bound;
        /// <summary>
        /// Builds the processors and tips from storylineGraph. It must run before OnStartRunning,
        /// which relies on the same nodes having processors and on storylinePublicAPI existing.
        /// </summary>
        protected override void OnLoad()
        {
            Instance = this;
            StorylineSystemHasLoaded = false;
            bound = false;

            _questProcessorMap = new System.Collections.Generic.Dictionary<QuestNode, ProcessGraphProcessor>();
            
            _mainProcessor = new ProcessGraphProcessor(storylineGraph);
            foreach (var baseNode in storylineGraph.nodes)
            {
                if (baseNode is QuestNode node)
                {
                    if (node.questGraph != null)
                    {
                        _questProcessorMap.Add(node, new ProcessGraphProcessor(node.questGraph));    
                    }
                    else
                    {
                        Debug.LogError("QuestNode的QuestGraph为空,QuestId:" + node.questId);
                    }
                }
            }
            
            // Routes every event-bus trigger to OnTrigger. It is unregistered in OnUnload.
            SystemManager.GetSystem<EventBus.EventBusSystem>().Register(OnTrigger);

            // From here on, StorylineService calls are answered by the methods in the API Impl
            // region below.
            RegisterServiceImpl();
            storylinePublicAPI = new StorylinePublicAPI(storylineGraph);
            
            EventService.Register(EventDefine.Trade, OnTrade);
            _missionTipConfigs.Clear();
            // Empty task ids are only logged; the config is still added to the list.
            foreach (var baseNode in storylineGraph.nodes)
            {
                if (baseNode is QuestNode node)
                {
                    var questGraph = node.questGraph as Undying.QuestGraph;
                    if (questGraph != null && questGraph.MissionTipConfigs != null)
                    {
                        foreach (var t in questGraph.MissionTipConfigs)
                        {
                            foreach (var taskId in t.tasks)
                            {
                                if (string.IsNullOrEmpty(taskId))
                                {
                                    Debug.LogError("MissionTipConfig配置TaskId为空,questId:" + questGraph.questId);
                                }
                            }
                        }
                        _missionTipConfigs.AddRange(questGraph.MissionTipConfigs);
                    }
                }
            }
            
            
            // The tips are kept parallel to the configs and share storylinePublicAPI for their
            // state lookups.
            missionTips = new ConfigBasedMissionTip[_missionTipConfigs.Count];
            for (int i = 0; i < _missionTipConfigs.Count; i++)
            {
                missionTips[i] = new ConfigBasedMissionTip(_missionTipConfigs[i],storylinePublicAPI);
            }

            _updateCooldown = new Undying.Cooldown(updateInterval);
            StorylineSystemHasLoaded = true;
        }

        private bool CheckStorylineSystemLoaded()
        {
            return StorylineSystemHasLoaded;
        }
        
        
        private void RegisterServiceImpl()
        {
            StorylineService.CheckTaskPassedImpl = CheckTaskDone;
            StorylineService.CheckTaskPassed2Impl = CheckTaskDone2;
            StorylineService.CheckTaskRunningImpl = CheckTaskRunning;
            StorylineService.GetQuestStateImpl = GetQuestState;
            StorylineService.SetQuestStateImpl = SetQuestState;
            StorylineService.GetTaskStateImpl = GetTaskState;
            StorylineService.SetTaskStateImpl = SetTaskState;
            StorylineService.CheckQuestRunningImpl = CheckQuestRunning;
            StorylineService.StopQuestImpl = StopQuest;
            StorylineService.StopTaskImpl = StopTask;
            StorylineService.ResetQuestImpl = ResetQuest;
            StorylineService.ResetTaskImpl = ResetTask;
            StorylineService.MarkMissionStateChangedImpl = MarkMissionStateChanged;
        }

        /// <summary>
        /// Runs as async void, so the waits below do not block the caller and any exception after
        /// the first await is not returned to it.
        /// </summary>
        protected override async void OnStartRunning()
        {
            // 将动态任务数据初始化
            foreach (var baseNode in storylineGraph.nodes)
            {
                if (baseNode is QuestNode node)
                {
                    // Missing quest save data is created and stored in the world save. Every quest
                    // node then holds the same object as the save dictionary, so state changes on
                    // the node are what gets saved.
                    if (!GameWorldBase.Instance.storyline.quests.TryGetValue(node.questId, out var questSaveData))
                    {
                        questSaveData = StorylineInternalAPI.CreateQuestSaveData();
                        GameWorldBase.Instance.storyline.quests.Add(node.questId, questSaveData);
                    }

                    node.runtimeData = questSaveData;

                    // A quest with no sub-graph still gets its runtime data but has no task
                    // bindings.
                    if (node.questGraph == null)
                    {
                        Debug.LogError("QuestGraph为空,QuestId:" + node.questId);
                        continue;
                    }

                    foreach (var questNode in node.questGraph.nodes)
                    {
                        if (questNode is TaskBaseNode taskNode)
                        {
                            // Same create-if-missing rule for each task, keyed by taskId inside
                            // the quest's save data.
                            if (!questSaveData.tasks.TryGetValue(taskNode.taskId, out TaskSaveData taskSaveData))
                            {
                                taskSaveData = StorylineInternalAPI.CreateTaskSaveData();
                                questSaveData.tasks.Add(taskNode.taskId, taskSaveData);
                            }

                            taskNode.SetRuntimeData(taskSaveData);
                        }
                    }
                }
            }

            // Set before the scene wait, so triggers are accepted as soon as the save data is
            // attached, even before the behavior trees exist.
            bound = true;

            // Seeds the baseline so the first OnUpdatePerSixtyTick compares against the current
            // time instead of zero.
            _lastUpdateDaySeconds = TimeService.GetDayTotalSeconds();

            // Polls once per frame until the singleton scene is ready, and gives up silently if
            // play mode stops in the meantime.
            while (!SingletonSceneService.CheckSingletonSceneInitialized())
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                await Task.Yield();
            }
            
            NPCService.SetAllDeathNpcQuestStop();
            // Created only after the scene wait, so until then UpdateBehaviorTrees returns early.
            _behaviorTreeNodeMap = new System.Collections.Generic.Dictionary<TaskBaseNode, BehaviorDesigner.Runtime.BehaviorTree>();

            var globalBehaviorTreeRoot = GetGlobalBehaviorTreeRoot();
            foreach (var baseNode in storylineGraph.nodes)
            {
                if (baseNode is QuestNode node)
                {
                    foreach (var questNode in node.questGraph.nodes)
                    {
                        if (questNode is SceneBehaviorTreeTaskNode sceneBehaviorTreeTaskNode)
                        {
                            // Scene trees already exist in the scene and are only found and
                            // enabled here; global trees are instantiated under the global root.
                            BehaviorDesigner.Runtime.BehaviorTree behaviorTree = FindBehaviorTree(sceneBehaviorTreeTaskNode);
                            if (behaviorTree != null)
                            {
                                behaviorTree.EnableBehavior();
                                
                                _behaviorTreeNodeMap.Add(sceneBehaviorTreeTaskNode, behaviorTree);
                            }
                        }
                        else if (questNode is GlobalBehaviorTreeTaskNode globalBehaviorTreeTaskNode)
                        {
                            var behaviorTree = CreateGlobalBehaviorTree(globalBehaviorTreeRoot.transform, globalBehaviorTreeTaskNode);
                            if (behaviorTree != null)
                            {
                                _behaviorTreeNodeMap.Add(globalBehaviorTreeTaskNode, behaviorTree);
                            }
                        }
                    }
                }
            }
            
            
            // One graph step runs immediately. The first behavior tree tick waits until the game
            // state reaches Running.
            UpdateGraphState();
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState >= GameState.Running);
            UpdateBehaviorTrees();
        }


        /// <summary>
        /// Only the Running and ModalResult states advance the storyline; in any other state the
        /// cooldown is reset and nothing runs.
        /// </summary>
        protected override void OnFixedUpdate()
        {
            GameState state = GameStateService.CurrentGameState;
            if (state != GameState.Running && state != GameState.ModalResult)
            {
                _updateCooldown.Reset();
                return;
            }
            if (!_updateCooldown.OverTime(Time.fixedDeltaTime))
            {
                return;
            }
            // The cooldown restarts before the spawn check, so a pass skipped for an unspawned
            // player still uses up the interval.
            _updateCooldown.EnterCooldown();

            // 因为安灵存档还没创建会报错,先这样
            if(!GameStateService.PlayerSpawned)
                return;

            // The trees tick before the graph step, so they see task states from the previous
            // step.
            if (updateBehaviorTree)
            {
                UpdateBehaviorTrees();
            }

            if (updateGraphState)
            {
                UpdateGraphState();
            }

            // Runs a graph step even if one already ran above, then notifies listeners and clears
            // the flag.
            if (_missionStateChanged)
            {
                UpdateGraphState();
                EventService.Trigger(EventDefine.MissionStateChanged);
                _missionStateChanged = false;
            }
        }

        /// <summary>
        /// 79200 is 22 × 3600. The event fires once when the day-seconds value crosses that mark
        /// between two calls, and not while time is being passed.
        /// </summary>
        protected override void OnUpdatePerSixtyTick()
        {
            uint lastFrame = _lastUpdateDaySeconds;
            _lastUpdateDaySeconds = TimeService.GetDayTotalSeconds();
            if (!TimeService.CheckIsPassingTime() && lastFrame < 79200 && _lastUpdateDaySeconds >= 79200)
            {
                EventService.Trigger(EventDefine.NineOhClock);
            }

            if (!TimeService.CheckIsPassingTime())
            {
                // After the Human choice in story mode, the countdown started in AnlingMakeChoice
                // is checked here.
                if (GameWorldBase.Instance is StoryModeGameWorld world)
                {
                    if (world.hasChosen && world.choiceType == AnlingChoiceType.Human)
                    {
                        var countdownTime = CountdownService.GetCountdownRemainTime("AnlingChoiceHumanCountdown");
                        
                        // Once the countdown is at or below zero, game over is requested on every
                        // call while these conditions still hold.
                        if (countdownTime <= 0)
                        {
                            Debug.Log("倒计时结束");
                            GameOverService.RequestGameOver(new GameOverInfo()
                            {
                                memberType = MemberType.Anling,
                                reason = GameOverReason.Killed,
                                secondReason = GameOverReason.Killed,
                                detail = string.Empty
                            });
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Undoes OnLoad: it drops the processors and bindings, destroys the created global trees
        /// and unregisters the handlers.
        /// </summary>
        protected override void OnUnload()
        {
            EventService.UnRegister(EventDefine.Trade, OnTrade);
            _mainProcessor = null;
            _questProcessorMap?.Clear();
            _questProcessorMap = null;
            _behaviorTreeNodeMap?.Clear();
            _behaviorTreeNodeMap = null;
            
            var globalBehaviorTreeRoot = GetGlobalBehaviorTreeRoot();
            if (globalBehaviorTreeRoot != null)
            {
                // Children are collected first and then destroyed in a separate loop.
                System.Collections.Generic.List<Transform> childsToDestroy = new System.Collections.Generic.List<Transform>();
                for (int i = 0; i < globalBehaviorTreeRoot.transform.childCount; i++)
                {
                    childsToDestroy.Add(globalBehaviorTreeRoot.transform.GetChild(i));
                }
                foreach (var child in childsToDestroy)
                {
                    Destroy(child.gameObject);
                }
            }
            SystemManager.GetSystem<EventBus.EventBusSystem>().Unregister(OnTrigger);
        }

        /// <summary>
        /// Stop and Reset map to the Stopped and None states, set through storylinePublicAPI.
        /// </summary>
        public void StopQuest(string questId)
        {
            storylinePublicAPI.SetQuestState(questId, QuestState.Stopped);
        }

        public void StopTask(string taskId)
        {
            storylinePublicAPI.SetTaskState(taskId, QuestState.Stopped);
        }

        public void ResetQuest(string questId)
        {
            storylinePublicAPI.SetQuestState(questId, QuestState.None);
        }

        public void ResetTask(string taskId)
        {
            storylinePublicAPI.SetTaskState(taskId, QuestState.None);
        }

        /// <summary>
        /// Only sets a flag; the actual graph step and event happen on the next cooldown pass in
        /// OnFixedUpdate.
        /// </summary>
        private void MarkMissionStateChanged()
        {
            _missionStateChanged = true;
        }

        /// <summary>
        /// Runs the main graph first, then every quest sub-graph whose node is Running at that
        /// moment. A quest started by the main graph in this same call has its sub-graph run in the
        /// same step.
        /// </summary>
        private void UpdateGraphState()
        {
            if (_mainProcessor == null)
            {
                return;
            }
            _mainProcessor.Run();
            foreach (var item in _questProcessorMap)
            {
                if (item.Key.State == QuestState.Running)
                {
                    item.Value.Run();
                }
            }
        }

        /// <summary>
        /// Trees are ticked manually through BehaviorManager.Tick rather than left to run on their
        /// own. A tree runs only while both its quest (read from save data) and its task node are
        /// Running.
        /// </summary>
        private void UpdateBehaviorTrees()
        {
            if (_behaviorTreeNodeMap == null)
            {
                return;
            }

            if (BehaviorManager.instance == null)
            {
                return;
            }
            
            foreach (var item in _behaviorTreeNodeMap)
            {
                var node = item.Key;
                var behaviorTree = item.Value;
                
                if (GetQuestState(node.Graph.questId) == QuestState.Running && item.Key.State == QuestState.Running)
                {
                    BehaviorManager.instance.Tick(behaviorTree);
                    // On the first tick after a task starts, TaskStart is sent once, and the flag
                    // is cleared so it is not sent again.
                    if (node._justStart)
                    {
                        node._justStart = false;
                        behaviorTree.SendEvent("TaskStart");
                    }
                    
                                        
                }
            }
        }

        /// <summary>
        /// Clears state on every TaskGraphNode in the main graph and in each non-null quest
        /// sub-graph.
        /// </summary>
        private void Clear()
        {
            foreach (var baseNode in storylineGraph.nodes)
            {
                if (baseNode is TaskGraphNode node)
                {
                    //因为编辑器的运行时动态改状态，调试方便,清理图状态
                    node.Clear();
                    
                    if (node is QuestNode questNode)
                    {
                        if (questNode.questGraph == null)
                        {
                            continue;
                        }

                        foreach (var questBaseNode in questNode.questGraph.nodes)
                        {
                            if (questBaseNode is TaskGraphNode questStorylineBaseNode)
                            {
                                questStorylineBaseNode.Clear();
                            }
                        }
                    }
                }
            }

        }

        #region Events

        /// <summary>
        /// Finishes every Running WaitTriggerTaskNode, inside a Running quest, whose trigger tag
        /// value equals the trigger. Several nodes can finish from one trigger. The args are not
        /// used.
        /// </summary>
        private void OnTrigger(string trigger,params object[] args)
        {
            if (!bound)
            {
                return;
            }

            foreach (var baseNode in storylineGraph.nodes)
            {
                if (baseNode is QuestNode questNode)
                {
                    if (questNode.State == QuestState.Running)
                    {
                        QuestGraphBase questGraph = questNode.questGraph;
                        if (questGraph == null)
                        {
                            Debug.LogError("一个 running QuestGraph 为空");
                            continue;
                        }

                        foreach (var questNodeBaseNode in questGraph.nodes)
                        {
                            if (questNodeBaseNode is WaitTriggerTaskNode waitTriggerTaskNode)
                            {
                                if (waitTriggerTaskNode.State == QuestState.Running)
                                {
                                    if (waitTriggerTaskNode.triggerTag != null && 
                                        waitTriggerTaskNode.triggerTag.Value == trigger)
                                    {
                                        waitTriggerTaskNode.State = QuestState.Finished;
                                    }
                                }
                            }
                        }
                    }
                 
                }
            }
        }
        #endregion

        /// <summary>
        /// Stops each listed task unless it is already Finished. It passes an empty quest id, which
        /// SetTaskState does not use. A Stopped state raises neither KeyInfo event.
        /// </summary>
        public void StopNpcTasks(string[] npcTasks)
        {
            foreach (var taskId in npcTasks)
            {
                // 不停止Finished的任务
                if (storylinePublicAPI.GetTaskState(taskId) != QuestState.Finished)
                {
                    this.SetTaskState(string.Empty, taskId, QuestState.Stopped);
                }
            }
        }

        /// <summary>
        /// A config-based tip is tracked by its first task id, so Tasks must not be empty; any
        /// other tip clears tracking. Listeners are always notified.
        /// </summary>
        public void TrackMission(MissionTip missionTip)
        {
            if (missionTip is ConfigBasedMissionTip configBasedMissionTip)
            {
                GameWorldBase.Instance.storyline.trackedMainId = configBasedMissionTip.Tasks[0];
            }
            else
            {
                GameWorldBase.Instance.storyline.trackedMainId = null;
            }

            EventService.Trigger(EventDefine.MissionStateChanged);
        }
        
        
        #region API Impl

        /// <summary>
        /// Counts Finished as done, and Stopped too when allowStopped is true; None and Running
        /// return false.
        /// </summary>
        private bool CheckTaskDone2(string taskId, bool allowStopped)
        {
            var state = storylinePublicAPI.GetTaskState(taskId);
            if (state == QuestState.Finished)
            {
                return true;
            }

            if (allowStopped && state == QuestState.Stopped)
            {
                return true;
            }

            return false;
        }
        
        private bool CheckTaskDone(string taskId)
        {
            return storylinePublicAPI.GetTaskState(taskId) == QuestState.Finished;
        }

        private bool CheckTaskRunning(string taskId)
        {
            return storylinePublicAPI.GetTaskState(taskId) == QuestState.Running;
        }
        
        /// <summary>
        /// Reads the saved state directly rather than through storylinePublicAPI. It returns None
        /// when there is no world or the quest has no save entry.
        /// </summary>
        private QuestState GetQuestState(string questId)
        {
            if(GameWorldBase.Instance == null)
                return QuestState.None;
            if (GameWorldBase.Instance.storyline.quests
                .TryGetValue(questId, out var questSaveData))
            {
                return (QuestState)questSaveData.state;
            }
    
            return QuestState.None;
        }
        
        private void SetQuestState(string questId, QuestState state)
        {
            storylinePublicAPI.SetQuestState(questId, state);
        }
        
        /// <summary>
        /// Looks up the task inside the given quest's save data; a missing quest or task yields
        /// None.
        /// </summary>
        private QuestState GetTaskState(string questId, string taskId)
        {
            if (GameWorldBase.Instance == null)
                return QuestState.None;
            if (GameWorldBase.Instance.storyline.quests
                    .TryGetValue(questId, out var questSaveData) 
                && questSaveData.tasks.TryGetValue(taskId,out var taskSaveData))
            {
                return (QuestState)taskSaveData.state;
            }
    
            return QuestState.None;
        }
        
        /// <summary>
        /// The questId is ignored and the task is set by id alone. Finished and Running each raise
        /// their KeyInfo event with the task id after the state is set.
        /// </summary>
        private void SetTaskState(string questId, string taskId, QuestState state)
        {
            storylinePublicAPI.SetTaskState( taskId, state);
            
            if (state == QuestState.Finished)
            {
                EventService.Trigger(EventDefine.KeyInfo_CheckTaskEnd,taskId);
            }   
            if (state == QuestState.Running)
            {
                EventService.Trigger(EventDefine.KeyInfo_CheckTaskStart,taskId);
            }
        }

        private bool CheckQuestRunning(string questId)
        {
            return storylinePublicAPI.GetQuestState( questId) == QuestState.Running;
        }

        #endregion

        /// <summary>
        /// Runs one graph update on demand, outside the cooldown.
        /// </summary>
        public void Step()
        {
            UpdateGraphState();
        }

        /// <summary>
        /// Prefers a tree registered under the task id and falls back to the object carrying the
        /// node's behavior tree tag. It returns null when neither yields a BehaviorTree.
        /// </summary>
        private BehaviorDesigner.Runtime.BehaviorTree FindBehaviorTree(SceneBehaviorTreeTaskNode sceneBehaviorTreeTaskNode)
        {
            BehaviorDesigner.Runtime.BehaviorTree behaviorTree = null;
            if (Undying.TaskBehaviorTree.RegisteredTaskBehaviorTree.TryGetValue(sceneBehaviorTreeTaskNode.taskId, out BehaviorDesigner.Runtime.BehaviorTree bt))
            {
                behaviorTree = bt;
            }
            else
            {
                if (sceneBehaviorTreeTaskNode.behaviorTreeTag == null)
                {
                    return null;
                }
                var taggedObject = AtomicTags.FindByTag(sceneBehaviorTreeTaskNode.behaviorTreeTag.Value);
                if (taggedObject == null)
                {
                    return null;
                }

                behaviorTree = taggedObject.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            }
            if (behaviorTree == null)
            {
                return null;
            }
            
            // 把这个node塞到behaviorTree中,enable behaviorTree时调用
            // 将taskNode写入BehaviorTree变量列表，用于可视化编辑读取是的属性
            SharedTaskNode sharedTaskNode = behaviorTree.GetVariable("SelfTaskNode") as SharedTaskNode;
            if (sharedTaskNode == null)
            {
                sharedTaskNode = new SharedTaskNode();
            }
            sharedTaskNode.Value = sceneBehaviorTreeTaskNode;
            
            // 编辑器绑定TaskNode
            var taskNodeReference = behaviorTree.gameObject.GetComponent<TaskNodeReference>();
            if (taskNodeReference == null)
            {
                taskNodeReference = behaviorTree.gameObject.AddComponent<TaskNodeReference>();
            }
            taskNodeReference.taskNode = sceneBehaviorTreeTaskNode;
            
            return behaviorTree;
        }
        
        /// <summary>
        /// Builds a new child object named after the external behavior, attaches a BehaviorTree
        /// running that external behavior, links it to the node and enables it. It returns null
        /// when the external behavior is missing.
        /// </summary>
        private BehaviorDesigner.Runtime.BehaviorTree CreateGlobalBehaviorTree(Transform parent, GlobalBehaviorTreeTaskNode globalBehaviorTreeTaskNode)
        {
            if (globalBehaviorTreeTaskNode.externalBehaviorTree == null)
            {
                Debug.LogError("externalBehaviorTree被销毁了,globalBehaviorTreeTaskNode.TaskId:" + globalBehaviorTreeTaskNode.taskId);
                return null;
            }
            GameObject go = new GameObject(globalBehaviorTreeTaskNode.externalBehaviorTree.name);
            go.transform.SetParent(parent.transform);
            BehaviorDesigner.Runtime.BehaviorTree behaviorTree =
                go.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            behaviorTree.ExternalBehavior = globalBehaviorTreeTaskNode.externalBehaviorTree;

            var taskNodeReference = go.GetComponent<TaskNodeReference>();
            if (taskNodeReference == null)
            {
                taskNodeReference = go.AddComponent<TaskNodeReference>();
            }
            taskNodeReference.taskNode = globalBehaviorTreeTaskNode;
            
            behaviorTree.EnableBehavior();
            return behaviorTree;
        }

        /// <summary>
        /// Found by name each call. OnStartRunning uses it as the parent for created trees, and
        /// OnUnload clears its children.
        /// </summary>
        private static GameObject GetGlobalBehaviorTreeRoot()
        {
            return GameObject.Find("GlobalBehaviorTreeRoot");
        }

        /// <summary>
        /// The first argument is the trading receiver's id. Trades with the first NPC are counted
        /// at most once per day up to 3, and the third one raises tradeTaskTrigger.
        /// </summary>
        private void OnTrade(object[] args)
        {
            string playerID = args[0] as string;
            if (playerID == ItemReceiverIdDefine.NPC_Male_Seth_T3)
            {
                int currentDay = TimeService.GetCurrentDay();
                int tradeTaskCounter = BlackboardService.GetInt(BlackboardVariableDefine.TradeTaskCounter, 0);
                int lastTradeDay = BlackboardService.GetInt(BlackboardVariableDefine.LastTradeDay, 0);

                // Example: counter 2, last trade on day 4, trade on day 5. The counter becomes 3
                // and the last day becomes 5, so the check below matches and the trigger fires. A
                // second trade on day 5 is skipped by the day check, and once the counter is 3 no
                // further trades count.
                if (tradeTaskCounter < 3 && lastTradeDay != currentDay)
                {
                    BlackboardService.SetInt(BlackboardVariableDefine.TradeTaskCounter, tradeTaskCounter + 1);
                    BlackboardService.SetInt(BlackboardVariableDefine.LastTradeDay, currentDay);

                    if (BlackboardService.GetInt(BlackboardVariableDefine.TradeTaskCounter, 0) == 3)
                    {
                        EventService.Trigger(tradeTaskTrigger.Value);
                    }
                }
            }
            else if (playerID == ItemReceiverIdDefine.NPC_Male_Otis)
            {
                EventService.Trigger(EventDefine.TradeWithOtis);
            }
        }

        /// <summary>
        /// Only story-mode worlds record the choice. The choice is stored on the world before its
        /// effects are applied.
        /// </summary>
        public void AnlingMakeChoice(AnlingChoiceType choiceType)
        {
            var world = GameWorldBase.Instance as StoryModeGameWorld;
            if (world == null)
            {
                return;
            }

            world.choiceType = choiceType;
            world.hasChosen = true;
            if (world.choiceType == AnlingChoiceType.Human)
            {
                // All three Human-choice buffs carry source type Cutscene and source "Choice".
                AnlingService.AddBuff(new Undying.IncreaseMovementSpeedBuff()
                {
                    BuffSourceType = BuffSourceType.Cutscene,
                    BuffSource = "Choice",
                    increasePercent = movementSpeedIncrease
                });
                AnlingService.AddBuff(new IncreaseAttackPowerPercentBuff(attackPowerIncrease)
                {
                    BuffSourceType = BuffSourceType.Cutscene,
                    BuffSource = "Choice",
                });
                AnlingService.AddBuff(new ReduceDamageTakenPercentBuff(damageTakenReduce)
                {
                    BuffSourceType = BuffSourceType.Cutscene,
                    BuffSource = "Choice",
                });
                
                // The world is serialized after the buffs are added and the choice is recorded,
                // but before the countdown starts.
                world.savedWorld = LoadSaveSystem.SerializeWorld(world);
                // 60 × 60 × 24 × 5 = 432000. OnUpdatePerSixtyTick reads this countdown by the same
                // name and requests game over when it reaches zero.
                CountdownService.StartCountdown("AnlingChoiceHumanCountdown", 60 * 60 * 24 * 5);
            }
            else
            {
                // Any choice other than Human switches the controlled character to Cody.
                CharacterService.SwitchCharacter(MemberType.Cody);
                GameWorldBase.Instance.anling.state.CurrentValue = 2;
            }
            // Both Anling and Cody are placed in the Anling house level whichever choice was made.
            GameWorldBase.Instance.anling.CurrentLevelId = LevelIdDefinition.AnLing_House_L1;
            GameWorldBase.Instance.cody.CurrentLevelId = LevelIdDefinition.AnLing_House_L1;
        }
    }

    /// <summary>
    /// A serializable pair of a description and a serialized string; nothing in this class reads or
    /// writes it.
    /// </summary>
    [Serializable]
    public class Snapshot
    {
        public string Description;
        public string serilizedData;
    }
}
