/*
 * Shows a translated cut-scene subtitle with the serialized fade time, size and black flag, or
 * hides it using that fade time. An empty text with showing enabled does nothing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Undying/UI")]
    public class ShowSubtitleCutScene : Action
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
                    HUD_SubtitleCutScene.Instance.Show(Language.GetTheTranslation(_subtitle), fadeTime, size, isBlack);
                }
            }
            else
            {
                HUD_SubtitleCutScene.Instance.Hide(fadeTime);
            }
            // Success is set before OnStart returns, so any fade keeps going after the task has
            // already finished.
            result = TaskStatus.Success;
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }
    }
}
