/*
 * Checks every frame until GameUI.Instance exists, then shows the Dialog_YarnConversationTest
 * dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class YarnTestManager : MonoBehaviour
    {

        private IEnumerator Start()
        {
            yield return new WaitUntil(() =>
            {
                return GameUI.Instance != null;
            });

            GameUI.Instance.Dialog.Show( "Dialog_YarnConversationTest");
        }

    }
}
