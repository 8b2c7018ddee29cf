/*
 * Runs a repairable megaphone tower that stays launched for a set number of game hours once its
 * materials are supplied. The fix system reads ItemRequirement and calls OnFixed, which sets
 * launched and stores an absolute stop time in game seconds on the saved actor. FixedUpdate polls
 * LaunchedProgress every physics step, and that getter also ends the launch at expiry and fires
 * onStopped. TryRegistPhoneTower reports the launched state to ZombieService and starts or stops
 * the timeline and particles to match.
 */
using System;
using System.Linq;
using Undying.GameCharacter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Undying.Interaction;

namespace Undying.Actor
{
    [Serializable]
    public class MegaphoneTower : GameActor
    {
        public bool launched;
        /// <summary>
        /// Absolute game time in seconds at which the launch ends. It is 0 while the tower is idle.
        /// </summary>
        public uint stopTime;
    }
    
    public class MegaphoneTowerBehaviour : MonoActorBehaviour<MegaphoneTower>, IInteractTarget, IFixableObjectBehaviour, IProgressReader, IMinimapActor
    {
        [SerializeField]
        private ItemDescription[] launchMaterials;

        [SerializeField]
        private float launchHours;

        [SerializeField]
        private PlantProgressBar progressBar;

        [SerializeField]
        private Transform anchor;
        
        [SerializeField]
        private UnityEvent onBind;
        
        [SerializeField]
        private UnityEvent onLaunched;
        
        [SerializeField]
        private UnityEvent onStopped;
        
        [SerializeField]
        private PlayableDirector _director;

        [SerializeField]
        private ParticleSystem _particle;
        
        private MegaphoneTower _actor;
        private float _deltaProgressPerSeconds;
        /// <summary>
        /// Public so other code or an animation can set it. FixedUpdate shows this value whenever
        /// LaunchedProgress is 0.
        /// </summary>
        public float fixedProgress;
        
        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 0;

        public string GetDialogTitle() => LanguageService.GetTranslation("Interact_Title_Megaphone");

        public Vector3 GetOperationTipPosition() => transform.position;

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        public override void Bind(MegaphoneTower actor)
        {
            _actor = actor;
            
            onBind?.Invoke();
        }

        public override MegaphoneTower Get_NewActor()
        {
            return new MegaphoneTower
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
            };
        }

        public float _Progress { get; set; }
        public bool HasFixed => _actor.launched;
        public Transform Anchor => anchor != null ? anchor : transform;

        public ItemMaterial[] ItemRequirement =>
            launchMaterials.Select(x => new ItemMaterial(x.ItemId, x.Count)).ToArray();

        public GameObject GameObject => gameObject;
        public bool AnlingCanFix=>true;
        public bool CodyCanFix=>true;
        public bool CanRemoveFix => false;
        public ItemMaterial[] RemoveFixOutput => Array.Empty<ItemMaterial>();
        public string FixInteractId => "InteractData_MegaPhone_TurnOn";
        public string RemoveFixInteractId => String.Empty;

        public void OnFixed()
        {
            _actor.launched = true;
            // launchHours 2 stores now + 7200. The hours are converted to whole seconds by the
            // uint cast.
            _actor.stopTime = Service.TimeService.GetGameTotalSeconds() + (uint)(launchHours * 3600);
            onLaunched?.Invoke();
        }

        public void OnRemoveFix()
        {
        }

        /// <summary>
        /// The getter changes state: the first read after expiry clears launched and stopTime,
        /// fires onStopped and returns 1. Later reads return 0.
        /// </summary>
        public float LaunchedProgress
        {
            get
            {
                if (!_actor.launched)
                    return 0f;
                var lastProgress = 0f;
                var scale = launchHours * 3600f;
                var current = Service.TimeService.GetGameTotalSeconds();
                if (current > _actor.stopTime)
                {
                    lastProgress = 1f;
                    _actor.launched = false;
                    _actor.stopTime = 0;
                    onStopped?.Invoke();
                }
                else
                {
                    // Gives the fraction of launch time still left. With launchHours 2 and 1800
                    // seconds remaining this is 1800/7200 = 0.25. The uint subtraction cannot
                    // wrap, because this branch runs only when current ≤ stopTime.
                    lastProgress = (_actor.stopTime - current) / scale;
                }

                return lastProgress;
            }
        }

        public bool GetFixInteractNameTermByInteractId => true;
        public string FixInteractNameTerm => string.Empty;
        public bool PopupWindow => false;
        public string GetDescription()
        {
            return string.Empty;
        }

        private void FixedUpdate()
        {
            if (_actor == null)
                return;
            
            var progress = LaunchedProgress;
            // A result of exactly 0 covers both not launched and the moment current equals
            // stopTime. In both cases fixedProgress is shown instead.
            if (progress != 0f)
            {
                progressBar.SetProgress(progress);
            }
            else
            {
                progressBar.SetProgress(fixedProgress);
            }
        }

        public void TryRegistPhoneTower()
        {
            // Registers with ZombieService in every case and passes the current launched flag, so
            // it needs a bound actor.
            ZombieService.TryRegistMegaPhoneTower(gameObject, _actor.launched);

            if (_actor.launched)
            {
                _director.Play();
            }
            else
            {
                _director.Stop();
                _particle.Stop();
            }
        }

        public bool MinimapProxyActive => true;
    }
}
