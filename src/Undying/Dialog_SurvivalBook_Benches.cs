/*
 * Lists the trackable craft benches grouped by platform type, shows a selected bench's name,
 * description and upgrade materials, and lets the player track or untrack that bench's upgrade.
 * BaseUI delivers the open data: the first delivery builds the grouped data, one pooled title
 * column per type and a tag option per bench, and later deliveries reuse them. Each option's
 * select callback runs SetSelection and ShowInfo, which share _currentOption, isTracking and the
 * single scroll tween. The track button and the global TrackEvent both toggle through
 * TrackProgressSystem, and UpdateTrackButton keeps the label in step with its CurrentTrack.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using SF;
using UnityAtomsCustom;
using Undying.UI;
using Undying.Service;

namespace Undying
{
	public class Dialog_SurvivalBook_Benches:MonoBehaviour
	{
		[SerializeField] GameObjectPooler slotPooler;
		[SerializeField] Transform _content;
		[SerializeField] ScrollRect rect_scroll;
		[SerializeField] Scrollbar bar_scroll;
		[SerializeField] Text text_title;
		[SerializeField] Text text_des;
		[SerializeField] MaterialCell[] matCells;
		[SerializeField] ButtonController btn_cancel;
		[SerializeField] ButtonController btn_track;
		
		[SerializeField] private CraftPlatformDatabase craftPlatformDatabase;
		/// <summary>
		/// Trackable platforms grouped by _Platformtype; it is filled once, and its non-zero count
		/// is what stops TryInitDic from rebuilding.
		/// </summary>
		private Dictionary<string, List<CraftPlatformData>> dic_data = new();
		/// <summary>
		/// Maps _Platformid to its option for focusing a requested bench; on duplicate ids the
		/// first option stays here.
		/// </summary>
		private Dictionary<string, UI_TagOption> dic_option = new();
		/// <summary>
		/// Options in creation order; options[0] is the fallback focus when no requested bench is
		/// found.
		/// </summary>
		private List<UI_TagOption> options = new List<UI_TagOption>();
		
		/// <summary>
		/// The one running scroll tween; it is killed before a new one starts or the bar is
		/// snapped, so two animations never drive bar_scroll.value at once.
		/// </summary>
		Tween tempTween;
		UI_TagOption _currentOption;
		System.Action actionCancel;
		bool isTracking = false;
		
		private void Awake()
		{
			var baseUI = GetComponent<BaseUI>();
			baseUI.AddReciveDataHandler(OnReceiveData);
			
			btn_cancel.AddListener(OnCancel);
			btn_track.AddListener(OnTrackBtn);
		}
		
		private void OnEnable()
		{
			// Global cancel and track input reach this dialog only while it is enabled; OnDisable
			// removes the same handlers.
			UISystem.CancelEvent += OnCancel;
			UISystem.TrackEvent += OnTrackBtn;
		}


		private void OnDisable()
		{
			UISystem.CancelEvent -= OnCancel;
			UISystem.TrackEvent -= OnTrackBtn;
		}
		
		private void OnReceiveData(object[] args)
		{
			// args[0] is the close callback and args[2] an optional platform id to focus; args[1]
			// is not read here.
			actionCancel = args[0] as Action;
			TryInitDic();
			
			var trackModelId = args[2] as string;
			var optionModel = TryFindOption(trackModelId);
			
			//generate list title & list options
			if (optionModel != null)
			{
				var index = options.IndexOf(optionModel);
				var modelObj = options[index].gameObject;
				EventSystem.current.SetSelectedGameObject(modelObj);
			}
			else
			{
				var modelObj = options[0].gameObject;
				EventSystem.current.SetSelectedGameObject(modelObj);
				if (tempTween != null)
				{
					tempTween.Kill();
					tempTween = null;
				}
				
				bar_scroll.value = 1;
			}
		}

		void OnCancel()
		{
			actionCancel?.Invoke();
		}

		void OnTrackBtn()
		{
			// Refreshing first makes isTracking match the current track before choosing between
			// track and untrack; the second call updates the label afterwards.
			UpdateTrackButton();
			
			if (!isTracking)
			{
				// Arg holds the bench's _Platformid, set in CreateTagButton.
				var upgradeId = _currentOption.Arg;
				TrackProgressSystem.Instance.TrackBenchUpgrade(upgradeId, null);
			}
			else
			{
				TrackProgressSystem.Instance.UnTrack(false);
			}
			
			UpdateTrackButton();
			Reselect();
		}
		
		private void TryInitDic()
		{
			// With no trackable entries the dictionary stays empty, so the build is retried on
			// every delivery.
			if (dic_data.Count == 0)
			{
				var datas = craftPlatformDatabase.GetAllData();
				foreach (var data in datas)
				{
					if (!data._Trackable)
					{
						continue;
					}

					var type = data._Platformtype;
					if (!dic_data.ContainsKey(type))
					{
						dic_data[type] = new List<CraftPlatformData>();
					}

					dic_data[type].Add(data);
				}

				TryCreateBenchesTags();
			}
		}
		
		private void TryCreateBenchesTags()
		{
			options.Clear();
			
			foreach (var pair in dic_data)
			{
				// One title column per platform type, in dictionary enumeration order.
				var titleCol = CreateTitleObject(pair.Key);
				CreateTagButton(titleCol, pair.Value);
			}
		}
		
		private UI_SurvivalBook_Col CreateTitleObject(string titleName)
		{
			var titleObject = slotPooler.GetPooledObject("title");
			titleObject.gameObject.SetActive(true);
			// SetParent keeps world scale by default, so the local scale is reset to 1 after
			// reparenting under the content.
			titleObject.transform.SetParent(_content.transform);
			titleObject.transform.localScale = new Vector3(1, 1, 1);
			var col = titleObject.GetComponent<UI_SurvivalBook_Col>();
			col.SetTitle(Language.GetTheTranslation(titleName));
			return col;
		}
		
		private void CreateTagButton(UI_SurvivalBook_Col col, List<CraftPlatformData> listDatas)
		{
			// A column has a fixed number of option slots: with 5 slots and 3 benches, slots 3 and
			// 4 are hidden; benches past the slot count get no option.
			for (int i = 0; i < col.options.Length; i++)
			{
				var option = col.options[i];
				if (i >= listDatas.Count)
				{
					option.gameObject.SetActive(false);
					continue;
				}
				
				var data = listDatas[i];
				var id = data._Platformid;
				option.gameObject.SetActive(true);

				string title = Language.GetTheTranslation(data._Name);
				option.SetTitle(title);
				option._data = data;
				option.Arg = data._Platformid;

				// option and data are declared inside the loop, so each callback captures its own
				// bench.
				option.SetSlotSelectEvent(() =>
				{
					SetSelection(option);
					ShowInfo(data);
				});

				options.Add(option);

				// A duplicate id is logged; its option still joins options but cannot be found by
				// id.
				if (!dic_option.ContainsKey(id))
				{
					dic_option.Add(id, option);
				}
				else
				{
					Debug.LogError("Dic Contains Key: " + id);
				}
			}
		}

		private void SetSelection(UI_TagOption option)
		{
			if (_currentOption != null)
			{
				_currentOption.SetSelect(false);
			}
			
			_currentOption = option;
			_currentOption.SetSelect(true);
			
			UpdateTrackButton();
			
			//Calculate scroll
			var parent = option.transform.parent.parent;
			var parentRect = parent.GetComponent<RectTransform>();
	
			var scrollValue = UIService.GetScrollBarValue_Vertical(rect_scroll, parentRect, 1.3f);
			// Only a non-negative result starts a scroll; a negative one leaves the bar where it
			// is.
			if (scrollValue >= 0)
			{
				if (tempTween != null)
				{
					tempTween.Kill();
					tempTween = null;
				}

				// A 0.2 second tween on unscaled time, so it still animates while the time scale
				// is 0.
				tempTween = DOTween.To(() => bar_scroll.value, x => bar_scroll.value = x, scrollValue, 0.2f)
					.SetUpdate(true).Play();
			}
		}
		
		void ShowInfo(CraftPlatformData data)
		{
			text_title.text = Language.GetTheTranslation(data._Name);
			text_des.text = Language.GetTheTranslation(data._Describe);
			
			ItemMaterial[] materials = data.GetUpgradeMaterials();
			
			int matCount = materials.Length;

			// Materials fill cells from index 0 and cells up to index 3 are hidden: with 2
			// materials, cells 0 and 1 show and 2 and 3 are hidden.
			for (int i=0; i<matCount; i++)
			{
				ItemMaterial mat = materials[i];
				SetIcon(i, mat.itemId, mat.count.ToString());
			}

			for (int i=matCount; i<4; i++)
			{
				SetIcon(i, null, null);
			}
		}
		
		void SetIcon(int index, string itemId, string count)
		{
			// A null or empty item id hides the cell instead of filling it.
			if (!string.IsNullOrEmpty(itemId))
			{
				matCells[index].gameObject.SetActive(true);
				MaterialCellData data = new MaterialCellData
				{
					count = count,
					icon = ItemService.GetItemIcon(itemId)
				};

				matCells[index].UpdateContent(data, false, true);
			}
			else
			{
				matCells[index].gameObject.SetActive(false);
			}
		}
		
		private void Reselect()
		{
			// Puts EventSystem focus back on the current option whenever something else holds it.
			if (_currentOption != null && EventSystem.current.currentSelectedGameObject != _currentOption.gameObject)
			{
				EventSystem.current.SetSelectedGameObject(_currentOption.gameObject);
			}
		}
		
		private UI_TagOption TryFindOption(string dataId)
		{
			if (string.IsNullOrEmpty(dataId))
			{
				return null;
			}

			if (dic_option.TryGetValue(dataId, out var option))
			{
				return option;
			}

			return null;
		}

		private void UpdateTrackButton()
		{
			var track = TrackProgressSystem.CurrentTrack;
			var id = _currentOption != null ? _currentOption.Arg : null;
			// Tracking counts only when the current track is an UpgradeTracking for this option's
			// platform; with no option selected the id is null.
			if ((track is UpgradeTracking upTrack) && (upTrack.PlatformId == id))
			{
				isTracking = true;
				btn_track.text = LanguageService.GetTranslation("UI_Button_Untrack");
			}
			else
			{
				isTracking = false;
				btn_track.text = LanguageService.GetTranslation("UI_Button_TrackIt");
			}
		}
	}
}
