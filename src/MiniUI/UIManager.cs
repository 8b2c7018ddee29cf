/*
 * Singleton that owns every page: one master page and a stack of dialogs opened over it. Prefabs
 * load synchronously from Addressables through UIPageConfig and stay stored by page id. Pages
 * flagged as cached are reused from per-id pools, and other pages are destroyed on recycle.
 * Opening a dialog may tell the page beneath it that it is covered, and closing dialogs uncovers
 * the new top. Input calls go to the top dialog, or to the master page when no dialog is open.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using System.Collections;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using System;

namespace MiniUI
{
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Instance stays null until the first manager's Awake has run.
        /// </summary>
        public static UIManager Instance => s_instance;
        private static UIManager s_instance;


        /// <summary>
        /// OpenMasterPage sets this and CloseMasterPage clears it; there is only one master at a
        /// time.
        /// </summary>
        public UIPage       CurrentMasterPage {set;get;} = null;

        [SerializeField]    private UIPageConfig _pageConfig    = null;
        [SerializeField]    private Transform    _rootUI        = null;
        [SerializeField]    private Transform    _rootDialog    = null;
        /// <summary>
        /// Inactive pages live under this parent, both fresh instances and recycled ones.
        /// </summary>
        [SerializeField]    private Transform    _pagePool      = null;
        [SerializeField]    private GameObject   _defaultSelectedUI   = null;
                            public  Canvas       canvas = null;
                            /// <summary>
                            /// The top of the stack is the frontmost dialog; every input method
                            /// below reads it through Peek.
                            /// </summary>
                            private Stack<UIPage>       _dialgStack     = new Stack<UIPage>();
                            /// <summary>
                            /// Prefabs stay referenced here for the manager's lifetime; no shown
                            /// code removes entries.
                            /// </summary>
                            private Dictionary<string,GameObject>  _prefabLoaded = new Dictionary<string,GameObject>();
                            /// <summary>
                            /// Holds idle pages per page id. GetPage takes from the end of each
                            /// list and RecyclePage appends to it.
                            /// </summary>
                            private Dictionary<string,List<UIPage>> _pageCache = new Dictionary<string,List<UIPage>>();
        #region MONO

        void Awake()
        {
            // A later duplicate manager destroys its own object and leaves the first one in place.
            if(s_instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            s_instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        void Start()
        {
            // With no dialog root set, dialogs are parented under the master root.
            if(_rootDialog == null)
            {
                _rootDialog = _rootUI;
            }
        }

        void OnDestroy()
        {
            ClearPageCache();
        }
        #endregion

        #region Preload Page
        /// <summary>
        /// WaitForCompletion blocks until the prefab is loaded, so a page's first open can stall
        /// the frame; later calls find the id already in the dictionary.
        /// </summary>
        private void LoadPrefab(string pageId)
        {
            if(_prefabLoaded.ContainsKey(pageId) == false)
            {
                var pageConf = _pageConfig;
                var assetRef= pageConf.GetAssetRefByPageId(pageId);
                
                // An asset the reference has already loaded is reused without starting another
                // load.
                if(assetRef.Asset == null)
                {
                    assetRef.LoadAssetAsync<GameObject>().WaitForCompletion();
                }
                var prefab = assetRef.Asset as GameObject;

                _prefabLoaded[pageId] = prefab;
            }
        }
        private GameObject GetPrefab(string pageId)
        {
            LoadPrefab(pageId);
            return _prefabLoaded[pageId];
        }
        #endregion

        #region Page Cache

        private UIPage CreatePage(GameObject prefab, string pageId, bool cached)
        {
            // The page is created under the pool and deactivated at once, so it stays hidden until
            // Open reparents and activates it.
            GameObject obj = Instantiate(prefab, _pagePool,false);
            obj.SetActive(false);

            var page        = obj.GetComponent<UIPage>();
            page.PageId     = pageId;
            page.Cached     = cached;
        
            return page;
        }
        /// <summary>
        /// For cached ids this returns the most recently recycled instance and calls ResetPage on
        /// it; new instances get no ResetPage. For example, with a pool of [A, B] it returns B and
        /// leaves [A].
        /// </summary>
        public UIPage GetPage(string pageId)
        {
            var prefab      = GetPrefab(pageId);
            var cached      = _pageConfig.IsPageCached(pageId);

            if(cached)
            {
                if(_pageCache.ContainsKey(pageId) == false)
                {
                    _pageCache[pageId] = new List<UIPage>();
                }
                var pageList = _pageCache[pageId];
                if(pageList.Count == 0)
                {
                    return CreatePage(prefab, pageId, cached);
                }
                
                var tailIndex   = pageList.Count - 1;
                var tailPage    = pageList[tailIndex];
                pageList.RemoveAt(tailIndex);
                tailPage.ResetPage();
                return tailPage;
            }
            else
            {
                return CreatePage(prefab,pageId,cached);
            }
        }

        #endregion
    
        #region Recycle Page
        /// <summary>
        /// A cached page is parented back under the pool and appended to its id's list; other pages
        /// are destroyed. This method does not deactivate the page; the shown callers do that
        /// first.
        /// </summary>
        public void RecyclePage(UIPage page)
        {
            if(page.Cached)
            {
                string pageId = page.PageId;
                if(_pageCache.ContainsKey(pageId) == false)
                {
                    _pageCache[pageId] = new List<UIPage>();
                }
                var pageList = _pageCache[pageId];
                
                page.transform.SetParent(_pagePool,false);
                pageList.Add(page);
            }
            else
            {
                Destroy(page.gameObject);
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the config caches the id and at least one idle instance is
        /// pooled.
        /// </summary>
        public bool HasCachedPage(string pageId)
        {
            if(_pageConfig.IsPageCached(pageId) == false)
            {
                return false;
            }
                
            if(_pageCache.ContainsKey(pageId) == false)
            {
                return false;
            }

            return _pageCache[pageId].Count > 0;
        }
        
        #region Preload Page
        /// <summary>
        /// For a cached id this leaves a ready instance in the pool. For an uncached id it creates
        /// and destroys one, which still leaves the prefab loaded.
        /// </summary>
        public void PreloadPage(string pageId)
        {
            var page = GetPage(pageId);
            RecyclePage(page);
        }
        #endregion

        #region Clear Page
        /// <summary>
        /// This only drops the pool lists; pooled pages' GameObjects are not destroyed and loaded
        /// prefabs are kept.
        /// </summary>
        public void ClearPageCache()
        {
            _pageCache.Clear();
        }
        #endregion

        /// <summary>
        /// Skipped while the EventSystem is already changing selection, because
        /// SetSelectedGameObject rejects calls made during one.
        /// </summary>
        public void SetDefaultSelectedUI()
        {
            if(EventSystem.current.alreadySelecting == false)
                EventSystem.current.SetSelectedGameObject(_defaultSelectedUI);
        }
        #region Controll Page
        
        /// <summary>
        /// The old master is closed through its own Close. In the base UIPage that goes to
        /// CloseMasterPage, which also closes every dialog before the new page is fetched.
        /// </summary>
        public UIPage OpenMasterPage(string pageId, object userData = null)
        {
            if(CurrentMasterPage != null)
            {
                CurrentMasterPage.Close();
            }
            
            var page        = GetPage(pageId);
            page.OpenMaster(_rootUI, userData);
            CurrentMasterPage = page;
            return page;
        }
        
        /// <summary>
        /// The new page opens before it is pushed, so Peek still returns the previous top. Covering
        /// depends on the new page's CanCorverUnderneath; for example, a page with it set to false
        /// leaves the one beneath untouched.
        /// </summary>
        public UIPage OpenDialogPage(string pageId, object userData = null)
        {
            var page        = GetPage(pageId);
            page.OpenDialog(_rootDialog, userData);

            if(_dialgStack.Count > 0)
            {
                var corvered    = page.CanCorverUnderneath;
                var prePage     = _dialgStack.Peek();
                if(corvered)
                    prePage.OnCorvered();
            }
            else
            {
                // The master may be null here, which the null-conditional call below handles.
                var masterPage  = CurrentMasterPage;
                var corvered    = page.CanCorverUnderneath;
                if(corvered)
                    masterPage?.OnCorvered();
            }


            _dialgStack.Push(page);
            return page;
        }
        
        /// <summary>
        /// Searches dialogs from the top down and then the master, and returns the first match. If
        /// two dialogs share an id, the upper one is returned.
        /// </summary>
        public UIPage FindPage(string pageId)
        {
            if(_dialgStack.Count > 0)
            {
                foreach(var dialog in _dialgStack)
                {
                    if(dialog.PageId == pageId)
                    {
                        return dialog;
                    }
                }
            }
            
            if(CurrentMasterPage != null && CurrentMasterPage.PageId == pageId)
            {
                return CurrentMasterPage;
            }

            return null;
        }

        /// <summary>
        /// Pops, deactivates, closes and recycles every dialog above the given one, then the dialog
        /// itself. For example, with A, B, C on the stack (C on top), CloseDialog(B) pops C then B
        /// and leaves A on top. Non-dialog pages and dialogs not on the stack are ignored.
        /// </summary>
        public void CloseDialog(UIPage dialog)
        {
            if(dialog.IsDialog == false)
            {
                return;
            }
            if(_dialgStack.Contains(dialog))
            {
                bool corvered = false;
                while(_dialgStack.Count > 0)
                {
                    var top  = _dialgStack.Pop();
                    top.gameObject.SetActive(false);
                    top.OnClose();     
                    // This only records whether any popped page covered what was beneath it; the
                    // uncover call happens once after the loop.
                    if(corvered == false && top.CanCorverUnderneath)
                    {
                        corvered = true;
                    }
                    RecyclePage(top);
                    if(top == dialog)
                    {
                        break;
                    }
                }
                // Only the page that is now on top, or the master when the stack is empty, gets
                // OnUnCorvered, and only if something popped had covered.
                if(_dialgStack.Count > 0)
                {
                    var newTop = _dialgStack.Peek();
                    if(corvered)
                    {
                        newTop.OnUnCorvered();
                    }
                }
                else
                {
                    if(corvered)
                    {
                        var masterPage = CurrentMasterPage;
                        masterPage?.OnUnCorvered();
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the top dialog for a new one with no cover or uncover calls, so the page beneath
        /// keeps its current covered state.
        /// </summary>
        public UIPage ReplaceTopDialog(string pageId, object userData = null)
        {
            if(_dialgStack.Count > 0)
            {
                var top  = _dialgStack.Pop();
                top.gameObject.SetActive(false);
                top.OnClose();
                RecyclePage(top);
            }
            
            var page        = GetPage(pageId);
            page.OpenDialog(_rootDialog, userData);
            _dialgStack.Push(page);
            return page;
        }

        /// <summary>
        /// Dialogs are closed from the top down, with no uncover calls, before the master itself is
        /// closed and recycled. CurrentMasterPage is cleared last.
        /// </summary>
        public void CloseMasterPage()
        {
            if(CurrentMasterPage == null)
            {
                return;
            }

            while(_dialgStack.Count > 0)
            {
                var dialog  = _dialgStack.Pop();
                dialog.gameObject.SetActive(false);
                dialog.OnClose();     
                RecyclePage(dialog);
            }
            
            CurrentMasterPage.gameObject.SetActive(false);
            CurrentMasterPage.OnClose();
            RecyclePage(CurrentMasterPage);
            CurrentMasterPage = null;
        }

        /// <summary>
        /// Only the frontmost page's IsOpened is checked: the top dialog if there is one, otherwise
        /// the master.
        /// </summary>
        public bool IsAnyPageOpened()
        {
            if(_dialgStack.Count > 0)
            {
                return _dialgStack.Peek().IsOpened;
            }
            return CurrentMasterPage != null && CurrentMasterPage.IsOpened;
        }

        /// <summary>
        /// Routes input like every handler below: to the top dialog if one exists, else to the
        /// master. The error sound plays on every cancel, even when no page is open.
        /// </summary>
        public void OnCancelButton()
        {
            if(_dialgStack.Count > 0)
            {
                _dialgStack.Peek().OnCancelButton();
            }
            else
            {
                CurrentMasterPage?.OnCancelButton();
            }
            Undying.Service.SoundService.PlaySFX2D("event:/SFX Jordan/UI/Error");
        }
        public void OnRButton()
        {
            if(_dialgStack.Count > 0)
            {
                _dialgStack.Peek().OnRButton();
            }
            else
            {
                CurrentMasterPage?.OnRButton();
            }
        }
        public void OnPageNavigateButton(int dirx, int pageButtonsType)
        {
            if(_dialgStack.Count > 0)
            {
                _dialgStack.Peek().OnPageNavigateButton(dirx, pageButtonsType);
            }
            else
            {
                CurrentMasterPage?.OnPageNavigateButton(dirx, pageButtonsType);
            }
        }
        public void OnNavigateButton(int dirx, int diry)
        {
            if(_dialgStack.Count > 0)
            {
                _dialgStack.Peek().OnNavigateButton(dirx, diry);
            }
            else
            {
                CurrentMasterPage?.OnNavigateButton(dirx, diry);
            }
        }

        public void OnNavigatePressingPerformed(int dirx, int diry)
        {
            if(_dialgStack.Count > 0)
            {
                _dialgStack.Peek().OnNavigatePressingPerformed(dirx, diry);
            }
            else
            {
                CurrentMasterPage?.OnNavigatePressingPerformed(dirx, diry);
            }
        }

        public void OnNavigatePressingCancelled()
        {
            if(_dialgStack.Count > 0)
            {
                _dialgStack.Peek().OnNavigatePressingCancelled();
            }
            else
            {
                CurrentMasterPage?.OnNavigatePressingCancelled();
            }
        }

        public void OnSubmitButton()
        {
            if(_dialgStack.Count > 0)
            {
                var pb = _dialgStack.Peek();
                pb.OnSubmitButton();
            }
            else
            {
                CurrentMasterPage?.OnSubmitButton();
            }
            // The confirm sound plays after every submit, whichever page handled it.
            Undying.Service.SoundService.PlaySFX2D("event:/SFX Jordan/UI/Confirm");
        }

        public void OnResetButton()
        {
            if(_dialgStack.Count > 0)
            {
                var pb = _dialgStack.Peek();
                pb.OnResetButton();
            }
            else
            {
                CurrentMasterPage?.OnResetButton();
            }
        }
        public void OnApplyButton()
        {
            if(_dialgStack.Count > 0)
            {
                var pb = _dialgStack.Peek();
                pb.OnApplyButton();
            }
            else
            {
                CurrentMasterPage?.OnApplyButton();
            }
        }
        #endregion

        #region Toast
        /// <summary>
        /// Each Show helper opens a dialog by a fixed page id and casts it. If that prefab lacks
        /// the expected component, the cast yields null and the Init call throws.
        /// </summary>
        public void ShowConfirmBox(string title, Action onConfirm, Action onCancel = null)
        {
            var page = OpenDialogPage("CommonConfirm") as CommonConfirmPage;
            page.Init(title, onConfirm, onCancel);
        }

        public void ShowAlertBox(string title, string content, Action onConfirm = null)
        {
            var page = OpenDialogPage("CommonAlert") as CommonAlertPage;
            page.Init(title, content, onConfirm);
        }
        
        public void ShowInfoBox(string title, Action onConfirm = null)
        {
            var page = OpenDialogPage("CommonInfo") as CommonInfoPage;
            page.Init(title, onConfirm);
        }
        
        public void ShowToast(string title)
        {
            var page = OpenDialogPage("CommonToast") as CommonToastPage;
            page.Init(title);
        }

        /// <summary>
        /// The page is returned so the caller can change its title with UpdateTitle and close it
        /// later.
        /// </summary>
        public CommonWaitingPage ShowWaiting(string title, Action onClose = null)
        {
            var page = OpenDialogPage("CommonWaiting") as CommonWaitingPage;
            page.Init(title, onClose);

            return page;
        }

        /// <summary>
        /// Returns the page after Init, so the buttons' controllers are already set.
        /// </summary>
        public UIPage ShowInputBox(string title, Action<string> onConfirm, Action onCancel=null, string subTitle = null)
        {
            var page = OpenDialogPage("InputBox") as InputBoxBehaviour;
            page.Init(title, onConfirm, onCancel, subTitle);

            return page;
        }

        public void ShowTwitchDrop()
        {
            var page = OpenDialogPage("TwitchDropPage") as TwitchDropPage;
            page.ShowEmailInput();
        }
        
        public void ShowCodyCommentWall()
        {
            var page = OpenDialogPage("CommentWallPage") as CommentWallPage;
            page.Init();
        }

        // message 2 lines in the page
        public void ShowCommonInfoBox(string title, string content, string subContent, Action onConfirm, Action onCancel = null)
        {
            var page = OpenDialogPage("CommonInfoBox") as CommonInfoBox;
            page.Init(title, content, subContent, onConfirm, onCancel);
        }


        public void ShowCostumeExchange(string title, Action onConfirm, Action onCancel = null)
        {
            var page = OpenDialogPage("CostumeExchangePage") as CostumeExchangePage;
            page.Init(title, onConfirm, onCancel);
        }

        #endregion
    }
}
