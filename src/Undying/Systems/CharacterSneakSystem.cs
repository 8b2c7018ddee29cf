/*
 * Handles sneaking for the player characters. Every frame, while the main player sneaks, a small
 * sphere overlap against the hide-area layer decides whether they count as inside a hide area. The
 * flag is cleared as soon as they stop sneaking. Every sixty ticks it adds to the time anling has
 * spent sneaking that day, and unlocks an achievement once the total crosses six hours. On load it
 * registers callbacks with CharacterService and CameraService that return the inspector
 * multipliers and the hide-area state. An optional on-screen readout shows the sneak flags for the
 * main and partner players.
 */
using DG.Tweening;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using EventService = Undying.Service.EventService;

namespace Undying.Systems
{
    [CreateAssetMenu( menuName = "Undying/Systems/CharacterSneakSystem")]
    public class CharacterSneakSystem : GameSystemBase
    {
        /// <summary>
        /// These factors are handed to CharacterService through the registered callbacks.
        /// </summary>
        [SerializeField] private float searchMulti_sneak = 0.8f;
        [SerializeField] private float searchMulti_ambush = 0.8f;
        [Header("Zoom")]
        [SerializeField] private float cameraZoomOut_Sneak = 1.3f;
        
        public static CharacterSneakSystem Instance;
        
        [SerializeField] private bool DebugConsole;

        #region SneakHideArea
        [HeaderAttribute("SneakHideArea")]
        private static Collider[]  notUsing = new Collider[32];
        private int sneakHideLayer;
        #endregion
        
        #region GameInputSystemBase
        
        protected override void OnLoad() {
            Instance = this;
            
            sneakHideLayer =  LayerMask.NameToLayer("SneakHideArea");
            
            RegisterServiceImpl();
        }
        
        protected override void OnUnload() {
        }
        #endregion

        #region Update
        protected override void OnUpdate()
        {
            var character = CharacterService.GetMainPlayer();
            if (character != null)
            {
                // Sneak Hide Area
                if (character.IsSneaking)
                {
                    // A 0.1-unit sphere at the character position counts as inside when any
                    // hide-area collider overlaps that point.
                    int count = Physics.OverlapSphereNonAlloc(character.GetTransform().position, 0.1f, notUsing, Constants.GameConstants.Layer_SneakHideArea);
                    character.SetSneakHideArea(count > 0);
                }
                else
                {
                    // Leaving sneak clears the flag right away, without waiting for a physics
                    // query.
                    character.SetSneakHideArea(false);
                }
            }
        }

        protected override void OnUpdatePerSixtyTick()
        {
            var player = CharacterService.GetAnling();
            var anling = World.GameWorldBase.Instance.anling;
            if (player == null || anling == null)
            {
                return;
            }
            if (player.IsSneaking)
            {
                // The record is kept per in-game day; a change of day resets the running total in
                // the else branch.
                int currentTime = TimeService.GetCurrentDay();
                if (anling.lastSneakRecordDay == currentTime)
                {
                    uint originTime = anling.daySneakTime;
                    // Each call adds 60 to the daily total, so six hours takes 360 calls.
                    anling.daySneakTime += 60; // 一分钟tick一次
                    // 6 hour
                    int totalSixHour = 21600;// >= 6 * 60 * 60
                    // The achievement fires only when this step crosses 21600. For example, going
                    // from 21540 to 21600 triggers it, and later steps from 21600 upward do not.
                    if (originTime < totalSixHour && anling.daySneakTime >= totalSixHour)
                    {
                        // trigger
                        AchievementService.TriggerAchievement("Ach_Anling_StealthWithCody6Hour");
                    }
                }
                else
                {
                    // The first sneaking call of a new day only starts a new record and adds no
                    // time.
                    anling.lastSneakRecordDay = (uint)currentTime;
                    anling.daySneakTime = 0;
                }
            }
        }

        #endregion

        private void RegisterServiceImpl()
        {
            // Other code reaches these values only through the service delegates, so this must run
            // on load before any query.
            CharacterService.GetSearchRadiusMulti_SneakImpl = GetSearchRadiusMulti_Sneak;
            CharacterService.GetSearchRadiusMulti_AmbushImpl = GetSearchRadiusMulti_Ambush;
            CharacterService.GetMainPlayerInSneakHideAreaImpl = GetMainPlayerInSneakArea;
            CameraService.GetZoomOutMulti_SneakImpl = GetZoomOutMulti;
        }

        private float GetSearchRadiusMulti_Sneak()
        {
            return searchMulti_sneak;
        }

        private float GetSearchRadiusMulti_Ambush()
        {
            return searchMulti_ambush;
        }

        private bool GetMainPlayerInSneakArea()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            // False when there is no main player, instead of throwing.
            return mainPlayer != null && mainPlayer.InSneakHideArea();
        }

        private float GetZoomOutMulti()
        {
            return cameraZoomOut_Sneak;
        }

        #region OnDrawGUI
        protected override void OnDrawGUI() {
            if (DebugConsole && Application.isPlaying) {
                var cody = CharacterService.GetMainPlayer();
                var partner = CharacterService.GetPartnerPlayer();
                
                if (cody != null) {
                    // The first label of each pair shows the sneaking flag and the second shows
                    // the hide-area flag.
                    GUI.Label(new Rect(100, 50, 150, 30), "[Sneak] Main:" + cody.IsSneaking.ToString());
                    GUI.Label(new Rect(100, 90, 150, 30), "[Sneak] Main:" + cody.InSneakHideArea().ToString());
                }

                if (partner != null) {
                    GUI.Label(new Rect(100, 130, 150, 30), "[Sneak] Partner:" + partner.IsSneaking.ToString());
                    GUI.Label(new Rect(100, 170, 150, 30), "[Sneak] Partner:" + partner.InSneakHideArea().ToString());
                }

            }
        }
        
        #endregion
    }
}
