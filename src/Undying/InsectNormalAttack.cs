/*
 * Melee attack for an insect. AttackStart plays a timeline whose start and end handlers switch the
 * weapon's hit box on and off. Each hit becomes damage only when it lands on a player other than
 * the owning insect. The attack counts as finished as soon as the timeline is not playing.
 */
namespace Undying
{
    using UnityEngine;
    using UnityEngine.Playables;

    /// <summary>
    /// 虫子的普通伤害攻击
    /// </summary>
    public sealed class InsectNormalAttack : InsectAttackBase
    {
        [SerializeField]
        private float damage = 10f;

        [SerializeField]
        private MeleeWeaponBehaviour weapon;

        [SerializeField]
        private PlayableDirector playableDirector;

        private InsectBehaviour _owner;

        private void Awake()
        {
            this._owner = transform.parent.GetComponent<InsectBehaviour>();
        }

        protected override void Start()
        {
            base.Start();

            // Ignoring the Enemy layer keeps the weapon from registering hits on other enemies.
            weapon.AddIgnoreLayer(LayerMask.NameToLayer("Enemy"));

            weapon.OnHitTargetEvent += OnWeaponHitTargetEvent;
        }

        private void OnWeaponHitTargetEvent(IAttackTarget attackTarget, Vector3 position)
        {
            // Guards against the insect's own body; the check below would also reject it, since
            // only players pass.
            if (attackTarget == this._owner)
            {
                return;
            }

            // 只攻击玩家
            if (!(attackTarget is GameCharacter.Player.IPlayer))
            {
                return;
            }

            // Damage goes through the parent insect so the target sees that insect as the
            // attacker.
            this.transform.parent.GetComponent<InsectBehaviour>().CauseDamage(attackTarget, position, this.damage);
        }

        public override void AttackStart()
        {
            base.AttackStart();

            playableDirector.Play();
        }

        public override void AttackEnd()
        {
            base.AttackEnd();

            weapon.DisableHitBox();
            weapon.AttackEnd();

            // Stop is called only while playing, which also makes AttackFinished true right after.
            if (playableDirector.state == PlayState.Playing)
            {
                playableDirector.Stop();
            }
        }

        public override bool AttackFinished => playableDirector.state != PlayState.Playing;

        public void OnSignalAttackStart()
        {
            weapon.AttackStart();
            weapon.EnableHitBox();
        }

        public void OnSignalAttackEnd()
        {
            weapon.DisableHitBox();
            weapon.AttackEnd();
        }

        public override void Abort()
        {
            base.Abort();

            playableDirector.Stop();
        }
    }
}
