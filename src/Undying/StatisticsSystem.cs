/*
 * Counts gameplay events into the current world's statistics library and serves that data to the
 * rest of the game through StatisticsService. OnLoad first points the service's static delegate
 * slots at private methods that forward to GameWorldBase.Instance.statisticsLibrary, then
 * subscribes one handler per named event; OnUnload removes the same handlers under the same names.
 * Each handler reads its payload from the event's object array and adds to a counter through
 * StatisticsService. The serialized providers turn stored values into key/value display strings
 * only when the service asks for them.
 */
using System.Collections.Generic;
using System.Text;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    /// <summary>
    /// Lets this system be created as an asset from the Unity Create menu; the serialized fields
    /// below are filled in on that asset.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/StatisticsSystem")]
    public class StatisticsSystem : GameSystemBase
    {
        [SerializeField]private bool showInform;
        /// <summary>
        /// Each provider contributes exactly one (key, value) pair to GetALlStatisticalDataString,
        /// in the order set in the inspector.
        /// </summary>
        [SerializeField]private StatisticalDataProvider[] providers;
        /// <summary>
        /// A single provider whose GetDataString result is returned unchanged by
        /// GetEndingShowKeyInfoDataString.
        /// </summary>
        [SerializeField]private StatisticalDatasProvider EndingKeyInfoproviders; 
        [Multiline]private string _printConsole;
        /// <summary>
        /// The service delegates are bound before any handler is registered, so they are already in
        /// place when the first event arrives.
        /// </summary>
        protected override void OnLoad()
        {
            RegisterServiceImpl();
            EventService.Register("KillEnemy",OnKillEnemy);
            EventService.Register("AnlingCraft",OnAnlingOrCodyCraft);
            EventService.Register("CodyCraft",OnAnlingOrCodyCraft);
            EventService.Register("AnlingGather",OnAnlingOrCodyGather);
            EventService.Register("CodyGather",OnAnlingOrCodyGather);
            EventService.Register("CutDown",OnCutDown);
            EventService.Register("GetSymptom",OnGetSymptom);
            EventService.Register("HealSymptom",OnHealSymptom);
            EventService.Register("FinsishedDungeonEvents", OnFinishedDungeonEvents);
        }

        /// <summary>
        /// Each UnRegister uses the same event name and method group as its Register call in
        /// OnLoad; the two lists have to be edited together or a removal will not match its
        /// registration.
        /// </summary>
        protected override void OnUnload()
        {
            EventService.UnRegister("KillEnemy",OnKillEnemy);
            EventService.UnRegister("AnlingCraft",OnAnlingOrCodyCraft);
            EventService.UnRegister("CodyCraft",OnAnlingOrCodyCraft);
            EventService.UnRegister("AnlingGather",OnAnlingOrCodyGather);
            EventService.UnRegister("CodyGather",OnAnlingOrCodyGather);
            EventService.UnRegister("CutDown",OnCutDown);
            EventService.UnRegister("GetSymptom",OnGetSymptom);
            EventService.UnRegister("HealSymptom",OnHealSymptom);
            EventService.UnRegister("FinsishedDungeonEvents", OnFinishedDungeonEvents);  
        }
        private void RegisterServiceImpl()
        {
            StatisticsService.AddRecordImpl = AddRecord;
            StatisticsService.GetRecordValueImpl = GetRecordValue;
            StatisticsService.GetALlStatisticalDataStringImpl = GetALlStatisticalDataString;
            StatisticsService.AddEndingKeyInfoRecordImpl = AddEndingKeyInfoRecord; //记录结局关键信息
            StatisticsService.GetEndingKeyInfoRecordImpl=GetEndingKeyInfoRecord;
            StatisticsService.GetEndingShowKeyInfoDataStringImpl=GetEndingShowKeyInfoDataString;
        }
        /// <summary>
        /// These forwarders read GameWorldBase.Instance on every call, so records always go to the
        /// world that is current at that moment rather than one captured at load.
        /// </summary>
        private void AddRecord(string key, int count) { GameWorldBase.Instance.statisticsLibrary.AddRecord(key, count); }
        private void AddEndingKeyInfoRecord(string value,int days) { GameWorldBase.Instance.statisticsLibrary.AddEndingKeyInfoRecords(value,days); }
        private Dictionary<string,int> GetEndingKeyInfoRecord() { return GameWorldBase.Instance.statisticsLibrary.GetEndingKeyInfoRecordValue(); }
        private int GetRecordValue(string key) { return GameWorldBase.Instance.statisticsLibrary.GetRecordValue(key); }
        /// <summary>
        /// args[0] is the destroyed entity and args[1] the killer; only args[0] decides which
        /// counter changes.
        /// </summary>
        private void OnKillEnemy(object[] args)
        {
            var entityHealth = args[0] as IDestructible;
            var killer = args[1];
            if (entityHealth is EnemyController enemy)
            {
                // Enemy types other than the two listed fall through the switch and record
                // nothing.
                switch (enemy.GetEnemyType)
                {
                    case EnemyType.MonsterEnemyType:
                        StatisticsService.AddRecord(StatisticalDataType.KillZombieNum, 1);
                        break;
                    case EnemyType.NpcEnemyType:
                        StatisticsService.AddRecord(StatisticalDataType.KillNpcNum, 1);
                        break;
                }
            }
            else if (entityHealth is NPCController)
            {
                StatisticsService.AddRecord(StatisticalDataType.KillNpcNum, 1);
            }
        }
        private void OnAnlingOrCodyCraft(object[] args)
        {
            string itemId = args[0] as string;
            // args[1] is unboxed, so the event has to send a boxed int; any other type throws
            // InvalidCastException.
            int craftCount = (int) args[1];
            // The total is raised before the category lookup, so items whose Booktag matches no
            // case still count toward TotalCraftNum.
            StatisticsService.AddRecord(StatisticalDataType.TotalCraftNum, craftCount);
            Item.ItemData itemPrototype = ItemService.GetItemPrototypeByItemId(itemId);
            // 武器
            switch (itemPrototype.Booktag)
            {
                case "weapon":
                    StatisticsService.AddRecord(StatisticalDataType.TotalCraftWeaponNum, craftCount);
                    break;
                // 食物
                case "food":
                    // Potable water is tagged as food but is counted separately: crafting 3
                    // Item_Food_Water_Potable_T01 adds 3 to TotalCraftNum and 3 to
                    // TotalCraftWaterNum, leaving TotalCraftFoodNum unchanged.
                    if (itemId != "Item_Food_Water_Potable_T01")
                    {
                        StatisticsService.AddRecord(StatisticalDataType.TotalCraftFoodNum, craftCount);
                    }else if (itemId == "Item_Food_Water_Potable_T01")
                    {
                        StatisticsService.AddRecord(StatisticalDataType.TotalCraftWaterNum, craftCount);
                    }
                    break;
                case "medicine":
                    // 合成药品
                    StatisticsService.AddRecord(StatisticalDataType.TotalCraftDrugNum, craftCount);
                    break;
            }
        }

        private void OnAnlingOrCodyGather(object[] args)
        {
            string itemId = args[0] as string;
            int count = (int) args[1];
            // Several item ids can feed one counter, for example both potable and dirty water feed
            // CollectWaterNum; ids not listed here record nothing.
            switch (itemId)
            {
                case "Item_Material_Gasoline_T01":
                    StatisticsService.AddRecord(StatisticalDataType.CollectGasNum, count);
                    break;
                case "Item_Food_Water_Potable_T01":
                case "Item_Material_Water_Dirty_T01":
                    StatisticsService.AddRecord(StatisticalDataType.CollectWaterNum, count);
                    break;
                case "Item_Material_Mushroom_Raw_T01":
                    StatisticsService.AddRecord(StatisticalDataType.CollectMushroomNum, count);
                    break;
                case "Item_Material_WildGreens_Raw_T01":
                    StatisticsService.AddRecord(StatisticalDataType.CollectWildGreensNum, count);
                    break;
                case "Item_Material_Herb_T01":
                    StatisticsService.AddRecord(StatisticalDataType.CollectHerbNum, count);
                    break;
                case "Item_Material_Scrap_T01":
                case "Item_Material_IronPlate_T01":
                case "Item_Material_Gear_T01":
                    StatisticsService.AddRecord(StatisticalDataType.CollectScrapsNum, count);
                    break;
            }
        }

        /// <summary>
        /// This handler and the three after it ignore their arguments and add exactly one per
        /// event.
        /// </summary>
        private void OnCutDown(object[] args)
        {
            StatisticsService.AddRecord(StatisticalDataType.CutDownTreeNum, 1);
        }

        private void OnGetSymptom(object[] args)
        {
            StatisticsService.AddRecord(StatisticalDataType.GetSymptomNum, 1);
        }
    
        private void OnHealSymptom(object[] args)
        {
            StatisticsService.AddRecord(StatisticalDataType.HealSymptomNum, 1);
        }
        private void OnFinishedDungeonEvents(object[] args)
        {
            StatisticsService.AddRecord(StatisticalDataType.FinishedDungeonEventsNum,1);
        }
        

        /// <summary>
        /// Returns one entry per provider; with no providers configured the result is an empty
        /// array.
        /// </summary>
        private (string key,string value)[] GetALlStatisticalDataString()
        {
            (string,string)[] result=new(string,string)[providers.Length];
            for (int i = 0; i < providers.Length; i++)
            {
                result[i] = providers[i].GetDataString();
            }
            return result;
        }
        private (string key, Dictionary<string, int> value) GetEndingShowKeyInfoDataString()
        {
            return EndingKeyInfoproviders.GetDataString();
        }
        /// <summary>
        /// Each appended item is a value tuple, so its text comes from ValueTuple.ToString in the
        /// form "(key, value)", one per line.
        /// </summary>
        private void PrintStatistics()
        {
            StringBuilder stringBuilder=new StringBuilder();
            foreach (var item in StatisticsService.GetALlStatisticalDataString())
            {
                stringBuilder.Append(item);
                stringBuilder.Append('\n');
            }
            _printConsole = stringBuilder.ToString();
        }
    }
}
