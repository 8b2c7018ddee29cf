/*
 * Spawns one boss from a fixed template at the first stage position and tracks whether it is still
 * alive through a saveable actor. GetNewActor or Get_NewActor creates the actor, and Bind or
 * TryBind attaches it. An actor must be bound before CreateBoss runs, because CreateBoss reads its
 * alive flag. BossDie clears that flag and the boss reference, so later CreateBoss calls do
 * nothing and GetEnemyCount falls to zero.
 */
using SF;
using System.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.Service;

namespace Undying
{
    [System.Serializable]
    public class BossGeneratorActor : GameActor {
        /// <summary>
        /// Starts true from GetNewActor. BossDie sets it false, after which CreateBoss returns
        /// without spawning.
        /// </summary>
        public bool alive;
    }

    public class BossGenerator : EnemyGeneratorBase, IActorBehaviour<BossGeneratorActor>
    {
        [Header("生成BOSS")]
        [SerializeField]
        private EnemyTemplate bossTemplate;

        [Header("BT Tag")]
        [SerializeField]
        private UnityAtomsCustom.StringConstant atoTag;

        [Header("Boss一些全局信息")]
        [SerializeField]
        private BossStageInfo[] _bossStages;

        [Header("--------Not Using")]
        [Header("掉落")]
        [SerializeField]
        private DropData _dropData;

        [SerializeField]
        private DropData? _hideDropData;

        [SerializeField]
        private GameObject _speDropItem;


        private Enemy boss;
        public int GetActorId() {
            // The id is the hash of the GameObject name, so generators that share a name also
            // share an id.
            return Animator.StringToHash(this.name);
        }

        public IActor GetNewActor() {
            var newActor = new BossGeneratorActor();
            newActor.alive = true;
            newActor.ActorIdHash = (this as IActorBehaviour).GetActorId();
            newActor.SerializeIdBytes = (this as IActorBehaviour).GetSerializedId();
            return newActor;
        }

        /// <summary>
        /// Binds only when the actor is a BossGeneratorActor. Any other actor, or null, leaves the
        /// current binding unchanged and returns false.
        /// </summary>
        public bool TryBind(IActor actor) {
            var bossActor = actor as BossGeneratorActor;
            if (bossActor != null) {
                this.Bind(bossActor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the Guid from the GuidComponent on this object. Without that component it logs an
        /// error against this GameObject and still returns a byte array instead of throwing.
        /// </summary>
        public byte[] GetSerializedId() {
            var guidComponent = this.GetComponent<GuidComponent>();
            if(guidComponent == null) {
                Debug.LogError($"Actor {this.name} 上没有GuidComponent 组件,无法存档", this.gameObject);
                return System.Guid.Empty.ToByteArray();
            }
            return guidComponent.GetGuid().ToByteArray();
        }

        BossGeneratorActor _actor;
        public bool Bound => _actor != null;

        /// <summary>
        /// Unlike GetNewActor, this leaves alive at its default of false, so CreateBoss on a
        /// generator bound to this actor returns without spawning.
        /// </summary>
        public BossGeneratorActor Get_NewActor() {
            var newActor = new BossGeneratorActor();
            newActor.ActorIdHash = (this as IActorBehaviour).GetActorId();
            newActor.SerializeIdBytes = (this as IActorBehaviour).GetSerializedId();
            return newActor;
        }

        public void Bind(BossGeneratorActor actor) {
            _actor = actor;
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it and do not receive its exceptions. It
        /// yields repeatedly until the EnemyGenerator singleton exists, because the spawn goes
        /// through EnemyGenerator.Instance.ObtainEnemy.
        /// </summary>
        public async void CreateBoss()
        {
            if (!_actor.alive) return;
            while (EnemyGenerator.Instance == null) { await Task.Yield(); }

            // Spawns at the first position of the first stage, so _bossStages and that stage's
            // position array must both be non-empty.
            var pos = _bossStages[0]._newPosition[0].position;

            // Snaps to the nearest NavMesh point within a radius of 1 under area mask 1. If no
            // point is found, the raw stage position is kept.
            if (UnityEngine.AI.NavMesh.SamplePosition(pos, out UnityEngine.AI.NavMeshHit hit, 1, 1)) {
                pos = hit.position;
            }

            // Not fixed to a generation point, so the sampled position is used directly and also
            // becomes the controller's initial position.
            var enemy = await CreateEnemyByTemplate(bossTemplate, pos, false, true);
            if (enemy == null) return;
            // Tags the spawned object with atoTag, then gives the boss controller every stage
            // entry along with a reference to this generator.
            enemy.transform.gameObject.AddComponent<UnityAtomsCustom.AtomicTags>().AddTag(atoTag);
            enemy.transform.GetComponentInChildren<BossController>().SetBossData(_bossStages, this);
            this.boss = enemy;
            InitEnemy(enemy);

            if (enemy.spawnState == EnemySpawnState.AWAKE || enemy.spawnState == EnemySpawnState.ASLEEP)
            {
                (enemy.EnemyController as EnemyController)?.WakeUp();
            }
        }

        /// <summary>
        /// Clears the actor's alive flag so later CreateBoss calls return early, and drops the boss
        /// reference so GetEnemyCount reports 0.
        /// </summary>
        public void BossDie() {
            _actor.alive = false;
            this.boss = null;
        }

        /// <summary>
        /// Counts only the tracked boss, not the enemy list: 1 while it exists and is not dead,
        /// otherwise 0.
        /// </summary>
        public override int GetEnemyCount {
            get {
                if (this.boss == null || this.boss.IsDead)
                    return 0;

                return 1;
            }
        }

        public void Debug_CreateBoss()
        {
            CreateBoss();
        }
    }

    [System.Serializable]
    public class BossStageInfo {
        public EnemyData _enemyData;

        public BehaviorDesigner.Runtime.ExternalBehaviorTree _AIbt;

        public BehaviorDesigner.Runtime.BehaviorTree? _bt;

        public Transform[] _newPosition;
    }
}
