/*
 * End screen that hides itself and returns to the main menu, either when the confirm button is
 * clicked or, once it has received data, on the UI system's submit event.
 */
using UnityEngine;
using SF;
using Undying.Service;
using Undying.UI;
using Undying;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ScreenEndForKOL : MonoBehaviour
{
    [SerializeField]
    private Button btn_confirm;

    private bool closing;

    private void Awake()
    {
        this.GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
        btn_confirm.onClick.AddListener(OnSubmit);
    }

    void OnEnable()
    {
        var language = I2.Loc.LocalizationManager.CurrentLanguage;
    }

    void OnDisable()
    {
        UISystem.SubmitEvent -= OnSubmit;
        closing = false;
    }

    public void OnReceiveData(object[] msg)
    {
        UISystem.SubmitEvent += OnSubmit;
    }

    public void OnSubmit()
    {
        if (closing)
        {
            return;
        }

        // Set before hiding so that a second click or submit arriving during the close does
        // nothing. OnDisable clears it for the next opening.
        closing = true;
        GameUI.Instance.Dialog.Hide("Screen_EndForKOL");
        GameOverService.BackToMainMenu();
    }
}
