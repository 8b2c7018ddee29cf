/*
 * Shows or hides the HUD subtitle and finishes within its first tick. When showing, the serialized
 * text is translated and built with its fade time, size and black flag through the UI service's
 * builder. An empty text shows nothing. When not showing, the subtitle is hidden.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/UI")]
    public class ShowSubtitle : Action
    {
        [SerializeField]
        private bool showSubtitle;
        [SerializeField]
        private bool isBlack;
        [SerializeField]
        private string _subtitle;
        [SerializeField]
        private int size = 56;
        [SerializeField]
        private float fadeTime;

        TaskStatus result;
        public override void OnStart()
        {
            result = TaskStatus.Running;
            if (showSubtitle)
            {

                if (!System.String.IsNullOrEmpty(_subtitle))
                {
                    UIService.GetSubtitleBuilder()
                    .WithContent(Language.GetTheTranslation(_subtitle))
                    .WithFadeTime(fadeTime)
                    .WithSize(size)
                    .WithIsBlack(isBlack)
                    .Build();
                }
            }
            else
            {
                HUD_Subtitle.Instance.Hide();
            }
            // Success is set before OnStart returns, so OnUpdate reports Success on the first tick
            // without waiting for any fade.
            result = TaskStatus.Success;
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }
    }
}
