/*
 * Runs a fishing cage in the scene from its saved FishingCage record. PlaceBait adds bait,
 * computes its total value and copies the catch interval and rates from the matching config tier.
 * Gather returns the tier's catch, plus the extra output when caughtExtra is set, and clears both
 * catch flags. Endurance is the repair state: at zero or below the net counts as broken, OnFixed
 * refills it and CostEndurance lowers it. Models are synced on Bind, and Update polls the bait and
 * fish models each frame. Bind must run first, since most members read _fishingCage.
 */
using System;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;
using System.Linq;

namespace Undying.Actor
{
    [Serializable]
    public class FishingCageConfig
    {
        public float extraRate;
        public ItemDescription extraOutput;
        /// <summary>
        /// Minimum total bait value for this tier, compared with &gt;=.
        /// </summary>
        public float baitValueRequirement = 10;
        public float catchRate = 1;
        public float catchInterval = 5;
        public ItemDescription output = new ItemDescription
        {
            ItemId = "Item_Material_Meat_Raw_T01",
            Count = 1,
            Endurance = 100
        };
    }

    public class FishingCageBehaviour : MonoActorBehaviour<FishingCage>, IInteractTarget, IFixableObjectBehaviour, IProgressReader, IStudyTarget
    {
        [SerializeField] private int maxEndurance = 10;
        [SerializeField] private ItemDescription baitItem;
        [SerializeField] private GameObject netModel;
        [SerializeField] private GameObject netBrokenModel;
        [SerializeField] private GameObject baitModel;
        [SerializeField] private GameObject fishModel;
        [SerializeField] private Transform anchor;
        [SerializeField] private Transform studyAnchor;
        private string titleTerm = "Interact_FishingSpot_FishNet";
        private string titleBrokenTerm = "Interact_FishingSpot_BrokenNet";
        [SerializeField] private bool costEndurance;
        [SerializeField] private DropItemConfig[] outputConfig;
        /// <summary>
        /// GetConfig returns the first tier in array order whose requirement is met. With
        /// requirements 30 then 10, a value of 25 gets the second tier. With the order 10 then 30,
        /// a value of 40 gets the first tier.
        /// </summary>
        [SerializeField, HideInInspector] private FishingCageConfig[] configs;
        [SerializeField] private int useMaxCount = 0;
        [SerializeField] private bool initHasFixed;
        [SerializeField] private ItemDescription[] itemRequirement;

        private FishingCage _fishingCage;
        private string fishIconName = "tips_icon_fish";
        private string brokenIconName = "tips_icon_fix";
        
        private IInteractTargetIcon interactTargetIcon;

        public override void Bind(FishingCage actor)
        {
            _fishingCage = actor;
            OnBind();
        }

        /// <summary>
        /// A new cage starts with endurance 0. It therefore reports HasFixed false and shows the
        /// broken net until it is repaired.
        /// </summary>
        public override FishingCage Get_NewActor()
        {
            return new FishingCage
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                endurance = 0
            };
        }

        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            // Uses the broken-net title once endurance has dropped to zero or below.
            if (_fishingCage.endurance <= 0) return Language.GetTheTranslation(titleBrokenTerm);
            return Language.GetTheTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
        public bool HasFixed => _fishingCage.endurance > 0;
        /// <summary>
        /// Returned as assigned, with no fallback to the transform, unlike StudyAnchor.
        /// </summary>
        public Transform Anchor => anchor;
        public string GetDescription()
        {
            return null;
        }

        /// <summary>
        /// Each read builds a new array of materials from the serialized descriptions.
        /// </summary>
        public ItemMaterial[] ItemRequirement => itemRequirement.Select(x => new ItemMaterial(x.ItemId, x.Count)).ToArray();

        public GameObject GameObject => gameObject;
        public bool AnlingCanFix => true;
        public string FixInteractId => "InteractData_Repair_BrokenNet";
        public string RemoveFixInteractId => string.Empty;
        /// <summary>
        /// Repair sets endurance to the full maxEndurance rather than adding to it.
        /// </summary>
        public void OnFixed()
        {
            _fishingCage.endurance = maxEndurance;
            RefreshNetAndIconModel();
        }

        public bool CanRemoveFix => false;
        public ItemMaterial[] RemoveFixOutput => Array.Empty<ItemMaterial>();
        public void OnRemoveFix()
        {
        }

        public bool GetFixInteractNameTermByInteractId => true;

        public string FixInteractNameTerm => string.Empty;

        public bool PopupWindow => false;

        public float _Progress { get; set; }

        public Transform StudyAnchor => studyAnchor ? studyAnchor : transform;
        public bool Caught => _fishingCage.caught;
        public bool HasBait => !_fishingCage.baitItem.Equals(ItemInfo.Null);
        /// <summary>
        /// Comes from the inspector bait description, not from the bait currently in the cage.
        /// </summary>
        public string BaitItemId => baitItem.ItemId;

        /// <summary>
        /// The output properties resolve the tier from the stored bait value on every read, so they
        /// throw when no tier matches.
        /// </summary>
        public string OutputItemId => GetConfig().output.ItemId;

        public int OutputCount => GetConfig().output.Count;

        public string ExtraOutputItemId => GetConfig().extraOutput.ItemId;
        public int ExtraOutputCount => GetConfig().extraOutput.Count;

        private void Awake()
        {
            interactTargetIcon = GetComponent<Undying.Interaction.IInteractTargetIcon>();
        }

