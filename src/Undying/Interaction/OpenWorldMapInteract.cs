/*
 * Opens the world map from any target that casts to IWorldMap, unless the Anling is mad. On
 * interaction, a dying partner produces a HUD tip instead. Maps that check leave conditions show a
 * left-behind bubble when the partner cannot be left: the Cody partner has left while found, is in
 * a hide point, or is too far away. Otherwise the handler yields once and opens the map outside
 * view mode. The button string depends on the map last cached by CheckInteract.
 */
using System.Threading;
using System.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Actor;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Undying.Service;

namespace Undying.Interaction
{
	public class OpenWorldMapInteract : InteractOptionProvider
	{
		protected override string ButtonString
		{
			get
			{
				// Doors use the main player's mapped button; every other map uses the fixed
				// "FirstAction" name.
				if(_worldMapCache is DoorBehaviour)
				{
					return InteractService.GetMainPlayerInteractButton("InteractData_Common_Map");
				}
				return "FirstAction";
			}
		}
		
		public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Map"));

		[SerializeField]
		private float partnerDistance = 5;
		[SerializeField]
		private BoolVariable foundCody;
		[SerializeField]
		private FloatVariable anlingCodyDistance;
		
		private IWorldMap _worldMapCache;

		public override bool CheckInteract(IInteractTarget interactTarget)
		{
			if(interactTarget.TryCast(out IWorldMap worldMap))
			{
				var anling = CharacterService.GetAnling() as IAnling;
				// When GetAnling does not return an IAnling, the cast gives null and the map stays
				// available.
				if(anling != null && anling.IsMad)
				{
					return false;
				}

				_worldMapCache = worldMap;
				return true;
			}
			return false;
		}

		public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
		{

			if(interactTarget.TryCast(out IWorldMap worldMap))
			{
				var mainPlayer = CharacterService.GetMainPlayer();
				var partnerPlayer = CharacterService.GetPartnerPlayer();
				// An Anling main player checks Cody for dying, and any other main player checks
				// Anling; the leave checks below use partnerPlayer instead.
				var partner = mainPlayer.GetMemberType() == MemberType.Anling ? (PlayerCharacter)GameWorldBase.Instance.cody : GameWorldBase.Instance.anling;
				if(partner.isDying)
				{
					string message = LanguageService.GetTranslation("UI/Map/Partner/Dying");
					UIService.ShowHudTip(string.Format(message, LanguageService.GetTranslation(partner.MemberType.ToString())));
				}
				else
				{
					if(worldMap.NeedCheckLeaveCondition)
					{
						if(mainPlayer is IAnling)
						{
							// These two checks apply only when the main player is the Anling.
							if(CodyService.HasLeave && foundCody.Value)
							{
								ShowCantLeavePartnerDialogue();
								return;
							}
							if(partnerPlayer is ICody partnerCody && partnerCody.CheckInHidePoint())
							{
								ShowCantLeavePartnerDialogue();
								return;
							}
						}
						//陪伴隊友距離過遠後不可移動
						if(partnerPlayer != null && anlingCodyDistance.Value > partnerDistance)
						{
							// With partnerDistance 5 and a distance of 7, leaving is blocked
							// unless the partner is a Cody that has already left.
							if (!(partnerPlayer is ICody && CodyService.HasLeave))
							{
								ShowCantLeavePartnerDialogue();
								return;
							}
						}
					}

					await Task.Yield();

					// Cleared before OpenWorldMap so the map does not open in view-only mode.
					Dialog_Map2.isViewMode = false;
					
					UIService.OpenWorldMap(worldMap);
				}
			}
		}

		private void ShowCantLeavePartnerDialogue()
		{
			DialogueService.ShowLeftMemberBehindBubble(CharacterService.GetMainPlayer().GetMemberType());
		}
	}
}
