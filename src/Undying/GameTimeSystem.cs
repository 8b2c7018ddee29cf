/*
 * Backs the TimeService and WorldService time calls with GameWorldBase's timeTick, and keeps a
 * flag that says whether time is being passed in bulk. OnLoad installs the delegates and clears
 * the flag, so those service calls rely on this system having loaded.
 */
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;


namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Time/GameTimeSystem")]
    public class GameTimeSystem : GameSystemBase
    {
        /// <summary>
        /// Set and cleared around bulk passes by NormalTimeDriveSystem.PassTimeSeconds.
        /// </summary>
        private bool _passingTime;
        private int _hours = 0;
        private int _minutes = 0;

        protected override void OnLoad()
        {
            this.RegisterServiceImpl();

            _passingTime = false;
        }

        public void SetPassingTimeMark(bool value)
        {
            _passingTime = value;
        }


        private void RegisterServiceImpl()
        {
            WorldService.GetCurrentTimeImpl = this.GetCurrentTime;
            TimeService.CheckIsPassingTimeImpl = this.CheckIsPassingTime;
            TimeService.SetGameTotalSecondsImpl = this.SetGameTotalSeconds;
            TimeService.GetGameTotalSecondsImpl = this.GetGameTotalSeconds;
        }

        private int GetCurrentTime()
        {
            // Casts the unsigned total to int.
            return (int)TimeService.GetGameTotalSeconds();
        }


        private bool CheckIsPassingTime()
        {
            return _passingTime;
        }

        private void SetGameTotalSeconds(uint seconds)
        {
            GameWorldBase.Instance.timeTick = seconds;
        }

        private uint GetGameTotalSeconds()
        {
            // Reports 0 when no world exists yet.
            if (GameWorldBase.Instance == null)
            {
                return 0;
            }

            return GameWorldBase.Instance.timeTick;
        }

        private void SetCurrentTime()
        {
            // Converts _hours and _minutes to seconds into the day: 6:30 gives 6*3600 + 30*60 =
            // 23400.
            TimeService.SetDayTime((uint)(this._hours * 3600 + this._minutes * 60));
        }
    }
}
