using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Undying
{
    public class UI_Confirm : MonoBehaviour
    {
        /// <summary>
        /// Shows the first view registered as Screen/Confirm. First() throws if there is none.
        /// </summary>
        public static void Show()
        {
            var index = UIView.GetViews("Screen", "Confirm").First();
            index.Show();
            var c = index.GetComponent<UI_Confirm>();
        }
    }
}
