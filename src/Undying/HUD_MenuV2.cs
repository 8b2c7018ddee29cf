/*
 * Drives the HUD menu strip of bag, notebook, skill and map icons: it shows button prompts for the
 * current input device, opens dialogs on button events, and animates item pickups and note
 * unlocks. Received items are queued, and Update, steered by the willOpenBag, bagIsOpen and
 * bagIsClosing flags, slides the panel out, flies one pooled image per item into the bag icon with
 * DOTween sequences, then slides the panel back and reopens if more items arrived meanwhile.
 * ShowNote starts a per-frame quadratic Bezier fly-in of a note panel toward the notebook icon.
 * Input events are subscribed only while the view is visible, and a scene change resets the bag
 * animation at once.
 */
using DG.Tweening;
using Undying.Service;
using Undying.UI;
using Undying.Item;
using Undying.EventBus;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityAtoms.BaseAtoms; // 用于使用Atoms中的事件
using FMODUnity;
using System;


namespace Undying
{
    public class HUD_MenuV2 : HUDBase, IInputDeviceChangeListener, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set in OnAwake; each awakening instance overwrites it.
        /// </summary>
        public static HUD_MenuV2 Instance;
        /// <summary>
        /// Shared DOTween id for the bag tweens and item sequences, so OnDisable and OnEnable can
        /// pause and resume them together with TogglePause.
        /// </summary>
        string tweenTag = "menuV2";

        [Header("引用")]
        [SerializeField]
        private RectTransform bagIcon;
        [SerializeField]
        private RectTransform notebookIcon;
        [SerializeField]
        private RectTransform skillIcon;
        [SerializeField]
        private RectTransform panel;
        [SerializeField]
        private Text bagCountText;
        [SerializeField]
        private VoidEvent bagButtonEvent;
        [SerializeField]
        private VoidEvent checkSkillEvent;
        [SerializeField]
        private VoidEvent checkNoteEvent;
        /// <summary>
        /// Fetched from the icon transforms in OnAwake; they stay null until it runs.
        /// </summary>
        Animator bagAnimator;
        Animator notebookAnimator;
        Animator skillAnimator;
        Animator mapAnimator;

        [SerializeField]
        private GameObject bag;
        [SerializeField]
        private GameObject note;

        [SerializeField]
        private GameObject map;

        [SerializeField]
        private GameObject skill;

        [SerializeField]
        private Image bagIconTipImg;

        [SerializeField]
        private Image notebookIconTipImg;
        [SerializeField]
        private Image skillIconTipImg;
        [SerializeField]
        private Image mapIconTipImg;

        [SerializeField]
        private Image mapButtonIcon;

        [SerializeField]
        private Image noteButtonIcon;

        [SerializeField]
        private Image skillButtonIcon;

        [SerializeField]
        private GameObject mapPlus;

        [SerializeField]
        private GameObject notePlus;

        [SerializeField]
        private GameObject skillPlus;

        [Header("配置")]
        [SerializeField]
        private RectTransform panelDefaultPos;
        [SerializeField]
        private RectTransform panelTragetPos;
        [SerializeField]
        private RectTransform notebookIcon_offset;
        [SerializeField]
        private RectTransform notebookIcon_origin;
        [SerializeField]
        private RectTransform skillIcon_offset;
        [SerializeField]
        private RectTransform skillIcon_origin;
        [SerializeField]
        private float panelOffsetTime;
        [SerializeField]
        private float iconOffsetTime;

        [SerializeField]
        private VoidEvent hudMenuModifierButtonStartHoldEvent;

        [SerializeField]
        private VoidEvent hudMenuModifierButtonEndHoldEvent;

        [Header("bag获取")]
        [SerializeField]
        private RectTransform itemImgRoot;
        [SerializeField]
        private Text itemText;
        [SerializeField]
        private float itemFlyTime;

