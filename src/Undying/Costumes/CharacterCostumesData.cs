using System;

namespace Undying.Costumes
{
    /// <summary>
    /// The saved costume of a character: head, body and suit ids.
    /// </summary>
    [Serializable]
    public class CharacterCostumesData
    {
        public string HeadId;

        public string BodyId;

        public string SuitId;
    }
}
