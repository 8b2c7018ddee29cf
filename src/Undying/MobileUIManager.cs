/*
 * Holds the inspector references for the mobile-only HUD. These are the action menu, the call
 * button and its text, the help button, the joystick, the tutorial markers, the call button
 * sprites and the text keys. Awake publishes the component as the static Instance, which other
 * code reaches it through.
 */
using Undying;
using UnityEngine;
using UnityEngine.UI;
using Undying.Interaction;

namespace Undying
{
    /// <summary>
    /// 手机操作UI，含动作菜单、移动轮盘
    /// </summary>
    public class MobileUIManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no check for an earlier instance, so if two managers exist the later
        /// Awake wins. Readers get null until some Awake has run.
        /// </summary>
        public static MobileUIManager Instance { get; private set; }

        [Header("引用")]
        public Transform actionMenu;

        public Transform mobileHUD;
        public Button btnCall;
        public Text txtCall;
        private Image imgCallBtn;
        public Transform btnCodyHelp;

        [SerializeField]
        OnScreenJoystickEx m_JoystickEx;

        private Transform btnHand;
        private Transform btnFight;
        private OnScreenJoystickEx btnFightJoystick;
        private Image btnTargetImg;

        private bool m_showUI = true;

        /// <summary>
        /// The getter and setter only read and write m_showUI, which starts as true.
        /// </summary>
        public bool ShowUI
        {
            get
            {
                return m_showUI;
            }
            set
            {
                m_showUI = value;
            }
        }

        [Header("教学")]
        [SerializeField] private Transform tutorialNewWeapon;
        [SerializeField] private Transform tutorialUseWeapon;
        private Text m_txtTutorialUseWeapon;

        /// <summary>
        /// Three inspector sprites for the call button, named hudCodyHelp, hudHelpCody and
        /// hudHelpCodyPush.
        /// </summary>
        [Header("资源")]
        [SerializeField] private Sprite hudCodyHelp;

        [Header("资源")]
        [SerializeField] private Sprite hudHelpCody;

        [Header("资源")]
        [SerializeField] private Sprite hudHelpCodyPush;

        /// <summary>
        /// Inspector keys for the call button text; their names mirror the three sprites above.
        /// </summary>
        [Header("Call按钮文本Key")]
        [SerializeField] private string key_CodyHelp;
        [SerializeField] private string key_HelpCody;
        [SerializeField] private string key_HelpCody_PushEnemy;

        private IInteractOptionProvider m_codyHelpInteract;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
        }

        private void Start()
        {
        }

        public void ShowMobileHUD(object[] args)
        {
        }
        public void HideMobileHUD(object[] args)
        {
        }
        public void RestMobileMenuButton()
        {
        }

        public void ShowCodyHelpButton(IInteractOptionProvider interact)
        {
        }

        public void OnCodyHelp()
        {
        }

        public void ShowHandButton(bool isShown)
        {
        }
        public void OnHandButtonHolding()
        {
        }
        public void OnHandButtonHoldingEnd()
        {
        }

        private void OnWeaponEquip(object[] args)
        {
        }

        private void OnWeaponUnEquip(object[] args)
        {
        }

        private void ShowFightButton( bool isShown)
        {
        }

        public void OnFightButtonDown()
        {

        }
        public void OnFightButtonUp()
        {
        }


        public void ShowHUDCall(object[] args)
        {
        }

        public void HideHUDCall(object[] args)
        {
        }

        public void ShowTutorialNewWeapon(bool show)
        {
        }

        public void ShowTutorialUseWeapon(bool show)
        {
        }
    }
}
