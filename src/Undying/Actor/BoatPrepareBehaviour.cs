/*
 * Runs the boat repair point as a two-stage item sink bound to a saved BoatPrepareActor: first the
 * fix requirements, then, if any are configured, the hoarding requirements. OpenBoatPrepare builds
 * a material area from bag totals and an empty requirement area as long as the requirement list.
 * The Send methods move single units between the two areas, and MainPlayerPrepareBoatDone commits
 * the staged counts through UpdateBoatPrepare before clearing both. The Send and Update methods
 * need Open to have run first, and every member reading level or counts needs Bind or Get_NewActor
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.Actor
{
    public class BoatPrepareBehaviour : MonoActorBehaviour<BoatPrepareActor>, Interaction.IInteractTarget, IProgressReader,IStudyTarget
    {
        /// <summary>
        /// Saved state holding level, counts and the done flag; set by Bind or Get_NewActor.
        /// </summary>
        private BoatPrepareActor _boatPrepareActor;
        
        /// <summary>
        /// Template requirements for the Broken stage; stages count progress on copies made by
        /// GetItemRequirementCopy, so deliveries do not change these templates.
        /// </summary>
        [SerializeField] private List<BoatItemRequirement> itemRequirementsFix;

        /// <summary>
        /// Template requirements for the hoarding stage; a null or empty list makes finishing the
        /// repair finish the whole preparation.
        /// </summary>
        [SerializeField] private List<BoatItemRequirement> itemRequirementsHoarding;
        
        /// <summary>
        /// Read through ApCost: this one while the level is Broken, ApCostHoarding at any other
        /// level.
        /// </summary>
        [SerializeField] private float ApCostFix;
        [SerializeField] private float ApCostHoarding;
        

        /// <summary>
        /// Raised when the last stage is fulfilled, after the done flag is set and the progress bar
        /// hidden.
        /// </summary>
        [SerializeField] private VoidEvent OnPrepareAllDone;
        
        [SerializeField] private PlantProgressBar progressBar;
        [SerializeField] private GameObject brokenModel;
        [SerializeField] private GameObject fixedModel;
        [SerializeField] private Transform studyAnchor;
        
        /// <summary>
        /// Bag totals, one slot per distinct required item id; emptied slots become ItemInfo.Null
        /// so GetMaterialsInsertIndex can reuse them.
        /// </summary>
        private ItemInfo[] _materialsArea;
        /// <summary>
        /// Units staged for delivery, aligned by index with the actor's requirement list; slot i
        /// stays Null until something is staged for requirement i.
        /// </summary>
        private ItemInfo[] _requirementsArea;
        
        public Transform StudyAnchor => studyAnchor ? studyAnchor : transform;
        
        public GameObject GameObject => gameObject;

        public BoatPrepareLevel Level => _boatPrepareActor.level;

        public bool IsAllPrepareDone => _boatPrepareActor.isAllPrepareDone;
        
        /// <summary>
        /// MainPlayer acts as a lock: while a player is preparing the boat, no new interaction is
        /// allowed.
        /// </summary>
        public bool CanInteract => !IsAllPrepareDone && MainPlayer == null;

        public float ApCost => _boatPrepareActor.level == BoatPrepareLevel.Broken ? ApCostFix : ApCostHoarding;

        public bool Prepared => _boatPrepareActor.level != BoatPrepareLevel.Broken;

        public Transform CodyAnchor => transform;

        public IMainPlayer MainPlayer { get; private set; }

        /// <summary>
        /// Returns a new array so callers cannot replace slots of the staging area; reading it
        /// while the area is closed throws, because the backing array is null.
        /// </summary>
        public ItemInfo[] MaterialArea
        {
            get
            {
                ItemInfo[] materialArea = new ItemInfo[_materialsArea.Length];
                _materialsArea.CopyTo(materialArea, 0);
                return materialArea;
            }
        }

        public ItemInfo[] RequirementArea
        {
            get
            {
                ItemInfo[] requirementArea = new ItemInfo[_requirementsArea.Length];
                _requirementsArea.CopyTo(requirementArea, 0);
                return requirementArea;
            }
        }

        /// <summary>
        /// A new array holding the actor's own requirement objects rather than copies of them.
        /// </summary>
        public BoatItemRequirement[] SampleRequirementArea
        {
            get
            {
                BoatItemRequirement[] requirementArea = new BoatItemRequirement[_boatPrepareActor.itemRequirements.Count];
                _boatPrepareActor.itemRequirements.ToArray().CopyTo(requirementArea, 0);
                return requirementArea;
            }
        }

        //===============================================================================================================

        private void Awake()
        {
            // Both models start hidden; Bind or Get_NewActor then shows the one matching the
            // stage.
            brokenModel.SetActive(false);
            fixedModel.SetActive(false);
        }

        /// <summary>
        /// 打开船交互点。
        /// 新建 SampleItemRequirementArea 用于 UI 显示。
        /// 获取船工的材料列表，如果英雄有对应材料，放置到 MaterialArea 用于 UI 显示。
        /// </summary>
        public void OpenBoatPrepare()
        {
            // Each slot holds the bag total of one required item, even when that total is 0.
            _materialsArea = GetMaterialsFromPlayerBagByRequirements(_boatPrepareActor.itemRequirements);
            _requirementsArea = new ItemInfo[_boatPrepareActor.itemRequirements.Count];
            for (int i = 0; i < _boatPrepareActor.itemRequirements.Count; i++)
            {
                // Every staging slot starts empty; nothing reaches the actor until
                // UpdateBoatPrepare.
                _requirementsArea[i] = ItemInfo.Null;
            }
        }

        /// <summary>
        /// 关闭船交互点。
        /// 清空材料区与需求区。
        /// </summary>
        public void CloseBoatPrepare(bool isCancelCall = false)
        {
            // Dropping both arrays discards any staged units; only UpdateBoatPrepare writes them
            // into the actor.
            _materialsArea = null;
            _requirementsArea = null;
        }

        public void UpdateBoatPrepare()
        {
            // Adds each staged count to its requirement, so the staging area must still be open
            // and index-aligned with the current list. Example: currCount 2 plus 3 staged gives 5;
            // if that fulfils it and every other requirement is fulfilled too, the stage ends.
            bool allDone = true;
            for (int i = 0; i < _boatPrepareActor.itemRequirements.Count; i++)
            {
                _boatPrepareActor.itemRequirements[i].currCount += _requirementsArea[i].count;
                if (!_boatPrepareActor.itemRequirements[i].IsFullfilled)
                {
                    allDone = false;
                }
            }
            
            if (allDone)
            {
                if (_boatPrepareActor.level == BoatPrepareLevel.Broken)
                {
                    brokenModel.SetActive(false);
                    fixedModel.SetActive(true);
                    // Moving to the hoarding stage swaps in fresh zero-count copies of the
                    // hoarding list and returns, leaving isAllPrepareDone false.
                    if (itemRequirementsHoarding != null && itemRequirementsHoarding.Count != 0) // 修复完成，囤物资阶段
                    {
                        Debug.Log("船交互点升级为囤物资状态！");
                        _boatPrepareActor.level = BoatPrepareLevel.Fix;
                        _boatPrepareActor.itemRequirements = GetItemRequirementCopy(BoatPrepareLevel.Fix);
                        return;
                    }
                    else // 修复完成
                    {
                        Debug.Log("船交互点囤物资完成！");
                        // With no hoarding list, finishing the repair also finishes the whole
                        // preparation.
                        _boatPrepareActor.isAllPrepareDone = true;
                        progressBar.gameObject.SetActive(false);
                        OnPrepareAllDone?.Raise();
                    }
                }
                else // 囤物资完成
                {
                    Debug.Log("船交互点囤物资完成！");
                    _boatPrepareActor.isAllPrepareDone = true;
                    progressBar.gameObject.SetActive(false);
                    OnPrepareAllDone?.Raise();
                }
            }

            // Reached after the counts are added, including after the done branches.
            RefreshProgressBar();
        }

        /// <summary>
        /// Checks the current stage's template list against the inventory: true as soon as any one
        /// required item has a count above zero, false at any level other than Broken or Fix.
        /// </summary>
        public bool CheckTeamHasMaterial()
        {
            if (_boatPrepareActor.level == BoatPrepareLevel.Broken)
            {
                foreach (var item in itemRequirementsFix)
                {
                    if (Service.InventoryService.GetInventoryItemCount(item.item.itemId) > 0)
                    {
                        return true;
                    }
                }
            }
            else if (_boatPrepareActor.level == BoatPrepareLevel.Fix)
            {
                foreach (var item in itemRequirementsHoarding)
                {
                    if (Service.InventoryService.GetInventoryItemCount(item.item.itemId) > 0)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        public void MainPlayerPrepareBoat()
        {
            // Setting MainPlayer here makes CanInteract false until Done or Fail clears it.
            MainPlayer = Service.CharacterService.GetMainPlayer();
            MainPlayer.PrepareBoat(gameObject);
        }

        public void MainPlayerPrepareBoatDone()
        {
            // Committed before CloseBoatPrepare, since closing drops the staged counts.
            UpdateBoatPrepare();
            MainPlayer = null;
            CloseBoatPrepare();
        }

        public void MainPlayerPrepareBoatFail()
        {
            // Failure skips UpdateBoatPrepare, so staged units are discarded and no requirement
            // changes.
            MainPlayer = null;
            CloseBoatPrepare();
        }

        public void SendOneMaterialToRequirementArea(int materialIndex)
        {
            // Checked first; Null slots and zero counts are then ignored without a log.
            if (materialIndex < 0 || materialIndex >= _materialsArea.Length)
            {
                Debug.LogError("materialIndex越界");
                return;
            }
            ItemInfo material = _materialsArea[materialIndex];
            if (material.Equals(ItemInfo.Null) || material.count <= 0)
            {
                return;
            }

            int insertIndex = GetRequirementsInsertIndex(material.itemId);
            if (insertIndex < 0)
            {
                return;
            }
            // Staging stops at NeedCount. Example: with NeedCount 3 and 3 already staged, the unit
            // stays in the material area.
            if (_boatPrepareActor.itemRequirements[insertIndex].IsFullfilled || _boatPrepareActor.itemRequirements[insertIndex].NeedCount <= _requirementsArea[insertIndex].count)
            {
                return;
            }
            if (insertIndex >= 0)
            {
                if (_requirementsArea[insertIndex].Equals(ItemInfo.Null))
                {
                    _requirementsArea[insertIndex] = Service.ItemService.CreateItemInfo(material.itemId, 1);
                }
                else
                {
                    _requirementsArea[insertIndex].count++;
                }
            }
            
            // A slot that reaches zero becomes ItemInfo.Null rather than holding count 0.
            if (material.count == 1)
            {
                _materialsArea[materialIndex] = ItemInfo.Null;
            }
            else
            {
                _materialsArea[materialIndex].count--;
            }
        }

        public void SendOneMaterialToMaterialArea(int requirementIndex)
        {
            if (requirementIndex < 0 || requirementIndex >= _requirementsArea.Length)
            {
                Debug.LogError("requirementIndex越界");
                return;
            }
            ItemInfo material = _requirementsArea[requirementIndex];
            if (material.Equals(ItemInfo.Null))
            {
                return;
            }

            // Goes back to the slot already holding this item id, or to the first Null slot if
            // that id's slot was emptied.
            int insertIndex = GetMaterialsInsertIndex(material.itemId);
            if (insertIndex >= 0)
            {
                if (_materialsArea[insertIndex].Equals(ItemInfo.Null))
                {
                    _materialsArea[insertIndex] = Service.ItemService.CreateItemInfo(material.itemId, 1);
                }
                else
                {
                    _materialsArea[insertIndex].count++;
                }
            }
            
            if (material.count == 1)
            {
                _requirementsArea[requirementIndex] = ItemInfo.Null;
            }
            else
            {
                _requirementsArea[requirementIndex].count--;
            }
        }
        
        /// <summary>
        /// Linear search by item id; the first match wins, and the result is -1 with an error log
        /// when the id is not required in the current stage.
        /// </summary>
        private int GetRequirementsInsertIndex(string itemId)
        {
            for (int i = 0; i < _boatPrepareActor.itemRequirements.Count; i++)
            {
                if (_boatPrepareActor.itemRequirements[i].item.itemId == itemId)
                {
                    return i;
                }
            }
            
            Debug.LogError($"ItemId为{itemId}的物品不在需求列表中");
            return -1;
        }

        /// <summary>
        /// The first pass looks for a slot with this item id, the second for an empty one. Example:
        /// with slots [wood 2, Null], a returned wood lands in slot 0; with [Null, rope 1], it
        /// lands in slot 0 as a new wood item.
        /// </summary>
        private int GetMaterialsInsertIndex(string itemId)
        {
            for (int i = 0; i < _materialsArea.Length; i++)
            {
                if (_materialsArea[i].itemId == itemId)
                {
                    return i;
                }
            }
            
            for (int i = 0; i < _materialsArea.Length; i++)
            {
                if (_materialsArea[i].Equals(ItemInfo.Null))
                {
                    return i;
                }
            }
            
            Debug.LogError($"ItemId为{itemId}的物品无法放入材料区域");
            return -1;
        }
        
        //===============================================================================================================
        // Private

        private void RefreshProgressBar()
        {
            // Progress is total delivered over total required across all requirements. Example: 2
            // of 5 and 1 of 5 give 3 / 10 = 0.3.
            float currCount = 0;
            float needCount = 0;
            foreach (var requirement in _boatPrepareActor.itemRequirements)
            {
                if (requirement != null)
                {
                    currCount += requirement.currCount;
                    needCount += requirement.item.count;
                }
            }
            progressBar.SetProgress(currCount / needCount);
        }

        private static ItemInfo[] GetMaterialsFromPlayerBagByRequirements(List<BoatItemRequirement> requirements)
        {
            // Requirement item ids must be distinct, since Dictionary.Add throws on a duplicate
            // key.
            Dictionary<string, int> itemCounts = new Dictionary<string, int>();

            foreach (var requirement in requirements)
            {
                itemCounts.Add(requirement.item.itemId, 0);
            }

            var bagItems = Service.InventoryService.CommonInventory.GetAllItem();
            // Sums every bag stack of a required id; ids that are not required are skipped.
            foreach (var item in bagItems)
            {
                if (itemCounts.ContainsKey(item.itemId))
                {
                    itemCounts[item.itemId] += item.count;
                }
            }

            return itemCounts.Select(pair => Service.ItemService.CreateItemInfo(pair.Key, pair.Value)).ToArray();
        }
        
        /// <summary>
        /// Builds new ScriptableObject instances sharing the template's item but with currCount 0,
        /// so delivery counts go onto the actor's copies and not into the serialized templates.
        /// Broken selects the fix list, any other level the hoarding list.
        /// </summary>
        private List<BoatItemRequirement> GetItemRequirementCopy(BoatPrepareLevel level)
        {
            List<BoatItemRequirement> itemRequirements = new List<BoatItemRequirement>();
            if (level == BoatPrepareLevel.Broken)
            {
                foreach (var requirement in itemRequirementsFix)
                {
                    var copy = ScriptableObject.CreateInstance<BoatItemRequirement>();
                    copy.item = requirement.item;
                    copy.currCount = 0;
                    itemRequirements.Add(copy);
                }
            }
            else
            {
                foreach (var requirement in itemRequirementsHoarding)
                {
                    var copy = ScriptableObject.CreateInstance<BoatItemRequirement>();
                    copy.item = requirement.item;
                    copy.currCount = 0;
                    itemRequirements.Add(copy);
                }
            }
            return itemRequirements;
        }
        
        // Implements ActorBehaviour<BoatPrepareActor> ================================================

        public override void Bind(BoatPrepareActor actor)
        {
            _boatPrepareActor = actor;
            // The fixed model is shown once the repair is done, so a boat saved in the hoarding
            // stage loads with the fixed model.
            if (_boatPrepareActor.isAllPrepareDone || _boatPrepareActor.level != BoatPrepareLevel.Broken)
            {
                brokenModel.SetActive(false);
                fixedModel.SetActive(true);
            }
            else
            {
                brokenModel.SetActive(true);
                fixedModel.SetActive(false);
            }
            // Refreshes from the restored counts so the bar matches the saved progress.
            RefreshProgressBar();
        }

        public override BoatPrepareActor Get_NewActor()
        {
            // A new actor starts at Broken with fresh copies of the fix list.
            var requirements = GetItemRequirementCopy(BoatPrepareLevel.Broken);
            var actor = new BoatPrepareActor
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                level = BoatPrepareLevel.Broken,
                itemRequirements = requirements
            };
            brokenModel.SetActive(true);
            fixedModel.SetActive(false);
            return actor;
        }

        // IInteractTarget ======================================================================

        public bool Available => true;

        /// <summary>
        /// Fixed interaction range of 10 units; Available is always true, and the stage and lock
        /// checks sit in CanInteract.
        /// </summary>
        public float InteractDistance => 10.0f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            // Never yields a target: the out value is null and the result false for every T.
            target = null;
            return false;
        }

        public float _Progress { get; set; }
    }
}
