/*
 * Represents a pickable item placed in the world, backed by a saved ItemActor. Get_NewActor fills
 * the actor from the authored ItemDescription. Bind then either hides the object when the stored
 * count is zero or builds its model through ItemService and records whether its search point was
 * found. OnPick sends one specific item id to the team inventory and then to a nearby mine rail
 * cart cabin; every other id goes to PickInteract.HandlePlayerPickItem. OnPicked clears the stored
 * item, hides the object and raises OnPickedEvent for listeners such as ItemSpawnerBehaviour.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class ItemInstance : MonoActorBehaviour<ItemActor>, IItemInstance, IPickable, IInteractTarget, IWorkTarget, IMinimapActor
    {
        private static WaitForEndOfFrame _weof;
        
        [SerializeField] private bool colliderEnable = true;
        [SerializeField] private ItemDescription itemDesc;
        [SerializeField] private Transform modelRoot;
        [SerializeField] private PickAnimationType animationType = PickAnimationType.Crouch;
        [SerializeField] private SearchPointBehaviour searchPoint;
        [SerializeField] private Animation animationCom;

        /// <summary>
        /// Search radius OnPick uses to find a mine rail cart cabin around the item.
        /// </summary>
        [SerializeField] private float mineRailCartCheckRadius = 5f;

        private List<IInteractOptionProvider> _interactOptions;

        private GameObject _itemModel;
        private ItemActor _itemActor;
        
        /// <summary>
        /// Reused buffer for OverlapSphereNonAlloc, sized to 8 in Awake; hits beyond the eighth
        /// collider are not seen.
        /// </summary>
        private Collider[] _overlapResults;

        public bool MinimapProxyActive => gameObject.activeSelf;

        public override void Bind(ItemActor actor)
        {
            _itemActor = actor;
            // True when a NotIncludedInResourceInfoTag component sits on the same object.
            _itemActor.notIncludedInResourceInfo = TryGetComponent(out NotIncludedInResourceInfoTag _);
            // An empty count hides the object and returns. Model creation and the isFound update
            // are both skipped.
            if (_itemActor.itemInfo.count == 0)
            {
                SetTokenState();
                return;
            }
            InitItemModel();

            if (searchPoint != null)
                _itemActor.isFound = searchPoint.Found;
            else
                _itemActor.isFound = true;
        }
        /// <summary>
        /// Each call generates a new GUID string, so two actors made from the same instance get
        /// different serializableGuid values. An actor created outside play mode gets pickAddExp
        /// set.
        /// </summary>
        public override ItemActor Get_NewActor()
        {
            var i = new ItemActor
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                itemInfo =
                {
                    itemId = itemDesc.ItemId,
                    count = itemDesc.Count,
                    endurance = itemDesc.Endurance,
                    serializableGuid = Guid.NewGuid().ToString(),
                },
            };
            // Without a search point the item counts as already found.
            i.isFound = searchPoint != null ? searchPoint.Found : true;
            if (!Application.isPlaying)
            {
                i.pickAddExp = true;
            }
            return i;
        }
        
        public GameObject Entity => gameObject;
        public bool Picking { get; set; } = false;
        public bool Picked => Count == 0;

        public bool PickAddExp => _itemActor.pickAddExp;
        
        public string ItemId =>  _itemActor.itemInfo.itemId;

        public event Action OnPickedEvent;
        
        public bool Available
        {
            get
            {
                if (_itemActor == null)
                    return false;

                return Count > 0;
            }
        }
        
        

        public int Count
        {
            get => _itemActor.itemInfo.count;
        }

        public float InteractDistance => 10;
        public int Priority => 0;
        
        /// <summary>
        /// Looked up from ItemService on every access rather than cached.
        /// </summary>
        private ItemData ItemData => ItemService.GetItemPrototypeByItemId(_itemActor.itemInfo.itemId);
        
        /// <summary>
        /// Appends the count only when it is not 1. For example, count 3 gives the item name
        /// followed by "x 3".
        /// </summary>
        public string GetDialogTitle()
        {
            if (_itemActor.itemInfo.Equals(ItemInfo.Null))
                return string.Empty;
            return
                ItemService.GetItemName(_itemActor.itemInfo.itemId) +
                (Count == 1 ? "" : string.Format("x {0}", Count));
        }
        public Vector3 GetOperationTipPosition() => transform.position;
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        [TitleGroup("编辑器", "编辑器给Item赋值")]
        [ShowInInspector, LabelText("Item配置信息")]
        public ItemDescription AuthoringItem { get => itemDesc; set => itemDesc = value; }
        
        private void Awake()
        {
            _overlapResults = new Collider[8];
        }

        public Transform AnlingAnchor => transform;
        public Transform CodyAnchor => transform;
        public PickAnimationType AnimationType => animationType;
        public Transform Anchor => AnlingAnchor;
        
        /// <summary>
        /// False once OnPicked has replaced the stored item with ItemInfo.Null.
        /// </summary>
        public bool CanBePick => !_itemActor.itemInfo.Equals(ItemInfo.Null);
        public bool ForceGoToAnchor => false;
        
        /// <summary>
        /// The item is cleared before the event fires, so listeners see the instance as picked.
        /// </summary>
        public void OnPicked()
        {
            _itemActor.itemInfo = ItemInfo.Null;
            SetTokenState();
            OnPickedEvent?.Invoke();
        }

        /// <summary>
        /// Replaces the stored item only; the model and the active state are left as they are.
        /// </summary>
        public void SetItem(ItemInfo item)
        {
            _itemActor.itemInfo = item;
        }

        private void SetTokenState()
        {
            gameObject.SetActive(false);
        }
        public ItemInfo Item => _itemActor?.itemInfo ?? ItemInfo.Null;

        /// <summary>
        /// Stops with an error log when the item info fails CheckAvailable. Otherwise it creates
        /// the model under modelRoot, sets every child collider to match colliderEnable and marks
        /// the model shiny.
        /// </summary>
        private void InitItemModel()
        {
            if (!_itemActor.itemInfo.CheckAvailable())
            {
                Debug.LogError("无法创建Item模型", gameObject);
                return;
            }
            _itemModel = ItemService.CreateItemModel(ItemData, modelRoot);
            if (colliderEnable)
                EnableCollision();
            else
                DisableCollision();

            if (_itemModel != null)
            {
                ItemService.SetShiny(true, _itemModel);
            }
        }

        private void EnableCollision()
        {
            if (_itemModel == null)
                return;
            Collider[] colliders = _itemModel.GetComponentsInChildren<Collider>();
            foreach (var col in colliders)
            {
                col.enabled = true;
            }
        }

        private void DisableCollision()
        {
            if(_itemModel == null)
                return;
            Collider[] colliders = _itemModel.GetComponentsInChildren<Collider>();
            foreach (var col in colliders)
            {
                col.enabled = false;
            }
        }

        /// <summary>
        /// Plays the default clip of the Animation component.
        /// </summary>
        public void PlayDrop()
        {
            animationCom.Play();
        }

        public void AnimEvent_ItemInstance_DropStartSound()
        {
            Sound.SoundPlayer.PlayOneShot("event:/SFX/Generic/Item Drop", transform.position);
        }

        public void AnimEvent_ItemInstance_DropEndSound()
        {
            Sound.SoundPlayer.PlayOneShot("event:/SFX/Footsteps/Concrete_steps", transform.position);
        }

        public void SetPickAddExp()
        {
            _itemActor.pickAddExp = true;
        }

        public bool AffectedBySymptom => true;
        
        private const string PickInteractId = "InteractData_Pick";

        public string InteractId => PickInteractId;

        /// <summary>
        /// Only one specific item id takes the inventory-or-cart path below; any other item is
        /// handled by PickInteract.HandlePlayerPickItem.
        /// </summary>
        public bool OnPick(IWorker picker)
        {
            if (_itemActor.itemInfo.itemId == "Item_Material_RedOre_T01")
            {
                MineRailCartCabinBehaviour mineRailCartCabinBehaviour = null;
                // Looks for colliders on the "Actor" layer and keeps the first one that carries a
                // MineRailCartCabinBehaviour. A failed TryGetComponent leaves the variable null,
                // so after the loop it is either the found cabin or null.
                var overlapNum = Physics.OverlapSphereNonAlloc(
                    transform.position,
                    mineRailCartCheckRadius,
                    _overlapResults,
                    LayerMask.GetMask("Actor"));

                for (int i = 0; i < overlapNum; i++)
                {
                    if (_overlapResults[i].TryGetComponent(out mineRailCartCabinBehaviour))
                    {
                        break;
                    }
                }

                var success = false;
                
                // The team inventory is tried first; the cart only receives the item when the
                // inventory refuses it.
                if (InventoryService.TryReceiveTeamItem(_itemActor.itemInfo))
                {
                    success = true;
                }
                else if (mineRailCartCabinBehaviour != null)
                {
                    if (mineRailCartCabinBehaviour.TryReceiveItem(_itemActor.itemInfo, out _))
                    {
                        success = true;
                    }
                    else
                    {
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OpenBagFailed, "背包满了");
                    }
                }
                else
                {
                    // No cart nearby: the picker is cast to IPlayer to choose whose bag-full
                    // bubble to show.
                    DialogueService.ShowBagFullBubble((picker as IPlayer).GetMemberType());
                }

                if (success)
                {
                    OnPicked();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return Undying.Interaction.PickInteract.HandlePlayerPickItem(picker as IPlayer, this);
        }
    }
}
