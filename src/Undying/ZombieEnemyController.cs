using UnityEngine;
using UnityEngine.Animations.Rigging;
using Undying.HFSM;

namespace Undying
{
    public class ZombieEnemyController : EnemyController,IZombie, ILife, IDestructible, ICatcher, IExistable
    {
        public CatchContextBase CatchContext { get; private set; }
        public void OnCatchStart(CatchContextBase context)
        {
            CatchContext = context;
            popDetector();
            EnemyCatchData enemyCatchData = enemyWeaponData._catchData;
            catchState.Setup(context.CatcherTarget,enemyCatchData);
            _stateMachine.RequestStateChange("Catch", true);
        }

        private System.Collections.IEnumerator DelayDie()
        {
            yield return new WaitForSeconds(0.1f);
            AttackDamage damage = new AttackDamage(null, transform.position, 1e8f);
            OnDamage(damage);

        }

        public void OnCatchStartExit()
        {
        }

        public void OnCatchEnd()
        {
            CatchContext = null;
        }

        public Vector3 GetDesiredCatcherTargetPosition()
        {
            return transform.position;
        }

        private float _catchTime;
        public float GetCatchTime()
        {
            return _catchTime;
        }

        public override CharacterType CharacterType => CharacterType.ZOMBIE;

        protected override void OnEnable()
        {
            base.OnEnable();
            ZombieUpdateSystem.Instance.AddZombie(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ZombieUpdateSystem.Instance.RemoveZombie(this);
        }

       

        protected override void StateMachineSetup()
        {
            base.StateMachineSetup();
            if (catchState != null)
            {
                _stateMachine.AddState("Catch", catchState.State);
                this._stateMachine.AddTransition("Catch", "Normal");
            }
        }
        
        [SerializeField] private ZombieCatchState catchState;

        public override void Initialize()
        {
            base.Initialize();
            

            if (_modelTransform != null)
            {
                if (_modelTransform.TryGetComponent(out Animator animator))
                {
                    animator.cullingMode = AnimatorCullingMode.CullCompletely;
                }
#if !UNITY_EDITOR
                Destroy(_modelTransform.GetComponent<RigBuilder>());
#endif
            }
            else
            {
                Debug.LogError("ZombieEnemyController: _modelTransform is null");
            }
        }

        public override void LogicUpdate()
        {
            
            base.LogicUpdate();
        }

        protected override IAttackDamage CreateDamage(IAttackTarget attackTarget)
        {
            AttackDamage damage = base.CreateDamage(attackTarget) as AttackDamage;
            damage.Set_IsCatch(enemyWeaponData._isCatch);
            return damage;
        }

        public string _wasNpcId;

        public override void OnEnterDead()
        {
            base.OnEnterDead();
            if (!string.IsNullOrEmpty(_wasNpcId))
            {
                NPCSystem.instance.CallNPCEvent(NPCEvents.NPC_Death,_wasNpcId);
            }
        }
    
        public override void OnStateEvent(GameStateEvent e, Character t)
        {
            base.OnStateEvent(e, t);
            if (e._eventType == GameStateEventType.DETECTOR_CHANGEATK_DATA)
            {
                string attackID = e._argString;
                EnemyWeaponData data =
                    GameDataSystem.Instance.EnemyAttack[attackID];
                set_CurrWeapon(data);
                var detector = pushDetector(false);
                detector.SetDetectorSize(data._attackSize);
                detector.SetDetectorPosition(data._attakcPosition);

            }
            
        }
        public override void set_CurrWeapon(EnemyWeaponData data)
        {
            base.set_CurrWeapon(data);
            if (enemyWeaponData != null)
            {
                if (enemyWeaponData._catchData != null)
                {
                    _catchTime = enemyWeaponData._catchData._catchTime;
                }
                else _catchTime = 0f;
            }
        }
    }
}
