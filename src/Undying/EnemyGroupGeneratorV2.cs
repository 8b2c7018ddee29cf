/*
 * Runs a series of enemy waves for one spawner and keeps its progress in a bound save actor. After
 * Bind, FixedUpdate calls InitGenerator once, as soon as the EnemyGenerator singleton exists.
 * Restart then waits for CallSpawn, spawns at once, or arms a trigger collider, depending on the
 * trigger type. InitGroup spawns one EnemySpawnGroup at a time. When a group is cleared, a
 * countdown starts the next group; after the last one, a refresh time scaled by difficulty is
 * saved, and OnUpdate_TimeStamp restarts the waves when that time passes. The IEnemyGenerator
 * members read from whichever group is current.
 */
using System;
using Cinemachine;
using Cysharp.Threading.Tasks;
using SF;
using UnityEngine;
using UnityEngine.AI;
using Undying.Actor;
using Undying.Constants;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.Service;
using Random = UnityEngine.Random;

namespace Undying
{
    /// <summary>
    /// GetSerializedId reads this component's guid to identify the actor in saves.
    /// </summary>
    [RequireComponent(typeof(GuidComponent))]
    public class EnemyGroupGeneratorV2 : MonoBehaviour, IActorBehaviour<EnemyGroupGeneratorV2Actor>, IEnemyGenerator
    {
        /// <summary>
        /// CallFromOthers waits for CallSpawn, SpawnOnAwake spawns group 0 in Restart, and
        /// TriggerBox arms the collider and spawns when a player enters.
        /// </summary>
        public enum EnemySpawnTriggerType
        {
            CallFromOthers,
            SpawnOnAwake,
            TriggerBox
        }

        [SerializeField] EnemySpawnTriggerType _spawnTrigger;
        [SerializeField] EnemySpawnGroup[] _spawnGroups;
        [SerializeField] float _interval_spawnAfterClear;
        [SerializeField] EnemyGroupGeneratorV2Actor _actor;
        [SerializeField] bool _debug_DrawGizmo;
        [SerializeField] bool alwaysUpdate;
        /// <summary>
        /// Minutes until the waves refresh after the last group. A value of 0 or less stores no
        /// timestamp, so the timer never restarts the waves.
        /// </summary>
        [SerializeField] int _generateMinute = -1;
        /// <summary>
        /// Index into _spawnGroups of the group in play. It becomes -1 after the last group.
        /// </summary>
        private int _spawnIndex;
        private EnemySpawnGroup _currentSpawnGroup;
        private bool _binded;
        private bool _inited;
        /// <summary>
        /// False while a group is spawning or after clearing, which pauses the wave logic in
        /// OnUpdate_GeneratorState.
        /// </summary>
        private bool _enableAI;
        /// <summary>
        /// -1 means no countdown is running; any value of 0 or more is counted down each fixed
        /// step.
        /// </summary>
        private float _timeCounter;
        private bool _startTimer;
        private Collider _col;

        private void Awake()
        {
            if (TryGetComponent<Collider>(out var col))
            {
                _col = col;
            }
        }

        /// <summary>
        /// The timestamp check runs before the state update, so a refresh that comes due restarts
        /// the waves in the same tick.
        /// </summary>
        private void FixedUpdate()
        {
            if (EnemyGenerator.Instance == null)
            {
                return;
            }
            if (_binded && !_inited)
            {
                this.InitGenerator();
            }
            this.OnUpdate_TimeStamp();
            this.OnUpdate_GeneratorState();
        }

        /// <summary>
        /// Runs once per binding. The level id gets the "Level_" prefix for the herd refresh query;
        /// a positive answer erases the saved progress. The waves start here only if they are
        /// unfinished and no refresh time is pending. A pending time is left for
        /// OnUpdate_TimeStamp.
        /// </summary>
        private void InitGenerator()
        {
            this.ClearGenerator();
            _inited = true;

            string miniLevelId = LevelService.GetCurrentLevelId();
            miniLevelId = "Level_" + miniLevelId;
            if (LevelService.CheckLevelShouldDoHerdRefresh(miniLevelId))
            {
                _actor._nextTimeStamp = 0;
                _actor._allWaveDone = false;
            }

            if (!_actor._allWaveDone && _actor._nextTimeStamp <= 0)
            {
                this.Restart();
            }
        }

