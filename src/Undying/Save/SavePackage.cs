using System;

namespace Undying.Save
{
    /// <summary>
    /// A save file as read from disk: its id and the serialized world.
    /// </summary>
    [Serializable]
    public class SavePackage
    {
        public string SaveId;
        public byte[] WorldSaveContent;
    }
}
