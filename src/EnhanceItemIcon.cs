/*
 * Shows one enhancement entry: an icon, a name translated through Language, and a level string
 * shown as given.
 */
using Undying;
using UnityEngine;
using UnityEngine.UI;

public class EnhanceItemIcon : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Text name;
    [SerializeField] private Text level;

    public void SetInfo(Sprite icon, string name, string level)
    {
        this.icon.sprite = icon;
        this.name.text = Language.GetTheTranslation(name);
        this.level.text = level;
    }
}