        private void OnUpdate_GeneratorState()
        {
            if (!_inited)
            {
                return;
            }

            if (!_enableAI)
            {
                return;
            }

            if (_actor._allWaveDone)
            {
                return;
            }

            // Reaching this point means _enableAI is true, so InitGroup has already set
            // _currentSpawnGroup. The timer starts only once per cleared group.
            if (this.GetEnemyCount == 0 && !_startTimer)
            {
                _startTimer = true;
                _timeCounter = _interval_spawnAfterClear;
            }

            // Example: with an interval of 3 and a fixed step of 0.02, the next group spawns after
            // about 150 steps. With an interval of 0, it spawns in the same step.
            if (_timeCounter >= 0)
            {
                _timeCounter -= Time.fixedDeltaTime;
                if (_timeCounter < 0)
                {
                    // Example: with 3 groups, index 2 becomes -1, which ends the waves.
                    var nextIndex = _spawnIndex + 1 < _spawnGroups.Length ? _spawnIndex + 1 : -1;
                    _spawnIndex = nextIndex;
                    if (_spawnIndex >= 0)
                    {
                        this.InitGroup(_spawnIndex).Forget();
                    }
                    else
                    {
                        // Example: 10 minutes at a speed scale of 2 gives 5 minutes, which is 300
                        // seconds, so the timestamp is the current game seconds plus 300, cut to
                        // whole seconds.
                        var new_t = _generateMinute * (1.0f / DifficultyService.GetZombieGenerateSpeedScale());
                        new_t *= 60;
                        _actor._nextTimeStamp = _generateMinute <= 0 ? 0 : (int)TimeService.GetGameTotalSeconds() + (int)new_t;
                        this.ClearGenerator();
                        _actor._allWaveDone = true;
                    }
                    // Resetting the flag lets the next cleared group start a new countdown.
                    _startTimer = false;

                }
            }
        }

        private void OnUpdate_TimeStamp()
        {
            if (_actor._nextTimeStamp > 0)
            {
                if (TimeService.GetGameTotalSeconds() >= _actor._nextTimeStamp)
                {
                    _actor._nextTimeStamp = 0;
                    // _allWaveDone is reset before Restart so OnUpdate_GeneratorState runs the
                    // waves again.
                    _actor._allWaveDone = false;
                    this.Restart();
                }
            }
        }

        private void GenerateFirstGroup()
        {
            _spawnIndex = 0;
            this.InitGroup(_spawnIndex).Forget();
        }

        /// <summary>
        /// Setting -1 turns off the countdown branch. The group reference is cleared together with
        /// _enableAI, so the count is not read while no group is set.
        /// </summary>
        private void ClearGenerator()
        {
            _enableAI = false;
            _timeCounter = -1;
            _currentSpawnGroup = null;
        }

