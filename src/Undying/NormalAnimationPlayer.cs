/*
 * AnimationPlayer subtype that supplies its own cancellable async OnPlay override.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Undying
{
   
    public class NormalAnimationPlayer : AnimationPlayer
    {
        protected override async UniTask OnPlay(CancellationToken token)
        {

        }
    }
}
