using System;
using Undying.GameData;

namespace Undying
{
    /// <summary>
    /// One story that can be read together on the sofa: its card, the dialogue it plays, the effect
    /// it gives and how many diary notes unlock it.
    /// </summary>
    [Serializable]
    public class PlotCollectionData : IGameData
    {
        public string PlotCollectionId;
        public string iconName;
        public string targetYarnId;
        public string effectType;
        public int level;
        public float affectionBase;
        public int unlockCondition;

        public override string GetId() => PlotCollectionId;
    }
}
