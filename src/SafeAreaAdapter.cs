/*
 * Once at start, stretches this RectTransform's anchors to the screen's safe area. The anchors are
 * left untouched when the safe area covers the whole screen.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SafeAreaAdapter : MonoBehaviour 
{
	void Start () 
	{
		var safeArea = Screen.safeArea;
		if (safeArea.x == 0 && safeArea.width == Screen.width && safeArea.y == 0 && safeArea.height == Screen.height)
		{
			return;
		}

		var rectTransform = GetComponent<RectTransform>();
		var anchorMin = new Vector2();
		// Anchors are fractions of the screen: a safe area starting at x 100 with width 2200 on a
		// screen 2400 wide gives anchors from 0.042 to 0.958.
		anchorMin.x = safeArea.x / Screen.width;
		anchorMin.y = safeArea.y / Screen.height;
		rectTransform.anchorMin = anchorMin;
		var anchorMax = new Vector2();
		anchorMax.x = (safeArea.x + safeArea.width) / Screen.width;
		anchorMax.y = (safeArea.y + safeArea.height) / Screen.height;
		rectTransform.anchorMax = anchorMax;
	}
}
