/*
 * Drives a looping upgrade animation whose progress comes from elapsed game time, not from the
 * timeline, scaled by the partner's action speed.
 */
using Undying.Service;

namespace Undying
{
    public class GameTimeBasedUpgradeAnimator : IUpgradeAnimator
    {
        private TimelineAnimationPlayerV2 _animationPlayer;
        private Undying.GameCharacter.Player.IPlayer _cody;
        private uint remainTime;
        private float totalDuration = 10f;

        public GameTimeBasedUpgradeAnimator(TimelineAnimationPlayerV2 animationPlayer, Undying.GameCharacter.Player.IPlayer cody)
        {
            _animationPlayer = animationPlayer;
            _cody = cody;
        }

        public void Play()
        {
            _animationPlayer.Play();
            _animationPlayer.StartLoop();
            // Play must run before Progress is read, because it stamps the game-time start point.
            remainTime = TimeService.GetGameTotalSeconds();
        }

        public float Progress
        {
            get
            {
                var actionSpeed = CharacterService.GetPartnerPlayer().GetActionSpeedRate() * GameCharacter.CodyService.BuildSpeedScale;
                // Progress is elapsed game seconds since Play divided by 10 × (2 − speed). At
                // speed 1 the upgrade takes 10 s; at speed 1.5 it takes 5 s.
                return TimeService.GetTimeCountSeconds(remainTime) / (totalDuration * (2f - actionSpeed));
            }
        }

        public void Stop()
        {
            _animationPlayer.Stop();
        }
    }
}
