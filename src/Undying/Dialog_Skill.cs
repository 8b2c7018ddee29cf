/*
 * Runs a skill screen with three ability tabs (Craft, Survival, Combat). Each tab shows its skill
 * groups, the basic skills of the chosen group and the advanced skills already learned. Tab and
 * selection changes copy the current UIState, edit the copy and pass it to SetState, which only
 * marks it dirty. LateUpdate then runs OnStateChanged and Refresh once, rebuilding the cached
 * skill arrays from codyService and redrawing every widget. LateUpdate also tracks the EventSystem
 * selection and sends changes to OnSelectionChanged, which maps a widget to the entry at the same
 * index in the caches. Input events and shared buttons are unbound while the learn-confirm panel
 * or the gashapon machine owns input, then bound again. Reaching 100 exp in a tab lets the player
 * draw up to three random unlearned skills, and confirming one spends that exp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SF;
using Undying.World;
using Undying.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
	/// <summary>
	/// 技能UI
	/// </summary>
	public class Dialog_Skill : MonoBehaviour, IInputDeviceChangeListener
	{
		/// <summary>
		/// Group slots for the current tab: slot k shows _skillGroupsCache[k], and slots beyond the
		/// group count are hidden by RefreshSkillGroups.
		/// </summary>
		[SerializeField] private UISkillGroup[] uiSkillGroups;
		/// <summary>
		/// Slot k shows _basicSkillHandlersCache[k]; extra slots stay active with no icon, and
		/// selecting one is treated as an empty node that clears SkillId.
		/// </summary>
		[SerializeField] private UIBasicSkill[] uiBasicSkills;
		/// <summary>
		/// Slot k shows _advancedSkillHandlesCache[k]; extra slots are deactivated, and a selected
		/// index past the cache is clamped to 0 in OnSelectionChanged.
		/// </summary>
		[SerializeField] private UIAdvancedSkill[] uiAdvancedSkills;
		/// <summary>
		/// Shown and moved next to the selected basic slot by OnSelectionChanged, hidden when the
		/// selection leaves basic skills.
		/// </summary>
		[SerializeField] private GameObject conditionPanel;
		[SerializeField] private SkillConditionPanel skillConditionPanel;
		[SerializeField] private SkillDescriptionPanel basicSkillDescriptionPanel;
		[SerializeField] private SkillDescriptionPanel advancedSkillDescriptionPanel;
		[SerializeField] private Slider expBar;
		[SerializeField] private Text expText;
		[SerializeField] private UILightBulb uiLightBulb;
		[SerializeField] private Text craftExpText;
		[SerializeField] private Text survivalExpText;
		[SerializeField] private Text combatExpText;
		[SerializeField] private UIGashaponMachine uiGashaponMachine;
		/// <summary>
		/// Faded to zero alpha and made non-interactable while the gashapon machine is shown,
		/// restored in OnChooseConfirmed.
		/// </summary>
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Toggle craftTabToggle;
		[SerializeField] private Toggle survivalTabToggle;
		[SerializeField] private Toggle combatTabToggle;
		[SerializeField] private Text basicSkillTypeText;
		[SerializeField] private GameObject craftCodyImg;
		[SerializeField] private GameObject survivalCodyImg;
		[SerializeField] private GameObject combatCodyImg;
		[SerializeField] private RectTransform viewPort;
		[SerializeField] private RectTransform contentPanel;
		[SerializeField] private ButtonController trackBtn;
		[SerializeField] private SkillLearnConfirmPanel confirmPanel;
		/// <summary>
		/// Both terms are translation keys passed through LanguageService.GetTranslation for the
		/// track button label.
		/// </summary>
		[SerializeField] private string trackTerm = "追踪目标";
		[SerializeField] private string untrackTerm = "取消追踪";
		
		/// <summary>
		/// Instance service used for group and skill-list lookups, while the static members of
		/// GameCharacter.CodyService supply exp, levels, unlock state and learning.
		/// </summary>
		[SerializeField] private GameCharacter.CodyService codyService;
		[SerializeField] private TrackService trackService;
		
		//pad版本左右翻页文字
		[SerializeField] private Text pageLeft2Text;
		[SerializeField] private Text pageRight2Text;

		/// <summary>
		/// Classifies a selected object by the first skill widget component it carries, in the
		/// order checked by GetSelectionStateType.
		/// </summary>
		private enum SelectionStateType
		{
			None,
			BasicSkillGroup,
			BasicSkill,
			AdvancedSkill
		}

		/// <summary>
		/// Snapshot of what the screen shows; as a struct it is copied, so edits to a copy have no
		/// effect until passed to SetState.
		/// </summary>
		private struct UIState
		{
			public BasicAbilityType SkillType;
			public string GroupId;
			public string SkillId;
			public bool IsAdvanced;
			/// <summary>
			/// Exp values are stored in the snapshot when loaded, and Refresh reads the shown tab's
			/// exp from here rather than from the service.
			/// </summary>
			public int CraftExp;
			public int SurvivalExp;
			public int CombatExp;
		}

		/// <summary>
		/// Exp spent per draw, the minimum exp that shows the learn button and the full scale of
		/// the light bulb, e.g. 50 exp gives progress 0.5.
		/// </summary>
		private const int LearnExpThreshold = 100;
		
		/// <summary>
		/// Previous snapshot; OnStateChanged compares its SkillType with the new one to detect a
		/// tab switch.
		/// </summary>
		private UIState _lastState;
		private UIState _currentState;

		/// <summary>
		/// Set by SetState and cleared in LateUpdate, so several SetState calls in one frame lead
		/// to a single redraw.
		/// </summary>
		private bool _stateDirty; // 标记状态是否需要刷新

		/// <summary>
		/// The three caches are filled only by Refresh, stay null until then, and are index-aligned
		/// with the widget arrays above.
		/// </summary>
		private ISkillGroup[] _skillGroupsCache;
		private ISkill[] _basicSkillHandlersCache;
		private ISkill[] _advancedSkillHandlesCache;

		/// <summary>
		/// Both callbacks come from the data passed to OnReceiveData; _skipUIInputCall(true) hands
		/// input away during the confirm panel and gashapon, false takes it back.
		/// </summary>
		private Action _onCloseCall;
		private Action<bool> _skipUIInputCall;
		/// <summary>
		/// Last selection accepted by LateUpdate; it lags the EventSystem by up to a frame when
		/// focus is moved in code.
		/// </summary>
		private GameObject _currentSelection;
		
		/// <summary>
		/// Handler behind the selected basic slot, used by OnUIEventStudy; every selection change
		/// clears it first.
		/// </summary>
		private SkillHandler currentSelectBasicSkill;

		private void Awake()
		{
			// Setup happens when BaseUI delivers data rather than in OnEnable, so the close and
			// input callbacks arrive before any state is built.
			GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
		}

		private void Update()
		{
		}

		private void LateUpdate()
		{
			// Pending state is flushed first, so the selection checks below run against freshly
			// drawn widgets.
			if (_stateDirty)
			{
				OnStateChanged((_lastState, _currentState));
				_stateDirty = false;
			}

			if (EventSystem.current == null)
			{
				return;
			}
			
			// Selection tracking pauses while the gashapon machine is shown, and runs only when
			// focus moved to a new non-null object.
			if (!uiGashaponMachine.gameObject.activeSelf 
			    && EventSystem.current.currentSelectedGameObject != null
			    && EventSystem.current.currentSelectedGameObject != _currentSelection)
			{
				var newSelection = EventSystem.current.currentSelectedGameObject;
				// Focus that lands outside the skill widgets is pushed back to the last skill
				// widget; it is only accepted when nothing was selected before.
				if (!newSelection.TryGetComponent(out UISkillGroup _) &&
				    !newSelection.TryGetComponent(out UIBasicSkill _) &&
				    !newSelection.TryGetComponent(out UIAdvancedSkill _))
				{
					if (_currentSelection != null)
					{
						EventSystem.current.SetSelectedGameObject(_currentSelection);
						return;
					}
				}

				var oldSelection = _currentSelection;
				_currentSelection = EventSystem.current.currentSelectedGameObject;
				OnSelectionChanged((oldSelection, _currentSelection));
			}
		}

		private void OnEnable()
		{
			// TrackEvent is not subscribed here; OnReceiveData adds it after its yield.
			UI.UISystem.CancelEvent += OnUIEventCancel;
			UI.UISystem.PageLeft2Event += OnUIEventPageLeft;
			UI.UISystem.PageRight2Event += OnUIEventPageRight;
			UI.UISystem.UpgradeEvent += OnUIEventUpgrade;
			UI.UISystem.SubmitEvent += OnUIEventStudy;
			
			// Sets the page-trigger labels for the device in use now, before listening for later
			// changes.
			OnSwitchInputDevice(InputService.CurrentInputDevice);
			InputService.RegisterInputDeviceChangeListener(this);
		}

		private void OnDisable()
		{
			InputService.UnregisterInputDeviceChangeListener(this);

			// Selection and shared buttons are cleared so the next opening starts from
			// OnReceiveData with no stale focus or listeners.
			if (EventSystem.current)
				EventSystem.current.SetSelectedGameObject(null);
			PublicButtonController.Instance().ClearPublicButtons();


			UI.UISystem.CancelEvent -= OnUIEventCancel;
			UI.UISystem.PageLeft2Event -= OnUIEventPageLeft;
			UI.UISystem.PageRight2Event -= OnUIEventPageRight;
			UI.UISystem.TrackEvent -= OnUIEventTrack;
			UI.UISystem.UpgradeEvent -= OnUIEventUpgrade;
			UI.UISystem.SubmitEvent -= OnUIEventStudy;
		}

		/// <summary>
		/// args[0] must be the close Action and args[1] the input-skip Action&lt;bool&gt;; the
		/// casts throw if either has another type.
		/// </summary>
		private async void OnReceiveData(object[] args)
		{
			// Clearing both the EventSystem focus and the recorded selection makes the code below
			// take the first-slot branch unless LateUpdate records a new selection during the
			// yield.
			EventSystem.current.SetSelectedGameObject(null);
			_currentSelection = null;
			_onCloseCall = (Action)args[0];
			_skipUIInputCall = (Action<bool>)args[1];
			
			PublicButtonController.Instance().AddTrackListener(OnTrackButtonClick, true);
			PublicButtonController.Instance().AddCancelListener(OnBackButtonClick, true);
			PublicButtonController.Instance().AddLearnListener(OnLearnButtonClick, true);
			PublicButtonController.Instance().AddSkillPtLearnListener(OnUIEventStudy, false);

			// Everything after this line runs as a later continuation, after this handler has
			// returned to its caller.
			await Task.Yield();
			
			UI.UISystem.TrackEvent += OnUIEventTrack;

			// An empty GroupId means the first opening: Craft tab, its first group and that
			// group's first basic skill; First throws if the tab has no groups or the group no
			// basic skills.
			if (string.IsNullOrEmpty(_currentState.GroupId))
			{
				var newState = _currentState;
				newState.SkillType = BasicAbilityType.Craft;
				var skillGroup = codyService.GetSkillGroupsByType(newState.SkillType).First();
				newState.GroupId = skillGroup.GroupId;
				newState.SkillId = skillGroup.BasicSkills.First().SkillId;
				newState.IsAdvanced = false;
				newState.CraftExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Craft);
				newState.SurvivalExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Survival);
				newState.CombatExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Combat);
				SetState(newState);
			}
			else
			{
				// On reopening, tab, group and skill are kept, only exp is reloaded, and Refresh
				// runs at once instead of waiting for LateUpdate.
				_currentState.CraftExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Craft);
				_currentState.SurvivalExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Survival);
				_currentState.CombatExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Combat);
				Refresh(_currentState);
			}

			if (_currentSelection == null)
			{
				// Focus goes to the first basic slot, and its handler, if it is a SkillHandler,
				// becomes the skill the study action works on.
				EventSystem.current.SetSelectedGameObject(uiBasicSkills[0].gameObject);
				if (_basicSkillHandlersCache == null)
				{
					return;
				}

				if (_basicSkillHandlersCache[0] is SkillHandler skillHandler)
				{
					currentSelectBasicSkill = skillHandler;
				}
			}
			else
			{
				// Otherwise the recorded selection's position in uiBasicSkills picks the matching
				// cached handler.
				var newSelection = _currentSelection.GetComponent<UIBasicSkill>();
				var index = Array.IndexOf(uiBasicSkills, newSelection);
				
				if (_basicSkillHandlersCache == null)
				{
					return;
				}

				if (_basicSkillHandlersCache[index] is SkillHandler skillHandler)
				{
					currentSelectBasicSkill = skillHandler;
				}
			}
		}

		/// <summary>
		/// Does nothing while the shared track button is not interactable, and only acts when a
		/// basic slot is selected.
		/// </summary>
		private void TrackSkill()
		{
			if (!PublicButtonController.Instance().GetTrackButtonController().interactable)
			{
				return;
			}
			
			if (_currentSelection.TryGetComponent(out UIBasicSkill uiSkill))
			{
				var index = Array.IndexOf(uiBasicSkills, uiSkill);
				var skillInfo = _basicSkillHandlersCache[index];
				// Toggles tracking: if this skill is already tracked an empty id is passed,
				// otherwise its id is tracked.
				TrackService.TrackSkillUnlockCondition(trackService.CheckIsTrackingSkill(skillInfo.SkillId) ? string.Empty : skillInfo.SkillId);
				RefreshTrackBtn();
			}
		}
		
		/// <summary>
		/// Refresh takes tab, group and IsAdvanced from newState but SkillId from _currentState, so
		/// the SkillId written below is what the details panels show.
		/// </summary>
		private void OnStateChanged((UIState oldState, UIState newState) pair)
		{
			var newState = pair.newState;
			if (_lastState.SkillType != newState.SkillType)
			{
				// On a tab switch the recorded selection becomes the first basic slot and SkillId
				// becomes the first basic skill of the new group, or empty if the group has none.
				_currentSelection = uiBasicSkills[0].gameObject;
				if (_currentSelection != null)
				{
					if (_currentSelection.TryGetComponent(out UIBasicSkill uiSkill))
					{
						var index = Array.IndexOf(uiBasicSkills, uiSkill);
						var currentGroup = codyService.GetSkillGroupByGroupId(_currentState.GroupId);
						var skillList = currentGroup.BasicSkills.ToArray();

						if (index < skillList.Length)
						{
							_currentState.SkillId = skillList[index].SkillId;
						}
						else
						{
							_currentState.SkillId = string.Empty;
						}
					}
					else
					{
						// If that slot is an advanced-skill widget, its index picks among the
						// tab's learned advanced skills instead.
						if (_currentSelection.TryGetComponent(out UIAdvancedSkill uiAdvancedSkill))
						{
							var index = Array.IndexOf(uiAdvancedSkills, uiAdvancedSkill);
							var skillList = codyService.GetLearnedAdvancedSkills(_currentState.SkillType).ToArray();
							if (index < skillList.Length)
							{
								_currentState.SkillId = skillList[index].SkillId;
							}
						}
					}
				}
				// The scroll content is reset to the top for the new tab.
				contentPanel.anchoredPosition = Vector2.zero;
			}
			Refresh(newState);
		}

		/// <summary>
		/// Reads live exp from the service for all three tab headers, not the snapshot values in
		/// UIState.
		/// </summary>
		private void RefreshAllTopMenuExp()
		{
			RefreshTopMenuExp(BasicAbilityType.Craft, GameCharacter.CodyService.GetExp(BasicAbilityType.Craft));
			RefreshTopMenuExp(BasicAbilityType.Survival, GameCharacter.CodyService.GetExp(BasicAbilityType.Survival));
			RefreshTopMenuExp(BasicAbilityType.Combat, GameCharacter.CodyService.GetExp(BasicAbilityType.Combat));
		}

		/// <summary>
		/// Panels owned by the old selection type are hidden first, then the new selection type
		/// shows its own and records a new state.
		/// </summary>
		private void OnSelectionChanged((GameObject oldObj, GameObject newObj) pair)
		{
			var (oldObj, newObj) = pair;
			currentSelectBasicSkill = null;
			
			// The skill-point learn button is hidden on every change; Refresh shows it again when
			// the new selection allows it.
			PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.skillPtLearn);
			
			var stateType = GetSelectionStateType(oldObj);
			switch (stateType)
			{
				case SelectionStateType.None:
					conditionPanel.gameObject.SetActive(false);
					basicSkillDescriptionPanel.gameObject.SetActive(false);
					advancedSkillDescriptionPanel.gameObject.SetActive(false);
					break;
				case SelectionStateType.BasicSkill:
					conditionPanel.gameObject.SetActive(false);
					basicSkillDescriptionPanel.gameObject.SetActive(false);
					break;
				case SelectionStateType.AdvancedSkill:
					advancedSkillDescriptionPanel.gameObject.SetActive(false);
					break;
			}

			stateType = GetSelectionStateType(newObj);
			switch (stateType)
			{
				case SelectionStateType.BasicSkillGroup:
				{
					var uiSkill = newObj.GetComponent<UISkillGroup>();
					var index = Array.IndexOf(uiSkillGroups, uiSkill);
					var newState = _currentState;
					// Only GroupId changes; the next Refresh reloads the basic skill cache for
					// that group.
					newState.GroupId = _skillGroupsCache[index].GroupId;
					SetState(newState);
				}
					break;
				case SelectionStateType.BasicSkill:
				{
					var uiSkill = newObj.GetComponent<UIBasicSkill>();
					var index = Array.IndexOf(uiBasicSkills, uiSkill);
					var newState = _currentState;
					
					// Slots past the cache are empty nodes: SkillId becomes empty, and Refresh
					// then hides the details and learn button.
					if (index < _basicSkillHandlersCache.Length)
					{
						var skillHandler = _basicSkillHandlersCache[index];
						conditionPanel.gameObject.SetActive(true);
						if (skillHandler == null)
						{
							// A null handler leaves the condition panel shown and the state
							// unchanged.
							return;
						}
						var skillUnlocked = GameCharacter.CodyService.CheckSkillUnlocked(skillHandler.SkillId);
						var conditionDescriptions = skillHandler.GetConditionDescriptions();
						skillConditionPanel.Refresh(skillUnlocked, conditionDescriptions);
						UpdateConditionPanelPosition(GetConditionPanelTargetPosition(uiSkill));
						basicSkillDescriptionPanel.gameObject.SetActive(true);

						if (skillHandler is SkillHandler skill)
						{
							currentSelectBasicSkill = skill;
						}
						
						newState.SkillId = skillHandler.SkillId;
						newState.IsAdvanced = false;
					}
					else // 空节点
					{
						newState.SkillId = string.Empty;
						newState.IsAdvanced = false;
					}
					SetState(newState);
				}
					break;
				case SelectionStateType.AdvancedSkill:
				{
					var uiSkill = newObj.GetComponent<UIAdvancedSkill>();
					var index = Array.IndexOf(uiAdvancedSkills, uiSkill);
					// With no learned advanced skills nothing changes; an index past the cache
					// falls back to the first learned skill.
					if (_advancedSkillHandlesCache.Length == 0)
					{
						return;
					}

					if (index >= _advancedSkillHandlesCache.Length)
					{
						index = 0;
					}


					var skillHandler = _advancedSkillHandlesCache[index];
					if (skillHandler == null)
					{
						return;
					}
				
					advancedSkillDescriptionPanel.gameObject.SetActive(true);
					var self = newObj.GetComponent<RectTransform>();
					// When the slot is not fully inside the viewport, content shifts by one slot
					// height toward it: a slot below the old one adds its height to y, one above
					// subtracts it.
					if (!RectContainsAnother(viewPort, self))
					{
						var other = oldObj.GetComponent<RectTransform>();
						if (self.localPosition.y < other.localPosition.y)
						{
							contentPanel.anchoredPosition += new Vector2(0, self.sizeDelta.y);
						}
						else if (self.localPosition.y > other.localPosition.y)
						{
							contentPanel.anchoredPosition += new Vector2(0, -self.sizeDelta.y);
						}
					}

					var newState = _currentState;
					newState.SkillId = skillHandler.SkillId;
					newState.IsAdvanced = true;
					SetState(newState);
				}
					break;
			}
		}
		
		//刷新追踪按钮状态
		private void RefreshTrackBtn()
		{
			// Interactable only when a skill is selected, its MaxLevel is exactly 1 and it is not
			// unlocked yet; the label switches to untrack while that skill is tracked.
			PublicButtonController.Instance().GetTrackButtonController().interactable = !string.IsNullOrEmpty(_currentState.SkillId) && GameCharacter.CodyService.GetSkill(_currentState.SkillId).MaxLevel == 1 && !GameCharacter.CodyService.CheckSkillUnlocked(_currentState.SkillId);
			var trackThis = trackService.CheckIsTrackingSkill(_currentState.SkillId);
			PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation(trackThis ? untrackTerm : trackTerm);
		}

		/// <summary>
		/// Null and objects with none of the three widget components both give None; group is
		/// checked before basic and advanced.
		/// </summary>
		private SelectionStateType GetSelectionStateType(GameObject selectedObj)
		{
			if (selectedObj == null)
			{
				return SelectionStateType.None;
			}
		
			if (selectedObj.TryGetComponent<UISkillGroup>(out _))
			{
				return SelectionStateType.BasicSkillGroup;
			}
		
			if (selectedObj.TryGetComponent<UIBasicSkill>(out _))
			{
				return SelectionStateType.BasicSkill;
			}

			if (selectedObj.TryGetComponent<UIAdvancedSkill>(out _))
			{
				return SelectionStateType.AdvancedSkill;
			}
			return SelectionStateType.None;
		}

		/// <summary>
		/// Slots are activated up to the group count and the rest hidden; SetActive is only called
		/// when the active state actually differs.
		/// </summary>
		private void RefreshSkillGroups(IReadOnlyList<ISkillGroup> skillGroups)
		{
			for (var k = 0; k < uiSkillGroups.Length; k++)
			{
				var i = uiSkillGroups[k];
				if (k < skillGroups.Count)
				{
					if (!i.gameObject.activeSelf)
					{
						i.gameObject.SetActive(true);
					}

					var skill = skillGroups[k];
					i.Refresh(skill.Icon);
				}
				else
				{
					if (i.gameObject.activeSelf) i.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Null input, before the first Refresh, leaves the slots as they are; extra slots get a
		/// null icon and false but stay active.
		/// </summary>
		private void RefreshBasicSkills(ISkill[] skillHandlers)
		{
			if (skillHandlers == null)
			{
				return;
			}

			for (var k = 0; k < uiBasicSkills.Length; k++)
			{
				var i = uiBasicSkills[k];
				if (k < skillHandlers.Length)
				{
					var skill = skillHandlers[k];
					var cond = GameCharacter.CodyService.CheckSkillUnlocked(skill.SkillId);
					// The second argument is whether the skill is unlocked, as reported by
					// GameCharacter.CodyService.
					i.Refresh(skill.Icon, cond);
				}
				else
				{
					i.Refresh(null, false);
				}
			}
		}

		private void RefreshAdvancedSkills(ISkill[] skillHandlers)
		{
			if (skillHandlers == null)
			{
				return;
			}

			for (var k = 0; k < uiAdvancedSkills.Length; k++)
			{
				var i = uiAdvancedSkills[k];
				if (k < skillHandlers.Length)
				{
					if (!i.gameObject.activeSelf)
					{
						i.gameObject.SetActive(true);
					}

					var skill = skillHandlers[k];
					// The second argument is true when the skill's current level equals its
					// MaxLevel.
					i.Refresh(skill.Icon, skill.MaxLevel == GameCharacter.CodyService.GetSkillLevel(skill.SkillId));
				}
				else
				{
					if (i.gameObject.activeSelf) i.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// The constant offsets add up to (-584, 185) on top of the slot's anchoredPosition, e.g. a
		/// slot at (100, -50) puts the panel at (-484, 135); without a RectTransform the result is
		/// zero.
		/// </summary>
		private Vector2 GetConditionPanelTargetPosition(UIBasicSkill basicSkill)
		{
			if (basicSkill.gameObject.TryGetComponent<RectTransform>(out var selfRect))
			{
				return new Vector2(35, 0) + selfRect.anchoredPosition + new Vector2(-153, 109) + new Vector2(-466,76);
			}

			return Vector2.zero;
		}

		private void UpdateConditionPanelPosition(Vector2 position)
		{
			if (conditionPanel.TryGetComponent<RectTransform>(out var selfRect))
			{
				selfRect.anchoredPosition = position;
			}
		}

		/// <summary>
		/// The bar scale is 100 exp, e.g. 40 exp gives 0.4; larger values are clamped by the Slider
		/// to its maximum.
		/// </summary>
		private void RefreshExp(int currentExp)
		{
			expBar.value = currentExp / 100f;
			expText.text = currentExp.ToString();
		}

		private void RefreshTopMenuExp(BasicAbilityType type, int exp)
		{
			switch (type)
			{
				case BasicAbilityType.Craft:
					craftExpText.text = $"{exp} exp";
					break;
				case BasicAbilityType.Survival:
					survivalExpText.text = $"{exp} exp";
					break;
				case BasicAbilityType.Combat:
					combatExpText.text = $"{exp} exp";
					break;
			}
		}

		private void OnUIEventCancel()
		{
			CloseDialog();
		}

		/// <summary>
		/// Runs only while the skill-point learn button is active, and refuses with a tip naming
		/// the prerequisite when PreSkill is set but not unlocked.
		/// </summary>
		private void OnUIEventStudy()
		{
			if (!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.skillPtLearn))
			{
				return;
			}

			if (!string.IsNullOrEmpty(currentSelectBasicSkill.PreSkill) && !GameCharacter.CodyService.CheckSkillUnlocked(currentSelectBasicSkill.PreSkill))
			{
				string tip = GameCharacter.CodyService.GetSkill(currentSelectBasicSkill.PreSkill).SkillName;
				
				UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Skill/NeedPreSkill_Tip"), tip));
				return;
			}

			// The callback passed to ShowConfirm restores everything unbound below, rebinds the
			// shared buttons with the remaining points (skillPt minus usedSkillPt) and redraws.
			confirmPanel.ShowConfirm(currentSelectBasicSkill, () =>
			{
				//重新绑定事件
				PublicButtonController.Instance().AddTrackListener(OnTrackButtonClick, true);
				PublicButtonController.Instance().AddCancelListener(OnBackButtonClick, true);
				PublicButtonController.Instance().AddLearnListener(OnLearnButtonClick, true);
				PublicButtonController.Instance().AddSkillPtLearnListener(OnUIEventStudy, PublicSave.Instance.skillPt - GameWorldBase.Instance.usedSkillPt > 0);
				PublicButtonController.Instance().GetSkillPtLearnController().text = string.Format(LanguageService.GetTranslation("UI/Skill/LearnWithPt"), PublicSave.Instance.skillPt - GameWorldBase.Instance.usedSkillPt);
				UI.UISystem.CancelEvent += OnUIEventCancel;
				UI.UISystem.PageLeft2Event += OnUIEventPageLeft;
				UI.UISystem.PageRight2Event += OnUIEventPageRight;
				UI.UISystem.TrackEvent += OnUIEventTrack;
				UI.UISystem.UpgradeEvent += OnUIEventUpgrade;
				UI.UISystem.SubmitEvent += OnUIEventStudy;
				_skipUIInputCall.Invoke(false);
				Refresh(_currentState);
			});
		
			// Input is handed away and the dialog's UISystem handlers removed, so keys pressed
			// while confirming do not also reach this screen.
			_skipUIInputCall.Invoke(true);
			//取消事件绑定
			UI.UISystem.CancelEvent -= OnUIEventCancel;
			UI.UISystem.PageLeft2Event -= OnUIEventPageLeft;
			UI.UISystem.PageRight2Event -= OnUIEventPageRight;
			UI.UISystem.TrackEvent -= OnUIEventTrack;
			UI.UISystem.UpgradeEvent -= OnUIEventUpgrade;
			UI.UISystem.SubmitEvent -= OnUIEventStudy;
		}
		
		/// <summary>
		/// Ignored while the gashapon or confirm panel is visible; moves Combat to Survival to
		/// Craft and stops at Craft.
		/// </summary>
		private void OnUIEventPageLeft()
		{
			if (uiGashaponMachine.gameObject.activeSelf)
				return;

			if (confirmPanel.gameObject.activeSelf)
			{
				return;
			}

			// Setting isOn raises the toggle's onValueChanged event when the value changes, and
			// that event is what switches the tab.
			switch (_currentState.SkillType)
			{
				case BasicAbilityType.Survival:
					craftTabToggle.isOn = true;
					break;
				case BasicAbilityType.Combat:
					survivalTabToggle.isOn = true;
					break;
			}
		}

		/// <summary>
		/// Same guards as paging left; moves Craft to Survival to Combat.
		/// </summary>
		private void OnUIEventPageRight()
		{
			if (uiGashaponMachine.gameObject.activeSelf)
				return;
			if (confirmPanel.gameObject.activeSelf)
			{
				return;
			}

			switch (_currentState.SkillType)
			{
				case BasicAbilityType.Craft:
					survivalTabToggle.isOn = true;
					break;
				case BasicAbilityType.Survival:
					combatTabToggle.isOn = true;
					break;
				case BasicAbilityType.Combat:
					// Paging right from Combat wraps back to Craft, only on keyboard and mouse.
					if (InputService.CurrentInputDevice == InputDeviceModel.KeyboardAndMouse)
					{
						craftTabToggle.isOn = true;
					}
					break;
			}
		}

		/// <summary>
		/// Keyboard or pad shortcut for drawing; it only works while Refresh shows the learn
		/// button, i.e. at least 100 exp and an unlearned advanced skill.
		/// </summary>
		private void OnUIEventUpgrade()
		{
			if (uiGashaponMachine.gameObject.activeSelf)
				return;
			if(!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.learn))
				return;

			OnLearnButtonClick();
		}

		/// <summary>
		/// Drawing needs the character present, not marked as having left, and not sick; each
		/// failure shows the same tip.
		/// </summary>
		private static bool CheckCodyStatus()
		{
			var cody = CharacterService.GetCody();
			if (cody == null || GameCharacter.CodyService.HasLeave)
			{
				UIService.ShowHudTip(Language.GetTheTranslation("UI/CodySkill_Advanced_NotAside"));
				return false;
			}

			if (cody.IsSickness)
			{
				UIService.ShowHudTip(Language.GetTheTranslation("UI/CodySkill_Advanced_NotAside"));
				return false;
			}

			return true;
		}

		private void OnUIEventTrack()
		{
			if (uiGashaponMachine.gameObject.activeSelf)
				return;

			TrackSkill();
		}

		/// <summary>
		/// Closing is blocked while the gashapon machine is shown; a missing close callback is
		/// skipped.
		/// </summary>
		private void CloseDialog()
		{
			if (uiGashaponMachine.gameObject.activeSelf)
				return;
			_onCloseCall?.Invoke();
		}

		/// <summary>
		/// Full redraw from a snapshot: tab toggle, caches, slots, exp, learn button, light bulb,
		/// character image, headers, track button, focus and details.
		/// </summary>
		private void Refresh(UIState state)
		{
			switch (state.SkillType)
			{
				case BasicAbilityType.Craft:
					craftTabToggle.isOn = true;
					break;
				case BasicAbilityType.Survival:
					survivalTabToggle.isOn = true;
					break;
				case BasicAbilityType.Combat:
					combatTabToggle.isOn = true;
					break;
			}

			// Caches are rebuilt on every call, so indexes from an older Refresh must not be
			// reused.
			_skillGroupsCache = codyService.GetSkillGroupsByType(state.SkillType).ToArray();
			_basicSkillHandlersCache = codyService.GetSkillGroupByGroupId(state.GroupId).BasicSkills.ToArray();
			_advancedSkillHandlesCache = codyService.GetLearnedAdvancedSkills(state.SkillType).ToArray();

			RefreshSkillGroups(_skillGroupsCache);
			RefreshBasicSkills(_basicSkillHandlersCache);
			basicSkillTypeText.text = LanguageService.GetTranslation(state.GroupId);
			RefreshAdvancedSkills(_advancedSkillHandlesCache);

			// Compares the group slot whose Toggle is on with the state's group; when they differ,
			// SetIsOn(false) is called on the target slot, and -1 for no toggled slot also counts
			// as different.
			var currentIndex = Array.FindIndex(uiSkillGroups, x => x.GetComponent<Toggle>().isOn);
			var targetIndex = Array.FindIndex(_skillGroupsCache, x => x.GroupId == state.GroupId);
			if (currentIndex != targetIndex)
			{
				uiSkillGroups[targetIndex].SetIsOn(false);
			}

			var exp = 0;
			switch (state.SkillType)
			{
				case BasicAbilityType.Craft:
					exp = state.CraftExp;
					break;
				case BasicAbilityType.Survival:
					exp = state.SurvivalExp;
					break;
				case BasicAbilityType.Combat:
					exp = state.CombatExp;
					break;
			}
			
			RefreshExp(exp);
			// Learn button: needs the tab's exp at or above 100 and at least one unlearned
			// advanced skill in that tab.
			if (exp >= LearnExpThreshold && codyService.GetUnlearnedAdvancedSkills(state.SkillType).Any())
			{
				PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.learn);
			}
			else
			{
				PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.learn);
			}

			// The ratio is passed unclamped, e.g. 150 exp gives 1.5.
			uiLightBulb.SetProgress((float)exp / LearnExpThreshold);
			// All three character images are hidden, then only the current tab's image is shown.
			craftCodyImg.SetActive(false);
			survivalCodyImg.SetActive(false);
			combatCodyImg.SetActive(false);
			switch (state.SkillType)
			{
				case BasicAbilityType.Craft:
					craftCodyImg.SetActive(true);
					break;
				case BasicAbilityType.Survival:
					survivalCodyImg.SetActive(true);
					break;
				case BasicAbilityType.Combat:
					combatCodyImg.SetActive(true);
					break;
			}

			RefreshAllTopMenuExp();
			RefreshTrackBtn();
			
			// A recorded selection that became inactive or non-interactable sends focus to the
			// first basic slot; LateUpdate records the change.
			if (_currentSelection != null)
			{
				if (!_currentSelection.gameObject.activeSelf ||
				    _currentSelection.TryGetComponent(out Selectable selectable) && !selectable.interactable)
				{
					EventSystem.current.SetSelectedGameObject(uiBasicSkills[0].gameObject);
				}
			}
		
			var currentUISelection = GetSelectionStateType(_currentSelection);
			// With no skill, or with a group slot focused, the details and learn button are hidden
			// and the rest is skipped.
			if (_currentState.SkillId == string.Empty || currentUISelection == SelectionStateType.BasicSkillGroup)
			{
				skillConditionPanel.Hide();
				basicSkillDescriptionPanel.gameObject.SetActive(false);
				PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.skillPtLearn);
				return;
			}
			
			var skillUnlocked = GameCharacter.CodyService.CheckSkillUnlocked(_currentState.SkillId);
			var conditionDescriptions = GameCharacter.CodyService.GetSkill(_currentState.SkillId).GetConditionDescriptions();
			skillConditionPanel.Refresh(skillUnlocked, conditionDescriptions);

			var skill = GameCharacter.CodyService.GetSkill(_currentState.SkillId);
			if (!string.IsNullOrEmpty(_currentState.SkillId))
			{
				// The basic panel gets -1 as its level argument, while the advanced panel gets the
				// current level.
				if (!state.IsAdvanced)
				{
					basicSkillDescriptionPanel.gameObject.SetActive(true);
					basicSkillDescriptionPanel.Refresh(skill.SkillName, skill.GetDescription(GameCharacter.CodyService.GetSkillLevel(_currentState.SkillId)), LanguageService.GetTranslation(codyService.GetSkillGroupBySkillId(skill.SkillId).GroupId), skill.Icon, -1, skill.MaxLevel);
				}
				else
				{
					advancedSkillDescriptionPanel.Refresh(skill.SkillName, skill.GetDescription(GameCharacter.CodyService.GetSkillLevel(skill.SkillId)), LanguageService.GetTranslation(codyService.GetSkillGroupBySkillId(skill.SkillId)?.GroupId),skill.Icon, GameCharacter.CodyService.GetSkillLevel(skill.SkillId), skill.MaxLevel);
				}
			}

			// Remaining points, e.g. 3 granted minus 1 used gives 2; the button then shows with 2
			// unless the skill is unlocked or is a final basic skill.
			var pt = PublicSave.Instance.skillPt - GameWorldBase.Instance.usedSkillPt;
			var canLearn = pt > 0;
			var isFinalSkill = GameCharacter.CodyService.CheckIsFinalBasicSkill(skill.SkillId);
			if (skillUnlocked || !canLearn || isFinalSkill)
			{
				PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.skillPtLearn);
				return;
			}
			
			PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.skillPtLearn);
			PublicButtonController.Instance().GetSkillPtLearnController().text = string.Format(LanguageService.GetTranslation("UI/Skill/LearnWithPt"), pt);
		}

		/// <summary>
		/// Only records the change; the redraw happens in the next LateUpdate through
		/// OnStateChanged.
		/// </summary>
		private void SetState(UIState newState)
		{
			_lastState = _currentState;
			_currentState = newState;
			_stateDirty = true; // 标记状态为需要刷新
		}

		/// <summary>
		/// Updates both snapshots without marking dirty, so no redraw follows.
		/// </summary>
		private void JustSetState(UIState newState)
		{
			_lastState = _currentState;
			_currentState = newState;
		}

		#region UI 回调

		/// <summary>
		/// Only the toggle turning on counts; the first group of the tab is chosen, and
		/// OnStateChanged then resets SkillId because SkillType changed.
		/// </summary>
		public void OnCraftTabToggleChanged(bool value)
		{
			if (value)
			{
				var newState = _currentState;
				newState.SkillType = BasicAbilityType.Craft;
				var skillGroup = codyService.GetSkillGroupsByType(newState.SkillType).First();
				newState.GroupId = skillGroup.GroupId;
				SetState(newState);
			}
		}

		public void OnSurvivalTabToggleChanged(bool value)
		{
			if (value)
			{
				var newState = _currentState;
				newState.SkillType = BasicAbilityType.Survival;
				var skillGroup = codyService.GetSkillGroupsByType(newState.SkillType).First();
				newState.GroupId = skillGroup.GroupId;
				SetState(newState);
			}
		}

		public void OnCombatTabToggleChanged(bool value)
		{
			if (value)
			{
				var newState = _currentState;
				newState.SkillType = BasicAbilityType.Combat;
				var skillGroup = codyService.GetSkillGroupsByType(newState.SkillType).First();
				newState.GroupId = skillGroup.GroupId;
				SetState(newState);
			}
		}

		/// <summary>
		/// Fails when the character check fails or the pool is empty; the pool holds the tab's
		/// unlearned advanced skills and the unlearned basic skills marked
		/// EnterPoolWhenCodyIsMainPlayer.
		/// </summary>
		public void OnLearnButtonClick()
		{
			if (!CheckCodyStatus())
			{
				return;
			}
			
			var list = codyService.GetUnlearnedAdvancedSkills(_currentState.SkillType)
				.Concat(codyService.GetUnlearnedBasicSkills(_currentState.SkillType).Where(x =>
					x.EnterPoolWhenCodyIsMainPlayer)) // 这里本来是到对应等级解锁的Q技能，但现在所有角色被设计成等级为无限制，就改为和高级技能一样达到100解锁
				.Select(x => x.SkillId).ToList();

			if (list.Count == 0)
			{
				return;
			}

			// Up to three distinct ids are drawn without replacement, e.g. a pool of 2 yields 2
			// options.
			var options = new List<SkillChooseOption>();
			for (var i = 0; i < 3; i++) // 随机抽取三次
			{
				if (list.Count < 1)
				{
					break; // 提前结束循环，避免Unity.Random.Range(0,0)报错
				}

				var index = UnityEngine.Random.Range(0, list.Count);
				var skillId = list[index]; // 存储随机抽到的技能ID
				options.Add(new SkillChooseOption
					{ SkillId = skillId, Level = GameCharacter.CodyService.GetSkillLevel(skillId) + 1 }); // 因为当前技能ID是未解锁的，所以是当前级别+1
				list.RemoveAt(index); // 移除随机抽到的技能ID，避免重复随机
			}

			// The gashapon takes over: this canvas is hidden, shared buttons cleared and input
			// handed away until OnChooseConfirmed.
			uiGashaponMachine.Show(options.ToArray());
			canvasGroup.alpha = 0;
			canvasGroup.interactable = false;
			PublicButtonController.Instance().ClearPublicButtons();
			_skipUIInputCall.Invoke(true);
		}

		public void OnBackButtonClick()
		{
			CloseDialog();
		}

		/// <summary>
		/// Restores the canvas, shared buttons and input, spends 100 exp of the current tab, learns
		/// the chosen skill, then reloads all three exp values into a new state.
		/// </summary>
		public void OnChooseConfirmed(string skillId)
		{
			canvasGroup.alpha = 1f;
			canvasGroup.interactable = true;
			
			PublicButtonController.Instance().AddTrackListener(OnTrackButtonClick, true);
			PublicButtonController.Instance().AddCancelListener(OnBackButtonClick, true);
			PublicButtonController.Instance().AddLearnListener(OnLearnButtonClick, true);
			
			_skipUIInputCall.Invoke(false);
			GameCharacter.CodyService.ChangeCodyExp(_currentState.SkillType, -LearnExpThreshold);
			GameCharacter.CodyService.LearnSkill(skillId);
			
			var newState = _currentState;
			newState.CraftExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Craft);
			newState.SurvivalExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Survival);
			newState.CombatExp = GameCharacter.CodyService.GetExp(BasicAbilityType.Combat);
			SetState(newState);
		}
		
		/// <summary>
		/// The on-screen page and track buttons go through the same handlers as the keyboard and
		/// pad events.
		/// </summary>
		public void OnPageLeftButtonClick()
		{
			OnUIEventPageLeft();
		}

		public void OnPageRightButtonClick()
		{
			OnUIEventPageRight();
		}

		public void OnTrackButtonClick()
		{
			TrackSkill();
		}
        
		/// <summary>
		/// Uses world corners, where index 0 is bottom-left and 2 is top-right. The inner rect is
		/// shrunk by 10 on each side, so a slot sticking out by up to 10 units still counts as
		/// contained.
		/// </summary>
		private bool RectContainsAnother(RectTransform rct, RectTransform another)
		{
			Vector3[] v = new Vector3[4];
			rct.GetWorldCorners(v);
			Vector3[] w = new Vector3[4];
			another.GetWorldCorners(w);
			int offset = 10;
			w[0].x += offset;
			w[0].y += offset;
			w[2].x -= offset;
			w[2].y -= offset;

			return v[0].x <= w[0].x && v[0].y <= w[0].y && v[2].x >= w[2].x && v[2].y >= w[2].y;
		}
		
		#endregion

		/// <summary>
		/// Called on enable and on each device change; reads the left and right trigger labels from
		/// PlatformInputService.
		/// </summary>
		public void OnSwitchInputDevice(InputDeviceModel InputDevice)
		{
			pageLeft2Text.text = PlatformInputService.GetButtonText(ButtonDefine.LeftTrigger);
			pageRight2Text.text = PlatformInputService.GetButtonText(ButtonDefine.RightTrigger);
		}
	}
}
