/*
 * Spawns one enemy from a template at this marker and, depending on _save, keeps it dead or
 * respawns it on a timer. Save marks spawn once when their actor is bound, unless already flagged
 * destroyed. Once that enemy object is gone they set _enemyDestroy, and Update does not spawn
 * another. Other marks may spawn in Awake and then cycle through a state machine in Update: when
 * the enemy object disappears the time is recorded, and after the first config's interval a new
 * enemy is obtained through EnemyGenerator. Each enemy created gets the mark's drop data and path
 * settings.
 */
using System;
using Cysharp.Threading.Tasks;
using SF;
using Undying.Actor;
using Undying.AI;
using Undying.Constants;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    // 敌人标记，用于配置敌人的数据模板。
    // 类似出生点，可以根据设置的数据模板，重生敌人。
    // 重生敌人的数据根据标记物体的名字而定。
    [System.Serializable]
    public class EnemyMarkActor : GameActor
    {
        /// <summary>
        /// Saved state for a mark: whether its enemy was destroyed, and the time of the last spawn
        /// cycle.
        /// </summary>
        public bool _enemyDestroy;
        public float _lastSecond;
    }
    public class EnemyMark : MonoActorBehaviour<EnemyMarkActor>
    {
        private EnemyMarkActor _actor;

        /// <summary>
        /// Drop type passed to InitDrop together with whichever drop data is used.
        /// </summary>
        public DropType dt;
        
        //O————O————————O 原始设置信息 O————————O————O
        public EnemyTemplate _template;
        
        /// <summary>
        /// Takes priority over _sceneDropData when both are set.
        /// </summary>
        public DropData _dropData;

        public DropController.SceneDropData _sceneDropData;

        //O————O————————O 路径点信息 O————————O————O

        public SPath _path;
        /// <summary>
        /// Copied onto the EnemyController of every enemy this mark creates.
        /// </summary>
        public float _pathPointStopTime;
        public bool _pathOneWay;
        
        //O————O————————O 实时数据 O————————O——O
        
        private string _tempName;
        
        //O————O————————O 满足条件时的关联信息 O————O
        public EnemyGenerateConfig[] _configs;
        /// <summary>
        /// Applies only when _save is false; save marks spawn from Bind instead.
        /// </summary>
        public bool _createOnAwake = true;

        /// <summary>
        /// With _save on, Update never respawns: it only records the enemy's destruction.
        /// </summary>
        [Header("勾选后，保留该敌人的被消灭状态，生成配置将失效")]
        public bool _save = true;
        public bool _enemyDestroy;
        /// <summary>
        /// -1 means no respawn cycle has run yet; NoEnemy later writes the game time here.
        /// </summary>
        public float _lastSecond = -1;

        #region Actor
        // 设置Actor
        public override void Bind(EnemyMarkActor actor)
        {
            _actor = actor;

            // Binding is what triggers the first spawn for save marks.
            create_enemy_on_load();
        }
        public override EnemyMarkActor Get_NewActor()
        {
            return new EnemyMarkActor()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }
        #endregion

        /// <summary>
        /// True once a respawn time has been recorded; it is also passed on as the
        /// spawn-by-gen-point flag.
        /// </summary>
        public bool markInitFlag => _lastSecond >= 0;

        /// <summary>
        /// 处理敌人生成
        /// </summary>
        public void HandleEnemyGenerate() {
            // Example: _lastSecond 100 with a 2-minute config gives a spawn due at 220; before
            // that the mark only waits.
            if (markInitFlag) { //_lastSecond > 0
                //time stamp
                 _nextSecond = _lastSecond + get_generate_second();
                if (TimeService.GetGameTotalSeconds() >= _nextSecond) {
                    enter_enemy_exists(false);
                }
                else {
                    _currState = EnemyMarkState.WaitCreate;
                }
            }
            else {
                // No timestamp yet, so spawn at once; markInitFlag is false here, so this is not a
                // gen-point spawn.
                enter_enemy_exists();
            }
        }

        void create_enemy_on_load() {
            // A save mark whose enemy was already destroyed spawns nothing.
            if (_save && !_enemyDestroy) {
                _currState = EnemyMarkState.None;
                enter_enemy_exists(false);
            }
        }
        
        #region Life
        /// <summary>
        /// 此方法返回创建的敌人控制器
        /// </summary>
        public EnemyController CreateSpaenEnemy() {
            // Spawns without touching _currentEnemy or the state, so Update does not track this
            // enemy.
            return create_enemy(false);
        }

        private void Awake() {
            // The name is cached before anything can rename the object; GetId returns it.
            _tempName = name;
            
            _currState = EnemyMarkState.None;
            if (_createOnAwake && !_save) {
                HandleEnemyGenerate();    
            }
        }
        #endregion

        #region Generate
        float get_generate_second() {
            if (_configs == null || _configs.Length == 0) {
                return 0;
            }
            // Only the first config is read. Minutes are converted to seconds; no configs gives 0,
            // so a respawn is due immediately.
            return _configs[0]._generateMinute*60;
        }
        
        /// <summary>
        /// Found by walking up from the controller; Unity's == null turns true once this object is
        /// destroyed.
        /// </summary>
        private Enemy _currentEnemy;
        enum EnemyMarkState
        {
            None,
            EnemyExists,
            NoEnemy,
            WaitCreate,
        }

        private EnemyMarkState _currState;
        
        private float _nextSecond;

        [Serializable]
        public class EnemyMarkSave
        {
            
        }

        private void Update()
        {
            // Save marks only watch for destruction; the respawn switch below is skipped.
            if (_save) {
                if (_currState == EnemyMarkState.EnemyExists) {
                    if (_currentEnemy == null) {
                        _enemyDestroy = true;
                        _currState = EnemyMarkState.NoEnemy;
                    }
                }
                return;
            }
            switch (_currState)
            {
                case EnemyMarkState.None:
                    break;
                case EnemyMarkState.EnemyExists:
                    // Only destruction counts; a dead enemy that still exists keeps the state at
                    // EnemyExists.
                    if (_currentEnemy == null)
                    {
                        _currState = EnemyMarkState.NoEnemy;
                    }
                    break;
                case EnemyMarkState.NoEnemy:
                    // Recording the time also makes markInitFlag true, so later respawns are
                    // gen-point spawns.
                    _lastSecond = TimeService.GetGameTotalSeconds();
                    _nextSecond = _lastSecond + get_generate_second();
                    _currState = EnemyMarkState.WaitCreate;
                    break;
                case EnemyMarkState.WaitCreate:
                    // If the spawn fails, the state stays WaitCreate and the spawn is retried next
                    // frame.
                    if (TimeService.GetGameTotalSeconds()>= _nextSecond) {
                        enter_enemy_exists();
                    }
                    break;
            }
        }

        void enter_enemy_exists() {
            enter_enemy_exists(markInitFlag);
        }

        EnemyController enter_enemy_exists(bool byGenPoint) {
            var ec = create_enemy(byGenPoint);
            // create_enemy returns null when ObtainEnemy fails.
            if (ec == null) {
                return null;
            }
            // Stores the Enemy component, not the controller, for the destruction check in Update.
            _currentEnemy = ec.GetComponentInParent<Enemy>();

            _currState = EnemyMarkState.EnemyExists;

            return ec;
        }
        #endregion

        #region 功能性方法
        
        //创建敌人
        private EnemyController create_enemy(bool createByGenPoint) {
            // The mark's transform is passed as the first argument, with its position as the spawn
            // point.
            var enemy = EnemyGenerator.Instance.ObtainEnemy(this.transform, transform.position, _template, createByGenPoint, true);
            if (enemy == null)
            {
                return null;
            }

            if (_dropData != null)
            {
                enemy.InitDrop(_dropData,dt);
            }
            else if(_sceneDropData!=null)
            {
                enemy.InitDrop(_sceneDropData,dt);
            }
            
            // Path settings are applied to the first EnemyController found in the enemy's
            // children.
            var enemyController = enemy.GetComponentInChildren<EnemyController>();
            enemyController.SetPath(_path);
            enemyController._pathPointStopTime = _pathPointStopTime;
            enemyController._pathOneWay = _pathOneWay;
            return enemyController;
        }
        
        // 编辑器下重新生成敌人
        // 由于删除物体必须还得删除Prefab拼接起来的子节点，所以只能先删掉子物体再重新生成敌人
        public void editor_recreate_enemy()
        {
            if (transform.childCount > 0)
            {
                // Runs back to front so child indexes stay valid while children are removed.
                for (int i = transform.childCount - 1; i >= 0; --i)
                {
                    DestroyImmediate(transform.GetChild(i).gameObject);
                }
            }
            // Spawned without tracking, as in CreateSpaenEnemy.
            create_enemy(false);
        }

        public string GetId() {
            return _tempName;
        }

        #endregion

        #region Public
        /// <summary>
        /// Only save marks report themselves as serializable.
        /// </summary>
        public bool CanSerializable() => _save;
        #endregion
    }
}
