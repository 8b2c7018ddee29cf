/*
 * Plays the NPC ending sequence when its BaseUI receives data. After a delay it starts the ending
 * music. Then, for each configured entry whose task has passed, it shows the translated text with
 * the involved NPC portraits for 5.5 seconds, and finally stops the music and hides the NpcEnding
 * dialog. The skip button's full-progress callback ends the sequence early in the same way, after
 * stopping the coroutine. All waits use real time, so the time scale does not slow them.
 */
using System.Collections;
using System.Text;
using FMOD.Studio;
using FMODUnity;
using SF;
using Undying;
using Undying.Sound;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NpcEndingController : MonoBehaviour
{
    [SerializeField] 
    private Text endingContent;
    [SerializeField]
    private Image[] npcHeadIcons;  
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private NpcEndingConfig config;
    [SerializeField]
    private SkipButtonForEnding skipButton;
    
    [Header("配置")]
    [SerializeField]
    private float delayTime;

    [Header("配置")]
    [SerializeField]
    private string bgmEventId;

    private Coroutine _coroutine;
    private EventInstance endGameEvent;

    void Awake()
    {
        GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
    }

    private void OnReceiveData(object[] msg)
    {
        // Each received message starts a new run and replaces the stored coroutine and the skip
        // callback.
        _coroutine = StartCoroutine(ShowNpcEnding());
        skipButton.SetProgressFullEvent(() =>
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            StopBgm();
            GameUI.Instance.Dialog.Hide("NpcEnding");
            skipButton.ClearProgressFullEvent();
        });
    }

    private void PlayBgm()
    {
        endGameEvent = RuntimeManager.CreateInstance(bgmEventId);
        endGameEvent.set3DAttributes(RuntimeUtils.To3DAttributes(Vector3.zero));

        endGameEvent.setVolume(SoundConfig.BGMVolume);
        endGameEvent.start();
    }

    /// <summary>
    /// Fades the music out, releases the instance and clears the handle.
    /// </summary>
    private void StopBgm()
    {
        endGameEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        endGameEvent.release();
        endGameEvent.clearHandle();
    }

    private System.Collections.IEnumerator ShowNpcEnding()
    {
        yield return new WaitForSecondsRealtime(delayTime);
        var spriteName = new StringBuilder();
        
        PlayBgm();
        yield return new WaitForSecondsRealtime(0.5f);
        // Entries play in config order; entries whose task has not passed are skipped without any
        // wait.
        foreach (var data in config.NpcEndingDatas)
        {
            if (!StorylineService.CheckTaskPassed(data.taskId))
                continue;
            
            endingContent.text = LanguageService.GetTranslation(data.endingContent);
            foreach (var t in npcHeadIcons)
                t.gameObject.SetActive(false);

            // Portrait i goes into npcHeadIcons[i], so an entry may list at most as many ids as
            // there are icons. For example, id X loads Head.spriteatlas[Dialog_X_Normal], and the
            // load blocks until it finishes.
            for (int i = 0; i < data.npcId.Length; i++)
            {
                spriteName.Clear();
                spriteName.Append("Dialog_");
                spriteName.Append(data.npcId[i]);
                spriteName.Append("_Normal");
                var npcHeadIcon = PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>($"Head.spriteatlas[{spriteName}]")
                    .WaitForCompletion();
                npcHeadIcons[i].sprite = npcHeadIcon;
                npcHeadIcons[i].gameObject.SetActive(true);
            }

            animator.Play("Show", 0, 0);
            yield return new WaitForSecondsRealtime(5.5f);
        }
        StopBgm();
        GameUI.Instance.Dialog.Hide("NpcEnding");
    }

}
