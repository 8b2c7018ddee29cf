/*
 * A cat food bowl in the level that players can fill or empty. The food state lives in CatService;
 * the bowl mirrors it with the milk model and picks its prompts from it. SetCatFood stores new
 * food and then either summons the cat or fires a behavior tree event, depending on whether this
 * is the restaurant and whether the feeding task is done. OnInteract_ReturnFood gives the food
 * back to the team, or drops it if the team cannot take it.
 */
using System;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// Saved actor data for the bowl.
    /// </summary>
    [Serializable]
    public class CatBowlActorInfo : GameActor
    {
        public float timeStamp;
        public bool haveFood;
    }

    public class CatBowlBehaviour : MonoActorBehaviour<CatBowlActorInfo>, IInteractTarget
    {
        public global::ItemDescription[] ItemRequirement;
        [SerializeField] 
        private GameObject model_milk;
        public Transform _anchor;
        
        private CatBowlActorInfo _catBowlInfo;

        [SerializeField] private CatService.CatLevelGroupType groupType;
        [SerializeField] private string taskId = "TaskID_SceneBehavior_FeedHirro";
        [SerializeField] private string eventTrigger = "feedCat";

        [SerializeField] 
        private BehaviorTree tree;

        public override void Bind(CatBowlActorInfo actor)
        {
            _catBowlInfo = actor;
        }

        /// <summary>
        /// New actor data starts with a timestamp of 0.
        /// </summary>
        public override CatBowlActorInfo Get_NewActor()
        {
            return new CatBowlActorInfo
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                timeStamp = 0
            };
        }

        #region IInteractTarget

        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 0;
        public string GetDialogTitle()
        {
            return Language.GetTheTranslation("HiiroTask_Bowl");
        }
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        #endregion
        
        /// <summary>
        /// Shows the remove prompt when food is already in the bowl, and the feed prompt otherwise.
        /// </summary>
        public string GetInteractionDescription()
        {
            if (CatService.CheckHaveFood())
            {
                return global::InteractService.GetInteractDescriptionTerm("InteractData_Common_Remove_CatFood");
            }

            return global::InteractService.GetInteractDescriptionTerm("InteractData_Common_Cat_Bowl");
        }

        private bool _currentHaveFood => CatService.CheckHaveFood();

        /// <summary>
        /// Does nothing unless the cat belongs to this bowl's level group. Otherwise it shows the
        /// bowl and syncs the milk model.
        /// </summary>
        public void InitCatBowl()
        {
            if (!CatService.CheckCatInLevelGroup(groupType))
            {
                return;
            }
            EnableCatBowl(true);
            RefreshFood(_currentHaveFood);
        }

        public void EnableCatBowl(bool enable)
        {
            gameObject.SetActive(enable);
        }
        
        private void RefreshFood(bool haveFood)
        {
            model_milk.gameObject.SetActive(haveFood);
        }

        /// <summary>
        /// An empty bowl can always be used. A full one can only be used while CatService allows
        /// the food to be returned.
        /// </summary>
        public bool CanInteract()
        {
            return !_currentHaveFood || CatService.CheckCanReturnCatFood();
        }
        
        
        public void OnInteract()
        {
        }

        /// <summary>
        /// Return permission is cleared first. If the team inventory cannot take the food, it is
        /// dropped at the anchor. The bubble line key ends with the member's enum name after
        /// CatDislikeFood_.
        /// </summary>
        public void OnInteract_ReturnFood(MemberType interactMember)
        {
            CatService.SetCanReturnCatFood(false);
            var catFood = CatService.GetCatFood();
            if (!Service.InventoryService.TryReceiveTeamItem(catFood))
            {
                Service.ItemService.DropItem(catFood, _anchor.transform.position);
            }
            SetCatFood(ItemInfo.Null);
            
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractItem, $"CatDislikeFood_{interactMember.ToString()}");
        }

        public void OnInteract_OpenFeedDialog()
        {
            GameUI.Instance.Dialog.Show("Dialog_FeedCat").SendData(this);
        }
        
        /// <summary>
        /// Food counts as present unless it equals ItemInfo.Null. Outside the restaurant, the cat
        /// is summoned and new food is flagged. In the restaurant with the task not yet passed, the
        /// tree gets eventTrigger and new food is not flagged. In the restaurant with the task
        /// passed or no taskId, new food is flagged. Clearing the food unflags it.
        /// </summary>
        public void SetCatFood(ItemInfo catFood)
        {
            var hasFood = !catFood.Equals(ItemInfo.Null);
            RefreshFood(hasFood);
            CatService.SetCatFood(catFood);
            if (hasFood)
            {
                if (!CatService.InRestaurant())
                {
                    CatService.SummonCat();
                }
                else if (!string.IsNullOrEmpty(taskId) && !StorylineService.CheckTaskPassed(taskId))
                {
                    // Returning here skips the later SetNewFood, so the flag stays false.
                    tree.SendEvent(eventTrigger);
                    CatService.SetNewFood(false);
                    return;
                }
            }

            CatService.SetNewFood(hasFood);
        }

        /// <summary>
        /// Outside the restaurant, this fires when a collider carrying an ICody component enters
        /// the trigger while the bowl is empty, and it starts the empty-bowl bubble line.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (CatService.InRestaurant())
            {
                return;
            }
            if (other.gameObject.TryGetComponent<ICody>(out _))
            {
                if (!CatService.CheckHaveFood())
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OutactItem, "CatBowlEmpty");
                }
            }
        }
    }
}
