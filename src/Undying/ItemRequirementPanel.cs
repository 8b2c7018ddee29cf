/*
 * Shows the items an interaction needs, in up to three slots, with have/need counts and a
 * background sprite that says whether the player can interact. SetupPanel compares the provider
 * with a cached snapshot and returns when nothing it checks has changed. Otherwise it caches the
 * provider, fills one UIRequireItem per non-empty need id and blanks the rest. It then sizes the
 * panel by slot count, picks the sprite by interaction type, shows the panel and plays its
 * animation. A "Bag_Change" event and HidePanel both clear the cache, so the next SetupPanel
 * redraws.
 */
using UnityEngine;
using Undying;
using Undying.Item;
using Undying.Interaction;
using Undying.Service;
using UnityEngine.UI;
using static UnityEngine.RectTransform;

namespace Undying
{
    public class ItemRequirementPanel : MonoBehaviour
    {
        [Header("元素")]
        [SerializeField] private Image bgImg;
        [SerializeField] private Image enduranceFill;
        [SerializeField] private UIRequireItem[] requireItems;
        [Header("配置")] [SerializeField]
        private float[] length;

        [Header("图片")]
        [SerializeField] private Sprite unlockSpriteCan;
        [SerializeField] private Sprite unlockSpriteCannot;
        [SerializeField] private Sprite fixPlankSpriteCan;
        [SerializeField] private Sprite fixPlankSpriteCannot;
        [SerializeField] private Sprite fixDoorSpriteCan;
        [SerializeField] private Sprite fixDoorSpriteCannot;
        [SerializeField] private Sprite refuelSpriteCan;
        [SerializeField] private Sprite refuelSpriteCannot;
        [SerializeField] private Sprite wateringSpriteCan;
        [SerializeField] private Sprite wateringSpriteCannot;
        [SerializeField] private Sprite reclaimSpriteCan;
        [SerializeField] private Sprite reclaimSpriteCannot;
        [SerializeField] private Sprite placeTrapSpriteCan;
        [SerializeField] private Sprite placeTrapSpriteCannot;
        [SerializeField] private Sprite crowbarSpriteCan;
        [SerializeField] private Sprite crowbarSpriteCannot;
        [SerializeField] private Sprite fishingSpriteCan;
        [SerializeField] private Sprite fishingSpriteCannnot;
        [SerializeField] private ItemGroupDatabase itemGroupDatabase;
        private RectTransform panelRect;
        private Animation myAnimation;
        /// <summary>
        /// A null snapshot makes the next SetupPanel always redraw.
        /// </summary>
        private InteractItemProviderCache providerCache;
        private void Awake()
        {
            myAnimation =  GetComponent<Animation>();
            panelRect = GetComponent<RectTransform>();
            EventService.Register("Bag_Change", RefreshCache);
        }

        private void OnDestroy()
        {
            EventService.UnRegister("Bag_Change", RefreshCache);
        }

        public void SetupPanel(IInteractItemProvider itemProvider)
        {
            if (! CheckShouldRefresh(itemProvider))
            {
                return;
            }
            
            // CheckShouldShowImage is true only when all three ids are set. With fewer needs,
            // HidePanel deactivates the panel and clears the cache here. The steps below still
            // run, refill the cache and reactivate the panel unless no slot is filled.
            if (!CheckShouldShowImage(itemProvider))
            {
                HidePanel();
            }

            CacheProvider(itemProvider);
            bool canInteract = true;
            int i = 0;
            // Slots are read in order, and the first empty id ends the loop. With id1 set, id2
            // empty and id3 set, only one slot is shown.
            for (; i < 3; i++)
            {
                string itemId;
                int needCount;
                switch (i)
                {
                    case 0:
                        itemId = itemProvider.NeedItemId;
                        needCount = itemProvider.NeedCount;
                        break;
                    case 1:
                        itemId = itemProvider.NeedItemId2;
                        needCount = itemProvider.NeedCount2;
                        break;
                    case 2:
                        itemId = itemProvider.NeedItemId3;
                        needCount = itemProvider.NeedCount3;
                        break;
                    default:
                        itemId = null;
                        needCount = 0;
                        break;
                }
                
                if (string.IsNullOrEmpty(itemId)) break;
                // HaveCount is indexed by slot. CheckShouldRefresh reads indices 0 to 2, so the
                // array needs at least three entries.
                int haveCount = itemProvider.HaveCount[i];
                // canInteract stays true only while every filled slot has at least its needed
                // count.
                canInteract = canInteract && haveCount >= needCount;
                Sprite itemIcon;
                // In group mode the id names a group, and ItemService supplies the group's icon.
                if (itemProvider.IsGroup)
                {
                    // In group mode the icon comes from each slot's own need id.
                    string group = itemId;
                    var groupItems = itemGroupDatabase.GetGroupItems(group);
                    itemIcon = ItemService.GetGroupIcon(group);
                }
                else
                {
                    itemIcon = ItemService.GetItemIcon(itemId);
                }
                
                // The name is looked up under "Item/" plus the id, in group mode as well.
                string itemName = Language.GetTheTranslation("Item/" + itemId);
                var itemCount = haveCount + "/" + needCount;
                // Having 2 of 3 shows "2/3" in red, and 3 of 3 shows green.
                var itemCountColor = haveCount >= needCount ? Color.green : Color.red;
                requireItems[i].SetupData(itemIcon, itemName, itemCount, itemCountColor, itemId);
                enduranceFill.fillAmount = 0;
            }
            
            if (i == 0) return;
            // Only the width changes. Two filled slots set it to length[1] and keep the current
            // height.
            panelRect.sizeDelta = new Vector2(length[i-1], panelRect.sizeDelta.y);
            while (i < 3)
            {
                // Leftover slots are blanked with null data and white, so they show nothing from
                // an earlier provider.
                requireItems[i++].SetupData(null, null, null, Color.white, string.Empty);
            }
            
            // Each interaction type has its own can/cannot sprite pair. Types not listed keep the
            // previous background.
            if (itemProvider.Type == InteractItemProvideType.UnlockDoor)
            {
                bgImg.sprite = canInteract ? unlockSpriteCan : unlockSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.Window)
            {
                bgImg.sprite = canInteract ? fixPlankSpriteCan : fixPlankSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.Gate)
            {
                bgImg.sprite = canInteract ? fixDoorSpriteCan : fixDoorSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.Refuel)
            {
                bgImg.sprite = canInteract ? refuelSpriteCan : refuelSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.Watering)
            {
                bgImg.sprite = canInteract ? wateringSpriteCan : wateringSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.ReclaimTrap)
            {
                bgImg.sprite = canInteract ? reclaimSpriteCan : reclaimSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.PlaceTrap)
            {
                bgImg.sprite = canInteract ? placeTrapSpriteCan : placeTrapSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.Crowbar)
            {
                bgImg.sprite = canInteract ? crowbarSpriteCan : crowbarSpriteCannot;
            }
            else if (itemProvider.Type == InteractItemProvideType.Fishing)
            {
                bgImg.sprite = canInteract ? fishingSpriteCan : fishingSpriteCannnot;
            }
            
            // The object is activated first so the show animation plays on an active object.
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            myAnimation.Play("ItemRequirementPanelShow");
        }