        /// <summary>
        /// Pending pickups waiting to fly; BagOpen peeks the head to preview it, and OnBagOpenDone
        /// drains it.
        /// </summary>
        private Queue<ReceiveInfo> receiveCache;
        /// <summary>
        /// Reusable fly images filled from itemImgRoot's children; its size caps how many items
        /// animate in one opening.
        /// </summary>
        private Queue<Image> itemImgPool;
        /// <summary>
        /// Bag pop-out state: willOpenBag asks Update to open, bagIsOpen blocks a second open until
        /// OnBagCloseDone, and bagIsClosing tells OnEnable which animation end frame to restore.
        /// </summary>
        private bool willOpenBag = false;
        private bool bagIsOpen = false;
        private bool bagIsClosing = false;

        [Header("Note飞入动画")]
        [SerializeField]
        private RectTransform _NotePlot;                             // note展示面板
        [SerializeField]
        private Text _NotePlotTitle;                                 // note展示文本
        [SerializeField]
        private Text _NotePlotExplain;                               // note说明文本

        /// <summary>
        /// _NotePlotWillShow keeps PlotFlyInUpdate running every frame; _NotePlotWillTriggerAnim
        /// makes Update run TriggerNoteIconAnim exactly once per ShowNote.
        /// </summary>
        bool _NotePlotWillShow = false;
        bool _NotePlotWillTriggerAnim = false;



        /// <summary>
        /// Recomputed on every fly-in frame.
        /// </summary>
        Vector2 fromPoint, middlePoint, endPoint;

        /// <summary>
        /// attackTime is the note fly-in duration (set to 1.8 in ShowNote) and ticker is the time
        /// elapsed so far; OnBagOpenDone declares its own local attackTime.
        /// </summary>
        float attackTime;
        float ticker;

        [Header("Skill解锁")]
        [SerializeField]
        private Sprite skillIconDefaultSprite;

        [SerializeField]
        private RectTransform icon_map;

        [Header("红点")]
        [SerializeField]
        private GameObject redSpot;
        [SerializeField]
        private Text missionCount;

        [SerializeField]
        private VoidEvent mapButtonEvent;

        /// <summary>
        /// While isDirty is true, Update replays the map hint animation every frame;
        /// SetDirty(false) switches to the close animation.
        /// </summary>
        bool isDirty = false;

        bool awakeDone = false;

        bool mapHint = false;

        /// <summary>
        /// Holds only the most recently built item sequence; BagOpenDoneImmediately kills that one.
        /// </summary>
        private Sequence curSeq;

        [Header("Bag Item Count")]
        [SerializeField]
        private VoidEvent playerSpawnedEvent;
        /// <summary>
        /// How many free slots still count as nearly full; see RefreshBagCount.
        /// </summary>
        [SerializeField]
        private int itemCountThreshold;

        /// <summary>
        /// Tells the input layer the pointer is over the HUD; OnPointerExit and OnDisable clear it.
        /// </summary>
        public void OnPointerEnter(PointerEventData data)
        {
            InputService.SetMouseHoverHud(true);
        }
        public void OnPointerExit(PointerEventData data)
        {
            InputService.SetMouseHoverHud(false);

        }

        private event Action<object[]> OnCanLearnAction;
        /// <summary>
        /// Opens the map dialog on the mini-map page. It is registered on mapButtonEvent and,
        /// unlike OnCheckMapButton, skips the CheckCanOpenBag check.
        /// </summary>
        public void OnClick()
        {

            GameUI.Instance.Dialog.Show("Dialog_2MapControl").SendData(UIMapControlType.MiniMap);
        }

