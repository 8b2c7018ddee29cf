/*
 * Holds the player car's saved state and the scene behaviour that binds it, keeps its endurance
 * and gasoline bars in step, and applies upgrades, repairs and refuelling. PlayerCar is the
 * serialized storage actor carrying level, endurance and gas count. PlayerCarBehaviour reads
 * limits from MapSystem and redraws the affected bar after Bind and after each change.
 */
using UnityEngine;
using Undying.Actor;
using Undying.Inventory;
using Undying.Service;
using Undying.World;

namespace Undying
{
    /// <summary>
    /// Serializable slot storage that also carries the car's upgrade level, current endurance and
    /// fuel units.
    /// </summary>
    [System.Serializable]
    public class PlayerCar : StorageBoxBase<ItemSlot>
    {
        public int level;
        public int endurance;
        public int gasCount;
    }

    public class PlayerCarBehaviour : MonoActorBehaviour<PlayerCar>
    {
        [SerializeField]
        private MapSystem mapSystem;
        [SerializeField]
        private ProgressBarUI enduranceProgressBar;
        [SerializeField]
        private ProgressBarUI gasolineProgressBar;

        private PlayerCar _actor;

        /// <summary>
        /// Binds to the car held by the game world singleton, then draws both bars at their current
        /// ratios without animation.
        /// </summary>
        public override void Bind(PlayerCar actor)
        {
            _actor = GameWorldBase.Instance.Car;
            RefreshEnduranceProgressBar();
            RefreshGasolineProgressBar();
        }

        /// <summary>
        /// A fresh actor is stamped with this behaviour's actor id hash and serialized id bytes.
        /// </summary>
        public override PlayerCar Get_NewActor()
        {
            return new PlayerCar()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }

        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return "汽车";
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

        public PlayerCar Actor => _actor;

        /// <summary>
        /// Limits and current values come from MapSystem, not from the bound actor's fields.
        /// </summary>
        public int GetCurrentEndurance()
        {
            return mapSystem.GetCarCurrentEndurance();
        }

        public int GetMaxEndurance()
        {
            return mapSystem.GetCarMaxEndurance();
        }

        public int GetMaxLevel()
        {
            return mapSystem.GetCarMaxLevel();
        }

        public int GetMaxGasolineCount()
        {
            return mapSystem.GetCarMaxGasoline();
        }

        public int GetCurrentGasolineCount()
        {
            return mapSystem.GetCarCurrentGasoline();
        }

        /// <summary>
        /// Only the endurance bar is redrawn, because upgrading refills endurance but leaves gas
        /// unchanged.
        /// </summary>
        public void Upgrade()
        {
            UpgradeCar();
            RefreshEnduranceProgressBar();
        }

        /// <summary>
        /// Restores endurance to the current maximum and sets the bar directly, using the same
        /// ratio that GetEnduranceProgress computes.
        /// </summary>
        public void Fix()
        {
            _actor.endurance = GetMaxEndurance();
            enduranceProgressBar.SetValueWithoutAnimation(
                (float)_actor.endurance / (float)GetMaxEndurance());
        }

        /// <summary>
        /// Each item unit adds GetGasCountPerGasoline fuel units, and the total is clamped between
        /// 0 and the maximum. With 30 units, 2 items at 25 each and a maximum of 60, the sum of 80
        /// is clamped to 60.
        /// </summary>
        public void AddGasoline(Undying.Item.ItemInfo item)
        {
            Actor.gasCount = Mathf.Clamp(Actor.gasCount + item.count * mapSystem.GetGasCountPerGasoline(), 0, GetMaxGasolineCount());
            RefreshGasolineProgressBar();
        }

        private void RefreshEnduranceProgressBar()
        {
            enduranceProgressBar.SetValueWithoutAnimation(GetEnduranceProgress());
        }

        private float GetEnduranceProgress()
        {
            return (float)_actor.endurance / (float)GetMaxEndurance();
        }

        private void RefreshGasolineProgressBar()
        {
            gasolineProgressBar.SetValueWithoutAnimation(GetGasolineProgress());
        }

        private float GetGasolineProgress()
        {
            return (float)_actor.gasCount / (float)GetMaxGasolineCount();
        }

        /// <summary>
        /// The level rises by one but is clamped to the last config index, so with 3 configs a car
        /// at level 2 stays at 2. Endurance is refilled, and slots are only added, never removed,
        /// until the list reaches the new level's slot count. The achievement fires whenever the
        /// resulting level equals MapSystem's maximum, including repeat upgrades at the cap.
        /// </summary>
        private void UpgradeCar()
        {
            var configs = mapSystem.CarLevelConfigs;
            _actor.level = Mathf.Clamp(_actor.level + 1, 0, configs.Length - 1);
            _actor.endurance = mapSystem.GetCarMaxEndurance();

            var slotCount = configs[_actor.level].slotCount;

            while (_actor.slots.Count < slotCount)
            {
                _actor.slots.Add(new ItemSlot());
            }

            if (_actor.level == GetMaxLevel())
            {
                AchievementService.TriggerAchievement("Ach_HomeCarMaster");
            }
        }
    }
}
