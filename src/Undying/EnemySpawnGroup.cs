/*
 * A serializable wave description that turns a set of cells into live enemies. SpawnGroup builds
 * the cells either as an automatic grid or from the children of a root. It shifts each cell by a
 * random offset, picks random empty cells, moves each pick onto the NavMesh, and creates one enemy
 * per cell from templates, one after another. Each enemy is stored in its cell, put to sleep if
 * the spawn state asks for it, and linked to the generator. Cell occupancy drives the enemy count;
 * a separate list tracks the enemies added and removed. The two actor classes at the end are the
 * serialized save state for generators.
 */
using SF;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using Undying.Constants;
using Undying.GameCharacter.Enemy;
using Undying.Actor;

namespace Undying
{
    [Serializable]
    public class EnemySpawnGroup
    {
        private enum EnemyPosType
        {
            Auto = 0,
            Manual = 1,
        }

        /// <summary>
        /// A reference type, so picking cells into a new list and updating them also updates the
        /// entries in _posList. _index is the cell's position in _posList.
        /// </summary>
        public class PosCell
        {
            public int _index;
            public Vector3 _pos;
            public Enemy _enemy;

            /// <summary>
            /// A cell is free again once its enemy is gone or dead.
            /// </summary>
            public bool emptyFlag => _enemy == null || _enemy.IsDead;
        }
        [SerializeField] EnemyTemplateCell[] templateCells;
        [SerializeField] EnemyTemplateDropCell templateDropCell;
        [SerializeField] int _spawnCount;
        public Transform _centerTrans;
        [SerializeField] EnemyPosType _enemyPosType;
        [SerializeField] float _randomOffset_x;
        [SerializeField] float _randomOffset_z;
        [SerializeField] public bool _checkAutoPosEmptyFlag = true;
        /// <summary>
        /// Added to a cell's position before the occupancy box check, so the check does not test
        /// exactly at ground height.
        /// </summary>
        [SerializeField] public Vector3 _checkAutoPosEnmtyOffsetRange = new Vector3(0, 0.2f, 0);
        [SerializeField] public float _size;
        [SerializeField] public float _xCount;
        [SerializeField] public float _zCount;
        [SerializeField] EnemySpawnState _spawnState;
        public EnemySleepSet _sleepSet;
        [SerializeField] Transform patrolPointsRootTrans;

        public bool inspector_isAutoPos => _enemyPosType == EnemyPosType.Auto;
        List<PosCell> _posList = new List<PosCell>();
        List<Enemy> _enemies = new List<Enemy>();

        /// <summary>
        /// Rebuilds the cell list on every call, so occupancy from an earlier spawn is dropped.
        /// When no center is set, the root is the center.
        /// </summary>
        public async Task SpawnGroup(IEnemyGenerator genBase, Transform root, bool alwaysUpdate)
        {
            var centerTrans = _centerTrans == null ? root : _centerTrans;
            this.Init_PosList(centerTrans);
            await this.GenerateEnemies(genBase, root, _spawnCount, alwaysUpdate);
        }

        /// <summary>
        /// Enemies are created one at a time, each awaited in turn. A failed creation leaves its
        /// cell empty and the loop goes on to the next cell.
        /// </summary>
        private async Task GenerateEnemies(IEnemyGenerator genBase, Transform root, int count, bool alwaysUpdate)
        {
            var emptyPos = this.GetEmptyPosCells();
            var allRst = new List<PosCell>();
            SUtils.RandomValues(emptyPos, allRst, count);
            for (int i = 0; i < allRst.Count; ++i)
            {
                var posCell = allRst[i];
                // Snaps the cell to the NavMesh within 1 unit. If no point is found, the offset
                // position is used as it is.
                if (NavMesh.SamplePosition(posCell._pos, out var hit, 1.0f, 1))
                {
                    posCell._pos = hit.position;
                }

                var enemy = await this.GenerateZombie(root, posCell, true);
                if (enemy == null)
                {
                    continue;
                }
                this.InitEnemy(genBase, enemy, false, alwaysUpdate);
            }
            this.RefreshEnemyCount();
        }

