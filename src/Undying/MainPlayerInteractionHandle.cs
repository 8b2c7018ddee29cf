/*
 * Collects the interaction options the main player can pick for a focused target.
 * GetInteractOptions walks one of two provider arrays in order and asks both the player and each
 * provider whether it applies. It keeps at most one option per button string and expands
 * flow-machine providers over the parts of a composite target. GetAdditionalInteractOptions builds
 * a second queue from a separate list without that button check. Both methods return reused queues
 * that their next call clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class MainPlayerInteractionHandle : MonoBehaviour
    {
        [SerializeField]
        private bool enablePartnerInteractOptionsOptimization = false;
        [SerializeField]
        private Interaction.InteractOptionProvider[] interactOptionProviders = Array.Empty<Interaction.InteractOptionProvider>();
        [SerializeField]
        private Interaction.InteractOptionProvider[] partnerInteractOptions = Array.Empty<Interaction.InteractOptionProvider>();
        [SerializeField]
        private List<Interaction.InteractOptionProvider> additionalInteractOptions = new List<Interaction.InteractOptionProvider>();

        private Queue<InteractOptionInstance> interactOptionBuffer = new Queue<InteractOptionInstance>();
        private readonly Queue<InteractOptionInstance> emptyQueue = new Queue<InteractOptionInstance>();

        /// <summary>
        /// Exposes the last built options only while InteractSystem has a focus; otherwise it
        /// returns the queue that is never filled.
        /// </summary>
        public IReadOnlyCollection<InteractOptionInstance> InteractOptionBuffer =>
            Interaction.InteractSystem.Instance.CurrentFocus != null
                ? interactOptionBuffer
                : emptyQueue;

        /// <summary>
        /// Holds the button strings already taken during the current GetInteractOptions call. A
        /// provider whose button is taken is not checked, so earlier array entries win. E.g. with
        /// two providers on FirstAction, only the first one that passes CheckInteract appears.
        /// </summary>
        private HashSet<string> _occupiedButtons = new HashSet<string>();

        public Queue<InteractOptionInstance> GetInteractOptions(IMainPlayer mainPlayer, Interaction.IInteractTarget interactTarget)
        {
            _occupiedButtons.Clear();
            interactOptionBuffer.Clear();

            Interaction.InteractOptionProvider[] interactOptionProviders = enablePartnerInteractOptionsOptimization && interactTarget is IPartner ? partnerInteractOptions : this.interactOptionProviders;

            for (int i = 0; i < interactOptionProviders.Length; i++)
            {
                var optionProvider = interactOptionProviders[i];
                
                void CheckAndAppendInteract(Interaction.InteractOptionProvider provider, Interaction.IInteractTarget target)
                {
                    string buttonString = optionProvider.GetButtonString(target);

                    if (!_occupiedButtons.Contains(buttonString))
                    {
                        if (provider.CheckInteract(target))
                        {
                            InteractOptionInstance interactOption = provider.ConvertToInteractOptionInstance(target);
                            interactOption.ButtonString = buttonString;
                            interactOptionBuffer.Enqueue(interactOption);
                            _occupiedButtons.Add(buttonString);
                        }
                    }
                }
                
                // Null entries and providers the main player rejects are skipped before any button
                // lookup.
                if (optionProvider == null || !mainPlayer.CheckOptionProvider(optionProvider))
                {
                    continue;
                }

                // A FlowMachineInteract facing a composite target is tried once per sub-target
                // instead of on the composite itself. Sub-targets can fill different buttons, but
                // only the first can claim any given button.
                if (optionProvider is FlowMachineInteract flowMachineInteract)
                {
                    if (interactTarget is CompositeInteractTarget compositeInteractTarget)
                    {
                        foreach (var subTarget in compositeInteractTarget.SubTargets)
                        {
                            CheckAndAppendInteract(flowMachineInteract, subTarget);
                        }

                        continue;
                    }
                }
                CheckAndAppendInteract(optionProvider, interactTarget);
            }

            return interactOptionBuffer;
        }

        private Queue<InteractOptionInstance> tempQueue = new Queue<InteractOptionInstance>();
        
        /// <summary>
        /// Unlike GetInteractOptions, this neither calls CheckOptionProvider nor deduplicates
        /// buttons, so several options may share a button string.
        /// </summary>
        public Queue<InteractOptionInstance> GetAdditionalInteractOptions(
            Interaction.IInteractTarget interactTarget)
        {
            tempQueue.Clear();
            foreach (var optionProvider in additionalInteractOptions)
            {
                if (optionProvider.CheckInteract(interactTarget))
                {
                    InteractOptionInstance interactOption = optionProvider.ConvertToInteractOptionInstance(interactTarget);
                    interactOption.ButtonString = optionProvider.GetButtonString(interactTarget);
                    tempQueue.Enqueue(interactOption);
                }
            }

            return tempQueue;
        }
    }
}
