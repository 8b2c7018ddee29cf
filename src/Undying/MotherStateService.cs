/*
 * Reports the mother character's condition. GetMotherState asks an assigned hook and answers
 * Normal when none is set. GetAnlingVirusState derives a stage from the anling character's "Virus"
 * and "State" attributes and answers Normal when no game world exists.
 */
using System;
using UnityEngine.Scripting;

namespace Undying
{
    public static class MotherStateService
    {
        public static Func<MotherState> GetMotherStateImpl;

        public static AnlingVirusState GetAnlingVirusState()
        {
            if (World.GameWorldBase.Instance == null)
            {
                return AnlingVirusState.Normal;
            }
            
            // 级别0：所有数据正常 1:轻度感染 2：中度感染 3：中度恶化 4 ：重度感染 5：重度恶化（无法active）
            var anling = World.GameWorldBase.Instance.anling;
            float value = anling.GetAttributeValue("Virus");
            float state = anling.GetAttributeValue("State");
            AnlingVirusState virusState = AnlingVirusState.Normal;
            // State picks the band, and a Virus value above 50 picks the worse variant within it.
            // For example, State 2.5 with Virus 60 gives ModerateWorse, and State 1 with Virus 50
            // gives Normal. A State of 4 or more stays Normal.
            if (state < 2.0f)
            {
                virusState = value <= 50.0f ? AnlingVirusState.Normal : AnlingVirusState.SlightInfect;
            }
            else if (state < 3.0f)
            {
                virusState = value <= 50.0f ? AnlingVirusState.ModerateInfect : AnlingVirusState.ModerateWorse;
            }
            else if (state < 4.0f)
            {
                virusState = value <= 50.0f ? AnlingVirusState.RehavilitationInfect : AnlingVirusState.RehavilitationWorse;
            }
            
            return virusState;
        }

        public static MotherState GetMotherState()
        {
            return GetMotherStateImpl == null ? MotherState.Normal : GetMotherStateImpl();
        }
    }
}
