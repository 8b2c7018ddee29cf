/*
 * Lets Cody, when playing as main player and inside a hide point, leave it. CheckInteract uses a
 * template command of the same type to ask whether such a command could be pushed, and refuses
 * while the exit animation is playing. OnInteract pushes an interruptable command whose deferred
 * task runs OutAsync. That task turns Cody, plays the exit animation with the navmesh agent off,
 * then restores the agent and clears the hide state.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.Actor;
using Undying.Service;
using Undying.GameCharacter.Player;
using UnityEngine;

namespace Undying.Interaction
{
	public class OutInteract : InteractOptionProvider
	{
		private const string commandType = "OutCommand";

		protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Commont_Hide_Out");
		
		[SerializeField]
		private AnimationPlayer animationPlayer;
		
		private InteractTipGenerator _tipGenerator;
		private CharacterCommandBase _checkCommand;

		public override string Description => _tipGenerator.Result;

		private void Start()
		{
			_tipGenerator = new InteractTipGenerator();
			// Template with no owner or target, used only to ask CheckCanPushCommand about this
			// command type; it is built in Start, so CheckInteract needs Start to have run.
			_checkCommand = new InterruptableGeneralCommand(null, null) { CommandType = commandType };
		}
		public override bool CheckInteract(IInteractTarget interactTarget)
		{
			if(interactTarget is IHidePoint)
			{
				var cody = CharacterService.GetMainPlayer() as ICody;
				if(cody == null) return false;
				
				if(!cody.CheckInHidePoint()) return false;

				if(!CharacterService.GetMainPlayer().CheckCanPushCommand(_checkCommand))
				{
					return false;
				}
				
				// Refused while the exit animation plays, so the option is not offered twice.
				if(animationPlayer.Playing) return false;
				_tipGenerator.MemberType = MemberType.Cody;
				_tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Commont_Hide_Out");
				return true;
			}
			return false;
		}

		public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
		{
			if(interactTarget is IHidePoint hidePoint)
			{
				var mainPlayer = CharacterService.GetMainPlayer();
				var cody = mainPlayer as ICody;
				if(cody != null)
				{
					var generalCommand = new InterruptableGeneralCommand(mainPlayer, ((hidePoint as MonoBehaviour).gameObject))
					{
						CommandType = commandType, LazyTask = UniTask.Lazy(() => OutAsync(mainPlayer, cody, hidePoint))
					};
					if(mainPlayer.CheckCanPushCommand(generalCommand))
					{
						mainPlayer.PushCommand(generalCommand);
					}
				}
			}
		}

		async UniTask OutAsync(IMainPlayer mainPlayer, ICody cody, IHidePoint hidePoint)
		{
			mainPlayer.CancelCurrentCommand();
			// Faces a point one unit behind the hide point's enter anchor, along the opposite of
			// its forward direction.
			mainPlayer.RotateTo(hidePoint.EnterAnchor.position - hidePoint.EnterAnchor.forward);
			cody.NavmeshAgentEnable = false;
			// The default token means the exit animation cannot be cancelled; the agent stays off
			// until it ends, and the hide state is cleared only afterwards.
			await animationPlayer.Play(default(CancellationToken), mainPlayer);
			cody.NavmeshAgentEnable = true;
			cody.SetInHidePoint(false);
		}
	}
}
