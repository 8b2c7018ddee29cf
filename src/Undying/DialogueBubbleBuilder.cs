/*
 * Fluent builder that collects a localisation term, target transform, lifetime, offset and
 * callback. Build translates the term through LanguageService and asks DialogueBubbleService to
 * pop up the bubble. Each setter returns the same instance so calls can chain, and Reset restores
 * the defaults: a 3 second lifetime, zero offset, and no target or callback.
 */
using System;
using Undying.Dialogue;
using UnityEngine;

namespace Undying
{
    public class DialogueBubbleBuilder
    {
        private string _term;
        private Transform _target;
        private float _lifeTime;
        private Vector3 _offset;
        private Action _callback;

        /// <summary>
        /// Must run before each new chain because DialogueService hands out one shared instance;
        /// without it, values from the previous bubble carry over.
        /// </summary>
        public void Reset()
        {
            _term = string.Empty;
            _target = null;
            _lifeTime = 3.0f;
            _offset = Vector3.zero;
            _callback = null;
        }

        public DialogueBubbleBuilder SetTerm(string term)
        {
            _term = term;
            return this;
        }

        public DialogueBubbleBuilder SetTarget(Transform target)
        {
            _target = target;
            return this;
        }

        public DialogueBubbleBuilder SetLifeTime(float lifeTime)
        {
            _lifeTime = lifeTime;
            return this;
        }

        public DialogueBubbleBuilder SetOffset(Vector3 offset)
        {
            _offset = offset;
            return this;
        }

        public DialogueBubbleBuilder SetCallback(Action callback)
        {
            _callback = callback;
            return this;
        }

        /// <summary>
        /// Build does not reset any fields, so calling it again shows another bubble with the same
        /// settings.
        /// </summary>
        public DialogBubble Build()
        {
            string content = GetContentTranslation(_term);
            return DialogueBubbleService.PopUpDialogueBubble(content, _target, _lifeTime, _offset, _callback);
        }
        
        private string GetContentTranslation(string input)
        {
            return LanguageService.GetTranslation(input);
        }
    }
}
