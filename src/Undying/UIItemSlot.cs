/*
 * Drives one inventory slot widget. It can be filled from a live ItemSlotReference through Refresh
 * or from a plain ItemInfo through RefreshWithItemInfo. Both paths set the icon, the stack count,
 * the bullet count, the enhancement stars, the poison and paralysis icons and the animator state.
 * The live path also handles endurance, drag-and-drop availability and the equip mark. Clicks,
 * selection and submit are forwarded as GameObject events with the slot as payload, UI navigation
 * links can be read or rewritten, and optional hover tracking records when the pointer entered.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using Image = UnityEngine.UI.Image;

namespace Undying
{
    public class UIItemSlot : MonoBehaviour, ISelectHandler, IPointerClickHandler
    {
        [Header("事件")]
        [SerializeField] private GameObjectEvent slotLeftClickEvent;
        [SerializeField] private GameObjectEvent slotRightClickEvent;
        [SerializeField] private GameObjectEvent slotSelectEvent;
        [SerializeField] private GameObjectEvent slotSubmitEvent;

        [Header("引用")] 
        [SerializeField] private Image icon;
        [SerializeField] private Text count;
        [SerializeField] private Text bulletCount;
        [SerializeField] private GameObject brokenMark;
        [SerializeField] private GameObject lockMark;
        [SerializeField] private Animator animator;
        [SerializeField] private Slider enduranceProgress;
        [SerializeField] private RectTransform bottomAnchor;
        [SerializeField] private Image background;
        [SerializeField] private Image markIcon;
        [SerializeField] private Text markIconText;
        [SerializeField] private GameObject highlight;
        [SerializeField] private GameObject extraMark;
        [SerializeField] private GameObject orangeIcon;
        /// <summary>
        /// True only when the referenced slot reports empty and itemInfo, which only
        /// RefreshWithItemInfo assigns, equals ItemInfo.Null. SlotReference must already be set,
        /// because it is read first.
        /// </summary>
        public bool IsEmpty {
            get {
                if(SlotReference.GetItemSlot().IsEmpty())
                    return itemInfo.Equals(ItemInfo.Null);
                return false;
            }
        }

        [NonSerialized] public ItemSlotReference SlotReference;

        [FormerlySerializedAs("image_equip")] [SerializeField] private Image imageEquip;
        [FormerlySerializedAs("sprite_equip")] [SerializeField] private Sprite[] spriteEquip;
        
        /// <summary>
        /// Animator parameter names are hashed once and shared by all slots.
        /// </summary>
        private static readonly int Empty = Animator.StringToHash("Empty");
        private static readonly int Equiped = Animator.StringToHash("Equiped");
        private static readonly int Locked = Animator.StringToHash("Locked");

        private void OnDisable()
        {
            Unsubscribe();
        }

        /// <summary>
        /// Toggles the highlight object. On select it also sets protectClick for 200 ms. Because
        /// this is async void, the caller returns right away and the flag is cleared later on the
        /// main thread.
        /// </summary>
        public async void SetSelect(bool isSelect)
        {
            if (highlight != null)
                highlight.gameObject.SetActive(isSelect);
            if (isSelect)
            {
                protectClick = true;
                await Task.Delay(200);
                protectClick = false;
            }
        }

        /// <summary>
        /// Changes only the icon's alpha and keeps its RGB; the value is also stored in _alpha.
        /// </summary>
        public void SetAlpha(float value)
        {
            _alpha = value;
            var color = icon.color;
            color.a = _alpha;
            icon.color = color;
        }

        /// <summary>
        /// Swaps the normal background for the orange icon while the item is chosen for
        /// disassembly; OnDisassembleDeSelected swaps them back.
        /// </summary>
        public void OnDisassembleSelected()
        {
            orangeIcon.SetActive(true);
            background.gameObject.SetActive(false);
        }

        public void OnDisassembleDeSelected()
        {
            orangeIcon.SetActive(false);
            background.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Stores the reference first, because RefreshEndurance and the IsEmpty property read
        /// SlotReference rather than the parameter.
        /// </summary>
        public void Refresh(ItemSlotReference slotRef, bool equipped = false, bool isExtra = false) {
            SlotReference = slotRef;
            var itemSlot = SlotReference.GetItemSlot();
            var isEmpty = itemSlot.IsEmpty();
            var isAvailable = itemSlot.IsAvailable();
            var isLocked = itemSlot.IsLocked;
            var itemRef = SlotReference.GetItemReference();
            var itemInfo = itemRef.GetItemInfo();
            // The animator is optional; when it is present its bools mirror the slot's empty and
            // locked state and the equipped argument.
            if (animator != null) {
                animator.SetBool(Empty, isEmpty);
                animator.SetBool(Locked, isLocked);
                animator.SetBool(Equiped, equipped);
            }

            // Only items that carry a BulletCount property show ammo. For example, 7 rounds in a
            // magazine of 12 shows "7/12"; zero rounds or no property shows nothing.
            var bulletCount = itemInfo.GetMutablePropertyValue("BulletCount");
            if (bulletCount != null) {
                var maxCount = 0;
                var curCount = bulletCount.AsInt();
                maxCount = GeneralMagazine.GetMagazineCapacity(itemInfo.itemId);
                if (curCount == 0) {
                    //3.29 修改弹药量为0时的显示。
                    this.bulletCount.text = "";
                }
                else {
                    this.bulletCount.text = $"{curCount}/{maxCount}";
                }
            }
            else {
                this.bulletCount.text = "";
            }

            if (isEmpty) {
                if(extraMark!=null){extraMark.SetActive(false);}
            } 
            else {
                // The count is hidden for an item whose prototype has _Stackable equal to 0 and a
                // count of exactly "1", so single non-stacking items show no number.
                icon.sprite = ItemService.GetItemIcon(itemSlot.GetItemId());
                count.text = itemSlot.GetItemId()==""? "": itemSlot.GetCount().ToString();
                if (ItemService.GetItemPrototypeByItemId(itemSlot.GetItemId())._Stackable == 0 && count.text == "1") {
                    count.gameObject.SetActive(false);
                }
                else {
                    count.gameObject.SetActive(true);
                }
                if(extraMark!=null){extraMark.SetActive(isExtra);}
            }
            
            
            // Passes isAvailable through unchanged, so an available slot can be dragged and
            // dropped onto and an unavailable one cannot.
            SetDragDropDisable(isAvailable);
            RefreshEndurance();
            RefreshStateIcons(isEmpty, itemSlot.GetItem());
            // Asks the inventory service which party member has this item equipped, and the equip
            // mark sprite follows from that.
            MemberType memberType=InventoryService.GetCharacterEquippedWithThisItem(slotRef.GetItemReference());
            SetEquipMark(memberType);
        }

        public enum NavigationDirection {
            Left,
            Up,
            Right,
            Down
        }

        /// <summary>
        /// True if any star image reference is null. ShowEnhancedStars then skips all stars rather
        /// than indexing a null entry.
        /// </summary>
        private bool CheckEnhancedIconNull() {
            for (int i = 0; i < imgEnhancedIcon.Length; i++) {
                if (imgEnhancedIcon[i] == null) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// With an empty slot, or an item that is not enhanced, every star is hidden. Poison and
        /// paralysis show only for a non-empty item whose property is present and true; the
        /// &amp;&amp; chain stops before the property lookup when the slot is empty.
        /// </summary>
        private void RefreshStateIcons(bool isEmpty, ItemInfo item) {
            //是否强化
            if (!(imgEnhancedIcon == null || imgEnhancedIcon.Length == 0)) {//空则不显示
                if (isEmpty == true) {
                    for (int i = 0; i < imgEnhancedIcon.Length; i++) {
                        if (imgEnhancedIcon[i] != null) {
                            imgEnhancedIcon[i].gameObject.SetActive(false);
                        }
                    }
                }
                else {
                    if (ItemService.CheckItemIsEnhanced(item)) {
                        ShowEnhancedStars(item);
                    }
                    else {
                        for (int i = 0; i < imgEnhancedIcon.Length; i++) {
                            if (imgEnhancedIcon[i] != null) {
                                imgEnhancedIcon[i].gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
            
            //是否染毒
            if (imgPoisonIcon != null) {
                bool isPoisoned = !isEmpty && item.TryGetMutablePropertyValue("PoisonDamage", out var poisonValue) && poisonValue.AsBool();
                imgPoisonIcon.gameObject.SetActive(isPoisoned);
            }
            //是否麻痹
            if (imgParalyzedIcon != null) {
                bool isParalyzed = !isEmpty && item.TryGetMutablePropertyValue("Paralyzed", out var paralyzedValue) && paralyzedValue.AsBool();
                imgParalyzedIcon.gameObject.SetActive(isParalyzed);
            }
        }

        [FormerlySerializedAs("img_checkMark")] [SerializeField]
        private Image imgCheckMark;
        [FormerlySerializedAs("img_questionMark")] [SerializeField]
        private Image imgQuestionMark;
        /// <summary>
        /// Star images, one per enhancement level entry; ShowEnhancedStars indexes this array by
        /// the level array's positions, so it needs at least as many entries.
        /// </summary>
        [SerializeField] private Image[] imgEnhancedIcon;
        [SerializeField] private Image imgPoisonIcon;
        [SerializeField] private Image imgParalyzedIcon;

        private float _alpha;
        private bool protectClick;
        
        public void OnSelect(BaseEventData eventData)
        {
            slotSelectEvent?.Raise(gameObject);
        }

        //强化星星
        void ShowEnhancedStars(ItemInfo item) {
            if (CheckEnhancedIconNull()) {
                return;
            }
            int[] enhanceLevel = ItemService.GetItemEnhanceLevel(item);
            for (int i = 0; i < enhanceLevel.Length; i++) {
                
                if(enhanceLevel[i]>=0){
                    imgEnhancedIcon[i].gameObject.SetActive(true);
                    if (enhanceLevel[i] == 999) {
                        imgEnhancedIcon[i].color = new Color(255f/255f,134f/255f,0f/255f,255f/255f);
                    }else{
                        imgEnhancedIcon[i].color =Color.white;
                    }
                }
                else {
                    imgEnhancedIcon[i].gameObject.SetActive(false);
                }
            }
        }
        
        
        public Selectable GetSelectable()
        {
            return GetComponent<Selectable>();
        }
        
        /// <summary>
        /// Reads the explicit target in the given direction; returns null when there is no
        /// Selectable or the direction is not one of the four.
        /// </summary>
        public Selectable GetNavigationDir(NavigationDirection dir) {
            var selectable = GetComponent<Selectable>();
            if (selectable == null)
                return null;
            
            var navigation = selectable.navigation;
            switch (dir) {
                case NavigationDirection.Left:
                    return navigation.selectOnLeft;
                case NavigationDirection.Up:
                    return navigation.selectOnUp;
                case NavigationDirection.Right:
                    return navigation.selectOnRight;
                case NavigationDirection.Down:
                    return navigation.selectOnDown;
                default:
                    return null;
            }
        }
        
        public void SetNavigation(NavigationDirection dir, Selectable otherSelectable) {
            var selectable = GetComponent<Selectable>();
            if (selectable == null)
                return;
            
            // Navigation is a struct, so this is a copy: switch it to Explicit, set the link, then
            // assign it back, otherwise the change is lost.
            var navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            switch (dir) {
                case NavigationDirection.Left:
                    navigation.selectOnLeft = otherSelectable;
                    break;
                case NavigationDirection.Up:
                    navigation.selectOnUp = otherSelectable;
                    break;
                case NavigationDirection.Right:
                    navigation.selectOnRight = otherSelectable;
                    break;
                case NavigationDirection.Down:
                    navigation.selectOnDown = otherSelectable;
                    break;
            }

            selectable.navigation = navigation;
        }

        public void SetDragDropDisable(bool value)
        {
            // Either component may be missing; each one found gets the same flag.
            GetComponent<DragableUI>()?.SetDraggable(value);
            GetComponent<DropableUI>()?.SetDropable(value);
        }

        public void SetEquipMark(MemberType equipMember)
        {
            // Player uses the first sprite and Cody the second, so spriteEquip needs at least two
            // entries. Other member types leave whatever sprite is already there.
            switch (equipMember)
            {
                case MemberType.Player:
                    imageEquip.sprite = spriteEquip[0];
                    break;
                case MemberType.Cody:
                    imageEquip.sprite = spriteEquip[1];
                    break;
            }
        }
        
        /// <summary>
        /// The fill is endurance divided by max endurance as a float, so 30 of 120 gives 0.25
        /// rather than integer 0. At zero endurance the bar is hidden and the broken mark shows
        /// with the translated "Broken" text. The id "Item_Material_Broken_Mine_T01" takes this
        /// path without consulting the prototype; other ids go through it only when the prototype
        /// reports endurance.
        /// </summary>
        private void RefreshEndurance()
        {
            var slot = SlotReference.GetItemSlot();
            if (!slot.IsEmpty())
            {
                string id = slot.GetItemId();
                if (id=="Item_Material_Broken_Mine_T01") {
                    var maxEndurance = SlotReference.GetItemReference().GetMaxEndurance();
                    enduranceProgress.value = (float)slot.GetEndurance() / maxEndurance;
                    var broken = slot.GetEndurance() == 0;
                    brokenMark.SetActive(broken);
                    brokenMark.GetComponentInChildren<Text>().text = Language.GetTheTranslation("Broken");
                    enduranceProgress.gameObject.SetActive(!broken);

                    return;
                }
                if (string.IsNullOrEmpty(id)) {
                    return;    
                }
                var itemData = ItemService.GetItemPrototypeByItemId(id);
                if (itemData == null) {
                    return;
                }
                if (itemData.CheckWithEndurance()) {
                    var maxEndurance = SlotReference.GetItemReference().GetMaxEndurance();
                    enduranceProgress.value = (float) slot.GetEndurance() / maxEndurance;
                    var broken = slot.GetEndurance() == 0;
                    brokenMark.SetActive(broken);
                    brokenMark.GetComponentInChildren<Text>().text = Language.GetTheTranslation("Broken");
                    enduranceProgress.gameObject.SetActive(!broken);
                }
                else {
                    enduranceProgress.gameObject.SetActive(false);
                    brokenMark.SetActive(false);
                }
            }
            else
            {
                enduranceProgress.gameObject.SetActive(false);
                brokenMark.SetActive(false);
            }   
        }

        private IDisposable dataChangedDisposable;
        private IDisposable dataClearDisposable;
        private IDisposable slotClickSubscrible;
        private IDisposable slotSelectSubscribe;
        
        /// <summary>
        /// Releases the four stored subscriptions; the null checks let this run even when some were
        /// never made. It is called from OnDisable.
        /// </summary>
        private void Unsubscribe() {
            dataChangedDisposable?.Dispose();
            dataClearDisposable?.Dispose();
            slotClickSubscrible?.Dispose();
            slotSelectSubscribe?.Dispose();
        }
        

        public void OnSelctChange(bool value)
        {
            // Scales only the icon, to 1.2 when the slot is selected and 1 otherwise, so the frame
            // stays the same size.
            icon.transform.localScale = Vector3.one * (value ? 1.2f : 1f);
        }

        public void OnSubmit()
        {
            slotSubmitEvent?.Raise(gameObject);
        }

        /// <summary>
        /// Falls back to the slot's own RectTransform when no bottom anchor is assigned.
        /// </summary>
        public RectTransform GetBottomAnchor()
        {
            if (bottomAnchor == null)
            {
                return GetComponent<RectTransform>();
            }
            return bottomAnchor;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clears the protection flag, then routes the click by mouse button: right click
            // raises the right-click event, left click the left-click event, and other buttons
            // raise nothing.
            if (protectClick)
            {
                protectClick = false;
            }
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (slotRightClickEvent != null)
                {
                    slotRightClickEvent.Raise(gameObject);
                }
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                if(slotLeftClickEvent!=null)
                slotLeftClickEvent.Raise(gameObject);
            }
        }

        public void SetBackgroundColor(Color color)
        {
            background.color = color;
        }

        /// <summary>
        /// A null sprite hides the mark icon instead of clearing it.
        /// </summary>
        public void SetMarkIcon(Sprite sprite)
        {
            if (sprite != null)
            {
                markIcon.sprite = sprite;
                markIcon.gameObject.SetActive(true);    
            }
            else
            {
                markIcon.gameObject.SetActive(false);   
            }
                
        }
        
        public void SetMarkIonText(string text)
        {
            if (markIconText != null)
            {
                markIconText.text = text;
            }
            
        }

        /// <summary>
        /// Both read back the current enabled state of the marker images, so they reflect the last
        /// SetChecked or SetDiscovered call.
        /// </summary>
        public bool CheckMarkOn => imgCheckMark.enabled;

        public bool CheckDiscovered => !imgQuestionMark.enabled;

        /// <summary>
        /// Undiscovered hides the item icon, shows the question mark and disables every star image.
        /// Discovering restores only the icon and the question mark.
        /// </summary>
        public void SetDiscovered(bool discovered) {
            if (!discovered) {
                icon.enabled = false;
                imgQuestionMark.enabled = true;
                for (int i = 0; i < imgEnhancedIcon.Length; i++) {
                    imgEnhancedIcon[i].enabled = false;
                }
            }
            else {
                imgQuestionMark.enabled = false;
                icon.enabled = true;
            }
        }

        public void SetChecked(bool isChecked) {
            if (!isChecked) {
                imgCheckMark.enabled = true;
            }
            else {
                imgCheckMark.enabled = false;
            }
        }

        public ItemInfo itemInfo { get; private set; }
        
        /// <summary>
        /// The animator's Empty flag here depends on info.count being 0, not on whether info is
        /// ItemInfo.Null. A real item takes the first branch and returns early; a null item falls
        /// through to the clearing code below.
        /// </summary>
        public void RefreshWithItemInfo(ItemInfo info, bool equipped = false, bool isExtra = false, bool isDark = false, bool showEndurance = false) {
            this.itemInfo = info;
            if (this.animator != null) {
                this.animator.SetBool(Empty, info.count == 0);
                this.animator.SetBool(Equiped, equipped);
            }

            var itemInfo = this.itemInfo;
            if (!itemInfo.Equals(ItemInfo.Null)) {
                
                if(extraMark!=null){extraMark.SetActive(isExtra);}
                if (showEndurance == true && enduranceProgress != null) {
                    this.enduranceProgress.gameObject.SetActive(true);
                    // info.endurance is written straight to the slider, so it must already be in
                    // the slider's range; the broken mark is not touched on this branch.
                    this.enduranceProgress.value = info.endurance;
                }
                else {
                    if (enduranceProgress != null) {
                        this.enduranceProgress.gameObject.SetActive(false);
                    }
                    if (brokenMark != null) {
                        brokenMark.SetActive(false);
                    }
                }
                //非强化武器
                if (background != null) {
                    background.color = Color.white;
                }
                //强化武器
                if (!(imgEnhancedIcon == null || imgEnhancedIcon.Length == 0)) {
                    ShowEnhancedStars(info);
                }
                icon.gameObject.SetActive(true);
                icon.sprite = ItemService.GetItemIcon(this.itemInfo.itemId);
                this.count.text = this.itemInfo.itemId == "" ? "" : this.itemInfo.count.ToString();
                if (ItemService.GetItemPrototypeByItemId(this.itemInfo.itemId)._Stackable == 0 && count.text == "1") {
                    count.gameObject.SetActive(false);
                }
                else {
                    count.gameObject.SetActive(true);
                }

                var bulletCount = info.GetMutablePropertyValue("BulletCount");
                if (bulletCount != null) {
                    int maxCount = 0;
                    var curCount = bulletCount.AsInt();
                    maxCount = GeneralMagazine.GetMagazineCapacity(info.itemId);
                    if (curCount == 0) {
                        //3.29 修改弹药量为0时的显示。
                        this.bulletCount.text = "";
                    }
                    else {
                        this.bulletCount.text = $"{bulletCount.AsInt()}/{maxCount}";  
                    }
                }
                else {
                    this.bulletCount.text = "";
                }
                // false is passed explicitly because this branch only runs for a real item.
                RefreshStateIcons(false, info);
                return;
            }
            if (extraMark != null) {
                extraMark.SetActive(false);
            }
            if (enduranceProgress != null) {
                enduranceProgress.gameObject.SetActive(false);
            }

            // The dark background is applied only to empty slots, at 10% alpha; otherwise the
            // background keeps its current colour.
            if (isDark) {
                background.color = new Color(1f, 1f, 1f, 0.1f);
            }
            if (!(imgEnhancedIcon == null || imgEnhancedIcon.Length == 0)) {
                ShowEnhancedStars(info);
            }
            // Hides the icon object and clears both texts; the count object's active state is left
            // as it was.
            icon.gameObject.SetActive(false);
            count.text = "";
            this.bulletCount.text = "";
            RefreshStateIcons(true, info);    
        }

        /// <summary>
        /// Uses unscaled time, so hover duration is not affected by Time.timeScale.
        /// </summary>
        public float MouseEnterTime { get; private set; }
        
        public bool IsMouseStaying { get; private set; }
        
        private void MouseEnter(BaseEventData data) {
            MouseEnterTime = Time.unscaledTime;
            IsMouseStaying = true;
        }
        
        private void MouseExit(BaseEventData data) {
            
            IsMouseStaying = false;
        }
        
        /// <summary>
        /// Adds the hover handlers to the existing PointerEnter and PointerExit entries, or creates
        /// the entries when they are missing. Listeners are added on each call rather than
        /// replaced, and a slot without an EventTrigger only logs an error.
        /// </summary>
        public void RegisterMouseEvent() {
            var trigger = GetComponent<EventTrigger>();
            if (trigger != null) {
                var enterExist = false;
                var exitExist = false;
                foreach (var entry in trigger.triggers) {
                    if (entry.eventID == EventTriggerType.PointerEnter) {
                        entry.callback.AddListener(MouseEnter);
                        enterExist = true;
                    }
                    else if (entry.eventID == EventTriggerType.PointerExit) {
                        entry.callback.AddListener(MouseExit);
                        exitExist = true;
                    }
                }

                if (!enterExist) {
                    var entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerEnter;
                    entry.callback = new EventTrigger.TriggerEvent();
                    entry.callback.AddListener(MouseEnter);
                    trigger.triggers.Add(entry);
                }

                if (!exitExist) {
                    var entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerExit;
                    entry.callback = new EventTrigger.TriggerEvent();
                    entry.callback.AddListener(MouseExit);
                    trigger.triggers.Add(entry);
                }
            }
            else {
                Debug.LogError($"注册鼠标事件失败！");
            }

        }
    }
}
