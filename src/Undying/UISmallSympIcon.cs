/*
 * Displays one decline, symptom or buff entry and links it to the character status dialog. SetInfo
 * draws the entry from its info. BaseSetting records a type and index that the dialog can read
 * back through the getters. The navigation methods wire controller movement between icons, and
 * clicks are forwarded to the dialog given by SetOwner.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Undying.Service;
using SF;

namespace Undying
{
    public class UISmallSympIcon : MonoBehaviour
    {
        public SymptomIconInfo GetSympInfo => _iconInfo;

        public Selectable GetSelectable => _selectable;

        public Vector3 GetIconPos => image_symp.transform.position;

        public int GetIndex => _index;
        public SympIconType GetIconType => _type;

        [SerializeField] Text text_name;
        [SerializeField] Image image_bg, image_symp;
        [SerializeField] Selectable _selectable;
        [SerializeField] Button removeButton;

        [SerializeField] Image img_cured;

        SymptomIconInfo _iconInfo = null;
        Dialog_CharacterStatus _dialog;
        /// <summary>
        /// This stays -1 until BaseSetting assigns an index.
        /// </summary>
        int _index = -1;
        SympIconType _type;
        public enum SympIconType
        {
            Decline,
            Symptom,
            Buff,
        }

        void Awake()
        {
            // The remove button starts hidden, and nothing in this class shows it again.
            removeButton.gameObject.SetActive(false);
        }

        public void SetInfo(SymptomIconInfo iconInfo, bool isPaused = false)
        {
            _iconInfo = iconInfo;
            text_name.text = iconInfo._name;
            image_symp.sprite = iconInfo.symptom_image;
            // A paused entry has its frame and name grayed. Otherwise both are reset to white, so
            // a reused icon does not keep an earlier paused look.
            this.image_bg.color = isPaused ? Color.gray : Color.white;
            this.text_name.color = isPaused ? Color.gray : Color.white;
            // The frame sprite is chosen by appending the info's category to a fixed sprite-name
            // prefix in the dialog's atlas.
            string spriteName = "Dialog_CharacterStatus/Dialog_CharacterStatus.spriteatlas[Sp_CharctrStatus_SymptomIconsFrame_" + iconInfo.categoryType + "]";
            this.image_bg.sprite = PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>(spriteName).WaitForCompletion();
            this.img_cured.gameObject.SetActive(iconInfo.effectRemoved);
        }

        public void BaseSetting(SympIconType type, int index)
        {
            _index = index;
            _type = type;
        }

        public void OnSelect(bool enable)
        {
        }

        //清空Nav
        public void ClearNavigation()
        {
            if (this._selectable == null)
                return;

            // Navigation is a struct, so it is copied, edited and assigned back; editing the copy
            // alone would not change the selectable. The navigation mode is left as it was.
            Navigation nav = this._selectable.navigation;
            nav.selectOnDown = nav.selectOnRight = nav.selectOnUp = nav.selectOnLeft = null;
            this._selectable.navigation = nav;
        }

        /// <summary>
        /// 設定在某一方向前往某節點
        /// </summary>
        public void SetNavigation(UIItemSlot.NavigationDirection dir, Selectable otherSelectable)
        {
            if (this._selectable == null)
                return;

            Navigation nav = this._selectable.navigation;
            // Explicit mode is forced so that only links set here apply. Each call sets one
            // direction and keeps the other three.
            nav.mode = Navigation.Mode.Explicit;
            switch (dir)
            {
                case UIItemSlot.NavigationDirection.Left:
                    nav.selectOnLeft = otherSelectable;
                    break;
                case UIItemSlot.NavigationDirection.Up:
                    nav.selectOnUp = otherSelectable;
                    break;
                case UIItemSlot.NavigationDirection.Right:
                    nav.selectOnRight = otherSelectable;
                    break;
                case UIItemSlot.NavigationDirection.Down:
                    nav.selectOnDown = otherSelectable;
                    break;
            }

            this._selectable.navigation = nav;
        }

        public void SetOwner(Dialog_CharacterStatus dialog)
        {
            _dialog = dialog;
        }

        public void EventTrigger_OnClick()
        {
            // Unity's object truth test treats a destroyed dialog as absent. Clicks before
            // SetOwner, or after the dialog is gone, therefore do nothing.
            if(_dialog)
            {
                _dialog.SetCurrentIcon(this);
            }
        }

        void OnClickRemoveButton()
        {
            Debug.Log("Test");
            // The effect is removed by its Guid through AnlingService. An entry with no effect is
            // logged and left as it is.
            var effect = _iconInfo.Effect;
            if (effect == null)
            {
                Debug.LogError("无法移除");
                return;
            }
            Debug.Log("移除 " + effect.id);
            AnlingService.RemoveEffect(effect.Guid);
        }
    }
}
