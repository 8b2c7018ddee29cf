/*
 * Holds a fixed array of UIOptionUpgradeItem rows that callers fill or disable by index. Settings
 * stores the callbacks and cache object and clears the selection. Selecting a row highlights it,
 * then Refresh shows or hides the main-player and partner buttons based on that row's flags and
 * the main character's member type. Close hides the panel and then runs the cancel callback.
 */
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UIOptionUpgradePanel : MonoBehaviour
    {
        [SerializeField]
        private UIOptionUpgradeItem[] _upgradeItems;
        [SerializeField]
        private Button btn_mainPlayer;
        [SerializeField]
        private Text btnText_mainPlayer;
        [SerializeField]
        private Button btn_partner;
        [SerializeField]
        private Text btnText_partner;
        [SerializeField]
        private Button btn_cancel;
        /// <summary>
        /// Stored by Settings along with the cancel callback.
        /// </summary>
        private System.Action _actionDo;
        private System.Action _actionCancel;

        private GameObject _upgradeCache;
        /// <summary>
        /// Set to -1 by Settings, meaning no row is selected, so the first real selection always
        /// counts as a change.
        /// </summary>
        private int _currentIndex;

        private void Awake()
        {
            
        }

        private void OnEnable()
        {
        }
        private void OnDisable()
        {
        }

        public void SetOption(int index, string title, string subTitle, ConsumeItemData[] consumes, float costTime, float costPwr)
        {
            // Index is used directly into the row array, so it must be within its bounds.
            _upgradeItems[index].SetOption(title, subTitle, consumes, costTime, costPwr);
        }
        public void Settings(GameObject upgradeCache, System.Action actionDo, System.Action actionCancel = null)
        {
            _actionDo = actionDo;
            _upgradeCache = upgradeCache;
            _actionCancel = actionCancel;
            _currentIndex = -1;
        }

        public void DisableOption(int index, string title)
        {
            _upgradeItems[index].DisableOption(true, title);
        }

        public void SelectFirstOption()
        {
            // Only the first two rows are checked, so the array needs at least two. If row 0 is
            // disabled and row 1 is available, row 1 is selected; if both are disabled, the
            // selection is left as it was.
            bool firstAvailable = _upgradeItems[0].GetOptionAvailable;
            bool secondAvailable = _upgradeItems[1].GetOptionAvailable;
            if(firstAvailable || secondAvailable)
            SelectOption(firstAvailable ? 0 : 1);
        }

        public void SelectOption(int index)
        {
            // Disabled rows cannot be selected; the highlight and current index stay as they were.
            if (!_upgradeItems[index].GetOptionAvailable)
            {
                return;
            }

            for (int i = 0; i < _upgradeItems.Length; i++)
            {
                _upgradeItems[i].HighlightOption(i == index);
            }

            // The highlight sound plays only when the selection moves to a different row.
            if (_currentIndex != index)
            {
                SoundsManager.PlayMenuHighLightSound();
            }

            _currentIndex = index;

            // Refresh reads _currentIndex, so it has to run after the index is updated.
            Refresh();
        }

        public void SelectOption(UIOptionUpgradeItem item)
        {
            // Rows are matched by reference; an item that is not in the array is ignored.
            for (int i = 0; i < _upgradeItems.Length; i++)
            {
                if (item == _upgradeItems[i])
                {
                    SelectOption(i);
                    return;
                }
            }
        }

        public void Refresh()
        {
            // Needs a valid _currentIndex, so it should only be called after a successful
            // SelectOption.
            var upgradeItem = _upgradeItems[_currentIndex];
            if (!upgradeItem.GetOptionAvailable)
            {
                btn_mainPlayer.gameObject.SetActive(false);
                btn_partner.gameObject.SetActive(false);
                return;
            }
            if (!upgradeItem.GetMatEnough)
            {
                btn_mainPlayer.gameObject.SetActive(false);
                btn_partner.gameObject.SetActive(false);
                return;
            }

            // For Anling, the partner button shows only if a partner exists. For Cody, only the
            // main button shows. For any other member type, the buttons keep their previous state.
            switch (CharacterService.GetMainPlayer().GetMemberType())
            {
                case MemberType.Anling:
                    btn_mainPlayer.gameObject.SetActive(true);
                    btnText_mainPlayer.text = Language.GetTheTranslation("Anling");
                    var partner = CharacterService.GetPartnerPlayer();
                    btn_partner.gameObject.SetActive(partner != null);
                    btnText_partner.text = Language.GetTheTranslation("Cody");
                    break;
                case MemberType.Cody:
                    btn_mainPlayer.gameObject.SetActive(true);
                    btnText_mainPlayer.text = Language.GetTheTranslation("Cody");
                    btn_partner.gameObject.SetActive(false);
                    break;
            }
        }

        private void Close()
        {
            gameObject.SetActive(false);
            // The cancel callback runs after the panel is hidden.
            _actionCancel?.Invoke();
        }

        private void OnSubmit()
        {
            // The button's active state, set by Refresh, decides whether a submit is accepted.
            if (!btn_mainPlayer.isActiveAndEnabled)
            {
                return;
            }
            var target = CharacterService.GetMainPlayer();
        }
        private void OnSubmit2()
        {
            if (!btn_partner.isActiveAndEnabled)
            {
                return;
            }
            var target = CharacterService.GetCody();
        }
        private void OnCancel()
        {
            Close();
        }
    }
}
