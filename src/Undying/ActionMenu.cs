/*
 * Holds a title text and three text/HoldingButton pairs for a three-option action menu, and
 * publishes the last awakened component through a static Instance. When OnInteractEnd runs, it
 * clears the pressed button on MobileInteractButtonAdapter and then hides the menu. OnDestroy
 * removes that handler from the "CommandEnd" event.
 */
using System.Collections.Generic;
using MiniUI;
using UnityEngine;
using Undying.Interaction;
using UnityEngine.UI;
using SF;
using Undying.Service;

namespace Undying
{
    public class ActionMenu : MonoBehaviour
    {
        [SerializeField]
        private Text txtName;
        [SerializeField]
        private Text txtAction1;
        [SerializeField]
        private Text txtAction2;
        [SerializeField]
        private Text txtAction3;
        [SerializeField]
        private HoldingButton btnAction1;
        [SerializeField]
        private HoldingButton btnAction2;
        [SerializeField]
        private HoldingButton btnAction3;

        /// <summary>
        /// There is one provider field for each button slot, matching the three text and button
        /// pairs above.
        /// </summary>
        private IInteractOptionProvider _lastInteractOption1;
        private IInteractOptionProvider _lastInteractOption2;
        private IInteractOptionProvider _lastInteractOption3;
        
        /// <summary>
        /// Awake assigns this, so if several ActionMenu components exist, the one that awoke last
        /// wins.
        /// </summary>
        public static ActionMenu Instance { get; private set; }
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
        }

        void OnDestroy()
        {
            // Unregistering here keeps the event service from calling OnInteractEnd on a destroyed
            // component.
            EventService.UnRegister("CommandEnd", OnInteractEnd);
        }

        void OnInteractEnd(object[] args)
        {
            // The mobile pressed state is reset with null before the menu is hidden, so both
            // happen together whenever a command ends.
            MobileInteractButtonAdapter.Instance.SetButtonPressed(null);
            HideActionMenu();
        }
        
        /// <summary>
        /// 显示操作菜单（三个按钮）
        /// </summary>
        public void ShowActionMenu(string title, IInteractOptionProvider first,
            IInteractOptionProvider second, IInteractOptionProvider third)
        {
        }

        /// <summary>
        /// The list is created once per component and kept for its whole lifetime.
        /// </summary>
        private List<IInteractOptionProvider> _filteredOptionList = new();
        
        private void SetMenuItem(IInteractOptionProvider option, Text txtAction, HoldingButton btnAction)
        {
        }
        
        /// <summary>
        /// 隐藏操作菜单
        /// </summary>
        public void HideActionMenu()
        {
        }
    }
}
