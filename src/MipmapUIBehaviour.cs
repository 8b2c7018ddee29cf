/*
 * Keeps the mipmap levels of an Image's sprite matched to the element's width. Start applies
 * UIService.SetMipmapLevels once, and Update applies it again whenever the sprite is swapped.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

public class MipmapUIBehaviour : MonoBehaviour
{
    private Image image;
    private RectTransform rectTransform;
    private Sprite currentImage;
    
    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
        if (image != null)
        {
            currentImage = image.sprite;
        }
        
        if (currentImage != null)
        {
            float uiHitSize = rectTransform.rect.size.x; // UI大小
            UIService.SetMipmapLevels(image, uiHitSize);  // 根据UI大小设置mipmap
        }
    }
    

    // Update is called once per frame
    void Update()
    {
        // If there was no sprite at Start, currentImage stays null and later swaps are never
        // handled.
        if(currentImage == null || image == null)
        {
            return;
        }
        if(currentImage != image.sprite)
        {
            float uiHitSize = rectTransform.rect.size.x; // UI大小
            UIService.SetMipmapLevels(image, uiHitSize);  // 根据UI大小设置mipmap
            currentImage = image.sprite;
        }
    }
}
