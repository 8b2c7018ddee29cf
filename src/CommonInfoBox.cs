/*
 * Generic message box page with a title, body and sub-text, plus optional confirm and cancel
 * callbacks. Init must run before the box is used. Both buttons close the page first and then run
 * their callback.
 */
using System;
using MiniUI;
using UnityEngine;
using UnityEngine.UI;

public  class CommonInfoBox : UIPage
{
    [SerializeField]
    private Text content;
    [SerializeField]
    private Text subContent;
    [SerializeField]
    private Text title;
    private Action onConfirm;
    private Action onCancel;

    public void Init(string title, string content, string subContent, Action onConfirm, Action onCancel)
    {
        this.title.text = title;
        this.content.text = content;
        this.subContent.text = subContent;
        this.onConfirm = onConfirm;
        this.onCancel = onCancel;
    }

    public override void OnCancelButton()
    {
        // The page closes before the callback runs, so the callback can open another page without
        // this box still on top.
        Close();
        onCancel?.Invoke();
    }

    public override void OnSubmitButton()
    {
        Close();
        onConfirm?.Invoke();
    }
}
