/*
 * PlayerCharacter holds a player character's serializable state: a buff list, lazily created
 * attributes (Hp, Hunger, Thirsty, Temperature, SleepFlag), equipment slots stored as item guids,
 * the dying countdown and a copy of stored item slots. Poisoning, fog protection and action speed
 * are not stored but worked out from the buff list and the equipment. String-keyed
 * Get/SetAttributeValue and Get/SetAttributeRange let subclasses add their own ids and leave the
 * rest to this class. Damage goes to AnlingService or CodyService according to MemberType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Sirenix.OdinInspector;
using UnityEngine;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Service;
using Undying.World;
using Undying.Actor;

namespace Undying.GameCharacter
{
    [Serializable]
    public class PlayerCharacter : GameActor, IWorldCharacter, IPoisonable
    {
        /// <summary>
        /// Worked out from the buff list alone: true whenever any PoisoningBuff is present.
        /// </summary>
        public bool Poisoned
        {
            get
            {
                return this.buffs.Any(x => x is PoisoningBuff);
            }
        }

        /// <summary>
        /// Turning poisoning on adds a fresh PlayerFogPoisoningBuff with source "PoisonFog", but
        /// only when no PoisoningBuff is present, so repeated calls do not stack. Turning it off
        /// removes every PoisoningBuff at once, whatever its source.
        /// </summary>
        public void SetPoisoned(bool value)
        {
            var current = this.Poisoned;
            if (value && !current)
            {
                var buff = BuffService.GetBuffInstance("PlayerFogPoisoningBuff");
                buff.BuffSource         = "PoisonFog";
                this.Buffs.Add(buff);
                return;
            }
            if (!value && this.Poisoned)
            {
                this.Buffs.RemoveAll((x) => x is PoisoningBuff);
                return;
            }
        }
        
        /// <summary>
        /// Backing list for Buffs; Poisoned, IsAntiPoisonFog, GetActionSpeedScale and the buff
        /// lookups all scan it in order.
        /// </summary>
        [SerializeField]
        List<ICharacterBuff> buffs = new();
        
        public List<ICharacterBuff> Buffs => buffs;

        public bool DoYouStillExist()
        {
            return true;
        }
        /// <summary>
        /// Returns the first buff in list order that is of type T; if there is none, buff is null
        /// and the result is false.
        /// </summary>
        public bool TryGetBuff<T>(out IBuff buff)
        {
            buff = null;
            foreach (var b in this.Buffs)
            {
                if (b is T)
                {
                    buff = b;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Buffs that are not ICharacterBuff are dropped without notice, and so is a null argument.
        /// </summary>
        public void AddBuff(IBuff buffInstance)
        {
            var b = buffInstance as ICharacterBuff;
            if (b != null) this.Buffs.Add(b);
        }


        public Transform HeadTransform { get; }
        public Transform FootTransform { get; }
        public AttackTargetType AttackTargetType { get; }
        public int HitCostEndurance { get; }
        /// <summary>
        /// MemberType picks the service: Anling goes to AnlingService, and every other type, Cody
        /// included, goes to CodyService; both calls pass Monster as the reason.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            if (MemberType == MemberType.Anling)
            {
                AnlingService.ReduceHp(attackDamage.DamageValue, ReduceHpReasonType.Monster);
            }
            else
            {
                CodyService.ReduceHp(attackDamage.DamageValue, ReduceHpReasonType.Monster);
            }
        }


        #region IDetectable, IAttackTarget

        public GameObject Entity { get => null; }
        public Vector3 Position { get => Vector3.zero; }
        /// <summary>
        /// A dead character can no longer be attacked.
        /// </summary>
        public bool CanBeAttack { get => !Dead; }
        #endregion

        #region PlayerTarget

        /// <summary>
        /// Rounds the current value to the nearest int, so 72.6 gives 73, while HpUpperLimit
        /// truncates, so a max of 99.9 gives 99.
        /// </summary>
        public int Hp => Mathf.RoundToInt(HpAttribute.CurrentValue);
        public int HpUpperLimit => (int)HpAttribute.MaxValue;
        
        /// <summary>
        /// 是否已死亡
        /// </summary>
        public bool Dead => dead;
        
        public bool Destructed => Dead;
        public float DestroyExp { get => 0; }
        public bool CanBeAttackWhenDestructed { get => false; }
        #endregion

        /// <summary>
        /// 上一次扣除生命的原因
        /// </summary>
        ReduceHpReasonType lastReduceHpReason;

        public ReduceHpReasonType LastReduceHpReason
        {
            get => this.lastReduceHpReason;
            set => this.lastReduceHpReason = value;
        }

        /// <summary>
        /// Serialized Hp attribute; when it is null, HpAttribute builds it on first access with
        /// range 0 to 100 and a full value of 100. Hunger and Thirsty follow the same pattern,
        /// Temperature starts at 30, and SleepFlag uses range 0 to 1 starting at 0.
        /// </summary>
        [SerializeField]
        GameUserAttribute hp;
        public GameUserAttribute HpAttribute
        {
            get
            {
                if (this.hp == null)
                {
                    this.hp = new GameUserAttribute("Hp");
                    this.hp.SetRangeValue(0, 100);
                    this.hp.CurrentValue = 100;
                }
                return this.hp;
            }
            set
            {
                this.hp = value;
            }
        }

        [SerializeField]
        GameUserAttribute hunger;
        public GameUserAttribute HungerAttribute
        {
            get
            {
                if (this.hunger == null)
                {
                    this.hunger = new GameUserAttribute("Hunger");
                    this.hunger.SetRangeValue(0, 100);
                    this.hunger.CurrentValue = 100;
                }
                return this.hunger;
            }
            set
            {
                this.hunger = value;
            }
        }
        
        [SerializeField]
        GameUserAttribute thirsty;
        public GameUserAttribute ThirstyAttribute
        {
            get
            {
                if (this.thirsty == null)
                {
                    this.thirsty = new GameUserAttribute("Thirsty");
                    this.thirsty.SetRangeValue(0, 100);
                    this.thirsty.CurrentValue = 100;
                }
                return this.thirsty;
            }
            set
            {
                this.thirsty = value;
            }
        }

        [SerializeField]
        GameUserAttribute temperature;

        public GameUserAttribute TemperatureAttribute
        {
            get
            {
                if (this.temperature == null)
                {
                    this.temperature = new GameUserAttribute("Temperature");
                    this.temperature.SetRangeValue(0, 100);
                    this.temperature.CurrentValue = 30;
                }
                return temperature;
            }
            set
            {
                this.temperature = value;
            }
        }

        [SerializeField]
        GameUserAttribute sleepFlag;
        public GameUserAttribute SleepFlagAttribute
        {
            get
            {
                if (this.sleepFlag == null)
                {
                    this.sleepFlag = new GameUserAttribute("SleepFlag");
                    this.sleepFlag.SetRangeValue(0, 1);
                    this.sleepFlag.CurrentValue = 0;
                }
                return sleepFlag;
            }
            set
            {
                this.sleepFlag = value;
            }
        }

        #region 装备

        /// <summary>
        /// 装备槽
        /// </summary>
        [SerializeField]
        Dictionary<EquipmentSlotType, EquipmentInfo> equipments;

        /// <summary>
        /// Created on first access, so callers never see a null map; each slot holds at most one
        /// EquipmentInfo.
        /// </summary>
        public Dictionary<EquipmentSlotType, EquipmentInfo> Equipments
        {
            get
            {
                return this.equipments ?? (this.equipments = new Dictionary<EquipmentSlotType, EquipmentInfo>());
            }
        }

        #endregion

        /// <summary>
        /// 当前所在的关卡Id
        /// </summary>
        [SerializeField]
        string currentLevelId;

        public string CurrentLevelId
        {
            get => this.currentLevelId;
            set => this.currentLevelId = value;
        }

        /// <summary>
        /// 重生点Id
        /// </summary>
        public string spawnPointId;

        /// <summary>
        /// 死亡次数
        /// </summary>
        public int numberOfDeaths;

        /// <summary>
        /// 是否死亡
        /// </summary>
        public bool dead;

        /// <summary>
        /// 角色类型
        /// </summary>
        public virtual MemberType MemberType { get; }

        /// <summary>
        /// 是否是救援状态，救援状态不会进入濒死倒计时
        /// </summary>
        public bool BeRescuing { get; set; }

        /// <summary>
        /// 进入濒死状态
        /// </summary>
        public bool isDying;
        /// <summary>
        /// 濒死剩余时间
        /// </summary>
        public int dyingRemainTime;
        /// <summary>
        /// Full length of the dying countdown; ReduceRemainTimePercent takes its percentages of
        /// this value, not of dyingRemainTime.
        /// </summary>
        public int dyingTotalTime;
        /// <summary>
        /// Reset to 0 whenever SetEquipment puts an item in the Mask slot.
        /// </summary>
        public int maskAccumulatedTime;

        /// <summary>
        /// 当前是否有氧气面罩
        /// </summary>
        public bool IsAntiPoisonFog
        {
            get
            {
                // The character is protected by either a valid item reference in the Mask slot or
                // any AntiPoisonFogBuff.
                if (GetEquipmentItemReference(EquipmentSlotType.Mask).IsValid()) return true;
                if (this.Buffs.Any(x => x is Undying.Buff.AntiPoisonFogBuff)) return true;
                return false;
            }
        }

        /// <summary>
        /// 临时保存的背包
        /// </summary>
        public Inventory.IItemSlot[] storedSlots = Array.Empty<IItemSlot>();

        /// <summary>
        /// 存储物品槽，保存最后一次离开营地时背包中的物品，角色死亡后重新拾取，只存第一级物品，里面的物品作为整个物品处理
        /// </summary>
        /// <param name="slots"></param>
        public void StoreSlots(IItemSlot[] slots)
        {
            // Copies the given array into a new one, so later changes to the caller's array do not
            // reach storedSlots, though the slot objects themselves are shared; a null array
            // throws from AddRange.
            List<IItemSlot> list = new List<IItemSlot>();
            list.AddRange(slots);
            this.storedSlots = list.ToArray();
        }

        public IItemSlot[] GetStoredSlots()
        {
            return this.storedSlots;
        }

        public void ClearStoreSlots()
        {
            // Resets to an empty array rather than null, so GetStoredSlots returns an empty array
            // after this call.
            this.storedSlots = Array.Empty<IItemSlot>();
        }

        /// <summary>
        /// 减少濒死剩余时间的百分比
        /// </summary>
        public void ReduceRemainTimePercent(float percent)
        {
            // Subtracts a share of the total time, floors the result at 0 and truncates it to int.
            // With total 60, remaining 40 and percent 0.33, it computes 40 - 19.8 = 20.2 and
            // stores 20; percent 1 from 40 gives 0.
            this.dyingRemainTime = (int) Mathf.Max(this.dyingRemainTime - this.dyingTotalTime * percent, 0);
        }

        /// <summary>
        /// Returns null for an empty slot rather than throwing.
        /// </summary>
        public EquipmentInfo GetEquipment(EquipmentSlotType slotType)
        {
            if (Equipments.TryGetValue(slotType, out var data))
            {
                return data;
            }

            return null;
        }

        public void SetEquipment(EquipmentSlotType slotType, ItemReference itemRef)
        {
            // Passing ItemReference.Null empties the slot; removing a slot that is already empty
            // does nothing.
            if (itemRef == ItemReference.Null)
            {
                if (Equipments.ContainsKey(slotType))
                {
                    Equipments.Remove(slotType);
                }

                return;
            }

            // Only the item's guid is stored; GetEquipmentItemReference resolves it again through
            // the common inventory.
            Equipments[slotType] = new EquipmentInfo(itemRef.GetItemInfo().Guid);
            if (slotType == EquipmentSlotType.Mask)
            {
                maskAccumulatedTime = 0;
            }
        }

        /// <summary>
        /// Matches by guid across every slot, so the same item counts as equipped whichever slot it
        /// sits in.
        /// </summary>
        public bool CheckItemIsEquipped(ItemReference itemRef)
        {
            foreach (var equipment in Equipments.Values)
            {
                if (equipment.Guid == itemRef.GetItemInfo().Guid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first buff whose id matches; a match that is not a CharacterBuffBase comes
        /// back as null, the same as no match.
        /// </summary>
        public CharacterBuffBase GetBuff(string buffId)
        {
            if (this.buffs == null) return null;
            foreach (var b in this.buffs)
            {
                if (b.GetBuffId() == buffId)
                {
                    return b as CharacterBuffBase;
                }
            }
            return null;
        }

        /// <summary>
        /// Ids without a case here, including any subclass-only id, are ignored.
        /// </summary>
        public virtual void SetAttributeValue(string attributeId, float value)
        {
            switch (attributeId)
            {
                case "Hp":
                    HpAttribute.CurrentValue = value;
                    break;
                case "Hunger":
                    HungerAttribute.CurrentValue = value;
                    break;
                case "Thirsty":
                    ThirstyAttribute.CurrentValue = value;
                    break;
                case "Temperature":
                    TemperatureAttribute.CurrentValue = value;
                    break;
                case "SleepFlag":
                    SleepFlagAttribute.CurrentValue = value;
                    break;
            }
        }

        /// <summary>
        /// Unknown ids return 0. "Health" returns a fixed 100 here, which Cody overrides with its
        /// own attribute.
        /// </summary>
        public virtual float GetAttributeValue(string attributeType)
        {
            switch (attributeType)
            {
                case "Hp":
                    return this.HpAttribute.CurrentValue;
                case "Hunger":
                    return this.HungerAttribute.CurrentValue;
                case "Thirsty":
                    return this.ThirstyAttribute.CurrentValue;
                case "Temperature":
                    return this.TemperatureAttribute.CurrentValue;
                case "SleepFlag":
                    return this.SleepFlagAttribute.CurrentValue;
                case "Health":
                    return 100;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads the backing fields, not the lazy properties, so an attribute that was never
        /// created reports the default (0, 100), and this call does not create it. Temperature has
        /// no case and always gets (0, 100) here.
        /// </summary>
        public virtual Vector2 GetAttributeRange(string attributeId)
        {
            GameUserAttribute attribute = null;
            switch (attributeId)
            {
                case "Hp":
                    attribute = this.hp;
                    break;
                case "Hunger":
                    attribute = this.hunger;
                    break;
                case "Thirsty":
                    attribute = this.thirsty;
                    break;
                case "SleepFlag":
                    attribute = this.sleepFlag;
                    break;
            }
            if (attribute == null) return new Vector2(0, 100);
            return new Vector2(attribute.MinValue, attribute.MaxValue);
        }

        /// <summary>
        /// Also uses the backing fields, so setting the range of an attribute that has not been
        /// created yet, or of Temperature, does nothing here.
        /// </summary>
        public virtual void SetAttributeRange(string attributeId, Vector2 range)
        {
            GameUserAttribute attribute = null;
            switch (attributeId)
            {
                case "Hp":
                    attribute = this.hp;
                    break;
                case "Hunger":
                    attribute = this.hunger;
                    break;
                case "Thirsty":
                    attribute = this.thirsty;
                    break;
                case "SleepFlag":
                    attribute = this.sleepFlag;
                    break;
            }
            if (attribute == null) return;
            attribute.SetRangeValue(range.x, range.y);
        }
        
        bool CalculateIsAntiPoisonFog(out ItemReference item)
        {
            var mask = InventorySystem.GetCharacterEquipmentItemReference(this, EquipmentSlotType.Mask);
            item = mask;
            return mask != ItemReference.Null;
        }

        /// <summary>
        /// An empty slot gives ItemReference.Null; otherwise the stored guid is looked up in
        /// InventoryService.CommonInventory.
        /// </summary>
        public ItemReference GetEquipmentItemReference(EquipmentSlotType slotType)
        {
            var info = this.GetEquipment(slotType);
            if (info == null) return ItemReference.Null;
            var guid = info.Guid;
            return InventoryService.CommonInventory.GetItemReference(guid);
        }
        
        /// <summary>
        /// Adds every IncreaseActionSpeedBuff percent to 1, then divides by the time rate. One buff
        /// of 0.2 and reduce-time buffs totalling 0.3 give 1.2 / 0.7, about 1.71.
        /// </summary>
        public float GetActionSpeedScale()
        {
            var mainValue = 1f;
            foreach (var v in this.Buffs)
            {
                if (v is IncreaseActionSpeedBuff b)
                {
                    mainValue += b.percent;
                }
            }
            mainValue /= GetActionTimeRate();
            return mainValue;
        }

        /// <summary>
        ///  获取行为读条相关时间变化的buff，减少行为的读条时间
        /// </summary>
        /// <returns></returns>
        float GetActionTimeRate()
        {
            // Each ReduceActionTime buff looks up its reduce percent in the symptom config, keyed
            // by its BuffSource. The sum is capped at 0.5, so two buffs of 0.3 give a rate of 0.5,
            // not 0.4.
            float timeRate = 1;
            float totalReducePercent = 0f;
            foreach (var v in this.Buffs)
            {
                if (v.GetBuffId() == "ReduceActionTime")
                {
                    float reducePercent = AnlingService.GetSymptomConfigFloat(v.BuffSource, "减少的读条时间百分比");
                    totalReducePercent += reducePercent;
                }
            }

            // 最多减少50%
            if (totalReducePercent > 0.5f)
            {
                totalReducePercent = 0.5f;
            }

            timeRate -= totalReducePercent;
            // 最少恢复到10%
            if (timeRate < 0)
            {
                timeRate = 0.1f;   
            }
            return timeRate;
        }

        /// <summary>
        /// Checks the outer wear, inner wear and costume slots. Unless the call is forced, a slot
        /// whose stored item still resolves to a valid reference is kept. Otherwise the slot is
        /// unequipped through the live character that CharacterService returns for this MemberType,
        /// or cleared directly in this data when that lookup returns null.
        /// </summary>
        public void UnEquipItemNotAvailable(bool forceNotAvailable)
        {
            foreach (var slot in new[]{EquipmentSlotType.OuterWear, EquipmentSlotType.InnerWear, EquipmentSlotType.Costume})
            {
                if(!forceNotAvailable)
                {
                    var item = GetEquipmentItemReference(slot);
                    if (item.IsValid()) continue;
                }
                var character = CharacterService.GetByMemberType(this.MemberType);
                if (character != null)
                {
                    character.UnEquip(slot);
                }
                else
                {
                    this.SetEquipment(slot, ItemReference.Null);
                }
            }
        }
    }
}
