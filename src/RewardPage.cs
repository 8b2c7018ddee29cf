/*
 * Holds the references for a reward results page and rebuilds the result content's layout at once
 * on start.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardPage : MonoBehaviour
{
    public RectTransform root_resultContent;

    public Text text_diffculity;

    public Transform endingKeyInfo;

    public Transform line;
    
    public EndingScrollView scrollView;

    void Start()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(root_resultContent);

    }
}
