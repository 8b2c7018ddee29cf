/*
 * Interactable that drives a Bolt FlowMachine on the same GameObject through custom events: OnBind
 * when an actor is bound, and InteractStart and InteractFinish around an interaction. Its
 * availability comes from a Bolt object variable named Available, which OnValidate adds in the
 * editor and Awake caches. The flow graph can read and write the bound actor's blackboard, call
 * SetupMaterialPanel to show up to three required items, and call InterruptHold to stop a hold.
 * Progress from the hold loop is stored in _Progress and reset to -1 on cancel or finish.
 */
using System;
using Bolt;
using Undying.Service;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using SimpleBlackboard;
using Undying;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using UnityEngine.Timeline;

namespace Undying
{
    /// <summary>
    ///     黑板設值型交互物
    /// </summary>
    /// <remarks>
    ///     接鏈:
    ///     透過OnBind去記錄(Bind自佈置自己取Actor開始)
    ///     交互開始:InteractStart
    ///     交互結束:InteractFinish
    ///     如果需要Hold按鈕需自行在交互結束時設定
    /// </remarks>
    [RequireComponent(typeof(FlowMachine))]
    public sealed class FlowMachineInteractObject : MonoActorBehaviour<GeneralActor>, IInteractTarget, IProgressReader, IInteractItemProvider
    {
        public enum ActionButtonType
        {
            FirstAction,
            SecondAction,
            ThirdAction,
            Shoot
        }
        
        [SerializeField] 
        private bool titleUseTerm;
        
        [SerializeField] 
        private string titleText = "交互物";
        
        [SerializeField] 
        private bool descriptionUseTerm;

        [SerializeField] 
        private string descriptionText = "交互";

        [SerializeField] 
        private ActionButtonType button;
        
        [SerializeField]
        private bool needHold;
        
        [SerializeField]
        private float holdDuration = 3f;

        [SerializeField]
        private bool useAnimatorDuration;
        
        [SerializeField]
        private InteractAnimator interactAnimator;

        [SerializeField] 
        private bool rotateToObject;

        /// <summary>
        /// With once set, the first finished interaction makes Available false from then on.
        /// </summary>
        [SerializeField] 
        private bool once;

        [SerializeField] 
        private bool printDetailLog;

        private FlowMachine _flowMachine;

        private VariableDeclaration _availableVariable;

        private bool _interacted;

        private bool _showMaterialPanel;

        private GeneralActor _actor;

        private const string AvailableString = "Available";

        /// <summary>
        /// Have-counts for the three material slots, filled by SetHaveItemCount in the same order
        /// as NeedItemId, NeedItemId2 and NeedItemId3.
        /// </summary>
        private int[] itemHaveCount = new int[3];

        public bool Available
        {
            get
            {
                // Checks run in order. A used once-only object makes it unavailable, then an
                // inactive GameObject does. Without a cached Available variable it counts as
                // available; otherwise the variable's current value decides.
                if (once && _interacted) return false;

                if (!gameObject.activeSelf) return false;
                
                if (_availableVariable == null) return true;

                return (bool)_availableVariable.value;
            }
        }

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            if (!titleUseTerm) return titleText;
            return LanguageService.GetTranslation(titleText);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            // Succeeds whenever this component is of type T, for example FlowMachineInteractObject
            // itself or any interface it implements.
            if (this as T is { } casted)
            {
                target = casted;
                return true;
            }

            return false;
        }

        #region IProgressReader
        
        public float _Progress { get; set; }

        #endregion
        
        #region IInteractItemProvider
        public InteractItemProvideType Type => InteractItemProvideType.General;

        public bool IsGroup => false;

        public string NeedItemId { get; private set; }
        
        public int NeedCount { get; private set; }

        public string NeedItemId2 { get; private set; }
        
        public int NeedCount2 { get; private set; }
        
        public string NeedItemId3 { get; private set; }
        
        public int NeedCount3 { get; private set; }

        public float EnduranceCost => 0f;

        public bool UseHomeResource { get; }
        
        public bool Active => _showMaterialPanel;
        
