/*
 * Shows a chapter heading through the UI service. With isTerm set, the text is translated first;
 * otherwise it is shown as written.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;
using Undying.Service;

namespace Undying
{
    public class ShowChapter : Action
    {
        public bool isTerm;
        public string text;
        public override TaskStatus OnUpdate()
        {
            UIService.ShowChapter(isTerm ? LanguageService.GetTranslation(text) : text);
            return TaskStatus.Success;
        }
    }
}
