/*
 * Holds an enemy's hit points, drop controllers, owning generator and spawn state, and passes
 * setup and behaviour on to the character component found beneath it. After spawning, a generator
 * calls InitEnemy, which records the generator and sets up the EnemyController with a wake flag
 * taken from spawnState. The generator's InitDrop path calls InitDrop here to create the visible
 * and hidden drop controllers. TriggerDrop rolls both controllers and drops the carried weapon.
 * OnDeath removes this enemy from its generator's list.
 */
using SF;
using UnityEngine;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.Service;

namespace Undying
{
    public class Enemy : MonoBehaviour
    {
        [SerializeField]
        public bool _isNPC;

        [Header("HP")]
        [SerializeField]
        protected int _maxHp = 2;

        [SerializeField]
        protected int _hp;

        //==============================================
        [Header("Team")] 
        private EnemyTeamGenerator? team = null;
        private int teamIndex = -1;
        
        //==============================================
        [Header("Misc")]
        private Transform _cacheTrans;

        private bool _isRat;

        private LegacyZombieAndNPCCharacter? _character;

        public DropController? _dropController;

        public DropController? _hideDropController;

        [HideInInspector]
        public IEnemyGenerator? iEnemyGen;

        public EnemySpawnState spawnState;

        /// <summary>
        /// Clamped to 0..MaxHp on every set. With _maxHp 2, setting 5 stores 2 and setting -3
        /// stores 0.
        /// </summary>
        public int Hp
        {
            get { return _hp; }
            set
            {
                _hp = value;
                if (_hp > _maxHp) _hp = _maxHp;
                if (_hp < 0) _hp = 0;
            }
        }
        public int MaxHp
        {
            get => _maxHp;
            // Lowering the maximum pulls current HP down with it. Raising it leaves HP unchanged.
            set
            {
                _maxHp = value;
                if (_hp > _maxHp) _hp = _maxHp;
            }
        }

        public bool HpZero => Hp == 0;

        public IEnemyRuntimeData enemyData { get; set; }

        public Transform EnemyTransCache => _cacheTrans;

        public Vector3[] MoveDatas => enemyData.SpeedDataArray;

        public SearchDetectFields detectFields => enemyData.DetectFields;

        /// <summary>
        /// Returns 0 when the maximum is zero. Otherwise it is a plain ratio, so 1 of 4 HP gives
        /// 0.25.
        /// </summary>
        public float HpRate {
            get {
                if (_maxHp != 0)
                {
                    return (float)_hp / (float)_maxHp;
                }

                return 0.0f;
            }
        }

        public bool isRat { get { return _isRat; } set { _isRat = value; } }

        void Start()
        {
            // Cached here, so TriggerDrop depends on Start having already run.
            _cacheTrans = transform;
        }

        /// <summary>
        /// Finds the character among the children on first access and caches it. Later reads reuse
        /// the cached reference.
        /// </summary>
        public LegacyZombieAndNPCCharacter thisCharacter {
            get {
                if (_character == null) {
                    _character = transform.GetComponentInChildren<LegacyZombieAndNPCCharacter>();
                }
                return _character;
            }
        }

        /// <summary>
        /// Only zombie characters can report chasing. The result is true when their search detector
        /// contains the transform of either player character, and the null-conditional covers a
        /// missing character.
        /// </summary>
        public bool isChasingPlayer {
            get {
                var thisChar = thisCharacter;
                if (thisChar.CharacterType == CharacterType.Zombie) {
                    var enemy = thisChar as EnemyController;
                    if (enemy.GetSearchDetector.ContainsTarget(CharacterService.GetAnling()?.GetTransform())) {
                        return true;
                    }
                    else if (enemy.GetSearchDetector.ContainsTarget(CharacterService.GetCody()?.GetTransform())) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// DT_ITEM fills the visible drop controller and DT_HIDE fills the hidden one; any other
        /// type is ignored. Calling again with the same type replaces the earlier controller.
        /// </summary>
        public void InitDrop(DropData dropData, DropType dt)
        {
            if (dt == DropType.DT_ITEM)
            {
                _dropController = DropController.CreateDropController(dropData, dt);
            }
            else if (dt == DropType.DT_HIDE)
            {
                _hideDropController = DropController.CreateDropController(dropData, dt);
            }
        }

        /// <summary>
        /// Always sets the visible controller. The passed type still decides how that controller's
        /// TriggerDrop spawns.
        /// </summary>
        public void InitDrop(DropController.SceneDropData dropData, DropType dt) {
            _dropController = DropController.CreateDropController(dropData, dt);
        }

        /// <summary>
        /// Rolls both controllers independently at the cached position. It then drops the
        /// right-hand weapon if that weapon is an ItemBoundWeaponBehaviour.
        /// </summary>
        public void TriggerDrop()
        {
            if (_dropController != null)
            {
                _dropController.TriggerDrop(_cacheTrans.position + new Vector3(0, 0, 0));
            }

            if (_hideDropController != null)
            {
                _hideDropController.TriggerDrop(_cacheTrans.position + new Vector3(0, 0, 0));
            }

            var enemy = this.EnemyController as Character;
            ItemBoundWeaponBehaviour? weapon = enemy.RightHandEquipment as ItemBoundWeaponBehaviour;
            if (weapon != null) {
                // Endurance is a random float within the enemy data's x..y range, truncated to an
                // int. For a range of 20 to 60, a roll of 37.8 gives 37.
                int endurence = (int)(UnityEngine.Random.Range(enemyData.DropWeaponEndurenceRange.x, enemyData.DropWeaponEndurenceRange.y));
                ItemService.DropItemAtCircleRandom(ItemService.CreateItemInfo(weapon.ItemRef.ItemId, 1, endurence), _cacheTrans.position + new Vector3(0, 0, 0), 0.5f);
            }
        }

        /// <summary>
        /// Also requires a character component, so HP 0 without one reads as HpZero but not as
        /// dead.
        /// </summary>
        public bool IsDead => !(thisCharacter == null) && HpZero;

        public ICharacter EnemyController => thisCharacter;

        // team
        public void TeamCmd_TempLeaveTeam() {
            if (team == null) {
                return;
            }
            team.RemoveTeammate(this);
            // Set to -2 after leaving, which differs from the initial -1. BackToTeam does not
            // reset it.
            this.teamIndex = -2;
        }
        public void TeamCmd_BackToTeam() {
            if (team == null) {
                return;
            }
            team.AddTeammate(this);
        }

        /// <summary>
        /// The wake flag comes from spawnState at the time of the call. ASLEEP counts as awake on
        /// spawn, as does any state whose enum value is above AWAKE; AWAKE itself and lower states
        /// do not.
        /// </summary>
        public void InitEnemy(IEnemyGenerator genBase, bool InHerd = false) {
            iEnemyGen = genBase;
            EnemyController? enemy = this.EnemyController as EnemyController;

            bool spawnWithAwake = false;
            switch (spawnState)
            {
                case EnemySpawnState.ASLEEP:
                    spawnWithAwake = true;
                    break;
                default:
                    spawnWithAwake = spawnState > EnemySpawnState.AWAKE;
                    break;
            }
            enemy.Setup(spawnWithAwake, InHerd);

        }

        public IEnemyGenerator GetGenBase => iEnemyGen;

        /// <summary>
        /// Unregisters from the generator recorded by InitEnemy. Without one it does nothing.
        /// </summary>
        public void OnDeath() {
            if(iEnemyGen != null) {
                iEnemyGen.RemoveEnemy(this);
            }
        }
    }
}
