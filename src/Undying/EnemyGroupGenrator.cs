/*
 * Keeps a saved group of enemies on a set of spawn cells and tops the group back up as game time
 * passes. Nothing happens until an actor is bound and the EnemyGenerator singleton exists. The
 * first Update after that picks the generation data for the current day and builds the cells,
 * either as a grid or from the child transforms. It then spawns the saved count plus whatever
 * accrued while the player was away, or the initial count. Each frame the live count is recomputed
 * from the cells into the actor, and a drop below the target starts the not-full timestamp that
 * the next load uses for catch-up.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using SF;
using System;
using System.Collections.Generic;
using Undying;
using Undying.Actor;
using Undying.AI;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Undying
{
    /// <summary>
    /// GetSerializedId reads the save id from the required GuidComponent.
    /// </summary>
    [RequireComponent(typeof(GuidComponent))]
    public class EnemyGroupGenrator : EnemyGeneratorBase, IActorBehaviour<EnemyGroupGeneratorActor>
    {
        const string TAG = "EnemyGroupGenrator";
        
        #region Private Field
        /// <summary>
        /// Day-based data sets. CheckGenerateData copies the chosen set's config into _config, so
        /// the serialized _config below applies only when no set is chosen.
        /// </summary>
        [SerializeField]
        private EnemyGenerateDataGroup _dataGroup; //在该区域激活的条件数据组
        /// <summary>
        /// All counts and intervals are read from this. Every accessor except the target and init
        /// counts returns 0 when it is null.
        /// </summary>
        [SerializeField]
        private EnemyGenerateConfig _config; //运行时生效的生成配置
        /// <summary>
        /// When true, InitGroup runs from EnableGenerator on the first Update after binding, and
        /// InitGroupGeneratorManual returns without doing anything.
        /// </summary>
        public bool _createOnAwake;     //是否在场景激活时就生成敌人组

        //O————O————————O Modify Setting O————————O————O
        enum EnemyPosType
        {
            Auto    ,
            Manual  ,
        }
        /// <summary>
        /// Auto lays out a grid around this transform; Manual makes one cell per child transform.
        /// </summary>
        [SerializeField]
        EnemyPosType _enemyPosType; 
        
        
        //O—————O———————O AutoSetting O——————O———————O
        [SerializeField]
        float _randomOffset_x; 
        /// <summary>
        /// Jitter half-ranges: each offset is drawn from [-value, value] on world x and z.
        /// </summary>
        [SerializeField]
        float _randomOffset_z;
        /// <summary>
        /// Grid spacing for Auto cells, and also the box size passed to the emptiness probe.
        /// </summary>
        public float _size;
        /// <summary>
        /// Used as float loop bounds, so a value of 2.5 yields rows 0, 1 and 2.
        /// </summary>
        public float _xCount;
        public float _zCount;
        
        //O—————O——————O Value O——————O———————O
        [Header("Private")]
        private GroupGenratorState _currState;

        /// <summary>
        /// Persistent state. It is null until Bind, and EnemyCount, initializedFlag and the refresh
        /// code all dereference it.
        /// </summary>
        [SerializeField]
        EnemyGroupGeneratorActor _actor;

        private EnemyGenerateData currentData;
        #endregion

        #region Back Value
        /// <summary>
        /// A reference type, so edits made through a local variable or through _outputCells change
        /// the same object that is held in _posList.
        /// </summary>
        public class PosCell
        {
            public int _index; //索引值

            public Vector3 _pos; //生成坐标
            
            public Enemy _enemy;

            /// <summary>
            /// A cell whose enemy has died counts as free again and can be refilled.
            /// </summary>
            public bool emptyFlag => _enemy == null || _enemy.IsDead;
        }
        
        //目标数量
        int Get_generate_target_count => _config._targetCount;
        
        int Get_generate_init_count => _config._initCount;
        
        int Get_generate_per_create_count => _config==null ? 0 : _config._perGenerateCount;
        
        /// <summary>
        /// Example: _generateMinute 2 with a speed scale of 2 gives 2 * 0.5 * 60 = 60 seconds; a
        /// larger scale shortens the interval.
        /// </summary>
        float Get_generate_second => _config == null ? 0 : _config._generateMinute * (1f/DifficultyService.GetZombieGenerateSpeedScale()) *60;

        public EnemyGenerateConfig GenerateSetting => _config;

        /// <summary>
        /// When false, InitGroup spawns the init count and skips the saved-count and elapsed-time
        /// catch-up.
        /// </summary>
        public bool _saveFlag = true;

        /// <summary>
        /// Copied onto each spawned enemy's EnemyController in GenerateZombie.
        /// </summary>
        [SerializeField] bool alwaysUpdate;
        /// <summary>
        /// Copied onto each spawned ZombieEnemyController in GenerateZombie.
        /// </summary>
        [SerializeField] bool isForBWZEvent;
        /// <summary>
        /// Rebuilt by Init_PosList. Each cell's _index equals its position here, which
        /// SetEnemyToPosCell relies on.
        /// </summary>
        List<PosCell> _posList = new();

        public bool _checkAutoPosEmptyFlag = true;

        /// <summary>
        /// Added to the probe position before the emptiness check; the default lifts it 0.2 on y.
        /// </summary>
        public Vector3 _checkAutoPosEnmtyOffsetRange = new Vector3(0, 0.2f, 0);
        
        /// <summary>
        /// Scratch list returned by GetEmptyPosCells and overwritten on each call.
        /// </summary>
        List<PosCell> _tempPosCells = new();
        
        /// <summary>
        /// Filled with the cells GenerateEnemies picks to spawn into.
        /// </summary>
        List<PosCell> _outputCells = new();
        #endregion

        #region IActorBehaviour Implement
        /// <summary>
        /// Set by Bind. Together with _inited, it makes EnableGenerator run exactly once, after
        /// binding.
        /// </summary>
        private bool _binded;
        
        private bool _inited;
        
        /// <summary>
        /// Hashed from the GameObject name, so two generators with the same name share an id.
        /// </summary>
        public int GetActorId()
        {
            return Animator.StringToHash(name);
        }

        public IActor GetNewActor()
        {
            return new EnemyGroupGeneratorActor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }
        public bool TryBind(IActor actor)
        {
            if (actor is EnemyGroupGeneratorActor groupGeneratorActor)
            {
                Bind(groupGeneratorActor);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Save id taken from the GUID. Without the component, it logs an error and falls back to
        /// the bytes of Guid.Empty.
        /// </summary>
        public byte[] GetSerializedId()
        {
            var guidComponent = GetComponent<GuidComponent>();
            if (guidComponent == null)
            {
                Debug.LogError($"Actor {name} 上没有GuidComponent 组件,无法存档", gameObject);
                Guid _guid = Guid.Empty;
                return _guid.ToByteArray();
            }

            return guidComponent.GetGuid().ToByteArray();
        }
        #endregion
        
        #region Actor Implement
        public bool Bound => _actor != null;
        /// <summary>
        /// Same result as GetNewActor, but typed.
        /// </summary>
        public EnemyGroupGeneratorActor Get_NewActor()
        {
            return new EnemyGroupGeneratorActor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }
        

        public void Bind(EnemyGroupGeneratorActor actor)
        {
            _actor = actor;
            _binded = true;
        }
        #endregion

        public override int GetEnemyCount => EnemyCount;

        /// <summary>
        /// The persisted count, current only as of the last RefreshEnemyCount.
        /// </summary>
        public int EnemyCount => _actor._existsCount;
        
        /// <summary>
        /// Becomes positive once SpawnEnemiesOnLoad stamps _lastSecond. Writing -1 makes the next
        /// spawn use the init count instead of catch-up.
        /// </summary>
        bool initializedFlag => _actor._lastSecond > 0;

        #region Life

        /// <summary>
        /// Order matters: CheckGenerateData picks _config and may reset _lastSecond before the
        /// herd-refresh check and InitGroup read them.
        /// </summary>
        private void EnableGenerator()
        {
            _inited = true;
            CheckGenerateData();

            var _currentLevelID = LevelService.GetCurrentLevelId();
            _currentLevelID = "Level_" + _currentLevelID;

            // A level flagged for herd refresh discards the saved progress, so the group is
            // rebuilt from its init count.
            if (LevelService.CheckLevelShouldDoHerdRefresh(_currentLevelID))
            {
                //强制刷新下次生成时间
                _actor._lastSecond = -1;
            }

            if (_createOnAwake)
            {
                InitGroup();
            }
        }

        /// <summary>
        /// Nothing runs until the EnemyGenerator singleton exists.
        /// </summary>
        private void Update()
        {
            if (EnemyGenerator.Instance==null)
                return;

            //第1调用时，确保先获取到数据再初始化生成器
            if (_binded && !_inited)
            {
                EnableGenerator();
            }

            UpdateGeneratorState();
        }
        #endregion

        #region Main
        /// <summary>
        /// 组初始化
        /// </summary>
        void InitGroup()
        {
            // Cells must be built first, because both spawn paths pick from empty cells.
            Init_PosList();

            if (_saveFlag)
            {
                SpawnEnemiesOnLoad();
            }
            else
            {
                GenerateEnemies(Get_generate_init_count);
            }

        }

        /// <summary>
        /// 手动触发生成组
        /// </summary>
        public void InitGroupGeneratorManual() {
            // Groups that build themselves in EnableGenerator are not built a second time here.
            if (_createOnAwake) return;

            InitGroup();
        }

        /// <summary>
        /// Example: target 10, per-create 2, 3 saved, interval 60 s, 250 s since the not-full
        /// stamp. That gives 4 whole intervals, 4 * 2 + 3 = 11, clamped to 10, so the group is full
        /// and the stamp is cleared.
        /// </summary>
        void SpawnEnemiesOnLoad() {
            int createCount = 0;
            GroupGenratorState outState = GroupGenratorState.EnemyFull; //考虑增量生成敌人过程中突然关闭游戏,取走现场状态 WaitCreateEnemy;
            int fullCount = Get_generate_target_count; //全村总怪
            int increment_generate_group_count = 0;
            // The game time at which the group last became not full; 0 means no stamp is held.
            float timeStamp = _actor._notFullTimeStamp;
            
            if (this.initializedFlag) {
                if (_actor._existsCount < fullCount)
                {
                    float _second = TimeService.GetGameTotalSeconds() - timeStamp;
                    float _cd = Get_generate_second;
                    // Whole intervals elapsed; the fractional remainder is kept by moving the
                    // stamp forward below.
                    increment_generate_group_count = (int)(_second / _cd);

                    createCount = increment_generate_group_count * Get_generate_per_create_count + _actor._existsCount;
                    createCount = Mathf.Clamp(createCount, 0,fullCount);
                }
                else
                {
                    createCount = _actor._existsCount;
                }
            }
            else
            {
                // First spawn, or spawn after a forced reset: use the configured initial count.
                createCount = Get_generate_init_count;
            }


            if (createCount >= fullCount) {
                ClearTimeStamp();
                outState = GroupGenratorState.EnemyFull;
            }
            else
            {
                if (increment_generate_group_count >= 1) {
                    // Clearing first is needed because UpdateNotFullTimeStamp only writes when the
                    // stamp is 0 or below. Example: stamp 1000, 2 intervals of 60 s gives a new
                    // stamp of 1120, so leftover time still counts.
                    ClearTimeStamp();
                    float _increment_timeStamp = timeStamp + increment_generate_group_count * Get_generate_second;
                    UpdateNotFullTimeStamp(_increment_timeStamp);
                }
                else {
                    // No whole interval has passed, so keep the existing stamp, or start one now
                    // if none is held.
                    UpdateNotFullTimeStamp();
                }
                outState = GroupGenratorState.WaitCreateEnemy;
            }

            // Stamping the spawn time makes initializedFlag true for later loads.
            _actor._lastSecond = TimeService.GetGameTotalSeconds();
            
            // Init_PosList has just made every cell empty, so createCount also covers the enemies
            // that existed when the game was saved.
            GenerateEnemies(createCount);
                
            _currState = outState;

        }

        /// <summary>
        /// Keeps the earliest not-full moment: it does nothing when a stamp is already held. A t of
        /// 0 or below means the current game time.
        /// </summary>
        void UpdateNotFullTimeStamp(float t = -1) {
            if (_actor._notFullTimeStamp <= 0) {
                var _g = TimeService.GetGameTotalSeconds();
                _actor._notFullTimeStamp = t <= 0 ? _g : t;    
            }
        }

        void ClearTimeStamp() {
            _actor._notFullTimeStamp = 0;
        }

        #region Pos List
        /// <summary>
        /// 初始化位置数据列表
        /// </summary>
        void Init_PosList()
        {
            _posList.Clear();

            switch (_enemyPosType)
            {
                case EnemyPosType.Auto:
                    CreatePosList_Auto(_posList);
                    break;
                case EnemyPosType.Manual:
                    CreatePosList_Manual(_posList);
                    break;
            }

            // Jitter is applied to every cell here, so Auto cells, already jittered during layout,
            // get a second independent offset.
            CreatePosOffset(_posList);

            // Indexes are assigned after filtering, so they match list positions.
            for (int i = 0; i < _posList.Count; i++)
            {
                _posList[i]._index = i;
            }

        }
        
        /// <summary>
        /// 生成目标区域的所有ZombiePosList
        /// </summary>
        /// <param name="posList">posList</param>
        void CreatePosList_Manual(List<PosCell> posList)
        {
            // One cell per direct child, in child order. It writes into _posList, which is the
            // list Init_PosList passes in.
            for (int i = 0; i < transform.childCount; i++)
            {
                var target = transform.GetChild(i);
                PosCell _struct = new PosCell();
                _struct._pos = target.position;
                _posList.Add(_struct);
            }
        }

        /// <summary>
        /// 创建目标位置Enemy列表
        /// </summary>
        /// <param name="posList">posList</param>
        void CreatePosList_Auto(List<PosCell> posList)
        {
            // Steps -x per i and +z per j in world axes from this position. Example: _size 2, i 1,
            // j 3 gives an offset of (-2, 0, 6) before jitter.
            for (int i = 0; i < _xCount; i++)
            {
                for (int j = 0; j < _zCount; j++)
                {
                    //获取需要生成的坐标
                    Vector3 tRound = this.transform.position;

                    tRound += new Vector3(-i * _size, 0, j * _size);
                    
                    tRound += new Vector3( Random.Range(-_randomOffset_x, _randomOffset_x), 0, Random.Range(-_randomOffset_z, _randomOffset_z));
                    
                    // With probing on, blocked spots are dropped, so there can be fewer cells than
                    // _xCount * _zCount.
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

        bool CheckAutoPosEmpty(Vector3 pos, float size)
        {
            pos += _checkAutoPosEnmtyOffsetRange;
            // The mask covers layer 0 (Unity's Default layer) plus the enemy layers; the cell is
            // kept only when the probe returns true.
            return AIUtils.CheckPosEmptyBox(null, pos, size, (1 | GameConstants.ENEMY_LAYER_MASK));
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
        /// <summary>
        /// Refuses a cell that still holds a living enemy and logs the index instead of overwriting
        /// it.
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
        /// 获取空闲状态Struct
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        List<PosCell> GetEmptyPosCells(int count=-1)
        {
            // A negative count returns every empty cell. A positive count stops after that many. A
            // count of 0 still returns one cell, because the decrement happens after adding.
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

            return _tempPosCells;
        }
        #endregion

        

        /// <summary>
        /// 村子没有僵尸时，开始生成敌人逻辑
        /// </summary>
        void GenerateEnemies(int count)
        {
            // The candidates are all currently empty cells; the loop spawns into each cell that
            // SUtils.RandomValues placed in _outputCells.
            SUtils.RandomValues(GetEmptyPosCells(), _outputCells, count);

            for (int i = 0; i < _outputCells.Count; i++)
            {
                var cell = _outputCells[i];
                
                //保证生成位置在烘焙寻路范围上
                if (NavMesh.SamplePosition(cell._pos,out var ee,1f, 1))
                {
                    cell._pos = ee.position;
                }
                
                GenerateZombie(cell,true);
            }

            
            
            // Keeps the persisted count in step with the new spawns.
            RefreshEnemyCount();
        }
        
        
        /// <summary>
        /// 生成敌人逻辑
        /// </summary>
        /// <param name="posCell"></param>
        Enemy GenerateZombie(PosCell posCell ,  bool _fixGenPos)
        {
            // CreateEnemy comes from the base class; the cell position is passed as the spawn
            // point.
            var e = CreateEnemy(posCell._pos, _fixGenPos, true);
            
            // Enemies that come out in a waiting-spawn state are woken at once.
            if (e.spawnState == EnemySpawnState.InWaitingSpawnPoint ||
                e.spawnState == EnemySpawnState.OutWaitingSpawnPoint)
            {
                (e.EnemyController as EnemyController)?.WakeUp();
            }

            // Every enemy from this generator uses the "Wild"/"default" weapon drop settings.
            var WeaponDrop = SingletonData.DungeonResourceConfigDatabase.GetDungeonWeaponDropConfig("Wild", "default");
            e.thisCharacter.WeaponDropProbability = WeaponDrop.HumanWeaponDropRate;
            e.thisCharacter.WeaponDropEnduranceRange = new Vector2Int(WeaponDrop.DurableMin, WeaponDrop.DurableMax);
            
            // The enemy is recorded in its cell by index; this is what makes the cell count as
            // occupied.
            SetEnemyToPosCell(posCell._index,e);

            if (alwaysUpdate)
            {
                if(e.EnemyController is EnemyController ec)
                {
                    ec.AlwaysUpdate = true;
                }
            }

            if (isForBWZEvent)
            {
                if (e.EnemyController is ZombieEnemyController ec)
                {
                    ec.IsForBWZEvent = true;
                }
            }
            
            return e;
        }
        #endregion

        #region 自动刷新系统

        /// <summary>
        /// The count is refreshed first so that the full check sees deaths from this frame.
        /// WaitCreateEnemy is left unchanged here.
        /// </summary>
        void UpdateGeneratorState()
        {
            RefreshEnemyCount();
            switch (_currState)
            {
                case GroupGenratorState.WaitCreateEnemy: break;
                case GroupGenratorState.EnemyFull:
                    //这里只处理减少的情况，增加的灵动迭代
                    if (EnemyCount < Get_generate_target_count)
                    {
                        // Starts the not-full stamp, or keeps an existing one, so that the next
                        // load can work out how many enemies accrued.
                        UpdateNotFullTimeStamp();
                        _currState = GroupGenratorState.WaitCreateEnemy;
                    }
                    break;
            }
        }

        /// <summary>
        /// Example: target 10, per-create 5. With 7 alive, 3 are missing, so 3 are spawned and the
        /// state is full. With 2 alive, 8 are missing, so 5 are spawned and the state waits.
        /// </summary>
        void FillEnemy()
        {
            RefreshEnemyCount();

            var lastEmptyCount = Get_generate_target_count - EnemyCount;
            var generateCount = Get_generate_per_create_count;
            
            bool isEnemieFull;
            int createCount;
            if (lastEmptyCount <= generateCount)
            {
                isEnemieFull = true;
                createCount = lastEmptyCount;
            }
            else
            {
                isEnemieFull = false;
                createCount = generateCount;
            }
            
            GenerateEnemies(createCount);

            if (isEnemieFull)
            {
                _currState = GroupGenratorState.EnemyFull;
            }
            else
            {
                _currState = GroupGenratorState.WaitCreateEnemy;
                // Stores when the next batch is due.
                _actor._nextSecond = TimeService.GetGameTotalSeconds() + Get_generate_second;
            }
        }
        #endregion

        #region 功能性方法
        /// <summary>
        /// 刷新数组内Enemy数据
        /// </summary>
        void RefreshEnemyCount()
        {
            // Counts occupied cells; dead enemies are excluded through emptyFlag.
            _actor._existsCount = 0;
            
            for (int i = 0; i < _posList.Count; i++)
            {
                if (!_posList[i].emptyFlag)
                {
                    _actor._existsCount++;
                }
            }
        }
        
        /// <summary>
        /// 检测当前有无敌人
        /// </summary>
        /// <returns></returns>
        public bool CheckGroundEmpty()
        {
            // True when no cell holds an enemy, or every enemy held has HpZero set.
            bool isRet = true;
            foreach (var cell in _posList)
            {
                if (!cell.emptyFlag)
                {
                    if (!cell._enemy.HpZero)
                    {
                        isRet = false;
                        break;
                    }
                }

            }
            
            return isRet;
        }

        /// <summary>
        /// 判断当前村子是不是安全地带（没有敌人或者有敌人触发了追踪功能）
        /// </summary>
        /// <returns></returns>
        public bool isSafeArea()
        {
            // Starts at the cell count and is decremented for every empty cell and every enemy not
            // chasing. The result is the number of chasing enemies, and the area counts as safe
            // only when that is zero.
            int isSafeIndex = _posList.Count;
            for (int i = 0; i < _posList.Count; i++)
            {
                if (_posList[i].emptyFlag)
                {
                    isSafeIndex--;
                    continue;
                }

                if (!_posList[i]._enemy.isChasingPlayer)
                {
                    isSafeIndex--;
                }
            }

            if (isSafeIndex == 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        
        /// <summary>
        /// Picks the data set for the current day. Example: start days 0, 3, 7 in that order and
        /// day 5 select the set starting on day 3.
        /// </summary>
        void CheckGenerateData()
        {
            //通过天数判断，使用哪套数据生成
            var currentDay = TimeService.GetCurrentDay();
            EnemyGenerateData maxStartDataGt = null;
            
            // Without a data group, the serialized _config is kept.
            if (!_dataGroup)
                return;
            
            var datas = _dataGroup._datas;

            if (datas == null || datas.Length == 0)
            {
                return;
            }

            foreach (var data in datas)
            {
                // The comparison is strict and later entries overwrite earlier ones, so the array
                // order decides which set wins.
                if (currentDay > data.startDay)
                {
                    maxStartDataGt = data;
                }
            }

            currentData = maxStartDataGt;
            if(currentData != null)
            {
                //使用此套数据
                SetTemplate(currentData.cellGroup._cells); //存入生成列表
                SetDrop(currentData._dropCell);
                _config = currentData._config;   //EnemyGenerateConfig数据
                //如果刷新冷却过，重置一下下次生成时间戳
                if (_actor._lastStartDay != currentData.startDay)
                {
                    _actor._lastStartDay = currentData.startDay;
                    _actor._lastSecond = -1f; //强制刷新
                }
            }
        }
    }
}
