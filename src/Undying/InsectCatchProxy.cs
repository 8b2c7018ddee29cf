/*
 * Stands between a caught target and the insects holding it. A single proxy per target carries the
 * shared catch context, hands that context to each insect added, and drives the context's update
 * on every physics step. Damage to the proxy removes one insect instead of reducing health, and
 * the proxy counts as attackable and active only while it still holds insects. Once its context is
 * cleared or ended, the proxy destroys its own GameObject.
 */
namespace Undying
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 虫子会创建一个Proxy作为Catcher和Target的中间对象
    /// </summary>
    public sealed class InsectCatchProxy : MonoBehaviour, ICatcher, IExistable, IHurtBoxOwner, IAttackTarget, IAimTarget
    {
        /// <summary>
        /// Order matters: index 0 is the insect removed on damage and the one that deals the
        /// explosion damage, and the jump attack derives mount-point indices from the count.
        /// </summary>
        private List<ICatcher> _subCatchers = new List<ICatcher>();

        // ICatcher
        public CatchContextBase CatchContext { get; private set; }

        public void OnCatchStart(CatchContextBase context)
        {
            this.CatchContext = context;
        }

        public void OnCatchStartExit()
        {
        }

        /// <summary>
        /// Only sub-catchers that still exist are ended, since exploded insects may already be
        /// destroyed.
        /// </summary>
        public void OnCatchEnd()
        {
            foreach (var subCatcher in _subCatchers)
            {
                if (subCatcher.IsExist())
                {
                    subCatcher.OnCatchEnd();
                }
            }

            this.CatchContext = null;
        }

        public Vector3 GetDesiredCatcherTargetPosition()
        {
            return Vector3.zero;
        }

        public float GetCatchTime()
        {
            return 1.0f;
        }

        public bool IsActive => CanBeAttack;

        public IAttackTarget AttackTarget => this;

        // IAttackTarget
        public Transform HeadTransform => transform;

        public Transform FootTransform => transform;

        public AttackTargetType AttackTargetType => AttackTargetType.ActionObject;

        public int HitCostEndurance => 0;

        /// <summary>
        /// Each hit removes the oldest insect, so three insects need three hits. RemoveSubCatcher
        /// ends that insect's catch, which lets it leave Mount.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            // 去掉一只虫子
            this.RemoveSubCatcher(this._subCatchers[0]);
        }

        // IExistable
        public GameObject Entity => gameObject;

        // IMonobehaviourObject
        public Vector3 Position => transform.position;

        // IAttackTarget
        public bool CanBeAttack => this.SubCatcherCount > 0;

        // 瞄准
        public Vector3 GetAimHeadPosition => transform.position;

        public Vector3 GetAimBodyPosition => transform.position;

        public Vector3 GetAimTrianglePosition => GetAimHeadPosition + new Vector3(0, 0.5f, 0);

        public Transform Transform => transform;

        public int AimPriority => 0;

        public void OnBeAimed()
        {
        }

        public void OnAimedUpdate()
        {
        }

        public void OnBeAimedCancel()
        {
        }

        public bool Aimable => true;

        public bool ManualAimEnable => true;

        public bool AutoAimEnable => true;

        public IEnumerable<ICatcher> SubCatchers => _subCatchers;

        public int SubCatcherCount => _subCatchers.Count;

        /// <summary>
        /// OnCatchStart must already have set CatchContext; otherwise the new insect receives a
        /// null context.
        /// </summary>
        public void AddSubCatcher(ICatcher catcher)
        {
            _subCatchers.Add(catcher);
            catcher.OnCatchStart(this.CatchContext);
        }

        public void RemoveSubCatcher(ICatcher catcher)
        {
            _subCatchers.Remove(catcher);
            catcher.OnCatchEnd();
        }

        /// <summary>
        /// A proxy whose context is missing or ended removes itself. Otherwise it is the one place
        /// here that advances the context by the physics step.
        /// </summary>
        private void FixedUpdate()
        {
            var context = this.CatchContext;
            if (context == null || context.Ended)
            {
                GameObject.Destroy(this.gameObject);

                return;
            }

            context.CatchUpdate(Time.fixedDeltaTime);
        }
    }
}
