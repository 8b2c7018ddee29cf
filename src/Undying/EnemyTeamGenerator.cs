/*
 * Spawns and tracks a fixed team of enemies at positions taken from this object's child
 * transforms, and keeps the team's progress in a serializable actor. Once the actor is bound and
 * the shared EnemyGenerator singleton exists, Update enables the generator once. Enabling builds
 * the position cells and spawns either the initial count or a count worked out from the saved
 * state. After that, each frame recounts the living enemies in the cells. When a full team is
 * wiped out, it records a not-full time stamp for a later load to use.
 */
using BehaviorDesigner.Runtime.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using SF;
using Undying;
using Undying.Actor;
using Undying.Service;
using Random = UnityEngine.Random;

namespace Undying
{
    /// <summary>
    /// Per-generator state that is saved and restored; the generator reads and writes it only
    /// through the bound instance.
    /// </summary>
    [Serializable]
    public class EnemyTeamGeneratorActor : GameActor
    {
        public bool _speLeaderDead;
        public int _existsCount;
        /// <summary>
        /// Game-time second of the last spawn pass; values of zero or less mean no pass has been
        /// recorded.
        /// </summary>
        public float _lastSecond;
        public float _nextSecond;
        /// <summary>
        /// Game-time second at which the team first dropped below full; zero or less means no stamp
        /// is pending.
        /// </summary>
        public float _notFullTimeStamp;
    }

    public class EnemyTeamGenerator : EnemyGeneratorBase, IActorBehaviour<EnemyTeamGeneratorActor>
    {
        [Header("SpeLeader Template")]
        [SerializeField]
        private EnemyTemplateCell[] leaderTemplateCells;

        [Header("SaveSetting")]
        [SerializeField]
        private EnemyGenerateConfig _config;

        [Header("PosCell")]
        [SerializeField]
        private float _randomOffset_x = 0;

        [SerializeField]
        private float _randomOffset_z = 0;

        List<PosCell> _posList = new();

        [Header("Private")]
        private GroupGenratorState _currState = GroupGenratorState.None;
        private int _tempEnemyCount_OnLoad;

        /// <summary>
        /// Hashes the GameObject name, so two generators with the same name get the same actor id.
        /// </summary>
        public int GetActorId() => Animator.StringToHash(name);

        public IActor GetNewActor()
        {
            return new EnemyTeamGeneratorActor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                _lastSecond = -1
            };
        }

        public bool TryBind(IActor actor)
        {
            if (actor is EnemyTeamGeneratorActor typedActor)
            {
                Bind(typedActor);
                return true;
            }
            return false;
        }

        bool _binded = false;
        bool _inited = false;
        [SerializeField]
        private EnemyTeamGeneratorActor _actor;

        public byte[] GetSerializedId()
        {
            var guidcomp = GetComponent<GuidComponent>();
            // Without a GuidComponent the error is logged and the bytes of Guid.Empty are returned
            // instead of a per-object id.
            if (guidcomp == null)
            {
                Debug.LogError("Actor " + name + " 上没有GuidComponent 组件,无法存档", gameObject);
                return Guid.Empty.ToByteArray();
            }
            return guidcomp.GetGuid().ToByteArray();
        }
        public bool Bound => _actor != null;

