/*
 * Confirm popup with a text body; SetContentText returns the popup so it chains with the action
 * setters.
 */
using Undying;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    public class GeneralConfirmPopup : ConfirmPopup
    {
        [SerializeField] private Text contentText;

        public GeneralConfirmPopup SetContentText(string content)
        {
            contentText.text = content;
            return this;
        }
    }
}
