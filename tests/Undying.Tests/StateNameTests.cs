/*
 * Builds a bare zombie catch and checks that its QTE finishes only after a press is counted. One
 * small test type fills the catcher, character and target roles and stands for both the zombie and
 * the player. The QTE system is loaded and running, and its HUD view exists, before the catch
 * starts. After an update with no presses, the QTE must still be unfinished. One counted press,
 * one engine step and one more update must then finish it.
 */
using Undying.GameCharacter;
using Undying.Systems;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// Jobs where one first-commit file sets a state and another reads it under another name.
    /// </summary>
    public class StateNameTests : EngineTest
    {
        /// <summary>
        /// Only OnCatchStart does anything: it keeps the context it is given. GetCatchTime reports
        /// 10, far above the 0.2 seconds the test's two updates add up to.
        /// </summary>
        class Zombie : MonoBehaviour, ICatcher, ICharacter, ICatcherTarget
        {
            public CatchContextBase CatchContext { get; set; }
            public Vector3 Position => transform.position;
            public void OnCatchStart(CatchContextBase context) => CatchContext = context;
            public void OnCatchEnd() { }
            public float GetCatchTime() => 10f;
            public Vector3 GetDesiredCatcherTargetPosition() => Position;
            public void OnCatchStartExit() { }
            public Transform GetTransform() => transform;
            public CharacterType CharacterType => default;
            public bool Dead => false;
            public int Hp => 1;
            public bool IsTrapped => false;
            public GameObject Entity => gameObject;
            public Vector3 Forward => transform.forward;
            public bool CanBeCaught => true;
            public void OnDamage(IAttackDamage damage) { }
            public void SetPosition(Vector3 targetPos) { }
            public void SetRotation(Quaternion value) { }
        }

        [Fact]
        public void ACaughtPlayerWithAKnifeBreaksFreeOnceTheQtePressIsCounted()
        {
            // The HUD view under category HUD and name QTE, with its three Image fields filled
            // through reflection so HUD_QTE has real images to drive.
            var hud = new GameObject("HUD_QTE");
            hud.AddComponent<UIView>().Id = new UIViewId { Category = "HUD", Name = "QTE" };
            var icon = hud.AddComponent<HUD_QTE>();
            foreach (var image in new[] { "mainIcon", "image_progressInner", "image_progressOutter" })
                SetField(icon, image, new GameObject(image).AddComponent<Image>());
            // The system is created, loaded and started before the catch begins, and unloaded at
            // the end.
            var qte = ScriptableObject.CreateInstance<QTESystem>();
            qte.Load();
            qte.StartRunning();
            var zombie = new GameObject("Zombie").AddComponent<Zombie>();
            var player = new GameObject("Player").AddComponent<Zombie>();
            var catchContext = new ZombieCatchContext(zombie, player, true, true);

            catchContext.CatchStart();
            catchContext.CatchUpdate(0.1f);
            Assert.False(catchContext.QteFinished);

            catchContext.IncreaseCaughtQteCount(1);
            // A frame passes between counting the press and the update that must see it.
            StandIn.Engine.Step(0.1f);
            catchContext.CatchUpdate(0.1f);
            Assert.True(catchContext.QteFinished);
            qte.Unload();
        }
    }
}
