/*
 * Survives scene loads and hides the developer console every frame.
 */
using UnityEngine;

public class CloseDevConsoleScript : MonoBehaviour
{
    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        Debug.developerConsoleVisible = false;
    }
}
