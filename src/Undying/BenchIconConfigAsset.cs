/*
 * Holds one icon sprite and one image sprite for each bench type, assigned in the inspector, and
 * returns them by BenchType. The two getters switch over the same cases and differ only in which
 * set of fields they read. Any BenchType without its own case falls through to the default icon or
 * image.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/BenchIconConfigAsset", fileName = "BenchIconConfigAsset")]
    public class BenchIconConfigAsset : ScriptableObject
    {
        [SerializeField]
        private Sprite craftBenchIcon;
        [SerializeField]
        private Sprite cookBenchIcon;
        [SerializeField]
        private Sprite medBenchIcon;
        [SerializeField]
        private Sprite disassembleBenchIcon;
        [SerializeField]
        private Sprite plantBenchIcon;
        
        /// <summary>
        /// Returned for BenchType.FishFarmBench.
        /// </summary>
        [SerializeField]
        private Sprite plantFishBenchIcon;

        [SerializeField]
        private Sprite defaultBenchIcon;
        
        [SerializeField]
        private Sprite craftBenchImage;
        [SerializeField]
        private Sprite cookBenchImage;
        [SerializeField]
        private Sprite medBenchImage;
        [SerializeField]
        private Sprite disassembleBenchImage;
        [SerializeField]
        private Sprite plantBenchImage;
        
        /// <summary>
        /// Returned for BenchType.FishFarmBench by GetBenchTypeImage.
        /// </summary>
        [SerializeField]
        private Sprite plantFishBenchImage;
        
        [SerializeField]
        private Sprite defaultBenchImage;

        /// <summary>
        /// Returns the field as it is; a matched type whose sprite was never assigned gives null,
        /// not the default icon.
        /// </summary>
        public Sprite GetBenchTypeIcon(BenchType benchType)
        {
            switch (benchType)
            {
                case BenchType.CraftBench:
                    return this.craftBenchIcon;
                case BenchType.CookBench:
                    return this.cookBenchIcon;
                case BenchType.MedBench:
                    return this.medBenchIcon;
                case BenchType.DisassembleBench:
                    return this.disassembleBenchIcon;
                case BenchType.PlantBench:
                    return this.plantBenchIcon;
                case BenchType.FishFarmBench:
                    return this.plantFishBenchIcon;
                // Covers every BenchType value not listed above, including values added to the
                // enum later.
                default:
                    return this.defaultBenchIcon;
            }
        }
        
        /// <summary>
        /// Matches GetBenchTypeIcon case for case but reads the image fields.
        /// </summary>
        public Sprite GetBenchTypeImage(BenchType benchType)
        {
            switch (benchType)
            {
                case BenchType.CraftBench:
                    return this.craftBenchImage;
                case BenchType.CookBench:
                    return this.cookBenchImage;
                case BenchType.MedBench:
                    return this.medBenchImage;
                case BenchType.DisassembleBench:
                    return this.disassembleBenchImage;
                case BenchType.PlantBench:
                    return this.plantBenchImage;
                case BenchType.FishFarmBench:
                    return this.plantFishBenchImage;
                default:
                    return this.defaultBenchImage;
            }
        }
    }
}
