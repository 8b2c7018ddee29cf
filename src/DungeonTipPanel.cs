/*
 * Shows a confirm/cancel tip in one of two modes, chosen by the data BaseUI delivers. One mode is
 * a general tip with caller-supplied text and callbacks; the other is a prompt to leave the
 * dungeon for the world map. Each show stores callbacks and subscribes to the global Submit and
 * Cancel events. Each confirm or cancel hides the "DungeonTip" dialog, unsubscribes, invokes the
 * matching callback and clears both callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.Service;
using System;
using Undying.UI;
using SF;

public class DungeonTipPanel : MonoBehaviour
{
    [SerializeField] private Text tipText;
    [SerializeField] private ButtonController confirm;
    [SerializeField] private ButtonController cancel;
    System.Action OnConfirm;
    System.Action OnCancel;

    GameObject WorldPoint;

    private void Awake()
    {
        GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
    }
    private void Start()
    {
        confirm.AddListener(OnConfirmClick);
        cancel.AddListener(OnCancelClick);
    }


    /// <summary>
    /// Exactly four arguments mean text, confirm action, cancel action and the canEscape flag. Any
    /// other count treats the first argument as the world point for leaving the dungeon.
    /// </summary>
    void OnReceiveData(object[] args)
    {
        if (args.Length == 4)
        {
            string tipText = args[0] as string;
            Action onConfirm = args[1] as Action;
            Action onCancel = args[2] as Action;
            bool canEscape = (bool)args[3];
            ShowDungeonTip(tipText, onConfirm, onCancel, canEscape);
        }
        else
        {
            GameObject conf = args[0] as GameObject;
            ShowLeaveDungeonTip(conf);
        }
        
    }

    void ShowDungeonTip(string tipText, Action onConfirm, Action onCancel,bool canEscape)
    {
        confirm.text = LanguageService.GetTranslation("UI_Map_moveMethod_Walk");
        this.tipText.text = tipText;
        // When escape is not allowed, the cancel button is hidden and Cancel is not subscribed.
        // OnCancelClick also ignores calls while that button is inactive.
        if (canEscape)
        {
            OnCancel = onCancel;
            UISystem.CancelEvent += OnCancelClick;
            cancel.gameObject.SetActive(true);
        }
        else
        {
            cancel.gameObject.SetActive(false);
        }
        OnConfirm = onConfirm;
        UISystem.SubmitEvent += OnConfirmClick;
    }

    void CancelLeaveDungeon()
    { 

    }

    /// <summary>
    /// Opens the world map at the IWorldMap on the stored point, or with null when no point was
    /// given.
    /// </summary>
    void ConfirmLeaveDungeon()
    {
        if (WorldPoint != null)
        {
            UIService.OpenWorldMap(WorldPoint.GetComponent<IWorldMap>());
        }
        else
        {
            UIService.OpenWorldMap(null);
        }

    }

    public void ShowLeaveDungeonTip(GameObject OpenWorldPoint)
    {
        confirm.text = LanguageService.GetTranslation("UI/Op/Confirm");
        cancel.gameObject.SetActive(true);
        WorldPoint = OpenWorldPoint;
        tipText.text = LanguageService.GetTranslation("UI/Dungeon/LeaveDungeon");
        OnCancel = CancelLeaveDungeon;
        OnConfirm = ConfirmLeaveDungeon;
        UISystem.CancelEvent += OnCancelClick;
        UISystem.SubmitEvent += OnConfirmClick;
    }

    /// <summary>
    /// The confirm callback runs after the handlers are removed. Both callbacks are then cleared,
    /// so neither fires on a later show that does not set it.
    /// </summary>
    public void OnConfirmClick()
    {
        GameUI.Instance.Dialog.Hide("DungeonTip");
        UISystem.SubmitEvent -= OnConfirmClick;
        UISystem.CancelEvent -= OnCancelClick;
        OnConfirm?.Invoke();
        OnCancel = null;
        OnConfirm = null;
    }

    public void OnCancelClick()
    {
        // Ignores Cancel while the cancel button is hidden.
        if (!cancel.gameObject.activeSelf)
        {
            return;
        }
        GameUI.Instance.Dialog.Hide("DungeonTip");
        OnCancel?.Invoke();
        OnCancel = null;
        OnConfirm = null;
        UISystem.SubmitEvent -= OnConfirmClick;
        UISystem.CancelEvent -= OnCancelClick;
    }
}
