/*
 * Presents a rest prompt for a bed, predicting hunger, thirst and HP changes before the player
 * commits to sleeping. OnReciveData must run first: it stores the bed and the prediction that
 * every later handler relies on. Submit input, whether from buttons or UISystem events, passes
 * through checks in order: an open upgrade panel blocks it, an open HP-drop panel confirms sleep,
 * an impossible sleep warns and cancels, any HP loss opens the drop panel, and otherwise sleep
 * starts. Cancel input unwinds the same way, closing the drop panel first and hiding the dialog
 * only after that.
 */
using System;
using Undying.Actor;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SF;

namespace Undying
{
    public class Dialog_Rest : MonoBehaviour
    {
        [SerializeField] private Text timeNumberText;
        [SerializeField] private Button sleepBtn;
        [SerializeField] private Button cancelBtn;

        [SerializeField] private ItemAttributeList anlingItemAttributeList;

        [SerializeField] private GameObject HpDangerMark;
        [SerializeField] private GameObject HungerDangerMark;
        [SerializeField] private GameObject ThirstyDangerMark;

        [SerializeField] private Sprite anlingHead;
        [SerializeField] private Sprite codyHead;
        
        [SerializeField] private Text text_hunger;
        [SerializeField] private Text text_thirst;

        [SerializeField] private GameObject hpDropPanel;
        [SerializeField] private GameObject root_anling;
        [SerializeField] private Text text_anlingDrop;

        [SerializeField] private GameObject root_cody;
        [SerializeField] private Text text_codyDrop;

        [SerializeField] private Button btn_dropConfirm;
        [SerializeField] private Button btn_dropCancel;


        [SerializeField] private Button btn_upgrade;
        private bool _upgradeOn = false;

        /// <summary>
        /// The drop panel's active state is the only record of the confirmation step, and both
        /// OnSubmit and OnCancel branch on it.
        /// </summary>
        private bool IsCheckDropHp => hpDropPanel.gameObject.activeSelf;

        private BedBehaviour _bed;
        /// <summary>
        /// Captured once in OnReciveData; OnSubmit reads it without recomputing, so it reflects the
        /// bed's sleep time at the moment the dialog opened.
        /// </summary>
        private SleepAttributeInfo _currentInfo;

        void Awake()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);

            btn_upgrade.onClick.AddListener(OnUpgradeBtn);
            btn_dropCancel.onClick.AddListener(CloseHpDropPanel);
            sleepBtn.onClick.AddListener(OnSubmit);

