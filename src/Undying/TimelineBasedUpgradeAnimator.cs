/*
 * Plays a one-shot upgrade timeline on the character and takes progress from the timeline itself,
 * so a higher speed shortens the upgrade.
 */
namespace Undying
{
    public class TimelineBasedUpgradeAnimator : IUpgradeAnimator
    {
        private TimelineAnimationPlayerV2 _animationPlayer;
        private Undying.GameCharacter.Player.IPlayer _cody;

        public TimelineBasedUpgradeAnimator(TimelineAnimationPlayerV2 animationPlayer, Undying.GameCharacter.Player.IPlayer cody)
        {
            _animationPlayer = animationPlayer;
            _cody = cody;
        }
        
        public void Play()
        {
            _animationPlayer.Play(default, _cody);
            // Speed is the action rate times BuildSpeedScale. A rate of 1.2 with a scale of 1.5
            // plays the timeline at 1.8×, so it finishes in about 56% of its length.
            var actionSpeed = _cody.GetActionSpeedRate() * GameCharacter.CodyService.BuildSpeedScale;
            _animationPlayer.SetSpeed(actionSpeed);
        }
        
        public float Progress => _animationPlayer.GetProgress();

        public void Stop()
        {
            _animationPlayer.Stop();
        }
    }
}
