/*
 * Scene singleton for the current level. Awake registers it as Instance and picks up the weather
 * and poison fog providers on the same object. After Bind supplies a World.Level, FixedUpdate
 * polls the weather provider every physics step and raises a "WeatherChange" event whenever the
 * state changes. DefaultExecutionOrder(-2) makes its Awake run before scripts with default order,
 * so they can read Instance in their own Awake.
 */
using Undying.Item;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.SceneManagement;
using WeatherStateType = Undying.Weather.WeatherStateType;

namespace Undying
{
    [DefaultExecutionOrder(-2)]
    public class LevelBase : MonoBehaviour
    {
        /// <summary>
        /// Points at the most recently awakened LevelBase. OnDestroy clears it only while it still
        /// points at this object, so destroying an old level never clears a newer one.
        /// </summary>
        public static LevelBase Instance;

        [SerializeField] Transform playerRoot;
        [SerializeField] bool disableAutoCharacterSpawn;
        [SerializeField] bool disableHud;
        [SerializeField] bool pauseGameTime;

        public Transform PlayerRoot => playerRoot;
        public bool DisableAutoCharacterSpawn => disableAutoCharacterSpawn;
        public bool DisableHud => disableHud;
        public bool PauseGameTime { get => pauseGameTime; set => pauseGameTime = value; }

        public World.Level Level { get; private set; }
    
        public WeatherStateType WeatherState { get; set; }

        WeatherStateProviderBase _weatherStateProvider;

        InDoorProviderBase _inDoorProvider;

        PoisonFogStateProvider _poisonFogStateProvider;

        public bool IsInDoor { get; private set; }

        /// <summary>
        /// Returns false when no poison fog provider sits on this object.
        /// </summary>
        public bool HavePoisonFog => _poisonFogStateProvider == null ? false : _poisonFogStateProvider.HavePoisonFog;
 

        void Awake()
        {
            Debug.Log("LevelBase Awake");
            Instance = this;
            _weatherStateProvider = GetComponent<WeatherStateProviderBase>();
            _poisonFogStateProvider = GetComponent<PoisonFogStateProvider>();
        }

        void Start()
        {
            Debug.Log("LevelBase Start");
        }

        void FixedUpdate()
        {
            // Nothing is polled until Bind has stored a non-null level.
            if (Level == null)
                return;
            
            if (_weatherStateProvider != null)
            {
                var weatherState = _weatherStateProvider.GetWeatherState();
                // The event fires only on a change, so a steady weather state triggers it once
                // rather than on every step.
                if (weatherState != WeatherState)
                {
                    WeatherState = weatherState;
                    Service.EventService.Trigger("WeatherChange", "WeatherChange", WeatherState);
                }
            }
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
        
        /// <summary>
        /// A null level is stored and the rest of the binding is skipped.
        /// </summary>
        public void Bind(World.Level level)
        {
            Level = level;
            if (level != null)
            {
                // Binding marks the level as reached and caches the indoor flag. Reading the
                // current weather here means FixedUpdate raises no event for the starting state.
                Level.Reached = true;
                IsInDoor = Service.LevelService.CheckIsInDoorLevel(Level.levelId);
                if (_weatherStateProvider != null)
                {
                    WeatherState = _weatherStateProvider.GetWeatherState();
                }
                // Actor behaviours are bound to the level only after its flags and weather are
                // set.
                Service.SaveService.CollectActorBehaviourAndBind(level);
            }
        }
    
        public Transform FindContentNode()
        {
            var node = Service.LevelService.FindSceneRootNode(Service.LevelService.GetLevelScene().Value, "Content");
            return node.transform;
        }
    }
}
