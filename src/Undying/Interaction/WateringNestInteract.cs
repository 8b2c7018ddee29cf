/*
 * Provides a hold-to-interact option for pouring water into a nest. CheckInteract accepts only
 * unchecked nests when watering is allowed, caches the nest, and prepares the tip text and item
 * counts. OnInteract checks the skill and the water item, then pushes a command whose lazy task
 * runs WateringNestAsync. That method walks the player to the nest and plays an animation while
 * sending its progress to the nest. If cancelled, it drops the water item near the player;
 * otherwise it gives an empty bottle and reports the result with a bubble line. The
 * IInteractItemProvider members describe the water requirement to the interaction UI.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Animal;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class WateringNestInteract : InteractOptionProvider, IProgressSource, IInteractItemProvider
    {
        #region Fields

        [SerializeField]
        private AnimationPlayer animationPlayer;

        [SerializeField]
        private string waterItemId = "Item_Material_Water_Dirty_T01";

        [SerializeField]
        private string emptyBottleItemId = "Item_Material_EmptyBottle_T01";

        /// <summary>
        /// Set by CheckInteract and cleared when the target is not a nest or the nest is already
        /// checked. OnInteract and NeedCount read it.
        /// </summary>
        private NestBehaviour _nestCache;
        private InteractTipGenerator _tipGenerator;
        /// <summary>
        /// The nest being watered. It receives the animation progress each loop pass and gets -1
        /// when the loop ends.
        /// </summary>
        private IProgressReader _progressReader;

        #endregion

        #region Properties

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_PourWater_RabbitHole");

        public override bool IsHold => true;

        /// <summary>
        /// _tipGenerator is created in Start, so Start must run before this is read.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        public float Progress { get; private set; }
        #endregion


        #region Methods

        private void Start()
        {
            // -1 stands for "no progress", the same value written to the nest's progress after
            // watering.
            Progress = -1.0f;
            _tipGenerator = new InteractTipGenerator();
        }

        /// <summary>
        /// Returns true only when the target is an unchecked nest and CodyService.CanWateringNest
        /// holds.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is NestBehaviour nestBehaviour)
            {
                if (nestBehaviour.IsChecked)
                {
                    _nestCache = null;
                    return false;
                }

                if (!CodyService.CanWateringNest)
                {
                    return false;
                }


                _tipGenerator.IsHold = IsHold;

                var data = SingletonData.InteractDatabase.GetData("InteractData_PourWater_RabbitHole");
                var mainPlayer = CharacterService.GetMainPlayer();
                _tipGenerator.MemberType = mainPlayer.GetMemberType();
                // If the interact data entry is missing, a fixed localization term is used
                // instead.
                _tipGenerator.Term = data != null ? data.Loclizationkey : "Interact_Dream_01_des";
                _nestCache = nestBehaviour;
                // Updates HaveCount so the UI shows how much water the player holds for this nest.
                SetHaveItemCount();
                return true;
            }

            _nestCache = null;
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (_nestCache != null)
            {
                if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.WateringNestSkillLimit))
                {
                    return;
                }
                // With no water item in the inventory, a bubble shows the needed count "1" and the
                // item's name, and no command is pushed.
                if (InventoryService.GetInventoryItemCount(NeedItemId) == 0)
                {
                    string count = 1.ToString();
                    string itemName = ItemService.GetItemName(NeedItemId);
                    DialogueService.ShowNeedItemBubble(MemberType.XiaoMei, new string[2] { count, itemName });
                    return;
                }

                var mainPlayer = CharacterService.GetMainPlayer();
                var nest = _nestCache;
                var command = new LearnableGeneralCommand(mainPlayer, nest.GameObject)
                {
                    CommandType = "InteractData_PourWater_RabbitHole",
                    LazyTask = UniTask.Lazy(() =>
                    {
                        // Uses the nest captured when the command is built, not the cache when the
                        // lazy task starts.
                        return WateringNestAsync(mainPlayer, nest, tokenSource.Token);
                    })
                };

                // Attaching the same source lets a cancelled command cancel the token that
                // WateringNestAsync checks.
                command.CancelTokenSource = tokenSource;

                // If the player rejects the command, the interaction does nothing.
                if (mainPlayer.CheckCanPushCommand(command))
                {
                    mainPlayer.PushCommand(command);
                }
            }
        }

        private async UniTask WateringNestAsync(IMainPlayer mainPlayer, NestBehaviour nest, System.Threading.CancellationToken token)
        {
            nest.BeginWatering();
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Home_Animal, "StartWatering");
            // The returned providedItem is what gets dropped back on the ground if the watering is
            // cancelled.
            InventoryService.TryProvideInventoryItem(waterItemId, 1, out var providedItem);
            await mainPlayer.MoveTo(nest.Anchor.position, 3.0f, 0.3f, token);
            await mainPlayer.RotateToAsync(nest.transform.position, token);
            animationPlayer.Play(token, mainPlayer);

            _progressReader = nest;
            // Polls while the animation plays, copying its progress into the nest. A cancel
            // request ends the loop early.
            while (animationPlayer.Playing)
            {
                if (token.IsCancellationRequested)
                    break;

                if (_progressReader != null)
                {
                    _progressReader._Progress = animationPlayer.GetProgress();
                }
                // Yields so the loop resumes later instead of spinning within one frame.
                await System.Threading.Tasks.Task.Yield();
            }
            // The progress reset runs on both paths, cancelled or finished.
            if (_progressReader != null)
            {
                _progressReader._Progress = -1.0f;
            }          
            if (token.IsCancellationRequested)
            {
                // On cancel the animation stops and the water item is dropped within a radius of 1
                // around the player.
                animationPlayer.Stop();
                ItemService.DropItemAtCircleRandom(providedItem, mainPlayer.Position, 1.0f);
            }
            else
            {
                // On completion the player receives an empty bottle. If they cannot take it, it is
                // dropped nearby.
                var emptyBottle = ItemService.CreateItemInfo(emptyBottleItemId, 1);
                if (!mainPlayer.TryReceiveItem(emptyBottle, out var _))
                {
                    ItemService.DropItemAtCircleRandom(emptyBottle, mainPlayer.Position, 1.0f);
                }              
                // The success flag from the nest decides which bubble line plays.
                nest.WateringDone(out bool success);
                if (success)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Home_Animal, "AnimalComeOut");
                }
                else
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Home_Animal, "AnimalEmpty");
                }
            }
        }

        #endregion

        #region IInteractItemProvider

        public InteractItemProvideType Type => InteractItemProvideType.InteractItemProvideType6;

        
        public bool IsGroup => false;

        public string NeedItemId => waterItemId;
        /// <summary>
        /// 1 while a cached nest is still unchecked, else 0.
        /// </summary>
        public int NeedCount
        {
            get
            {
                if (_nestCache != null && !_nestCache.IsChecked)
                {
                    return 1;
                }
                return 0;
            }
        }
        public float EnduranceCost => 0;
        public string NeedItemId2 => null;
        public int NeedCount2 => 0;
        public string NeedItemId3 => null;
        public int NeedCount3 => 0;
        public bool UseHomeResource => false;
        public bool Active => true;
        /// <summary>
        /// One slot for each of the three NeedItemId values.
        /// </summary>
        private int[] itemHaveCount = new int[3];
        public int[] HaveCount => itemHaveCount;

        /// <summary>
        /// storageLevels matters only when IsGroup is true. Here IsGroup is false, so the plain
        /// inventory count is used.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (int i = 0; i < 3; i++)
            {
                string item = i switch
                {
                    0 => NeedItemId,
                    1 => NeedItemId2,
                    2 => NeedItemId3,
                    _ => null,
                };
                if (i == 0)
                {
                    itemHaveCount[0] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(item, storageLevels) : InventoryService.GetInventoryItemCount(item);
                }
                else if (i == 1)
                {
                    itemHaveCount[1] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(item, storageLevels) : InventoryService.GetInventoryItemCount(item);
                }
                else if (i == 2)
                {
                    itemHaveCount[2] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(item, storageLevels) : InventoryService.GetInventoryItemCount(item);
                }

                // The loop stops after the first slot whose id is null or empty. With the current
                // ids, slot 0 gets the water count, slot 1 is written from the null second id, and
                // slot 2 keeps its initial 0.
                if (string.IsNullOrEmpty(item))
                {
                    break;
                }
            }
        }
        #endregion
    }
}