        /// <summary>
        /// Whether the skill icon should shine; OnEnable uses it to restore the loop animation.
        /// </summary>
        public bool CodyLearnTipIsOn { get; private set; }
        protected override void OnAwake()
        {
            Instance = this;

            // Input events are tied to visibility, so the buttons do nothing while this view is
            // hidden.
            UIView.OnVisibleCallback.AddListener(OnVisible);
            UIView.OnHideCallback.AddListener(OnHide);

            awakeDone = false;
            bagAnimator = bagIcon.GetComponent<Animator>();
            notebookAnimator = notebookIcon.GetComponent<Animator>();
            skillAnimator = skillIcon.GetComponent<Animator>();
            mapAnimator = icon_map.GetComponent<Animator>();
            willOpenBag = false;
            bagIsOpen = false;
            bagIsClosing = false;
            receiveCache = new Queue<ReceiveInfo>();
            itemImgPool = new Queue<Image>();
            // Every child of itemImgRoot becomes a hidden pooled image, so the child count set up
            // in the scene fixes the pool size.
            for (int i = 0; i < itemImgRoot.childCount; i++)
            {
                var img = itemImgRoot.GetChild(i).GetComponent<Image>();
                img.gameObject.SetActive(false);
                itemImgPool.Enqueue(img);
            }

            // Note树
            _NotePlotWillShow = false;
            _NotePlotWillTriggerAnim = false;
            _NotePlot.gameObject.SetActive(false);


            // Inventory code calls ShowReceiveItem through this hook when items are received.
            InventoryService.ShowReceiveItemImpl = ShowReceiveItem;


            // Receive calls made before this point are dropped by ShowReceiveItem and
            // OnReceiveItem.
            awakeDone = true;
        }
        private void Start()
        {
            // Applies the current device's prompts before registering for device changes. The bus,
            // bag-change, pre-scene-change and player-spawn subscriptions below are each undone in
            // OnDestroy.
            OnInitInputDeviceListen();
            CodyLearnTipIsOn = false;
            OnCanLearnAction = LearnTipPopUp;
            EventBusSystem.Instance.Register("CanLearnSkill", OnCanLearnAction);
            EventService.Register(EventService.Bag_Change, RefreshBagCount);
            EventService.Register("Change_Scene_Pre", OnReChangeScene);
            playerSpawnedEvent?.Register(RefreshBagCount);
        }

        /// <summary>
        /// The first three missions are not counted: 5 missions show "2" on the red spot, and 3 or
        /// fewer hide it.
        /// </summary>
        public void ShowRedSpot(int missionCount)
        {
            missionCount = missionCount - 3;
            if (missionCount > 0)
            {
                this.missionCount.text = missionCount.ToString();
                redSpot.SetActive(true);
            }
            else
            {
                redSpot.SetActive(false);
            }
        }

        void OnReChangeScene(params object[] args)
        {
            // A scene change cancels any pickup animation and snaps the panel and icons home
            // through the singleton.
            Instance.BagOpenDoneImmediately();
        }

