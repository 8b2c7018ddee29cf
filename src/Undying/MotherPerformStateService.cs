/*
 * Derives the mother's virus state from two Anling attributes: the State value picks a band, and
 * the Virus value picks the calmer or the madder state inside it.
 */
using Undying.Service;

namespace Undying
{
    public static class MotherPerformStateService
    {
        public static AnlingVirusState GetMotherVirusState()
        {
            AnlingVirusState motherState = AnlingVirusState.Normal;
            var value = AnlingService.GetAttributeValue("Virus");

            // 病毒和妈妈状态必须符合对应关系,不能病毒状态正常,妈妈状态呢就错乱
            var stateValue = AnlingService.GetAttributeValue("State");
            // Bands: State below 2 gives Normal or Madness, below 3 gives Weak or
            // Madness_WeakBody, and below 4 gives Mom_NormalVision or Mom_DeathVision; a Virus
            // value of 50 or less takes the first. For example, State 2.5 with Virus 60 gives
            // Madness_WeakBody, and State 4 or more falls through to Normal.
            if (stateValue < 2f)
            {
                if (value <= 50f)
                {
                    motherState = AnlingVirusState.Normal;
                }
                else
                {
                    motherState = AnlingVirusState.Madness;
                }
            }
            else if (stateValue < 3f)
            {
                if (value <= 50f)
                {
                    motherState = AnlingVirusState.Weak;
                }
                else
                {
                    motherState = AnlingVirusState.Madness_WeakBody;
                }
            }
            else if (stateValue < 4f)
            {
                if (value <= 50f)
                {
                    motherState = AnlingVirusState.Mom_NormalVision;
                }
                else
                {
                    motherState = AnlingVirusState.Mom_DeathVision;
                }
            }

            return motherState;
        }

    }
}
