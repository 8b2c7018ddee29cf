/*
 * One entry in the tutorial list. It shows a translated name, toggles its highlight and tutorial
 * panel on select and deselect, and scrolls the shared content so the selected entry stays within
 * a 600-unit span. SetUpData must run before any selection: it caches the entry height, the
 * content's VerticalLayoutGroup padding and spacing, and the content's starting y.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TutorialItem : MonoBehaviour,ISelectHandler, IDeselectHandler
{
    [SerializeField] private Text TutorialName;
    [SerializeField] private Image selectedImage;
    private Transform content;
    private GameObject tutorialPanel;
    private int index;
    private float height;
    private int contentPaddingTop;
    private float contentSpacing;
    private float basicContentY;

    public void SetUpData(string tutorialId, GameObject panel, Transform content,int index)
    {
        TutorialName.text = Language.GetTheTranslation("UI_" + tutorialId);
        tutorialPanel = panel;
        this.content = content;
        this.index = index;

        height = GetComponent<RectTransform>().rect.height;
        var layouts = content.GetComponent<VerticalLayoutGroup>();
        contentPaddingTop = layouts.padding.top;
        contentSpacing = layouts.spacing;
        basicContentY = content.localPosition.y;
    }


    public void OnSelect(BaseEventData data)
    {
        selectedImage.enabled = true;
        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(true);
        }
        // basicY is how far the content has moved from its starting position.
        var basicY = content.localPosition.y - basicContentY;
        var tempY = GetContentY(index);
        // If the entry is at or above the current offset, the content moves so the previous
        // entry's bottom sits at the offset. If it is 600 or more below, the content moves so the
        // entry's bottom sits 600 below.
        if(tempY <= basicY)
        {
            //左上偏移
            content.localPosition = new Vector3(0, basicContentY + GetContentY(index - 1), 0);
        }
        else if(tempY >= basicY + 600)
        {
            //右下偏移
            content.localPosition = new Vector3(0, basicContentY + tempY - 600, 0);
        }
    }

    /// <summary>
    /// Gives the bottom edge of the 1-based entry measured from the content top. With height 50,
    /// spacing 10 and top padding 20, index 3 gives 150 + 20 + 20 = 190.
    /// </summary>
    float GetContentY(int index)
    {
        return height * index + (index - 1) * contentSpacing + contentPaddingTop;
    }

    public void OnDeselect(BaseEventData data)
    {
        selectedImage.enabled = false;
        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the highlight and panel without a deselect event; the review dialog calls it on every
    /// item when it opens.
    /// </summary>
    public void ResetItem()
    {
        selectedImage.enabled = false;
        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(false);
        }
    }
}
