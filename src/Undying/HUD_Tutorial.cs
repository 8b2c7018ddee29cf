/*
 * Shows one tutorial hint out of a set of HUD_TutorialComponent children, each tagged with a
 * TutorialType. Show ignores a repeat of the current type. Otherwise it activates every component
 * whose tag matches the new type, deactivates the rest and turns on the root. Close resets the
 * current type to None and hides the root, so the next Show of any type is applied again. The
 * static Instance is cleared at subsystem registration, so it does not carry over between play
 * sessions when domain reload is skipped.
 */
using SF;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class HUD_Tutorial : HUDBase
    {

        public static HUD_Tutorial Instance;

        public enum TutorialType
        {
            None,
            EquipWeapon,
            EquipWeaponEnd,
            ReadyAtk,
            RailCartLeft,
            RailCartRight,
            RailCartNull,
            SwitchTarget,
            Movement,
            CheckBag,
            CodyAtk,
            HoldOpenStorage
        }







        public TutorialType _currentType = TutorialType.None;
        [SerializeField]
        private HUD_TutorialComponent[] _tutorials;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            Instance = null;
        }

        [Header("主提示语句")]
        [SerializeField]
        private Transform _root;
        /// <summary>
        /// This reports the root's own active flag, not whether it is visible through its parents.
        /// </summary>
        public bool IsShow
        {
            get { return _root.gameObject.activeSelf; }
        }


        private void Awake()
        {
            Instance = this;
        }

        public void Show(TutorialType type)
        {
            // Repeated requests for the same type return early, so calling Show every frame does
            // not re-toggle the hints.
            if (_currentType == type)
            {
                return;
            }
            
            GetTutorialSets(type);
            if (!_root.gameObject.activeSelf)
            {
                _root.gameObject.SetActive(true);
            }
        }

        public void Close()
        {
            _currentType = TutorialType.None;
            if (_root != null && _root.gameObject.activeSelf)
            {
                _root.gameObject.SetActive(false);
            }
        }



        private void GetTutorialSets(TutorialType set)
        {
            _currentType = set;
            for (int i = 0; i < _tutorials.Length; i++)
            {
                HUD_TutorialComponent tut = _tutorials[i];
                // Several components can share one type, and all of them are activated together.
                bool isActive = tut._tutorialType == set;
                if (tut.gameObject.activeSelf != isActive)
                {
                    tut.gameObject.SetActive(isActive);
                }
            }

            // Selecting None goes through Close, which hides the root and resets the current type.
            if (set == TutorialType.None)
            {
                Close();
            }
        }
    }
}