        /// <summary>
        /// Keeps the models in step with the record, which other code may change. The bait model is
        /// only hidden here once bait is cleared, since PlaceBait shows it. The fish model is
        /// resynced whenever it differs from caught.
        /// </summary>
        private void Update()
        {
            if (_fishingCage == null)
            {
                return;
            }

            if (_fishingCage.baitItem.Equals(ItemInfo.Null) && baitModel.activeSelf)
            {
                RefreshBaitModel();
            }
            if ((_fishingCage.caught && !fishModel.activeSelf) || 
                (!_fishingCage.caught && fishModel.activeSelf))
            {
                RefreshFishModel();
            }
        }

        /// <summary>
        /// Bait that is already present keeps its item and only gains count. For example, 2 baits
        /// plus a placement of 3 gives 5 of the existing bait. Placing bait also resets both catch
        /// flags and the timestamp, and sets destroyTimeStamp to 172800 seconds after now.
        /// </summary>
        public void PlaceBait(ItemInfo bait)
        {
            var now = TimeService.GetGameTotalSeconds();
            if (_fishingCage.baitItem.Equals(ItemInfo.Null))
            {
                _fishingCage.baitItem = bait;
            }
            else
            {
                ItemInfo bait_ItemInfo = _fishingCage.baitItem;
                bait_ItemInfo.count += bait.count;
                _fishingCage.baitItem = bait_ItemInfo;
            }
            _fishingCage.caught = false;
            _fishingCage.caughtExtra = false;
            _fishingCage.lastCalculateTimeStamp = now;
            // Must run after the bait is stored, because CalculateBaitValue reads
            // _fishingCage.baitItem. It must also run before GetConfig, which picks the tier from
            // this value.
            _fishingCage.baitItemValue = CalculateBaitValue();
            var config = GetConfig();
            _fishingCage.catchInterval = config.catchInterval;
            _fishingCage.catchRate = config.catchRate;
            _fishingCage.extraRate = config.extraRate;
            _fishingCage.destroyTimeStamp = now + 172800;
            RefreshBaitModel();
        }

        /// <summary>
        /// Does not check caught itself. It clears the catch flags but leaves the bait in place.
        /// </summary>
        public ItemInfo[] Gather()
        {
            ItemInfo[] output;
            if (_fishingCage.caughtExtra)
            {
                output = new[]
                {
                    ItemService.CreateItemInfo(OutputItemId, OutputCount, 100f, 0u),
                    ItemService.CreateItemInfo(ExtraOutputItemId, ExtraOutputCount, 100f, 0u)
                };
            }
            else
            {
                output = new[]
                {
                    ItemService.CreateItemInfo(OutputItemId, OutputCount, 100f, 0u)
                };
            }
            _fishingCage.caught = false;
            _fishingCage.caughtExtra = false;
            return output;
        }

        /// <summary>
        /// Clears only the bait. baitItemValue keeps its last value, so GetConfig still resolves
        /// the same tier.
        /// </summary>
        public void ClearBait()
        {
            _fishingCage.baitItem = ItemInfo.Null;
        }

        public ItemInfo RandomOutput()
        {
            return ItemService.GetRandomItemFromDropConfig(outputConfig);
        }

        /// <summary>
        /// When costEndurance is off, the net never wears. Otherwise each call removes one point.
        /// Endurance can go below zero, and any value at or below zero counts as broken.
        /// </summary>
        public void CostEndurance()
        {
            if (costEndurance)
            {
                _fishingCage.endurance--;
                RefreshNetAndIconModel();
            }
        }

        /// <summary>
        /// Syncs all three model groups to the freshly bound record.
        /// </summary>
        private void OnBind()
        {
            RefreshBaitModel();
            RefreshFishModel();
            RefreshNetAndIconModel();
        }

        private void RefreshBaitModel()
        {
            baitModel.SetActive(!_fishingCage.baitItem.Equals(ItemInfo.Null));
        }

        private void RefreshFishModel()
        {
            fishModel.SetActive(_fishingCage.caught);
        }
        /// <summary>
        /// Also switches the interaction icon between the fish and repair icons when the object
        /// carries an IInteractTargetIcon.
        /// </summary>
        private void RefreshNetAndIconModel()
        {
            var netIntact = _fishingCage.endurance > 0;
            netModel.SetActive(netIntact);
            netBrokenModel.SetActive(!netIntact);
            if(interactTargetIcon != null)
                interactTargetIcon.SetIcon(netIntact ? fishIconName : brokenIconName);
        }

        /// <summary>
        /// Item value times bait count. For example, value 4 with 3 baits gives 12. A negative item
        /// value is clamped to 0, so the total becomes 0.
        /// </summary>
        private float CalculateBaitValue()
        {
            return Mathf.Max(ItemService.GetItemPrototypeByItemId(_fishingCage.baitItem.itemId)._Itemvalue, 0) *
                   _fishingCage.baitItem.count;
        }

        private FishingCageConfig GetConfig()
        {
            foreach (var config in configs)
            {
                if (_fishingCage.baitItemValue >= config.baitValueRequirement)
                    return config;
            }
            // Reached when no tier's requirement is met. For example, a single tier needing 10
            // with a bait value of 5 throws here.
            throw new Exception(string.Format("无法获取Value:{0}对应的捕鱼配置", _fishingCage.baitItemValue));
        }
    }
}
