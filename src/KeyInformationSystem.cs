/*
 * Turns named game events into key-information entries that the world shows and then marks as
 * shown. OnLoad caches both database lists and subscribes one handler per condition kind, and
 * OnUnload removes the same handlers. Each handler reads a condition string from msg[0] and scans
 * every entry. An entry whose show type and show condition match joins
 * GameWorldBase.Instance._keyDatasOnShow once and raises "ShowKeyInformation". An entry whose hide
 * type and hide condition match is added to _keyDatasHaveShown, but only if it is already on show.
 * Task-end events also record ending statistics for matching tasks.
 */
using UnityAtoms.BaseAtoms;
using Undying;
using Undying.Actor;
using Undying.GameData;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Undying.AI;
using Undying.World;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Undying.GameSystem;
using Undying.Item;
using Undying.KeyInformation;

[CreateAssetMenu(menuName = "Undying/Systems/KeyInformationSystem")]
public class KeyInformationSystem : GameSystemBase
{
    [SerializeField]
    private KeyInformationDatabase _keyInformationDatabase;

    [SerializeField]
    private EndShowKeyInfoDatabase _endShowKeyInfoDatas;

    /// <summary>
    /// Filled in OnLoad; every handler indexes into it, so no event may reach a handler before
    /// OnLoad has run.
    /// </summary>
    private List<KeyInfomationData> _datas;
    /// <summary>
    /// Ending rows matched by TaskId in CheckTaskEndCondition; also filled in OnLoad.
    /// </summary>
    private List<EndShowKeyInfo> _infos;


    /// <summary>
    /// Each Register below has a matching UnRegister in OnUnload with the same event name and
    /// method. A new condition kind needs both, or its handler stays subscribed after unload.
    /// </summary>
    protected override void OnLoad()
    {
        _datas = _keyInformationDatabase.KeyInformationDatas;
        _infos = _endShowKeyInfoDatas.EndingShowKeyInformationDatas;
        EventService.Register("KeyInfo_CheckTaskStart", CheckTaskStartCondition);
        EventService.Register("KeyInfo_CheckTaskEnd", CheckTaskEndCondition);
        EventService.Register("KeyInfo_CheckYarnNode", CheckYarnNodeCondition);
        EventService.Register("KeyInfo_CheckLocationDirectionInfo", CheckLocationDirectionCondition);
        EventService.Register("KeyInfo_CheckLocationDistanceInfo", CheckLocationDistanceCondition);

        EventService.Register("KeyInfo_CheckUnlockMap", CheckUnlockMapCondition);
        EventService.Register("KeyInfo_CheckGetItem", CheckGetItemConditon);
        EventService.Register("KeyInfo_CheckFirstArrivedLoaction", CheckFirstArrivedCondition);
    }

    protected override void OnUnload()
    {
        EventService.UnRegister("KeyInfo_CheckTaskStart", CheckTaskStartCondition);
        EventService.UnRegister("KeyInfo_CheckTaskEnd", CheckTaskEndCondition);
        EventService.UnRegister("KeyInfo_CheckYarnNode", CheckYarnNodeCondition);
        EventService.UnRegister("KeyInfo_CheckLocationDirectionInfo", CheckLocationDirectionCondition);
        EventService.UnRegister("KeyInfo_CheckLocationDistanceInfo", CheckLocationDistanceCondition);

        EventService.UnRegister("KeyInfo_CheckUnlockMap", CheckUnlockMapCondition);
        EventService.UnRegister("KeyInfo_CheckGetItem", CheckGetItemConditon);
        EventService.UnRegister("KeyInfo_CheckFirstArrivedLoaction", CheckFirstArrivedCondition);
    }

    /// <summary>
    /// Only entries whose ShowCondition equals the incoming string qualify. The current day is
    /// stamped on the entry before it is added and announced.
    /// </summary>
    private void AddDataOnShow(KeyInfomationData data, string condition)
    {
        if (data.ShowCondition == condition)
        {
            // An id already in either world list is skipped, so an entry is announced at most
            // once. This also holds after it has moved to the have-shown list.
            if (CheckKeyDataHasAddToOnShow(data.Id) || CheckKeyDataHasAddToShown(data.Id))
            {
                return;
            }
            data.dayCount = TimeService.GetCurrentDay();
            GameWorldBase.Instance._keyDatasOnShow.Add(data);
            //满足条件，开始显示            
            EventService.Trigger("ShowKeyInformation", data);
        }
    }

