/*
 * Shows what upgrading a craft platform costs. When a platform arrives, it shows the translated
 * name of the upgrade target and the platform's description, and lists up to four consumed items
 * with have/need counts. Both action buttons are enabled only when no item needs more than is
 * held. While enabled, the dialog maps submit, second submit and cancel input onto its buttons,
 * and the close button's icon follows the current input device.
 */
using System.Collections.Generic;
using SF;
using Undying.Actor;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace Undying
{
    public class Dialog_PlatformUpgrade : MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] private Text nameText;
        [SerializeField] private Text desText;
        [SerializeField] private Transform itemRoot;
        [SerializeField] private List<ConsumeItem> items;

        [SerializeField] private Button anlingDoBtn;
        [SerializeField] private Button codyDoBtn;
        [SerializeField] private Button closeBtn;

        [SerializeField] private CraftPlatformDatabase craftPlatformDatabase;

        private CraftPlatformBehaviour craftPlatform;
        void Awake()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);
        }

        /// <summary>
        /// Sets the icon for the device already active before listening for changes; OnDestroy
        /// removes the listener.
        /// </summary>
        private void Start()
        {
            OnInitInputDeviceListen();
        }

        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        private void OnEnable()
        {
            // These subscriptions last only while the dialog is enabled, so hidden dialogs do not
            // react to input.
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnSubmit2;
            UISystem.CancelEvent += OnCancel;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnSubmit2;
            UISystem.CancelEvent -= OnCancel;
        }

        private void OnSubmit()
        {
            // Submit input clicks a button only when it is interactable; cancel always clicks
            // close.
            if (anlingDoBtn.interactable) anlingDoBtn.onClick.Invoke();
        }
        private void OnSubmit2()
        {
            if (codyDoBtn.interactable) codyDoBtn.onClick.Invoke();
        }
        private void OnCancel()
        {
            closeBtn.onClick.Invoke();
        }


        private void OnReciveData(object[] args)
        {
            craftPlatform = args[0] as CraftPlatformBehaviour;
            OnShow(craftPlatform.GetUpgradeConsumeMats());
        }

        private void OnShow(ConsumeItemData[] consume)
        {

            // The title translates the upgrade target's id, while the description key is the
            // current platform id plus "_des".
            var data = craftPlatformDatabase.GetData(craftPlatform.CraftPlatformId);
            var upgradeID = data._Upgradeplatformid;
            nameText.text = Language.GetTheTranslation(upgradeID);
            desText.text = Language.GetTheTranslation(craftPlatform.CraftPlatformId + "_des");

            // When consume is null, the texts are set but the item slots and button states keep
            // their previous values.
            if (consume == null) return;

            ShowItems(consume);
            bool canUpgrade = true;
            foreach (var con in consume)
            {
                // Any item short of its need disables both buttons; an equal count, such as 3/3,
                // is enough.
                if (con.consumeCount > con.totalCount)
                {
                    canUpgrade = false;
                    break;
                }
            }
            anlingDoBtn.interactable = canUpgrade;
            codyDoBtn.interactable = canUpgrade;

        }

        private void ShowItems(ConsumeItemData[] consumeMats)
        {
            // Four slots are always processed, so items needs at least four entries. Consumed
            // items beyond the fourth are not shown.
            for (int i = 0; i < 4; i++)
            {
                if (i < consumeMats.Length)
                {
                    items[i].gameObject.SetActive(true);
                    items[i].SetIcon(ItemService.GetItemIcon(consumeMats[i].itemId));
                    items[i].SetName(ItemService.GetItemName(consumeMats[i].itemId));
                    if (consumeMats[i].totalCount < consumeMats[i].consumeCount)
                    {
                        items[i].SetCountText($"<color=red>{consumeMats[i].totalCount}/{consumeMats[i].consumeCount}</color>");
                    }
                    else
                    {
                        items[i].SetCountText($"<color=white>{consumeMats[i].totalCount}/{consumeMats[i].consumeCount}</color>");
                    }
                }
                else
                {
                    items[i].gameObject.SetActive(false);
                }
            }
        }

        private void OnAnlingDo()
        {
            GameUI.Instance.Dialog.Hide("Dialog_PlatformUpgrade");
        }

        private void OnCodyDo()
        {
            GameUI.Instance.Dialog.Hide("Dialog_PlatformUpgrade");
        }

        /// <summary>
        /// The device argument is not read; the close button always gets the current Cancel sprite
        /// from PlatformInputService.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            if (closeBtn != null)
                closeBtn.targetGraphic.GetComponent<Image>().sprite =
                    PlatformInputService.GetButtonSprite(ButtonDefine.Cancel);
        }
    }
}
