/*
 * Detects when a playable character has died or, in endless mode, has gathered too many decline
 * (Talent) effects, and runs the game-over sequence. OnLoad clears state and exposes
 * RequestGameOver, BackToMainMenu, Retry and a four-argument request through GameOverService
 * delegates. OnFixedUpdate polls each physics step and calls RequestGameOver. In endless mode that
 * either uses up a retry by rewriting the save, or records the run and may delete the save. The
 * shared flag _inGameOverProgress, set by the async progress routine, blocks repeat requests until
 * OnLoad or OnUnload clears it.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Undying;
using Undying.GameSystem;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Save;
using Undying.Service;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Talent = Decline;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/GameOverSystem")]
    public class GameOverSystem : GameSystemBase
    {
        /// <summary>
        /// Total retries allowed in an endless run; subtracting the world's hasRetryCount gives the
        /// remaining count.
        /// </summary>
        [SerializeField]
        private IntConstant maxRetryCount;
        /// <summary>
        /// When set, an endless run with no retries left has its save deleted, except when running
        /// in the editor.
        /// </summary>
        [SerializeField]
        private bool deleteSaveFileWhenDie;
        /// <summary>
        /// Decline threshold: reaching it ends an endless game, and a retry strips Talent effects
        /// until the count drops below it.
        /// </summary>
        [SerializeField]
        private int gameOverDeclineCount = 10;
        /// <summary>
        /// Set by GameOverProgressAsync; while true, OnFixedUpdate and RequestGameOver return at
        /// once, so only one game over runs at a time.
        /// </summary>
        private bool _inGameOverProgress;
        /// <summary>
        /// Request read by the delayed dialog; when it is null the dialog is not shown.
        /// </summary>
        private GameOverInfo? _currentGameOverInfo;

        #region override
        protected override void OnLoad()
        {
            // State is reset before the service delegates are assigned, so the first request
            // through them starts from a cleared flag.
            ClearState();
            RegisterServiceImpl();
        }

        protected override void OnUnload()
        {
            _inGameOverProgress = false;
            _currentGameOverInfo = null;
        }
        private void RegisterServiceImpl()
        {
            // Static delegates: callers go through GameOverService, which forwards to this
            // instance; a later assignment from another load replaces these.
            GameOverService.RequestGameOverImpl = RequestGameOver;
            GameOverService.BackToMainMenuImpl = BackToMainMenu;
            GameOverService.RetryImpl = Retry;
            GameOverService.RequestGameOverForBoltImpl = RequestGameOverForBolt;
        }

        protected override void OnFixedUpdate()
        {
            // Checks run in order: leaving the game state, dreaming, or an ongoing game over skips
            // the step. After that comes Anling's death, then Cody's, then the endless decline
            // limit, and only the first hit requests a game over this step.
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }

            if (DreamSystem.CheckIsDreaming())
            {
                return;
            }
            if (_inGameOverProgress)
            {
                return;
            }

            if (CheckAnlingDead())
            {
                // GetGameOverInfo maps the last HP-loss cause to a reason; its string part is not
                // used here, and an unmapped cause throws.
                var info = GetGameOverInfo(GameWorldBase.Instance.anling);

                RequestGameOver(new GameOverInfo()
                {
                    memberType = MemberType.Anling,
                    reason = info.Item1

                });
                return;
            }

            if (CheckCodyDead())
            {
                
                var info = GetGameOverInfo(GameWorldBase.Instance.cody);

                RequestGameOver(new GameOverInfo()
                {
                    memberType = MemberType.Cody,
                    reason = info.Item1

                });

                return;
            }

            var gameMode = GameStateService.CurrentGameMode;
            // Example: with the default limit of 10, reaching ten declines triggers a
            // MaxTalentCount game over credited to Anling.
            if (gameMode == GameModeType.Endless && AnlingService.GetCurrentDeclineCount() >= gameOverDeclineCount)
            {
                RequestGameOver(new GameOverInfo()
                {
                    memberType = MemberType.Anling,
                    reason = GameOverReason.MaxTalentCount
                });
            }
        }

        private bool CheckAnlingDead()
        {
            var anling = CharacterService.GetAnling();
            // When the live character exists, its Dead flag decides; otherwise the dead flag in
            // the world's Anling data decides.
            if (anling != null)
            {
                if (anling != null && anling.Dead)
                {
                    return true;
                }
            }
            else if (GameWorldBase.Instance.anling.dead) //防止过场未执行完毕（加入角色）就Game Over
            {
                return true;
            }
            return false;
        }

        private bool CheckCodyDead()
        {
            // Same two-source check as for Anling: the live Cody first, else the world's cody
            // data, which must then exist.
            var cody = CharacterService.GetCody();
            if (cody != null)
            {
                if (cody != null && cody.Dead)
                {
                    return true;
                }
            }
            else if (GameWorldBase.Instance.cody.dead)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a full GameOverInfo with detail and second reason; RequestGameOver then
        /// overwrites secondReason with its own computed value.
        /// </summary>
        private void RequestGameOverForBolt(MemberType memberType, GameOverReason reason, GameOverReason secondReason, string detail)
        {
            GameOverInfo info = new GameOverInfo()
            {
                memberType = memberType,
                reason = reason,
                secondReason = secondReason,
                detail = detail
            };
            RequestGameOver(info);
        }
        private void RequestGameOver(GameOverInfo info)
        {
            // Ignored while a game over runs, so polling and service calls cannot start a second
            // sequence.
            if (_inGameOverProgress) return;
            int remainRetryCount = 0;
            // Retry and record handling applies only in endless mode; in other modes
            // remainRetryCount stays 0 and the dialog shows no retries.
            var endlessGameWorld = (GameWorldBase.Instance as EndlessModeGameWorld);
            if (endlessGameWorld != null)
            {
                // Example: maxRetryCount 3 with 1 used leaves 2, so the save is rewritten for a
                // retry; with 3 used it is 0 and the run is recorded instead.
                remainRetryCount = maxRetryCount.Value - endlessGameWorld.hasRetryCount;
                if (remainRetryCount > 0)
                {
                    // Works on the world parsed from the stored save, not on
                    // GameWorldBase.Instance; its changes reach disk only through SaveWorld below.
                    var save = LoadSaveSystem.Instance.ParseSave(GameModeType.Endless, endlessGameWorld.saveId);
                    if (save is EndlessModeGameWorld world)
                    {
                        world.hasRetryCount++;
                        // saveId is set on the parsed world so SaveWorld targets the same slot as
                        // the running world.
                        world.saveId = endlessGameWorld.saveId;

                        int i = 0;
                        // Removes the last Talent effect in the list one at a time until fewer
                        // than gameOverDeclineCount remain, so a retried run does not end again at
                        // once. For example, 12 effects with a limit of 10 removes three. The
                        // 100-pass cap ends the loop if removal never lowers the count.
                        for (;
                             i < 100
                             && world.anling.Effects.Count(x => x is Talent) >= gameOverDeclineCount;
                             i++)
                        {
                            var talent = world.anling.Effects.Last(x => x is Talent);
                            AnlingService.RemoveEffectFromWorld(world, talent.Guid);    
                        }

                        // Hitting the cap returns before the flag, stored info and progress
                        // routine are set, so no sequence runs for this request and the save is
                        // not written.
                        if (i == 100)
                        {
                            Debug.Log($"计数器超出范围");
                            //直接跳过游戏结束。应该不会出现
                            return;
                        }
                        
                        SaveService.SaveWorld(world, world.saveId);
                    }
                }
                else
                {
                    // No retries left: the day, cause, symptom and decline counts, unlocked
                    // location count and current local time go into the public endless record.
                    PublicSaveService.AddEndlessModeRecord(new EndlessModeRecord()
                    {
                        day = TimeService.GetCurrentDay(),
                        dieReason = info.reason,
                        symptomCount = AnlingService.GetCurrentSymptomCount(),
                        declineCount = AnlingService.GetCurrentDeclineCount(),
                        unlockedLocationCount = GameLocationService.GetAllAvailableLocations().Length,
                        recordRealTime = DateTime.Now.ToBinary(),
                    });

                    if (deleteSaveFileWhenDie)
                    {
                        if (Application.isEditor)
                        {
                            Debug.Log($"编辑器跳过删除存档");
                        }
                        else
                        {
                            SaveService.DeleteSave(GameModeType.Endless, GameWorldBase.Instance.saveId);
                        }
                    }
                    
                }

                // Runs for both endless branches, after the save has been rewritten or deleted.
                UISavePackageCache.Clear();
            }


 	        // Set before the info is stored: GameOverInfo is a struct (it is used as Nullable), so
 	        // the stored copy would not see a later change.
 	        info.secondReason = GetSecondReason(info.memberType, info.reason);
             _currentGameOverInfo = info;

            // The async routine runs synchronously up to its first await, so _inGameOverProgress
            // is already true when this call returns; destroying the runtime object cancels the
            // wait.
            GameOverProgressAsync(remainRetryCount, GameRuntime.Instance.gameObject.GetCancellationTokenOnDestroy()).Forget();

            var reasonString = string.IsNullOrEmpty(info.reason.ToString()) ? "Unknown" : info.reason.ToString();
            // The design event name carries member type and reason, with the reason text repeated,
            // and the current day as its value.
            GameAnalyticsService.SendDesignEvent($"PlayerDeath:{info.memberType}:{info.reason}:{reasonString}", TimeService.GetCurrentDay());
        }

        private static GameOverReason GetSecondReason(MemberType memberType, GameOverReason firstReason)
        {
            // Attributes start at 0, so a member type other than Anling or Cody reads as starving
            // and yields DieOfStarve unless that was the first reason.
            float hungerValue = 0;
            float thirstValue = 0;
            float healthValue = 0;

            switch (memberType)
            {
                case (MemberType.Anling):
                    hungerValue = AnlingService.GetAttributeValue("Hunger");
                    thirstValue = AnlingService.GetAttributeValue("Thirsty");
                    break;
                case (MemberType.Cody):
                    hungerValue = CodyService.GetAttributeValue("Hunger");
                    thirstValue = CodyService.GetAttributeValue("Thirsty");
                    break;
            }

            // Checks run hunger, then thirst, then Cody's health, skipping whichever matches the
            // first reason; e.g. first reason DieOfStarve with thirst at 0 gives DieOfThirsty. If
            // none applies, the result is TogetherDie.
            if (hungerValue <= 0 && firstReason != GameOverReason.DieOfStarve)
            {
                return GameOverReason.DieOfStarve;

            }

            if (thirstValue <= 0 && firstReason != GameOverReason.DieOfThirsty)
            {
                return GameOverReason.DieOfThirsty;
            }

            if (memberType == MemberType.Cody)
            {
                healthValue = CodyService.GetAttributeValue("Health");

                if (healthValue <= 0 && firstReason != GameOverReason.DieOfHurt)
                {

                    return GameOverReason.DieOfHurt;
                }
            }

            return GameOverReason.TogetherDie;
        }

        private void ClearState()
        {
            _inGameOverProgress = false;
            _currentGameOverInfo = null;
        }

        private async UniTask GameOverProgressAsync(int remainRetryCount, System.Threading.CancellationToken token)
        {
            _inGameOverProgress = true;
            // Leaving InGame also stops OnFixedUpdate's death checks during the wait.
            GameStateService.ChangeGameState(GameState.Stop);
            EventService.TriggerGameOverEvent();

            // Waits about three seconds of scaled frame time, yielding once per pass, so the wait
            // stretches or stalls with Time.timeScale.
            float passDelta = 0f;
            while (passDelta < 3f)
            {
                // Cancellation throws out of the routine, so the dialog is skipped and
                // _inGameOverProgress stays true until state is cleared.
                token.ThrowIfCancellationRequested();
                passDelta += UnityEngine.Time.deltaTime;
                await System.Threading.Tasks.Task.Yield();
            }

            if (_currentGameOverInfo != null)
            {
                // The dialog gets the member, both reasons, the detail and the remaining retries;
                // detail is set only by RequestGameOverForBolt.
                var gameOver = GameUI.Instance.Dialog.Show("Dialog_GameOver");

                gameOver.SendData(_currentGameOverInfo.Value.memberType.ToString()
                    , _currentGameOverInfo.Value.reason.ToString()
                    ,_currentGameOverInfo.Value.secondReason.ToString()
                    , _currentGameOverInfo.Value.detail
                    , remainRetryCount);
            }

        }
        private void DungeonGameOver()
        {
            GameStateService.ChangeGameState(GameState.Stop);
        }

        private static void BackToMainMenu()
        {
            // Either player may be absent; each present one gets PreChangeLevel before the
            // scene-change event fires.
            CharacterService.GetMainPlayer()?.PreChangeLevel();
            CharacterService.GetPartnerPlayer()?.PreChangeLevel();

            EventService.Trigger("Change_Scene_Pre", "SceneBootScreen");

            // The state switches to InMenu before loading starts; NPC, level theme, inform queue
            // and runtime cleanup follow.
            GameStateService.ChangeGameState(GameState.InMenu);
            LoadingScreenService.EnterLoadingSwitchLevel("SceneBootScreen");
            NPCSystem.instance.ClearSystemCore();
            Undying.Sound.LevelThemeSystem.Instance.Clear();
            UIService.ClearInformQueue();


            if (GameRuntime.Instance != null)
            {
                GameRuntime.Instance.OnSceneEnd();
            }
        }

        private void Retry()
        {
            var endlessGameWorld = (GameWorldBase.Instance as EndlessModeGameWorld);
            // Only endless runs can retry; other modes return without doing anything.
            if (endlessGameWorld == null) return;


            SaveService.LoadFromSave(GameModeType.Endless, endlessGameWorld.saveId);

            // The world is read again after loading, so the target level comes from the data just
            // loaded from the save.
            var world = (GameWorldBase.Instance as EndlessModeGameWorld);
            if (world == null) return;

            NPCSystem.instance.ClearSystemCore();
            UIService.ClearInformQueue();

            MemberType playerType = WorldService.GetMainPlayerType();

            string targetLevel;
            // The main player's stored level is reloaded; an unexpected member type falls back to
            // a fixed level id.
            switch (playerType)
            {
                case MemberType.Anling:
                    targetLevel = world.anling.CurrentLevelId;
                    break;
                case MemberType.Cody:
                    targetLevel = world.cody.CurrentLevelId;
                    break;
                default:
                    targetLevel = "AnLing_House_L2";
                    break;
            }

            LoadingScreenService.EnterLoadingSwitchLevel(targetLevel);
        }

        private bool IsGameOver()
        {
            return _inGameOverProgress;
        }

        private (GameOverReason, string) GetGameOverInfo(PlayerCharacter playerCharacter)
        {
            // Thirst, hunger and stench map to their own reasons, while hurt and attack both give
            // TogetherDie. Any other cause throws ArgumentOutOfRangeException up through
            // OnFixedUpdate, and the string part is always empty.
            switch (playerCharacter.LastReduceHpReason)
            {
                case ReduceHpReasonType.ThirstReduce:

                    return (GameOverReason.DieOfThirsty, string.Empty);

                case ReduceHpReasonType.HungerReduce:

                    return (GameOverReason.DieOfStarve, string.Empty);

                case ReduceHpReasonType.StenchReduce:

                    return (GameOverReason.DieOfPoison, string.Empty);

                case ReduceHpReasonType.Hurt:
                case ReduceHpReasonType.Attack:
                    return (GameOverReason.TogetherDie, string.Empty);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
