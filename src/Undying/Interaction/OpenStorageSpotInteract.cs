/*
 * Opens a storage spot and then shows its contents dialog. CheckInteract accepts only non-empty
 * storage spots, and refuses if the main player is Cody while Cody may not open them. It also
 * caches the spot and fills in the tip generator. OnInteract shows the dialog at once when no
 * opening is needed; otherwise it pushes a command whose deferred task runs OpenStorageSpotAsync.
 * That task plays a stand or crouch timeline and feeds a progress value from the timeline into the
 * worker and the spot each frame. When progress reaches 1 it opens the spot, fires the events and
 * waits for the dialog to close.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using Undying.GameCharacter.Player;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Undying.Interaction
{
	public class OpenStorageSpotInteract : InteractOptionProvider, IProgressSource
	{
		[SerializeField]
		private TimelineAnimationPlayerV2 animationPlayer;

		[SerializeField]
		private PlayableDirector standDirector;
		[SerializeField]
		private PlayableDirector crouchDirector;
		[FormerlySerializedAs("shortDirector")]
		[SerializeField]
		private PlayableDirector standShortDirector;
		[SerializeField]
		private PlayableDirector crouchShortDirector;

		[SerializeField]
		private VoidEvent takeItemFromStorageSpot;
		[SerializeField]
		private StringReference openStorageSpotEvent;

		private InteractTipGenerator _tipGenerator;
		private IWorker mainPlayerCache;
		private StorageSpotBehaviour _storageSpotCache;

		/// <summary>
		/// True only while the cached spot still needs opening, so it depends on CheckInteract or
		/// OpenStorageSpotAsync having set _storageSpotCache first.
		/// </summary>
		public override bool IsHold
		{
			get
			{
				return _storageSpotCache.NeedOpen && !_storageSpotCache.Opened;
			}
		}
		public override string Description => _tipGenerator.Result;

		public float Progress
		{
			get { return progress; }
			// Each write is copied into the cached worker's WorkProgress and the spot's _Progress
			// whenever those caches are set, so both see the same number.
			private set
			{
				progress = value;
				if(mainPlayerCache != null)
				{
					mainPlayerCache.WorkProgress = value;
				}
				if(_storageSpotCache != null)
				{
					_storageSpotCache._Progress = Progress;
				}
			}
		}
		/// <summary>
		/// -1 is the idle value, and the field returns to it after a successful open; Exit writes
		/// -2 instead.
		/// </summary>
		private float progress = -1;

		public override string GetButtonString(IInteractTarget interactTarget)
		{
			return InteractService.GetMainPlayerInteractButton("InteractData_Open_StoragePoint");
		}

		private void Start()
		{
			// Paired with the Unregister in OnDestroy so the event holds no callback to a
			// destroyed component.
			takeItemFromStorageSpot.Register(OnTakeItemFromStorageSpot);
			_tipGenerator = new InteractTipGenerator();
		}

		private void OnDestroy()
		{
			takeItemFromStorageSpot.Unregister(OnTakeItemFromStorageSpot);
		}

		public override bool CheckInteract(IInteractTarget interactTarget)
		{
			if(interactTarget is StorageSpotBehaviour storageSpotBehaviour)
			{
				// Empty spots offer no option at all.
				if(storageSpotBehaviour.IsEmpty) return false;
				var player = CharacterService.GetMainPlayer();
				if(player is ICody && !CodyService.CanOpenStorageSpot)
				{
					return false;
				}

				// The spot is cached before the next lines because IsHold, read a few lines below
				// for the tip, checks this cache.
				_storageSpotCache = storageSpotBehaviour;
				_tipGenerator.MemberType = player.GetMemberType();
				_tipGenerator.IsHold = IsHold;
				InteractData interactData = SingletonData.InteractDatabase.GetData("InteractData_Open_StoragePoint");
				// Falls back to the term "Open" when the database has no entry for this
				// interaction.
				_tipGenerator.Term = interactData != null ? interactData.Loclizationkey : "Open";
				return true;
			}
			return false;
		}

		public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource holdCancelTokenSource)
		{
			if(interactTarget is not StorageSpotBehaviour storageSpot)
			{
				return;
			}

			IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

			// Same test as IsHold, but made on the spot passed in rather than on the cached one.
			if(storageSpot.NeedOpen && !storageSpot.Opened)
			{
				if(mainPlayer is IMainPlayerAnling anling)
				{
					// An Anling carrying the CantGather buff gets a ban notice naming the buff
					// source and level, and nothing is pushed.
					var buff = anling.GetBuff("CantGather");
					if(buff != null)
					{
						var buffSourceLevel = AnlingService.GetBuffSourceLevel(buff);
						UIService.ShowBanBehaviorInform(buff.BuffSource, buffSourceLevel);
						return;
					}
				}
				
				// A dedicated token source is owned by the command; the opening loop cancels it
				// when the hold is released, so both stop paths end in one check.
				var commandTokenSource = new CancellationTokenSource();

				// UniTask.Lazy defers OpenStorageSpotAsync until the command actually runs; the
				// hold token is read from holdCancelTokenSource at that moment.
				LearnableGeneralCommand learnableCommand = new LearnableGeneralCommand(mainPlayer, storageSpot.Entity)
				{
					CommandType = "InteractData_Open_StoragePoint",
					LazyTask = UniTask.Lazy(() => OpenStorageSpotAsync(commandTokenSource, mainPlayer, storageSpot, holdCancelTokenSource.Token, commandTokenSource.Token)),
					CancelTokenSource = commandTokenSource
				};
				
				if(!mainPlayer.CheckCanPushCommand(learnableCommand))
				{
					return;
				}
				mainPlayer.PushCommand(learnableCommand);
			}
			else
			{
				// A spot that is already open, or needs no opening, goes straight to the storage
				// dialog.
				GameUI.Instance.Dialog.Show("Dialog_StorageSpot").SendData(storageSpot);
			}
		}

		async UniTask OpenStorageSpotAsync(CancellationTokenSource cancellationTokenSource, IMainPlayer mainPlayer, StorageSpotBehaviour storageSpot, CancellationToken holdCancelToken, CancellationToken commandCancelToken)
		{
			// If the main player is not an IWorker, the cast gives null and only the spot receives
			// progress.
			mainPlayerCache = mainPlayer as IWorker;
			_storageSpotCache = storageSpot;

			await mainPlayer.RotateToAsync(storageSpot.transform.position, commandCancelToken);

			bool isPlayOpeningAnimation = false;
			IOpeningPerformance storageSpotOpeningPerformance = null;
			// Checked again when the task runs; if the spot no longer needs opening, the animation
			// and progress loop are skipped and only the dialog opens.
			if(storageSpot.NeedOpen && !storageSpot.Opened)
			{
				if(_storageSpotCache is IOpeningPerformance performance)
				{
					storageSpotOpeningPerformance = performance;
					storageSpotOpeningPerformance.PlayOpeningAnimation();
				}
				// Always false here, so the full-length stand or crouch director is chosen.
				bool useShortAnim = false;
				SetAnimation(storageSpot, useShortAnim);

				animationPlayer.Play(holdCancelToken, mainPlayer);
				float actionSpeedRate = 1;
				// For example, an action speed rate of 1.2 with a Cody scale of 0.5 plays the
				// timeline at 0.6 speed.
				actionSpeedRate = mainPlayer.GetActionSpeedRate();
				if(mainPlayer is ICody)
				{
					actionSpeedRate *= CodyService.OpenStorageSpotUnlockSpeedScale;
				}
				animationPlayer.SetSpeed(actionSpeedRate);

				Progress = 0;
				while(Progress < 1)
				{
					// Releasing the hold cancels the command source; because commandCancelToken is
					// that source's token, the check below sees it in the same iteration.
					if(holdCancelToken.IsCancellationRequested)
					{
						cancellationTokenSource.Cancel();
					}
					if(commandCancelToken.IsCancellationRequested)
					{
						storageSpotOpeningPerformance?.StopPlayOpeningAnimation();
						Exit();
						return;
					}
					// Progress rises with timeline time and ends the loop once it reaches 1.
					Progress = GetAnimationProgress();
					await UniTask.Yield();
				}

				Progress = -1;
				storageSpot.Open();
				storageSpotOpeningPerformance?.StopPlayOpeningAnimation();
				
				EventService.Trigger(openStorageSpotEvent.Value);
				EventService.TriggerInteract("InteractData_Open_StoragePoint", mainPlayer.GetMemberType().ToString());

				isPlayOpeningAnimation = true;
			}

			// Both paths end by opening the dialog; the task then waits for it to close and for
			// the animation to finish.
			storageSpot.OpenDialog();

			while(GameUI.Instance.Dialog.IsShow("Dialog_StorageSpot"))
			{
				await Task.Yield();
			}
			
			await animationPlayer.UntilFinish();

			// Vomiting is triggered only if this run actually played the opening and the
			// VomitingWhenOpenTrash buff exists.
			if(mainPlayer is IMainPlayerAnling anling)
			{
				if(isPlayOpeningAnimation)
				{
					var buff = AnlingService.GetBuff("VomitingWhenOpenTrash");
					if(buff != null)
					{
						anling.Vomiting();
					}
				}
			}
		}

		private void SetAnimation(StorageSpotBehaviour storageSpot, bool useShortAnim)
		{
			// Any other animation type leaves the previously set director in place.
			switch(storageSpot.OpenAnimationType)
			{
				case OpenStorageSpotAnimationType.Stand:
					animationPlayer.SetDirector(useShortAnim ? standShortDirector : standDirector);
					break;
				case OpenStorageSpotAnimationType.Crouch:
					animationPlayer.SetDirector(useShortAnim ? crouchShortDirector : crouchDirector);
					break;
			}
		}

		void Exit()
		{
			// -2 marks an aborted open and is passed on through the setter to the worker and the
			// spot.
			Progress = -2;
			animationPlayer.Stop();
			if(GameUI.Instance.Dialog.IsShow("Dialog_StorageSpot"))
			{
				GameUI.Instance.Dialog.Hide("Dialog_StorageSpot");
			}
		}
		
		private async Task HoldCancel()
		{
			var player = mainPlayerCache as IMainPlayer;
			if(player == null) return;
			if(Progress == 0)
			{
				Exit();
				player.CancelCurrentCommand();
				return;
			}
			Progress = -3;
			animationPlayer.Director.time = animationPlayer.Director.duration - 0.5f;
			while(animationPlayer.GetProgress() is > 0 and < 0.98f)
			{
				await Task.Yield();
			}
			animationPlayer.Stop();
			player.CancelCurrentCommand();
		}

		private void OnTakeItemFromStorageSpot()
		{
		}

		private float GetAnimationProgress()
		{
			// The duration is scaled by 0.9, so progress reaches 1 at 90% of the timeline; with a
			// duration of 2 s, a time of 1.8 s gives 1.8 / 1.8 = 1.
			return (float)(animationPlayer.Director.time / (animationPlayer.Director.duration * 0.9f));
		}
	}
}
