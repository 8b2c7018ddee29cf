/*
 * Applies optional startup settings in Awake: a target frame rate, an additively loaded scene that
 * becomes the active scene, and a fullscreen resolution.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TempSetup : MonoBehaviour
{
    [SerializeField]
    private bool loadScene;
    [SerializeField]
    private string sceneId;

    [SerializeField]
    private bool setFrameRate;
    [SerializeField]
    private int frameRate;

    [SerializeField]
    private bool setResolution;
    [SerializeField]
    private int width;
    [SerializeField]
    private int height;

    private void Awake()
    {
        // In the editor the rate is always 120 and the setFrameRate options are ignored.
        if (Application.isEditor)
        {
            Application.targetFrameRate = 120;
        }
        else if (setFrameRate)
        {
            Application.targetFrameRate = frameRate;
            Debug.Log($"设置目标帧率为{frameRate}");
        }

        if (loadScene)
        {
            // Subscribing before LoadScene lets the handler see this load; the name check ignores
            // other scenes.
            SceneManager.sceneLoaded += this.OnSceneLoaded;
            SceneManager.LoadScene(sceneId, LoadSceneMode.Additive);
        }

        if(setResolution)
        {
            Screen.SetResolution(width, height, true);
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == sceneId)
        {
            SceneManager.SetActiveScene(scene);
            Debug.Log("设置" + scene.name + "为Active场景");
        }
    }
}
