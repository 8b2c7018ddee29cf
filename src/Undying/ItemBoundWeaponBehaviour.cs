/*
 * Ties a weapon behaviour to one inventory item. Bind stores the item reference and initialises
 * the weapon from the database entry for that item's id. The overridden factor properties then
 * read the item's enhancement values through ItemService. Each physics step, the item's endurance
 * can switch on a material effect; attacks are refused once endurance reaches zero; each
 * CostEndurance call removes one point and raises OnEnduranceChanged. Most factor properties call
 * GetItemInfo on ItemRef directly, so Bind must have run with a valid reference before they are
 * read.
 */
using System;
using Undying.Inventory;
using Undying.Item;

namespace Undying
{
    public abstract class ItemBoundWeaponBehaviour : WeaponBehaviour
    {
        public ItemReference ItemRef { get; private set; }

        /// <summary>
        /// Falls back to ItemInfo.Null when the reference is not valid, so Slice and
        /// SliceTriggerProbability pass ItemInfo.Null instead of reading through an invalid
        /// reference.
        /// </summary>
        public ItemInfo Item => ItemRef.IsValid() ? ItemRef.GetItemInfo() : ItemInfo.Null;

        /// <summary>
        /// Depends only on the item id: it is the rain multiplier when this weapon is affected by
        /// rain, otherwise 0.
        /// </summary>
        public override float WeatherDamageReducedFactor =>
            CalculateWeaponWeatherDamageReducedFactor(ItemRef.ItemId);
        public override float SharpWeaponDamageIncreasedFactor => Service.ItemService.CalculateSharpWeaponIncreasedDamageFactor(ItemRef.GetItemInfo());
        public override float CriticalDamageIncreasedFactorToZombie => CalculateToZombieCriticalIncreasedDamageFactor(ItemRef.GetItemInfo());
        public override float CriticalDamageIncreasedFactor => CalculateCriticalIncreasedDamageFactor(ItemRef.GetItemInfo());
        public override float ExecutionDamageIncreasedFactor => CalculateExecutionIncreasedDamageFactor(ItemRef.GetItemInfo());
        public override float FinalComboAttackDamageIncreasedFactor => CalculateFinalComboAttackIncreasedDamageFactor(ItemRef.GetItemInfo());
        public override float WeaponEnhanceHitBackForceFactorToZombie => CalculateToZombieCriticalIncreasedPushBackForceFactor(ItemRef.GetItemInfo());
        public float LightweightIncreasedActionSpeedFactor => CalculateLightweightIncreasedActionSpeedFactor(ItemRef.GetItemInfo());
        public override float AttackDownDamageIncreasedFactor => CalculateAttackDownDamageIncreasedFactor(ItemRef.GetItemInfo());

        public void Bind(ItemReference itemReference)
        {
            ItemRef = itemReference;
            // ItemRef is assigned first because the weapon data is looked up by its ItemId; Init
            // also decides whether the weapon stays visible while attacking.
            Init(SingletonData.WeaponDatabase.GetWeaponData(ItemRef.ItemId));
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Comparing with ItemReference.Null skips unbound weapons. When endurance is within
            // 0.1 of 1, for example exactly 1, the low-endurance material effect is switched on.
            if (!ItemRef.Equals(ItemReference.Null))
            {
                var endurance = ItemRef.Endurance;
                var diff = Math.Abs(endurance - 1);
                if (diff < 0.1f)
                {
                    SetLowEnduranceEffect(true);
                }
            }
        }


        public virtual void CostEndurance()
        {
            // No endurance is spent while the game is in the RTD state or when the reference is
            // invalid; otherwise one point is removed and listeners are notified.
            if (Service.GameStateService.CurrentGameState == Service.GameState.RTD)
            {
                return;
            }
            if (!ItemRef.IsValid())
            {
                return;
            }
            ItemRef.ChangeEndurance(-1);
            CallOnEnduranceChanged();
        }


        public override bool CheckAttackCondition()
        {
            // Base conditions are checked first; after that, an item with endurance 0 or less
            // cannot attack.
            if (!base.CheckAttackCondition())
            {
                return false;
            }
            if (ItemRef.Endurance <= 0)
            {
                return false;
            }

            return true;
        }


        public string GetEnduranceInfo()
        {
            if (!ItemRef.IsValid())
            {
                return string.Empty;
            }
            var itemInfo = ItemRef.GetItemInfo();
            // Formats current over maximum endurance, such as "37/50"; an invalid reference gives
            // an empty string instead.
            return $"{itemInfo.endurance}/{itemInfo.GetMaxEndurance()}";
        }

        #region Slice

        public override bool Slice
        {
            // Slicing is on when the CutBody enhancement level is zero or higher.
            get { return Service.ItemService.GetItemEnhanceLevel(this.Item, "CutBody") >= 0; }
        }

        public override float SliceTriggerProbability
        {
            get { return Service.ItemService.GetWeaponEnhanceFloatValue<CutBody>("CutBody", this.Item); }
        }

        #endregion

        private static float CalculateLightweightIncreasedActionSpeedFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<Lightweight>("Lightweight", item);
        }

        private static float CalculateToZombieCriticalIncreasedPushBackForceFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<PreciseAttackPushForceToZombie>("PreciseAttackPushForceToZombie", item);
        }

        private static float CalculateFinalComboAttackIncreasedDamageFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<FinalComboAttackDamage>("FinalComboAttackDamage", item);
        }

        private static float CalculateExecutionIncreasedDamageFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<Execution>("Execution", item);
        }

        private static float CalculateCriticalIncreasedDamageFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<IncreasePreciseAttackDamage>("IncreasePreciseAttackDamage", item);
        }

        private static float CalculateToZombieCriticalIncreasedDamageFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<IncreasePreciseAttackDamageToZombie>("IncreasePreciseAttackDamageToZombie", item);
        }

        /// <summary>
        /// Reads the Execution enhancement, so it returns the same value as
        /// CalculateExecutionIncreasedDamageFactor.
        /// </summary>
        private float CalculateAttackDownDamageIncreasedFactor(ItemInfo item)
        {
            return Service.ItemService.GetWeaponEnhanceFloatValue<Execution>("Execution", item);
        }
    }
}
