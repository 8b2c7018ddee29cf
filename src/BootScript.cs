using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

/// <summary>
/// The boot scene's script: once the platform is up, SteamMain asks it to run the anti-piracy login
/// and switch to the main menu, the scene that holds MainMenuScreen.
/// </summary>
public class BootScript : MonoBehaviour
{
    [SerializeField] private string mainMenuSceneAddress = "SceneBootScreen";

    /// <summary>
    /// Loads the main menu scene by its Addressables address, replacing every open scene, as
    /// SimpleBoot does; ends when the scene is loaded. The login's answer comes first: MainMenuScreen
    /// quits a copy that it flags.
    /// </summary>
    public async UniTask SwitchToMainMenuAsync(CancellationToken token)
    {
        Undying.SingletonSceneService.isCracking = await AntiCracking.Instance.UserLogin();
        Debug.Log($"Switching to main menu scene '{mainMenuSceneAddress}'");
        var handle = Addressables.LoadSceneAsync(mainMenuSceneAddress, LoadSceneMode.Single);
        while (!handle.IsDone)
        {
            await UniTask.Yield(token);
        }
        if (handle.OperationException != null)
        {
            Debug.LogException(handle.OperationException);
        }
    }
}
