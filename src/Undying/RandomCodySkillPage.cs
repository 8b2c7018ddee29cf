/*
 * Rolls a set of random starting skills for Cody before a new game and lets the player reroll,
 * confirm or go back. On enable it finds the scene's skill center and takes the roll count from
 * the story difficulty or from the world setting. It then builds a candidate list of root,
 * single-level, assemblable skills. Skills are drawn without replacement, and each drawn skill's
 * follow-up skills join the candidates. The drawn skills are ordered by their position under the
 * skill center and spawned every 200 ms, with the buttons greyed and reroll input off until the
 * last appears. Confirm stores the ids and starts or continues the new-game flow; cancel returns
 * to difficulty selection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Undying.World;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using MiniUI;
namespace Undying
{
	public class RandomCodySkillPage : MiniUI.UIPage
	{
		[SerializeField] private InputActionProperty randomAgain;
		public int _skillAppearTime = 0;
		public int _easyModeSkillCount;
		public int _normalModeSkillCount;
		public int _hardModeSkillCount;
		public int _extremelyDifficultModeSkillCount;
		public int _skillCount = 0;
		public GameObject _skillItem;
		public Transform _parents;
		public Button _reRandom; 	//替换
		public Button _confirm;		//确认
		public Button _cancel;		//取消
		public Text _skillType;
		public Text _skillName;
		public Text _skillDescription;
		public Transform _skillInformation;

		public SkillHandlerCenter _skillsCenter;

		public GameObject _skillCenterPrefab;
		
		public SkillHandler[] _skillPool;
		
		public List<SkillHandler> _skills = new List<SkillHandler>();
		
		public SkillHandler[] SkillSibling;
		/// <summary>
		/// Static and cleared only in OnDisable, so the first-item selection at the end of
		/// InitilizedSkillsSlot happens only while it is null.
		/// </summary>
		public static Transform _currentSelectIcon = null;
		public Transform _firstSelectIcon = null;
		[SerializeField]
		private Animator _animator;
		public SkillHandler[] _codySkills;

		MainMenuPage _mainMenu;

		private bool _confirmEnable = false;
		private bool _stickEnable = false;

		private void Awake()
		{
			// Found by the instantiated object's name; used to start story mode on submit.
			_mainMenu = GameObject.Find("MainMenuPage(Clone)").transform.GetComponent<MainMenuPage>();
		}

		void Initialized()
		{
			// The child order of the skill center defines the display order that SortSkillSlot
			// applies.
			SkillSibling = _skillsCenter.transform.GetComponentsInChildren<SkillHandler>();
			
			ClearSkillPool();
			InitilizedSkillsSlot(_skillCount);
		}

		private void OnEnable()
		{
			_skillsCenter = GameObject.Find("CodySkillHandlerCenter").GetComponent<SkillHandlerCenter>();
			
			_skillPool = _skillsCenter.GetAllSkillHandlers();
			// Must come before Initialized, which rolls _skillCount skills.
			SetSkillCounts();
			
			Initialized();
			
			KeyBordEvents();
		}

		private void Start()
		{
		}

		private void OnDisable()
		{
			// Removes spawned items and candidates and unsubscribes the reroll input, so the next
			// enable starts fresh.
			ClearSkills();
			_currentSelectIcon = null;
			
			randomAgain.action.started -= RandomAgain_Button;
			randomAgain.action.Disable();
			
			_skillInformation.gameObject.SetActive(false);
		}

		public SkillHandler[] GetRandomSkills(int count)
		{
			var results = new SkillHandler[count];
			for (int i = 0; i < count; i++)
			{
				// The integer Range excludes its upper bound, so the index is always within the
				// current list.
				var index = UnityEngine.Random.Range(0, _skills.Count);
				results[i] = _skills[index];
				// Removing the pick prevents duplicates, and follow-up skills added below can be
				// drawn later in the same roll: if A has PostSkill ["B"] and three are drawn, B
				// may come second or third.
				_skills.RemoveAt(index);
				if (results[i].PostSkill.Length != 0)
				{
					for (int j = 0; j < results[i].PostSkill.Length; j++)
					{
						_skills.Add(_skillsCenter.GetSkillHandler(results[i].PostSkill[j]));
					}
				}
			}

			return results;
		}

		public void ClearSkillPool()
		{
			for (int i = 0; i < _skillPool.Length; i++)
			{
				// Only root skills with an empty PreSkill, MaxLevel 1 and Assemble set qualify;
				// matches are appended, so callers empty _skills first.
				if (_skillPool[i].PreSkill == string.Empty &&
				    _skillPool[i].MaxLevel == 1 &&
				    _skillPool[i].Assemble == true)
				{
					_skills.Add(_skillPool[i]);
				}
			}
		}

		public void SortSkillSlot(SkillHandler[] skills)
		{
			// Ascending bubble sort by sibling index, done in place on the array passed in, so
			// _codySkills itself is reordered.
			for (int i = 0; i < skills.Length - 1; i++)
			{
				for (int j = 0; j < skills.Length - i - 1; j++)
				{
					if (GetSkillSiblingIndex(skills[j].SkillId) > GetSkillSiblingIndex(skills[j + 1].SkillId))
					{
						var temp = skills[j];
						skills[j] = skills[j + 1];
						skills[j + 1] = temp;
					}
				}
			}
		}
		
		public int GetSkillSiblingIndex(string skillId)
		{
			// Returns the last child whose object name equals the id, or 0 when none matches, so
			// an unmatched skill sorts with the first child.
			var index = 0;
			
			for (int i = 0; i < SkillSibling.Length; i++)
			{
				if (SkillSibling[i].gameObject.name == skillId)
				{
					index = i;
				}
			}
			
			return index;
		}

		/// <summary>
		/// async void, with a 200 ms wait after each item including the last: for 4 skills the
		/// buttons come back about 800 ms after the call.
		/// </summary>
		public async void InitilizedSkillsSlot(int count)
		{
			//Disabled the interactable for 3 options first
			_reRandom.interactable = false;
			_confirm.interactable = false;
			_cancel.interactable = false;
			_reRandom.GetComponent<ButtonAdapter>().keyIcon.GetComponent<Image>().color = Color.gray;
			_reRandom.GetComponent<ButtonAdapter>().buttonText.GetComponent<Text>().color = Color.gray;
			_confirm.GetComponent<ButtonAdapter>().keyIcon.GetComponent<Image>().color = Color.gray;
			_confirm.GetComponent<ButtonAdapter>().buttonText.GetComponent<Text>().color = Color.gray;
			_cancel.GetComponent<ButtonAdapter>().keyIcon.GetComponent<Image>().color = Color.gray;
			_cancel.GetComponent<ButtonAdapter>().buttonText.GetComponent<Text>().color = Color.gray;

			// Reroll input stays off while items spawn, so another roll cannot start partway
			// through this one.
			randomAgain.action.started -= RandomAgain_Button;
			randomAgain.action.Disable();

			//确认
			_confirmEnable = false;
			_codySkills = GetRandomSkills(count);
			
			SortSkillSlot(_codySkills);
			
			for (int i = 0; i < _codySkills.Length; i++)
			{
				var item = Instantiate(_skillItem);
				item.transform.SetParent(_parents);
				// Scale is reset after parenting, so the item keeps unit scale under _parents.
				item.transform.localScale = Vector3.one;
				RandomCodySkillItem skillItem = item.GetComponent<RandomCodySkillItem>();
				skillItem._skillHandler = _codySkills[i];
				// Each item shares the page's info texts so it can fill them with its own skill.
				skillItem._skillType = _skillType;
				skillItem._skillName = _skillName;
				skillItem._skillDescription = _skillDescription;
				skillItem._skillInformation = _skillInformation;
				
				// Find the first selected transform
				if (i == 0)
				{
					_firstSelectIcon = skillItem.transform;
				}

				await Task.Delay(200);
				
				// Buttons are enabled only on the last item; with a count of 0 the loop never runs
				// and they stay greyed.
				if (i == _codySkills.Length - 1)
				{
					//Enabled interaction when all items spawned
					_reRandom.interactable = true;
					_confirm.interactable = true;
					_cancel.interactable = true;
					_reRandom.GetComponent<ButtonAdapter>().keyIcon.GetComponent<Image>().color = Color.white;
					_reRandom.GetComponent<ButtonAdapter>().buttonText.GetComponent<Text>().color = Color.white;
					_confirm.GetComponent<ButtonAdapter>().keyIcon.GetComponent<Image>().color = Color.white;
					_confirm.GetComponent<ButtonAdapter>().buttonText.GetComponent<Text>().color = Color.white;
					_cancel.GetComponent<ButtonAdapter>().keyIcon.GetComponent<Image>().color = Color.white;
					_cancel.GetComponent<ButtonAdapter>().buttonText.GetComponent<Text>().color = Color.white;

					randomAgain.action.started += RandomAgain_Button;
					randomAgain.action.Enable();

					//确认
					_confirmEnable = true;
					
					if (_currentSelectIcon == null)
					{
						//Initialized the first select icon and force rebuild the information layout
						_currentSelectIcon = _firstSelectIcon;
						_currentSelectIcon.GetComponent<Selectable>().Select();
						// Rebuilds the info panel layout at once so it is sized correctly right
						// after the selection.
						LayoutRebuilder.ForceRebuildLayoutImmediate(_skillInformation.GetComponent<RectTransform>());
					}
				}
			}
		}
		
		public void RandomAgain()
		{
			// ClearSkills empties the candidates, so ClearSkillPool rebuilds them fully and
			// earlier picks become drawable again.
			ClearSkills();
			ClearSkillPool();
			InitilizedSkillsSlot(_skillCount);
			_skillInformation.gameObject.SetActive(false);
		}

		public void ClearSkills()
		{
			foreach (var button in _parents.transform.GetComponentsInChildren<RandomCodySkillItem>())
			{
				Destroy(button.gameObject);
			}
			_skills.Clear();
			// Entries are set to null but the length is kept; InitilizedSkillsSlot then assigns a
			// new array.
			Array.Clear(_codySkills, 0, _codySkills.Length);
			_skillInformation.gameObject.SetActive(false);
		}
		public void OnOpenAnimationFinish()
		{
			IsOpened = true;
		}

		public override void OnOpen()
		{
			_animator?.Play("open");
		}


		/// <summary>
		/// 根据模式获取随机能力数量
		/// </summary>
		public void SetSkillCounts()
		{
			// Story mode uses the per-difficulty inspector counts, and any other mode reads the
			// world setting; a difficulty not in the switch leaves _skillCount unchanged.
			if (GameBoot.DifficultySelectGameModeType == GameModeType.Story)
			{
				switch (MainMenuScreen.DifficultyType)
				{
					case DifficultyType.Easy:
						_skillCount = _easyModeSkillCount;
						break;
					case DifficultyType.Normal:
						_skillCount = _normalModeSkillCount;
						break;
					case DifficultyType.Hard:
						_skillCount = _hardModeSkillCount;
						break;
					case DifficultyType.Extremely_difficult:
						_skillCount = _extremelyDifficultModeSkillCount;
						break;
				}
			}
			else
			{
				_skillCount = GameBoot.DifficultyWorldSetting.GetSettingValue(SettingType.RandomCodySKillStartOnNewGame);
			}
		}

		public override void OnSubmitButton()
		{
			//确认
			if (!_confirmEnable)
				return;
			
			// Modes other than Story and Endless do nothing on submit.
			switch (GameBoot.DifficultySelectGameModeType)
			{
				case GameModeType.Story:
					InitWorldSetting();
					_mainMenu.StartNewGameStoryMode();
					break;
				case GameModeType.Endless:
					UIManager.Instance.ShowConfirmBox(Language.GetTheTranslation("UI/MainMenu/EndlessMode/DiffiOption/Confirm"), () =>
					{
						DoSubmit();
					}, null);
					break;
			}
		}

		public void DoSubmit()
		{
			// The skills are written before the dialog closes and slot selection opens.
			InitWorldSetting();
			//选择槽位
			UIManager.Instance.CloseDialog(this);
			UIManager.Instance.OpenDialogPage("LoadSave", LoadSaveMenuPage.Mode.EndlessModeNewSelectSlot);
		}

		public void InitWorldSetting()
		{
			// Ids are taken in the sorted display order.
			string[] skills = new string[_codySkills.Length];
			for (int i = 0; i < skills.Length; i++)
			{
				skills[i] = _codySkills[i].SkillId;
			}

			// SetCodySkills returns a value, which is stored back into the shared setting.
			GameBoot.DifficultyWorldSetting = GameBoot.DifficultyWorldSetting.SetCodySkills(skills);
		}

		public override void OnCancelButton()
		{
			//确认
			if (!_confirmEnable)
				return;
			
			// Each mode returns to its own difficulty page; other modes do nothing.
			switch (GameBoot.DifficultySelectGameModeType)
			{
				case GameModeType.Story:
					UIManager.Instance.CloseDialog(this);
					UIManager.Instance.OpenDialogPage("DifficulityChoose", null);
					break;
				case GameModeType.Endless:
					UIManager.Instance.CloseDialog(this);
					UIManager.Instance.OpenDialogPage("DifficulityChooseEndless", DifficulityChooseEndlessPage.Mode.Choose);
					break;
			}
		}

		public void KeyBordEvents()
		{
		}

		/// <summary>
		/// Input callback for the reroll action; it is subscribed only after spawning finishes and
		/// does the same work as RandomAgain.
		/// </summary>
		public void RandomAgain_Button(InputAction.CallbackContext context)
		{
			ClearSkills();
			ClearSkillPool();
			InitilizedSkillsSlot(_skillCount);
			_skillInformation.gameObject.SetActive(false);
		}
	}
}
