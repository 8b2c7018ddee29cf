using SF;
using Undying.GameCharacter;

namespace Undying
{
	using Undying.UI;
	using UnityEngine;
	using UnityEngine.UI;
	using Undying.Service;
	
	/// <summary>
	/// Dialog to downgrade a weapon, listing the materials and letting the player choose which
	/// character pays.
	/// </summary>
	public class Dialog_DowngradePanel : MonoBehaviour
	{
		[SerializeField] private PlatformUpgradeMatCell[] cells;
		[SerializeField] private Text titleText;
		[SerializeField] private ButtonController submitBtn1;
		[SerializeField] private ButtonController submitBtn2;
		
		private ActionVoidContainer _anlingActionContainer;
		private ActionVoidContainer _codyActionContainer;
		
		private IMainPlayer mainPlayer;
		private IPartner partner;
		
		private void Awake() {
			GetComponent<BaseUI> ().AddReciveDataHandler (OnReceiveData);
		}
		
		private void OnEnable() {
			UISystem.SubmitEvent    += OnSubmit;
			UISystem.CancelEvent    += OnCancel;
		}

		/// <summary>
		/// Submit2 is only subscribed in OnReceiveData when a partner exists, but it is removed
		/// here on every disable; removing a handler that was never added does nothing.
		/// </summary>
		private void OnDisable() {
			UISystem.SubmitEvent    -= OnSubmit;
			UISystem.Submit2Event   -= OnSubmit2;
			UISystem.CancelEvent    -= OnCancel;
		}

		/// <summary>
		/// Expects args as materials, the first character's action container, the second's, then
		/// the weapon name; when materials are null the cells, buttons and title stay as they were.
		/// </summary>
		private void OnReceiveData(object[] args) {
			var mats = args[0] as ItemMaterial[];
			_anlingActionContainer = args[1] as ActionVoidContainer;
			_codyActionContainer   = args[2] as ActionVoidContainer;
			var weaponName = args[3] as string;
			
			if (mats == null) {
				return;
			}

			// Each material fills the cell at the same index and the leftover cells are hidden;
			// materials beyond the number of cells are not shown.
			for (int i = 0; i < cells.Length; i++) {
				if (i < mats.Length) {
					cells[i].gameObject.SetActive(true);
					var itemId = mats[i].itemId;
					var count = mats[i].count;
					var ownCount = InventoryService.GetInventoryItemCount(itemId, null);
					ConsumeItemData consumeItemData = new ConsumeItemData(itemId, ownCount, count);
					
					cells[i].SetupData(consumeItemData);
					cells[i].SimpleShowMode();
				
				}else{
					cells[i].gameObject.SetActive(false);
				}
			}
			
			
			mainPlayer = CharacterService.GetMainPlayer();
			partner = CharacterService.GetPartnerPlayer();
			
			// With the first main character, button 1 pays as that character and button 2 appears
			// only when a partner exists; with the other main character, button 1 is labelled for
			// that character.
			if (mainPlayer is IMainPlayerAnling) {
				submitBtn1.text = Language.GetTheTranslation("Anling");

				if (partner != null) {
					submitBtn2.gameObject.SetActive(true);
					submitBtn2.text  = Language.GetTheTranslation("Cody");
					UISystem.Submit2Event   += OnSubmit2;
				} else {
					submitBtn2.gameObject.SetActive(false);
				}
			} else if(mainPlayer is IMainPlayerCody) {
				submitBtn1.text = Language.GetTheTranslation("Cody");
				submitBtn2.gameObject.SetActive(false);
			}

			titleText.text = string.Format(LanguageService.GetTranslation("UI/Downgrade/Title"), weaponName);
		}

		/// <summary>
		/// Submit always runs the first container's action, whichever character is labelled on
		/// button 1.
		/// </summary>
		public void OnSubmit() {
			_anlingActionContainer.action.Invoke();
			Close();
		}
		
		public void OnSubmit2() {
			_codyActionContainer.action.Invoke();
			Close();
		}
		
		public void OnCancel(){
			Close();
		}
		
		private void Close(){
			GameUI.Instance.Dialog.Hide(nameof(Dialog_DowngradePanel));
		}
		
	}
}
