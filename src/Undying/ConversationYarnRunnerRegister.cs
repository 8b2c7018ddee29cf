/*
 * Keeps the Yarn DialogueRunner on this object disabled until the Dialog_YarnConversation
 * singleton exists. It then sets the runner's text language from the current game language,
 * enables it, hands it that singleton as its dialogue UI and registers it there. On destruction it
 * unregisters from the singleton if the singleton is still present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;
using Undying.Service;

namespace Undying
{
    public class ConversationYarnRunnerRegister : MonoBehaviour
    {
        private DialogueRunner yarnRunner;

        private void Awake()
        {
            yarnRunner = GetComponent<DialogueRunner>();
            yarnRunner.enabled = false;
        }

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => Dialog_YarnConversation.Instance != null);
            yarnRunner.textLanguage = LanguageService.GetYarnRunnerTextLanguage(LanguageService.GetCurrentGameLanguage());
            yarnRunner.enabled = true;
            yarnRunner.dialogueUI = Dialog_YarnConversation.Instance;
            Dialog_YarnConversation.Instance.SetupDialogueRunner(yarnRunner);
        }

        private void OnDestroy()
        {
            if (Dialog_YarnConversation.Instance != null)
            {
                Dialog_YarnConversation.Instance.UnregisterDialogRunner(yarnRunner);
            }
        }
    }
}
