/*
 * Drops a prepared item when the linked search point reports a find. Init places the object,
 * builds the item info if the id has a prototype and binds the point to a new actor. OnFound,
 * subscribed in Awake, drops the item near the local position and plays the drop for ItemInstance
 * results.
 */
using Undying;
using Undying.Actor;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class SearchItemDrop : MonoBehaviour
    {
        public SearchPointBehaviour point;
        private ItemInfo _tempItemInfo;
        private IItemInstance item;
        private bool played;

        [SerializeField]
        private GameObject empty;
        private void Awake()
        {
            point.onFound.AddListener(OnFound);
        }

        private void OnFound()
        {
            item = ItemService.DropItemAtCircleRandom(_tempItemInfo, transform.localPosition, 0);
            var itemInstance = item as ItemInstance;
            if(itemInstance != null)
            {
                itemInstance.SetPickAddExp();
                itemInstance.PlayDrop();
            }
            played = true;
        }

        public void Init(Vector3 pos, string itemId, int count)
        {
            played = false;
            transform.localPosition = pos;
            if (ItemService.GetItemPrototypeByItemId(itemId) != null)
            {
                // An unknown id leaves _tempItemInfo from the previous Init, or null on first use.
                _tempItemInfo = ItemService.CreateItemInfo(itemId, count);
            }
            point.Bind(point.Get_NewActor());
        }

        void Update()
        {
        }
    }
}