        private async Task<Enemy> GenerateZombie(Transform root, PosCell posCell, bool _fixGenPos)
        {
            var newZom = await CreateEnemyFromTemplate(root, posCell._pos, _fixGenPos, true);
            if (newZom == null)
            {
                return null;
            }
            this.SetEnemyToPosCell(posCell._index, newZom);
            // SetEnemyState is not awaited. If it has to wait for the effect state controller, the
            // sleep state is set only after this method returns.
            this.SetEnemyState(newZom);
            return newZom;
        }

        /// <summary>
        /// Indices are assigned after building so that SetEnemyToPosCell can find a picked cell by
        /// its _index.
        /// </summary>
        public void Init_PosList(Transform root)
        {
            _posList.Clear();
            switch (_enemyPosType)
            {
                case EnemyPosType.Auto:
                    CreatePosList_Auto(_posList, root);
                    break;
                case EnemyPosType.Manual:
                    CreatePosList_Manual(_posList, root);
                    break;
            }

            this.CreatePosOffset(_posList);


            for (int i = 0; i < _posList.Count; i++)
            {
                _posList[i]._index = i;
            }
        }

        /// <summary>
        /// Each direct child of the root becomes one cell at the child's world position.
        /// </summary>
        private void CreatePosList_Manual(List<PosCell> posList, Transform root)
        {
            for (var f = 0; f < root.childCount; f++)
            {
                var child = root.GetChild(f);
                var cell = new PosCell();
                cell._pos = child.position;
                posList.Add(cell);
            }
        }

        /// <summary>
        /// Builds the grid with the outer loop stepping -x and the inner loop stepping +z. Example:
        /// size 2 with 2 by 2 cells gives offsets (0,0,0), (0,0,2), (-2,0,0) and (-2,0,2). When the
        /// check is on, only cells that the box check reports as empty are kept.
        /// </summary>
        private void CreatePosList_Auto(List<PosCell> posList, Transform root)
        {
            bool CheckAutoPosEmpty(Vector3 pos, float size)
            {
                pos += _checkAutoPosEnmtyOffsetRange;
                return AIUtils.CheckPosEmptyBox(null, pos, size, 1 | GameConstants.ENEMY_LAYER_MASK);
            }

            var emptyFlags = new bool[(int)(_xCount * _zCount)];
            var flagCounter = 0;
            for (var f = 0; f < _xCount; f++)
            {
                for (var f2 = 0; f2 < _zCount; f2++)
                {
                    var pos = root.position;
                    pos += new Vector3(-f * _size, 0, f2 * _size);

                    if (_checkAutoPosEmptyFlag)
                    {
                        if (CheckAutoPosEmpty(pos, _size))
                        {
                            emptyFlags[flagCounter] = true;
                            var emptyPos = new PosCell();
                            emptyPos._pos = pos;
                            emptyPos._enemy = null;
                            posList.Add(emptyPos);
                        }
                    }
                    else
                    {
                        emptyFlags[flagCounter] = true;
                        var emptyPos = new PosCell();
                        emptyPos._pos = pos;
                        emptyPos._enemy = null;
                        posList.Add(emptyPos);
                    }
                    flagCounter++;
                }
            }
        }

        /// <summary>
        /// Adds a uniform random shift in x and z within the configured ranges; y does not change.
        /// </summary>
        private void CreatePosOffset(List<PosCell> posList)
        {
            for (int i = 0; i < posList.Count; i++)
            {
                var pcell = posList[i];
                var pos = pcell._pos;
                pos += new Vector3(UnityEngine.Random.Range(-_randomOffset_x, _randomOffset_x), 0, UnityEngine.Random.Range(-_randomOffset_z, _randomOffset_z));
                pcell._pos = pos;
                posList[i] = pcell;
            }
        }

        /// <summary>
        /// An occupied cell is not overwritten: the error is logged and the existing enemy stays.
        /// </summary>
        private void SetEnemyToPosCell(int index, Enemy e)
        {
            var targetStruct = _posList[index];
            if (!targetStruct.emptyFlag)
            {
                SLog.Error("err targetStruct not empty : " + index);
                return;
            }

            targetStruct._enemy = e;
        }

