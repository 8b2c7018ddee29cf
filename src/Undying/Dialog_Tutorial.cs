/*
 * Shows one tutorial page at a time, chosen by name from this object's direct children. It
 * registers itself as the handler behind UIService.ShowTutorialImpl; that handler opens the
 * dialog, and the dialog's BaseUI passes the name and an optional close callback to OnReceiveData.
 * Submit and cancel input hide the dialog and run the callback. Some objects are revealed only
 * after a delay measured in unscaled time.
 */
using System;
using DG.Tweening;
using SF;
using Undying.Service;
using Undying.UI;
using UnityEngine;

namespace Undying
{
    public class Dialog_Tutorial : MonoBehaviour
    {
        public static Dialog_Tutorial instance;
        [SerializeField] private Transform error;
        [SerializeField] private GameObject codySkill;

        private Action _actionClose;

        [Header("Delay Show")]
        [SerializeField] private GameObject[] delayShowObj;
        [SerializeField] private float delayShowTime;

        public bool IsShowing => gameObject.activeSelf;

        private void Awake ()
		{
			// The static reference points at whichever instance woke last.
			instance = this;
			GetComponent<BaseUI> ().AddReciveDataHandler (OnReceiveData);
			// The route is ShowTutorialImpl, then ShowTutorial, then the dialog's SendData, then
			// OnReceiveData, which is registered just above.
			UIService.ShowTutorialImpl = ShowTutorial;
		}
		private void OnEnable ()
		{
			// Input events are subscribed only while the object is active, and OnDisable removes
			// them, so a hidden dialog ignores submit and cancel.
			UISystem.SubmitEvent += OnSubmit;
			UISystem.CancelEvent += OnCancel;
		}
		private void OnDisable ()
		{
			UISystem.SubmitEvent -= OnSubmit;
			UISystem.CancelEvent -= OnCancel;
		}
		private void OnDestroy()
		{
			UIService.ShowTutorialImpl = null;
		}

		private void OnSubmit()
		{
            Close();

            // activeSelf reads codySkill's own flag, so hiding the dialog in Close just before
            // does not change this check.
            if (codySkill.activeSelf)
            {
                OnCheckSkill();
            }
		}
		private void OnCancel()
		{
            Close();
		}

		private void OnReceiveData (params object[] args)
		{
            ResetDelay();
            // If the first argument is not a string, tutorialName is null, no child matches, and
            // the error object is shown.
            var tutorialName = args[0] as string;
			if (args.Length > 1) {
                _actionClose = (Action)args[1];
			} else {
				// Clearing the callback stops one from an earlier call running when this tutorial
				// closes.
				_actionClose = null;
			}
            SetTutorialActive (tutorialName);
            // ResetDelay runs first, so the delayed objects are hidden again before they are
            // scheduled to reappear.
            TriggerDelay();
            PublicSave.Instance.AddReviewToturial(tutorialName);
        }



		public void Close ()
		{
            GameUI.Instance.Dialog.Hide ("Dialog_Tutorial");
            _actionClose?.Invoke ();
		}

		private void ShowTutorial(string tutorialName)
		{
			GameUI.Instance.Dialog.Show ("Dialog_Tutorial")
				.SendData (tutorialName);
		}

		private void SetTutorialActive (string name)
		{
			Transform currentTransform = null;
			// Every direct child that matches the name is activated and every other child is
			// deactivated.
			foreach (Transform transform in this.transform) {
				if (transform.name == name) {
					currentTransform = transform;
					transform.gameObject.SetActive (true);
				} else {
					transform.gameObject.SetActive (false);
				}
			}

			if (currentTransform != null) {
				error.gameObject.SetActive (false);	
			} else {
				error.gameObject.SetActive (true);	
			}
			
		}

        /// <summary>
        /// Returns the last direct child whose name matches, or null, without changing which page
        /// is active.
        /// </summary>
        public Transform GetTutorial (string name)
        {
            Transform currentTransform = null;
            foreach (Transform transform in this.transform)
            {
                if (transform.name == name)
                {
                    currentTransform = transform;
                }
            }

            return currentTransform;
        }

        public void OnCheckSkill()
        {
            if (UIService.CheckCanOpenBag())
            {
                GameUI.Instance.Dialog.Show("Dialog_1SkillNoteInventory").SendData(SkilNoteInventroy.UI_SKILL);
            }
        }

        public void ResetDelay()
        {
            foreach (GameObject item in delayShowObj)
            {
                item.SetActive(false);
            }
            
        }

        public void TriggerDelay()
        {
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(delayShowTime)
                .AppendCallback(() => 
                {
                    foreach (GameObject item in delayShowObj)
                    {
                        // Only delayed objects whose parent is active appear, so those under
                        // hidden tutorial pages stay hidden. SetUpdate(true) makes the interval
                        // run even when Time.timeScale is 0.
                        if(item.transform.parent.gameObject.activeSelf)
                        item.SetActive(true);
                    }
                })
                .SetUpdate(true);
        }


	}
}
