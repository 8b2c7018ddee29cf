using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// A medicine that puts off Anling's next fit of madness by some hours while it lasts; it
    /// overrides every other mad-time buff.
    /// </summary>
    [Serializable]
    public class DelayMadTimeMedicineBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public int delayHour;

        public override string GetBuffId() => nameof(DelayMadTimeMedicineBuff);
    }
}
