/*
 * Holds the shared fields and overridable entry points for enemy projectiles. These include speed,
 * target layers, detached particle objects and effect names, plus the shooter and weapon data a
 * subclass fills in when it fires. Every FireProjectile overload and SetDamage is empty here, so a
 * subclass must override whichever one its caller uses.
 */
using UnityEngine;

namespace Undying
{
    public class ProjectileItem_Base : MonoBehaviour, IProjectile
    {
        [Header("发射速度")]
        [SerializeField]
        protected float Speed = 3.5f;
        [SerializeField]
        protected LayerMask targetLayer;
        [Header("Particle")]
        [SerializeField]
        protected GameObject[] Detached;

        [SerializeField]
        protected string prefab_hit;
        [SerializeField]
        protected string prefab_flash;
        protected GameCharacter.ICharacter user;
        protected EnemyWeaponData weaponData;
        protected IAttacker _atker;
        protected Vector3 _startPos;
        protected Vector3 _endPos;
        protected System.Action _hitPlayerAction;
        protected System.Action _hitGroundAction;
        /// <summary>
        /// Only stores the attacker and endpoints; nothing moves until a FireProjectile override
        /// runs.
        /// </summary>
        public void SetProjectile(IAttacker atker, Vector3 startPos, Vector3 endPos)
        {
            _atker = atker;
            _startPos = startPos;
            _endPos = endPos;
        }

        public virtual void FireProjectile(Undying.GameCharacter.ICharacter _user,EnemyWeaponData _weaponData, Vector3 _startPos, Vector3 _dir, float _distance){

        }

        public virtual void FireProjectile(Undying.GameCharacter.ICharacter _user,EnemyWeaponData _weaponData, Vector3 startPos, Vector3 endPos){}

        public virtual void FireProjectile(System.Action hitAction, System.Action hitGroundAction)
        {
             
        }

        /// <summary>
        /// Quadratic Bézier: t 0 gives start, t 1 gives end, and t 0.5 gives 0.25·start +
        /// 0.5·center + 0.25·end.
        /// </summary>
        public static Vector3 GetBezierPoint(float t, Vector3 start, Vector3 center, Vector3 end)
        {
            return (1 - t) * (1 - t) * start + 2 * t * (1 - t) * center + t * t * end;
        }

        public virtual void SetDamage(float damageValue,float pushBackForce)
        {

        }
    }
}
