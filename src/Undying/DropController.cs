/*
 * Decides whether loot drops and which entry drops, using either a DropData asset or an inline
 * SceneDropData table. Assigning either one through its property builds _choiceRecord, which holds
 * cumulative chances scaled to the range 0 to 1. A uniform random value then picks the first entry
 * whose threshold is above it. TriggerDrop runs once per controller: it rolls the overall drop
 * chance and spawns the chosen item either as a world item or as a search-point drop, depending on
 * the DropType. GenerateShouldDrop and GenerateDropItem expose the same rolls without spawning
 * anything.
 */
using SF;
using UnityEngine;
using Undying.Item;
using Undying.Service;

namespace Undying {
    public class DropController {
        [System.Serializable]
        public class SceneDropData {
            [System.Serializable]
            public class DropCellData {
                public float _chance;
                public string _itemId;
                public int _count;
            }

            public DropCellData[] _dropCells;
            /// <summary>
            /// Compared against Random.value with &lt;=, so 1.0 always rolls a drop and 0 drops
            /// only on a roll of exactly 0.
            /// </summary>
            public float _dropChance = 1.0f;
        }

        /// <summary>
        /// DT_ITEM spawns a world item in TriggerDrop. Any other value spawns a search-point drop.
        /// </summary>
        public DropType _dt;

        private SceneDropData _sceneDropData;
        private DropData _dropData;

        /// <summary>
        /// Cumulative, scaled thresholds, one per drop cell. They come from whichever data property
        /// was assigned last.
        /// </summary>
        private float[] _choiceRecord;

        /// <summary>
        /// Set by the first TriggerDrop so the drop happens at most once. It is public, so other
        /// code can read or clear it.
        /// </summary>
        public bool _triggerFlag = false;

        public static DropController CreateDropController(SceneDropData dropData, DropType dt) {
            var ret = new DropController();
            // Assigns through the property so the setter builds _choiceRecord.
            ret.sceneDropData = dropData;
            ret._dt = dt;
            return ret;
        }

        public static DropController CreateDropController(DropData dropData, DropType dt) {
            var ret = new DropController();
            ret.dropData = dropData;
            ret._dt = dt;
            return ret;
        }

        public SceneDropData sceneDropData {
            get { return _sceneDropData; }
            set {
                _sceneDropData = value;
                if (_sceneDropData == null) {
                    return;
                }

                // Example: chances 1, 1, 2 give running sums 1, 2, 4, and dividing by 4 gives
                // thresholds 0.25, 0.5, 1.0, so a roll of 0.3 picks the second cell. If every
                // chance is 0, the thresholds become NaN and no cell is ever picked.
                var frs = _sceneDropData._dropCells;
                _choiceRecord = new float[frs.Length];

                float sum = 0.0f;
                for (int i = 0; i < frs.Length; i++) {
                    sum += frs[i]._chance;
                    _choiceRecord[i] = sum;
                }

                for (int i = 0; i < frs.Length; i++) {
                    _choiceRecord[i] = _choiceRecord[i] / sum;
                }
            }
        }

        public DropData dropData {
            get { return _dropData; }
            set {
                _dropData = value;

                if (_dropData == null) {
                    return;
                }

                // Built the same way as for sceneDropData, from the DropData cells' _chance
                // values. It replaces any table built from scene data.
                var frs = _dropData._dropCells;
                _choiceRecord = new float[frs.Length];

                float sum = 0.0f;
                for (int i = 0; i < frs.Length; i++) {
                    sum += frs[i]._chance;
                    _choiceRecord[i] = sum;
                }

                for (int i = 0; i < frs.Length; i++) {
                    _choiceRecord[i] = _choiceRecord[i] / sum;
                }
            }
        }

        public void TriggerDrop(Vector3 pos) {
            // 重复调用，无效果
            if (_triggerFlag) {
                return;
            }
            _triggerFlag = true;

            // 判定是否要掉落
            bool _isDrop = false;
            // DropData takes priority. The scene table's chance is used only when no DropData is
            // set.
            if (_dropData != null)
            {
                if (Random.value <= _dropData._dropChance)
                {
                    _isDrop = true;
                }
            }
            else
            {
                if (Random.value <= _sceneDropData._dropChance)
                {
                    _isDrop = true;
                }
            }
            if (_isDrop)
            {
                // 计算掉哪个
                float compareFlag = Random.value;

                string itemId = null;
                int count = 1;
                float endurance = 1.0f;

                for (int i = 0; i < _choiceRecord.Length; i++)
                {
                    if (compareFlag < _choiceRecord[i])
                    {
                        if (_dropData != null)
                        {
                            itemId = _dropData._dropCells[i].items.ItemId;
                            count = _dropData._dropCells[i].items.Count;
                            endurance = _dropData._dropCells[i].items.Endurance;
                        }
                        else
                        {
                            itemId = _sceneDropData._dropCells[i]._itemId;
                            count = _sceneDropData._dropCells[i]._count;
                            endurance = 1.0f;
                        }
                        break;
                    }
                }

                // Nothing spawns when no cell was chosen or the chosen cell has no item id.
                // _triggerFlag stays set either way.
                if (string.IsNullOrEmpty(itemId))
                {
                    return;
                }

                // World items scatter within a 0.5 radius of pos, and when the result is an
                // ItemInstance, SetPickAddExp is called on it.
                if (_dt == DropType.DT_ITEM)
                {
                    ItemInfo info = ItemService.CreateItemInfo(itemId, count, endurance);
                    var insItem = ItemService.DropItemAtCircleRandom(info, pos, 0.5f) as ItemInstance;
                    if (insItem != null)
                    {
                        insItem.SetPickAddExp();
                    }
                }
                else
                {
                    // Other drop types instantiate the SearchDrop prefab and initialise it at pos
                    // with the chosen id and count. Endurance is not passed.
                    var dropItem = SUtils.InstantiatePrefabAsset("Assets/_GameAssets/Groups/Actor/SearchPoint/SearchDrop.prefab").GetComponent<SearchItemDrop>();
                    dropItem.Init(pos, itemId, count);
                }
            }
        }
        

        /// <summary>
        /// Reads only _dropData, so it needs a controller built from DropData. It leaves
        /// _triggerFlag untouched.
        /// </summary>
        public bool GenerateShouldDrop()
        {
            return Random.value <= _dropData._dropChance;
        }

        /// <summary>
        /// Makes the same weighted pick as TriggerDrop, but with no drop-chance roll and no
        /// once-only flag. It returns ItemInfo.Null when no threshold is above the roll.
        /// </summary>
        public ItemInfo GenerateDropItem()
        {
            // 计算掉哪个
            float compareFlag = Random.value;

            for (int i = 0; i < _choiceRecord.Length; i++)
            {
                if (compareFlag < _choiceRecord[i])
                {
                    string itemId = null;
                    int count = 1;
                    float endurance = 1.0f;

                    if (_dropData != null)
                    {
                        itemId = _dropData._dropCells[i].items.ItemId;
                        count = _dropData._dropCells[i].items.Count;
                        endurance = _dropData._dropCells[i].items.Endurance;
                    }
                    else
                    {
                        // Scene-table cells carry no endurance, so 1.0 is used.
                        itemId = _sceneDropData._dropCells[i]._itemId;
                        count = _sceneDropData._dropCells[i]._count;
                        endurance = 1.0f;
                    }

                    return ItemService.CreateItemInfo(itemId, count, endurance);

                }
            }
            
            return ItemInfo.Null;
        }
    }
}
