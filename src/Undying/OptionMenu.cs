/*
 * Shows a pop-up list of text options that can be driven by pointer or by input actions. Callers
 * fill it with AddOption, and PopUp then labels and shows one pooled toggle per option and selects
 * the first one after a Task.Yield. The up and down actions move the checked toggle and run that
 * option's select callback. The submit action runs the option's main callback and closes the menu
 * only when that callback returns true. Close clears the option list, so each pop-up needs fresh
 * AddOption calls; the current option is known only from which toggle has isOn set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Undying
{
    public class OptionMenu : MonoBehaviour
    {
        /// <summary>
        /// text is the label, callback runs on submit and its return value decides whether the menu
        /// closes, and OnSelectCallBack runs when the option becomes the checked one.
        /// </summary>
        public struct Option
        {
            public string text;
            public Func<bool> callback;
            public Action OnSelectCallBack;
        }

        /// <summary>
        /// Pooled toggles matched to options by index; options beyond the toggle count are never
        /// shown.
        /// </summary>
        [SerializeField] private List<Toggle> optionItems = new List<Toggle>();
        [SerializeField] private GameObject block;
        /// <summary>
        /// Raised with the chosen index only after that option's callback has allowed the menu to
        /// close.
        /// </summary>
        [SerializeField] UnityIntEvent onOptionButton;
        List<Option> options = new List<Option>();

        CanvasGroup canvasGroup;

        public event Action OnPopUp;
        public event Action OnClosed;

        public int OptionCount
        {
            get { return options.Count; }
        }

        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Input is subscribed only while the menu is enabled, and the event system's own
        /// navigation is turned off so the handlers here are the only thing moving the selection;
        /// OnDisable reverses both steps.
        /// </summary>
        void OnEnable()
        {
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.UI.NavigationButtonUp.performed += OnNavigationButtonUp;
                InputService.PlayerInput.UI.NavigationButtonDown.performed += OnNavigationButtonDown;
                InputService.PlayerInput.BagUI.OpenOptionMenu.performed += OnSubmitButton;
            }

            EventSystem.current.sendNavigationEvents = false;
        }

        void OnDisable()
        {
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.UI.NavigationButtonUp.performed -= OnNavigationButtonUp;
                InputService.PlayerInput.UI.NavigationButtonDown.performed -= OnNavigationButtonDown;
                InputService.PlayerInput.BagUI.OpenOptionMenu.performed -= OnSubmitButton;
            }

            EventSystem.current.sendNavigationEvents = true;
        }
        /// <summary>
        /// PopUp sets this and LateUpdate clears it, so a submit arriving in the same frame as the
        /// pop-up is ignored.
        /// </summary>
        bool _justPopUp = false;
        void LateUpdate() {
            _justPopUp = false;
        }
        /// <summary>
        /// Asks Unity navigation for the selectable above the checked toggle, checks it, and runs
        /// the matching option's select callback; the index guard skips toggles past the option
        /// count.
        /// </summary>
        void OnNavigationButtonUp(UnityEngine.InputSystem.InputAction.CallbackContext Context) {

            var currItemSel = GetCurrentSelectedOptionItem().GetComponent<Toggle>();
            var optionItem = currItemSel.FindSelectableOnUp();
            if (optionItem != null) {
                var toggle = optionItem.GetComponent<Toggle>();
                toggle.isOn = true;
                var curIndex = optionItems.IndexOf(toggle);
                if (curIndex < options.Count) {
                    options[curIndex].OnSelectCallBack?.Invoke();
                }
            }
        }

        /// <summary>
        /// The downward counterpart of OnNavigationButtonUp, using FindSelectableOnDown.
        /// </summary>
        void OnNavigationButtonDown(UnityEngine.InputSystem.InputAction.CallbackContext Context) {
            var currItemSel = GetCurrentSelectedOptionItem().GetComponent<Toggle>();
            var optionItem = currItemSel.FindSelectableOnDown();
            if (optionItem != null) {
                var toggle = optionItem.GetComponent<Toggle>();
                toggle.isOn = true;
                var curIndex = optionItems.IndexOf(toggle);
                if (curIndex < options.Count) {
                    options[curIndex].OnSelectCallBack?.Invoke();
                }
            }
        }

        void OnSubmitButton(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            if (!_justPopUp) {
                GameObject go = GetCurrentSelectedOptionItem();
                int index = optionItems.IndexOf(go.GetComponent<Toggle>());
                OnOptionButton(index);
            }
        }
        /// <summary>
        /// Parameterless overload so a UI button can trigger the same submit as the input action.
        /// </summary>
        public void OnSubmitButton() {
            if (!_justPopUp) {
                GameObject go = GetCurrentSelectedOptionItem();
                int index = optionItems.IndexOf(go.GetComponent<Toggle>());
                OnOptionButton(index);
            }
        }

        /// <summary>
        /// Returns the first toggle with isOn set, or null when none is on.
        /// </summary>
        GameObject GetCurrentSelectedOptionItem()
        {
            for (int i = 0; i < optionItems.Count; i++)
            {
                if (optionItems[i].isOn)
                {
                    return optionItems[i].gameObject;
                }
            }

            return null;
        }

        public void SetInteract(bool enable)
        {
            canvasGroup.blocksRaycasts = enable;
            canvasGroup.interactable = enable;
        }

        /// <summary>
        /// Labels the toggles and activates the menu before OnPopUp fires. Selecting the first
        /// option is deferred past Task.Yield, so it happens after the activation.
        /// </summary>
        public async void PopUp(Vector3 worldPos)
        {
            _justPopUp = true;
            RefreshOptionItems();
            transform.GetComponent<RectTransform>().position = worldPos;
            gameObject.SetActive(true);
            block.SetActive(true);
            OnPopUp?.Invoke();

            await Task.Yield();

            SelectFirstOption();
        }

        /// <summary>
        /// Shows and labels one toggle per option and hides the rest; with 3 options and 5 toggles,
        /// toggles 0–2 are shown and 3–4 are hidden.
        /// </summary>
        public void RefreshOptionItems()
        {
            int optionsCount = options.Count;

            for (int i = 0; i < optionItems.Count; i++)
            {
                if (i < optionsCount)
                {
                    optionItems[i].GetComponentInChildren<Text>().text = options[i].text;
                    optionItems[i].gameObject.SetActive(true);
                }
                else
                {
                    optionItems[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// SelectFirstOption runs before ClearOptions, so closing still invokes the first option's
        /// select callback. The panel is moved to y 10000 as well as being deactivated.
        /// </summary>
        public void Close()
        {
            SelectFirstOption();
            ClearOptions();
            transform.GetComponent<RectTransform>().position = new Vector3(0, 10000, 0);
            gameObject.SetActive(false);
            block.SetActive(false);
            OnClosed?.Invoke();
        }

        /// <summary>
        /// Toggle 0 is checked even when there are no options; the select callback runs only if an
        /// option exists.
        /// </summary>
        public void SelectFirstOption()
        {
            optionItems[0].isOn = true;

            if (options.Count > 0)
            {
                options[0].OnSelectCallBack?.Invoke();
            }
        }

        /// <summary>
        /// A null callback yields a null result, which counts as "stay open". Close runs before
        /// onOptionButton, so its listeners see a menu that is already closed with its options
        /// cleared.
        /// </summary>
        public void OnOptionButton(int index)
        {
            if (options.Count == 0)
            {
                return;
            }

            optionItems[index].isOn = true;
            bool? allowToClosed = options[index].callback?.Invoke();
            if (allowToClosed != null && (bool)allowToClosed)
            {
                Close();
                onOptionButton?.Invoke(index);
            }
        }

        public void AddOption(string text, Func<bool> callback, Action onSelectCallBack = null)
        {
            // Options are kept in insertion order, so an option's index is also the index of its
            // toggle.
            options.Add(new Option { text = text, callback = callback, OnSelectCallBack = onSelectCallBack });
        }

        public void ClearOptions()
        {
            options.Clear();
        }
    }
}
