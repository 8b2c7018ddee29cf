using UnityEngine;

/// <summary>
/// Empty component; it does nothing.
/// </summary>
public class NpcGrayName : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
