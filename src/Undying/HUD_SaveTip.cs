/*
 * Shows the autosave tip. Each frame it polls a static flag on SaveService. When the flag is set,
 * it fills in the localized text, plays the tip animation once and clears the flag, so the next
 * save request can trigger it again.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class HUD_SaveTip : HUDBase
    {
        [Header("引用")]
        [SerializeField] private GameObject autoSaveTip;
        [SerializeField] private Text autoSaveText;
        //特效
        private Animator animator;

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (SaveService.isNeedToPlayAutoSaveAnim)
            {
                autoSaveText.text = LanguageService.GetTranslation(("UI/Tip/Autosaving"));
                animator?.Play("AutoSaveTipAnimation");
                SaveService.isNeedToPlayAutoSaveAnim = false;
            }
        }
    }
}
