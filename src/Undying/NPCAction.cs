/*
 * Action that plays a timeline on a PlayableDirector, with the NPC's animator bound to the first
 * output track. The NPC stays in special-move mode for the task's lifetime. The task runs until
 * the timeline nears its end, or indefinitely while the director loops, and stops the director
 * when it ends.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace Undying
{
    public class NPCAction : Action
    {
        public SharedGameObject directorGameObject;

        private PlayableDirector director;

        private NPCController _npcController;
        
        public override void OnStart()
        {
            // GetDefaultGameObject falls back to the task's own object when the shared value is
            // empty.
            GameObject directorGameobject = GetDefaultGameObject(directorGameObject.Value);
            director = directorGameobject.GetComponent<PlayableDirector>();
            _npcController = GetComponent<NPCController>();
            _npcController.SpecialMove = true;

            var outputs = director.playableAsset as TimelineAsset;
            var tracks = outputs.GetOutputTracks() as TrackAsset[];
            
            // Only track 0 is bound, so the timeline's first output track must be the one that
            // drives the animator.
            director.SetGenericBinding(tracks[0], _npcController.ModelTransform.GetComponent<Animator>());

            director.Play();
        }
        
        public override TaskStatus OnUpdate()
        {
            //循环
            if (director.extrapolationMode == DirectorWrapMode.Loop)
            {
                return TaskStatus.Running;
            }

            // The timeline counts as finished within 0.1 seconds of its end; for example, a
            // 3-second asset at time 2.95 succeeds.
            if (Math.Abs(director.time - director.playableAsset.duration) < 0.1f)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;

        }

        public override void OnEnd()
        {
            _npcController.SpecialMove = false;
            director.Stop();
        }
    }
}
