/*
 * Controls a global blur flag on the blur render feature. Each frame it blurs when a dialog is
 * showing, unless that dialog is the Yarn conversation or ForceNoBlur is set. It writes the flag
 * only when the wanted state differs from the current one. Load and unload both switch the blur
 * off, so no blur survives a system reload.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using Undying.GameSystem;
using Undying.GraphicEffect.Blur;

namespace Undying.Systems
{
    [CreateAssetMenu( menuName = "Undying/Systems/BlurSystem")]
    public class BlurSystem : GameSystemBase
    {
        public static BlurSystem Instance;
        #region GameInputSystemBase
        
        protected override void OnLoad() {
            Instance = this;
            ExitBlur();
        }
        
        protected override void OnUnload() {
            ExitBlur();
        }

        #endregion

        protected override void OnUpdate()
        {
            bool hasBlur = CheckHasBlur();

            // 若弹出界面为剧情对话，不触发blur
            bool shouldBlur = false;

            // Every link in the chain is null-checked first, so the screen stays clear when there
            // is no UI or dialog manager.
            if (GameUI.Instance != null && GameUI.Instance.Dialog != null 
                                         && GameUI.Instance.Dialog.ShowingDialogCount > 0 
                                         && !GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"))
            {
                shouldBlur = true;
            }

            // ForceNoBlur overrides the dialog check and also removes a blur that is already on,
            // on the next update.
            if (ForceNoBlur)
            {
                shouldBlur = false;
            }


            // The flag is only written when it has to change, so nothing is written on frames
            // where the state is already right.
            if (!hasBlur && shouldBlur)
            {
                EnterBlur();
            }
            else if(hasBlur && !shouldBlur)
            {
                ExitBlur();
            }
        }

        public bool ForceNoBlur = false;

        private static bool CheckHasBlur()
        {
            return BlurRenderFeature.BlurEnable;
        }

        private static void EnterBlur()
        {
            BlurRenderFeature.BlurEnable = true;
        }
        
        private static void ExitBlur()
        {
            BlurRenderFeature.BlurEnable = false;
        }
    }
}
