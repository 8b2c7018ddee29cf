/*
 * Opens the pause dialog and the PausePage master page when pauseButtonEvent fires. Nothing opens
 * while a DreamSystem instance tests true, during screen translation, cheating or movie mode,
 * while another dialog is showing, or when inSceneBootScreen holds "SceneBootScreen".
 */
using System;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
	public class Dialog_Pause : MonoBehaviour
	{
		[SerializeField]
		private BoolReference isCheating;

		[SerializeField]
		private BoolReference anyDialogShowed;

		[SerializeField]
		private BoolReference isMovieMode;

		[SerializeField]
		private VoidEvent pauseButtonEvent;

		[SerializeField]
		private BoolReference inScreenTranslation;

		[SerializeField]
		private StringVariable inSceneBootScreen;

		private void Awake()
		{
			// Registered in Awake and removed in OnDestroy, so the pause button is handled even
			// while this component is disabled.
			this.pauseButtonEvent.Register(new Action<UnityAtoms.Void>(this.OnPauseButton));
		}

		private void OnDestroy()
		{
			this.pauseButtonEvent.Unregister(new Action<UnityAtoms.Void>(this.OnPauseButton));
		}

		private void OnPauseButton(UnityAtoms.Void a)
		{
			if (DreamSystem.Instance)
			{
				return;
			}
			if (this.inScreenTranslation)
			{
				return;
			}
			if (this.isCheating.Value)
			{
				return;
			}
			if (this.isMovieMode.Value)
			{
				return;
			}
			if (this.anyDialogShowed.Value)
			{
				return;
			}
			if (this.inSceneBootScreen.Value == "SceneBootScreen")
			{
				return;
			}
			GameUI.Instance.Dialog.Show("Dialog_Pause");
			MiniUI.UIManager instance = MiniUI.UIManager.Instance;
			// The dialog is always shown at this point, but PausePage is not reopened if it is
			// already the current master page.
			if (instance.CurrentMasterPage != null && instance.CurrentMasterPage.PageId == "PausePage")
			{
				return;
			}
			instance.OpenMasterPage("PausePage", null);
		}
	}
}
