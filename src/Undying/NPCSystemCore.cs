/*
 * Keeps one runtime proxy per saved NPC record, plus a per-scene context holding one scene proxy
 * per NPC placement mark, and reconciles the two on every update. Each update first recomputes the
 * saved state of each alive-and-active NPC from time and behaviour data, then spawns, withdraws,
 * cancels exits for or turns into zombie enemies the scene NPCs according to that state.
 * InitGlobalNPC builds the proxies asynchronously once the save has loaded; InitSceneContext must
 * run before InitSceneNPC, which reads the marks under the scene object "NPCMarks" and runs the
 * first update with the scene-init flag. Down, death, hurt, hit and danger events routed through
 * HandleNPCEvents change saved state, stop quests and fire controller events.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SF;
using UnityEngine;
using UnityEngine.AI;
using Undying.Service;
using Undying.Storyline;
using Undying.World;
using Undying.Utils;

namespace Undying
{
public class NPCSystemCore
{
    const bool DEBUG_FLAG_1 = false;
    const bool DEBUG_FLAG_2 = false;
    const string TAG = "NPCSystemCore";

    /// <summary>
    /// Both collections hold the same proxies: the list gives ordered iteration for updates, the
    /// dictionary gives lookup by npc id. func_init_proxy adds to both only when the id is not yet
    /// in the dictionary, so neither holds duplicates.
    /// </summary>
    List<NPCSystemProxy>                       _proxies      = new List<NPCSystemProxy>();
    Dictionary<string, NPCSystemProxy>         _dictProxies  = new Dictionary<string, NPCSystemProxy>();
    /// <summary>
    /// Null until InitSceneContext runs; the update and the controller lookup both check for null
    /// before using it.
    /// </summary>
    NPCSystemSceneContext                      _currContext;
    
    /// <summary>
    /// Set true at the very start of func_init_proxy, before the save has loaded, so Inited does
    /// not by itself mean the proxies exist yet.
    /// </summary>
    bool _initFlag = false;
    public bool Inited => _initFlag;
    
    /// <summary>
    /// A new context starts with empty scene proxies, exit points and escape points, so whatever
    /// the previous scene cached is dropped here.
    /// </summary>
    public void InitSceneContext()
    {
        _currContext = new NPCSystemSceneContext();
        _currContext._core = this;
    }
    bool test;
    bool test2;
    bool test3;
    bool test4;

    /// <summary>
    /// Only the flag is cleared; the proxy list and dictionary keep their contents until the next
    /// func_init_proxy.
    /// </summary>
    void _clearNPCSystem()
    {
        _initFlag = false;
    }

    //场景有关
    public void ResetNPCSystemCore() => _clearNPCSystem();
    /// <summary>
    /// Reads the current day and total game seconds from TimeService; within this class only
    /// InitSceneNPC passes initSceneFlag as true.
    /// </summary>
    public void UpdateNPCSystemCore(bool initSceneFlag = false) => _updateNPCSystemCore(TimeService.GetCurrentDay(),TimeService.GetGameTotalSeconds(), initSceneFlag);
    /// <summary>
    /// Because the flag is cleared just before it is tested, every call rebuilds the proxies.
    /// func_init_proxy is async void, so this returns as soon as it first waits for the save,
    /// before any proxy exists.
    /// </summary>
    public void InitGlobalNPC()
    {
        test4 = false;
        _initFlag = false;
        //初始化全局NPC系统
        if (!_initFlag)
        {
            func_init_proxy();
        }
    }

    

    /// <summary>
    /// Needs InitSceneContext first, since _currContext is used without a null check. Marks become
    /// scene proxies, then exit and escape points are gathered, and the update with the init flag
    /// spawns settled NPCs at their marks and removes active or virus NPCs at once instead of
    /// walking them out.
    /// </summary>
    public void InitSceneNPC()
    {
        //初始化场景脚本
        _currContext.func_init_scene_proxy(); //场景拿到所有NPC生成脚本
        _currContext.func_init_exit_points();
        _currContext.func_init_escape_points();
        InteractableMissionCore.instance.OnSceneInit();
        UpdateNPCSystemCore(true);
        test4 = true;
    }
    public NPCController GetNPCController(string npcId)
    {
        return _get_npc_controller(npcId);
    }
    
    /// <summary>
    /// Returns null for an unknown id, which includes every id while func_init_proxy is still
    /// waiting for the save.
    /// </summary>
    public NPCSystemProxy GetNPCSystemProxy(string npcId)
    {
        if (!_dictProxies.ContainsKey(npcId))
            return null;

        return _dictProxies[npcId];
    }

    /// <summary>
    /// Appends a starting record for every template whose id is missing from the saved table, so
    /// NPCs added after a save was made still get proxies. Each template is checked by a linear
    /// scan of the table; for example, templates A, B and C against a table holding only A append
    /// records for B and C, in template order.
    /// </summary>
    void NpcSaveCheck()
    {
        RTD_NPCTable table = GameWorldBase.Instance.npcTable;
        //先存后面新加的NPC
        List<NPCActor> npcActorsToAdd = new List<NPCActor>();
        List<NPCTemplate> allNpc = new List<NPCTemplate>(SingletonData.NpcTemplateDatabase.GetAllData());
        foreach (var npcTemplate in allNpc)
        {
            bool alreadyInTable = false;
            foreach (var npcActor in table.npsList)
            {
                if (npcTemplate._npcId == npcActor.NpcId)
                {
                    alreadyInTable = true;
                    break;
                }
            }

            if (!alreadyInTable)
            {
                npcActorsToAdd.Add(npcTemplate.GetNpcInitSave());
            }
        }
        
        foreach (var npcActor in npcActorsToAdd)
        {
            // A JsonUtility round trip builds a new NPCActor from the serialized fields, so the
            // table does not hold the object returned by GetNpcInitSave.
            NPCActor newNpcActor = JsonUtility.FromJson<NPCActor>(JsonUtility.ToJson(npcActor));
            GameWorldBase.Instance.npcTable.npsList.Add(newNpcActor);
            Debug.Log("Add New Npc To Save:" + npcActor.characteristics.npcId);
        }
    }

    public void HandleNPCEvents(NPCEvents ev,string npcId,NPCSystem.NPCEventParams p = null)
    {
        func_handle_event(ev, npcId, p);
    }
    
    public NPCSystemSceneContext GetCurrentNPCSystemSceneContext()
    {
        return _currContext;
    }
    
    public List<NPCSystemProxy> GetProxies()
    {
        return _proxies;
    }

    /// <summary>
    /// Order matters: wait for the save, add missing records, then build proxies from the full
    /// table. For a table [A, B, A] the second A is logged and skipped, so A's proxy wraps the
    /// first record; the skipped record stays in the table without a proxy.
    /// </summary>
    async void func_init_proxy()
    {
        _initFlag = true;
        _proxies.Clear();
        _dictProxies.Clear();
        
        // Gives control back and checks again until SaveService reports the save loaded; npcTable
        // is only read after that.
        while(!SaveService.SaveLoaded)
        {
            await Task.Yield();
        }
        
        RTD_NPCTable table = GameWorldBase.Instance.npcTable;
        
        NpcSaveCheck();
        
        for (int i = 0; i < table.npsList.Count; i++)
        {
            // The proxy is created, and a None state promoted to Active, before the duplicate
            // check, so a skipped duplicate record is still changed.
            var proxy = func_create_system_proxy(table.npsList[i]);
            if (_dictProxies.ContainsKey(proxy.NpcId))
            {
                SLog.Error(TAG,"重复的npcId " +proxy.NpcId);
                continue;
            }

            _dictProxies.Add(proxy.NpcId, proxy);
            _proxies.Add(proxy);
        }
    }

    /// <summary>
    /// Wraps a saved record and links it back to this core so the proxy can raise events through
    /// HandleNPCEvents. A record still in state None starts out Active.
    /// </summary>
    NPCSystemProxy func_create_system_proxy(NPCActor npc)
    {
        NPCSystemProxy proxy= new NPCSystemProxy();
        NPCActor      save  = npc;
        proxy._npcSave = save;
        proxy._core = this;

        if (proxy._npcSave._npcState == NPCState.None)
        {
            proxy._npcSave._npcState = NPCState.Active;
        }
        
        return proxy;
    }

    /// <summary>
    /// System proxies are updated before the scene context, so the scene reconciliation in
    /// func_update_scene_proxy reads the states computed in this same call.
    /// </summary>
    void _updateNPCSystemCore(int day,uint gameTotalSeconds,bool initSceneFlag = false)
    {
        for (int i = 0; i < _proxies.Count; i++)
        {
            var proxy = _proxies[i];
            func_update_system_proxy(proxy,day,gameTotalSeconds);
        }
        
        if(_currContext != null)
            _currContext.func_update_scene_proxy(initSceneFlag);
    }

    void func_update_system_proxy(NPCSystemProxy proxy,int day,uint gameTotalSeconds)
    {
        // Records that are not alive and active keep their current state; UpdateProxy is not run
        // for them.
        if (proxy._npcSave.State_IsAliveAndActive)
            proxy.UpdateProxy(day,gameTotalSeconds);
    }
    
    /// <summary>
    /// Null when there is no scene context, no scene proxy for the id, or the scene proxy has not
    /// created its controller.
    /// </summary>
    NPCController _get_npc_controller(string npcId)
    {
        if (_currContext == null)
            return null;

        NPCSceneProxy sceneProxy            = _currContext.GetNPCSceneProxy(npcId);
        if (sceneProxy == null)
            return null;
        return sceneProxy._controller;
    }

    /// <summary>
    /// Controllers here are fetched through NPCSystem.instance rather than directly from this core.
    /// Unknown npc ids are ignored by each branch that needs a system proxy.
    /// </summary>
    void func_handle_event(NPCEvents ev,string npcId,NPCSystem.NPCEventParams p)
    {
        switch (ev)
        {
            // Only the scene controller is told to go down; the saved state is not changed in this
            // branch.
            case NPCEvents.NPC_Down:
            {
                Debug.Log("NPC濒死了！！！！！！！！！");
                var controller = NPCSystem.instance.GetNPCController(npcId);
                if (controller != null)
                {
                    controller.Down();
                }
                break;
            }
            // Outcome by case: no controller gives Death; a controller whose _killByZombieFlag is
            // set gives TurnZombie when BecomeZombieAfterDeath holds and Death otherwise; any
            // other controller gives Death and also fires BeHurt on it.
            case NPCEvents.NPC_Death:
            {
                var sysProxy = GetNPCSystemProxy(npcId);
                if(sysProxy == null)
                    break;
                
                var controller = NPCSystem.instance.GetNPCController(npcId);
                
                if (controller == null)
                {
                    sysProxy.Death();
                }
                else
                {
                    if (controller._killByZombieFlag)
                    {
                        if (!controller.BecomeZombieAfterDeath)
                        {
                            sysProxy.Death();
                        }
                        else
                        {
                            //被主角杀死的NPC会变成僵尸
                            sysProxy.TurnZombie();
                        }
                    }
                    else
                    {
                        //被除主角杀死的NPC会真的死了
                        sysProxy.Death();
                        OnNpcHurt(controller);
                    }
                }
                break;
            }
            // The friendship is set to Enemy before the controller check, so it changes even when
            // the NPC is not in the current scene.
            case NPCEvents.NPC_Hurt:
            {
                var sysProxy = GetNPCSystemProxy(npcId);
                if (sysProxy == null)
                    break;
                NPCService.SetNpcFriendshipToLv(npcId, NpcRelationshipV2.Enemy, true);

                var controller = NPCSystem.instance.GetNPCController(npcId);
                if (controller == null)
                    break;
                
                OnNpcHurt(controller);

                // Every NPC named in the friendship link that is present in this scene gets
                // LinkFriendBeAtk; linked NPCs not found here are skipped by the null-conditional
                // call.
                var link = controller.FriendshipLink;
                if (link != null)
                {
                    for (int i = 0; i < link.linkedNPCs.Length; i++)
                    {
                        string linked = link.linkedNPCs[i];
                        var sceneNpc = NPCSystem.instance.GetNPCSystemSceneContext().FindNpc(linked);
                        sceneNpc?.TriggerEvent("LinkFriendBeAtk");
                    }
                }
                break;
            }
            // Only fires BeHurt on the controller; saved state and friendship are left alone.
            case NPCEvents.NPC_HitByOthers:
            {
                var controller = NPCSystem.instance.GetNPCController(npcId);
                if (controller != null)
                    OnNpcHurt(controller);
            }
                break;
            // Fires BeThreated only when the NPC has a controller in the current scene.
            case NPCEvents.NPC_Danger:
            {
                var cont = NPCSystem.instance.GetNPCSystemSceneContext().FindNpc(npcId);
                if(cont == null)
                    break;
                
                cont.TriggerEvent("BeThreated");
                break;
            }
        }
    }

    private void OnNpcHurt(NPCController npc)
    {
        npc.TriggerEvent("BeHurt");
    }

    /// <summary>
    /// 运行时代理
    /// NPC，不仅仅是一个ai对象了，而变成多方面实体了
    /// </summary>
    public class NPCSystemProxy
    {
        /// <summary>
        /// Back-reference used by UpdateProxy to route the death event through HandleNPCEvents.
        /// </summary>
        public NPCSystemCore _core;
        public NPCActor      _npcSave;

        //负责NPC数据层
        public string NpcId => _npcSave.NpcId;

        /// <summary>
        /// Nothing changes during a level sequence. Checks run in order: the enemy death or escape
        /// check, then the herd level, then always-stay, lost time and rest time, and the first one
        /// that decides the state returns. Without a template the result is Settled.
        /// </summary>
        public void UpdateProxy(int day, uint gameTotalSeconds)
        {
            if(GameStateService.CurrentGameState == GameState.InLevelSequence)
                return;
            
            var controller = NPCSystem.instance.GetNPCController(NpcId);
            //怪物死亡
            if (controller && controller.EnemyParent)
            {
                var hp = controller.Hp;
                var hpRate = controller.EnemyParent.HpRate;
                // The death event fires only when hp is zero or below and the enemy also reports
                // dead; hp at or below zero without IsDead triggers neither branch. With hp above
                // zero the escape check runs, for example EscapePercentage 0.3 and HpRate 0.25
                // start the escape, and the state is then still recomputed below.
                if (hp <= 0 && controller.EnemyParent.IsDead)
                {
                    _core.HandleNPCEvents(NPCEvents.NPC_Death, NpcId, new NPCSystem.NPCEventParams());
                    return;
                }
                else if (hp > 0 || controller.EnemyParent.IsDead)
                {
                    if (hpRate <= controller.EscapePercentage)
                    {
                        if (controller is NPCControllerNormalAI ai)
                            ai.AI_StartToEscape();
                    }
                }
                
            }
            
            // A herd in the current level overrides every schedule and sets Virus, which the scene
            // update treats like Active and sends the NPC out.
            if (ZombieService.CheckCurrentLevelHaveHerd())
            {
                _npcSave._npcState = NPCState.Virus;
                return;
            }

            bool needSleep = false;
            if (SingletonData.NpcTemplateDatabase.TryGetData(NpcId, out var npcTemplate))
            {
                var behaviorData = npcTemplate._npcBehavior;
                if (behaviorData._alwaysStay)
                {
                    _npcSave._npcState = NPCState.Settled;
                    return;
                }
                if (NPCData_BehaviorService.CheckLostTime(day, behaviorData))
                {
                    _npcSave._npcState = NPCState.Active;
                    return;
                }
                needSleep = NPCData_BehaviorService.CheckRestTime(day,gameTotalSeconds, behaviorData);
            }
            // Settled keeps the NPC in or brings it into the scene; Virus, chosen during rest
            // time, makes the scene update remove it.
            _npcSave._npcState = needSleep ? NPCState.Virus : NPCState.Settled;
        }

        /// <summary>
        /// Repeated calls do nothing after the first, so the NPC's quests are stopped only once.
        /// </summary>
        public void Death()
        {
            if (_npcSave._npcState != NPCState.Death)
            {
                _npcSave._npcState = NPCState.Death;
                StopNPCQuest();
            }
        }
        
        /// <summary>
        /// Any state other than Death, including Zombie, can become Down; the NPC_Down event is
        /// raised through NPCSystem.instance after the state is set.
        /// </summary>
        private void Down()
        {
            if (_npcSave._npcState != NPCState.Death)
            {
                _npcSave._npcState = NPCState.Down;
                NPCSystem.instance.CallNPCEvent(NPCEvents.NPC_Down,NpcId);
            }
        }
        
        /// <summary>
        /// Like Death, it stops the NPC's quests, but it leaves a dead NPC dead.
        /// </summary>
        public void TurnZombie()
        {
            if (_npcSave._npcState != NPCState.Death)
            {
                _npcSave._npcState = NPCState.Zombie;
                StopNPCQuest();
            }
        }

        /// <summary>
        /// Death and Down go through their methods so quests stop or the down event fires; any
        /// other target is written directly, so for example ChangeState(Active) on a dead NPC makes
        /// its record Active again.
        /// </summary>
        public void ChangeState(NPCState targetState)
        {
            if (targetState == NPCState.Death)
            {
                Death();
                return;
            }

            if (targetState == NPCState.Down)
            {
                Down();
                return;
            }
            
            _npcSave._npcState = targetState;
        }

        //关掉Npc相关任务
        public void StopNPCQuest()
        {
            //死亡或丧尸化需要检查任务,并且尝试关闭所有相关连任务
            if (GameDataSystem.Instance.NPCQuestData.Dict.TryGetValue(NpcId, out var npcData))
            {
                // Without an entry for this NPC in the quest data, no tasks are stopped.
                string[] taskIds = npcData.taskIds;
                StorylineSystem.Instance.StopNpcTasks(taskIds);
            }
        }
    }

    /// <summary>
    /// 这种上下文是为了保证场景NPC有一个状态保存缓存
    /// 可以不storage一直保存在问题脚本里面，换场景时才会被销毁这里面缓存的东西
    /// </summary>
    public class NPCSystemSceneContext
    {
        const string TAG = "NPCSystemSceneContext";
        
        public    NPCSystemCore              _core;

        /// <summary>
        /// One scene proxy per NPC mark plus any added through AddSceneProxy; ids are not
        /// deduplicated, so lookups by id return the first match. _temp_proxies is a reused buffer
        /// for ReadOnlyProxies.
        /// </summary>
        List<NPCSceneProxy> _proxies = new List<NPCSceneProxy>();
        List<NPCSceneProxy> _temp_proxies = new List<NPCSceneProxy>();
        
        public List<SceneNPCExitPoint> _exitPoints = new List<SceneNPCExitPoint>();
        public List<Transform> _escapePoints = new List<Transform>();

        private GameObject _npcMarksGO = null;
        /// <summary>
        /// Only a found object is cached; while the scene has no "NPCMarks", each access searches
        /// again.
        /// </summary>
        private GameObject npcMarksGO
        {
            get
            {
                //获取NPCMarks对象，不进行重复获取
                if (_npcMarksGO == null)
                {
                    _npcMarksGO = SF.SUtils.FindSceneObject("NPCMarks");
                }
                return _npcMarksGO;
            }
        }

        /// <summary>
        /// Returns the same buffer on every call, rebuilt each time in reverse order with only
        /// proxies whose controller is not null, so a list kept from an earlier call is overwritten
        /// by the next one.
        /// </summary>
        public List<NPCSceneProxy> ReadOnlyProxies
        {
            get
            {
                _temp_proxies.Clear();
                for (int i = _proxies.Count - 1; i >= 0; i--)
                {
                    var proxy = _proxies[i];
                    if(proxy._controller != null)
                        _temp_proxies.Add(proxy);
                }
                return _temp_proxies;
            }
        }

        public NPCSceneProxy GetNPCSceneProxy(string npcId)
        {
            NPCSceneProxy result = null;
            for (int i = 0; i < _proxies.Count; i++)
            {
                var proxy = _proxies[i];
                if (proxy.npcId == npcId)
                {
                    result = proxy;
                    break;
                }
            }

            //对应npcId的代理不存在才会返回null
            return result;
        }

        /// <summary>
        /// Returns the first proxy whose template tag value equals the tag; proxies without a
        /// template are skipped, and each proxy costs one database lookup.
        /// </summary>
        public NPCSceneProxy GetNPCSceneProxyByTag(string tag)
        {
            NPCSceneProxy result = null;
            for (int i = 0; i < _proxies.Count; i++)
            {
                var proxy = _proxies[i];
                var template = SingletonData.NpcTemplateDatabase.GetData(proxy.npcId);
                if (template == null || template._npcTag.Value != tag)
                {
                    continue;
                }
                result = proxy;
                break;
            }

            return result;
        }
        
        public NPCController FindNpc(string npcId)
        {
            NPCSceneProxy proxy = GetNPCSceneProxy(npcId);
            if(proxy == null)
                return null;
            return proxy._controller;
        }

        //NPC推出管理
        public SceneNPCExitPoint GetRandomPoint()
        {
            if (_exitPoints.Count <= 0)
                return null;
            int randomResult = GameUtils.RandomRange(0, _exitPoints.Count);
            return _exitPoints[randomResult];

        }
        public SceneNPCExitPoint GetExitPoint(string id)
        {
            SceneNPCExitPoint result = null;
            for (int i = 0; i < _exitPoints.Count; i++)
            {
                var proxy = _exitPoints[i];
                if (proxy.pointId == id)
                {
                    result = proxy;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Only direct children of "NPCMarks" that carry a SceneNPCExitPoint are kept; without
        /// "NPCMarks" the list is left untouched.
        /// </summary>
        public void func_init_exit_points()
        {
            if (npcMarksGO == null)
                return;

            var marks = npcMarksGO.transform;
            _exitPoints.Clear();
            for (int i = 0; i < marks.childCount; i++)
            {
                var mark = marks.GetChild(i).GetComponent<SceneNPCExitPoint>();
                if (mark != null)
                {
                    _exitPoints.Add(mark);
                }
            }
        }
        public Transform GetRandomEscapePoint()
        {
            if (_escapePoints.Count <= 0)
                return null;
            int randomResult = GameUtils.RandomRange(0, _escapePoints.Count);
            return _escapePoints[randomResult];
        }
        /// <summary>
        /// Escape points are matched by GameObject name; null when no child has that name.
        /// </summary>
        public Transform GetEscapePoint(string id)
        {
            Transform result = null;
            for (int i = 0; i < _escapePoints.Count; i++)
            {
                var proxy = _escapePoints[i];
                if (proxy.name == id)
                {
                    result = proxy;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Every child of the "escape_points" object under "NPCMarks" is taken, with no component
        /// filter; when that object is missing the error is logged and the list stays empty.
        /// </summary>
        public void func_init_escape_points()
        {
            if (npcMarksGO == null)
                return;

            var marks = npcMarksGO.transform;
            _escapePoints.Clear();
            var escapePoints = marks.Find("escape_points");
            if (escapePoints == null)
            {
                SLog.Error(TAG, "nor found GameObject : escape_points");
                return;
            }

            for (int i = 0; i < escapePoints.childCount; i++)
            {
                var mark = escapePoints.GetChild(i);
                _escapePoints.Add(mark);
            }
        }

        /// <summary>
        /// The proxy list is not cleared first, so running this twice on one context adds a second
        /// proxy per mark. When the record asks for its special position, the mark itself is moved
        /// to its second position, so later spawns at the mark use that place.
        /// </summary>
        public void func_init_scene_proxy()
        {
            if (npcMarksGO == null)
                return;

            var marks = npcMarksGO.transform;
            
            for (int i = 0; i < marks.childCount; i++)
            {
                SceneNPCMark mark = marks.GetChild(i).GetComponent<SceneNPCMark>();
                if (mark != null)
                {
                    //为场景上所有NPC创建上下文图
                    var sceneProxy = new NPCSceneProxy(NPCSystem.instance.GetNPC_RTDData(mark._npcId)).
                        WithGenerateSource(mark);
                    if (sceneProxy.RTD._useSpePos)
                    {
                        mark.transform.position = mark._secondPos.transform.position;
                        mark.transform.eulerAngles = mark._secondPos.transform.eulerAngles;
                    }
                    AddSceneProxy(sceneProxy);
                }
            }
        }

        public void AddSceneProxy(NPCSceneProxy sceneProxy)
        {
            _proxies.Add(sceneProxy);
        }
        
        /// <summary>
        /// Scene proxies with no system proxy are skipped. Per state: Down is left alone; Settled
        /// spawns the NPC if absent (at the mark on scene init, walking in otherwise) or turns an
        /// exit in progress back into waiting; Active and Virus remove the NPC, at once on scene
        /// init or when it exits in a flash, otherwise by walking it out; Zombie spawns a zombie
        /// enemy at the mark only on scene init. States with no case, such as Death, change
        /// nothing.
        /// </summary>
        public void func_update_scene_proxy(bool initSceneFlag)
        {
            for (int i = 0; i < _proxies.Count; i++)
            {
                var proxy  = _proxies[i];
                //场景代理用NPCId去找NPC代理
                var npcId  = proxy.npcId;
                
                var sysProxy = _core.GetNPCSystemProxy(npcId);
                if (sysProxy != null)
                {
                    switch (sysProxy._npcSave._npcState)
                    {
                        case NPCState.Down:
                            continue;
                        case NPCState.Settled:
                            if (initSceneFlag)
                            {
                                // On scene init the escape check goes through NPCService; on later
                                // updates the record's own _escapeFlag, set by ExitScene, keeps
                                // the NPC from respawning.
                                if (NPCService.CheckNpcIsEscaping(sysProxy.NpcId))
                                    continue;
                                
                                if (proxy._controller == null)
                                {
                                    CreateNpc(true, proxy, sysProxy);
                                }
                            }
                            else 
                            {
                                if (sysProxy._npcSave._escapeFlag)
                                    continue;
                                
                                if (proxy._controller == null)
                                {
                                    CreateNpc(false, proxy, sysProxy);
                                }
                                else
                                {
                                    if (proxy._controller is NPCControllerNormalAI controller && controller.GetCurrentAI() == NPCAIStateType.NPCAI_Exit)
                                    {
                                        controller.ChangeAI(NPCAIStateType.NPCAI_Wait);
                                    }
                                }
                            }
                            break;
                        case NPCState.Active:
                        case NPCState.Virus:
                            if (proxy._controller != null)
                            {
                                if (initSceneFlag)
                                {
                                    proxy.ExitScene(false);
                                }
                                else
                                {
                                    if (proxy._controller.DailyBehavior._flashExit)
                                    {
                                        proxy.ExitScene(false);
                                    }
                                    else
                                    {
                                        if (proxy._controller is NPCControllerNormalAI NpcAi)
                                            NpcAi.AI_StartToExit();
                                    }
                                }
                            }
                            break;
                        case NPCState.Zombie:
                            if(initSceneFlag && proxy.Generator != null)
                            {
                                //这是个僵尸NPC，在场景初始化时生成特别的僵尸
                                NPCTemplate template  = SingletonData.NpcTemplateDatabase.GetData(proxy.npcId);
                                var pos = proxy.Generator.transform.position;
                                // Needs an active scene object named "Enemies" to parent the
                                // zombie under.
                                var parent = GameObject.Find("Enemies").transform;
                                
                                // The fog variant replaces the normal zombie template only when
                                // the template defines one and the level has poison fog; with no
                                // template at all the NPC dies instead.
                                EnemyTemplate oklTemplate = template._npcZombieTemplate;
                                if (template.npcFogZombieTemplate != null &&
                                    PoisonFogService.CheckCurrentLevelHasPoisonFog())
                                {
                                    oklTemplate = template.npcFogZombieTemplate;
                                }
                                
                                if (oklTemplate == null)
                                {
                                    //没有僵尸模板的Npc直接死亡
                                    sysProxy.Death();
                                    continue;
                                }
                                CreateEnemy(oklTemplate,parent,proxy,pos);
                            }
                            break;
                        case NPCState.None:
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Spawns the enemy at the mark with the parent's rotation and keeps its world position
        /// when reparenting. The init position is overridden to the mark, zombie controllers
        /// remember the NPC id they came from, and Setup runs before WakeUp.
        /// </summary>
        private void CreateEnemy(EnemyTemplate _npcZombieTemplate, Transform parent, NPCSceneProxy p, Vector3 genPoint)
        {
            var go = EnemyTemplateHelper.SpawnEnemy(_npcZombieTemplate, genPoint, parent.rotation);
            go.transform.SetParent(parent, true);

            EnemyController enemyController = go.GetComponentInChildren<EnemyController>();
            enemyController._overrideInitPos = genPoint;
            enemyController.AnimNameSleep = "Sleep";
            if (enemyController is ZombieEnemyController zc)
            {
                zc._wasNpcId = p.npcId;
            }
            enemyController.Setup(true,false);
            enemyController.WakeUp();
        }

        /// <summary>
        /// Returns without spawning when the NPC is recorded in another level or the proxy has no
        /// mark. controller and sceneProxy._controller are the same object, since CreateNPC stores
        /// and returns it.
        /// </summary>
        private void CreateNpc(bool init,NPCSceneProxy sceneProxy,NPCSystemProxy systemProxy)
        {
            //NPC在其他地图
            if ((global::NpcWorldManager.GetNpcCurrentSceneId(systemProxy.NpcId) != LevelService.GetCurrentLevelId()))
            {
                return;
            }
            
            //控制器是NpcControllerNormal
            var controller = sceneProxy.CreateNPC();
            if (controller == null)
            {
                return;
            }

            if (init)
            {
                // The parent's NavMeshAgent is switched off around the move and back on
                // afterwards, so the NPC is placed by its transform rather than through the agent.
                NavMeshAgent skinNavMeshAgent = controller.transform.parent.GetComponent<NavMeshAgent>();
                if (skinNavMeshAgent)
                    skinNavMeshAgent.enabled = false;

                SceneNPCMark mark = sceneProxy.Generator;
                if (mark != null)
                {
                    // Special wander data moves the NPC to its target point instead of the mark.
                    NPCSceneSpecialWanderData spe = mark.GetNPCWanderData();
                    if (spe != null)
                    {
                        sceneProxy._controller.SetPosition(spe.targetPos.position);
                        sceneProxy._controller.SetRotation(spe.targetPos.eulerAngles);
                    }
                    else
                    {
                        sceneProxy._controller.SetPosition(mark.transform.position);
                        sceneProxy._controller.SetRotation(mark.transform.eulerAngles);
                    }
                }
                if (skinNavMeshAgent)
                    skinNavMeshAgent.enabled = true;
                
                if(sceneProxy._controller is NPCControllerNormalAI ai1)
                    ai1.ChangeAI(NPCAIStateType.NPCAI_Wait);
            }
            else
            {
                // An NPC that does not enter in a flash is placed at the mark's exit and enter
                // point, facing the mark's rotation, so it can walk in from there.
                if (!controller.DailyBehavior._flashEnter)
                {
                    NavMeshAgent skinNavMeshAgent = controller.transform.parent.GetComponent<NavMeshAgent>();
                    if (skinNavMeshAgent)
                        skinNavMeshAgent.enabled = false;
                    if (sceneProxy.Generator != null && sceneProxy.Generator.exitEnterPoint != null)
                    {
                        controller.SetPosition(sceneProxy.Generator.exitEnterPoint.transform.position);
                        controller.SetRotation(sceneProxy.Generator.transform.eulerAngles);
                    }
                    if (skinNavMeshAgent)
                        skinNavMeshAgent.enabled = true;
                }
                if(sceneProxy._controller is NPCControllerNormalAI ai1)
                    ai1.ChangeAI(NPCAIStateType.NPCAI_Enter);
            }

            // The mark becomes the AI's reference transform, and an attached EnemyAIController
            // gets its patrol points set.
            if (sceneProxy._controller is NPCControllerNormalAI ai)
            {
                if (sceneProxy.Generator != null)
                {
                    ai._2BT_NPCMark = sceneProxy.Generator.transform;
                }

                if (ai.TryGetComponent<EnemyAIController>(out var enemyAI))
                {
                    enemyAI.SetPatrolPoints();
                }
            }
            

            //NPC的交易判断只有在NPC实例好了才可以做交易
            var normalLevelAI = controller as NPCControllerNormalAINormalLevel;
            if (normalLevelAI != null)
            {
                normalLevelAI.TradeCheck();
            }

            //NPC任务检查
            InteractableMissionCore.instance.CheckHasInteractMission(sceneProxy.npcId, controller);
            
            //NPC锁椅子功能
            if (init)
            {
                // A chair lock freezes the rigidbody's position and rotation, sets avoidance
                // priority to 0 and turns off pushing; it applies only on scene init.
                if (sceneProxy.RTD._lockChair)
                {
                    controller.transform.parent.GetComponent<Rigidbody>().constraints =
                        RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
                    if (controller.transform.parent.TryGetComponent(out NavMeshAgent agent))
                        agent.avoidancePriority = 0;
                    if (controller.transform.parent.TryGetComponent(out PushableItem pushableItem))
                        pushableItem.DisableInteraction();
                }   
            }

            
            //渐入事件也触发一次
            if(init)
                controller.ToTransparentShader(false);
            else
                controller.TriggerEvent("EnterScene");
        }
    }

    /// <summary>
    /// Links one NPC mark to the runtime record it was built from and to the controller it spawned.
    /// The controller stays null until CreateNPC; after ExitScene destroys it, Unity's null
    /// comparison reports it as null, which lets the update spawn it again.
    /// </summary>
    public class NPCSceneProxy
    {
        SceneNPCMark                       _mark;
        
        public NPCController       _controller;
        
        public string npcId => RTD.NpcId;
        
        /// <summary>
        /// 运行时数据
        /// </summary>
        public NPCActor RTD
        {
            // Set only by the constructor; npcId is read from it.
            get;
            private set;
        }
        
        public SceneNPCMark Generator => _mark;

       public string _cantTradeTalk = null;
        
        public NPCSceneProxy(NPCActor actor)
        {
            RTD = actor;
        }

        /// <summary>
        /// Returns this so the proxy can be built and given its mark in one expression.
        /// </summary>
        public NPCSceneProxy WithGenerateSource(SceneNPCMark mark)
        {
            _mark = mark;
            return this;
        }

        /// <summary>
        /// 直接创建控制器
        /// </summary>
        public NPCController CreateNPC()
        {
            // Without a mark nothing is created and null is returned; a normal AI controller is
            // also given the mark's exit point.
            if (Generator != null)
            {
                _controller = Generator.CreateNPC();
                var exitPoint = Generator.exitEnterPoint;
                if (exitPoint != null)
                {
                    if (_controller is NPCControllerNormalAI ai)
                    {
                        ai._2BT_EXIT_POINT = exitPoint.transform;
                    }
                }
                return _controller;
            }

            return null;
        }

        /// <summary>
        /// 没场景有关的NPC直接消失
        /// </summary>
        /// <param name="fade">会淡出或立马消失</param>
        public void ExitScene(bool fade)
        {
            Debug.Log("Exit Scene");
            
            if (_controller != null)
            {
                if (_controller.NpcBlackboard._escapeFlag)
                {
                    Debug.Log("escape Flag");
                    RTD._escapeFlag = true;
                    RTD._escapeTimeStamp = TimeService.GetGameTotalSeconds();
                }

                if (fade)
                {
                    _controller.DeathProtection(true);
                    _controller.SetInteractable(false);
                    _controller.DisableDectectState();
                    _controller.DisableSearchTarget();
                    _controller.enemyTargetDetector.SetDetectorActive(false);
                    _controller.Locomotion.navMeshAgent.enabled = false;
                    if (_controller != null) _controller.enabled = false;
                    _controller.FadeOut();
                }
                else
                {
                    //被销毁
                    GameObject.Destroy(_controller.transform.parent.gameObject);
                }
            }
        }
    }
}
}
