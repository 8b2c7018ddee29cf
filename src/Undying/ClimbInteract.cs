/*
 * Offers climbing a rope to reach another level. CheckInteract caches the rope and prepares an
 * Anling-labelled tip. OnInteract turns an Anling main player away with a bubble talk; any other
 * main player gets a command bound to the rope's GameObject, which runs ClimbAsync. ClimbAsync
 * points the timeline's tween clips at this rope's start and end points, plays the climb, and then
 * sends the team to the rope's target level and spawn point.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;
using Undying.Interaction;
using Undying.GameCharacter;
using Undying.Service;
using Undying.World;

namespace Undying
{
    public class ClimbInteract : InteractOptionProvider
    {
        public override string Description
        {
            get
            {
                return _tipGenerator.Result;
            }
        }

        private RopeBehaviour _ropeCache;

        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        /// <summary>
        /// The button comes from the rope's own InteractId, so different ropes can show different
        /// buttons; any other target falls back to "FirstAction".
        /// </summary>
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if(interactTarget is RopeBehaviour rope)
            {
                return InteractService.GetMainPlayerInteractButton(rope.InteractId);
            }
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is RopeBehaviour rope)
            {
                // The cache is overwritten by every check and is used here only to look up the
                // description term.
                _ropeCache = rope;
                // The tip always shows Anling's member type, whichever member is playing.
                _tipGenerator.MemberType = MemberType.Anling;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_ropeCache.InteractId);
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is RopeBehaviour rope)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                // An Anling main player only triggers the "TreeHouse_NoEntry" bubble, and no
                // command is pushed.
                if(mainPlayer is IAnling)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractStart, "TreeHouse_NoEntry");
                    return;
                }
                var climbCommand = new InterruptableGeneralCommand(mainPlayer, rope.gameObject)
                {
                    CommandType = "ClimbCommand",
                    LazyTask = UniTask.Lazy(() => ClimbAsync(mainPlayer, rope)),
                    CancelTokenSource = null
                };
                if (mainPlayer.CheckCanPushCommand(climbCommand))
                {
                    mainPlayer.PushCommand(climbCommand);
                }
            }
        }

        private async UniTask ClimbAsync(IMainPlayer mainPlayer, RopeBehaviour rope)
        {
            animationPlayer.SetAnchor(rope.startPoint);

            if (animationPlayer != null)
            {
                // Walks every output of the timeline and skips anything that is not a
                // TransformTweenTrack. On each TransformTweenClip it sets the default start and
                // end locations to this rope's points, so one timeline asset serves any rope.
                foreach (var playableBinding in animationPlayer.Director.playableAsset.outputs)
                {
                    var trackAsset = playableBinding.sourceObject as TransformTweenTrack;
                    if (trackAsset == null) continue;

                    foreach (var timelineClip in trackAsset.GetClips())
                    {
                        var transformTweenClip = timelineClip.asset as TransformTweenClip;
                        if (transformTweenClip == null) continue;

                        //Update start point and end point
                        transformTweenClip.startLocation.defaultValue = rope.startPoint;
                        transformTweenClip.endLocation.defaultValue = rope.endPoint;
                    }


                }
            }

            // Plays with the default token, so this step cannot be cancelled by a token.
            await animationPlayer.Play(default, mainPlayer);

            string levelId = LevelService.GetCurrentLevelId();

            // When no Anling character exists, an empty array goes in her place, while Cody is
            // always passed. The call pairs the current level and "SpawnPoint_4" with the rope's
            // target level and spawn point.
            LevelSystem.Instance.GoToLevelFromSameLocation(CharacterService.GetAnling() == null ? 
                new PlayerCharacter[0] : new PlayerCharacter[] { GameWorldBase.Instance.anling }, new PlayerCharacter[] { GameWorldBase.Instance.cody },
                levelId, "SpawnPoint_4", rope.TargetLevelId, rope.TargetSpawnPoint);

        }
    }
}
