/*
 * Starts a game in one of three ways: continuing a numbered save, continuing from chapter select,
 * or creating a new world. The continue paths move the game state from Boot to Init when needed.
 * Each path picks a starting level, enters the loading screen for it, and then loads or saves the
 * world through the save services. The static properties hold a difficulty mode, a world setting
 * and a world to inherit.
 */
using System;
using Undying.GameCharacter;
using Undying.Save;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Undying
{
    public class GameBoot
    {
        public static GameModeType DifficultySelectGameModeType { get; set; }

        public static WorldSetting DifficultyWorldSetting { get; set; }
        public static GameWorldBase inheritSave { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {

        }
        
        public static void GameContinueBoot(GameModeType gameMode, string saveId)
        {
            if (Service.GameStateService.CurrentGameState == GameState.Boot)
            {
                Service.GameStateService.ChangeGameState(GameState.Init);
            }
            
            // Parses the save for this mode and id. A save without its own id takes the requested
            // one.
            var gameworld = Undying.Save.LoadSaveSystem.Instance.ParseSave(gameMode, saveId);
            if (string.IsNullOrEmpty(gameworld.saveId))
            {
                gameworld.saveId = saveId;
            }

            // Picks the main member by MainPlayer, and the other member as its counterpart.
            PlayerCharacter mainMember = gameworld.MainPlayer == MemberType.Anling ? gameworld.anling : gameworld.cody;
            PlayerCharacter otherMember = gameworld.MainPlayer == MemberType.Cody ? gameworld.anling : gameworld.cody;
            string characterLocation;
            // A level id containing "(" is parsed as a map position and resolved to a dungeon. If
            // no dungeon matches, the main member is sent to "AnLing_House_L2", and so is the
            // other member if it is also on a map position.
            if (mainMember.CurrentLevelId.Contains("("))
            {
                var mapPos = MapSystem.ParseMapPos(mainMember.CurrentLevelId);
                var dungeon = gameworld.dungeons.Find(x => x.mapPos == mapPos);
                if (dungeon == null)
                {
                    characterLocation = "AnLing_House_L2";
                    mainMember.CurrentLevelId = characterLocation;
                    if (otherMember.CurrentLevelId.Contains("("))
                    {
                        otherMember.CurrentLevelId = characterLocation;
                    }

                    Debug.LogWarning($"未能找到Dungeon:{mapPos},强制角色回家");
                }
                else
                {
                    characterLocation = dungeon.dungeonId;
                }
            }
            else
            {
                characterLocation = mainMember.CurrentLevelId;
            }
            
            // The loading screen is entered before the memory save is cleared and the world is
            // loaded.
            LoadingScreenService.EnterLoadingSwitchLevel(characterLocation);

            LoadSaveSystem.ClearMemorySave();
            // The requested saveId is written over any id the parsed save carried.
            gameworld.saveId = saveId;
            SaveService.LoadWorld(gameworld);
        }
        
        public static void ChapterSelectGameContinueBoot(string saveId, StoryModeGameWorld gameworld)
        {
            if (Service.GameStateService.CurrentGameState == GameState.Boot)
            {
                Service.GameStateService.ChangeGameState(GameState.Init);
            }
            if (string.IsNullOrEmpty(gameworld.saveId))
            {
                gameworld.saveId = saveId;
            }
            PlayerCharacter mainMember = gameworld.MainPlayer == MemberType.Anling ? gameworld.anling : gameworld.cody;
            // Uses the main member's level id as given, without resolving map positions.
            LoadingScreenService.EnterLoadingSwitchLevel(mainMember.CurrentLevelId);

            LoadSaveSystem.ClearMemorySave();
            LoadSaveSystem.Instance.LoadChapterSelectSaveWorld(gameworld, saveId);
        }
        
        /// <summary>
        /// An empty saveId logs an error and stops before anything changes. Otherwise IsNewGame is
        /// set before the world is created. The new world is saved, loaded back from that save, and
        /// only then is the first level loaded. If CreateNewWorld returns null, nothing is saved or
        /// loaded, but IsNewGame stays true.
        /// </summary>
        public static void GameNewBoot(GameModeType gameModeType, WorldSetting worldSetting, string saveId, GameWorldBase worldToInherit = null)
        {
            if (string.IsNullOrEmpty(saveId))
            {
                Debug.LogError("SaveId为空");
                return;
            }

            var firstLevelId = "AnLing_House_L2";

            GameStateService.IsNewGame = true;
            var newSave = Undying.Service.WorldService.CreateNewWorld(gameModeType, worldSetting, worldToInherit);
            if (newSave != null)
            {
                Undying.Service.SaveService.SaveWorld(newSave, saveId);
                Undying.Service.SaveService.LoadFromSave(gameModeType, saveId);
                LoadingScreenService.EnterLoadingSwitchLevel(firstLevelId);
            }
        }
    }
}
