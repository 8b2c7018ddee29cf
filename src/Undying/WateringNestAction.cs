/*
 * GOAP action in which the partner pours dirty water into an unchecked nest that is the Work goal.
 * PrePerform takes one dirty water item and starts both the nest and the animation. Perform tracks
 * animation progress and may fail once as it passes the halfway point. PostPerform hands back an
 * empty bottle and reports whether an animal came out, while OnFailed returns the water and tells
 * the nest it failed. Progress is both the published value and the previous tick's progress, with
 * −1 meaning idle.
 */
using SGoap;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class WateringNestAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IProgressSource
        , IPerformingAction
    {
        public float Progress { get; set; }

        [SerializeField] private AnimationPlayer animationPlayer;
        /// <summary>
        /// When not in low mood, this is the chance that watering fails at the halfway point; in
        /// low mood it always fails.
        /// </summary>
        [SerializeField] private float failChance = 0.5f;
        [SerializeField] private LowAttributeSensor lowMoodSensor;
        [SerializeField] private StringReference failTerm;

        private ObstacleAvoidanceAgent avoidanceAgent;
        private Animal.NestBehaviour nest;
        /// <summary>
        /// The water item taken in PrePerform, reset to ItemInfo.Null once it is either consumed
        /// for good or returned.
        /// </summary>
        private ItemInfo providedItem;

        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var workGoal = Agent.GetGoalTarget("Work") as GameObject;
                if (workGoal == null)
                {
                    return (transform.position, transform.forward, 0.5f);
                }
                
                // Faces from the agent toward the nest, with 0.4 as the third value instead of the
                // 0.5 used in the other branch.
                return (workGoal.transform.position, workGoal.transform.position - Agent.transform.position, 0.4f);
            }
        }

        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => false;

        private void Start()
        {
            Progress = -1f;
        }

        public void Bind(ObstacleAvoidanceAgent context)
        {
            avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            var workGoal = Agent.GetGoalTarget("Work") as GameObject;
            if (workGoal == null)
            {
                return false;
            }

            if (!workGoal.TryGetComponent(out Animal.NestBehaviour _))
            {
                return false;
            }
            
            // Requires the partner's work info to be WateringNest and the nest not yet checked.
            if (CharacterService.GetPartnerPlayer().GetWorkInfo() != "WateringNest")
                return false;
            
            var nestBehaviour = workGoal.GetComponent<Animal.NestBehaviour>();
            if (nestBehaviour.IsChecked)
                return false;

            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var workGoal = Agent.GetGoalTarget("Work") as GameObject;
            nest = workGoal.GetComponent<Animal.NestBehaviour>();
            // Without at least one dirty water item, the action fails before starting the nest or
            // taking anything.
            if (InventoryService.GetInventoryItemCount("Item_Material_Water_Dirty_T01") < 1)
            {
                Debug.LogError("灌水消耗材料失败");
                return false;
            }
            InventoryService.TryProvideInventoryItem("Item_Material_Water_Dirty_T01", 1, null, out providedItem);
            Progress = 0;
            nest.BeginWatering();
            var cody = CharacterService.GetCody();
            animationPlayer.Play(default, cody);
            
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType._With_LifeAndLeisure, "StartWatering", default);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            var progress = animationPlayer.GetProgress();
            
            // Progress still holds the last tick's value, so the failure roll happens exactly
            // once, on the tick that crosses 0.5, for example going from 0.45 to 0.52.
            if (Progress <= 0.5f && progress > 0.5f && CalculateFail())
            {
                animationPlayer.Stop();
                return EActionStatus.Failed;
            }
            
            Progress = progress;
            
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            var cody = CharacterService.GetCody();
            Progress = -1f;
            // Clearing providedItem keeps the water consumed. The empty bottle goes to the
            // character, or, if it cannot be received, is dropped within radius 1 around it.
            providedItem = ItemInfo.Null;
            var emptyBottle = ItemService.CreateItemInfo("Item_Material_EmptyBottle_T01", 1);
            if (!cody.TryReceiveItem(emptyBottle, out _))
            {
                ItemService.DropItemAtCircleRandom(emptyBottle, cody.Position, 1f);
            }
            
            nest.WateringDone(out bool catIsOut);

            if (catIsOut)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType._With_LifeAndLeisure, "AnimalComeOut", default);
            }
            else
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType._With_LifeAndLeisure, "AnimalEmpty", default);
            }
            nest = null;
            Agent.SetGoalTarget("Work", null);

            EventService.TriggerInteract(InteractService.GetNestWateringInteractId(), cody.GetMemberType().ToString());
            return base.PostPerform();
        }
        
        public override void OnFailed()
        {
            var cody = CharacterService.GetPartnerPlayer();
            // Water is given back only if it was taken and not yet consumed.
            if (!providedItem.Equals(ItemInfo.Null))
            {
                ItemService.ReturnItem(providedItem, cody);
                providedItem = ItemInfo.Null;
            }
            Progress = -1f;
            nest.WateringFail();
            nest = null;
            Agent.SetGoalTarget("Work", null);
        }

        private bool CalculateFail()
        {
            if (lowMoodSensor.IsLowAttribute)
            {
                return true;
            }

            var rand = UnityEngine.Random.Range(0f, 1f);
            return rand < failChance;
        }
    }
}
