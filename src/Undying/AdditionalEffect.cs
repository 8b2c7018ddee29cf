using System;

namespace Undying
{
    /// <summary>
    /// An effect added on top of a symptom; the owner guid is the guid of that symptom, and
    /// removing the symptom removes its additional effects.
    /// </summary>
    [Serializable]
    public class AdditionalEffect : Effect
    {
        public SerializableGuid OwnerGuid;

        public AdditionalEffect(Guid guid, string id = null) : base(guid, id)
        {
        }
    }
}
