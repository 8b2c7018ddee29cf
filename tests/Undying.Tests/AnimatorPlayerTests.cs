using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class AnimatorPlayerTests : EngineTest
    {
        // A model with its animator on a child and no clip named to play on awake plays the clip
        // that it is asked for.
        [Fact]
        public void AModelWithNoClipToPlayOnAwakePlaysTheClipItIsAskedFor()
        {
            var model = new GameObject("Model");
            var body = new GameObject("Body");
            body.transform.SetParent(model.transform);
            var animator = body.AddComponent<Animator>();
            var player = model.AddComponent<AnimatorPlayer>();

            player.SetAllClipCallBack();
            player.PlayAnim("Wave", 0, 1f, 0f, null);

            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
        }
    }
}
