using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A kind of inform (a message shown on the HUD): its text term, icon, priority and the
    /// cool-down in seconds before the same kind shows again.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/InformDataPrototype")]
    public class InformDataPrototype : ScriptableObject
    {
        public string informType;
        public string desTerm;
        public string spritePath;
        public int priority;
        public float cd;
    }
}
