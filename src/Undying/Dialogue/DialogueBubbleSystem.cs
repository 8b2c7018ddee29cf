/*
 * Shows speech bubbles taken from a pool on the HUD, checks them each frame and returns them to
 * the pool when they expire or are dropped. Three collections share the state: runningBubbles
 * holds live bubbles, willBeClearedBubbles queues bubbles for release in the next OnUpdate, and
 * dic_bubble maps a target Transform to its current bubble. Through dic_bubble,
 * PopUpDialogueBubble keeps at most one bubble per target. Dropping a bubble only queues it; its
 * callback and its pool return happen in OnUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Dialogue
{
    [CreateAssetMenu(menuName = "Undying/Systems/DialogueBubbleSystem")]
    public class DialogueBubbleSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad; the static helpers and the builder's Build reach the system through it.
        /// </summary>
        public static DialogueBubbleSystem Instance;

        protected override void OnLoad()
        {
            Instance = this;
            
            runningBubbles.Clear();
            willBeClearedBubbles.Clear();
            dic_bubble.Clear();
        }
        
        protected override void OnUnload()
        {
            // Without a HUD pool, nothing is returned and the collections are left as they are.
            var pool = GetBubblePool();
            if (pool == null)
                return;

            foreach (var dialogBubble in runningBubbles)
            {
                pool.ReturnToPool(dialogBubble.gameObject, DialogBubblePoolName);
            }

            runningBubbles.Clear();
            willBeClearedBubbles.Clear();
            dic_bubble.Clear();
        }

        protected override void OnUpdate()
        {
            foreach (var runningBubble in runningBubbles)
            {
                // Only bubbles with a negative LifeTime are collected. They are gathered first so
                // that runningBubbles is not modified while it is being enumerated.
                if (runningBubble.LifeTime < 0)
                {
                    willBeClearedBubbles.Add(runningBubble);
                }
            }

            foreach (var dialogBubble in willBeClearedBubbles)
            {
                if (dialogBubble == null)
                    continue;

                try
                {
                    // The callback runs before release. If it throws, the exception is logged and
                    // this bubble is skipped: it is not removed from dic_bubble or runningBubbles
                    // and not returned to the pool.
                    dialogBubble.DoAction();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
                
                //非法的Transform会忽略掉
                if (dic_bubble.ContainsValue(dialogBubble))
                {
                    // The entry is found by value but removed by the bubble's current target key.
                    dic_bubble.Remove(dialogBubble.GetTarget());
                }

                GetBubblePool().ReturnToPool(dialogBubble.gameObject, DialogBubblePoolName);
                runningBubbles.Remove(dialogBubble);
            }

            willBeClearedBubbles.Clear();
        }
        
        public DialogBubble PopUpDialogueBubble(string content, Transform target, Vector3 worldOffset, Action callback, float time)
        {
            // Same content on the same target returns null and leaves the existing bubble as is.
            // Different content removes the old mapping and queues the old bubble for release
            // before the new one is shown.
            if (target != null && dic_bubble.TryGetValue(target, out var bubble))
            {
                if(bubble.GetContent() == content)
                    return null;
                dic_bubble.Remove(target);
                
                DropBubble(bubble);
            }

            var dialogBubble = Show(content, target, worldOffset, callback, time);

            // Show returns null when no pool exists, and then nothing is mapped.
            if (!dialogBubble)
                return null;

            // Bubbles without a target are shown and tracked in runningBubbles but never mapped,
            // so they are never replaced per target.
            if (target != null)
            {
                dic_bubble.Add(target, dialogBubble);
            }

            return dialogBubble;
        }

        public void DropBubble(DialogBubble bubble)
        {
            // Does not touch dic_bubble; OnUpdate removes the mapping if the bubble is still a
            // value there.
            runningBubbles.Remove(bubble);
            willBeClearedBubbles.Add(bubble);
        }

        public void ForceRemoveBubble(DialogBubble bubble)
        {
            if (dic_bubble.ContainsValue(bubble))
            {
                dic_bubble.Remove(bubble.GetTarget());
            }

            runningBubbles.Remove(bubble);
            willBeClearedBubbles.Add(bubble);
        }

        public void DropAllBubble()
        {
            // Walks backwards so that RemoveAt never shifts an entry that has not been visited
            // yet.
            for (var i = runningBubbles.Count - 1; i >= 0; i--)
            {
                var bubble = runningBubbles[i];
                willBeClearedBubbles.Add(bubble);
                runningBubbles.RemoveAt(i);
            }
        }

        public DialogBubbleBuilder GetBubbleBuilder()
        {
            DialogBubbleBuilder builder = new DialogBubbleBuilder();
            // The builder's fields stay at their defaults (null target and content, zero lifetime,
            // zero offset) unless Rest or the With methods set them.
            builder.Init(GetBubblePool());

            return builder;
        }

        private List<DialogBubble> runningBubbles = new List<DialogBubble>();
        private List<DialogBubble> willBeClearedBubbles = new List<DialogBubble>();
        private Dictionary<Transform, DialogBubble> dic_bubble = new Dictionary<Transform, DialogBubble>();

        private static readonly string DialogBubblePoolName = "DialogBubble";

        private DialogBubble Show(string content, Transform target, Vector3 worldOffset, Action callback, float lifetime)
        {
            GameObjectPooler bubblePooler = GetBubblePool();

            if (!bubblePooler)
                return null;

            GameObject bubble = bubblePooler.GetPooledObject(DialogBubblePoolName);
            DialogBubble dialogBubble = bubble.GetComponent<DialogBubble>();
            dialogBubble.SetTrackTarget(target);
            dialogBubble.SetWorldOffset(worldOffset);
            dialogBubble.SetContent(content);
            dialogBubble.SetLifeTime(lifetime);
            dialogBubble.SetAction(callback);
            
            bubble.SetActive(true);
            dialogBubble.Show();
            runningBubbles.Add(dialogBubble);
            // Parented, after activation, to the HUD object whose GameObjectPooler supplies the
            // bubbles.
            bubble.transform.SetParent(Hud_DialogueBubble.Instance.transform);
            return dialogBubble;
        }

        private GameObjectPooler GetBubblePool()
        {
            // Returns null while GameUI.Instance is null.
            if (GameUI.Instance == null) return null;
            return Hud_DialogueBubble.Instance.GetComponent<GameObjectPooler>();
        }

        /// <summary>
        /// Fluent builder for bubbles. Because it is a struct, each With method changes the copy it
        /// is called on and returns a copy, so calls must be chained or their results kept.
        /// </summary>
        public struct DialogBubbleBuilder
        {
            private GameObjectPooler bubblePooler;

            public Transform _target;
            private string _content;
            private float _lifeTime;
            private Vector3 _offset;
            
            public void Init(GameObjectPooler bubblePooler)
            {
                this.bubblePooler = bubblePooler;
            }

            public void Rest()
            {
                _target = null;
                _content = string.Empty;
                // Defaults after Rest: a lifetime of 3 and the same 1.5-unit height as
                // DialogueBubbleService.baseOffset.
                _lifeTime = 3f;
                _offset = new Vector3(0,1.5f,0);
            }

            public DialogBubbleBuilder WithTarget(GameObject target)
            {
                _target = target.transform;
                return this;
            }
            
            public DialogBubbleBuilder WithContent(string content)
            {
                _content = content;
                return this;
            }

            public DialogBubbleBuilder WithTranslatedContent(string term)
            {
                _content = Language.GetTheTranslation(term);
                return this;
            }

            public DialogBubbleBuilder WithLifeTime(float lifeTime)
            {
                _lifeTime = lifeTime;
                return this;
            }

            public DialogBubbleBuilder WithWorldOffset(Vector3 offset)
            {
                _offset = offset;
                return this;
            }
            
            /// <summary>
            /// Unlike Show, Build sets no callback, calls no Show on the bubble and adds no
            /// dic_bubble entry, so PopUpDialogueBubble does not replace a built bubble on the same
            /// target. The bubble is still added to runningBubbles, so OnUpdate releases it.
            /// </summary>
            public DialogBubble Build()
            {
                GameObject bubble = bubblePooler.GetPooledObject(DialogBubblePoolName);
                bubble.transform.SetParent(Hud_DialogueBubble.Instance.transform);
                DialogBubble dialogBubble = bubble.GetComponent<DialogBubble>();
                dialogBubble.SetTrackTarget(_target);
                dialogBubble.SetWorldOffset(_offset);
                dialogBubble.SetContent(_content);
                dialogBubble.SetLifeTime(_lifeTime);
                Instance.runningBubbles.Add(dialogBubble);
                
                bubble.SetActive(true);

                return dialogBubble;
            }
        }
    }
}
