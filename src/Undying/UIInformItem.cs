/*
 * Shows one row of the inform list: an InformData's text with an optional icon, faded in or out by
 * the Animation component's clips. SetInformData does nothing when the new data has the same id.
 * NULL fades the row out, or hides it at once when relocating. Real data fades it in unless
 * relocating, pads the text with spaces and stamps the display time. The fade-in playback position
 * is saved on disable and resumed on enable, and isPlayingFadeIn stays true until FadeInDone is
 * called.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
	public class UIInformItem : MonoBehaviour
	{
		[Header("引用")]
		[SerializeField]
		private Image bgImage;

		[SerializeField]
		private Text text;

		[SerializeField]
		private Image icon;

		[SerializeField]
		private GameObject showRoot;

		[SerializeField]
		private GameObject iconBackground;

		[Header("配置")]
		[SerializeField]
		private int leftOffset;

		[SerializeField]
		private int rightOffset;

		private Animation myAnimation;

		private bool isPlayingFadeIn;

		private bool isPlayingFadeOut;

		private float timeRecordFadeIn;

		private InformData data;

		private void Awake()
		{
			myAnimation = GetComponent<Animation>();
			// Starts empty and hidden, so CheckOutOfDate reports true until data arrives.
			data = InformData.NULL;
			ShowDeactive();
		}

		private void OnEnable()
		{
			if (isPlayingFadeIn)
			{
				myAnimation["UIInformItemFadeIn"].time = timeRecordFadeIn;
				myAnimation.Play("UIInformItemFadeIn");
			}
			else if (isPlayingFadeOut)
			{
				// A row deactivated during a fade-out is hidden straight away when it is enabled
				// again.
				ShowDeactive();
			}
		}

		private void OnDisable()
		{
			if (isPlayingFadeIn)
			{
				timeRecordFadeIn = myAnimation["UIInformItemFadeIn"].time;
			}
		}

		public void SetInformData(InformData informData, bool isRelocate = false)
		{
			// Only ids are compared, so sending the same message again does not replay the fade or
			// reset its time.
			if (!(data == informData))
			{
				data = informData;
				if (informData == InformData.NULL)
				{
					if (!isRelocate)
					{
						FadeOut();
					}
					else
					{
						ShowDeactive();
					}
				}
				else
				{
					// A row that is fading out fades back in when new data arrives, even during a
					// relocation.
					if (isPlayingFadeOut)
					{
						isPlayingFadeOut = false;
						FadeIn();
					}
					else if (!isRelocate)
					{
						FadeIn();
					}
					StringBuilder stringBuilder = new StringBuilder();
					if (!string.IsNullOrEmpty(data.des))
					{
						if (data.sprite != null)
						{
							// The left padding only goes in when there is an icon, to leave room
							// for it. For example, a leftOffset of 3 with "Hi" gives "   Hi"
							// followed by rightOffset spaces.
							for (int i = 0; i < leftOffset; i++)
							{
								stringBuilder.Append(" ");
							}
						}
						stringBuilder.Append(data.des);
						for (int j = 0; j < rightOffset; j++)
						{
							stringBuilder.Append(" ");
						}
					}
					text.text = stringBuilder.ToString();
					if (informData.sprite == null)
					{
						icon.gameObject.SetActive(false);
					}
					else
					{
						icon.gameObject.SetActive(true);
						icon.sprite = data.sprite;
					}
					// When relocating, the time in the incoming data is kept, so the row's age is
					// not reset.
					if (!isRelocate)
					{
						data.time = Time.time;
					}
					if (iconBackground != null)
					{
						iconBackground.SetActive(informData.sprite != null);
					}
				}
				// The layout is rebuilt at once so the background fits the new text in the same
				// frame.
				LayoutRebuilder.ForceRebuildLayoutImmediate(bgImage.rectTransform);
			}
		}

		public InformData GetInformData()
		{
			return data;
		}

		public bool CheckOutOfDate()
		{
			if (data == InformData.NULL)
			{
				return true;
			}
			// The row is out of date once its age passes InformSystem's lifeTime.
			return Time.time - data.time > InformSystem.Instance.lifeTime;
		}

		public bool CheckIsShow()
		{
			return showRoot.activeSelf || isPlayingFadeIn;
		}

		public void ShowDeactive()
		{
			isPlayingFadeOut = false;
			showRoot.SetActive(false);
		}

		public void ShowActive()
		{
			showRoot.SetActive(true);
		}

		public void FadeIn()
		{
			isPlayingFadeIn = true;
			ShowActive();
			myAnimation.Play("UIInformItemFadeIn");
		}

		public void FadeInDone()
		{
			isPlayingFadeIn = false;
		}

		public void FadeOut()
		{
			isPlayingFadeOut = true;
			myAnimation.Play("UIInformItemFadeOut");
		}
	}
}
