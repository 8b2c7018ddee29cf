/*
 * Fills a harvest tip dialog from data sent through the BaseUI component on the same object: a
 * title, a progress fill and a colored countdown placed inside a translated growing message. After
 * filling it, the dialog hooks OnConfirm to the UI submit event, which hides it, and OnDisable
 * removes that hook again.
 */
using Cysharp.Threading.Tasks;
using SF;
using System.Text;
using System.Threading.Tasks;
using Undying;
using UnityEngine;
using UnityEngine.UI;

public class Dialog_HarvestTip : MonoBehaviour
{
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text contentText;
    [SerializeField]
    private Image progress;

    private void Awake()
    {
        GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
    }
    private void OnDisable()
    {
        Undying.UI.UISystem.SubmitEvent -= OnConfirm;
    }

    /// <summary>
    /// msgs must hold a string, a boxed float and a boxed int in that order, or the casts throw.
    /// </summary>
    private async void OnReceiveData(object[] msgs)
    {
        string title = msgs[0] as string;
        float per = (float)msgs[1];
        int day = (int)msgs[2];

        titleText.text = title;
        progress.fillAmount = per;
        // A day below 1 picks the Today key, exactly 1 picks Tomorrow, and 2 or more picks
        // InXDays.
        string countDownText = string.Format(LanguageService.GetTranslation(day < 1 ? "Plant_Countdown_Tip_Today" : day < 2 ? "Plant_Countdown_Tip_Tomorrow" : "Plant_Countdown_Tip_InXDays"), day);
        string aqua = "92D050";
        StringBuilder sb = new();
        sb.Append("<color=#");
        sb.Append(aqua);
        sb.Append(">");
        sb.Append(countDownText);
        sb.Append("</color>");
        contentText.text = string.Format(LanguageService.GetTranslation("Plant_Tip_Growing"), sb);

        // The submit handler is attached only after this yield, not during the receive call
        // itself.
        await Task.Yield();

        Undying.UI.UISystem.SubmitEvent += OnConfirm;
    }
    public void OnConfirm()
    {
        GameUI.Instance.Dialog.Hide("Dialog_HarvestTip");
    }
}