        public void HidePanel()
        {
            providerCache = null;
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// One cache instance is reused, and its fields are overwritten from the provider on each
        /// redraw.
        /// </summary>
        private void CacheProvider(IInteractItemProvider itemProvider)
        {
            if (providerCache == null)
            {
                providerCache = new InteractItemProviderCache();
            }

            providerCache.Type = itemProvider.Type;
            providerCache.NeedItemId = itemProvider.NeedItemId;
            providerCache.NeedCount = itemProvider.NeedCount;
            providerCache.EnduranceCost = itemProvider.EnduranceCost;
            providerCache.NeedItemId2 = itemProvider.NeedItemId2;
            providerCache.NeedCount2 = itemProvider.NeedCount2;
            providerCache.NeedItemId3 = itemProvider.NeedItemId3;
            providerCache.NeedCount3 = itemProvider.NeedCount3;
            providerCache.HaveCount = itemProvider.HaveCount;
        }

        /// <summary>
        /// Clearing the snapshot on bag changes forces a redraw even when the provider's counts
        /// compare equal.
        /// </summary>
        private void RefreshCache(params object[] args)
        {
            providerCache = null;
        }

        /// <summary>
        /// Have counts for all three slots and all three ids are compared. A need count matters
        /// only when its id is set, so an empty id with counts 0 and 5 does not trigger a redraw.
        /// </summary>
        private bool CheckShouldRefresh(IInteractItemProvider itemProvider)
        {
            if (providerCache == null) return true;

            if (itemProvider.HaveCount[0] != providerCache.HaveCount[0]) return true;
            if (itemProvider.HaveCount[1] != providerCache.HaveCount[1]) return true;
            if (itemProvider.HaveCount[2] != providerCache.HaveCount[2]) return true;
            if (itemProvider.NeedItemId != providerCache.NeedItemId) return true;
            if (!string.IsNullOrEmpty(itemProvider.NeedItemId) && itemProvider.NeedCount != providerCache.NeedCount)
                return true;
            if (itemProvider.NeedItemId2 != providerCache.NeedItemId2) return true;
            if (!string.IsNullOrEmpty(itemProvider.NeedItemId2) && itemProvider.NeedCount2 != providerCache.NeedCount2)
                return true;
            if (itemProvider.NeedItemId3 != providerCache.NeedItemId3) return true;
            if (!string.IsNullOrEmpty(itemProvider.NeedItemId3) && itemProvider.NeedCount3 != providerCache.NeedCount3)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true only when all three need ids are non-empty.
        /// </summary>
        private bool CheckShouldShowImage(IInteractItemProvider itemProvider)
        {
            if (!string.IsNullOrEmpty(itemProvider.NeedItemId) && !string.IsNullOrEmpty(itemProvider.NeedItemId2) &&
                !string.IsNullOrEmpty(itemProvider.NeedItemId3)) return true;

            return false;
        }
    }

    /// <summary>
    /// A snapshot that implements the provider interface, so the fields SetupPanel compares can be
    /// stored with the same names. UseHomeResource is always false, and Active is always true.
    /// </summary>
    internal class InteractItemProviderCache : IInteractItemProvider
    {
        public InteractItemProvideType Type { get; set; }
        public bool IsGroup { get; set; }
        public string NeedItemId { get; set; }
        public int NeedCount { get; set; }
        public float EnduranceCost { get; set; }
        public string NeedItemId2 { get; set; }
        public int NeedCount2 { get; set; }
        public string NeedItemId3 { get; set; }
        public int NeedCount3 { get; set; }
        public bool UseHomeResource => false;
        public bool Active { get; } = true;
        public int[] HaveCount { get; set; }

        public void SetHaveItemCount(string[] storageLevels)
        {
        }
    }
}
