/*
 * Spawns one enemy at the generation point and sends it to the awake point, using the settings in
 * the fields below. StartSpawn waits until the EnemyGenerator singleton exists, creates the enemy,
 * and then calls SetEnemy. SetEnemy points the enemy's iEnemyGen at this object. The explicit
 * IEnemyGenerator members at the end then feed the enemy its animation names, speeds and the two
 * positions.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class EnemyGenerator_SingleCall : EnemyGeneratorBase, IEnemyGenerator
    {
        [Header("AwakeMovement")]
        [SerializeField] string animName_AwakeMovement;
        [SerializeField] float animSpeed_AwakeMovement;
        [SerializeField] float moveSpeed_AwakeMovement;
        [Header("Awake")]
        [SerializeField] string animName_Awake;
        [Header("GenPos")]
        [SerializeField] Transform trans_GenPos;
        [Header("AwakePos")]
        [SerializeField] Transform trans_AwakePos;
        public override async void StartSpawn()
        {
            // Each await yields before checking again, so the spawn waits for the singleton
            // without blocking the frame.
            while (EnemyGenerator.Instance == null)
            {
                await Task.Yield();
            }
            var enemy = CreateEnemy(trans_GenPos.position, false, false);
            // When CreateEnemy gives no enemy, nothing is spawned and SetEnemy is skipped.
            if (enemy == null)
            {
                return;
            }
            if (enemy.spawnState == EnemySpawnState.Sleep || enemy.spawnState == EnemySpawnState.None)
            {
                (enemy.EnemyController as EnemyController)?.WakeUp();
            }
            SetEnemy(enemy);
        }

        /// <summary>
        /// Stores the generator's state and the override start position before InitEnemy runs, so
        /// initialisation sees them. The NavMeshAgent is switched off first so the direct write to
        /// transform.position is not driven by the agent.
        /// </summary>
        void SetEnemy(Enemy enemy)
        {
            enemy.spawnState = spawnState;
            enemy.GetComponent<NavMeshAgent>().enabled = false;
            enemy.transform.position = trans_GenPos.position;
            enemy.iEnemyGen = this;
            enemy.GetComponentInChildren<EnemyController>()._overrideInitPos = trans_AwakePos.position;
            InitEnemy(enemy, false);

            if (enemy.spawnState == EnemySpawnState.Sleep || enemy.spawnState == EnemySpawnState.None)
            {
                (enemy.EnemyController as EnemyController)?.WakeUp();
            }
        }

        /// <summary>
        /// This generator has no sleep animation. Every other value comes from the serialized
        /// fields.
        /// </summary>
        string IEnemyGenerator.GetAnimName_Sleep => null;
        string IEnemyGenerator.GetAnimName_Awake => this.animName_Awake;
        string IEnemyGenerator.GetAnimName_Move => animName_AwakeMovement;
        float IEnemyGenerator.GetAnimSpeed_Move => animSpeed_AwakeMovement;
        float IEnemyGenerator.GetSpeed_Move => moveSpeed_AwakeMovement;

        Vector3 IEnemyGenerator.GetPos_GenPos => trans_GenPos.position;
        Vector3 IEnemyGenerator.GetPos_AwakePos => trans_AwakePos.position;
    }
}
