/*
 * Exposes designer-configured interaction options that forward to a Behavior Designer behavior
 * tree. Start waits frame by frame until a main player exists. It then binds each option's action
 * to send that option's interactId as an event to the tree, and finally registers this object with
 * the interaction point. GetInteractOptions turns the options into enabled option instances and
 * refreshes the first option's description for the current player's member type. Before each event
 * is sent, the tree's Player variable is set to the main player's game object, provided the tree
 * declares that variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BehaviorDesigner.Runtime;
using Undying.Interaction;
using static Undying.Interaction.InteractSystem;
using Undying.Service;
using Undying;

namespace Undying
{
    using UnityEngine;
    using System.Collections;
    using Cysharp.Threading.Tasks;
    using GameCharacter.Player;
    using Interaction;

    public class BehaviorTreeInteractableObject : MonoBehaviour, ILegacyInteractionOptionsProvider
    {
        [SerializeField] private string titleTerm = string.Empty;
        [SerializeField] private InteractionPointBase interactionPoint;
        [SerializeField] private BehaviorTree behavior;
        [SerializeField] private List<LegacyInteractOption> interactOptions;
        
        
        private InteractTipGenerator _tipGenerator;

        /// <summary>
        /// Start is async void, so the waiting loop keeps running across frames after Start
        /// returns. The interaction point only learns of this provider once the loop and the
        /// binding have finished.
        /// </summary>
        private async void Start()
        {
            _tipGenerator = new InteractTipGenerator();

            var mainPlayer = CharacterService.GetMainPlayer();
            while (mainPlayer == null)
            {
                mainPlayer = CharacterService.GetMainPlayer();

                await Task.Yield();
            }

            for (int i = 0; i < interactOptions.Count; i++)
            {
                // The id is copied into a local so each lambda captures its own value. Capturing i
                // would give every action the value of i after the loop, which is past the end of
                // the list.
                var interactId = interactOptions[i].interactId;

                _tipGenerator.Term = interactOptions[i].descriptionTerm;
                
                interactOptions[i].action = () => { OnInteractButton(interactId); };
            }

            if (interactionPoint != null)
            {
                interactionPoint.SetInteractOptionProvider(this);
            }
        }

        private void OnInteractButton(string interactId)
        {
            if (behavior.GetVariable("Player") != null)
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                behavior.SetVariableValue("Player",mainPlayer.GetTransform().gameObject);
            }
            
            //触发行为树中的事件消息
            behavior.SendEvent(interactId);
        }

        IEnumerable<InteractOptionInstance> ILegacyInteractionOptionsProvider.GetInteractOptions()
        {
            //存在性判断
            var mainPlayer = CharacterService.GetMainPlayer();
            // No options are offered until a main player exists.
            if (mainPlayer == null)
            {
                return Array.Empty<InteractOptionInstance>();
            }

            _tipGenerator.MemberType = mainPlayer.GetMemberType();
            // Only interactOptions[0] has its description regenerated here. This assumes at least
            // one option, because an empty list makes the index throw.
            _tipGenerator.Term = interactOptions[0].descriptionTerm;
            interactOptions[0].description = _tipGenerator.Result;

            // Select is lazy, so the instances are built each time the result is enumerated and
            // read the options' values at that moment.
            return interactOptions.Select((LegacyInteractOption x) => new InteractOptionInstance()
            {
                ButtonString = x.ButtonString,
                IsHold = x.IsHold,
                State = InteractOptionState.Enable,
                Description = x.Description,
                Action = x.OnInteract
            });
        }

        public string GetInteractOptionTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }
    }
}
