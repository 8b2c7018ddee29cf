/*
 * Game system that puts dropped and placed items into one dynamic drop container in the level. On
 * load it points the ItemService drop and place hooks at its own methods. When the system starts
 * running it instantiates the container prefab under the level's Content root and binds it to a
 * DynamicDropContainer actor. The three hooks all hand items to that cached container, so they
 * rely on CreateDynamicDropContainer having run first. Unloading cancels the token source and
 * clears the cache.
 */
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Undying.GameSystem;
using Undying.Actor;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 物品系统
    /// </summary>
    /// <remarks>加载时创建动态容器实例,绑定掉落和放置实现</remarks>
    [CreateAssetMenu(menuName = "Undying/Systems/DynamicUnitSystem")]
    public class DynamicUnitSystem : GameSystemBase
    {
        [SerializeField] AssetReferenceGameObject dynamicDropContainerPrefab;
        
        CancellationTokenSource _tokenSource;

        DynamicDropContainerBehaviour _dynamicDropContainerCache;

        #region 生命周期

        protected override void OnLoad()
        {
            _tokenSource = new();
            RegisterServiceImpl();
        }

        protected override void OnStartRunning()
        {
            base.OnStartRunning();
            CreateDynamicDropContainer();
        }

        protected override void OnUnload()
        {
            _tokenSource?.Cancel();
            _tokenSource = null;

            _dynamicDropContainerCache = null;
        }

        #endregion

        void RegisterServiceImpl()
        {
            ItemService.DropItemImpl = DropItem;
            ItemService.DropItemNoInstanceImpl = DropItemNoInstance;
            ItemService.PlaceItemImpl = PlaceItem;
        }

        /// <summary>
        /// 创建动态掉落容器
        /// </summary>
        void CreateDynamicDropContainer()
        {
            // 无法加载场景节点情况,停止加载
            GameObject levelRootNode = LevelService.FindRootNode(LevelService.FindLevelScene() ?? SceneManager.GetActiveScene(),"Content");
            if (levelRootNode == null)
            {
                Debug.LogError("无法找到Content节点,无法加载Actor存档");
                return;
            }
            // The container is created only when none is cached; unloading clears the cache, so a
            // later load and start builds a fresh one.
            if (_dynamicDropContainerCache == null)
            {
                var dropContainerInstance = Addressables.InstantiateAsync(dynamicDropContainerPrefab).WaitForCompletion();
                dropContainerInstance.name = "DynamicDropContainer";
                dropContainerInstance.transform.SetParent(levelRootNode.transform);
                _dynamicDropContainerCache = dropContainerInstance.GetComponent<DynamicDropContainerBehaviour>();

                // 创建动态掉落容器Actor
                var level = LevelBase.Instance.Level;
                if(level == null)
                    return;
                // An existing DynamicDropContainer actor in the level is reused and bound; a new
                // actor is made and added to the level only when none exists.
                var dropContainerActor =
                    level.Actors.Values.FirstOrDefault(x => x is DynamicDropContainer) as DynamicDropContainer;
                if (dropContainerActor == null)
                {
                    dropContainerActor = _dynamicDropContainerCache.Get_NewActor();
                    level.AddActor(dropContainerActor);
                }

                _dynamicDropContainerCache.Bind(dropContainerActor);
            }
        }

        IItemInstance DropItem(ItemInfo item, Vector3 position, bool playDropAnim = true)
        {
            // When the level carries a TeleportGroundItemToHome component, the item goes to the
            // house through DropItemToHouseL1 instead, and no instance is returned.
            if (LevelBase.Instance.TryGetComponent(out TeleportGroundItemToHome teleportGroundItemToHome))
            {
                ItemService.DropItemToHouseL1(item);
                return null;
            }
            var limitCount = ItemService.GetItemPrototypeByItemId(item.itemId).GetStackCount();
            // Stacks over the prototype's stack limit are split, and each part is dropped at its
            // own random spot near the position. Each part goes through DropItem again, so a part
            // still over the limit would be split again. Only the first part's instance is
            // returned.
            if (item.count > limitCount)
            {
                var splitItems = ItemService.SplitItem(item, limitCount);
                IItemInstance firstDroppedItem = null;
                foreach (var splitPart in splitItems)
                {
                    var pos = ItemService.RandomDropPosition(1, position);
                    var droppedItem = DropItem(splitPart, pos, playDropAnim);
                    if (firstDroppedItem == null)
                    {
                        firstDroppedItem = droppedItem;
                    }
                }

                return firstDroppedItem;
            }
            else
            {
                // Within the limit the item is added to the container directly, and the drop
                // animation plays only when asked for.
                var itemInstance = GetDynamicDropContainer().AddItem(item, position).GetComponent<ItemInstance>();
                if (playDropAnim)
                    itemInstance.PlayDrop();
                return itemInstance;
            }
        }
        
        /// <summary>
        /// Hands the item to the container's AddItemNoInstance, creating and returning no item
        /// instance.
        /// </summary>
        void DropItemNoInstance(ItemInfo item, Vector3 position)
        {
            var dynamicDropContainerBehaviour = GetDynamicDropContainer().GetComponent<DynamicDropContainerBehaviour>();
            dynamicDropContainerBehaviour.AddItemNoInstance(item, position);
        }
        
        // 主要方法：放置物品
        IPlacementInstance PlaceItem(ItemInfo item, Vector3 position)
        {
            // Adds the placement to the container and calls Placed on it before returning, so
            // callers get an instance that is already placed.
            var dynamicDropContainerBehaviour = GetDynamicDropContainer().GetComponent<DynamicDropContainerBehaviour>();
            var placeInstance = dynamicDropContainerBehaviour.AddPlacement(item, position).GetComponent<IPlacementInstance>();

            placeInstance.Placed();
            
            return placeInstance;
        }

        DynamicDropContainerBehaviour GetDynamicDropContainer() => _dynamicDropContainerCache;
    }
}
