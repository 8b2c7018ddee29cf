using UnityEngine;

/// <summary>
/// The map's profile object of the loaded scene; the art utilities reach it through Instance.
/// </summary>
[DisallowMultipleComponent]
public class Map_Manager : MonoBehaviour
{
    public static Map_Manager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