            // Confirming on the drop panel goes through OnSubmit, which sees the panel open and
            // goes straight to OnConfirmSleep.
            btn_dropConfirm.onClick.AddListener(OnSubmit);
            cancelBtn.onClick.AddListener(() =>
            {
                _bed.isSleeping = false;
                GameUI.Instance.Dialog.Hide(nameof(Dialog_Rest));
            });

        }

        void OnEnable()
        {
            // Subscribed only while enabled; OnDisable removes the same three handlers so a hidden
            // dialog stops reacting to global input.
            UISystem.SubmitEvent += OnSubmit;
            UISystem.CancelEvent += OnCancel;
            UISystem.UpgradeEvent += OnUpgradeBtn;
        }
        void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.CancelEvent -= OnCancel;
            UISystem.UpgradeEvent -= OnUpgradeBtn;
        }

        private void OnSubmit()
        {
            // While the upgrade panel is shown, submit input is ignored so it cannot start sleep
            // behind that panel.
            if (IsUpgrading)
                return;

            if (IsCheckDropHp)
            {
                OnConfirmSleep();
                return;
            }

            var info = this._currentInfo;
            if (info.canSleep == false)
            {
                UIService.ShowHudTip(Language.GetTheTranslation("Warning/SleepToDie"));
                OnCancel();
                return;
            }

            var anlingCheck = info.anlingHpDeltaValue;
            var codyCheck = info.codyHpDeltaValue;

            // A loss for either character needs explicit confirmation; e.g. anling -5 and cody 0
            // opens the panel with only anling's row visible.
            if (anlingCheck < 0 || codyCheck < 0)
            {
                OpenHpDropPanel(anlingCheck, codyCheck);
                return;
            }

            OnConfirmSleep();
        }

        private void OnNavigate(Vector2 value)
        {
        }
        private void OnCancel()
        {
            if (IsUpgrading)
                return;

            if (IsCheckDropHp)
            {
                CloseHpDropPanel();
                return;
            }
            // The cancel button's listener also clears this flag and then hides the dialog.
            _bed.isSleeping = false;
            cancelBtn.onClick.Invoke();
        }


        private void OnUpgradeBtn()
        {
            OpenUpgradePanel();
        }

        void OnReciveData(object[] args)
        {
            // args[0] must be a BedBehaviour, because _bed is dereferenced on the following lines.
            _bed = args[0] as BedBehaviour;

            // Reset so a reopened dialog starts at the first step rather than on the confirmation
            // panel.
            hpDropPanel.gameObject.SetActive(false);

            // The upgrade button is hidden at max level, and OpenUpgradePanel rejects the request
            // when it is hidden.
            btn_upgrade.gameObject.SetActive(!_bed.IsMaxLevel);

            EventSystem.current.SetSelectedGameObject(null);

            var info = global::SleepService.PredictAttributeChangeInfo(_bed.CalculateSleepTimeInMinutes());
            this._currentInfo = info;
            this.text_hunger.text = $"{_currentInfo.hungerDeltaValue}";
            this.text_thirst.text = $"{_currentInfo.thirstyDeltaValue}";
        }

        private void OnConfirmSleep()
        {
            GameUI.Instance.Dialog.Hide("Dialog_Rest");


            var totalSeconds = TimeService.GetGameTotalSeconds();
            // Game-second window between (28*24+8)*3600 = 2,448,000 and (29*24+8)*3600 =
            // 2,534,400; strict comparisons exclude both edges.
            if (totalSeconds > (28 * 24 + 8) * 3600 && totalSeconds < (29 * 24 + 8) * 3600)
            {
                AchievementService.TriggerAchievement("Ach_Story_30Days");
            }

            // The dialog is hidden before the bed advances time.
            _bed.SleepToAwakeTime();
        }



        private void OpenHpDropPanel(float anlingDelta, float codyDelta)
        {
            hpDropPanel.gameObject.SetActive(true);
            // A row is hidden only when the delta is exactly zero.
            root_anling.gameObject.SetActive(anlingDelta != 0);

            // The cast truncates toward zero, so -3.7 shows "-3" and -0.5 shows "0" while its row
            // stays visible; positive values get an explicit plus sign.
            var anling = (int)anlingDelta;
            var anlingText = 
                anling > 0 ?
                string.Format($"+{anling}")
                : anling.ToString();

            text_anlingDrop.text = anlingText;

            root_cody.gameObject.SetActive(codyDelta != 0);

            var cody = (int)codyDelta;
            var codyText = 
                cody > 0 ?
                string.Format($"+{cody}")
                : cody.ToString();

            text_codyDrop.text = codyText;
        }
        private void CloseHpDropPanel()
        {
            hpDropPanel.gameObject.SetActive(false);
        }

        private bool IsUpgrading => GameUI.Instance.Dialog.IsShow(nameof(Dialog_UpgradePanel));


        private void OpenUpgradePanel()
        {
            if (IsUpgrading)
                return;

            if (btn_upgrade.gameObject.activeSelf == false)
                return;
            if (_bed.IsMaxLevel)
                return;

            // Only action1 does anything, cancelling this rest dialog through OnCancel; action2
            // and action3 are empty.
            var action1 = new Action(() =>
            {
                OnCancel();
            });
            var action2 = new Action(() =>
            {
            });
            var action3 = new Action(() =>
            {

            });

            var curbed = _bed;

            // Item2 of the returned tuple becomes the panel title and Item3 its subtitle.
            var text = _bed.GetUpgradeInfoText();
            var upgradepack = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.Bed,
                _disable = false,
                _title = text.Item2,
                _subTitle = text.Item3,
                _list = _bed.GetUpgradeConsumeMats(),
                _costTime = 10f,
                _costPwr = 0f
            };

            GameUI.Instance.Dialog.Show(nameof(Dialog_UpgradePanel))
                .SendData(PlatformUpgradeType.UpgradeFacility, curbed, "UI/Upgrade/BedOption", action1, action2, action3, upgradepack);
        }
    }

}
