/*
 * A confirmation panel for learning a skill. ShowConfirm fills in the prompt, stores the skill id,
 * shows the panel, disables UI move input and subscribes LearnSkill and ClosePanel to the UISystem
 * submit and cancel events. Start wires the buttons to the same two methods. ClosePanel reverses
 * each of these steps and then runs the caller's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Undying.GameCharacter;
using Undying.UI;
using Undying.World;

namespace Undying
{
    public class SkillLearnConfirmPanel : MonoBehaviour
    {
        public Text confirmText;
        public ButtonController confirm;
        public ButtonController cancel;

        private string skillId;
        private UnityAction closedCallback;

        private void Start()
        {
            confirm.AddListener(LearnSkill);
            cancel.AddListener(ClosePanel);
        }

        public void ShowConfirm(SkillHandler skill , UnityAction callback)
        {
            confirmText.text = string.Format(LanguageService.GetTranslation("UI/Skill/LearnWithPt_Confirm"), skill.SkillName);
            skillId = skill.SkillId;
            gameObject.SetActive(true);

            PublicButtonController.Instance().ClearPublicButtons();
            if (UnityEngine.EventSystems.EventSystem.current != null)
                UnityEngine.EventSystems.EventSystem.current.transform.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().move.action.Disable();

            // ClosePanel is the only place these handlers are removed, so each ShowConfirm needs a
            // matching close.
            UISystem.SubmitEvent += LearnSkill;
            UISystem.CancelEvent += ClosePanel;
            closedCallback = callback;
        }

        public void LearnSkill()
        {
            CodyService.LearnSkill(skillId);

            // One skill point is counted as used for each learn, after CodyService has been asked
            // to learn the skill.
            GameWorldBase.Instance.usedSkillPt += 1;
            ClosePanel();
        }

        private void ClosePanel()
        {
            gameObject.SetActive(false);
            UISystem.SubmitEvent -= LearnSkill;
            UISystem.CancelEvent -= ClosePanel;

            if (UnityEngine.EventSystems.EventSystem.current != null)
                UnityEngine.EventSystems.EventSystem.current.transform.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().move.action.Enable();

            closedCallback?.Invoke();
        }

    }
}
