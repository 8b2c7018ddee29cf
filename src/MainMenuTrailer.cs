/*
 * Plays an attract trailer on the main menu when isBELNEZA is set. A FixedUpdate countdown shows
 * the video canvas, plays the clip and pauses menu events. Any key press hides it, stops the
 * video, resumes the menu and restarts the countdown.
 */
using Undying;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;


public class MainMenuTrailer : MonoBehaviour
{

    [SerializeField]
    private GameObject canvas = null;

    [SerializeField]
    private VideoPlayer videoPlayer;

    [SerializeField]
    private int waitSeconds;

    int videoCoolDown = 0;
    int curTime;

    /// <summary>
    /// The whole trailer object switches itself off unless isBELNEZA is set.
    /// </summary>
    private void Awake()
    {
        gameObject.SetActive(SingletonData.GameSetting.isBELNEZA);
        canvas.gameObject.SetActive(SingletonData.GameSetting.isBELNEZA);
        if (!SingletonData.GameSetting.isBELNEZA) return;
        curTime = videoCoolDown;
        videoPlayer.Play();
        // The countdown runs in FixedUpdate ticks, 60 per waitSeconds unit; waitSeconds 30 gives
        // 1800 ticks.
        videoCoolDown = waitSeconds * 60;
    }

    private void Start()
    {
        if (!SingletonData.GameSetting.isBELNEZA) return;
        // WaitForCompletion blocks the frame until the addressable clip has loaded.
        videoPlayer.clip = Addressables.LoadAssetAsync<VideoClip>("Assets/_GameAssets/video/Ending_EA_v2.mp4").WaitForCompletion();
    }

    private void FixedUpdate()
    {
        if (!SingletonData.GameSetting.isBELNEZA) return;
        curTime--;
        if (curTime <= 0)
        {
            curTime = videoCoolDown;
            canvas.gameObject.SetActive(true);
            videoPlayer.Play();
            MainMenuScreen.Instance.PauseEventsImmediate();
        }
    }

    private void Update()
    {
        if (!SingletonData.GameSetting.isBELNEZA) return;
        if (Input.anyKeyDown)
        {
            curTime = videoCoolDown;
            canvas.gameObject.SetActive(false);
            videoPlayer.Stop();
            MainMenuScreen.Instance.ContinueEventsImmediate();
        }
    }
}
