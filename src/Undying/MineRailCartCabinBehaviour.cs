/*
 * Presents one shared mine cart cabin as a storage box and keeps the cabin's transform following a
 * rail cart along its path. Bind sets _cabin to the world-level cabin, creating that cabin through
 * GetNewActor on the first bind, so every binding shares the same slots and dirty state. Every
 * storage and dirty-flag member forwards to _cabin, so Bind must run before any of them is called.
 * UpdatePositionAndRotation reads the cart's current path and distance, and RailCartBehaviour
 * calls it each time the cart itself is placed.
 */
using System.Collections.Generic;
using PathCreation;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Undying.GameData;
using Undying.Actor;
using Undying.Inventory;
using UnityEngine;
using Undying.Item;
using Undying.Service;
using Undying.World;
using Debug = UnityEngine.Debug;
using Undying.Inventory.Core;



namespace Undying
{
    public class MineRailCartCabinBehaviour : MonoActorBehaviour<MineRailCartCabin>, IStorageBox
    {
        [SerializeField] private RailCartBehaviour railCart;

        [SerializeField] private float offset;

        private MineRailCartCabin _cabin;

        public override void Bind(MineRailCartCabin actor)
        {
            _cabin = actor;
            if (GameWorldBase.Instance.mineRailCartCabin == null)
            {
                GameWorldBase.Instance.mineRailCartCabin = GetNewActor();
            }

            // The world instance replaces the passed actor, so a second bind reuses the cabin
            // created by the first one instead of the actor it was given.
            _cabin = GameWorldBase.Instance.mineRailCartCabin as MineRailCartCabin;
        }


        public override MineRailCartCabin Get_NewActor()
        {
            var newCabin = new MineRailCartCabin
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                slots = new List<ItemSlot>(),
            };
            // Capacity is fixed when the cabin is created: 48 empty slots, with nothing here
            // adding or removing slots later.
            for (var i = 0; i < 48; i++)
            {
                newCabin.slots.Add(new ItemSlot());
            }

            return newCabin;
        }


        public bool Available => true;

        public float InteractDistance => 10f;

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
            target = default;
            return false;
        }

        public StorageType StorageType => StorageType.MineRailCart;

        public void SortStorage()
        {
            // Piles and sorts the cabin's own slot list in place through the inventory service,
            // passing the cabin along with its slots.
            InventoryService.PileItem(_cabin.slots, _cabin);
        }


        public bool Cooling => false;
        public bool IsDirty => _cabin.IsDirty;

        public void ClearDirtyFlag()
        {
            _cabin.ClearDirtyFlag();
        }

        public void MarkDirty()
        {
            _cabin.MarkDirty();
        }

        public int GetCanReceiveCount(string itemId)
        {
            return _cabin.GetCanReceiveCount(itemId);
        }

        public ItemInfo[] GetAllItem()
        {
            return _cabin.GetAllItem();
        }

        public bool TryReceiveItem(ItemInfo itemInfo, out ItemReference[] result)
        {
            return _cabin.TryReceiveItem(itemInfo, out result);
        }

        public IItemSlot GetSlot(int index)
        {
            return _cabin.GetSlot(index);
        }

        public int GetSlotCount()
        {
            return _cabin.GetSlotCount();
        }

        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out ItemInfo item)
        {
            return _cabin.TryProvideItemAtSlot(slotRef, count, out item);
        }

        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            return _cabin.GetAllSlotReference();
        }


        public void UpdatePositionAndRotation()
        {
            if (railCart.CurrentPath == null)
            {
                return;
            }

            // The cabin sits at the cart's distance shifted by offset, e.g. a cart at 12 with
            // offset -1.5 samples the path at 10.5; EndOfPathInstruction.Stop holds the result at
            // the path's end points instead of wrapping.
            var point = railCart.CurrentDistance + offset;
            transform.SetPositionAndRotation(railCart.CurrentPath.path.GetPointAtDistance(point, EndOfPathInstruction.Stop), railCart.CurrentPath.path.GetRotationAtDistance(point, EndOfPathInstruction.Stop));
        }

        /// <summary>
        /// Lets the cabin snap into place in the editor whenever values change, as long as a cart
        /// is assigned.
        /// </summary>
        private void OnValidate()
        {
            if (railCart == null)
            {
                return;
            }

            UpdatePositionAndRotation();
        }
    }
}
