/*
 * Displays one resource entry on a location: an icon sprite, a text line and a red-point marker
 * object that callers switch on or off; each setter writes straight to its serialized reference.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Undying
{
    public class LocationResourceItem : MonoBehaviour
    {
        [SerializeField] private GameObject redPointMark;
        [SerializeField] private Image icon;
        [SerializeField] private Text text;
        
        public void SetIcon(Sprite sprite)
        {
            icon.sprite = sprite;
        }

        public void SetRedPointMark(bool active)
        {
            redPointMark.SetActive(active);
        }
        
        public void SetText(string text)
        {
            this.text.text = text;
        }
    }
}
