/*
 * Timeline clip asset that copies its inspector fields onto a new DialogBehaviour each time the
 * graph builds a playable. Those fields are the text, offset, pause flag and random-content
 * choice.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    public class DialogClip : PlayableAsset, ITimelineClipAsset
    {
        public string content; //对话内容
        public Vector3 offset;
        
        public bool hasToPause; //是否需要暂停

        public bool useDialogueContent; //是否使用biography
        public DialogueContent dialogueContent; //对话内容 如果是当前NPC的  使用骨架中NPC的biography组件中的Dialogue对应的内容
        
        public DialogBehaviour templable = new DialogBehaviour();
        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Create clones the templable template; the assignments below then overwrite the
            // clone's fields with this clip's values.
            var playable = ScriptPlayable<DialogBehaviour>.Create(graph, templable);

            var behaviour = playable.GetBehaviour();
            behaviour.content = content;
            behaviour.offset = offset;
            behaviour.hasToPause = hasToPause;
            behaviour.useDialogueContent = useDialogueContent;
            behaviour.dialogueContent = dialogueContent;

            return playable;
        }
    }
}