        /// <summary>
        /// A negative count returns all empty cells in list order. A positive count stops after
        /// that many; for example, 2 returns the first two. A count of 0 still returns one cell.
        /// </summary>
        private List<PosCell> GetEmptyPosCells(int count = -1)
        {
            var emptyList = new List<PosCell>();
            var all = (count < 0);
            for (int i = 0; i < _posList.Count; i++)
            {
                var cell = _posList[i];
                if (cell.emptyFlag)
                {
                    emptyList.Add(cell);
                    if (!all)
                    {
                        count -= 1;
                        if (count <= 0)
                        {
                            break;
                        }
                    }
                }
            }
            return emptyList;
        }

        /// <summary>
        /// Counted again from the cells on every read, so dead enemies stop counting right away.
        /// </summary>
        public int GetEnemyCount => RefreshEnemyCount();

        public List<Enemy> GetEnemies => _enemies;

        private void AddEnemy(Enemy enemy)
        {
            _enemies.Add(enemy);
        }

        public void RemoveEnemy(Enemy enemy)
        {
            _enemies.Remove(enemy);
        }

        /// <summary>
        /// AlwaysUpdate is set before the enemy's own initialisation. Passing the generator lets
        /// the enemy read its animations and positions through IEnemyGenerator, and the enemy is
        /// then woken and added to the list.
        /// </summary>
        private void InitEnemy(IEnemyGenerator genBase, Enemy enemy, bool inHerd, bool alwaysUpdate)
        {
            if (alwaysUpdate)
            {
                if (enemy.EnemyController is EnemyController ss)
                {
                    ss.AlwaysUpdate = true;
                }
            }
            this.InitPatrol(enemy);
            enemy.InitEnemy(genBase, inHerd);
            (enemy.EnemyController as EnemyController).WakeUp();
            this.AddEnemy(enemy);
        }

        private void InitPatrol(Enemy enemy)
        {
            if (patrolPointsRootTrans == null)
            {
                return;
            }
            ((IEnemyController)enemy.thisCharacter).SetPatrolRoot(this.patrolPointsRootTrans);
        }

        /// <summary>
        /// Only None and Sleep change anything beyond spawnState. The agent is turned off and the
        /// rotation is optionally taken from the generation point. The method then waits frame by
        /// frame until the effect state controller exists before switching to Sleep.
        /// </summary>
        private async void SetEnemyState(Enemy enemy)
        {
            enemy.spawnState = _spawnState;
            switch (_spawnState)
            {
                case EnemySpawnState.None:
                case EnemySpawnState.Sleep:
                {
                    enemy.GetComponent<NavMeshAgent>().enabled = false;
                    if (_sleepSet.useGenPointRotation)
                    {
                        enemy.transform.localEulerAngles = _sleepSet.genPoint.localEulerAngles;
                    }

                    var ec = enemy.EnemyController as EnemyController;
                    while (ec.GetEffectStateController == null)
                    {
                        await Task.Yield();
                    }
                    ec.GetEffectStateController.TryChangeState(EnemyState.Sleep, 0);
                    break;
                }
                default:
                    break;
            }
        }

        private int RefreshEnemyCount()
        {
            var counter = 0;
            for (int i = 0; i < _posList.Count; i++)
            {
                if (!_posList[i].emptyFlag)
                {
                    counter++;
                }
            }
            return counter;
        }

        /// <summary>
        /// No template means no enemy. The template variant used depends on whether the current
        /// level has poison fog.
        /// </summary>
        private async Task<Enemy> CreateEnemyFromTemplate(Transform root, Vector3 pos, bool _fixGenPos, bool setInitPos)
        {
            var template = EnemyGenerator.GetTemplate(templateCells);
            if (template == null)
            {
                return null;
            }
            return await EnemyGenerator.CreateEnemyByTemplate(root, templateDropCell, null, template.GetTemplate(PoisonFogService.CheckCurrentLevelHasPoisonFog()), pos, _fixGenPos, setInitPos);
        }
    }

    /// <summary>
    /// Saved wave progress. _nextTimeStamp is in game total seconds, and 0 means no refresh is
    /// pending.
    /// </summary>
    [Serializable]
    public class EnemyGroupGeneratorV2Actor : GameActor
    {
        public bool _allWaveDone;
        public int _nextTimeStamp;
    }

    [Serializable]
    public class EnemyGroupGeneratorActor : GameActor
    {
        public int _existsCount;
        public float _lastSecond;
        public float _nextSecond;
        public int _lastStartDay;
        public float _notFullTimeStamp;
    }
}
