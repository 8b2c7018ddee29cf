/*
 * Static shortcuts to DialogueBubbleSystem.Instance that fill in a default lifetime and add
 * baseOffset to the caller's offset before showing a bubble.
 */
using System;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying.Dialogue
{
    public static class DialogueBubbleService
    {
        /// <summary>
        /// Added to every offset passed in here, e.g. a worldOffset of (0, 0.5, 0) places the
        /// bubble at (0, 2, 0) relative to the target.
        /// </summary>
        public static readonly Vector3 baseOffset = new Vector3(0, 1.5f, 0);

        public static DialogBubble PopUpDefaultDialogueBubble(string content, Transform target,
            MemberType memberType = MemberType.Player,
            float lifeTime = -1f, Vector3 worldOffset = new Vector3(),
            bool autoTranslate = true, Action callback = null)
        {
            // Content is treated as a translation term unless autoTranslate is false.
            content = autoTranslate ? Language.GetTheTranslation(content) : content;

            var thisLifeTime = lifeTime;
            // Only negative values take the default here, so a lifetime of exactly 0 is passed
            // through unchanged, unlike in PopUpDialogueBubble below.
            if (thisLifeTime < 0f)
            {
                thisLifeTime = DialogueService.GetDefaultBubbleLifeTime;
            }

            return DialogueBubbleSystem.Instance.PopUpDialogueBubble(content, target, worldOffset + baseOffset,
                callback,
                thisLifeTime);
        }
        
        public static DialogueBubbleSystem.DialogBubbleBuilder GetBubbleBuilder()
        {
            return DialogueBubbleSystem.Instance.GetBubbleBuilder();
        }

        public static void DropAllBubble()
        {
            DialogueBubbleSystem.Instance.DropAllBubble();
        }

        public static DialogBubble PopUpDialogueBubble(string content, Transform target, float lifeTime = -1f,
            Vector3 worldOffset = new Vector3(),
            Action callback = null)
        {
            var thisLifeTime = lifeTime;
            // Zero and negative lifetimes both fall back to the default.
            if (thisLifeTime <= 0f)
            {
                thisLifeTime = DialogueService.GetDefaultBubbleLifeTime;
            }

            return DialogueBubbleSystem.Instance.PopUpDialogueBubble(content, target, worldOffset + baseOffset,
                callback,
                thisLifeTime);
        }
    }
}
