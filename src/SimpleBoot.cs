using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

/// <summary>
/// On Start, loads the addressable scene named by sceneAddress in Single mode, which replaces the
/// currently loaded scenes.
/// </summary>
public class SimpleBoot : MonoBehaviour
{
    public string sceneAddress;

    private void Start()
    {
        // The returned operation handle is not stored, so nothing here waits on or observes the
        // load.
        Addressables.LoadSceneAsync(sceneAddress, LoadSceneMode.Single);
    }
}
