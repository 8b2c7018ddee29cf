using Undying.Actor;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// Cody, spawned beside Anling as in the interact option tests, takes a command out of his
    /// Normal state.
    /// </summary>
    public partial class PlayerInteractOptionTests
    {
        [Fact]
        public void CodyCalledToAHidePointLeavesNormalAndSetsOffToHide()
        {
            var hidePoint = new GameObject("HidePoint").AddComponent<HidePointBehaviour>();
            SetField(hidePoint, "enterHidePointAnchor", hidePoint.transform);
            StandIn.Engine.Run(5);
            Assert.Equal("Normal/Normal", cody.CurrentState);

            Assert.True(cody.BeCallToHide(hidePoint.gameObject));
            StandIn.Engine.Run(5);
            Assert.Equal("Hide/Move", cody.CurrentState);
        }
    }
}
