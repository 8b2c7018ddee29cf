/*
 * Runs the repair or upgrade of a craft platform as a timed work command. OnInteract only opens
 * the item-requirement dialog for the platform. Upgrade pushes a RepairCommand whose lazy task,
 * UpgradeAsync, takes the materials, joins the worker, loops an animation and advances Progress by
 * game time until it reaches 1. On success the task applies the main or sub upgrade and raises
 * events; after a cancellation or a material shortage it returns the items. Progress is copied to
 * the worker and to the platform's progress reader at every step, and -1 means idle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using Undying.Actor;
using Undying.Constants;
using Undying.Dialogue;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using Undying.GameCharacter;

namespace Undying.Interaction
{
	public class UpgradeCraftPlatformInteract : InteractOptionProvider, IProgressSource
	{
		/// <summary>
		/// _tipGenerator is created in Start, so Description is only usable after Start.
		/// </summary>
		public override string Description => _tipGenerator.Result;

		public float Progress { get; private set; }

		[SerializeField] private AnimationPlayer upgradeAnimationPlayer;
		[SerializeField] private StringConstant upgradeEvent;

		private ICraftPlatform _platformCache;
		private InteractTipGenerator _tipGenerator;
		private bool _partnerJoined;

		private void Start()
		{
			Progress = -1;
			_tipGenerator = new InteractTipGenerator();
		}

		/// <summary>
		/// A platform at level 0 uses its fix interact id, and any other level uses its upgrade id.
		/// </summary>
		public override string GetButtonString(IInteractTarget interactTarget)
		{
			if (interactTarget is ICraftPlatform platform)
			{
				if (platform.Level == 0) return platform.FixInteractId;
				return platform.UpgradeInteractId;
			}
			return "FirstAction";
		}

		public override bool CheckInteract(IInteractTarget interactTarget)
		{
			return false;
		}

		/// <summary>
		/// Yields one frame before opening the dialog. The dialog receives an array holding the
		/// requirement type and the platform.
		/// </summary>
		public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
		{
			if (interactTarget is ICraftPlatform platform)
			{
				await Task.Yield();
				var goInfo = new object[]
				{
					ItemRequirementType.Upgrade_CraftPlat,
					platform
				};
				GameUI.Instance.Dialog.Show("Dialog_ItemRequirement").SendData(goInfo);
			}
		}

		/// <summary>
		/// Each call creates its own CancellationTokenSource, which is handed to the command.
		/// AssistAnchor passes the Cody anchor's position and forward direction. The method returns
		/// Starting whether or not the command was accepted.
		/// </summary>
		public CraftResult Upgrade(IMainPlayer mainPlayer, GameObject craftPlatformObj, bool mainUpgrade)
		{
			var craftPlatform = craftPlatformObj.GetComponent<ICraftPlatform>();
			var tokenSource = new CancellationTokenSource();
			var repairCommand = new RepairCommand(mainPlayer, craftPlatformObj)
			{
				CommandType = "InteractData_Repair_Plat_Disassemble",
				LazyTask = UniTask.Lazy(() => UpgradeAsync(
						   tokenSource.Token, mainPlayer, craftPlatform, mainUpgrade)),
				CancelTokenSource = tokenSource,
				AssistAnchor = (craftPlatform.CodyAnchor.position,
				  craftPlatform.CodyAnchor.forward)
			};
			if (mainPlayer.CheckCanPushCommand(repairCommand))
			{
				mainPlayer.PushCommand(repairCommand);
			}
			return CraftResult.Starting;
		}

		private async UniTask UpgradeAsync(CancellationToken token, IMainPlayer mainPlayer, ICraftPlatform craftPlatform, bool mainUpgrade)
		{
			_platformCache = craftPlatform;
			// If the materials fail, the else branch returns whatever was already taken.
			if (ProvideMaterials(craftPlatform, mainUpgrade, out ItemInfo[] providedItems))
			{
				// Selects "Both" as the actor tag of the interact event when true; otherwise the
				// main player's member type is used.
				_partnerJoined = false;
				craftPlatform.MainWorkerJoin(mainPlayer as IWorker, 1);
				float upgradeProgressTimeMinutes = GameConstants.DefaultUpgradePlatformTimeCostMinutes;
				var actionSpeedRate = mainPlayer.GetActionSpeedRate();
				if (mainPlayer is ICody)
				{
					actionSpeedRate *= CodyService.BuildSpeedScale;
				}
				// For example, with a 30-minute default and a speed rate of 1.5 the time becomes
				// 20 minutes, and progressPerSecond is 1/1200.
				upgradeProgressTimeMinutes /= actionSpeedRate;
				var progressPerSecond = 1 / (upgradeProgressTimeMinutes * 60); //进度条动画播放一秒时升级的进度
				upgradeAnimationPlayer.SetAnchor(craftPlatform.AnlingAnchor);
				upgradeAnimationPlayer.GetComponent<TimelineLooper>().StartLoop();
				// Plays with the default token, so cancellation does not stop the animation;
				// StopLoop after the loop ends it.
				upgradeAnimationPlayer.Play(cancellationToken: default, targetPlayer: mainPlayer);

				var game = TimeService.GetGameTotalSeconds();

				var craftPlatformReader = craftPlatform.GameObject.GetComponent<IProgressReader>();
				Progress = 0;
				var progressWorker = mainPlayer as IWorker;
				progressWorker.WorkProgress = Progress;
				craftPlatformReader._Progress = Progress;
				// Cancellation is checked at the top of each pass. Each pass adds
				// progressPerSecond times the value returned by GameTimeTicks; at 1/1200 per
				// second, a return of 60 adds 0.05.
				while (Progress < 1)
				{
					if (token.IsCancellationRequested)
					{
						break;
					}

					//升级UI进度补充更新
					uint currentGameTotalSeconds = await GameTask.GameTimeTicks();
					var value = progressPerSecond * currentGameTotalSeconds;
					Progress += value;
					progressWorker.WorkProgress = Progress;
					craftPlatformReader._Progress = Progress;
				}
				// Reset to -1 on both the finished and the cancelled path, before the worker
				// exits.
				Progress = -1;
				progressWorker.WorkProgress = Progress;
				craftPlatformReader._Progress = Progress;
				upgradeAnimationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();
				craftPlatformReader = null;
				progressWorker = null;
				craftPlatform.MainWorkerExit();

				// A cancelled upgrade returns every provided item and leaves the platform level
				// unchanged.
				if (token.IsCancellationRequested)
				{
					foreach (var itemInfo in providedItems)
					{
						ItemService.ReturnItem(itemInfo, mainPlayer);
					}
				}
				else
				{
					if (!mainUpgrade)
					{
						craftPlatform.GetSubUpgradeInfoText();
					}
					else
					{
						craftPlatform.GetUpgradeInfoText();
					}
					// The interact id is chosen from Level before Upgrade or SubUpgrade runs, so a
					// platform being fixed at level 0 reports its fix id.
					EventService.TriggerInteract(_platformCache.Level == 0
						? _platformCache.FixInteractId : _platformCache.UpgradeInteractId,
						_partnerJoined ? "Both" : mainPlayer.GetMemberType().ToString());
					if (mainUpgrade)
					{
						craftPlatform.Upgrade();
					}
					else
					{
						craftPlatform.SubUpgrade();
					}
					EventService.Trigger(upgradeEvent.Value, mainPlayer.GetMemberType().ToString(), string.Empty);
				}
			}
			else if (providedItems != null)
			{
				foreach (var itemInfo in providedItems)
				{
					ItemService.ReturnItem(itemInfo, mainPlayer);
				}
			}
		}

		/// <summary>
		/// Takes each material with a count above zero from the current level's storage. If one
		/// item fails, the method returns false, and items already taken in this call are still
		/// reported through providedItems so the caller can give them back.
		/// </summary>
		private bool ProvideMaterials(
			ICraftPlatform craftPlatform, bool mainUpgrade, out ItemInfo[] providedItems)
		{
			providedItems = null;
			var consumeItems = mainUpgrade ? craftPlatform.GetUpgradeConsumeMats()
				: craftPlatform.GetSubUpgradeConsumeMats();
			var result = new List<ItemInfo>();
			foreach (var pair in consumeItems)
			{
				if (pair.consumeCount > 0)
				{
					// Materials for the AnLing_House_L2 level are drawn from the AnLing_House_L1
					// storage.
					var storageLevel = LevelService.GetCurrentLevelId();
					if (storageLevel == "AnLing_House_L2")
					{
						storageLevel = "AnLing_House_L1";
					}
					if (!InventoryService.TryProvideInventoryItem(pair.itemId, pair.consumeCount, new string[] { storageLevel }, out var item))
					{
						Debug.LogError("升级消耗物品" + pair.itemId + "失败");
						providedItems = result.ToArray();
						return false;
					}
					result.Add(item);
				}
			}
			providedItems = result.ToArray();
			// The consumed items are shown at this component's position, and only when every
			// material was taken.
			UIService.ShowConsumeItems(result.ToArray(), transform.position);
			return true;
		}
	}
}
