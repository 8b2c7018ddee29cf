/*
 * Tracks whether a dungeon level has been fully cleared and, when it has, counts the clear toward
 * a once-per-day achievement tally. Three seconds after Start it classifies the current dungeon
 * event and starts three coroutines that scan the level's GameObjects, sorting matching components
 * into per-type lists of resources, interactables and enemies. Each scan sets its own init flag,
 * and IsInited is true only once all four are set. SetOriginState then records whether the level
 * was already empty. Every frame, Update re-polls the live state of each stored component until
 * the level reads as empty, and then RecordAch_24Hrs updates the daily counter exactly once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Undying;
using Undying.Actor;
using UnityEngine;
using Service = Undying.Service;


public partial class DungeonMonitor : MonoBehaviour
{
    /// <summary>
    /// Kind of dungeon event active in this level; None means no event is running. SearchEvent maps
    /// event id strings onto these values.
    /// </summary>
    public enum DungeonEventType
    {
        None,
        Aid,
        OG,
        Gamble,
        Trade,
        Raid,
        BWN,
        BWZ,
        EscortArmed,
        EscortUnarmed,
    }
    
    [SerializeField]
    public enum ResourceType
    {
        /// <summary>
        /// Resource kinds. Their declaration order matters: Search_Resource tries them in this
        /// order and files a GameObject under the first kind that matches.
        /// </summary>
        StorageSpot,
        Tree,
        Ore,
        BrokenCar,
        FishSpot,
        GatherGasoline,
        GatherMushroom,
        GatherWildgreen,
        GatherHerb,
        RabbitNest,
        RavenNest,
    }
    
    /// <summary>
    /// Interactable kinds, tried in declaration order by Search_Interactable; the first match wins.
    /// </summary>
    public enum InteractActorType
    {
        ExploreHole,
        Luggage,
        ToolBox,
        LockerDoor,
        ArmyCrate,
        FixablePlank,
    }

    /// <summary>
    /// Enemy kinds, tried in declaration order by Search_Enemy; the first match wins.
    /// </summary>
    public enum EnemyType
    {
        EnemyNPC,
        EnemyZombie,
        EvilVine,
    }

    //------------------------------------------ Static

    private static DungeonMonitor instance;
    /// <summary>
    /// Singleton reference assigned in Awake. If several monitors exist, the one whose Awake ran
    /// last is the one returned.
    /// </summary>
    public static DungeonMonitor Instance => instance;

    //------------------------------------------ Custom Class

    [Serializable]
    class Event_MonitorInfo
    {
        /// <summary>
        /// Set once by SearchEvent. CheckEmpty_Event resets it to None when the event manager no
        /// longer has a current event.
        /// </summary>
        public DungeonEventType eventType = DungeonEventType.None;
        /// <summary>
        /// Refreshed on every CheckEmpty_Event call from the event's "FlagData"/"hasFinished"
        /// entry.
        /// </summary>
        public bool hasFinished = false;
    }

    [Serializable]
    class Actor_MonitorInfo
    {
        /// <summary>
        /// Component found during the scan. Its concrete type depends on the list it sits in, and
        /// the CheckEmpty_* methods cast it back to that type.
        /// </summary>
        public Component component;
        /// <summary>
        /// Last computed emptiness of this single actor, rewritten on every check.
        /// </summary>
        public bool isEmpty = false;
    }

    /// <summary>
    /// Whether the level was already empty when scanning finished. It starts true, and
    /// RecordAch_24Hrs returns early while it is true, so nothing is counted before SetOriginState
    /// has run or for a level that had nothing to clear.
    /// </summary>
    private bool isEmpty_Origin = true;
    /// <summary>
    /// Serialized so the event state can be inspected in the editor.
    /// </summary>
    [SerializeField] private Event_MonitorInfo eventInfo = new Event_MonitorInfo();
    /// <summary>
    /// Per-type actor lists, filled only during the initial scan. A type with no matching objects
    /// has no key at all, and the checks then treat it as empty.
    /// </summary>
    private Dictionary<ResourceType, List<Actor_MonitorInfo>> resourcesDic =
        new Dictionary<ResourceType, List<Actor_MonitorInfo>>();
    private Dictionary<InteractActorType, List<Actor_MonitorInfo>> interactActorsDic =
        new Dictionary<InteractActorType, List<Actor_MonitorInfo>>();
    private Dictionary<EnemyType, List<Actor_MonitorInfo>> enemiesDic =
        new Dictionary<EnemyType, List<Actor_MonitorInfo>>();

    /// <summary>
    /// One flag per scan. Each CheckEmpty_* method returns false until its own flag is set, so a
    /// partially scanned level never reads as cleared.
    /// </summary>
    private bool isInited_Event;
    private bool isInited_Resource;
    private bool isInited_Interactable;
    private bool isInited_Enemy;
    /// <summary>
    /// Set only after isEmpty_Origin holds a real measurement rather than its default.
    /// </summary>
    private bool isSet_OriginState = false;

    /// <summary>
    /// Resource kinds ignored by the 24-hour check: rabbit and raven nests do not block a level
    /// from counting as cleared.
    /// </summary>
    private List<ResourceType> exList_ResType_24Hrs = new()
    {
        ResourceType.RabbitNest,
        ResourceType.RavenNest,
    };

    [SerializeField] private bool isInited = false;
    /// <summary>
    /// Reading this property also copies the combined flag into the serialized isInited field, so
    /// the inspector shows the latest value.
    /// </summary>
    public bool IsInited
    {
        get
        {
            isInited = isInited_Event && isInited_Resource && isInited_Interactable && isInited_Enemy;
            return isInited;
        }
    }

    /// <summary>
    /// Sticky result of CheckEmpty_24Hrs. Update stops polling once it becomes true.
    /// </summary>
    [SerializeField] private bool isEmpty_24Hrs = false;
    public bool IsEmpty_24Hrs => isEmpty_24Hrs;
    
    

    /// <summary>
    /// Guards RecordAch_24Hrs so a single monitor instance adds at most one clear to the daily
    /// count.
    /// </summary>
    private bool hasRecorded_Ach_24Hrs = false;
    
    //======================================================================== Unity Func

    private void Awake()
    {
        // Assigned in Awake so other scripts can reach the monitor before Start has run.
        instance = this;
    }

    private IEnumerator Start()
    {
        // The level is scanned only once, after this three-second wait. Objects that appear later
        // are never added to the lists.
        yield return new WaitForSeconds(3f);
        InitMonitor();
    }
    
    private void Update()
    {
        // Polling continues each frame until the first time the level reads as empty. After that
        // the stored true value is never recomputed.
        if (!IsEmpty_24Hrs)
        {
            CheckEmpty_24Hrs();
        }

        // Runs every frame after the check, so it sees an emptiness result from this same frame.
        // Its own guards make every call after the first successful one return immediately.
        RecordAch_24Hrs();
    }


    //======================================================================== Func

    private void InitMonitor()
    {
        // The event is classified synchronously inside SearchAll, while the three actor scans
        // continue over later frames as coroutines.
        SearchAll();
        // Started right after the scans begin. It waits for them itself, so the call order here is
        // safe.
        StartCoroutine(SetOriginState());
    }

    private IEnumerator SetOriginState()
    {
        // Blocks until the event scan and all three actor scans have set their flags.
        yield return new WaitUntil(()=> IsInited);
        // Uses the full check, including nests. A level with nothing to clear at this point leaves
        // isEmpty_Origin true and never reaches the achievement counter.
        isEmpty_Origin = CheckEmpty_All();
        isSet_OriginState = true;
    }

    private void SearchAll(Transform parent = null, bool includeInactive = false)
    {
        // Handles the event first. It needs no scene scan and completes before the coroutines
        // start.
        SearchEvent();
        var allGos = GetAllGOsInLevelScene();
        
        if (parent != null)
        {
            // Keeps only direct children of parent, not deeper descendants.
            allGos = allGos.Where(x => x.transform.parent == parent).ToArray();
        }
        if (!includeInactive)
        {
            // With the default arguments, only objects active in the hierarchy are scanned, so
            // inactive objects are never monitored.
            allGos = allGos.Where(x => x.activeInHierarchy).ToArray();
        }
        
        // All three scans share one filtered array and run concurrently, each handling 20 objects
        // per frame.
        StartCoroutine(Search_Resource(allGos));
        StartCoroutine(Search_Interactable(allGos));
        StartCoroutine(Search_Enemy(allGos));
    }
    
    private void SearchEvent()
    {
        // With no current event, the event part counts as already finished.
        if (DungeonEventManager.Instance.CurrentEvent == null)
        {
            eventInfo.eventType = DungeonEventType.None;
            eventInfo.hasFinished = true;
            
            isInited_Event = true;
            return;
        }
        
        // Maps the director's event id onto the enum. An id with no case leaves eventType
        // unchanged (None by default), and the event is still marked initialised.
        switch (DungeonEventManager.Instance.currentEventDirector.dungeonEvent.eventId)
        {
            case "Aid":
            {
                eventInfo.eventType = DungeonEventType.Aid;
                break;
            }
            case "OG":
            {
                eventInfo.eventType = DungeonEventType.OG;
                break;
            }
            case "Gamble":
            {
                eventInfo.eventType = DungeonEventType.Gamble;
                break;
            }
            case "Trader":
            {
                eventInfo.eventType = DungeonEventType.Trade;
                break;
            }
            case "Raid":
            {
                eventInfo.eventType = DungeonEventType.Raid;
                break;
            }
            case "BWN":
            {
                eventInfo.eventType = DungeonEventType.BWN;
                break;
            }
            case "BWZ":
            {
                eventInfo.eventType = DungeonEventType.BWZ;
                break;
            }
            case "EAN":
            {
                eventInfo.eventType = DungeonEventType.EscortArmed;
                break;
            }
            case "EUAN":
            {
                eventInfo.eventType = DungeonEventType.EscortUnarmed;
                break;
            }
        }
        // Set on both the matched and unmatched paths, so the event scan never blocks IsInited.
        isInited_Event = true;
    }

    private IEnumerator Search_Resource(GameObject[] myAllGos = null, Transform parent = null, bool includeInactive = false)
    {
        GameObject[] allGos = null;
        // A supplied array is used as is, and parent and includeInactive are then ignored.
        // Otherwise the scene is searched and filtered the same way SearchAll does it.
        if (myAllGos != null)
        {
            allGos = myAllGos;
        }
        else
        {
            allGos = GetAllGOsInLevelScene();
            if (parent != null)
            {
                allGos = allGos.Where(x => x.transform.parent == parent).ToArray();
            }
            if (!includeInactive)
            {
                allGos = allGos.Where(x => x.activeInHierarchy).ToArray();
            }
        }

        int count = 0;
        // Each GameObject is tested against every resource kind until one matches, so an object
        // lands in at most one resource list.
        foreach (var thisGo in allGos)
        {
            count++;
            
            foreach (var typeName in Enum.GetNames(typeof(ResourceType)))
            {
                var type = (ResourceType)Enum.Parse(typeof(ResourceType), typeName);
                // VerifyCondition_Resource returns the matching component through the out
                // parameter, and that component is what gets stored.
                if (VerifyCondition_Resource(type, thisGo, out Component component))
                {
                    if (!resourcesDic.ContainsKey(type))
                    {
                        resourcesDic[type] = new List<Actor_MonitorInfo>();
                    }
                    resourcesDic[type].Add(new Actor_MonitorInfo(){component = component});
                    // Stops at the first matching kind. For example, an object that satisfies both
                    // GatherMushroom and GatherHerb is filed only under GatherMushroom, because
                    // that kind is declared first.
                    break;
                }
            }

            // Yields after every 20 objects. A level with 1000 objects finishes this scan over
            // about 50 frames.
            if (count >= 20)
            {
                count = 0;
                yield return null;
            }
        }
        
        isInited_Resource = true;
    }

    /// <summary>
    /// Same scan as Search_Resource, but it tests each object against the InteractActorType kinds
    /// through VerifyCondition_Interactable and sets isInited_Interactable when done.
    /// </summary>
    private IEnumerator Search_Interactable(GameObject[] myAllGos = null, Transform parent = null, bool includeInactive = false)
    {
        GameObject[] allGos = null;
        if (myAllGos != null)
        {
            allGos = myAllGos;
        }
        else
        {
            allGos = GetAllGOsInLevelScene();
            if (parent != null)
            {
                allGos = allGos.Where(x => x.transform.parent == parent).ToArray();
            }
            if (!includeInactive)
            {
                allGos = allGos.Where(x => x.activeInHierarchy).ToArray();
            }
        }
        
        int count = 0;
        foreach (var thisGo in allGos)
        {
            count++;
            
            // Declaration order decides which kind claims an object that matches more than one.
            foreach (var typeName in Enum.GetNames(typeof(InteractActorType)))
            {
                var type = (InteractActorType)Enum.Parse(typeof(InteractActorType), typeName);
                if (VerifyCondition_Interactable(type, thisGo, out Component component))
                {
                    if (!interactActorsDic.ContainsKey(type))
                    {
                        interactActorsDic[type] = new List<Actor_MonitorInfo>();
                    }
                    interactActorsDic[type].Add(new Actor_MonitorInfo(){component = component});
                    break;
                }
            }

            if (count >= 20)
            {
                count = 0;
                yield return null;
            }
        }
        
        isInited_Interactable = true;
    }

    /// <summary>
    /// Same scan pattern as the other two, classifying objects with VerifyCondition_Enemy into
    /// enemiesDic.
    /// </summary>
    private IEnumerator Search_Enemy(GameObject[] myAllGos = null, Transform parent = null, bool includeInactive = false)
    {
        GameObject[] allGos = null;
        if (myAllGos != null)
        {
            allGos = myAllGos;
        }
        else
        {
            allGos = GetAllGOsInLevelScene();
            if (parent != null)
            {
                allGos = allGos.Where(x => x.transform.parent == parent).ToArray();
            }
            if (!includeInactive)
            {
                allGos = allGos.Where(x => x.activeInHierarchy).ToArray();
            }
        }

        int count = 0;
        foreach (var thisGo in allGos)
        {
            count++;
            
            // Only the first matching enemy kind is recorded for each GameObject.
            foreach (var typeName in Enum.GetNames(typeof(EnemyType)))
            {
                var type = (EnemyType)Enum.Parse(typeof(EnemyType), typeName);
                if (VerifyCondition_Enemy(type, thisGo, out Component component))
                {
                    if (!enemiesDic.ContainsKey(type))
                    {
                        enemiesDic[type] = new List<Actor_MonitorInfo>();
                    }
                    enemiesDic[type].Add(new Actor_MonitorInfo(){component = component});
                    break;
                }
            }

            if (count >= 20)
            {
                count = 0;
                yield return null;
            }
        }
        
        isInited_Enemy = true;
    }

    // Check Empty ===========================================================================

    private GameObject[] GetAllGOsInLevelScene()
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets. Requiring a loaded scene
        // whose name contains "Level_Dungeon" keeps only instances living in the dungeon level
        // scenes.
        return (Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[])
            .Where(x => x.scene.isLoaded && x.scene.name.Contains("Level_Dungeon")).ToArray();
    }

    /// <summary>
    /// Full emptiness test, nests included. It returns false until every scan has finished.
    /// </summary>
    public bool CheckEmpty_All()
    {
        if (!IsInited)
        {
            return false;
        }
        
        bool summary_isEmpty = true;
        
        // The four checks run without short-circuiting, so each one refreshes its per-actor
        // isEmpty flags even after an earlier check has already failed.
        if (!CheckEmpty_Event())
        {
            summary_isEmpty = false;
        }
        if (!CheckEmpty_ResourceAll())
        {
            summary_isEmpty = false;
        }
        if (!CheckEmpty_InteractableAll())
        {
            summary_isEmpty = false;
        }
        if (!CheckEmpty_EnemyAll())
        {
            summary_isEmpty = false;
        }
        return summary_isEmpty;
    }
    
    /// <summary>
    /// Same as CheckEmpty_All, except the nest kinds in exList_ResType_24Hrs are skipped. The
    /// result is stored in isEmpty_24Hrs.
    /// </summary>
    public bool CheckEmpty_24Hrs()
    {
        if (!IsInited)
        {
            return false;
        }
        
        bool summary_isEmpty = true;
        
        if (!CheckEmpty_Event())
        {
            summary_isEmpty = false;
        }

        // Passes the exclusion list, so unemptied rabbit or raven nests do not make this return
        // false.
        if (!CheckEmpty_ResourceAll(exList_ResType_24Hrs))
        {
            summary_isEmpty = false;
        }
        
        if (!CheckEmpty_InteractableAll())
        {
            summary_isEmpty = false;
        }
        
        if (!CheckEmpty_EnemyAll())
        {
            summary_isEmpty = false;
        }

        // Stored so Update can stop polling and RecordAch_24Hrs can read the result.
        isEmpty_24Hrs = summary_isEmpty;
        return IsEmpty_24Hrs;
    }
    
    /// <summary>
    /// Reports whether the level's event is finished, and writes the result into eventInfo as a
    /// side effect.
    /// </summary>
    private bool CheckEmpty_Event()
    {
        if (!isInited_Event)
        {
            return false;
        }
        
        // If the event manager has no current event at check time, the event counts as finished,
        // even if one was present during the scan.
        if (DungeonEventManager.Instance.CurrentEvent == null)
        {
            eventInfo.eventType = DungeonEventType.None;
            eventInfo.hasFinished = true;
            return eventInfo.hasFinished;
        }

        // The finished state comes from the event's data store rather than from the event object.
        // A missing entry returns null, which is handled below.
        var value = DataRootInEvent.Instance.GetData("FlagData", "hasFinished");
        if (value != null)
        {
            eventInfo.hasFinished = (bool)value;
        }
        else
        {
            // No stored flag means the event is treated as still running.
            eventInfo.hasFinished = false;
        }
        
        return eventInfo.hasFinished;
    }
    
    /// <summary>
    /// Combines the per-kind checks. A kind counts as empty when every stored actor of that kind is
    /// empty, or when none were found.
    /// </summary>
    private bool CheckEmpty_ResourceAll(List<ResourceType> excludeList = null)
    {
        if (!isInited_Resource)
        {
            return false;
        }
        
        bool summary_isEmpty = true;
        
        foreach (var typeName in Enum.GetNames(typeof(ResourceType)))
        {
            var type = (ResourceType)Enum.Parse(typeof(ResourceType), typeName);
            // Skipped kinds neither pass nor fail. For example, with the 24-hour list, RabbitNest
            // and RavenNest are never checked.
            if (excludeList != null && excludeList.Contains(type))
            {
                continue;
            }
            // Keeps looping after a failure, so every kind still gets its per-actor flags
            // refreshed.
            if (!CheckEmpty_Resource(type))
            {
                summary_isEmpty = false;
            }
        }
        return summary_isEmpty;
    }

    /// <summary>
    /// Same aggregation as CheckEmpty_ResourceAll, over the interactable kinds. No shown caller
    /// passes an exclusion list.
    /// </summary>
    private bool CheckEmpty_InteractableAll(List<InteractActorType> excludeList = null)
    {
        if (!isInited_Interactable)
        {
            return false;
        }
        
        bool summary_isEmpty = true;
        
        foreach (var typeName in Enum.GetNames(typeof(InteractActorType)))
        {
            var type = (InteractActorType)Enum.Parse(typeof(InteractActorType), typeName);
            if (excludeList != null && excludeList.Contains(type))
            {
                continue;
            }
            if (!CheckEmpty_Interactable(type))
            {
                summary_isEmpty = false;
            }
        }
        return summary_isEmpty;
    }
    
    /// <summary>
    /// Same aggregation over the enemy kinds.
    /// </summary>
    private bool CheckEmpty_EnemyAll(List<EnemyType> excludeList = null)
    {
        if (!isInited_Enemy)
        {
            return false;
        }
        
        bool summary_isEmpty = true;
        
        foreach (var typeName in Enum.GetNames(typeof(EnemyType)))
        {
            var type = (EnemyType)Enum.Parse(typeof(EnemyType), typeName);
            if (excludeList != null && excludeList.Contains(type))
            {
                continue;
            }
            if (!CheckEmpty_Enemy(type))
            {
                summary_isEmpty = false;
            }
        }
        return summary_isEmpty;
    }
    
    //------------------------------------- Resource ------------------------------ 

    private bool CheckEmpty_Resource(ResourceType type)
    {
        if (!isInited_Resource)
        {
            return false;
        }
        
        // Starts at true, so a kind with no key, or an empty list, reports empty.
        bool summary_isEmpty = true;
        switch (type)
        {
            case ResourceType.StorageSpot:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        // The component is cast back to the type it was scanned as. A component
                        // destroyed since the scan compares equal to null under Unity's overloaded
                        // equality and is counted as empty.
                        var target = info?.component as StorageSpotBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // A storage spot counts as empty once it has been opened.
                        info.isEmpty = target.Opened;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.Tree:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as TreeRootBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // A tree counts as empty only when its Hp is exactly 0. Any other value,
                        // negative ones included, keeps it non-empty.
                        info.isEmpty = target.Hp == 0;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.Ore:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as OreBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = target.Hp == 0;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.BrokenCar:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as BrokenCarBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // Uses only the first item of the CanGather tuple. The car is empty when
                        // gathering is no longer possible.
                        info.isEmpty = !target.CanGather.Item1;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.FishSpot:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as FishingSpotBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // A fishing spot is empty when it is no longer available for fishing.
                        info.isEmpty = !target.FishingSpotAvailable;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.GatherGasoline:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as GatherObjectBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = !target.CanGather.Item1;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.GatherMushroom:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as GatherObjectBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = !target.CanGather.Item1;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.GatherWildgreen:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as GatherObjectBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = !target.CanGather.Item1;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.GatherHerb:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as GatherObjectBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = !target.CanGather.Item1;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.RabbitNest:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as Undying.Animal.NestBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // A nest counts as empty when its nestCount is 0. Both nest kinds use this
                        // rule, and both are excluded from the 24-hour check.
                        info.isEmpty = target.nestCount == 0;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case ResourceType.RavenNest:
            {
                if (resourcesDic.ContainsKey(type))
                {
                    foreach (var info in resourcesDic[type])
                    {
                        var target = info?.component as Undying.Animal.NestBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = target.nestCount == 0;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
        }
        // True only if every stored actor of the requested kind is empty. A kind with no case in
        // the switch also returns true.
        return summary_isEmpty;
    }

    //------------------------------------- Interactable ------------------------------

    private bool CheckEmpty_Interactable(InteractActorType type)
    {
        if (!isInited_Interactable)
        {
            return false;
        }
        
        // Starts at true, so interactable kinds with no stored actors count as done.
        bool summary_isEmpty = true;
        switch (type)
        {
            case InteractActorType.ExploreHole:
            {
                if (interactActorsDic.ContainsKey(type))
                {
                    foreach (var info in interactActorsDic[type])
                    {
                        var target = info?.component as ExploreHoleBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // An explore hole counts as done once discovered.
                        info.isEmpty = target.CheckDiscovered();
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case InteractActorType.Luggage:
            {
                if (interactActorsDic.ContainsKey(type))
                {
                    foreach (var info in interactActorsDic[type])
                    {
                        var target = info?.component as Lock;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // Luggage, ToolBox, LockerDoor and ArmyCrate are all checked through their
                        // Lock component and count as done once unlocked.
                        info.isEmpty = target.Unlocked;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case InteractActorType.ToolBox:
            {
                if (interactActorsDic.ContainsKey(type))
                {
                    foreach (var info in interactActorsDic[type])
                    {
                        var target = info?.component as Lock;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = target.Unlocked;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case InteractActorType.LockerDoor:
            {
                if (interactActorsDic.ContainsKey(type))
                {
                    foreach (var info in interactActorsDic[type])
                    {
                        var target = info?.component as Lock;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = target.Unlocked;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case InteractActorType.ArmyCrate:
            {
                if (interactActorsDic.ContainsKey(type))
                {
                    foreach (var info in interactActorsDic[type])
                    {
                        var target = info?.component as Lock;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = target.Unlocked;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case InteractActorType.FixablePlank:
            {
                if (interactActorsDic.ContainsKey(type))
                {
                    foreach (var info in interactActorsDic[type])
                    {
                        var target = info?.component as FixableObjectBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // A fixable plank counts as done once it has been fixed.
                        info.isEmpty = target.HasFixed;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
        }
        return summary_isEmpty;
    }

    //------------------------------------------ Enemy ------------------------------

    

    private bool CheckEmpty_Enemy(EnemyType type)
    {
        if (!isInited_Enemy)
        {
            return false;
        }
        
        // Starts at true, so enemy kinds with nothing recorded count as cleared.
        bool summary_isEmpty = true;
        switch (type)
        {
            case EnemyType.EnemyNPC:
            {
                if (enemiesDic.ContainsKey(type))
                {
                    foreach (var info in enemiesDic[type])
                    {
                        var target = info?.component as EnemyGroupGenrator;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // Both NPC and zombie groups ask their generator whether its area is
                        // empty, so a group counts as cleared only when the generator reports it.
                        info.isEmpty = target.CheckGroundEmpty();
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case EnemyType.EnemyZombie:
            {
                if (enemiesDic.ContainsKey(type))
                {
                    foreach (var info in enemiesDic[type])
                    {
                        var target = info?.component as EnemyGroupGenrator;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        info.isEmpty = target.CheckGroundEmpty();
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
            case EnemyType.EvilVine:
            {
                if (enemiesDic.ContainsKey(type))
                {
                    foreach (var info in enemiesDic[type])
                    {
                        var target = info?.component as EvilVineBehaviour;
                        if (target == null)
                        {
                            info.isEmpty = true;
                            continue;
                        }
                        
                        // A vine counts as cleared when it is dead.
                        info.isEmpty = target.IsDead;
                        if (!info.isEmpty)
                        {
                            summary_isEmpty = false;
                        }
                    }
                }
                break;
            }
        }
        return summary_isEmpty;
    }

    /// <summary>
    /// Maps each resource kind to the component type used for it in CheckEmpty_Resource. The four
    /// Gather kinds share one type, and so do the two nest kinds.
    /// </summary>
    private Type GetType_Resource(ResourceType type)
    {
        switch (type)
        {
            case ResourceType.StorageSpot:
                return typeof(StorageSpotBehaviour);
            case ResourceType.Tree:
                return typeof(TreeRootBehaviour);
            case ResourceType.Ore:
                return typeof(OreBehaviour);
            case ResourceType.BrokenCar:
                return typeof(BrokenCarBehaviour);
            case ResourceType.FishSpot:
                return typeof(FishingSpotBehaviour);
            case ResourceType.GatherGasoline:
            case ResourceType.GatherMushroom:
            case ResourceType.GatherWildgreen:
            case ResourceType.GatherHerb:
                return typeof(GatherObjectBehaviour);
            case ResourceType.RabbitNest:
            case ResourceType.RavenNest:
                return typeof(Undying.Animal.NestBehaviour);
        }
        // Reached only for a value outside the declared kinds.
        return null;
    }
    
    //================================================================ Record Ach_24Hrs
    
    public void RecordAch_24Hrs()
    {
        if (!IsInited)
        {
            return;
        }
        // Nothing is recorded until the origin state is known, or for a level that was already
        // empty when scanning finished.
        if (!isSet_OriginState || isEmpty_Origin)
        {
            return;
        }
        if (hasRecorded_Ach_24Hrs)
        {
            return;
        }

        if (!IsEmpty_24Hrs)
        {
            return;
        }
        
        // The day number is reduced modulo 300 before storage, so only the relative day within
        // that cycle is compared.
        int day = Service.TimeService.GetCurrentDay();
        int count = 0;
        // The stored value packs the day in the hundreds and the count in the last two digits. For
        // example, 503 means day index 5 with 3 clears. On day 305, 503 / 100 = 5 equals 305 %
        // 300, so the count continues. On day 306 it does not match, and the count restarts at 1.
        if (Service.BlackboardService.GetInt("SafeDungeonCountOneDay", 0) / 100 != day % 300)
        {
            count = 1;
        }
        else
        {
            // Continues the same day's count. For example, 503 % 100 + 1 gives 4.
            count = Service.BlackboardService.GetInt("SafeDungeonCountOneDay", 0) % 100 + 1;
        }

        // Fires exactly when the tenth cleared dungeon of one day is recorded. Later clears that
        // day do not trigger it again.
        if (count == 10)
        {
            Service.AchievementService.TriggerAchievement("Ach_24Hrs");
        }

        // Packs the result back together. For example, day 305 with count 4 stores 5 * 100 + 4 =
        // 504.
        int value = (day % 300) * 100 + count;
        Service.BlackboardService.SetInt("SafeDungeonCountOneDay", value);
        hasRecorded_Ach_24Hrs = true;
    }
}
