/*
 * Sets two text labels and switches the background image between two fixed grey tints.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    //UI组件-物品制作步骤显示->UIComp_TwoText
    public class UIComp_TwoText : MonoBehaviour
    {
        [SerializeField] private Text text_A;
        [SerializeField] private Text text_B;
        [SerializeField] private Image img_bg;

        /// <summary>
        /// Both tints use half alpha; SetColor(true) picks the lighter one.
        /// </summary>
        Vector4 colorA = new Vector4(0.23f, 0.23f, 0.23f, 0.5f);
        Vector4 colorB = new Vector4(0.17f, 0.17f, 0.17f, 0.5f);

        public void SetText(string contentA, string contentB)
        {
            text_A.text = contentA;
            text_B.text = contentB;  
        }

        public void SetColor(bool toColorA)
        {
            img_bg.color = toColorA ? colorA : colorB;
        }
    }
}
