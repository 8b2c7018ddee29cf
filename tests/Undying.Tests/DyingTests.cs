using Undying.GameCharacter;
using Undying.Service;
using Undying.World;
using Xunit;

namespace Undying.Tests
{
    public class DyingTests : PlayerLevelTest
    {
        // A new game, Anling's Hp never read or set before: Cody's Hp falling to 0 starts his dying
        // window on the next frame, while Anling at full Hp stays well.
        [Fact]
        public void CodyAtZeroHpStartsDyingInANewGame()
        {
            SpawnPlayers(null);
            CharacterAttributeSystem.Instance.StartRunning();
            StandIn.Engine.Run(10);

            CodyService.SetAttributeValue("Hp", 0);
            StandIn.Engine.Run(2);

            Assert.True(GameWorldBase.Instance.cody.isDying);
            Assert.False(GameWorldBase.Instance.anling.isDying);
        }
    }
}
