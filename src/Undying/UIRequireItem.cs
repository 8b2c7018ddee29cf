/*
 * Shows one required item with its icon, title and coloured count. It starts hidden and becomes
 * visible only when SetupData receives a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
	public class UIRequireItem : MonoBehaviour
	{
		[SerializeField]
		private Image itemImg;

		[SerializeField]
		private Text titleText;

		[SerializeField]
		private Text countText;

		private string itemIdCache;

		private void Awake()
		{
			base.gameObject.gameObject.SetActive(false);
		}

		public void SetupData(Sprite sprite, string titleStr, string countStr, Color countColor, string itemId)
		{
			// The id is cached before the null check, so it is stored even when the row is hidden.
			itemIdCache = itemId;
			// A missing sprite hides the row and leaves its title and count text as they were.
			if (sprite == null)
			{
				base.gameObject.gameObject.SetActive(false);
				return;
			}
			base.gameObject.gameObject.SetActive(true);
			if (itemImg != null)
			{
				itemImg.sprite = sprite;
			}
			if (titleText != null)
			{
				titleText.text = titleStr;
			}
			if (countText != null)
			{
				countText.text = countStr;
				countText.color = countColor;
			}
		}

		public void DebugOnClick()
		{
		}
	}
}
