/*
 * Shows one gathered item as its icon and an "x" count label, and pulses the label on unscaled
 * time whenever the count changes by a delta.
 */
using DG.Tweening;
using SF;
using UnityEngine;
using UnityEngine.UI;

public class GatheredItem : MonoBehaviour {
    [SerializeField] private Text text;
    [SerializeField] private Image icon;
    
    public string itemId;
    public int itemCount;

    public void SetItem(string id, int count) {
        itemId = id;
        itemCount = count;
        text.text = $"x{itemCount}";
        var itemIcon = $"Icon_{itemId}";
        // WaitForCompletion blocks until the sprite from the atlas has loaded.
        var sprite = SAssetsManager.Instance.LoadAsset<Sprite>($"ItemIcon/ItemIcon.spriteatlas[{itemIcon}]")
            .WaitForCompletion();
        icon.sprite = sprite;
    }

    public void ChangeCount(int value) {
        itemCount += value;
        text.text = $"x{itemCount}";
        // The label grows to 1.2 over 0.25 s and then shrinks back to 1 over another 0.25 s.
        text.transform.DOScale(Vector3.one * 1.2f, 0.25f).OnComplete(() => {
            text.transform.DOScale(Vector3.one, 0.25f).SetUpdate(true);
        }).SetUpdate(true);
    }
}
