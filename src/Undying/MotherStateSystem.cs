/*
 * Keeps the mother's state as the numeric "State" attribute held by AnlingService, and on load
 * plugs its reader and changer into MotherStateService and AnlingService. Changing state also
 * zeroes the "Virus" attribute. On each fixed update while the main player is of member type Cody,
 * it stops the subtitle timer and hides the HUD subtitle once the running timer has run out.
 */
using System;
using System.Threading;
using Undying;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.UI;
using Undying.World;

using Cysharp.Threading.Tasks.Triggers;
using Undying.Service;
using SF;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/MotherStateSystem")]
    public class MotherStateSystem : GameSystemBase
    {
        /// <summary>
        /// Set in OnEnable, so it refers to the most recently enabled asset of this type.
        /// </summary>
        public static MotherStateSystem Instance;

        CancellationTokenSource _tokenSource;

        [SerializeField] MotherPerformStateConfig motherPerformStateConfig;

        public bool needPlayEnterStatePerfermance;

        STimer time_SubTitle;

        [SerializeField] YarnProgram yarn_WeakToNormal;
        [SerializeField] string node_WeakToNormal;

        void OnEnable()
        {
            Instance = this;
        }
        protected override void OnLoad()
        {
            _tokenSource = new CancellationTokenSource();
            RegisterServiceImpl();
        }

        protected override void OnStartRunning()
        {
            time_SubTitle = new STimer();
            time_SubTitle.Stop();
        }

        protected override void OnFixedUpdate()
        {
            // No check runs while there is no main player or it is not Cody, so expired subtitles
            // are not hidden then.
            if(CharacterService.GetMainPlayer() == null || CharacterService.GetMainPlayer().GetMemberType() != MemberType.Cody) return;
            
            OnUpdatePerform();
        }

        protected override void OnUnload()
        {
            _tokenSource?.Cancel();
            _tokenSource = null;
        }

        void RegisterServiceImpl()
        {
            MotherStateService.GetMotherStateImpl = GetMotherState;
            AnlingService.ChangeMotherStateImpl = ChangeState;
        }

        MotherState GetMotherState()
        {
            int _state = (int)MotherState.State1;//默认妈妈的初始状态
            float value = AnlingService.GetAttributeValue("State");

            // Values at or below 1, including 0, give State1; larger values are truncated, so 2.7
            // gives state 2.
            if (value <= 1)
                _state = (int)MotherState.State1;
            else
                _state = (int)value;

            return (MotherState)_state;
        }

        void ChangeState(MotherState targetState)
        {
            //设置状态
            Debug.Log($"SetMotherState前:{GetMotherState()}");

            AnlingService.SetAttributeValue("State", (int)targetState);

            // Reads back through GetMotherState, so a stored value at or below 1 logs as State1.
            Debug.Log($"SetMotherState后:{GetMotherState()}");

            //病毒值置0
            AnlingService.SetAttributeValue("Virus", 0);

            
            // Only State2 clears the anling's stateChangeMad flag; other targets leave it
            // unchanged.
            if (targetState == MotherState.State2)
            {
                var anling = GameWorldBase.Instance.anling;
                if (anling != null)
                {
                    anling.stateChangeMad = false;
                }
            }
        }

        void OnUpdatePerform()
        {
            // The timer starts out stopped in OnStartRunning, so this does nothing until it is
            // started.
            if ( time_SubTitle != null && time_SubTitle.pause == false && time_SubTitle.OverTime())
            {
                time_SubTitle.Stop();
                HUD_Subtitle.Instance.Hide();
            }
        }

        void DebugState()
        {
            AnlingService.EnterStateChangeMad();

        }
    }

}
