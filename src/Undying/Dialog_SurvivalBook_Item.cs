/*
 * Shows the item catalogue as six pages, one per SurvivalBookItemType value, with discovery marks,
 * an info panel and craft tracking for the selected item. BaseUI delivers a close callback and an
 * optional item id, which opens that item's page and focuses its slot, or page 0 when the id has
 * no page. Each page change rebuilds the grid by filtering the item database on Booktag and
 * reusing pooled slots. Slot selection arrives through slotSelectEvent and runs SelectItemIcon,
 * which updates the info panel, clears the new-discovery mark, refreshes the track button and
 * scrolls the slot into view. Tab clicks, L1/R1 buttons and the global page events all switch
 * pages, and the track button toggles tracking through TrackProgressSystem.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using SF;
using Undying.Item;
using Undying.Reactive;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Undying.UI;
using Undying.Service;

namespace Undying
{
	public class Dialog_SurvivalBook_Item: MonoBehaviour, IInputDeviceChangeListener
	{
		[SerializeField] private GridLayoutGroup _content;
		[SerializeField] private ScrollRect rect_scroll;
		[SerializeField] private Scrollbar bar_scroll;
		[SerializeField] GameObjectPooler slotPooler;
		
		[SerializeField] private ButtonController btn_r1;
		[SerializeField] private ButtonController btn_l1;
		
		[SerializeField] UI_TagOption[] options;
		[SerializeField] UI_ItemInfoPanel _infoPanel;
		[SerializeField] private GameObjectEvent slotSelectEvent;
		
		[SerializeField] ButtonController btn_cancel;
		[SerializeField] ButtonController btn_track;
		[SerializeField] CraftDatabase craftDatabase;
		
		/// <summary>
		/// When set, undiscovered items are drawn as discovered in the grid; the discovery checks
		/// elsewhere still use the slot state.
		/// </summary>
		[SerializeField] bool _debug_ShowUnDiscovered;
		
		IDisposable slotSelectEventDisposable;
		
		Tween tempTween;
		UIItemSlot _currentSelectItem;
		/// <summary>
		/// The page index doubles as the SurvivalBookItemType value shown.
		/// </summary>
		int _currentPageIndex;
		System.Action actionClose;
		bool isTracking = false;

		/// <summary>
		/// Only grows: slot i is reused on every page, and slots past the page's item count are
		/// hidden.
		/// </summary>
		List<UIItemSlot> list_slots = new List<UIItemSlot>();
		
		/// <summary>
		/// Setting moves the selection highlight from the old slot to the new one; null clears it.
		/// </summary>
		UIItemSlot CurrentSelectItem
		{
			get => _currentSelectItem;
			set
			{
				if (_currentSelectItem != null)
				{
					_currentSelectItem.SetSelect(false);
				}
				
				_currentSelectItem = value;
				
				if (_currentSelectItem != null)
				{
					_currentSelectItem.SetSelect(true
					);
				}
			}
		}
		
		private void Awake()
		{
			BaseUI baseUI = GetComponent<BaseUI>();
			baseUI.AddReciveDataHandler(OnReciveData);

			// index is copied per iteration so each tab's click captures its own page; clicking
			// the current page's tab does nothing.
			for (int i = 0; i < options.Length; i++)
			{
				var option = options[i];
				var index = i;
				option.SetClickAction(() =>
				{
					if (_currentPageIndex != index)
					{
						ChangePageToIndex(index);
					}
				});
			}
			
			// Applies the current device once, then listens for changes; the listener is removed
			// only in OnDestroy, so labels update while the dialog is hidden.
			OnSwitchInputDevice(InputService.CurrentInputDevice);
			InputService.RegisterInputDeviceChangeListener(this);
			
			btn_l1.AddListener(OnPageLeft);
			btn_r1.AddListener(OnPageRight);
			btn_cancel.AddListener(OnCancel);
			btn_track.AddListener(OnTrackBtn);
		}
		
		private void OnDestroy()
		{
			InputService.UnregisterInputDeviceChangeListener(this);
		}
		
		private void OnEnable()
		{
			// The subscription is disposed in OnDisable, so slot selections are handled only while
			// the dialog is enabled.
			slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelectEvent);
			
			UISystem.CancelEvent += OnCancel;
			UISystem.PageLeft2Event += OnPageLeft;
			UISystem.PageRight2Event += OnPageRight;
			UISystem.TrackEvent += OnTrackBtn;
		}

		private void OnDisable()
		{
			slotSelectEventDisposable?.Dispose();
			
			UISystem.CancelEvent -= OnCancel;
			UISystem.PageLeft2Event -= OnPageLeft;
			UISystem.PageRight2Event -= OnPageRight;
			UISystem.TrackEvent -= OnTrackBtn;
		}
		
		private void OnReciveData(object[] args)
		{
			// args[0] is the close callback and args[2] the optional item id to focus.
			actionClose = args[0] as Action;
			var trackModelId = args[2] as string;
			
			void InitToTrack()
			{
				int index = TryGetItemPage(trackModelId);
				if (index >= 0)
				{
					ChangePageToIndex(index);
				
					// ChangePageToIndex already selected slot 0 and may have started a scroll
					// tween; it is stopped before focus moves to the requested item's slot.
					if (tempTween != null)
					{
						tempTween.Kill();
						tempTween = null;
					}

					for (int i = 0; i < list_slots.Count; i++)
					{
						if (list_slots[i].itemInfo.itemId == trackModelId)
						{
							EventSystem.current.SetSelectedGameObject(list_slots[i].gameObject);
							break;
						}
					}
				}
				else
				{
					ChangePageToIndex(0);
				
					if (tempTween != null)
					{
						tempTween.Kill();
						tempTween = null;
					}
				
					// With no page for the id, page 0 is shown, the bar snaps to 1 and the first
					// slot gets focus.
					bar_scroll.value = 1;
					EventSystem.current.SetSelectedGameObject(list_slots[0].gameObject);
				}
			}

			InitToTrack();
		}
		
		private void OnPageRight()
		{
			ChangePage(1);
		}

		private void OnPageLeft()
		{
			ChangePage(-1);
		}

		void OnCancel()
		{
			actionClose?.Invoke();
		}

		void OnTrackBtn()
		{
			// The button is non-interactable for undiscovered or uncraftable items, and this guard
			// also blocks the global TrackEvent for them.
			if (!btn_track.IsInteractable) return;
			UpdateTrackButton();

			if (!isTracking)
			{
				var itemInfo = _currentSelectItem.itemInfo;
				TrackProgressSystem.Instance.TrackCraftItem(itemInfo.itemId);
			}
			else
			{
				TrackProgressSystem.Instance.UnTrack(false);
			}
			
			UpdateTrackButton();
			Reselect();
		}

		void OnSlotSelectEvent(UnityEngine.GameObject slotObj)
		{
			if (slotObj.TryGetComponent(out UIItemSlot itemSlot))
			{
				SelectItemIcon(itemSlot);
			}
		}
		
		void ChangePage(int delta)
		{
			// Pages wrap within 0 to 5: +1 from page 5 gives 0, and -1 from page 0 gives 5.
			var targetIndex = _currentPageIndex + delta;
			RealNextIndex();
			void RealNextIndex()
			{
				if (targetIndex > 5)
				{
					targetIndex = 0;
				}
				else if (targetIndex < 0)
				{
					targetIndex = 5;
				}
			}

			if (_currentPageIndex != targetIndex)
			{
				ChangePageToIndex(targetIndex);
			}
		}
			
		void ChangePageToIndex(int targetIndex)
		{
			_currentPageIndex = targetIndex;
			// The cast relies on page indices matching the enum values.
			ShowTargetTypeItem((SurvivalBookItemType)_currentPageIndex);
			for (int i=0; i<options.Length; i++)
			{
				options[i].SetSelect(i == targetIndex);
			}
		}
			
		void ShowTargetTypeItem(SurvivalBookItemType type)
		{
			var itemDatas = SingletonData.ItemDatabase.GetAllItems();
			int count = 0;

			void SetIcon(ItemData itemData)
			{
				var slot = GetItemSlot(count);
				// Items whose Booktag contains the page type's name become slots 0, 1, 2, … in
				// database order.
				slot.RefreshWithItemInfo(ItemService.CreateItemInfo(itemData.GetItemId(), 1, 100), false);
				var discoverStatus = InventoryService.GetItemDiscoverStatus(itemData.GetItemId());
				slot.SetDiscovered(_debug_ShowUnDiscovered || discoverStatus.Item1);
				count++;
				// Undiscovered items are always set checked; discovered ones take the checked flag
				// from Item2.
				if (discoverStatus.Item1)
				{
					slot.SetChecked(discoverStatus.Item2);
				}
				else
				{
					slot.SetChecked(true);
				}
			}

			foreach (var itemData in itemDatas)
			{
				if (!string.IsNullOrEmpty(itemData.Booktag))
				{
					// A substring match, so one Booktag naming several types puts the item on each
					// matching page.
					if (itemData.Booktag.Contains(type.ToString()))
					{
						SetIcon(itemData);
					}	
				}

			}

			// Leftover slots from a fuller page are hidden: 12 slots in use before and 8 items now
			// hides slots 8 to 11.
			for (int i = count; i < list_slots.Count; i++)
			{
				var slot = list_slots[i];
				slot.gameObject.SetActive(false);
			}
			
			SelectItemIcon(list_slots[0]);
			EventSystem.current.SetSelectedGameObject(list_slots[0].gameObject);
		}

		private void SelectItemIcon(UIItemSlot itemSlot)
		{
			CurrentSelectItem = itemSlot;
			// An undiscovered slot sends null to the info panel, so its details are not shown.
			var showItemInfo = itemSlot.CheckDiscovered ? itemSlot : null;
			ShowItemInfo(showItemInfo);
			// Viewing a slot with its new mark on clears the mark and reports the item as checked
			// to InventoryService.
			if (itemSlot.CheckMarkOn)
			{
				itemSlot.SetChecked(true);
				InventoryService.CheckedNewDiscoveredItem(itemSlot.itemInfo.itemId);
			}
			UpdateTrackButton();

			var parent = itemSlot.GetComponent<RectTransform>();
			// Same scroll rule as page selection: a negative value means no scroll, otherwise a
			// 0.2 second unscaled tween replaces any running one.
			var scrollValue = UIService.GetScrollBarValue_Vertical(rect_scroll, parent, 1.3f);
			if (scrollValue >= 0)
			{
				if (tempTween != null)
				{
					tempTween.Kill();
					tempTween = null;
				}

				tempTween = DOTween.To(() => bar_scroll.value, x => bar_scroll.value = x, scrollValue, 0.2f)
					.SetUpdate(true).Play();
			}
		}

		private void ShowItemInfo(UIItemSlot itemSlot)
		{
			_infoPanel.RefreshItemInfo(itemSlot);
		}
		
		private UIItemSlot GetItemSlot(int index)
		{
			// Existing slots are reactivated by index; only a request past the list end takes a
			// new pooled slot.
			if (index < list_slots.Count)
			{
				var slot = list_slots[index];
				slot.gameObject.SetActive(true);
				return slot;
			}

			GameObject targetObj = slotPooler.GetPooledObject("Slot");
			targetObj.gameObject.SetActive(true);
			targetObj.transform.SetParent(_content.transform);
			// Reparenting keeps world scale by default, so the local scale is reset to 1.
			targetObj.transform.localScale = new Vector3(1, 1, 1);
			var newSlot = targetObj.GetComponent<UIItemSlot>();
			list_slots.Add(newSlot);
			return newSlot;
		}

		private void Reselect()
		{
			if (CurrentSelectItem != null && EventSystem.current.currentSelectedGameObject != CurrentSelectItem.gameObject)
			{
				EventSystem.current.SetSelectedGameObject(CurrentSelectItem.gameObject);
			}
		}

		public void OnSwitchInputDevice(InputDeviceModel InputDevice)
		{
			// Reads InputService.CurrentInputDevice rather than the parameter. L1 is hidden for
			// keyboard and mouse, and both button labels are refreshed on every switch.
			if (InputService.CurrentInputDevice == InputDeviceModel.KeyboardMouse)
			{
				btn_l1.gameObject.SetActive(false);
			}
			else
			{
				btn_l1.gameObject.SetActive(true);
			}
						
			btn_l1.text = PlatformInputService.GetButtonText(ButtonDefine.L1);
			btn_r1.text = PlatformInputService.GetButtonText(ButtonDefine.R1);
		}

		private int TryGetItemPage(string itemId)
		{
			if (string.IsNullOrEmpty(itemId))
			{
				return -1;
			}

			var itemData = ItemService.GetItemPrototypeByItemId(itemId);
			if (!string.IsNullOrEmpty(itemData.Booktag))
			{
				string bookTagStr = itemData.Booktag;
				// Like the page filter, this matches type names within the Booktag and opens the
				// first page the item appears on.
				foreach (SurvivalBookItemType type in Enum.GetValues(typeof(SurvivalBookItemType)))
				{
					if (bookTagStr.Contains(type.ToString()))
					{
						return (int)type;
					}
				}
			}
			
			return -1;
		}
		
		private void UpdateTrackButton()
		{
			// Undiscovered items can't be tracked, so the button is disabled.
			if (!_currentSelectItem.CheckDiscovered)
			{
				isTracking = false;
				btn_track.interactable = false;
			}
			else
			{
				var track = TrackProgressSystem.CurrentTrack;
				var id = _currentSelectItem != null ? _currentSelectItem.itemInfo.itemId : null;
				// A GeneralTracking whose reason equals the item id also counts as tracking this
				// item, just like a CraftTracking for it.
				if ((track is GeneralTracking gTrack) && (gTrack.reason == id))
				{
					btn_track.interactable = true;
					isTracking = true;
					btn_track.text = LanguageService.GetTranslation("UI_Button_Untrack");
				}
				else if ((track is CraftTracking cTrack) && (cTrack.ItemId == id))
				{
					btn_track.interactable = true;
					isTracking = true;
					btn_track.text = LanguageService.GetTranslation("UI_Button_Untrack");
				}
				else
				{
					isTracking = false;
					btn_track.text = LanguageService.GetTranslation("UI_Button_TrackIt");

					// Tracking is offered only when craftDatabase has craft data for the item.
					if (craftDatabase.GetCraftDataByItemId(id))
					{
						btn_track.interactable = true;
					}
					else
					{
						btn_track.interactable = false;
					}
				}
			}
		}
	}
}
