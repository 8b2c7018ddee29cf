/*
 * Data record for one craft recipe: the output item and count, up to four material slots, allowed
 * platform ids, time, power and cooperation flags. The display name and description come from
 * translation terms when those are set, and otherwise from the target item's own text.
 * GetMaterials turns the filled slots into a material list, and GetId exposes the craft id as the
 * record key.
 */
using System.Collections.Generic;
using SF;
using Undying.Service;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Data/CraftData")]
    public class CraftDataAsset : IGameData, ICraftData
    {
        [FieldCopyMark]
        public string _craftId;
        public string titleTerm;
        public string describeTerm;
        [FieldCopyMark]
        public string _targetItemId;
        [FieldCopyMark]
        public int _targetItemNum;
        /// <summary>
        /// Platform ids this recipe appears on; CraftDatabase matches food recipes against entries
        /// made of craft_platform_food_ plus a level number.
        /// </summary>
        public string[] _platforms;
        [FieldCopyMark]
        public string _mat1;
        [FieldCopyMark]
        public int _mat1Num;
        [FieldCopyMark]
        public string _mat2;
        [FieldCopyMark]
        public int _mat2Num;
        [FieldCopyMark]
        public string _mat3;
        [FieldCopyMark]
        public int _mat3Num;
        [FieldCopyMark]
        public string _mat4;
        [FieldCopyMark]
        public int _mat4Num;
        [FieldCopyMark]
        public float _timeConsumeMin;
        [FieldCopyMark]
        public bool _cooperate;
        [FieldCopyMark]
        public bool _ignoreCodyAbility;
        [FieldCopyMark]
        public float _powerCost;
        [FieldCopyMark]
        public bool _forceNeedPower;
        public string CraftId => _craftId;
        /// <summary>
        /// An empty title term falls back to the target item's name, so recipes need not carry
        /// their own text.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(titleTerm))
                {
                    return LanguageService.GetTranslation(titleTerm);
                }
                return ItemService.GetItemName(_targetItemId);
            }
        }
        /// <summary>
        /// Uses the same fallback, taking the target item's description when no term is set.
        /// </summary>
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(describeTerm))
                {
                    return LanguageService.GetTranslation(describeTerm);
                }
                return ItemService.GetItemDescription(_targetItemId);
            }
        }
        /// <summary>
        /// Tuple of output item id and count; each recipe names exactly one target item.
        /// </summary>
        public (string, int) TargetItem => (_targetItemId, _targetItemNum);
        public string[] Platforms => _platforms;
        public string Mat1 => _mat1;
        public int Mat1Num => _mat1Num;
        public string Mat2 => _mat2;
        public int Mat2Num => _mat2Num;
        public string Mat3 => _mat3;
        public int Mat3Num => _mat3Num;
        public string Mat4 => _mat4;
        public int Mat4Num => _mat4Num;
        public float TimeConsumeMin => _timeConsumeMin;
        public bool Cooperate => _cooperate;
        public bool IgnoreCodyAbility => _ignoreCodyAbility;
        public float PowerCost => _powerCost;
        public bool ForceNeedPower => _forceNeedPower;
        /// <summary>
        /// Plain string equality against the single target id.
        /// </summary>
        public bool TargetItemContains(string itemId)
        {
            return _targetItemId == itemId;
        }
        public override string GetId()
        {
            return _craftId;
        }
        /// <summary>
        /// Adds a slot only when its id is non-empty and its count is non-zero, keeping slot order.
        /// Example: Mat1 wood×2, Mat2 empty, Mat3 stone×0 and Mat4 rope×1 give [wood×2, rope×1].
        /// </summary>
        public ItemMaterial[] GetMaterials()
        {
            List<ItemMaterial> materials = new List<ItemMaterial>();
            if (!string.IsNullOrEmpty(Mat1) && Mat1Num != 0)
            {
                materials.Add(new ItemMaterial
                {
                    itemId = Mat1,
                    count = Mat1Num
                });
            }
            if (!string.IsNullOrEmpty(Mat2) && Mat2Num != 0)
            {
                materials.Add(new ItemMaterial
                {
                    itemId = Mat2,
                    count = Mat2Num
                });
            }
            if (!string.IsNullOrEmpty(Mat3) && Mat3Num != 0)
            {
                materials.Add(new ItemMaterial
                {
                    itemId = Mat3,
                    count = Mat3Num
                });
            }
            if (!string.IsNullOrEmpty(Mat4) && Mat4Num != 0)
            {
                materials.Add(new ItemMaterial
                {
                    itemId = Mat4,
                    count = Mat4Num
                });
            }
            return materials.ToArray();
        }
    }
}
