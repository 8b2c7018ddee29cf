/*
 * Holds the player checks behind the PlayerExist Yarn function: a test one that compares against
 * an inspector string and a live one that checks the main player and the team.
 */
using Sirenix.OdinInspector;
using SF;


using UnityEngine;
using UnityAtoms.BaseAtoms;

using Undying.Service;

namespace Undying
{
    public partial class DialogueSystem
    {
        /// <summary>
        /// Name compared by the test runner's PlayerExist check.
        /// </summary>
        public string test_CurPlayer;

        bool CheckPlayerIngfoState(string input)
        {
            return (test_CurPlayer == input);

        }

        /// <summary>
        /// A single name needs that member to be the main player and in the team, e.g. "CodyAnling"
        /// needs Cody as main player with both in the team; any other string is false.
        /// </summary>
        internal static bool CheckPlayerTeamState(string input)
        {
            var mainPlayerType = WorldService.GetMainPlayerType();
            switch (input)
            {
                case "Anling":
                    return mainPlayerType == MemberType.Anling && CharacterService.CheckCharacterInTeam(MemberType.Anling);
                case "Cody":
                    return mainPlayerType == MemberType.Cody && CharacterService.CheckCharacterInTeam(MemberType.Cody);
                case "AnlingCody":
                    return mainPlayerType == MemberType.Anling && CharacterService.CheckCharacterInTeam(MemberType.Anling) && CharacterService.CheckCharacterInTeam(MemberType.Cody);
                case "CodyAnling":
                    return mainPlayerType == MemberType.Cody && CharacterService.CheckCharacterInTeam(MemberType.Anling) && CharacterService.CheckCharacterInTeam(MemberType.Cody);
            }
            return false;
        }
    }
}