        private void OnDestroy()
        {
            playerSpawnedEvent?.Unregister(RefreshBagCount);
            EventBusSystem.Instance.Unregister("CanLearnSkill", OnCanLearnAction);
            EventService.UnRegister(EventService.Bag_Change, RefreshBagCount);
            EventService.UnRegister("Change_Scene_Pre", OnReChangeScene);
            UnListenInput();
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        private void ListenInput()
        {
            bagButtonEvent.Register(OnBagButton);
            checkSkillEvent.Register(OnCheckSkillButton);
            checkNoteEvent.Register(OnCheckNoteButton);
            mapButtonEvent.Register(OnClick);
            hudMenuModifierButtonStartHoldEvent.Register(ShowButtonIcon);
            hudMenuModifierButtonEndHoldEvent.Register(HideButtonIcon);
        }

        private void UnListenInput()
        {
            bagButtonEvent.Unregister(OnBagButton);
            checkSkillEvent.Unregister(OnCheckSkillButton);
            checkNoteEvent.Unregister(OnCheckNoteButton);
            mapButtonEvent.Unregister(OnClick);
            hudMenuModifierButtonStartHoldEvent.Unregister(ShowButtonIcon);
            hudMenuModifierButtonEndHoldEvent.Unregister(HideButtonIcon);
        }

        private void OnVisible()
        {
            ListenInput();
        }

        private void OnHide()
        {
            UnListenInput();
        }

        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDisable()
        {
            // TogglePause flips the paused state of every tween with tweenTag, so disabling pauses
            // them and the matching call in OnEnable resumes them; the two calls must stay paired.
            DOTween.TogglePause(tweenTag);

            InputService.SetMouseHoverHud(false);
        }

        private void OnEnable()
        {
            // 鼠标悬停
            OnPointerExitIcon(icon_map.gameObject);
            OnPointerExitIcon(bagIcon.gameObject);
            OnPointerExitIcon(notebookIcon.gameObject);

            DOTween.TogglePause(tweenTag);
            if (bagIsClosing)
            {
                bagAnimator.Play("BagIconCloseAnim", 0, 1);
            }
            else if (bagIsOpen)
            {
                bagAnimator.Play("BagIconOpenAnim", 0, 1);
            }
            if (_NotePlotWillShow)
            {
                notebookAnimator.Play("NotebookIconOpenAnim", 0, 1);
            }
            else
            {
                notebookAnimator.Play("NotebookIconCloseAnim", 0, 1);
            }
            if (CodyLearnTipIsOn)
            {
                skillAnimator.Play("SkillIconShineLoopAnim");
            }
            else
            {
                CloseLearnTip();
            }

            StartCoroutine(WaitAndRefreshBagCount());
        }

        private void Update()
        {
            // Polls the flags set by the receive and note methods, so opening happens on the next
            // frame rather than inside the caller.
            if (willOpenBag && !bagIsOpen)
                BagOpen();
            if (_NotePlotWillShow)
                PlotFlyInUpdate();
            if (_NotePlotWillTriggerAnim)
                TriggerNoteIconAnim();

            if (isDirty && !mapHint)
            {
                icon_map.GetComponent<Animator>().Play("HUDAnim_Menu_MapHint");
            }
        }

        /// <summary>
        /// Target of the InventoryService hook; empty ids and calls made before OnAwake finishes
        /// are ignored.
        /// </summary>
        public void ShowReceiveItem(string itemId, int count)
        {
            if (!awakeDone)
            {
                return;
            }
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            OnBagReceiveItem(ItemService.CreateItemInfo(itemId, count));
        }

        /// <summary>
        /// Same as ShowReceiveItem, but the count arrives as text in Item2; int.Parse throws if
        /// that text is not an integer.
        /// </summary>
        public void OnReceiveItem(StringPair pair)
        {
            if (!awakeDone)
            {
                return;
            }
            if (string.IsNullOrEmpty(pair.Item1))
            {
                return;
            }

            OnBagReceiveItem(ItemService.CreateItemInfo(pair.Item1, int.Parse(pair.Item2)));

        }
        /// <summary>
        /// Only queues the item. Update opens the bag if it is not already open; items that arrive
        /// while it is open wait until OnBagCloseDone reopens it.
        /// </summary>
        public void OnBagReceiveItem(ItemInfo item)
        {
            receiveCache.Enqueue(new ReceiveInfo() { sprite = ItemService.GetItemIcon(item.itemId), count = item.count });
            willOpenBag = true;


        }

        /// <summary>
        /// Images currently in flight; BagOpenDoneImmediately returns them to the pool.
        /// </summary>
        private List<Image> curImages = new List<Image>();
        private void BagOpen()
        {
            // Slides the panel to its target and shifts the notebook and map icons aside; the
            // panel tween's completion starts the flights in OnBagOpenDone. The head item is shown
            // at once on the pool's head image, which OnBagOpenDone dequeues first, with no
            // fade-in because its wait is zero.
            if (receiveCache.Count > 0)
            {
                willOpenBag = false;
                bagIsOpen = true;
                RefreshIcon();
                bagAnimator.Play("BagIconOpenAnim");
                panel.DOMove(panelTragetPos.position, panelOffsetTime).SetId(tweenTag).onComplete = OnBagOpenDone;
                notebookIcon.DOMove(notebookIcon_offset.position, iconOffsetTime).SetId(tweenTag).SetEase(Ease.OutBack);
                icon_map.DOMove(skillIcon_offset.position, iconOffsetTime).SetId(tweenTag).SetEase(Ease.OutBack);

                SoundService.PlaySFX2D("event:/SFXV2/UI/InventoryUI/ItemIntoInventory");
                var info = receiveCache.Peek();
                var curImg = itemImgPool.Peek();
                curImg.sprite = info.sprite;
                itemText.text = "x" + info.count.ToString();
                curImg.gameObject.SetActive(true);


            }
            else
            {
                // Nothing is queued (for example after BagOpenDoneImmediately clears the cache),
                // so the open request is dropped.
                willOpenBag = false;
                bagIsOpen = false;
            }
        }

        public void BagOpenDoneImmediately()
        {
            // Cancels the pickup animation at once: in-flight images are reset and pooled, the
            // queue is cleared, and the panel and icons snap to their home anchors. willOpenBag is
            // left true, so the next Update calls BagOpen, which finds the queue empty and clears
            // the request.
            int curImg_islength = curImages.Count;
            for (int i = 0; i < curImg_islength; i++)
            {
                // Removing an image shifts the list, so element 0 is taken each time, for the
                // count captured beforehand.
                Image img = curImages[0];
                img.gameObject.SetActive(false);//关闭显示

                img.rectTransform.anchoredPosition = new Vector2(-30, 0);//重置位置
                img.rectTransform.localRotation = Quaternion.identity;//重置角度
                img.transform.localScale = Vector3.one;//重置大小
                img.color = Color.white;//重置颜色


                curImages.Remove(img);
                itemImgPool.Enqueue(img);
            }
            if (curSeq != null)
            {
                curSeq.Kill();
            }
            receiveCache.Clear();
            bagAnimator.Play("BagIconDefaultState");
            bagIsClosing = true;
            panel.position = panelDefaultPos.position;
            bagIsClosing = false;
            bagIsOpen = false;
            willOpenBag = true;
            notebookIcon.transform.position = notebookIcon_origin.position;//直接设置位置
            icon_map.transform.position = skillIcon_origin.position;//直接设置位置
        }
        private void OnBagOpenDone()
        {
            // An empty queue here means it was drained after opening, so the bag closes straight
            // away. Otherwise one sequence is built per item, each started 0.3 s after the
            // previous one.
            if (receiveCache.Count == 0)
                BagClose();
            int idx = 0;
            while (receiveCache.Count > 0)
            {
                var info = receiveCache.Dequeue();

                if (itemImgPool.Count == 0)
                    break;
                // With itemFlyTime 1: attackTime is 0.3, the second item waits 0.3 s, its punch
                // starts at 0.3 + 0.3 + 0.1 = 0.7 s, the fade lasts 0.6 s and the shrink lasts 0.7
                // s.
                float attackTime = 0.3f * itemFlyTime;

                float waitTime = idx++ * 0.3f;

                Image img = itemImgPool.Dequeue();
                img.sprite = info.sprite;
                curImages.Add(img);

                curSeq = DOTween.Sequence().SetId("").SetId(tweenTag);
                // BagOpen already showed the first item. Later items start transparent, appear
                // with their count and fade in over 0.1 s.
                if (waitTime != 0)
                {
                    curSeq.AppendInterval(waitTime);

                    curSeq.AppendCallback(() =>
                    {
                        img.color = new Color(1, 1, 1, 0);
                        img.gameObject.SetActive(true);
                        itemText.text = "x" + info.count.ToString();
                    });


                    curSeq.Append(DOTween.To(() => img.color.a, x => img.color = new Color(1, 1, 1, x), 1, 0.1f).SetEase(Ease.OutSine));
                }
                // Flies to the bag while tilting to -30 degrees during the first attackTime.
                curSeq.Append(img.transform.DOMove(bagIcon.position, itemFlyTime).SetEase(Ease.InOutSine));
                curSeq.Join(img.transform.DOLocalRotate(new Vector3(0, 0, -30), attackTime).SetEase(Ease.OutQuad));
                // Insert takes an absolute time, so waitTime is added to line the wobble up after
                // the tilt in each staggered sequence.
                curSeq.Insert(waitTime + attackTime + 0.1f, img.transform.DOPunchRotation(new Vector3(0, 0, 45), 0.2f, 10, 1).SetLoops(3));

                curSeq.Join(DOTween.To(() => img.color.a, x => img.color = new Color(1, 1, 1, x), 0, itemFlyTime - attackTime - 0.1f).SetEase(Ease.OutSine));

                curSeq.Join(img.transform.DOScale(new Vector3(0.4f, 0.4f, 1), itemFlyTime - attackTime).SetEase(Ease.InSine));

                // Resets position, rotation, scale and colour so the image is ready for reuse
                // before it returns to the pool.
                curSeq.AppendCallback(() =>
                {
                    img.gameObject.SetActive(false);
                    img.rectTransform.anchoredPosition = new Vector2(-30, 0);
                    img.rectTransform.localRotation = Quaternion.identity;
                    img.transform.localScale = Vector3.one;
                    img.color = Color.white;

                    curImages.Remove(img);
                    itemImgPool.Enqueue(img);
                    curSeq = null;
                });

                // Closing is chained to the sequence of the last item, or the one that empties the
                // pool, so the panel retracts after the final flight.
                if (receiveCache.Count == 0 || itemImgPool.Count == 0)
                {
                    curSeq.AppendCallback(BagClose);
                }

                curSeq.Play();
            }
        }

        private void BagClose()
        {
            // Reverse of BagOpen; OnBagCloseDone runs when the panel tween finishes.
            bagAnimator.Play("BagIconCloseAnim");
            bagIsClosing = true;
            panel.DOMove(panelDefaultPos.position, panelOffsetTime).SetId(tweenTag).onComplete = OnBagCloseDone;
            notebookIcon.DOMove(notebookIcon_origin.position, iconOffsetTime).SetId(tweenTag).SetEase(Ease.OutBack);
            icon_map.DOMove(skillIcon_origin.position, iconOffsetTime).SetId(tweenTag).SetEase(Ease.OutBack);
        }

        private void OnBagCloseDone()
        {
            // Clears the open state; items queued during the flights trigger a fresh open on the
            // next Update.
            bagIsClosing = false;
            bagIsOpen = false;
            if (receiveCache.Count > 0)
            {
                willOpenBag = true;
            }
        }

        public void ShowNote(string title, string explain)
        {
            // Starts the fly-in at the panel's anchored origin at zero scale. On the next Update,
            // PlotFlyInUpdate takes over and TriggerNoteIconAnim opens the notebook icon.
            _NotePlotWillShow = true;
            _NotePlotWillTriggerAnim = true;
            _NotePlotTitle.text = title;
            _NotePlotExplain.text = explain;
            _NotePlot.gameObject.SetActive(true);
            _NotePlot.anchoredPosition = Vector2.zero;
            _NotePlot.localScale = Vector3.zero;
            attackTime = 1.8f;
            ticker = 0;
        }

        public void TriggerNoteIconAnim()
        {
            RefreshIcon();
            _NotePlotWillTriggerAnim = false;
            notebookAnimator.Play("NotebookIconOpenAnim");
            // This tween carries no tweenTag id, so OnDisable and OnEnable do not pause it.
            icon_map.DOMove(skillIcon_offset.position, iconOffsetTime).SetEase(Ease.OutBack);

        }

        public void ShowNoteDone()
        {
            _NotePlotWillShow = false;
            _NotePlot.gameObject.SetActive(false);
            notebookAnimator.Play("NotebookIconCloseAnim");
            icon_map.DOMove(skillIcon_origin.position, iconOffsetTime).SetEase(Ease.OutBack);
        }


        private void PlotFlyInUpdate()
        {
            // Each frame rebuilds the curve from the plot's current position to the notebook icon.
            // The control point sits at the icon's x and the plot's y, so the path leaves
            // horizontally and arrives vertically. t uses ticker before it advances, so the first
            // frame has t = 0.
            float t = ticker / attackTime; // 由于每帧之间过度比较生硬，所以采用贝塞尔曲线进行位置移动

            fromPoint = _NotePlot.position;
            endPoint = notebookIcon.position;

            middlePoint = new Vector2(endPoint.x, fromPoint.y);

            // Advances by fixedDeltaTime per Update call, not by deltaTime; with fixedDeltaTime
            // 0.02 and attackTime 1.8, t reaches 1 after 90 calls.
            ticker += Time.fixedDeltaTime;
            t = Mathf.Clamp(t, 0, 1);

            Vector2 movePos = GetBezierCurvePoint(fromPoint, middlePoint, endPoint, t);

            _NotePlot.position = movePos;
            // Scale shrinks quadratically: 1 at t = 0, 0.25 at t = 0.5, 0 at t = 1.
            float scaleTemp = Mathf.Pow(1 - t, 2);
            _NotePlot.localScale = new Vector3(scaleTemp, scaleTemp, 1);
            // The clamp makes t exactly 1 once ticker passes attackTime, so this equality check
            // ends the fly-in.
            if (t == 1)
            {
                ShowNoteDone();
            }

        }
        /// <summary>
        /// Quadratic Bezier point: p0 (0,0), p1 (10,0), p2 (10,10) at t 0.5 give x = 0.25·0 +
        /// 0.5·10 + 0.25·10 = 7.5 and y = 0.25·10 = 2.5.
        /// </summary>
        public static Vector2 GetBezierCurvePoint(Vector2 _p0, Vector2 _p1, Vector2 _p2, float t)
        {
            t = Mathf.Clamp(t, 0, 1);

            float x = (1 - t) * (1 - t) * _p0.x + 2 * t * (1 - t) * _p1.x + t * t * _p2.x;

            float y = (1 - t) * (1 - t) * _p0.y + 2 * t * (1 - t) * _p1.y + t * t * _p2.y;

            return new Vector2(x, y);
        }


        /// <summary>
        /// Handler for the CanLearnSkill bus event; its arguments are ignored.
        /// </summary>
        void LearnTipPopUp(params object[] a)
        {
            CodyLearnTipIsOn = true;
            RefreshIcon();
            skillAnimator.Play("SkillIconShineAnim");
        }
        public void CloseLearnTip()
        {
            CodyLearnTipIsOn = false;
            // The default state plays only when the skill icon is active in the hierarchy; the
            // default sprite is restored either way.
            if (skillAnimator.gameObject.activeInHierarchy)
            {
                skillAnimator.Play("SkillIconDefaultAnim");
            }
            skillIcon.GetComponent<Image>().sprite = skillIconDefaultSprite;
        }
        public async void OnBagButton()
        {
            // Opens the inventory only once the game state is COMPLETE, no dialog is showing and
            // UIService allows it.
            if (GameStateService.CurrentGameState != GameState.COMPLETE)
            {
                return;
            }
            if (GameUI.Instance.Dialog.ShowingDialogCount != 0)
            {
                return;
            }
            if (UIService.CheckCanOpenBag())
            {
                UIService.OpenInventory();
            }
        }
        public void OnCheckSkillButton()
        {
            // The skill, note and map checks share the CheckCanOpenBag gate and differ only in the
            // dialog and page they open.
            if (UIService.CheckCanOpenBag())
            {
                GameUI.Instance.Dialog.Show("Dialog_1SkillNoteInventory").SendData(SkilNoteInventroy.UI_SKILL);
            }
        }


        public void OnCheckNoteButton()
        {
            if (UIService.CheckCanOpenBag())
            {
                GameUI.Instance.Dialog.Show("Dialog_3NoteBookControl").SendData(UINoteBookControlType.NoteBook);
            }
        }
        public void OnCheckMapButton()
        {
            if (UIService.CheckCanOpenBag())
            {
                GameUI.Instance.Dialog.Show("Dialog_2MapControl").SendData(UIMapControlType.MiniMap);
            }
        }

        private IEnumerator WaitAndRefreshBagCount()
        {
            // Polls every half second until the game state is COMPLETE before reading inventory
            // counts.
            while (GameStateService.CurrentGameState != GameState.COMPLETE)
                yield return new WaitForSeconds(0.5f);
            RefreshBagCount();
        }
        private void RefreshBagCount()
        {
            // Parameterless overload for VoidEvent registration; it forwards to the params version
            // used by EventService.
            RefreshBagCount(null);
        }
        private void RefreshBagCount(params object[] a)
        {
            int nonEmptyCount = InventoryService.GetTeamNonEmptySlotCount();
            int maxCount = InventoryService.GetTeamSlotCount();
            // Turns red when the free slots are within itemCountThreshold: 18 of 20 with threshold
            // 2 gives 20 >= 20, so the count shows red.
            if (nonEmptyCount + itemCountThreshold >= maxCount)
            {
                bagCountText.text = $"<color=#FF4343>{nonEmptyCount}/{maxCount}</color>";
            }
            else
            {
                bagCountText.text = $"{nonEmptyCount}/{maxCount}";
            }

        }

        /// <summary>
        /// 获取map图标的Transform
        /// </summary>
        /// <returns></returns>
        public Transform GetMapIconTransform()
        {
            return icon_map;
        }

        public void OnPointerEnterIcon(GameObject icon)
        {
            // Hover feedback at scale 1.2; OnEnable resets it through OnPointerExitIcon.
            icon.transform.localScale = new Vector3(1.2f, 1.2f, 1);
        }

        public void OnPointerExitIcon(GameObject icon)
        {
            icon.transform.localScale = Vector3.one;
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            RefreshIcon();
        }

        public void SetDirty(bool isDirty)
        {
            // Setting false also plays the map close animation; Update replays the hint while it
            // is true.
            this.isDirty = isDirty;
            if (!isDirty)
                icon_map.GetComponent<Animator>().Play("HUDAnim_Menu_MapClose");
        }


        private void ShowButtonIcon()
        {
            RefreshIcon();
            // While the menu modifier is held, the four button groups slide up to local y 0 over
            // 0.5 s; HideButtonIcon drops them back to -40.
            bag.transform.DOLocalMoveY(0, 0.5f);
            note.transform.DOLocalMoveY(0, 0.5f);
            map.transform.DOLocalMoveY(0, 0.5f);
            skill.transform.DOLocalMoveY(0, 0.5f);
        }
        private void HideButtonIcon()
        {
            RefreshIcon();
            bag.transform.DOLocalMoveY(-40, 0.5f);
            note.transform.DOLocalMoveY(-40, 0.5f);
            map.transform.DOLocalMoveY(-40, 0.5f);
            skill.transform.DOLocalMoveY(-40, 0.5f);
        }

        private void RefreshIcon()
        {
            // Refreshes every prompt sprite for the current device; the modifier button icons and
            // plus signs are shown only for devices other than keyboard and mouse.
            InputDeviceModel currentInput = InputService.CurrentInputDevice;

            skillIconTipImg.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.PauseGetInfoSkill, false);
            notebookIconTipImg.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.PauseGetInfoNote, false);
            mapIconTipImg.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.OpenMap, false);
            bagIconTipImg.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.OpenBag, false);

            mapButtonIcon.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.MenuModifierButton, false);
            noteButtonIcon.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.MenuModifierButton, false);
            skillButtonIcon.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.MenuModifierButton, false);

            mapButtonIcon.gameObject.SetActive(currentInput != InputDeviceModel.KeyboardMouse);
            noteButtonIcon.gameObject.SetActive(currentInput != InputDeviceModel.KeyboardMouse);
            skillButtonIcon.gameObject.SetActive(currentInput != InputDeviceModel.KeyboardMouse);

            mapPlus.SetActive(currentInput != InputDeviceModel.KeyboardMouse);
            notePlus.SetActive(currentInput != InputDeviceModel.KeyboardMouse);
            skillPlus.SetActive(currentInput != InputDeviceModel.KeyboardMouse);
        }
    }
}
