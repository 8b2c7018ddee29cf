/*
 * Timeline clip assets for attack windows. Each CreatePlayable builds its behaviour and adds it to
 * the shared static AttackPlayableBehaviour.TempList. The combo asset also copies its serialized
 * next attack id onto the behaviour it creates.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    [System.Serializable]
    public class AttackCancelWindowAsset : PlayableAsset
    {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
            var playable = ScriptPlayable<AttackCancelWindowBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            AttackPlayableBehaviour.TempList.Add(behaviour);
            return playable;
        }
    }

    [System.Serializable]
    public class AttackComboWindowAsset : PlayableAsset
    {
        [SerializeField] private string nextAttackId;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
            var playable = ScriptPlayable<AttackComboWindowBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            AttackPlayableBehaviour.TempList.Add(behaviour);
            behaviour.nextAttackId = nextAttackId;
            return playable;
        }
    }
}
