/*
 * End screen: its confirm button or a global submit closes it and returns to the main menu.
 */
using SF;
using UnityEngine;
using UnityEngine.UI;
using Undying;
using UnityEngine.Events;
using Undying.UI;
using UnityEngine.SceneManagement;
using Service = Undying.Service;

public class ScreenEndForBELNEZA : MonoBehaviour
{
    [SerializeField]
    private Button btn_confirm;

    /// <summary>
    /// Stops the button and the submit event from running the return twice. OnDisable clears it so
    /// the screen works when shown again.
    /// </summary>
    bool closing = false;

    private void Awake()
    {
        this.GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
        btn_confirm.onClick.AddListener(OnSubmit);
    }

    private void OnDisable()
    {
        UISystem.SubmitEvent -= OnSubmit;
        closing = false;
    }

    public void OnReceiveData(object[] msg)
    {
        // Subscribed on each data delivery and removed in OnDisable.
        UISystem.SubmitEvent += OnSubmit;
    }

    public void OnSubmit()
    {
        if (closing)
        {
            return;
        }
        
        closing = true;
        GameUI.Instance.Dialog.Hide("Screen_EndForBELNEZA");
        Service.GameOverService.BackToMainMenu();
    }
}
