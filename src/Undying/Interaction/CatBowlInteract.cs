/*
 * Lets the main player use a cat bowl. CheckInteract accepts only bowls whose CanInteract is true,
 * caches the bowl, and fills the tip with the main player's member type and the bowl's own
 * description. OnInteract works on that cached bowl. It returns cat food when CatService allows it
 * and otherwise opens the feed dialog. The item-requirement properties expose up to three entries
 * of the cached bowl's ItemRequirement array.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Undying.Actor;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying.Interaction
{
    public class CatBowlInteract : InteractOptionProvider
    {
        private InteractTipGenerator _tipGenerator;

        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        
        private CatBowlBehaviour _catbowlCache;
        private IMainPlayer _mainPlayerCache;
        private IProgressReader _readerCache;
        
        public InteractItemProvideType Type => InteractItemProvideType.CAT_BOWL;
        public bool IsGroup => false;

        /// <summary>
        /// Slot 0 is read without a length check, so the cached bowl needs at least one requirement
        /// entry.
        /// </summary>
        public string NeedItemId
        {
            get
            {
                if (_catbowlCache != null)
                {
                    return _catbowlCache.ItemRequirement[0].ItemId;
                }

                return null;
            }
        }

        public int NeedCount
        {
            // Unlike the other properties, this one does not test for a cached bowl, so it relies
            // on an earlier successful CheckInteract.
            get { return _catbowlCache.ItemRequirement[0].Count; }
        }

        public float EnduranceCost => 0;

        public string NeedItemId2
        {
            get
            {
                // Slots 1 and 2 fall back to null and 0 when the array is too short. Example: with
                // two requirements, NeedItemId2 returns entry 1's id, while NeedItemId3 is null
                // and NeedCount3 is 0.
                if (_catbowlCache != null && _catbowlCache.ItemRequirement.Length > 1)
                {
                    return _catbowlCache.ItemRequirement[1].ItemId;
                }

                return null;
            }
        }

        public int NeedCount2
        {
            get
            {
                if (_catbowlCache != null && _catbowlCache.ItemRequirement.Length > 1)
                {
                    return _catbowlCache.ItemRequirement[1].Count;
                }

                return 0;
            }
        }

        public string NeedItemId3
        {
            get
            {
                if (_catbowlCache != null && _catbowlCache.ItemRequirement.Length > 2)
                {
                    return _catbowlCache.ItemRequirement[2].ItemId;
                }

                return null;
            }
        }

        public int NeedCount3
        {
            get
            {
                if (_catbowlCache != null && _catbowlCache.ItemRequirement.Length > 2)
                {
                    return _catbowlCache.ItemRequirement[2].Count;
                }

                return 0;
            }
        }

        public bool UseHomeResource
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The button is fixed to the cat-bowl interact data for every target.
        /// </summary>
        protected override string ButtonString
        {
            get => InteractService.GetMainPlayerInteractButton("InteractData_Common_Cat_Bowl");
        }
        
        public override string Description => _tipGenerator.Result;

        void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is CatBowlBehaviour catBowl)
            {
                if (!catBowl.CanInteract())
                {
                    return false;
                }

                _catbowlCache = catBowl;

                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                // The term comes from the bowl itself rather than from an interact id, so the
                // bowl's state decides the text.
                _tipGenerator.Term = catBowl.GetInteractionDescription();

                return true;
            }

            return false;
        }
        
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource a)
        {
            if (interactTarget is CatBowlBehaviour catBowl)
            {
                // The cast only confirms the target is a bowl; both branches act on the bowl
                // cached by CheckInteract.
                if (CatService.CheckCanReturnCatFood())
                {
                    _catbowlCache.OnInteract_ReturnFood(CharacterService.MainPlayerMemberType);
                }
                else
                {
                    _catbowlCache.OnInteract_OpenFeedDialog();
                }
            }
        }

        private Task FeedAsync(IMainPlayer mainPlayer, CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
