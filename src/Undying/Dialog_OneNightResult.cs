/*
 * Shows the result of a night's sleep. BaseUI hands a SleepInfo to OnReceiveData, which fills in
 * the event message, the rescue countdown, the sleep-quality text, colour and icon, and the
 * recovery markers, then calls Refresh to set the result image, the day and the clock. Submit
 * input comes from the next-day button or from UISystem.SubmitEvent, and it is ignored until the
 * dialog has been enabled for one unscaled second. An accepted submit calls Continue while the
 * enemy-upgrade alert is hidden; if the current difficulty's zombie stats changed, Continue shows
 * the alert, and otherwise it hides the dialog. A submit while the alert is showing hides the
 * dialog, and OnDisable resets the alert so it starts hidden next time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SF;
using Undying.Service;
using Undying.UI;
using Undying.World;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
	public class Dialog_OneNightResult : MonoBehaviour
	{
		[SerializeField]
		private Text dayText;

		[SerializeField]
		private Text dayTime;

		[SerializeField]
		private Text leaveTimeText;

		[SerializeField]
		private Button nextDay;

		[SerializeField]
		private Text randomEventMsg;

		[SerializeField]
		private Image resultImage;

		[SerializeField]
		private Sprite zombieInfestationSprite;

		[SerializeField]
		private Sprite sleepWellSprite;

		[Header("MainText")]
		[SerializeField]
		private Text text_mainResult;

		/// <summary>
		/// Index 0 is used for a good night's sleep and index 1 for a poor one, so the array needs
		/// at least two entries.
		/// </summary>
		[SerializeField]
		private Color[] color_mainResult;

		[Header("Msg")]
		[SerializeField]
		private Dialog_OneNightResult.SleepMsg msg_BaseSleep;

		[SerializeField]
		private Dialog_OneNightResult.SleepMsg msg_ExtraFood;

		[SerializeField]
		private Dialog_OneNightResult.SleepMsg msg_ExtraWater;

		[SerializeField]
		private GameObject msg_RecoverHp;

		[SerializeField]
		private GameObject msg_RecoverHealth;

		[Header("cache")]
		[SerializeField]
		private Sprite sprite_success;

		[SerializeField]
		private Sprite sprite_fail;

		[Header("EnemyUpgrade")]
		[SerializeField]
		private GameObject enemyUpgradeAlert;

		[SerializeField]
		private Image enemyUpgradeAlertBackground;

		private List<AttributeChangeInfo> momAttrChangeInfos;

		private List<AttributeChangeInfo> sonAttrChangeInfos;

		private AttributeChangeInfo[] additionalChangeInfos;

		/// <summary>
		/// Counts unscaled seconds since the dialog was enabled, so it keeps running while the time
		/// scale is zero and gates OnSubmit at one second.
		/// </summary>
		private float timer;

		private void Awake()
		{
			// Registered in Awake rather than OnEnable, so the handler is added once no matter how
			// often the dialog is shown.
			base.GetComponent<BaseUI>().AddReciveDataHandler(new BaseUI.OnReciveData(this.OnReceiveData));
			this.nextDay.onClick.AddListener(new UnityAction(this.OnSubmit));
		}

		private void OnEnable()
		{
			// The subscription lasts only while the dialog is enabled, so a hidden dialog ignores
			// global submits. Resetting the timer here restarts the one-second gate every time the
			// dialog is shown.
			UISystem.SubmitEvent += this.OnSubmit;
			this.timer = 0f;
		}

		private void OnDisable()
		{
			UISystem.SubmitEvent -= this.OnSubmit;
			// This reset matters because OnSubmit reads enemyUpgradeAlert.activeSelf to tell
			// whether the alert step has already been shown.
			this.enemyUpgradeAlert.SetActive(false);
			this.enemyUpgradeAlertBackground.enabled = false;
		}

		public void OnSubmit()
		{
			// A submit that arrives 0.4 s after the dialog opened does nothing; one that arrives
			// at 1.2 s is handled.
			if (this.timer < 1f)
			{
				return;
			}
			if (!this.enemyUpgradeAlert.activeSelf)
			{
				this.Continue();
				return;
			}
			GameUI.Instance.Dialog.Hide("Dialog_OneNightResult");
			SoundsManager.PlayMenuHighLightSound();
		}

		private void Update()
		{
			// The HUD is hidden again every frame while the dialog is active, which overrides
			// anything that re-shows it meanwhile.
			GameUI.Instance.HideHUD();
			this.timer += Time.unscaledDeltaTime;
		}

		public void Refresh(bool sleepWell)
		{
			if (sleepWell)
			{
				this.resultImage.sprite = this.sleepWellSprite;
			}
			else
			{
				this.resultImage.sprite = this.zombieInfestationSprite;
			}
			// Both fields are left-padded to two digits: hour 7 and minute 5 become "07:05".
			// Values that already have two or more digits are left unchanged.
			string hourText = TimeService.GetCurrentHour().ToString();
			if (hourText.Length < 2)
			{
				int missingHourDigits = 2 - hourText.Length;
				for (int i = 0; i < missingHourDigits; i++)
				{
					hourText = "0" + hourText;
				}
			}
			string minuteText = TimeService.GetCurrentMinutes().ToString();
			if (minuteText.Length < 2)
			{
				int missingMinuteDigits = 2 - minuteText.Length;
				for (int j = 0; j < missingMinuteDigits; j++)
				{
					minuteText = "0" + minuteText;
				}
			}
			this.dayText.text = string.Format("{0}", TimeService.GetCurrentDay());
			this.dayTime.text = hourText + ":" + minuteText;
		}

		public void Continue()
		{
			int currentDay = TimeService.GetCurrentDay();
			// OnSubmit routes here only while the alert is hidden. Playing "ShowAlert" from
			// normalized time 0 restarts the animation from its beginning.
			if (this.CheckEnemyUpgrade(currentDay))
			{
				this.enemyUpgradeAlert.SetActive(true);
				this.enemyUpgradeAlertBackground.enabled = true;
				this.enemyUpgradeAlert.GetComponent<Animator>().Play("ShowAlert", 0, 0f);
				return;
			}
			GameUI.Instance.Dialog.Hide("Dialog_OneNightResult");
			SoundsManager.PlayMenuHighLightSound();
		}

		public bool CheckEnemyUpgrade(int day)
		{
			// Compares this day's stats with the entry from GetLastData(day) for the current
			// difficulty only. A difference in Hp, Attack or Tough counts as an upgrade, and any
			// difficulty other than Easy, Normal or Hard returns false.
			ZombieCombatData data = SingletonData.ZombieCombatDatabase.GetData(day);
			ZombieCombatData lastData = SingletonData.ZombieCombatDatabase.GetLastData(day);
			DifficultyType currentDifficulty = DifficultyService.GetCurrentDifficulty();
			if (currentDifficulty != DifficultyType.Easy)
			{
				if (currentDifficulty != DifficultyType.Normal)
				{
					if (currentDifficulty == DifficultyType.Hard)
					{
						if (data.HardHp != lastData.HardHp || data.HardAttack != lastData.HardAttack || data.HardTough != lastData.HardTough)
						{
							return true;
						}
					}
				}
				else if (data.NormalHp != lastData.NormalHp || data.NormalAttack != lastData.NormalAttack || data.NormalTough != lastData.NormalTough)
				{
					return true;
				}
			}
			else if (data.EasyHp != lastData.EasyHp || data.EasyAttack != lastData.EasyAttack || data.EasyTough != lastData.EasyTough)
			{
				return true;
			}
			return false;
		}

		private void OnReceiveData(object[] args)
		{
			// args[0] must be a SleepInfo. A null or any other type throws before any UI is
			// changed.
			SleepInfo sleepInfo = args[0] as SleepInfo;
			if (sleepInfo == null)
			{
				throw new ArgumentNullException("sleepInfo");
			}
			this.momAttrChangeInfos = sleepInfo.AnlingAttributeChangeInfos;
			this.additionalChangeInfos = sleepInfo.AdditionalAttributeChangeInfos;
			// An event type not listed here leaves randomEventMsg with its previous text, and that
			// text is then copied into msg_BaseSleep below.
			switch (sleepInfo.EventType)
			{
			case ZombieEventType.ZombieInfestation:
				// When facilityNameTerm is set, the term is translated and inserted into the
				// damaged-facility format string instead of using the generic infestation text.
				if (string.IsNullOrEmpty(sleepInfo.facilityNameTerm))
				{
					this.randomEventMsg.text = LanguageService.GetTranslation("UI_RestEvent_Zombie_Infestation");
				}
				else
				{
					this.randomEventMsg.text = string.Format(LanguageService.GetTranslation("UI/ZombieRestBrokenHouseL1"), LanguageService.GetTranslation(sleepInfo.facilityNameTerm));
				}
				break;
			case ZombieEventType.PeaceNight:
				this.randomEventMsg.text = LanguageService.GetTranslation("UI_RestEvent_Zombie_PeaceNight");
				break;
			case ZombieEventType.DefendSuccessAndBreakWindow:
				this.randomEventMsg.text = LanguageService.GetTranslation("UI_RestEvent_Zombie_DefendSuccessBreak");
				break;
			case ZombieEventType.DefendSuccess:
				this.randomEventMsg.text = LanguageService.GetTranslation("UI_RestEvent_Zombie_DefendSuccess");
				break;
			}
			if (GameWorldBase.Instance.showRescueDay)
			{
				// For example, day 12 shows a countdown of 48.
				int daysUntilRescue = 60 - TimeService.GetCurrentDay();
				this.leaveTimeText.text = string.Format(Language.GetTheTranslation("UI_RestEvent_CountDown_RescueDay"), daysUntilRescue);
				this.leaveTimeText.gameObject.SetActive(true);
			}
			else
			{
				this.leaveTimeText.gameObject.SetActive(false);
			}
			bool sleepWell = sleepInfo.SleepWell;
			bool recoverHp = sleepInfo.RecoverHp;
			bool recoverHealth = sleepInfo.RecoverHealth;
			this.text_mainResult.text = (sleepWell ? Language.GetTheTranslation("UI/SleepAPFull") : Language.GetTheTranslation("UI/SleepAPNotFull"));
			this.text_mainResult.color = (sleepWell ? this.color_mainResult[0] : this.color_mainResult[1]);
			this.msg_BaseSleep.image_success.sprite = (sleepWell ? this.sprite_success : this.sprite_fail);
			// This line must come after the switch so that the copied text is the message just
			// chosen. Dream nights then overwrite it.
			this.msg_BaseSleep.text_content.text = this.randomEventMsg.text;
			this.msg_BaseSleep.gameObject_status.gameObject.SetActive(false);
			if (sleepInfo.IsFromDream)
			{
				this.msg_BaseSleep.text_content.text = LanguageService.GetTranslation("UI/DreamNightMessage");
			}
			this.msg_RecoverHp.SetActive(recoverHp);
			this.msg_RecoverHealth.SetActive(recoverHealth);
			Debug.Log("昨晚睡得好吗：" + sleepWell.ToString());
			// Called last so the image and clock match this sleep result.
			this.Refresh(sleepWell);
		}

		private string GetSign(float value)
		{
			if (value >= 0f)
			{
				return "+";
			}
			return "-";
		}

		[Serializable]
		public class SleepMsg
		{
			public GameObject gameObject;

			public Image image_success;

			public Text text_content;

			public GameObject gameObject_status;
		}
	}
}
