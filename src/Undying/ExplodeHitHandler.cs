/*
 * Makes a projectile hit explode. It plays an explosion effect one unit above the hit point and
 * blinds every zombie on the Enemy layer inside the radius. If an Addressables effect prefab is
 * set, it is then spawned. Explode is async void, so OnHit returns true before that instantiation
 * finishes.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Projectiles/ExplodeHitHandler")]
    public class ExplodeHitHandler : ProjectileHitHandlerBase
    {
        [SerializeField]
        private AssetReference effectPrefab;

        [SerializeField]
        private FloatReference radius;

        [SerializeField]
        private FloatReference blindTime;
        
        [SerializeField]
        private FloatReference slowDownTime;
        
        [SerializeField]
        private FloatReference slowDownRate;

        private Collider[] _overlapResult;

        private void OnEnable()
        {
            // The buffer is allocated once per enabled asset and reused by every explosion. At
            // most 20 colliders are examined per blast, and any beyond that are ignored.
            _overlapResult = new Collider[20];
        }

        public override bool OnHit(SlingshotBehaviour weapon, GameObject projectile, IAttackTarget attackTarget, Vector3 hitPos)
        {
            if (attackTarget != null)
            {
                Service.FXService.CreateAnyFX(
                    "P_VFX_Gameplay_Projectile_CountDownBomb_Explosion",
                    hitPos + new Vector3(0, 1, 0));

                // The blinding factor defaults to 1 without a weapon. That value still doubles the
                // duration, because Explode multiplies by 1 plus this factor.
                float blindingDurationTimeMultiplier = 1;
                
                if (weapon != null)
                {
                    blindingDurationTimeMultiplier = weapon.BlindingDurationIncreasedFactor;
                }

                Explode(hitPos, blindingDurationTimeMultiplier);

                return true;
            }

            return false;
        }

        private async void Explode(Vector3 pos, float blindingDurationTimeMultiplier)
        {
            var enemyLayerMask = LayerMask.GetMask("Enemy");
            // The count returned is at most the buffer length. Only the first count entries hold
            // colliders from this query.
            var count = Physics.OverlapSphereNonAlloc(pos, radius, _overlapResult, enemyLayerMask);
            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    if (_overlapResult[i].TryGetComponent(out IZombie zombie))
                    {
                        if (zombie is IBlindable blindable)
                        {
                            // Example: blindTime 3 with a weapon factor of 0.5 blinds for 3*1.5 =
                            // 4.5. Without a weapon it blinds for 3*2 = 6.
                            blindable.Blind(blindTime*(1+blindingDurationTimeMultiplier));
                        }
                    }
                }
            }

            // An unset or invalid key skips the spawn, and the blinding already applied is
            // unaffected.
            if (effectPrefab.RuntimeKeyIsValid())
            {
                await effectPrefab.InstantiateAsync().Task;
            }
        }
    }
}
