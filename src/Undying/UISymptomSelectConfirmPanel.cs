/*
 * Displays the confirmation summary of the picked symptoms. The background is chosen by pick
 * count, copies of the picked icons are borrowed from the dialog's pool, and all symptom and
 * additional effect descriptions are listed as dash-prefixed lines. Clear returns the borrowed
 * icons to the dialog's pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

namespace Undying
{
    public class UISymptomSelectConfirmPanel : MonoBehaviour
    {
        [SerializeField] GameObject _iconContent;
        [SerializeField] Text text_debuff;
        [SerializeField] Text text_buff;
        [SerializeField] Sprite[] sprite_bg;
        [SerializeField] Image image_backGround;

        private List<UISymptomSelectIcon> list_icons = new List<UISymptomSelectIcon>();

        /// <summary>
        /// sprite_bg is indexed by pick count minus one, for example 2 picks use sprite_bg[1], so
        /// at least one icon is expected.
        /// </summary>
        public void SetConfirmInfo(List<UISymptomSelectIcon> icons)
        {
            int index = icons.Count - 1;
            image_backGround.sprite = sprite_bg[index];
            image_backGround.SetNativeSize();

            StringBuilder buffSB = new StringBuilder();
            StringBuilder debuffSB = new StringBuilder();

            for (int i = 0; i < icons.Count; i++)
            {
                SymptomIconInfo info = icons[i].GetSymptomInfo;
                // New icons are separate pooled copies, so the picked icons in the dialog stay
                // where they are.
                UISymptomSelectIcon item = Dialog_SymptomSelect.Instance.GetNewIcon(); //Pool
                item.transform.SetParent(_iconContent.transform);
                item.SetInfo(info);
                list_icons.Add(item);

                debuffSB.Append("-");
                debuffSB.Append(info.symptom_description);
                debuffSB.Append('\n');

                buffSB.Append("-");
                buffSB.Append(info.additionalEffect_description);
                buffSB.Append('\n');
            }

            text_debuff.text = debuffSB.ToString();
            text_buff.text = buffSB.ToString();


        }

        /// <summary>
        /// Uses Dialog_SymptomSelect.Instance, so the dialog must still exist when this runs.
        /// </summary>
        public void Clear()
        {
            foreach (var item in list_icons)
                Dialog_SymptomSelect.Instance.ReturnIcon(item);
            list_icons.Clear();
        }
    }
}
