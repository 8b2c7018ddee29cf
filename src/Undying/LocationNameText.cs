/*
 * Looks up a location's definition by its id and shows the translation of its name term in the
 * text field.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    // 地名节点
    public class LocationNameText : MonoBehaviour
    {
        [SerializeField]
        Text text;
        // id为大写字母开头，如Location_明珠纺织厂
        public void Setup(string locationId)
        {
            var locDef = GameLocationService.GetLocationDefineByLocationId(locationId);
            text.text = Language.GetTheTranslation(locDef.nameTerm);
        }
    }
}
