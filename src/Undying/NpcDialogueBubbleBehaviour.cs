/*
 * Drives an NPC's speech through a Bolt graph. Tick counts down a randomized cooldown and fires
 * SayDialogue on this GameObject. OnEvent forwards event bus events to the graph, and
 * ShowDialogueBubble builds a DialogueService bubble over the NPC. Nothing happens until Setup
 * supplies an NPCController that can speak, and the cooldown exists only after Start has run.
 */
using Bolt;
using Undying.EventBus;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

namespace Undying
{
    /// <summary>
    /// NPC对话气泡行为
    /// </summary>
    public class NpcDialogueBubbleBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Minimum and maximum seconds between idle lines, drawn again each cycle; the default is 5
        /// to 20.
        /// </summary>
        [FormerlySerializedAs("range")]
        [SerializeField]
        private Vector2 intervalRange = new(5f, 20f);

        private Cooldown                   _dialogueCooldown;
        private NPCController              _npcController;
        private DialogBubble _dialogBubble;

        public NPCController Npc => _npcController;

        private void Start()
        {
            // Random.Range with floats includes both ends, so the first wait lies within
            // intervalRange.
            _dialogueCooldown = new Cooldown(Random.Range(intervalRange.x, intervalRange.y));
            _dialogueCooldown.EnterCooldown();
        }

        public void Setup(NPCController npcController)
        {
            _npcController = npcController;
        }

        public void Tick(float deltaTime)
        {
            if (_npcController == null || !_npcController.CanSpeak)
            {
                return;
            }
            
            if (_dialogueCooldown.OverTime(deltaTime))
            {
                // After firing, the cooldown is re-armed and the next interval is drawn, so the
                // gaps between lines vary.
                _dialogueCooldown.EnterCooldown();
                _dialogueCooldown.Interval = Random.Range(intervalRange.x, intervalRange.y);
                CustomEvent.Trigger(gameObject, "SayDialogue");
            }
        }
        
        public void ResetInterval()
        {
            _dialogueCooldown.Reset();
        }

        /// <summary>
        /// 四处走动时随机说话的话可以用这个
        /// </summary>
        /// <param name="term"></param>
        public void ShowDialogueBubble(string term)
        {
            // Hides any bubble still showing, so this NPC has at most one bubble at a time.
            // OnDialogueBubbleEnd clears the reference when a bubble ends.
            if (_dialogBubble != null)
            {
                _dialogBubble.Hide();
            }
            
            _dialogBubble = DialogueService.StartBuild()
                .SetTerm(term)
                .SetTarget(_npcController.transform)
                .SetCallback(OnDialogueBubbleEnd)
                .Build();
        }
        
        /// <summary>
        /// yarn会话前要说话的话使用这个
        /// </summary>
        /// <param name="talkGroup"></param>
        [Preserve]
        public void ShowDialogueBubble(NPCData_TalkGroup talkGroup)
        {
            // A null group or a null term list shows nothing.
            if (talkGroup == null)
            {
                return;
            }

            if (talkGroup._terms == null)
            {
                return;
            }
            
            var term = talkGroup._terms.RandomElement();
            ShowDialogueBubble(term);
        }

        /// <summary>
        /// 为NPC行为树提供输入
        /// </summary>
        /// <param name="evt"></param>
        public void OnEvent(IEvent evt)
        {
            if (_npcController == null || !_npcController.CanSpeak)
            {
                return;
            }
            
            // Only events with zero or one argument are forwarded; all others are dropped.
            switch (evt.ArgCount)
            {
                case 0:
                    CustomEvent.Trigger(gameObject, evt.Name);
                    break;
                case 1:
                    CustomEvent.Trigger(gameObject, evt.Name, evt.GetArg(0));
                    break;
            }
        }

        private void OnDialogueBubbleEnd()
        {
            _dialogBubble = null;
        }
    }
}
