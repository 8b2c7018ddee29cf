/*
 * Drives a test scene for Yarn dialogue. Once the database returns programs, it lists their names
 * in a dropdown and wires the language and player dropdowns. It sets Chinese and the player
 * AnlingCody as defaults and hands the DialogueRunner to the Dialog_YarnConversationTest
 * singleton. Pressing the start button looks up the chosen program and opens the test panel with
 * all of its node names, starting from index 0. The language dropdown only changes the stored game
 * language, which reaches the runner at the next start press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;
using UnityEngine.UI;
using Undying.GameData;

namespace Undying
{
    public class YarnConversationTest : MonoBehaviour
    {
        [SerializeField]
        private Dropdown yarnProgramList;
        [SerializeField]
        private Dropdown language;
        [SerializeField]
        private Dropdown player;
        [SerializeField]
        private YarnProgramDataBase yarnProgramDataBase;
        [SerializeField]
        private Button start;
        [SerializeField]
        private Dialog_YarnConversationTest testPanel;

        private DialogueRunner yarnRunner;
        /// <summary>
        /// Keyed by program name; the dropdown option text is used as the key when start is
        /// pressed.
        /// </summary>
        private Dictionary<string, YarnProgram> yarnPrograms = new Dictionary<string, YarnProgram>();

        private void Awake()
        {
            yarnRunner = gameObject.GetComponent<DialogueRunner>();
            // The runner stays disabled until Start has set its language and dialogue UI.
            yarnRunner.enabled = false;
            start.onClick.AddListener(OnInteract);
        }

        private IEnumerator Start()
        {
            // Checks every frame until the database holds at least one program; all of the setup
            // below waits for that.
            yield return new WaitUntil(() => 
            {
                return yarnProgramDataBase.GetAllData().Count > 0;
            });

            // The dropdown's option order follows this dictionary's enumeration order.
            yarnPrograms = yarnProgramDataBase.GetAllData();

            List<string> yarnNames = new List<string>();
            foreach (KeyValuePair<string, YarnProgram> kv in yarnPrograms)
            {
                yarnNames.Add(kv.Key);
            }

            yarnProgramList.AddOptions(yarnNames);
            language.onValueChanged.AddListener(ChangeLanguage);
            player.onValueChanged.AddListener(SetPlayer);

            // These defaults are set in code rather than read from the dropdowns, so the
            // dropdowns' shown values may differ until the user changes them.
            SingletonData.GameSetting._language = GameLanguage.Chinese;
            DialogueSystem.Instance.test_CurPlayer = "AnlingCody";
            yarnRunner.textLanguage = LanguageService.GetYarnRunnerTextLanguage(SingletonData.GameSetting._language);
            yarnRunner.enabled = true;
            yarnRunner.dialogueUI = Dialog_YarnConversationTest.Instance;
            Dialog_YarnConversationTest.Instance.SetupDialogueRunner(yarnRunner);
            Dialog_YarnConversationTest.Instance.SetCommand();
        }

        private void OnDestroy()
        {
            if (Dialog_YarnConversationTest.Instance != null)
                Dialog_YarnConversationTest.Instance.UnregisterDialogRunner(yarnRunner);
        }

        public void OnInteract()
        {
            // The option text doubles as the key into yarnPrograms.
            string yarnName = yarnProgramList.options[yarnProgramList.value].text;
            Dialog_YarnConversationTest.Instance.YarnRunner.textLanguage = 
                LanguageService.GetYarnRunnerTextLanguage(SingletonData.GameSetting._language);
            YarnProgram yarn = yarnPrograms[yarnName];
            string[] startNodes = yarn.nodeNames;
            if (yarn != null && startNodes.Length > 0)
            {
                testPanel.gameObject.SetActive(true);
                testPanel.OnReceiveData(yarn, startNodes, 0);
            }
        }

        /// <summary>
        /// Maps the option's text, not its index, to a GameLanguage; text that matches none of the
        /// five cases leaves the setting unchanged.
        /// </summary>
        private void ChangeLanguage(int index)
        {
            string optionText = language.options[index].text;
            switch (optionText)
            {
                case "Chinese":
                    SingletonData.GameSetting._language = GameLanguage.Chinese;
                    break;
                case "ChineseTraditional":
                    SingletonData.GameSetting._language = GameLanguage.ChineseTraditional;
                    break;
                case "English":
                    SingletonData.GameSetting._language = GameLanguage.English;
                    break;
                case "Japanese":
                    SingletonData.GameSetting._language = GameLanguage.Japanese;
                    break;
                case "Korean":
                    SingletonData.GameSetting._language = GameLanguage.Korean;
                    break;
            }
        }

        private void SetPlayer(int index)
        {
            DialogueSystem.Instance.test_CurPlayer = player.options[index].text;
        }
    }
}
