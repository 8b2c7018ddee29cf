/*
 * Drives the in-game pause dialog. Opening it pauses background music, plays the "open" animation
 * and rebuilds a keyboard and mouse button group with its first button selected. Closing it
 * through resume, cancel or a confirmed return to the main menu unpauses music, hides
 * "Dialog_Pause" and closes the page. OnInit wires each child HorverButton to a handler by name
 * once, while the button group is refreshed on every open. Update redraws a minutes:seconds
 * countdown and toggles a tip each frame from shared game settings. Sub-pages open through
 * UIManager and cover this page, which hides itself until uncovered.
 */
using MiniUI;
using UnityEngine;
using Undying.GameSystem;

namespace Undying
{
	public class PausePage : UIPage
	{
		[SerializeField]
		private MouseKeyButtonGroup _buttonGroup;
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private GameObject _bugReportBtn;
		[SerializeField]
		private GameObject _debugConsoleBtn;
		[SerializeField]
		private GameObject BELNEZACountDown;
		[SerializeField]
		private UnityEngine.UI.Text countDownTime;
		[SerializeField]
		private GameObject kolTip;

		/// <summary>
		/// Captured in OnInit so InitButtonGroup can toggle its NamedObj by game mode on each open;
		/// it stays null if no child is named "btnDifficulty".
		/// </summary>
		HorverButton _btnDifficulty;
		void Update()
		{
			if (SingletonData.GameSetting.isBELNEZA)
			{
				float second = World.GameWorldBase.Instance.BELNEZACountDownTime;
				// The cast happens before dividing, so fractions are dropped: 125.7 seconds
				// becomes 125, giving 2 and 5, shown as "02:05".
				int min = (int)second / 60;
				int sec = (int)second % 60;
				countDownTime.text = min.ToString("D2") + ":" + sec.ToString("D2");
			}
			// Runs every frame whether or not the countdown mode is on.
			kolTip.SetActive(SingletonData.GameSetting.isKOL);
		}
		public override void OnInit()
		{
			_debugConsoleBtn?.SetActive(false);

			// Passing true includes inactive children, so buttons hidden at this moment still get
			// listeners; names not listed in the switch get none.
			var buttons = gameObject.GetComponentsInChildren<HorverButton>(true);
			foreach (var b in buttons)
			{
				string name = b.GetName();
				switch (name)
				{
					case "btnResume":
						b.Button.onClick.AddListener(OnResume);
						break;
					case "btnLoadSave":
						b.Button.onClick.AddListener(OnLoadSave);
						break;
					case "btnSetting":
						b.Button.onClick.AddListener(OnSetting);
						break;
					case "btnCostumes":
						b.Button.onClick.AddListener(OnCostumes);
						break;
					case "btnMainMenu":
						b.Button.onClick.AddListener(OnMainMenu);
						break;
					case "btnDifficulty":
						b.Button.onClick.AddListener(OnDifficulty);
						_btnDifficulty = b;
						break;
				}
			}

			// Panel visibility is set once here, while its text keeps refreshing in Update.
			BELNEZACountDown.SetActive(SingletonData.GameSetting.isBELNEZA);
		}

		private void InitButtonGroup()
		{
			// Runs before the buttons are gathered, and that call only finds active objects, so
			// this visibility change is reflected in the group.
			_btnDifficulty.NamedObj.SetActive(Service.GameStateService.CurrentGameMode == GameModeType.Endless);

			var buttons = gameObject.GetComponentsInChildren<HorverButton>();
			// Cleared first because this runs on every open, so each open starts from an empty
			// group.
			_buttonGroup.Clear();
			for (int i = 0; i < buttons.Length; i++)
			{
				var button = buttons[i];
				_buttonGroup.AddButton(button);
			}
		}

		public override void OnOpen()
		{
			PauseAllSounds();
			_animator?.Play("open");
			// The group must be rebuilt before SelectFirst so selection lands on a button that
			// exists now.
			InitButtonGroup();
			_buttonGroup.SelectFirst();
		}
		public void OnOpenAnimationFinish()
		{
			IsOpened = true;
		}
		public override void OnCorvered()
		{
			// Covering by a sub-page deactivates the whole page, so Update also stops until it is
			// uncovered.
			gameObject.SetActive(false);
		}
		public override void OnUnCorvered()
		{
			gameObject.SetActive(true);
			// Restores the previous selection instead of jumping back to the first button.
			_buttonGroup.ReselectCurrent();
		}
		public override void OnCancelButton()
		{
			OnBack();
		}
		public override void OnNavigateButton(int dirx, int diry)
		{
			// Horizontal input is ignored; only vertical input moves through the list.
			if (diry != 0)
			{
				_buttonGroup.OnNavigateButton(0, diry);
			}
		}
		public override void OnSubmitButton()
		{
			// Submit runs the selected button's OnClick, the same path as a mouse click.
			_buttonGroup.CurrentSelectedButton.OnClick();
		}

		public void OnResume()
		{
			OnBack();
		}

		public void OnLoadSave()
		{
			UIManager.Instance.OpenDialogPage("LoadSave", LoadSaveMenuPage.Mode.StoryModeLoadSave);
		}

		public void OnSetting()
		{
			UIManager.Instance.OpenDialogPage("Setting", null);
		}

		public void OnCostumes()
		{
			UIManager.Instance.OpenDialogPage("Costumes", null);
		}

		public void OnMainMenu()
		{
			string msg = Language.GetTheTranslation("UI/Pause/BackMenuWarning");
			// The callback runs only on confirmation; passing null for cancel means declining does
			// nothing.
			UIManager.Instance.ShowConfirmBox(msg, () =>
			{
				// The pause is closed first, which unpauses music, before inheritSave is cleared
				// and the main menu is loaded.
				OnBack();
				GameBoot.inheritSave = null;
				Service.GameOverService.BackToMainMenu();
			}, null);
		}

		public void OnDifficulty()
		{
			UIManager.Instance.OpenDialogPage("DifficulityChooseEndless", DifficulityChooseEndlessPage.Mode.View);
		}

		public void OnBack()
		{
			// Music is unpaused before the dialog is hidden and the page closed, on every exit
			// path that goes through here.
			UnPauseAllSounds();
			GameUI.Instance.Dialog.Hide("Dialog_Pause");

			Close();
		}

		void PauseAllSounds()
		{
			Sound.SoundConfig.SetPauseBGM(true);
		}

		void UnPauseAllSounds()
		{
			Sound.SoundConfig.SetPauseBGM(false);
		}

		public void OnOpenBugReport()
		{
			UIManager.Instance.OpenDialogPage("BugReport", null);
		}

		public void OnDebugConsole()
		{
			ConsoleSystem.OpenConsole();
		}
	}
}
