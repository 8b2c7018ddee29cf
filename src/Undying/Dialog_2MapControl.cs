/*
 * Switches between a minimap dialog and the world map as two tabs, driven by page-left/page-right
 * events, the two shoulder buttons and icon clicks. Every path ends in SelectIcon, which shakes a
 * shoulder button when the same tab is requested again, highlights the tab, and passes the type to
 * TryShowDialog. TryShowDialog closes whatever _currentShowingType records before opening the new
 * view. A half-second cooldown, ticked in unscaled time by Update, throttles the page buttons.
 * Entry data comes through BaseUI's receive handler: the map type first, then an optional argument
 * forwarded to the minimap.
 */
namespace Undying {
    using DG.Tweening;
    using SF;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class Dialog_2MapControl : MonoBehaviour, IInputDeviceChangeListener {
        /// <summary>
        /// Static handle assigned in Awake; the most recently awakened instance overwrites it.
        /// </summary>
        public static Dialog_2MapControl Instance;

        [SerializeField]
        private ButtonController btn_r2;
        [SerializeField]
        private ButtonController btn_l2;
        [SerializeField]
        private Button[] btn_icons;
        [SerializeField]
        private Text[] text_icons;
        [SerializeField]
        private GameObject newIcon;

        /// <summary>
        /// Starts at 0.5, so page input is also ignored for the first half second after the object
        /// is created.
        /// </summary>
        private float switchPageCoolDown = .5f;

        /// <summary>
        /// Handed to the minimap dialog through SendData; it runs OnCancel, closing both the
        /// minimap and this control.
        /// </summary>
        private Action onCloseCall;
        private Action<bool> onUIInputSkipCall;

        private string currentShowCache;
        /// <summary>
        /// Last requested index, stored unclamped; -1 means the first request can never count as a
        /// repeat.
        /// </summary>
        private int indexCache = -1;

        /// <summary>
        /// Records which child view is open; CloseCurrentDialog resets it to None, so the same type
        /// can be reopened after a close.
        /// </summary>
        private UIMapControlType _currentShowingType;

        private void Awake() {
            // Data sent when this dialog is shown is routed to ReciveData and then to SelectIcon.
            this.GetComponent<BaseUI>().AddReciveDataHandler(this.ReciveData);
            btn_r2.AddListener(OnRightBtn);
            btn_l2.AddListener(OnLeftBtn);
            onCloseCall = new Action(OnCancel);
            onUIInputSkipCall = new Action<bool>(OnUIEventPause);

            // Labels the shoulder buttons for the current device right away, then listens for
            // device changes; OnDestroy removes the listener.
            OnSwitchInputDevice(Service.InputService.CurrentInputDevice);
            Service.InputService.RegisterInputDeviceChangeListener(this);

            Instance = this;
        }

        private void Update() {
            if (switchPageCoolDown > 0) {
                // Unscaled time keeps the cooldown running while Time.timeScale is 0.
                switchPageCoolDown -= Time.unscaledDeltaTime;
            }
        }

        private void OnEnable() {
            // Page events are subscribed only while enabled, so a hidden control ignores them;
            // OnDisable removes the same handlers.
            RegistInput();
        }

        private void OnDisable() {
            UnRegistInput();
        }

        private void OnDestroy() {
            Service.InputService.UnregisterInputDeviceChangeListener(this);
        }

        public void ReciveData(params object[] args) {
            // args[0] must be a boxed int, or the unboxing cast throws; args[1] is optional.
            int showType = (int)args[0];
            object tempArg = null;
            if (args.Length > 1) {
                tempArg = args[1];
            }
            SelectIcon(showType, tempArg);
            // The new-location marker appears when any unlocked location has not been visited yet.
            newIcon.SetActive(ShowNewIcon());
        }

        /// <summary>
        /// Stops at the first unvisited location; an empty list gives false.
        /// </summary>
        private bool ShowNewIcon() {
            var unlockedList = World.GameWorldBase.Instance.hasUnlockedLocations;
            for (int i = 0; i < unlockedList.Count; i++) {
                if (Service.WorldService.CheckHaveBeenToLocation(unlockedList[i]) == false) {
                    return true;
                }
            }
            return false;
        }

        private void RegistInput() {
            UI.UISystem.PageLeftEvent += OnLeftBtn;
            UI.UISystem.PageRightEvent += OnRightBtn;
        }

        private void UnRegistInput() {
            UI.UISystem.PageLeftEvent -= OnLeftBtn;
            UI.UISystem.PageRightEvent -= OnRightBtn;
        }


        /// <summary>
        /// Jumps straight to the world map instead of stepping. It is ignored during the cooldown
        /// or while the tutorial dialog is open, and the cooldown restarts only when the switch
        /// goes ahead.
        /// </summary>
        private void OnRightBtn() {
            if (switchPageCoolDown > 0) {
                return;
            }

            if (GameUI.Instance.Dialog.IsShow("Dialog_Tutorial")) {
                return;
            }
            switchPageCoolDown = .5f;

            SelectIcon((int)UIMapControlType.BigMap_Normal);
        }

        /// <summary>
        /// Mirror of OnRightBtn that always selects the minimap.
        /// </summary>
        private void OnLeftBtn() {
            if (switchPageCoolDown > 0) {
                return;
            }

            if (GameUI.Instance.Dialog.IsShow("Dialog_Tutorial")) {
                return;
            }
            switchPageCoolDown = .5f;

            SelectIcon((int)UIMapControlType.MiniMap);
        }

        /// <summary>
        /// Closes the open child view first, then hides this control itself.
        /// </summary>
        private void OnCancel() {
            this.CloseCurrentDialog();
            GameUI.Instance.Dialog.Hide("Dialog_2MapControl");
        }

        private void OnUIEventPause(bool pause) { }

        /// <summary>
        /// Takes the raw enum value as an int and skips the cooldown check that the page buttons
        /// use.
        /// </summary>
        public void Event_OnClickIcon(int mapControlType) {
            SelectIcon(mapControlType);
        }


        /// <summary>
        /// Prevents overlapping shake tweens; the OnComplete callback clears it.
        /// </summary>
        private bool shaking = false;

        /// <summary>
        /// A repeated request for the tab already chosen shakes the matching shoulder button
        /// instead of being silent.
        /// </summary>
        private void SelectIcon(int index, object tempArg = null) {
            if (index == (int)UIMapControlType.MiniMap && indexCache == index && !shaking) {
                shaking = true;
                // SetUpdate(true) runs the 0.5 s shake (strength 5, vibrato 10) on unscaled time,
                // so it plays while the game is paused.
                btn_l2.transform.DOShakePosition(.5f, 5, 10).SetUpdate(true).OnComplete(() => shaking = false);
            }
            if (index == (int)UIMapControlType.BigMap_Normal && indexCache == index && !shaking) {
                shaking = true;
                btn_r2.transform.DOShakePosition(.5f, 5, 10).SetUpdate(true).OnComplete(() => shaking = false);
            }

            // The highlight index is clamped to 1..3 and made zero-based. Index 1 gives
            // HighlightIcon(0), which greys btn_l2 and lights the first icon. Index 5 gives
            // HighlightIcon(2).
            int validIndex = Mathf.Clamp(index, 1, 3);
            indexCache = index;
            this.HighlightIcon(validIndex - 1);

            // The dialog type is cast from the unclamped index, not validIndex.
            UIMapControlType uiType = (UIMapControlType)index;
            this.TryShowDialog(uiType, tempArg);
        }

        /// <param name="index">传入点燃到的按钮的索引,从0开始</param>
        private void HighlightIcon(int index) {
            // The right button greys when the zero-based index equals MiniMap's enum value, and
            // the left button greys at index 0.
            if (index == (int)UIMapControlType.MiniMap) {
                btn_r2.GetComponent<Image>().color = Color.gray;
            } else {
                btn_r2.GetComponent<Image>().color = Color.white;
            }

            if (index == 0) {
                btn_l2.GetComponent<Image>().color = Color.gray;
            } else {
                btn_l2.GetComponent<Image>().color = Color.white;
            }

            // text_icons must be at least as long as btn_icons. The selected icon turns white and
            // non-interactable; every other icon is grey and clickable.
            for (int i = 0; i < btn_icons.Length; i++) {
                Button button = btn_icons[i];
                Text text = text_icons[i];
                if (i == index) {
                    button.targetGraphic.color = UnityEngine.Color.white;
                    button.interactable = false;
                    text.color = Color.white;
                } else {
                    button.targetGraphic.color = UnityEngine.Color.gray;
                    button.interactable = true;
                    text.color = Color.gray;
                }
            }
        }

        public void ShowMiniMap() {
            this.SelectIcon((int)UIMapControlType.MiniMap);
        }

        /// <summary>
        /// Returns early if that type is already showing, so repeating a selection does not reload
        /// the view.
        /// </summary>
        private void TryShowDialog(UIMapControlType mapType, object tempArg = null) {
            if (this._currentShowingType == mapType) {
                return;
            }
            this.CloseCurrentDialog();
            this._currentShowingType = mapType;
            switch (mapType) {
                case UIMapControlType.MiniMap:
                    GameUI.Instance.Dialog.Show("Dialog_MiniMapV2").SendData(onCloseCall, onUIInputSkipCall, tempArg);
                    break;
                case UIMapControlType.BigMap_Normal:
                    ShowWorldMap();
                    break;
                // These two types record the type but open nothing; closing them still calls
                // CloseWorldMap.
                case UIMapControlType.BigMap_Travel:
                case UIMapControlType.BigMap_Placement:
                    break;
                default:
                    break;
            }
        }

        private void ShowWorldMap() {
            // The static view-mode flag is set before the map opens.
            Dialog_Map2.isViewMode = true;
            Service.UIService.OpenWorldMap(null);
        }

        private void ShowDialog() {
        }

        /// <summary>
        /// All three big-map types share one close call.
        /// </summary>
        private void CloseCurrentDialog() {
            switch (this._currentShowingType) {
                case UIMapControlType.MiniMap:
                    GameUI.Instance.Dialog.Hide("Dialog_MiniMapV2");
                    break;
                case UIMapControlType.BigMap_Normal:
                case UIMapControlType.BigMap_Travel:
                case UIMapControlType.BigMap_Placement:
                    Service.UIService.CloseWorldMap();
                    break;
                default:
                    break;
            }
            this._currentShowingType = UIMapControlType.None;
        }
        /// <summary>
        /// The device argument is not read; the labels come from PlatformInputService's
        /// previous/next map-control text.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel InputDevice) {
            btn_l2.text = PlatformInputService.GetButtonText(ButtonDefine.MapControl_Prev);
            btn_r2.text = PlatformInputService.GetButtonText(ButtonDefine.MapControl_Next);

        }
    }
}
