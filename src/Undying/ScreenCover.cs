/*
 * Fades a screen cover in to a chosen colour, or out, over a set time. The task keeps running
 * until the cover reports through its callback that the fade has finished.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

using UnityEngine.Events;

namespace Undying
{
    [TaskCategory("Undying/UI")]
    public class ScreenCover : Action
    {
        [SerializeField]
        private float fadeTime = 0.5f;
        [SerializeField]
        private bool CoverScreen;
        [SerializeField]
        private Color targetColor;
        /// <summary>
        /// Set to Running at each start and to Success only by the fade callback; OnUpdate just
        /// reports it.
        /// </summary>
        TaskStatus result;
        public override void OnStart()
        {
            result = TaskStatus.Running;
            if (CoverScreen)
            {
                HUD_ScreenCover.Instance.Show(targetColor, fadeTime, CallBack_FadeEnd);
            }
            else
            {
                HUD_ScreenCover.Instance.Hide(fadeTime, CallBack_FadeEnd);
            }

        }

        public void CallBack_FadeEnd()
        {
            result = TaskStatus.Success;
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }


    }
}
