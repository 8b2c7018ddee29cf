/*
 * Checks the two boot components against scenes registered in the catalog. BootScript's
 * asynchronous switch ends with SceneBootScreen active. SimpleBoot loads the scene at its
 * sceneAddress, and an address the catalog lacks changes nothing.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Undying.Tests
{
    public class BootTests : EngineTest
    {
        [Fact]
        public void BootScriptSwitchesToTheMainMenuScene()
        {
            StandIn.Catalog.RegisterScene("SceneBootScreen");
            new GameObject("AntiCracking").AddComponent<AntiCracking>();
            var boot = new GameObject("Boot").AddComponent<BootScript>();

            var switching = boot.SwitchToMainMenuAsync(CancellationToken.None);
            // Five frames give the asynchronous switch time to finish before the active scene is
            // read.
            StandIn.Engine.Run(5);

            Assert.Equal("SceneBootScreen", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SimpleBootLoadsItsSceneAndAnUnknownOneIsNotLoaded()
        {
            StandIn.Catalog.RegisterScene("Assets/Scenes/Town.unity");
            var boot = new GameObject("Boot").AddComponent<SimpleBoot>();
            boot.sceneAddress = "Assets/Scenes/Town.unity";
            StandIn.Engine.Run(5);
            // The scene registered by its full asset path is reported by its file name, Town.
            Assert.Equal("Town", SceneManager.GetActiveScene().name);

            var other = new GameObject("Boot").AddComponent<SimpleBoot>();
            other.sceneAddress = "Assets/Scenes/Missing.unity";
            StandIn.Engine.Run(5);
            // The second boot's address was never registered, so Town stays the active scene.
            Assert.Equal("Town", SceneManager.GetActiveScene().name);
        }
    }
}
