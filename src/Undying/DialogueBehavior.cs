/*
 * Shows a dialogue bubble once per clip, over the Transform bound to the track, on the first frame
 * the clip has weight during play. Non-pausing clips ask DialogueService for a bubble that lasts
 * the clip's duration. Pausing clips build their own bubble and, when the behaviour is paused,
 * publish a DialoguePauseEvent carrying the director and that bubble.
 */
using UnityEngine;
using UnityEngine.Playables;
using Undying.Dialogue;
using Undying.EventBus;


namespace Undying
{
    public struct DialoguePauseEvent : IEvent
    {
        public PlayableDirector Director;
        public DialogBubble Bubble;
        public HUD_Subtitle subtitle;
        public string Name => "DialoguePauseEvent";
        public int ArgCount => 0;

        /// <summary>
        /// The event declares zero arguments, so every index is out of range.
        /// </summary>
        public object GetArg(int index)
        {
            throw new System.ArgumentOutOfRangeException(nameof(index));
        }
    }

    [System.Serializable]
    public class DialogBehaviour : PlayableBehaviour
    {
        public string name; //哪个NPC来说的
        public string content;
        public Vector3 offset;

        public bool hasToPause; //是否需要暂停

        public bool useDialogueContent; //是否使用biography
        public DialogueContent dialogueContent; //对话内容 如果是当前NPC的  使用骨架中NPC的biography组件中的Dialogue对应的内容

        private GameObject trackedObject;
        private bool clipPlayed = false;
        private bool pauseScheduled = false;

        private PlayableDirector director;
        private DialogBubble bubble;

        public override void OnPlayableCreate(Playable playable)
        {
            // When a PlayableDirector plays the graph, the resolver is that director; otherwise
            // the cast yields null.
            director = playable.GetGraph().GetResolver() as PlayableDirector;
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // clipPlayed limits this block to the first weighted frame. In edit mode the flag is
            // still set, even though no bubble is shown.
            if (!clipPlayed && info.weight > 0)
            {
                if (Application.isPlaying)
                {
                    // playerData是绑定到Track上的对象
                    Transform actor = playerData as Transform;
                    if (actor != null)
                    {
                        // With useDialogueContent, a random line from dialogueContent replaces the
                        // fixed content.
                        string content = useDialogueContent ? dialogueContent.GetRandomTerm() : this.content;
                        trackedObject = actor.gameObject;

                        if (hasToPause)
                        {
                            pauseScheduled = true;
                            // The bubble's lifetime is float.MaxValue, so its countdown
                            // practically never reaches zero on its own. It is shown immediately.
                            bubble = DialogueBubbleService.GetBubbleBuilder()
                                .WithTarget(trackedObject)
                                .WithTranslatedContent(content)
                                .WithWorldOffset(offset)
                                .WithLifeTime(float.MaxValue)
                                .Build();
                            bubble.Show();
                        }
                        else
                        {
                            float duration = (float)playable.GetDuration();
                            DialogueService.ShowDialogueBubble(trackedObject, content, Vector3.zero, duration);
                        }
                    }
                }

                clipPlayed = true;
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            // Only a pausing clip that showed its bubble publishes the event, and only once,
            // because the flag is cleared first.
            if (pauseScheduled)
            {
                pauseScheduled = false;

                EventBusSystem.Instance.Publish(new DialoguePauseEvent()
                {
                    Director = director,
                    Bubble = bubble
                });
            }
        }
    }
}
