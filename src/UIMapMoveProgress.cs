/*
 * Draws an AP bar in which fill1 shows current AP and fill2 what remains after a cost. Both are on
 * a 0–100 scale clamped to 0–1. A "-cost" label sits between the two fill ends, and hunger and
 * thirst warning marks are toggled.
 */
using UnityEngine;

using UnityEngine.UI;

public class UIMapMoveProgress : MonoBehaviour
{
#region Frames    
    [SerializeField]
    private Image fill1;
    [SerializeField]
    private Image fill2;
#endregion
#region AP预估窗口
    [SerializeField]
    private RectTransform apWindow;
    [SerializeField]
    private Text apText;
    [SerializeField]
    private float apWindowZeroPositionX = -220;
    [SerializeField]
    private float apWindowFullPostionX = 220;
#endregion
#region Marks
    [SerializeField]
    private GameObject hungerMark;
    [SerializeField]
    private GameObject thirstyMark;
#endregion


    public void SetupData(float currAp, float apCost, bool isHungerDanger, bool isThirstyHunger)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        // Example: currAp 80 and apCost 30 give fills 0.8 and 0.5; currAp 150 clamps to 1.
        float fill1value = Mathf.Clamp01(currAp / 100);
        float fill2value = Mathf.Clamp01((currAp - apCost) / 100);
        fill1.fillAmount = fill1value;
        fill2.fillAmount = fill2value;

        if (apCost != 0)
        {
            apWindow.gameObject.SetActive(true);
            apText.text = "-" + apCost.ToString();
            AdjustApWindowPos(fill1value, fill2value);
        }
        else
        {
            apWindow.gameObject.SetActive(false);
        }
        hungerMark.SetActive(isHungerDanger);
        thirstyMark.SetActive(isThirstyHunger);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the label at the midpoint of the two fill ends, interpolated between the zero and
    /// full X positions: fills 0.8 and 0.5 give f 0.65 and x = -220·0.35 + 220·0.65 = 66.
    /// </summary>
    private void AdjustApWindowPos(float f1, float f2)
    {
        float f = (f1 + f2) * 0.5f;
        apWindow.anchoredPosition = new Vector2(apWindowZeroPositionX * (1 - f) + apWindowFullPostionX * f, apWindow.anchoredPosition.y);
    }



}
