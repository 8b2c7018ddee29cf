/*
 * Spawns a one-off herd of enemies on a jittered grid once the game has started, and can walk the
 * herd through patrol points. Awake registers the object with ZombieService. The Start coroutine
 * waits for GameStarted and asks ZombieService whether the current location has a herd, with
 * _forceSpawn overriding a negative answer. If there is a herd, it sets up the patrol, installs
 * the template cells and spawns HerdCount enemies into free cells. This class spawns only from
 * Start; afterwards Update just advances the patrol timer and pushes each new point to the
 * enemies' AI controllers.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using SF;
using System;
using System.Collections;
using System.Collections.Generic;
using Undying;
using Undying.Actor;
using Undying.AI;
using Undying.Constants;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Undying
{
    public class EnemyHerdGenerator : EnemyGeneratorBase {
        
        #region Private Field
        [SerializeField]
        private EnemyTemplateCellGroup cellGroup;
        
        /// <summary>
        /// The requested herd size; enemies can only go into cells from the empty list.
        /// </summary>
        [SerializeField]
        private int HerdCount = 75;
        
        //O—————O———————O AutoSetting O——————O———————O
        [SerializeField]
        float _randomOffset_x;
        [SerializeField]
        float _randomOffset_z;
        public float _size;
        /// <summary>
        /// Grid spacing for cells, and the box size for the emptiness probe.
        /// </summary>
        public float _xCount;
        /// <summary>
        /// Used as float loop bounds, so 2.5 yields three rows.
        /// </summary>
        public float _zCount;

        /// <summary>
        /// Spawns the herd even when ZombieService reports no herd at this location.
        /// </summary>
        [SerializeField] bool _forceSpawn;
        #endregion
        
        #region Back Value
        /// <summary>
        /// A reference type, so edits through a local variable reach the entry in _posList.
        /// </summary>
        public class PosCell
        {
            public int _index; //索引值

            public Vector3 _pos; //生成坐标
            
            public Enemy _enemy;

            /// <summary>
            /// A dead enemy frees its cell.
            /// </summary>
            public bool emptyFlag => _enemy == null || _enemy.IsDead;
        }

        List<PosCell> _posList = new();

        public bool _checkAutoPosEmptyFlag = true;

        public Vector3 _checkAutoPosEnmtyOffsetRange = new Vector3(0, 0.2f, 0);
        
        List<PosCell> _tempPosCells = new();
        
        List<PosCell> _outputCells = new();

        //部队群系
        [SerializeField] PatrolPointRoot _patrolRoot;
        /// <summary>
        /// Set only when a patrol root with at least one point exists; Update does nothing without
        /// it.
        /// </summary>
        bool hasPatrol;
        
        #endregion


        #region Main
        private void Awake() {
            // Registration happens in Awake, before Start's wait, so the generator is known to
            // ZombieService even when no herd spawns.
            ZombieService.RegistHerdGenerator(gameObject);
        }

        IEnumerator Start() {
            // Spawning waits until the game state reaches GameStarted.
            yield return new WaitUntil(() => GameStateService.CurrentGameState == GameState.GameStarted);

            // The location id is resolved from the current level id.
            bool hasHerd = ZombieService.CheckLocationHasHerd(GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId()));
            if (!hasHerd && _forceSpawn) {
                hasHerd = true;
            }
            if (hasHerd)
            {
                // The patrol is set up before spawning, so SetPoint(0) pushes the first point only
                // to enemies already listed by GetEnemies.
                TrySetHerdPatrol();
                if (cellGroup!=null) {
                    // Template cells are replaced only when a cell group is assigned.
                    SetTemplate(cellGroup._cells);    
                }
                InitGroup();
            }
        }

        /// <summary>
        /// 组初始化
        /// </summary>
        async void InitGroup()
        {
            // Cells must exist before GenerateEnemies picks from them.
            Init_PosList();

            GenerateEnemies(HerdCount);
        }

        /// <summary>
        /// 村子没有僵尸时，开始生成敌人逻辑
        /// </summary>
        void GenerateEnemies(int count)
        {

            var emptyCells = GetEmptyPosCells();
            SUtils.RandomValues(emptyCells, _outputCells, count);

            // The first figure is the number of empty cells, the second the number picked, and the
            // third the count requested.
            Debug.LogFormat("{3} Create Enemies: Total Pos Cell {0}, Avalaible Pos Cell {1}, Create Count {2}", emptyCells.Count, _outputCells.Count, count, this.name);

            for (int i = 0; i < _outputCells.Count; i++)
            {
                var cell = _outputCells[i];
                
                //保证生成位置在烘焙寻路范围上
                if (NavMesh.SamplePosition(cell._pos,out var ee,1f, 1))
                {
                    // Snaps to the NavMesh within 1 unit; if there is no hit, the raw cell
                    // position is used.
                    cell._pos = ee.position;
                }
                
                GenerateZombie(cell,true);
            }
        }

        /// <summary>
        /// 获取空闲状态Struct
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        List<PosCell> GetEmptyPosCells(int count=-1)
        {
            // A negative count returns every empty cell; a count of 0 still returns one cell,
            // because the decrement comes after adding.
            _tempPosCells.Clear();

            var _emptyCell = count < 0;

            for (int i = 0; i < _posList.Count; i++)
            {
                var cell = _posList[i];
                if (cell.emptyFlag)
                {
                    _tempPosCells.Add(cell);

                    if (!_emptyCell)
                    {
                        if ((--count) <= 0)
                        {
                            break;
                        }
                    }
                }
            }

            // A shared scratch list that the next call overwrites.
            return _tempPosCells;
        }

        /// <summary>
        /// 生成敌人逻辑
        /// </summary>
        /// <param name="posCell"></param>
        Enemy GenerateZombie(PosCell posCell ,  bool _fixGenPos)
        {
            var e = CreateEnemy(posCell._pos, _fixGenPos, true);
            
            // The enemy is assigned to its cell before InitEnemy runs.
            SetEnemyToPosCell(posCell._index,e);
            InitEnemy(e, true);

            // Enemies that come out in a waiting-spawn state are woken at once.
            if (e.spawnState == EnemySpawnState.InWaitingSpawnPoint ||
                e.spawnState == EnemySpawnState.OutWaitingSpawnPoint)
            {
                (e.EnemyController as EnemyController)?.WakeUp();
            }

            return e;
        }

        /// <summary>
        /// Refuses a cell that still holds a living enemy and logs the index.
        /// </summary>
        void SetEnemyToPosCell(int index, Enemy e) {
            PosCell _struct = _posList[index];

            if (!_struct.emptyFlag)
            {
                SLog.Error("err targetStruct not empty : "+index);
                return;
            }

            _struct._enemy = e;
        }
        
        /// <summary>
        /// 初始化位置数据列表
        /// </summary>
        void Init_PosList()
        {
            _posList.Clear();

            CreatePosList_Auto(_posList);

            // Every cell gets a second random offset on top of the jitter from layout.
            CreatePosOffset(_posList);

            // Indexes are assigned after filtering, so they match list positions.
            for (int i = 0; i < _posList.Count; i++)
            {
                _posList[i]._index = i;
            }

        }

        /// <summary>
        /// 创建目标位置Enemy列表
        /// </summary>
        /// <param name="posList">posList</param>
        void CreatePosList_Auto(List<PosCell> posList)
        {
            for (int i = 0; i < _xCount; i++)
            {
                for (int j = 0; j < _zCount; j++)
                {
                    //获取需要生成的坐标
                    Vector3 tRound = this.transform.position;

                    // Steps -x per i and +z per j in world axes. Example: _size 3, i 2, j 1 gives
                    // an offset of (-6, 0, 3).
                    tRound += new Vector3(-i * _size, 0, j * _size);
                    
                    tRound += new Vector3( Random.Range(-_randomOffset_x, _randomOffset_x), 0, Random.Range(-_randomOffset_z, _randomOffset_z));
                    
                    // With probing on, occupied spots are skipped, so the grid can yield fewer
                    // cells.
                    if (_checkAutoPosEmptyFlag)
                    {
                        if (CheckAutoPosEmpty(tRound, _size))
                        {
                            PosCell _struct = new PosCell();
                            _struct._pos = tRound;
                            _struct._enemy = null;
                            posList.Add(_struct);
                        }
                    }
                    else
                    {
                        PosCell _struct = new PosCell();
                        _struct._pos = tRound;
                        _struct._enemy = null;
                        posList.Add(_struct);
                    }

                }
            }
        }

        /// <summary>
        /// 创建位置偏移信息
        /// </summary>
        /// <param name="posList">params： List<PosCell></param>
        void CreatePosOffset(List<PosCell> posList)
        {
            for (int i = 0; i < posList.Count; i++)
            {
                PosCell cell = posList[i];
                
                Vector3 tRound = cell._pos;

                tRound += new Vector3( Random.Range(-_randomOffset_x, _randomOffset_x), 0, Random.Range(-_randomOffset_z, _randomOffset_z));

                cell._pos = tRound;
                posList[i] = cell;
            }
        }

        bool CheckAutoPosEmpty(Vector3 pos, float size)
        {
            pos += _checkAutoPosEnmtyOffsetRange;
            // Unlike EnemyGroupGenrator, this probe checks only the enemy layers.
            return AIUtils.CheckPosEmptyBox(null, pos, size, GameConstants.ENEMY_LAYER_MASK);
        }
        #endregion


        #region 群系部队巡逻

        public bool HasHerdPatrol => hasPatrol;

        void TrySetHerdPatrol() {
            if (_patrolRoot != null)
            {
                // The root's point list is kept as is, not copied, and is cycled in order.
                var pathPoints = _patrolRoot.GetPoints;
                if (pathPoints.Count > 0)
                {
                    hasPatrol = true;
                    list_points = pathPoints;
                    SetPoint(0);
                }
            }
        }

        /// <summary>
        /// Wraps to the first point after the last. Example with 3 points: 0, 1, 2, 0, and so on.
        /// </summary>
        void NextPoint() {
            if (list_points.Count > 0) {
                var nextIndex = _currentIndex + 1;
                nextIndex = nextIndex < list_points.Count ? nextIndex : 0;
                SetPoint(nextIndex);
            }
        }

        void SetPoint(int index) {
            _currentIndex = index;
            var p = list_points[_currentIndex];
            // The stay time becomes the countdown that Update decrements.
            currentTimeCount = p.stayTime;

            HerdPatrolPointPos = p.pos;

            // The new point goes to every enemy that has both an EnemyController and an
            // EnemyAIController.
            foreach (var z in GetEnemies) {
                if (z.EnemyController is EnemyController ec) {
                    if (ec.GetEnemyAiController is EnemyAIController eAic) {
                        eAic.SetHerdPatrolPointPos(HerdPatrolPointPos);    
                    }
                }
            }
        }

        int _currentIndex;
        List<PatrolPoint> list_points = new();
        public Vector3 HerdPatrolPointPos;
        float currentTimeCount;
        
        void Update() {
            if (!hasPatrol) return;
            // Counts down in real frame time; when it reaches 0 or below, Update moves to the next
            // point, which resets the countdown.
            currentTimeCount-= Time.deltaTime;
            if (currentTimeCount <= 0) {
                NextPoint();
            }
        }
        #endregion
    }
}
