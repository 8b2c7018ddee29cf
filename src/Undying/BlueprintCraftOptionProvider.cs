/*
 * Builds craft options from serialized configs, offering only recipes whose craft id appears in
 * the current game world's blueprint list. Each config holds one polymorphic craft data entry.
 * Every entry that passes becomes a fresh CraftOption whose other fields stay at their defaults.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.World;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Configs/Blueprint Craft Option Provider")]
    public class BlueprintCraftOptionProvider : CraftOptionProvider
    {
        [System.Serializable]
        public class BlueprintCraftOptionConfig
        {
            [SerializeReference]
            [SerializeField]
            private ICraftData craftData;
            public ICraftData CraftData => craftData;
        }
        [SerializeField]
        private BlueprintCraftOptionConfig[] configs;
        public override CraftOption[] GetOptions(Undying.Actor.ICraftPlatform craftPlatform)
        {
            List<CraftOption> options = new List<CraftOption>();
            // Configs with null craft data are skipped before the blueprint check, so the query
            // never dereferences a null entry.
            options.AddRange(from x in configs
                             where x.CraftData != null && GameWorldBase.Instance.Blueprints.Contains(x.CraftData.CraftId)
                             select new CraftOption
                             {
                                 craftData = x.CraftData
                             });
            return options.ToArray();
        }
    }
}
