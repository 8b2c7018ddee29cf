using System;

namespace Undying
{
    /// <summary>
    /// Something that affects Anling over time (a symptom, a decline, an additional effect). The
    /// guid tells one instance from another with the same id; the buffs it adds carry the guid as
    /// their source.
    /// </summary>
    [Serializable]
    public abstract class Effect
    {
        public SerializableGuid Guid;

        public string id;

        protected Effect(Guid guid, string id = null)
        {
            Guid = new SerializableGuid(guid);
            this.id = id;
        }
    }
}
