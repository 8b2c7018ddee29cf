/*
 * Acts as a legacy interaction point driven by Bolt. Options registered through AddInteractOption
 * are reported as Available InteractOptionInstances, and each option's action fires a Bolt custom
 * event on this GameObject. The remaining interface members return fixed values: always available,
 * range 10, priority 0, empty titles, no-op focus handling and a TryCast that never succeeds. The
 * object also reports itself as its own option provider.
 */
using Sirenix.OdinInspector;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using static Undying.Interaction.InteractSystem;

namespace Undying.Interaction
{
    /// <summary>
    /// 展示交互点文本，通过调用bolt的Custom Event的方式，执行交互
    /// </summary>
    public class FlowMachineInteractionPoint : MonoBehaviour, ILegacyInteractionOptionsProvider
    {
        [SerializeField] private FlowMachine flowMachine;
        /// <summary>
        /// This stays null until the first AddInteractOption call. Select throws on a null source,
        /// so at least one option must be added before GetInteractOptions is enumerated.
        /// </summary>
        private List<LegacyInteractOption> _interactOptions;

        public IEnumerable<InteractOptionInstance> GetInteractOptions()
        {
            // Select is lazy, so the instances are built each time the result is enumerated and
            // include options added after this call.
            return _interactOptions.Select(x => 
                new InteractOptionInstance
                {
                    ButtonString = x.ButtonString,
                    IsHold = x.IsHold,
                    State = InteractOptionState.Available,
                    Description = x.Description,
                    Action = x.OnInteract
                }
            );
        }

        public string GetInteractOptionTitle()
        {
            return string.Empty;
        }
    
        public bool Available => true;
        public float InteractDistance => 10f;
        public string InteractName => string.Empty;
        public int Priority => 0;
        public void Focus(IMainPlayer player) { }
        public void LoseFocus(IMainPlayer player) { }
        public bool CheckPickUpMask(IMainPlayer player) => true;
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public void SetInteractOptionProvider(IInteractOptionProvider provider)
        {
            
        }

        /// <summary>
        /// This reports itself as the provider; SetInteractOptionProvider ignores whatever it is
        /// given.
        /// </summary>
        public ILegacyInteractionOptionsProvider GetInteractOptionProvider()
        {
            return this;
        }

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        /// <summary>
        /// interactId and the translated term become the option; eventKey names the custom event
        /// that the option fires.
        /// </summary>
        public void AddInteractOption(string interactId, string descTerm, string eventKey)
        {
            _interactOptions ??= new List<LegacyInteractOption>();
            // The description is translated once, when the option is added. Later language changes
            // do not update it, while eventKey is captured and read each time the option fires.
            _interactOptions.Add(new LegacyInteractOption(interactId, LanguageService.GetTranslation(descTerm), () => CustomEvent.Trigger(gameObject, eventKey)));
        }
        
        private void OnInteractButton()
        {
            string key = "Check";
            CustomEvent.Trigger(gameObject, key);
        }
    }
}