    /// <summary>
    /// Linear scan by id; the on-show and have-shown lists are searched on every matching event, so
    /// cost grows with their length.
    /// </summary>
    private bool CheckKeyDataHasAddToOnShow(string dataId)
    {
        for (int i = 0; i < GameWorldBase.Instance._keyDatasOnShow.Count; i++)
        {
            if (GameWorldBase.Instance._keyDatasOnShow[i].Id == dataId)
            {
                return true;
            }
        }
        return false;
    }

    private bool CheckKeyDataHasAddToShown(string dataId)
    {
        for (int i = 0; i < GameWorldBase.Instance._keyDatasHaveShown.Count; i++)
        {
            if (GameWorldBase.Instance._keyDatasHaveShown[i].Id == dataId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An entry is recorded as shown only once, and only after it has entered the on-show list. If
    /// its hide condition fires before its show condition, that hide event is ignored, and the
    /// later show event still adds it. This method does not remove the entry from the on-show list.
    /// </summary>
    private void AddDateHaveShown(KeyInfomationData data, string condition)
    {
        if (data.NoShowCondition == condition)
        {
            if (CheckKeyDataHasAddToShown(data.Id) || !CheckKeyDataHasAddToOnShow(data.Id))
            {
                return;
            }

            GameWorldBase.Instance._keyDatasHaveShown.Add(data);
        }
    }

    /// <summary>
    /// msg[0] is read with as, so a non-string argument yields null, which matches only entries
    /// whose condition is null. Show is checked before hide for each entry. An entry whose show and
    /// hide conditions are both this string is therefore shown and recorded as shown in the same
    /// call.
    /// </summary>
    public void CheckYarnNodeCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.YarnNode)
            {
                // The day is stamped only when the entry is first added to the on-show list.
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.YarnNode)
            {
                AddDateHaveShown(_datas[i], condition);
            }
        }
    }

    public void CheckGetItemConditon(object[] msg)
    {
    }

    /// <summary>
    /// Same show-then-hide scan as the yarn-node handler, for entries whose condition kind is
    /// LocationInfoDirect.
    /// </summary>
    public void CheckLocationDirectionCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.LocationInfoDirect)
            {
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.LocationInfoDirect)
            {
                AddDateHaveShown(_datas[i], condition);
            }
        }
    }

    /// <summary>
    /// Same show-then-hide scan, for entries whose condition kind is LocationInfoDistance.
    /// </summary>
    public void CheckLocationDistanceCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.LocationInfoDistance)
            {
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.LocationInfoDistance)
            {
                AddDateHaveShown(_datas[i], condition);
            }
        }
    }

    /// <summary>
    /// Same show-then-hide scan, for entries whose condition kind is UnlockMap.
    /// </summary>
    public void CheckUnlockMapCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.UnlockMap)
            {
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.UnlockMap)
            {
                AddDateHaveShown(_datas[i], condition);
            }
        }
    }

    /// <summary>
    /// Same show-then-hide scan, for entries whose condition kind is FirstArrive.
    /// </summary>
    public void CheckFirstArrivedCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.FirstArrive)
            {
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.FirstArrive)
            {
                AddDateHaveShown(_datas[i], condition);
            }
        }
    }

    /// <summary>
    /// Same show-then-hide scan, for entries whose condition kind is TaskStart.
    /// </summary>
    public void CheckTaskStartCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.TaskStart)
            {
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.TaskStart)
            {
                AddDateHaveShown(_datas[i], condition);
            }
        }
    }

    /// <summary>
    /// Same show-then-hide scan for TaskEnd entries, followed by a second pass over the ending-info
    /// rows using the same task id.
    /// </summary>
    public void CheckTaskEndCondition(object[] msg)
    {
        string condition = msg[0] as string;
        for (int i = 0; i < _datas.Count; i++)
        {       
            if (_datas[i].ShowType == KeyInfomationData.ConditionType.TaskEnd)
            {
                AddDataOnShow(_datas[i], condition);
            }
            if (_datas[i].NoShowType == KeyInfomationData.ConditionType.TaskEnd)
            {                
                AddDateHaveShown(_datas[i], condition);
            }
        }


        // Every ending row whose TaskId equals the condition adds a statistics record stamped with
        // the current day. This loop does not check for earlier records, so each firing of the
        // same task-end event calls AddEndingKeyInfoRecord again.
        for (int i = 0; i < _infos.Count; i++)
        {
            if (_infos[i].TaskId == condition)
            {
                int dayCount = TimeService.GetCurrentDay();
                StatisticsService.AddEndingKeyInfoRecord(_infos[i].InformationTerm, dayCount);
            }
        }
    }
}
