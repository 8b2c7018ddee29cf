/*
 * Owns the game's dialog layer. At Start it gathers each BaseUI under SGameUI's dialog root,
 * caches it by UIId and marks itself ready; after that the nested _Dialog tracks which dialogs are
 * open. Opening a dialog through _Dialog pauses sound effects, hides subtitles, pushes the dialog
 * on SGameUI and raises DialogChanged, and a successful Hide undoes these. Every frame the open
 * count is copied into a shared bool, and UIService gets a callback that queries the same count.
 * The static helpers look dialogs up on SGameUI itself, not in the tracked list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using SF;
using Undying.Service;
using Undying.Sound;

namespace Undying
{
    public class GameUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        public static GameUI Instance;
        /// <summary>
        /// Shared flag that Update sets every frame to whether any tracked dialog is open.
        /// </summary>
        [Header("CustomVairable")]
        [SerializeField] private BoolVariable anyDialogShowed;

        [SerializeField] private BaseUI[] dialogs;
        [SerializeField] private Canvas tipCanvas;

        public _Dialog Dialog
        {
            get { return _dialog; }
        }

        public Canvas TipCanvas
        {
            get { return tipCanvas; }
        }
        /// <summary>
        /// Returns false until Start has built the dialog tracker.
        /// </summary>
        public bool CheckAnyDialogShowing()
        {
            if (_dialog == null)
            {
                return false;
            }

            return _dialog.ShowingDialogCount != 0;
        }

        [Header("Dialog")]
        private _Dialog _dialog;

        [Header("PrivatePara")]
        private bool isReady = false;

        private SGameUI sGameUI;


        private bool _lockHud = false;

        public const string key_Anling = "Anling";
        public const string key_Cody = "Cody";
        public const string key_Upgrade = "UI/Op/Upgrade";
        public const string key_Give = "UI/Inventory/Give";
        public const string key_GiveAll = "UI/Inventory/GiveAll";
        public const string key_Drop = "UI/Inventory/Drop";
        #region 游戏按键类型
        /// <summary>
        /// Integer codes for UI input events.
        /// </summary>
        public const int EV_UP = 0, EV_DOWN = 1, EV_LEFT = 2, EV_RIGHT = 3;
        public const int EV_SUBMIT = 4, EV_CANCEL = 5, EV_MENU = 6;
        public const int EV_PAGELEFT = 7, EV_PAGERIGHT = 8;
        public const int EV_ARROWUP = 9, EV_ARROWDOWN = 10, EV_ARROWLEFT = 11, EV_ARROWRIGHT = 12;
        public const int EV_PAUSE = 13;
        public const int EV_SUBMIT2 = 14;
        public const int EV_Y = 15;
        #endregion


        private void Awake()
        {
            Instance = this;
            sGameUI = GetComponent<SGameUI>();

            UIService.CheckAnyDialogShowingImpl = CheckAnyDialogShowing;
        }


        private void Start()
        {
            // These UIService caches and the dialog tracker exist only after Start. Code that
            // needs them can await WaitUntilReady.
            UIService.ScalerCache = sGameUI.DialogUI.GetComponent<CanvasScaler>();
            UIService.CanvasCache = GetComponent<Canvas>();
            UIService.CanvasRectTransform = GetComponent<RectTransform>();
            CreateUIs();
        }


        private void Update()
        {
            this.anyDialogShowed.Value = Dialog.ShowingDialogCount > 0;
        }

        private void OnDestroy()
        {
            Instance = null;

            UIService.CheckAnyDialogShowingImpl = null;
        }

        /// <summary>
        /// Collects the BaseUI on each direct child of the dialog root, registers it in SGameUI's
        /// cache under its UIId, and pushes it once then pops it straight away.
        /// </summary>
        void CreateUIs()
        {
            _dialog = new _Dialog();

            var lst = new List<BaseUI>();
            foreach (Transform t in sGameUI.DialogUI.transform)
            {
                if (t == sGameUI.DialogUI.transform)
                {
                    continue;
                }

                if (t.TryGetComponent(out BaseUI bt))
                {
                    lst.Add(bt);
                }
            }

            dialogs = lst.ToArray();
            for (var i = 0; i < dialogs.Length; i++)
            {
                var dlg = dialogs[i];

                sGameUI._gameUICaches[dlg.UIId] = dlg;
                sGameUI.DialogUI.PushAt(dlg, default).PopSelf();
            }

            isReady = true;
        }

        /// <summary>
        /// Yields once per loop until CreateUIs sets isReady, with no timeout.
        /// </summary>
        public async Task WaitUntilReady()
        {
            while (!isReady)
            {
                await Task.Yield();
            }
        }

        /// <summary>
        /// Hides the UI by sending the canvas to display index 1 instead of deactivating it, so its
        /// objects keep running.
        /// </summary>
        public void SetUIVisible(bool visible)
        {
            var canvas = GetComponent<Canvas>();
            if (visible)
            {
                canvas.targetDisplay = 0;
            }
            else
            {
                canvas.targetDisplay = 1;
            }
        }


        public void ShowHUD()
        {
        }

        public void HideHUD()
        {
        }

        public void LockHud(bool enable)
        {
            _lockHud = enable;
        }

        public void EnableHUD(bool enable)
        {
            this.sGameUI.HudUI.gameObject.SetActive(enable);
        }

        public bool IsHudOn()
        {
            return this.sGameUI.HudUI.gameObject.activeSelf;
        }

        /// <summary>
        /// Lists shown dialogs in the order they were opened; ShowingDialogCount is the length of
        /// this list.
        /// </summary>
        public class _Dialog
        {
            public int ShowingDialogCount
            {
                get { return this.dialogs.Count; }
            }

            /// <summary>
            /// Throws if a dialog with the same UIId is already listed, so callers must hide a
            /// dialog before showing it again. Every Show pauses sound effects.
            /// </summary>
            public BaseUI Show(string key)
            {
                if (this.dialogs.Any(dialog => key == dialog.UIId))
                {
                    throw new System.Exception(key + "窗口已经显示,不能重复显示");
                }

                SoundConfig.SetPauseSoundEffect(true);

                Instance.HideHUD();
                UIService.HideSubtitleInstant();

                BaseUI dlg = SSingleton<SGameUI>.Instance.PushDialog(key);
                this.dialogs.Add(dlg);
                EventService.Trigger("DialogChanged");

                return dlg;
            }

            /// <summary>
            /// Removes the first listed entry with this id. An unknown id logs an error and returns
            /// before any sound, stack or event change. Otherwise sound effects are unpaused, even
            /// if other dialogs stay listed.
            /// </summary>
            public void Hide(string id)
            {
                int index = -1;
                for (int i = 0; i < this.dialogs.Count; i++)
                {
                    if (this.dialogs[i].UIId == id)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    this.dialogs.RemoveAt(index);
                }
                else
                {
                    Debug.LogError("未找到UI:" + id + ",无法隐藏");
                    return;
                }

                SoundConfig.SetPauseSoundEffect(false);
                SSingleton<SGameUI>.Instance.PopDialog(id);
                EventService.Trigger("DialogChanged");
            }

            /// <summary>
            /// Pops every listed dialog and clears the list, without changing the sound pause and
            /// without raising DialogChanged.
            /// </summary>
            public void HideAll()
            {
                foreach (var baseUI in this.dialogs)
                {
                    SSingleton<SGameUI>.Instance.PopDialog(baseUI.UIId);
                }

                this.dialogs.Clear();
            }

            /// <summary>
            /// Reads the dialog's own IsShow flag from SGameUI, so the result can differ from
            /// whether the dialog is in this list.
            /// </summary>
            public bool IsShow(string id)
            {
                BaseUI dlg = SSingleton<SGameUI>.Instance.FindDialogUI(id);
                if (dlg == null)
                {
                    return false;
                }

                return dlg.IsShow;
            }

            private List<BaseUI> dialogs = new List<BaseUI>();
        }

        #region Static Methods

        public static bool IsDialogShow(string id)
        {
            BaseUI dlg = SSingleton<SGameUI>.Instance.FindDialogUI(id);
            if (dlg == null)
            {
                return false;
            }

            return dlg.IsShow;
        }

        public static BaseUI GetDialog(string id)
        {
            BaseUI dlg = SSingleton<SGameUI>.Instance.FindDialogUI(id);
            if (dlg == null)
            {
                return null;
            }

            return dlg;
        }

        /// <summary>
        /// Returns 0 before GameUI exists or has built its tracker.
        /// </summary>
        public static int GetShowingDialogCount()
        {
            if (Instance == null)
            {
                return 0;
            }

            if (Instance.Dialog == null)
            {
                return 0;
            }

            return Instance.Dialog.ShowingDialogCount;
        }

        #endregion
    }
}
