using UnityEngine;
using UnityEngine.UI;

public class RuntimeProgress : MonoBehaviour
{
    public Image image;
    public float intensity;
    
    // Start is called before the first frame update
    void Start()
    {
        // Each instance gets its own material copy, so setting the intensity does not change other
        // Images that share the asset.
        image.material = new Material(image.material);
    }
    
    // Update is called once per frame
    void Update()
    {
        // This runs every frame, so changes to intensity, including animated ones, show on the
        // next frame.
        image.material.SetFloat("_Shiny_Intensity",intensity);
    }
}
