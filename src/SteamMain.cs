using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using Undying;
using Debug = UnityEngine.Debug;

/// <summary>
/// Waits each frame for SteamManager to initialize, then initializes the platform layer. It logs
/// the current user's id and nickname and starts an unawaited switch to the main menu.
/// </summary>
public class SteamMain : MonoBehaviour
{
    [SerializeField] private BootScript bootScript;

    private void Awake()
    {
    }

    void Start()
    {
        StartCoroutine(GameStart());
    }

    IEnumerator GameStart()
    {
        var timer = new Stopwatch();
        timer.Start();
        // Polls once per frame and never times out; the log reports the Stopwatch's seconds
        // component.
        while (!SteamManager.Initialized)
        {
            // 抛出当前状态
            Debug.Log($"Waiting SteamManger Initializing... { timer.Elapsed.Seconds}s");
            yield return null;
        }
        
        // The user service is read below, so it must come after this Init.
        PlatformInstance.Instance.Init();
        
        // Logged through LogError, so the id and nickname appear as an error entry.
        Debug.LogError(PlatformInstance.Instance.UserService.GetUserInfo().GetUserId() + "." + PlatformInstance.Instance.UserService.GetUserInfo().GetNickname());
        
        // Forget runs the UniTask without awaiting it, so the coroutine ends immediately.
        bootScript.SwitchToMainMenuAsync(GlobalRuntime.Token).Forget();
    }
}
