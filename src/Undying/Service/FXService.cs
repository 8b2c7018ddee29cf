/*
 * Routes visual-effect requests either through static delegate hooks that other code assigns at
 * runtime, or straight through the GameSpawn instance. The attack overloads and the charge helpers
 * only go through hooks, so they do nothing or return null until a hook is set. CreateFX is the
 * one path here that positions, parents and plays an effect itself.
 */
using SF;
using UnityEngine;
namespace Undying.Service
{
    public static class FXService
    {
        #region Atk
        /// <summary>
        /// Attack-effect hook; the shorter overloads fill in Vector3.zero as direction and null as
        /// attach target.
        /// </summary>
        public static System.Action<AttackEffectType, AttackTargetType, Vector3, Vector3, Transform> CreateAtkFXImpl;

        public static void CreateAttackFX(AttackEffectType attackEffectType, AttackTargetType attackTargetType,
            Vector3 hitPos)
        {
            CreateAttackFX(attackEffectType, attackTargetType, hitPos, Vector3.zero, null);
        }

        public static void CreateAttackFX(AttackEffectType attackEffectType, AttackTargetType attackTargetType,
            Vector3 hitPos, Vector3 dir)
        {
            CreateAttackFX(attackEffectType, attackTargetType, hitPos, dir, null);
        }

        public static void CreateAttackFX(AttackEffectType attackEffectType, AttackTargetType attackTargetType,
            Vector3 hitPos, Vector3 dir, Transform attachTarget)
        {
            // While the hook is unassigned, the null-conditional call turns the request into a
            // silent no-op.
            CreateAtkFXImpl?.Invoke(attackEffectType, attackTargetType, hitPos, dir, attachTarget);
        }
        #endregion

        public static System.Func<string, Vector3, Transform, GameObject> CreateAnyFXImpl;

        public static GameObject CreateAnyFX(string fxId, Vector3 pos, Transform attachTarget = null)
        {
            // Copying to a local makes the null check and the call use the same delegate, even if
            // the field is reassigned in between.
            var func = CreateAnyFXImpl;
            if (func != null)
            {
                return func(fxId, pos, attachTarget);
            }
            return null;
        }

        public static GameObject CreateFX(string fxId, Vector3 pos, Transform attachTarget = null)
        {
            if (GameSpawn.Instance == null)
            {
                return null;
            }

            var fx = GameSpawn.Instance.GetFX(fxId);

            if (fx == null)
            {
                return null;
            }

            fx.transform.position = pos;

            // Unity treats a destroyed Transform as false, so only a live target becomes the
            // parent; SetParent keeps the world position set just above.
            if (attachTarget)
            {
                fx.transform.SetParent(attachTarget);
            }
            
            fx.Play();
            
            return fx.gameObject;
        }

        /// <summary>
        /// Goes through the CreateAnyFX hook, not CreateFX, so it returns null while that hook is
        /// unset.
        /// </summary>
        public static GameObject CreateChargedHitFX(Vector3 position, Transform attachTarget = null)
        {
            return CreateAnyFX("VFX_Gameplay_ChargedHit", position, attachTarget);
        }
        
        public static GameObject CreateChargeDoneFX(Vector3 position, Transform attachTarget = null)
        {
            return CreateAnyFX("VFX_Gameplay_ChargedDone", position, attachTarget);
        }
    }
}
