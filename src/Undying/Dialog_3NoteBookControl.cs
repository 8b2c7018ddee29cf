/*
 * Drives a tabbed notebook whose pages follow the UINoteBookControlType values. Page events and
 * the shoulder buttons step from _currentShowingType by ±1. SelectIcon treats index 0 and 6 as
 * beyond the ends: it shakes the matching button and does not switch. It drops every request while
 * a shake is running. Any other index is clamped to 1..btn_icons.Length and highlighted.
 * TryShowDialog then closes the current page and shows the new one, passing it close and pause
 * callbacks. There is no cooldown here, unlike the map control.
 */
namespace Undying {
    using DG.Tweening;
    using SF;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class Dialog_3NoteBookControl : MonoBehaviour, IInputDeviceChangeListener {


        [SerializeField]
        private ButtonController btn_r2;
        [SerializeField]
        private ButtonController btn_l2;
        [SerializeField]
        private Button[] btn_icons;
        [SerializeField]
        private Text[] text_icons;

        /// <summary>
        /// Passed to each page through SendData; it runs OnCancel, closing the page and this
        /// control.
        /// </summary>
        private Action onCloseCall;
        private Action<bool> onUIInputSkipCall;
        /// <summary>
        /// This is both the open page and the base for stepping; after OnCancel it holds None, so
        /// the next step starts from None's value.
        /// </summary>
        private UINoteBookControlType _currentShowingType;

        private void Awake() {
            // Data sent on show is routed to ReceiveData.
            this.GetComponent<BaseUI>().AddReciveDataHandler(ReceiveData);


            btn_r2.AddListener(OnRightBtn);
            btn_l2.AddListener(OnLeftBtn);

            // Labels the shoulder buttons for the current device, then listens for device changes.
            OnSwitchInputDevice(Service.InputService.CurrentInputDevice);
            Service.InputService.RegisterInputDeviceChangeListener(this);

            onCloseCall = new Action(OnCancel);
            onUIInputSkipCall = new Action<bool>(OnUIEventPause);
        }
        /// <summary>
        /// Page events are handled only while enabled; OnDisable removes the same handlers.
        /// </summary>
        private void OnEnable() {
            RegistInput();
        }

        private void OnDisable() {
            UnRegistInput();
        }

        private void ReceiveData(params object[] args) {
            // args[0] must be a boxed int; an optional args[1] is forwarded to the page.
            int showType = (int)args[0];
            object tempArg = null;
            if (args.Length > 1) {
                tempArg = args[1];
            }
            SelectIcon(showType, tempArg);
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
        /// Steps one page forward. If the current value is 5, the request becomes 6, which shakes
        /// btn_r2 and leaves the page as it is.
        /// </summary>
        private void OnRightBtn() {
            var nextIndex = (int)_currentShowingType + 1;
            SelectIcon(nextIndex);
        }

        private void OnLeftBtn() {
            var nextIndex = (int)_currentShowingType - 1;            
            SelectIcon(nextIndex);
        }

        private void OnCancel() {
            this.CloseCurrentDialog();
            GameUI.Instance.Dialog.Hide("Dialog_3NoteBookControl");
        }

        private void OnUIEventPause(bool pause) { }

        private bool shaking = false;
        public void SelectIcon(int index) {
            SelectIcon(index, null);
        }

        public void SelectIcon(int index, object tempArg) {

            // Pressing left on the first page gives index 0: btn_l2 shakes and the method returns
            // without switching.
            if (index == 0 && !shaking) {
                shaking = true;
                btn_l2.transform.DOShakePosition(.5f, 5, 10).SetUpdate(true).OnComplete(() => shaking = false);
                return;
            }
            if (index == 6 && !shaking) {
                shaking = true;
                btn_r2.transform.DOShakePosition(.5f, 5, 10).SetUpdate(true).OnComplete(() => shaking = false);
                return;
            }

            // During a shake every selection is dropped, including one from ReceiveData.
            if (shaking) {
                return;
            }

            // Stays 1-based, unlike the map control. With five icons, index 9 clamps to 5. The
            // dialog type is cast from the clamped value.
            int validIndex = Mathf.Clamp(index, 1, btn_icons.Length);
            this.HighlightIcon(validIndex);

            UINoteBookControlType noteType = (UINoteBookControlType)validIndex;
            this.TryShowDialog(noteType, tempArg);

        }

        private void HighlightIcon(int index) {
            // The left button greys on the SurvivalBook_Item page and the right button greys on
            // the Tutorial page.
            if (index == (int)UINoteBookControlType.SurvivalBook_Item) {
                btn_l2.GetComponent<Image>().color = Color.gray;
            } else {
                btn_l2.GetComponent<Image>().color = Color.white;
            }

            if (index == (int)UINoteBookControlType.Tutorial) {
                btn_r2.GetComponent<Image>().color = Color.gray;
            } else {
                btn_r2.GetComponent<Image>().color = Color.white;
            }

            for (int i = 0; i < btn_icons.Length; i++) {
                Button button = btn_icons[i];
                Text text = text_icons[i];
                // Icons are zero-based, so page index 1 lights btn_icons[0].
                if (i == index - 1) {
                    button.targetGraphic.color = new Color(1f, 1f, 1f, 1f);
                    button.interactable = false;
                    text.color = Color.white;
                } else {
                    button.targetGraphic.color = Color.gray;
                    button.interactable = true;
                    text.color = Color.gray;
                }
            }
        }

        /// <summary>
        /// Always closes and reopens, even for the same type. Only the item and bench pages receive
        /// args; the other pages get just the callbacks.
        /// </summary>
        private void TryShowDialog(UINoteBookControlType type, object args = null) {
            this.CloseCurrentDialog();
            this._currentShowingType = type;
            switch (type) {
                case UINoteBookControlType.SurvivalBook_Item:
                    GameUI.Instance.Dialog.Show("Dialog_SurvivalBook_Item").SendData(onCloseCall, onUIInputSkipCall, args);
                    break;
                case UINoteBookControlType.SurvivalBook_Bench:
                    GameUI.Instance.Dialog.Show("Dialog_SurvivalBook_Benches").SendData(onCloseCall, onUIInputSkipCall, args);
                    break;
                case UINoteBookControlType.NoteBook:
                    GameUI.Instance.Dialog.Show("Dialog_NoteBookV2").SendData(onCloseCall, onUIInputSkipCall);
                    break;
                case UINoteBookControlType.TrickBook:
                    GameUI.Instance.Dialog.Show("Dialog_TrickBook").SendData(onCloseCall, onUIInputSkipCall);
                    break;
                case UINoteBookControlType.Tutorial:
                    GameUI.Instance.Dialog.Show("Dialog_TutorialReview").SendData(onCloseCall, onUIInputSkipCall);
                    break;
                default:
                    break;
            }
        }

        private void CloseCurrentDialog() {
            switch (this._currentShowingType) {
                case UINoteBookControlType.SurvivalBook_Item:
                    GameUI.Instance.Dialog.Hide("Dialog_SurvivalBook_Item");
                    break;
                case UINoteBookControlType.SurvivalBook_Bench:
                    GameUI.Instance.Dialog.Hide("Dialog_SurvivalBook_Benches");
                    break;
                case UINoteBookControlType.NoteBook:
                    GameUI.Instance.Dialog.Hide("Dialog_NoteBookV2");
                    // Closing the notebook also hides Dialog_Plot when it is showing.
                    if (GameUI.Instance.Dialog.IsShow("Dialog_Plot")) {
                        GameUI.Instance.Dialog.Hide("Dialog_Plot");
                    }
                    break;
                case UINoteBookControlType.TrickBook:
                    GameUI.Instance.Dialog.Hide("Dialog_TrickBook");
                    break;
                case UINoteBookControlType.Tutorial:
                    GameUI.Instance.Dialog.Hide("Dialog_TutorialReview");
                    break;
                default:
                    break;
            }
            this._currentShowingType = UINoteBookControlType.None;
        }
        /// <summary>
        /// The device argument is not read; the labels come from PlatformInputService's
        /// previous/next book-control text.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel InputDevice) {
            btn_l2.text = PlatformInputService.GetButtonText(ButtonDefine.BookControl_Prev);
            btn_r2.text = PlatformInputService.GetButtonText(ButtonDefine.BookControl_Next);

        }
    }
}
