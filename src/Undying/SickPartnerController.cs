/*
 * Stands in for a bedridden party member, chosen by memberType, so that player-facing systems can
 * treat it as a player, an interaction target and a rescue target. Attribute and buff calls are
 * passed to the Anling or Cody service or character that memberType picks, and item calls go to
 * the common inventory. Start fetches the take-care controller and waits for the save to load
 * before binding _actor. IsDying, Dead and the rescue methods read _actor, so they need that
 * binding first. While the partner has MadBuff or SicknessBuff, FixedUpdate keeps a
 * CantSofaPlayBuff on it.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Cinemachine;
using System.Threading;
using SF;
using System;
using UnityEngine.Playables;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.World;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.Interaction;
using UnityAtoms.BaseAtoms;
using UnityEngine.AI;
using Undying.GameCharacter.Player;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace Undying
{
    public sealed class SickPartnerController : MonoBehaviour, ISickPartner, IRescueTarget
    {
        /// <summary>
        /// Animator parameter id, hashed once and written every frame by Update from the take-care
        /// state.
        /// </summary>
        private static readonly int TakeCareState = Animator.StringToHash("TakeCareState");

        [SerializeField] private PlayableDirector useItemAnimationPlayer;
        [SerializeField] private GameObject takeCarePlayerControllerObj;
        [SerializeField] private CharacterBuffDatabase buffDatabase;
        [SerializeField] private Transform careAnchor;
        [SerializeField] private GameObject takeCareCamera;
        [SerializeField] private Transform dropAnchor;
        [SerializeField] private Animator animator;
        [SerializeField] private MemberType memberType;
        [SerializeField] private FloatReference rescueRecoverHp;

        #region IInteractTarget

        /// <summary>
        /// Goes false while the use-item timeline is playing, so the partner cannot be interacted
        /// with again until the eating animation ends.
        /// </summary>
        public bool Available => !IsUsingItem();
        public float InteractDistance => 10f;
        public int Priority => 1;
        public string GetDialogTitle() => string.Empty;
        public Vector3 GetOperationTipPosition() => transform.position;

        /// <summary>
        /// Always fails with a null target; callers cannot cast this target to any other interface.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion

        public Transform Anchor => careAnchor;

        private List<IInteractOptionProvider> normalStateInteractOptions;
        private List<IInteractOptionProvider> takeCareStateInteractOptions;

        private bool _isIdle;
        private IPlayer takeCarePlayerController;

        /// <summary>
        /// Null until WaitAndBind finishes; IsDying, Dead, RecoverFromDying and the rescue
        /// callbacks dereference it.
        /// </summary>
        private PlayerCharacter _actor;
        /// <summary>
        /// Set by OnRescueStart and cleared by OnRescueEnd. BeRescuing reads it, so a context that
        /// is not a RescueContext leaves it null.
        /// </summary>
        private RescueContext _rescueTargetContext = null;
        private bool _isSneaking = false;

        /// <summary>
        /// Entering turns on the take-care state and camera first. It then yields once before
        /// activating the controller object and refreshing slot counts. takeCarePlayerController is
        /// assigned in Start, so this must run after Start.
        /// </summary>
        public async void OnEnterTakeCare()
        {
            TakeCarePartnerSystem.EnterTakeCarePartnerState();
            if (takeCareCamera != null)
            {
                takeCareCamera.SetActive(true);
            }

            await Task.Yield();
            takeCarePlayerController.GetTransform().gameObject.SetActive(true);
            InventoryService.RefreshInventorySlotCount();
        }

        /// <summary>
        /// Reverses OnEnterTakeCare. It also calls CodyService.OnCodyLeaveTeam whatever memberType
        /// is set.
        /// </summary>
        public void OnExitTakeCare()
        {
            TakeCarePartnerSystem.ExitTakeCarePartnerState();
            CodyService.OnCodyLeaveTeam();
            takeCarePlayerController.GetTransform().gameObject.SetActive(false);
            if (takeCareCamera != null)
            {
                takeCareCamera.SetActive(false);
            }
        }

        public GameObject Entity => gameObject;

        public bool IsTrapped { get; }
        public bool IsDying => _actor.isDying;
        public float DyingProgress { get; }

        /// <summary>
        /// The rescue heal goes through AddAttributeValue, so while LockHP is set the dying flag
        /// clears but no HP is added.
        /// </summary>
        private void RecoverFromDying()
        {
            _actor.isDying = false;
            AddAttributeValue("Hp", rescueRecoverHp.Value);
        }

        #region IByteCodeTransform

        public Vector3 Position
        {
            get => transform.position;
            set => SetPosition(value);
        }

        /// <summary>
        /// Position writes end here and leave the transform unchanged; Teleport and Move are the
        /// calls that actually move this object.
        /// </summary>
        public void SetPosition(Vector3 targetPos)
        {
        }

        #endregion

        #region IByteCodeDestroy

        public void Destroy()
        {
            // Removes the whole GameObject. OnDisable runs on the way out and unregisters the
            // partner from CharacterService.
            Destroy(gameObject);
        }

        #endregion

        public bool IsWeak => false;
        bool IPlayer.IsIdle => _isIdle;
        public bool IsRunning { get; }
        public bool IsCrafting { get; }
        public bool InDanger { get; }
        public Vector3 HandPosition { get; }
        public bool IsStinky { get; }
        public bool IsPoisoned { get; }
        public GameObject LastAttacker { get; }
        public bool LockHP { get; set; }

        /// <summary>
        /// Both partners share the common inventory, so capacity is not per character.
        /// </summary>
        public int GetCanReceiveCount(string itemId)
        {
            return InventoryService.CommonInventory.GetCanReceiveCount(itemId);
        }

        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            return InventoryService.CommonInventory.TryProvideItem(itemId, count, out result);
        }

        public bool CommandMode { get; }


        public Vector3 CommandDestination { get; set; }

        public float CommandMoveSpeed
        {
            get => 3f;
            set { }
        }


        public void PreChangeLevel()
        {
        }

        public void PostChangeLevel(bool isFromWorldMap)
        {
        }

        /// <summary>
        /// Returns true only when the item has EatableAssem and CheckFoodHaveEffect accepts it for
        /// this member type. On success it spends one unit and applies the food's stats and buff.
        /// For Anling it also applies pill and food effects. It then plays the eating timeline and
        /// raises the use-food event.
        /// </summary>
        public bool TryEatFood(ItemReference itemRef)
        {
            ItemData item = ItemService.GetItemPrototypeByItemId(itemRef.ItemId);
            ItemInfo itemInfo = itemRef.GetItemInfo();
            if (item.CheckExtType(ExtType.EatableAssem))
            {
                // Built only to read the item id for the water check.
                ItemInfo currentItem = ItemService.CreateItemInfo(item, 1, itemInfo.endurance, 0);
                var tips = new List<string>();
                if (ItemService.CheckFoodHaveEffect(itemRef.ItemId, GetMemberType(), tips))
                {
                    // The id is copied before the count changes, so the effects below still know
                    // what was eaten.
                    string foodId = itemRef.ItemId;
                    if (currentItem.itemId == "Item_Food_Water_Potable_T01" ||
                        currentItem.itemId == "Item_Material_Water_Dirty_T01")
                    {
                        // Water is handed out through TryProvideWater instead of a plain
                        // decrement. It passes Anling's character and dropAnchor.
                        InventoryService.TryProvideWater(itemRef, 1, CharacterService.GetAnling(), dropAnchor, false);
                    }
                    else
                    {
                        itemRef.ChangeCount(-1);
                    }

                    FoodData foodData = SingletonData.FoodDatabase.GetFoodData(foodId);

                    UseItemFood(this, foodId);
                    if (!string.IsNullOrEmpty(foodData.BufferId))
                    {
                        CharacterBuffBase newBuff = buffDatabase.GetBuff(foodData.BufferId);
                        AddBuff(newBuff);
                    }

                    if (memberType == MemberType.Anling && foodId == "Item_Medicine_Pill_T01")
                    {
                        if (AnlingService.GetBuff("SicknessBuff") is SicknessBuff tempBuff)
                        {
                            var define = buffDatabase.GetBuffDefine("SicknessBuff") as SicknessBuffDefine;
                            if (tempBuff.totalReducedTime >
                                define.duration * 0.5f) //ReducedTime加到一半後大於一半
                            {
                                tempBuff.totalReducedTime =
                                    (int)(define.duration * 0.5f); //使reducedTime等於一半
                            }

                            // A pill removes a tenth of the duration, capped so total reductions
                            // never pass half. With duration 1000: at total 0 a pill removes 100;
                            // after five pills total is 500 and further pills remove 0. A total of
                            // 520 is first clamped to 500, and then it also removes 0.
                            int reduceTime = (int)Mathf.Min(define.duration * 0.5f - tempBuff.totalReducedTime,
                                define.duration * 0.1f);
                            if (reduceTime > 0)
                            {
                                tempBuff.remainTime -= reduceTime;
                                tempBuff.totalReducedTime += reduceTime;
                            }
                        } //吃藥減時間
                    }

                    if (memberType == MemberType.Anling)
                    {
                        AnlingService.ApplyAnlingFoodEffect(foodId);
                    }

                    InvokeUseItemAnimation(foodId);
                    EventService.TriggerUseFoodEvent(itemInfo.itemId, "memberType");
                    return true;
                }

                // When the food is refused, the reasons from CheckFoodHaveEffect are shown one per
                // second. ShowTips is fire-and-forget and static, so it only uses the list it is
                // passed.
                if (tips.Count > 0)
                {
                    static async void ShowTips(List<string> tips)
                    {
                        for (int i = 0; i < tips.Count; i++)
                        {
                            HUD_Tip.Instance.Show(tips[i]);
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }
                    }

                    ShowTips(tips);
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Always accepts; the real checks happen inside TryEatFood.
        /// </summary>
        public bool CheckCanEatFood(ItemReference itemRef)
        {
            return true;
        }

        public bool CheckCanEquipItem(ItemReference itemRef)
        {
            return false;
        }

        public bool CheckCanUnEquipItem(ItemReference itemRef)
        {
            return false;
        }

        public bool TryUsePlacementItem(ItemReference itemRef)
        {
            return false;
        }

        public bool IsStun => false;

        public void OnAddBuff(ICharacterBuff buff)
        {
        }

        public Animator Animator => animator;
        /// <summary>
        /// Items can only be used on the partner while CharacterService reports the take-care
        /// state.
        /// </summary>
        public bool CanUseItem => CharacterService.CheckInTakeCareState();

        public bool CanTeleport => true;
        public bool IsSneaking { get; }

        public bool InSneakHideArea() => false;

        #region IPlayer Status

        public bool CanChangeEquipment => true;

        #endregion

        #region 

        /// <summary>
        /// The y component of the Hp range is used as the maximum. SetAttributeValue is used, so
        /// LockHP does not block this.
        /// </summary>
        public void HpRestoreToFull()
        {
            float maxHp = Character.GetAttributeRange("Hp").y;
            SetAttributeValue("Hp", maxHp);
        }

        public void RefreshHpRange()
        {
        }

        /// <summary>
        /// The item id is ignored; every item plays the same timeline, and while it plays Available
        /// stays false.
        /// </summary>
        public void InvokeUseItemAnimation(string itemId)
        {
            useItemAnimationPlayer.Play();
        }

        public float GetActionSpeedRate()
        {
            return 1f;
        }

        public void PreSleep()
        {
        }

        public float GetMovementSpeedAdjustPercent()
        {
            return 0f;
        }

        /// <summary>
        /// Goes straight to the service, so unlike AddAttributeValue it does not check LockHP.
        /// </summary>
        public void RecoverHp(float value)
        {
            if (memberType == MemberType.Anling)
            {
                AnlingService.AddAttributeValue("Hp", value);
            }
            else
            {
                CodyService.AddAttributeValue("Hp", value);
            }
        }

        /// <summary>
        /// Same routing as RecoverHp with the value negated; a cost of 5 adds -5 Hp. OnDamage uses
        /// this path.
        /// </summary>
        public void CostHp(float value)
        {
            if (memberType == MemberType.Anling)
            {
                AnlingService.AddAttributeValue("Hp", -value);
            }
            else
            {
                CodyService.AddAttributeValue("Hp", -value);
            }
        }

        #endregion

        public bool Destructed => Dead;
        public float DestroyExp => 0;
        public bool CanBeAttackWhenDestructed => false;
        public bool NeedBeRescued => IsDying;
        public bool BeRescuing => _rescueTargetContext != null;
        public bool CanCreateSound { get; } = true;

        /// <summary>
        /// Member types other than Anling and Cody report no buffs.
        /// </summary>
        public bool HasBuff(string buffId)
        {
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetBuff(buffId) != null;
            }
            else if (memberType == MemberType.Cody)
            {
                return CodyService.GetBuff(buffId) != null;
            }
            else
            {
                return false;
            }
        }

        public ICharacterBuff[] GetAllBuffs()
        {
            return CharacterService.GetByMemberType(memberType).GetAllBuffs();
        }


        /// <summary>
        /// Like HasBuff, unknown member types return defaults. By contrast, AddAttributeValue,
        /// RemoveBuff and Character send every non-Anling type to Cody.
        /// </summary>
        public float GetAttributeValue(string attributeId)
        {
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetAttributeValue(attributeId);
            }

            if (memberType == MemberType.Cody)
            {
                return CodyService.GetAttributeValue(attributeId);
            }

            return 0f;
        }

        /// <summary>
        /// Anling is handled first and returns early; Cody is written only when memberType matches
        /// it exactly.
        /// </summary>
        public void SetAttributeValue(string attributeId, float value)
        {
            if (memberType == MemberType.Anling)
            {
                AnlingService.SetAttributeValue(attributeId, value);
                return;
            }

            if (memberType == MemberType.Cody)
            {
                CodyService.SetAttributeValue(attributeId, value);
            }
        }


        public bool IsActive => gameObject.activeSelf;

        public MemberType GetMemberType()
        {
            return memberType;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// True for the whole time the use-item timeline is playing; Available is built on this.
        /// </summary>
        private bool IsUsingItem()
        {
            return useItemAnimationPlayer.state == PlayState.Playing;
        }

        /// <summary>
        /// Bag_Change is raised only when the common inventory accepted the item.
        /// </summary>
        public bool TryReceiveItem(ItemInfo itemInfo, out ItemReference[] itemRef)
        {
            if (InventoryService.CommonInventory.TryReceiveItem(itemInfo, out itemRef))
            {
                SEventManager.Instance.TriggerEvent("Bag_Change");
                return true;
            }

            return false;
        }

        /// <summary>
        /// LockHP only stops Hp changes; every other attribute still passes. UseItemFood and
        /// RecoverFromDying both come through here.
        /// </summary>
        public void AddAttributeValue(string attributeId, float deltaValue,
            AttributeChangeType changeValueType = AttributeChangeType.Normal, string detail = null)
        {
            //上鎖physical(zombie cannot attack physical)
            if (LockHP && attributeId == "Hp")
                return;

            if (memberType == MemberType.Anling)
            {
                AnlingService.AddAttributeValue(attributeId, deltaValue);
                return;
            }

            CodyService.AddAttributeValue(attributeId, deltaValue);
        }


        public void UnEquip(EquipmentSlotType slot)
        {
        }

        /// <summary>
        /// Anling buffs go through AnlingService. Any other type is appended straight to Cody's
        /// buff list without a service call.
        /// </summary>
        public void AddBuff(ICharacterBuff buff)
        {
            if (memberType == MemberType.Anling)
            {
                AnlingService.AddBuff(buff);
                return;
            }

            GameWorldBase.Instance.cody.Buffs.Add(buff);
        }

        /// <summary>
        /// A linear search that returns the first buff with a matching id. It returns null when the
        /// character or its list is missing.
        /// </summary>
        public ICharacterBuff GetBuff(string buffId)
        {
            List<ICharacterBuff> buffs;
            if (GetMemberType() == MemberType.Anling)
            {
                buffs = GameWorldBase.Instance.anling?.Buffs;
            }
            else
            {
                buffs = GameWorldBase.Instance.cody?.Buffs;
            }

            if (buffs == null)
            {
                return null;
            }

            foreach (ICharacterBuff characterBuff in buffs)
            {
                if (characterBuff.GetBuffId() == buffId)
                {
                    return characterBuff;
                }
            }

            return null;
        }

        #region Player actions a sick partner does not take

        // The sick partner lies in its bed: it takes no commands, walks nowhere, uses no tools
        // and takes nothing from storage.
        public void EnterCommandMode()
        {
        }

        public void ExitCommandMode()
        {
        }

        public void CancelCurrentCommand()
        {
        }

        public void TryFogCough()
        {
        }

        public bool IsAttacking() => false;

        /// <summary>
        /// Any member type except Anling reports as Cody.
        /// </summary>
        public CharacterType CharacterType => memberType == MemberType.Anling ? CharacterType.Anling : CharacterType.Cody;

        /// <summary>
        /// Pathing always fails, so nothing can route this partner anywhere.
        /// </summary>
        public bool CheckCanArrive(Vector3 pos) => false;

        public bool CalculatePath(Vector3 destination, NavMeshPath path) => false;

        public bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            return false;
        }

        public bool TryEquip(ItemReference itemRef) => false;

        public void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef)
        {
        }

        public void TakeItemFromMailbox(object dropData, ItemReference itemRef)
        {
        }

        public void Teleport(Vector3 position)
        {
            transform.position = position;
        }

        public void Move(Vector3 offset)
        {
            transform.position += offset;
        }

        /// <summary>
        /// Turns to face the position on the ground plane.
        /// </summary>
        public void RotateTo(Vector3 targetPosition)
        {
            // The target is flattened onto this object's height. From the origin, target (3, 5, 4)
            // gives direction (3, 0, 4). A target straight above or below gives a zero vector and
            // leaves rotation unchanged.
            var direction = targetPosition - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        /// <summary>
        /// Non-Anling member types are sent to Cody.
        /// </summary>
        public void RemoveBuff(string buffId)
        {
            if (memberType == MemberType.Anling)
            {
                AnlingService.RemoveBuffByBuffId(buffId);
                return;
            }

            CodyService.RemoveBuffByBuffId(buffId);
        }

        /// <summary>
        /// A hit costs its damage in HP.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            // Damage goes through CostHp and so is not blocked by LockHP.
            CostHp(attackDamage.DamageValue);
        }

        #endregion

        #region 角色開關

        /// <summary>
        /// Toggling the object also adds or removes the partner from CharacterService through
        /// OnEnable and OnDisable.
        /// </summary>
        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        #endregion

        public ItemReference GetEquipment(EquipmentSlotType slotType)
        {
            // Equipment comes from the bound character but is returned as a reference into the
            // common inventory, looked up by the slot's guid.
            var slot = Character.GetEquipment(slotType);

            if (slot == null)
            {
                return ItemReference.Null;
            }

            return ItemReference.CreateItemReference(InventoryService.CommonInventory, slot.Guid);
        }

        public bool CheckItemIsEquipped(ItemReference itemRef)
        {
            return Character.CheckItemIsEquipped(itemRef);
        }

        public float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetFoodEffectAdjustPercent(itemId, attributeId);
            }

            return 0f;
        }

        /// <summary>
        /// Truncates the attribute, so 57.9 Hp reads as 57. HpUpperLimit stays at 100 whatever the
        /// Hp range is.
        /// </summary>
        public int Hp => (int)GetAttributeValue("Hp");

        public int HpUpperLimit => 100;

        public bool Dead => _actor.dead;
        public bool IsSickness => true;

        /// <summary>
        /// Any member type except Anling maps to Cody's character.
        /// </summary>
        private PlayerCharacter Character => memberType switch
        {
            MemberType.Anling => GameWorldBase.Instance.anling,
            _ => GameWorldBase.Instance.cody
        };

        /// <summary>
        /// Each stat gets its base plus bonus value through the user's AddAttributeValue, so LockHP
        /// applies to the Hp part. An empty id applies nothing. Anling then gets Virus and returns;
        /// everyone else gets Pressure.
        /// </summary>
        private static void UseItemFood(IPlayer user, string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            ItemService.GetItemPrototypeByItemId(itemId);
            FoodData foodData = SingletonData.FoodDatabase.GetFoodData(itemId);
            user.AddAttributeValue("Hp", foodData.HP + foodData.BonusHP, AttributeChangeType.Food, itemId);
            user.AddAttributeValue("Health", foodData.Health + foodData.BonusHealth, AttributeChangeType.Food);
            user.AddAttributeValue("Hunger", foodData.Satiety + foodData.BonusSatiety, AttributeChangeType.Food);
            user.AddAttributeValue("Thirsty", foodData.WaterContent + foodData.BonusWaterContent,
                AttributeChangeType.Food);
            user.AddAttributeValue("Temperature", foodData.FeelsTemperature, AttributeChangeType.Food);
            user.AddAttributeValue("Speed", foodData.MoveSpeed, AttributeChangeType.Food);
            if (user.GetMemberType() == MemberType.Anling)
            {
                user.AddAttributeValue("Virus", foodData.ContructVirus, AttributeChangeType.Food);
                return;
            }

            user.AddAttributeValue("Pressure", foodData.Emotion, AttributeChangeType.Food);
        }

        /// <summary>
        /// Marks both this component and the bound character as being rescued.
        /// </summary>
        public void OnRescueStart(IRescueContext context)
        {
            _rescueTargetContext = context as RescueContext;
            _actor.BeRescuing = true;
        }

        /// <summary>
        /// Ending a rescue always clears the dying state and heals. Progress is never checked,
        /// because UpdateRescueProgress does nothing.
        /// </summary>
        public void OnRescueEnd()
        {
            _rescueTargetContext = null;
            _actor.BeRescuing = false;
            RecoverFromDying();
        }

        public void UpdateRescueProgress(float progress)
        {
        }

        /// <summary>
        /// Registers on every enable, so a deactivated partner is not found through
        /// CharacterService.
        /// </summary>
        private void OnEnable()
        {
            CharacterService.AddPlayer(this);
        }

        private void OnDisable()
        {
            CharacterService.RemovePlayer(this);
        }

        private void Start()
        {
            // The assigned object must carry an IPlayer component; otherwise the take-care enter
            // and exit calls fail on a null controller.
            takeCarePlayerController = takeCarePlayerControllerObj.GetComponent<IPlayer>();
            // The token stops the wait if the object is destroyed before the save loads.
            WaitAndBind(gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private void Update()
        {
            animator.SetBool(TakeCareState, TakeCarePartnerSystem.CheckInTakeCarePartnerState());
        }

        // ReSharper disable once Unity.IncorrectMethodSignature
        private void FixedUpdate()
        {
            // Until the save loads, buff queries are skipped entirely.
            if (!SaveService.SaveLoaded) return;

            // While mad or sick, the partner keeps CantSofaPlayBuff. An existing one has
            // remainTime reset to 86400 on every physics step, so it cannot run out while the
            // cause lasts. After the cause ends, it counts down from that value.
            if (HasBuff("MadBuff") || HasBuff("SicknessBuff"))
            {
                ICharacterBuff cantSofaPlayBuff = GetBuff("CantSofaPlayBuff");

                if (cantSofaPlayBuff == null)
                {
                    // A new buff instance is taken from the database only when none is present, so
                    // the buff is never stacked.
                    AddBuff(buffDatabase.GetBuff("CantSofaPlayBuff"));
                }
                else
                {
                    ((CharacterBuffBase)cantSofaPlayBuff).remainTime = 1440 * 60;
                }
            }
        }

        /// <summary>
        /// Waits only when the save is not yet loaded, then binds _actor to the world character
        /// matching memberType.
        /// </summary>
        private async UniTask WaitAndBind(CancellationToken token)
        {
            if (!SaveService.SaveLoaded)
            {
                await UniTask.WaitUntil(() => SaveService.SaveLoaded, cancellationToken: token);
            }

            _actor = memberType == MemberType.Anling
                ? GameWorldBase.Instance.anling
                : GameWorldBase.Instance.cody;
        }
    }
}
