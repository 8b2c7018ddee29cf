/*
 * Previews the SaveItem passed as the open parameter. On submit it asks the open "Save" page to
 * save and then close with info, and does nothing if no such page is found. Cancel just closes
 * this page.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
	public class SaveConfirmPage : UIPage
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private LoadSaveItem _saveItem;

		public override void OnOpen()
		{
			var save = (SaveItem)uiPageOpenParam;
			_saveItem.SetSaveItem(save.id, save, false);
			_animator?.Play("open");
		}

		public void OnOpenAnimationFinish()
		{
			IsOpened = true;
		}

		public override void OnCancelButton()
		{
			Close();
		}

		public override void OnSubmitButton()
		{
			var savePage = UIManager.Instance.FindPage("Save") as SavePage;
			savePage?.Save();
			if (savePage == null)
			{
				return;
			}
			savePage.CloseAndShowInfo();
		}
	}
}