        public EnemyTeamGeneratorActor Get_NewActor() =>
            new()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };

        public void Bind(EnemyTeamGeneratorActor actor)
        {
            _actor = actor;
            _binded = true;
        }
        /// <summary>
        /// These properties dereference _actor, so they may only be used after Bind has run.
        /// </summary>
        bool _speLeaderDead { get => _actor._speLeaderDead; }
        internal float _lastSecond { get => _actor._lastSecond; set => _actor._lastSecond = value; }

        int _enemyCount { get => _actor._existsCount; set => _actor._existsCount = value; }
        private int EnemyCount => _actor._existsCount;
        /// <summary>
        /// True once a spawn pass has stored a positive _lastSecond; EnableGenerator can clear it
        /// to force the initial-count path.
        /// </summary>
        bool initializedFlag
        {
            get => _actor._lastSecond > 0;
        }

        private void EnableGenerator()
        {
            _inited = true;
            // refresh
            var levelId = LevelService.GetCurrentLevelId();
            levelId = "Level_" + levelId;
            // A herd refresh for this level marks the actor as never spawned, so
            // SpawnEnemiesOnLoad uses the init count instead of restoring saved counts.
            if (LevelService.CheckLevelShouldDoHerdRefresh(levelId))
            {
                // reset last second
                _lastSecond = -1;
            }

            InitTeam();
        }

        /// <summary>
        /// Enabling waits for both the bound actor and the EnemyGenerator singleton, and happens
        /// only once because _inited stays true.
        /// </summary>
        void Update()
        {
            if (SSingleton<EnemyGenerator>.Instance == null) return;
            if (_binded && !_inited)
                EnableGenerator();
            if (object.Equals(SSingleton<EnemyGenerator>.Instance, null)) return;
            UpdateGeneratorState();
        }

        private void UpdateGeneratorState()
        {
            RefreshEnemyCount();
            // Only EnemyFull is handled here: when every cell is empty it stamps the time and
            // switches to WaitCreateEnemy, which no case in this switch acts on.
            switch (_currState)
            {
                case GroupGenratorState.EnemyFull:
                    if (EnemyCount == 0)
                    {
                        UpdateNotFullTimeStamp(-1);
                        _currState = GroupGenratorState.WaitCreateEnemy;
                    }
                    break;
            }
        }

        private void InitTeam()
        {
            Init_PosList();
            SpawnEnemiesOnLoad();
        }

        /// <summary>
        /// Chooses how many enemies to spawn from the saved state. A fresh actor uses the init
        /// count, and saved survivors are respawned at their old count. An empty saved team refills
        /// to the target count only if at least one generate interval has passed since the not-full
        /// stamp. It then sets the stamp and state and records the spawn time.
        /// </summary>
        private void SpawnEnemiesOnLoad()
        {
            int generateCount = 0;
            var currState = GroupGenratorState.EnemyFull;
            int TargetCount = Get_generate_target_count;
            var addCountFromLastTimeStmp = 0;
            var lastTimeStmp = _actor._notFullTimeStamp;
            _tempEnemyCount_OnLoad = EnemyCount;
            if (initializedFlag)
            {
                if (_tempEnemyCount_OnLoad == 0)
                {
                    // Whole intervals elapsed since the stamp; for example a stamp of 100, a
                    // current time of 400 and a 120-second interval give (400-100)/120 = 2, so the
                    // team refills; at a time of 200 the result is 0 and nothing spawns.
                    addCountFromLastTimeStmp = (int)(((float)TimeService.GetGameTotalSeconds() - lastTimeStmp) / Get_generate_second);
                    if (addCountFromLastTimeStmp > 0)
                    {
                        generateCount = Get_generate_target_count;
                        generateCount = Mathf.Clamp(generateCount, 0, TargetCount);
                    }
                }
                else
                {
                    generateCount = _tempEnemyCount_OnLoad;
                }
            }
            else
            {
                generateCount = Get_generate_init_count;
            }
            if (generateCount < TargetCount)
            {
                // The new stamp advances by the whole intervals used (100 + 2*120 = 340 in the
                // example), which keeps leftover time for the next check.
                if (addCountFromLastTimeStmp >= 1)
                {
                    ClearTimeStamp();
                    var timeStmp = lastTimeStmp + addCountFromLastTimeStmp * Get_generate_second;
                    UpdateNotFullTimeStamp(timeStmp);
                }
                else
                {
                    // Leaves an existing stamp untouched, because UpdateNotFullTimeStamp only
                    // writes when no stamp is set.
                    UpdateNotFullTimeStamp(-1);
                }
                currState = GroupGenratorState.WaitCreateEnemy;
            }
            else
            {
                ClearTimeStamp();
                currState = GroupGenratorState.EnemyFull;
            }

            _lastSecond = TimeService.GetGameTotalSeconds();
            GenerateEnemies(generateCount);
            _currState = currState;
            TeamSetting();
        }


        /// <summary>
        /// Writes the stamp only if none is pending; t of zero or less means the current game time.
        /// </summary>
        private void UpdateNotFullTimeStamp(float t = -1)
        {
            if (_actor._notFullTimeStamp <= 0)
            {
                var timeStamp = TimeService.GetGameTotalSeconds();
                _actor._notFullTimeStamp = t <= 0 ? timeStamp : t;
            }
        }
        private void ClearTimeStamp()
        {
            _actor._notFullTimeStamp = 0;
        }

        private void GenerateEnemies(int count)
        {
            bool speLeaderExists = !_speLeaderDead;
            // The shared list of empty cells, the output buffer and the count go to
            // SUtils.RandomValues; the loop then spawns one enemy per cell left in _outputCells.
            SUtils.RandomValues(GetEmptyPosCells(-1), _outputCells, count);
            for (int i = 0; i < _outputCells.Count; ++i)
            {
                PosCell posCell = _outputCells[i];

                // Snaps the cell position to the nearest NavMesh point within 1 unit on area mask
                // 1; if none is found, the unsnapped position is kept.
                var hasCloestPoint = NavMesh.SamplePosition(posCell._pos, out NavMeshHit hit, 1f, 1);
                if(hasCloestPoint)
                {
                    posCell._pos = hit.position;
                }

                // While the leader is not recorded as dead, the first processed cell gets the
                // leader template and every other cell gets a regular enemy.
                if (speLeaderExists)
                {
                    speLeaderExists = false;

                    var spawnenemy = GenerateSpeLeader(posCell, true);
                    // A failed spawn skips the cell; the cell still holds null, so it stays empty
                    // and is left out of the count.
                    if (spawnenemy == null)
                        continue;
                    InitEnemy(spawnenemy, false);

                    if (spawnenemy.spawnState == EnemySpawnState.Boss
                        || spawnenemy.spawnState == EnemySpawnState.Normal)
                        (spawnenemy.EnemyController as EnemyController)?.WakeUp();
                }
                else
                {
                    var spawnenemy = GenerateEnemy(posCell, true);
                    if (spawnenemy == null)
                        continue;
                    InitEnemy(spawnenemy, false);

                    if (spawnenemy.spawnState == EnemySpawnState.Boss
                        || spawnenemy.spawnState == EnemySpawnState.Normal)
                        (spawnenemy.EnemyController as EnemyController)?.WakeUp();
                }
            }
            RefreshEnemyCount();
        }


        private Enemy GenerateEnemy(PosCell posCell, bool _fixGenPos)
        {
            Enemy ret = null;
            ret = CreateEnemy(posCell._pos, _fixGenPos, true);

            // The cell is assigned even when the result is null, which keeps the cell empty.
            SetEnemyToPosCell(posCell._index, ret);
            if (ret == null)
                return null;

            if (ret.spawnState == EnemySpawnState.Boss
                        || ret.spawnState == EnemySpawnState.Normal)
                (ret.EnemyController as EnemyController)?.WakeUp();

            return ret;
        }

        private Enemy GenerateSpeLeader(PosCell posCell, bool _fixGenPos)
        {
            Enemy ret = null;
            // Only the first leader template cell is used.
            ret = CreateEnemyByTemplateCell(leaderTemplateCells[0], posCell._pos, _fixGenPos, true);
            SetEnemyToPosCell(posCell._index, ret);
            return ret;
        }



        /// <summary>
        /// Indices are assigned after the list is built so that each cell's _index matches its list
        /// position, which SetEnemyToPosCell relies on.
        /// </summary>
        private void Init_PosList()
        {
            _posList.Clear();
            CreatePosList_Manual(_posList);
            CreatePosOffset(_posList);
            for (int i = 0; i < _posList.Count; ++i)
            {
                _posList[i]._index = i;
            }
        }

        /// <summary>
        /// Adds one cell per direct child, at the child's world position, in sibling order.
        /// </summary>
        private void CreatePosList_Manual(List<PosCell> posList)
        {
            for (int i = 0; i < transform.childCount; ++i)
            {
                var child = transform.GetChild(i);
                var cell = new PosCell();
                cell._pos = child.position;
                _posList.Add(cell);
            }
        }

        private void CreatePosOffset(List<PosCell> posList)
        {
            for (int i = 0; i < posList.Count; ++i)
            {
                var cell = posList[i];
                Vector3 pos = cell._pos;

                // Adds a uniform random shift of up to the configured offset on x and z, with y
                // unchanged; offsets of zero leave the position as is.
                pos += new Vector3(
                    Random.Range(-_randomOffset_x, _randomOffset_x),
                            0,
                    Random.Range(-_randomOffset_z, _randomOffset_z));
                cell._pos = pos;
                posList[i] = cell;
            }
        }

        private void SetEnemyToPosCell(int index, Enemy e)
        {
            var posCell = _posList[index];
            // A cell holding a living enemy is never overwritten; the error is logged and the
            // assignment is dropped.
            if (!posCell.emptyFlag)
            {
                SLog.Error("err targetStruct not empty : " + index);
                return;
            }
            posCell._enemy = e;
        }

        List<PosCell> _tempPosCells = new List<PosCell>();

        /// <summary>
        /// A negative count returns every empty cell; a positive count stops after that many. The
        /// returned list is a reused buffer that the next call clears.
        /// </summary>
        private List<PosCell> GetEmptyPosCells(int count = -1)
        {
            _tempPosCells.Clear();
            bool wholeFlag = count < 0;
            for (int i = 0; i < _posList.Count; ++i)
            {
                var cell = _posList[i];
                if (cell.emptyFlag)
                {
                    _tempPosCells.Add(cell);
                    if (!wholeFlag)
                    {
                        if ((--count) <= 0)
                            break;
                    }
                }
            }
            return _tempPosCells;
        }


        /// <summary>
        /// Counts the cells holding a living enemy and stores the result in the actor, so the saved
        /// count follows the cells.
        /// </summary>
        private void RefreshEnemyCount()
        {
            _enemyCount = 0;
            for (int i = 0; i < _posList.Count; ++i)
            {
                if (!_posList[i].emptyFlag)
                    _enemyCount += 1;
            }
        }
        public override int GetEnemyCount => EnemyCount;

        public class PosCell
        {
            public int _index;
            public Vector3 _pos;
            public Enemy _enemy;

            /// <summary>
            /// A cell counts as empty when it has no enemy or its enemy is dead.
            /// </summary>
            public bool emptyFlag
            {
                get
                {
                    return _enemy == null || _enemy.IsDead;
                }
            }
        }

        /// <summary>
        /// Converts configured minutes to seconds, for example 2.5 minutes gives 150 seconds; with
        /// no config it returns 0.
        /// </summary>
        float Get_generate_second
        {
            get
            {
                if (_config == null)
                    return 0f;
                return (_config._generateMinute * 60f);
            }

        }
        int Get_generate_target_count => _config._targetCount;
        int Get_generate_init_count => _config._initCount;
        int Get_generate_per_create_count
        {
            get
            {
                if (_config == null)
                    return 0;
                return _config._perGenerateCount;
            }
        }

        /// <summary>
        /// Reused buffer for the randomly chosen cells of a spawn pass.
        /// </summary>
        List<PosCell> _outputCells = new List<PosCell>();

        private void TeamSetting()
        {

        }

        public void RemoveTeammate(Enemy teammate)
        {
            TeamSetting();
        }

        public void AddTeammate(Enemy teammate)
        {
            TeamSetting();
        }
    }
}
