/*
 * Drives a vertical list of branch choices from up and down navigation input. Callers fill slots
 * with SetOptions, then SetActive(true) waits briefly, subscribes the navigation handlers and
 * clears any highlight. The first up or down press only highlights slot 0; later presses move the
 * highlight along each option's GetUp or GetDown link. Confirm runs the highlighted option's
 * callback and closes the list. tempIndex is shared state telling the handlers and Confirm whether
 * anything is highlighted yet, and every unsubscribe resets it to 0.
 */
using System.Threading.Tasks;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Undying
{
    public class BranchOptions : MonoBehaviour
    {
        private const string play_shake = "Shake";
        private const string play_stop = "Stop";

        private Animator _animator;
        [SerializeField] BranchSingleOption[] optionItem;
        [SerializeField] VerticalLayoutGroup _verti;

        /// <summary>
        /// Acts as a flag, not a position: 0 means nothing has been highlighted since the last
        /// reset, 1 means something has.
        /// </summary>
        int tempIndex = 0;

        void Awake()
        {
            // Each slot learns its array position before all slots are hidden, so slots stay off
            // until SetOptions turns them on.
            _animator = GetComponent<Animator>();
            for (int i = 0; i < optionItem.Length; i++)
            {
                optionItem[i].SetIndex(i);
            }

            DisableAllOptions();
        }

        public void DisableAllOptions()
        {
            for (int i = 0; i < optionItem.Length; i++)
            {
                optionItem[i].gameObject.SetActive(false);
            }
        }

        public async void SetActive(bool enable)
        {
            // Handlers are detached before the delay, so presses during it are ignored; when
            // enable is false the list is left with no handlers at all.
            _animator.Play(play_shake);
            RegistryInput(false);
            if (enable)
            {
                // Counts down 0.2 seconds of unscaled time, one frame per Task.Yield, so the wait
                // still ends while Time.timeScale is 0; being async void, callers cannot await it.
                float delay = 0.2f;
                while (delay > 0)
                {
                    delay -= Time.unscaledDeltaTime;
                    await Task.Yield();
                }
                // Handlers are removed first, so repeated enabling keeps a single subscription.
                RegistryInput(false);
                RegistryInput();
                SelectFirstOption();
            }
        }

        private void RegistryInput(bool registry = true)
        {
            if (registry)
            {
                InputService.PlayerInput.UI.NavigationButtonUp.performed += OnNavigationButtonUp;
                InputService.PlayerInput.UI.NavigationButtonDown.performed += OnNavigationButtonDown;
            }
            else
            {
                tempIndex = 0;
                InputService.PlayerInput.UI.NavigationButtonUp.performed -= OnNavigationButtonUp;
                InputService.PlayerInput.UI.NavigationButtonDown.performed -= OnNavigationButtonDown;
            }
        }

        /// <summary>
        /// Shows _title as given and passes iconId, while the other overload translates the title
        /// and sets no icon id; both give the untranslated title to SetCallBack.
        /// </summary>
        public void SetOptions(int index, string _title, string iconId, UnityAction _callBack)
        {
            optionItem[index].gameObject.SetActive(true);
            optionItem[index].SetText(_title);
            optionItem[index].SetCallBack(_title, _callBack);
            optionItem[index].SetIcon(iconId);
        }

        public void SetOptions(int index, string _title, UnityAction _callBack)
        {
            optionItem[index].gameObject.SetActive(true);
            optionItem[index].SetText(Language.GetTheTranslation(_title));
            optionItem[index].SetCallBack(_title, _callBack);
            optionItem[index].SetIcon();
        }

        void OnNavigationButtonUp(InputAction.CallbackContext Context)
        {
            // The first press in either direction only highlights slot 0 instead of moving.
            if (tempIndex == 0)
            {
                optionItem[0].SetOn(true);
                tempIndex = 1;
                return;
            }

            //先关闭当前被选中的，打开它的上一个,把当前被选中的显示到最上边
            BranchSingleOption currentItem = GetCurrentSelectedOptionItem();
            BranchSingleOption upOption = currentItem.GetUp;
            if (upOption)
            {
                currentItem.SetOn(false);
                upOption.SetOn(true);
            }
            // Turning the layout group off and on makes it lay the children out again after the
            // highlight change.
            _verti.enabled = false;
            _verti.enabled = true;
        }

        void OnNavigationButtonDown(InputAction.CallbackContext Context)
        {
            if (tempIndex == 0)
            {
                optionItem[0].SetOn(true);
                tempIndex = 1;
                return;
            }

            //先关闭当前被选中的，打开它的下一个
            BranchSingleOption currentItem = GetCurrentSelectedOptionItem();
            BranchSingleOption downOption = currentItem.GetDown;
            if (downOption)
            {
                currentItem.SetOn(false);
                downOption.SetOn(true);
            }
            _verti.enabled = false;
            _verti.enabled = true;
        }

        /// <summary>
        /// Returns the first slot in array order whose isOn is true, or null when none is.
        /// </summary>
        BranchSingleOption GetCurrentSelectedOptionItem()
        {
            for (int i = 0; i < optionItem.Length; i++)
            {
                if (optionItem[i].isOn)
                    return optionItem[i];
            }

            return null;
        }

        void OnSubmitButton(InputAction.CallbackContext Context)
        {
        }

        /// <summary>
        /// Returns false with no side effects while nothing is highlighted; otherwise the highlight
        /// is cleared, the callback runs, and only then Close detaches input and hides every slot.
        /// </summary>
        public bool Confirm()
        {
            if (tempIndex == 0)
                return false;

            BranchSingleOption currentItem = GetCurrentSelectedOptionItem();
            currentItem.SetOn(false);
            currentItem.CallCallBack();
            Close();

            return true;
        }

        public void SelectFirstOption()
        {
            tempIndex = 0;
            for (int i = 0; i < optionItem.Length; i++)
            {
                optionItem[i].SetOn(false);
            }
        }

        void Close()
        {
            RegistryInput(false);
            DisableAllOptions();
        }

        /// <summary>
        /// Setting tempIndex to 1 makes the next press move from this slot instead of jumping to
        /// slot 0.
        /// </summary>
        public void SelectOption(int index)
        {
            tempIndex = 1;
            for (int i = 0; i < optionItem.Length; i++)
            {
                optionItem[i].SetOn(false);
            }

            optionItem[index].SetOn(true);
        }
    }
}
