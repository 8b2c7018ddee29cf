/*
 * Mirrors LogSystem entries as text rows in a scroll view and clears them when the log is cleared.
 * Each new entry scrolls to the top and sets the Animator's "Countdown" float to 5, which Update
 * then lowers by frame time until it passes -1.
 */
using Undying;
using UnityEngine;
using UnityEngine.UI;

public class HUD_LogPanel : HUDBase
{
    [SerializeField]
    LogSystem logSystem;

    [SerializeField]
    Transform logContentRoot;

    [SerializeField]
    GameObject logItemPrefab;

    [SerializeField]
    ScrollRect scrollRect;

    [SerializeField]
    Animator animator;

    static readonly int Countdown = Animator.StringToHash("Countdown");

    void Awake()
    {
        logSystem.LogAdded += OnLogAdded;
        logSystem.LogCleared += OnLogCleared;
    }

    void Start()
    {
        SetHideState();
    }

    void OnDestroy()
    {
        logSystem.LogAdded -= OnLogAdded;
        logSystem.LogCleared -= OnLogCleared;
    }

    void Update()
    {
        // From 5 the value drops for about six seconds, then stops once it is at or below -1.
        var currentCountdown = animator.GetFloat(Countdown);
        if (currentCountdown > -1)
        {
            currentCountdown -= Time.deltaTime;    
            animator.SetFloat(Countdown, currentCountdown);
        }
    }

    private void OnLogAdded(string logContent)
    {
        var logItem = GetNewLogItem(logContent);
        logItem.transform.SetParent(logContentRoot);
        logItem.transform.localScale = Vector3.one;

        // Layout input is recalculated before the scroll so the new row is counted, and a
        // normalized position of 1 is the top.
        scrollRect.CalculateLayoutInputVertical();
        scrollRect.verticalNormalizedPosition = 1;

        Show();
    }

    private void OnLogCleared()
    {
        ClearLogItem();
    }

    private GameObject GetNewLogItem(string logContent)
    {
        var logItem = Instantiate(logItemPrefab);
        logItem.transform.localScale = Vector3.one;
        logItem.GetComponent<Text>().text = logContent;

        return logItem;
    }

    private void Show()
    {
        animator.SetFloat(Countdown, 5);
    }

    private void Hide()
    {
        animator.SetFloat(Countdown, 0);
    }

    private void SetHideState()
    {
        // Starts the "Hide" state at normalized time 1, its end, so the panel begins hidden
        // without playing the animation.
        animator.Play("Hide", -1, 1);
    }

    private void ClearLogItem()
    {
        // Children are removed from last to first; Destroy takes effect at frame end.
        for (var childIndex = logContentRoot.childCount - 1; childIndex >= 0; childIndex--)
        {
            Destroy(logContentRoot.GetChild(childIndex).gameObject);
        }
    }
}
