/*
 * AnimationPlayer subtype overriding async OnPlay; RequireComponent makes Unity add a
 * PlayableDirector beside it.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    [RequireComponent(typeof(PlayableDirector))]
    public class TimelineAnimationPlayer : AnimationPlayer
    {
        protected override async UniTask OnPlay(CancellationToken token)
        {

        }
    }
}
