/*
 * Closes the UI this button belongs to: OnCloseDown finds the nearest SF.BaseUI on this object or
 * its parents and pops it, or logs an error when none is found.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{

    public class CloseButton : MonoBehaviour
    {
        public void OnCloseDown()
        {
            var baseUI = GetComponentInParent<SF.BaseUI>();
            if (baseUI)
            {
                baseUI.PopSelf();
            }
            else
            {
                SLog.Error("CloseButton > not found baseUI in Parent!");
            }
        }
    }
}
