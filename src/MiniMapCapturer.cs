/*
 * Renders and saves a top-down snapshot of the minimap area. SetCamera frames an orthographic
 * camera straight down over MiniMapBehaviour's area. Capture copies the render texture into a
 * float texture, gamma-encodes it and writes a PNG into the project's data folder.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

public class MiniMapCapturer : MonoBehaviour
{
    [SerializeField] float height = 10;
    [SerializeField] string outputPath = "/TempMiniMaps";
    [SerializeField] string outputFileName = "Test";
    [FormerlySerializedAs("camera")]
    [SerializeField] Camera cameraRef;
    [SerializeField] MiniMapBehaviour miniMap;
    [SerializeField] RenderTexture captureRT;
    
    void SetCamera()
    {
        // Center's y holds the world z of the map centre, so it goes into the position's z.
        cameraRef.transform.position = new Vector3(miniMap.Center.x, height, miniMap.Center.y);
        cameraRef.transform.rotation = Quaternion.LookRotation(Vector3.down,Vector3.forward);
        // Uses half the longer side so the whole area fits, e.g. 100×80 gives 50.
        cameraRef.orthographicSize = Mathf.Max(miniMap.Size.x, miniMap.Size.y)/2;
    }

    void Capture()
    {
        var capture = new Texture2D(captureRT.width, captureRT.height, TextureFormat.RGBAFloat, false);
        RenderTexture.active = captureRT;
        capture.ReadPixels(new Rect(0, 0, captureRT.width, captureRT.height), 0, 0);
        
        // Raising each linear channel to 1/2.2 gamma-encodes it, e.g. 0.5 becomes about 0.73;
        // alpha is kept as it is.
        var gamma = 2.2f;
	    for(var x = 0; x < capture.width; x ++) {
		    for(var y = 0; y < capture.height; y ++) {
			    var color = capture.GetPixel(x, y);
			    var r = Mathf.Pow(color.r, 1 / gamma);
			    var g = Mathf.Pow(color.g, 1 / gamma);
			    var b = Mathf.Pow(color.b, 1 / gamma);
			    capture.SetPixel(x, y, new Color(r, g, b, color.a));
		    }
	    }
	    capture.Apply();
	    RenderTexture.active = null;
        var bytes = capture.EncodeToPNG();
        // The path is dataPath plus outputPath, so outputPath needs its leading slash and the
        // folder must already exist.
        File.WriteAllBytes(Application.dataPath+outputPath+"/"+outputFileName + ".png", bytes);
        Debug.Log("截图完成");
    }
    
}
