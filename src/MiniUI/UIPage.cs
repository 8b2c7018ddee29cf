/*
 * Base class for every page UIManager opens. It records whether the page was opened as master or
 * dialog, runs OnInit once on the first open and OnOpen on every open, and on Close hands itself
 * back to the manager according to that role. Input handlers and cover hooks are empty virtuals
 * for subclasses.
 */
using UnityEngine;

namespace MiniUI
{
    public class UIPage : MonoBehaviour,IUIKeyControl, IUIKeyControlEx
    {
        public string PageId {set;get;}
        public bool Cached {set;get;}
        /// <summary>
        /// Reflects the latest open and keeps that value after the page closes, until it is opened
        /// again.
        /// </summary>
        public bool IsDialog {
            get{
                
                return _openedAsDialogPage;
            }
        }
        public bool IsOpened{get; protected set;}
        private bool _openedAsDialogPage = false;
        private bool _inited = false;
        /// <summary>
        /// Holds the userData from the last Open; uiPageOpenParam exposes the same value to
        /// subclasses.
        /// </summary>
        protected object apu;
        protected object uiPageOpenParam => apu;

        /// <summary>
        /// When true, opening this page as a dialog makes the page beneath it receive OnCorvered.
        /// </summary>
        public bool CanCorverUnderneath = true;
        //OPEN
        private void Open(Transform parent, bool asDialog, object userData)
        {
            // The role and data are set before activation, so OnInit and OnOpen can already read
            // IsDialog and the open parameter.
            _openedAsDialogPage = asDialog;
            apu = userData;

            transform.SetParent(parent,false);
            this.gameObject.SetActive(true);
            // OnInit runs once per instance, even across reuse from the pool; ResetPage is the
            // per-reuse hook.
            if(_inited == false)
            {
                _inited = true;
                OnInit();
            }
            
            OnOpen(userData);
        }
        public void OpenMaster(Transform parent, object userData)
        {
            Open(parent, false, userData);
        }
        
        public void OpenDialog(Transform parent, object userData)
        {
            Open(parent, true, userData);
        }


        public virtual void ResetPage()
        {

        }
        /// <summary>
        /// Deactivates the page first. A dialog then closes through CloseDialog, which also closes
        /// any dialogs above it, and the current master closes through CloseMasterPage. Any other
        /// non-dialog page runs OnClose and is recycled here.
        /// </summary>
        public virtual void Close()
        {
            this.gameObject.SetActive(false);
            if(IsDialog)
            {
                UIManager.Instance.CloseDialog(this);
            }
            else
            {
                if(this == UIManager.Instance.CurrentMasterPage)
                {
                    UIManager.Instance.CloseMasterPage();
                }
                else
                {
                    OnClose();
                    UIManager.Instance.RecyclePage(this);
                }
            }
        }

        //INTERFACE
        #region NPUT ActionChain 
        public virtual void OnCancelButton(){}
        public virtual void OnNavigateButton(int dirx, int diry){}
        public virtual void OnNavigatePressingPerformed(int dirx, int diry){}
        public virtual void OnNavigatePressingCancelled(){}
        public virtual void OnSubmitButton(){}
        #endregion

        #region NPUT ActionChain 
        public virtual void OnResetButton(){}
        public virtual void OnApplyButton(){}
        #endregion

        #region NPUT ActionMap InventoryPage
        public virtual void OnPageNavigateButton(int dirx, int pageButtonsType){}
        public virtual void OnRButton() {}
        #endregion
        //INTERFACE
        public virtual void OnInit(){}
        /// <summary>
        /// Overrides that skip the base call leave IsOpened false, and IsAnyPageOpened reads that
        /// flag.
        /// </summary>
        public virtual void OnOpen(){IsOpened = true;}
        /// <summary>
        /// Opening with the data the page was opened with; pages that read no data open through OnOpen().
        /// </summary>
        public virtual void OnOpen(object userData){OnOpen();}
        /// <summary>
        /// Overrides that skip the base call leave IsOpened true after the page has closed.
        /// </summary>
        public virtual void OnClose(){IsOpened = false;}
        public virtual void OnCorvered(){}
        public virtual void OnUnCorvered(){}
    }
}
