/*
 * Fills one buff row with an icon, name, description and a duration line built from a translated
 * string.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.UI;

public class CodyBuffSlot : MonoBehaviour
{
    [SerializeField]
    private Image buffIcon;

    [SerializeField]
    private Text buffName;

    [SerializeField]
    private Text time;

    [SerializeField]
    private Text des;


    public void SetCodyBookBuff(Sprite icon, string name, int time, string des)
    {
        buffIcon.sprite = icon;
        buffName.text = name;
        // The translated string is a format template with time as its only argument; this.
        // separates the Text field from the parameter of the same name.
        this.time.text = string.Format(LanguageService.GetTranslation("UI/Status/Cody/SofaGameBuff/Duration"), time);
        this.des.text = des;
    }
}
