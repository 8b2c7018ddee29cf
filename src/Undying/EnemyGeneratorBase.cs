/*
 * Base component for enemy spawners. It holds the weighted template cells, a drop configuration
 * and a patrol root, and keeps the list of enemies it created. Spawns go through
 * EnemyGenerator.Instance.ObtainEnemy under this transform; InitEnemy then records this generator
 * on the enemy and adds it to the list, followed by drop and patrol setup. Because each registered
 * enemy points back here, its OnDeath calls RemoveEnemy and the list shrinks. Subclasses override
 * StartSpawn and may override GetEnemyCount.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SF;
using UnityEngine;
using Undying.Service;

namespace Undying {
    public class EnemyGeneratorBase : MonoBehaviour, IEnemyGenerator {

        public enum GroupGenratorState {
            None,
            CreatingEnemy,
            WaitCreateEnemy,
            EnemyFull,
        }

        /// <summary>
        /// Weighted choices for CreateEnemy. CalculateCellsTempRate caches their scaled thresholds
        /// on the cells.
        /// </summary>
        [SerializeField]
        private EnemyTemplateCell[] templateCells;
        [SerializeField]
        private EnemyTemplateDropCell templateDropCell;
        [SerializeField]
        private Transform patrolPointsRootTrans;
        /// <summary>
        /// Separate from each Enemy's own spawnState field, which is the one that
        /// CreateEnemyByTemplate and Enemy.InitEnemy check.
        /// </summary>
        [SerializeField]
        protected EnemySpawnState spawnState;

        public string GetAnimName_Sleep { get; }

        public string GetAnimName_Awake { get; }

        public string GetAnimName_Move { get; }

        public float GetAnimSpeed_Move { get; }

        public float GetSpeed_Move { get; }

        public Vector3 GetPos_GenPos { get; }

        public Vector3 GetPos_AwakePos { get; }

        /// <summary>
        /// Virtual so a subclass with its own tracking, such as a single boss, can report a
        /// different count.
        /// </summary>
        public virtual int GetEnemyCount => _enemies.Count;

        public Transform Transform => transform;

        public EnemyTemplateCell[] TemplateCells {
            get => templateCells;
            set => templateCells = value;
        }
        public EnemyTemplateDropCell DropCell {
            get => templateDropCell;
            set => templateDropCell = value;
        }

        /// <summary>
        /// Returns null when no template cell is configured or when the spawn fails; the failure is
        /// logged. InitEnemy runs before drop and patrol setup, so the enemy is already in the list
        /// by then.
        /// </summary>
        protected Enemy CreateEnemy(Vector3 pos, bool _fixGenPos, bool setInitPos = true) {
            var prefabCell = GetTemplate(templateCells);
            if (prefabCell == null) {
                return null;
            }

            // The cell resolves to a template according to whether the current level has poison
            // fog.
            var enemy = EnemyGenerator.Instance.ObtainEnemy(this.transform, pos, prefabCell.GetTemplate(PoisonFogService.CheckCurrentLevelHasPoisonFog()), _fixGenPos, setInitPos);
            if(enemy == null) {
                Debug.LogError("未能获取Enemy", this.gameObject);
                return null;
            }
            InitEnemy(enemy);
            InitDrop(enemy);
            InitPatrol(enemy);

            return enemy;
        }


        /// <summary>
        /// Does not call InitEnemy, so the returned enemy is neither set up nor counted. The caller
        /// must register it.
        /// </summary>
        protected Enemy CreateEnemyByTemplateCell(EnemyTemplateCell templateCell, Vector3 pos, bool _fixGenPos, bool setInitPos = true) {
            var enemy = EnemyGenerator.Instance.ObtainEnemy(this.transform, pos, templateCell.GetTemplate(PoisonFogService.CheckCurrentLevelHasPoisonFog()), _fixGenPos, setInitPos);
            if (enemy == null) {
                return null;
            }
            InitDrop(enemy);
            InitPatrol(enemy);

            return enemy;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. After InitEnemy, enemies whose
        /// spawnState is AWAKE or ASLEEP are woken explicitly.
        /// </summary>
        protected async Task<Enemy> CreateEnemyByTemplate(EnemyTemplate template, Vector3 pos, bool _fixGenPos, bool setInitPos = true) {
            var enemy = EnemyGenerator.Instance.ObtainEnemy(this.transform, pos, template, _fixGenPos, setInitPos);
            if (enemy == null) {
                return null;
            }
            InitEnemy(enemy);

            if (enemy.spawnState == EnemySpawnState.AWAKE || enemy.spawnState == EnemySpawnState.ASLEEP)
            {
                (enemy.EnemyController as EnemyController)?.WakeUp();
            }

            InitDrop(enemy);
            InitPatrol(enemy);

            return enemy;
        }

        /// <summary>
        /// 初始化掉落物
        /// </summary>
        private void InitDrop(Enemy enemy)
        {
            // templateDropCell must be assigned. Its visible and hidden drop data each add their
            // own controller when present.
            if (templateDropCell._dropData != null)
            {
                enemy.InitDrop(templateDropCell._dropData, DropType.DT_ITEM);
            }

            if (templateDropCell._hideDropData != null)
            {
                enemy.InitDrop(templateDropCell._hideDropData, DropType.DT_HIDE);
            }
        }

        /// <summary>
        /// 初始化敌人移动路线
        /// </summary>
        private void InitPatrol(Enemy enemy)
        {
            if (patrolPointsRootTrans == null)
            {
                return;
            }

            (enemy.thisCharacter as Undying.GameCharacter.Enemy.IEnemyController).SetPatrolRoot(patrolPointsRootTrans);
        }

        /// <summary>
        /// Same cumulative pick as EnemyGenerator.GetTemplate. For example, rates 2, 2, 4 become
        /// thresholds 0.25, 0.5, 1.0, so a roll of 0.6 picks the third cell.
        /// </summary>
        protected EnemyTemplateCell GetTemplate(EnemyTemplateCell[] cells) {
            if (cells == null || cells.Length == 0) {
                return null;
            }

            CalculateCellsTempRate(cells);

            var compareFlag = UnityEngine.Random.value;
            for (int i = 0; i < cells.Length; i++) {
                if (compareFlag < cells[i]._temp_rate) {
                    return cells[i];
                }
            }

            return cells[cells.Length - 1];
        }
        /// <summary>
        /// Skips recomputation once the first cell holds a positive threshold, so each cell set is
        /// scaled only once. If every _rate is 0, the thresholds become NaN and GetTemplate falls
        /// back to the last cell.
        /// </summary>
        protected void CalculateCellsTempRate(EnemyTemplateCell[] cells) {
            if (cells == null || cells.Length == 0) {
                return;
            }

            if (cells[0]._temp_rate > 0) {
                return;
            }

            float sum = 0.0f;
            for (int i = 0; i < cells.Length; i++) {
                sum += cells[i]._rate;
            }
            var cumulativeRate = 0.0f;
            for (int i = 0; i < cells.Length; i++) {
                cumulativeRate += cells[i]._rate;
                cells[i]._temp_rate = cumulativeRate / sum;
            }
        }



        /// <summary>
        /// Stores new cell objects built from the given ones, not the caller's array. A null array
        /// throws on Length.
        /// </summary>
        public void SetTemplate(EnemyTemplateCell[] newTemplateCell) {
            Int32 cellNum = newTemplateCell.Length;
            EnemyTemplateCell[] tempNewCell = new EnemyTemplateCell[newTemplateCell.Length];

            for (int i = 0; i < cellNum; i++)
            {
                tempNewCell[i] = new EnemyTemplateCell(newTemplateCell[i]);
            }

            this.templateCells = tempNewCell;
        }

        /// <summary>
        /// Affects only later spawns. Enemies already spawned keep the drop controllers they were
        /// given.
        /// </summary>
        public void SetDrop(EnemyTemplateDropCell dropCell) {
            this.templateDropCell = dropCell;
        }

        public List<Enemy> GetEnemies => _enemies;

        protected List<Enemy> _enemies = new List<Enemy>();

        protected void AddEnemy(Enemy enemy) {
            _enemies.Add(enemy);
        }

        /// <summary>
        /// Called from Enemy.OnDeath. List.Remove takes out the first match and ignores enemies
        /// that are not in the list.
        /// </summary>
        public void RemoveEnemy(Enemy enemy) {
            _enemies.Remove(enemy);
        }

        protected void InitEnemy(Enemy enemy, bool inHerd = false) {
            // Passes this generator to the enemy so its OnDeath can unregister, then adds the
            // enemy to the list.
            enemy.InitEnemy(this, inHerd);
            AddEnemy(enemy);
        }

        #region override
        /// <summary>
        /// Does nothing by default. Subclasses override it to decide when and how to spawn.
        /// </summary>
        public virtual void StartSpawn() {
            // 返回给生成器，不必负责生成具体逻辑
        }

        #endregion

    }
}
