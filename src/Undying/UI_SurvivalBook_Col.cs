/*
 * A pooled column with a title and a fixed set of tag option slots, filled by the bench dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
	public class UI_SurvivalBook_Col: MonoBehaviour
	{
		[SerializeField] Text text_Title;
		[SerializeField] public UI_TagOption[] options;
		
		public void SetTitle(string content)
		{
			text_Title.text = content;
		}
	}
}
