/*
 * Shows a confirmation popup for a story choice, using the translated popup term and the
 * configured choice image. Confirming stops the wind ambience, records the choice in the storyline
 * system, autosaves, loads AnLing_House_L1 at SpawnPoint_1 and sets an application-level flag.
 * Cancelling moves the main player to the teleport anchor instead. The wind ambience is also
 * stopped whenever this component is destroyed.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using Undying.Sound;

namespace Undying
{
    public class AnlingChoiceDoor : MonoBehaviour
    {
        [SerializeField]
        World.AnlingChoiceType choiceType;
        [SerializeField]
        private Storyline.StorylineSystem storylineSystem;
        [SerializeField]
        private Transform teleportAnchor;
        [SerializeField]
        private string popupTextTerm;

        public void ShowPopup()
        {
            UIPopup popup = UIPopup.Get("GeneralConfirmPopup");

            popup.SetTexts(LanguageService.GetTranslation(popupTextTerm)).GetComponent<GeneralConfirmPopup>()
                .SetOKAction(() =>
                {
                    SoundSystem.StopSFXInstance("event:/BGM/Ambient/Wind");
                    storylineSystem.AnlingMakeChoice(choiceType);
                    // The autosave runs after the choice is recorded, so the save holds it, and
                    // before the level change is started.
                    SaveService.AutoSave();
                    LevelService.GotoLevelFromSameLocation(string.Empty, string.Empty, "AnLing_House_L1", "SpawnPoint_1");
                    Bolt.Variables.Application.Set("PlayPostChoicePerformance", true);
                })
                .SetCancelAction(() =>
                {
                    CharacterService.GetMainPlayer().SetPosition(teleportAnchor.position);
                })
                .SetImage(choiceType);
            popup.Show();

        }

        void OnDestroy()
        {
            SoundSystem.StopSFXInstance("event:/BGM/Ambient/Wind");
        }
    }
}
