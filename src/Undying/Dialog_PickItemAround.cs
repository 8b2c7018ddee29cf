/*
 * Lists items lying around the player so they can be picked up. OnReceiveData stores the
 * PickItemAround source, rebuilds the scroll list and selects the first cell; OnSelectionChanged
 * then shows the selected item's description and the bag's used and unlocked slot counts. Submit
 * tries to pick the selected item into the main player, shows a bag-full tip if that fails,
 * refreshes both the source and the list, and hides the dialog once nothing remains. While the
 * dialog is enabled, submit, cancel and left/right navigation come from the buttons and from
 * UISystem events.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SF;
using Undying.Actor;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
	public class Dialog_PickItemAround : MonoBehaviour
	{
		[SerializeField]
		private ItemScrollView scrollView;

		[SerializeField]
		private Text description;

		[SerializeField]
		private Text mainPlayerBagText;

		[SerializeField]
		private Text totalBagtext;

		[SerializeField]
		private ButtonController btn_pick;

		[SerializeField]
		private ButtonController btn_cancel;

		private PickItemAround _pickItemAround;

		private void Awake()
		{
			base.GetComponent<BaseUI>().AddReciveDataHandler(new BaseUI.OnReciveData(this.OnReceiveData));
			this.scrollView.OnSelectionChanged(new System.Action<int>(this.OnSelectionChanged));
			this.btn_pick.AddListener(new UnityEngine.Events.UnityAction(this.OnSubmit));
			this.btn_cancel.AddListener(new UnityEngine.Events.UnityAction(this.OnCancel));
		}

		private void OnEnable()
		{
			UISystem.SubmitEvent += this.OnSubmit;
			UISystem.CancelEvent += this.OnCancel;
			UISystem.NavigateBtnEvent += this.OnNavigate;
		}

		private void OnDisable()
		{
			UISystem.SubmitEvent -= this.OnSubmit;
			UISystem.CancelEvent -= this.OnCancel;
			UISystem.NavigateBtnEvent -= this.OnNavigate;
		}

		private void OnReceiveData(object[] args)
		{
			this._pickItemAround = (args[0] as PickItemAround);
			this.Refresh();
			this.scrollView.SelectCell(0);
		}

		private void Refresh()
		{
			Debug.Log("Refresh");
			// Each entry's name comes from the "Item/" + id translation and its count is shown as
			// text. The list keeps GetItems order, so a scroll index can be passed straight to
			// GetItem.
			IItemInstance[] items = this._pickItemAround.GetItems();
			List<ScrollItemData> list = new List<ScrollItemData>();
			for (int i = 0; i < items.Length; i++)
			{
				string itemId = items[i].ItemId;
				ScrollItemData item = new ScrollItemData
				{
					name = Language.GetTheTranslation("Item/" + itemId),
					icon = ItemService.GetItemIcon(itemId),
					count = items[i].Count.ToString()
				};
				list.Add(item);
			}
			this.scrollView.UpdateData(list);
			int currentSelectionIndex = this.scrollView.GetCurrentSelectionIndex();
			// Keeps the selection valid after the list shrinks. With three items and cell 2
			// selected, picking one leaves two items, so the selection moves to index 1. An empty
			// list gives -1, which OnSelectionChanged rejects.
			if (currentSelectionIndex >= list.Count)
			{
				currentSelectionIndex = list.Count - 1;
				this.scrollView.SelectCell(currentSelectionIndex);
			}
			// Called explicitly so the description and bag counts update even when the selected
			// index did not change.
			this.OnSelectionChanged(this.scrollView.GetCurrentSelectionIndex());
		}

		private void OnSelectionChanged(int index)
		{
			if (this._pickItemAround == null)
			{
				return;
			}
			if (index < 0 || index >= this._pickItemAround.ItemInstanceCount)
			{
				return;
			}
			this.description.text = Language.GetTheTranslation("Item/" + this._pickItemAround.GetItem(index).ItemId + "_des");
			// Both totals start at zero and only add the common bag counts, so the two texts show
			// the same values.
			int totalUsableSlots = 0;
			int totalUsedSlots = 0;
			CommonInventory commonInventory = InventoryService.CommonInventory;
			int bagNonEmptySlotCount = commonInventory.GetBagNonEmptySlotCount();
			int bagNonLockedSlotCount = commonInventory.GetBagNonLockedSlotCount();
			totalUsableSlots += bagNonLockedSlotCount;
			totalUsedSlots += bagNonEmptySlotCount;
			// For example, 7 used slots of 10 unlocked shows "7/10", while 10 of 10 shows the
			// translated bag-full tip wrapped in colour markup.
			if (bagNonLockedSlotCount > bagNonEmptySlotCount)
			{
				this.mainPlayerBagText.text = string.Format("{0}/{1}", bagNonEmptySlotCount, bagNonLockedSlotCount);
			}
			else
			{
				this.mainPlayerBagText.text = "<color=#FF4343>" + LanguageService.GetTranslation("BagFull_ShortTip") + "</color>";
			}
			if (totalUsableSlots > totalUsedSlots)
			{
				this.totalBagtext.text = string.Format("{0}/{1}", totalUsedSlots, totalUsableSlots);
				return;
			}
			this.totalBagtext.text = "<color=#FF4343>" + LanguageService.GetTranslation("BagFull_ShortTip") + "</color>";
		}

		private void OnSubmit()
		{
			int currentSelectionIndex = this.scrollView.GetCurrentSelectionIndex();
			// OnPick receives the main player cast to IWorker. A false result means the item was
			// not taken.
			if (!((IPickable)this._pickItemAround.GetItem(currentSelectionIndex)).OnPick(CharacterService.GetMainPlayer() as IWorker))
			{
				UIService.ShowHudTip(LanguageService.GetTranslation("BagFull"));
			}
			this._pickItemAround.Refresh();
			this.Refresh();
			// The dialog closes only when the count reaches zero, so the player can pick the
			// remaining items one at a time.
			if (this._pickItemAround.ItemInstanceCount == 0)
			{
				GameUI.Instance.Dialog.Hide("Dialog_PickItemAround");
			}
		}

		public void OnCancel()
		{
			GameUI.Instance.Dialog.Hide("Dialog_PickItemAround");
		}

		private void OnNavigate(Vector2 value)
		{
			if (value.x < 0f)
			{
				if (this.scrollView.GetCurrentSelectionIndex() > 0)
				{
					this.scrollView.SelectPrevCell();
					return;
				}
			}
			else if (value.x > 0f && this.scrollView.GetCurrentSelectionIndex() < this._pickItemAround.ItemInstanceCount)
			{
				this.scrollView.SelectNextCell();
			}
		}
	}
}