        private void Restart()
        {
            switch (_spawnTrigger)
            {
                case EnemySpawnTriggerType.CallFromOthers:
                {
                    break;
                }
                case EnemySpawnTriggerType.SpawnOnAwake:
                {
                    this.GenerateFirstGroup();
                    break;
                }
                case EnemySpawnTriggerType.TriggerBox:
                {
                    this.EnableCollider(true);
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// The id is a hash of the GameObject name, so objects with the same name get the same id.
        /// </summary>
        public int GetActorId()
        {
            return Animator.StringToHash(this.name);
        }

        /// <summary>
        /// A new actor starts with no finished waves and no timestamp, so InitGenerator restarts
        /// the waves for it.
        /// </summary>
        public IActor GetNewActor()
        {
            return new EnemyGroupGeneratorV2Actor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
            };
        }

        /// <summary>
        /// Only an EnemyGroupGeneratorV2Actor is accepted. For any other actor it returns false and
        /// nothing is bound.
        /// </summary>
        public bool TryBind(IActor actor)
        {
            if (actor is EnemyGroupGeneratorV2Actor derActor)
            {
                Bind(derActor);
                return true;
            }
            return false;
        }

        public byte[] GetSerializedId()
        {
            if (!TryGetComponent<GuidComponent>(out var id))
            {
                // Without a GuidComponent the object cannot get a save id; the error names the
                // object.
                Debug.LogError($"Actor {name} 上没有GuidComponent 组件,无法存档", gameObject);
                return Guid.Empty.ToByteArray();
            }
            return id.GetGuid().ToByteArray();
        }


        public bool Bound => _actor != null;

        public EnemyGroupGeneratorV2Actor Get_NewActor()
        {
            return new EnemyGroupGeneratorV2Actor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
            };
        }

        /// <summary>
        /// _binded lets FixedUpdate run InitGenerator. Once _inited is set, binding again does not
        /// run it a second time.
        /// </summary>
        public void Bind(EnemyGroupGeneratorV2Actor actor)
        {
            _actor = actor;
            _binded = true;
        }

        /// <summary>
        /// These values are valid only while a group is current, that is, after InitGroup sets one
        /// and before ClearGenerator clears it.
        /// </summary>
        public string GetAnimName_Sleep => _currentSpawnGroup._sleepSet._sleepAnimId;
        public string GetAnimName_Awake => _currentSpawnGroup._sleepSet._awakeAnimId;
        public string GetAnimName_Move => _currentSpawnGroup._sleepSet._awakeMoveAnimId;
        public float GetAnimSpeed_Move => _currentSpawnGroup._sleepSet._awakeMoveAnimSpeed;
        public float GetSpeed_Move => _currentSpawnGroup._sleepSet._awakeMoveSpeed;
        public Vector3 GetPos_GenPos => _currentSpawnGroup._sleepSet.genPoint.position;
        public Vector3 GetPos_AwakePos => _currentSpawnGroup._sleepSet._awakePoint.position;
        public int GetEnemyCount => _currentSpawnGroup.GetEnemyCount;

        /// <summary>
        /// Removes the enemy only from the group's enemy list. Its position cell becomes free only
        /// when the enemy is null or dead.
        /// </summary>
        public void RemoveEnemy(Enemy enemy)
        {
            _currentSpawnGroup.RemoveEnemy(enemy);
        }

        public Transform Transform => transform;

        /// <summary>
        /// The group is assigned before the await so that enemies initialised during spawning can
        /// read the IEnemyGenerator members. The wave logic stays paused until spawning ends.
        /// </summary>
        private async UniTaskVoid InitGroup(int spawnGroupIndex)
        {
            var g = _spawnGroups[spawnGroupIndex];
            _enableAI = false;
            _currentSpawnGroup = g;
            await g.SpawnGroup(this, transform, alwaysUpdate);
            _enableAI = true;
        }

        /// <summary>
        /// Starts at group 0 whatever the trigger type is.
        /// </summary>
        public void CallSpawn()
        {
            GenerateFirstGroup();
        }

        private void EnableCollider(bool toEnable)
        {
            if (_col != null)
                _col.enabled = toEnable;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_spawnTrigger == EnemySpawnTriggerType.TriggerBox)
            {
                if (other.TryGetComponent<IPlayer>(out var p))
                {
                    // Turning the collider off first keeps later entries from spawning the first
                    // group again.
                    this.EnableCollider(false);
                    GenerateFirstGroup();
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (!_debug_DrawGizmo)
            {
                return;
            }

            foreach (var group in _spawnGroups)
            {
                if (!group.inspector_isAutoPos)
                {
                    continue;
                }

                // The auto grid runs along -x and +z from its center. Example: size 2 with 3 by 4
                // cells gives a 6 by 8 box centered at center + (-3, 0, 4).
                var xDist = group._size * group._xCount;
                var zDist = group._size * group._zCount;
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube((group._centerTrans == null ? transform : group._centerTrans).position + new Vector3(-xDist / 2, 0, zDist / 2),
                    new Vector3(xDist, 1, zDist));
            }
        }
    }
}
