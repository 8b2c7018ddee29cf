using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// A location on the map: its id, name and description, its main scene and its sub-scenes.
    /// </summary>
    [Serializable]
    public class LocationDefine
    {
        public string locationId;
        public string nameTerm;
        public string descriptionTerm;
        public string sceneId;
        public List<string> subScenes = new List<string>();
    }
}
