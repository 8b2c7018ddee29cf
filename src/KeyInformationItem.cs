/*
 * Shows one entry as "day text:description" with optional head icons, then fades it out and
 * reports back. SendData fills the entry, activates it and stores a callback. OnFinish tweens
 * frame fill and alpha to zero, then invokes that callback and resets. FinishImmediately does the
 * same at once. ResetItem restores full alpha and fill and hides every head, so one item can be
 * reused.
 */
using Undying;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class KeyInformationItem : MonoBehaviour
{
    [SerializeField] private Text _text;
    [SerializeField] private Image[] _heads;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Image _frameBg;
    private System.Action onFinish;
    /// <summary>
    /// Heads left on by a previous entry stay visible here; only ResetItem hides them.
    /// </summary>
    public void SendData(KeyInfomationData data, System.Action callback)
    {
        string des = LanguageService.GetTranslation(data.DesKey);
        string dayStr = string.Format(Language.GetTheTranslation("UI_Notebook_DayCount"), data.dayCount);
        _text.text = dayStr + ":" + des;

        onFinish = callback;
        gameObject.SetActive(true);
        if (string.IsNullOrEmpty(data.ImageIds))
            return;
        string[] ids = data.ImageIds.Split(',');
        for (int i = 0; i < ids.Length; i++)
        {
            if (string.IsNullOrEmpty(ids[i]))
                continue;
            var sprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>(@"Assets/_GameAssets/Groups/UI/Dialog_MiniMapV2/Dialog_MiniMapV2.spriteatlas[KeyInfoHead_" + ids[i] + "]").WaitForCompletion();
            // Index i counts empty ids too, so "3,,7" sets heads 0 and 2 and leaves head 1
            // untouched.
            _heads[i].sprite = sprite;
            _heads[i].gameObject.SetActive(true);
        }
    }

    public void ResetItem()
    {
        _canvasGroup.alpha = 1;
        _frameBg.fillAmount = 1;
        for (int i = 0; i < _heads.Length; i++)
        {
            _heads[i].gameObject.SetActive(false);
        }
    }

    public void OnFinish()
    {   
        transform.SetSiblingIndex(0);

        // SetUpdate(true) runs both two-second tweens on unscaled time. SetTarget(this) lets
        // DOTween.Kill(this) in FinishImmediately stop them.
        DOTween.To(() => { return _frameBg.fillAmount; }, (x) => { _frameBg.fillAmount = x; }, 0, 2).SetUpdate(true).SetTarget(this);
        DOTween.To(() => { return _canvasGroup.alpha; }, (x) => { _canvasGroup.alpha = x; }, 0, 2).SetUpdate(true).SetTarget(this).OnComplete(() => { onFinish?.Invoke(); ResetItem(); onFinish = null; });
    }

    /// <summary>
    /// Fires the callback and resets at once, without a tween. A fade still running from OnFinish
    /// is killed first, so its completion never runs.
    /// </summary>
    public void FinishImmediately()
    {
        DOTween.Kill(this);
        onFinish?.Invoke();
        ResetItem();
        onFinish = null;
        gameObject.SetActive(false);
    }

    Vector3 lineDefalutScale = new Vector3(0, 1, 1);

}
