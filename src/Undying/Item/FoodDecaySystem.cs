/*
 * Game system that ages food in each collected item container. When the system starts running, it
 * gathers containers once: the actors in all world levels, plus the common inventory, the car and
 * the mine rail cart cabin. Then, every sixty ticks, it passes the total game seconds and a
 * combined decay multiplier to each container's UpdateEndurance.
 */
using System.Collections.Generic;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Service;
using Undying.World;
using UnityEngine;
//腐败速度系统

namespace Undying.Item
{
    [CreateAssetMenu(menuName = "Undying/Systems/Item/ItemDecaySystem")]
    public class FoodDecaySystem : GameSystemBase
    {
        [SerializeField] private float rainDecayRate = 3f; // 下雨时腐败加速倍数
        [SerializeField] private DifficultySystem difficultySystem;
        /// <summary>
        /// A set, so a container that is both a level actor and one of the fixed containers is
        /// updated only once per pass.
        /// </summary>
        private HashSet<IItemContainer> _itemContainers = new HashSet<IItemContainer>();
        private List<GameObject> _containerObjects;

        protected override void OnLoad()
        {
            _containerObjects = new List<GameObject>();
            _itemContainers = new HashSet<IItemContainer>();
        }

        protected override void OnUnload()
        {
            _containerObjects.Clear();
            _containerObjects = null;

            _itemContainers.Clear();
            _itemContainers = null;
        }

        protected override void OnStartRunning()
        {
            base.OnStartRunning();

            // Collection happens only here, so containers that appear later are not updated until
            // the system starts running again.
            CollectItemContainer();
        }

        protected override void OnUpdatePerSixtyTick()
        {
            var time = TimeService.GetGameTotalSeconds();

            // 获取腐败加速倍数
            var rainMultiplier = WeatherService.CheckCurrentLevelIsRaining() ? rainDecayRate : 1f;

            var difficultyMultiplier = difficultySystem.GetFoodCorruptionSpeedScale();

            // The rain and difficulty factors multiply: rain with rainDecayRate 3 and a difficulty
            // scale of 1.5 gives 4.5, while dry weather gives just 1.5.
            var decayMultiplier = rainMultiplier * difficultyMultiplier;


            foreach (var container in _itemContainers)
            {
                // The null check covers fixed containers that may be absent, such as the cabin
                // when the cast to MineRailCartCabin yields null.
                container?.UpdateEndurance(time, decayMultiplier);
            }
        }

        /// <summary>
        /// 收集物品容器
        /// </summary>
        private void CollectItemContainer()
        {
            _itemContainers.Clear();


            // 收集Level中所有物品容器
            foreach (var levelKVP in GameWorldBase.Instance.levels)
            {
                var level = levelKVP.Value;
                if (level == null) continue;

                foreach (var actorKVP in level.Actors)
                {
                    if (actorKVP.Value is IItemContainer itemContainer)
                    {
                        _itemContainers.Add(itemContainer);
                    }
                }
            }

            // 收集特殊的固定物品容器
            _itemContainers.Add(InventoryService.CommonInventory);
            _itemContainers.Add(GameWorldBase.Instance.Car);
            _itemContainers.Add(GameWorldBase.Instance.mineRailCartCabin as MineRailCartCabin);
        }
    }
}
