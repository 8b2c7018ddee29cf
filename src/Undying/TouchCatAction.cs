/*
 * GOAP action for the partner petting a cat. Request stores the cat object and arms the action,
 * and ActionAnchor sends the partner to the cat. PrePerform rebinds a shared timeline to that cat
 * and plays it, while PostPerform or OnFailed ends the touch and disarms. Request must come first,
 * because every other step reads _catObjCache.
 */
using SGoap;
using Undying.Service;
using UnityEngine;
using UnityEngine.Timeline;

namespace Undying
{
    public class TouchCatAction : AIBasicAction, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        private bool _requested;
        private GameObject _catObjCache;
        
        /// <summary>
        /// The stand point is the cat's position, and the facing is the unnormalised vector from
        /// the partner to the cat, recomputed on each read.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var workPoint =  _catObjCache.transform.position;
                var workPosition = workPoint;
                var corePosition = CharacterService.GetPartnerPlayer().Position;
                var forward = workPosition - corePosition;
                
                return (workPosition, forward, 0.5f);
            }
        }
        
        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => true;

        public override bool IsUsable()
        {
            // Unusable until Request has supplied a cat.
            if (!_requested)
                return false;
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var catBehaviour = _catObjCache.GetComponent<CatBehaviour>();
            catBehaviour.OnInteract();
            //切换猫咪为本体动画动作
            var timelineAsset = animationPlayer.Director.playableAsset as TimelineAsset;
            // Output tracks 1 and 2 are rebound to this cat's animator and transform, so the
            // single timeline asset drives whichever cat was requested.
            animationPlayer.Director.SetGenericBinding(timelineAsset.GetOutputTrack(1), catBehaviour.GetAnimator);
            animationPlayer.Director.SetGenericBinding(timelineAsset.GetOutputTrack(2), catBehaviour.transform);
            
            var partner = CharacterService.GetPartnerPlayer();
            animationPlayer.Play(default, partner);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            // Succeeds once the timeline stops playing.
            if (animationPlayer.Playing)
            {
                return EActionStatus.Running;
            }

            return EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            _catObjCache.GetComponent<CatBehaviour>().TouchEnd();
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType._With_Cat, "PlayWithCat_Cody", default);
            
            // Clearing the request keeps the action from running again until a new Request
            // arrives.
            _requested = false;
            _catObjCache = null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            _catObjCache.GetComponent<CatBehaviour>().TouchEnd();
            animationPlayer.Stop();
            _requested = false;
            _catObjCache = null;
            
            base.OnFailed();
        }

        public void Request(GameObject catObj)
        {
            _catObjCache = catObj;
            _requested = true;
        }
    }
}
