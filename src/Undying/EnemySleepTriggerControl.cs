/*
 * Places one sleeping enemy and wakes it when a lock opens or a CompHumanDetect detector finds
 * someone. After the actor is bound and EnemyGenerator exists, the first Update picks a random
 * EnemySleepSet. It then either respawns an enemy saved as awake, or sets up the wake trigger and
 * spawns sleeping enemies by the same time-based catch-up rule as the group generator. Spawned
 * enemies get this object as their IEnemyGenerator, which exposes the chosen set's animation
 * names, speeds and positions. Each frame the tracked enemy's alive or dead state becomes the
 * saved count of 1 or 0.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using SF;
using Undying;
using Undying.Actor;
using Undying.Service;
using Random = UnityEngine.Random;

namespace Undying
{
    [RequireComponent(typeof(GuidComponent))]
    public class EnemySleepTriggerControl : EnemyGeneratorBase, IEnemyGenerator, IActorBehaviour<EnemySleepTriggerControlActor>
    {
        /// <summary>
        /// Lock waits only on lockedItem. The other three always wait for detection, and PlayerOnly
        /// also makes the detector ignore NPC users.
        /// </summary>
        enum AwakeZombieTypes
        {
            Lock = 0,
            PlayerOnly = 1,
            AllDetect = 2,
            Default = 3,
        }

        /// <summary>
        /// Hashed from the GameObject name, so two triggers with the same name share an id.
        /// </summary>
        public int GetActorId() => Animator.StringToHash(name);

        public IActor GetNewActor()
        {
            return new EnemySleepTriggerControlActor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }

        public bool TryBind(IActor actor)
        {
            if (actor is EnemySleepTriggerControlActor typedActor)
            {
                Bind(typedActor);
                return true;
            }
            return false;
        }

        bool _binded = false;
        bool _inited = false;


        private const string PlayerDetector = "player_detector";
        [Header("SaveSetting")]
        [SerializeField]
        private EnemyGenerateConfig _config;

        private int _tempEnemyCount_OnLoad;

        [SerializeField]
        EnemySleepSet[] sleepSetGroups;
        /// <summary>
        /// Null until EnableGenerator picks a set; the properties below and the IEnemyGenerator
        /// members dereference it.
        /// </summary>
        EnemySleepSet currentSet;

        /// <summary>
        /// Chooses how InitESTC and EnableDetect arm the wake trigger.
        /// </summary>
        [Header("-----Detecting-----")]
        [SerializeField]
        private AwakeZombieTypes _awakeType = AwakeZombieTypes.Lock;

        [Header("All Detect")]
        public SearchDetectFields _detectFields;

        /// <summary>
        /// Detector list handed to CompHumanDetect in EnableDetect.
        /// </summary>
        public SearchDetect.SearchDetectorInfo[] _detects;
        private CompHumanDetect _compHumanDetect;

        /// <summary>
        /// Only watched for Lock; DisableAllDetect clears this reference after waking.
        /// </summary>
        [Header("Lock")]
        [SerializeField]
        private Lock lockedItem;

        /// <summary>
        /// Disabled after waking, when assigned.
        /// </summary>
        [Header("Player Only")]
        [SerializeField]
        private Collider boxCol;

        /// <summary>
        /// Keeps GenerateEnemies from setting up detection a second time.
        /// </summary>
        private bool detectEnable = false;
        public GroupGenratorState _currState = GroupGenratorState.None;


        /// <summary>
        /// Each GenerateZombie call overwrites this, so only the most recent enemy is tracked and
        /// counted.
        /// </summary>
        Enemy enemy;

        public bool _saveFlag = true;

        /// <summary>
        /// While true, Update ticks the detector by hand.
        /// </summary>
        private bool _waitingAwake;

        [SerializeField]
        private EnemySleepTriggerControlActor _actor;

        /// <summary>
        /// Save id taken from the GUID. Without the component, it logs an error and falls back to
        /// Guid.Empty's bytes.
        /// </summary>
        public byte[] GetSerializedId()
        {
            var guidcomp = GetComponent<GuidComponent>();
            if(guidcomp == null)
            {
                Debug.LogError("Actor " + name + " 上没有GuidComponent 组件,无法存档", gameObject);
                return Guid.Empty.ToByteArray();
            }
            return guidcomp.GetGuid().ToByteArray();
        }
        public bool Bound => _actor != null;

        public EnemySleepTriggerControlActor Get_NewActor() =>
            new()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };

        public void Bind(EnemySleepTriggerControlActor actor)
        {
            _actor = actor;
            _binded = true;
        }

        bool initializedFlag
        {
            // Becomes positive once SpawnEnemiesOnLoad stamps _lastSecond; -1 forces a fresh start
            // with the init count.
            get => _actor._lastSecond > 0;
        }
        int EnemyCount => _actor._existsCount;
        string _sleepAnimId => currentSet._sleepAnimId;
        float _awakeMoveSpeed => currentSet._awakeMoveSpeed;
        string _awakeMoveAnimId => currentSet._awakeMoveAnimId;
        float _awakeMoveAnimSpeed => currentSet._awakeMoveAnimSpeed;
        string _awakeAnimId => currentSet._awakeAnimId;
        float _awakeAnimSpeed => currentSet._awakeAnimSpeed;

        Transform genPoint => currentSet.genPoint;
        Transform _awakePoint => currentSet._awakePoint;

        /// <summary>
        /// Stored on the actor, so the awake state is saved.
        /// </summary>
        bool _awaked { get => _actor._awaked; set => _actor._awaked = value; }

        void Awake()
        {
            // Sets the base-class spawnState on the trigger itself.
            spawnState = EnemySpawnState.Static;
        }
        private void EnableGenerator()
        {
            // With no sleep sets, the object is deactivated before _inited is set, and no enemy is
            // spawned.
            if(sleepSetGroups.Length > 0)
            {
                var idx = Random.Range(0, sleepSetGroups.Length);
                currentSet = sleepSetGroups[idx];
                if (currentSet.genPoint == null)
                    currentSet.genPoint = transform;
                if (currentSet._awakePoint == null)
                    currentSet._awakePoint = transform;
            }
            else
            {
                gameObject.SetActive(false);
                Debug.LogError("Did not Set Enemy Sleep Info");
                return;
            }
            _inited = true;
            if (_saveFlag)
            {
                var levelId = LevelService.GetCurrentLevelId();
                levelId = "Level_" + levelId;
                // A level flagged for herd refresh restarts from the init count with the enemy
                // asleep.
                if (LevelService.CheckLevelShouldDoHerdRefresh(levelId))
                {
                    _actor._lastSecond = -1;
                    _awaked = false;
                }
            }
            if (_actor._existsCount == 0)
            {
                // With no enemy alive in the save, the awake state is dropped and a sleeper is
                // spawned.
                _awaked = false;
            }
            if (!_awaked || !_saveFlag)
            {
                // Sleepers spawn only when a wake trigger is armed. A Lock type whose lock is
                // missing or already open spawns nothing here.
                if (InitESTC())
                {
                    SpawnEnemiesOnLoad();
                    _waitingAwake = true;
                }
            }
            else
            {
                // Saved as awake: spawn one enemy already awake and mark the group full, without a
                // wake trigger.
                Debug.Log("Create Enemy Awake!");
                GenerateZombie(false);
                ClearTimeStamp();
                _currState = GroupGenratorState.EnemyFull;
            }
        }

        private void UpdateNotFullTimeStamp(float t = -1)
        {
            // Keeps the earliest not-full moment; a t of 0 or below means the current game time.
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

        void Update()
        {
            // Nothing runs until the EnemyGenerator singleton exists.
            if (SSingleton<EnemyGenerator>.Instance == null) return;
            if (_binded && !_inited)
                EnableGenerator();
            if (object.Equals(SSingleton<EnemyGenerator>.Instance, null)) return;
            UpdateGeneratorState();

            if (_waitingAwake)
            {
                // The detector is ticked here with the frame delta only while it is enabled.
                if (_compHumanDetect == null) return;
                if (_compHumanDetect.enabled)
                    _compHumanDetect.SearchUpdate(Time.deltaTime);
            }
        }

        /// <summary>
        /// The count is refreshed first so that a death is seen before the full check.
        /// </summary>
        private void UpdateGeneratorState()
        {
            RefreshEnemyCount();
            switch (_currState)
            {
                case GroupGenratorState.WaitCreateEnemy:
                    break;

                case GroupGenratorState.EnemyFull:
                    if (EnemyCount < Get_generate_target_count)
                    {
                        UpdateNotFullTimeStamp(-1);
                        _currState = GroupGenratorState.WaitCreateEnemy;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns whether the enemy must wait for a trigger. For Lock it also subscribes
        /// AwakeZombie to the lock's OnUnLock event.
        /// </summary>
        bool InitESTC()
        {
            bool needWaiting = false;
            // set awake type
            _compHumanDetect = GetComponent<CompHumanDetect>();

            switch (_awakeType)
            {
                case AwakeZombieTypes.Lock:
                    if (lockedItem != null)
                    {
                        if (!lockedItem.Unlocked)
                        {
                            needWaiting = true;
                            lockedItem.OnUnLock += AwakeZombie;
                        }
                    }
                    break;

                case AwakeZombieTypes.PlayerOnly:
                case AwakeZombieTypes.AllDetect:
                case AwakeZombieTypes.Default:
                    needWaiting = true;
                    break;
            }
            return needWaiting;
        }

        private async void SpawnEnemiesOnLoad()
        {
            int generateCount = 0;
            var currState = GroupGenratorState.EnemyFull;
            int TargetCount = Get_generate_target_count;

            _tempEnemyCount_OnLoad = _actor._existsCount;
            var addCountFromLastTimeStmp = 0;
            var lastTimeStmp = _actor._notFullTimeStamp;
            if (initializedFlag)
            {
                if (_actor._existsCount < TargetCount)
                {
                    // Unlike the group generator, the interval here has no difficulty scaling.
                    // Example: 130 s elapsed with a 60 s interval gives 2 whole intervals.
                    addCountFromLastTimeStmp = (int)(((float)TimeService.GetGameTotalSeconds() - lastTimeStmp) / Get_generate_second);
                    generateCount = (addCountFromLastTimeStmp * Get_generate_per_create_count) + _actor._existsCount;
                    generateCount = Mathf.Clamp(generateCount, 0, TargetCount);
                }
                else
                {
                    generateCount = _actor._existsCount;
                }
            }
            else
            {
                generateCount = Get_generate_init_count;
            }
            if (generateCount < TargetCount)
            {
                // The stamp is moved forward by whole intervals only, so the leftover time carries
                // into the next load.
                if (addCountFromLastTimeStmp >= 1)
                {
                    ClearTimeStamp();
                    var timeStmp = lastTimeStmp + addCountFromLastTimeStmp * Get_generate_second;
                    UpdateNotFullTimeStamp(timeStmp);
                }
                else
                {
                    UpdateNotFullTimeStamp(-1);
                }

                currState = GroupGenratorState.WaitCreateEnemy;
            }
            else
            {
                ClearTimeStamp();
                currState = GroupGenratorState.EnemyFull;
            }

            // Stamping the spawn time makes initializedFlag true for later loads.
            _actor._lastSecond = TimeService.GetGameTotalSeconds();
            // Every enemy spawned here goes to sleep.
            GenerateEnemies(generateCount);
            _currState = currState;
        }

        private void FillEnemy()
        {
            RefreshEnemyCount();
            // Example: target 1 with nothing alive leaves 1 missing; with a per-create count of 1,
            // it spawns 1 and is full.
            var deltanum = Get_generate_target_count - EnemyCount;
            var perCreateCount = Get_generate_per_create_count;
            bool fullFlag;
            int count;
            if (deltanum <= perCreateCount)
            {
                fullFlag = true;
                count = deltanum;
            }
            else
            {
                fullFlag = false;
                count = perCreateCount;
            }
            GenerateEnemies(count);
            if (fullFlag)
            {
                _currState = GroupGenratorState.EnemyFull;
            }
            else
            {
                _currState = GroupGenratorState.WaitCreateEnemy;
                _actor._nextSecond = TimeService.GetGameTotalSeconds() + Get_generate_second;
            }
            // Re-arms detection after every fill, even when it is already enabled.
            EnableDetect(_awakeType);
        }
        private void GenerateEnemies(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                // All enemies spawned here start asleep.
                GenerateZombie(true);
            }
            RefreshEnemyCount();
            // Detection is armed once, on the first spawn that leaves an enemy alive.
            if (EnemyCount > 0 && !detectEnable)
                EnableDetect(_awakeType);
        }
        private void GenerateZombie(bool isSleep)
        {
            // Created at the awake point; sleepers are then moved onto genPoint below.
            enemy = CreateEnemy(_awakePoint.position, false, false);
            // Lets the enemy look up this trigger's IEnemyGenerator settings.
            enemy.iEnemyGen = this;
            if (isSleep)
            {
                // 因为目前情况僵尸出生就在休息,实现僵尸是否休息用的还是NavMeshAgent是否enable
                enemy.spawnState = EnemySpawnState.Static;
                enemy.GetComponent<NavMeshAgent>().enabled = false;

                enemy.transform.position = genPoint.position;

                // Copies local Euler angles, so the effect depends on both points having the same
                // parent frame.
                if(currentSet.useGenPointRotation)
                    enemy.transform.localEulerAngles = genPoint.localEulerAngles;

                var controller = enemy.GetComponentInChildren<EnemyController>();
                if (controller != null)
                {
                    controller.AnimNameSleep = _sleepAnimId;
                }
            }
            else
            {
                // Non-sleeping spawns start in the normal state and are woken at once.
                enemy.spawnState = EnemySpawnState.Normal;
                (enemy.EnemyController as EnemyController)?.WakeUp();
            }
        }

        private void RefreshEnemyCount()
        {
            // Dead or missing gives a count of 0 and clears the awake flag, so the next load
            // spawns a sleeper.
            if (enemy == null || enemy.HpZero)
            {
                _awaked = false;
                _actor._existsCount = 0;
            }
            else
            {
                _actor._existsCount = 1;
            }
        }

        public async void AwakeZombie()
        {
            if (enemy == null || enemy.EnemyController == null) return;

            // Flags are set before the await, so a second detection event or an Update during the
            // wait sees the enemy as awake.
            _waitingAwake = false;
            _awaked = true;
            Debug.Log("Awake Enemy");
            DisableAllDetect();

            var _ec = enemy.EnemyController as EnemyController;
            // Waits frame by frame until the controller exposes its effect state controller.
            while (_ec.GetEffectStateController == null)
            {
                await Task.Yield();
            }
            _ec.GetEffectStateController.TryChangeState(EnemyState.Normal,0);

            // The NavMeshAgent is disabled once the state change has been requested.
            _ec.GetAgent.enabled = false;
        }

        private void EnableDetect(AwakeZombieTypes _awakeType)
        {
            if (_compHumanDetect == null)
            {
                _compHumanDetect = GetComponent<CompHumanDetect>();
            }
            if (_compHumanDetect == null) return;
            // The detector is configured from this object's fields each time it is armed.
            _compHumanDetect._detectFields = _detectFields;
            _compHumanDetect.SetDetectors(_detects);
            _compHumanDetect._stateChangeCallback = onDetectStateChange;
            _compHumanDetect.enabled = true;

            if (_awakeType == AwakeZombieTypes.PlayerOnly)
            {
                // PlayerOnly: NPC detector users are ignored, so only the player can wake the
                // enemy.
                _compHumanDetect.SetIgnore(true, SearchDetectorUserType.NPC);
            }

            _compHumanDetect.ActiveDetect();

            detectEnable = true;
        }

        private void DisableAllDetect()
        {
            if (_compHumanDetect == null) return;
            _compHumanDetect.Clear();
            _compHumanDetect.enabled = false;
            _compHumanDetect._stateChangeCallback = null;

            // boxCol is optional and is only disabled when assigned.
            if (boxCol != null)
                boxCol.enabled = false;
            // Dropping the lock reference stops it from being used again for this enemy.
            lockedItem = null;
            detectEnable = false;
        }

        public void FindPlayer()
        {
            // Detection is re-run only while the detector component is active and enabled.
            if (_compHumanDetect.isActiveAndEnabled)
            {
                _compHumanDetect.ActiveDetect();
            }
        }

        private void onDetectStateChange(SearchDetectState state)
        {
            switch (state)
            {
                case SearchDetectState.Focus:
                // Both the Focus and Active_Found detector states wake the enemy.
                case SearchDetectState.Active_Found:
                    AwakeZombie();
                    break;
            }
        }

        /// <summary>
        /// These members read from currentSet, so they are valid only after EnableGenerator has
        /// picked a set.
        /// </summary>
        string IEnemyGenerator.GetAnimName_Sleep => _sleepAnimId;

        string IEnemyGenerator.GetAnimName_Awake => _awakeAnimId;

        string IEnemyGenerator.GetAnimName_Move => _awakeMoveAnimId;

        float IEnemyGenerator.GetAnimSpeed_Move => _awakeMoveAnimSpeed;

        float IEnemyGenerator.GetSpeed_Move => _awakeMoveSpeed;

        Vector3 IEnemyGenerator.GetPos_GenPos => genPoint.position;

        Vector3 IEnemyGenerator.GetPos_AwakePos => _awakePoint.position;


        /// <summary>
        /// Reports the tracked count, which is 0 or 1.
        /// </summary>
        public override int GetEnemyCount => EnemyCount;


        float Get_generate_second
        {
            get
            {
                if (_config == null)
                    return 0f;
                // Minutes converted to seconds; 0 when there is no config.
                return (_config._generateMinute * 60f);
            }

        }
        /// <summary>
        /// Unlike the per-create count, these read _config without a null check.
        /// </summary>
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
        /// External spawn request: adds the per-create count of sleeping enemies.
        /// </summary>
        public override void StartSpawn()
        {
            GenerateEnemies(Get_generate_per_create_count);
        }

    }
}
