/*
 * Sizes two bars as fractions of the mask's full width. The mask shows originValue minus
 * deltaValue and the sub-bar shows originValue, so the gap between them marks the change.
 */
using UnityEngine;
public class UIHorizontalProgress : MonoBehaviour
{
    [SerializeField]
    RectTransform subBar;
    [SerializeField]
    RectTransform mask;

    float maxHeight;
    float maxWidth;

    void Awake()
    {
        maxHeight = mask.GetComponent<RectTransform>().sizeDelta.y;
        maxWidth = mask.GetComponent<RectTransform>().sizeDelta.x;

        if (subBar != null)
            subBar.sizeDelta = new Vector2(maxWidth, maxHeight);
    }

    /// <param name="originValue">原始值，统一除数</param>
    /// <param name="deltaValue">变化值，小于原始值</param>
    public void SetValue(float originValue  , float deltaValue)
    {
        // Rereads the full size if SetValue runs before Awake or the mask had zero size.
        if(maxWidth == 0 || maxHeight == 0)
        {
            maxHeight = mask.GetComponent<RectTransform>().sizeDelta.y;
            maxWidth = mask.GetComponent<RectTransform>().sizeDelta.x;
        }

        // Example: originValue 0.8 and deltaValue 0.3 make the mask half of maxWidth and the
        // sub-bar 0.8 of it.
        mask.sizeDelta = new Vector2(maxWidth * Mathf.Clamp01((originValue - deltaValue)), maxHeight);
        subBar.sizeDelta = new Vector2(maxWidth * originValue, maxHeight);
    }
}
