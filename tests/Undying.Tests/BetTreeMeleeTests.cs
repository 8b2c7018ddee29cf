using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class BetTreeMeleeTests : EngineTest
    {
        // The card game's stake panel: a stake the NPC can't match is refused (which subscribes the
        // confirm again); a lower one is called, and one press calls it once.
        [Fact]
        public void CardGameStake_AfterRefusal_IsCalledOncePerPress()
        {
            ItemService.GetItemIconImpl = id => null;
            var go = new GameObject("Bet");
            go.SetActive(false);
            var bet = go.AddComponent<Dialog_FDFUBet>();
            foreach (var f in typeof(Dialog_FDFUBet).GetFields())
            {
                if (f.FieldType != typeof(Text) && f.FieldType != typeof(Button) && f.FieldType != typeof(Transform)) continue;
                var part = new GameObject(f.Name);
                part.transform.SetParent(go.transform);
                f.SetValue(bet, f.FieldType == typeof(Transform) ? part.transform : (object)part.AddComponent(f.FieldType));
            }
            foreach (var button in new[] { bet._submitBtn, bet._cancelBtn })
            {
                SetField(button.gameObject.AddComponent<ButtonController>(), "text_btn", button.gameObject.AddComponent<Text>());
            }
            bet._imagePrefab = new GameObject("Icon");
            bet._imagePrefab.AddComponent<Image>();
            bet._npcWealthValue = 10;
            bet._stakeWealthMultipleWeight = 2f;
            var submit = InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit;
            InputService.PlayerInput.FaceDownFaceUp.Enable();
            go.SetActive(true);

            bet.Counter = 5;
            StandIn.InputDriver.Trigger(submit);
            StandIn.InputDriver.Release(submit);
            Assert.Equal(0, bet._totelCounter);
            bet.Counter = 2;
            StandIn.InputDriver.Trigger(submit);

            Assert.Equal(2, bet._totelCounter);
            Assert.Equal(2, bet._npcSlot.childCount);
        }
    }
}
