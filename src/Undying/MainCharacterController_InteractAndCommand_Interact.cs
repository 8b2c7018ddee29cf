/*
 * Forwards crafting, platform upgrades, upgradable upgrades, boat preparation, disassembly,
 * mending, enhancing and planting to the serialized interaction components, passing the platform
 * object along. Riding a carrier is tracked here too: entering stores the carrier and switches to
 * the rail-cart driving state, and exiting clears it and forces the Normal state. A stored carrier
 * also makes CanBeCaught refuse new catches.
 */
using Cysharp.Threading.Tasks;
using Undying.Service;
using Undying.Inventory;
using Undying.Interaction;
using Undying.Item;
using UnityEngine;


namespace Undying
{
    /// <summary>
    /// 处理玩家交互动作相关的代码，包括建造升级拆解等
    /// </summary>
    public partial class MainCharacterController<T>
    {
        #region IInteractOptionProvider
        
        #region 合成

        /// <summary>
        /// Passes the platform, recipe, power flag and count on to the craft component and returns
        /// its result and message as they are.
        /// </summary>
        public virtual (CraftResult, string) Craft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount, bool ignoreAbility)
        {
            return craftInteract.Craft(craftPlatformObj, recipeId, costPower, craftCount);
        }
        
        public void CraftTogether(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount)
        {
            craftInteract.CraftTogether(craftPlatformObj, recipeId, costPower, craftCount);
        }
        #endregion

        #region 制作平台升级
        /// <summary>
        /// The character passes itself in, so the component can charge this character's resources.
        /// </summary>
        public virtual CraftResult UpgradeCraftPlatform(GameObject craftPlatformObj, bool mainUpgrade = true)
        {
            return upgradeCraftPlatformInteract.Upgrade(this, craftPlatformObj, mainUpgrade);
        }
        #endregion

        #region 可制作物品升级
        /// <summary>
        /// The object is cast with "as", so anything that is not an IUpgradable reaches the
        /// component as null.
        /// </summary>
        public virtual bool UpgradeUpgradable(object upgradableObj)
        {
            //支持主角和伙伴升级
            return upgradeInteract.MainPlayerUpgrade(this, upgradableObj as IUpgradable);
        }
        #endregion
        #region 船的组装
        //一定是主角发起装船行为在 这里实现主角预备装船的逻辑。
        public virtual void PrepareBoat(GameObject boatPlatformObj)
        {
            this.boatInteract.MainPlayerPrepareBoat(boatPlatformObj);
        }
        #endregion

        #region 物品拆解、修复、附魔
        /// <summary>
        /// Disassemble, MendItem and EnhanceItem return Success with an empty message whenever the
        /// component call returns; the component's own outcome does not change that result.
        /// </summary>
        public virtual (CraftResult, string) Disassemble(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            this.disassembleInteract.Disassemble(disassemblePlatformObj, itemRef);
            return (CraftResult.Success, string.Empty);
        }

        public virtual (CraftResult, string) MendItem(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            this.disassembleInteract.Mend(disassemblePlatformObj, itemRef);
            return (CraftResult.Success, string.Empty);
        }

        public virtual (CraftResult, string) EnhanceItem(GameObject disassemblePlatformObj, ItemReference itemRef, string optionKey)
        {
            this.disassembleInteract.Enhance(disassemblePlatformObj, itemRef, optionKey);
            return (CraftResult.Success, string.Empty);
        }
        #endregion

        public void Plant(GameObject plantPlatform, string plantId)
        {
            this.plantInteract.Plant(this, plantPlatform, plantId);
        }
        
        #endregion
        
        /// <summary>
        /// Riding state comes only from _carrier, which OnEnterCarrier sets and OnExitCarrier
        /// clears.
        /// </summary>
        public bool IsRideOnCarrier => _carrier != null;
        public ICarrier RidingCarrier => _carrier;

        protected ICarrier _carrier;
        [SerializeField] protected DriveRailCartState driveRailCartState;
        
        /// <summary>
        /// The carrier is stored before the driving state is set up and requested. The state
        /// receives it cast to RailCartBehaviour, so any other carrier type reaches the state as
        /// null.
        /// </summary>
        public void OnEnterCarrier(ICarrier carrier)
        {
            _carrier = carrier;
            driveRailCartState.Setup(carrier as RailCartBehaviour);
            _stateMachine.RequestStateChange("DriveRailCart", true);
        }
        
        /// <summary>
        /// Leaving forces the Normal state whatever state is active at the time.
        /// </summary>
        public void OnExitCarrier()
        {
            _carrier = null;
            _stateMachine.RequestStateChange("Normal", true);
        }
    }
}
