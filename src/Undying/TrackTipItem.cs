/*
 * Tip card for a tracked goal: an upgrade, a craft or a skill. SetTrackInfo stops any exit
 * sequence that is running, stores the new goal and refreshes the title and description. Hiding
 * runs a timed coroutine that deactivates the object at the end, and IsVisible is false while that
 * runs. The async center methods poll every 100 ms until no dialog is showing, then play their
 * animations.
 */
using System.Collections;
using System.Threading.Tasks;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class TrackTipItem : TipItemBase
    {
        private TrackingBase _trackingInfo;

        private Coroutine _exitCoroutine;

        public TrackingBase TrackingInfo => _trackingInfo;

        /// <summary>
        /// False while an exit sequence is running, even though the object is still active.
        /// </summary>
        public bool IsVisible => base.gameObject.activeSelf && _exitCoroutine == null;

        public void Show(Vector3 position)
        {
        }

        public void InstantShow()
        {
            base.gameObject.SetActive(value: true);
            _animator.Play("HUDanim_MissionTip_DefaultOn");
        }

        public void HideComplete()
        {
            _exitCoroutine = StartCoroutine(ExitComplete());
        }

        public void HideCancel()
        {
            _exitCoroutine = StartCoroutine(ExitCancel());
        }

        public void InstantHide()
        {
            base.gameObject.SetActive(value: false);
        }

        private IEnumerator ExitComplete()
        {
            _animator.Play("HUDanim_MissionTip_EndMission");
            // The object is deactivated after a fixed 5 seconds, set in code and not read from the
            // clip's length.
            yield return new WaitForSeconds(5f);
            _exitCoroutine = null;
            base.gameObject.SetActive(value: false);
        }

        private IEnumerator ExitCancel()
        {
            _animator.Play("HUDanim_MissionTip_FastClose");
            yield return new WaitForSeconds(1f);
            _exitCoroutine = null;
            base.gameObject.SetActive(value: false);
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (_trackingInfo == null)
            {
                return;
            }

            // Clicks go by goal type: upgrades open the bench page for their platform id and
            // crafts open the item page for their item id. Skills open the skill inventory only
            // when UIService allows the bag to open.
            if (_trackingInfo is UpgradeTracking upgradeTracking)
            {
                GameUI.Instance.Dialog.Show("Dialog_3NoteBookControl").SendData(UINoteBookControlType.SurvivalBook_Bench,
                    upgradeTracking.PlatformId);
            }
            else if (_trackingInfo is CraftTracking craftTracking)
            {
                GameUI.Instance.Dialog.Show("Dialog_3NoteBookControl").SendData(UINoteBookControlType.SurvivalBook_Item,
                    craftTracking.ItemId);
            }
            else if (_trackingInfo is SkillTracking && UIService.CheckCanOpenBag())
            {
                GameUI.Instance.Dialog.Show("Dialog_1SkillNoteInventory").SendData(SkilNoteInventroy.UI_SKILL);
            }
        }

        /// <summary>
        /// Unlike the base version, this leaves CanClick as it is and moves the card to its
        /// parent's origin.
        /// </summary>
        public override void AwakeStart()
        {
            base.gameObject.SetActive(value: true);
            base.transform.localPosition = Vector3.zero;
            _animator.Play("HUDanim_MissionTip_StartMission");
        }

        public async void CenterStartTrackItem(Vector3 startPos)
        {
            while (GameUI.Instance.Dialog.ShowingDialogCount > 0)
            {
                await Task.Delay(100);
            }
            float timeCounter = 0f;
            // The 0.3-second wait adds up Time.deltaTime across each Task.Yield resumption.
            while (timeCounter < 0.3f)
            {
                timeCounter += Time.deltaTime;
                await Task.Yield();
            }
            base.gameObject.SetActive(value: true);
            base.transform.position = startPos;
            _animator.Play("HUDanim_MissionTip_StartMission_Title");
            timeCounter = 0f;
            while (timeCounter < 2f)
            {
                timeCounter += Time.deltaTime;
                await Task.Yield();
            }
        }

        public async void CenterCloseTrackItem()
        {
            if (descriptionText != null)
            {
                // The description is cleared before waiting, so only the title is left when the
                // end-title animation plays.
                descriptionText.text = "";
            }

            while (GameUI.Instance.Dialog.ShowingDialogCount > 0)
            {
                await Task.Delay(100);
            }
            base.gameObject.SetActive(value: true);
            _animator.Play("HUDanim_MissionTip_EndMission_Title");
        }

        public void SetTrackInfo(TrackingBase trackInfo)
        {
            // Stopping the exit first keeps an earlier hide from deactivating this card after it
            // has been reused for the new goal.
            if (_exitCoroutine != null)
            {
                StopCoroutine(_exitCoroutine);
                _exitCoroutine = null;
            }

            _trackingInfo = trackInfo;
            Refresh();
        }

        /// <summary>
        /// Expects _trackingInfo to be set, since the title and description come from it.
        /// </summary>
        public void Refresh()
        {
            if (titleText != null)
            {
                titleText.text = _trackingInfo.GetTrackTitle();
            }

            if (descriptionText != null)
            {
                descriptionText.text = _trackingInfo.GetTrackDescription();
            }

            // The tags are stripped only from descriptionText, after both texts are set.
            RemoveColorRichText();
        }
    }
}
