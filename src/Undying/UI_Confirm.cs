/*
 * Show finds the view registered as Screen/Confirm and shows it. First throws an exception if no
 * such view is registered.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Undying
{
    public class UI_Confirm : MonoBehaviour
    {
        public static void Show()
        {
            var view = UIView.GetViews("Screen", "Confirm").First();
            view.Show();
            var confirm = view.GetComponent<UI_Confirm>();
        }
    }
}
