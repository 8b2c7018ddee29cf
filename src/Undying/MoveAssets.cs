/*
 * Timeline clip that pushes the owning player forward each frame. The asset finds an IPlayer on
 * the owner or one of its parents. The behaviour moves the player along its facing at moveSpeed,
 * scaled by the graph root's speed, any slow-motion scale and the frame delta.
 */
using UnityEngine;
using UnityEngine.Playables;
using Undying.GameCharacter.Player;

namespace Undying
{
    public class MoveAsset : PlayableAsset
    {
        public float moveSpeed = 1.0f;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<MoveBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.Player = owner.GetComponentInParent<IPlayer>();
            behaviour.moveSpeed = moveSpeed;
            return playable;
        }
    }

    public class MoveBehaviour : PlayableBehaviour
    {
        public IPlayer Player;
        public float moveSpeed;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            if (this.Player == null) {
                return;
            }

            if (this.Player != null) {
                // Example: root speed 1, slow-motion scale 0.5, moveSpeed 4 and a 0.02 s frame
                // give 4 × 0.5 × 0.02 = 0.04 units of movement along forward.
                var rate = (float)playable.GetGraph().GetRootPlayable(0).GetSpeed();

                if (Player is ISlowMotion slowMotionPlayer) {
                    rate *= slowMotionPlayer.AnimationSpeedScale;
                }

                var forward = Player.GetTransform().forward;
                var deltaTime = 0f;

                // The frame delta already includes the global time scale, so pausing time (scale
                // 0) stops the movement.
                deltaTime = info.deltaTime;

                var value = forward * moveSpeed * rate * deltaTime;

                this.Player.Move(value);
            }
        }
    }
}
