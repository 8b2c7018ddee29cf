/*
 * Runs a three-digit combination dialog for a password box. OnReceiveData resets all three digits
 * to 0 and selects the first one, waits about 0.2 unscaled seconds, then stores the
 * PasswordBoxBehaviour and an optional callback from args; until that point behaviour is null, so
 * OnSubmit does nothing. OnNavigate records the stick direction, and Update applies it through
 * NavigateUpdate with a 0.1-second gap between steps: left and right move the selection, up and
 * down change the selected digit. A correct code unlocks the behaviour, closes the dialog and
 * invokes the callback. A wrong code swaps to the wrong-password panel, which the next submit or
 * cancel dismisses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SF;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
	public class Dialog_PasswordBox : MonoBehaviour, IInputDeviceChangeListener
	{
		[SerializeField]
		private List<UIPasswordNum> passNums;

		[SerializeField]
		private GameObject passwordPanel;

		[SerializeField]
		private GameObject wrongPasswordPanel;

		[SerializeField]
		private ButtonController btn_submit;

		[SerializeField]
		private ButtonController btn_cancel;

		/// <summary>
		/// The unscaled time before which OnNavigate ignores input. Starting at -1 lets the first
		/// input through immediately.
		/// </summary>
		private float navigateTimer = -1f;

		private Action onBoxOpenAction;

		private PasswordBoxBehaviour behaviour;

		private int currNumIndex;

		private Direction lastNavigateDirection;

		private void Awake()
		{
			base.GetComponent<BaseUI>().AddReciveDataHandler(new BaseUI.OnReciveData(this.OnReceiveData));
			this.btn_submit.AddListener(new UnityAction(this.OnSubmit));
			this.btn_cancel.AddListener(new UnityAction(this.OnCancel));
		}

		private void Start()
		{
			this.OnInitInputDeviceListen();
		}

		private void OnEnable()
		{
			UISystem.SubmitEvent += this.OnSubmit;
			UISystem.CancelEvent += this.OnCancel;
			UISystem.NavigateEvent += this.OnNavigate;
			this.lastNavigateDirection = Direction.None;
		}

		private void OnDisable()
		{
			UISystem.SubmitEvent -= this.OnSubmit;
			UISystem.CancelEvent -= this.OnCancel;
			UISystem.NavigateEvent -= this.OnNavigate;
		}

		private void OnInitInputDeviceListen()
		{
			this.OnSwitchInputDevice(InputService.CurrentInputDevice);
			InputService.RegisterInputDeviceChangeListener(this);
		}

		private void OnDestroy()
		{
			InputService.UnregisterInputDeviceChangeListener(this);
		}

		/// <summary>
		/// The wait loop spans several frames, and OnSubmit returns early during it because
		/// behaviour is null. The method indexes passNums 0 to 2, so the list needs at least three
		/// entries.
		/// </summary>
		private async void OnReceiveData(object[] args)
		{
			this.behaviour = null;
			this.passwordPanel.SetActive(true);
			this.wrongPasswordPanel.SetActive(false);
			this.passNums[0].Num = 0;
			this.passNums[1].Num = 0;
			this.passNums[2].Num = 0;
			this.currNumIndex = 0;
			this.passNums[0].SetSelect(true);
			this.passNums[1].SetSelect(false);
			this.passNums[2].SetSelect(false);
			float timer = 0f;
			while (timer < 0.2f)
			{
				timer += Time.unscaledDeltaTime;
				await Task.Yield();
			}
			this.behaviour = (args[0] as PasswordBoxBehaviour);
			this.onBoxOpenAction = (args[1] as Action);
			// The "Open" translation is formatted with an empty string filling its placeholder.
			this.btn_submit.text = string.Format(LanguageService.GetTranslation("Open"), string.Empty);
		}

		private void Close()
		{
			GameUI.Instance.Dialog.Hide("Dialog_PasswordBox");
		}

		public void OnSubmit()
		{
			if (this.behaviour == null)
			{
				return;
			}
			// While the wrong-password panel is showing, submit only returns to the entry panel
			// and does not retry the code; the digits entered are kept.
			if (!this.passwordPanel.activeSelf)
			{
				this.passwordPanel.SetActive(true);
				this.wrongPasswordPanel.SetActive(false);
				return;
			}
			if (this.behaviour.TryPassword(this.passNums[0].Num, this.passNums[1].Num, this.passNums[2].Num))
			{
				this.behaviour.Unlock();
				this.Close();
				Action action = this.onBoxOpenAction;
				if (action != null)
				{
					action();
				}
			}
			else
			{
				this.passwordPanel.SetActive(false);
				this.wrongPasswordPanel.SetActive(true);
			}
		}

		public void OnCancel()
		{
			if (!this.passwordPanel.activeSelf)
			{
				this.passwordPanel.SetActive(true);
				this.wrongPasswordPanel.SetActive(false);
				return;
			}
			this.Close();
		}

		public void OnNavigate(Vector2 v2)
		{
			if (!this.passwordPanel.activeSelf)
			{
				return;
			}
			if (Time.unscaledTime < this.navigateTimer)
			{
				return;
			}
			// The pending direction is cleared first, so a tilt under 0.3 on both axes, or a move
			// blocked at either end, leaves nothing pending. The horizontal axis is checked first,
			// so a diagonal such as (0.5, 0.5) moves the selection right rather than changing the
			// digit.
			this.lastNavigateDirection = Direction.None;
			if (v2.x > 0.3f)
			{
				if (this.currNumIndex == this.passNums.Count - 1)
				{
					return;
				}
				this.lastNavigateDirection = Direction.Right;
			}
			else if (v2.x < -0.3f)
			{
				if (this.currNumIndex == 0)
				{
					return;
				}
				this.lastNavigateDirection = Direction.Left;
			}
			else if (v2.y > 0.3f)
			{
				this.lastNavigateDirection = Direction.Up;
			}
			else if (v2.y < -0.3f)
			{
				this.lastNavigateDirection = Direction.Down;
			}
		}

		private void NavigateUpdate()
		{
			switch (this.lastNavigateDirection)
			{
			case Direction.Up:
				this.passNums[this.currNumIndex].OnUpButton();
				break;
			case Direction.Down:
				this.passNums[this.currNumIndex].OnDownButton();
				break;
			case Direction.Left:
				this.passNums[this.currNumIndex].SetSelect(false);
				this.currNumIndex--;
				this.passNums[this.currNumIndex].SetSelect(true);
				break;
			case Direction.Right:
				this.passNums[this.currNumIndex].SetSelect(false);
				this.currNumIndex++;
				this.passNums[this.currNumIndex].SetSelect(true);
				break;
			default:
				return;
			}
			this.lastNavigateDirection = Direction.None;
			// For example, a step applied at unscaled time 10.0 means the next input is accepted
			// from 10.1, so a held stick repeats roughly every 0.1 s.
			this.navigateTimer = Time.unscaledTime + 0.1f;
		}

		/// <summary>
		/// i is not range-checked here, so the caller must pass an index within passNums.
		/// </summary>
		public void OnNumClick(int i)
		{
			this.passNums[this.currNumIndex].SetSelect(false);
			this.currNumIndex = i;
			this.passNums[this.currNumIndex].SetSelect(true);
		}

		private void Update()
		{
			this.NavigateUpdate();
		}

		public void OnSwitchInputDevice(InputDeviceModel deviceModel)
		{
		}
	}
}