        public int[] HaveCount => itemHaveCount;
        
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            // Walks the three slots in order, mapping the index to its item id, and stops after
            // the first slot whose id is null or empty. IsGroup is false here, so the plain
            // inventory count is used and storageLevels is not passed on.
            for (int index = 0; index < 3; index++)
            {
                string itemId = index switch
                {
                    0 => NeedItemId,
                    1 => NeedItemId2,
                    2 => NeedItemId3,
                    _ => null
                };

                itemHaveCount[index] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : InventoryService.GetInventoryItemCount(itemId);

                if (string.IsNullOrEmpty(itemId)) break;
            }
        }

        #endregion

        public override void Bind(GeneralActor actor)
        {
            _actor = actor;
            // The actor is stored first, so graph nodes reacting to OnBind can already use
            // GetBlackboardBool and SetBlackboardBool.
            CustomEvent.Trigger(gameObject, "OnBind");
        }

        public override GeneralActor Get_NewActor()
        {
            // A new actor starts with an empty blackboard plus this object's actor id and
            // serialized id.
            GeneralActor actor = new GeneralActor()
            {
                ActorIdHash = this.GetActorId(),
                SerializeIdBytes = this.GetSerializedId(),
                blackboard = new SimpleBlackboard.Blackboard(),
            };
            
            return actor;
        }

        public bool NeedHold => needHold;

        /// <summary>
        /// With useAnimatorDuration the hold lasts as long as the assigned timeline, which requires
        /// interactAnimator to be set.
        /// </summary>
        public float HoldDuration => useAnimatorDuration ? interactAnimator.Duration : holdDuration;

        public bool RotateToObject => rotateToObject;

        /// <summary>
        /// Maps the inspector choice to an input button name; the default arm only covers values
        /// outside the enum.
        /// </summary>
        public string ButtonString => button switch
        {
            ActionButtonType.FirstAction => "FirstAction",
            ActionButtonType.SecondAction => "SecondAction",
            ActionButtonType.ThirdAction => "ThirdAction",
            ActionButtonType.Shoot => "Shoot",
            _ => "FirstAction"
        };

        /// <summary>
        /// Set by InterruptHold and polled each frame by the hold loop in FlowMachineInteract. It
        /// is cleared at every start, so an earlier interrupt does not end the next hold.
        /// </summary>
        public bool Interrupted { get; private set; }
        
        private void Awake()
        {
            _flowMachine = GetComponent<FlowMachine>();
            // Caching the declaration lets Available read the live value without a name lookup on
            // each query. Objects without the variable stay available.
            var declarations = Variables.Object(gameObject);
            if (declarations != null && declarations.IsDefined(AvailableString))
            {
                _availableVariable = declarations.GetDeclaration(AvailableString);
            }
        }

        private void OnValidate()
        {
            // Runs in the editor, so each object gets an Available variable that defaults to true.
            AddAvailableVariable();
        }

        public string GetDescription()
        {
            if (!descriptionUseTerm)
            {
                return descriptionText;
            }
            
            return LanguageService.GetTranslation(descriptionText);
        }

        public void OnInteractStart()
        {
            // Reset before the animator and the graph react, so a stale interrupt cannot cancel
            // this interaction.
            Interrupted = false;
            if (interactAnimator != null)
            {
                interactAnimator.OnInteractStart();
            }
            CustomEvent.Trigger(_flowMachine.gameObject, "InteractStart");
        }

        public void OnInteractTick(float progress)
        {
            _Progress = progress;
            if (printDetailLog)
            {
                Debug.Log($"Interact Progress:{progress}");
            }
        }

        public void OnInteractCancel()
        {
            // Cancels the main player's current command, which is the one FlowMachineInteract
            // pushed for this interaction.
            CharacterService.GetMainPlayer().CancelCurrentCommand();
            if (interactAnimator != null)
            {
                interactAnimator.OnInteractCancel();
            }

            // -1 tells progress readers that no interaction is in progress.
            _Progress = -1f;
        }

        public void OnInteractFinish()
        {
            // Marked before the graph event, so with once set the object is already unavailable
            // when the graph reacts.
            _interacted = true;
            if (interactAnimator != null)
            {
                interactAnimator.OnInteractFinish();
            }
            CustomEvent.Trigger(_flowMachine.gameObject, "InteractFinish");

            _Progress = -1f;
        }

        public bool GetBlackboardBool(string key, bool defaultValue)
        {
            // Returns defaultValue when the key is absent. Bind must have set the actor first.
            if (!_actor.blackboard.HasBool(key)) return defaultValue;

            return _actor.blackboard.GetBool(key);
        }

        public void SetBlackboardBool(string key, bool value)
        {
            _actor.blackboard.SetBool(key, value);
        }

        public void SetupMaterialPanel(ItemMaterial[] materials)
        {
            void SetMaterial(ItemMaterial material, int index)
            {
                switch (index)
                {
                    case 0:
                        NeedItemId = material.itemId;
                        NeedCount = material.count;
                        break;
                    case 1:
                        NeedItemId2 = material.itemId;
                        NeedCount2 = material.count;
                        break;
                    case 2:
                        NeedItemId3 = material.itemId;
                        NeedCount3 = material.count;
                        break;
                    default:
                        break;
                }
            }

            // Only the first three materials are used: with five entries, min(5, 3) fills slots 0
            // to 2. With fewer entries, the later slots keep their earlier values.
            int maxLength = Mathf.Min(materials.Length, 3);
            for (int index = 0; index < maxLength; index++)
            {
                var itemMaterial = materials[index];
                SetMaterial(itemMaterial, index);
            }

            // From here on, ConvertToInteractOptionInstance attaches this object as the item
            // provider.
            _showMaterialPanel = true;
        }
        
        public void InterruptHold()
        {
            Interrupted = true;
        }

        private void AddAvailableVariable()
        {
            var declarations = Variables.Object(gameObject);
            // An existing declaration, and the value set for it in the editor, are left untouched.
            if (declarations.IsDefined(AvailableString)) return;

            declarations.Set(AvailableString, true);
        }
    }
}
