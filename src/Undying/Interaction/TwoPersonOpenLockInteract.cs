/*
 * Runs a cooperative unlock in which the main player works a two-person lock and the partner, who
 * must be an ICody, assists. CheckInteract caches the target lock and refreshes the tip and
 * held-item counts. OnInteract checks buffs, partner skills, hit points or items, then pushes a
 * paired command to both players. The main command's task reserves the cost, walks and turns the
 * player, waits for both workers, and plays a timeline; it then either charges the cost or refunds
 * it. The partner command only waits for the main one to stop, and Progress is mirrored to the
 * worker and the lock, with -1 meaning idle.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Playables;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using SF;
namespace Undying.Interaction
{
	public class TwoPersonOpenLockInteract : InteractOptionProvider, IInteractItemProvider, IProgressSource
	{
		/// <summary>
		/// Reads _lockCache, so this and the members below it are only meaningful after
		/// CheckInteract or the main task has cached a lock.
		/// </summary>
		public InteractItemProvideType Type => _lockCache.NeedItemIsGroup ? InteractItemProvideType.Group : InteractItemProvideType.Item;

		public bool IsGroup => _lockCache.NeedItemIsGroup;

		/// <summary>
		/// For a group requirement this is the group id. Otherwise it is the needed item id.
		/// </summary>
		public string NeedItemId => _lockCache.UnlockNeedItemIdOrGroupId;

		/// <summary>
		/// When the lock consumes no items the count is reported as 1. For example, with
		/// WillCostItemCount false and UnlockCostItemCount 3, NeedCount is 1.
		/// </summary>
		public int NeedCount => _lockCache.WillCostItemCount ? _lockCache.UnlockCostItemCount : 1;

		public float EnduranceCost => _lockCache.WillCostItemEndurance ? _lockCache.UnlockCostItemEndurance : 0;

		/// <summary>
		/// These get-only properties are never assigned in this class, so they stay null, and their
		/// counts stay 0.
		/// </summary>
		public string NeedItemId2 { get; }
		public int NeedCount2 { get; }

		public string NeedItemId3 { get; }
		public int NeedCount3 { get; }
		public bool UseHomeResource => false;

		public bool Active => true;

		public int[] HaveCount => itemHaveCount;

		/// <summary>
		/// Fills itemHaveCount for up to three requirement slots. Group requirements use the
		/// endurance-aware group count, limited by the optional storage levels. The loop stops
		/// after the first slot whose id is null or empty, so later slots keep their previous
		/// values.
		/// </summary>
		public void SetHaveItemCount(string[] storageLevels = null)
		{
			for (var i = 0; i < 3; i++)
			{
				string itemId;
				switch (i)
				{
					case 0:
						{
							itemId = NeedItemId;
							itemHaveCount[0] = !IsGroup
								? InventoryService.GetInventoryItemCount(itemId)
								: InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
							break;
						}
					case 1:
						{
							itemId = NeedItemId2;
							itemHaveCount[1] = !IsGroup
								? InventoryService.GetInventoryItemCount(itemId)
								: InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
							break;
						}
					case 2:
						{
							itemId = NeedItemId3;
							itemHaveCount[2] = !IsGroup
								? InventoryService.GetInventoryItemCount(itemId)
								: InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
							break;
						}
					default:
						itemId = null;
						break;
				}
				if (string.IsNullOrEmpty(itemId))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Backing store for HaveCount, sized to the three slot indices 0 to 2 used by
		/// SetHaveItemCount.
		/// </summary>
		private int[] itemHaveCount = new int[3];

		public override bool IsHold => true;

		public override string Description => _tipGenerator.Result;

		/// <summary>
		/// The setter writes every value into mainPlayerCache and readerCache, so it may only be
		/// assigned after TwoPersonUnlockMainAsync has set both fields; earlier it would
		/// dereference null.
		/// </summary>
		public float Progress
		{
			get => progress;
			private set
			{
				progress = value;
				mainPlayerCache.WorkProgress = progress;
				readerCache._Progress = progress;
			}
		}

		/// <summary>
		/// -1 means no unlock in progress; during the animation the value runs from 0 toward 1.
		/// </summary>
		private float progress = -1f;

		/// <summary>
		/// The animation player is pointed at one of the two directors depending on the lock's
		/// AnimationType.
		/// </summary>
		[SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
		[SerializeField] private PlayableDirector crowbarDirector, bridgeDirector;
		private IWorker mainPlayerCache;
		private Actor.TwoPersonLockBehaviour _lockCache;
		private IProgressReader readerCache;
		private InteractTipGenerator _tipGenerator;
		private string _groupFirstItem;

		/// <summary>
		/// The tip generator is created here, and CheckInteract and Description use it, so neither
		/// works before Start has run.
		/// </summary>
		private void Start()
		{
			_tipGenerator = new InteractTipGenerator();
		}

		public override string GetButtonString(IInteractTarget interactTarget)
		{
			if (interactTarget is Actor.TwoPersonLockBehaviour twoPersonLockBehaviour)
			{
				return InteractService.GetMainPlayerInteractButton(twoPersonLockBehaviour.InteractId);
			}

			return "FirstAction";
		}

		/// <summary>
		/// Rejects the interaction when the main player is an ICody or the lock is already unlocked
		/// or unlocking. The lock is re-cached only when the target changes, so the group's first
		/// item is looked up once per new target. After that the tip and held counts are refreshed
		/// on every check.
		/// </summary>
		public override bool CheckInteract(IInteractTarget interactTarget)
		{
			if (interactTarget is Actor.TwoPersonLockBehaviour twoPersonLockBehaviour)
			{
				if (CharacterService.GetMainPlayer() is ICody)
				{
					return false;
				}

				if (twoPersonLockBehaviour.Unlocked)
				{
					return false;
				}

				if (twoPersonLockBehaviour.Unlocking)
				{
					return false;
				}

				if (_lockCache != twoPersonLockBehaviour)
				{
					_lockCache = twoPersonLockBehaviour;
					if (twoPersonLockBehaviour.NeedItemIsGroup)
					{
						_groupFirstItem = ItemService.GetGroupFirstItem(_lockCache.UnlockNeedItemIdOrGroupId);
					}
				}

				_tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
				_tipGenerator.IsHold = IsHold;
				_tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_lockCache.InteractId);
				SetHaveItemCount();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The checks run in a fixed order: buffs, partner type, partner skill, free-hand hit
		/// points, then items. Each failing check shows its own feedback and returns before any
		/// command is built.
		/// </summary>
		public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
		{
			if (interactTarget is Actor.TwoPersonLockBehaviour lockBehaviour)
			{
				var mainPlayer = CharacterService.GetMainPlayer();
				var partnerPlayer = CharacterService.GetPartnerPlayer();
				//检查安灵状态
				if (mainPlayer is IMainPlayerAnling)
				{
					// The CantOpenLock buff blocks only locks whose interact id is listed in
					// OpenLockInteractIds.
					var cantOpenLockBuff = mainPlayer.GetBuff("CantOpenLock");
					if (cantOpenLockBuff != null && InteractService.OpenLockInteractIds.Contains(lockBehaviour.InteractId))
					{
						UIService.ShowBanBehaviorInform(cantOpenLockBuff.BuffSource, AnlingService.GetBuffSourceLevel(cantOpenLockBuff));
						return;
					}
				}
				//检查同行者状态
				if (partnerPlayer is not ICody)
				{
					DialogueService.ShowCodyCantHelpBubble();
					return;
				}

				// Repair-type locks need the assist-repair skill. Others need the unlock skill,
				// whose check shows its own tip on failure.
				if (lockBehaviour.IsFix)
				{
					if (!CodyService.CanRepairTogether)
					{
						CodyService.ShowNoSkillInformAndBubble(CodyService.AssistRepairSkillLimit);
						return;
					}
				}
				else
				{
					if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.UnlockSkillLimit))
					{
						return;
					}
				}
				//安灵徒手操作检查
				var buff = mainPlayer.GetBuff("CantUseTool");
				// Free-hand mode applies when the main player has CantUseTool and the lock lacks
				// CantFreeHandOpenTag. Item checks are then skipped and hit points are paid
				// instead. The check uses <=, so with a cost of 20 and exactly 20 Hp the action is
				// banned.
				bool freeHand = buff != null && !lockBehaviour.GameObject.TryGetComponent<CantFreeHandOpenTag>(out _);
				var cantUseToolSymptomId = string.Empty;
				var level = SymptomLevelType.Third;
				float freeHandCostHp = 0;
				if (freeHand)
				{
					cantUseToolSymptomId = buff.BuffSource;
					level = AnlingService.GetBuffSourceLevel(buff);
					freeHandCostHp = AnlingService.GetSymptomLevelConfigFloat(cantUseToolSymptomId, "徒手操作消耗生命值", level);
					var currentHp = mainPlayer.GetAttributeValue("Hp");
					if (currentHp <= freeHandCostHp)
					{
						AnlingService.ShowBanBehaviourInform(cantUseToolSymptomId, level);
						return;
					}
				}
				//道具检查
				if (!freeHand)
				{
					if (lockBehaviour.WillCostItemCount)
					{
						bool haveItem = true;
						// Group counts here use the common inventory count, not the
						// endurance-aware count that SetHaveItemCount uses.
						int haveCount = lockBehaviour.NeedItemIsGroup ? InventoryService.GetCommonInventoryItemCountWithGroupId(lockBehaviour.UnlockNeedItemIdOrGroupId) : InventoryService.GetInventoryItemCount(lockBehaviour.UnlockNeedItemIdOrGroupId);
						if (haveCount < lockBehaviour.UnlockCostItemCount)
						{
							haveItem = false;
						}

						if (!haveItem)
						{
							string value = lockBehaviour.UnlockCostItemCount.ToString();
							string nameString = ItemService.GetItemName(lockBehaviour.UnlockNeedItemIdOrGroupId);
							DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), value, nameString);
							return;
						}
					}

					// The required tool must be found through FindToolWith*, which is given the
					// endurance the unlock will cost.
					if (lockBehaviour.WillCostItemEndurance)
					{
						bool haveItem = false;
						if (lockBehaviour.NeedItemIsGroup)
						{
							haveItem = mainPlayer.FindToolWithGroupId(lockBehaviour.UnlockNeedItemIdOrGroupId, lockBehaviour.UnlockCostItemEndurance, out _);
						}
						else
						{
							haveItem = mainPlayer.FindToolWithItemId(lockBehaviour.UnlockNeedItemIdOrGroupId, lockBehaviour.UnlockCostItemEndurance, out _);
						}

						if (!haveItem)
						{
							// A lock with an AimableAttackTarget child gets the crowbar bubble
							// instead of the generic need-item bubble.
							var hasMeterAttack = lockBehaviour.transform.GetComponentInChildren<AimableAttackTarget>() != null;
							if (!hasMeterAttack)
							{
								string value = lockBehaviour.UnlockCostItemCount.ToString();
								string nameString = ItemService.GetItemName(lockBehaviour.UnlockNeedItemIdOrGroupId);
								DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), value, nameString);
								return;
							}
							else
							{
								DialogueService.ShowNeedCrowbarBubble(mainPlayer.GetMemberType());
								return;
							}
						}
					}
				}
				//开始
				var mainCommand = new TwoPersonOpenLockCommand(mainPlayer, lockBehaviour.GameObject, lockBehaviour)
				{
					CommandType = "InteractData_CoopUnlock_BarnDoor",
					CancelTokenSource = tokenSource,
					LazyTask = UniTask.Lazy(() => TwoPersonUnlockMainAsync(mainPlayer, lockBehaviour, freeHand, freeHandCostHp, cantUseToolSymptomId, level, tokenSource.Token)),
				};
				// The partner command holds the main command so its task can poll
				// mainCommand.Running.
				var partnerCommand = new TwoPersonOpenLockCommandPartner(partnerPlayer, lockBehaviour.GameObject, mainCommand)
				{
					LazyTask = UniTask.Lazy(() => TwoPersonUnlockPartnerAsync(mainCommand))
				};

				// Commands are pushed only if both players accept, so one player never starts the
				// cooperative unlock alone.
				if (mainPlayer.CheckCanPushCommand(mainCommand) && partnerPlayer.CheckCanPushCommand(partnerCommand))
				{
					mainPlayer.PushCommand(mainCommand);
					partnerPlayer.PushCommand(partnerCommand);
				}
			}
		}

		/// <summary>
		/// Completes as soon as the main command is no longer running, which releases the partner.
		/// </summary>
		private async UniTask TwoPersonUnlockPartnerAsync(TwoPersonOpenLockCommand mainCommand)
		{
			//等待解锁进度condition移除
			await UniTask.WaitUntil(() => !mainCommand.Running);
		}

		/// <summary>
		/// Costs are reserved before StartUnlock: counted items are taken from the inventory at
		/// once, and the tool is locked but not yet charged. Every exit either keeps these costs on
		/// success or reaches the Break block, which returns them.
		/// </summary>
		private async UniTask TwoPersonUnlockMainAsync(IMainPlayer mainPlayer, Actor.TwoPersonLockBehaviour lockBehaviour, bool freeHand, float freeHandCostHp, string symptomId, SymptomLevelType level, CancellationToken token)
		{
			mainPlayerCache = mainPlayer as IWorker;
			_lockCache = lockBehaviour;
			readerCache = lockBehaviour;
			ItemInfo[] costItems = Array.Empty<ItemInfo>();
			ItemReference toolItemRef = ItemReference.Null;
			if (!freeHand)
			{
				if (lockBehaviour.WillCostItemCount)
				{
					if (lockBehaviour.NeedItemIsGroup)
					{
						costItems = InventoryService.ProvideInventoryGroupItem(lockBehaviour.UnlockNeedItemIdOrGroupId, lockBehaviour.UnlockCostItemCount);
					}
					else
					{
						InventoryService.TryProvideInventoryItem(lockBehaviour.UnlockNeedItemIdOrGroupId, lockBehaviour.UnlockCostItemCount, out var item);
						costItems = new[] { item };
					}
					UIService.ShowConsumeItems(costItems, lockBehaviour.GameObject.transform.position);
				}
				if (lockBehaviour.WillCostItemEndurance)
				{
					if (lockBehaviour.NeedItemIsGroup)
					{
						if (mainPlayer.FindToolWithGroupId(lockBehaviour.UnlockNeedItemIdOrGroupId, lockBehaviour.UnlockCostItemEndurance, out toolItemRef))
						{
							toolItemRef.Lock();
						}
					}
					else
					{
						if (mainPlayer.FindToolWithItemId(lockBehaviour.UnlockNeedItemIdOrGroupId, lockBehaviour.UnlockCostItemEndurance, out toolItemRef))
						{
							toolItemRef.Lock();
						}
					}
				}
			}
			// From here on, every path ends in EndUnlock(true) on success or EndUnlock(false) in
			// the Break block.
			lockBehaviour.StartUnlock();
			//获取站位
			Vector3 mainPlayerStandPos = lockBehaviour.GetMainPlayerActionPosition();
			var mainPlayerFaceToPos = lockBehaviour.GetMainPlayerActionFaceToPosition();
			await mainPlayer.MoveTo(mainPlayerStandPos, cancellationToken: token);
			if (!token.IsCancellationRequested)
			{
				await mainPlayer.RotateToAsync(mainPlayerFaceToPos, token);
				if (!token.IsCancellationRequested)
				{
					// The main player joins with false. The loop then yields until both MainWorker
					// and HelpWorker are set, and a cancellation during the wait jumps to the
					// refund block.
					lockBehaviour.PlayerJoin(mainPlayer as IWorker, false);
					while (lockBehaviour.MainWorker == null || lockBehaviour.HelpWorker == null)
					{
						if (token.IsCancellationRequested)
						{
							goto Break;
						}

						await Task.Yield();
					}

					Progress = 0;
					// None and Crowbar share the crowbar director. Any other value leaves the
					// director as it was last set.
					switch (lockBehaviour.AnimationType)
					{
						case Actor.UnlockAnimationType.None:
						case Actor.UnlockAnimationType.Crowbar:
							animationPlayer.SetDirector(crowbarDirector);
							break;
						case Actor.UnlockAnimationType.Bridge:
							animationPlayer.SetDirector(bridgeDirector);
							break;
					}
					animationPlayer.Play(token, mainPlayer);
					animationPlayer.SetSpeed(mainPlayer.GetActionSpeedRate());
					// Progress follows the timeline each frame. The token is checked only after
					// playback ends, so a cancelled playback falls through to the refund block.
					while (animationPlayer.Playing)
					{
						Progress = animationPlayer.GetProgress();
						await Task.Yield();
					}
					if (!token.IsCancellationRequested)
					{
						// On success, free-hand mode deducts Hp through a negative add. Otherwise
						// the locked tool loses the endurance and is released. Counted items taken
						// at the start are kept.
						if (freeHand)
						{
							var reduceValue = -freeHandCostHp;
							mainPlayer.AddAttributeValue("Hp", reduceValue);
							AnlingService.ShowReduceHpInform(symptomId, level, freeHandCostHp);
						}
						else if (lockBehaviour.WillCostItemEndurance)
						{
							CostToolEndurance(toolItemRef, lockBehaviour.UnlockCostItemEndurance);
							toolItemRef.Unlock();
						}
						Progress = -1;
						lockBehaviour.EndUnlock(true);
						EventService.TriggerInteract(InteractService.GetOpenLockInteractId(lockBehaviour), "Both");
						return;
					}
				}
			}

		// Refund path for cancellation at any await: returns each reserved item to the main
		// player, releases the tool, resets Progress, stops the animation, and ends the unlock as
		// failed.
		Break:
			if (!freeHand)
			{
				if (lockBehaviour.WillCostItemCount)
				{
					foreach (var itemInfo in costItems)
					{
						ItemService.ReturnItem(itemInfo, mainPlayer);
					}
				}

				if (lockBehaviour.WillCostItemEndurance)
				{
					toolItemRef.Unlock();
				}
			}
			Progress = -1;
			animationPlayer.Stop();
			lockBehaviour.EndUnlock(false);
		}

		/// <summary>
		/// Subtracts the endurance and raises Refresh_Status. It returns true in every case, and
		/// the caller ignores the result.
		/// </summary>
		private bool CostToolEndurance(ItemReference itemRef, float enduranceReduce)
		{
			itemRef.ChangeEndurance(-enduranceReduce);
			SEventManager.Instance.TriggerEvent("Refresh_Status");
			return true;
		}
	}
}
