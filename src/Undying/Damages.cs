/*
 * Routes hit effects to the FX service. The public overload takes a character and uses its
 * transform. The private overload picks what the effect attaches to, falling back to that
 * transform.
 */
using System;
using Undying.World;
using Undying.GameCharacter;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Undying
{
    public static class Damages
    {
        public static void PlayHitEffect(ICharacter target, AttackTargetType atkTargetType, AttackEffectType atkEffectType, Vector3 pos, Vector3 directFromTarget, Transform attachTarget = null)
        {
            var transform = target.GetTransform();
            PlayHitEffect(transform, atkTargetType, atkEffectType, pos, directFromTarget, attachTarget);
        }

        private static void PlayHitEffect(Transform transform, AttackTargetType atkTargetType, AttackEffectType atkEffectType,
            Vector3 pos, Vector3 directFromTarget, Transform attachTarget = null)
        {
            // Unity's overloaded != treats a destroyed attachTarget as null, so it also falls back
            // to the character's transform.
            var attachT = attachTarget != null ? attachTarget : transform;
            Service.FXService.CreateAttackFX(atkEffectType, atkTargetType, pos, directFromTarget, attachT);
        }
    }
}
