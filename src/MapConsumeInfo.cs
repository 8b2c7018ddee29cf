/*
 * Shows a cost label. ShowConsume tweens its scale to the target over 0.3 seconds on unscaled time
 * with an OutBack overshoot. HideConsume snaps the scale to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Ease = DG.Tweening.Ease;

public class MapConsumeInfo : MonoBehaviour
{
    [SerializeField]
    Text value;
    public void SetText(string value)
    {
        this.value.text = value;
    }
    public void ShowConsume(float scale)
    {
        transform.DOScale(scale, 0.3f).SetUpdate(true).SetEase(Ease.OutBack, 2f);
    }
    public void HideConsume()
    {
        transform.localScale = Vector3.zero;
    }
}
