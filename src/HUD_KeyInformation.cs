/*
 * Shows queued key-information popups raised by the "ShowKeyInformation" event. Each call counts
 * itself, then waits asynchronously until the game is in play, unpaused, free of other dialogs
 * besides the pause dialog and outside a performance, and also until any earlier popup has been
 * confirmed. A first popup fades in a dark backdrop and scales up the tips panel. A popup that
 * follows while the panel is still open slides its text in by swapping two text elements. Confirm
 * unlocks after a three-second countdown, and when the last pending popup is confirmed the panel
 * fades out and flies toward the map icon, which then resets everything.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

public class HUD_KeyInformation : MonoBehaviour
{
    [SerializeField] private int waitTime;
    [SerializeField] private float moveTime;

    [SerializeField] private ButtonController _confirm;
    [SerializeField] private Text _text;
    [SerializeField] private Text _alternateText;
    [SerializeField] private Image root;
    [SerializeField] private Transform tips;
    [SerializeField] private Transform textStartPos;
    [SerializeField] private Transform textEndPos;

    [SerializeField] float maxScale;
    [SerializeField] float firstPhaseDuration;
    [SerializeField] float seconPhaseDuration;

    [SerializeField] float delay;

    private bool isShowing;
    private bool continueShow;

    /// <summary>
    /// Number of popups raised but not yet confirmed; it is raised on arrival, before any waiting,
    /// so queued popups keep the panel open.
    /// </summary>
    private int informationCount;

    float t;

    private void OnEnable()
    {
        EventService.Register("ShowKeyInformation", ShowKeyInformation);
    }

    private void Start()
    {
        _confirm.AddListener(OnConfirm);
    }

    private void OnDisable()
    {
        EventService.UnRegister("ShowKeyInformation", ShowKeyInformation);
    }

    public async void ShowKeyInformation(params object[] msg)
    {
        var data = msg[0] as KeyInfomationData;
        // Counted before waiting, so OnConfirm won't close the panel while later popups are still
        // queued.
        informationCount++;
        while (GameStateService.CurrentGameState != GameState.InGame)
        {
            await Task.Yield();
        }

        while (PauseSystem.Instance != null && PauseSystem.Instance.IsPaused())
        {
            await Task.Yield();
        }

        while (GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount != 0 && !GameUI.Instance.Dialog.IsShow("Dialog_Pause"))
        {
            await Task.Yield();
        }

        while (PerformanceService.InPerformance)
        {
            await Task.Yield();
        }

        // Set true while this call waits on an earlier popup; together with root still being
        // active, it chooses sliding the text in over reopening the panel.
        continueShow = false;
        while (isShowing)
        {
            continueShow = true;
            await Task.Yield();
        }

        isShowing = true;
        DisableButton();
        if (!continueShow || !root.gameObject.activeSelf)
        {
            //Start Scaling
            GameUI.Instance.Dialog.Show("Dialog_Pause");
            root.gameObject.SetActive(true);
            _text.text = Language.GetTheTranslation(data.DesKey);
            // SetUpdate(true) runs the tweens independent of Time.timeScale; the backdrop alpha
            // goes to 0.9 over 0.5 seconds.
            DOTween.To(() => root.color.a, x =>
            {
                root.color = new Color(0, 0, 0, x);
            }, 0.9f, 0.5f).SetUpdate(true);
            // The delay is in seconds and becomes milliseconds; 0.5 gives 500 ms before the tips
            // panel appears.
            await Task.Delay((int)(delay * 1000));
            tips.gameObject.SetActive(true);
            tips.DOScale(maxScale, firstPhaseDuration).SetUpdate(true).OnComplete(() =>
            {
                tips.DOScale(1, seconPhaseDuration).SetUpdate(true);
            });
            
            StartCoroutine(EnableButton());
        }
        else
        {
            //TwoPhaseSliding
            if(_alternateText.transform.localPosition.x != 0)
            {
                _alternateText.gameObject.SetActive(true);
                _alternateText.text = Language.GetTheTranslation(data.DesKey);
                _alternateText.transform.DOLocalMoveX(0, 0.5f).SetUpdate(true);
                _text.transform.DOLocalMoveX(textEndPos.localPosition.x, 0.5f).SetUpdate(true).OnComplete(()=> 
                {
                    _text.transform.localPosition = textStartPos.localPosition;
                    StartCoroutine(EnableButton());
                });
            }
            else
            {
                _text.text = Language.GetTheTranslation(data.DesKey);
                _text.transform.DOLocalMoveX(0, 0.5f).SetUpdate(true);
                _alternateText.transform.DOLocalMoveX(textEndPos.localPosition.x, 0.5f).SetUpdate(true).OnComplete(()=> 
                {
                    _alternateText.transform.localPosition = textStartPos.localPosition;
                    StartCoroutine(EnableButton());
                });
            }
        }
    }

    private IEnumerator EnableButton()
    {
        _confirm.interactable = false;
        // The serialized waitTime is replaced by 3 on each run; the label then shows 3, 2 and 1
        // for one real-time second each.
        waitTime = 3;
        _confirm.text = waitTime.ToString();
        yield return new WaitForSecondsRealtime(1);
        waitTime--;
        _confirm.text = waitTime.ToString();
        yield return new WaitForSecondsRealtime(1);
        waitTime--;
        _confirm.text = waitTime.ToString();
        yield return new WaitForSecondsRealtime(1);
        waitTime--;
        _confirm.text = Language.GetTheTranslation("UI_Information_Confirm");
        _confirm.interactable = true;
        // Submit input also confirms once the button unlocks; DisableButton removes this handler
        // so one submit can't confirm twice.
        Undying.UI.UISystem.SubmitEvent += OnConfirm;
    }

    private void DisableButton()
    {
        _confirm.interactable = false;
        Undying.UI.UISystem.SubmitEvent -= OnConfirm;
    }

    public void OnConfirm()
    {
        DisableButton();
        informationCount--;
        // With three popups queued, the count goes from 3 to 2 and isShowing clears so the next
        // waiting call slides in; only the third confirm reaches 0 and closes the panel.
        if (informationCount == 0)
        {
            StartCoroutine(CenterStart());
            Undying.UI.UISystem.SubmitEvent -= OnConfirm;
        }
        else
        {
            isShowing = false;
        }
    }

    public IEnumerator CenterStart()
    {

        t = 0;
        DOTween.To(() => root.color.a, x =>
        {
            root.color = new Color(0, 0, 0, x);
        }, 0, 0.5f).SetUpdate(true);
        tips.DOScale(Vector3.zero, 0.4f);
        GameUI.Instance.Dialog.Hide("Dialog_Pause");
        // Advances by unscaled time, so the fly-in runs whatever the time scale. The last step
        // overshoots moveTime, and the clamp then turns that into progress exactly 1.
        while (t < moveTime)
        {
            t += Time.unscaledDeltaTime;
            MissionTipFlyIn(t / moveTime);
            yield return null;
        }
    }

    private void MissionTipFlyIn(float progress)
    {
        // The curve starts from the tips' current position on every frame, with a control point at
        // the map icon's x and the tips' y.
        Vector3 screenPos = tips.transform.position;
        Vector3 mapIconPos = HUD_MenuV2.Instance.GetMapIconTransform().position;
        Vector2 control = new Vector2(mapIconPos.x, screenPos.y);
        progress = Mathf.Clamp(progress, 0, 1);
        var currPos = HUD_MenuV2.GetBezierCurvePoint(screenPos, control, mapIconPos, progress);
        tips.transform.position = currPos;

        // At the end, positions, the 0.9 scale and active states are restored and isShowing is
        // cleared, ready for the next popup.
        if (progress == 1)
        {
            tips.transform.localPosition = Vector3.zero;
            _text.transform.DOLocalMoveX(0,0);
            _alternateText.transform.localPosition = textStartPos.localPosition;
            tips.gameObject.SetActive(false);
            tips.localScale = new Vector3(0.9f,0.9f,0.9f);
            root.gameObject.SetActive(false);
            _alternateText.gameObject.SetActive(false);
            isShowing = false;
        }
    }
}
