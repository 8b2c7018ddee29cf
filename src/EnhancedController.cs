/*
 * Writes an icon, title and description into their UI elements and activates the object to show
 * them.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnhancedController : MonoBehaviour
{
    [SerializeField] Image icon;
    [SerializeField] Text title;
    [SerializeField] Text description;

    public void SetInfo(Sprite icon, string title, string des)
    {
        this.icon.sprite = icon;
        this.title.text = title;
        description.text = des;
        gameObject.SetActive(true);
    }
}
