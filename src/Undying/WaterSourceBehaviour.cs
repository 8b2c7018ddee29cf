/*
 * Presents a bound WaterSource record as a gatherable, repairable water facility. Each gather can
 * take one unit of water. The record's PassTime builds fractional refill progress, and FixedUpdate
 * turns each whole unit of it into water, up to maxWaterCount. OnFixed and OnRemoveFix flip the
 * record's broken flag, and autoBrokenWhenWaterIsZero breaks the facility when a gather leaves it
 * empty. Bind copies the inspector settings into the record each time, so most members need Bind
 * to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.Interaction;
using Undying.Item;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Undying.Service;

namespace Undying

{
    [Ludiq.RenamedFrom("WaterSourceBehaviour")]
    public class WaterSourceBehaviour : MonoActorBehaviour<WaterSource>, IInteractTarget, IFixableObjectBehaviour,
        IGatherableObject, IDurableSource, IProgressReader, IInteractEffectReceiver, IStudyTarget
    {
        [SerializeField] private bool facilityBreakable = true; // 可以被坏境破坏
        [SerializeField] private ItemDescription[] fixMaterials = new ItemDescription[]
        {
            new ItemDescription { ItemId = "Item_Material_Wood_T01", Count = 1 }
        };

        [SerializeField] private WaterRefillCondition waterRefillCondition = WaterRefillCondition.Never;
        [SerializeField] private uint initWaterCount = 5;
        [SerializeField] private uint maxWaterCount = 5;

        [SerializeField] private ItemDescription outputItem = new ItemDescription
        {
            ItemId = "Item_Food_Water_Potable_T01",
            Count = 1,
            Endurance = 100
        };

        /// <summary>
        /// When set, a gather that leaves zero water marks the facility broken.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("needFix")]
        private bool autoBrokenWhenWaterIsZero;

        [SerializeField] private ItemMaterial[] returnMaterialsWhenBroken;

        [SerializeField] private ItemDescription bonusItem = new ItemDescription
        {
            ItemId = String.Empty,
            Count = 0,
            Endurance = 0
        };

        [SerializeField] [FormerlySerializedAs("canFixedOnZero")]
        private bool canFixed;

        [SerializeField] private bool fillFullWhenFix;

        [SerializeField] private string noWaterTipTerm = "需要等待";
        [SerializeField] private string noWaterButFillingTipTerm = "需要等待,上涨中";

        /// <summary>
        /// Time for one unit of water, in multiples of TimeService.SecondsPerDay.
        /// </summary>
        [SerializeField] private float refillTimePerWater;

        [SerializeField] private string gatherInteractId = "InteractData_GatherWater_WaterColletor";

        [SerializeField] private bool initBroken;

        [SerializeField] private string titleTerm;
        [SerializeField] private string brokenTitleTerm;

        public bool Available => true;
        public float InteractDistance { get; } = 10f;
        public int Priority => 0;

        /// <summary>
        /// Picks the broken or the normal title term from the record's broken flag; needs Bind.
        /// </summary>
        private string FacilityNameTerm
        {
            get
            {
                if (!HasFixed)
                {
                    return brokenTitleTerm;
                }

                return titleTerm;
            }
        }

        /// <summary>
        /// Translated only once bound; before Bind the title is empty.
        /// </summary>
        public string GetDialogTitle()
        {
            if (_waterSource != null) return LanguageService.GetTranslation(FacilityNameTerm);

            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default(T);
            return false;
        }

        /// <summary>
        /// Reads the bound record directly, so it throws before Bind.
        /// </summary>
        public bool HasFixed => !_waterSource.broken;

        private List<string> FixInteractIdList = new List<string>()
        {
            "InteractData_Repair_WaterCollector",
            "InteractData_Repair_Faucet",
            "InteractData_Repair_Well"
        };
        
        private List<string> GatherInteractIdList = new List<string>()
        {
            "InteractData_GatherWater_WaterColletor",
            "InteractData_GatherWater_Faucet",
            "InteractData_GatherWater_RiverSide",
            "InteractData_GatherWater_Fountain",
            "InteractData_GatherWater_SeaSide",
            "InteractData_GatherWater_Well",
        };


        public Transform Anchor => gatherAnchor;

        public string GetDescription()
        {
            return "修理";
        }

        /// <summary>
        /// Builds a fresh ItemMaterial array from fixMaterials on each read.
        /// </summary>
        public ItemMaterial[] ItemRequirement => fixMaterials.Select(x => new ItemMaterial(x.ItemId, x.Count))
            .ToArray();

        public string FixInteractId => "InteractData_Repair_WaterCollector";
        public string RemoveFixInteractId => String.Empty;

        /// <summary>
        /// Clears broken before refreshing the name term, so the stored term switches to titleTerm.
        /// When fillFullWhenFix is set, onRefill fires after onFixed.
        /// </summary>
        public void OnFixed()
        {
            _waterSource.broken = false;
            onFixed.Invoke();
            if (fillFullWhenFix)
            {
                FillFull();
            }

            FXService.CreateAnyFX("VFX_Gameplay_BuildingUpgradeSuccessv2", transform.position);
            RefreshFacilityNameTerm();
        }


        public bool CanFix => canFixed;

        public bool CanRemoveFix => false;

        public ItemMaterial[] RemoveFixOutput => Array.Empty<ItemMaterial>();

        /// <summary>
        /// Sets the broken flag only; no events or effects fire.
        /// </summary>
        public void OnRemoveFix()
        {
            _waterSource.broken = true;
        }

        public bool GetFixInteractNameTermByInteractId => true;
        public string FixInteractNameTerm => string.Empty;
        public bool PopupWindow { get; } = false;

        /// <summary>
        /// On every bind, overwrites the record's capacity, refill rate, breakable flag,
        /// broken-return materials and position from this component. Water count, broken state and
        /// refill progress keep their saved values. Position comes from the drop anchor when
        /// present, and DurableValueDirty is raised after onBind.
        /// </summary>
        public override void Bind(WaterSource actor)
        {
            _waterSource = actor;
            _waterSource.maxWaterCount = maxWaterCount;
            _waterSource.refillRate = GetRefillRate();
            _waterSource.breakable = facilityBreakable;
            _waterSource.returnMaterialsWhenBroken = returnMaterialsWhenBroken
                .Select(x => ItemService.CreateItemInfo(x.itemId, x.count)).ToArray();
            _waterSource.Position = dropAnchor != null ? dropAnchor.position : transform.position;

            RefreshFacilityNameTerm();

            onBind.Invoke();

            DurableValueDirty = true;
        }

        /// <summary>
        /// A new record starts at initWaterCount with zero progress; maxWaterCount and position are
        /// left for Bind to fill in.
        /// </summary>
        public override WaterSource Get_NewActor()
        {
            return new WaterSource
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                broken = initBroken,
                waterCount = initWaterCount,
                refillProgress = 0,
                refillCondition = waterRefillCondition,
                refillRate = GetRefillRate(),
                breakable = facilityBreakable
            };
        }

        public GatherAnimationType AnimationType => GatherAnimationType.GatherWater;

        public IWorker Worker { get; private set; }

        public Transform AnlingAnchor => gatherAnchor;

        public bool CodyCanGather => true;

        public string GatherText => "取水";

        public Vector3 DropPosition
        {
            get
            {
                if (dropAnchor != null)
                {
                    return dropAnchor.position;
                }

                return transform.position;
            }
        }

        public ItemGenerateMethod ItemGenerateMethod => ItemGenerateMethod.KeepTagPool;

        /// <summary>
        /// Built fresh from outputItem on each read, whether or not any water was taken.
        /// </summary>
        public ItemInfo Output =>
            ItemService.CreateItemInfo(outputItem.ItemId, outputItem.Count, outputItem.Endurance);

        public ItemInfo Bonus =>
            ItemService.CreateItemInfo(bonusItem.ItemId, bonusItem.Count, bonusItem.Endurance);

        /// <summary>
        /// Messages are term keys, not translated text. With water left, gathering is allowed. When
        /// empty, a rain-refilled source reports the filling term while the current level is
        /// raining, and the waiting term otherwise.
        /// </summary>
        public (bool, string) CanGather
        {
            get
            {
                if (_waterSource.waterCount > 0)
                {
                    return (true, String.Empty);
                }

                if (waterRefillCondition == WaterRefillCondition.Rain &&
                    WeatherService.CheckCurrentLevelIsRaining())
                {
                    return (false, noWaterButFillingTipTerm);
                }

                return (false, noWaterTipTerm);
            }
        }

        public string InteractId => gatherInteractId;

        public void WorkerGatherStart(IWorker player)
        {
            Worker = player;
        }

        /// <summary>
        /// Water is taken only when costGatherObject is set and some remains, so the unsigned count
        /// never wraps below zero. The auto-break check runs on every call, so a gather without
        /// cost on an already empty source also breaks it. The configured output is returned even
        /// when no water was taken.
        /// </summary>
        public ItemInfo GiveGatherItem(bool costGatherObject)
        {
            Worker = null;
            if (costGatherObject && _waterSource.waterCount > 0)
            {
                _waterSource.waterCount -= 1;
                DurableValueDirty = true;
            }

            if (autoBrokenWhenWaterIsZero && _waterSource.waterCount == 0)
            {
                OnRemoveFix();
            }

            onGather.Invoke();

            var output = Output;
            //进度显示
            if (workProgressIndicator)
            {
                workProgressIndicator.AddItem(output.itemId, output.count);
            }

            return output;
        }

        public void WorkerGatherFail()
        {
            Worker = null;
            if (workProgressIndicator)
            {
                workProgressIndicator.Clear();
            }
        }

        /// <summary>
        /// Worker is already cleared by GiveGatherItem, so only the indicator is reset.
        /// </summary>
        public void WorkerGatherFinish()
        {
            if (workProgressIndicator)
            {
                workProgressIndicator.Clear();
            }
        }


        public event Action OnDurableValueChange;
        public event Action<bool> OnManualShowDurable;

        /// <summary>
        /// Water fill fraction, 0 before Bind. Example: 3 of 5 gives 0.6.
        /// </summary>
        public float DurableValue
        {
            get
            {
                if (_waterSource == null) return 0;
                return (float)_waterSource.waterCount / (float)maxWaterCount;
            }
        }

        public bool DurableValueDirty { get; set; }

        /// <summary>
        /// Reading always gives 0; writes only go to the indicator and are not stored.
        /// </summary>
        public float _Progress
        {
            get => 0;
            set
            {
                if (workProgressIndicator)
                {
                    workProgressIndicator.SetProgress(value);
                }
            }
        }

        [SerializeField] private Transform gatherAnchor;
        [SerializeField] private Transform studyAnchor;
        [SerializeField] private Transform dropAnchor;


        /// <summary>
        /// Logs and skips the effect when no effect controller is assigned.
        /// </summary>
        void IInteractEffectReceiver.InteractEffectReceive(InteractEffectType type)
        {
            if (interactEffectCtrl == null)
            {
                Debug.Log(gameObject.name + ",Did not Assign Interact Effect Ctrl");
                return;
            }

            interactEffectCtrl.PlayInteractEffect(type);
        }

        public Transform StudyAnchor
        {
            get
            {
                if (!studyAnchor) return transform;
                return studyAnchor;
            }
        }

        public GameObject GameObject => gameObject;

        /// <summary>
        /// Same fraction as DurableValue but without the unbound check.
        /// </summary>
        public float Ratio => (float)_waterSource.waterCount / (float)maxWaterCount;

        [SerializeField] private WorkProgressIndicator workProgressIndicator;
        [SerializeField] private InteractEffectCtrl interactEffectCtrl;

        [SerializeField] private UnityEvent onBind;
        [SerializeField] private UnityEvent onFixed;
        [SerializeField] private UnityEvent onGather;
        [SerializeField] private UnityEvent onRefill;

        private WaterSource _waterSource;

        /// <summary>
        /// Refill follows the serialized waterRefillCondition, not the record's copy. Nothing
        /// happens until at least one whole unit of progress has built up.
        /// </summary>
        private void FixedUpdate()
        {
            if (_waterSource == null) return;
            if (waterRefillCondition != WaterRefillCondition.Never && _waterSource.refillProgress >= 1)
            {
                Refill();
            }
        }

        /// <summary>
        /// Moves whole units of progress into water and keeps the fraction: progress 2.3 with 4 of
        /// 5 water gives 5 water and 0.3 progress, and the unit beyond capacity is lost. onRefill
        /// fires even when the cap leaves the count unchanged.
        /// </summary>
        private void Refill()
        {
            var overflowTime = (uint)_waterSource.refillProgress;
            _waterSource.refillProgress -= overflowTime;
            _waterSource.waterCount = (uint)Mathf.Min(maxWaterCount, _waterSource.waterCount + overflowTime);
            onRefill.Invoke();
            DurableValueDirty = true;
        }

        /// <summary>
        /// Sets water straight to capacity, leaving refill progress as it was.
        /// </summary>
        private void FillFull()
        {
            _waterSource.waterCount = maxWaterCount;
            onRefill.Invoke();
            DurableValueDirty = true;
        }

        /// <summary>
        /// Progress gained per time unit, so one unit of water takes refillTimePerWater times
        /// SecondsPerDay. With refillTimePerWater 0.5, a PassTime covering SecondsPerDay adds 2
        /// progress.
        /// </summary>
        private float GetRefillRate()
        {
            return 1f / (refillTimePerWater * TimeService.SecondsPerDay);
        }

        /// <summary>
        /// Stores the current term on the record, where IFacility exposes it as FacilityNameTerm.
        /// </summary>
        private void RefreshFacilityNameTerm()
        {
            _waterSource.facilityNameTerm = FacilityNameTerm;
        }
    }
}
