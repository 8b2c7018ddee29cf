/*
 * Runs the arcade menu: it opens through the UI service, picks one of three minigames, plays a
 * loading animation, then swaps itself for the chosen minigame dialog. Each open resets the state
 * and subscribes to the global submit and cancel events. Finishing the load and cancelling both
 * unsubscribe and restore the panel and tips.
 */
using SF;
using System.Collections;
using System.Collections.Generic;
using Undying;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Undying.UI;
using Undying.Sound;
using Service = Undying.Service;

public class Dialog_Arcade : MonoBehaviour
{
    [SerializeField]
    Button[] Btns;

    [SerializeField]
    private GameObject selectPanel;
    [SerializeField]
    private Text loadingText;

    [SerializeField]
    private GameObject[] Tips;

    /// <summary>
    /// Set by ArcadeGameItem on selection and read by OnSubmit.
    /// </summary>
    public Dialog_RabbitApocalypse.MiniGameName currentGameName = Dialog_RabbitApocalypse.MiniGameName.DefenceRabbit;

    bool loading = false;
    /// <summary>
    /// Seconds of unscaled time since the last open. It stops growing once it reaches 3 and is only
    /// compared against 0.5.
    /// </summary>
    float counter = 0;
    Coroutine Coroutine;
    string minigameName;

    private void Awake()
    {
        this.GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);
        Init();
    }

    private void OnReciveData(object[] msg)
    {
        SoundConfig.SetPauseBGM(true);
        loading = false;
        UISystem.SubmitEvent += OnSubmit;
        UISystem.CancelEvent += OnCancel;
        currentGameName = Dialog_RabbitApocalypse.MiniGameName.DefenceRabbit;
        Btns[0].Select();
        // Restarting the timer gives OnSubmit a 0.5 s lockout after each open.
        counter = 0;

        Service.SoundService.PlaySFX2D("event:/BGM/GameEvent/Minigame BGM 2");
    }

    private void Init()
    {
        Service.UIService.ShowArcadeImpl = ShowArcade;
    }

    private void Update()
    {
        if(counter < 3)
        {
            counter += Time.unscaledDeltaTime;
        }
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        // Stops the minigame BGM started in OnReciveData whenever the menu closes.
        SoundPlayer.StopInstance("event:/BGM/GameEvent/Minigame BGM 2");
    }

    private void OnSubmit()
    {
        // Ignores submits during the lockout and while a load runs, so repeated submits start only
        // one load.
        if (counter < 0.5f) return;
        if (loading) return;

        switch (currentGameName)
        {
            case Dialog_RabbitApocalypse.MiniGameName.DefenceRabbit:
                // Tips needs at least three entries, since indexes 0 to 2 are used here and in the
                // cleanup.
                Tips[0].SetActive(true);
                minigameName = "Dialog_RabbitApocalypse";
                break;
            case Dialog_RabbitApocalypse.MiniGameName.SuperBombFarmer:
                Tips[1].SetActive(true);
                minigameName = "Dialog_Dentist";
                break;
            case Dialog_RabbitApocalypse.MiniGameName.GunRabbit:
                Tips[2].SetActive(true);
                minigameName = "Dialog_Bee";
                break;
            // For any other value minigameName keeps its previous value.
            default:
                break;
        }

        Service.SoundService.PlaySFX2D("event:/SFXV2/Minigame/Confirm");
        selectPanel.SetActive(false);

        loading = true;
        Coroutine = StartCoroutine("LoadingAnimate");
    }

    /// <summary>
    /// Eight half-second steps in real time cycle the dots twice over 4 seconds, whatever the time
    /// scale.
    /// </summary>
    IEnumerator LoadingAnimate()
    {
        loadingText.text = "Loading";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading.";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading..";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading...";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading.";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading..";
        yield return new WaitForSecondsRealtime(0.5f);
        loadingText.text = "Loading...";
        yield return new WaitForSecondsRealtime(0.5f);

        // loading stays true after the switch; only the next OnReciveData clears it.
        loading = true;
        GameUI.Instance.Dialog.Hide("Dialog_Arcade");
        UISystem.SubmitEvent -= OnSubmit;
        UISystem.CancelEvent -= OnCancel;
        selectPanel.SetActive(true);
        Tips[0].SetActive(false);
        Tips[1].SetActive(false);
        Tips[2].SetActive(false);

        var mute = true;
        // The minigame dialog receives the chosen game name and a mute flag set to true.
        GameUI.Instance.Dialog
            .Show(minigameName)
            .SendData(currentGameName, mute);
    }

    private void OnCancel()
    {
        GameUI.Instance.Dialog.Hide("Dialog_Arcade");
        UISystem.SubmitEvent -= OnSubmit;
        UISystem.CancelEvent -= OnCancel;
        selectPanel.SetActive(true);
        Tips[0].SetActive(false);
        Tips[1].SetActive(false);
        Tips[2].SetActive(false);

        // Cancelling during loading stops the coroutine before it can open the minigame.
        if (Coroutine != null)
        {
            StopCoroutine(Coroutine);
        }
    }

    /// <summary>
    /// Installed as UIService.ShowArcadeImpl in Init. When electricity is required, the menu opens
    /// only if either blackboard flag is set. When it is not required, the menu always opens.
    /// </summary>
    private void ShowArcade(bool isNeedElectric)
    {
        bool alreadyAddElectric = Service.BlackboardService.GetBool("HandleTouchedByOtis", false) ||
                                    Service.BlackboardService.GetBool("HandleIsTouched", false);
        if (isNeedElectric)
        {
            if (alreadyAddElectric)
            {
                GameUI.Instance.Dialog.Show("Dialog_Arcade").SendData();
            }
        }
        else
        {
            GameUI.Instance.Dialog.Show("Dialog_Arcade").SendData();
        }
    }
}
