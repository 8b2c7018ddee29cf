using Undying.GameData;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// One row of the interaction table: the buttons each player uses, whether it is held, the
    /// text key, the kind of interaction, and the experience Cody gets by watching, taking part or being called to study, and the skill it needs.
    /// </summary>
    public class InteractData : IGameData
    {
        public string Interactid;
        public string Pcmainbutton;
        public string Pcpartnerbutton;
        public string Progresstype;
        public string Loclizationkey;
        public InteractCategory INTERACTCATEGORY;
        public float Seelearn;
        public float Takepart;
        public float Calllearn;
        public string Skilllimit;

        public override string GetId()
        {
            return Interactid;
        }
    }

    /// <summary>
    /// The interaction table, looked up by interaction id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/InteractDatabase")]
    public class InteractDatabase : GameDatabase<InteractData>
    {
    }
}
